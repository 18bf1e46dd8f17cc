// Stand-in for the Unity engine's 2D physics: a plain replacement written from the game's calls.
// Colliders are axis-aligned boxes (a collider's rotation is ignored); bodies integrate velocity,
// forces and torque, and are pushed out of the solid colliders they overlap.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float mass = 1;
        public float gravityScale = 1;
        public bool isKinematic;
        /// <summary>Degrees about z.</summary>
        public float rotation;
        public float angularVelocity;
        [NonSerialized] Vector2 force;
        [NonSerialized] float torque;
        [NonSerialized] internal Vector2 stepVelocity;

        public void AddTorque(float amount) { torque += amount; }

        /// <summary>A force in the body's own axes, turned by its rotation; it lasts one step.</summary>
        public void AddRelativeForce(Vector2 relativeForce) { force += (Vector2)(Quaternion.Euler(0, 0, rotation) * relativeForce); }

        internal void Integrate(float dt)
        {
            if (!isKinematic)
            {
                velocity += (Physics2D.gravity * gravityScale + force / mass) * dt;
                Collider2D box = GetComponentInChildren<Collider2D>();
                Vector3 size = box == null ? Vector3.one : box.bounds.size;
                float inertia = Mathf.Max(mass * (size.x * size.x + size.y * size.y) / 12f, 1e-4f);
                angularVelocity += torque / inertia * Mathf.Rad2Deg * dt;
            }
            force = Vector2.zero;
            torque = 0;
            stepVelocity = velocity;
            transform.position += (Vector3)(velocity * dt);
            // Angular velocity never decays here, while a Unity Rigidbody2D slows its spin through
            // angularDrag, which defaults to 0.05.
            rotation += angularVelocity * dt;
            transform.rotation = Quaternion.Euler(0, 0, rotation);
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
        /// <summary>The body on this object or the nearest parent.</summary>
        public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public Vector2 offset;

        /// <summary>Follows the transform's position and scale.</summary>
        public override Bounds bounds
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return new Bounds(transform.position + Vector3.Scale(offset, scale), new Vector3(Mathf.Abs(size.x * scale.x), Mathf.Abs(size.y * scale.y), 0));
            }
        }
    }

    /// <summary>Holds its connected body at the offset it had when connected, moving with this body.</summary>
    public class SpringJoint2D : Behaviour
    {
        /// <summary>
        /// Nothing in this stub reads this flag: colliders of the two jointed bodies are still
        /// pushed apart and sent contacts, while Unity skips collision between them unless it is
        /// set.
        /// </summary>
        public bool enableCollision;
        Rigidbody2D connected;
        [NonSerialized] Vector3 offset;

        public Rigidbody2D connectedBody
        {
            get { return connected; }
            set
            {
                connected = value;
                if (value != null) { offset = Quaternion.Inverse(transform.rotation) * (value.transform.position - transform.position); }
            }
        }

        internal void Hold()
        {
            if (connected == null) { return; }
            Rigidbody2D own = GetComponent<Rigidbody2D>();
            // The connected body is placed directly and given this body's velocity, with no spring
            // stretch, frequency or damping, unlike Unity's spring joint.
            connected.transform.position = transform.position + transform.rotation * offset;
            connected.velocity = own == null ? Vector2.zero : own.velocity;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public float distance;
        public Vector2 point;
    }

    public class Collision2D
    {
        public Collider2D collider;
        /// <summary>This side's velocity less the other's, before the push-out.</summary>
        public Vector2 relativeVelocity;
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static Vector2 gravity = new Vector2(0, -9.81f);
        internal static HashSet<Tuple<Collider2D, Collider2D>> contacts = new HashSet<Tuple<Collider2D, Collider2D>>();
        const float touch = 0.01f;

        static Collider2D[] Colliders() { return Engine.components.OfType<Collider2D>().Where(Engine.IsActive).ToArray(); }

        /// <summary>Moves the bodies, holds the joints, pushes bodies out of solids, then sends the contact messages.</summary>
        internal static void Step()
        {
            foreach (Rigidbody2D body in Engine.components.OfType<Rigidbody2D>().Where(Engine.IsActive).ToArray()) { body.Integrate(Time.deltaTime); }
            foreach (SpringJoint2D joint in Engine.components.OfType<SpringJoint2D>().Where(Engine.IsActive).ToArray()) { joint.Hold(); }
            Collider2D[] colliders = Colliders();
            Dictionary<Collider2D, Rigidbody2D> bodies = colliders.ToDictionary(c => c, c => c.attachedRigidbody);
            Collider2D[] solid = colliders.Where(c => !c.isTrigger).ToArray();
            for (int pass = 0; pass < 4; pass++)
            {
                for (int i = 0; i < solid.Length; i++)
                {
                    for (int j = i + 1; j < solid.Length; j++)
                    {
                        if (bodies[solid[i]] != bodies[solid[j]]) { PushOut(solid[i], bodies[solid[i]], solid[j], bodies[solid[j]]); }
                    }
                }
            }
            HashSet<Tuple<Collider2D, Collider2D>> now = new HashSet<Tuple<Collider2D, Collider2D>>();
            for (int i = 0; i < colliders.Length; i++)
            {
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (bodies[a] == bodies[b] || !Overlap(a.bounds, b.bounds, trigger ? 0 : touch)) { continue; }
                    Tuple<Collider2D, Collider2D> pair = Tuple.Create(a, b);
                    now.Add(pair);
                    if (contacts.Contains(pair)) { continue; }
                    if (trigger)
                    {
                        Notify(a, bodies[a], "OnTriggerEnter2D", b);
                        Notify(b, bodies[b], "OnTriggerEnter2D", a);
                        continue;
                    }
                    Vector2 va = bodies[a] == null ? Vector2.zero : bodies[a].stepVelocity;
                    Vector2 vb = bodies[b] == null ? Vector2.zero : bodies[b].stepVelocity;
                    // Kinematic and static pairs are sent collision messages here too, whereas
                    // Unity by default gives no collision callbacks between a kinematic body and a
                    // static or kinematic one.
                    Notify(a, bodies[a], "OnCollisionEnter2D", new Collision2D { collider = b, relativeVelocity = va - vb });
                    Notify(b, bodies[b], "OnCollisionEnter2D", new Collision2D { collider = a, relativeVelocity = vb - va });
                }
            }
            // Only trigger exits are sent; OnCollisionExit2D and the Stay messages never are here,
            // though Unity sends them.
            foreach (Tuple<Collider2D, Collider2D> pair in contacts.Where(p => !now.Contains(p) && (p.Item1.isTrigger || p.Item2.isTrigger)))
            {
                if (Engine.IsActive(pair.Item1) && Engine.IsActive(pair.Item2))
                {
                    Notify(pair.Item1, pair.Item1.attachedRigidbody, "OnTriggerExit2D", pair.Item2);
                    Notify(pair.Item2, pair.Item2.attachedRigidbody, "OnTriggerExit2D", pair.Item1);
                }
            }
            contacts = now;
        }

        /// <summary>A collider's messages go to its own object and, when that differs, to its body's object.</summary>
        static void Notify(Collider2D c, Rigidbody2D body, string message, object arg)
        {
            Engine.SendAll(c.gameObject, message, arg);
            if (body != null && body.gameObject != c.gameObject) { Engine.SendAll(body.gameObject, message, arg); }
        }

        static bool Overlap(Bounds a, Bounds b, float margin)
        {
            return a.min.x < b.max.x + margin && a.max.x > b.min.x - margin && a.min.y < b.max.y + margin && a.max.y > b.min.y - margin;
        }

        static bool Dynamic(Rigidbody2D body) { return body != null && !body.isKinematic; }

        /// <summary>
        /// Pushes two overlapping solids apart along the shallower axis, each dynamic body by the
        /// other's share of their mass (all of it against a static or kinematic one). Bodies that
        /// move into each other along that axis go on together, keeping their momentum; against a
        /// static or kinematic one a dynamic body loses its velocity into it.
        /// </summary>
        static void PushOut(Collider2D a, Rigidbody2D bodyA, Collider2D b, Rigidbody2D bodyB)
        {
            if (!Dynamic(bodyA) && !Dynamic(bodyB)) { return; }
            Bounds p = a.bounds, q = b.bounds;
            float dx = Mathf.Min(p.max.x - q.min.x, q.max.x - p.min.x), dy = Mathf.Min(p.max.y - q.min.y, q.max.y - p.min.y);
            if (dx <= 0 || dy <= 0) { return; }
            int axis = dx < dy ? 0 : 1;
            float side = (axis == 0 ? p.center.x < q.center.x : p.center.y < q.center.y) ? -1 : 1;
            float shareA = !Dynamic(bodyB) ? 1 : !Dynamic(bodyA) ? 0 : bodyB.mass / (bodyA.mass + bodyB.mass);
            Vector3 away = axis == 0 ? new Vector3(side * dx, 0) : new Vector3(0, side * dy);
            float va = Along(bodyA, axis), vb = Along(bodyB, axis);
            float together = shareA == 1 ? vb : shareA == 0 ? va : (bodyA.mass * va + bodyB.mass * vb) / (bodyA.mass + bodyB.mass);
            if (shareA > 0) { Separate(bodyA, away * shareA, axis, (va - vb) * side < 0, together); }
            if (shareA < 1) { Separate(bodyB, away * (shareA - 1), axis, (va - vb) * side < 0, together); }
        }

        static float Along(Rigidbody2D body, int axis) { return body == null ? 0 : axis == 0 ? body.velocity.x : body.velocity.y; }

        static void Separate(Rigidbody2D body, Vector3 move, int axis, bool closing, float together)
        {
            body.transform.position += move;
            if (closing && axis == 0) { body.velocity.x = together; }
            if (closing && axis == 1) { body.velocity.y = together; }
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return BoxCast(origin, Vector2.zero, 0, direction, distance, layerMask);
        }

        /// <summary>Sweeps the box; one that starts inside a collider hits it at distance 0. The nearest hit comes first.</summary>
        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            Vector2 dir = direction.normalized;
            // A miss returns this struct with distance Infinity and no collider, where Unity's
            // miss has every field at its default, so distance 0.
            RaycastHit2D best = new RaycastHit2D { distance = Mathf.Infinity };
            foreach (Collider2D c in Colliders().Where(c => (layerMask & 1 << c.gameObject.layer) != 0))
            {
                Bounds b = c.bounds;
                // The angle is ignored here: the box is always axis-aligned, where Unity turns it
                // by the angle.
                float t = Entry(origin, dir, (Vector2)b.min - size * 0.5f, (Vector2)b.max + size * 0.5f);
                if (t <= distance && t < best.distance) { best = new RaycastHit2D { collider = c, distance = t, point = origin + dir * t }; }
            }
            return best;
        }

        static float Entry(Vector2 origin, Vector2 dir, Vector2 min, Vector2 max)
        {
            float enter = 0, exit = Mathf.Infinity;
            float[] o = { origin.x, origin.y }, d = { dir.x, dir.y }, lo = { min.x, min.y }, hi = { max.x, max.y };
            for (int i = 0; i < 2; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) { return Mathf.Infinity; }
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                enter = Mathf.Max(enter, Mathf.Min(t1, t2));
                exit = Mathf.Min(exit, Mathf.Max(t1, t2));
                if (enter > exit) { return Mathf.Infinity; }
            }
            return enter;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            return Colliders().Where(c => (layerMask & 1 << c.gameObject.layer) != 0 && Near(c.bounds, point, radius)).ToArray();
        }

        static bool Near(Bounds b, Vector2 p, float radius)
        {
            Vector2 closest = new Vector2(Mathf.Clamp(p.x, b.min.x, b.max.x), Mathf.Clamp(p.y, b.min.y, b.max.y));
            return (closest - p).sqrMagnitude <= radius * radius;
        }
    }
}
