using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI tile for one per-level achievement. It shows the finished or the unfinished look, and for a
/// finished achievement a badge of the difficulty it was earned on. The map menus fill it from the
/// profile, and the level-end popup from the achievements just earned.
/// </summary>
public class AchievementTile : MonoBehaviour
{
    [SerializeField] private GameAchievementType _achievementType;
    [SerializeField] private GameObject _finishedObject;
    [SerializeField] private GameObject _unfinishedObject;
    [SerializeField] private Image _difficultyImage;
    /// <summary>
    /// Indexed by the DifficultyType value: Easy, Medium, Hard.
    /// </summary>
    [SerializeField] private Sprite[] _difficultySprites;

    public GameAchievementType achievementType => _achievementType;

    /// <summary>
    /// Used by the level-end popup. The difficulty is shown only when isFinished is true.
    /// </summary>
    public void InitalizeOnLevelEnd(bool isFinished, DifficultyType difficulty)
    {
        SetStatus(isFinished, difficulty);
    }

    /// <summary>
    /// Shows whether the current profile has unlocked this achievement on the level, with the
    /// highest difficulty it was unlocked on.
    /// </summary>
    public void UpdateAchievementStatus(int levelIndex)
    {
        bool isUnlocked = GameData.IsAchievementUnlocked(_achievementType, levelIndex, out DifficultyType difficulty);
        SetStatus(isUnlocked, difficulty);
    }

    private void SetStatus(bool isFinished, DifficultyType difficulty)
    {
        _finishedObject.SetActive(isFinished);
        _unfinishedObject.SetActive(!isFinished);
        _difficultyImage.enabled = isFinished;
        _difficultyImage.overrideSprite = _difficultySprites[(int)difficulty];
    }
}
