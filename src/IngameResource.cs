/*
 * A harvestable world resource that lists itself in a static registry while enabled, loses health
 * on each completed interaction, and steps through harvest stages until the last stage destroys
 * it. TryCompleteInteraction removes health through ModifyHealth. When health reaches zero, Gather
 * either refills health for the next stage or, on the final stage, calls DestroyEntity, and
 * animator parameters follow each step. In the editor, OnEnable adds a temporary trigger box and
 * Start tests every interaction point against nearby colliders. Saved progress is restored through
 * LoadResourceStage or DestroyResourceAfterLoad.
 */
using UnityEngine;
using System.Collections.Generic;

public class IngameResource : EntityBase
{
    public int stagesCount;
    public bool ignoreNavMeshObstacle;
    public bool hasWalkbyAnimation;
    public AudioClip[] harvestClips;
    public GameObject gatherParticlesPrefab;
    public ResourceIconType editorIcon;
    /// <summary>
    /// Static registry shared by every instance: added to in OnEnable, removed from in OnDisable
    /// and again in DestroyEntity. List.Remove on an entry that is already gone just returns false.
    /// </summary>
    public static List<IngameResource> all { get; private set; } = new List<IngameResource>();
    /// <summary>
    /// Counts completed harvest stages from 0 up to stagesCount; reaching stagesCount means the
    /// resource is used up.
    /// </summary>
    public int stageIndex { get; private set; }
    private GameObject _validationColliderObject;
    private const string AnimatorWalkby = "Walkby";
    private const string AnimatorHarvest = "Harvest";
    private const string AnimatorStage = "Stage";
    private const string AnimatorLastStage = "LastStage";
    private const string AnimatorLoaded = "Loaded";
    private const string ValidationCollider = "ValidationCollider";


    protected override void Awake()
    {
        base.Awake();
        
        // Each resource gets its own animator speed between 0.9 and 1.1, so identical resources
        // placed together drift out of step.
        animator.speed = Random.Range(0.9f, 1.1f);

        if (ignoreNavMeshObstacle) DisableNavMeshObstacle();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Only enabled resources are in the registry; disabling one takes it out until it is
        // enabled again.
        all.Add(this);

        AddValidationCollider();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        all.Remove(this);
    }

    protected override void Start()
    {
        base.Start();

        ValidateInteractionPoints();
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();

        // The icon file name is the enum value's name plus ".png", and Gizmos.DrawIcon resolves
        // that name from the project's Gizmos folder.
        string iconName = editorIcon.ToString() + ".png";

        Gizmos.DrawIcon(transform.position, iconName, false);
    }

    public override void DestroyEntity()
    {
        base.DestroyEntity();

        // Removes the resource from the registry at destruction time, before any OnDisable runs.
        all.Remove(this);

        isLocked = true;

        // Called here whatever ignoreNavMeshObstacle holds; that flag only gates the call made in
        // Awake.
        DisableNavMeshObstacle();
        
        entityUI.HideMinionPortrait();
    }
        
    private void OnTriggerEnter(Collider otherCollider)
    {
        // Any trigger entry fires the walk-by animation; the entering collider is not inspected.
        if (hasWalkbyAnimation)
            animator.SetTrigger(AnimatorWalkby);
    }

    /// <summary>
    /// Editor-only trigger box copying the obstacle bounds, added on the first enable only; Start
    /// destroys it again once validation is done.
    /// </summary>
    private void AddValidationCollider() // Validation box is added to resource to easily find it in the editor
    {
        if (!Application.isEditor)
            return;

        if (!navMeshObstacle) return;
        if (!hasInteractionPoints) return;
        // ReferenceEquals bypasses Unity's overloaded null check, which treats a destroyed
        // GameObject as null. Once Start destroys the box, the stored reference stays non-null and
        // no new box is built.
        if (!ReferenceEquals(_validationColliderObject, null)) return;

        _validationColliderObject = new GameObject(ValidationCollider);

        _validationColliderObject.transform.
            SetParent(transform);
        // Zeroing the local position puts the child at the resource's origin, so the obstacle's
        // center and size copied below line up with the obstacle.
        _validationColliderObject.transform.localPosition = Vector3.zero;

        BoxCollider validationCollider = _validationColliderObject.AddComponent<BoxCollider>();

        validationCollider
            .isTrigger = true;
        
        validationCollider.center = navMeshObstacle.center;
        validationCollider.size = navMeshObstacle.size;
    }

    private void ValidateInteractionPoints()
    {
        if (!Application.isEditor)
            return;

        // Stops at the first invalid point, so the warning and rename happen at most once per
        // resource.
        foreach (Transform ip in interactionPoints)
        {
            if (IsInteractionPointInvalid(ip))
            {
                Debug.LogWarning("No correct interaction points for " + name + "!");

                gameObject.name = "!ERROR!"; // Mark resource with wrong interaction point

                // Moving the flagged object to the scene root makes it easy to spot in the
                // hierarchy.
                transform
                    .SetParent(null);
                
                break;
            }
        }
        Destroy(_validationColliderObject);
    }

    private bool IsInteractionPointInvalid(Transform interactionPoint)
    {
        // Projects the point onto the ground plane, so the 0.5-unit sphere is tested at y = 0
        // whatever the point's height; a point at (3, 2, 5) is tested at (3, 0, 5).
        Vector3 interactionPointSphereCenter = new Vector3(interactionPoint.position.x, 0, interactionPoint.position.z);

        Collider[] 
            hitColliders = 
            Physics
            .OverlapSphere(
                interactionPointSphereCenter,
                    0.5f);

        // A single hit on another resource or on a GroundPatch-layer collider makes the point
        // invalid; a collider whose object carries this same resource is skipped.
        foreach (Collider hitCollider in hitColliders)
        {
            // if ip collides with another resource
            // it is invalid
            if (hitCollider.TryGetComponent(out IngameResource ingameResource) && ingameResource != this)
                return true;

            // NameToLayer returns -1 when no layer is named GroundPatch, and then this test never
            // matches.
            if (hitCollider.gameObject.layer == LayerMask.NameToLayer("GroundPatch"))
            // if ip is inside a ground patch
            // it is invalid
            {
                return true;
            }
        }

        return false;
    }
    
    public override bool TryCompleteInteraction(int efficiency)
    {
        // Returns true only when this interaction brought health to zero; the harvest sound and
        // particles play either way.
        bool destroyed = false;

        AudioManager.PlayAudioClip(harvestClips, false, 1, groundPosition);

        ModifyHealth(-efficiency);

        if (isDestroyed)
        {
            // Captured before Gather runs, because Gather sets isDestroyed back to false on every
            // stage except the last.
            destroyed = true;
            Gather();
        }
        else
        {
            animator.SetTrigger(AnimatorInteract);
        }

        SpawnGatherParticles();

        return destroyed;
    }

    public override void ModifyHealth(int amount)
    {
        health += amount;

        // Keeps health within 0..maxHealth; with health 1 and amount -3 the result is clamped to 0
        // and the resource counts as destroyed.
        health = Mathf.Clamp(health, 0, maxHealth);

        // Only ever sets the flag; clearing it is left to Gather.
        if (health <= 0)
            isDestroyed = true;

        entityUI.SetArmorAndHealthBarsFill(BarColor.Undefined, BarColor.Resource);
    }

    private void Gather()
    {
        // With stagesCount 3, the first two gathers refill health and the third reaches 3 and
        // destroys the resource. With stagesCount 0, the index clamps back to 0 and the first
        // gather destroys it.
        stageIndex++;
        stageIndex = Mathf.Clamp(stageIndex, 0, stagesCount);

        if (stageIndex == stagesCount)
        {
            DestroyEntity();

            // LastStage is set in the final branch only, while the Harvest trigger below fires in
            // both branches.
            animator.SetBool(AnimatorLastStage, true);
        }
        else
        {
            isDestroyed = false;
            // Health is 0 at this point, so adding maxHealth refills it to exactly full through
            // the clamp.
            ModifyHealth(maxHealth);
        }

        animator.SetTrigger(AnimatorHarvest);
    }

    public void LoadResourceStage(ResourceData serializableResource)
    {
        // Turns the saved absolute health into a delta from full health: maxHealth 10 and a saved
        // 4 gives ModifyHealth(-6). The result is only right when current health is at maxHealth.
        // A saved 0 marks the resource destroyed without calling Gather.
        ModifyHealth(-(maxHealth - serializableResource.health));

        // The saved stage index is used as it stands, without the clamp Gather applies.
        stageIndex = serializableResource.stageIndex;

        animator.SetInteger(AnimatorStage, stageIndex);
        animator.SetTrigger(AnimatorLoaded);
    }

    public void DestroyResourceAfterLoad()
    {
        // Jumps straight to the final stage without touching health.
        stageIndex = stagesCount;

        animator.SetBool(AnimatorLastStage, true);
        animator.SetTrigger(AnimatorHarvest);

        DestroyEntity();
    }

    private void SpawnGatherParticles()
    {
        // Each burst is destroyed 2 seconds after it spawns; with no prefab assigned, nothing is
        // spawned.
        if (gatherParticlesPrefab)
            Destroy(
                Instantiate(gatherParticlesPrefab,
                    groundPosition,
                        Quaternion.identity),
                            2);
    }
}
