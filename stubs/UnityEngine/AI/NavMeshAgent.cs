// Stand-in for UnityEngine.AI.NavMeshAgent (Unity engine): walks straight to its destination at its speed each frame (no navigation mesh); with updatePosition off it only advances nextPosition.
namespace UnityEngine.AI
{
    /// <summary>
    /// Agents move at full speed at once and face their step instantly, where Unity's accelerate,
    /// turn at their angular speed and avoid one another by radius.
    /// </summary>
    public class NavMeshAgent : Behaviour
    {
        // Behaviours other than scripts get no Update message: the agents walk on the engine's update hook.
        static readonly System.Collections.Generic.List<NavMeshAgent> s_Agents = new System.Collections.Generic.List<NavMeshAgent>();
        static NavMeshAgent() { EngineLoop.OnUpdate += StepAll; }
        public NavMeshAgent() { s_Agents.Add(this); }

        static void StepAll()
        {
            s_Agents.RemoveAll(a => a == null);
            foreach (var agent in s_Agents.ToArray())
                if (agent != null && agent.enabled && agent.gameObject.activeInHierarchy) agent.Step();
        }

        Vector3 m_NextPosition;
        bool m_HasNext;
        bool m_HasPath;

        public float speed { get; set; } = 3.5f;
        public float radius { get; set; } = 0.5f;
        public float stoppingDistance { get; set; }
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool isStopped { get; set; }
        public Vector3 destination { get; set; }

        public Vector3 nextPosition
        {
            get => m_HasNext ? m_NextPosition : transform.position;
            set { m_NextPosition = value; m_HasNext = true; if (updatePosition) transform.position = value; }
        }

        public bool hasPath => m_HasPath;
        public float remainingDistance => m_HasPath ? Vector3.Distance(nextPosition, destination) : 0f;

        /// <summary>
        /// Always true here, unlike Unity, which returns false when the agent is not on a
        /// navigation mesh.
        /// </summary>
        public bool SetDestination(Vector3 target)
        {
            destination = target;
            m_HasPath = true;
            return true;
        }

        public void ResetPath() { m_HasPath = false; }

        public bool Warp(Vector3 newPosition) { m_HasPath = false; nextPosition = newPosition; transform.position = newPosition; return true; }

        void Step()
        {
            if (!m_HasPath || isStopped) return;
            var from = nextPosition;
            var to = Vector3.MoveTowards(from, destination, speed * Time.deltaTime);
            m_NextPosition = to;
            m_HasNext = true;
            if (updatePosition) transform.position = to;
            if (updateRotation && (to - from).sqrMagnitude > 1e-8f) transform.rotation = Quaternion.LookRotation(to - from);
            if (Vector3.Distance(to, destination) <= Mathf.Max(stoppingDistance, 1e-4f)) m_HasPath = false;
        }
    }
}
