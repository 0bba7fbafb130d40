/*
 * Base class for towers, bases and building sites, built on EntityBase; monster bases join a
 * static list while enabled. Initialize looks up the config and any upgrade config only for
 * default buildings, then starts the decision loop. That loop starts a burn effect when health
 * falls below burningRatio and clears effects when health recovers. Repairs arrive through
 * TryCompleteInteraction. The hit that destroys the building drops the base config's resource cost
 * onto a grid of points inside the build-detection collider. DestroyEntity stops the loop, starts
 * erasing the entity and frees the working minions.
 */
using System.Collections.Generic;
using UnityEngine.AI;
using UnityEngine;
using System;

public class Building : EntityBase
{
    public bool destroyedByPlayer { get; set; }

    /// <summary>
    /// Holds minion indices, which BuildingSite matches against PawnMinion.all to tell whether work
    /// is going on.
    /// </summary>
    public List<int> workingMinions { get; protected set; } = new List<int>();

    [Range(0, 0.75f)]  public float burningRatio = 0.5f;

    /// <summary>
    /// Raised when a repair reaches full health and when the building is destroyed, both points at
    /// which there is nothing left to work on here.
    /// </summary>
    public event Action onWorkingMinionsFree;
    
    public BuildingType buildingType;
    public BuildingUpgradeType upgradeType;
    public AttackCapabilities attackCapabilities;
    public BuildingConfig buildingConfig { get; protected set; }
    public BuildingConfig upgradeConfig { get; private set; }
    public MonsterStageType[] targetableMonsterStages {get; private set;}
    public static List<Building> monsterBases {get; private set;} = new List<Building>();

    public int monsterBaseIndex;
    public bool isPlayerBase => buildingType == BuildingType.PlayerBase;
    public bool isMonsterBase => buildingType == BuildingType.MonsterBase; 
    public bool isBuildingSite => buildingType == BuildingType.BuildingSite;
    public bool isDefault => !isPlayerBase && !isMonsterBase && ! isBuildingSite;
    /// <summary>
    /// The cast to float avoids integer division. For example, 40 of 100 health gives 0.4, which is
    /// below the default 0.5, so the building is treated as heavily damaged.
    /// </summary>
    bool isHeavilyDamaged => (float)health / maxHealth < burningRatio;
    public int workingMinionsLimit;

    const int ResourcePackageSize = 5;
    const float DropSpread = 0.5f;

    protected override void Awake()
    {
        base.Awake();

        targetableMonsterStages = GetTargetableMonsterStages();
        
        // The random speed between 0.9 and 1.1 keeps identical buildings from animating in
        // lockstep.
        if(animator)
            animator.speed = UnityEngine.Random.Range(0.9f, 1.1f);
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Membership in monsterBases is keyed on the tag, not on buildingType.
        if(CompareTag("MonsterBase"))
            monsterBases.Add(this);
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        if(CompareTag("MonsterBase"))
            monsterBases.Remove(this);
    }

    public override void Initialize()
    {
        base.Initialize();

        // Player bases, monster bases and building sites return here, so this method gives them no
        // config lookup and no decision loop.
        if(! isDefault) return;

        var allBuildingConfigs = LevelManager.allBuildingConfigs;

        buildingConfig = GameManager.GetBuildingConfig(allBuildingConfigs, buildingType, upgradeType);

        // upgradeConfig stays null when no upgrade is possible.
        if(buildingConfig.isPossibleUpgrade)
            upgradeConfig = GameManager.GetBuildingConfig(allBuildingConfigs, buildingType, buildingConfig.possibleUpgradeType);

        decisionCoroutine = StartCoroutine(DecisionLoop());
    }

    protected override void VirtualDecisionLoop()
    {
        base.VirtualDecisionLoop();

        bool isBurning = DebuffManager.IsEffectActive(activeEffects, DebuffEffectType.Burn);

        // The burn is started once and not renewed while it is active. The return skips the
        // removal check in the same pass.
        if(isHeavilyDamaged && !isBurning)
        {
            DebuffManager.ActivateOrRenewEffect(DebuffManager.burningBuildingParameters, this, Vector3.zero);
            return;
        }

        if(! isHeavilyDamaged && isBurning)
        {
            // This removes every active effect, not only the burn.
            DebuffManager.RemoveAllActiveEffects(activeEffects);
        }
    }

    public override bool TryCompleteInteraction(int efficiency)
    {
        bool isInteractionEnded = false;

        // Each efficiency point restores 10 health, so efficiency 3 adds 30. The interaction ends
        // only when health equals maxHealth.
        ModifyHealth(efficiency * 10);
            
        if(health == maxHealth)
        {
            isInteractionEnded = true;
            onWorkingMinionsFree?.Invoke();
        }

        // The sound and particles play on every repair step, including the final one.
        AudioManager.PlayRepairTowerClip(groundPosition);
        GameManager.SpawnBuildingParticles(groundPosition);

        return isInteractionEnded;
    }

    public override void ReceiveDamage(int armorDamage, int fleshDamage, bool notDamageAnim = true, EntityBase selfDamageEntity = null, bool playDamageAudio = true)
    {
        // Only the hit that destroys the building drops its resources: later hits are ignored, as the
        // base ignores them, and the player base never drops any.
        if(isDestroyed)
            return;

        base.ReceiveDamage(armorDamage, fleshDamage, notDamageAnim, selfDamageEntity, playDamageAudio);

        if(! isDestroyed || isPlayerBase)
            return;
        
        // Drops use the config with the Unspecified upgrade type, so an upgraded building yields
        // the resource cost of its base version.
        SpawnResourcesOnDestroy(GameManager.GetBuildingConfig(LevelManager.allBuildingConfigs, buildingConfig.buildingType, BuildingUpgradeType.Unspecified));
    }

    public override void DestroyEntity()
    {
        base.DestroyEntity();

        // Stopping the decision loop means no more burn checks run on a destroyed building.
        this.KillCoroutine(ref decisionCoroutine);

        eraseCoroutine = StartCoroutine(EraseEntity());

        DisableNavMeshObstacle();

        onWorkingMinionsFree?.Invoke();

        // Player and monster bases play no destruction clip.
        if(isDefault || isBuildingSite)
            AudioManager.PlayAudioClip(buildingConfig.destructionClips, false, 1, groundPosition);
    }

    /// <summary>
    /// When destroyedByPlayer is set, each package drops whole as a single item. Otherwise it is
    /// split into items of five plus one remainder item, so a count of 12 gives two items of 5 and
    /// one of 2. Every item takes its own drop point.
    /// </summary>
    private void SpawnResourcesOnDestroy(BuildingConfig config)
    {
        GameObject itemPrefab = null;
        var dropPoints = GetDropPoints();

        foreach(ResourcePackage resourcePackage in config.resourceCost)
        {
            if(destroyedByPlayer)
            {
                itemPrefab = GameManager.GetItemPrefab(resourcePackage);

                SpawnSingleResource(dropPoints, itemPrefab, resourcePackage.type, resourcePackage.count);

                continue;
            }

            int countPackages = resourcePackage.count / ResourcePackageSize;
            int remainingCount = resourcePackage.count % ResourcePackageSize;

            itemPrefab = GameManager.GetItemPrefab(resourcePackage.type, ResourcePackageSize);

            for(int i = 0; i < countPackages; i++)
            {
                SpawnSingleResource(dropPoints, itemPrefab, resourcePackage.type, ResourcePackageSize);
            }

            if(remainingCount == 0) continue;

            itemPrefab = GameManager.GetItemPrefab(resourcePackage.type, remainingCount);

            SpawnSingleResource(dropPoints, itemPrefab, resourcePackage.type, remainingCount);
        }
    }

    private void SpawnSingleResource(List<Vector3> dropPoints, GameObject itemPrefab, ResourceType resourceType, int resourceCount)
    {
        // Removing the used point keeps two items from landing on the same spot.
        var dropPoint = dropPoints.RandomElement();
        var instance = Instantiate(itemPrefab, dropPoint, Quaternion.identity);
        instance.GetComponent<Item>().Initialize(new ResourcePackage(resourceType, resourceCount));
        dropPoints.Remove(dropPoint);
    }

    private List<Vector3> GetDropPoints()
    {
        // Only the box collider on the BuildDetection layer defines the drop area. Its size is
        // used as is, centred on groundPosition, and the first point is half a spread in from the
        // corner.
        int buildDetectionLayer = LayerMask.NameToLayer("BuildDetection");
        var boxCollider = GetComponentsInChildren<BoxCollider>().Find(c => c.gameObject.layer == buildDetectionLayer);
        var dropFirstPosition = new Vector3(groundPosition.x - boxCollider.size.x / 2 + DropSpread, 0, groundPosition.z - boxCollider.size.z / 2 + DropSpread);
        var dropPoints = new List<Vector3>();

        // Each axis gets ceil(size / 0.5) points at 0.5 spacing, all at y 0. A 2 by 3 box gives 4
        // by 6, or 24, points, and the last row lands exactly on the box edge.
        for (int x = 0; x < Mathf.CeilToInt(boxCollider.size.x / DropSpread); x++)
        {
            for (int z = 0; z < Mathf.CeilToInt(boxCollider.size.z / DropSpread); z++)
            {
                dropPoints.Add(
                    new Vector3(dropFirstPosition.x + x * DropSpread,
                                0,
                                dropFirstPosition.z + z * DropSpread)
                );
            }
        }

        return dropPoints;
    }

    protected MonsterStageType[] GetTargetableMonsterStages()
    {
        switch(attackCapabilities)
        {
            case AttackCapabilities.Air :        return AirMonsterStages;
            case AttackCapabilities.Land:        return LandMonsterStages;
            case AttackCapabilities.LandAndAir:  return AllMonsterStages;
        }

        // None or any other capability gives an empty array, so no monster stage can be targeted.
        return new MonsterStageType[0];
    }
}
