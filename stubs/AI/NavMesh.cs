// Plain stand-in for Unity's NavMesh queries (UnityEngine AI module): a flat world walkable everywhere (a sampled point is the point itself) until the host bakes the top faces of the static colliders (StandIn.BakeNavMesh); then queries answer on those faces.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }

    public struct NavMeshTriangulation
    {
        public Vector3[] vertices;
        public int[] indices;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        // Baked walkable faces: the top of each static collider, a flat rectangle (size.y 0). A face goes with its collider.
        internal static readonly List<(Collider source, Bounds top)> surfaces = new List<(Collider, Bounds)>();

        internal static List<Bounds> Surfaces()
        {
            surfaces.RemoveAll(s => !Object.Alive(s.source));
            return surfaces.Select(s => s.top).ToList();
        }

        internal static void Bake()
        {
            surfaces.Clear();
            foreach (Collider c in Object.FindAll<Collider>(false))
                if (c.enabled && !c.isTrigger && c.attachedRigidbody == null)
                {
                    Bounds b = c.bounds;
                    surfaces.Add((c, new Bounds(new Vector3(b.center.x, b.max.y, b.center.z), new Vector3(b.size.x, 0f, b.size.z))));
                }
        }

        internal static Vector3 ClosestOn(Bounds top, Vector3 p) =>
            new Vector3(Mathf.Clamp(p.x, top.min.x, top.max.x), top.max.y, Mathf.Clamp(p.z, top.min.z, top.max.z));

        // The face whose closest point is nearest to p; -1 when nothing is baked.
        static int Nearest(List<Bounds> tops, Vector3 p)
        {
            int best = -1;
            float nearest = float.MaxValue;
            for (int i = 0; i < tops.Count; i++)
            {
                float d = (ClosestOn(tops[i], p) - p).sqrMagnitude;
                if (d < nearest) { nearest = d; best = i; }
            }
            return best;
        }

        // The face a point stands on: the highest face under it (up to 0.1 above), else the nearest face; -1 when nothing is baked.
        internal static int SurfaceOf(Vector3 p)
        {
            List<Bounds> tops = Surfaces();
            int best = -1;
            for (int i = 0; i < tops.Count; i++)
            {
                Bounds t = tops[i];
                bool under = p.x >= t.min.x - 0.05f && p.x <= t.max.x + 0.05f && p.z >= t.min.z - 0.05f && p.z <= t.max.z + 0.05f && t.max.y <= p.y + 0.1f;
                if (under && (best < 0 || t.max.y > tops[best].max.y)) best = i;
            }
            return best >= 0 ? best : Nearest(tops, p);
        }

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            List<Bounds> tops = Surfaces();
            if (tops.Count == 0)
            {
                hit = new NavMeshHit { position = sourcePosition };
                return true;
            }
            Vector3 best = ClosestOn(tops[Nearest(tops, sourcePosition)], sourcePosition);
            hit = new NavMeshHit { position = best };
            return Vector3.Distance(best, sourcePosition) <= maxDistance;
        }

        // Two triangles a face, sharing their diagonal (so only the face's outline is a border edge).
        public static NavMeshTriangulation CalculateTriangulation()
        {
            List<Bounds> tops = Surfaces();
            var vertices = new List<Vector3>();
            var indices = new List<int>();
            foreach (Bounds t in tops)
            {
                int i = vertices.Count;
                float y = t.max.y;
                vertices.Add(new Vector3(t.min.x, y, t.min.z));
                vertices.Add(new Vector3(t.min.x, y, t.max.z));
                vertices.Add(new Vector3(t.max.x, y, t.max.z));
                vertices.Add(new Vector3(t.max.x, y, t.min.z));
                indices.AddRange(new[] { i, i + 1, i + 2, i, i + 2, i + 3 });
            }
            return new NavMeshTriangulation { vertices = vertices.ToArray(), indices = indices.ToArray() };
        }

        // The link an agent takes from its face to the target's face (one hop), as (start, end); false when none is needed or found.
        internal static bool LinkToward(Vector3 from, Vector3 to, out Vector3 start, out Vector3 end)
        {
            start = end = default;
            int a = SurfaceOf(from), b = SurfaceOf(to);
            if (a < 0 || a == b) return false;
            float best = float.MaxValue;
            foreach (OffMeshLink link in Object.FindAll<OffMeshLink>(false))
            {
                if (!link.enabled || !link.activated || link.startTransform == null || link.endTransform == null) continue;
                Vector3 s = link.startTransform.position, e = link.endTransform.position;
                int ls = SurfaceOf(s), le = SurfaceOf(e);
                if (!(ls == a && le == b) && link.biDirectional && ls == b && le == a) (s, e) = (e, s);
                else if (!(ls == a && le == b)) continue;
                float cost = Vector3.Distance(from, s) + Vector3.Distance(e, to);
                if (cost < best) { best = cost; start = s; end = e; }
            }
            return best < float.MaxValue;
        }
    }
}
