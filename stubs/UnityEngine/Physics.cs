// Stand-in for Unity's physics (colliders, Rigidbody, CharacterController, Physics.Raycast,
// LayerMask): plain axis-aligned bounds from the transform and the collider's size; triggers
// between overlapping colliders each fixed step. Not Unity, no dynamics.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public class Collider : Component
    {
        private bool m_enabled = true;
        public bool enabled { get => m_enabled; set => m_enabled = value; }
        [SerializeField] private bool m_IsTrigger;
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        protected virtual Vector3 LocalSize => Vector3.one;
        protected virtual Vector3 LocalCenter => Vector3.zero;

        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                // Bounds ignore rotation because the local size is only scaled. A rotated collider
                // therefore keeps an unrotated box, unlike Unity, whose bounds enclose the rotated
                // shape. Spheres and capsules are also tested as their boxes.
                Vector3 size = Vector3.Scale(LocalSize, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
                return new Bounds(transform.TransformPoint(LocalCenter), size);
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
        protected override Vector3 LocalSize => size;
        protected override Vector3 LocalCenter => center;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        protected override Vector3 LocalSize => Vector3.one * (radius * 2);
        protected override Vector3 LocalCenter => center;
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public float height = 2f;
        protected override Vector3 LocalSize => new Vector3(radius * 2, Math.Max(height, radius * 2), radius * 2);
        protected override Vector3 LocalCenter => center;
    }

    public class MeshCollider : Collider { }

    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    /// <summary>Moves its transform; grounded when a solid collider stops it from going down.</summary>
    public class CharacterController : CapsuleCollider
    {
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }

        /// <summary>
        /// Unity's controller slides along colliders and reports side and top hits. This one only
        /// cancels the vertical part of a downward move that ends overlapping a solid. Sideways and
        /// upward moves pass through, and the result is only Below or None.
        /// </summary>
        public CollisionFlags Move(Vector3 motion)
        {
            Vector3 start = transform.position;
            transform.position = start + motion;
            isGrounded = false;
            if (motion.y < 0 && Physics.Solids(this).Any(c => c.bounds.Intersects(bounds)))
            {
                transform.position = new Vector3(transform.position.x, start.y, transform.position.z);
                isGrounded = true;
            }
            velocity = Time.deltaTime > 0 ? (transform.position - start) / Time.deltaTime : Vector3.zero;
            return isGrounded ? CollisionFlags.Below : CollisionFlags.None;
        }

    }

    /// <summary>Holds velocity; non-kinematic bodies move by it each fixed step (gravity when used).</summary>
    public class Rigidbody : Component
    {
        [SerializeField] private float m_Mass = 1f;
        [SerializeField] private bool m_UseGravity = true, m_IsKinematic;

        public Vector3 velocity { get; set; }
        public float mass { get => m_Mass; set => m_Mass = value; }
        public bool useGravity { get => m_UseGravity; set => m_UseGravity = value; }
        public bool isKinematic { get => m_IsKinematic; set => m_IsKinematic = value; }
        public Vector3 position { get => transform.position; set => transform.position = value; }

        public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic) return;
            velocity += mode switch
            {
                ForceMode.Force => force * (Time.fixedDeltaTime / mass),
                ForceMode.Acceleration => force * Time.fixedDeltaTime,
                ForceMode.Impulse => force / mass,
                _ => force
            };
        }


        /// <summary>
        /// Moves by velocity with no collision response, so bodies pass through solids, unlike
        /// Unity.
        /// </summary>
        internal void Step()
        {
            if (isKinematic) return;
            if (useGravity) velocity += Physics.gravity * Time.fixedDeltaTime;
            transform.position += velocity * Time.fixedDeltaTime;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public struct LayerMask
    {
        private static readonly string[] s_names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        private static readonly List<string> s_user = new List<string>();
        public int value;

        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };

        /// <summary>Built-in layers keep Unity's numbers; other names get the next free user layer.</summary>
        public static int NameToLayer(string name)
        {
            int i = Array.IndexOf(s_names, name);
            if (i >= 0) return i;
            // Unity returns -1 for an undefined layer name. Here each new name takes the next
            // layer from 8 up, so GetMask also sets bits for names no layer has.
            if (!s_user.Contains(name)) s_user.Add(name);
            return 8 + s_user.IndexOf(name);
        }

        public static int GetMask(params string[] names) => names.Aggregate(0, (m, n) => m | (1 << NameToLayer(n)));
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        public const int DefaultRaycastLayers = ~4;
        private static HashSet<(Collider, Collider)> s_touching = new HashSet<(Collider, Collider)>();

        internal static void Clear() => s_touching.Clear();

        private static List<Collider> Live() =>
            EngineHost.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Collider>()).Where(c => c.enabled).ToList();

        internal static IEnumerable<Collider> Solids(Collider except) =>
            Live().Where(c => !c.isTrigger && c != except && !c.transform.IsChildOf(except.transform) && !except.transform.IsChildOf(c.transform));

        internal static void Step()
        {
            foreach (Rigidbody body in EngineHost.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Rigidbody>()).ToList())
                body.Step();
            List<Collider> live = Live();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider a = live[i], b = live[j];
                    // Unity sends trigger messages only when one of the pair has a Rigidbody. Here
                    // any overlapping pair with a trigger qualifies, with or without bodies.
                    if (!(a.isTrigger || b.isTrigger) || a.transform.root == b.transform.root && a.attachedRigidbody == b.attachedRigidbody && a.attachedRigidbody != null) continue;
                    if (!a.bounds.Intersects(b.bounds)) continue;
                    var pair = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
                    now.Add(pair);
                }
            }
            foreach (var pair in now) Send(pair, s_touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (var pair in s_touching.Where(p => !now.Contains(p)).ToList())
                if (pair.Item1 && pair.Item2) Send(pair, "OnTriggerExit");
            s_touching = now;
        }

        private static void Send((Collider a, Collider b) pair, string message)
        {
            Deliver(pair.a, pair.b, message);
            Deliver(pair.b, pair.a, message);
        }

        private static void Deliver(Collider self, Collider other, string message)
        {
            if (!self) return;
            EngineHost.SendMessage(self.gameObject, message, other);
            Rigidbody body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject) EngineHost.SendMessage(body.gameObject, message, other);
        }

        public static bool Raycast(Ray ray, out RaycastHit hit) => Raycast(ray, out hit, float.PositiveInfinity, DefaultRaycastLayers);
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) => Raycast(ray, out hit, maxDistance, DefaultRaycastLayers);

        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = default;
            float best = float.PositiveInfinity;
            foreach (Collider c in Live())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.bounds.IntersectRay(ray, out float d) && d <= maxDistance && d < best)
                {
                    best = d;
                    hit = new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d) };
                }
            }
            return hit.collider != null;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance) => Raycast(new Ray(origin, direction), out hit, maxDistance);
    }
}
