/// <summary>
/// Tuning values for one difficulty type; the field comments give the direction each factor pushes.
/// </summary>
[System.Serializable]
public class DifficultyLevel
{
    public DifficultyType difficultyType;
    public float healthFactor;                  //increases enemy health
    public float waveBreakFactor;               //increases time between monster batches
    public float monsterSpawningFactor;         //decreases timer between monter spawning
}
