// Stand-in for the Unity engine (not Unity's code): colliders, rigidbodies, raycasts and layers, plainly.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly string[] layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Enemy", "Loot", "Player" };
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
        public static int NameToLayer(string layerName) => System.Array.IndexOf(layers, layerName);
    }

    /// <summary>A shape for raycasts and contacts: add a SphereCollider or a BoxCollider (this base is abstract, as in Unity).</summary>
    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        // The world shape, refreshed by UpdateShape: an axis-aligned box, or a sphere when worldRadius >= 0.
        internal Vector3 worldCenter, worldExtents;
        internal float worldRadius = -1f;
        internal Rigidbody body;

        /// <summary>The rigidbody on this object or on its nearest ancestor that has one, else null.</summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    var rb = (Rigidbody)t.gameObject.GetComponent(typeof(Rigidbody));
                    if (rb != null)
                    {
                        return rb;
                    }
                }
                return null;
            }
        }

        /// <summary>The axis-aligned box around the shape, in world space.</summary>
        public Bounds bounds
        {
            get
            {
                UpdateShape();
                return new Bounds(worldCenter, worldExtents * 2f);
            }
        }

        internal abstract void UpdateShape();

        /// <summary>The point of the shape nearest to p (p itself when inside).</summary>
        public Vector3 ClosestPoint(Vector3 p)
        {
            UpdateShape();
            return Closest(p);
        }

        internal Vector3 Closest(Vector3 p)
        {
            if (worldRadius >= 0f)
            {
                Vector3 d = p - worldCenter;
                return d.sqrMagnitude <= worldRadius * worldRadius ? p : worldCenter + d.normalized * worldRadius;
            }
            Vector3 lo = worldCenter - worldExtents, hi = worldCenter + worldExtents;
            return new Vector3(Mathf.Clamp(p.x, lo.x, hi.x), Mathf.Clamp(p.y, lo.y, hi.y), Mathf.Clamp(p.z, lo.z, hi.z));
        }

        /// <summary>Distance along a unit ray to where it enters the shape, or -1 (a ray starting inside misses, as in Unity).</summary>
        internal float Cast(Vector3 origin, Vector3 dir)
        {
            if (worldRadius >= 0f)
            {
                Vector3 m = origin - worldCenter;
                float b = Vector3.Dot(m, dir), c = m.sqrMagnitude - worldRadius * worldRadius, disc = b * b - c;
                return c <= 0f || b > 0f || disc < 0f ? -1f : -b - Mathf.Sqrt(disc);
            }
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float o = Axis(origin, i), d = Axis(dir, i), lo = Axis(worldCenter, i) - Axis(worldExtents, i), hi = Axis(worldCenter, i) + Axis(worldExtents, i);
                if (Mathf.Abs(d) < 1e-8f)
                {
                    if (o < lo || o > hi)
                    {
                        return -1f;
                    }
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                near = Mathf.Max(near, Mathf.Min(t1, t2));
                far = Mathf.Min(far, Mathf.Max(t1, t2));
            }
            return near > far || near < 0f ? -1f : near;
        }

        private static float Axis(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;

        /// <summary>The world scale along each local axis of the object.</summary>
        internal static Vector3 LossyScale(Matrix4x4 m) =>
            new Vector3(m.MultiplyVector(Vector3.right).magnitude, m.MultiplyVector(Vector3.up).magnitude, m.MultiplyVector(Vector3.forward).magnitude);
    }

    public sealed class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override void UpdateShape()
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3 s = LossyScale(m);
            worldCenter = m.MultiplyPoint3x4(center);
            worldRadius = Mathf.Abs(radius) * Mathf.Max(s.x, Mathf.Max(s.y, s.z));
            worldExtents = new Vector3(worldRadius, worldRadius, worldRadius);
        }
    }

    /// <summary>A box; in world space it is the axis-aligned box around the rotated, scaled box.</summary>
    public sealed class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override void UpdateShape()
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3 h = size * 0.5f;
            worldCenter = m.MultiplyPoint3x4(center);
            // Raycasts, ClosestPoint and contacts all use this enlarged box, so a rotated box can
            // be hit here where Unity's oriented box would be missed.
            worldExtents = new Vector3(
                Mathf.Abs(m.m00 * h.x) + Mathf.Abs(m.m01 * h.y) + Mathf.Abs(m.m02 * h.z),
                Mathf.Abs(m.m10 * h.x) + Mathf.Abs(m.m11 * h.y) + Mathf.Abs(m.m12 * h.z),
                Mathf.Abs(m.m20 * h.x) + Mathf.Abs(m.m21 * h.y) + Mathf.Abs(m.m22 * h.z));
            worldRadius = -1f;
        }
    }

    public sealed class Rigidbody : Component
    {
        public bool isKinematic;
        public Vector3 velocity;
        /// <summary>
        /// Does nothing here; Unity wakes a sleeping body so that it simulates again.
        /// </summary>
        public void WakeUp() { }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Collider thisCollider { get; internal set; }
        public Collider otherCollider { get; internal set; }
    }

    public sealed class Collision
    {
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public ContactPoint[] contacts { get; internal set; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider.transform;
    }

    public static class Physics
    {
        private sealed class Contact
        {
            internal Collider a, b;
            internal Vector3 point;
            internal int step;
        }

        private static readonly Dictionary<long, Contact> contacts = new Dictionary<long, Contact>();
        private static readonly List<Collider> live = new List<Collider>();
        private static readonly List<KeyValuePair<string, Contact>> events = new List<KeyValuePair<string, Contact>>();
        private static int stepCount;

        /// <summary>The nearest enabled collider on an active object in the layer mask that the ray enters within maxDistance.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            Vector3 dir = ray.direction.normalized;
            float best = float.PositiveInfinity;
            foreach (Collider c in Colliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0)
                {
                    continue;
                }
                c.UpdateShape();
                float t = c.Cast(ray.origin, dir);
                if (t >= 0f && t <= maxDistance && t < best)
                {
                    best = t;
                    hitInfo = new RaycastHit { collider = c, point = ray.origin + dir * t, distance = t };
                }
            }
            return hitInfo.collider != null;
        }

        private static IEnumerable<Collider> Colliders()
        {
            foreach (GameObject go in Engine.Objects)
            {
                if (go.activeInHierarchy)
                {
                    foreach (Component c in go.components)
                    {
                        if (c is Collider col && col.enabled && !col.destroyed)
                        {
                            yield return col;
                        }
                    }
                }
            }
        }

        /// <summary>One fixed step: OnCollisionEnter/Stay/Exit for every touching pair where at least one side has a rigidbody (triggers take no part).</summary>
        internal static void Step()
        {
            stepCount++;
            live.Clear();
            foreach (Collider c in Colliders())
            {
                // Triggers are left out, so OnTriggerEnter, Stay and Exit are never sent here;
                // Unity sends them when a trigger overlaps another collider and a rigidbody is
                // involved.
                if (!c.isTrigger)
                {
                    c.UpdateShape();
                    c.body = c.attachedRigidbody;
                    live.Add(c);
                }
            }
            events.Clear();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider a = live[i], b = live[j];
                    // isKinematic is not checked, so a kinematic body touching a static collider
                    // or another kinematic body raises collision messages here; Unity sends none
                    // for those pairs.
                    if ((a.body == null && b.body == null) || ReferenceEquals(a.body, b.body) || !Touch(a, b, out Vector3 point))
                    {
                        continue;
                    }
                    if (a.GetInstanceID() > b.GetInstanceID())
                    {
                        (a, b) = (b, a);
                    }
                    long key = ((long)a.GetInstanceID() << 32) | (uint)b.GetInstanceID();
                    bool known = contacts.TryGetValue(key, out Contact contact);
                    if (!known)
                    {
                        contacts[key] = contact = new Contact { a = a, b = b };
                    }
                    contact.point = point;
                    contact.step = stepCount;
                    events.Add(new KeyValuePair<string, Contact>(known ? "OnCollisionStay" : "OnCollisionEnter", contact));
                }
            }
            foreach (var pair in contacts.Where(p => p.Value.step != stepCount).ToList())
            {
                contacts.Remove(pair.Key);
                events.Insert(0, new KeyValuePair<string, Contact>("OnCollisionExit", pair.Value));
            }
            foreach (var e in events)
            {
                Notify(e.Key, e.Value.a, e.Value.b, e.Value.point);
                Notify(e.Key, e.Value.b, e.Value.a, e.Value.point);
            }
        }

        /// <summary>Whether the shapes overlap, with a point inside both (the box's point nearest the sphere's center, or nearest b's center).</summary>
        private static bool Touch(Collider a, Collider b, out Vector3 point)
        {
            if (a.worldRadius < 0f && b.worldRadius < 0f)
            {
                Vector3 d = a.worldCenter - b.worldCenter, e = a.worldExtents + b.worldExtents;
                point = a.Closest(b.worldCenter);
                return Mathf.Abs(d.x) <= e.x && Mathf.Abs(d.y) <= e.y && Mathf.Abs(d.z) <= e.z;
            }
            Collider sphere = a.worldRadius >= 0f ? a : b, other = ReferenceEquals(sphere, a) ? b : a;
            point = other.Closest(sphere.worldCenter);
            return (point - sphere.worldCenter).sqrMagnitude <= sphere.worldRadius * sphere.worldRadius;
        }

        /// <summary>Sends the message to every behaviour on self's rigidbody object (disabled ones too, as in Unity), if it is still active.</summary>
        private static void Notify(string message, Collider self, Collider other, Vector3 point)
        {
            // Only the rigidbody's object is told, so a static collider's object never gets the
            // message; Unity also sends it to the object that carries the collider.
            GameObject target = self.body == null ? null : self.body.gameObject;
            if (self.body == null || self.body.destroyed || target == null || !target.activeInHierarchy)
            {
                return;
            }
            // The contacts array always holds exactly one point here; Unity can report several for
            // one touching pair.
            var collision = new Collision
            {
                collider = other,
                rigidbody = other.body,
                contacts = new[] { new ContactPoint { point = point, thisCollider = self, otherCollider = other } },
            };
            foreach (Behaviour behaviour in target.components.OfType<Behaviour>().ToList())
            {
                if (behaviour.awoken && !behaviour.destroyed)
                {
                    Engine.Send(behaviour, message, collision);
                }
            }
        }
    }
}
