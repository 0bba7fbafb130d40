using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// Scene singleton of the tutorial level. It runs the scene's TutorialEvents in order: each event
/// turns its object on, shows its popup group, lasts until all its event entities are done, then
/// turns its object off. Only the entities of the current event take part in the level; entities
/// that no event lists are never restricted. Without a TutorialManager in the scene the static
/// methods do nothing, and IsValidSceneEntity leaves out only the tutorial's exit.
/// </summary>
public class TutorialManager : MonoBehaviour
{
    [SerializeField] private TutorialEvent[] _tutorialEvents;

    public static TutorialManager instance { get; private set; }

    private PawnPlayer _player;
    private TutorialEvent _currentEvent;
    private bool _isBuildApplied;
    private bool _isPlayerBasePathCompleted;

    private void Awake() => instance = this;

    private void OnEnable() => PawnPlayer.onApplyBuild += OnApplyBuild;

    private void OnDisable() => PawnPlayer.onApplyBuild -= OnApplyBuild;

    private void Start() => StartCoroutine(RunTutorialEvents());

    /// <summary>
    /// Unspecified asks about the entity itself, as every nearest-entity search does; any other
    /// type asks about one interaction on it. Outside the tutorial everything is valid but leaving
    /// the tutorial, which would give the level up. In the tutorial a wave is never called in
    /// early, since the tutorial runs no waves. A listed entity is valid only while the current
    /// event lists it, and then offers only the options it is listed with, plus cancelling the
    /// player's walk or work on it.
    /// </summary>
    public static bool IsValidSceneEntity(EntityBase entity, InteractOptionType interactOptionType)
    {
        if (!instance) return interactOptionType != InteractOptionType.LeaveTutorial;

        if (interactOptionType == InteractOptionType.InvokeWave) return false;

        if (!instance._tutorialEvents.Any(t => t.eventEntities.Any(e => e.entity == entity))) return true;

        if (!instance._currentEvent) return false;

        return instance._currentEvent.eventEntities.Any(e => e.entity == entity
            && (interactOptionType == InteractOptionType.Unspecified
                || interactOptionType == InteractOptionType.CancelAction
                || e.interactOptionType == interactOptionType));
    }

    public static void SetPlayerReference(PawnPlayer player)
    {
        if (instance) instance._player = player;
    }

    /// <summary>
    /// Called each time the player base reaches a waypoint.
    /// </summary>
    public static void OnPlayerBasePathCompleted()
    {
        if (instance) instance._isPlayerBasePathCompleted = true;
    }

    private IEnumerator RunTutorialEvents()
    {
        // LevelManager.Start spawns the player and only then sets the Play state, which would
        // overwrite the GamePopup state of a popup shown earlier.
        yield return new WaitUntil(() => GameManager.isPlay);

        for (int i = 0; i < _tutorialEvents.Length; i++)
        {
            var tutorialEvent = _tutorialEvents[i];
            StartEvent(tutorialEvent);

            // Reaching the last event completes the tutorial; the player then leaves it at the
            // player base.
            if (i == _tutorialEvents.Length - 1) SteamAchievementsManager.SetAchievement(AchievementType.TUTORIAL);

            // The popup holds the GamePopup state until its last page is passed. A group passed
            // in an earlier run is not shown at all, and the state stays Play.
            GamePopupManager.ShowInteractivePopup(tutorialEvent.popupGroup);
            yield return new WaitWhile(() => GameManager.currentGameState == GameState.GamePopup);

            // An event without entries ends as soon as its popup is passed.
            yield return new WaitUntil(() => tutorialEvent.eventEntities.All(IsEventEntityDone));

            tutorialEvent.SetObject(false);
        }
    }

    private void StartEvent(TutorialEvent tutorialEvent)
    {
        _currentEvent = tutorialEvent;
        _isBuildApplied = false;
        _isPlayerBasePathCompleted = false;

        tutorialEvent.SetObject(true);
        InitializeSceneMinions();
        RefreshPlayerInteractions();

        if (tutorialEvent.eventEntities.Any(e => IsPlayerBaseMove(e))) PlayerBase.StartMovingToWaypoint();
    }

    /// <summary>
    /// LevelManager spawns no minions in a tutorial level. The scene's own minions join the player
    /// once they are active, for instance when an event's object brings them in.
    /// </summary>
    private void InitializeSceneMinions()
    {
        PawnMinion.all.FindAll(m => m.minionIndex == -1).ForEach(m => m.Initialize(_player.playerIndex));
    }

    /// <summary>
    /// The options shown were filtered for the previous event. A player idling by an entity drops
    /// its highlight and container, so the next highlight pass shows this event's options.
    /// </summary>
    private void RefreshPlayerInteractions()
    {
        if (_player.phase != PlayerPhase.Default) return;

        _player.ReturnToDefaultPhase();
        InteractionsHUB.HideInteractions(_player.playerIndex);
    }

    /// <summary>
    /// Most entries are done once their entity has left the level: picked up, killed, built,
    /// harvested out or dismantled. A repair is also done at full health, a build once the player
    /// applies one during the event, and the player base listed on its own once it has reached
    /// its next waypoint.
    /// </summary>
    private bool IsEventEntityDone(EventEntity eventEntity)
    {
        if (eventEntity.interactOptionType == InteractOptionType.ApplyBuilding) return _isBuildApplied;

        if (IsPlayerBaseMove(eventEntity)) return _isPlayerBasePathCompleted;

        var entity = eventEntity.entity;

        return !entity || entity.isDestroyed
            || (eventEntity.interactOptionType == InteractOptionType.SendMinionToRepair && entity.isHealthFull);
    }

    private static bool IsPlayerBaseMove(EventEntity eventEntity) =>
        eventEntity.entity is PlayerBase && eventEntity.interactOptionType == InteractOptionType.Unspecified;

    /// <summary>
    /// Any building counts; the prefab name is not checked.
    /// </summary>
    private void OnApplyBuild(string prefabName) => _isBuildApplied = true;
}
