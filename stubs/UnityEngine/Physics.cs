// Stand-in for the engine (UnityEngine), not its code: a ray cast against the live box
// colliders, the one shape HomingRound's line-of-sight check needs.
using System;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        Ignore = 1,
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
    }

    public class Rigidbody : Component
    {
        public float mass = 1f;
    }

    public abstract class Collider : Component
    {
        /// <summary>The Rigidbody on this object or a parent.</summary>
        public Rigidbody attachedRigidbody
        {
            get { return GetComponentInParent<Rigidbody>(); }
        }

        internal abstract bool Cast(Vector3 origin, Vector3 direction, out float distance);
    }

    /// <summary>An axis-aligned box, center (from the transform's position) and size in world units.</summary>
    public sealed class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1f, 1f, 1f);

        internal override bool Cast(Vector3 origin, Vector3 direction, out float distance)
        {
            Vector3 min = transform.position + center - size * 0.5f;
            float near = float.NegativeInfinity;
            float far = float.PositiveInfinity;
            bool hit = Slab(origin.x, direction.x, min.x, min.x + size.x, ref near, ref far)
                && Slab(origin.y, direction.y, min.y, min.y + size.y, ref near, ref far)
                && Slab(origin.z, direction.z, min.z, min.z + size.z, ref near, ref far);
            distance = near;
            // A ray that starts inside the box does not see it, as in the engine.
            return hit && near >= 0f;
        }

        // Narrows [near, far] to where the ray is between the two faces on one axis.
        private static bool Slab(float origin, float direction, float min, float max, ref float near, ref float far)
        {
            if (Math.Abs(direction) < 1e-8f)
                return origin >= min && origin <= max;
            float t1 = (min - origin) / direction;
            float t2 = (max - origin) / direction;
            near = Math.Max(near, Math.Min(t1, t2));
            far = Math.Min(far, Math.Max(t1, t2));
            return near <= far;
        }
    }

    public static class Physics
    {
        /// <summary>Fills results with the colliders the ray meets within maxDistance, in no set
        /// order, and returns how many. Every layer counts, and there are no triggers.</summary>
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            int count = 0;
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                if (count == results.Length)
                    break;
                if (collider.Cast(origin, direction.normalized, out float distance) && distance <= maxDistance)
                    results[count++] = new RaycastHit { collider = collider, distance = distance };
            }
            return count;
        }
    }
}
