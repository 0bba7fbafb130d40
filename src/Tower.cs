/*
 * Runs every tower type: it picks a target, turns the aim rig toward it, and fires in the way its
 * building type needs. Update uses functionalityTimer in two ways. For most towers it is the
 * cooldown left before the next shot. For the Spitter it is a charge that builds while a target is
 * held. The decision loop chooses a target and sets the animator's attack trigger. StartAttack
 * then sends the attack to the projectile, chain-lightning, area or beam code, and each path
 * resets the cooldown and clears _isAttacking when it ends. The static list holds the towers that
 * are enabled and not destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Tower : Building
{
    /// <summary>
    /// A tower joins this list in OnEnable and leaves it in OnDisable or DestroyEntity. List.Remove
    /// returns false without throwing when the tower is already gone, so removing it twice does no
    /// harm.
    /// </summary>
    public static List<Tower> all { get; private set; } = new List<Tower>();

    public float fieldValue = 1f;

    public int teslaMaxTargetsCount;
    public float spitterChargeTime;

    [Range(0f, 1f)]
    public float cameraShakeOnFire;

    public Transform boomerMuzzlePoint;

    private bool isSpitter => buildingType == BuildingType.Spitter;
    private bool isBoomer => buildingType == BuildingType.Boomer;
    /// <summary>
    /// World-space height of the Boomer muzzle, or 0 when no muzzle point is assigned. It is passed
    /// only to Boomer projectiles.
    /// </summary>
    private float muzzleHeightOffset => boomerMuzzlePoint ? boomerMuzzlePoint.transform.position.y : 0f;
    /// <summary>
    /// True from the moment an attack is triggered until that attack finishes. While it is true,
    /// the default targeting does not start a new attack.
    /// </summary>
    private bool _isAttacking;

    private PawnMonster _target;
    private LineRenderer _attackVisualEffect;
    private Coroutine _attackCoroutine;

    private const string AnimatorFire = "Fire";
    private const float TeslaAttackFrequence = 0.5f;
    private const float SpitterLineFrequence = 0.1f;
    private const float SpitterDamageAudioCooldown = 1f;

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
        // Destroyed towers skip the base update as well, so they neither aim nor count down.
        if (isDestroyed) return;
        base.Update();
        UpdateTowerRotation();

        // Special case for Spitter.
        if (isSpitter)
        {
            // The Spitter charge grows while a target is held and drains without one. With
            // spitterChargeTime 2, two seconds on a target clamp the timer to exactly 2, which is
            // the value SetSpitterTarget waits for.
            if (_target) functionalityTimer += Time.deltaTime;
            else functionalityTimer -= Time.deltaTime;
            functionalityTimer = Mathf.Clamp(functionalityTimer, 0f, spitterChargeTime);
            return;
        }

        // Normal update to other towers.
        if (functionalityTimer > 0f) functionalityTimer -= Time.deltaTime;
    }

    private void UpdateTowerRotation()
    {
        if (!aimRig) return;
        // The rig turns only while a target exists, so it keeps its last angle once the target is
        // lost.
        if (!_target) return;
        var aimingDirection = Vector3.Normalize(_target.transform.position - transform.position);
        UpdateRigRotation(false);
        aimRigRotationY = GetRemapedAimRigRotation(aimingDirection);
    }

    public override void DestroyEntity()
    {
        base.DestroyEntity();
        _target = null;
        all.Remove(this);
        // The attack coroutine is stopped before the line renderer it draws on is destroyed.
        this.KillCoroutine(ref _attackCoroutine);
        DestroyAttackVisualEffect();
    }

    protected override void VirtualDecisionLoop()
    {
        base.VirtualDecisionLoop();
        if (isSpitter) SetSpitterTarget();
        else SetDefaultTowerTarget();
    }

    private void SetSpitterTarget()
    {
        PawnMonster monster = null;
        var monsterFound = false;
        var currentTargetInRange = IsCurrentTargetInRange();
        // A new target is searched for only when the current one is no longer valid. This search
        // has no minimum range.
        if (!currentTargetInRange) monsterFound = LevelManager.TryGetClosestMonster(out monster, maxAttackRange, groundPosition, targetableMonsterStages);
        if (!currentTargetInRange && !monsterFound)
        {
            _isAttacking = false;
        }
        else if (!_isAttacking && functionalityTimer == spitterChargeTime)
        {
            _isAttacking = true;
            animator.SetTrigger(AnimatorAttack);
        }
        // When the current target is invalid, _target takes the search result, which can be null.
        // A null target ends the beam loop in DeriveSpitterAttack.
        if (currentTargetInRange) return;
        _target = monster;
    }

    private void SetDefaultTowerTarget()
    {
        // No new target is taken while an attack is running or the cooldown is still counting
        // down.
        if (_isAttacking) return;
        if (functionalityTimer > 0f) return;
        PawnMonster monster = null;
        var monsterFound = false;
        var currentTargetInRange = IsCurrentTargetInRange();
        // Unlike the Spitter search, this one leaves out monsters closer than minAttackRange.
        if (!currentTargetInRange) monsterFound = LevelManager.TryGetClosestMonster(out monster, maxAttackRange, groundPosition, targetableMonsterStages, minAttackRange);
        if (!currentTargetInRange && !monsterFound) return;
        _isAttacking = true;
        // A target that is still valid is kept, so the tower stays on the same monster between
        // shots.
        if (!currentTargetInRange) _target = monster;
        animator.SetTrigger(AnimatorAttack);
        AudioManager.PlayAudioClip(buildingConfig.fireClips, false, 1f, groundPosition);
    }

    private bool IsCurrentTargetInRange()
    {
        if (!_target) return false;
        if (_target.isDestroyed) return false;
        // The target's current stage must also be one this tower can hit. Range is measured
        // between ground positions, and both limits are inclusive.
        if (!LevelManager.IsProperMonsterStage(targetableMonsterStages, _target.stage.type)) return false;
        var targetDistance = Vector3.Distance(_target.groundPosition, groundPosition);
        return targetDistance >= minAttackRange && targetDistance <= maxAttackRange;
    }

    private void SpawnDefaultProjectile()
    {
        var projectile = Instantiate(projectilePrefab, firePoint.position, Quaternion.identity).GetComponent<Projectile>();

        // Special init case for Boomer.
        if (isBoomer) projectile.InitializeProjectile(_target.hitPosition, armorDamage, fleshDamage, debuffsParameters, targetableMonsterStages, muzzleHeightOffset);
        else projectile.InitializeProjectile(_target.hitPosition, armorDamage, fleshDamage, debuffsParameters);

        // Restarting the cooldown and clearing the flag lets SetDefaultTowerTarget pick a target
        // again once Update has counted the timer down.
        functionalityTimer = attackCooldown;
        _isAttacking = false;
    }

    private IEnumerator DeriveTeslaDomeAttack()
    {
        animator.SetBool(AnimatorFire, _isAttacking);
        // index is the next free vertex of the lightning line. The fire point becomes vertex 0 and
        // the first target becomes vertex 1.
        var index = 0;
        var currentArmorDamage = armorDamage;
        var currentFleshDamage = fleshDamage;
        // Monsters already struck are excluded from each later search, so no monster is chained to
        // twice.
        var hitMonsters = new List<PawnMonster>();
        _attackVisualEffect = Instantiate(projectilePrefab, firePoint.position, Quaternion.identity).GetComponent<LineRenderer>();
        IncreaseTeslaDomeLightning(_attackVisualEffect.transform.position, ref index);
        ApplyTeslaDomeDamage(hitMonsters, ref currentArmorDamage, ref currentFleshDamage, ref index);
        yield return new WaitForSeconds(TeslaAttackFrequence);

        // With teslaMaxTargetsCount 3, index is 2 after the first hit and the loop runs while
        // index is 3 or less. That allows two more hits, three monsters in all, each half a second
        // apart.
        while (index <= teslaMaxTargetsCount)
        {
            if (!_target) break;
            // Each jump searches outward from the last monster struck, not from the tower, with no
            // minimum range.
            if (!LevelManager.TryGetClosestMonster(out var monster, maxAttackRange, _target.transform.position, targetableMonsterStages, 0f, hitMonsters))
                break;
            _target = monster;
            ApplyTeslaDomeDamage(hitMonsters, ref currentArmorDamage, ref currentFleshDamage, ref index);
            yield return new WaitForSeconds(TeslaAttackFrequence);
        }

        DestroyAttackVisualEffect();
        functionalityTimer = attackCooldown;
        _isAttacking = false;
        _attackCoroutine = null;
        animator.SetBool(AnimatorFire, _isAttacking);
    }

    private void ApplyTeslaDomeDamage(List<PawnMonster> hitMonsters, ref int currentArmorDamge, ref int currentFleshDamage, ref int index, float damageReduceFactor = 0.5f)
    {
        hitMonsters.Add(_target);
        IncreaseTeslaDomeLightning(_target.hitPosition, ref index);
        _target.ReceiveDamage(currentArmorDamge, currentFleshDamage, _target.isFrozenMovement);
        // Damage is halved after each hit, is never lower than 1 and never higher than the tower's
        // base damage. Armor damage of 12 deals 12, then 6, then 3, then 2, because 1.5 rounds to
        // 2.
        currentArmorDamge = Mathf.Clamp(Mathf.RoundToInt(currentArmorDamge * damageReduceFactor), 1, armorDamage);
        currentFleshDamage = Mathf.Clamp(Mathf.RoundToInt(currentFleshDamage * damageReduceFactor), 1, fleshDamage);
    }

    private void IncreaseTeslaDomeLightning(Vector3 position, ref int index)
    {
        // The line grows by one vertex per call, so it traces the whole chain from the fire point
        // through every monster struck.
        _attackVisualEffect.positionCount = index + 1;
        _attackVisualEffect.SetPosition(index, position);
        ++index;
    }

    public void OverrideTowerTarget(PawnMonster newTarget)
    {
        var oldTarget = _target;
        // The new target is put in place for a moment so IsCurrentTargetInRange can check it. If
        // it fails, the previous target comes back.
        _target = newTarget;
        if (!IsCurrentTargetInRange()) _target = oldTarget;
    }

    private void DeriveQuakeHammerAttack()
    {
        // Every monster in range at a targetable stage takes full damage and the tower's debuffs,
        // with no minimum range.
        if (LevelManager.TryGetMonstersInRange(out var monsters, groundPosition, maxAttackRange, targetableMonsterStages))
        {
            foreach (var monster in monsters)
            {
                monster.ReceiveDamage(armorDamage, fleshDamage, monster.isFrozenMovement);
                DebuffManager.ActivateOrRenewEffect(debuffsParameters, monster);
            }
        }

        functionalityTimer = attackCooldown;
        _isAttacking = false;
    }

    private IEnumerator DeriveSpitterAttack()
    {
        // Any beam still left from an earlier attack is removed before a new one is created.
        if (_attackVisualEffect) DestroyAttackVisualEffect();
        _attackVisualEffect = Instantiate(projectilePrefab, firePoint.position, Quaternion.identity).GetComponent<LineRenderer>();
        animator.SetBool(AnimatorFire, true);

        // The beam keeps firing as long as _target is set, and SetSpitterTarget clears it when no
        // valid monster is left. Each pass shows the line for 0.1 s, hides it for 0.1 s, and deals
        // damage once.
        while (_target)
        {
            _attackVisualEffect.SetPosition(0,  firePoint.position);
            _attackVisualEffect.SetPosition(1, _target.hitPosition);
            _attackVisualEffect.enabled = true;
            _target.ReceiveDamage(armorDamage, fleshDamage, true);
            DebuffManager.ActivateOrRenewEffect(debuffsParameters, _target);
            AudioManager.PlayAudioClip(buildingConfig.fireClips, false, 1f, groundPosition);
            yield return new WaitForSeconds(SpitterLineFrequence);
            _attackVisualEffect.enabled = false;
            yield return new WaitForSeconds(SpitterLineFrequence);
        }

        DestroyAttackVisualEffect();
        animator.SetBool(AnimatorFire, false);
        _isAttacking = false;
        _attackCoroutine = null;
    }

    private void StartAttack()
    {
        // Building types not listed here fire no attack, but the camera still shakes.
        switch (buildingType)
        {
            case BuildingType.Pricker:
            case BuildingType.Boomer:
            case BuildingType.Dragon:
                SpawnDefaultProjectile();
                break;
            case BuildingType.TeslaDome:
                _attackCoroutine = StartCoroutine(DeriveTeslaDomeAttack());
                break;
            case BuildingType.QuakeHammer:
                DeriveQuakeHammerAttack();
                break;
            case BuildingType.Spitter:
                _attackCoroutine = StartCoroutine(DeriveSpitterAttack());
                break;
        }

        StrategyCamera.ShakeCamera(cameraShakeOnFire, transform.position);
    }

    private void DestroyAttackVisualEffect(float delay = 0f)
    {
        if (!_attackVisualEffect) return;
        // Destroy is given a delay only when the delay is positive. The reference is cleared
        // either way, so later calls return at once.
        if (delay <= 0f) Destroy(_attackVisualEffect.gameObject);
        else Destroy(_attackVisualEffect.gameObject, delay);
        _attackVisualEffect = null;
    }
}
