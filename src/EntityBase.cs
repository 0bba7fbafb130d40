/*
 * Shared base for in-game entities: Awake derives entityType from the runtime class name and
 * caches components, then Initialize sets armor and health (scaled by difficulty for some types)
 * and fills the bars through EntityUI. Damage enters through ReceiveDamage, which scales it by
 * dynamic difficulty and lets armor absorb first. ModifyArmor reports the overflow, a proportional
 * share reaches ModifyHealth, and DestroyEntity runs when health hits zero. Subclasses extend the
 * virtual Unity callbacks and tick the DecisionLoop coroutine, which calls TryReachDestination
 * then VirtualDecisionLoop. Building shadows skip both component caching and Initialize; monster
 * bases skip the caching and all of Initialize after the minimap icon.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using static Extensions;
public abstract class EntityBase : CustomMonoBehaviour
{
    /// <summary>
    /// Written to each renderer material's _Highlight property by SetEntityHighlightActive; both
    /// colours have zero alpha.
    /// </summary>
    private readonly Color UnhighlightedColor = new Color(0f, 0f, 0f, 0f);
    private readonly Color HighlightedColor = new Color(0.7f, 0.7f, 0.7f, 0f);
    
    /// <summary>
    /// Static groupings of MonsterStageType values: air stages, land stages, and all four together.
    /// </summary>
    public static readonly MonsterStageType[] AirMonsterStages = new MonsterStageType[]
    {
        MonsterStageType.Flying
    };
    
    public static readonly MonsterStageType[] LandMonsterStages = new MonsterStageType[]
    {
        MonsterStageType.Melee,
        MonsterStageType.Berserker,
        MonsterStageType.Ranged
    };
    
    public static readonly MonsterStageType[] AllMonsterStages = new MonsterStageType[]
    {
        MonsterStageType.Melee,
        MonsterStageType.Berserker,
        MonsterStageType.Ranged,
        MonsterStageType.Flying
    };

    /// <summary>
    /// Range limits only the inspector slider; values assigned from code are not clamped.
    /// </summary>
    [Range(2, 15)] 
    public float movementSpeed = 2f;

    [Range(0, 100)] 
    public int resourcePriority = 50;

    /// <summary>
    /// Multiplies the pawn aim angle in GetRemapedAimRigRotation, so its sign mirrors the rig.
    /// </summary>
    public int defaultDirection;
    public int maxArmor;
    public int maxHealth;
    public int armorDamage;
    public int fleshDamage;
    /// <summary>
    /// Damage returned to an attacker by DealThornDamage; 0 disables thorns.
    /// </summary>
    public int thornDamage;

    public float maxAttackRange;
    public float minAttackRange;
    public float attackCooldown;
    
    public bool drawGizmos;
    public bool hasInteractionPoints;

    public string displayName;
    public string translationKey;

    [Tooltip("Point for determining the target position of the projectile.")] 
    public Transform targetPoint;
    
    [Tooltip("Spawn point for projectiles.")]
    public Transform firePoint;
    
    [Tooltip("Mobile element with rig for ranged entities.")] 
    public Transform aimRig;
    
    /// <summary>
    /// The range GetRemapedAimRigRotation maps the 0 to 180 degree attack angle into.
    /// </summary>
    [Tooltip("Rotation range for mobile joints. Insert value from 0 to 180 (degrees)!")]
    public Range aimRigRange;
    public GameObject projectilePrefab;

    public ResourcePackage resourcePackage;
    public InteractAnimationType interactAnimation;
    public DebuffParameters[] debuffsParameters;

    public List<Transform> interactionPoints;
    public AudioClip[] damageAudioClips;

    public Transform debuffEffectHolder;
    public float projectileEffectTime;
    public DebuffEffectType projectileEffectType;
    public AchievementType achievementType;
    
    /// <summary>
    /// aimRigRotationY is the z angle UpdateRigRotation eases toward, aimRigOffset the rest angle
    /// captured in Initialize, and aimRigVelocity the SmoothDampAngle velocity that must persist
    /// between calls.
    /// </summary>
    protected float aimRigRotationY;
    protected float aimRigOffset;
    protected float aimRigVelocity;
    protected float frozenSpeedFactor = 1f;
    protected float functionalityTimer;

    protected bool isMoving;
    protected Coroutine decisionCoroutine;
    protected Coroutine eraseCoroutine;

    protected Animator animator;
    protected AudioSource[] audioSources;
    protected BoxCollider interactionCollider;
    protected SpriteRenderer[] entityRenderers;

    /// <summary>
    /// Filled by ApplyVelocityDependencies from the position change since its previous call.
    /// </summary>
    protected Vector3 velocity;
    protected Vector3 lastFramePosition;

    /// <summary>
    /// Speed in units per second above which the Move animator flag turns on.
    /// </summary>
    protected const float VelocityForMoveAnimation = 0.6f;
    protected const float InteractionPointRadius = 0.5f;
    
    protected const string AnimatorAttack = "Attack";
    protected const string AnimatorMove = "Move";
    protected const string AnimatorInteract = "Interact";
    protected const string AnimatorCelebrating = "Celebrating";
    protected const string AnimatorStunned = "Stunned";
    
    private const string AnimatorDamage = "Damage";
    private const string AnimatorDeath = "Death";

    private const string HighlightColorName = "_Highlight";

    /// <summary>
    /// Set once in Awake from the runtime class name; see InitializeEntityType.
    /// </summary>
    public EntityType entityType { get; private set; }
    public int armor { get; protected set; }
    public int health { get; protected set; }
    
    /// <summary>
    /// Infinity until a subclass sets it, e.g. through SetPlayerStunTime.
    /// </summary>
    public float playerStunTime { get; protected set; } = Mathf.Infinity;
    public bool isFrozenMovement { get; protected set; }
    public bool isDestroyed { get; protected set; }
    public bool isLocked { get; set; }
    /// <summary>
    /// Exact equality holds because ModifyArmor and ModifyHealth clamp into 0 to the maximum.
    /// </summary>
    public bool isArmorFull => armor == maxArmor;
    public bool isHealthFull => health == maxHealth;
    public EntityUI entityUI { get; protected set; }
    public GameObject minimapImage { get; private set; }
    
    public NavMeshAgent navMeshAgent { get; protected set; }
    public NavMeshObstacle navMeshObstacle { get; protected set; }
    public List<DebuffEffect> activeEffects { get; protected set; }
    
    /// <summary>
    /// The first AudioSource cached from children in Awake; indexing throws if none was found.
    /// </summary>
    public AudioSource audioSource => audioSources[0];
    public Vector3 hitPosition => targetPoint.position;

    /// <summary>
    /// isSimpleResourceItem dereferences resourcePackage, so items evaluated with it need one
    /// assigned.
    /// </summary>
    public bool isProjectile => isItem && projectileEffectType != DebuffEffectType.Unspecified;
    public bool isItem => entityType == EntityType.Item;
    public bool isSimpleResourceItem => isItem && !isProjectile && !resourcePackage.isArtifact;
    public bool isPickupResource => isResource && interactAnimation == InteractAnimationType.PickUp;
    public bool isResource => entityType == EntityType.IngameResource;
    public bool isBuildingShadow => entityType == EntityType.BuildingShadow;

    /// <summary>
    /// An override that skips the base call loses component caching, the UI scale fix or ground
    /// snapping respectively.
    /// </summary>
    protected virtual void Awake()
    {
        OnAwake();
    }

    protected virtual void Start()
    {
        FixUIScale();
    }

    protected virtual void Update()
    {
    }

    protected virtual void LateUpdate()
    {
        // LateUpdate runs after every Update of the frame, so a position set in Update is replaced
        // by the ground snap.
        PutEntityOnGround();
    }

    protected virtual void FixedUpdate()
    {
    }

    protected virtual void OnEnable()
    {
    }

    protected virtual void OnDisable()
    {
    }

    protected virtual void OnDestroy()
    {
    }

    protected virtual void OnDrawGizmos()
    {
        DrawGizmos();
    }

    private void OnAwake()
    {
        // Must run first: the shadow and monster-base checks below read entityType.
        InitializeEntityType();

        // Building shadows and monster bases return before caching, so their animator, entityUI,
        // activeEffects and other cached references stay null.
        if (isBuildingShadow)
        {
            return;
        }
        
        if (entityType.IsBuilding())
        {
            // The cast yields null when the class does not derive from Building, which the check
            // treats as not a monster base.
            var building = this as Building;

            if (building && building.isMonsterBase)
            {
                return;
            }
        }
        
        animator = GetComponent<Animator>();
        navMeshAgent = GetComponent<NavMeshAgent>();
        navMeshObstacle = GetComponent<NavMeshObstacle>();
        entityUI = GetComponentInChildren<EntityUI>();
        audioSources = GetComponentsInChildren<AudioSource>();
        interactionCollider = GetComponentInChildren<BoxCollider>();
        // The true argument includes inactive renderers, so highlighting and fading reach hidden
        // sprites too.
        entityRenderers = GetComponentsInChildren<SpriteRenderer>(true);
        activeEffects = new List<DebuffEffect>();
    }
    
    private void DrawGizmos()
    {
        if (!drawGizmos || isBuildingShadow)
        {
            return;
        }

        Gizmos.color = Color.green;

        interactionPoints.ForEach(p => Gizmos.DrawWireSphere(p.position, InteractionPointRadius));

        if (isItem)
        {
            return;
        }

        var building = this as Building;
        
        if (building && building.isMonsterBase)
        {
            return;
        }
        
        // Gizmos can draw in the editor before Awake cached the obstacle, so it is looked up here,
        // searching children as well.
        if (!navMeshObstacle)
        {
            navMeshObstacle = GetComponentInChildren<NavMeshObstacle>();
        }

        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(navMeshObstacle.center + transform.position, navMeshObstacle.size);
    }

    private void InitializeEntityType()
    {
        // ToString gives the namespace-qualified name, which after the remap below must equal an
        // EntityType member name or Enum.Parse throws an ArgumentException.
        var entityTypeName = GetType().ToString();

        switch (entityTypeName)
        {
            // These three classes share the single Building entity type.
            case "Tower":
            case "PlayerBase":
            case "BuildingSite":
                entityTypeName = "Building";
                break;
        }
        
        entityType = (EntityType) Enum.Parse(typeof(EntityType), entityTypeName);
    }
    
    private void FixUIScale()
    {
        if (!entityUI)
        {
            return;
        }

        // Only resources and items get the flip correction.
        if (!entityType.IsResource() && !entityType.IsItem())
        {
            return;
        }

        // A negative x scale mirrors the entity; negating the child canvas's own x scale cancels
        // that, so the UI is not drawn mirrored.
        if (transform.localScale.x < 0)
        {
            var canvasScale = entityUI.transform.localScale;
            entityUI.transform.localScale = new Vector3(-canvasScale.x, canvasScale.y, canvasScale.z);
        }
    }
    
    public virtual void Initialize()
    {
        if (isBuildingShadow)
        {
            return;
        }

        // Fetched before the monster-base return, so monster bases get a minimap icon but keep
        // their inspector armor and health.
        minimapImage = Minimap.GetMinimapIcon(this);

        var building = this as Building;
        
        if (building && building.isMonsterBase)
        {
            return;
        }
        
        // Overwrites maxArmor and maxHealth with scaled values, so a second Initialize would scale
        // the already scaled maxima again.
        SetDifficultyDependencies();

        if (aimRig)
        {
            // Captures the rest angle that ResetAimRigRotation and UpdateRigRotation(true) return
            // to.
            aimRigOffset = aimRig.transform.localEulerAngles.z;
        }
    }

    private void SetDifficultyDependencies()
    {
        // Default buildings and the player base are divided by the factor while monsters and
        // bosses are multiplied. With maxHealth 100 and factor 1.5, a monster gets 150 and a
        // default building Round(66.67) = 67. Other entity types keep their inspector values.
        var healthFactor = GameData.GetDifficulty().healthFactor;
        var armor = maxArmor;
        var health = maxHealth;
        
        switch (entityType)
        {
            case EntityType.Building:
                var building = this as Building;

                if (building.isDefault || building.isPlayerBase)
                {
                    armor = Mathf.RoundToInt(maxArmor / healthFactor);
                    health = Mathf.RoundToInt(maxHealth / healthFactor);
                }
                
                break;

            case EntityType.PawnMonster:
            case EntityType.PawnBoss:
                // Bosses always start with no armor, whatever maxArmor holds.
                armor = entityType.Equals(EntityType.PawnMonster) 
                    ? Mathf.RoundToInt(maxArmor * healthFactor) : 0;
                
                health = Mathf.RoundToInt(maxHealth * healthFactor);

                // Stage thresholds scale by the same factor as health, staying proportional to it.
                InitializeMonsterStageConditions(healthFactor);
                break;
        }

        // Writes the new maxima and adds the values to current armor and health, which fill to the
        // maxima when starting from zero; a health value of 0 destroys the entity at once.
        InitializeCondition(ConditionType.Armor, armor);
        InitializeCondition(ConditionType.Health, health);
    }

    private void InitializeMonsterStageConditions(float difficultyFactor)
    {
        var monster = this as PawnMonster;

        foreach (var stage in monster.stages)
        {
            var conditionValue = stage.conditionValue;

            // Zero thresholds stay zero; others are rounded after scaling, e.g. 40 with factor 1.5
            // becomes 60.
            if (conditionValue == 0)
            {
                continue;
            }

            stage.conditionValue = Mathf.RoundToInt(conditionValue * difficultyFactor);
        }
    }

    private void InitializeCondition(ConditionType conditionType, int value)
    {
        switch (conditionType)
        {
            case ConditionType.Armor:
                maxArmor = value;
                // ModifyArmor and ModifyHealth also refresh the bars, so entityUI must exist here.
                ModifyArmor(value);
                break;
            case ConditionType.Health:
                maxHealth = value;
                ModifyHealth(value);
                break;
        }            
    }
    
    protected IEnumerator DecisionLoop(float intervalTime = 0f)
    {
        while (true)
        {
            // An interval of 0 ticks every frame; otherwise each wait is jittered by ±10%, e.g. 2
            // s gives 1.8 to 2.2 s, so entities started together fall out of step.
            yield return intervalTime == 0f 
                ? null : new WaitForSeconds(intervalTime * UnityEngine.Random.Range(0.9f, 1.1f));

            // Movement is attempted before the subclass decision on each tick.
            TryReachDestination();

            VirtualDecisionLoop();
        }
    }

    /// <summary>
    /// Hooks with empty defaults; subclasses override the ones they use.
    /// </summary>
    protected virtual void TryReachDestination() { }
    protected virtual void VirtualDecisionLoop() { }
    public virtual bool TryCompleteInteraction(int efficiency) { return false; }
    public virtual void SetStunEffectActive(bool active) { }
    public virtual void SetFreezeEffectFactor(float value) { }
    public virtual void SetPlayerStunTime(float value) { }
    
    protected void UpdateRigRotation(bool resetRig = false)
    {
        if (!aimRig)
        {
            return;
        }

        // Eases over roughly 0.1 s, carrying aimRigVelocity between calls, so it must run every
        // frame to progress; resetRig eases back to the rest angle rather than snapping.
        var nextAngle = Mathf.SmoothDampAngle(aimRig.localEulerAngles.z, 
            resetRig ? aimRigOffset : aimRigRotationY, ref aimRigVelocity, 0.1f);

        // A NaN result is replaced by 0 degrees, keeping the rotation valid.
        aimRig.localRotation = Quaternion.Euler(0f, 0f, float.IsNaN(nextAngle) ? 0f : nextAngle);
    }

    protected void ResetAimRigRotation()
    {
        if (!aimRig)
        {
            return;
        }

        // Setting the target too stops a later UpdateRigRotation from easing back to the old aim.
        aimRigRotationY = aimRigOffset;
        aimRig.localRotation = Quaternion.Euler(0f, 0f, aimRigOffset);
    }

    protected int GetDirectionToTarget(Vector3 normalizeDirection)
    {
        // An x of exactly 0 counts as 1.
        return normalizeDirection.x < 0f ? -1 : 1;
    }

    protected float GetRemapedAimRigRotation(Vector3 attackDirection)
    {
        // Entity types not handled below return 0.
        var remappedAngle = 0f;
        
        switch (entityType)
        {
            case EntityType.PawnPlayer:
            case EntityType.PawnMonster:
                
                // Atan2(x, z) is the signed angle from +z, -180 to 180 degrees. Pawns take its
                // absolute value, so (1,0,1) and (-1,0,1) both give 45, and the sign then comes
                // from defaultDirection.
                remappedAngle = Mathf.Abs(Mathf.Atan2(attackDirection.x, attackDirection.z) * Mathf.Rad2Deg);
                remappedAngle = -defaultDirection * remappedAngle.Remap(new Range(0, 180), aimRigRange);
                
                break;
            
            case EntityType.Building:
                
                // Buildings keep the sign: the negative half maps into the mirrored range
                // -to..-from, the positive half into aimRigRange; (1,0,1) gives -45 and uses the
                // mirrored range.
                remappedAngle = -Mathf.Atan2(attackDirection.x, attackDirection.z) * Mathf.Rad2Deg;
                
                if (remappedAngle < 0)
                {
                    remappedAngle = 
                        remappedAngle.Remap(new Range(-180, 0), new Range(-aimRigRange.to, -aimRigRange.from));
                }
                else
                {
                    remappedAngle = remappedAngle.Remap(new Range(0, 180), aimRigRange);
                }
                
                break;
        }
        
        return remappedAngle;
    }

    public virtual void DestroyEntity()
    {
        // Flagged first so ReceiveDamage ignores hits during and after teardown.
        isDestroyed = true;
        SetInteractionColliderActive(false);
        DebuffManager.RemoveAllActiveEffects(activeEffects);

        // Emptying the list leaves GetClosestInteractionPoint nothing to choose from afterwards.
        interactionPoints.ForEach(p => Destroy(p.gameObject));
        interactionPoints.Clear();
        
        Destroy(minimapImage);
    }

    protected virtual void ApplyVelocityDependencies()
    {
        // Measures movement since the previous call, so it must run once per frame to give units
        // per second.
        velocity = (transform.position - lastFramePosition) / Time.deltaTime;
        lastFramePosition = transform.position;

        var isMovingNextState = velocity.magnitude > VelocityForMoveAnimation;
                
        // The animator bool is written only when the state changes.
        if (isMoving != isMovingNextState)
        {
            isMoving = isMovingNextState;
            animator.SetBool(AnimatorMove, isMovingNextState);
        }
    }
    
    private void PutEntityOnGround()
    {
        // Only entities with a NavMeshAgent are snapped to groundPosition.
        if (navMeshAgent)
        {
            transform.position = groundPosition;
        }
    }

    protected void SetInteractionColliderActive(bool active)
    {
        if (interactionCollider)
        {
            interactionCollider.enabled = active;
        }
    }

    protected void DisableNavMeshObstacle()
    {
        if (navMeshObstacle)
        {
            navMeshObstacle.enabled = false;
        }
    }
    
    /// <summary>
    /// Shorthand applying the same amount to armor and flesh.
    /// </summary>
    public virtual void ReceiveDamage(int damage, bool notDamageAnimation = true, EntityBase selfDamageEntity = null, 
        bool playDamageAudio = true)
    {
        ReceiveDamage(damage, damage, notDamageAnimation, selfDamageEntity, playDamageAudio);
    }

    /// <summary>
    /// notDamageAnimation defaults to true, so the Damage animation plays only when callers pass
    /// false; selfDamageEntity is the attacker that takes thorn damage back.
    /// </summary>
    public virtual void ReceiveDamage(int armorDamage, int fleshDamage, bool notDamageAnimation = true,
        EntityBase selfDamageEntity = null, bool playDamageAudio = true)
    {
        if (isDestroyed)
        {
            return;
        }

        // Monsters and towers take damage scaled by dynamic difficulty; other entities take it
        // unscaled.
        if (this is PawnMonster)
        {
            armorDamage = Mathf.RoundToInt(armorDamage * DynamicDifficulty.EnemyDamageFactor);
            fleshDamage = Mathf.RoundToInt(fleshDamage * DynamicDifficulty.EnemyDamageFactor);
        }
        else if (this is Tower)
        {
            armorDamage = Mathf.RoundToInt(armorDamage * DynamicDifficulty.TowerDamageFactor);
            fleshDamage = Mathf.RoundToInt(fleshDamage * DynamicDifficulty.TowerDamageFactor);
        }
        
        // leftoverArmorDamage is how far armor would have fallen below zero.
        ModifyArmor(-armorDamage, out var leftoverArmorDamage);

        // Health loses the share of fleshDamage matching the share of armorDamage that armor could
        // not absorb. Armor 10, armorDamage 30, fleshDamage 20: armor ends at 0, leftover 20,
        // multiplier 20/30, health loses Round(13.33) = 13. If armor absorbs it all or armorDamage
        // is 0, health is untouched.
        var leftoverDamageMultiplier = leftoverArmorDamage > 0 ? (float) leftoverArmorDamage / armorDamage : 0;
        var leftoverFleshDamage = Mathf.RoundToInt(fleshDamage * leftoverDamageMultiplier);
        
        ModifyHealth(-leftoverFleshDamage);

        // ModifyHealth may have destroyed the entity; then the animator is reset before the Death
        // trigger and Damage is not set.
        if (isDestroyed)
        {
            animator.ResetAnimator();
            animator.SetTrigger(AnimatorDeath);
        }
        else if (!notDamageAnimation)
        {
            animator.SetTrigger(AnimatorDamage);
        }
        
        // Thorns hit the attacker even when this hit was fatal.
        DealThornDamage(selfDamageEntity);

        if (playDamageAudio)
        {
            AudioManager.PlayAudioClip(damageAudioClips, false, 1f, groundPosition);
        }
    }
    
    private void DealThornDamage(EntityBase selfDamageEntity)
    {
        if (!selfDamageEntity)
        {
            return;
        }

        if (thornDamage == 0)
        {
            return;
        }
        
        // Passing no attacker stops thorn damage from bouncing between two thorned entities;
        // thornDamage hits both the attacker's armor and flesh.
        selfDamageEntity.ReceiveDamage(thornDamage, true, null);
        GameManager.SpawnThornsEffect(selfDamageEntity.groundPosition);
    }

    public void ModifyArmor(int amount)
    {
        ModifyArmor(amount, out _);
    }

    public virtual void ModifyArmor(int amount, out int leftoverArmorDamage)
    {
        armor += amount;
        // Armor 5 with amount -8 gives -3, so leftover is 3 and armor clamps to 0; healing past
        // maxArmor is clamped with no leftover.
        leftoverArmorDamage = armor < 0 ? Mathf.Abs(armor) : 0;
        armor = Mathf.Clamp(armor, 0, maxArmor);

        // Refreshes both bars with the Armor and Health colours from the UI's colour table.
        entityUI.SetArmorAndHealthBarsFill(BarColor.Armor, BarColor.Health);
    }

    public virtual void ModifyHealth(int amount)
    {
        health += amount;
        health = Mathf.Clamp(health, 0, maxHealth);

        if(health <= 0)
        {
            // Runs before the bar refresh so EntityUI sees isDestroyed and hides both bars.
            DestroyEntity();
        }

        entityUI.SetArmorAndHealthBarsFill(BarColor.Armor, BarColor.Health);
    }

    public void SetEntityHighlightActive(bool active)
    {
        foreach (var entityRenderer in entityRenderers)
        {
            // Reading material gives each renderer its own material instance, so only this entity
            // is tinted.
            entityRenderer.material.SetColor(HighlightColorName, 
                active ? HighlightedColor : UnhighlightedColor);
        }
    }

    public virtual void SetNoMinionIndicatorActive(bool active)
    {
        
    }

    public Transform GetClosestInteractionPoint(Vector3 startPosition, 
        ref Vector2Int directionToInteractable, bool lockPoint = false)
    {
        var closestPoint = GetClosestInteractionPoint(startPosition, lockPoint);

        // (-1,-1) when the point lies right of the entity, (1,-1) otherwise, including when the
        // entity's own transform is returned.
        directionToInteractable = closestPoint.position.x > transform.position.x 
            ? new Vector2Int(-1, -1) : new Vector2Int(1, -1);

        return closestPoint;
    }

    public Transform GetClosestInteractionPoint(Vector3 startPosition, bool lockPoint = false)
    {
        Transform closestPoint = null;
        var shortestDistance = Mathf.Infinity;
        var distance = Mathf.Infinity;
        
        // Entities without interaction points are approached at their own position.
        if (!hasInteractionPoints)
        {
            return transform;
        }
        
        foreach (var point in interactionPoints)
        {
            // When locking, points deactivated by an earlier lock are skipped.
            if (lockPoint && !point.gameObject.activeSelf)
            {
                continue;
            }
            
            // Squared distances compare correctly without a square root.
            distance = Vector3.SqrMagnitude(startPosition - point.position);
            
            // The cheap distance test runs before the NavMesh sample; equal distances pass, so
            // among ties the later point wins.
            if (distance > shortestDistance)
            {
                continue;
            }
            
            if (!IsInteractionPointValid(point))
            {
                continue;
            }
            
            shortestDistance = distance;
            closestPoint = point;
        }

        if (closestPoint)
        {
            // Deactivating the chosen point makes later locking callers pick another one.
            if (lockPoint)
            {
                closestPoint.gameObject.SetActive(false);
            }
        }
        else
        {
            // Fallback: a random valid point from the whole list, inactive ones included and
            // without locking, or the entity's own transform when none is valid.
            var validPoints = interactionPoints.FindAll((p) => IsInteractionPointValid(p));

            closestPoint = validPoints.Count > 0 ? validPoints.RandomElement() : transform;
        }

        return closestPoint;
    }

    protected bool IsInteractionPointValid(Transform interactionPoint)
    {
        // Valid when the NavMesh has a position within 0.1 units of the point on any area.
        return NavMesh.SamplePosition(interactionPoint.position, out var hit, 
            0.1f, NavMesh.AllAreas);
    }

    protected IEnumerator EraseEntity(float waitTime = 10f, float eraseTime = 2f)
    {
        yield return new WaitForSeconds(waitTime);

        // Alpha drops by deltaTime/eraseTime each frame, reaching 0 after about eraseTime seconds;
        // at 60 fps with eraseTime 2 each step is about 0.0083.
        for (var alpha = 1f; alpha > 0f; alpha -= Time.deltaTime / eraseTime)
        {
            foreach (var entityRenderer in entityRenderers)
            {
                var color = entityRenderer.color;
                color.a = alpha;
                entityRenderer.color = color;
            }

            yield return null;
        }

        eraseCoroutine = null;
        Destroy(gameObject);
    }

    public void DestroyBeforeLoad()
    {
        // Destroys the GameObject directly, skipping DestroyEntity's cleanup of effects,
        // interaction points and minimap icon.
        Destroy(gameObject);
    }
}
