// Stand-in for the Unity engine (not Unity's code): Plane, the points p with Dot(normal, p) + distance == 0.
namespace UnityEngine
{
    public struct Plane
    {
        public Vector3 normal;
        public float distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            normal = inNormal.normalized;
            distance = -Vector3.Dot(normal, inPoint);
        }
    }
}
