/*
 * Spawns loot objects at world positions. Before a level, it decides which enemies of a wave carry
 * resource or projectile loot by writing indexes into the EnemyWave. Static methods reach instance
 * code through _instance, set in Awake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LootManager : MonoBehaviour
{
    static LootManager _instance;

    void Awake() => _instance = this;

    /// <summary>
    /// Drop a resource item on the map.
    /// </summary>
    public static void SpawnResourceLoot(GameObject resourceLootPrefab, Vector3 spawnPosition, int lootMultiplier = 1)
    {
        // A null prefab means no resource loot, so nothing spawns.
        if (!resourceLootPrefab)
        {
            return;
        }

        Item resourceItem = Instantiate(resourceLootPrefab, spawnPosition, Quaternion.identity).GetComponent<Item>();
        
        if(resourceItem.resourcePackage != null)
        {
            // Scales only the spawned package; for example, count 3 with multiplier 2 gives 6.
            resourceItem.resourcePackage.count *= lootMultiplier;
        }
    }

    /// <summary>
    /// Drop a projectile item on the map.
    /// </summary>
    public static void SpawnProjectileLoot(DebuffEffectType projectileLoot, Vector3 spawnPosition)
    {
        // Unspecified means the drop carries no projectile loot.
        if (projectileLoot == DebuffEffectType.Unspecified)
        {
            return;
        }

        Instantiate(GameManager.GetProjectilePrefab(projectileLoot).itemPrefab, spawnPosition, Quaternion.identity);
    }

    /// <summary>
    /// Spawns the monster drop.
    /// </summary>
    public static void SpawnDrop(PawnMonster monster)
    {
        GameObject drop = monster.stage.drop;
        if (drop)
        {
            Instantiate(drop, monster.groundPosition, Quaternion.identity);
        }
    }

    /// <summary>
    /// Prepeare projectile loot index before the level started.
    /// </summary>
    public static void PrepareProjectileLoot(EnemyWave enemyWave)
    {
        if (!enemyWave.isProjectileLoot)
        {
            return;
        }
        
        // Integer Random.Range excludes its upper bound, giving an index from 0 to enemyCount
        // minus 1.
        enemyWave.projectileLootIndex = Random.Range(0, enemyWave.enemyCount);
    }

    /// <summary>
    /// Prepeare resource loots before the level started.
    /// </summary>
    public static IEnumerator PrepareResourceLootsAsync(EnemyWave enemyWave)
    {
        if (enemyWave.resourceLoots.Length == 0)
        {
            yield break;
        }

        List<int> indexList = _instance.GetEnemyIndexes(enemyWave.enemyCount);
        List<EnemyResource> enemyResourceList = new List<EnemyResource>();

        foreach(ResourceLoot resourceLoot in enemyWave.resourceLoots)
        {
            // Each stack goes to a different random enemy index. For example, enemyCount 3 with
            // two loots of 2 stacks gives three distinct indexes; the fourth stack then falls back
            // to 0 because the list is empty.
            for (int i = 0; i < resourceLoot.stackCount; i++)
            {
                int index = indexList.Count > 0 ? indexList[Random.Range(0, indexList.Count)] : 0;
                // Removing the drawn index keeps it from being assigned again; removing 0 from an
                // empty list does nothing.
                indexList.Remove(index);
                enemyResourceList.Add(new EnemyResource(index, GameManager.GetItemPrefab(resourceLoot.type)));
            }
        }

        enemyWave.enemyResources = enemyResourceList;

        yield return new WaitForEndOfFrame();
    }

    List<int> GetEnemyIndexes(int enemyCount)
    {
        List<int> returnValue = new List<int>();

        for (int i = 0; i < enemyCount; i++)
        {
            returnValue.Add(i);
        }

        return returnValue;
    }
}
