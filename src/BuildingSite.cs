/*
 * A Building that minions construct instead of repair; sites join a static list while enabled.
 * StartSearchMinionToWork shows the no-minion indicator and runs the decision loop every 0.1 s
 * until a free minion of the site's player is found. That minion is sent here, and the loop stops.
 * Each completed interaction adds its efficiency to complexity, and reaching maxComplexity fires
 * the animator's End trigger. ExecuteBuild destroys the site and spawns and initializes the
 * finished building in its place, updating Steam stats.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildingSite : Building
{
    public int complexity { get; private set; }
    public static List<BuildingSite> all { get; private set; } = new List<BuildingSite>();
    public int maxComplexity;
    /// <summary>
    /// ModifyComplexity clamps complexity to 0..maxComplexity, so comparing with == is enough here.
    /// </summary>
    public bool isComplexityFull => complexity == maxComplexity;
    public bool isComplexityVoid => complexity == 0;
    public GameObject noMinionIndicator;

    private int _playerIndex;

    private const string AnimatorWorkInProgress = "WorkInProgress";
    private const string AnimatorEnd = "End";

    protected override void OnEnable()
    {
        base.OnEnable();
        all.Add(this);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        all.Remove(this);
    }

    protected override void Update()
    {
        base.Update();
        SwapWorkAnimation();
    }

    protected override void VirtualDecisionLoop()
    {
        // If no free minion is found, the loop simply tries again on its next pass.
        if(! LevelManager.TryGetClosestMinion(out PawnMinion minion, MinionStatus.Free, this, _playerIndex))
            return;

        minion.GoToInteractable(this);
        SetNoMinionIndicatorActive(false);
        this.KillCoroutine(ref decisionCoroutine);
    }

    public void Initialize(BuildingConfig buildingConfig, int playerIndex = 0)
    {
        // buildingConfig is set here because Building.Initialize looks configs up only for default
        // buildings.
        maxHealth = 1;
        _playerIndex = playerIndex;
        this.buildingConfig = buildingConfig;

        base.Initialize();
    }

    public override bool TryCompleteInteraction(int efficiency)
    {
        bool isInteractionEnded = false;

        ModifyComplexity(efficiency);
            
        if(complexity == maxComplexity)
        {
            isInteractionEnded = true;
            animator.SetTrigger(AnimatorEnd);
        }

        return isInteractionEnded;
    }

    public override void ModifyArmor(int amount, out int leftoverArmorDamage)
    {
        armor += amount;
        // A negative result becomes leftover damage. With armor 3 and amount -5, armor drops to
        // -2, the leftover is 2 and armor is clamped to 0.
        leftoverArmorDamage = armor < 0 ? Mathf.Abs(armor) : 0;
        armor = Mathf.Clamp(armor, 0, maxArmor);
    }
    
    public void ModifyComplexity(int amount)
    {
        AudioManager.PlayAudioClip(damageAudioClips, false, 1, groundPosition);

        complexity += amount;
        complexity = Mathf.Clamp(complexity, 0, maxComplexity);
        entityUI.SetComplexityBarFill(BarColor.Complexity);
    }

    public override void DestroyEntity()
    {
        base.DestroyEntity();

        all.Remove(this);
        // Building.DestroyEntity started an erase coroutine, and it is stopped here so that this
        // one-second Destroy removes the object instead.
        Destroy(gameObject, 1);
        this.KillCoroutine(ref eraseCoroutine);
        SetNoMinionIndicatorActive(false);
        entityUI.SetBarActive(ConditionType.Armor, false);
    }

    private void SwapWorkAnimation()
    {
        animator.SetBool(AnimatorWorkInProgress, IsAnyMinionWorking());
    }

    private bool IsAnyMinionWorking()
    {
        foreach(PawnMinion pawnMinion in PawnMinion.all)
        {
            if(pawnMinion.state != MinionState.Building) continue;

            foreach(int index in workingMinions)
            {
                if(pawnMinion.minionIndex == index)
                    return true;
            }
        }

        return false;
    }

    public void StartSearchMinionToWork()
    {
        SetNoMinionIndicatorActive(true);
        decisionCoroutine = StartCoroutine(DecisionLoop(0.1f));
    }

    public override void SetNoMinionIndicatorActive(bool active)
    {
        noMinionIndicator.SetActive(active);
    }

    private void ExecuteBuild()
    {
        // groundPosition is still readable after DestroyEntity because the object lingers for a
        // second.
        destroyedByPlayer = true;
        DestroyEntity();
        var instance = Instantiate(buildingConfig.buildingPrefab, groundPosition, Quaternion.identity).GetComponent<Building>();
        instance.Initialize();
        
        SteamAchievementsManager.ModifyStat(StatType.BUILT_TOWERS_STAT, 1);
        SteamAchievementsManager.SetAchievement(buildingConfig.achievementType);
    }
}
