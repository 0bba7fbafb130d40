// Engine stand-in: UnityEngine.AI.NavMeshAgent (Unity's navigation agent). It moves its transform straight toward
// its destination at `speed` once per frame, before the scripts' Update (Engine.beforeUpdate), and halts within
// stoppingDistance (keeping the path) or when it reaches the destination point (dropping the path). Paths are
// ready at once (pathPending is false). Like Unity, most path calls log an error and do nothing while the agent is
// not active and enabled, and disabling an agent drops its path. The stand-in turns no rotation.
using System;
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum ObstacleAvoidanceType
    {
        NoObstacleAvoidance = 0,
        LowQualityObstacleAvoidance = 1,
        MedQualityObstacleAvoidance = 2,
        GoodQualityObstacleAvoidance = 3,
        HighQualityObstacleAvoidance = 4
    }

    public sealed class NavMeshAgent : Behaviour
    {
        private const float ArrivedDistance = 1e-3f;

        private static readonly List<NavMeshAgent> _all = new List<NavMeshAgent>();

        [SerializeField] private float m_Speed = 3.5f;
        [SerializeField] private float m_AngularSpeed = 120f;
        [SerializeField] private float m_Acceleration = 8f;
        [SerializeField] private float m_StoppingDistance;
        [SerializeField] private bool m_AutoBraking = true;
        [SerializeField] private float m_Radius = 0.5f;
        [SerializeField] private float m_Height = 2f;
        [SerializeField] private float m_BaseOffset;
        [SerializeField] private int m_AvoidancePriority = 50;
        [SerializeField] private ObstacleAvoidanceType m_ObstacleAvoidanceType = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
        [SerializeField] private int m_WalkableMask = NavMesh.AllAreas;

        [NonSerialized] private bool _updatePosition = true;
        [NonSerialized] private bool _hasPath;
        [NonSerialized] private bool _isStopped;
        [NonSerialized] private Vector3 _destination;
        [NonSerialized] private Vector3 _velocity;
        [NonSerialized] private Vector3 _desiredVelocity;
        [NonSerialized] private Vector3 _simPosition;
        [NonSerialized] private bool _simPositionSet;

        static NavMeshAgent()
        {
            Engine.beforeUpdate += StepAll;
        }

        public NavMeshAgent()
        {
            _all.Add(this);
        }

        // ------------------------------------------------------------------------ settings

        public float speed
        {
            get { return m_Speed; }
            set { m_Speed = value; }
        }

        public float stoppingDistance
        {
            get { return m_StoppingDistance; }
            set { m_StoppingDistance = value; }
        }

        public int avoidancePriority
        {
            get { return m_AvoidancePriority; }
            set { m_AvoidancePriority = value; }
        }

        // ------------------------------------------------------------------------ state

        /// <summary>Placed on the mesh: true while the agent is active and enabled (the surface is everywhere).</summary>
        public bool isOnNavMesh
        {
            get { return isActiveAndEnabled; }
        }

        private bool Usable(string member)
        {
            if (isOnNavMesh)
                return true;
            Debug.LogError("\"" + member + "\" can only be called on an active agent that has been placed on a NavMesh.");
            return false;
        }

        public bool isStopped
        {
            get { return Usable("isStopped") && _isStopped; }
            set
            {
                if (Usable("isStopped"))
                    _isStopped = value;
            }
        }

        /// <summary>Where the agent is heading; its own position when it has no path.</summary>
        public Vector3 destination
        {
            get { return _hasPath ? _destination : nextPosition; }
            set { SetDestination(value); }
        }

        public bool SetDestination(Vector3 target)
        {
            if (!Usable("SetDestination"))
                return false;
            _destination = target;
            _hasPath = true;
            return true;
        }

        public bool hasPath
        {
            get { return _hasPath; }
        }

        /// <summary>Paths are worked out at once by the stand-in, so none is ever pending.</summary>
        public bool pathPending
        {
            get { return false; }
        }

        /// <summary>Straight-line distance left to the destination; 0 without a path.</summary>
        public float remainingDistance
        {
            get
            {
                if (!Usable("remainingDistance"))
                    return float.PositiveInfinity;
                return _hasPath ? Vector3.Distance(nextPosition, _destination) : 0f;
            }
        }

        /// <summary>The current path: the straight line from the agent to its destination.</summary>
        public NavMeshPath path
        {
            get
            {
                var p = new NavMeshPath();
                if (_hasPath)
                    p.Set(new[] { nextPosition, _destination }, NavMeshPathStatus.PathComplete);
                return p;
            }
        }

        public Vector3 nextPosition
        {
            get
            {
                if (_updatePosition || !_simPositionSet)
                    return _gameObject != null ? transform.position : _simPosition;
                return _simPosition;
            }
            set
            {
                _simPosition = value;
                _simPositionSet = true;
                if (_updatePosition && _gameObject != null)
                    transform.position = value;
            }
        }

        // ------------------------------------------------------------------------ commands

        public void ResetPath()
        {
            if (!Usable("ResetPath"))
                return;
            _hasPath = false;
            _desiredVelocity = Vector3.zero;
        }

        /// <summary>Moves the agent by offset at once, and the transform with it.</summary>
        public void Move(Vector3 offset)
        {
            if (!Usable("Move"))
                return;
            nextPosition = nextPosition + offset;
        }

        /// <summary>Puts the agent at a new position; its destination, if any, is kept.</summary>
        public bool Warp(Vector3 newPosition)
        {
            _simPosition = newPosition;
            _simPositionSet = true;
            if (_gameObject != null)
                transform.position = newPosition;
            return true;
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            if (!Usable("CalculatePath"))
                return false;
            return NavMesh.CalculatePath(nextPosition, targetPosition, m_WalkableMask, path);
        }

        // ------------------------------------------------------------------------ movement

        private void OnDisable()
        {
            _hasPath = false;
            _isStopped = false;
            _velocity = Vector3.zero;
            _desiredVelocity = Vector3.zero;
        }

        private static void StepAll()
        {
            _all.RemoveAll(a => a._destroyed);
            foreach (var agent in _all.ToArray())
            {
                if (agent._gameObject != null && agent.isActiveAndEnabled)
                    agent.Step(Time.deltaTime);
            }
        }

        private void Step(float dt)
        {
            var position = nextPosition;
            if (!_hasPath)
            {
                _velocity = Vector3.zero;
                _desiredVelocity = Vector3.zero;
                return;
            }
            var toTarget = _destination - position;
            float distance = toTarget.magnitude;
            if (distance <= ArrivedDistance)
            {
                // At the end of the path: the path is done.
                _hasPath = false;
                _velocity = Vector3.zero;
                _desiredVelocity = Vector3.zero;
                return;
            }
            if (distance <= m_StoppingDistance)
            {
                _velocity = Vector3.zero;
                _desiredVelocity = Vector3.zero;
                return;
            }
            _desiredVelocity = toTarget / distance * m_Speed;
            if (_isStopped || dt <= 0f)
            {
                _velocity = Vector3.zero;
                return;
            }
            float step = Mathf.Min(m_Speed * dt, distance);
            var moved = toTarget / distance * step;
            _velocity = moved / dt;
            nextPosition = position + moved;
        }
    }
}
