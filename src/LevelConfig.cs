/*
 * Serializable level settings cloned from LevelConfigObject assets, sorted by levelIndex, whose
 * enemy waves can be replaced from CSV text. The clone copies array references, so
 * blockedBuildingConfigObjects and enemyWaves still point at the asset's arrays until
 * OverrideLevelConfig assigns new waves.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class LevelConfig
{
    public bool multiplayerConfig;
    public int levelIndex;
    public string translationKey;
    public string levelName;
    [TextArea]
    public string description;
    public string sceneName;
    public PopupGroupType endLevelPopup = PopupGroupType.StandardCompletedLevel;
    [Tooltip("Used to multiplayer level visualization!")]
    public Sprite multiplierLobbySprite;
    /// <summary>
    /// The 0 to 5 range is enforced by the inspector only, not by code.
    /// </summary>
    [Range(0, 5)]
    public int minionCount;
    [Tooltip("Add only default building configs (not updates)!")]
    public BuildingConfigObject[] blockedBuildingConfigObjects;
    public EnemyWave[] enemyWaves;
    public string csvFileName;

    /// <summary>
    /// Copies every field from the source config except the CSV name, which is passed in
    /// separately.
    /// </summary>
    public LevelConfig(LevelConfig levelConfig, string csvFileName)
    {
        multiplayerConfig = levelConfig.multiplayerConfig;
        levelIndex = levelConfig.levelIndex;
        translationKey = levelConfig.translationKey;
        levelName = levelConfig.levelName;
        description = levelConfig.description;
        sceneName = levelConfig.sceneName;
        endLevelPopup = levelConfig.endLevelPopup;
        multiplierLobbySprite = levelConfig.multiplierLobbySprite;
        minionCount = levelConfig.minionCount;
        blockedBuildingConfigObjects = levelConfig.blockedBuildingConfigObjects;
        enemyWaves = levelConfig.enemyWaves;

        this.csvFileName = csvFileName;
    }

    public void OverrideLevelConfig(string fileContent)
    {
        // Null or empty text leaves the current waves in place.
        if (string.IsNullOrEmpty(fileContent))
            return;

        // Splits on '\n' only, so any '\r' stays at the end of each line; RemoveHeader then drops
        // the header before the rest is parsed into waves.
        List<string> lines = fileContent
            .Split('\n')
                .RemoveHeader();

        enemyWaves = lines.GetWavesFromCSV("");
    }

    public static LevelConfig[] GetClonesOfLevelConfigs(LevelConfigObject[] levelConfigObjects)
    {
        LevelConfigObject levelConfigObject = null;
        string csvFileName = string.Empty;

        LevelConfig[] clonedLevelsConfigs = new LevelConfig[levelConfigObjects.Length];

        for (int i = 0; i < clonedLevelsConfigs.Length; i++)
        {
            levelConfigObject = levelConfigObjects[i];
            // An asset with no CSV file gets an empty name.
            csvFileName = levelConfigObject.csvFile ? levelConfigObject.csvFile.name : string.Empty;

            clonedLevelsConfigs[i] = new LevelConfig(levelConfigObject.levelConfig, csvFileName);
        }

        // LINQ OrderBy is stable, so configs that share a levelIndex keep their asset order.
        return clonedLevelsConfigs
                .OrderBy(l => l.levelIndex).ToArray();
    }
}
