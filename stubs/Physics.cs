// Stand-in for Unity's physics (box colliders and scene queries): it only holds what the game's scripts call.
using System;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    /// <summary>A solid shape the queries find. The stand-in knows boxes only.</summary>
    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger;

        protected Collider() => Physics.Forget();

        /// <summary>The shape where its transform is now.</summary>
        internal abstract Box Shape();

        public Bounds bounds => Shape().Bounds;

        /// <summary>The point of the collider nearest to position; position itself when it is inside.</summary>
        public Vector3 ClosestPoint(Vector3 position) => Shape().Closest(position);
    }

    /// <summary>A box (center, size) in its transform's space: moved, turned and scaled with it.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Box Shape() => Box.Of(this, center, size);
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
    }

    /// <summary>An oriented box in world space: its centre, unit axes and half sizes along them.</summary>
    internal struct Box
    {
        public Collider Collider;
        public Vector3 Centre, X, Y, Z, Half;
        public float Reach;   // the radius of the ball round it, for quick refusals

        public static Box Of(Component owner, Vector3 center, Vector3 size)
        {
            Transform t = owner.transform;
            Quaternion r = t.rotation;
            Vector3 k = t.lossyScale;
            var b = new Box
            {
                Collider = owner as Collider,
                Centre = t.TransformPoint(center),
                X = r * Vector3.right,
                Y = r * Vector3.up,
                Z = r * Vector3.forward,
                Half = new Vector3(MathF.Abs(k.x * size.x), MathF.Abs(k.y * size.y), MathF.Abs(k.z * size.z)) * 0.5f,
            };
            b.Reach = b.Half.magnitude;
            return b;
        }

        /// <summary>Whether a ray (unit dir) grown by radius may come near it within max.</summary>
        public bool Near(Vector3 origin, Vector3 dir, float radius, float max)
        {
            Vector3 v = Centre - origin;
            float along = Vector3.Dot(v, dir), r = Reach + radius;
            return along > -r && along - r <= max && v.sqrMagnitude - along * along <= r * r;
        }

        public Vector3 Axis(int i) => i == 0 ? X : i == 1 ? Y : Z;
        public Vector3 Local(Vector3 p) => Turn(p - Centre);
        public Vector3 Turn(Vector3 v) => new Vector3(Vector3.Dot(v, X), Vector3.Dot(v, Y), Vector3.Dot(v, Z));
        public Vector3 World(Vector3 l) => Centre + X * l.x + Y * l.y + Z * l.z;

        public Vector3 Clamp(Vector3 l) => new Vector3(Math.Clamp(l.x, -Half.x, Half.x),
            Math.Clamp(l.y, -Half.y, Half.y), Math.Clamp(l.z, -Half.z, Half.z));

        public Vector3 Closest(Vector3 p) => World(Clamp(Local(p)));

        /// <summary>The world axis-aligned box around it.</summary>
        public Bounds Bounds
        {
            get
            {
                Vector3 e = new Vector3(
                    MathF.Abs(X.x) * Half.x + MathF.Abs(Y.x) * Half.y + MathF.Abs(Z.x) * Half.z,
                    MathF.Abs(X.y) * Half.x + MathF.Abs(Y.y) * Half.y + MathF.Abs(Z.y) * Half.z,
                    MathF.Abs(X.z) * Half.x + MathF.Abs(Y.z) * Half.y + MathF.Abs(Z.z) * Half.z);
                return new Bounds(Centre, e * 2f);
            }
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 2;
        public const int DefaultRaycastLayers = ~(1 << IgnoreRaycastLayer);
        public const int AllLayers = -1;
        public static bool queriesHitTriggers = true;

        // The colliders of the scene, and their shapes as the queries see them. While a frame runs the shapes
        // are taken once (at its first query, again after SyncTransforms), as Unity's physics scene only takes
        // transform moves at its step; between frames every query takes them anew.
        static Collider[] _colliders;
        static Box[] _boxes;
        static bool _inFrame;

        static Physics()
        {
            StandIn.FrameStarting += () => { _inFrame = true; Forget(); };
            StandIn.FrameEnded += () => { _inFrame = false; Forget(); };
            StandIn.Resetting += () => { _inFrame = false; Forget(); queriesHitTriggers = true; };
        }

        internal static void Forget()
        {
            _colliders = null;
            _boxes = null;
        }

        public static void SyncTransforms() => _boxes = null;

        static Box[] Boxes()
        {
            if (_boxes != null) return _boxes;
            _colliders ??= StandIn.All<Collider>();
            var boxes = new Box[_colliders.Length];
            int n = 0;
            foreach (var c in _colliders)
                if (c != null) boxes[n++] = c.Shape();
            Array.Resize(ref boxes, n);
            if (_inFrame) _boxes = boxes;
            return boxes;
        }

        static bool Counts(Collider c, int mask, QueryTriggerInteraction q)
        {
            if (c == null || !c.enabled) return false;
            GameObject go = c.gameObject;
            if (!go.activeInHierarchy || ((1 << go.layer) & mask) == 0) return false;
            return !c.isTrigger || q == QueryTriggerInteraction.Collide
                || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            float length = direction.magnitude;
            if (length < 1e-12f) return false;
            Vector3 dir = direction / length;
            bool found = false;
            foreach (var b in Boxes())
            {
                if (!b.Near(origin, dir, 0f, maxDistance) || !Counts(b.Collider, layerMask, queryTriggerInteraction)) continue;
                // A ray that starts inside a box does not hit it.
                if (!Slab(b.Local(origin), b.Turn(dir), b.Half, out float t, out int face) || t < 0f || t > maxDistance)
                    continue;
                if (found && t >= hitInfo.distance) continue;
                found = true;
                hitInfo = new RaycastHit
                {
                    point = origin + dir * t,
                    normal = b.Axis(face >> 1) * ((face & 1) == 0 ? -1f : 1f),
                    distance = t,
                    collider = b.Collider,
                };
            }
            return found;
        }

        /// <summary>Sweeps a sphere along the ray. Boxes the sphere already overlaps at the start are not hit.</summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            if (radius <= 0f) return Raycast(origin, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = default;
            float length = direction.magnitude;
            if (length < 1e-12f) return false;
            Vector3 dir = direction / length;
            bool found = false;
            foreach (var b in Boxes())
            {
                if (!b.Near(origin, dir, radius, maxDistance) || !Counts(b.Collider, layerMask, queryTriggerInteraction)) continue;
                Vector3 o = b.Local(origin), d = b.Turn(dir);
                if ((b.Clamp(o) - o).sqrMagnitude < radius * radius) continue;
                // Quick refusal: the box grown by the radius on every side.
                if (!Slab(o, d, b.Half + Vector3.one * radius, out float t, out _) || t > maxDistance) continue;
                t = Sweep(o, d, b.Half, radius);
                if (float.IsPositiveInfinity(t) || t > maxDistance || (found && t >= hitInfo.distance)) continue;
                // The contact is the point of the box nearest the sphere's centre there; the normal points from it
                // to the centre (the face's normal on a face, rounded on edges and corners).
                Vector3 at = o + d * t, touch = b.Clamp(at);
                found = true;
                hitInfo = new RaycastHit
                {
                    point = b.World(touch),
                    normal = (b.World(at) - b.World(touch)).normalized,
                    distance = t,
                    collider = b.Collider,
                };
            }
            return found;
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo,
            int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Vector3 way = end - start;
            return Raycast(start, way, out hitInfo, way.magnitude, layerMask, queryTriggerInteraction);
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            foreach (var b in Boxes())
                if (Touches(b, position, radius) && Counts(b.Collider, layerMask, queryTriggerInteraction))
                    return true;
            return false;
        }

        /// <summary>Fills results with the colliders the sphere touches (as many as fit) and returns how many.</summary>
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results,
            int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            int n = 0;
            foreach (var b in Boxes())
            {
                if (n >= results.Length) break;
                if (Touches(b, position, radius) && Counts(b.Collider, layerMask, queryTriggerInteraction))
                    results[n++] = b.Collider;
            }
            return n;
        }

        static bool Touches(Box b, Vector3 p, float radius) => (b.Centre - p).magnitude <= b.Reach + radius
            && (b.Closest(p) - p).sqrMagnitude <= radius * radius;

        static float At(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;

        /// <summary>
        /// Ray (o, d) against the box of half sizes h about the origin: tIn is where it enters, face the face it
        /// enters by (axis * 2, + 1 on the positive side). False when the line misses or the box is behind.
        /// </summary>
        static bool Slab(Vector3 o, Vector3 d, Vector3 h, out float tIn, out int face)
        {
            tIn = float.NegativeInfinity;
            face = 0;
            float tOut = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float oi = At(o, i), di = At(d, i), hi = At(h, i);
                if (MathF.Abs(di) < 1e-12f)
                {
                    if (MathF.Abs(oi) > hi) return false;
                    continue;
                }
                float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
                float near = MathF.Min(t1, t2);
                if (near > tIn)
                {
                    tIn = near;
                    face = i * 2 + (di > 0f ? 0 : 1);
                }
                tOut = MathF.Min(tOut, MathF.Max(t1, t2));
            }
            return tIn <= tOut && tOut >= 0f;
        }

        /// <summary>
        /// Where a sphere of radius r moving from o along unit d first touches the box of half sizes h (all in the
        /// box's frame): the first hit of the ray on the box rounded by r, the union of the box grown across each
        /// face, a cylinder round each edge and a ball on each corner. Infinity when it never does.
        /// </summary>
        static float Sweep(Vector3 o, Vector3 d, Vector3 h, float r)
        {
            float best = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                Vector3 grown = h + (i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward) * r;
                if (Slab(o, d, grown, out float t, out _) && t >= 0f) best = MathF.Min(best, t);
                int j = (i + 1) % 3, k = (i + 2) % 3;
                float dj = At(d, j), dk = At(d, k), a = dj * dj + dk * dk;
                if (a < 1e-12f) continue;
                for (int s = 0; s < 4; s++)
                {
                    // The edge along axis i at (+-h_j, +-h_k).
                    float mj = At(o, j) - ((s & 1) == 0 ? -At(h, j) : At(h, j));
                    float mk = At(o, k) - ((s & 2) == 0 ? -At(h, k) : At(h, k));
                    float b = mj * dj + mk * dk, c = mj * mj + mk * mk - r * r, disc = b * b - a * c;
                    if (disc < 0f) continue;
                    t = (-b - MathF.Sqrt(disc)) / a;
                    if (t >= 0f && MathF.Abs(At(o, i) + At(d, i) * t) <= At(h, i)) best = MathF.Min(best, t);
                }
            }
            for (int n = 0; n < 8; n++)
            {
                Vector3 m = o - new Vector3((n & 1) == 0 ? -h.x : h.x, (n & 2) == 0 ? -h.y : h.y, (n & 4) == 0 ? -h.z : h.z);
                float b = Vector3.Dot(m, d), disc = b * b - (m.sqrMagnitude - r * r);
                if (disc < 0f) continue;
                float t = -b - MathF.Sqrt(disc);
                if (t >= 0f) best = MathF.Min(best, t);
            }
            return best;
        }
    }
}
