/*
 * An asset wrapping one LevelConfig plus an optional CSV file, checked on every inspector change
 * through OnValidate and from a "Validate" context menu entry. Each check names every wave after
 * its enemy prefab, then warns on silent waves that move the player base or on waves whose loot
 * stack counts add up to more than the enemy count. Only the context menu path logs a success
 * message.
 */
using UnityEngine;

[ExecuteInEditMode]
[CreateAssetMenu(fileName = "LevelConfig", menuName = "BrineTia/Level Config")]
public class LevelConfigObject : ScriptableObject
{
    public LevelConfig levelConfig;
    public Object csvFile;

    private void OnValidate()
    {
        ValidateWaves(false);
    }

    [ContextMenu("Validate")]
    public void ValidateWaves()
    {
        ValidateWaves(true);
    }

    /// <summary>
    /// result starts true and any failing check clears it through its ref parameter, so success is
    /// logged only when every wave passes.
    /// </summary>
    public void ValidateWaves(bool debugPositive)
    {
        bool result = true;

        foreach (EnemyWave enemyWave in levelConfig.enemyWaves)
        {
            SetEnemyWaveName(enemyWave);

            ValidatePlayerBaseSettings(enemyWave, ref result);
            ValidateResourcesSettings(enemyWave, ref result);
        }

        if (debugPositive && result)
            Debug.Log(name + " validated!");
    }

    private void SetEnemyWaveName(EnemyWave enemyWave)
    {
        // A wave with no enemy prefab gets an empty name.
        enemyWave.enemy.name = enemyWave.enemy.prefab ? enemyWave.enemy.prefab.name : string.Empty;
    }

    private void ValidatePlayerBaseSettings(EnemyWave enemyWave, ref bool result)
    {
        // Warns only when a wave is both silent and set to move the player base.
        if (!enemyWave.silent)
            return;

        if (!enemyWave.movePlayerBase)
            return;

        result = false;
        Debug.LogWarning("Incorrect player BASE settings for " + enemyWave.waveName + " wave in " + levelConfig.sceneName + "! File: " + name);
    }

    private void ValidateResourcesSettings(EnemyWave enemyWave, ref bool result)
    {
        int resourcesCount = 0;
        enemyWave.resourceLoots
            .ForEach(r => 
                resourcesCount += r.stackCount);

        // Loot stacks of 2 and 3 sum to 5, which warns when enemyCount is 4 and passes when it is
        // 5.
        if (resourcesCount <= enemyWave.enemyCount)
            return;

        result = false;
        Debug.LogWarning("Incorrect resources settings for " + enemyWave.waveName + " wave in " + levelConfig.sceneName + "! File: " + name);
    }
}
