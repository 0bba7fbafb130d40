/*
 * Keeps three achievements for the current level and difficulty, built in Awake from
 * GameManager.currentLevelConfig and GameData.difficulty, which must already be available then.
 * Other code flips them by type with SetAchievementState. LoadAchievementsProgress copies saved
 * unlocked flags onto them. Both static calls do nothing while no instance exists.
 */
using System.Linq;
using UnityEngine;

public class GameAchievementsManager : MonoBehaviour
{
    private static GameAchievementsManager _instance;

    private GameAchievement[] _currentLevelAchievements;
    public static GameAchievement[] currentLevelAchievements => _instance._currentLevelAchievements;

    private void Awake()
    {
        _instance = this;
        InitalizeAchievementsInProgress();
    }

    private void InitalizeAchievementsInProgress()
    {
        var currentIndex = GameManager.currentLevelConfig.levelIndex;
        var difficulty = GameData.difficulty;
        _currentLevelAchievements = new[]
        {
            new GameAchievement(currentIndex, true, GameAchievementType.NoBaseDamage, difficulty),
            new GameAchievement(currentIndex, true, GameAchievementType.NoPlayerKnockout, difficulty),
            new GameAchievement(currentIndex, true, GameAchievementType.NoMinionKnockout, difficulty)
        };
    }

    public static void SetAchievementState(GameAchievementType type, bool unlocked)
    {
        if (!_instance) { return; }
        // The first achievement of that type is changed; types not in the current list are
        // ignored.
        var achievement = _instance._currentLevelAchievements.Where((a) => a.type == type).FirstOrDefault();
        if (achievement != null)
        {
            achievement.unlocked = unlocked;
        }
    }

    public static void LoadAchievementsProgress(GameAchievement[] gameAchievements)
    {
        if (!_instance) { return; }
        // Saved entries are matched by type. Entries with types not in the current list are
        // skipped, and current achievements with no saved entry keep their state.
        foreach (var gameAchievement in gameAchievements)
        {
            var achievement = _instance._currentLevelAchievements.Where((a) => a.type == gameAchievement.type).FirstOrDefault();
            if (achievement != null)
            {
                achievement.unlocked = gameAchievement.unlocked;
            }
        }
    }
}
