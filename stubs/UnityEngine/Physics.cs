// Stands in for the Unity engine (UnityEngine): colliders, Rigidbody, trigger contacts and navigation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A collider is a sphere around its object's position for the trigger test.</summary>
    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        internal abstract float Size { get; }

        internal float Radius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return Size * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; }
        internal override float Size { get { return radius; } }
    }

    public class CapsuleCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2;
        public Vector3 center { get; set; }
        internal override float Size { get { return radius; } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 center { get; set; }
        internal override float Size { get { return Math.Max(size.x, Math.Max(size.y, size.z)) / 2; } }
    }

    /// <summary>Keeps its values; nothing is simulated, so forces move nothing.</summary>
    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float angularDrag { get; set; } = 0.05f;
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        public void MoveRotation(Quaternion rot) { transform.rotation = rot; }
        public void AddForce(Vector3 force) { }
        public void AddForce(float x, float y, float z) { }
    }

    /// <summary>
    /// No simulation. Each frame two active objects with enabled colliders touch when their distance is at
    /// most the sum of the collider radii (an object never touches its own children); OnTriggerEnter,
    /// OnTriggerStay and OnTriggerExit go to the behaviours of both, with the other's collider. A contact
    /// that ends because a side went inactive or away gives OnTriggerExit to the side still active.
    /// </summary>
    public static class Physics
    {
        static List<(Collider, Collider)> touching = new List<(Collider, Collider)>();

        public static bool CheckSphere(Vector3 position, float radius)
        {
            return Colliders().Any(c => Vector3.Distance(position, c.transform.position) <= radius + c.Radius);
        }

        /// <summary>No collisions are simulated, so there is nothing to ignore.</summary>
        public static void IgnoreCollision(Collider collider1, Collider collider2) { }

        static List<Collider> Colliders()
        {
            var list = new List<Collider>();
            foreach (GameObject go in Engine.objects.ToArray())
                if (go.activeInHierarchy)
                    list.AddRange(go.components.OfType<Collider>().Where(c => c.enabled && c));
            return list;
        }

        internal static void Step()
        {
            List<Collider> all = Colliders();
            Vector3[] at = all.Select(c => c.transform.position).ToArray();
            float[] radius = all.Select(c => c.Radius).ToArray();
            var now = new List<(Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    float dx = at[i].x - at[j].x, dy = at[i].y - at[j].y, dz = at[i].z - at[j].z, r = radius[i] + radius[j];
                    if (dx * dx + dy * dy + dz * dz > r * r || ReferenceEquals(a.gameObject, b.gameObject)) continue;
                    if (Within(a.transform, b.transform) || Within(b.transform, a.transform)) continue;
                    now.Add((a, b));
                }
            var before = new HashSet<(Collider, Collider)>(touching);
            touching = now;
            var current = new HashSet<(Collider, Collider)>(now);
            foreach ((Collider a, Collider b) in before)
                if (!current.Contains((a, b)) && !current.Contains((b, a)))
                {
                    Tell(a, "OnTriggerExit", b);
                    Tell(b, "OnTriggerExit", a);
                }
            foreach ((Collider a, Collider b) in now)
            {
                string message = before.Contains((a, b)) || before.Contains((b, a)) ? "OnTriggerStay" : "OnTriggerEnter";
                Tell(a, message, b);
                Tell(b, message, a);
            }
        }

        static bool Within(Transform child, Transform ancestor)
        {
            for (Transform t = child.parent; t != null; t = t.parent)
                if (t == ancestor) return true;
            return false;
        }

        /// <summary>Trigger messages reach the behaviours of an active object, enabled or not.</summary>
        static void Tell(Collider to, string message, Collider other)
        {
            if (!to || !to.gameObject.activeInHierarchy) return;
            foreach (Component c in to.gameObject.components.ToArray())
                if (c is MonoBehaviour mb && mb && mb.awoken && to.gameObject.activeInHierarchy) Engine.Send(mb, message, other);
        }

        internal static void Reset() { touching.Clear(); }
    }

    /// <summary>
    /// Everything is walkable: while enabled, the agent walks toward its destination at its speed each frame
    /// (horizontally, stopping within stoppingDistance); Move moves it at once.
    /// </summary>
    public class NavMeshAgent : Behaviour
    {
        bool hasPath;
        Vector3 destination;

        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120;
        public float acceleration { get; set; } = 8;
        public float stoppingDistance { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2;
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;

        public bool SetDestination(Vector3 target)
        {
            if (!isActiveAndEnabled) return false;
            destination = target;
            hasPath = true;
            return true;
        }

        public void Move(Vector3 offset)
        {
            if (isActiveAndEnabled) transform.position += offset;
        }

        internal static void StepAll()
        {
            foreach (NavMeshAgent agent in Object.FindObjectsOfType<NavMeshAgent>())
                if (agent.enabled) agent.Step();
        }

        void Step()
        {
            if (!hasPath || !updatePosition) return;
            Vector3 d = destination - transform.position;
            d.y = 0;
            float remaining = d.magnitude;
            if (remaining <= stoppingDistance || remaining < 1e-4f)
            {
                hasPath = false;
                return;
            }
            transform.position += d / remaining * Math.Min(speed * Time.deltaTime, remaining);
            if (updateRotation) transform.rotation = Quaternion.LookRotation(d);
        }
    }

    public class NavMeshObstacle : Behaviour
    {
        public bool carving { get; set; }
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public float distance { get; set; }
    }

    /// <summary>The whole ground plane (y = 0) is walkable and its edges are far away.</summary>
    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = new Vector3(sourcePosition.x, 0, sourcePosition.z), distance = Math.Abs(sourcePosition.y) };
            return hit.distance <= maxDistance;
        }

        public static bool FindClosestEdge(Vector3 sourcePosition, out NavMeshHit hit, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition, distance = float.PositiveInfinity };
            return true;
        }
    }
}
