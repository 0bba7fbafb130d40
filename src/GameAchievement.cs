/*
 * Serializable record of one achievement for a level and difficulty. A copy constructor and an
 * array cloner produce separate instances, so editing the clones never changes the originals.
 */
using System;

[Serializable]
public class GameAchievement
{
    public int levelIndex;
    public bool unlocked;
    public GameAchievementType type;
    public DifficultyType difficulty;

    public GameAchievement(int levelIndex, bool unlocked, GameAchievementType type, DifficultyType difficulty)
    {
        this.levelIndex = levelIndex;
        this.unlocked = unlocked;
        this.type = type;
        this.difficulty = difficulty;
    }

    public GameAchievement(GameAchievement gameAchievement)
    {
        levelIndex = gameAchievement.levelIndex;
        unlocked = gameAchievement.unlocked;
        type = gameAchievement.type;
        difficulty = gameAchievement.difficulty;
    }

    public static GameAchievement[] GetClonesOfAchievements(GameAchievement[] gameAchievementsArray)
    {
        // The result has the same length and order as the input, with a new object for each
        // element.
        var cloneArray = new GameAchievement[gameAchievementsArray.Length];
        
        for (int i = 0; i < cloneArray.Length; i++)
        {
            cloneArray[i] = new GameAchievement(gameAchievementsArray[i]);
        }

        return cloneArray;
    }
}
