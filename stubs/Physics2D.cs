// Stand-in for the Unity engine: 2D bodies, circle and axis-aligned box colliders, queries and triggers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public Vector2 linearVelocity;
        /// <summary>
        /// Simulate below moves bodies by linearVelocity alone and reads none of these, so no
        /// gravity or damping acts, unlike Unity.
        /// </summary>
        public float gravityScale = 1f, linearDamping, angularDamping;
        internal Vector2? moveTarget;

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public void MovePosition(Vector2 target) => moveTarget = target;
    }

    public abstract class Collider2D : Component
    {
        public bool isTrigger;
        public bool enabled = true;

        internal Vector2 center => transform.position;
        internal abstract bool OverlapsCircle(Vector2 point, float radius);
        // Distance along a unit direction to where the ray enters the collider (0 from inside it), or null.
        internal abstract float? Enter(Vector2 origin, Vector2 direction);

        internal bool Overlaps(Collider2D other)
        {
            if (other is CircleCollider2D c) return OverlapsCircle(c.center, c.radius);
            if (this is CircleCollider2D self) return other.OverlapsCircle(self.center, self.radius);
            BoxCollider2D a = (BoxCollider2D)this, b = (BoxCollider2D)other;
            Vector2 d = a.center - b.center, s = (a.size + b.size) / 2;
            return Math.Abs(d.x) < s.x && Math.Abs(d.y) < s.y;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override bool OverlapsCircle(Vector2 point, float r) => Vector2.Distance(center, point) < radius + r;

        internal override float? Enter(Vector2 origin, Vector2 direction)
        {
            Vector2 m = origin - center;
            float b = Vector2.Dot(m, direction), c = Vector2.Dot(m, m) - radius * radius, disc = b * b - c;
            if (c < 0) return 0;
            if (disc < 0) return null;
            float t = -b - MathF.Sqrt(disc);
            return t >= 0 ? t : null;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);

        /// <summary>
        /// Bounds here come only from center and size, ignoring rotation, scale and offset, unlike
        /// Unity, where a box collider turns and scales with its object.
        /// </summary>
        Vector2 min => center - size / 2;
        Vector2 max => center + size / 2;

        internal override bool OverlapsCircle(Vector2 point, float r)
        {
            Vector2 closest = new Vector2(Math.Clamp(point.x, min.x, max.x), Math.Clamp(point.y, min.y, max.y));
            return Vector2.Distance(closest, point) < r;
        }

        bool Contains(Vector2 p) => p.x > min.x && p.x < max.x && p.y > min.y && p.y < max.y;

        internal override float? Enter(Vector2 origin, Vector2 direction)
        {
            if (Contains(origin)) return 0;
            float near = 0, far = float.PositiveInfinity;
            float[] o = { origin.x, origin.y }, d = { direction.x, direction.y }, lo = { min.x, min.y }, hi = { max.x, max.y };
            for (int i = 0; i < 2; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return null;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            return near <= far ? near : null;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public float distance;
    }

    public struct LayerMask
    {
        public int value;

        /// <summary>
        /// Only these named slots resolve, so built-in names such as Water or UI give -1 here,
        /// while Unity maps them to layers 4 and 5.
        /// </summary>
        static readonly string[] layers = { "Default", "", "Ignore Raycast", "", "", "", "Wall" };

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        public static int NameToLayer(string name) => Array.IndexOf(layers, name);

        public static int GetMask(params string[] names) =>
            names.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (mask, l) => mask | 1 << l);
    }

    public static class Physics2D
    {
        // Queries without a mask skip the "Ignore Raycast" layer, as in Unity.
        public const int DefaultRaycastLayers = ~(1 << 2);
        static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        internal static List<Collider2D> Colliders(int mask = -1) => Host.Active()
            .Where(go => (mask & 1 << go.layer) != 0)
            .SelectMany(go => go.components.OfType<Collider2D>()).Where(c => c.enabled).ToList();

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) =>
            Colliders(layerMask).Where(c => c.OverlapsCircle(point, radius)).ToArray();

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) =>
            OverlapCircleAll(point, radius, layerMask).FirstOrDefault();

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers) => RaycastAll(origin, direction, distance, layerMask).FirstOrDefault();

        // Hits come nearest first; a collider that holds the origin is hit first, at distance 0.
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers)
        {
            direction = direction.normalized;
            if (direction == Vector2.zero) return new RaycastHit2D[0];
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Colliders(layerMask))
                if (c.Enter(origin, direction) is float t && t <= distance)
                    hits.Add(new RaycastHit2D { collider = c, point = origin + direction * t, distance = t });
            return hits.OrderBy(h => h.distance).ToArray();
        }

        internal static void Clear() => touching.Clear();

        internal static void Simulate(float dt)
        {
            List<Collider2D> solid = Colliders().Where(c => !c.isTrigger).ToList();
            foreach (Rigidbody2D body in Host.Active().SelectMany(go => go.components).OfType<Rigidbody2D>().ToList())
            {
                Vector2 from = body.position, to = body.moveTarget ?? from + body.linearVelocity * dt;
                body.moveTarget = null;
                // A solid body slides along what blocks it, or stays where it is.
                foreach (Vector2 step in new[] { to, new Vector2(to.x, from.y), new Vector2(from.x, to.y), from })
                {
                    body.position = step;
                    if (!Blocked(body, solid)) break;
                }
            }

            var now = new HashSet<(Collider2D, Collider2D)>();
            List<Collider2D> all = Colliders();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                    if ((all[i].isTrigger || all[j].isTrigger) && all[i].gameObject != all[j].gameObject && all[i].Overlaps(all[j]))
                        now.Add(all[i].id < all[j].id ? (all[i], all[j]) : (all[j], all[i]));
            foreach (var (a, b) in now.Except(touching).ToList()) Host.Trigger("OnTriggerEnter2D", a, b);
            foreach (var (a, b) in touching.Except(now).ToList()) Host.Trigger("OnTriggerExit2D", a, b);
            touching.Clear();
            touching.UnionWith(now);
        }

        static bool Blocked(Rigidbody2D body, List<Collider2D> solid)
        {
            var own = solid.Where(c => c.gameObject == body.gameObject).ToList();
            return own.Count > 0 && solid.Any(other => other.gameObject != body.gameObject && own.Any(c => c.Overlaps(other)));
        }
    }
}
