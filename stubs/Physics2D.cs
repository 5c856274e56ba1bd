// Stand-in for Unity's 2D physics: colliders as axis-aligned boxes and circles, the queries the
// scripts make, rigidbodies moved by gravity, forces and velocity, and collision messages. The only
// collision response is a dynamic body pushed out of what has no dynamic body, with friction and
// no bounce.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D
    {
        Dynamic,
        Kinematic,
        Static,
    }

    public enum ForceMode2D
    {
        Force,
        Impulse,
    }

    public enum CollisionDetectionMode2D
    {
        Discrete,
        Continuous,
    }

    public enum RigidbodyInterpolation2D
    {
        None,
        Interpolate,
        Extrapolate,
    }

    public abstract class Collider2D : Behaviour
    {
        public Vector2 offset;
        public bool isTrigger;
        public bool usedByEffector;
        public LayerMask excludeLayers;

        /// <summary>
        /// The axis-aligned world box around the shape: the offset scaled and turned with the
        /// transform, and around it the turned corners or the radius.
        /// </summary>
        public Bounds bounds => new Bounds(Center, HalfSize * 2f);

        internal Vector2 Center => transform.TransformPoint(offset);

        internal abstract Vector2 HalfSize { get; }

        public virtual Vector2 ClosestPoint(Vector2 position)
        {
            Bounds box = bounds;
            return new Vector2(Mathf.Clamp(position.x, box.min.x, box.max.x), Mathf.Clamp(position.y, box.min.y, box.max.y));
        }

        internal float DistanceTo(Vector2 point)
        {
            return Vector2.Distance(point, ClosestPoint(point));
        }

        internal Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override Vector2 HalfSize
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                Vector2 half = new Vector2(size.x * Mathf.Abs(scale.x), size.y * Mathf.Abs(scale.y)) * 0.5f;
                float radians = transform.rotation.eulerAngles.z * Mathf.Deg2Rad;
                float cos = Mathf.Abs(Mathf.Cos(radians));
                float sin = Mathf.Abs(Mathf.Sin(radians));
                return new Vector2((half.x * cos) + (half.y * sin), (half.x * sin) + (half.y * cos));
            }
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal float WorldRadius
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y));
            }
        }

        internal override Vector2 HalfSize => new Vector2(WorldRadius, WorldRadius);

        public override Vector2 ClosestPoint(Vector2 position)
        {
            Vector2 fromCenter = position - Center;
            return fromCenter.magnitude <= WorldRadius ? position : Center + (fromCenter.normalized * WorldRadius);
        }
    }

    public sealed class PlatformEffector2D : Behaviour
    {
        public bool useOneWay = true;
        public bool useOneWayGrouping;
        public float surfaceArc = 180f;
        public float rotationalOffset;
        public bool useSideFriction;
        public bool useSideBounce = true;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public struct ContactPoint2D
    {
        /// <summary>Points from the other collider towards the one that receives the message.</summary>
        public Vector2 normal { get; internal set; }
    }

    /// <summary>What one side of a contact learns of the other side.</summary>
    public sealed class Collision2D
    {
        private readonly ContactPoint2D[] contacts;

        internal Collision2D(Collider2D other, ContactPoint2D contact)
        {
            collider = other;
            rigidbody = other.attachedRigidbody;
            contacts = new[] { contact };
        }

        public Collider2D collider { get; }
        public Rigidbody2D rigidbody { get; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public int contactCount => contacts.Length;

        public ContactPoint2D GetContact(int index)
        {
            return contacts[index];
        }
    }

    public sealed class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType;
        public float gravityScale = 1f;
        public float mass = 1f;
        public Vector2 centerOfMass;
        public Vector2 linearVelocity;
        /// <summary>Degrees a second.</summary>
        public float angularVelocity;
        public bool freezeRotation;
        public bool useFullKinematicContacts;
        public CollisionDetectionMode2D collisionDetectionMode;
        public RigidbodyInterpolation2D interpolation;
        [NonSerialized] private Vector2 stepForce;
        [NonSerialized] private float stepTorque;

        private Vector2 WorldCenterOfMass => transform.TransformPoint(centerOfMass);

        /// <summary>
        /// From the body's box: mass times the sum of the squared sides over 12, taken about the
        /// centre of mass (plus mass times the squared distance from the box's centre to it).
        /// </summary>
        private float Inertia
        {
            get
            {
                TryGetComponent(out BoxCollider2D box);
                Vector2 side = box != null ? box.size : Vector2.one;
                Vector2 shift = (box != null ? box.offset : Vector2.zero) - centerOfMass;
                return mass * ((side.sqrMagnitude / 12f) + shift.sqrMagnitude);
            }
        }

        /// <summary>A Force adds to this step's force; an Impulse changes the velocity at once.</summary>
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse)
            {
                linearVelocity += force / mass;
            }
            else
            {
                stepForce += force;
            }
        }

        /// <summary>Also turns the body by the lever from its centre of mass.</summary>
        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force)
        {
            AddForce(force, mode);
            Vector2 lever = position - WorldCenterOfMass;
            AddTorque((lever.x * force.y) - (lever.y * force.x), mode);
        }

        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse)
            {
                angularVelocity += torque / Inertia * Mathf.Rad2Deg;
            }
            else
            {
                stepTorque += torque;
            }
        }

        public Vector2 GetPointVelocity(Vector2 point)
        {
            Vector2 lever = point - WorldCenterOfMass;
            float radians = angularVelocity * Mathf.Deg2Rad;
            return linearVelocity + new Vector2(-radians * lever.y, radians * lever.x);
        }

        /// <summary>
        /// A dynamic body takes gravity and this step's forces; a kinematic one moves by its velocity
        /// only; a static one stays. A body turns about its centre of mass.
        /// </summary>
        internal void Step(float dt)
        {
            if (bodyType == RigidbodyType2D.Dynamic)
            {
                linearVelocity += ((Physics2D.gravity * gravityScale) + (stepForce / mass)) * dt;
                angularVelocity += stepTorque / Inertia * dt * Mathf.Rad2Deg;
            }

            stepForce = Vector2.zero;
            stepTorque = 0f;
            if (freezeRotation)
            {
                angularVelocity = 0f;
            }

            if (bodyType == RigidbodyType2D.Static)
            {
                return;
            }

            Vector2 pivot = WorldCenterOfMass + (linearVelocity * dt);
            transform.position += (Vector3)(linearVelocity * dt);
            transform.TurnAbout(pivot, angularVelocity * dt);
        }

        internal bool ReportsContacts => bodyType == RigidbodyType2D.Dynamic || (bodyType == RigidbodyType2D.Kinematic && useFullKinematicContacts);
    }

    public static class Physics2D
    {
        /// <summary>The friction of Unity's default physics material.</summary>
        private const float Friction = 0.4f;

        public static Vector2 gravity = new Vector2(0f, -9.81f);
        private static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        private static IEnumerable<Collider2D> InMask(int layerMask)
        {
            return Engine.Live<Collider2D>().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0);
        }

        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask)
        {
            Vector2 half = size * 0.5f;
            return InMask(layerMask).Where(c => c is CircleCollider2D circle
                    ? Vector2.Distance(circle.Center, Clamp(circle.Center, point - half, point + half)) <= circle.WorldRadius
                    : Overlap(c.bounds, point - half, point + half)).ToArray();
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask)
        {
            return InMask(layerMask).Where(c => c.DistanceTo(point) <= radius).ToArray();
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            return CircleCast(origin, 0f, direction, distance, layerMask);
        }

        /// <summary>
        /// The nearest hit of a circle swept along the direction, against the bounds grown by its
        /// radius; a cast that starts inside a collider hits it at distance 0.
        /// </summary>
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            Vector2 along = direction.normalized;
            var nearest = new RaycastHit2D { distance = float.MaxValue };
            foreach (Collider2D collider in InMask(layerMask))
            {
                Bounds box = collider.bounds;
                float? hit = Sweep(origin, along, distance, (Vector2)box.min - (Vector2.one * radius), (Vector2)box.max + (Vector2.one * radius));
                if (hit.HasValue && hit.Value < nearest.distance)
                {
                    nearest = new RaycastHit2D { collider = collider, distance = hit.Value, point = collider.ClosestPoint(origin + (along * hit.Value)) };
                }
            }

            return nearest.collider == null ? default : nearest;
        }

        private static float? Sweep(Vector2 origin, Vector2 direction, float distance, Vector2 min, Vector2 max)
        {
            float enter = 0f;
            float exit = distance;
            for (int axis = 0; axis < 2; axis++)
            {
                float from = axis == 0 ? origin.x : origin.y;
                float step = axis == 0 ? direction.x : direction.y;
                float low = axis == 0 ? min.x : min.y;
                float high = axis == 0 ? max.x : max.y;
                if (Math.Abs(step) < 1e-7f)
                {
                    if (from < low || from > high)
                    {
                        return null;
                    }

                    continue;
                }

                float t1 = (low - from) / step;
                float t2 = (high - from) / step;
                enter = Math.Max(enter, Math.Min(t1, t2));
                exit = Math.Min(exit, Math.Max(t1, t2));
            }

            return enter <= exit ? enter : (float?)null;
        }

        private static Vector2 Clamp(Vector2 point, Vector2 min, Vector2 max)
        {
            return new Vector2(Mathf.Clamp(point.x, min.x, max.x), Mathf.Clamp(point.y, min.y, max.y));
        }

        private static bool Overlap(Bounds box, Vector2 min, Vector2 max)
        {
            return box.min.x <= max.x && box.max.x >= min.x && box.min.y <= max.y && box.max.y >= min.y;
        }

        private static bool Touch(Collider2D a, Collider2D b)
        {
            if (a is CircleCollider2D circle)
            {
                return b.DistanceTo(circle.Center) <= circle.WorldRadius;
            }

            if (b is CircleCollider2D other)
            {
                return a.DistanceTo(other.Center) <= other.WorldRadius;
            }

            return Overlap(a.bounds, b.bounds.min, b.bounds.max);
        }

        /// <summary>
        /// The physics step after FixedUpdate: moves the bodies, pushes each dynamic body out of what
        /// has no dynamic body, then sends OnCollisionEnter2D on the first step two colliders touch
        /// and OnCollisionStay2D on each further step.
        /// </summary>
        internal static void Simulate(float dt)
        {
            Collider2D[] colliders = Engine.Live<Collider2D>().Where(c => !c.isTrigger).ToArray();
            Rigidbody2D[] bodies = colliders.Select(c => c.attachedRigidbody).ToArray();
            bool[] dynamic = bodies.Select(b => b != null && b.bodyType == RigidbodyType2D.Dynamic).ToArray();
            float[] bottomsBefore = colliders.Select(c => c.bounds.min.y).ToArray();
            foreach (Rigidbody2D body in Engine.Live<Rigidbody2D>().ToArray())
            {
                body.Step(dt);
            }

            for (int i = 0; i < colliders.Length; i++)
            {
                for (int j = 0; j < colliders.Length; j++)
                {
                    if (dynamic[i] && !dynamic[j] && Pairs(colliders[i], colliders[j]))
                    {
                        PushOut(bodies[i], colliders[i], colliders[j], bottomsBefore[i]);
                    }
                }
            }

            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Length; i++)
            {
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    Collider2D a = colliders[i];
                    Collider2D b = colliders[j];
                    bool reports = (bodies[i] != null && bodies[i].ReportsContacts) || (bodies[j] != null && bodies[j].ReportsContacts);
                    if (!reports || (bodies[i] != null && bodies[i] == bodies[j]) || !Pairs(a, b) || !Touch(a, b))
                    {
                        continue;
                    }

                    now.Add((a, b));
                    string message = touching.Contains((a, b)) ? "OnCollisionStay2D" : "OnCollisionEnter2D";
                    Vector2 point = b.ClosestPoint(a.Center);
                    Vector2 normal = (a.Center - point).normalized;
                    if (normal.sqrMagnitude < 0.5f)
                    {
                        normal = (a.Center - b.Center).normalized;
                    }

                    if (normal.sqrMagnitude < 0.5f)
                    {
                        normal = Vector2.up;
                    }

                    Tell(a, new Collision2D(b, new ContactPoint2D { normal = normal }), message);
                    Tell(b, new Collision2D(a, new ContactPoint2D { normal = -normal }), message);
                }
            }

            touching = now;
        }

        /// <summary>Two live colliders that neither excludes by layer.</summary>
        private static bool Pairs(Collider2D a, Collider2D b)
        {
            return (a.excludeLayers.value & (1 << b.gameObject.layer)) == 0
                && (b.excludeLayers.value & (1 << a.gameObject.layer)) == 0
                && a.IsLive && b.IsLive;
        }

        /// <summary>
        /// Moves the body out along the axis where the two boxes overlap least, takes away its
        /// velocity into that surface, slows it along the surface by friction and stops its spin. A
        /// one-way platform pushes only up, and only a body whose bottom was at or above its top when
        /// the step began.
        /// </summary>
        private static void PushOut(Rigidbody2D body, Collider2D collider, Collider2D surface, float bottomBefore)
        {
            Bounds a = collider.bounds;
            Bounds b = surface.bounds;
            float up = b.max.y - a.min.y;
            float down = a.max.y - b.min.y;
            float right = b.max.x - a.min.x;
            float left = a.max.x - b.min.x;
            float least = Math.Min(Math.Min(up, down), Math.Min(right, left));
            if (least <= 0f)
            {
                return;
            }

            Vector2 push;
            if (surface.usedByEffector && surface.TryGetComponent(out PlatformEffector2D effector) && effector.useOneWay)
            {
                if (bottomBefore < b.max.y - 0.01f)
                {
                    return;
                }

                push = new Vector2(0f, up);
            }
            else
            {
                push = least == up ? new Vector2(0f, up) : least == down ? new Vector2(0f, -down) : least == right ? new Vector2(right, 0f) : new Vector2(-left, 0f);
            }

            body.transform.position += (Vector3)push;
            Vector2 normal = push.normalized;
            float into = Vector2.Dot(body.linearVelocity, normal);
            if (into < 0f)
            {
                Vector2 along = body.linearVelocity - (normal * into);
                body.linearVelocity = along.normalized * Math.Max(0f, along.magnitude + (Friction * into));
            }

            body.angularVelocity = 0f;
        }

        /// <summary>Collision messages reach every script on the object, as in Unity even a disabled one.</summary>
        private static void Tell(Collider2D receiver, Collision2D collision, string message)
        {
            foreach (Behaviour behaviour in receiver.gameObject.components.OfType<MonoBehaviour>().ToArray())
            {
                if (!behaviour.destroyed && behaviour.gameObject.activeInHierarchy)
                {
                    Engine.Call(behaviour, message, collision);
                }
            }
        }
    }
}
