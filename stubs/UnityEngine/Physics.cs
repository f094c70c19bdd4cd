// Stand-in for the Unity engine (not the real engine): colliders, layers and physics queries over boxes (a uniform grid keeps them fast).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Collider derives from Behaviour here; in Unity it is a Component with its own enabled
    /// property.
    /// </summary>
    public class Collider : Behaviour
    {
        internal Vector3 min, max;      // world bounds, kept by Physics
        internal long[] cells;          // grid cells holding this collider (null: none)
        internal int stamp;

        internal override void OnSceneAdd() => Physics.Add(this);
        internal virtual void Bounds(out Vector3 center, out Vector3 size) { center = Vector3.zero; size = Vector3.one; }
        internal bool Live => !destroyed && enabled && gameObject.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override void Bounds(out Vector3 c, out Vector3 s) { c = center; s = size; }
    }

    /// <summary>
    /// RaycastHit carries no normal, rigidbody or triangle data here, unlike Unity's.
    /// </summary>
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class LayerMask
    {
        /// <summary>
        /// Layer names come from this fixed table instead of the project's settings, and LayerMask
        /// is a static class here rather than Unity's struct.
        /// </summary>
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "Block", "PickUp", "Torch" };
        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
    }

    public static class Physics
    {
        const int DefaultMask = ~(1 << 2);
        const int MaxCellsPerCollider = 64;
        static readonly List<Collider> all = new List<Collider>();
        static readonly HashSet<Collider> dirty = new HashSet<Collider>(ReferenceEqualityComparer.Instance);
        static readonly Dictionary<long, List<Collider>> grid = new Dictionary<long, List<Collider>>();
        static readonly List<Collider> big = new List<Collider>();   // too large for the grid: always tested
        static int stamp;
        static Vector3 gridMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), gridMax = -gridMin;

        internal static void Add(Collider c) { all.Add(c); dirty.Add(c); }
        internal static void Removed(Collider c) => dirty.Add(c);

        // By reference: destroyed objects compare equal to each other.
        static void RemoveRef(List<Collider> list, Collider c)
        {
            int i = list.FindIndex(x => ReferenceEquals(x, c));
            if (i >= 0) list.RemoveAt(i);
        }

        internal static void Clear()
        {
            all.Clear(); dirty.Clear(); grid.Clear(); big.Clear();
            gridMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue); gridMax = -gridMin;
        }

        // A transform (or its activity) changed: the colliders below it need new bounds.
        internal static void MarkMoved(Transform t)
        {
            if (all.Count == 0 || t.gameObject.isAsset) return;
            foreach (var c in t.gameObject.components) if (c is Collider col) dirty.Add(col);
            foreach (var child in t.children) MarkMoved(child);
        }

        static long Key(int x, int y, int z) => ((long)(x & 0x1FFFFF) << 42) | ((long)(y & 0x1FFFFF) << 21) | (long)(z & 0x1FFFFF);
        static int Cell(float v) => (int)Math.Floor(v);

        static void Sync()
        {
            if (dirty.Count == 0) return;
            foreach (var c in dirty)
            {
                if (c.cells != null)
                {
                    foreach (var k in c.cells) RemoveRef(grid[k], c);
                    c.cells = null;
                }
                RemoveRef(big, c);
                if (c.destroyed) { RemoveRef(all, c); continue; }
                c.Bounds(out Vector3 center, out Vector3 size);
                Transform t = c.transform;
                Vector3 wc = t.TransformPoint(center), e = Vector3.Scale(t.lossyScale, size) * 0.5f;
                Quaternion r = t.rotation;
                Vector3 ax = r * Vector3.right, ay = r * Vector3.up, az = r * Vector3.forward;
                // A rotated box is widened to the axis-aligned box around it, and every query
                // tests that wider box. Hits can therefore land in its empty corners, where Unity
                // tests the oriented box and finds none.
                var ext = new Vector3(
                    Math.Abs(ax.x * e.x) + Math.Abs(ay.x * e.y) + Math.Abs(az.x * e.z),
                    Math.Abs(ax.y * e.x) + Math.Abs(ay.y * e.y) + Math.Abs(az.y * e.z),
                    Math.Abs(ax.z * e.x) + Math.Abs(ay.z * e.y) + Math.Abs(az.z * e.z));
                c.min = wc - ext; c.max = wc + ext;
                int x0 = Cell(c.min.x), y0 = Cell(c.min.y), z0 = Cell(c.min.z), x1 = Cell(c.max.x), y1 = Cell(c.max.y), z1 = Cell(c.max.z);
                if ((long)(x1 - x0 + 1) * (y1 - y0 + 1) * (z1 - z0 + 1) > MaxCellsPerCollider) { big.Add(c); continue; }
                var keys = new List<long>();
                for (int x = x0; x <= x1; x++) for (int y = y0; y <= y1; y++) for (int z = z0; z <= z1; z++)
                        {
                            long k = Key(x, y, z);
                            if (!grid.TryGetValue(k, out var list)) grid[k] = list = new List<Collider>();
                            list.Add(c);
                            keys.Add(k);
                        }
                c.cells = keys.ToArray();
                gridMin = Vector3.Min(gridMin, c.min); gridMax = Vector3.Max(gridMax, c.max);
            }
            dirty.Clear();
        }

        // Live colliders on the mask whose cells meet the box [lo, hi], each once.
        static IEnumerable<Collider> Candidates(Vector3 lo, Vector3 hi, int mask, int queryStamp)
        {
            foreach (var c in big) if (c.stamp != queryStamp) { c.stamp = queryStamp; if (Accept(c, mask)) yield return c; }
            lo = Vector3.Max(lo, gridMin); hi = Vector3.Min(hi, gridMax);
            if (lo.x > hi.x || lo.y > hi.y || lo.z > hi.z) yield break;
            int x0 = Cell(lo.x), y0 = Cell(lo.y), z0 = Cell(lo.z), x1 = Cell(hi.x), y1 = Cell(hi.y), z1 = Cell(hi.z);
            if ((long)(x1 - x0 + 1) * (y1 - y0 + 1) * (z1 - z0 + 1) > all.Count)
            {
                foreach (var c in all)
                    if (c.stamp != queryStamp && c.cells != null && c.max.x >= lo.x && c.min.x <= hi.x && c.max.y >= lo.y && c.min.y <= hi.y && c.max.z >= lo.z && c.min.z <= hi.z)
                    { c.stamp = queryStamp; if (Accept(c, mask)) yield return c; }
                yield break;
            }
            for (int x = x0; x <= x1; x++) for (int y = y0; y <= y1; y++) for (int z = z0; z <= z1; z++)
                    {
                        if (!grid.TryGetValue(Key(x, y, z), out var list)) continue;
                        foreach (var c in list) if (c.stamp != queryStamp) { c.stamp = queryStamp; if (Accept(c, mask)) yield return c; }
                    }
        }

        static bool Accept(Collider c, int mask) => (mask & (1 << c.gameObject.layer)) != 0 && c.Live;

        // Colliders along a segment, found cell by cell in unit steps.
        static List<Collider> AlongRay(Vector3 o, Vector3 d, float dist, float r, int mask)
        {
            Sync();
            int s = ++stamp;
            var found = new List<Collider>();
            var pad = new Vector3(r, r, r);
            float t0 = 0, t1 = dist;
            if (!ClipToBox(o, d, gridMin - pad, gridMax + pad, ref t0, ref t1)) { found.AddRange(Candidates(o - pad, o + pad, mask, s)); return found; }
            if (t1 - t0 > 64) { found.AddRange(all.Where(c => Accept(c, mask))); return found; }   // long rays: test every collider
            for (float t = t0; t <= t1; t += 1f)
            {
                Vector3 a = o + d * t, b = o + d * Math.Min(t + 1f, t1);
                found.AddRange(Candidates(Vector3.Min(a, b) - pad, Vector3.Max(a, b) + pad, mask, s));
            }
            return found;
        }

        static bool ClipToBox(Vector3 o, Vector3 d, Vector3 lo, Vector3 hi, ref float t0, ref float t1)
        {
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f) { if (o[i] < lo[i] || o[i] > hi[i]) return false; continue; }
                float a = (lo[i] - o[i]) / d[i], b = (hi[i] - o[i]) / d[i];
                if (a > b) (a, b) = (b, a);
                t0 = Math.Max(t0, a); t1 = Math.Min(t1, b);
                if (t0 > t1) return false;
            }
            return true;
        }

        // Entry distance of the ray into the collider's box grown by r; rays starting inside don't hit it (as in Unity).
        static bool Hit(Collider c, Vector3 o, Vector3 d, float dist, float r, out RaycastHit hit)
        {
            hit = default;
            var pad = new Vector3(r, r, r);
            float t0 = float.NegativeInfinity, t1 = float.PositiveInfinity;
            // Sphere sweeps grow the box by r on every axis, which makes a cube rather than a
            // rounded shape. A sphere passing near an edge or corner can hit here and miss in
            // Unity.
            if (!ClipToBox(o, d, c.min - pad, c.max + pad, ref t0, ref t1) || t0 < 0 || t0 > dist) return false;
            hit = new RaycastHit { collider = c, point = Vector3.Min(Vector3.Max(o + d * t0, c.min), c.max), distance = t0 };
            return true;
        }

        static bool Overlaps(Collider c, Vector3 p, float r)
        {
            Vector3 q = Vector3.Min(Vector3.Max(p, c.min), c.max);
            return (q - p).sqrMagnitude <= r * r;
        }

        static RaycastHit[] Cast(Vector3 o, Vector3 dir, float dist, float r, int mask, bool includeOverlaps)
        {
            Vector3 d = dir.normalized;
            var hits = new List<RaycastHit>();
            foreach (var c in AlongRay(o, d, dist, r, mask))
            {
                if (r > 0 && Overlaps(c, o, r)) { if (includeOverlaps) hits.Add(new RaycastHit { collider = c, distance = 0 }); }
                else if (Hit(c, o, d, dist, r, out var h)) hits.Add(h);
            }
            // Hits are sorted by distance here; Unity gives RaycastAll and SphereCastAll results
            // in no guaranteed order.
            return hits.OrderBy(h => h.distance).ToArray();
        }

        static bool First(RaycastHit[] hits, out RaycastHit hit) { hit = hits.Length > 0 ? hits[0] : default; return hits.Length > 0; }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray.origin, ray.direction, out hitInfo, Mathf.Infinity, DefaultMask);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => Raycast(origin, direction, out _, maxDistance, layerMask);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) => Raycast(origin, direction, out hitInfo, maxDistance, DefaultMask);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            First(Cast(origin, direction, maxDistance, 0, layerMask, false), out hitInfo);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance) => RaycastAll(origin, direction, maxDistance, DefaultMask);
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => Cast(origin, direction, maxDistance, 0, layerMask, false);

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask) =>
            Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask);

        // A sweep ignores colliders the sphere already overlaps at its start; distance 0 is an overlap test.
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance) =>
            First(maxDistance <= 0 ? SphereCastAll(origin, radius, direction, 0, DefaultMask) : Cast(origin, direction, maxDistance, radius, DefaultMask, false), out hitInfo);
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance) => SphereCastAll(origin, radius, direction, maxDistance, DefaultMask);
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask) =>
            Cast(origin, direction, Math.Max(maxDistance, 0), radius, layerMask, true);

        public static bool CheckSphere(Vector3 position, float radius) => CheckSphere(position, radius, DefaultMask);
        public static bool CheckSphere(Vector3 position, float radius, int layerMask)
        {
            Sync();
            var pad = new Vector3(radius, radius, radius);
            return Candidates(position - pad, position + pad, layerMask, ++stamp).Any(c => Overlaps(c, position, radius));
        }
    }
}
