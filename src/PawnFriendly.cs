/*
 * Base for player-side pawns that carry resources, work on entities, and get knocked out instead
 * of dying. DestroyEntity disables the agent and interaction collider and starts WaitForRise. That
 * coroutine waits riseTime, then polls until no monster is within riseSafetyDistance, then calls
 * StartRise to restore full armor and health. Rise re-enables the agent and clears isDestroyed.
 * UnlockInteractedEntity releases whatever building, item or resource the pawn was tied to.
 */
using System.Collections;
using UnityEngine;

public abstract class PawnFriendly : Pawn
{
    #region Symbols
    
    public SpriteRenderer carryingSpriteRenderer;

    [Range(1.5f, 15f)] public float terrainSpeed = 5f;

    [Range(5, 15)] public float riseTime = 10f;

    [Range(10, 20)] public int efficiency = 10;

    public float riseSafetyDistance = 4f;

    /// <summary>
    /// Stays -1 until a subclass assigns it.
    /// </summary>
    public int minionIndex { get; protected set; } = -1;

    public CharacterType characterType;

    public EntityBase interactedEntity { get; protected set; }

    private Coroutine _risingCoroutine;

    #endregion


    #region Tweaks (Private const fields)

    /// <summary>
    /// Values given to NavMeshAgent.avoidancePriority, whose range is 0 to 99.
    /// </summary>
    protected const int FullAvoidancePriority = 99;
    protected const int InactiveAvoidancePriority = 0;

    protected const string AnimatorCarrying = "Carrying";
    protected const string AnimatorRetreating = "Retreating";
    protected const string AnimatorRise = "Rise";
    protected const string AnimatorExtra01 = "Extra01";

    #endregion

    public bool hasResources => resourcePackage != null;

    public override void Initialize()
    {
        base.Initialize();

        resourcePackage = null;

        carryingSpriteRenderer.sprite = null;
    }

    /// <summary>
    /// Does not call the base DestroyEntity. The path is reset before isDestroyed is set, because
    /// ResetNavMeshPath skips destroyed pawns.
    /// </summary>
    public override void DestroyEntity()
    {
        ResetNavMeshPath();

        isDestroyed = true;

        isDestinationReached = true;
        this.KillCoroutine(ref directionCoroutine);

        SetInteractionColliderActive(false);
        SetInteractionPointActive(true);

        navMeshAgent.isStopped = true;
        navMeshAgent.enabled = false;

        // The handle lets StartRise cancel the wait when the rise is triggered early.
        _risingCoroutine = StartCoroutine(WaitForRise());

        UnlockInteractedEntity();
    }

    protected void ResetNavMeshPath()
    {
        if (!isDestroyed) navMeshAgent.ResetPath();
    }

    public void StartRise()
    {
        // StartRise can be called directly, so any pending rise wait is cancelled first.
        this.KillCoroutine(ref _risingCoroutine);

        // The trigger fires only while the pawn is still knocked out.
        if (isDestroyed) animator.SetTrigger(AnimatorRise);

        ModifyArmor(maxArmor);
        ModifyHealth(maxHealth);
    }

    protected void SetAgentAvoidanceActive(bool active)
    {
        navMeshAgent.avoidancePriority = active ? FullAvoidancePriority : InactiveAvoidancePriority;
    }

    protected void UnlockInteractedEntity()
    {
        SetInteractionPointActive(true);

        if (!interactedEntity) return;
        
        switch (interactedEntity.entityType)
        {
            case EntityType.Building:
                // The building is released only when this pawn's own entity type is not a player.
                if (!entityType.IsPlayer())
                {
                    Building building = interactedEntity as Building;
                    building.workingMinions.Remove(minionIndex);
                    building.onWorkingMinionsFree -= InterruptTask;
                    building.isLocked = false;
                    building.SetNoMinionIndicatorActive(true);
                }
                break;
            case EntityType.Item:
            case EntityType.IngameResource:
                // Items and resources store the animator bool to clear as an enum; its name is the
                // parameter name.
                var interactAnimation = interactedEntity.interactAnimation.ToString();
                animator.SetBool(interactAnimation, false);
                // The lock is cleared only on targets that still exist.
                if (!interactedEntity.isDestroyed) interactedEntity.isLocked = false;
                break;
        }
        
        interactedEntity.entityUI.HideMinionPortrait();
        interactedEntity = null;
    }

    public virtual void InterruptTask()
    {

    }

    public virtual void GoToInteractable(EntityBase interactedEntity)
    {

    }

    protected IEnumerator WaitForRise()
    {
        yield return new WaitForSeconds(riseTime);

        // Polls every 0.2 s while any monster is within the safety distance, so the pawn never
        // rises next to one.
        while (LevelManager.TryGetClosestMonster(out _, riseSafetyDistance, navMeshAgent))
        {
            yield return new WaitForSeconds(ReachedDistanceResource);
        }

        StartRise();

        _risingCoroutine = null;
    }

    protected void ResetCarryingSprite()
    {
        carryingSpriteRenderer.sprite = null;
    }

    protected void ResetInteractingAnimations()
    {
        animator.SetBool(InteractAnimationType.AxeHarvest.ToString(), false);
        animator.SetBool(InteractAnimationType.PickaxeHarvest.ToString(), false);
        animator.SetBool(InteractAnimationType.PickUp.ToString(), false);
    }

    protected void SetCarryingSprite()
    {
        ResourceConfig config = GameManager.GetResourceConfig(resourcePackage.type);

        // Example: with largeThreshold 5, a package of 5 or more uses the large sprite if the type
        // has one.
        bool isLarge = config.hasLargeVersion && resourcePackage.count >= config.largeThreshold;

        carryingSpriteRenderer.sprite = isLarge ? config.largeCarryingSprite : config.carryingSprite;
    }

    protected void DropCarriedResource()
    {
        if (!hasResources) return;

        // The dropped item is spawned at the pawn's ground position and given the same package
        // before the carried one is cleared.
        GameObject instItem = Instantiate(GameManager.GetItemPrefab(resourcePackage), groundPosition, Quaternion.identity);
        instItem.GetComponent<Item>().Initialize(resourcePackage);

        resourcePackage = null;
    }

    protected virtual void Rise()
    {
        SetInteractionColliderActive(true);
        
        navMeshAgent.enabled = true;
        navMeshAgent.isStopped = false;

        // isDestroyed is cleared last, after the collider and agent are active again.
        isDestroyed = false;
    }

    protected virtual void ApplyInteractionHit()
    {
        
    }

    private void PlayStepAudio()
    {
        AudioManager.PlayStepClip(audioSource);
    }
}
