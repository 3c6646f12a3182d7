// A stand-in for the Unity engine, written for this project: box colliders and one ray test. No physics is
// simulated: Physics.Raycast tests the BoxColliders of active game objects as axis-aligned boxes
// (centre = position, size = localScale) and reports the nearest hit.
using System;
using N = System.Numerics;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { Ignore = 1 }

    public class BoxCollider : Component
    {
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Transform transform { get; internal set; }
    }

    public static class Physics
    {
        /// <summary> The nearest box within maxDistance along the ray; a ray that starts inside a box doesn't hit it </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            N.Vector3 from = origin.ToNumerics(), dir = N.Vector3.Normalize(direction.ToNumerics());
            foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
            {
                N.Vector3 center = box.transform.position.ToNumerics(), extents = box.transform.localScale.ToNumerics() / 2;
                float near = float.NegativeInfinity, far = float.PositiveInfinity;
                int axis = 0;
                // slab test: the ray is inside the box between the last entry and the first exit over the three axes
                for (int i = 0; i < 3; i++)
                {
                    if (dir[i] == 0)
                    {
                        if (Math.Abs(from[i] - center[i]) > extents[i]) { far = float.NegativeInfinity; }
                        continue;
                    }
                    float t1 = (center[i] - extents[i] - from[i]) / dir[i], t2 = (center[i] + extents[i] - from[i]) / dir[i];
                    if (Math.Min(t1, t2) > near)
                    {
                        near = Math.Min(t1, t2);
                        axis = i;
                    }
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (near < 0 || near > far || near > maxDistance) { continue; }
                if (hitInfo.transform != null && near >= hitInfo.distance) { continue; }
                N.Vector3 normal = N.Vector3.Zero;
                normal[axis] = -Math.Sign(dir[axis]);
                hitInfo = new RaycastHit { point = Vector3.From(from + dir * near), normal = Vector3.From(normal), distance = near, transform = box.transform };
            }
            return hitInfo.transform != null;
        }
    }
}
