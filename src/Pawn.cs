/*
 * Provides the shared movement and facing logic for pawns moved by a NavMeshAgent. Each Update
 * first sets whether the agent is stopped, then updates velocity-based state in the base class,
 * then turns the sprite to face the way it moves, and finally checks whether the current
 * destination has been reached. SetDestination stores a target and an arrival radius.
 * TryReachDestination then fires the OnDestinationReached hook once, on the first frame the pawn
 * is inside that radius. Initialize takes the NavMeshAgent from the same GameObject and starts a
 * repeating check that reports road or off-road ground to SetNavMeshAgentSpeed.
 */
using UnityEngine;
using UnityEngine.AI;
public abstract class Pawn : EntityBase
{
    #region Symbols

    /// <summary>
    /// Current facing as 1 or -1 once a switch has been applied. It is multiplied by
    /// defaultDirection to mirror the sprite holder.
    /// </summary>
    protected int horizontalDirection;

    /// <summary>
    /// Starts true in Awake, so TryReachDestination does nothing until SetDestination clears it.
    /// </summary>
    protected bool isDestinationReached;

    /// <summary>
    /// Filled through a ref argument by GetClosestInteractionPoint in subclasses. Its x is later
    /// passed to OverrideDirection so the pawn faces the object it works on.
    /// </summary>
    protected Vector2Int directionToObjectFromPoint;

    /// <summary>
    /// Can stay null; SetInteractionPointActive checks it before use.
    /// </summary>
    protected Transform interactionPoint;

    protected Coroutine speedCoroutine;

    protected Coroutine directionCoroutine;

    #endregion

    #region Private fields

    private Transform _spriteHolder;

    /// <summary>
    /// Arrival radius for the current destination. The agent's stopping distance is set to half of
    /// it.
    /// </summary>
    private float _currentReachedDistance;

    private Vector3 _destination;

    /// <summary>
    /// While true, ApplyDirectionUpdate ignores velocity, so a facing forced by OverrideDirection
    /// holds until ReleaseOverrideDirection runs.
    /// </summary>
    private bool _isDirectionOverridden;

    #endregion

    #region Tweaks (Private const fields)

    /// <summary>
    /// Speed multipliers that subclasses apply when off-road or carrying resources.
    /// </summary>
    protected const float OffRoadSpeedFactor = 0.8f;
    protected const float ResourceSpeedFactor = 0.9f;
    protected const float ReachedDistanceResource = 0.2f;
    /// <summary>
    /// Default arrival radius, also used as the NavMesh sample radius in SpeedModificationLoop.
    /// </summary>
    protected const float ReachedDistance = 2f;
    private const float DirectionSwitchCooldownTime = 0.06f;
    /// <summary>
    /// Dead zone on velocity.x for facing; it is also the wait, in seconds, between speed checks.
    /// </summary>
    private const float VelocityForDirectionChange = 0.2f;

    #endregion

    #region Properties

    /// <summary>
    /// Sign of horizontal velocity with a dead zone: velocity.x 0.3 gives 1, -0.5 gives -1, and 0.1
    /// gives 0, which leaves the facing unchanged.
    /// </summary>
    private int directionFromVelocity
    {
        get
        {
            var direction = 0;

            if (velocity.x > VelocityForDirectionChange) direction = 1;
            if (velocity.x < -VelocityForDirectionChange) direction = -1;

            return direction;
        }
    }

    public Transform SpriteHolder => _spriteHolder;
    #endregion

    #region Built-in methods

    protected override void Awake()
    {
        base.Awake();
        isDestinationReached = true;
        _spriteHolder = GetComponent<WorldElement>().spriteHolder;
    }

    protected override void Start()
    {
        base.Start();
        lastFramePosition = transform.position;
    }

    protected override void Update()
    {
        base.Update();

        // The order matters: arrival is checked last, after the agent and facing have been updated
        // for this frame.
        UpdateNavMeshAgent();
        ApplyVelocityDependencies();
        ApplyDirectionUpdate();

        TryReachDestination();
    }

    #endregion

    #region Virtual methods

    public override void Initialize()
    {
        base.Initialize();

        navMeshAgent = GetComponent<NavMeshAgent>();

        // The handle is kept so DestroyEntity can stop the loop.
        speedCoroutine = StartCoroutine(SpeedModificationLoop());
    }

    protected virtual void OnDestinationReached()
    {

    }

    #endregion

    #region Other methods

    /// <summary>
    /// Starts at most one pending switch, and only when velocity points away from the current
    /// facing. The pending coroutine checks velocity again after the cooldown.
    /// </summary>
    private void ApplyDirectionUpdate()
    {
        if (_isDirectionOverridden) return;
        if (directionFromVelocity == 0) return;
        if (directionCoroutine != null) return;
        if (directionFromVelocity == horizontalDirection) return;
        directionCoroutine = StartCoroutine(ApplyDirection(directionFromVelocity));
    }

    /// <summary>
    /// Applies newDirection at once and suspends velocity-driven facing. A positive releaseAfter
    /// schedules the release with Invoke; with the default 0 the override lasts until
    /// ReleaseOverrideDirection is called.
    /// </summary>
    protected void OverrideDirection(int newDirection, float releaseAfter = 0f)
    {
        _isDirectionOverridden = true;
        this.KillCoroutine(ref directionCoroutine);
        // A forced switch ends within this call, so its handle is not kept.
        StartCoroutine(ApplyDirection(newDirection, true));
        if (releaseAfter > 0) Invoke(nameof(ReleaseOverrideDirection), releaseAfter);
    }

    protected void ReleaseOverrideDirection()
    {
        _isDirectionOverridden = false;
    }

    private System.Collections.IEnumerator ApplyDirection(int newDirection, bool force = false)
    {
        // An unforced switch waits 0.06 s and is kept only if velocity still agrees, so brief
        // jitter does not flip the sprite back and forth.
        if (!force) yield return new WaitForSeconds(DirectionSwitchCooldownTime);

        if (newDirection == directionFromVelocity || force)
        {
            horizontalDirection = newDirection;

            if (defaultDirection == 0)
                Debug.LogWarning($"Default direction must be 1 or -1");

            // Example: facing -1 with defaultDirection 1 gives x scale -1, which mirrors the
            // sprite.
            _spriteHolder.localScale = new Vector3(horizontalDirection * defaultDirection, 1, 1);
        }

        // Clearing the handle lets ApplyDirectionUpdate start the next switch.
        directionCoroutine = null;
    }

    protected virtual void UpdateNavMeshAgent()
    {
        if (isDestroyed) return;

        // The agent is held when movement is frozen, when it has no path, or while a path is still
        // being computed.
        navMeshAgent.isStopped = isFrozenMovement || !navMeshAgent.hasPath || navMeshAgent.pathPending;
    }

    private System.Collections.IEnumerator SpeedModificationLoop()
    {
        while (true)
        {
            yield return new WaitForSeconds(VelocityForDirectionChange);

            if (!isDestroyed)
            {
                // Looks for NavMesh within 2 units of the ground position; if none is found, the
                // speed is left as it was.
                if (NavMesh.SamplePosition(groundPosition, out NavMeshHit navMeshHit, ReachedDistance,
                        NavMesh.AllAreas))
                {
                    // The area index decoded from the hit's area mask is compared with the road
                    // area to pick the speed profile.
                    SetNavMeshAgentSpeed(Extensions.GetIndexFromMask(navMeshHit.mask) == Extensions.RoadLayer);
                }
            }
        }
    }

    public virtual void SetDestination(Vector3 destination, float reachedDistance = ReachedDistance)
    {
        if (isDestroyed) return;

        _currentReachedDistance = reachedDistance;
        _destination = destination;
        isDestinationReached = false;
        // The agent brakes at half the arrival radius. With radius 2 it aims to stop at 1, which
        // lies inside the 2-unit check in TryReachDestination.
        navMeshAgent.stoppingDistance = reachedDistance * 0.5f;
        navMeshAgent.destination = destination;
    }

    protected virtual void SetNavMeshAgentSpeed(bool isRoad)
    {

    }

    protected override void TryReachDestination()
    {
        if (isDestroyed) return;

        if (isDestinationReached) return;

        // Squared flat distance is compared with the squared radius. For radius 0.5 the threshold
        // is 0.25, so a pawn 0.4 units away (0.16) counts as arrived.
        if (Vector3.SqrMagnitude(groundPosition - _destination.Flat()) > _currentReachedDistance.Pow2()) return;

        isDestinationReached = true;
        // Clearing the path makes the agent count as stopped on the next UpdateNavMeshAgent,
        // because hasPath becomes false.
        navMeshAgent.ResetPath();
        OnDestinationReached();
    }

    public override void SetStunEffectActive(bool active)
    {
        if (isDestroyed) return;

        ResetAimRigRotation();

        // The chained assignment sets both the agent stop flag and isFrozenMovement to the same
        // value.
        navMeshAgent.isStopped = isFrozenMovement = active;

        animator.SetBool(AnimatorStunned, active);
    }

    public override void SetFreezeEffectFactor(float value)
    {
        if (isDestroyed) return;

        // The new factor reaches movement speed only at the next SpeedModificationLoop tick, where
        // subclasses multiply it in. Animation speed changes immediately.
        frozenSpeedFactor = value;
        animator.speed = value;
    }

    public override void DestroyEntity()
    {
        base.DestroyEntity();

        // The speed, decision and direction loops are stopped before the erase coroutine begins.
        this.KillCoroutine(ref speedCoroutine);
        this.KillCoroutine(ref decisionCoroutine);
        this.KillCoroutine(ref directionCoroutine);

        eraseCoroutine = StartCoroutine(EraseEntity());

        SetInteractionPointActive(true);

        isDestinationReached = true;
        navMeshAgent.isStopped = true;
        // The agent is stopped before it is disabled; it is not touched again until re-enabled.
        navMeshAgent.enabled = false;
    }

    protected void SetInteractionPointActive(bool active)
    {
        if (interactionPoint) interactionPoint.gameObject.SetActive(active);
    }

    private void SetFrozenMovement(int movementIndex)
    {
        // Movement index 1 freezes movement; any other value unfreezes it.
        isFrozenMovement = movementIndex == 1;
    }

    #endregion
}
