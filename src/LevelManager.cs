/*
 * Runs one level scene: it sets up the player base, resources, buildings, players and minions,
 * then a coroutine plays the configured enemy waves in order, with a timed break before each wave
 * that is not silent. A single instance, set in Awake, backs every static member, so the static
 * API only works while the level scene is loaded. Monster kills report back through
 * RegisterMonsterKill, which lets the wave loop go on and completes the level once the last wave
 * is cleared. Target searches for monsters, minions, players and towers share one distance
 * comparer that keeps the nearest candidate across several entity lists. The class also keeps the
 * player's resource inventory and the win and lose flow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class LevelManager : MonoBehaviour
{
    /// <summary>
    /// Seconds between the lose popup and the lose menus, and between skirmish completion and
    /// leaving the level.
    /// </summary>
    [SerializeField] float _endLevelDelay = 3f;
    /// <summary>
    /// Shows the current wave name, but only in debug builds.
    /// </summary>
    [SerializeField] TextMeshProUGUI _waveInfo;

    /// <summary>
    /// Set in Awake; every static accessor below reads through it, so using them before Awake
    /// throws.
    /// </summary>
    public static LevelManager instance { get; private set; }

    /// <summary>
    /// Raised after each inventory add or remove.
    /// </summary>
    public static event Action onResourcesChange;
    /// <summary>
    /// Raised with true when a wave's break ends and combat starts, and with false when a break
    /// starts or the level completes.
    /// </summary>
    public static event Action<bool> onCombatSwitch;
    /// <summary>
    /// Raised with true from FinishWonLevel and with false from SetLevelAsLost.
    /// </summary>
    public static event Action<bool> onLevelEnd;

    /// <summary>
    /// Holds only the most recently spawned monster; each spawn overwrites it.
    /// </summary>
    PawnMonster _spawnedMonster;

    /// <summary>
    /// One path object reused by every navmesh distance query, so each query overwrites the
    /// previous result.
    /// </summary>
    UnityEngine.AI.NavMeshPath _navMeshPath;

    List<GameAchievement> _newAchievements = new List<GameAchievement>();
    /// <summary>
    /// Inventory with at most one package per resource type; AddResourceToInventory merges counts
    /// into an existing entry.
    /// </summary>
    List<ResourcePackage> _allPlayerResources = new List<ResourcePackage>();

    bool _isLevelCompleted;
    /// <summary>
    /// Set true either by the wave loop when the break timer runs out or from outside through the
    /// public setter, which cuts the break short.
    /// </summary>
    bool _isWaveInvoked;

    /// <summary>
    /// Wave index at which this session started, which may be past zero when a save was loaded.
    /// </summary>
    int _startWaveIndex;
    int _currentWaveIndex;
    /// <summary>
    /// Highest resource priority accepted so far in a priority search;
    /// TryGetClosestPrioritedResource resets it to -1.
    /// </summary>
    int _currentResourcePriority;

    /// <summary>
    /// Full break length for the current wave, the wave's wait time scaled by the difficulty's
    /// break factor.
    /// </summary>
    float _waitTime;
    float _waitTimeLeft;
    /// <summary>
    /// Cooldown counted down in Update; while above zero, ForceTowersToAttackMonster does nothing.
    /// </summary>
    float _targetSwitchTime;
    float _playTime;

    /// <summary>
    /// Turns the break countdown in Update on or off.
    /// </summary>
    bool _calculateAndShowWaitTime;
    /// <summary>
    /// Set by RegisterMonsterKill when no monster remains; the wave loop waits on it and then
    /// clears it.
    /// </summary>
    bool _areMonstersKilled;
    /// <summary>
    /// Set once the spawn loop has run past the last wave; completion needs it.
    /// </summary>
    bool _isLastWaveSpawned;
    /// <summary>
    /// False while a wave is still spawning, so kills during spawning cannot count as clearing the
    /// wave.
    /// </summary>
    bool _isWholeWaveSpawned;

    Coroutine _towerAttackCoroutine;

    Camera _mainCamera;

    EnemyWave[] _enemyWaves;
    BuildingConfig[] _allBuildingConfigs;

    public static Camera mainCamera => instance?._mainCamera;

    /// <summary>
    /// True for the first wave played in this session, which starts without waiting for earlier
    /// monsters to die.
    /// </summary>
    static bool isFirstLoadedWave => instance._startWaveIndex == currentWaveIndex;
    /// <summary>
    /// True when the wave index already equals the wave count, meaning every wave was played before
    /// this load.
    /// </summary>
    static bool isLastLoadedWave => currentWaveIndex == GameManager.currentLevelConfig.enemyWaves.Length;

    /// <summary>
    /// Random horizontal offset with each of x and z in the range -1 to 1, used to scatter minions
    /// around the player base.
    /// </summary>
    static Vector3 randomVector => new Vector3(UnityEngine.Random.Range(-1f, 1f), 0f, UnityEngine.Random.Range(-1f, 1f));

    /// <summary>
    /// True only on wave zero; saved positions and projectile effects are ignored there, so a fresh
    /// level uses the default spawn points.
    /// </summary>
    static bool isInitialWave => currentWaveIndex == 0;

    public static int currentWaveIndex { get => instance._currentWaveIndex; set => instance._currentWaveIndex = value; }
    public static bool isLevelCompleted => instance._isLevelCompleted;
    public static bool isWaveInvoked { get => instance._isWaveInvoked; set => instance._isWaveInvoked = value; }
    public static float playTime => instance._playTime;

    public static List<GameAchievement> newAchievements => instance._newAchievements;
    public static BuildingConfig[] allBuildingConfigs => instance._allBuildingConfigs;

    /// <summary>
    /// Resource packages in the inventory that are not artifacts.
    /// </summary>
    public static IEnumerable<ResourcePackage> basicPlayerResources => instance._allPlayerResources.Where(r => !r.isArtifact);
    /// <summary>
    /// Item data from minions that carry resources, followed by data from every Item.
    /// </summary>
    public static IEnumerable<ItemData> itemsData => ItemData.GetInitiatedItemsData(PawnMinion.all.Where(p => p.hasResources)).Concat(ItemData.GetInitiatedItemsData(Item.all));

    private void Awake()
    {
        // Must run before any static member is used, since they all read through instance.
        instance = this;

        _mainCamera = Camera.main;
        _navMeshPath = new UnityEngine.AI.NavMeshPath();

        GameData.isMenuMap = false;
        // Records this level as the last one played.
        GameData.lastPlayedLevelIndex = GameManager.currentLevelConfig.levelIndex;
    }

    private void Start()
    {
        // Sets up the level first, then resets time scale, restart flag, UI and game state.
        StartLevel();

        Time.timeScale = 1f;
        GameData.isLevelRestart = false;
        UIManager.SetCurrentUI(null);
        GameManager.currentGameState = GameState.Play;
    }

    private void Update()
    {
        // Adds up play time, counts down the tower retarget cooldown, and while a break runs,
        // reports the remaining share of it. For example, a 20 second break with 5 seconds gone
        // reports 15 / 20 = 0.75.
        var deltaTime = Time.deltaTime;

        _playTime += deltaTime;

        if (_targetSwitchTime > 0f)
            _targetSwitchTime -= deltaTime;

        if (_calculateAndShowWaitTime)
        {
            _waitTimeLeft -= deltaTime;
            WaveCardsBar.UpdateTimer(_waitTimeLeft / _waitTime);
        }
    }

    void StartLevel()
    {
        // Order matters: buildings, resources and bases are initialized before saved data is
        // loaded, and the saved wave index must be loaded before players spawn, since spawning
        // reads it through isInitialWave.
        _enemyWaves = GameManager.currentLevelConfig.enemyWaves;
        GameManager.InitializeBuildingConfigs(ref _allBuildingConfigs);

        InitializePlayerBase();
        InitializeIngameResources();
        InitializeMonsterBases();
        InitializeDefaultBuildings();

        GameData.LoadArtifacts();
        GameData.LoadCurrentWaveIndex();

        SpawnPlayers();

        // In a tutorial scene setup stops here: no default minions, autosave data, wave cards or
        // wave loop.
        if (TutorialManager.instance != null)
            return;

        SpawnDefaultMinions();
        GameData.LoadBasicAutosaveData();
        WaveCardsBar.InitializeWaveCards(_enemyWaves);
        // Must come after the saved wave index was loaded, so the first wave of this session is
        // the loaded one.
        InitializeStartWaveIndex();

        // If every wave was already played, the level completes at once and the spawn loop never
        // starts.
        if (isLastLoadedWave)
        {
            CompleteLevel();
            return;
        }

        StartCoroutine(OnEnemySpawnLoop());
    }

    void InitializePlayerBase()
    {
        PlayerBase.Initialize(WaypointsManager.playerBasePath.points);
    }

    void InitializeIngameResources()
    {
        IngameResource.all.ForEach(r => r.Initialize());
    }

    void InitializeDefaultBuildings()
    {
        Tower.all.ForEach(t => t.Initialize());
    }

    void SpawnPlayers()
    {
        // Spawns one player for each input actions manager, so the player count equals the input
        // count.
        var allInputActionsManagers = InputActionsManager.all;
        
        var spawnedPlayers = new PawnPlayer[allInputActionsManagers.Length];

        for (int i = 0; i < spawnedPlayers.Length; i++)
        {
            bool playerDataFound = GameData.TryGetPlayerData(i, out var playerData);
            
            // Saved positions are used only past wave zero; otherwise the player starts at its own
            // player point.
            var spawnPosition = playerDataFound && !isInitialWave ?
                new Vector3(playerData.x, 0f, playerData.z) :
                PlayerPoint.Find(i).transform.position;

            // Skin choice: prologue uses skin 1 and other levels skin 0, but in multiplayer each
            // player's saved skin setting replaces both.
            int playerSkinIndex = GameManager.isPrologue ? 1 : 0;

            if (GameManager.isMultiplayer)
                playerSkinIndex = GameData.GetSkinsData(i).playerSkinIndex;

            var player = Instantiate(GameManager.GetPlayerPrefab(playerSkinIndex), spawnPosition, Quaternion.identity);
            spawnedPlayers[i] = player.GetComponent<PawnPlayer>();

            // Saved projectile effect and its remaining time carry over only past wave zero;
            // otherwise no effect and zero time.
            var projectileEffectType = playerDataFound && !isInitialWave ? playerData.projectileEffectType : DebuffEffectType.Unspecified;
            var projectileEffectTime = playerDataFound && !isInitialWave ? playerData.projectileEffectTime : 0f;
            // The split camera is created first because the player's Initialize takes it.
            SplitCamera.Initialize(spawnedPlayers[i].transform, i, out var splitCamera);
            spawnedPlayers[i].Initialize(splitCamera, allInputActionsManagers[i], projectileEffectType, projectileEffectTime);

            // Each player gets its own minion in multiplayer; in single player this returns at
            // once.
            SpawnMultiplayerMinion(i);
        }
    }

    void SpawnMultiplayerMinion(int playerIndex)
    {
        if (!GameManager.isMultiplayer)
            return;

        var minionDataFound = GameData.TryGetMinionOfPlayer(playerIndex, out var minionData);

        // Saved minion position past wave zero; otherwise a point within one unit of the player
        // base on each axis.
        var spawnPosition = minionDataFound && !isInitialWave ?
                new Vector3(minionData.x, 0f, minionData.z) :
                PlayerBase.position + randomVector;

        var minion = Instantiate(GameManager.GetMinionPrefab(GameData.GetSkinsData(playerIndex).minionSkinIndex), spawnPosition, Quaternion.identity);

        minion.GetComponent<PawnMinion>().Initialize(playerIndex);
    }

    void SpawnDefaultMinions()
    {
        // Multiplayer minions come from SpawnMultiplayerMinion instead.
        if (GameManager.isMultiplayer)
            return;

        for (int minionIndex = 0; minionIndex < GameManager.currentLevelConfig.minionCount; minionIndex++)
        {
            // The ternary binds looser than the addition: prologue uses prefab 2 for every minion,
            // while other levels use 1 + minionIndex, so with a minion count of 2 the prefabs are
            // 1 and 2.
            var minionPrefabIndex = GameManager.isPrologue ? 2 : 1 + minionIndex;

            var minionDataFound = GameData.TryGetMinionData(minionIndex, out var minionData);

            var spawnPosition = minionDataFound && !isInitialWave ?
                new Vector3(minionData.x, 0f, minionData.z) :
                PlayerBase.position + randomVector;

            var minion = Instantiate(GameManager.GetMinionPrefab(minionPrefabIndex), spawnPosition, Quaternion.identity);

            // Every default minion belongs to player index 0.
            minion.GetComponent<PawnMinion>().Initialize(0);
        }
    }

    void InitializeMonsterBases()
    {
        Building.monsterBases.ForEach(b => b.Initialize());
    }

    void InitializeStartWaveIndex()
    {
        // currentWaveIndex already holds the loaded save value here.
        _startWaveIndex = currentWaveIndex;
    }

    IEnumerator OnEnemySpawnLoop()
    {
        // Runs each wave from currentWaveIndex to the end, leaving the index one past the last
        // wave when done.
        LevelTopUI.SetState(TopUIState.WaveCardsBar);
        MusicPlayer.PlayMusic(MusicPlayer.Type.Gameplay);
        onCombatSwitch?.Invoke(false);

        // Difficulty factors are read once, so a difficulty change mid-level does not affect this
        // loop.
        float waveBreakFactor = GameData.GetDifficulty().waveBreakFactor;
        float monsterSpawningFactor = GameData.GetDifficulty().monsterSpawningFactor;

        while (currentWaveIndex < _enemyWaves.Length)
        {
            EnemyWave enemyWave = _enemyWaves[currentWaveIndex];

            if (Debug.isDebugBuild)
                _waveInfo.text = enemyWave.waveName;

            // Waits until the previous wave's monsters are all dead, except on the session's first
            // wave and for silent waves, which start at once.
            yield return new WaitWhile(() => !isFirstLoadedWave && !_areMonstersKilled && !enemyWave.silent);

            // Cleared here so the next wave waits for its own kills, not for this flag left over
            // from the last wave.
            _areMonstersKilled = false;

            // For example, a wait time of 30 with a break factor of 0.5 gives a 15 second break.
            _waitTime = enemyWave.waitTime * waveBreakFactor;
            _waitTimeLeft = _waitTime;
            _calculateAndShowWaitTime = true;

            // Silent waves skip the break, the music and combat events, the autosave and the card
            // update, and start spawning straight away.
            if (!enemyWave.silent)
            {
                MusicPlayer.PlayMusic(MusicPlayer.Type.Gameplay);
                onCombatSwitch?.Invoke(false);
                ComicPopups.RefreshPopupStyle(false, enemyWave.boss);
                // Stunned players and minions stand up again before the autosave, then the save
                // runs before the card layout update.
                RiseFriendlyPawns();
                yield return PerformSaveAsync();
                yield return WaveCardsBar.UpdateCardLayoutAsync(true);

                if (enemyWave.movePlayerBase)
                    PlayerBase.StartMovingToWaypoint();

                isWaveInvoked = false;
                // The break ends when the timer runs out or when isWaveInvoked is set from
                // outside.
                yield return new WaitWhile(() => _waitTimeLeft > 0f && !isWaveInvoked);

                MusicPlayer.PlayMusic(MusicPlayer.Type.Combat);
                onCombatSwitch?.Invoke(true);
                ComicPopups.RefreshPopupStyle(true, enemyWave.boss);
                // Set true after the wait as well, so a break that ran out by time is also marked
                // as invoked.
                isWaveInvoked = true;
                WaveCardsBar.UpdateTimer(0f);

                yield return WaveCardsBar.UpdateCardLayoutAsync(false);
            }          

            // Spawning begins: the countdown stops and kills do not count until the whole wave is
            // out.
            _calculateAndShowWaitTime = false;
            _isWholeWaveSpawned = false;

            // Loot is prepared for the wave before any of its monsters spawn.
            LootManager.PrepareProjectileLoot(enemyWave);
            yield return LootManager.PrepareResourceLootsAsync(enemyWave);

            for (int i = 0; i < enemyWave.enemyCount; i++)
            {
                // Delay before each spawn, including the first: timeBetweenSpawns times a random
                // 0.8 to 1.2 times the difficulty's spawn factor. For example, 2 seconds, a roll
                // of 1.1 and a factor of 0.5 give 1.1 seconds.
                var timeBetweenSpawnsFactor = UnityEngine.Random.Range(0.8f, 1.2f);
                yield return new WaitForSeconds(enemyWave.timeBetweenSpawns * timeBetweenSpawnsFactor * monsterSpawningFactor);
                SpawnMonster(enemyWave, i, currentWaveIndex);
            }

            if (enemyWave.boss)
                LevelTopUI.SetState(TopUIState.BossBar);

            // From here kills can clear the wave; the index moves on before the next loop pass
            // waits on those kills.
            _isWholeWaveSpawned = true;
            currentWaveIndex++;
        }

        // Lets RegisterMonsterKill complete the level once the remaining monsters die.
        _isLastWaveSpawned = true;
    }

    /// <summary>
    /// Autosaves, then waits until the end of the frame before the loop goes on.
    /// </summary>
    IEnumerator PerformSaveAsync()
    {
        PerformAutosave();
        yield return new WaitForEndOfFrame();
    }

    void PerformAutosave()
    {
        // No autosave once the player base is destroyed.
        if (PlayerBase.instance.isDestroyed)
            return;

        GameData.PerformAutosave();
        PlayerHUD.DisplayAutosaveImage();
    }

    void SpawnMonster(EnemyWave enemyWave, int enemyIndex, int waveIndex)
    {
        // A base index of -1 means base 0.
        var baseIndex = enemyWave.baseIndex == -1 ? 0 : enemyWave.baseIndex;
        var enemyPrefab = enemyWave.enemy.prefab;

        var monsterBase = Building.monsterBases.Find(b => b.monsterBaseIndex == baseIndex);
        var waypointsPath = WaypointsManager.GetWaypointsPath(monsterBase, enemyWave.pathIndex);

        // Only the enemy at projectileLootIndex carries the wave's projectile loot, and only if
        // the wave has projectile loot enabled.
        var lootType = (enemyWave.isProjectileLoot && enemyIndex == enemyWave.projectileLootIndex) ?
            enemyWave.projectileLoot :
            DebuffEffectType.Unspecified;

        // The enemy with a matching entry in enemyResources gets that entry's resource prefab; the
        // others get null.
        var enemyResource = enemyWave.enemyResources.Find(e => e.enemyIndex == enemyIndex);

        // The monster appears at a random interaction point of its base.
        var spawnPosition = monsterBase.interactionPoints.RandomElement().position;

        var monster = Instantiate(enemyPrefab, spawnPosition, Quaternion.identity);

        _spawnedMonster = monster.GetComponent<PawnMonster>();
        _spawnedMonster.Initialize(waveIndex, waypointsPath, lootType, (enemyResource != null) ? enemyResource.resourcePrefab : null);
    }

    /// <summary>
    /// Only players in the Stunned phase and minions in the Stunned state are raised.
    /// </summary>
    void RiseFriendlyPawns()
    {
        foreach (var player in PawnPlayer.all)
        {
            if (player.phase == PlayerPhase.Stunned)
                player.StartRise();
        }

        foreach (var minion in PawnMinion.all)
        {
            if (minion.state == MinionState.Stunned)
                minion.StartRise();
        }
    }

    /// <summary>
    /// Searches the categories in order and shares closestDistance across them, so a later category
    /// replaces the target only if it is at least as close; a tie goes to the later one. The found
    /// target is returned through its conversion to bool.
    /// </summary>
    public static bool TryGetMonsterTarget(out EntityBase target, float maxRange, UnityEngine.AI.NavMeshAgent navMeshAgent, MonsterTarget monsterTarget)
    {
        target = null;

        PawnPlayer player = null;
        PawnMinion minion = null;
        EntityBase entity = null;

        var closestDistance = Mathf.Infinity;
        var currentDistance = Mathf.Infinity;

        switch (monsterTarget)
        {
            // Players, then minions, both measured by navmesh path length from the agent.
            case MonsterTarget.friendlyPawns:

                if (instance.TryGetClosestPlayer(out player, ref closestDistance, ref currentDistance, maxRange, navMeshAgent))
                    target = player;

                if (instance.TryGetClosestMinion(out minion, ref closestDistance, ref currentDistance, maxRange, navMeshAgent: navMeshAgent))
                    target = minion;

                return target;

            // Towers, then building sites, skipping locked ones.
            case MonsterTarget.Buildings:

                if (instance.TryGetClosestStaticEntity(out entity, Tower.all, ref closestDistance, ref currentDistance, maxRange, true, navMeshAgent: navMeshAgent))
                    target = entity;

                if (instance.TryGetClosestStaticEntity(out entity, BuildingSite.all, ref closestDistance, ref currentDistance, maxRange, true, navMeshAgent: navMeshAgent))
                    target = entity;

                return target;

            // All four categories in turn; for example, a player 6 away and a tower 6 away both
            // pass, and the tower wins because it is checked later.
            case MonsterTarget.BuildingsAndFriendlyPawns:

                if (instance.TryGetClosestPlayer(out player, ref closestDistance, ref currentDistance, maxRange, navMeshAgent))
                    target = player;

                if (instance.TryGetClosestMinion(out minion, ref closestDistance, ref currentDistance, maxRange, navMeshAgent: navMeshAgent))
                    target = minion;

                if (instance.TryGetClosestStaticEntity(out entity, Tower.all, ref closestDistance, ref currentDistance, maxRange, true, navMeshAgent: navMeshAgent))
                    target = entity;

                if (instance.TryGetClosestStaticEntity(out entity, BuildingSite.all, ref closestDistance, ref currentDistance, maxRange, true, navMeshAgent: navMeshAgent))
                    target = entity;

                return target;

            default:
                // Any other MonsterTarget finds nothing.
                return false;
        }
    }

    /// <summary>
    /// The nearest player or minion by path length from the agent; a minion at least as close as
    /// the best player wins.
    /// </summary>
    public static bool TryGetFriendlyPawn(out PawnFriendly friendlyPawn, UnityEngine.AI.NavMeshAgent navMeshAgent, float maxRange)
    {
        friendlyPawn = null;

        var closestDistance = Mathf.Infinity;
        var currentDistance = Mathf.Infinity;

        if (instance.TryGetClosestPlayer(out var player, ref closestDistance, ref currentDistance, maxRange, navMeshAgent))
            friendlyPawn = player;

        if (instance.TryGetClosestMinion(out var minion, ref closestDistance, ref currentDistance, maxRange, navMeshAgent: navMeshAgent))
            friendlyPawn = minion;

        return friendlyPawn;
    }

    /// <summary>
    /// Straight-line search from targetPosition over, in order, the player base, items, towers,
    /// building sites, in-game resources, and the busy minions of this player. The distance is
    /// shared, so the nearest wins and ties go to the later kind.
    /// </summary>
    public static bool TryGetInteractableNearPlayer(out EntityBase entity, Vector3 targetPosition, float maxRange, int playerIndex)
    {
        entity = null;

        EntityBase newEntity = null;

        var closestDistance = Mathf.Infinity;
        var currentDistance = Mathf.Infinity;

        if (IsPlayerBaseInRange(maxRange, ref closestDistance, ref currentDistance, targetPosition: targetPosition))
            entity = PlayerBase.instance;

        if (instance.TryGetClosestStaticEntity(out newEntity, Item.all, ref closestDistance, ref currentDistance, maxRange, true, targetPosition: targetPosition))
            entity = newEntity;

        if (instance.TryGetClosestStaticEntity(out newEntity, Tower.all, ref closestDistance, ref currentDistance, maxRange, true, targetPosition: targetPosition))
            entity = newEntity;

        if (instance.TryGetClosestStaticEntity(out newEntity, BuildingSite.all, ref closestDistance, ref currentDistance, maxRange, true, targetPosition: targetPosition))
            entity = newEntity;

        if (instance.TryGetClosestStaticEntity(out newEntity, IngameResource.all, ref closestDistance, ref currentDistance, maxRange, true, targetPosition: targetPosition))
            entity = newEntity;

        if (instance.TryGetClosestMinion(out var minion, ref closestDistance, ref currentDistance, maxRange, MinionStatus.Busy, targetPosition: targetPosition, playerIndex: playerIndex))
            entity = minion;

        return entity;
    }

    /// <summary>
    /// Checks the base alone, using a path length when an agent is given and a straight line from
    /// targetPosition otherwise.
    /// </summary>
    public static bool IsPlayerBaseInRange(float maxRange, UnityEngine.AI.NavMeshAgent navMeshAgent = null, Vector3 targetPosition = default)
    {
        var closestDistance = Mathf.Infinity;
        var currentDistance = Mathf.Infinity;

        return IsPlayerBaseInRange(maxRange, ref closestDistance, ref currentDistance, navMeshAgent, targetPosition);
    }

    public static bool IsPlayerBaseInRange(float maxRange, ref float closestDistance, ref float currentDistance, UnityEngine.AI.NavMeshAgent navMeshAgent = null, Vector3 targetPosition = default)
    {
        // A destroyed base is never in range.
        if (PlayerBase.instance.isDestroyed)
            return false;

        if (navMeshAgent)
            return instance.IsEntityClosest(PlayerBase.instance, ref closestDistance, ref currentDistance, navMeshAgent, maxRange: maxRange);

        return instance.IsEntityClosest(PlayerBase.instance, ref closestDistance, ref currentDistance, targetPosition, maxRange);
    }

    /// <summary>
    /// Searches items and then in-game resources of one resource type. Each candidate must be no
    /// farther than the best so far and have a priority at least as high as the best so far, so
    /// order can matter: A at distance 5 with priority 0 followed by B at 8 with priority 2 keeps
    /// A, since B fails on distance; B before A keeps B, since A fails on priority.
    /// </summary>
    public static bool TryGetClosestPrioritedResource(out EntityBase resource, Vector3 targetPosition, float maxRange, ResourceType resourceType)
    {
        resource = null;

        EntityBase newEntity = null;

        // Resets the priority floor so this search does not inherit one from an earlier call.
        instance._currentResourcePriority = -1;

        var closestDistance = Mathf.Infinity;
        var currentDistance = Mathf.Infinity;

        if (instance.TryGetClosestStaticEntity(out newEntity, Item.all, ref closestDistance, ref currentDistance, maxRange, true, targetPosition, null, true, resourceType))
            resource = newEntity;

        if (instance.TryGetClosestStaticEntity(out newEntity, IngameResource.all, ref closestDistance, ref currentDistance, maxRange, true, targetPosition, null, true, resourceType))
            resource = newEntity;

        return resource;
    }

    /// <summary>
    /// Goes through one entity list, skipping locked entities when asked, and keeps the last one
    /// that passes the closeness check. The shared distances let several calls chain across lists.
    /// </summary>
    bool TryGetClosestStaticEntity(out EntityBase entity, IEnumerable<EntityBase> entities, ref float closestDistance, ref float currentDistance,
        float maxRange, bool excludeLocked, Vector3 targetPosition = default, UnityEngine.AI.NavMeshAgent navMeshAgent = null,
        bool useResourcePriority = false, ResourceType resourceType = ResourceType.Wood)
    {
        entity = null;

        foreach (var e in entities)
        {
            if (excludeLocked && e.isLocked)
                continue;

            // With an agent the distance is a navmesh path length; without one, a straight line
            // from targetPosition.
            if (navMeshAgent)
            {
                if (IsEntityClosest(e, ref closestDistance, ref currentDistance, navMeshAgent,
                    maxRange: maxRange, useResourcePriority: useResourcePriority, resourceType: resourceType))
                    entity = e;
            }
            else if (IsEntityClosest(e, ref closestDistance, ref currentDistance, targetPosition,
                maxRange, useResourcePriority: useResourcePriority, resourceType: resourceType))
                entity = e;
        }

        return entity;
    }

    public static bool TryGetClosestMonster(out PawnMonster monster, float maxRange, UnityEngine.AI.NavMeshAgent navMeshAgent)
    {
        var closestDistance = Mathf.Infinity;
        var currentDistance = Mathf.Infinity;

        return TryGetClosestMonster(out monster, ref closestDistance, ref currentDistance, maxRange, navMeshAgent: navMeshAgent);
    }

    /// <summary>
    /// Straight-line search from targetPosition, optionally limited to some monster stages and
    /// leaving out given monsters.
    /// </summary>
    public static bool TryGetClosestMonster(out PawnMonster monster, float maxRange, Vector3 targetPosition, MonsterStageType[] stages,
        float minRange = 0f, IEnumerable<PawnMonster> excludedMonsters = null)
    {
        var closestDistance = Mathf.Infinity;
        var currentDistance = Mathf.Infinity;

        return TryGetClosestMonster(out monster, ref closestDistance, ref currentDistance, maxRange, minRange, targetPosition, stages: stages, excludedMonsters: excludedMonsters);
    }

    /// <summary>
    /// Walks every monster, filters by the exclusion list and stage list when given, and keeps the
    /// nearest within the range limits; returns the found monster through its conversion to bool.
    /// </summary>
    public static bool TryGetClosestMonster(out PawnMonster monster, ref float closestDistance, ref float currentDistance, float maxRange,
        float minRange = 0f, Vector3 targetPosition = default, UnityEngine.AI.NavMeshAgent navMeshAgent = null, MonsterStageType[] stages = null, IEnumerable<PawnMonster> excludedMonsters = null)
    {
        monster = null;

        foreach (var m in PawnMonster.all)
        {
            if (excludedMonsters != null)
            {
                if (IsMonsterExcluded(m, excludedMonsters))
                    continue;
            }

            if (stages != null)
            {
                if (!IsProperMonsterStage(stages, m.stage.type))
                    continue;
            }

            if (navMeshAgent)
            {
                if (instance.IsEntityClosest(m, ref closestDistance, ref currentDistance, navMeshAgent, maxRange: maxRange, minRange: minRange))
                    monster = m;
            }
            else if (instance.IsEntityClosest(m, ref closestDistance, ref currentDistance, targetPosition, maxRange, minRange: minRange))
                monster = m;
        }

        return monster;
    }

    /// <summary>
    /// Finds the nearest minion of one player with the given status, measured from each minion to
    /// the interactable's closest interaction point, with no range limit.
    /// </summary>
    public static bool TryGetClosestMinion(out PawnMinion minion, MinionStatus minionStatus, EntityBase interactableEntity, int playerIndex)
    {
        var closestDistance = Mathf.Infinity;
        var currentDistance = Mathf.Infinity;

        return instance.TryGetClosestMinion(out minion, ref closestDistance, ref currentDistance, Mathf.Infinity, minionStatus,
            interactableEntity: interactableEntity, playerIndex: playerIndex);
    }

    /// <summary>
    /// Stunned minions are always skipped. Unspecified status applies no status filter, and a
    /// player index of -1 accepts minions of any player.
    /// </summary>
    bool TryGetClosestMinion(out PawnMinion minion, ref float closestDistance, ref float currentDistance, float maxRange,
        MinionStatus minionStatus = MinionStatus.Unspecified, Vector3 targetPosition = default, EntityBase interactableEntity = null,
        UnityEngine.AI.NavMeshAgent navMeshAgent = null, int playerIndex = -1)
    {
        minion = null;

        foreach (var m in PawnMinion.all)
        {
            if (m.isStunned)
                continue;

            if (minionStatus == MinionStatus.Free && !m.isFree)
                continue;

            if (minionStatus == MinionStatus.Busy && !m.isBusy)
                continue;

            if (minionStatus == MinionStatus.NotWorkingWithBuild && m.isWorkingWithBuild)
                continue;

            if (playerIndex != -1 && playerIndex != m.playerIndex)
                continue ;

            // Distance source by priority: agent path first, then path from the minion to the
            // interactable, then a straight line from targetPosition.
            if (navMeshAgent)
            {
                if (IsEntityClosest(m, ref closestDistance, ref currentDistance, navMeshAgent, maxRange: maxRange))
                    minion = m;
            }
            else if (interactableEntity)
            {
                if (IsEntityClosest(m, ref closestDistance, ref currentDistance, interactableEntity: interactableEntity, maxRange: maxRange))
                    minion = m;
            }
            else if (IsEntityClosest(m, ref closestDistance, ref currentDistance, targetPosition, maxRange))
                minion = m;
        }

        return minion;
    }

    bool TryGetClosestPlayer(out PawnPlayer player, ref float closestDistance, ref float currentDistance, float maxRange, UnityEngine.AI.NavMeshAgent navMeshAgent)
    {
        player = null;

        foreach (var p in PawnPlayer.all)
        {
            // Stunned players are never targets.
            if (p.phase == PlayerPhase.Stunned)
                continue;

            if (IsEntityClosest(p, ref closestDistance, ref currentDistance, navMeshAgent, maxRange: maxRange))
                player = p;
        }

        return player;
    }

    bool IsEntityClosest(EntityBase entity, ref float closestDistance, ref float currentDistance,
        UnityEngine.AI.NavMeshAgent navMeshAgent = null, EntityBase interactableEntity = null, float maxRange = float.MaxValue,
        float minRange = 0f, bool useResourcePriority = false, ResourceType resourceType = ResourceType.Wood)
    {
        // With an interactable, the distance runs from this entity to the interactable's nearest
        // interaction point; otherwise from the agent to this entity's nearest interaction point.
        var agentPosition = interactableEntity ? entity.transform.position : navMeshAgent.transform.position;
        var targetPosition = (interactableEntity ?? entity).GetClosestInteractionPoint(agentPosition).position;

        // Squared straight-line check first, skipping path calculation for anything already out of
        // range. For example, range 10 compares against 100.
        if (Vector3.SqrMagnitude(agentPosition - targetPosition) > Mathf.Pow(maxRange, 2))
            return false;

        // Candidates with no navmesh path are rejected.
        if (!UnityEngine.AI.NavMesh.CalculatePath(agentPosition, targetPosition, UnityEngine.AI.NavMesh.AllAreas, instance._navMeshPath))
            return false;

        // The path length, not the straight line, is what gets compared against range and the best
        // distance.
        currentDistance = instance._navMeshPath.corners.GetPathDistance();

        return IsEntityClosest(entity: entity, closestDistance: ref closestDistance, currentDistance: ref currentDistance, maxRange: maxRange,
            minRange: minRange, useResourcePriority: useResourcePriority, resourceType: resourceType);
    }

    /// <summary>
    /// Straight-line variant from the entity's transform to targetPosition.
    /// </summary>
    bool IsEntityClosest(EntityBase entity, ref float closestDistance, ref float currentDistance, Vector3 targetPosition,
        float maxRange = float.MaxValue, float minRange = 0f, bool useResourcePriority = false, ResourceType resourceType = ResourceType.Wood)
    {
        currentDistance = Vector3.Distance(entity.transform.position, targetPosition);

        return IsEntityClosest(entity: entity, closestDistance: ref closestDistance, currentDistance: ref currentDistance, maxRange: maxRange,
            minRange: minRange, useResourcePriority: useResourcePriority, resourceType: resourceType);
    }

    /// <summary>
    /// Shared final check for every search. Rejects anything past maxRange, farther than the best
    /// so far or closer than minRange, where a minRange of zero disables that limit; equal
    /// distances pass, so later candidates win ties. A candidate that passes becomes the new best
    /// distance.
    /// </summary>
    bool IsEntityClosest(EntityBase entity, ref float closestDistance, ref float currentDistance, float maxRange = float.MaxValue,
        float minRange = 0f, bool useResourcePriority = false, ResourceType resourceType = ResourceType.Wood)
    {
        if (currentDistance > maxRange)
            return false;

        if (currentDistance > closestDistance)
            return false;

        if (minRange != 0f && currentDistance < minRange)
            return false;

        // The tutorial manager can veto entities.
        if (!TutorialManager.IsValidSceneEntity(entity, InteractOptionType.Unspecified))
            return false;

        // Priority mode accepts only resources or simple resource items of the wanted type, with a
        // priority no lower than the best so far, and raises that floor.
        if (useResourcePriority)
        {
            if (entity.resourcePackage == null)
                return false;

            if (entity.resourcePackage.type != resourceType)
                return false;

            if (!entity.isResource && !entity.isSimpleResourceItem)
                return false;

            if (entity.resourcePriority < _currentResourcePriority)
                return false;

            _currentResourcePriority = entity.resourcePriority;
        }

        closestDistance = currentDistance;

        return true;
    }

    /// <summary>
    /// Every monster whose ground position is within maxRange of position, checked with squared
    /// distances; returns true when the list is not empty.
    /// </summary>
    public static bool TryGetMonstersInRange(out List<PawnMonster> monsters, Vector3 position, float maxRange, MonsterStageType[] stages = null)
    {
        monsters = new List<PawnMonster>();

        foreach (var m in PawnMonster.all)
        {
            if (stages != null)
            {
                if (!IsProperMonsterStage(stages, m.stage.type))
                    continue;
            }

            if (Vector3.SqrMagnitude(position - m.groundPosition) > Mathf.Pow(maxRange, 2))
                continue;

            monsters.Add(m);
        }

        return monsters.Count > 0;
    }

    public static void RegisterMonsterKill()
    {
        // Kills are ignored once the level object is gone and while a wave is still spawning.
        if (!instance)
            return;

        if (!instance._isWholeWaveSpawned)
            return;

        // Recomputed on every kill once the wave is whole. The wave counts as cleared only when no
        // monster remains.
        instance._areMonstersKilled = PawnMonster.all.Count == 0;

        if (!instance._areMonstersKilled)
            return;

        // The achievement is set on every cleared wave.
        SteamAchievementsManager.SetAchievement(AchievementType.FIRST_WAVE);

        // Completion needs the spawn loop to have finished every wave and the base to be alive.
        if (!instance._isLastWaveSpawned || PlayerBase.instance.isDestroyed)
            return;

        // Saves before the completion flow starts.
        instance.PerformAutosave();
        instance.CompleteLevel();
    }

    void CompleteLevel()
    {
        StartCoroutine(OnCompletingLevel());
    }

    IEnumerator OnCompletingLevel()
    {
        // Waits the delay the end-level popup asks for before anything changes.
        var delay = GamePopupManager.GetDelay(GameManager.currentLevelConfig.endLevelPopup);

        if (delay > 0f)
            yield return new WaitForSeconds(delay);

        // Minion tasks stop, combat ends and stunned pawns rise before the level is marked as
        // completed.
        PawnMinion.all.ForEach(m => m.InterruptTask());
        onCombatSwitch?.Invoke(false);
        ShowCompletedLevelPopup();
        RiseFriendlyPawns();
        // Set so any break wait still pending counts as invoked.
        isWaveInvoked = true;
        _isLevelCompleted = true;
        PlayerBase.InvokeCelebratingTrigger();
        LevelTopUI.SetState(TopUIState.LevelComplete);
        MusicPlayer.PlayMusic(MusicPlayer.Type.Gameplay);

        // A skirmish leaves on its own after the end delay; other modes continue through the
        // completion popup.
        if (GameManager.isMultiplayerSkirmish)
            yield return SetSkirmishAsWon();
    }

    public static void ShowLevelLoseScreen()
    {
        // Does nothing if the level object is gone.
        if (!instance)
            return;

        instance.StartCoroutine(instance.OnShowingLevelLoseScreen());
    }

    IEnumerator OnShowingLevelLoseScreen()
    {
        ShowLostLevelPopup();
        yield return new WaitForSeconds(_endLevelDelay);
        SetLevelAsLost();
    }

    void ShowCompletedLevelPopup()
    {
        var popupGroupType = GameManager.currentLevelConfig.endLevelPopup;

        // Standard and skirmish completion popups are non-interactive; any other group type is
        // shown as interactive with no callback.
        if (popupGroupType == PopupGroupType.StandardCompletedLevel || popupGroupType == PopupGroupType.SkirmishCompletedLevel)
        {
            GamePopupManager.ShowNonInteractivePopup(popupGroupType);
            return;
        }

        GamePopupManager.ShowInteractivePopup(popupGroupType, null);
    }

    void ShowLostLevelPopup()
    {
        GamePopupManager.ShowNonInteractivePopup(PopupGroupType.StandardLostLevel);
    }

    /// <summary>
    /// Adds each package in turn, so each one raises the HUD refresh and onResourcesChange.
    /// </summary>
    public static void AddResourceToInventory(IEnumerable<ResourcePackage> resourcePackages)
    {
        resourcePackages.ForEach(r => AddResourceToInventory(r));
    }

    public static void AddResourceToInventory(ResourcePackage resourcePackage)
    {
        // A new type adds the package to the inventory and a HUD card; a known type adds its
        // count, so Wood 5 plus Wood 3 gives Wood 8.
        var existingPlayerResource = GetPlayerResource(resourcePackage.type);

        if (existingPlayerResource is null)
        {
            instance._allPlayerResources.Add(resourcePackage);
            PlayerHUD.AddResourceCard(resourcePackage);
        }
        else
            existingPlayerResource.count += resourcePackage.count;

        PlayerHUD.RefreshResourceCards();
        onResourcesChange?.Invoke();
    }

    /// <summary>
    /// True only if every cost entry is covered; an empty cost list counts as covered.
    /// </summary>
    public static bool AreResourcesInInventory(BuildingConfig buildingConfig)
    {
        return buildingConfig.resourceCost.All(r => AreResourcesInInventory(r));
    }

    /// <summary>
    /// False if the type is missing; otherwise the stored count must be at least the asked count.
    /// </summary>
    public static bool AreResourcesInInventory(ResourcePackage resourcePackage)
    {
        var existingPlayerResource = GetPlayerResource(resourcePackage.type);

        return existingPlayerResource is not null && existingPlayerResource.count >= resourcePackage.count;
    }

    /// <summary>
    /// Picks the first player whose index differs; returns false when no other player exists.
    /// </summary>
    public static bool TryGetSecondPlayer(int playerIndex, out PawnPlayer secondPlayer)
    {
        secondPlayer = PawnPlayer.all.Find(p => p.playerIndex != playerIndex);
        return secondPlayer;       
    }

    /// <summary>
    /// A config counts as blocked when a blocked entry has the same building type and upgrade type,
    /// not only the same object.
    /// </summary>
    public static bool IsBuildingConfigBlocked(BuildingConfig buildingConfig)
    {
        var blockedBuildingConfigObjects = GameManager.currentLevelConfig.blockedBuildingConfigObjects;

        if (blockedBuildingConfigObjects == null)
            return false;
        if (blockedBuildingConfigObjects.Length == 0)
            return false;

        var currentBlockedBuildingConfigs =
            blockedBuildingConfigObjects.Select(b => b.buildingConfig);

        foreach (var config in currentBlockedBuildingConfigs)
        {
            if (config.buildingType == buildingConfig.buildingType && config.upgradeType == buildingConfig.upgradeType)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Removes each package in turn, with an event for each.
    /// </summary>
    public static void RemoveResourceFromInventory(IEnumerable<ResourcePackage> resourcePackages)
    {
        resourcePackages.ForEach(r => RemoveResourceFromInventory(r));
    }

    /// <summary>
    /// The type must already be in the inventory. The count is subtracted with no lower limit, so
    /// AreResourcesInInventory is the only count check.
    /// </summary>
    public static void RemoveResourceFromInventory(ResourcePackage resourcePackage)
    {
        GetPlayerResource(resourcePackage.type).count -= resourcePackage.count;
        PlayerHUD.RefreshResourceCards();
        onResourcesChange?.Invoke();
    }

    /// <summary>
    /// Null when the inventory holds no package of this type.
    /// </summary>
    public static ResourcePackage GetPlayerResource(ResourceType resourceType)
    {
        return instance._allPlayerResources.Find(r => r.type == resourceType);
    }

    /// <summary>
    /// Linear search for the stage in the list; an empty list matches nothing.
    /// </summary>
    public static bool IsProperMonsterStage(MonsterStageType[] stages, MonsterStageType stage)
    {
        foreach (var s in stages)
        {
            if (s == stage)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Reference comparison against each listed monster.
    /// </summary>
    public static bool IsMonsterExcluded(PawnMonster monster, IEnumerable<PawnMonster> excludedMonsters)
    {
        foreach (var m in excludedMonsters)
        {
            if (monster == m)
                return true;
        }

        return false;
    }

    /// <summary>
    /// A new list each call, towers first and then building sites.
    /// </summary>
    public static IEnumerable<Building> GetTowersAndBuildingSites()
    {
        var towersAndBuildingSites = new List<Building>();

        towersAndBuildingSites.AddRange(Tower.all);
        towersAndBuildingSites.AddRange(BuildingSite.all);

        return towersAndBuildingSites;
    }

    /// <summary>
    /// Runs at most once per towerTargetSwitchTime; a call during the cooldown is dropped, and a
    /// call after it stops any retarget run still going.
    /// </summary>
    public static void ForceTowersToAttackMonster(PawnMonster monster)
    {
        if (!instance)
            return;

        if (instance._targetSwitchTime > 0f)
            return;

        instance._targetSwitchTime = GameManager.gameSettings.towerTargetSwitchTime;

        instance.KillCoroutine(ref instance._towerAttackCoroutine);
        instance._towerAttackCoroutine = instance.StartCoroutine(instance.OnForceTowersToAttackMonster(monster));
    }

    /// <summary>
    /// Works on a copy of the tower list and retargets towerTargetSwitchAtFrame towers per frame.
    /// For example, 7 towers at 3 per frame take 3, 3 and 1 over three frames. The setting must be
    /// above zero, or no towers get removed and the loop never ends.
    /// </summary>
    IEnumerator OnForceTowersToAttackMonster(PawnMonster monster)
    {
        var towersToAttack = new List<Tower>();
        var allTowers = new List<Tower>(Tower.all);

        int towersCount = GameManager.gameSettings.towerTargetSwitchAtFrame;

        while (allTowers.Count > 0)
        {
            towersToAttack = allTowers.GetRange(0, towersCount > allTowers.Count ? allTowers.Count : towersCount);
            allTowers.RemoveRange(0, towersToAttack.Count);

            foreach (var tower in towersToAttack)
            {
                // Skips towers destroyed between frames.
                if (tower)
                    tower.OverrideTowerTarget(monster);
            }

            towersToAttack.Clear();

            yield return null;
        }
    }

    public static void ResetPlayTime()
    {
        instance._playTime = 0f;
    }

    /// <summary>
    /// Stops player attacks, then calls both the multiplayer and the single-player lose menu.
    /// </summary>
    public static void SetLevelAsLost()
    {
        PawnPlayer.all.ForEach(p => p.CancelAttack());

        MultiplayerLoseMenu.ShowLoseMenu();
        SinglePlayerLoseMenu.ShowLoseMenu();
        onLevelEnd?.Invoke(false);
    }

    IEnumerator SetSkirmishAsWon()
    {
        yield return new WaitForSeconds(_endLevelDelay);
        FinishWonLevel();
    }

    /// <summary>
    /// In the full game with new achievements, leaving waits for the achievement popup's callback;
    /// otherwise it happens at once.
    /// </summary>
    public static void SetLevelAsWon()
    {
        instance._newAchievements = GameData.CollectNewAchievements();

        if (GameManager.isFull && instance._newAchievements.Count > 0)
            GamePopupManager.ShowInteractivePopup(PopupGroupType.LevelAchievements, () => instance.FinishWonLevel());
        else
            instance.FinishWonLevel();
    }

    /// <summary>
    /// Artifacts are added before the end-level save so that they are included in it.
    /// </summary>
    private void FinishWonLevel()
    {
        PawnPlayer.all.ForEach(p => p.CancelAttack());
        AddNotGatheredArtifacts();
        GameData.PerformEndLevelSave(_newAchievements);
        onLevelEnd?.Invoke(true);

        bool isMultiplayer = GameManager.isMultiplayer;

        // Multiplayer settings are kept for the next scene only when this was a multiplayer game.
        GameData.keepMultiplayerSettings = isMultiplayer;

        // Target scene defaults to the menu map. Skirmish and campaign each replace it, and the
        // campaign check comes last, so it wins if both are set.
        var sceneName = SceneName.MenuMap;

        if (GameManager.isMultiplayerSkirmish)
            sceneName = SceneName.MultiplayerSkirmishLobby;

        if (GameManager.isMultiplayerCampaign)
            sceneName = SceneName.MultiplayerCampaignLobby;

        // In multiplayer each input actions manager switches its action map before the scene
        // loads.
        if (isMultiplayer)
            InputActionsManager.all.ForEach(i => i.SwitchInputActionMap());

        LoadingManager.Load(sceneName);
    }

    void AddNotGatheredArtifacts()
    {
        // Artifact items still lying in the level are added to the inventory, so ungathered
        // artifacts are not lost.
        var existingArtifactResourcePackages = Item.all.Where(i => i.resourcePackage.isArtifact).Select(i => i.resourcePackage);

        if (existingArtifactResourcePackages.Count() > 0)
            AddResourceToInventory(existingArtifactResourcePackages);
    }
}
