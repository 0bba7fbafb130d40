/*
 * A ScriptableObject asset, created from the asset menu, that holds global tuning values read by
 * other code at run time. scenePaths turns the assigned scene assets into project-relative paths.
 * isTemporaryLevelConfig lets a level config set in memory take effect only while debugMode is on.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "GameSettings", menuName = "BrineTia/Game Settings", order = 0)]
public class GameSettings : ScriptableObject 
{
    #region GameSettings
    [Header("General")]
    public string version;
    public Translatrone.Language startLanguage;
    public bool
        useSaveData,
        useAutosave,
        debugMode,
        entityUIDebug;
    public int bossLootMultipier;
    public LevelConfigObject fallbackLevelConfigObject;
    public DifficultyLevel[] difficultyLevels;
    public Object[] buildScenes;
    /// <summary>
    /// Builds a new array on each access and assumes every scene sits directly in Assets/Scenes; a
    /// scene asset named Forest gives "Assets/Scenes/Forest.unity".
    /// </summary>
    public string[] scenePaths
    {
        get
        {
            string[] scenePaths = new string[buildScenes.Length];
            for (int i = 0; i < buildScenes.Length; i++)
            {
                scenePaths[i] = "Assets/Scenes/" + buildScenes[i].name + ".unity";
            }
            return scenePaths;
        }
    }
    #endregion
    #region DEBUG
    public bool isTemporaryLevelConfig
    {
        get
        {
            return debugMode
                && temporaryLevelConfig != null
                && !string.IsNullOrEmpty(temporaryLevelConfig.sceneName);
        }
    }
    /// <summary>
    /// An auto-property, so Unity does not serialize it into the asset; it holds a value only for
    /// the current session.
    /// </summary>
    public LevelConfig temporaryLevelConfig { get; set; }
    #endregion
    #region Minions
    [Header("Minions")]
    [Tooltip("Force minion to build if is busy")]
    public bool freeMinionToBuild;
    #endregion
    #region Towers
    [Header("Towers")]
    [Range(1f, 5f)]
    public float towerTargetSwitchTime = 2.5f;
    public int towerTargetSwitchAtFrame = 5;
    public float distanceToRetreat = 8f;
    public float gatherFieldRange = 10f;
    public float maxDistanceFromBaseToKeepGather = 100f;
    #endregion
}
