/// <summary>
/// A serializable save record for one level, holding wave progress, the player base, pawns,
/// resources, buildings, items, player resources and achievements in progress. The constructor
/// starts at wave 0, with empty arrays and a new base record, so no field starts out null.
/// </summary>
[System.Serializable]
public class LevelData
{
    public string levelName;
    public bool isLevelWon;
    public int waveIndex;
    public string waveName;
    public PlayerBaseData playerBaseData;
    public PawnPlayerData[] playersData;
    public PawnMinionData[] minionsData;
    public ResourceData[] resourcesData;
    public BuildingData[] buildingsData;
    public ItemData[] itemsData;
    public ResourcePackage[] playerResourcesData;
    public GameAchievement[] achievementsInProgress;
    public DifficultyType highestDifficultyWon;

    public LevelData(bool isLevelWon, DifficultyType highestDifficultyWon, string levelName)
    {
        this.levelName = levelName;
        this.isLevelWon = isLevelWon;
        this.highestDifficultyWon = highestDifficultyWon;

        // New records begin at the first wave with no wave name.
        waveIndex = 0;
        waveName = string.Empty;
        playerBaseData = new PlayerBaseData();
        playersData = new PawnPlayerData[0];
        minionsData = new PawnMinionData[0];
        resourcesData = new ResourceData[0];
        buildingsData = new BuildingData[0];
        itemsData = new ItemData[0];
        playerResourcesData = new ResourcePackage[0];
        achievementsInProgress = new GameAchievement[0];
    }
}
