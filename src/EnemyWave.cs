/*
 * Serializable wave description edited in the inspector: timing, enemy count and type, path and
 * base indices, and rewards. Enemy resolves its prefab by name from a list of monster objects.
 * EnemyResource pairs an enemy index with a resource prefab.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class EnemyWave
{
    /// <summary>
    /// Any loot type except Unspecified counts as projectile loot.
    /// </summary>
    public bool isProjectileLoot => projectileLoot != DebuffEffectType.Unspecified;

    [Header("Main Settings")]
    public string waveName;
    public bool silent;
    public float waitTime;
    public bool movePlayerBase;

    [Header("Enemies")]
    public float timeBetweenSpawns;
    public int enemyCount;
    public bool boss;
    public Enemy enemy;

    [Header("Rewards")]
    public DebuffEffectType projectileLoot;

    [Header("Path Settings")]
    public int pathIndex = -1;
    public int baseIndex = -1;
    public ResourceLoot[] resourceLoots = new ResourceLoot[0];
    [HideInInspector]
    public int projectileLootIndex = -1;

    [HideInInspector]
    public List<EnemyResource> enemyResources = new List<EnemyResource>();
}

[System.Serializable]
public class Enemy
{
    [HideInInspector]
    public string name;
    public GameObject prefab;

    public Enemy(string name, List<MonsterObject> monsterObjects)
    {
        this.name = name;
        // Picks the first monster whose prefab name equals the given name exactly. If none
        // matches, prefab stays null and only a warning is logged.
        var monsterObject = monsterObjects.Find(m => m.monsterPrefab.name == name);
        if (monsterObject)
        {
            prefab = monsterObject.monsterPrefab;
        }
        else
        {
            Debug.LogWarning($"Prefab {name} not found!");
        }
    }
}

public class EnemyResource
{
    public int enemyIndex;
    public GameObject resourcePrefab;

    public EnemyResource(int enemyIndex, GameObject resourcePrefab)
    {
        this.enemyIndex = enemyIndex;
        this.resourcePrefab = resourcePrefab;
    }
}
