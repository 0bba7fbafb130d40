/*
 * Applies debuffs to entities or to bare world positions through one scene-wide instance that
 * every static member reads via _instance, so Awake must run before any static call.
 * ActivateOrRenewEffect is the entry point. It drops effects a monster stage is immune to. If the
 * entity has no active effect of that type, it builds a new DebuffEffect object through
 * InitializeNewEffect. Otherwise it restarts the existing object with the incoming parameters.
 * ActivatePlayerStun feeds that path with a stun whose length shrinks each time it lands.
 * SpawnPoisonPuddle places a puddle from the Poison entry of a parameter list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;


public class DebuffManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; if several managers wake, the last one is the one the static members use.
    /// </summary>
    private static DebuffManager _instance;
    
    [SerializeField] private GameObject _poisionPuddlePrefab;
    [SerializeField] private GameObject _detonationEffectPrefab;
    [SerializeField] private DebuffParameters _burningBuildingParameters;
    /// <summary>
    /// Stuns stop once an entity's remaining stun time falls below this value.
    /// </summary>
    [SerializeField] private float _minPlayerStunTime = 0.5f;
    /// <summary>
    /// Each stun multiplies the entity's stun time by this factor, so repeated stuns get shorter.
    /// </summary>
    [SerializeField, Range(0, 1)] private float _playerStunDecreaseFactor = 0.8f;

    public static GameObject poisionPuddlePrefab => _instance._poisionPuddlePrefab;
    public static GameObject detonationEffectPrefab => _instance._detonationEffectPrefab;
    public static DebuffParameters burningBuildingParameters => _instance._burningBuildingParameters;

    private void Awake()
    {
        _instance = this;
    }

    /// <summary>
    /// An infinite stun time is replaced by the effect duration, then each call stuns for the
    /// current time and shrinks it. With duration 2, factor 0.8 and minimum 0.5, stuns last 2, 1.6,
    /// 1.28, 1.02, 0.82, 0.66 and 0.52; the next value, 0.42, is refused.
    /// </summary>
    public static void ActivatePlayerStun(ProjectileType projectileType, EntityBase entity, DebuffParameters debuffsParameters)
    {
        if (entity.playerStunTime < _instance._minPlayerStunTime) { return; }
        if (float.IsInfinity(entity.playerStunTime))
        {
            entity.SetPlayerStunTime(debuffsParameters.effectDuration);
        }
        // The effect is built from a copy made with the entity's current stun time, so the shared
        // parameters are left as they were.
        var newDebuffsParameters = new DebuffParameters(debuffsParameters, entity.playerStunTime);
        ActivateOrRenewEffect(newDebuffsParameters, entity);
        entity.SetPlayerStunTime(entity.playerStunTime * _instance._playerStunDecreaseFactor);
    }

    public static void ActivateOrRenewEffect(IEnumerable<DebuffParameters> debuffsParameters, EntityBase entity = null,
        Vector3 position = default)
    {
        // A null list is ignored; each entry is applied in order with the same entity and
        // position.
        if (debuffsParameters == null) { return; }
        debuffsParameters.ForEach(d => ActivateOrRenewEffect(d, entity, position));
    }

    /// <summary>
    /// With no entity the active-effect lookup gets null and fails, so every call creates a new
    /// positional effect; with an entity, an active effect of the same type is renewed instead.
    /// </summary>
    public static void ActivateOrRenewEffect(DebuffParameters debuffParameters, EntityBase entity = null, Vector3 position = default)
    {
        if (debuffParameters == null) { return; }
        if (IsEffectImmunity(entity, debuffParameters)) { return; }
        
        if (!TryGetDebuffParameters(entity ? entity.activeEffects.Select(e => e.debuffParameters) : null, debuffParameters.type, out var activeEffectParameters))
        {
            _instance.InitializeNewEffect(debuffParameters, entity, position);
            return;
        }
        // A lower-priority effect never replaces an active one; equal or higher priority renews
        // it with its own parameters.
        if (debuffParameters.priority < activeEffectParameters.priority) { return; }
        // The incoming parameters take over the existing effect object, so the copy built next
        // points at it, and that object is restarted rather than duplicated.
        debuffParameters.debuffEffect = activeEffectParameters.debuffEffect;
        activeEffectParameters = new DebuffParameters(debuffParameters);
        // If the active effect's component no longer exists, nothing is restarted.
        if (activeEffectParameters.debuffEffect)
        {
            activeEffectParameters.debuffEffect.SetEffectParameters(activeEffectParameters, entity);
            activeEffectParameters.debuffEffect.StartEffect();
        }
    }

    /// <summary>
    /// Creates a fresh GameObject carrying the DebuffEffect, attaches it, hands it its parameters,
    /// adds visuals, then starts it.
    /// </summary>
    private void InitializeNewEffect(DebuffParameters debuffParameters, EntityBase entity, Vector3 position)
    {
        var debuffEffect = new GameObject("DebuffEffect").AddComponent<DebuffEffect>();
        debuffParameters.debuffEffect = debuffEffect;
        if (entity)
        {
            // Sits on the entity's effect holder if it has one, else on the entity itself, at zero
            // local offset.
            debuffEffect.transform.SetParent(entity.debuffEffectHolder ? entity.debuffEffectHolder : entity.transform);
            debuffEffect.transform.localPosition = Vector3.zero;
        }
        else
        {
            // Without an entity the effect stands alone in the world at the given position, which
            // is the origin when none was passed.
            debuffEffect.transform.SetParent(null);
            debuffEffect.transform.position = position;
        }
        // The effect keeps its own copy, whose debuffEffect is this effect: the caller's parameters
        // can be shared by several entities.
        debuffEffect.SetEffectParameters(new DebuffParameters(debuffParameters), entity);
        debuffEffect.AddEffect();
        if (debuffParameters.visualEffectPrefab)
        {
            // One visual is instantiated under each point and centred on it.
            var points = GetVisualEffectPoints(debuffEffect, entity?.debuffEffectHolder);
            foreach (var point in points)
            {
                var effect = Instantiate(debuffEffect.debuffParameters.visualEffectPrefab, point);
                effect.transform.localPosition = Vector3.zero;
            }
        }
        debuffEffect.StartEffect();
    }

    public static void RemoveAllActiveEffects(List<DebuffEffect> activeEffects)
    {
        // Deactivates each effect, then empties the caller's list.
        activeEffects.ForEach(e => e.DeactivateEffect());
        activeEffects.Clear();
    }

    public static bool IsEffectImmunity(EntityBase entity, DebuffParameters debuffParameters)
    {
        // Only PawnMonster entities can be immune. An immunity of the same type blocks any
        // incoming priority up to its own: an immunity of priority 2 blocks 0 to 2 but not 3.
        if (entity is PawnMonster monster && monster)
        {
            return monster.stage.debuffsImmunity.Any(i => i.type == debuffParameters.type && !(i.priority < debuffParameters.priority));
        }
        return false;
    }

    public static void SpawnPoisonPuddle(IEnumerable<DebuffParameters> debuffsParameters, Vector3 position)
    {
        // The puddle needs a Poison entry and a nav mesh point within 0.1 units of the position;
        // otherwise nothing spawns.
        if (!TryGetDebuffParameters(debuffsParameters, DebuffEffectType.Poison, out var debuffParameters)) { return; }
        if (!NavMesh.SamplePosition(position, out _, 0.1f, NavMesh.AllAreas)) { return; }
        var puddleObject = Instantiate(poisionPuddlePrefab, position, Quaternion.identity);
        var puddle = puddleObject.GetComponent<PoisonPuddle>();
        puddle.Initialize(debuffParameters);
    }
    
    public static bool IsEffectActive(IEnumerable<DebuffEffect> activeEffects, DebuffEffectType type)
    {
        // Returns at the first effect of the type; an empty list gives false.
        foreach (var effect in activeEffects)
        {
            if (effect.debuffParameters.type == type)
            {
                return true;
            }   
        }

        return false;
    }

    /// <summary>
    /// Picks the first entry whose type matches; a null list or no match gives false with a null
    /// result.
    /// </summary>
    public static bool TryGetDebuffParameters(IEnumerable<DebuffParameters> debuffsParameters, DebuffEffectType type, out DebuffParameters debuffParameters)
    {
        debuffParameters = null;
        if (debuffsParameters == null) { return false; }
        foreach (var effect in debuffsParameters)
        {
            if (effect.type != type) { continue; }
            debuffParameters = effect;
            break;
        }

        return debuffParameters != null;
    }


    /// <summary>
    /// Collects holder children whose tag parses, ignoring case, to the effect's type; a child
    /// tagged "poison" matches Poison.
    /// </summary>
    private List<Transform> GetVisualEffectPoints(DebuffEffect debuffEffect, Transform debuffEffectHolder)
    {
        var result = new List<Transform>();
        // A null holder ends the loop at once, so the fallback below is used.
        for (var i = 0; debuffEffectHolder && i < debuffEffectHolder.childCount; i++)
        {
            var child = debuffEffectHolder.GetChild(i);
            if (!Enum.TryParse(child.tag, true, out DebuffEffectType type)) { continue; }
            if (type != debuffEffect.debuffParameters.type) { continue; }
            result.Add(child);
        }

        // The list is never empty: with no matching child the visual goes on the effect's own
        // transform.
        if (result.Count == 0)
        {
            result.Add(debuffEffect.transform);
        }
        return result;
    }
}
