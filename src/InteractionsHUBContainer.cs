/*
 * Shows one player's interaction buttons for one entity in a screen-space panel that follows that
 * entity. Initialize binds the player and entity, sets the name label, subscribes to the player's
 * cancel and perform input events and places the panel. SetStandardInteractions then picks a
 * button set by entity type, building each button through AddInteractOption, and hides the
 * player's HUB if no button was added. Each frame, Update moves the panel over the entity and
 * re-evaluates every button's enabled state from live game conditions. RunHoldTimeCoroutine fills
 * a button's hold image over the player's hold time, and either input event stops it and resets
 * all fills.
 */
using TMPro;
using System;
using System.Linq;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using Translatrone;

[RequireComponent(typeof(CanvasGroup))]
public class InteractionsHUBContainer : CustomMonoBehaviour
{
    #region vars
    [SerializeField]
    private TextMeshProUGUI _nameLabel;

    [SerializeField]
    private RectTransform _containerLayout;

    [SerializeField]
    private GameObject _interactOptionPrefab;

    /// <summary>
    /// Handle of the running CountHoldTime, kept so CancelCountHoldTime can stop it; it is set back
    /// to null when the count finishes on its own.
    /// </summary>
    private Coroutine _holdingCoroutine;
    /// <summary>
    /// Set only in SetUIForDefaultBuilding, so for every other entity type it stays null and
    /// isUpgradeEnabled is false.
    /// </summary>
    private BuildingConfig _upgradeConfig;

    public PawnPlayer player { get; private set; }
    public EntityBase entity { get; private set; }

    public List<InteractOption> interactOptions { get; private set; }

    #region actionStates
    /// <summary>
    /// Read only for the ApplyBuilding option, which SetUIForBuildingShadow adds when the entity is
    /// a BuildingShadow.
    /// </summary>
    private bool isBuildingEnabled => !(entity as BuildingShadow).isBlocked;
    /// <summary>
    /// An artifact can be picked up whenever it is unlocked, even while the player carries
    /// resources; any other item follows the gather rule.
    /// </summary>
    private bool isPlayerPickUpEnabled => (!isItemAsArtifact ? isPlayerGatherEnabled : !entity.isLocked);
    private bool isMinionBusy => (entity as PawnMinion).isBusy;
    /// <summary>
    /// The null-conditional access makes this false when there is no entity.
    /// </summary>
    private bool isItemAsArtifact => entity?.resourcePackage.isArtifact ?? false;
    /// <summary>
    /// The player can gather only with empty hands: the entity must be unlocked and the player must
    /// carry no resources.
    /// </summary>
    private bool isPlayerGatherEnabled => !entity.isLocked && !player.hasResources;
    private bool isMinionActionEnabled => !entity.isLocked && PawnMinion.IsAnyFree(player.playerIndex);
    private bool isWaveInvokeEnabled => !LevelManager.isWaveInvoked && !PlayerBase.instance.isInMotion;
    private bool isLevelCompleted => LevelManager.isLevelCompleted;

    /// <summary>
    /// Repair is offered only for a damaged building (health differs from maxHealth) and only when
    /// some minion could take build work.
    /// </summary>
    private bool isRepairEnabled => entity.health != entity.maxHealth && isMinionBuildActionEnabled;
    private bool isUpgradeEnabled => _upgradeConfig != null && LevelManager.AreResourcesInInventory(_upgradeConfig);
    /// <summary>
    /// True if any minion is free, or is neither stunned nor already working with a build; with no
    /// minions at all it is false.
    /// </summary>
    private bool isMinionBuildActionEnabled => PawnMinion.all.Any(m => (m.isFree || (!m.isStunned && !m.isWorkingWithBuild)));
    #endregion

    #endregion

    #region events
    private void Awake()
    {
        interactOptions = new List<InteractOption>();
    }

    private void OnDisable()
    {
        // Removes the handlers that SetEventSubscription added, so a disabled or destroyed
        // container no longer reacts to the player's input.
        player.inputActionsManager.onActionCancel -= CancelCountHoldTime;
        player.inputActionsManager.onInteractionPerform -= CancelCountHoldTime;
    }

    private void Update()
    {
        // Both calls return early once the entity has been destroyed, because Unity's object check
        // then treats it as false.
        MapContainerToScreen();
        RefreshInteractionsUI();
    }
    #endregion

    #region methods
    /// <summary>
    /// Initializes the Container
    /// </summary>
    /// <param name="player">Values in the container depend on the Hold Actions of the Player</param>
    /// <param name="entity">Values in the container depend on the Entity the Container is linked to</param>
    public void Initialize(PawnPlayer player, EntityBase entity)
    {
        this.player = player;
        this.entity = entity;

        var entityName = entity.translationKey.Translate();

        // Items and pickup resources show their count in parentheses, e.g. a count of 3 gives
        // "Name (3)"; projectiles show only the name, or an empty string if the translation is
        // null.
        if (entity.isItem || entity.isPickupResource)
            _nameLabel.text = entity.isProjectile ? entityName ?? "" : $"{entityName} ({entity.resourcePackage.count})";
        else
            _nameLabel.text = entityName;

        SetEventSubscription();

        MapContainerToScreen();
    }

    private void SetEventSubscription()
    {
        // The same handler is bound to both cancel and perform, so either event ends any hold
        // progress.
        player.inputActionsManager.onActionCancel += CancelCountHoldTime;
        player.inputActionsManager.onInteractionPerform += CancelCountHoldTime;
    }

    /// <summary>
    /// Defines the Buttons displayed in the container
    /// </summary>
    public void SetStandardInteractions()
    {
        // Entity types not handled here add no buttons and are then hidden by the check below.
        switch (entity.entityType)
        {
            case EntityType.PawnMinion:
                SetUIForMinion();
                break;
            case EntityType.IngameResource:
                SetUIForResource();
                break;
            case EntityType.Item:
                SetUIForItem();
                break;
            case EntityType.BuildingShadow:
                SetUIForBuildingShadow();
                break;
            case EntityType.PawnPlayer:
                SetUIForDropResources();
                break;
            case EntityType.Building:
                switch ((entity as Building).buildingType)
                {
                    case BuildingType.PlayerBase:
                        SetUIForPlayerBase();
                        break;
                    case BuildingType.BuildingSite:
                        SetUIForBuildingSite();
                        break;
                    default:
                        SetUIForDefaultBuilding();
                        break;
                }
                break;
        }

        // No options can come from an unhandled entity type or from the tutorial filter in
        // AddInteractOption skipping every one; the highlight is switched off and the player's HUB
        // is hidden.
        if (interactOptions.Count <= 0)
        {
            entity.SetEntityHighlightActive(false);
            InteractionsHUB.HideInteractions(player.playerIndex);
        }
    }

    /// <summary>
    /// Starts the CountHoldTime coroutine for the given interact option type
    /// </summary>
    /// <param name="interactOptionType"></param>
    public void RunHoldTimeCoroutine(InteractOptionType interactOptionType)
    {
        // The handle is stored so CancelCountHoldTime can stop this count later.
        _holdingCoroutine = StartCoroutine(CountHoldTime(GetInteractOptionOfType(interactOptionType)));
    }

    private void CancelCountHoldTime()
    {
        this.KillCoroutine(ref _holdingCoroutine);
        // Resets the fill of every option, not just the one that was being held.
        interactOptions.ForEach(i => i.SetHoldImageFill(0f));
    }

    private IEnumerator CountHoldTime(InteractOption interactOption)
    {
        float holdTime = player.inputActionsManager.holdTime;

        // The fill rises from 0 toward 1 over holdTime seconds of frame time; with holdTime 0.5 at
        // 60 fps it takes about 30 frames, adding about 0.033 per frame. If holdTime is 0 or less,
        // the loop never runs.
        for (float i = 0f; i < holdTime; i += Time.deltaTime)
        {
            interactOption.SetHoldImageFill(i / holdTime);
            yield return null;
        }

        // Cleared so a later cancel does not try to stop a coroutine that has already ended.
        _holdingCoroutine = null;
    }

    public void SetPlayerCancelInteraction()
    {
        AddInteractOption(InteractionType.CancelAction, InteractOptionType.CancelAction, true);
    }

    private void SetUIForBuildingShadow()
    {
        AddInteractOption(InteractionType.PrimaryAction, InteractOptionType.ApplyBuilding, isBuildingEnabled);
        AddInteractOption(InteractionType.CancelAction, InteractOptionType.CancelBuilding, true);
    }

    private void SetUIForMinion()
    {
        // The interrupt button is enabled only while the minion is busy.
        AddInteractOption(InteractionType.CancelAction, InteractOptionType.InteruptMinionTask, isMinionBusy);
    }

    private void SetUIForResource()
    {
        AddInteractOption(InteractionType.PrimaryAction, InteractOptionType.SendMinionToGather, isMinionActionEnabled);
        AddInteractOption(InteractionType.SecondaryAction, InteractOptionType.Gather, isPlayerGatherEnabled);
    }

    private void SetUIForItem()
    {
        // Minions cannot be sent to fetch artifacts, so only the player pickup is offered for
        // them.
        if (!isItemAsArtifact) AddInteractOption(InteractionType.PrimaryAction, InteractOptionType.SendMinionToPickUp, isMinionActionEnabled);
        AddInteractOption(InteractionType.SecondaryAction, InteractOptionType.PickUp, isPlayerPickUpEnabled);
    }

    private void SetUIForPlayerBase()
    {
        // Complete-level is left out in multiplayer skirmish and is enabled only after the level
        // is completed. LeaveTutorial and InvokeWave are both bound to the cancel input.
        if(!GameManager.isMultiplayerSkirmish) AddInteractOption(InteractionType.PrimaryAction, InteractOptionType.CompleteLevel, isLevelCompleted);
        AddInteractOption(InteractionType.CancelAction, InteractOptionType.LeaveTutorial, true);
        AddInteractOption(InteractionType.CancelAction, InteractOptionType.InvokeWave, isWaveInvokeEnabled);
    }

    private void SetUIForDefaultBuilding()
    {
        AddInteractOption(InteractionType.PrimaryAction, InteractOptionType.SendMinionToRepair, isRepairEnabled);
        AddInteractOption(InteractionType.CancelAction, InteractOptionType.DestroyBuilding, true);

        // The cast matches because this is reached only from the Building branch of
        // SetStandardInteractions.
        _upgradeConfig = (entity as Building).upgradeConfig;

        // The upgrade button is added only for an existing, available config; the slime entry of
        // its cost is passed for display, and Find yields null if there is no such entry.
        if (_upgradeConfig != null && _upgradeConfig.available)
            AddInteractOption(InteractionType.UpgradeAction, InteractOptionType.UpgradeBuilding, isUpgradeEnabled, _upgradeConfig.resourceCost.Find(r => r.type == ResourceType.Slime));
    }

    private void SetUIForBuildingSite()
    {
        AddInteractOption(InteractionType.PrimaryAction, InteractOptionType.SendMinionToBuild, isMinionBuildActionEnabled);
        AddInteractOption(InteractionType.CancelAction, InteractOptionType.DestroyBuilding, true);
    }

    private void SetUIForDropResources()
    {
        AddInteractOption(InteractionType.CancelAction, InteractOptionType.DropCarryResources, true);
    }

    /// <summary>
    /// Sets states of the action buttons to UI - updated in realtime
    /// </summary>
    private void RefreshInteractionsUI()
    {
        if (!entity) return;

        // States are recomputed each frame from the same properties used when each option was
        // added, so buttons follow changes in locks, inventory, minions and wave state.
        foreach (var interact in interactOptions)
        {
            switch (interact.interactOptionType)
            {
                case InteractOptionType.SendMinionToRepair:
                    interact.SetOptionActive(isRepairEnabled);
                    break;
                case InteractOptionType.UpgradeBuilding:
                    interact.SetOptionActive(isUpgradeEnabled);
                    break;
                case InteractOptionType.Gather:
                    interact.SetOptionActive(isPlayerGatherEnabled);
                    break;
                case InteractOptionType.PickUp:
                    interact.SetOptionActive(isPlayerPickUpEnabled);
                    break;
                case InteractOptionType.InvokeWave:
                    interact.SetOptionActive(isWaveInvokeEnabled);
                    break;
                case InteractOptionType.InteruptMinionTask:
                    interact.SetOptionActive(isMinionBusy);
                    break;
                case InteractOptionType.CompleteLevel:
                    interact.SetOptionActive(isLevelCompleted);
                    break;
                case InteractOptionType.ApplyBuilding:
                    interact.SetOptionActive(isBuildingEnabled);
                    break;
                case InteractOptionType.SendMinionToBuild:
                    interact.SetOptionActive(isMinionBuildActionEnabled);
                    break;
                case InteractOptionType.SendMinionToGather:
                case InteractOptionType.SendMinionToPickUp:
                    interact.SetOptionActive(isMinionActionEnabled);
                    break;
                // These actions have no precondition and always stay enabled.
                case InteractOptionType.DestroyBuilding:
                case InteractOptionType.LeaveTutorial:
                case InteractOptionType.CancelBuilding:
                case InteractOptionType.CancelAction:
                case InteractOptionType.DropCarryResources:
                    interact.SetOptionActive(true);
                    break;
            }
        }
    }

    private void MapContainerToScreen()
    {
        if (!entity) return;

        // Converts the entity's ground point to screen pixels in this player's camera, so the
        // panel sits over the entity in that player's view.
        transform.position = player.playerCamera.WorldToScreenPoint(entity.groundPosition);
    }

    /// <summary>
    /// Adds an interaction action to the UI
    /// </summary>
    public void AddInteractOption(InteractionType interactionType, InteractOptionType interactOptionType, bool isActionEnabled, ResourcePackage upgradeCost = null)
    {
        //if tutorial is active check if interaction should be skipped for this scene entity
        if (!TutorialManager.IsValidSceneEntity(entity, interactOptionType)) return;

        // Each new option becomes the last child of _containerLayout, so buttons are ordered as
        // they were added.
        var newInteractOption = Instantiate(_interactOptionPrefab, Vector3.zero, Quaternion.identity, _containerLayout).GetComponent<InteractOption>();
        // Picks the sprite of the input bound to interactionType for the player's current input
        // sprite set.
        var sprite = InputRebindingManager.GetInputSprite(InputRebindingManager.GetCurrentInputSprites(player.inputActionsManager), interactionType);

        newInteractOption.Initialize(interactionType, interactOptionType, isActionEnabled, sprite, upgradeCost);
        interactOptions.Add(newInteractOption);
    }

    /// <summary>
    /// Returns InteractOption of type, returns null if not in list
    /// </summary>
    public InteractOption GetInteractOptionOfType(InteractOptionType interactOptionType)
    {
        // Returns the first matching option when several share a type.
        return interactOptions.Find(i => i.interactOptionType == interactOptionType);
    }

    public void ResetInteractOptionsFill()
    {
        // Unlike CancelCountHoldTime, this does not stop a running hold count, which keeps
        // updating its option's fill on later frames.
        interactOptions.ForEach(i => i.SetHoldImageFill(0f));
    }

    public void DestroyContainer()
    {
        // Destroying the object also triggers OnDisable, which unsubscribes the input handlers.
        Destroy(gameObject);
    }
    #endregion
}
