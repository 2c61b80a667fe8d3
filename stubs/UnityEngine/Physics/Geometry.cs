// Stand-in for the engine's collision geometry (its physics library's shape tests): world shapes, ray and sweep tests, overlap and distance.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only boxes, spheres and capsules have a shape here; Unity also has mesh, terrain and wheel
    /// colliders.
    /// </summary>
    internal enum ShapeKind { Box, Sphere, Capsule }

    // A collider's shape in world space: a box (centre, unit axes, half extents), or a core (point or segment) with a radius.
    internal struct Shape
    {
        public ShapeKind kind;
        public Vector3 c, p0, p1, ax, ay, az, e, min, max;
        public float r;

        public static Shape Box(Vector3 c, Vector3 ax, Vector3 ay, Vector3 az, Vector3 e)
        {
            Shape s = new Shape { kind = ShapeKind.Box, c = c, p0 = c, p1 = c, ax = ax, ay = ay, az = az, e = e };
            Vector3 h = new Vector3(Math.Abs(ax.x) * e.x + Math.Abs(ay.x) * e.y + Math.Abs(az.x) * e.z,
                Math.Abs(ax.y) * e.x + Math.Abs(ay.y) * e.y + Math.Abs(az.y) * e.z,
                Math.Abs(ax.z) * e.x + Math.Abs(ay.z) * e.y + Math.Abs(az.z) * e.z);
            s.min = c - h; s.max = c + h;
            return s;
        }
        public static Shape Capsule(Vector3 p0, Vector3 p1, float r)
        {
            Shape s = new Shape { kind = p0 == p1 ? ShapeKind.Sphere : ShapeKind.Capsule, c = (p0 + p1) * 0.5f, p0 = p0, p1 = p1, r = r };
            if (s.kind == ShapeKind.Sphere) s.p0 = s.p1 = s.c;
            Vector3 rr = new Vector3(r, r, r);
            s.min = Geo.Min(p0, p1) - rr; s.max = Geo.Max(p0, p1) + rr;
            return s;
        }
        public float Volume
        {
            get
            {
                if (kind == ShapeKind.Box) return 8f * e.x * e.y * e.z;
                return 4f / 3f * Mathf.PI * r * r * r + Mathf.PI * r * r * (p1 - p0).magnitude;
            }
        }
    }

    // The world matrix of each transform, kept while its local values and its parents' are unchanged, so the many
    // queries a frame makes don't rebuild matrices up the hierarchy every time.
    internal sealed class Xf
    {
        public Vector3 lp, ls, c0, c1, c2, t;
        public Quaternion lr;
        public Transform parent;
        public int ver = -1, pver;
        public Vector3 Point(Vector3 p) { return c0 * p.x + c1 * p.y + c2 * p.z + t; }
        public Vector3 Vector(Vector3 v) { return c0 * v.x + c1 * v.y + c2 * v.z; }

        static readonly Dictionary<Transform, Xf> cache = new Dictionary<Transform, Xf>(ReferenceEqualityComparer.Instance);
        static int versions;

        internal static void Clear() { cache.Clear(); }
        internal static void Purge()
        {
            List<Transform> dead = null;
            foreach (Transform k in cache.Keys) if (k.destroyed) (dead = dead ?? new List<Transform>()).Add(k);
            if (dead != null) foreach (Transform k in dead) cache.Remove(k);
        }

        internal static Xf Of(Transform tr)
        {
            Xf x;
            if (!cache.TryGetValue(tr, out x)) cache[tr] = x = new Xf();
            Transform p = tr.parent;
            Xf px = ReferenceEquals(p, null) ? null : Of(p);
            Vector3 lp = tr.localPosition, ls = tr.localScale;
            Quaternion lr = tr.localRotation;
            if (x.ver >= 0 && ReferenceEquals(x.parent, p) && (px == null || x.pver == px.ver) && Same(lp, x.lp) && Same(ls, x.ls)
                && lr.x == x.lr.x && lr.y == x.lr.y && lr.z == x.lr.z && lr.w == x.lr.w) return x;
            x.lp = lp; x.ls = ls; x.lr = lr; x.parent = p;
            Vector3 a = lr * new Vector3(ls.x, 0, 0), b = lr * new Vector3(0, ls.y, 0), c = lr * new Vector3(0, 0, ls.z);
            if (px == null) { x.c0 = a; x.c1 = b; x.c2 = c; x.t = lp; }
            else { x.c0 = px.Vector(a); x.c1 = px.Vector(b); x.c2 = px.Vector(c); x.t = px.Point(lp); x.pver = px.ver; }
            x.ver = ++versions;
            return x;
        }
        static bool Same(Vector3 a, Vector3 b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
    }

    internal static class Geo
    {
        public static Vector3 Min(Vector3 a, Vector3 b) { return new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z)); }
        public static Vector3 Max(Vector3 a, Vector3 b) { return new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z)); }
        public static bool AabbOverlap(in Shape a, in Shape b)
        {
            return a.min.x <= b.max.x && a.max.x >= b.min.x && a.min.y <= b.max.y && a.max.y >= b.min.y && a.min.z <= b.max.z && a.max.z >= b.min.z;
        }

        public static Vector3 OnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float l2 = Vector3.Dot(ab, ab);
            if (l2 < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l2);
        }

        // Closest points of segments p1-q1 and p2-q2.
        public static void SegSeg(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r), s, t;
            const float eps = 1e-12f;
            if (a <= eps && e <= eps) { c1 = p1; c2 = p2; return; }
            if (a <= eps) { s = 0; t = Mathf.Clamp01(f / e); }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= eps) { t = 0; s = Mathf.Clamp01(-c / a); }
                else
                {
                    float b = Vector3.Dot(d1, d2), denom = a * e - b * b;
                    s = denom > eps ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f) { t = 0f; s = Mathf.Clamp01(-c / a); }
                    else if (t > 1f) { t = 1f; s = Mathf.Clamp01((b - c) / a); }
                }
            }
            c1 = p1 + d1 * s; c2 = p2 + d2 * t;
        }

        public static Vector3 Local(in Shape b, Vector3 p)
        {
            Vector3 d = p - b.c;
            return new Vector3(Vector3.Dot(d, b.ax), Vector3.Dot(d, b.ay), Vector3.Dot(d, b.az));
        }
        public static Vector3 World(in Shape b, Vector3 l) { return b.c + b.ax * l.x + b.ay * l.y + b.az * l.z; }

        public static Vector3 OnBox(in Shape b, Vector3 p)
        {
            Vector3 l = Local(b, p);
            return World(b, new Vector3(Mathf.Clamp(l.x, -b.e.x, b.e.x), Mathf.Clamp(l.y, -b.e.y, b.e.y), Mathf.Clamp(l.z, -b.e.z, b.e.z)));
        }

        // For a point inside a box: the outward normal of the nearest face and the depth below it.
        public static Vector3 FaceOut(in Shape b, Vector3 p, out float depth)
        {
            Vector3 l = Local(b, p);
            float dx = b.e.x - Math.Abs(l.x), dy = b.e.y - Math.Abs(l.y), dz = b.e.z - Math.Abs(l.z);
            if (dx <= dy && dx <= dz) { depth = dx; return b.ax * (l.x < 0 ? -1f : 1f); }
            if (dy <= dz) { depth = dy; return b.ay * (l.y < 0 ? -1f : 1f); }
            depth = dz; return b.az * (l.z < 0 ? -1f : 1f);
        }

        // Closest points between segment a-b and a box; the distance is convex along the segment, so a ternary search finds it.
        public static void SegBox(Vector3 a, Vector3 b, in Shape box, out Vector3 onSeg, out Vector3 onBox)
        {
            if ((b - a).sqrMagnitude < 1e-12f) { onSeg = a; onBox = OnBox(box, a); return; }
            float lo = 0f, hi = 1f;
            for (int i = 0; i < 40; i++)
            {
                float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                Vector3 q1 = Vector3.LerpUnclamped(a, b, m1), q2 = Vector3.LerpUnclamped(a, b, m2);
                if ((q1 - OnBox(box, q1)).sqrMagnitude <= (q2 - OnBox(box, q2)).sqrMagnitude) hi = m2; else lo = m1;
            }
            onSeg = Vector3.LerpUnclamped(a, b, (lo + hi) * 0.5f);
            onBox = OnBox(box, onSeg);
        }

        // Closest points between the core of a (a point or segment; a must not be a box) and the core of b (or b's box).
        public static float CoreClosest(in Shape a, in Shape b, out Vector3 pa, out Vector3 pb)
        {
            if (b.kind == ShapeKind.Box) SegBox(a.p0, a.p1, b, out pa, out pb);
            else SegSeg(a.p0, a.p1, b.p0, b.p1, out pa, out pb);
            return (pa - pb).magnitude;
        }

        // Whether two shapes overlap; normal points from b toward a, point lies between their surfaces.
        public static bool Overlap(in Shape a, in Shape b, out Vector3 point, out Vector3 normal)
        {
            if (a.kind == ShapeKind.Box && b.kind == ShapeKind.Box) return BoxBox(a, b, out point, out normal);
            if (a.kind == ShapeKind.Box)
            {
                bool hit = Overlap(b, a, out point, out normal);
                normal = -normal;
                return hit;
            }
            Vector3 pa, pb;
            float d = CoreClosest(a, b, out pa, out pb);
            float rb = b.kind == ShapeKind.Box ? 0f : b.r;
            if (d > a.r + rb) { point = pa; normal = Vector3.up; return false; }
            if (d > 1e-6f)
            {
                normal = (pa - pb) / d;
                point = ((pa - normal * a.r) + (pb + normal * rb)) * 0.5f;
            }
            else if (b.kind == ShapeKind.Box) { float depth; normal = FaceOut(b, pa, out depth); point = pa; }
            else { normal = Vector3.up; point = pa; }
            return true;
        }

        // Separating-axis test of two oriented boxes; the contact normal is the axis of least penetration.
        static bool BoxBox(in Shape a, in Shape b, out Vector3 point, out Vector3 normal)
        {
            Vector3 t = b.c - a.c;
            float best = float.MaxValue;
            Vector3 bestAxis = Vector3.up;
            point = a.c; normal = Vector3.up;
            for (int i = 0; i < 15; i++)
            {
                Vector3 l;
                if (i < 3) l = Axis(a, i);
                else if (i < 6) l = Axis(b, i - 3);
                else
                {
                    l = Vector3.Cross(Axis(a, (i - 6) / 3), Axis(b, (i - 6) % 3));
                    float m = l.magnitude;
                    if (m < 1e-5f) continue;
                    l /= m;
                }
                float ra = a.e.x * Math.Abs(Vector3.Dot(a.ax, l)) + a.e.y * Math.Abs(Vector3.Dot(a.ay, l)) + a.e.z * Math.Abs(Vector3.Dot(a.az, l));
                float rb = b.e.x * Math.Abs(Vector3.Dot(b.ax, l)) + b.e.y * Math.Abs(Vector3.Dot(b.ay, l)) + b.e.z * Math.Abs(Vector3.Dot(b.az, l));
                float s = Vector3.Dot(t, l), pen = ra + rb - Math.Abs(s);
                if (pen < 0f) return false;
                if (pen < best - 1e-6f) { best = pen; bestAxis = s > 0 ? -l : l; }
            }
            normal = bestAxis;
            Vector3 p1 = OnBox(a, b.c), p2 = OnBox(b, p1);
            point = (p1 + p2) * 0.5f;
            return true;
        }
        static Vector3 Axis(in Shape b, int i) { return i == 0 ? b.ax : i == 1 ? b.ay : b.az; }

        // Distance from a point to a shape's surface (zero or less inside).
        public static float PointDistance(in Shape s, Vector3 p)
        {
            if (s.kind == ShapeKind.Box) return (p - OnBox(s, p)).magnitude;
            return (p - OnSegment(s.p0, s.p1, p)).magnitude - s.r;
        }

        public static Vector3 ClosestPoint(in Shape s, Vector3 p)
        {
            if (s.kind == ShapeKind.Box) return OnBox(s, p);
            Vector3 q = OnSegment(s.p0, s.p1, p), d = p - q;
            float m = d.magnitude;
            return m <= s.r ? p : q + d * (s.r / m);
        }

        // ---- rays (direction of unit length); a ray starting inside a shape doesn't hit it, as in the engine ----

        public static bool RayAabb(Vector3 o, Vector3 d, Vector3 min, Vector3 max, float maxDist, out float t0, out float t1)
        {
            t0 = 0f; t1 = maxDist;
            for (int i = 0; i < 3; i++)
            {
                float oi = o[i], di = d[i], lo = min[i], hi = max[i];
                if (Math.Abs(di) < 1e-12f) { if (oi < lo || oi > hi) return false; continue; }
                float a = (lo - oi) / di, b = (hi - oi) / di;
                if (a > b) { float x = a; a = b; b = x; }
                if (a > t0) t0 = a;
                if (b < t1) t1 = b;
                if (t0 > t1) return false;
            }
            return true;
        }

        public static bool Ray(in Shape s, Vector3 o, Vector3 d, float maxDist, out float dist, out Vector3 normal)
        {
            dist = 0f; normal = Vector3.zero;
            float t0, t1;
            if (!RayAabb(o, d, s.min, s.max, maxDist, out t0, out t1)) return false;
            bool hit;
            if (s.kind == ShapeKind.Box) hit = RayBox(s, o, d, out dist, out normal);
            else if (s.kind == ShapeKind.Sphere) hit = RaySphere(s.c, s.r, o, d, out dist, out normal);
            else hit = RayCapsule(s, o, d, out dist, out normal);
            return hit && dist <= maxDist;
        }

        static bool RaySphere(Vector3 c, float r, Vector3 o, Vector3 d, out float dist, out Vector3 normal)
        {
            dist = 0f; normal = Vector3.zero;
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d), cc = Vector3.Dot(m, m) - r * r;
            if (cc <= 0f || b > 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            dist = Math.Max(0f, -b - Mathf.Sqrt(disc));
            normal = ((o + d * dist) - c).normalized;
            return true;
        }

        static bool RayCapsule(in Shape s, Vector3 o, Vector3 d, out float dist, out Vector3 normal)
        {
            dist = float.MaxValue; normal = Vector3.zero;
            if ((o - OnSegment(s.p0, s.p1, o)).sqrMagnitude <= s.r * s.r) return false;
            Vector3 u = s.p1 - s.p0;
            float len = u.magnitude;
            Vector3 n = u / len, m = o - s.p0;
            Vector3 dp = d - n * Vector3.Dot(d, n), mp = m - n * Vector3.Dot(m, n);
            float a = Vector3.Dot(dp, dp), b = Vector3.Dot(mp, dp), c = Vector3.Dot(mp, mp) - s.r * s.r;
            bool hit = false;
            if (a > 1e-12f && b * b - a * c >= 0f)
            {
                float t = (-b - Mathf.Sqrt(b * b - a * c)) / a;
                float h = Vector3.Dot(m + d * t, n);
                if (t >= 0f && h >= 0f && h <= len)
                {
                    dist = t; hit = true;
                    Vector3 p = o + d * t;
                    normal = (p - (s.p0 + n * h)).normalized;
                }
            }
            float ts; Vector3 ns;
            if (RaySphere(s.p0, s.r, o, d, out ts, out ns) && ts < dist) { dist = ts; normal = ns; hit = true; }
            if (RaySphere(s.p1, s.r, o, d, out ts, out ns) && ts < dist) { dist = ts; normal = ns; hit = true; }
            return hit;
        }

        static bool RayBox(in Shape s, Vector3 o, Vector3 d, out float dist, out Vector3 normal)
        {
            dist = 0f; normal = Vector3.zero;
            Vector3 lo = Local(s, o), ld = new Vector3(Vector3.Dot(d, s.ax), Vector3.Dot(d, s.ay), Vector3.Dot(d, s.az));
            if (Math.Abs(lo.x) <= s.e.x && Math.Abs(lo.y) <= s.e.y && Math.Abs(lo.z) <= s.e.z) return false;
            float tmin = float.MinValue, tmax = float.MaxValue;
            int axis = -1; float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                float oi = lo[i], di = ld[i], ei = s.e[i];
                if (Math.Abs(di) < 1e-12f) { if (oi < -ei || oi > ei) return false; continue; }
                float a = (-ei - oi) / di, b = (ei - oi) / di;
                if (a > b) { float x = a; a = b; b = x; }
                if (a > tmin) { tmin = a; axis = i; sign = di > 0f ? -1f : 1f; }
                if (b < tmax) tmax = b;
                if (tmin > tmax) return false;
            }
            if (axis < 0 || tmin < 0f) return false;
            dist = tmin;
            normal = Axis(s, axis) * sign;
            return true;
        }

        // ---- sweeps: the swept shape is a core (point or segment) with radius rs moved along unit direction d ----

        static float SweepGap(Vector3 q0, Vector3 q1, float rs, in Shape target, Vector3 d, float s)
        {
            Vector3 a = q0 + d * s, b = q1 + d * s, pa, pb;
            float dist;
            if (target.kind == ShapeKind.Box) { SegBox(a, b, target, out pa, out pb); dist = (pa - pb).magnitude; }
            else { SegSeg(a, b, target.p0, target.p1, out pa, out pb); dist = (pa - pb).magnitude - target.r; }
            return dist - rs;
        }

        // The first distance along d at which the swept shape touches target: 0 when they overlap at the start
        // (initial = true), otherwise the contact point on target's surface and its normal (pointing back at the sweep).
        public static bool Sweep(Vector3 q0, Vector3 q1, float rs, Vector3 d, float maxDist, in Shape target, out float dist, out Vector3 point, out Vector3 normal, out bool initial)
        {
            dist = 0f; point = Vector3.zero; normal = -d; initial = false;
            Vector3 half = (Max(q0, q1) - Min(q0, q1)) * 0.5f + new Vector3(rs, rs, rs), mid = (q0 + q1) * 0.5f;
            float lo, hi;
            if (!RayAabb(mid, d, target.min - half, target.max + half, maxDist, out lo, out hi)) return false;
            if (SweepGap(q0, q1, rs, target, d, 0f) <= 0f) { initial = true; return true; }
            float a = lo, b = hi;
            for (int i = 0; i < 60 && b - a > 1e-6f; i++)
            {
                float m1 = a + (b - a) / 3f, m2 = b - (b - a) / 3f;
                if (SweepGap(q0, q1, rs, target, d, m1) <= SweepGap(q0, q1, rs, target, d, m2)) b = m2; else a = m1;
            }
            float sMin = (a + b) * 0.5f;
            if (SweepGap(q0, q1, rs, target, d, sMin) > 0f) return false;
            a = lo; b = sMin;
            for (int i = 0; i < 60 && b - a > 1e-7f; i++)
            {
                float m = (a + b) * 0.5f;
                if (SweepGap(q0, q1, rs, target, d, m) > 0f) a = m; else b = m;
            }
            dist = b;
            Vector3 c0 = q0 + d * dist, c1 = q1 + d * dist, pc, pt;
            if (target.kind == ShapeKind.Box) SegBox(c0, c1, target, out pc, out pt);
            else SegSeg(c0, c1, target.p0, target.p1, out pc, out pt);
            Vector3 n = pc - pt;
            normal = n.sqrMagnitude > 1e-12f ? n.normalized : -d;
            point = target.kind == ShapeKind.Box ? pt : pt + normal * target.r;
            return true;
        }
    }
}
