/*
 * Keeps up to six save profiles in memory and on disk, and exposes the active one through static
 * accessors. profileIndex picks the ProfileData slot and levelIndex picks the LevelData record
 * inside it, so every per-level accessor reads and writes whatever those two fields select at call
 * time. Profiles are read from a binary file in each slot folder and written through a temporary
 * file; in the editor a JSON copy is also written. PerformAutosave snapshots the running level
 * into the active record, the Load methods rebuild scene objects from that snapshot, and
 * PerformEndLevelSave with the achievement helpers records a won level.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;

public static class GameData
{
    /// <summary>
    /// Raised after every RemoveProfile call, whether or not a folder existed. That includes each
    /// of the six calls made by RemoveAllProfiles and the one made inside CreateProfile.
    /// </summary>
    public static event Action onRemoveProfile;

    /// <summary>
    /// One slot per profile index. A null slot means no profile was read or created there, and the
    /// accessors below throw on it because they dereference profileData.
    /// </summary>
    private static ProfileData[]
        _profilesData = new ProfileData[ProfileCount];
    /// <summary>
    /// Set by AssignMultiplayerSkins and searched by player index in GetSkinsData.
    /// </summary>
    private static SkinsData[]
        _skinsDataArray;
    private const string BinarySaveFile = "Save.dat";
    private const string JsonSaveFile = "Save.json";
    private const string WaveNameEnd = "End";
    private const string LevelConfigOverridesDirectory = "LevelConfigOverrides";
    private const string MultiplayerCampaignProfileName = "MultiplayerCampaign";
    private const string MultiplayerSkirmishProfileName = "MultiplayerSkirmish";
    private const string DefaultProfileName = "Profile";
    /// <summary>
    /// Slots 0 to 3 are single-player profiles, as IsSinglePlayerProfileExists checks; slots 4 and
    /// 5 get their own folder names in GetProfileFolderPath.
    /// </summary>
    public const int
        ProfileCount = 6,
        MultiplayerCampaignProfile = 4,
        MultiplayerSkirmishProfile = 5,
        MultiplayerMinionCount = 2;
    public const int
        SkinCount = 6;
    public const int
        MultiplayerSkirmishFirstLevel = 50,
        MultiplayerCampaignFirstLevel = 100,
        DemoFirstLevelIndex = 150,
        DemoSkirmishFirstLevelIndex = 200,
        PrologueFirstLevelIndex = 250,
        PrologueSkirmishFirstLevelIndex = 300,
        FallbackLevelIndex = 349;
    /// <summary>
    /// Evaluated once in the static initializer, so it stays fixed to the persistent data path of
    /// the running platform.
    /// </summary>
    public static readonly string
        LevelConfigOverridesPath = Application.persistentDataPath + "/" + LevelConfigOverridesDirectory;
    /// <summary>
    /// isLevelRestart makes the autosave load methods skip restoring, so a restarted level begins
    /// from its scene defaults.
    /// </summary>
    public static bool
        isLevelRestart,
        keepMultiplayerSettings;
    /// <summary>
    /// Together these select the profile slot and the level record that every accessor below reads
    /// and writes; set them before calling any Save or Load method.
    /// </summary>
    public static int
        levelIndex,
        profileIndex;
    #region ProfilesData
    /// <summary>
    /// Returns the slot object itself, so the setters below change the in-memory profile at once;
    /// nothing reaches disk until SaveCurrentProfile.
    /// </summary>
    public static ProfileData profileData
    {
        get
        {
            return _profilesData[profileIndex];
        }
    }
    public static double playTime
    {
        get
        {
            return profileData.playTime;
        }
        set
        {
            profileData.playTime = value;
        }
    }
    public static int artifactsCount
    {
        get
        {
            return profileData.artifactsCount;
        }
        private set
        {
            profileData.artifactsCount = value;
        }
    }
    public static bool isMenuMap
    {
        get
        {
            return profileData.isMenuMap;
        }
        set
        {
            profileData.isMenuMap = value;
        }
    }
    public static int lastPlayedLevelIndex
    {
        get
        {
            return profileData.lastPlayedLevelIndex;
        }
        set
        {
            profileData.lastPlayedLevelIndex = value;
        }
    }
    public static DifficultyType difficulty
    {
        get
        {
            return profileData.difficulty;
        }
        private set
        {
            profileData.difficulty = value;
        }
    }
    public static string levelName
    {
        get
        {
            return profileData.levelsData[levelIndex].levelName;
        }
        private set
        {
            profileData.levelsData[levelIndex].levelName = value;
        }
    }
    /// <summary>
    /// Builds a new array in level order, so writing to it does not change the profile.
    /// </summary>
    public static bool[] areLevelsWon
    {
        get
        {
            return profileData.levelsData.Select(level => level.isLevelWon).ToArray();
        }
    }
    public static bool isLevelWon
    {
        get
        {
            return profileData.levelsData[levelIndex].isLevelWon;
        }
        private set
        {
            profileData.levelsData[levelIndex].isLevelWon = value;
        }
    }
    private static BuildingConfigData[] availableUpgrades
    {
        get
        {
            return profileData.availableUpgrades;
        }
        set
        {
            profileData.availableUpgrades = value;
        }
    }
    public static int waveIndex
    {
        get
        {
            return profileData.levelsData[levelIndex].waveIndex;
        }
        private set
        {
            profileData.levelsData[levelIndex].waveIndex = value;
        }
    }
    /// <summary>
    /// True when the saved wave counter for the current level is zero, which the autosave loaders
    /// treat as nothing to restore.
    /// </summary>
    private static bool isInitialWave
    {
        get
        {
            return profileData.levelsData[levelIndex].waveIndex.Equals(0);
        }
    }
    private static string waveName
    {
        get
        {
            return profileData.levelsData[levelIndex].waveName;
        }
        set
        {
            profileData.levelsData[levelIndex].waveName = value;
        }
    }
    private static PlayerBaseData levelPlayerBase
    {
        get
        {
            return profileData.levelsData[levelIndex].playerBaseData;
        }
        set
        {
            profileData.levelsData[levelIndex].playerBaseData = value;
        }
    }
    private static PawnPlayerData[] levelPlayers
    {
        get
        {
            return profileData.levelsData[levelIndex].playersData;
        }
        set
        {
            profileData.levelsData[levelIndex].playersData = value;
        }
    }
    private static PawnMinionData[] levelMinions
    {
        get
        {
            return profileData.levelsData[levelIndex].minionsData;
        }
        set
        {
            profileData.levelsData[levelIndex].minionsData = value;
        }
    }
    private static ResourceData[] levelResources
    {
        get
        {
            return profileData.levelsData[levelIndex].resourcesData;
        }
        set
        {
            profileData.levelsData[levelIndex].resourcesData = value;
        }
    }
    private static BuildingData[] levelBuildings
    {
        get
        {
            return profileData.levelsData[levelIndex].buildingsData;
        }
        set
        {
            profileData.levelsData[levelIndex].buildingsData = value;
        }
    }
    private static ItemData[] levelItems
    {
        get
        {
            return profileData.levelsData[levelIndex].itemsData;
        }
        set
        {
            profileData.levelsData[levelIndex].itemsData = value;
        }
    }
    private static ResourcePackage[] levelPlayerResources
    {
        get
        {
            return profileData.levelsData[levelIndex].playerResourcesData;
        }
        set
        {
            profileData.levelsData[levelIndex].playerResourcesData = value;
        }
    }
    private static GameAchievement[] levelAchievements
    {
        get
        {
            return profileData.levelsData[levelIndex].achievementsInProgress;
        }
        set
        {
            profileData.levelsData[levelIndex].achievementsInProgress = value;
        }
    }
    private static GameAchievement[] unlockedGameAchievements
    {
        get
        {
            return profileData.unlockedGameAchievements;
        }
        set
        {
            profileData.unlockedGameAchievements = value;
        }
    }
    private static DifficultyType highestDifficultyWon
    {
        get
        {
            return profileData.levelsData[levelIndex].highestDifficultyWon;
        }
        set
        {
            profileData.levelsData[levelIndex].highestDifficultyWon = value;
        }
    }
    #endregion
    #region FileManagement
    /// <summary>
    /// Deletes every slot folder and clears every in-memory slot, raising onRemoveProfile once per
    /// slot.
    /// </summary>
    public static void RemoveAllProfiles()
    {
        for (int i = 0; i < ProfileCount; i++)
        {
            RemoveProfile(i);
        }
    }
    /// <summary>
    /// RemoveProfile runs first so the old folder and data are wiped. profileIndex must be switched
    /// to the new slot before SaveCurrentProfile, because saving writes the slot at profileIndex.
    /// </summary>
    public static void CreateProfile(int profileIndex)
    {
        RemoveProfile(profileIndex);
        Directory.CreateDirectory(GetProfileFolderPath(profileIndex));
        _profilesData[profileIndex] = new ProfileData();
        GameData.profileIndex = profileIndex;
        SaveCurrentProfile();
    }
    /// <summary>
    /// The recursive delete removes Save.dat, Save.json and any other file in the slot folder.
    /// </summary>
    public static void RemoveProfile(int profileIndex)
    {
        string folderPath = GetProfileFolderPath(profileIndex);
        if (Directory.Exists(folderPath))
        {
            Directory.Delete(folderPath, true);
        }
        _profilesData[profileIndex] = null;
        onRemoveProfile?.Invoke();
    }
    /// <summary>
    /// Slots whose file is missing or unreadable keep their previous in-memory value; in the
    /// editor, slot 0 is then filled if it is still empty.
    /// </summary>
    public static void ReadAllProfiles()
    {
        for (int profileIndex = 0; profileIndex < ProfileCount; profileIndex++)
        {
            ReadProfile(profileIndex);
        }
        CreateProfileForEditor();
    }
    private static void CreateProfileForEditor()
    {
        if (!Application.isEditor)
        {
            return;
        }
        if (_profilesData[0] != null)
        {
            return;
        }
        _profilesData[0] = new ProfileData();
        SaveCurrentProfile();
    }
    /// <summary>
    /// Only the binary file is read; Save.json is never loaded back. Any exception while opening or
    /// deserializing is swallowed, and the slot keeps its previous value because it is assigned
    /// only after Deserialize returns.
    /// </summary>
    public static void ReadProfile(int profileIndex)
    {
        string filePath = GetProfileFolderPath(profileIndex) + "/" + BinarySaveFile;
        if (!File.Exists(filePath))
        {
            return;
        }
        ProfileData profileData = new ProfileData();
        BinaryFormatter formatter = new BinaryFormatter();
        try
        {
            using (FileStream stream = new FileStream(filePath, FileMode.Open))
            {
                profileData = (ProfileData)formatter.Deserialize(stream);
            }
            _profilesData[profileIndex] = profileData;
        }
        catch
        {

        }
    }
    /// <summary>
    /// Does nothing when useSaveData is off, so in-memory changes then never reach disk.
    /// CreateDirectory is a no-op when the folder exists and recreates it if it was deleted.
    /// </summary>
    public static void SaveCurrentProfile()
    {
        if (!GameManager.gameSettings.useSaveData)
        {
            return;
        }
        Directory.CreateDirectory(GetProfileFolderPath(profileIndex));
        WriteBinarySaveFile();
        WriteJsonSaveFile();
    }
    /// <summary>
    /// Serializing into Save.dat.tmp and then moving it over Save.dat with overwrite means a
    /// failure during serialization leaves the previous Save.dat intact. Exceptions are logged and
    /// not rethrown, so callers cannot tell that a save failed.
    /// </summary>
    private static void WriteBinarySaveFile()
    {
        BinaryFormatter formatter = new BinaryFormatter();
        string filePath = GetProfileFolderPath(profileIndex) + "/" + BinarySaveFile;
        try
        {
            using (FileStream stream = new FileStream(filePath + ".tmp", FileMode.Create))
            {
                formatter.Serialize(stream, profileData);
            }
            File.Move(filePath + ".tmp", filePath, true);
        }
        catch (Exception exception)
        {
            Debug.LogException(exception);
        }
    }
    /// <summary>
    /// Editor-only, pretty-printed copy of the same profile for inspection; JsonUtility writes only
    /// fields Unity can serialize.
    /// </summary>
    private static void WriteJsonSaveFile()
    {
        if (!Application.isEditor)
        {
            return;
        }
        string json = JsonUtility.ToJson(profileData, true);
        File.WriteAllText(GetProfileFolderPath(profileIndex) + "/" + JsonSaveFile, json);
    }
    #endregion
    #region DataManagement
    /// <summary>
    /// Each saved upgrade entry is matched to its config in the given array and flagged available;
    /// configs not in the saved list are left as they are.
    /// </summary>
    public static void LoadAvailableUpgrades(BuildingConfig[] buildingConfigs)
    {
        availableUpgrades.ForEach(u =>
        {
            GameManager.GetBuildingConfig(buildingConfigs, u).available = true;
        });
    }
    /// <summary>
    /// Skips when autosave is off, the stored wave is zero, or the level is being restarted.
    /// Otherwise a stored waveIndex of 3 makes the level resume at wave 3.
    /// </summary>
    public static void LoadCurrentWaveIndex()
    {
        if (!GameManager.gameSettings.useAutosave)
        {
            return;
        }
        if (isInitialWave)
        {
            return;
        }
        if (isLevelRestart)
        {
            return;
        }
        LevelManager.currentWaveIndex = waveIndex;
    }
    /// <summary>
    /// Uses the same three guards as LoadCurrentWaveIndex. The player base is restored first;
    /// items, resources and buildings are then cleared or rebuilt from the snapshot; finally saved
    /// player resources are added to the inventory and achievement progress is restored.
    /// </summary>
    public static void LoadBasicAutosaveData()
    {
        if (!GameManager.gameSettings.useAutosave)
        {
            return;
        }
        if (isInitialWave)
        {
            return;
        }
        if (isLevelRestart)
        {
            return;
        }
        LoadLevelPlayerBase();
        LoadLevelItems(Item.all.ToArray());
        LoadLevelResources(IngameResource.all.ToArray());
        LoadLevelBuildings(LevelManager.GetTowersAndBuildingSites().ToArray());
        LoadBasicPlayerResources();
        LoadGameAchievementsInProgress();
    }
    /// <summary>
    /// Copies the running level into the current level record, then writes the profile through
    /// AddPlayTimeAndSaveProfile, so the snapshot and the play time are saved together.
    /// </summary>
    public static void PerformAutosave()
    {
        if (!GameManager.gameSettings.useAutosave)
        {
            return;
        }
        LevelConfig levelConfig = GameManager.currentLevelConfig;
        waveIndex = LevelManager.currentWaveIndex;
        levelName = levelConfig.sceneName;
        // A wave index past the last wave stores WaveNameEnd instead; with five waves, waveIndex 5
        // stores "End".
        waveName = waveIndex < levelConfig.enemyWaves.Length
            ? levelConfig.enemyWaves[waveIndex].waveName
            : WaveNameEnd;
        levelPlayers = PawnPlayerData.GetInitiatedPlayerData(PawnPlayer.all);
        levelPlayerBase = new PlayerBaseData(PlayerBase.instance);
        levelMinions = PawnMinionData.GetInitiatedMinionsData(PawnMinion.all).ToArray();
        levelPlayerResources = ResourcePackage.GetClonesOfResourcePackages(LevelManager.basicPlayerResources.ToArray());
        levelResources = ResourceData.GetInitiatedResourcesData(IngameResource.all).ToArray();
        levelBuildings = BuildingData.GetInitiatedBuildingsData(LevelManager.GetTowersAndBuildingSites()).ToArray();
        levelItems = LevelManager.itemsData.ToArray();
        AssignLevelAchievements();
        AddPlayTimeAndSaveProfile();
    }
    /// <summary>
    /// Adds the level timer to the profile total, saves, and only then resets the timer, so a later
    /// call does not count the same seconds twice.
    /// </summary>
    public static void AddPlayTimeAndSaveProfile()
    {
        playTime += LevelManager.playTime;
        SaveCurrentProfile();
        LevelManager.ResetPlayTime();
    }
    /// <summary>
    /// The upgrade list is rebuilt, not appended to, from every upgrade config flagged available in
    /// the multiplayer campaign or menu map config set. It therefore mirrors the in-memory flags at
    /// call time.
    /// </summary>
    public static void AddUpgradeAndSaveProfile(int artifactsToSubtract)
    {
        artifactsCount -= artifactsToSubtract;
        availableUpgrades = BuildingConfigData.GetInitiatedBuildingConfigsData(
            GameManager.GetUpgradeConfigs(GameManager.isMultiplayer
                ? MultiplayerCampaignUI.allBuildingConfigs
                : MenuMap.allBuildingConfigs).Where(b => b.available));
        SaveCurrentProfile();
    }
    /// <summary>
    /// Marks the level won and sets isMenuMap. The artifact count is replaced by the inventory
    /// count rather than added to it, and new achievements are merged before the single save at the
    /// end.
    /// </summary>
    public static void PerformEndLevelSave(List<GameAchievement> newAchievements)
    {
        isMenuMap = true;
        isLevelWon = true;
        // Compares enum values, so highestDifficultyWon can only rise; a lower difficulty never
        // replaces a higher one.
        if (difficulty > highestDifficultyWon)
        {
            highestDifficultyWon = difficulty;
        }
        artifactsCount = LevelManager.GetPlayerResource(ResourceType.Artifact).count;
        availableUpgrades = BuildingConfigData.GetInitiatedBuildingConfigsData(
            GameManager.GetUpgradeConfigs(LevelManager.allBuildingConfigs).Where(b => b.available));
        SetNewAchievements(newAchievements);
        AddPlayTimeAndSaveProfile();
    }
    private static void LoadLevelPlayerBase()
    {
        PlayerBase.instance.LoadPlayerBaseState(levelPlayerBase);
    }
    /// <summary>
    /// playerIndex is used as an array position. Returns false when no players were saved or the
    /// index is past the end.
    /// </summary>
    public static bool TryGetPlayerData(int playerIndex, out PawnPlayerData playerData)
    {
        playerData = levelPlayers != null && levelPlayers.Length > playerIndex
            ? levelPlayers[playerIndex]
            : null;
        return playerData != null;
    }
    /// <summary>
    /// Matches on the stored minionIndex rather than array position; a null minion array yields
    /// false.
    /// </summary>
    public static bool TryGetMinionData(int minionIndex, out PawnMinionData minionData)
    {
        minionData = levelMinions?.Find(m => m.minionIndex == minionIndex);
        return minionData != null;
    }
    /// <summary>
    /// Returns the first saved minion whose owner index equals playerIndex.
    /// </summary>
    public static bool TryGetMinionOfPlayer(int playerIndex, out PawnMinionData minionData)
    {
        minionData = levelMinions?.Find(m => m.playerIndex == playerIndex);
        return minionData != null;
    }
    /// <summary>
    /// Every existing building and site is destroyed before the saved ones are instantiated, so
    /// scene-placed buildings are not duplicated.
    /// </summary>
    private static void LoadLevelBuildings(Building[] buildings)
    {
        buildings.ForEach(b => b.DestroyBeforeLoad());
        levelBuildings.ForEach(b => LoadBuildingState(b));
    }
    /// <summary>
    /// Resources are matched to saved entries by the guid on their Serializator component. One with
    /// no saved entry is destroyed, so only resources present at the autosave remain.
    /// </summary>
    private static void LoadLevelResources(IngameResource[] resources)
    {
        foreach (IngameResource resource in resources)
        {
            ResourceData resourceData = levelResources.Find(r => r.guid == resource.GetComponent<Serializator>().guid);
            if (resourceData != null)
            {
                resource.LoadResourceStage(resourceData);
            }
            else
            {
                resource.DestroyResourceAfterLoad();
            }
        }
    }
    /// <summary>
    /// Existing items are destroyed first, and each saved item is spawned at its saved x and z with
    /// y 0. Projectile entries use the projectile prefab and are initialized with their effect
    /// time; others use their resource package.
    /// </summary>
    private static void LoadLevelItems(Item[] items)
    {
        items.ForEach(i => i.DestroyBeforeLoad());
        foreach (ItemData item in levelItems)
        {
            GameObject prefab = item.isProjectile
                ? GameManager.GetProjectilePrefab(item.projectileEffectType).itemPrefab
                : GameManager.GetItemPrefab(item.resourcePackage);
            Item loadedItem = MonoBehaviour.Instantiate(prefab, new Vector3(item.x, 0f, item.z), Quaternion.identity).GetComponent<Item>();
            if (item.isProjectile)
            {
                loadedItem.Initialize(item.projectileEffectTime);
            }
            else
            {
                loadedItem.Initialize(item.resourcePackage);
            }
        }
    }
    /// <summary>
    /// Building sites are initialized with 0, then their saved complexity is applied. Buildings
    /// start at full health and take the difference as damage: maxHealth 100 and saved health 60
    /// gives ModifyHealth(-40).
    /// </summary>
    private static void LoadBuildingState(BuildingData buildingData)
    {
        BuildingConfig buildingConfig = GameManager.GetBuildingConfig(LevelManager.allBuildingConfigs, buildingData.buildingType, buildingData.upgradeType);
        Vector3 position = new Vector3(buildingData.x, 0f, buildingData.z);
        if (buildingData.isBuildingSite)
        {
            BuildingSite buildingSite = MonoBehaviour.Instantiate(buildingConfig.buildingSitePrefab, position, Quaternion.identity).GetComponent<BuildingSite>();
            buildingSite.Initialize(buildingConfig, 0);
            buildingSite.ModifyComplexity(buildingData.complexity);
        }
        else
        {
            Building building = MonoBehaviour.Instantiate(buildingConfig.buildingPrefab, position, Quaternion.identity).GetComponent<Building>();
            building.Initialize();
            building.ModifyHealth(-(building.maxHealth - buildingData.health));
        }
    }
    public static void AssignMultiplayerSkins(SkinsData[] skinsDataArray)
    {
        _skinsDataArray = skinsDataArray;
    }
    /// <summary>
    /// In multiplayer skirmish the level record keeps whatever achievement progress it already
    /// held.
    /// </summary>
    public static void AssignLevelAchievements()
    {
        if (GameManager.isMultiplayerSkirmish)
        {
            return;
        }
        levelAchievements = GameAchievement.GetClonesOfAchievements(GameAchievementsManager.currentLevelAchievements);
    }
    public static SkinsData GetSkinsData(int playerIndex)
    {
        return _skinsDataArray.Find(s => s.playerIndex == playerIndex);
    }
    /// <summary>
    /// Adds the whole stored artifact count to the inventory as one package.
    /// </summary>
    public static void LoadArtifacts()
    {
        LevelManager.AddResourceToInventory(new ResourcePackage(ResourceType.Artifact, artifactsCount));
    }
    /// <summary>
    /// The enum value is used as an index, so difficultyLevels must be ordered like DifficultyType.
    /// </summary>
    public static DifficultyLevel GetDifficulty()
    {
        return GameManager.difficultyLevels[(int)difficulty];
    }
    public static int GetHighestDifficultyWonIndex(int levelIndex)
    {
        return (int)profileData.levelsData[levelIndex].highestDifficultyWon;
    }
    /// <summary>
    /// Stores the type of the chosen entry; GetDifficulty maps it back to the same index only when
    /// array order matches the enum.
    /// </summary>
    public static void SetDifficulty(int difficultyIndex)
    {
        difficulty = GameManager.difficultyLevels[difficultyIndex].difficultyType;
    }
    private static void LoadBasicPlayerResources()
    {
        LevelManager.AddResourceToInventory(levelPlayerResources);
    }
    private static void LoadGameAchievementsInProgress()
    {
        GameAchievementsManager.LoadAchievementsProgress(levelAchievements);
    }
    /// <summary>
    /// Object.Equals with null is a plain null check of the slot.
    /// </summary>
    public static bool IsProfileExists(int profileIndex)
    {
        return !Equals(_profilesData[profileIndex], null);
    }
    /// <summary>
    /// Checks slots 0 to 3 only; the multiplayer slots do not count.
    /// </summary>
    public static bool IsSinglePlayerProfileExists()
    {
        for (int i = 0; i < MultiplayerCampaignProfile; i++)
        {
            if (IsProfileExists(i))
            {
                return true;
            }
        }
        return false;
    }
    public static ProfileData GetProfileDataWithIndex(int profileIndex)
    {
        return _profilesData[profileIndex];
    }
    /// <summary>
    /// Slot 4 maps to MultiplayerCampaign and slot 5 to MultiplayerSkirmish. Other slots use a
    /// one-based name, so slot 0 lives in Profile1 under the persistent data path.
    /// </summary>
    private static string GetProfileFolderPath(int profileIndex)
    {
        string folderName = string.Empty;
        if (profileIndex == MultiplayerCampaignProfile)
        {
            folderName = MultiplayerCampaignProfileName;
        }
        else if (profileIndex == MultiplayerSkirmishProfile)
        {
            folderName = MultiplayerSkirmishProfileName;
        }
        else
        {
            folderName = DefaultProfileName + (profileIndex + 1);
        }
        return Application.persistentDataPath + "/" + folderName;
    }
    #endregion
    #region LevelManagement
    /// <summary>
    /// The constructor arguments are read from the old record before it is replaced. The won flag,
    /// best difficulty and name carry over, and everything else comes from the LevelData
    /// constructor.
    /// </summary>
    public static void ResetCurrentLevelData()
    {
        profileData.levelsData[levelIndex] = new LevelData(isLevelWon, highestDifficultyWon, levelName);
    }
    #endregion
    #region Achievements
    /// <summary>
    /// An achievement counts as new when it is unlocked in this level's progress and no unlocked
    /// entry shares its type, difficulty and level. Copies are returned, so later changes to the
    /// progress list do not alter them.
    /// </summary>
    public static List<GameAchievement> CollectNewAchievements()
    {
        List<GameAchievement> newAchievements = new List<GameAchievement>();
        foreach (GameAchievement achievement in levelAchievements)
        {
            if (unlockedGameAchievements.Any(a => IsSameAchievement(a, achievement)))
            {
                continue;
            }
            if (achievement.unlocked)
                newAchievements.Add(new GameAchievement(achievement));
        }
        return newAchievements;
    }
    /// <summary>
    /// New entries are placed before the existing ones; an empty list leaves the array untouched.
    /// </summary>
    private static void SetNewAchievements(List<GameAchievement> newAchievements)
    {
        if(newAchievements.Count > 0)
        unlockedGameAchievements = newAchievements.Concat(unlockedGameAchievements).ToArray();
    }
    /// <summary>
    /// The unlocked flag and all other fields are ignored when matching.
    /// </summary>
    private static bool IsSameAchievement(GameAchievement firstAchievement, GameAchievement secondAchievement)
    {
        return firstAchievement.type == secondAchievement.type 
            && firstAchievement.difficulty == secondAchievement.difficulty 
            && firstAchievement.levelIndex == secondAchievement.levelIndex;
    }
    /// <summary>
    /// With several matches, the highest difficulty is reported; with none, the result is false and
    /// difficultyType is Easy.
    /// </summary>
    public static bool IsAchievementUnlocked(GameAchievementType achievementType, int levelIndex, out DifficultyType difficultyType)
    {
        IEnumerable<GameAchievement> achievements = unlockedGameAchievements.Where(a => a.type == achievementType && a.levelIndex == levelIndex);
        bool result = achievements.Count() > 0;
        difficultyType = result
            ? achievements.OrderByDescending(a => a.difficulty).First().difficulty
            : DifficultyType.Easy;
        return result;
    }
    #endregion
}
