// Stand-in for the engine's physics as the game uses it: collider bounds (BoxCollider), ray casts against
// colliders, layers, Rigidbody state, and trigger enter/stay/exit between overlapping colliders where one
// side has a Rigidbody. Bodies are not moved by forces.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] bool _enabled = true;
        public bool isTrigger;
        public bool enabled { get { return _enabled; } set { _enabled = value; } }
        internal bool Live { get { return _enabled && !_destroyed && gameObject.activeInHierarchy && !gameObject._isAsset; } }

        /// <summary>The collider's world-space box.</summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
        public Rigidbody attachedRigidbody { get { return gameObject.GetComponentInParent<Rigidbody>(); } }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            float d;
            if (!Live || !bounds.IntersectRay(ray, out d) || d > maxDistance) return false;
            // Hits are tested against the axis-aligned bounds box, not the collider's shape as in
            // Unity. A sphere or a rotated box can therefore be hit at its box corners, and normal
            // stays zero where Unity gives the surface normal.
            hitInfo = new RaycastHit { point = ray.GetPoint(d), distance = d, collider = this };
            return true;
        }

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            var b = bounds;
            return Vector3.Max(b.min, Vector3.Min(b.max, position));
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                var t = transform;
                var e = size * 0.5f;
                var b = new Bounds(t.TransformPoint(center), Vector3.zero);
                for (var i = 0; i < 8; i++)
                    b.Encapsulate(t.TransformPoint(center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                return b;
            }
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public override Bounds bounds
        {
            get
            {
                var s = transform.lossyScale;
                var r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
                return new Bounds(transform.TransformPoint(center), Vector3.one * r * 2);
            }
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
        public Transform transform { get { return collider == null ? null : collider.transform; } }
        public Rigidbody rigidbody { get { return collider == null ? null : collider.attachedRigidbody; } }
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32,
        FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
        public float mass = 1;
        public float drag, angularDrag = 0.05f;
        public RigidbodyConstraints constraints;
        public Vector3 velocity, angularVelocity;
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        /// <summary>
        /// Mass simply becomes the density value, whereas Unity multiplies density by the volume of
        /// the attached colliders.
        /// </summary>
        public void SetDensity(float density) { mass = density; }
        /// <summary>
        /// Velocity changes at once and is never turned into motion here, whereas Unity applies the
        /// force in its next physics step.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { if (!isKinematic) velocity += Change(force, mode); }
        /// <summary>
        /// The position is ignored, so no torque arises, unlike Unity, which adds torque when the
        /// point is off the centre of mass.
        /// </summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) { AddForce(force, mode); }
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { if (!isKinematic) angularVelocity += Change(torque, mode); }
        /// <summary>
        /// The transform jumps at once, whereas Unity moves the body during its next physics step.
        /// </summary>
        public void MovePosition(Vector3 p) { transform.position = p; }
        public void MoveRotation(Quaternion r) { transform.rotation = r; }
        public void Sleep() { velocity = angularVelocity = Vector3.zero; }
        public void WakeUp() { }

        Vector3 Change(Vector3 f, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Impulse: return f / Math.Max(mass, 1e-4f);
                case ForceMode.VelocityChange: return f;
                case ForceMode.Acceleration: return f * Time.deltaTime;
                default: return f * Time.deltaTime / Math.Max(mass, 1e-4f);
            }
        }
    }

    /// <summary>What OnCollisionEnter receives; the stand-in sends only trigger messages.</summary>
    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject { get { return collider == null ? null : collider.gameObject; } }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
        public Vector3 relativeVelocity { get; internal set; }
        public ContactPoint[] contacts { get; internal set; }
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;
    }

    public struct LayerMask
    {
        static readonly List<string> _names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
        public int value;

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }

        /// <summary>The layer of that name; a name first asked for is given the next free user layer
        /// (the project's layer list is not part of the code).</summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            var i = _names.IndexOf(layerName);
            if (i >= 0) return i;
            if (_names.Count >= 32) return -1;
            _names.Add(layerName);
            return _names.Count - 1;
        }
        public static string LayerToName(int layer) { return layer >= 0 && layer < _names.Count ? _names[layer] : ""; }
        public static int GetMask(params string[] layerNames)
        {
            var mask = 0;
            foreach (var n in layerNames) { var l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = -1;
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        static HashSet<Tuple<Collider, Collider>> _touching = new HashSet<Tuple<Collider, Collider>>();

        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit hit;
            return Raycast(ray, out hit, maxDistance, layerMask);
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(new Ray(origin, direction), maxDistance, layerMask);
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            var found = false;
            foreach (var c in Colliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                RaycastHit hit;
                if (c.Raycast(ray, out hit, maxDistance) && (!found || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Colliders())
            {
                RaycastHit hit;
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && c.Raycast(ray, out hit, maxDistance)) hits.Add(hit);
            }
            return hits.ToArray();
        }

        static IEnumerable<Collider> Colliders()
        {
            return Object.FindObjectsOfType<Collider>().Where(c => c.Live);
        }

        /// <summary>Trigger messages of one frame: OnTriggerEnter/Stay/Exit to both sides.</summary>
        internal static void Simulate()
        {
            var all = Colliders().ToArray();
            var now = new HashSet<Tuple<Collider, Collider>>();
            var bodies = all.ToDictionary(c => c, c => c.attachedRigidbody);
            foreach (var a in all)
            {
                var body = bodies[a];
                if (body == null) continue;
                var ab = a.bounds;
                foreach (var b in all)
                {
                    if (a == b || !(a.isTrigger || b.isTrigger) || bodies[b] == body) continue;
                    var pair = a.GetInstanceID() < b.GetInstanceID() ? Tuple.Create(a, b) : Tuple.Create(b, a);
                    // Overlap is judged by axis-aligned bounds, not shapes, so this can report
                    // touches that Unity would not.
                    if (now.Contains(pair) || !ab.Intersects(b.bounds)) continue;
                    now.Add(pair);
                }
            }
            foreach (var pair in now)
                Send(pair, _touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (var pair in _touching.Where(p => !now.Contains(p)).ToArray())
                if (!Object.IsNull(pair.Item1) && !Object.IsNull(pair.Item2)) Send(pair, "OnTriggerExit");
            _touching = now;
        }

        static void Send(Tuple<Collider, Collider> pair, string message)
        {
            if (!pair.Item1.Live && message != "OnTriggerExit" || Object.IsNull(pair.Item1) || Object.IsNull(pair.Item2)) return;
            pair.Item1.gameObject.SendMessage(message, pair.Item2, SendMessageOptions.DontRequireReceiver);
            if (!Object.IsNull(pair.Item2) && !Object.IsNull(pair.Item1))
                pair.Item2.gameObject.SendMessage(message, pair.Item1, SendMessageOptions.DontRequireReceiver);
        }

        internal static void ResetState() { _touching.Clear(); }
    }
}
