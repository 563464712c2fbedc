// Stand-in for the engine's navigation (UnityEngine.AI): the walkable area is the ground rectangle that
// the host's vertices span; agents go straight toward their destination at their speed.
using System.Linq;

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        public bool isStopped;
        public float speed = 3.5f;
        public float angularSpeed = 120f;
        Vector3? target;

        public Vector3 destination
        {
            get { return target ?? transform.position; }
            set { target = value; }
        }

        public void Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            target = null;
        }

        /// <summary>
        /// Moves by the offset, kept on the walkable area.
        /// </summary>
        public void Move(Vector3 offset)
        {
            if (NavMesh.SamplePosition(transform.position + offset, out NavMeshHit hit, float.MaxValue, NavMesh.AllAreas))
            {
                transform.position = hit.position;
            }
        }

        internal void Step(float deltaTime)
        {
            if (enabled && !isStopped && target.HasValue)
            {
                transform.position = Vector3.MoveTowards(transform.position, target.Value, speed * deltaTime);
            }
        }
    }

    public struct NavMeshTriangulation
    {
        public Vector3[] vertices;
    }

    public struct NavMeshHit
    {
        public Vector3 position;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>
        /// Stand-in only: the host sets the walkable area's vertices, all at the ground's height.
        /// </summary>
        public static Vector3[] Walkable = new Vector3[0];

        public static NavMeshTriangulation CalculateTriangulation()
        {
            return new NavMeshTriangulation { vertices = (Vector3[])Walkable.Clone() };
        }

        /// <summary>
        /// The nearest point of the walkable area, found when it lies within maxDistance.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            if (Walkable.Length == 0)
            {
                return false;
            }
            hit.position = new Vector3(System.Math.Clamp(sourcePosition.x, Walkable.Min(v => v.x), Walkable.Max(v => v.x)), Walkable[0].y,
                System.Math.Clamp(sourcePosition.z, Walkable.Min(v => v.z), Walkable.Max(v => v.z)));
            return Vector3.Distance(hit.position, sourcePosition) <= maxDistance;
        }
    }
}
