// Stand-in for the Unity engine (not Unity's code): GameObject, Component, Behaviour, MonoBehaviour and ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keepOnLoad;
        private bool activeState = true;
        public int layer;
        /// <summary>
        /// A plain field that takes any string, while Unity throws when a tag that is not defined
        /// is set.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components) : this(name, true, 0, "Untagged")
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        internal GameObject(string name, bool active, int layer, string tag)
        {
            this.name = name;
            activeState = active;
            this.layer = layer;
            this.tag = tag;
            var t = new Transform();
            t.owner = this;
            components.Add(t);
            Engine.Objects.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => activeState;
        public bool activeInHierarchy => activeState && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Plain string comparison, with none of the check Unity makes that the tag is defined.
        /// </summary>
        public bool CompareTag(string other) => tag == other;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component c = AddInactive(type);
            if (c is Behaviour b && activeInHierarchy)
            {
                b.Wake();
            }
            return c;
        }

        internal Component AddInactive(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in req.types.Where(t => !t.IsAbstract && GetComponent(t) == null))
                {
                    AddComponent(needed);
                }
            }
            var c = (Component)CreateInstance(type);
            c.owner = this;
            if (c is RectTransform rt)
            {
                // a uGUI object's transform is its RectTransform
                Transform old = transform;
                rt.localPosition = old.localPosition;
                rt.children.AddRange(old.children);
                rt.children.ForEach(child => child.parentTransform = rt);
                rt.parentTransform = old.parentTransform;
                old.parentTransform?.children.Insert(old.parentTransform.children.IndexOf(old), rt);
                old.parentTransform?.children.Remove(old);
                components[0] = rt;
                return rt;
            }
            components.Add(c);
            return c;
        }

        internal void RemoveComponent(Component c, bool detach = true)
        {
            if (c is Behaviour b && b.isActiveAndEnabled)
            {
                Engine.Send(b, "OnDisable");
            }
            if (c is Behaviour b2 && b2.awoken)
            {
                Engine.Send(b2, "OnDestroy");
            }
            (c as MonoBehaviour)?.StopAllCoroutines();
            if (detach)
            {
                c.destroyed = true;
                components.Remove(c);
            }
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c));
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            Hierarchy(includeInactive).SelectMany(g => g.components).OfType<T>().ToArray();
        public Component GetComponentInChildren(Type type) => GetComponentsInChildren(type, false).FirstOrDefault();
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) =>
            Hierarchy(includeInactive).SelectMany(g => g.components).Where(type.IsInstanceOfType).ToArray();

        internal IEnumerable<GameObject> Hierarchy(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                yield break;
            }
            yield return this;
            foreach (Transform child in transform.children.ToList())
            {
                foreach (GameObject g in child.gameObject.Hierarchy(includeInactive))
                {
                    yield return g;
                }
            }
        }

        public void SetActive(bool value)
        {
            if (value == activeState)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            if (!value)
            {
                foreach (Behaviour b in BehavioursBelow().Where(b => b.isActiveAndEnabled).ToList())
                {
                    Engine.Send(b, "OnDisable");
                    (b as MonoBehaviour)?.StopAllCoroutines();
                }
            }
            activeState = value;
            if (value && !wasActive)
            {
                Activate();
            }
        }

        private IEnumerable<Behaviour> BehavioursBelow() => Hierarchy(false).SelectMany(g => g.components).OfType<Behaviour>();

        /// <summary>Awake for behaviours not yet awake, then OnEnable for the enabled ones, in every active object below.</summary>
        internal void Activate()
        {
            foreach (Behaviour b in BehavioursBelow().ToList())
            {
                if (b.gameObject.activeInHierarchy && !b.destroyed)
                {
                    b.Wake();
                }
            }
        }

        internal void DestroyNow()
        {
            foreach (Transform child in transform.children.ToList())
            {
                child.gameObject.DestroyNow();
            }
            // as in Unity, each component gets its messages while the others are still attached
            List<Component> attached = components.Skip(1).Reverse().ToList();
            attached.ForEach(c => RemoveComponent(c, false));
            foreach (Component c in attached)
            {
                c.destroyed = true;
                components.Remove(c);
            }
            transform.parent?.children.Remove(transform);
            transform.destroyed = true;
            destroyed = true;
            Engine.Objects.Remove(this);
        }
    }

    public class Component : Object
    {
        internal GameObject owner;
        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public string tag => owner.tag;
        public new string name { get => owner.name; set => owner.name = value; }

        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
        public Component GetComponentInChildren(Type type) => owner.GetComponentInChildren(type);
        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => owner.GetComponentsInChildren(type, includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool enabledState = true;
        internal bool awoken;
        internal bool started;

        public bool enabled
        {
            get => enabledState;
            set
            {
                if (value == enabledState)
                {
                    return;
                }
                enabledState = value;
                if (awoken && gameObject.activeInHierarchy)
                {
                    Engine.Send(this, value ? "OnEnable" : "OnDisable");
                }
            }
        }

        public bool isActiveAndEnabled => enabledState && awoken && !destroyed && gameObject.activeInHierarchy;

        internal void Wake()
        {
            if (!awoken)
            {
                awoken = true;
                Engine.Send(this, "Awake");
            }
            if (enabledState && !destroyed && gameObject.activeInHierarchy)
            {
                Engine.Send(this, "OnEnable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>
        /// Starts even when the object is inactive; Unity refuses then, logging an error and
        /// returning null.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            coroutines.Add(c);
            c.Advance();
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.Stop();
            }
        }

        public void StopCoroutine(IEnumerator routine) => coroutines.FirstOrDefault(c => c.routine == routine)?.Stop();

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines.ToList())
            {
                c.Stop();
            }
        }

        /// <summary>
        /// Runs as a coroutine, so StopAllCoroutines, StopCoroutine and deactivating the object
        /// cancel it, unlike Unity, where StopAllCoroutines leaves an Invoke pending.
        /// </summary>
        public void Invoke(string methodName, float time) => StartCoroutine(InvokeLater(methodName, time));

        private IEnumerator InvokeLater(string methodName, float time)
        {
            yield return new WaitForSeconds(time);
            Engine.Send(this, methodName);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    }
}
