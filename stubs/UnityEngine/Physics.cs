// Stand-in for the Unity engine: plain physics (world-axis box colliders, rigidbodies, trigger and collision messages, overlap and raycast queries, layers).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine.Hosting;

namespace UnityEngine
{
    /// <summary>A collider: a world-axis box (a plain Collider is a unit box).</summary>
    public class Collider : Component
    {
        private static long lastId;

        [NonSerialized] private long id;
        private bool enabledValue = true;
        private bool isTriggerValue;

        public bool enabled
        {
            get { return enabledValue; }
            set { enabledValue = value; }
        }

        public bool isTrigger
        {
            get { return isTriggerValue; }
            set { isTriggerValue = value; }
        }

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb != null)
                        return rb;
                }
                return null;
            }
        }

        internal virtual Vector3 LocalCenter { get { return Vector3.zero; } }

        internal virtual Vector3 LocalSize { get { return Vector3.one; } }

        internal long Id
        {
            get
            {
                if (id == 0)
                    id = Interlocked.Increment(ref lastId);
                return id;
            }
        }

        internal bool IsLive
        {
            get { return !destroyed && enabledValue && gameObject != null && gameObject.activeInHierarchy; }
        }

        /// <summary>
        /// Rotation is ignored: every collider is a box on the world axes, centred at the
        /// transformed center and sized by the lossy scale. In Unity, a BoxCollider turns with its
        /// transform and other collider types keep their own shapes.
        /// </summary>
        internal void GetBox(out Vector3 min, out Vector3 max)
        {
            Vector3 c = transform.TransformPoint(LocalCenter);
            Vector3 s = Vector3.Scale(LocalSize, transform.lossyScale);
            Vector3 half = new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)) * 0.5f;
            min = c - half;
            max = c + half;
        }
    }

    /// <summary>A box collider: center and size in the object's local space, scaled by its scale.</summary>
    public class BoxCollider : Collider
    {
        private Vector3 centerValue = Vector3.zero;
        private Vector3 sizeValue = Vector3.one;

        public Vector3 center
        {
            get { return centerValue; }
            set { centerValue = value; }
        }

        public Vector3 size
        {
            get { return sizeValue; }
            set { sizeValue = value; }
        }

        internal override Vector3 LocalCenter { get { return centerValue; } }

        internal override Vector3 LocalSize { get { return sizeValue; } }
    }

    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    /// <summary>A body moved by its velocity, forces, gravity and drag each fixed step.</summary>
    public class Rigidbody : Component
    {
        private Vector3 velocityValue;
        private float massValue = 1f;
        private float dragValue;
        private bool useGravityValue = true;
        private bool isKinematicValue;
        private RigidbodyConstraints constraintsValue;
        [NonSerialized] private Vector3 accumulatedAcceleration;
        [NonSerialized] private Vector3 accumulatedVelocityChange;

        public float drag
        {
            get { return dragValue; }
            set { dragValue = Mathf.Max(value, 0f); }
        }

        public bool useGravity
        {
            get { return useGravityValue; }
            set { useGravityValue = value; }
        }

        public bool isKinematic
        {
            get { return isKinematicValue; }
            set { isKinematicValue = value; }
        }

        public RigidbodyConstraints constraints
        {
            get { return constraintsValue; }
            set { constraintsValue = value; }
        }

        public void AddForce(Vector3 force)
        {
            AddForce(force, ForceMode.Force);
        }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force:
                    accumulatedAcceleration += force / massValue;
                    break;
                case ForceMode.Acceleration:
                    accumulatedAcceleration += force;
                    break;
                case ForceMode.Impulse:
                    accumulatedVelocityChange += force / massValue;
                    break;
                case ForceMode.VelocityChange:
                    accumulatedVelocityChange += force;
                    break;
            }
        }

        internal void Integrate(float dt, Vector3 gravity)
        {
            Vector3 acceleration = accumulatedAcceleration;
            Vector3 change = accumulatedVelocityChange;
            accumulatedAcceleration = Vector3.zero;
            accumulatedVelocityChange = Vector3.zero;
            if (isKinematicValue)
                return;
            if (useGravityValue)
                acceleration += gravity;
            Vector3 v = velocityValue + acceleration * dt + change;
            v *= Mathf.Clamp01(1f - dragValue * dt);
            // Only linear motion is simulated. There is no angular velocity, so the FreezeRotation
            // flags have no effect, unlike Unity, which also turns bodies.
            if ((constraintsValue & RigidbodyConstraints.FreezePositionX) != 0)
                v.x = 0f;
            if ((constraintsValue & RigidbodyConstraints.FreezePositionY) != 0)
                v.y = 0f;
            if ((constraintsValue & RigidbodyConstraints.FreezePositionZ) != 0)
                v.z = 0f;
            velocityValue = v;
            if (v != Vector3.zero)
                transform.position += v * dt;
        }
    }

    /// <summary>What OnCollisionEnter receives: the other collider and its body.</summary>
    public class Collision
    {
        /// <summary>
        /// Holds only the other collider and its body, while Unity's Collision also carries contact
        /// points and relative velocity.
        /// </summary>
        internal Collision(Collider other)
        {
            collider = other;
            rigidbody = other.attachedRigidbody;
        }

        public Collider collider { get; }

        public Rigidbody rigidbody { get; }
    }

    /// <summary>What Physics.Raycast reports about the nearest hit.</summary>
    public struct RaycastHit
    {
        private Collider colliderValue;

        public Vector3 point { get; set; }

        public Vector3 normal { get; set; }

        public float distance { get; set; }

        public Collider collider
        {
            get { return colliderValue; }
            internal set { colliderValue = value; }
        }
    }

    /// <summary>A bit mask of layers; layer names come from the host (Engine.Layers).</summary>
    [Serializable]
    public struct LayerMask
    {
        private int mask;

        public int value
        {
            get { return mask; }
            set { mask = value; }
        }

        public static implicit operator int(LayerMask layerMask)
        {
            return layerMask.mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask m;
            m.mask = intVal;
            return m;
        }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
                return -1;
            return Array.IndexOf(Engine.Current.Layers, layerName);
        }

        public static int GetMask(params string[] layerNames)
        {
            int result = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0)
                    result |= 1 << layer;
            }
            return result;
        }
    }

    /// <summary>Physics queries and the fixed-step simulation, per engine.</summary>
    public static class Physics
    {
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            List<Collider> found = new List<Collider>();
            foreach (Collider c in LiveColliders())
            {
                if (!InMask(c, layerMask))
                    continue;
                Vector3 min, max;
                c.GetBox(out min, out max);
                Vector3 closest = new Vector3(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y), Mathf.Clamp(position.z, min.z, max.z));
                if ((closest - position).sqrMagnitude <= radius * radius)
                    found.Add(c);
            }
            return found.ToArray();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            float length = direction.magnitude;
            if (length < 1e-7f)
                return false;
            Vector3 dir = direction / length;
            bool any = false;
            foreach (Collider c in LiveColliders())
            {
                if (!InMask(c, layerMask))
                    continue;
                Vector3 min, max;
                c.GetBox(out min, out max);
                float t;
                Vector3 normal;
                if (!RayBox(origin, dir, min, max, out t, out normal) || t > maxDistance || (any && t >= hitInfo.distance))
                    continue;
                any = true;
                hitInfo.distance = t;
                hitInfo.point = origin + dir * t;
                hitInfo.normal = normal;
                hitInfo.collider = c;
            }
            return any;
        }

        /// <summary>One fixed step: moves the bodies, then sends OnTriggerEnter / OnCollisionEnter for pairs that start to overlap.</summary>
        public static void Simulate(float step)
        {
            // Bodies pass through each other here: overlaps only raise messages and are never
            // pushed apart, unlike Unity, which resolves contacts. Only the Enter messages are
            // sent, with no Stay or Exit messages, which Unity also sends.
            Engine engine = Engine.Current;
            PhysicsState state = engine.State<PhysicsState>();

            foreach (GameObject go in engine.objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy)
                    continue;
                foreach (Component c in go.components.ToArray())
                {
                    Rigidbody rb = c as Rigidbody;
                    if (rb != null && !rb.destroyed)
                        rb.Integrate(step, state.gravity);
                }
            }

            List<Collider> colliders = LiveColliders();
            int n = colliders.Count;
            Vector3[] mins = new Vector3[n];
            Vector3[] maxs = new Vector3[n];
            Rigidbody[] bodies = new Rigidbody[n];
            for (int i = 0; i < n; i++)
            {
                colliders[i].GetBox(out mins[i], out maxs[i]);
                bodies[i] = colliders[i].attachedRigidbody;
            }
            int[] order = Enumerable.Range(0, n).OrderBy(i => mins[i].x).ToArray();

            HashSet<(long, long)> overlapping = new HashSet<(long, long)>();
            List<(Collider, Collider, Rigidbody, Rigidbody)> entering = new List<(Collider, Collider, Rigidbody, Rigidbody)>();
            for (int oi = 0; oi < n; oi++)
            {
                int i = order[oi];
                for (int oj = oi + 1; oj < n; oj++)
                {
                    int j = order[oj];
                    if (mins[j].x > maxs[i].x)
                        break;
                    Collider a = colliders[i];
                    Collider b = colliders[j];
                    if (a.gameObject == b.gameObject || (bodies[i] != null && bodies[i] == bodies[j]))
                        continue;
                    if (mins[i].y > maxs[j].y || mins[j].y > maxs[i].y || mins[i].z > maxs[j].z || mins[j].z > maxs[i].z)
                        continue;
                    (long, long) key = a.Id < b.Id ? (a.Id, b.Id) : (b.Id, a.Id);
                    overlapping.Add(key);
                    if (!state.overlapping.Contains(key))
                        entering.Add((a, b, bodies[i], bodies[j]));
                }
            }
            state.overlapping = overlapping;

            foreach ((Collider a, Collider b, Rigidbody ra, Rigidbody rb) in entering)
            {
                // A trigger pair raises OnTriggerEnter even when neither side has a Rigidbody,
                // while Unity needs a body on at least one side. A non-trigger pair here needs any
                // body, kinematic or not, while Unity sends no collision message between two
                // kinematic bodies or between a kinematic body and a static collider.
                if (a.isTrigger || b.isTrigger)
                {
                    Notify(a, ra, "OnTriggerEnter", b);
                    Notify(b, rb, "OnTriggerEnter", a);
                }
                else if (ra != null || rb != null)
                {
                    Notify(a, ra, "OnCollisionEnter", new Collision(b));
                    Notify(b, rb, "OnCollisionEnter", new Collision(a));
                }
            }
        }

        private static void Notify(Collider self, Rigidbody body, string message, object argument)
        {
            Send(self.gameObject, message, argument);
            if (body != null && body.gameObject != self.gameObject)
                Send(body.gameObject, message, argument);
        }

        private static void Send(GameObject go, string message, object argument)
        {
            if (go == null || !go.activeInHierarchy)
                return;
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour && !c.destroyed)
                    c.SendMessageLocal(message, argument);
            }
        }

        private static List<Collider> LiveColliders()
        {
            List<Collider> result = new List<Collider>();
            foreach (GameObject go in Engine.Current.objects)
            {
                if (go.destroyed || !go.activeInHierarchy)
                    continue;
                foreach (Component c in go.components)
                {
                    Collider col = c as Collider;
                    if (col != null && col.IsLive)
                        result.Add(col);
                }
            }
            return result;
        }

        private static bool InMask(Collider c, int layerMask)
        {
            int layer = c.gameObject.layer;
            return layer >= 0 && layer < 32 && (layerMask & (1 << layer)) != 0;
        }

        private static bool RayBox(Vector3 origin, Vector3 dir, Vector3 min, Vector3 max, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            float tNear = float.NegativeInfinity;
            float tFar = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = Axis(origin, axis);
                float d = Axis(dir, axis);
                float lo = Axis(min, axis);
                float hi = Axis(max, axis);
                if (Mathf.Abs(d) < 1e-9f)
                {
                    if (o < lo || o > hi)
                        return false;
                    continue;
                }
                float t1 = (lo - o) / d;
                float t2 = (hi - o) / d;
                if (t1 > t2)
                {
                    float swap = t1;
                    t1 = t2;
                    t2 = swap;
                }
                if (t1 > tNear)
                {
                    tNear = t1;
                    normal = Vector3.zero;
                    if (axis == 0)
                        normal.x = d > 0f ? -1f : 1f;
                    else if (axis == 1)
                        normal.y = d > 0f ? -1f : 1f;
                    else
                        normal.z = d > 0f ? -1f : 1f;
                }
                tFar = Mathf.Min(tFar, t2);
                if (tNear > tFar)
                    return false;
            }
            if (tNear < 0f)
                return false;
            distance = tNear;
            return true;
        }

        private static float Axis(Vector3 v, int axis)
        {
            return axis == 0 ? v.x : axis == 1 ? v.y : v.z;
        }
    }

    internal sealed class PhysicsState
    {
        public Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        public HashSet<(long, long)> overlapping = new HashSet<(long, long)>();
    }
}
