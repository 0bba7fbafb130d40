/*
 * Serializable player profile. The constructor sets new-game defaults: no play time or artifacts,
 * the menu map shown, -1 for no last level, Medium difficulty, and empty upgrade and achievement
 * arrays.
 */
using System;

[Serializable]
public class ProfileData
{
    public double playTime;

    public int artifactsCount;

    public bool isMenuMap;

    public int lastPlayedLevelIndex;

    public DifficultyType difficulty;

    public BuildingConfigData[] availableUpgrades;

    public GameAchievement[] unlockedGameAchievements;

    public LevelData[] levelsData;

    public ProfileData()
    {
        playTime = 0;
        artifactsCount = 0;
        isMenuMap = true;
        lastPlayedLevelIndex = -1;
        difficulty = DifficultyType.Medium;
        availableUpgrades = new BuildingConfigData[0];
        unlockedGameAchievements = new GameAchievement[0];
        // All 350 level slots are filled in advance, so no entry is null.
        levelsData = new LevelData[350];
        for (int i = 0; i < levelsData.Length; i++)
        {
            levelsData[i] = new LevelData(false, DifficultyType.Easy, string.Empty);
        }
    }
}
