/*
 * A monster enemy runs as a state machine that walks an optional waypoint route, hunts player
 * pawns, minions and buildings, and attacks the player base. Update lazily initializes the
 * monster, ticks a per-stage timer and turns it toward its target while attacking. A decision loop
 * picks targets through LevelManager and calls SetState, which sets up navigation or starts an
 * attack. OnDestinationReached moves it to the next state on arrival. A polling coroutine advances
 * through stages as armor or health drop, and every enabled instance is listed in the shared
 * static registry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class PawnMonster : Pawn
{
    /// <summary>
    /// Registry of enabled monsters. OnEnable adds to it, and both OnDisable and DestroyEntity
    /// remove from it; a second List.Remove of the same monster just returns false.
    /// </summary>
    public static List<PawnMonster> all { get; private set; } = new List<PawnMonster>();

    /// <summary>
    /// Starting value of functionalityTimer for a non-ranged first stage. It only counts down while
    /// the monster is chasing a pawn.
    /// </summary>
    public float patience;
    public WaveCardType waveCardType;
    public AudioClip[] projectileClips;
    public MonsterStage[] stages;

    /// <summary>
    /// Passed to WaveCardsBar on death. It stays -1 when the monster initializes lazily from
    /// Update.
    /// </summary>
    private int _waveIndex;
    /// <summary>
    /// Index into _waypointsPath.points. It is incremented each time a waypoint is reached.
    /// </summary>
    private int _currentWaypoint;
    /// <summary>
    /// Once set, the monster never returns to its waypoint route. Every engaging state sets it
    /// through SetWaypointsPathComplete, as does reaching the last point.
    /// </summary>
    private bool _isPathComplete;
    private WaypointsPath _waypointsPath;
    /// <summary>
    /// Centre of the random shot-spot search. TryAimPlayerBase captures it.
    /// </summary>
    private Vector3 _shootPosition;
    /// <summary>
    /// The state that was active when Shooting began. The next decision tick restores it.
    /// </summary>
    private MonsterState _rangedDeltaState;
    private MonsterState _state;
    private NavMeshPath _navMeshPath;
    private Coroutine _rangedDestinationCoroutine;
    private Coroutine _stageAdvancementCoroutine;
    private DebuffEffectType _projectileLoot;
    private GameObject _resourcePrefab;
    private bool _isInitialized;
    private bool _isAudioCooldown;

    protected int stageIndex;

    protected const float AudioCooldownTime = 1.0f;
    protected const string AnimatorStage = "Stage";

    public EntityBase target { get; protected set; }

    /// <summary>
    /// When the target is a building, the monster passes itself as the damage source so that towers
    /// can answer the hit.
    /// </summary>
    private bool useThornDamage => target && target.entityType == EntityType.Building;
    private bool isStunned =>
        activeEffects.Any(e => e.debuffParameters.type == DebuffEffectType.Stun);
    public MonsterStage stage => stages[stageIndex];
    /// <summary>
    /// Example: a stage with condition Health and conditionValue 50 counts as reached once health
    /// falls to 50 or below. Any other condition type never counts as reached.
    /// </summary>
    private bool areStageConditionsReached =>
        (stage.condition == ConditionType.Armor && armor <= stage.conditionValue) ||
        (stage.condition == ConditionType.Health && health <= stage.conditionValue);

    protected override void Awake()
    {
        base.Awake();
        _navMeshPath = new NavMeshPath();
        StartCoroutine(PlayIdleAudio());
    }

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

    /// <summary>
    /// The order matters. Destroyed monsters do nothing, and a monster spawned without an explicit
    /// Initialize call is initialized here with default arguments. CelebratingWin is terminal and
    /// skips everything that follows.
    /// </summary>
    protected override void Update()
    {
        if (isDestroyed)
        {
            return;
        }

        if (!_isInitialized)
        {
            Initialize();
        }

        if (_state == MonsterState.CelebratingWin)
        {
            return;
        }

        if (PlayerBase.instance.isDestroyed)
        {
            SetState(MonsterState.CelebratingWin);
        }

        base.Update();

        // The melee timer (patience) ticks only while chasing a pawn. The ranged timer (attack
        // cooldown) ticks only while moving. Attack states re-aim at the target every frame.
        switch (_state)
        {
            case MonsterState.ChasingPawn:
                if (!stage.isRanged)
                {
                    DecrementFunctionalityTimer();
                }
                break;
            case MonsterState.GoingToPlayerBase:
            case MonsterState.GoingToWaypoint:
            case MonsterState.TakingShotPosition:
                if (stage.isRanged)
                {
                    DecrementFunctionalityTimer();
                }
                break;
            case MonsterState.AttackingPawn:
            case MonsterState.DestroyingBuilding:
            case MonsterState.Shooting:
                UpdateAttackRotation();
                break;
        }
    }

    private void DecrementFunctionalityTimer()
    {
        // Counting stops once the timer reaches zero or below, and frozen movement pauses it.
        if (functionalityTimer > 0.0f && !isFrozenMovement)
        {
            functionalityTimer -= Time.deltaTime;
        }
    }

    /// <summary>
    /// Setting _isInitialized first stops Update from initializing a second time. It must run
    /// before the first Update, or the lazy defaults (no waypoint path, no loot) apply instead.
    /// </summary>
    public void Initialize(int waveIndex = -1, WaypointsPath waypointsPath = null,
        DebuffEffectType projectileLoot = DebuffEffectType.Unspecified, GameObject resourcePrefab = null)
    {
        base.Initialize();

        _isInitialized = true;
        _waveIndex = waveIndex;
        _waypointsPath = waypointsPath;
        _projectileLoot = projectileLoot;
        _resourcePrefab = resourcePrefab;

        // This gives each monster a slight visual variation: x and y are each scaled by 0.95 to
        // 1.05, and z is left unchanged. For example, a scale of 1 times 0.97 gives 0.97.
        float xScaleFactor = Random.Range(0.95f, 1.05f);
        float yScaleFactor = Random.Range(0.95f, 1.05f);
        Vector3 localScale = transform.localScale;

        transform.localScale = new Vector3(localScale.x * xScaleFactor, localScale.y * yScaleFactor, localScale.z);
        // For a ranged stage, functionalityTimer holds the attack cooldown; otherwise it holds
        // patience. TryGetMonsterTarget reads both meanings.
        functionalityTimer = stage.isRanged ? attackCooldown : patience;
        navMeshAgent.speed = stage.terrainSpeed;
        decisionCoroutine = StartCoroutine(DecisionLoop(ReachedDistanceResource));
        _stageAdvancementCoroutine = StartCoroutine(StageAdvancementLoop());
        SetState(waypointsPath ? MonsterState.GoingToWaypoint : MonsterState.GoingToPlayerBase);
    }

    /// <summary>
    /// Nothing happens after death.
    /// </summary>
    public override void ReceiveDamage(int armorDamage, int fleshDamage, bool notDamageAnim = true,
        EntityBase selfDamageEntity = null, bool playDamageAudio = true)
    {
        if (isDestroyed)
        {
            return;
        }

        base.ReceiveDamage(armorDamage, fleshDamage, notDamageAnim, selfDamageEntity, playDamageAudio);

        // The damage clip is skipped if this hit killed the monster, so the death clip can play
        // instead.
        if (playDamageAudio && !isDestroyed)
        {
            PlayMonsterAudio(MonsterClipType.Damage);
        }
    }

    public override void DestroyEntity()
    {
        base.DestroyEntity();

        all.Remove(this);

        this.KillCoroutine(ref _stageAdvancementCoroutine);
        this.KillCoroutine(ref _rangedDestinationCoroutine);

        target = null;
        // Clearing the cooldown lets the death clip at the end play even if another clip has just
        // started.
        _isAudioCooldown = false;

        LevelManager.RegisterMonsterKill();
        PlayerBase.UpdateMovementBar();
        WaveCardsBar.UpdateWaveCardCounter(_waveIndex);
        SteamAchievementsManager.ModifyStat(StatType.KILLED_MONSTERS_STAT, 1);
        SteamAchievementsManager.SetAchievement(achievementType);
        ReleaseOverrideDirection();
        ResetAimRigRotation();

        LootManager.SpawnDrop(this);

        // Boss monsters multiply their resource loot by the game setting; all others use 1.
        var multipier = waveCardType == WaveCardType.Boss ? GameManager.gameSettings.bossLootMultipier : 1;

        LootManager.SpawnResourceLoot(_resourcePrefab, groundPosition, multipier);
        LootManager.SpawnProjectileLoot(_projectileLoot, groundPosition);

        PlayMonsterAudio(MonsterClipType.Death);
    }

    protected override void SetNavMeshAgentSpeed(bool isRoad)
    {
        // Flying stages always take the off-road factor, whatever the ground type. Frozen slowdown
        // applies in both branches.
        if (!isRoad || stage.type == MonsterStageType.Flying)
        {
            navMeshAgent.speed = stage.terrainSpeed * frozenSpeedFactor * OffRoadSpeedFactor;
        }
        else if (isRoad)
        {
            navMeshAgent.speed = stage.terrainSpeed * frozenSpeedFactor;
        }
    }

    /// <summary>
    /// Only the value is stored here.
    /// </summary>
    public override void SetPlayerStunTime(float value)
    {
        playerStunTime = value;
    }

    /// <summary>
    /// Polls every 0.1 s. Each newly entered stage is checked on the next tick, so several stages
    /// can pass in quick succession. Example: with 3 stages, index 0 goes to 1 and then to 2, and
    /// the loop ends when stage 2's condition is met.
    /// </summary>
    private IEnumerator StageAdvancementLoop()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.1f);

            if (areStageConditionsReached)
            {
                // Loot drops on every stage advance as well as on death, and once when the last
                // stage's own condition is met: past it there is nothing left to advance to.
                LootManager.SpawnDrop(this);
                if (stageIndex == stages.Length - 1)
                    yield break;

                stageIndex++;
                stageIndex = Mathf.Clamp(stageIndex, 0, stages.Length - 1);

                // The animator receives the stage number as its "Stage" integer.
                animator.SetInteger(AnimatorStage, stageIndex);
            }
        }
    }

    /// <summary>
    /// Has no effect for monsters without a route, whose _isPathComplete never matters.
    /// </summary>
    protected void SetWaypointsPathComplete()
    {
        if (_waypointsPath)
        {
            _isPathComplete = true;
        }
    }

    protected override void OnDestinationReached()
    {
        if (isDestroyed)
        {
            return;
        }

        base.OnDestinationReached();

        // Each travelling state turns into its matching action on arrival.
        switch (_state)
        {
            case MonsterState.ChasingPawn:
                SetState(MonsterState.AttackingPawn);
                break;
            case MonsterState.GoingToBuilding:
                SetState(MonsterState.DestroyingBuilding);
                break;
            case MonsterState.TakingShotPosition:
                // If the cooldown has not run out yet, re-entering TakingShotPosition starts a new
                // random shot-spot search.
                SetState(functionalityTimer <= 0.0f ? MonsterState.Shooting : MonsterState.TakingShotPosition);
                break;
            case MonsterState.GoingToWaypoint:
                if (_waypointsPath && !_isPathComplete)
                {
                    ++_currentWaypoint;

                    // Example: with 3 points, reaching index 2 makes the counter 3, which equals
                    // Length. The route is then done and the monster heads for the base.
                    if (_currentWaypoint == _waypointsPath.points.Length)
                    {
                        _isPathComplete = true;
                        SetState(MonsterState.GoingToPlayerBase);
                    }
                    else
                    {
                        SetState(MonsterState.GoingToWaypoint);
                    }
                }
                else
                {
                    SetState(MonsterState.GoingToPlayerBase);
                }
                break;
        }
    }

    protected override void VirtualDecisionLoop()
    {
        if (isDestroyed)
        {
            return;
        }

        base.VirtualDecisionLoop();

        // StartAttack and CelebratingWin set frozen movement, so no new decision is made during an
        // attack.
        if (isFrozenMovement)
        {
            return;
        }

        switch (_state)
        {
            case MonsterState.GoingToPlayerBase:
            case MonsterState.GoingToWaypoint:
            case MonsterState.AttackingPawn:
            case MonsterState.ChasingPawn:
                // A ranged monster aims at the player base first and looks for other targets only
                // when the base is out of range.
                if (stage.isRanged && !TryAimPlayerBase())
                {
                    SetTargetForRanged();
                }
                else if (!stage.isRanged)
                {
                    SetTargetForMelee();
                }
                break;
            case MonsterState.GoingToBuilding:
                // This also drops the target if it was destroyed while the monster was still
                // approaching it.
                if (target.isDestroyed)
                {
                    SetState(MonsterState.GoingToPlayerBase);
                }
                break;
            case MonsterState.DestroyingBuilding:
                if (target.isDestroyed)
                {
                    SetState(MonsterState.GoingToPlayerBase);
                }
                else if (Vector3.SqrMagnitude(groundPosition - target.groundPosition) >
                    Extensions.Pow2(stage.attackRange))
                {
                    SetState(MonsterState.GoingToBuilding);
                }
                else
                {
                    StartAttack();
                }
                break;
            case MonsterState.Shooting:
                SetState(_rangedDeltaState);
                break;
            case MonsterState.TakingShotPosition:
                if (functionalityTimer <= 0.0f)
                {
                    SetState(MonsterState.Shooting);
                }
                break;
        }
    }

    /// <summary>
    /// The stunTime argument is not read.
    /// </summary>
    public void SetState(MonsterState newState, int stunTime = 0)
    {
        // A shot-spot search still running belongs to the state being left.
        this.KillCoroutine(ref _rangedDestinationCoroutine);

        switch (newState)
        {
            case MonsterState.Shooting:
                SetInteractionPointActive(true);
                SetWaypointsPathComplete();

                // This is read before _state is overwritten at the end, so it captures the state
                // being left.
                _rangedDeltaState = _state;

                StartAttack();
                break;
            case MonsterState.AttackingPawn:
            case MonsterState.DestroyingBuilding:
                SetWaypointsPathComplete();
                StartAttack();
                break;
            case MonsterState.ChasingPawn:
                SetInteractionPointActive(true);
                SetWaypointsPathComplete();
                SetDestination(target.groundPosition, stage.reachedDistance);
                break;
            case MonsterState.GoingToBuilding:
                SetInteractionPointActive(true);
                SetWaypointsPathComplete();

                // Picks the building's interaction point closest to the monster's current
                // position. It also fills directionToObjectFromPoint by ref.
                interactionPoint = target.GetClosestInteractionPoint(groundPosition, ref directionToObjectFromPoint, true);

                SetDestination(interactionPoint.position, stage.reachedDistance);
                break;
            case MonsterState.GoingToPlayerBase:
                SetInteractionPointActive(true);
                SetWaypointsPathComplete();
                SetDestination(PlayerBase.instance.groundPosition, stage.reachedDistance);
                break;
            case MonsterState.GoingToWaypoint:
                SetInteractionPointActive(true);
                // This requires a route with _currentWaypoint still in range. Every caller checks
                // the route and its completion before choosing this state.
                SetDestination(_waypointsPath.points[_currentWaypoint].position, stage.reachedDistance);
                break;
            case MonsterState.TakingShotPosition:
                SetInteractionPointActive(true);
                // The destination is set later by the coroutine, once a reachable spot is found.
                _rangedDestinationCoroutine = StartCoroutine(SetRangedDestination());
                break;
            case MonsterState.CelebratingWin:
                SetInteractionPointActive(true);
                navMeshAgent.ResetPath();
                animator.ResetAnimator();
                animator.SetTrigger(AnimatorCelebrating);
                // Freezing stops further decisions, and the early return in Update stops any other
                // state change.
                isFrozenMovement = true;
                break;
        }

        // Clears any turn or aim pose from the previous state so that nothing carries over.
        ReleaseOverrideDirection();
        ResetAimRigRotation();

        _state = newState;
    }

    /// <summary>
    /// Searches for a friendly pawn within attack range and, if one is found, attacks it directly.
    /// </summary>
    private bool TryAttackNearPawn()
    {
        var isTargetFound = false;

        if (LevelManager.TryGetFriendlyPawn(out var friendlyPawn, navMeshAgent, stage.attackRange))
        {
            isTargetFound = true;
            target = friendlyPawn;
            SetState(MonsterState.AttackingPawn);
        }

        return isTargetFound;
    }

    /// <summary>
    /// Priority order: the player base within alert distance, then any target that the stage's
    /// timer allows, then the waypoint route, then the base. A found target of any other entity
    /// type replaces target but leaves the state unchanged.
    /// </summary>
    private void SetTargetForMelee()
    {
        if (LevelManager.IsPlayerBaseInRange(stage.alertedDistance, navMeshAgent))
        {
            target = PlayerBase.instance;
            SetState(MonsterState.GoingToBuilding);

            return;
        }

        if (TryGetMonsterTarget(out var monsterTarget) &&
            LevelManager.TryGetMonsterTarget(out var entity, stage.alertedDistance, navMeshAgent, monsterTarget))
        {
            target = entity;

            if (target.entityType.IsPlayer() || target.entityType.IsMinion())
            {
                SetState(MonsterState.ChasingPawn);
            }
            else if (target.entityType.IsBuilding())
            {
                SetState(MonsterState.GoingToBuilding);
            }
        }
        else if (_waypointsPath && !_isPathComplete)
        {
            SetState(MonsterState.GoingToWaypoint);
        }
        else
        {
            SetState(MonsterState.GoingToPlayerBase);
        }
    }

    /// <summary>
    /// For a ranged stage, decides whether to fire at the base, settle near it or keep approaching,
    /// depending on the cooldown and the distance.
    /// </summary>
    private bool TryAimPlayerBase()
    {
        var isTargetFound = false;

        if (LevelManager.IsPlayerBaseInRange(stage.attackRange, null, groundPosition))
        {
            isTargetFound = true;
            target = PlayerBase.instance;

            if (functionalityTimer <= 0.0f)
            {
                SetState(MonsterState.Shooting);
            }
            else if (Vector3.SqrMagnitude(groundPosition - target.groundPosition) <
                Extensions.Pow2(stage.attackRange) * 0.5f)
            {
                _shootPosition = groundPosition;
                SetState(MonsterState.TakingShotPosition);
            }
            else
            {
                SetState(MonsterState.GoingToPlayerBase);
            }
        }

        return isTargetFound;
    }

    /// <summary>
    /// This may start Shooting from a moving state, and _rangedDeltaState then records that moving
    /// state.
    /// </summary>
    private void SetTargetForRanged()
    {
        if (TryGetMonsterTarget(out var monsterTarget) &&
            LevelManager.TryGetMonsterTarget(out var entity, stage.attackRange, navMeshAgent, monsterTarget))
        {
            target = entity;
            SetState(MonsterState.Shooting);
        }
        else if (_waypointsPath && !_isPathComplete)
        {
            SetState(MonsterState.GoingToWaypoint);
        }
        else
        {
            SetState(MonsterState.GoingToPlayerBase);
        }
    }

    /// <summary>
    /// Melee and flying stages hunt pawns only while their patience lasts. Ranged stages hunt pawns
    /// only once the cooldown is done. Berserkers hunt pawns first and then also buildings. Any
    /// other stage type finds nothing.
    /// </summary>
    private bool TryGetMonsterTarget(out MonsterTarget monsterTarget)
    {
        monsterTarget = MonsterTarget.Unspecified;

        switch (stage.type)
        {
            case MonsterStageType.Melee:
            case MonsterStageType.Flying:
                if (functionalityTimer > 0.0f)
                {
                    monsterTarget = MonsterTarget.friendlyPawns;
                }
                break;
            case MonsterStageType.Ranged:
                if (functionalityTimer <= 0.0f)
                {
                    monsterTarget = MonsterTarget.friendlyPawns;
                }
                break;
            case MonsterStageType.Berserker:
                monsterTarget = functionalityTimer > 0.0f ?
                    MonsterTarget.friendlyPawns : MonsterTarget.BuildingsAndFriendlyPawns;
                break;
        }

        return monsterTarget != MonsterTarget.Unspecified;
    }

    private void StartAttack()
    {
        if (!target)
        {
            return;
        }

        if (target.isDestroyed)
        {
            return;
        }

        // Movement stays frozen while the attack animation plays.
        isFrozenMovement = true;
        animator.SetTrigger(AnimatorAttack);
    }

    /// <summary>
    /// Retries every 0.1 s until a path to a random spot is found and the monster is not stunned.
    /// The destination uses the base ReachedDistance, not stage.reachedDistance.
    /// </summary>
    private IEnumerator SetRangedDestination()
    {
        Vector3 shotPosition = groundPosition;
        var isPathValid = false;

        while (!isDestroyed && (!isPathValid || isStunned))
        {
            shotPosition = GetNewShotPosition();
            isPathValid = navMeshAgent.CalculatePath(shotPosition, _navMeshPath);
            yield return new WaitForSeconds(0.1f);
        }

        if (!isDestroyed)
        {
            SetDestination(shotPosition, ReachedDistance);
        }

        // Clearing the handle keeps SetState from later stopping a coroutine that has already
        // finished.
        _rangedDestinationCoroutine = null;
    }

    /// <summary>
    /// Returns a random spot on the ground plane within a square of side attackRange, centred on
    /// _shootPosition. For example, a range of 8 gives x within _shootPosition.x ± 4.
    /// </summary>
    private Vector3 GetNewShotPosition()
    {
        var offset = stage.attackRange / 2f;
        var x = Random.Range(_shootPosition.x - offset, _shootPosition.x + offset);
        var z = Random.Range(_shootPosition.z - offset, _shootPosition.z + offset);

        return new Vector3(x, 0.0f, z);
    }

    private void UpdateAttackRotation()
    {
        if (!target)
        {
            return;
        }

        if (isStunned)
        {
            return;
        }

        if (target.isDestroyed)
        {
            return;
        }

        // A ranged stage also turns its aim rig to follow the target.
        var directionToObject = Vector3.Normalize(target.transform.position - transform.position);

        OverrideDirection(GetDirectionToTarget(directionToObject));

        if (stage.isRanged)
        {
            UpdateRigRotation(false);
            aimRigRotationY = GetRemapedAimRigRotation(directionToObject);
        }
    }

    private void SpawnProjectile()
    {
        if (!target)
        {
            return;
        }

        AudioManager.PlayAudioClip(projectileClips, false, 1f, groundPosition);

        var obj = Instantiate(projectilePrefab, firePoint.position, Quaternion.identity);
        var projectile = obj.GetComponent<Projectile>();
        var entity = useThornDamage ? this : null;

        projectile.InitializeProjectile(target.hitPosition, stage.damage, entity, debuffsParameters);

        // Restarts the cooldown. For ranged monsters it only ticks down while they move, so they
        // must reposition before firing again.
        functionalityTimer = attackCooldown;
    }

    private void DeriveMeleeAttack()
    {
        if (!target)
        {
            return;
        }

        // The distance stays at MaxValue for any other entity type, or for a building without an
        // interaction point, so no hit lands in those cases.
        var distance = float.MaxValue;

        switch (target.entityType)
        {
            case EntityType.PawnMinion:
            case EntityType.PawnPlayer:
                distance = Vector3.Distance(groundPosition, target.groundPosition);
                break;
            case EntityType.Building:
                if (interactionPoint)
                {
                    distance = Vector3.Distance(groundPosition, interactionPoint.position);
                }
                break;
        }

        if (distance <= stage.attackRange)
        {
            var entity = useThornDamage ? this : null;

            target.ReceiveDamage(stage.damage, target.isFrozenMovement, entity, true);

            // Hitting a building also makes towers turn on this monster.
            if (useThornDamage)
            {
                LevelManager.ForceTowersToAttackMonster(this);
            }
        }
    }

    /// <summary>
    /// Started in Awake, and it stops once the monster is destroyed. Idle clips come every 2 to 4
    /// seconds but can be skipped during the shared audio cooldown.
    /// </summary>
    private IEnumerator PlayIdleAudio()
    {
        while (!isDestroyed)
        {
            yield return new WaitForSeconds(Random.Range(2.0f, 4.0f));

            if (!isDestroyed)
            {
                PlayMonsterAudio(MonsterClipType.Idle);
            }
        }
    }

    /// <summary>
    /// All clip types share one 1 s cooldown, so a clip requested during that time is dropped
    /// rather than queued.
    /// </summary>
    private void PlayMonsterAudio(MonsterClipType monsterClipType)
    {
        if (_isAudioCooldown)
        {
            return;
        }

        AudioManager.PlayMonsterClip(monsterClipType, groundPosition);

        StartCoroutine(WaitForAudioCooldown());
    }

    private IEnumerator WaitForAudioCooldown()
    {
        _isAudioCooldown = true;

        yield return new WaitForSeconds(AudioCooldownTime);

        _isAudioCooldown = false;
    }

    /// <summary>
    /// Uses the current stage to choose between a projectile and a melee hit, then tries to play
    /// the attack clip.
    /// </summary>
    private void ExecuteAttack()
    {
        if (stage.isRanged)
        {
            SpawnProjectile();
        }
        else
        {
            DeriveMeleeAttack();
        }

        PlayMonsterAudio(MonsterClipType.Attack);
    }
}
