/*
 * Runs one debuff on one entity, then cleans itself up. A caller sets the parameters and target,
 * registers the effect in the entity's activeEffects with AddEffect, and calls StartEffect, which
 * starts a coroutine or acts instantly depending on the type. Each path ends in
 * DeactivateAndRemoveEffect, which stops the coroutine, stops particle looping, schedules
 * destruction after ten seconds and unregisters the effect. DebuffParameters holds the tunable
 * values and provides copy constructors.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DebuffEffect : CustomMonoBehaviour
{
    public DebuffParameters debuffParameters { get; private set; }

    private EntityBase _entity;
    private Coroutine _effectCoroutine;

    /// <summary>
    /// Must run before StartEffect, since every effect path reads debuffParameters and most of them
    /// use _entity.
    /// </summary>
    public void SetEffectParameters(DebuffParameters debuffParameters, EntityBase entity)
    {
        this.debuffParameters = debuffParameters;
        _entity = entity;
    }

    public void AddEffect()
    {
        if (_entity)
        {
            _entity.activeEffects.Add(this);
        }
    }

    public void RemoveEffect()
    {
        if (_entity)
        {
            _entity.activeEffects.Remove(this);
        }
    }

    public void StartEffect()
    {
        this.KillCoroutine(ref _effectCoroutine);

        switch (debuffParameters.type)
        {
            case DebuffEffectType.Stun:
                _effectCoroutine = StartCoroutine(StunEntity());
                break;
            case DebuffEffectType.Freeze:
                _effectCoroutine = StartCoroutine(FreezeEntity());
                break;
            case DebuffEffectType.Burn:
            case DebuffEffectType.Poison:
                _effectCoroutine = StartCoroutine(DealDamageOverTime());
                break;
            case DebuffEffectType.Area:
                DealAreaDamage();
                break;
            // Any other type applies nothing and ends the effect immediately.
            default:
                DeactivateAndRemoveEffect();
                break;
        }
    }

    private IEnumerator DealDamageOverTime()
    {
        // One tick per remaining whole or partial second: a duration of 3.5 runs i through 3.5,
        // 2.5, 1.5 and 0.5, giving four ticks. A duration of zero or less deals no damage.
        for (float i = debuffParameters.effectDuration; i > 0; i--)
        {
            yield return new WaitForSeconds(1f);

            // Damage comes after each wait, so the first tick lands one second after the start.
            _entity.ReceiveDamage(debuffParameters.armorDamagePerSecond, debuffParameters.fleshDamagePerSecond, true, null, false);
        }

        DeactivateAndRemoveEffect();
    }

    private void DealAreaDamage()
    {
        // Hits every monster within explosionRange of this object's ground position, then ends in
        // the same frame.
        if (LevelManager.TryGetMonstersInRange(out List<PawnMonster> monstersInRange, groundPosition, debuffParameters.explosionRange, null))
        {
            monstersInRange.ForEach(m => m.ReceiveDamage(debuffParameters.areaArmorDamage, debuffParameters.areaFleshDamage, m.isFrozenMovement, null, true));
        }

        DeactivateAndRemoveEffect();
    }

    private IEnumerator StunEntity()
    {
        _entity.SetStunEffectActive(true);

        yield return new WaitForSeconds(debuffParameters.effectDuration);

        _entity.SetStunEffectActive(false);

        DeactivateAndRemoveEffect();
    }

    private IEnumerator FreezeEntity()
    {
        _entity.SetFreezeEffectFactor(debuffParameters.freezingFactor);

        yield return new WaitForSeconds(debuffParameters.effectDuration);

        _entity.SetFreezeEffectFactor(1f);

        DeactivateAndRemoveEffect();
    }

    public void DeactivateAndRemoveEffect()
    {
        DeactivateEffect();
        RemoveEffect();
    }

    public void DeactivateEffect()
    {
        // Destruction is delayed ten seconds so particle systems, now set not to loop, can finish
        // their current cycle.
        Destroy(gameObject, 10f);
        this.KillCoroutine(ref _effectCoroutine);
        StopParticleSystems();
    }

    public void StopParticleSystems()
    {
        ParticleSystem[] particleSystems = GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem particleSystem in particleSystems)
        {
            ParticleSystem.MainModule psMain = particleSystem.main;
            // MainModule is a struct view onto the system, so setting loop here takes effect
            // without assigning the value back.
            psMain.loop = false;
        }
    }
}

[System.Serializable]
public class DebuffParameters
{
    public DebuffEffectType type;
    [Range(0, 99)]
    [Tooltip("Most important = 99. Least important = 0. Default = 50.")]
    public int priority = 50;
    public int areaArmorDamage;
    public int areaFleshDamage;
    public int armorDamagePerSecond;
    public int fleshDamagePerSecond;
    public float explosionRange;
    [Range(0f, 1f)]
    public float freezingFactor;
    public float poisionPuddleLifeTime;
    public float poisionPuddleRange;
    public float effectDuration;
    public GameObject visualEffectPrefab;
    public DebuffEffect debuffEffect;

    /// <summary>
    /// Copies every field; visualEffectPrefab and debuffEffect are references, so the copy shares
    /// those objects.
    /// </summary>
    public DebuffParameters(DebuffParameters debuffParameters)
    {
        type = debuffParameters.type;
        priority = debuffParameters.priority;
        areaArmorDamage = debuffParameters.areaArmorDamage;
        areaFleshDamage = debuffParameters.areaFleshDamage;
        armorDamagePerSecond = debuffParameters.armorDamagePerSecond;
        fleshDamagePerSecond = debuffParameters.fleshDamagePerSecond;
        explosionRange = debuffParameters.explosionRange;
        freezingFactor = debuffParameters.freezingFactor;
        poisionPuddleLifeTime = debuffParameters.poisionPuddleLifeTime;
        poisionPuddleRange = debuffParameters.poisionPuddleRange;
        effectDuration = debuffParameters.effectDuration;
        visualEffectPrefab = debuffParameters.visualEffectPrefab;
        debuffEffect = debuffParameters.debuffEffect;
    }

    /// <summary>
    /// Makes the same field copy but takes effectDuration from the argument instead of the source.
    /// </summary>
    public DebuffParameters(DebuffParameters debuffParameters, float effectDuration)
    {
        type = debuffParameters.type;
        priority = debuffParameters.priority;
        areaArmorDamage = debuffParameters.areaArmorDamage;
        areaFleshDamage = debuffParameters.areaFleshDamage;
        armorDamagePerSecond = debuffParameters.armorDamagePerSecond;
        fleshDamagePerSecond = debuffParameters.fleshDamagePerSecond;
        explosionRange = debuffParameters.explosionRange;
        freezingFactor = debuffParameters.freezingFactor;
        poisionPuddleLifeTime = debuffParameters.poisionPuddleLifeTime;
        poisionPuddleRange = debuffParameters.poisionPuddleRange;
        visualEffectPrefab = debuffParameters.visualEffectPrefab;
        debuffEffect = debuffParameters.debuffEffect;
        this.effectDuration = effectDuration;
    }
}
