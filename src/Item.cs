/*
 * A pickable item entity kept in its own static list while enabled; its max health is fixed at 1,
 * so one interaction of efficiency 1 or more destroys it. Items flagged as projectiles are ammo
 * with a 30-second fuse counted down in Update. In the last 10 seconds a coroutine blinks a
 * warning sprite, and at zero the item spawns an effect, damages land monsters within 5 units and
 * destroys itself. The fuse does not move while a tutorial manager exists.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Item : EntityBase
{
    public GameObject detonationSprite;
    public AudioClip[] gatherClips;

    /// <summary>
    /// Holds only items, apart from any registry the base class keeps.
    /// </summary>
    public new static List<Item> all { get; private set; } = new List<Item>();
    private const float AmmoDetonationTime = 30f;
    private const float AmmoFlickeringTime = 10f;
    private const float DetonationRange = 5f;
    private const int DetonationDamage = 5;
    private float _detonationTimer;
    private Coroutine _detonationCoroutine;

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

    protected override void Start()
    {
        base.Start();

        // Non-projectiles keep a timer of 0, but UpdateAmmoDetonationTimer returns before reading
        // it.
        if (isProjectile)
            _detonationTimer = AmmoDetonationTime; // Projectiles are ammo

        Initialize();
    }

    protected override void Update()
    {
        base.Update();

        UpdateAmmoDetonationTimer();
    }

    public override void Initialize()
    {
        maxHealth = 1; // Only one resource can be dropped now
        interactAnimation = InteractAnimationType.PickUp;
        base.Initialize();
    }

    public void Initialize(ResourcePackage resourcePackage)
    {
        Initialize();
        // The package is assigned after Initialize has run.
        this.resourcePackage = resourcePackage;
    }

    public void Initialize(float projectileEffectTime)
    {
        Initialize();
        this.projectileEffectTime = projectileEffectTime;
    }

    public override bool TryCompleteInteraction(int efficiency)
    {
        ModifyHealth(-efficiency);
        AudioManager.PlayAudioClip(gatherClips, false, 1, groundPosition);

        // Reports whether this interaction emptied the item's single point of health.
        return isDestroyed;
    }

    private void UpdateAmmoDetonationTimer()
    {
        if (!isProjectile)
            return;

        if (TutorialManager.instance)
        // Freeze ammo time in the tutorial!
            return;

        _detonationTimer -= Time.deltaTime;
        
        // Starts the blink once, when the timer first reaches 10 seconds; the null check prevents
        // a new coroutine on every later frame.
        if (_detonationTimer <= AmmoFlickeringTime && _detonationCoroutine == null)
            _detonationCoroutine = StartCoroutine(UpdateDetonationSprite());
    
        if (_detonationTimer > 0)
            return;

        Instantiate(DebuffManager.detonationEffectPrefab, groundPosition, Quaternion.identity);
        DealDetonationDamage();

        DestroyEntity();
    }

    public override void ModifyHealth(int amount)
    {
        health += amount;

        health = Mathf.Clamp(health, 0, maxHealth);

        if (health <= 0)
            isDestroyed = true;

        entityUI.SetArmorAndHealthBarsFill(BarColor.Undefined, BarColor.Resource);
    }

    private IEnumerator UpdateDetonationSprite()
    {
        // Blinks with a 0.5 s period, 0.25 s on and 0.25 s off, and rechecks the timer once per
        // cycle.
        while (_detonationTimer > 0)
        {
            detonationSprite.SetActive(true);
            yield return new WaitForSeconds(0.25f);

            detonationSprite.SetActive(false);
            yield return new WaitForSeconds(0.25f);
        }

        // Clears the handle so the start condition in UpdateAmmoDetonationTimer can pass again.
        _detonationCoroutine = null;
    }

    private void DealDetonationDamage()
    {
        // Each monster the query returns within 5 units of the ground position takes 5 damage;
        // when the query finds none, nothing happens.
        if (LevelManager.TryGetMonstersInRange(out List<PawnMonster> monstersInRange, groundPosition, DetonationRange, EntityBase.LandMonsterStages))
        {
            monstersInRange.ForEach(m => 
                m.ReceiveDamage(DetonationDamage, m.isFrozenMovement, null, true));
        }
    }

    public override void DestroyEntity()
    {
        base.DestroyEntity();
        
        // Unlike a resource, an item removes its GameObject, and its OnDisable then takes it out
        // of the list.
        Destroy(gameObject);
    }
}
