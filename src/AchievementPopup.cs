using UnityEngine;

public class AchievementPopup : Popup
{
    private AchievementTile[] _achievementTiles;

    protected override void VirtualAwake()
    {
        base.VirtualAwake();

        _achievementTiles = GetComponentsInChildren<AchievementTile>();
    }

    public override void Initialize(int index, PopupGroup popupGroup, GameObject[] prefabs)
    {
        base.Initialize(index, popupGroup, prefabs);

        // Every tile is filled in. A type found in newAchievements shows as finished with its
        // difficulty. Any other shows as unfinished, with Medium passed as the difficulty.
        foreach (var tile in _achievementTiles)
        {
            var newAchievement = LevelManager.newAchievements.Find(a => a.type == tile.achievementType);

            var isFinished = newAchievement != null;

            tile.InitalizeOnLevelEnd(isFinished, isFinished ? newAchievement.difficulty : DifficultyType.Medium);
        }
    }
}
