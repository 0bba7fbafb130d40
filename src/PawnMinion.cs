/*
 * Drives a worker minion through a state machine. SetState is the single entry point: it clears
 * animator flags, the carried sprite and deltaState, stops the building and recovery coroutines,
 * and then sets up the new state. The decision loop calls VirtualDecisionLoop, which checks for a
 * monster to flee first and otherwise follows the player or heads back to unload.
 * OnDestinationReached moves the minion to the next step: gather, unload then seek more, build, or
 * vanish into the base. While retreating, the minion is moved by hand each frame, deltaState keeps
 * the interrupted state, and RecoverFromRetreat resumes that state after about 3 s.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PawnMinion : PawnFriendly
{
    #region Static fields

    /// <summary>
    /// Holds only enabled minions: entries are added in OnEnable and removed in OnDisable, so
    /// minions hidden inside the base are left out.
    /// </summary>
    public static List<PawnMinion> all { get; private set; } = new List<PawnMinion>();
    
    #endregion

    #region Symbols

    public int playerIndex { get; private set; }

    public MinionState state { get; private set; }

    /// <summary>
    /// The state that was interrupted by a retreat and is resumed afterwards. SetState resets it to
    /// Unspecified on each call.
    /// </summary>
    public MinionState deltaState { get; private set; }

    /// <summary>
    /// A retreating minion still counts as free if it will return to Free afterwards.
    /// </summary>
    public bool isFree => state == MinionState.Free || (isRetreating && deltaState == MinionState.Free);

    public bool isStunned => state == MinionState.Stunned;

    public bool isBuilding => state == MinionState.Building;

    public bool isRetreating => state == MinionState.Retreating;

    public bool isMovingToBuild => state == MinionState.MovingToBuilding;

    public bool isGatheringOrPickingUp => state == MinionState.GatheringOrPickingUp;

    /// <summary>
    /// Stunned minions are neither free nor busy.
    /// </summary>
    public bool isBusy => !isFree && !isStunned;

    /// <summary>
    /// The left side needs isBusy plus building, or a retreat from building. The right side, moving
    /// to build or retreating from that, counts without the isBusy check.
    /// </summary>
    public bool isWorkingWithBuild => isBusy && (isBuilding || (isRetreating && (deltaState == MinionState.Building))) ||
                                      (isMovingToBuild || (isRetreating && (deltaState == MinionState.MovingToBuilding)));

    public Transform retreatCircle;

    public Sprite entitySprite;

    public Sprite[] minionUISprites;

    private int _groundPatchMask;

    private bool _isRetreatPathBlocked;
    
    #endregion

    #region Private fields

    /// <summary>
    /// Raycast length for retreat checks: 2.5 times the retreat circle's x scale, so scale 2 gives
    /// 5.
    /// </summary>
    private float _retreatCircleRadius;

    private Vector3 _playerFollowOffset;

    private Transform _playerTransform;

    private Vector3 _retreatDirection;

    private Vector3 _gatherOrientationPoint;

    private Coroutine _recoverTaskCoroutine;

    private Coroutine _buildingCoroutine;

    private Coroutine _playerFollowCoroutine;

    /// <summary>
    /// Children of the retreat circle, tried in this order as fallback flee directions.
    /// </summary>
    private Transform[] _directionPoints;

    #endregion

    #region Tweaks (Private const fields)

    private const float RetreatTime = 3f;
    private const float ReachedDistanceBuild = .5f;
    private const float RetreatCircleY = 0.25f;
    private const float RetreatRingBaseRadius = 2.5f;
    private const string AnimatorBuilding = "Building";

    #endregion

    #region Built-in methods

    protected override void OnEnable()
    {
        base.OnEnable();

        all.Add(this);
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        all.Remove(this);
    }

    #endregion

    #region Virtual methods

    public void Initialize(int playerIndex = 0)
    {
        base.Initialize();

        // base.Initialize must run first, because it assigns navMeshAgent.
        navMeshAgent.speed = terrainSpeed;
        // The HUD hands out the card index, which is also used as this minion's id in buildings'
        // working lists.
        minionIndex = PlayerHUD.InitializeMinionCards(minionUISprites);
        this.playerIndex = playerIndex;

        decisionCoroutine = StartCoroutine(DecisionLoop(ReachedDistanceResource));
        _playerFollowCoroutine = StartCoroutine(PlayerFollowOffsetLoop());
        _retreatCircleRadius = RetreatRingBaseRadius * retreatCircle.localScale.x;
        // Lifts the retreat circle to the height used for its raycasts.
        retreatCircle.localPosition = new Vector3(retreatCircle.localPosition.x, RetreatCircleY, retreatCircle.localPosition.z);
        _playerTransform = PawnPlayer.all[playerIndex].transform;
        _groundPatchMask = LayerMask.GetMask(nameof(GroundPatch));

        _directionPoints = new Transform[retreatCircle.childCount];

        for (int i = 0; i < retreatCircle.childCount; i++)
        {
            // Direction points are cached once, so children added later are never tried.
            _directionPoints[i] = retreatCircle.GetChild(i);
        }

        // Free is entered last, after the coroutines, the player transform and the direction
        // points are ready.
        SetState(MinionState.Free);
    }

    private void SetState(MinionState newState)
    {
        animator.SetBool(AnimatorBuilding, false);
        animator.SetBool(AnimatorCarrying, false);

        ResetCarryingSprite();
        ResetInteractingAnimations();

        // Each state change assumes the retreat path is clear until the next FixedUpdate raycast
        // says otherwise.
        _isRetreatPathBlocked = false;

        deltaState = MinionState.Unspecified;

        this.KillCoroutine(ref _buildingCoroutine);
        this.KillCoroutine(ref _recoverTaskCoroutine);

        switch (newState)
        {
            case MinionState.Free:
                SwitchCardState(MinionCardState.Free);
                ReleaseOverrideDirection();
                break;
            case MinionState.Retreating:
                // Saves the state being interrupted. state itself is assigned only at the end of
                // SetState, so at this point it still holds the old value.
                deltaState = state;
                navMeshAgent.ResetPath();
                ReleaseOverrideDirection();
                if (hasResources) SetCarryingSprite();
                _recoverTaskCoroutine = StartCoroutine(RecoverFromRetreat());
                AudioManager.PlayCharacterClip(characterType, CharacterClipType.Panic, transform.position);
                break;
            case MinionState.MovingToResourceOrItem:
                SwitchCardState(MinionCardState.Busy);
                // The resource arrival radius of 0.2 is much tighter than the default 2, because
                // workers must stand on the interaction point.
                SetDestination(interactionPoint.position, ReachedDistanceResource);
                break;
            case MinionState.GatheringOrPickingUp:
                animator.SetBool(interactedEntity.interactAnimation.ToString(), true);
                OverrideDirection(directionToObjectFromPoint.x);
                SwitchCardState(MinionCardState.Busy);
                break;
            case MinionState.ReturningWithResource:
                if (!hasResources)
                {
                    // A fresh package is copied only when nothing is carried yet; resuming after a
                    // retreat keeps the existing one. Only items are destroyed, while resources
                    // stay to be gathered again.
                    resourcePackage = new ResourcePackage(interactedEntity.resourcePackage);
                    if (interactedEntity.isItem) interactedEntity.DestroyEntity();
                }
                animator.SetBool(AnimatorCarrying, true);
                SetCarryingSprite();
                ReleaseOverrideDirection();
                SwitchCardState(MinionCardState.Busy);
                GoPutOffResources();
                break;
            case MinionState.MovingToBuilding:
                SwitchCardState(MinionCardState.Busy);
                SetDestination(interactionPoint.position, ReachedDistanceBuild);
                break;
            case MinionState.Building:
                animator.SetBool(AnimatorBuilding, true);
                OverrideDirection(directionToObjectFromPoint.x);
                SwitchCardState(MinionCardState.Busy);
                _buildingCoroutine = StartCoroutine(BuildingLoop());
                break;
            case MinionState.FleeingIntoBase:
                // InterruptTask calls SetState(Free) re-entrantly when not retreating. The outer
                // call then continues and ends with state FleeingIntoBase.
                InterruptTask();
                if (!PlayerBase.instance.isDestroyed)
                {

                    // If the base is destroyed, the state still becomes FleeingIntoBase but no
                    // destination is set.
                    SetDestination(PlayerBase.instance.
                        GetClosestInteractionPoint(transform.position, ref directionToObjectFromPoint, false).position, ReachedDistance);
                    SwitchCardState(MinionCardState.Busy);
                }
                break;
            case MinionState.Stunned:
                // As with fleeing, the nested switch to Free runs first, and the state then ends
                // as Stunned.
                InterruptTask();
                SwitchCardState(MinionCardState.Stunned);
                AudioManager.PlayCharacterClip(characterType, CharacterClipType.Death, transform.position);
                break;
        }

        state = newState;
    }

    protected override void Update()
    {
        base.Update();

        MoveToRetreatDirection();
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        // Blocking raycasts run in FixedUpdate, while the manual move runs each frame in Update.
        UpdateRetreatDirection();
    }

    protected override void VirtualDecisionLoop()
    {
        if (isDestroyed) return;

        // While retreating, decisions are skipped, so TryRetreat cannot restart the retreat and
        // RecoverFromRetreat decides what follows.
        if (isRetreating) return;

        base.VirtualDecisionLoop();

        if (TryRetreat()) return;
        
        switch (state)
        {
            case MinionState.Free:
                // A free minion re-targets the player's position plus its current offset on every
                // decision tick.
                SetDestination(_playerTransform.position + _playerFollowOffset, ReachedDistance);
                break;
            case MinionState.ReturningWithResource:
                GoPutOffResources();
                break;
        }
    }

    private IEnumerator PlayerFollowOffsetLoop()
    {
        while (true)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 3f));
            if (state == MinionState.Free)
            {
                // The offset is changed only while the minion is moving, so an idle minion keeps
                // its spot.
                if (!Mathf.Approximately(velocity.magnitude, 0))
                {
                    // Each axis gets a random sign and a size from 2 to 5, for example (-3.1, 0,
                    // 4.2).
                    int xDirection = UnityEngine.Random.Range(0, 2) == 0 ? -1 : 1;
                    int zDirection = UnityEngine.Random.Range(0, 2) == 0 ? -1 : 1;

                    _playerFollowOffset = new Vector3(
                        UnityEngine.Random.Range(2f, 5f) * xDirection,
                        0,
                        UnityEngine.Random.Range(2f, 5f) * zDirection);
                }
            }
        }
    }

    protected override void OnDestinationReached()
    {
        base.OnDestinationReached();

        switch (state)
        {
            case MinionState.MovingToResourceOrItem:
                SetState(MinionState.GatheringOrPickingUp);
                break;
            case MinionState.ReturningWithResource:
                
                if(!PlayerBase.instance.isDestroyed) PlayerBase.InvokeInteractionTrigger();

                // The type is saved before the package is handed to the inventory and cleared; it
                // is needed to find another resource of the same kind.
                ResourceType resourceType = resourcePackage.type;

                LevelManager.AddResourceToInventory(resourcePackage);
                resourcePackage = null;

                // After unloading, the minion goes back to the same resource if it is still alive.
                // Otherwise it looks for the nearest resource of the same type near the gather
                // point, and if none is found it becomes free.
                if (interactedEntity && interactedEntity.isResource && !interactedEntity.isDestroyed)
                {
                    GoToInteractable(interactedEntity);
                }
                else if (TryKeepGatherResource(out EntityBase nextEntity, resourceType))
                {
                    GoToInteractable(nextEntity);
                }
                else
                {
                    InterruptTask();
                }
                break;
            case MinionState.MovingToBuilding:
                SetState(MinionState.Building);
                break;
            case MinionState.FleeingIntoBase:
                // Marks the minion as out of play and deactivates it, which also removes it from
                // the all list through OnDisable. LeaveBase reverses this.
                isDestroyed = true;
                gameObject.SetActive(false);
                break;
        }
    }

    private void MoveToRetreatDirection()
    {
        if (!isRetreating) return;
        // Moves the agent directly along the flee vector, bypassing path-finding, unless the last
        // raycast found the way blocked.
        if (!_isRetreatPathBlocked) navMeshAgent.Move(_retreatDirection * navMeshAgent.speed * Time.deltaTime);
    }

    private void UpdateRetreatDirection()
    {
        if (!isRetreating) return;

        float yRotation = Mathf.Atan2(_retreatDirection.x, _retreatDirection.z) * Mathf.Rad2Deg;
        retreatCircle.rotation = Quaternion.Euler(0, yRotation, 0);

        // The ray keeps the flee direction's x and z with a fixed upward component of 0.25.
        Vector3 rayDirection = new Vector3(_retreatDirection.x, RetreatCircleY, _retreatDirection.z);

        _isRetreatPathBlocked = Physics.Raycast(groundPosition, rayDirection, _retreatCircleRadius, _groundPatchMask);

        // A ground patch in the way triggers a search for another direction around the retreat
        // circle.
        if (_isRetreatPathBlocked) CalculateRetreatDirection();
    }

    private bool TryKeepGatherResource(out EntityBase entity, ResourceType resourceType)
    {
        entity = null;

        // More gathering happens only while the gather point lies within the configured distance
        // from the base; both sides are squared.
        if (Vector3.SqrMagnitude(PlayerBase.instance.groundPosition - _gatherOrientationPoint) 
            > GameManager.maxDistanceFromBaseToKeepGather.Pow2())
        {
            return false;
        }

        return LevelManager.TryGetClosestPrioritedResource(out entity, _gatherOrientationPoint, GameManager.gatherFieldRange, resourceType);
    }

    public override void GoToInteractable(EntityBase interactedEntity)
    {
        this.interactedEntity = interactedEntity;

        AudioManager.PlayCharacterClip(characterType, CharacterClipType.Confirm, transform.position, milisecondsDelay: 500);

        switch (interactedEntity.entityType)
        {
            case EntityType.Building:
                // The last argument differs from the item path and is passed as true for
                // buildings.
                interactionPoint = interactedEntity.GetClosestInteractionPoint(transform.position, ref directionToObjectFromPoint, true);
                Building building = interactedEntity as Building;
                building.workingMinions.Add(minionIndex);
                building.onWorkingMinionsFree += InterruptTask;
                // The building locks once its working list reaches the limit, for example 3 of 3.
                if (building.workingMinions.Count == building.workingMinionsLimit) building.isLocked = true;
                // During a retreat only deltaState is replaced, so the new task starts when
                // RecoverFromRetreat runs.
                if (state == MinionState.Retreating) deltaState = MinionState.MovingToBuilding;
                else SetState(MinionState.MovingToBuilding);
                break;
            case EntityType.Item:
            case EntityType.IngameResource:
                interactionPoint = interactedEntity.GetClosestInteractionPoint(transform.position, ref directionToObjectFromPoint);
                interactedEntity.isLocked = true;
                interactedEntity.entityUI.ShowMinionPortrait(entitySprite);
                if(state == MinionState.Retreating) deltaState = MinionState.MovingToResourceOrItem;
                else SetState(MinionState.MovingToResourceOrItem);
                break;
        }
    }

    private void GoPutOffResources()
    {
        if (!PlayerBase.instance.isDestroyed)
        {
            interactionPoint = PlayerBase.instance
                .GetClosestInteractionPoint(transform.position, ref directionToObjectFromPoint);

            SetDestination(interactionPoint.position, ReachedDistanceBuild);
        }
        else
        {
            InterruptTask();
        }
    }

    private bool TryRetreat()
    {
        bool result = false;

        // A minion flees only when the closest monster within range is targeting this minion; any
        // other nearby monster is ignored.
        if (LevelManager.TryGetClosestMonster(out PawnMonster monster, GameManager.distanceToRetreat, navMeshAgent) 
            && monster.target == this)
        {
            result = true;

            // Flee direction is the normalized vector from the monster to the minion.
            _retreatDirection = Vector3.Normalize(groundPosition - monster.groundPosition);

            SetState(MinionState.Retreating);
        }
        else
        {
            _retreatDirection = Vector3.zero;
        }

        return result;
    }

    private IEnumerator BuildingLoop()
    {
        // The coroutine starts inside SetState before state is set to Building. Waiting a frame
        // lets isBuilding become true before the loop checks it.
        yield return new WaitForEndOfFrame();

        while (isBuilding)
        {
            yield return new WaitForSeconds(1f);

            // One build step of size efficiency per second while the target exists; a lost target
            // ends the task.
            if (interactedEntity && !interactedEntity.isDestroyed) interactedEntity.TryCompleteInteraction(efficiency);
            else InterruptTask();
        }

        _buildingCoroutine = null;
    }

    private IEnumerator RecoverFromRetreat()
    {
        // Waits 3 s scaled by a random factor from 0.75 to 1.25, so between 2.25 and 3.75 s.
        yield return new WaitForSeconds(RetreatTime * UnityEngine.Random.Range(.75f, 1.25f));
        switch (deltaState)
        {
            // An interrupted gather restarts from the walk, because the minion has moved away from
            // the interaction point.
            case MinionState.MovingToResourceOrItem:
            case MinionState.GatheringOrPickingUp:
                if (interactedEntity && !interactedEntity.isDestroyed)
                {
                    SetState(MinionState.MovingToResourceOrItem);
                }
                else
                {
                    InterruptTask();
                }
                break;
            case MinionState.MovingToBuilding:
            case MinionState.Building:
                if (interactedEntity && !interactedEntity.isDestroyed)
                {
                    SetState(MinionState.MovingToBuilding);
                }
                else
                {
                    InterruptTask();
                }
                break;
            default:
                // Any other saved state, such as Free or ReturningWithResource, is re-entered as
                // it was.
                SetState(deltaState);
                break;
        }

        _recoverTaskCoroutine = null;
    }

    public void SetGatherOrientationPoint(Vector3 point)
    {
        _gatherOrientationPoint = point;
    }

    public override void InterruptTask()
    {

        // During a retreat only the saved state is changed, so the minion ends up free once the
        // retreat ends.
        if (isRetreating) deltaState = MinionState.Free;
        else SetState(MinionState.Free);

        // The carried resource is dropped as an item before the interacted entity is unlocked and
        // cleared.
        DropCarriedResource();
        UnlockInteractedEntity();
    }

    private void SwitchCardState(MinionCardState cardState)
    {
        PlayerHUD.SetMinionCardsState(minionIndex, (int)cardState);
    }

    public void RetreatToBase()
    {
        SetState(MinionState.FleeingIntoBase);
    }

    public void LeaveBase()
    {
        isDestroyed = false;
        gameObject.SetActive(true);
        SetState(MinionState.Free);

    }

    protected override void SetNavMeshAgentSpeed(bool isRoad)
    {
        if (!isRoad && !hasResources)
        {
            // Example with terrainSpeed 5 and no freeze: empty off-road gives 5, carrying off-road
            // gives 5 × 0.9 × 0.8 = 3.6, empty on road gives 5, and carrying on road gives 4.5.
            navMeshAgent.speed = terrainSpeed * frozenSpeedFactor;
        }
        else if (!isRoad && hasResources)
        {
            navMeshAgent.speed = terrainSpeed
                                 * ResourceSpeedFactor
                                 * frozenSpeedFactor
                                 * OffRoadSpeedFactor;
        }
        else if (isRoad && !hasResources)
        {
            navMeshAgent.speed = terrainSpeed * frozenSpeedFactor;
        }
        else if (isRoad && hasResources)
        {
            navMeshAgent.speed = terrainSpeed * ResourceSpeedFactor * frozenSpeedFactor;
        }
    }

    public override void DestroyEntity()
    {
        // The base knock-out runs first. Entering Stunned then interrupts the task, drops any
        // carried resource and marks the card.
        base.DestroyEntity();

        SetState(MinionState.Stunned);

        GameAchievementsManager.SetAchievementState(GameAchievementType.NoMinionKnockout, false);
    }

    #endregion

    #region Static methods

    /// <summary>
    /// Counts only enabled minions of the given player; a retreating minion that will return to
    /// Free counts as free.
    /// </summary>
    public static bool IsAnyFree(int playerIndex)
    {
        foreach (PawnMinion minion in all)
        {
            if (minion.playerIndex != playerIndex) continue;

            if (minion.isFree) return true;
        }

        return false;
    }

    protected override void Rise()
    {
        // Entering Free after the base re-enables the agent gives the risen minion a clean state.
        base.Rise();
        SetState(MinionState.Free);
    }

    #endregion

    #region Other methods

    private void CalculateRetreatDirection()
    {
        Transform directionTransform = transform;

        // Rays start from the minion's position at the retreat circle's height, 0.25.
        Vector3 origin = new Vector3(transform.position.x, RetreatCircleY, transform.position.z);

        for (int i = 0; i < _directionPoints.Length; i++)
        {
            directionTransform = _directionPoints[i];

            Vector3 direction = Vector3.Normalize(_directionPoints[i].position - origin);

            // The first direction point with no ground patch in the way is chosen. If every one is
            // blocked, the last point is used.
            if (!Physics.Raycast(origin, direction, _retreatCircleRadius, _groundPatchMask)) break;
        }

        // The chosen point is flattened to y 0 so the flee vector stays horizontal.
        Vector3 retreatPoint = new Vector3(directionTransform.position.x, 0, directionTransform.position.z);
        _retreatDirection = Vector3.Normalize(retreatPoint - groundPosition);
    }

    protected override void ApplyInteractionHit()
    {
        // A hit counts only while building or gathering on a living target. When
        // TryCompleteInteraction reports completion, the minion carries the result back.
        if (isBuilding || isGatheringOrPickingUp)
        {
            if (interactedEntity && !interactedEntity.isDestroyed)
            {
                if (interactedEntity.TryCompleteInteraction(efficiency))
                {
                    SetState(MinionState.ReturningWithResource);
                }
                return;
            }
        }
        
        // A hit in any other situation ends the task, except while walking to a building.
        if (!isMovingToBuild)
        {
            InterruptTask();
        }
    }

    #endregion
}
