// Stand-in for the Unity engine: plain physics: rays, box and sphere colliders as world boxes/spheres, layers, rigidbodies, triggers.
using System;
using System.Collections.Generic;
using UnityEngine.Hosting;

namespace UnityEngine
{
    public struct Ray
    {
        Vector3 m_Origin, m_Direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            m_Origin = origin;
            m_Direction = direction.normalized;
        }

        public Vector3 origin { get { return m_Origin; } set { m_Origin = value; } }
        public Vector3 direction { get { return m_Direction; } set { m_Direction = value.normalized; } }

        public Vector3 GetPoint(float distance)
        {
            return m_Origin + m_Direction * distance;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;

        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public class Collision
    {
        public Collider collider;
        public Vector3 relativeVelocity;

        /// <summary>
        /// Both use the collider's object even when the collider belongs to a rigidbody on another
        /// object; Unity gives the rigidbody's object and transform then.
        /// </summary>
        public GameObject gameObject { get { return collider.gameObject; } }
        public Transform transform { get { return collider.transform; } }
    }

    public struct LayerMask
    {
        static readonly Dictionary<string, int> names = new Dictionary<string, int>();

        static LayerMask()
        {
            Reset();
        }

        public int value;

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }

        // Layer index of a layer name, -1 when no layer has that name.
        public static int NameToLayer(string layerName)
        {
            int layer;
            return layerName != null && names.TryGetValue(layerName, out layer) ? layer : -1;
        }

        // Host-facing: names a project layer (8..31), as the project's tag manager would.
        public static void Register(string layerName, int layer)
        {
            names[layerName] = layer;
        }

        internal static void Reset()
        {
            names.Clear();
            names["Default"] = 0;
            names["TransparentFX"] = 1;
            names["Ignore Raycast"] = 2;
            names["Water"] = 4;
            names["UI"] = 5;
        }
    }

    public abstract class Collider : Component
    {
        bool m_Enabled = true;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get; set; }

        // The Rigidbody on this object or the nearest parent that has one.
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb != null)
                    {
                        return rb;
                    }
                }
                return null;
            }
        }

        // World-space axis-aligned box around the collider, moved by offset.
        internal abstract void WorldBox(Vector3 offset, out Vector3 min, out Vector3 max);

        // Distance along the ray to the entry point, or -1 (a ray starting inside hits nothing).
        internal abstract float Intersect(Ray ray);

        internal Vector3 WorldScale
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
            }
        }

        internal static float RayBox(Ray ray, Vector3 min, Vector3 max)
        {
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float o = i == 0 ? ray.origin.x : (i == 1 ? ray.origin.y : ray.origin.z);
                float d = i == 0 ? ray.direction.x : (i == 1 ? ray.direction.y : ray.direction.z);
                float lo = i == 0 ? min.x : (i == 1 ? min.y : min.z);
                float hi = i == 0 ? max.x : (i == 1 ? max.y : max.z);
                if (Math.Abs(d) < 1e-12f)
                {
                    if (o < lo || o > hi)
                    {
                        return -1f;
                    }
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                enter = Math.Max(enter, Math.Min(t1, t2));
                exit = Math.Min(exit, Math.Max(t1, t2));
            }
            return enter <= exit && enter >= 0f ? enter : -1f;
        }
    }

    // The box's size and centre follow the object's scale; a rotation widens the world box to hold the turned box.
    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        /// <summary>
        /// Raycasts and overlap tests use this axis-aligned box, so a rotated box is also hit in
        /// the empty corners of its bounds, where Unity tests the rotated box itself.
        /// </summary>
        internal override void WorldBox(Vector3 offset, out Vector3 min, out Vector3 max)
        {
            Quaternion q = transform.rotation;
            Vector3 scale = transform.lossyScale;
            Vector3 c = transform.position + q * Vector3.Scale(center, scale) + offset;
            Vector3 e = Vector3.Scale(size, WorldScale) * 0.5f;
            Vector3 ax = q * new Vector3(e.x, 0f, 0f), ay = q * new Vector3(0f, e.y, 0f), az = q * new Vector3(0f, 0f, e.z);
            Vector3 h = new Vector3(
                Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
                Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
                Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
            min = c - h;
            max = c + h;
        }

        internal override float Intersect(Ray ray)
        {
            Vector3 min, max;
            WorldBox(Vector3.zero, out min, out max);
            return RayBox(ray, min, max);
        }
    }

    // The radius grows with the largest scale axis, as in Unity.
    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;

        internal Vector3 WorldCenter
        {
            get { return transform.position + transform.rotation * Vector3.Scale(center, transform.lossyScale); }
        }

        internal float WorldRadius
        {
            get
            {
                Vector3 s = WorldScale;
                return radius * Math.Max(s.x, Math.Max(s.y, s.z));
            }
        }

        internal override void WorldBox(Vector3 offset, out Vector3 min, out Vector3 max)
        {
            float r = WorldRadius;
            Vector3 c = WorldCenter + offset;
            min = c - new Vector3(r, r, r);
            max = c + new Vector3(r, r, r);
        }

        internal override float Intersect(Ray ray)
        {
            Vector3 oc = ray.origin - WorldCenter;
            float r = WorldRadius;
            float b = Vector3.Dot(oc, ray.direction), c = oc.sqrMagnitude - r * r;
            float disc = b * b - c;
            if (c < 0f || disc < 0f)
            {
                return -1f;
            }
            float t = -b - (float)Math.Sqrt(disc);
            return t >= 0f ? t : -1f;
        }
    }

    public class Rigidbody : Component
    {
        public float mass = 1f;

        public Vector3 velocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
    }

    // Pushes its Rigidbody with a steady force each physics step.
    public class ConstantForce : Behaviour
    {
        public Vector3 force { get; set; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        static readonly Vector3 defaultGravity = new Vector3(0f, -9.81f, 0f);
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
        static HashSet<(Collider, Collider)> triggering = new HashSet<(Collider, Collider)>();

        public static Vector3 gravity { get; set; } = defaultGravity;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
        }

        // Nearest collider (triggers included, as Unity's default) on a layer in layerMask within maxDistance.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            float best = float.PositiveInfinity;
            foreach (Collider c in Colliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0)
                {
                    continue;
                }
                float t = c.Intersect(ray);
                if (t >= 0f && t <= maxDistance && t < best)
                {
                    best = t;
                    hitInfo.collider = c;
                    hitInfo.distance = t;
                    hitInfo.point = ray.GetPoint(t);
                }
            }
            return hitInfo.collider != null;
        }

        static List<Collider> Colliders()
        {
            List<Collider> list = new List<Collider>();
            foreach (Collider c in Engine.Live<Collider>())
            {
                if (c.enabled)
                {
                    list.Add(c);
                }
            }
            return list;
        }

        static bool Overlap(Collider a, Vector3 offset, Collider b, float skin)
        {
            SphereCollider sa = a as SphereCollider, sb = b as SphereCollider;
            if (sa != null && sb != null)
            {
                float r = sa.WorldRadius + sb.WorldRadius + skin;
                return (sa.WorldCenter + offset - sb.WorldCenter).sqrMagnitude < r * r;
            }
            if (sa != null || sb != null)
            {
                // Sphere against box: nearest point of the box to the sphere's centre.
                SphereCollider s = sa ?? sb;
                Vector3 c = s.WorldCenter + (sa != null ? offset : Vector3.zero), min, max;
                (sa != null ? b : a).WorldBox(sa != null ? Vector3.zero : offset, out min, out max);
                Vector3 p = new Vector3(Mathf.Clamp(c.x, min.x, max.x), Mathf.Clamp(c.y, min.y, max.y), Mathf.Clamp(c.z, min.z, max.z));
                float r = s.WorldRadius + skin;
                return (c - p).sqrMagnitude < r * r;
            }
            Vector3 amin, amax, bmin, bmax;
            a.WorldBox(offset, out amin, out amax);
            b.WorldBox(Vector3.zero, out bmin, out bmax);
            return amin.x < bmax.x + skin && bmin.x < amax.x + skin
                && amin.y < bmax.y + skin && bmin.y < amax.y + skin
                && amin.z < bmax.z + skin && bmin.z < amax.z + skin;
        }

        // Does any solid collider of body, moved by offset, overlap a solid collider outside it?
        // Colliders it overlapped before the move never block it, so it can leave them.
        static bool Blocked(List<Collider> own, List<Collider> all, Rigidbody body, Vector3 offset, HashSet<Collider> hits, float skin)
        {
            bool blocked = false;
            foreach (Collider mine in own)
            {
                foreach (Collider other in all)
                {
                    // Colliders already overlapped are skipped rather than pushed apart; Unity
                    // separates overlapping solid colliders.
                    if (other.isTrigger || other.attachedRigidbody == body || Overlap(mine, Vector3.zero, other, 0f))
                    {
                        continue;
                    }
                    if (Overlap(mine, offset, other, skin))
                    {
                        blocked = true;
                        if (hits != null)
                        {
                            hits.Add(other);
                        }
                    }
                }
            }
            return blocked;
        }

        // One fixed step: integrate velocities, stop bodies at solid colliders (per axis, so they can
        // slide along them), then report contacts that began and trigger changes.
        internal static void Simulate(float dt)
        {
            List<Collider> all = Colliders();
            HashSet<(Collider, Collider)> nowTouching = new HashSet<(Collider, Collider)>();
            foreach (Rigidbody body in Engine.Live<Rigidbody>())
            {
                if (body.isKinematic)
                {
                    continue;
                }
                Vector3 v = body.velocity + (body.useGravity ? gravity * dt : Vector3.zero);
                ConstantForce cf = body.gameObject.GetComponent<ConstantForce>();
                if (cf != null && cf.enabled)
                {
                    v += cf.force / body.mass * dt;
                }
                Vector3 hitVelocity = v;
                List<Collider> own = all.FindAll(c => !c.isTrigger && c.attachedRigidbody == body);
                for (int axis = 0; axis < 3; axis++)
                {
                    Vector3 move = new Vector3(axis == 0 ? v.x * dt : 0f, axis == 1 ? v.y * dt : 0f, axis == 2 ? v.z * dt : 0f);
                    if (move == Vector3.zero)
                    {
                        continue;
                    }
                    if (Blocked(own, all, body, move, null, 0f))
                    {
                        // Largest free part of the move, by halving; that velocity component stops.
                        float lo = 0f, hi = 1f;
                        for (int i = 0; i < 16; i++)
                        {
                            float mid = (lo + hi) / 2f;
                            if (Blocked(own, all, body, move * mid, null, 0f))
                            {
                                hi = mid;
                            }
                            else
                            {
                                lo = mid;
                            }
                        }
                        move *= lo;
                        // The blocked velocity component becomes zero: no bounce, no friction, no
                        // spin, and a body that is hit is not pushed; Unity resolves contacts with
                        // impulses that can move both bodies.
                        v = new Vector3(axis == 0 ? 0f : v.x, axis == 1 ? 0f : v.y, axis == 2 ? 0f : v.z);
                    }
                    body.transform.position = body.transform.position + move;
                }
                body.velocity = v;
                HashSet<Collider> hits = new HashSet<Collider>();
                Blocked(own, all, body, Vector3.zero, hits, 0.01f);
                foreach (Collider mine in own)
                {
                    foreach (Collider other in hits)
                    {
                        if (!Overlap(mine, Vector3.zero, other, 0.01f) || !nowTouching.Add((mine, other)) || touching.Contains((mine, other)))
                        {
                            continue;
                        }
                        Rigidbody orb = other.attachedRigidbody;
                        Vector3 rel = hitVelocity - (orb != null ? orb.velocity : Vector3.zero);
                        // Only OnCollisionEnter is sent; Unity also sends OnCollisionStay while
                        // contact lasts and OnCollisionExit when it ends.
                        Engine.SendMessageTo(body.gameObject, "OnCollisionEnter", new Collision { collider = other, relativeVelocity = rel });
                        Engine.SendMessageTo(orb != null ? orb.gameObject : other.gameObject, "OnCollisionEnter",
                            new Collision { collider = mine, relativeVelocity = -rel });
                    }
                }
            }
            touching = nowTouching;
            UpdateTriggers(Colliders());
        }

        static void UpdateTriggers(List<Collider> all)
        {
            // No OnTriggerStay is sent; Unity sends it each physics step while a pair keeps
            // overlapping.
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            Rigidbody[] bodies = all.ConvertAll(c => c.attachedRigidbody).ToArray();
            for (int i = 0; i < all.Count; i++)
            {
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    Rigidbody ra = bodies[i], rb = bodies[j];
                    // A trigger on either side, a rigidbody on at least one, not parts of one body.
                    if ((a.isTrigger || b.isTrigger) && ra != rb && Overlap(a, Vector3.zero, b, 0f))
                    {
                        now.Add((a, b));
                    }
                }
            }
            // Pairs whose collider went away end silently, as in Unity.
            HashSet<Collider> live = new HashSet<Collider>(all);
            foreach ((Collider a, Collider b) in triggering)
            {
                if (!now.Contains((a, b)) && live.Contains(a) && live.Contains(b))
                {
                    SendTrigger("OnTriggerExit", a, b);
                }
            }
            foreach ((Collider a, Collider b) in now)
            {
                if (!triggering.Contains((a, b)))
                {
                    SendTrigger("OnTriggerEnter", a, b);
                }
            }
            triggering = now;
        }

        // To each collider's object, and to its rigidbody's object when that is another one.
        static void SendTrigger(string message, Collider a, Collider b)
        {
            foreach ((Collider self, Collider other) in new[] { (a, b), (b, a) })
            {
                Engine.SendMessageTo(self.gameObject, message, other);
                Rigidbody rb = self.attachedRigidbody;
                if (rb != null && rb.gameObject != self.gameObject)
                {
                    Engine.SendMessageTo(rb.gameObject, message, other);
                }
            }
        }

        internal static void Reset()
        {
            gravity = defaultGravity;
            touching = new HashSet<(Collider, Collider)>();
            triggering = new HashSet<(Collider, Collider)>();
            LayerMask.Reset();
        }
    }
}
