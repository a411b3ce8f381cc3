// Stand-in for UnityEngine physics: rigidbodies, raycasts and the step that sends collision and trigger messages.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force, Acceleration, Impulse, VelocityChange
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool useGravity = true;
        public bool isKinematic;

        /// <summary>Mass is taken as 1.</summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            velocity += mode == ForceMode.VelocityChange || mode == ForceMode.Impulse ? force : force * Engine.StepTime;
        }

        void Awake()
        {
            Physics.Add(this);
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
        public Transform transform => collider == null ? null : collider.transform;
    }

    public class Collision
    {
        public Collider collider;
        public GameObject gameObject => collider.gameObject;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        internal const float Eps = 1e-4f;

        static readonly List<Collider> colliders = new List<Collider>();
        static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();
        static Dictionary<(int, int), (Collider, Collider)> touching = new Dictionary<(int, int), (Collider, Collider)>();
        static Dictionary<(int, int), (Collider, Collider)> inside = new Dictionary<(int, int), (Collider, Collider)>();

        static Physics()
        {
            Engine.PhysicsStep += Step;
            Engine.Resetting += () =>
            {
                colliders.Clear();
                bodies.Clear();
                ignored.Clear();
                touching.Clear();
                inside.Clear();
                gravity = new Vector3(0f, -9.81f, 0f);
            };
        }

        internal static void Add(Collider c) => colliders.Add(c);
        internal static void Add(Rigidbody b) => bodies.Add(b);
        internal static float At(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;
        internal static Vector3 Axis(int i) => i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward;

        static (int, int) Key(Collider a, Collider b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
        {
            if (ignore)
            {
                ignored.Add(Key(a, b));
            }
            else
            {
                ignored.Remove(Key(a, b));
            }
        }

        static IEnumerable<Collider> Others(Collider c) => colliders.ToArray().Where(o =>
            o.Live && o != c && o.gameObject != c.gameObject && !ignored.Contains(Key(c, o)));

        internal static IEnumerable<Collider> Solids(Collider c) => Others(c).Where(o => !o.isTrigger);

        internal static bool Overlap(Collider a, Collider b)
        {
            Vector3 d = a.Center - b.Center;
            float ra = a.Radius, rb = b.Radius;
            if (ra >= 0 && rb >= 0)
            {
                return d.magnitude < ra + rb - Eps;
            }
            if (ra >= 0 || rb >= 0)
            {
                Collider s = ra >= 0 ? a : b, box = ra >= 0 ? b : a;
                Vector3 p = s.Center - box.Center, h = box.Half;
                Vector3 near = new Vector3(Mathf.Clamp(p.x, -h.x, h.x), Mathf.Clamp(p.y, -h.y, h.y), Mathf.Clamp(p.z, -h.z, h.z));
                return (p - near).magnitude < s.Radius - Eps;
            }
            Vector3 e = a.Half + b.Half;
            return Mathf.Abs(d.x) < e.x - Eps && Mathf.Abs(d.y) < e.y - Eps && Mathf.Abs(d.z) < e.z - Eps;
        }

        static void Step()
        {
            colliders.RemoveAll(c => c == null);
            bodies.RemoveAll(b => b == null);
            var touchNow = new Dictionary<(int, int), (Collider, Collider)>();
            foreach (Rigidbody b in bodies.ToArray())
            {
                if (b.isKinematic || !b.gameObject.activeInHierarchy)
                {
                    continue;
                }
                Vector3 before = b.velocity;
                if (b.useGravity)
                {
                    b.velocity += gravity * Engine.StepTime;
                }
                Collider mine = b.GetComponent<Collider>();
                Vector3 move = (before + b.velocity) * (0.5f * Engine.StepTime);
                int n = Mathf.Clamp((int)System.Math.Ceiling(move.magnitude / 0.05f), 1, 20);
                for (int i = 0; i < n; i++)
                {
                    Vector3 from = b.transform.position;
                    b.transform.position = from + move / n;
                    bool blocked = false;
                    if (mine != null && mine.Live && !mine.isTrigger)
                    {
                        foreach (Collider o in Solids(mine).Where(o => Overlap(mine, o)))
                        {
                            touchNow[Key(mine, o)] = (mine, o);
                        }
                        blocked = Blocks(mine);
                    }
                    for (int k = 0; blocked && k < 8; k++)
                    {
                        Vector3 to = b.transform.position, mid = b.transform.position = (from + to) / 2;
                        if (!Blocks(mine))
                        {
                            from = mid;
                            b.transform.position = to;
                        }
                    }
                    if (blocked)
                    {
                        b.transform.position = from;
                        b.velocity = Vector3.zero;
                        break;
                    }
                }
            }
            foreach (var p in touchNow.Where(p => !touching.ContainsKey(p.Key)).ToList())
            {
                Send(p.Value, "OnCollisionEnter", true);
            }
            touching = touchNow;

            var insideNow = new Dictionary<(int, int), (Collider, Collider)>();
            foreach (Collider t in colliders.ToArray().Where(c => c.Live && c.isTrigger))
            {
                foreach (Collider o in Others(t).Where(o => (t.Moves || o.Moves) && Overlap(t, o)))
                {
                    insideNow[Key(t, o)] = (t, o);
                }
            }
            foreach (var p in insideNow.Where(p => !inside.ContainsKey(p.Key)).ToList())
            {
                Send(p.Value, "OnTriggerEnter", false);
            }
            foreach (var p in inside.Where(p => !insideNow.ContainsKey(p.Key) && p.Value.Item1 != null && p.Value.Item2 != null).ToList())
            {
                Send(p.Value, "OnTriggerExit", false);
            }
            inside = insideNow;
        }

        static bool Blocks(Collider c) => Solids(c).Any(o => o.GetComponentInParent<Rigidbody>() == null && Overlap(c, o));

        static void Send((Collider a, Collider b) p, string message, bool collision)
        {
            p.a.gameObject.SendMessage(message, collision ? new Collision { collider = p.b } : p.b);
            p.b.gameObject.SendMessage(message, collision ? new Collision { collider = p.a } : p.a);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        /// <summary>The nearest collider on the asked layers that the ray enters within maxDistance.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            Vector3 d = direction.normalized;
            foreach (Collider c in colliders.ToArray().Where(c => c.Live && ((1 << c.gameObject.layer) & layerMask) != 0))
            {
                float t = Cast(c, origin, d);
                if (t >= 0 && t <= maxDistance && (hitInfo.collider == null || t < hitInfo.distance))
                {
                    hitInfo = new RaycastHit { point = origin + d * t, distance = t, collider = c };
                }
            }
            return hitInfo.collider != null;
        }

        static float Cast(Collider c, Vector3 o, Vector3 d)
        {
            Vector3 p = o - c.Center;
            if (c.Radius >= 0)
            {
                float b = Vector3.Dot(p, d), q = p.sqrMagnitude - c.Radius * c.Radius, disc = b * b - q;
                return disc < 0 ? -1 : -b - Mathf.Sqrt(disc);
            }
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float pi = At(p, i), di = At(d, i), h = At(c.Half, i);
                if (Mathf.Abs(di) < 1e-8f)
                {
                    if (Mathf.Abs(pi) > h)
                    {
                        return -1;
                    }
                    continue;
                }
                float t1 = (-h - pi) / di, t2 = (h - pi) / di;
                near = Mathf.Max(near, Mathf.Min(t1, t2));
                far = Mathf.Min(far, Mathf.Max(t1, t2));
            }
            return near <= far ? near : -1;
        }
    }
}
