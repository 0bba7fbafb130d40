/*
 * Serializable per-stage monster settings that default to a melee stage ending on health, plus
 * debuff immunity entries that each carry a priority from 0 to 99.
 */
using UnityEngine;

[System.Serializable]
public class MonsterStage
{
    public MonsterStageType type;
    public ConditionType condition;
    [Tooltip("Absolute value. Equal or lower will set condition as met, and advance to the next stage.")]
    public int conditionValue;
    public float alertedDistance;
    public float reachedDistance;
    public float attackRange;
    public float terrainSpeed;
    public int damage;
    [Tooltip("Ornaments, visual effects that appear when monster change state (most often in bosses).")]
    public GameObject drop;
    public DebuffImmunity[] debuffsImmunity;

    /// <summary>
    /// Defaults applied whenever a stage is built through this constructor: melee, health condition
    /// at 0, alert at 12, reach at 2, range 3, speed 3, damage 10.
    /// </summary>
    public MonsterStage()
    {
        type = MonsterStageType.Melee;
        condition = ConditionType.Health;
        conditionValue = 0;
        alertedDistance = 12;
        reachedDistance = 2;
        attackRange = 3;
        terrainSpeed = 3;
        damage = 10;
    }

    /// <summary>
    /// True only for the Ranged stage type.
    /// </summary>
    public bool isRanged { get => type.Equals(MonsterStageType.Ranged); }
}

[System.Serializable]
public class DebuffImmunity
{
    public DebuffEffectType type;
    [Tooltip("Most important = 99. Least important = 0. Default = 50.")]
    [Range(0, 99)]
    public int priority = 50;
}
