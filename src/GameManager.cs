using System;
using System.Linq;
using LORBEVEL;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    public static GameManager instance { get; private set; }

    public static event Action onFocusLost;
    public static event Action OnGameManagerInitialized;
    public static event Action<string> onInitlization;


    #region Assignables

    [SerializeField] private GameMode _gameMode;
    [SerializeField] private GameSettings _gameSettings;
    [SerializeField] private WaveSpritesLibrary _waveSpritesLibrary;
    [SerializeField] private PlayerProjectilesLibrary _projectileSpritesLibrary;
    [SerializeField] private GameObject _buildingParticlesPrefab;
    [SerializeField] private GameObject _genericParticlesPrefab;
    [SerializeField] private GameObject _thornsEffect;
    [SerializeField] private GameObject _upgradeEffectPrefab;

    [SerializeField] private GameObject _uiPopupNo;
    [SerializeField] private GameObject _uiPopupYesNo;
    [SerializeField] private GameObject _uiPopupYesNo2;

    [SerializeField] private GameObject _timeoutPopup;
    [SerializeField] private GameObject _creditsPopup;

    [SerializeField] private GameObject[] _playerPrefabs;
    [SerializeField] private GameObject[] _minionPrefabs;
    [SerializeField] private ItemPrefab[] _itemPrefabs;
    #endregion

    #region GetterProperties
    public static bool isPlay => currentGameState == GameState.Play;
    public static bool isInputRebinding => currentGameState == GameState.InputRebinding;
    public static int multiplayerSkirmishLevelsCount => instance._multiplayerSkirmishLevels.Length;
    public static int demoSkirmishLevelsCount => instance._demoSkirmishes.Length;
    public static int prologueSkirmishLevelsCount => instance._prologueSkirmishes.Length;
    public static bool isMultiplayer => isMultiplayerSkirmish || isMultiplayerCampaign;
    public static bool isMultiplayerSkirmish => instance._gameMode == GameMode.MultiplayerSkirmish;
    public static bool isMultiplayerCampaign => instance._gameMode == GameMode.MultiplayerCampaign;
    public static bool freeMinionToBuild => instance._gameSettings.freeMinionToBuild;
    public static float distanceToRetreat => instance._gameSettings.distanceToRetreat;
    public static float gatherFieldRange => instance._gameSettings.gatherFieldRange;
    public static float maxDistanceFromBaseToKeepGather => instance._gameSettings.maxDistanceFromBaseToKeepGather;
    public static DifficultyLevel[] difficultyLevels => instance._gameSettings.difficultyLevels;
    public static GameMode gameMode
    {
        get => instance._gameMode;
        set => instance._gameMode = value;
    }
    public static GameObject uiPopupPrefabYesNo => instance._uiPopupYesNo;
    public static GameObject uiPopupPrefabYesNo2 => instance._uiPopupYesNo2;
    public static GameObject uiPopupPrefabNo => instance._uiPopupNo;
    public static GameObject timeoutPopupPrefab => instance._timeoutPopup;
    public static GameObject creditsPopupPrefab => instance._creditsPopup;
    public static GameState currentGameState { get => instance._currentGameState; set => instance._currentGameState = value; }
    public static bool entityUIDebug { get => instance._gameSettings.entityUIDebug; set => instance._gameSettings.entityUIDebug = value; }
    public static GameSettings gameSettings => instance._gameSettings;
    public static bool isDemo => BuildSettings.IsDemo;
    public static bool isPrologue => BuildSettings.IsPrologue;
    public static bool isFull => BuildSettings.IsFull;

    public static LevelConfig currentLevelConfig
    {
        get { return instance._currentLevelConfig; }
        private set
        {
            instance._currentLevelConfig = value;
            GameData.levelIndex = currentLevelConfig.levelIndex;
        }
    }

    #endregion

    private GameState _currentGameState;

    private LevelConfig[] _demoLevels;
    private LevelConfig[] _prologueLevels;
    private LevelConfig[] _demoSkirmishes;
    private LevelConfig[] _prologueSkirmishes;
    private LevelConfig[] _singlePlayerLevels;
    private LevelConfig[] _multiplayerSkirmishLevels;
    private LevelConfig[] _multiplayerCampaignLevels;
    private ResourceConfig[] _resourceConfigs;
    private LevelConfig _currentLevelConfig;

    private const string ResourceConfigsDirectory = "ResourceConfigs";
    private const string DemoLevelsDirectory = "LevelConfigsDemo";
    private const string PrologueLevelsDirectory = "LevelConfigsPrologue";
    private const string DemoSkirmishesLevelsDirectory = "LevelConfigsDemoSkirmish";
    private const string PrologueSkirmishesLevelsDirectory = "LevelConfigsPrologueSkirmish";
    private const string SinglePlayerLevelsDirectory = "LevelConfigsSPCampaign";
    private const string MultiplayerSkirmishesDirectory = "LevelConfigsMPSkirmish";
    private const string MultiplayerCampaignDirectory = "LevelConfigsMPCampaign";
    private const string BuildingConfigsDirectory = "BuildingConfigs";

    private const int TargetFrameRate = 60;

    [Serializable]
    public class ItemPrefab
    {
        public ResourceType type;
        public bool large;
        public GameObject prefab;
    }

    private void Awake()
    {
        transform.SetParent(null);
        DontDestroyOnLoad(gameObject);

        if (instance)
        {
            Destroy(gameObject);
            return;
        }

        Initialize();
    }

    private void OnDisable()
    {
        gameSettings.temporaryLevelConfig = null;
    }
    private void OnApplicationFocus(bool hasFocus)
    {
        if (!Application.isEditor && isPlay && !hasFocus)
            onFocusLost?.Invoke();
    }

    public static void InvokeFocusLostEvent()
    {
        onFocusLost?.Invoke();
    }

    private void Initialize()
    {
        instance = this;

        _demoLevels = LevelConfig.GetClonesOfLevelConfigs(Resources.LoadAll<LevelConfigObject>(DemoLevelsDirectory));
        _prologueLevels = LevelConfig.GetClonesOfLevelConfigs(Resources.LoadAll<LevelConfigObject>(PrologueLevelsDirectory));
        _demoSkirmishes = LevelConfig.GetClonesOfLevelConfigs(Resources.LoadAll<LevelConfigObject>(DemoSkirmishesLevelsDirectory));
        _prologueSkirmishes = LevelConfig.GetClonesOfLevelConfigs(Resources.LoadAll<LevelConfigObject>(PrologueSkirmishesLevelsDirectory));
        _singlePlayerLevels = LevelConfig.GetClonesOfLevelConfigs(Resources.LoadAll<LevelConfigObject>(SinglePlayerLevelsDirectory));
        _multiplayerSkirmishLevels = LevelConfig.GetClonesOfLevelConfigs(Resources.LoadAll<LevelConfigObject>(MultiplayerSkirmishesDirectory));
        _multiplayerCampaignLevels = LevelConfig.GetClonesOfLevelConfigs(Resources.LoadAll<LevelConfigObject>(MultiplayerCampaignDirectory));
        _resourceConfigs = ResourceConfig.GetClonesOfResourceConfigs(Resources.LoadAll<ResourceConfigObject>(ResourceConfigsDirectory));

        currentLevelConfig = GetStartLevelConfig();
        GameData.ReadAllProfiles();

        Application.targetFrameRate = TargetFrameRate;
        onInitlization?.Invoke(gameSettings.version);
        Achievements.AchievementsAndStatsStatusValidator += AchievementsValidate;
    }

    private bool AchievementsValidate()
    {
        return isFull && !isMultiplayer;
    }

    public static GameObject GetPlayerPrefab(int index) => instance._playerPrefabs[index];

    public static GameObject GetMinionPrefab(int index) => instance._minionPrefabs[index];

    public static GameObject GetItemPrefab(ResourcePackage resourcePackage)
        => GetItemPrefab(resourcePackage.type, resourcePackage.count);

    public static GameObject GetItemPrefab(ResourceType type, int count)
    {
        var config = GetResourceConfig(type);
        var large = config.hasLargeVersion && count >= config.largeThreshold;
        return GetItemPrefab(type, large);
    }

    public static GameObject GetItemPrefab(ResourceType type, bool large = false)
    {
        foreach (var item in instance._itemPrefabs)
            if (item.type == type && item.large == large)
                return item.prefab;

        return null;
    }

    private LevelConfig GetStartLevelConfig()
    {
        var targetConfigs = _singlePlayerLevels;
        if (isDemo) targetConfigs = _demoLevels;
        if (isPrologue) targetConfigs = _prologueLevels;
        if (_gameMode == GameMode.MultiplayerSkirmish) targetConfigs = _multiplayerSkirmishLevels;
        if (_gameMode == GameMode.MultiplayerCampaign) targetConfigs = _multiplayerCampaignLevels;
        return GetLevelConfig(SceneManager.GetActiveScene().name, targetConfigs) ?? gameSettings.fallbackLevelConfigObject.levelConfig;
    }

    public static void InitializeBuildingConfigs(ref BuildingConfig[] allBuildingConfigs)
    {
        var buildingConfigObjs = Resources.LoadAll<BuildingConfigObject>(BuildingConfigsDirectory)
            .OrderBy(b => b.buildingConfig.sortingOrder).ToArray();
        allBuildingConfigs = BuildingConfig.GetClonesOfBuildingConfigs(buildingConfigObjs);

        GameData.LoadAvailableUpgrades(allBuildingConfigs);
        UnlockAllTowersForMultiplayer(ref allBuildingConfigs);
    }

    private static void UnlockAllTowersForMultiplayer(ref BuildingConfig[] allBuildingConfigs)
    {
        if (!isFull) return;
        if (isMultiplayerSkirmish)
            allBuildingConfigs.ForEach(b => b.available = true);
    }

    public static void LoadLastLevelOrMap()
    {
        if (GameData.isMenuMap)
            LoadingManager.Load(SceneName.MenuMap, false);
        else
            LoadLevel(GameData.lastPlayedLevelIndex);
    }

    public static void LoadLevel(int levelIndex)
    {
        SetCurrentLevelConfig(levelIndex);
        LoadingManager.Load(currentLevelConfig.sceneName, true);
    }

    public static void SetCurrentLevelConfig(int levelIndex)
    {
        if (!instance) return;

        if (levelIndex == GameData.FallbackLevelIndex)
        {
            currentLevelConfig = gameSettings.fallbackLevelConfigObject.levelConfig;
            return;
        }
        if (instance.TryFindLevelConfig(levelIndex, out var levelConfig))
            currentLevelConfig = levelConfig;
    }

    public static bool IsLevelConfigExists(int levelIndex)
        => instance.GetTargetConfigs(levelIndex).Any(l => l.levelIndex == levelIndex);

    public static ResourceConfig GetResourceConfig(ResourceType resourceType)
    {
        foreach (var resourceConfig in instance._resourceConfigs)
            if (resourceConfig.type == resourceType)
                return resourceConfig;

        return null;
    }

    public static WaveCardSprite GetWaveCardSprite(WaveCardType waveCardType)
    {
        foreach (var waveCardSprite in instance._waveSpritesLibrary.waveCardSprites)
            if (waveCardSprite.waveCardType == waveCardType)
                return waveCardSprite;

        return null;
    }

    public static PlayerProjectile GetProjectilePrefab(DebuffEffectType projectileEffectType)
    {
        foreach (var playerProjectile in instance._projectileSpritesLibrary.playerProjectiles)
            if (playerProjectile.effectType == projectileEffectType)
                return playerProjectile;

        return null;
    }

    public static BuildingConfig[] GetUpgradeConfigs(BuildingConfig[] buildingConfigs)
        => buildingConfigs.Where(b => b.isUpgrade).ToArray();

    public static System.Collections.Generic.IEnumerable<BuildingConfig> GetBuildingConfigs(BuildingConfig[] buildingConfigs, BuildingType buildingType)
        => buildingConfigs.Where(b => b.buildingType == buildingType);

    public static BuildingConfig GetBuildingConfig(BuildingConfig[] buildingConfigs, BuildingConfigData buildingConfigData)
        => GetBuildingConfig(buildingConfigs, buildingConfigData.buildingType, buildingConfigData.upgradeType);

    public static BuildingConfig GetBuildingConfigOfType(BuildingConfig[] buildingConfigs, BuildingConfigObject buildingConfigObject)
    => GetBuildingConfig(buildingConfigs, buildingConfigObject.buildingConfig.buildingType, buildingConfigObject.buildingConfig.upgradeType);

    public static BuildingConfig GetBuildingConfig(BuildingConfig[] buildingConfigs, BuildingType buildingType, BuildingUpgradeType upgradeType)
    {
        foreach (var buildingConfig in buildingConfigs)
            if (buildingConfig.buildingType == buildingType && buildingConfig.upgradeType == upgradeType)
                return buildingConfig;

        return null;
    }

    public static void SpawnBuildingParticles(Vector3 position)
    {
        if (!instance._buildingParticlesPrefab)
            return;
        var particles = Instantiate(instance._buildingParticlesPrefab, position, Quaternion.identity);
        Destroy(particles, 1.5f);
    }

    public static void SpawnThornsEffect(Vector3 position)
    {
        var particles = Instantiate(instance._thornsEffect, position, Quaternion.identity);
        Destroy(particles, 1.5f);
    }

    public static void SpawnUpgradeEffect(Vector3 position)
    {
        var particles = Instantiate(instance._upgradeEffectPrefab, position, Quaternion.identity);
        Destroy(particles, 1.5f);
    }

    private LevelConfig GetLevelConfig(string sceneName, LevelConfig[] levelConfigs)
    {
        foreach (var levelConfig in levelConfigs)
            if (levelConfig.sceneName == sceneName)
                return levelConfig;
#if UNITY_EDITOR
        Debug.LogWarning($"There is no '{sceneName}' level config");
#endif
        return null;
    }

    private bool TryFindLevelConfig(int levelIndex, out LevelConfig levelConfig)
    {
        levelConfig = null;
        var targetConfigs = GetTargetConfigs(levelIndex);
        foreach (var config in targetConfigs)
            if (config.levelIndex == levelIndex)
            {
                levelConfig = config;
                break;
            }

        return levelConfig != null;
    }

    private LevelConfig[] GetTargetConfigs(int levelIndex)
    {
        var targetConfigs = _singlePlayerLevels;
        if (levelIndex >= GameData.MultiplayerSkirmishFirstLevel)
            targetConfigs = _multiplayerSkirmishLevels;
        if (levelIndex >= GameData.MultiplayerCampaignFirstLevel)
            targetConfigs = _multiplayerCampaignLevels;
        if (levelIndex >= GameData.DemoFirstLevelIndex)
            targetConfigs = _demoLevels;
        if (levelIndex >= GameData.DemoSkirmishFirstLevelIndex)
            targetConfigs = _demoSkirmishes;
        if (levelIndex >= GameData.PrologueFirstLevelIndex)
            targetConfigs = _prologueLevels;
        if (levelIndex >= GameData.PrologueSkirmishFirstLevelIndex)
            targetConfigs = _prologueSkirmishes;

        return targetConfigs;
    }

    public static void MarkMultiplayerInputsToDestroy()
    {
        var scene = SceneManager.GetActiveScene();
        InputActionsManager.all.ForEach(i =>
        {
            SceneManager.MoveGameObjectToScene(i.gameObject, scene);
        });
    }
}
