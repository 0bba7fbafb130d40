/*
 * Drives a player-controlled pawn through a phase state machine. Input events from the
 * InputActionsManager, wired in SetEventSubscriptionActive, call SetPhase. Its switch sets up
 * cameras, HUD, aim rect and animator for the new phase before storing it. Update then runs the
 * work of the current phase: direct movement, attack charging or following the building shadow. A
 * polling coroutine highlights the nearest interactable while in Default, and the chosen option
 * sends minions, starts hold-to-confirm actions, walks the pawn to a resource, or places a
 * building shadow that becomes a building site. Initialize must have run before Start, which
 * subscribes to the manager it stores and enters Default using the panels it finds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class PawnPlayer : PawnFriendly
{
    /// <summary>
    /// Only SetPhase writes this, and only after its setup switch has run, so code inside that
    /// switch still sees the previous phase.
    /// </summary>
    public PlayerPhase phase { get; private set; }
    /// <summary>
    /// Copied from the PlayerInput in Initialize; it selects this player's HUD, split-screen slot
    /// and minions, and filters the shared build-button event.
    /// </summary>
    public int playerIndex { get; private set; }
    /// <summary>
    /// Multiplies Time.deltaTime while charging functionalityTimer; with 2, the timer gains two
    /// units per second, so an attackCooldown of 1 fills in half a second.
    /// </summary>
    public float attackFillSpeed = 2f;
    /// <summary>
    /// Compared in ExecuteAttack against the raw functionalityTimer, not the fill fraction; a
    /// release below it is ignored and the attack keeps charging.
    /// </summary>
    [Range(0f, 1f)] public float fireFillThreshold = 0.1f;
    /// <summary>
    /// Radius handed to LevelManager.TryGetInteractableNearPlayer on every poll of
    /// InteractablesLoop.
    /// </summary>
    public float detectionDistance;
    public Transform towerShadowPoint;

    /// <summary>
    /// SpawnProjectile scales the prefab speed by this factor to get the speed of an uncharged
    /// shot; a full charge gets the prefab speed.
    /// </summary>
    [Range(0f, 1f)] public float projectileSpeedFactor;
    /// <summary>
    /// Same role as projectileSpeedFactor, applied to the prefab lifetime.
    /// </summary>
    [Range(0f, 1f)] public float projectileLifeTimeFactor;

    public Camera playerCamera { get; private set; }
    public Vector3 aimRectWorldPosition { get; private set; }
    public PlayerProjectile playerProjectile { get; private set; }
    public EntityBase highlightedInteractable { get; private set; }
    public InputActionsManager inputActionsManager { get; private set; }
    /// <summary>
    /// Screen point of the pawn's ground position; moveInputFromMousePosition measures the cursor
    /// against it.
    /// </summary>
    public Vector2 screenPosition => playerCamera.WorldToScreenPoint(groundPosition);
    /// <summary>
    /// World point under the cursor, used as the click-to-move target.
    /// </summary>
    public Vector3 mouseWorldPosition => Extensions.WorldPositionFromRay(playerCamera, inputActionsManager.cursorPosition);
    private bool isAttacking => phase == PlayerPhase.Attack;
    /// <summary>
    /// Becomes true once ExecuteAttack sets the animator's attack integer to Execute; Update then
    /// stops charging, so the fill, aim point and facing stay as they were at release.
    /// </summary>
    private bool wasAttackExecute => animator.GetInteger(AnimatorAttack) == (int)AttackPhase.Execute;
    /// <summary>
    /// Unit vector from the pawn on screen to the cursor; a cursor straight to the right gives (1,
    /// 0). Move uses it in place of stick input while the left button is held.
    /// </summary>
    private Vector2 moveInputFromMousePosition => (inputActionsManager.cursorPosition - screenPosition).normalized;

    /// <summary>
    /// Last speed computed by SetNavMeshAgentSpeed, kept equal to navMeshAgent.speed; Move scales
    /// direct input by it.
    /// </summary>
    private float _movementSpeed;
    /// <summary>
    /// Countdown between destination updates while the pawn follows the building shadow.
    /// </summary>
    private float _shadowFollowTimer;
    private AimRect _aimRect;
    private AmmoPanel _ammoPanel;
    private BuildPanel _buildPanel;
    /// <summary>
    /// Set from the build panel when a shadow is created and cleared on every return to Default;
    /// ApplyBuild, SpawnBuildingSite and ValidateBuildingApproval read it.
    /// </summary>
    private BuildingConfig _currentBuildingConfig;
    /// <summary>
    /// Placement preview; it exists only during Building, and the Default setup destroys it.
    /// </summary>
    private BuildingShadow _buildingShadow;
    /// <summary>
    /// Handle kept so OnDisable can stop the polling loop and OnEnable can start it again.
    /// </summary>
    private Coroutine _interactableCoroutine;
    /// <summary>
    /// The hold action PerformHoldingInteraction will carry out when the hold completes; reset to
    /// Unspecified on Default.
    /// </summary>
    private InteractOptionType _holdingInteraction;

    /// <summary>
    /// Compared squared, as 36, with the squared distance to the base in VirtualDecisionLoop.
    /// </summary>
    private const float ReachedDistancePlayerBase = 6f;
    /// <summary>
    /// Applied to speed whenever the phase is Attack, so aiming slows the pawn to 85 percent.
    /// </summary>
    private const float AttackSpeedFactor = 0.85f;
    private const float ShadowFollowInterval = 0.5f;
    private const float ShadowFollowDistance = 8f;
    /// <summary>
    /// Beyond this distance, 1600 when squared, FollowBuildingShadow gives up Building and returns
    /// to Default.
    /// </summary>
    private const float AllowedDistanceFromShadow = 40f;

    /// <summary>
    /// OnEnable adds to this list and OnDisable removes from it, so TryGetPlayer finds enabled
    /// players only.
    /// </summary>
    public static List<PawnPlayer> all { get; private set; } = new List<PawnPlayer>();
    /// <summary>
    /// Raised with the building prefab's name each time a placement is accepted, before the site is
    /// spawned.
    /// </summary>
    public static event System.Action<string> onApplyBuild;

    /// <summary>
    /// Runs after Initialize has supplied the input manager. It starts interactable polling and
    /// forces Default so that the Default setup runs even if phase already holds that value.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        // Starting full delays the first shadow-follow destination by half a second.
        _shadowFollowTimer = ShadowFollowInterval;
        _aimRect = GetComponentInChildren<AimRect>();
        _interactableCoroutine = StartCoroutine(InteractablesLoop());

        // The chained assignment starts the agent and direct movement at the same terrain speed
        // until SetNavMeshAgentSpeed recomputes it.
        navMeshAgent.speed = _movementSpeed = terrainSpeed;
        Minimap.AssignTarget(transform);
        SetEventSubscriptionActive(true);
        SetPhase(PlayerPhase.Default, true);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Registering here, rather than in Start, keeps the list right across disable and enable
        // cycles.
        all.Add(this);

        // Enabled again after Start (which found the aim rect): what OnDisable stopped here and in
        // the build panel starts again, the panel's handlers first as in Initialize.
        if (_aimRect)
        {
            _buildPanel.Initialize(inputActionsManager);
            _interactableCoroutine = StartCoroutine(InteractablesLoop());
            SetEventSubscriptionActive(true);
        }
    }

    /// <summary>
    /// Removes the handlers that Start or the guarded branch of OnEnable added, so each enabled
    /// period has a single set of subscriptions.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        all.Remove(this);
        SetEventSubscriptionActive(false);
        this.KillCoroutine(ref _interactableCoroutine);
    }

    /// <summary>
    /// Outside Attack the rig follows the pawn's normal facing; while aiming, SetAimDependencies
    /// drives it instead.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        if (!isAttacking)
        {
            UpdateRigRotation();
        }

        switch (phase)
        {
            case PlayerPhase.Default:
            case PlayerPhase.HoldingAction:
                Move();
                SwitchAgentAvoidance();
                break;

            case PlayerPhase.Attack:
                Move();
                SwitchAgentAvoidance();

                // Charging runs until ExecuteAttack switches the animator to Execute; after that
                // the fill and aim point are left as they were.
                if (!wasAttackExecute)
                {
                    // The timer can grow past attackCooldown; SpawnProjectile clamps the ratio to
                    // 1, so holding longer adds nothing.
                    functionalityTimer += Time.deltaTime * attackFillSpeed;
                    _aimRect.SetFill(functionalityTimer, attackCooldown);
                    // Stored for SpawnProjectile as the target of the shot.
                    aimRectWorldPosition = Extensions.WorldPositionFromRay(playerCamera, _aimRect.position, -firePoint.transform.position.y);
                    SetAimDependencies();
                }
                break;

            case PlayerPhase.Building:
                FollowBuildingShadow();
                break;

            case PlayerPhase.MoveToInteractable:
            case PlayerPhase.IntaractionWithEntity:
                // The check uses Unity's object comparison, so a target destroyed mid-walk or
                // mid-interaction ends the phase.
                if (!highlightedInteractable)
                {
                    ReturnToDefaultPhase();
                }
                break;
        }
    }

    /// <summary>
    /// The order matters. The manager is stored before anything reads it, the ammo and build panels
    /// are found before UpdatePlayerProjectile and later SetPhase calls use them, and input is
    /// enabled only after the action map is switched.
    /// </summary>
    public void Initialize(
        Camera playerCamera,
        InputActionsManager inputActionsManager,
        DebuffEffectType projectileEffectType,
        float projectileEffectTime)
    {
        base.Initialize();

        this.playerCamera = playerCamera;
        this.inputActionsManager = inputActionsManager;
        this.projectileEffectType = projectileEffectType;
        this.projectileEffectTime = projectileEffectTime;

        // The pawn takes its index from the PlayerInput that owns the manager, keeping the two in
        // step.
        playerIndex = inputActionsManager.playerInput.playerIndex;
        TutorialManager.SetPlayerReference(this);
        inputActionsManager.SetPlayerReference(this);

        _ammoPanel = GetComponentInChildren<AmmoPanel>();
        _buildPanel = GetComponentInChildren<BuildPanel>();
        _buildPanel.Initialize(this.inputActionsManager);

        inputActionsManager.SwitchInputActionMap();
        inputActionsManager.EnableInputActions();

        UpdatePlayerProjectile(projectileEffectType, projectileEffectTime);
    }

    public override void DestroyEntity()
    {
        base.DestroyEntity();

        // A charging attack is cancelled as every other interruption does, which brings a mouse
        // player's cursor back.
        CancelAttack();

        // Default runs the full reset first: shadow destroyed, panel off, highlight and HUD
        // cleared. Stunned then drops the carried resource and stops the decision loop, and the
        // pawn stays Stunned until Rise.
        SetPhase(PlayerPhase.Default, false);
        SetPhase(PlayerPhase.Stunned, false);

        // Any knockout of a player clears this achievement state.
        GameAchievementsManager.SetAchievementState(GameAchievementType.NoPlayerKnockout, false);
    }

    protected override void OnDestinationReached()
    {
        base.OnDestinationReached();

        // Only arrivals that were heading to an interactable start the interaction; click-to-move
        // arrivals get the base behaviour alone.
        if (phase.Equals(PlayerPhase.MoveToInteractable))
        {
            SetPhase(PlayerPhase.IntaractionWithEntity, false);
        }
    }

    /// <summary>
    /// Delivers the carried resource when close enough to a standing base. For example, 5 units
    /// away gives a squared distance of 25, which is within 36, so the package is added to the
    /// inventory and carrying ends.
    /// </summary>
    protected override void VirtualDecisionLoop()
    {
        base.VirtualDecisionLoop();

        if (PlayerBase.instance.isDestroyed)
        {
            return;
        }

        if (Vector3.SqrMagnitude(groundPosition - PlayerBase.instance.groundPosition) > Extensions.Pow2(ReachedDistancePlayerBase))
        {
            return;
        }

        PlayerBase.InvokeInteractionTrigger();

        LevelManager.AddResourceToInventory(resourcePackage);
        resourcePackage = null;

        animator.SetBool(AnimatorCarrying, false);
        ResetCarryingSprite();
        // Nothing is left to deliver, so the loop that GrabResource started is stopped.
        this.KillCoroutine(ref decisionCoroutine);
    }

    /// <summary>
    /// A request for the current phase is ignored unless force is set. Each case prepares for the
    /// new phase, and phase is stored last. In Popup, CancelAttack may run a nested
    /// SetPhase(Default), and the outer call then still stores Popup. HoldingAction has no case and
    /// only stores the phase.
    /// </summary>
    public void SetPhase(PlayerPhase newPhase, bool force = false)
    {
        if (newPhase == phase && !force)
        {
            return;
        }

        switch (newPhase)
        {
            case PlayerPhase.Default:
                ResetInteractingAnimations();

                StrategyCamera.AssignTarget(transform);
                SplitCamera.SetPoiDynamically(transform, playerIndex);
                functionalityTimer = 0f;
                _currentBuildingConfig = null;

                // Unity's object check skips this when no shadow exists or it was already
                // destroyed.
                if (_buildingShadow)
                {
                    Destroy(_buildingShadow.gameObject);
                }

                _buildPanel.SetBuildPanelState(BuildPanelState.Off);

                _holdingInteraction = InteractOptionType.Unspecified;
                _aimRect.SetEnabled(false);
                ReleaseOverrideDirection();
                ResetHighlightedInteractable();
                InteractionsHUB.HideInteractions(playerIndex);
                break;

            // The camera and split-screen point of interest move to the aim rect, so the view
            // follows the aim while charging.
            case PlayerPhase.Attack:
                animator.SetInteger(AnimatorAttack, (int)AttackPhase.Charge);

                StrategyCamera.AssignTarget(_aimRect.poi);
                SplitCamera.SetPoiDynamically(_aimRect.poi, playerIndex);
                ResetHighlightedInteractable();
                _aimRect.SetEnabled(true);
                // The cursor is restored by HideAimRect when the attack is cancelled or fired.
                SetCursorVisibility(false);
                InteractionsHUB.HideInteractions(playerIndex);

                AudioManager.PlayStartSlingClip();
                break;

            case PlayerPhase.BuildPanel:
                StrategyCamera.AssignTarget(transform);

                StopMouseHoldMove();
                ResetHighlightedInteractable();
                InteractionsHUB.HideInteractions(playerIndex);
                SetAgentAvoidanceActive(false);
                break;

            // Needs _buildingShadow already created, which InstantiateBuildingShadow does before
            // calling this.
            case PlayerPhase.Building:
                StrategyCamera.AssignTarget(_buildingShadow.transform);
                SplitCamera.SetPoiDynamically(_buildingShadow.transform, playerIndex);

                ResetHighlightedInteractable();
                InteractionsHUB.ShowInteractions(this, _buildingShadow);
                SetAgentAvoidanceActive(false);
                break;

            // Needs interactionPoint and highlightedInteractable, set by GoToInteractable and the
            // polling loop. Any mouse-hold steering is stopped first so it does not fight the new
            // path.
            case PlayerPhase.MoveToInteractable:
                StopMouseHoldMove();
                SetDestination(interactionPoint.position, ReachedDistanceResource);

                InteractionsHUB.ShowInteractions(this, highlightedInteractable, forceOverChange: true);
                SetAgentAvoidanceActive(false);
                break;

            case PlayerPhase.IntaractionWithEntity:
                // The animator bool is named by the entity's interactAnimation value, so each kind
                // of entity picks its own animation.
                animator.SetBool(interactedEntity.interactAnimation.ToString(), true);

                OverrideDirection(directionToObjectFromPoint.x, 0f);

                InteractionsHUB.ShowInteractions(this, highlightedInteractable, forceOverChange: true);
                SetAgentAvoidanceActive(false);
                break;

            case PlayerPhase.Stunned:
                animator.SetBool(AnimatorCarrying, false);
                animator.SetInteger(AnimatorAttack, (int)AttackPhase.Cancel);
                // A stunned pawn loses its load: the resource is dropped, carrying visuals reset,
                // and delivery polling stopped.
                DropCarriedResource();
                ResetCarryingSprite();

                this.KillCoroutine(ref decisionCoroutine);

                AudioManager.PlayCharacterClip(characterType, CharacterClipType.Death, transform.position);
                break;

            case PlayerPhase.Popup:
                InteractionsHUB.HideInteractions(playerIndex);
                CancelAttack();
                break;
        }

        phase = newPhase;
    }

    /// <summary>
    /// Both branches list the same handlers so every += has a matching -=. The GamePopupManager and
    /// BuildButton events are static and shared by all players, which is why OnBuildButtonClicked
    /// filters by player index.
    /// </summary>
    private void SetEventSubscriptionActive(bool active)
    {
        if (active)
        {
            inputActionsManager.onInteractionStart += StartInteraction;
            inputActionsManager.onAttackStart += StartAttack;
            inputActionsManager.onAttackExecute += ExecuteAttack;
            inputActionsManager.onAttackCancel += CancelAttack;
            inputActionsManager.onLeftClickDown += SetPlayerDestination;
            inputActionsManager.onLeftClickHold += ResetNavMeshPath;
            inputActionsManager.onLeftClickUp += StopMouseHoldMove;
            inputActionsManager.onActionCancel += ReturnToDefaultPhase;
            inputActionsManager.onKeyboardSwitch += SwitchToKeyboard;
            inputActionsManager.onGamepadSwitch += SwitchToGamepad;
            inputActionsManager.onMainAxisPerform += ResetNavMeshPath;
            inputActionsManager.onBuildPanelToggle += ToggleBuildingPhase;
            inputActionsManager.onInteractionPerform += PerformHoldingInteraction;
            inputActionsManager.onBuildingSelect += InstantiateBuildingShadow;
            GamePopupManager.onPlayPopupToggle += CancelAttack;
            BuildButton.onButtonClicked += OnBuildButtonClicked;
        }
        else
        {
            inputActionsManager.onInteractionStart -= StartInteraction;
            inputActionsManager.onAttackStart -= StartAttack;
            inputActionsManager.onAttackExecute -= ExecuteAttack;
            inputActionsManager.onAttackCancel -= CancelAttack;
            inputActionsManager.onLeftClickDown -= SetPlayerDestination;
            inputActionsManager.onLeftClickHold -= ResetNavMeshPath;
            inputActionsManager.onLeftClickUp -= StopMouseHoldMove;
            inputActionsManager.onActionCancel -= ReturnToDefaultPhase;
            inputActionsManager.onKeyboardSwitch -= SwitchToKeyboard;
            inputActionsManager.onGamepadSwitch -= SwitchToGamepad;
            inputActionsManager.onMainAxisPerform -= ResetNavMeshPath;
            inputActionsManager.onBuildPanelToggle -= ToggleBuildingPhase;
            inputActionsManager.onInteractionPerform -= PerformHoldingInteraction;
            inputActionsManager.onBuildingSelect -= InstantiateBuildingShadow;
            GamePopupManager.onPlayPopupToggle -= CancelAttack;
            BuildButton.onButtonClicked -= OnBuildButtonClicked;
        }
    }

    /// <summary>
    /// A device switch abandons any aim; switching to the gamepad also ends mouse-hold steering so
    /// the stick takes over.
    /// </summary>
    private void SwitchToGamepad()
    {
        StopMouseHoldMove();
        CancelAttack();
    }

    private void SwitchToKeyboard()
    {
        CancelAttack();
    }
    #region Movement

    /// <summary>
    /// Moves the agent directly each frame along the pawn's own right and forward axes. With
    /// mainAxis (0, 1), speed 5 and deltaTime 0.02, the step is 0.1 units forward. While the left
    /// button is held outside Attack, the cursor direction replaces the stick.
    /// </summary>
    private void Move()
    {
        Vector2 moveInput = inputActionsManager.isLeftMouseButtonHold && !isAttacking
            ? moveInputFromMousePosition
            : inputActionsManager.mainAxis;
        moveInput *= Time.deltaTime * _movementSpeed;

        Vector3 move = transform.right * moveInput.x + transform.forward * moveInput.y;
        navMeshAgent.Move(move);
    }

    private void SwitchAgentAvoidance()
    {
        // Avoidance is on only while the pawn moves by direct input without a nav path.
        SetAgentAvoidanceActive(!navMeshAgent.hasPath && isMoving);
    }

    private void SetPlayerDestination()
    {
        // A click gives a nav path; holding the button then resets the path on each hold event, so
        // Move's cursor steering takes over.
        SetDestination(mouseWorldPosition, ReachedDistance);
    }

    private void StopMouseHoldMove()
    {
        // Only clears the path while the manager reports the left button held, so a path that was
        // not set by mouse-hold steering is left alone.
        if (inputActionsManager.isLeftMouseButtonHold)
        {
            ResetNavMeshPath();
        }
    }

    /// <summary>
    /// Leaves Building if the pawn is more than 40 units from the shadow. Otherwise, every half
    /// second, it sets a destination 8 units from the shadow on the pawn's side. With the pawn at
    /// (20, 0, 0) and the shadow at the origin, the destination is (8, 0, 0).
    /// </summary>
    private void FollowBuildingShadow()
    {
        if (Vector3.SqrMagnitude(groundPosition - _buildingShadow.groundPosition) > Extensions.Pow2(AllowedDistanceFromShadow))
        {
            SetPhase(PlayerPhase.Default, false);
            return;
        }

        if (_shadowFollowTimer > 0f)
        {
            _shadowFollowTimer -= Time.deltaTime;
            return;
        }

        Vector3 toPlayer = Vector3.Normalize(groundPosition - _buildingShadow.groundPosition);
        // y is zeroed after normalizing, so when heights differ the offset is somewhat shorter
        // than 8.
        toPlayer.y = 0f;

        navMeshAgent.destination = _buildingShadow.groundPosition + toPlayer * ShadowFollowDistance;
        _shadowFollowTimer = ShadowFollowInterval;
    }

    /// <summary>
    /// Speed is terrainSpeed times frozenSpeedFactor, times ResourceSpeedFactor when carrying,
    /// AttackSpeedFactor when attacking and OffRoadSpeedFactor off road. The eight branches cover
    /// every combination, so exactly one runs. With terrainSpeed 10, frozen factor 1, on road,
    /// attacking and carrying nothing, the result is 8.5.
    /// </summary>
    protected override void SetNavMeshAgentSpeed(bool isRoad)
    {
        if (isRoad && hasResources && isAttacking)
        {
            // Has Resources On Easy Part And Attack
            navMeshAgent.speed = _movementSpeed = terrainSpeed * ResourceSpeedFactor * AttackSpeedFactor * frozenSpeedFactor;
        }
        else if (!isRoad && hasResources && isAttacking)
        {
            // Has Resources On Hard Part And Attack
            navMeshAgent.speed = _movementSpeed = terrainSpeed * ResourceSpeedFactor * AttackSpeedFactor * frozenSpeedFactor * OffRoadSpeedFactor;
        }
        else if (isRoad && !hasResources && isAttacking)
        {
            // No Resources On Easy Part And Attack
            navMeshAgent.speed = _movementSpeed = terrainSpeed * AttackSpeedFactor * frozenSpeedFactor;
        }
        else if (isRoad && hasResources && !isAttacking)
        {
            // Has Resources On Easy Part Without Attack
            navMeshAgent.speed = _movementSpeed = terrainSpeed * ResourceSpeedFactor * frozenSpeedFactor;
        }
        else if (!isRoad && !hasResources && isAttacking)
        {
            // No Resources On Hard Part And Attack
            navMeshAgent.speed = _movementSpeed = terrainSpeed * AttackSpeedFactor * frozenSpeedFactor * OffRoadSpeedFactor;
        }
        else if (isRoad && !hasResources && !isAttacking)
        {
            // No Resources On Easy Part Without Attack
            navMeshAgent.speed = _movementSpeed = terrainSpeed * frozenSpeedFactor;
        }
        else if (!isRoad && hasResources && !isAttacking)
        {
            // Has Resources On Hard Part Without Attack
            navMeshAgent.speed = _movementSpeed = terrainSpeed * ResourceSpeedFactor * frozenSpeedFactor * OffRoadSpeedFactor;
        }
        else if (!isRoad && !hasResources && !isAttacking)
        {
            // No Resources On Hard Part Without Attack
            navMeshAgent.speed = _movementSpeed = terrainSpeed * frozenSpeedFactor * OffRoadSpeedFactor;
        }
    }
    #endregion

    #region Interaction

    /// <summary>
    /// Polls every 0.1 seconds, but only in Default. The nearest interactable is highlighted unless
    /// it is already this player's highlight or the other player's. In the second case this player
    /// keeps its previous highlight, so one entity is never highlighted by both players. With
    /// nothing in range, the highlight and HUD are cleared.
    /// </summary>
    private IEnumerator InteractablesLoop()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.1f);

            // In other phases the highlight stays as that phase's SetPhase case left it.
            if (!phase.Equals(PlayerPhase.Default))
            {
                continue;
            }

            if (LevelManager.TryGetInteractableNearPlayer(out EntityBase closestInteractable, groundPosition, detectionDistance, playerIndex))
            {
                if (IsHighlightedInteractable(closestInteractable)) continue;

                if (LevelManager.TryGetSecondPlayer(playerIndex, out PawnPlayer player))
                {
                    if (player.IsHighlightedInteractable(closestInteractable)) continue;
                }

                ResetHighlightedInteractable();
                highlightedInteractable = closestInteractable;
                highlightedInteractable.SetEntityHighlightActive(true);

                InteractionsHUB.ShowInteractions(this, closestInteractable);
            }
            else
            {
                ResetHighlightedInteractable();
                InteractionsHUB.HideInteractions(playerIndex);
            }
        }
    }

    /// <summary>
    /// In Building, any option confirms the placement. In Default, the option index is cast to
    /// InteractionType, and a CancelAction while carrying becomes a drop. Other phases ignore the
    /// input.
    /// </summary>
    private void StartInteraction(int optionIndex)
    {
        if (phase == PlayerPhase.Building)
        {
            ApplyBuild();
        }
        else if (phase == PlayerPhase.Default)
        {
            InteractionType interactionType = (InteractionType)optionIndex;

            if (CanDropItem(interactionType))
            {
                StartDropResource();
            }
            else
            {
                DoProperAction(interactionType);
            }
        }
    }

    public bool IsHighlightedInteractable(EntityBase closestInteractable)
    {
        return highlightedInteractable == closestInteractable;
    }

    /// <summary>
    /// Resolves the pressed button to the option the HUD currently shows for this player. Minion
    /// options act at once, hold options wait for onInteractionPerform in HoldingAction, and gather
    /// or pick-up walks the pawn there.
    /// </summary>
    private void DoProperAction(InteractionType interactionType)
    {
        if (!highlightedInteractable)
        {
            return;
        }

        if (!InteractionsHUB.TryGetInteractOptionType(playerIndex, interactionType, out InteractOptionType interactOptionType))
        {
            return;
        }

        switch (interactOptionType)
        {
            case InteractOptionType.SendMinionToGather:
            case InteractOptionType.SendMinionToPickUp:
                TrySendMinionToInteractable(highlightedInteractable);
                break;

            case InteractOptionType.SendMinionToRepair:
            case InteractOptionType.SendMinionToBuild:
                // Repair and build may pull a busy minion off its task; gather and pick-up only
                // use a free one.
                TrySendMinionToInteractable(highlightedInteractable, freeMinionIfBusy: true);
                break;

            case InteractOptionType.InvokeWave:
            case InteractOptionType.DestroyBuilding:
            case InteractOptionType.LeaveTutorial:
                _holdingInteraction = interactOptionType;
                InteractionsHUB.StartCountHoldTime(playerIndex, _holdingInteraction);
                SetPhase(PlayerPhase.HoldingAction, false);
                break;

            case InteractOptionType.Gather:
            case InteractOptionType.PickUp:
                GoToInteractable(highlightedInteractable);
                break;
                
            case InteractOptionType.UpgradeBuilding:
                // The cast relies on UpgradeBuilding being offered only when the highlighted
                // entity is a Building.
                UpgradeBuilding((highlightedInteractable as Building).upgradeConfig);
                break;

            case InteractOptionType.CompleteLevel:
                LevelManager.SetLevelAsWon();
                break;
            case InteractOptionType.InteruptMinionTask:
                InterruptMinionTask();
                break;
        }
    }

    /// <summary>
    /// A drop needs a carried resource and CancelAction. It is allowed with nothing highlighted,
    /// with another player's minion, with an idle own minion, or with any entity that is not a
    /// building. An own busy minion or a building returns false, and the press goes to
    /// DoProperAction.
    /// </summary>
    private bool CanDropItem(InteractionType interactionType)
    {
        if (!hasResources)
        {
            return false;
        }

        if (interactionType != InteractionType.CancelAction)
        {
            return false;
        }

        if (!highlightedInteractable)
        {
            return true;
        }

        if (highlightedInteractable.entityType.IsMinion())
        {
            PawnMinion minion = highlightedInteractable as PawnMinion;
            return minion.playerIndex != playerIndex || !minion.isBusy;
        }

        return !highlightedInteractable.entityType.IsBuilding();
    }

    /// <summary>
    /// Shows the pawn's own options in the HUD, so the hold counter runs against the drop action.
    /// </summary>
    private void StartDropResource()
    {
        InteractionsHUB.ShowInteractions(this, this);
        _holdingInteraction = InteractOptionType.DropCarryResources;
        InteractionsHUB.StartCountHoldTime(playerIndex, _holdingInteraction);
        SetPhase(PlayerPhase.HoldingAction, false);
    }

    /// <summary>
    /// Runs when a hold completes, acting on the stored _holdingInteraction; every path ends back
    /// in Default.
    /// </summary>
    private void PerformHoldingInteraction()
    {
        switch (_holdingInteraction)
        {
            case InteractOptionType.DestroyBuilding:
                Building building = highlightedInteractable as Building;
                // The check skips the hit when the highlight is not a Building or is already
                // destroyed.
                if (building && !building.isDestroyed)
                {
                    building.destroyedByPlayer = true;
                    // Ten times max health, split over armor and health, makes this a single lethal
                    // hit. destroyedByPlayer is set first so the damage handling can see it.
                    building.ReceiveDamage(building.maxHealth * 10);
                }
                break;

            case InteractOptionType.InvokeWave:
                // The flag makes the early-wave prize spawn once per wave, whichever player holds
                // first.
                if (!LevelManager.isWaveInvoked)
                {
                    LevelManager.isWaveInvoked = true;
                    PlayerBase.SpawnEarlyWavePrize();
                }
                break;

            case InteractOptionType.LeaveTutorial:
                SinglePlayerGameMenu.GiveUp();
                break;

            case InteractOptionType.DropCarryResources:
                DropCarriedResource();
                animator.SetBool(AnimatorCarrying, false);
                ResetCarryingSprite();
                // With the load dropped there is nothing to deliver, so the delivery loop is
                // stopped.
                this.KillCoroutine(ref decisionCoroutine);
                break;

            case InteractOptionType.InteruptMinionTask:
            case InteractOptionType.UpgradeBuilding:
                break;
        }

        SetPhase(PlayerPhase.Default, false);
    }

    #region Build
    /// <summary>
    /// A blocked shadow is ignored and the pawn stays in Building. After an accepted build spends
    /// resources, the other player is checked again, since the shared inventory may no longer cover
    /// what they are placing.
    /// </summary>
    public void ApplyBuild()
    {
        if (_buildingShadow.isBlocked)
        {
            return;
        }

        onApplyBuild?.Invoke(_currentBuildingConfig.buildingPrefab.name);

        SpawnBuildingSite(_buildingShadow.groundPosition);
        SetPhase(PlayerPhase.Default, false);

        if (LevelManager.TryGetSecondPlayer(playerIndex, out PawnPlayer player))
        {
            player.ValidateBuildingApproval();
        }
    }

    /// <summary>
    /// Drops a player out of Building when the inventory can no longer pay for its selected
    /// building.
    /// </summary>
    private void ValidateBuildingApproval()
    {
        if (phase != PlayerPhase.Building)
        {
            return;
        }

        if (!LevelManager.AreResourcesInInventory(_currentBuildingConfig))
        {
            SetPhase(PlayerPhase.Default, false);
        }
    }

    /// <summary>
    /// Spawns the site, takes its cost from the inventory, and gives the site a minion if one can
    /// be found; otherwise the site looks for one itself.
    /// </summary>
    private void SpawnBuildingSite(Vector3 buildingPosition)
    {
        BuildingSite buildingSite = Instantiate(_currentBuildingConfig.buildingSitePrefab, buildingPosition, Quaternion.identity).GetComponent<BuildingSite>();
        buildingSite.Initialize(_currentBuildingConfig, playerIndex);
        LevelManager.RemoveResourceFromInventory(_currentBuildingConfig.resourceCost);

        if (!TrySendMinionToInteractable(buildingSite, freeMinionIfBusy: true))
        {
            buildingSite.StartSearchMinionToWork();
        }
    }

    /// <summary>
    /// A free minion is preferred. If none is free, a busy one is taken only when freeMinionIfBusy
    /// and GameManager.freeMinionToBuild both allow it, and its current task is interrupted first.
    /// On success the pawn plays a command gesture and turns toward the target. Returns false when
    /// no minion was found.
    /// </summary>
    public bool TrySendMinionToInteractable(EntityBase interactableEntity, bool freeMinionIfBusy = false)
    {
        bool shouldGetMinion = false;
        PawnMinion minion = null;

        if (!PawnMinion.IsAnyFree(playerIndex))
        {
            if (freeMinionIfBusy && GameManager.freeMinionToBuild)
            {
                shouldGetMinion = LevelManager.TryGetClosestMinion(out minion, MinionStatus.NotWorkingWithBuild, interactableEntity, playerIndex);

                if (shouldGetMinion) minion.InterruptTask();
            }
        }
        else
        {
            shouldGetMinion = LevelManager.TryGetClosestMinion(out minion, MinionStatus.Free, interactableEntity, playerIndex);
        }

        if (!shouldGetMinion)
        {
            return false;
        }

        animator.SetTrigger(AnimatorExtra01);

        Vector3 direction = Vector3.Normalize(interactableEntity.groundPosition - groundPosition);
        OverrideDirection(GetDirectionToTarget(direction), 0.7f);

        // Resources and items also get an orientation point, so the minion faces the spot it
        // gathers from.
        if (interactableEntity.isResource || interactableEntity.isItem)
        {
            minion.SetGatherOrientationPoint(interactableEntity.groundPosition);
        }

        minion.GoToInteractable(interactableEntity);
        interactableEntity.SetNoMinionIndicatorActive(false);

        return true;
    }

    /// <summary>
    /// Replaces the highlighted building with its upgrade at the same ground position and spends
    /// the upgrade cost. destroyedByPlayer is set before DestroyEntity so that call can see it.
    /// Unity destroys the GameObject at the end of the frame, so building.groundPosition is still
    /// readable on the following lines.
    /// </summary>
    private void UpgradeBuilding(BuildingConfig upgradeConfig)
    {
        Building building = highlightedInteractable as Building;
        building.destroyedByPlayer = true;

        building.DestroyEntity();
        Destroy(building.gameObject);
        GameManager.SpawnUpgradeEffect(building.groundPosition);

        Instantiate(upgradeConfig.buildingPrefab, building.groundPosition, Quaternion.identity).GetComponent<Building>().Initialize();

        LevelManager.RemoveResourceFromInventory(upgradeConfig.resourceCost);
        SteamAchievementsManager.SetAchievement(AchievementType.UPGRADE_TOWER);
    }

    private void InterruptMinionTask()
    {
        PawnMinion minion = highlightedInteractable as PawnMinion;

        if (minion)
        {
            minion.InterruptTask();
        }
    }
    #endregion

    /// <summary>
    /// Locks the entity, and the lock is released through UnlockInteractedEntity on cancel or in
    /// GrabResource. It also picks the interaction point nearest the pawn, which the
    /// MoveToInteractable setup then walks to.
    /// </summary>
    public override void GoToInteractable(EntityBase interactedEntity)
    {
        this.interactedEntity = interactedEntity;
        interactionPoint = interactedEntity.GetClosestInteractionPoint(transform.position, ref directionToObjectFromPoint);
        interactedEntity.isLocked = true;

        SetPhase(PlayerPhase.MoveToInteractable, false);
    }

    /// <summary>
    /// Cleans up what the current phase started, then enters Default, whose setup does the shared
    /// reset.
    /// </summary>
    public void ReturnToDefaultPhase()
    {
        switch (phase)
        {
            case PlayerPhase.Default:
                ResetHighlightedInteractable();
                break;
            case PlayerPhase.Attack:
                CancelAttack();
                break;

            case PlayerPhase.MoveToInteractable:
            case PlayerPhase.IntaractionWithEntity:
                ResetNavMeshPath();
                UnlockInteractedEntity();
                break;

            case PlayerPhase.BuildPanel:
                // Toggling here closes the open build panel on cancel.
                _buildPanel.ToggleBuildPanel();
                break;
        }
        SetPhase(PlayerPhase.Default, false);
    }

    private void ResetHighlightedInteractable()
    {
        if (highlightedInteractable)
        {
            highlightedInteractable.SetEntityHighlightActive(false);
        }

        highlightedInteractable = null;
    }

    /// <summary>
    /// Ignored while the panel reports building disabled. Otherwise the panel closes, the shadow is
    /// created at towerShadowPoint from the panel's current config, and the pawn enters Building.
    /// </summary>
    private void InstantiateBuildingShadow()
    {
        if (!_buildPanel.isBuildingEnabled)
        {
            return;
        }

        _buildPanel.ToggleBuildPanel();

        _currentBuildingConfig = _buildPanel.currentBuildingConfig;
        _buildingShadow = Instantiate(_currentBuildingConfig.shadowPrefab, towerShadowPoint.position, Quaternion.identity).GetComponent<BuildingShadow>();
        _buildingShadow.Initialize(this, _currentBuildingConfig);

        SetPhase(PlayerPhase.Building, false);
    }

    /// <summary>
    /// The button event is static and shared, so a click addressed to another player's index is
    /// ignored, as is any click outside Default or BuildPanel.
    /// </summary>
    private void OnBuildButtonClicked(int playerIndex)
    {
        if (this.playerIndex != playerIndex)
        {
            return;
        }

        if (phase != PlayerPhase.Default && phase != PlayerPhase.BuildPanel)
        {
            return;
        }

        _buildPanel.ToggleBuildPanel();
        ToggleBuildingPhase();
    }

    private void ToggleBuildingPhase()
    {
        // Default goes to BuildPanel; every other phase, Building included, goes back to Default.
        SetPhase(phase == PlayerPhase.Default ? PlayerPhase.BuildPanel : PlayerPhase.Default);
    }

    /// <summary>
    /// Ends a completed interaction: a special item is applied at once, otherwise the pawn starts
    /// carrying the resource.
    /// </summary>
    private void FinishInteraction()
    {
        if (!TryGrabSpecialItem())
        {
            GrabResource();
        }

        SetPhase(PlayerPhase.Default, false);
    }

    /// <summary>
    /// Projectile items change the ammo and artifacts go straight to the inventory. Both destroy
    /// the item and leave the pawn carrying nothing. Any other entity returns false and goes to
    /// GrabResource.
    /// </summary>
    private bool TryGrabSpecialItem()
    {
        if (!interactedEntity.isItem)
        {
            return false;
        }

        Item item = interactedEntity as Item;
        if (!item.isProjectile && !item.resourcePackage.isArtifact)
        {
            return false;
        }

        if (item.isProjectile)
        {
            UpdatePlayerProjectile(item.projectileEffectType, item.projectileEffectTime);
        }
        else
        {
            LevelManager.AddResourceToInventory(item.resourcePackage);
        }

        item.DestroyEntity();

        return true;
    }

    private void GrabResource()
    {
        animator.SetBool(AnimatorCarrying, true);

        // The package is copied, so later changes to the entity's package do not reach the carried
        // one. Items are consumed; other entities stay in the world.
        resourcePackage = new ResourcePackage(interactedEntity.resourcePackage);
        SetCarryingSprite();

        if (interactedEntity.isItem)
        {
            interactedEntity.DestroyEntity();
        }

        UnlockInteractedEntity();
        // Starts the loop whose handle VirtualDecisionLoop stops after delivery at the base.
        decisionCoroutine = StartCoroutine(DecisionLoop(0.1f));
    }

    #endregion

    #region Attack

    /// <summary>
    /// Asks the aim rect for the current target point, then turns the pawn and its aim rig toward
    /// it.
    /// </summary>
    private void SetAimDependencies()
    {
        _aimRect.ModifyAttackDependencies(out Vector3 targetPosition);

        UpdateRigRotation(false);
        OverrideDirection(GetDirectionToTarget(targetPosition), 0f);
        aimRigRotationY = GetRemapedAimRigRotation(targetPosition);
    }

    private void StartAttack()
    {
        SetPhase(PlayerPhase.Attack, false);
    }

    private void ExecuteAttack()
    {
        // Because the raw timer is compared, with attackFillSpeed 2 and a threshold of 0.1 a shot
        // is allowed after 0.05 seconds of charging.
        if (functionalityTimer < fireFillThreshold) return;

        animator.SetInteger(AnimatorAttack, (int)AttackPhase.Execute);
    }

    /// <summary>
    /// Does nothing outside Attack. Otherwise it sets the animator to Cancel, hides the aim rect,
    /// restores the cursor and returns to Default.
    /// </summary>
    public void CancelAttack()
    {
        if (!isAttacking)
        {
            return;
        }

        animator.SetInteger(AnimatorAttack, (int)AttackPhase.Cancel);

        HideAimRect();
        EndAttack();
    }

    private void HideAimRect()
    {
        // The cursor comes back for mouse and keyboard and stays hidden for the gamepad.
        SetCursorVisibility(!inputActionsManager.isGamepad);
        _aimRect.ResetAimRect();
    }

    private void SetCursorVisibility(bool visible)
    {
        // In multiplayer a gamepad player never touches the shared OS cursor, leaving it to the
        // mouse player.
        if (GameManager.isMultiplayer && inputActionsManager.isGamepad)
        {
            return;
        }
        Cursor.visible = visible;
    }

    /// <summary>
    /// The charge fraction is clamped to 0..1: a timer of 0.5 against a cooldown of 1 gives 0.5,
    /// and any overcharge gives 1. That fraction is remapped to speed and lifetime between the
    /// reduced values and the prefab's full values.
    /// </summary>
    private void SpawnProjectile()
    {
        Projectile projectile = Instantiate(playerProjectile.projectilePrefab, firePoint.transform.position, Quaternion.identity).GetComponent<Projectile>();

        float attackFillPercentage = Mathf.Clamp01(functionalityTimer / attackCooldown);
        float projectileSpeed = Extensions.Remap(attackFillPercentage, new Range(0f, 1f), new Range(projectile.speed * projectileSpeedFactor, projectile.speed));
        float projectileLifeTime = Extensions.Remap(attackFillPercentage, new Range(0f, 1f), new Range(projectile.lifeTime * projectileLifeTimeFactor, projectile.lifeTime));

        projectile.InitializeProjectile(aimRectWorldPosition, projectileLifeTime, projectileSpeed);
    }

    /// <summary>
    /// Stores the effect and looks up its projectile. A default projectile hides the ammo panel and
    /// any other shows it.
    /// </summary>
    public void UpdatePlayerProjectile(DebuffEffectType projectileEffectType, float projectileEffectTime)
    {
        this.projectileEffectType = projectileEffectType;
        this.projectileEffectTime = projectileEffectTime;
        playerProjectile = GameManager.GetProjectilePrefab(projectileEffectType);
        _ammoPanel.SetAmmoPanelState(playerProjectile.isDefault ? AmmoPanelState.Off : AmmoPanelState.On);
    }
    #endregion

    #region Parameters

    /// <summary>
    /// Returns the first enabled player whose index matches, or false with null when none does.
    /// </summary>
    public static bool TryGetPlayer(int index, out PawnPlayer player)
    {
        player = null;

        foreach (PawnPlayer currentPlayer in all)
        {
            if (currentPlayer.playerIndex == index)
            {
                player = currentPlayer;
                return true;
            }
        }

        return false;
    }

    private void PlayCommandAudio()
    {
        AudioManager.PlayCharacterClip(characterType, CharacterClipType.Command, groundPosition);
    }

    /// <summary>
    /// Fires the charged shot: the aim rect is hidden and the cursor restored before the projectile
    /// is spawned from the stored aim point.
    /// </summary>
    private void PerformAttack()
    {
        HideAimRect();
        SpawnProjectile();
        AudioManager.PlayEndSlingClip();
    }

    private void EndAttack()
    {
        // The guard stops a late call, made after the phase has already changed, from forcing
        // Default.
        if (isAttacking)
        {
            SetPhase(PlayerPhase.Default, false);
        }
    }

    protected override void Rise()
    {
        // Getting up after a knockout leaves Stunned for Default.
        base.Rise();
        SetPhase(PlayerPhase.Default, false);
    }

    /// <summary>
    /// Hits count only in IntaractionWithEntity. When the entity reports completion for this pawn's
    /// efficiency, the result is taken through FinishInteraction.
    /// </summary>
    protected override void ApplyInteractionHit()
    {
        if (phase != PlayerPhase.IntaractionWithEntity)
        {
            return;
        }

        if (interactedEntity && interactedEntity.TryCompleteInteraction(efficiency))
        {
            FinishInteraction();
        }
    }
    #endregion
}

/// <summary>
/// Serializable snapshot of a player: ground-plane position without height, and the current
/// projectile effect. name is always left empty.
/// </summary>
[System.Serializable]
public class PawnPlayerData
{
    public string name;
    public float x;
    public float z;

    public float projectileEffectTime;
    public DebuffEffectType projectileEffectType;

    public PawnPlayerData(PawnPlayer player)
    {
        name = string.Empty;
        x = player.transform.position.x;
        z = player.transform.position.z;

        projectileEffectTime = player.projectileEffectTime;
        // The type comes from the equipped projectile's own effect, while the time comes from the
        // pawn's stored field.
        projectileEffectType = player.playerProjectile.effectType;
    }

    /// <summary>
    /// Builds one snapshot per player, in the list's order.
    /// </summary>
    public static PawnPlayerData[] GetInitiatedPlayerData(List<PawnPlayer> players)
    {
        PawnPlayerData[] playerDatas = new PawnPlayerData[players.Count];

        for (int i = 0; i < players.Count; i++)
        {
            playerDatas[i] = new PawnPlayerData(players[i]);
        }

        return playerDatas;
    }
}
