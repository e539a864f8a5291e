// Plain stand-in for the geometry under Unity's physics (UnityEngine physics module): colliders as oriented boxes or capsules (a sphere is a capsule of no length), with ray and sphere casts, closest points and contacts.
using System;

namespace UnityEngine
{
    internal struct PhysicsShape
    {
        public bool box;
        public Vector3 center, half, a, b;
        public Quaternion rotation;
        public float radius;

        internal static PhysicsShape Box(Vector3 center, Quaternion rotation, Vector3 half) =>
            new PhysicsShape { box = true, center = center, rotation = rotation, half = Abs(half) };
        internal static PhysicsShape Capsule(Vector3 a, Vector3 b, float radius) =>
            new PhysicsShape { a = a, b = b, center = (a + b) * 0.5f, radius = Math.Abs(radius) };

        static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
        static float Get(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;
        Vector3 Axis(int i) => rotation * (i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward);

        internal Bounds Bounds
        {
            get
            {
                if (box) return new Bounds(center, 2f * (Abs(Axis(0)) * half.x + Abs(Axis(1)) * half.y + Abs(Axis(2)) * half.z));
                var bounds = new Bounds(a, Vector3.zero);
                bounds.Encapsulate(b);
                bounds.Expand(2f * radius);
                return bounds;
            }
        }

        // The point itself when it is inside.
        internal Vector3 ClosestPoint(Vector3 p)
        {
            if (box)
            {
                Vector3 l = Quaternion.Inverse(rotation) * (p - center);
                l = new Vector3(Math.Clamp(l.x, -half.x, half.x), Math.Clamp(l.y, -half.y, half.y), Math.Clamp(l.z, -half.z, half.z));
                return center + rotation * l;
            }
            Vector3 q = OnSegment(a, b, p), d = p - q;
            float m = d.magnitude;
            return m <= radius ? p : q + d * (radius / m);
        }

        static Vector3 OnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float l = ab.sqrMagnitude;
            return l < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
        }

        // Closest points of two segments (Ericson, Real-Time Collision Detection 5.1.9).
        static void Segments(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r), s = 0f, t = 0f;
            if (a > 1e-12f || e > 1e-12f)
            {
                float c = Vector3.Dot(d1, r);
                if (a <= 1e-12f) t = Mathf.Clamp01(f / e);
                else if (e <= 1e-12f) s = Mathf.Clamp01(-c / a);
                else
                {
                    float b = Vector3.Dot(d1, d2), denom = a * e - b * b;
                    s = denom > 1e-12f ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f) { t = 0f; s = Mathf.Clamp01(-c / a); }
                    else if (t > 1f) { t = 1f; s = Mathf.Clamp01((b - c) / a); }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
        }

        // Casts a sphere of castRadius (0: a ray) along the unit direction d. A cast that starts inside or touching the shape does not hit it, as in the engine.
        internal bool Cast(Vector3 o, Vector3 d, float castRadius, float maxDistance, out float t, out Vector3 point, out Vector3 normal)
        {
            point = normal = Vector3.zero;
            if (!box)
            {
                float r = radius + castRadius;
                t = float.PositiveInfinity;
                if ((o - OnSegment(a, b, o)).sqrMagnitude <= r * r) return false;
                SphereHit(o, d, a, r, ref t);
                SphereHit(o, d, b, r, ref t);
                Vector3 ab = b - a, ao = o - a;
                float l = ab.sqrMagnitude;
                if (l > 1e-12f)
                {
                    Vector3 dp = d - ab * (Vector3.Dot(d, ab) / l), op = ao - ab * (Vector3.Dot(ao, ab) / l);
                    float qa = Vector3.Dot(dp, dp), qb = Vector3.Dot(dp, op), qc = Vector3.Dot(op, op) - r * r, disc = qb * qb - qa * qc;
                    if (qa > 1e-12f && disc >= 0f)
                    {
                        float tc = (-qb - Mathf.Sqrt(disc)) / qa, s = Vector3.Dot(o + d * tc - a, ab) / l;
                        if (tc >= 0f && s >= 0f && s <= 1f && tc < t) t = tc;
                    }
                }
                if (t > maxDistance) return false;
                Vector3 p = o + d * t, q = OnSegment(a, b, p);
                normal = (p - q).normalized;
                point = q + normal * radius;
                return true;
            }
            Quaternion inverse = Quaternion.Inverse(rotation);
            if (!Slab(inverse * (o - center), inverse * d, half + Vector3.one * castRadius, out t, out Vector3 localNormal)) return false;
            normal = rotation * localNormal;
            if (castRadius <= 0f)
            {
                point = o + d * t;
                return t >= 0f && t <= maxDistance;
            }
            if (t < 0f)
            {
                if ((ClosestPoint(o) - o).magnitude <= castRadius) return false;
                t = 0f;
            }
            // From where the cast enters the box grown by the radius, advance to the rounded box: the gap never overshoots.
            for (int i = 0; i < 100 && t <= maxDistance; i++)
            {
                Vector3 p = o + d * t, q = ClosestPoint(p);
                float gap = (p - q).magnitude - castRadius;
                if (gap < 1e-4f)
                {
                    point = q;
                    if ((p - q).sqrMagnitude > 1e-12f) normal = (p - q).normalized;
                    return true;
                }
                t += gap;
            }
            return false;
        }

        static void SphereHit(Vector3 o, Vector3 d, Vector3 c, float r, ref float t)
        {
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d), disc = b * b - (m.sqrMagnitude - r * r);
            if (disc < 0f) return;
            float hit = -b - Mathf.Sqrt(disc);
            if (hit >= 0f && hit < t) t = hit;
        }

        // Ray against the box centred at the origin with half extents h; t < 0 when the ray starts inside.
        static bool Slab(Vector3 o, Vector3 d, Vector3 h, out float t, out Vector3 normal)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            t = 0f;
            normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                float oi = Get(o, i), di = Get(d, i), hi = Get(h, i);
                if (Math.Abs(di) < 1e-9f) { if (Math.Abs(oi) > hi) return false; continue; }
                float t1 = (-hi - oi) / di, t2 = (hi - oi) / di, sign = -1f;
                if (t1 > t2) { (t1, t2) = (t2, t1); sign = 1f; }
                if (t1 > tmin) { tmin = t1; normal = (i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward) * sign; }
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            if (tmax < 0f) return false;
            t = tmin;
            return true;
        }

        // Depth of the overlap of A into B (negative: the gap between them) and the direction that moves A out of B.
        internal static float Contact(PhysicsShape A, PhysicsShape B, out Vector3 normal)
        {
            if (!A.box && !B.box)
            {
                Segments(A.a, A.b, B.a, B.b, out Vector3 p, out Vector3 q);
                return Round(p - q, A.radius + B.radius, A.center - B.center, out normal);
            }
            if (A.box && B.box)
            {
                var axes = new Vector3[15];
                for (int i = 0; i < 3; i++)
                {
                    axes[i] = A.Axis(i);
                    axes[3 + i] = B.Axis(i);
                    for (int j = 0; j < 3; j++) axes[6 + 3 * i + j] = Vector3.Cross(A.Axis(i), B.Axis(j));
                }
                return Separation(A, B, axes, out normal);
            }
            if (A.box)
            {
                float depth = Contact(B, A, out normal);
                normal = -normal;
                return depth;
            }
            // Capsule A, box B: the point of the segment nearest the box (the distance is convex along the segment).
            float lo = 0f, hi = 1f;
            if ((A.b - A.a).sqrMagnitude > 1e-12f)
                for (int i = 0; i < 40; i++)
                {
                    float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                    Vector3 p1 = Vector3.LerpUnclamped(A.a, A.b, m1), p2 = Vector3.LerpUnclamped(A.a, A.b, m2);
                    if ((B.ClosestPoint(p1) - p1).sqrMagnitude <= (B.ClosestPoint(p2) - p2).sqrMagnitude) hi = m2; else lo = m1;
                }
            Vector3 near = Vector3.LerpUnclamped(A.a, A.b, (lo + hi) * 0.5f), onBox = B.ClosestPoint(near);
            if ((near - onBox).sqrMagnitude > 1e-10f) return Round(near - onBox, A.radius, A.center - B.center, out normal);
            // The segment reaches into the box: the least push along the box's faces (and the edges across the segment).
            Vector3 dir = A.b - A.a;
            return Separation(A, B, new[] { B.Axis(0), B.Axis(1), B.Axis(2), Vector3.Cross(dir, B.Axis(0)), Vector3.Cross(dir, B.Axis(1)), Vector3.Cross(dir, B.Axis(2)) }, out normal);
        }

        static float Round(Vector3 delta, float radii, Vector3 fallback, out Vector3 normal)
        {
            float m = delta.magnitude;
            normal = m > 1e-6f ? delta / m : fallback.sqrMagnitude > 1e-12f ? fallback.normalized : Vector3.up;
            return radii - m;
        }

        // Separating axes: the least push over the axes (negative when some axis separates them).
        static float Separation(PhysicsShape A, PhysicsShape B, Vector3[] axes, out Vector3 normal)
        {
            float best = float.PositiveInfinity;
            normal = Vector3.up;
            foreach (Vector3 axis in axes)
            {
                if (axis.sqrMagnitude < 1e-6f) continue;
                Vector3 n = axis.normalized;
                A.Project(n, out float minA, out float maxA);
                B.Project(n, out float minB, out float maxB);
                if (maxB - minA < best) { best = maxB - minA; normal = n; }
                if (maxA - minB < best) { best = maxA - minB; normal = -n; }
            }
            return best;
        }

        void Project(Vector3 n, out float min, out float max)
        {
            if (box)
            {
                float c = Vector3.Dot(center, n), r = 0f;
                for (int i = 0; i < 3; i++) r += Get(half, i) * Math.Abs(Vector3.Dot(Axis(i), n));
                min = c - r;
                max = c + r;
                return;
            }
            float da = Vector3.Dot(a, n), db = Vector3.Dot(b, n);
            min = Math.Min(da, db) - radius;
            max = Math.Max(da, db) + radius;
        }
    }
}
