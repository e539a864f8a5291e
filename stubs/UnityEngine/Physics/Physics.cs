// Plain stand-in for Unity's Physics scene queries (UnityEngine physics module): rays, sphere casts and overlaps against the enabled colliders of active objects, with layer masks and triggers.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        internal Collider m_Collider;

        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider => m_Collider;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
        public Transform transform => rigidbody != null ? rigidbody.transform : m_Collider != null ? m_Collider.transform : null;
        // Texture coordinates need the mesh's triangles, which the stand-in does not keep.
        public Vector2 textureCoord => Vector2.zero;
    }

    public class Collision
    {
        internal Collider m_Collider;
        internal Rigidbody m_Body;

        public Vector3 relativeVelocity { get; internal set; }
        public Transform transform => m_Body != null ? m_Body.transform : m_Collider.transform;
        public GameObject gameObject => m_Body != null ? m_Body.gameObject : m_Collider.gameObject;
    }

    public static class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2), AllLayers = ~0;
        internal static readonly Vector3 defaultGravity = new Vector3(0f, -9.81f, 0f);
        internal static readonly HashSet<(int, int)> ignoredPairs = new HashSet<(int, int)>();

        public static Vector3 gravity { get; set; } = defaultGravity;

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, out _);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(start, end - start, 0f, (end - start).magnitude, layerMask, queryTriggerInteraction, out _);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(start, end - start, 0f, (end - start).magnitude, layerMask, queryTriggerInteraction, out hitInfo);

        // Every collider on the way, one hit each, in no set order.
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Hits(origin, direction.normalized, 0f, maxDistance, layerMask, queryTriggerInteraction).ToArray();

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Overlap(PhysicsShape.Capsule(position, position, radius), layerMask, queryTriggerInteraction).ToArray();
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            int count = 0;
            foreach (Collider c in Overlap(PhysicsShape.Capsule(position, position, radius), layerMask, queryTriggerInteraction))
            {
                if (count == results.Length) break;
                results[count++] = c;
            }
            return count;
        }
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Overlap(PhysicsShape.Box(center, orientation, halfExtents), layerMask, queryTriggerInteraction).ToArray();

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore) ignoredPairs.Add(PairKey(collider1, collider2));
            else ignoredPairs.Remove(PairKey(collider1, collider2));
        }

        internal static (int, int) PairKey(Collider a, Collider b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        // Enabled colliders on active objects, in the layer mask; triggers unless asked to ignore them (queriesHitTriggers is true).
        static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction query) =>
            Object.FindAll<Collider>(false).Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && query == QueryTriggerInteraction.Ignore));

        static IEnumerable<RaycastHit> Hits(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction query)
        {
            if (direction.sqrMagnitude < 1e-12f) yield break;
            foreach (Collider c in Candidates(layerMask, query).ToArray())
                if (c.WorldShape().Cast(origin, direction, radius, maxDistance, out float t, out Vector3 point, out Vector3 normal))
                    yield return new RaycastHit { m_Collider = c, point = point, normal = normal, distance = t };
        }

        static bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction query, out RaycastHit hit)
        {
            hit = default;
            bool found = false;
            foreach (RaycastHit h in Hits(origin, direction.normalized, radius, maxDistance, layerMask, query))
                if (!found || h.distance < hit.distance) { hit = h; found = true; }
            return found;
        }

        static IEnumerable<Collider> Overlap(PhysicsShape shape, int layerMask, QueryTriggerInteraction query)
        {
            Bounds bounds = shape.Bounds;
            foreach (Collider c in Candidates(layerMask, query).ToArray())
            {
                PhysicsShape other = c.WorldShape();
                if (other.Bounds.Intersects(bounds) && PhysicsShape.Contact(shape, other, out _) >= 0f) yield return c;
            }
        }
    }
}
