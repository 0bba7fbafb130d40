/*
 * Boss variant of a monster that reports to the level's top bar instead of its own entity UI.
 * Awake records the scene scale, sends the portrait to the top UI and destroys the per-entity UI.
 * Start shows an intro popup outside multiplayer skirmish. Armor and health changes are clamped
 * here, and health also updates the boss bar.
 */
using UnityEngine;

public class PawnBoss : PawnMonster
{
    #region Symbols

    public Sprite portrait;

    public PopupGroupType startPopup;

    private Vector3 _bossScale;

    #endregion

    #region Built-in methods

    protected override void Awake()
    {
        base.Awake();

        // The scale is kept because Initialize restores it after the base initializer runs.
        _bossScale = transform.localScale;

        LevelTopUI.SetBossPortrait(portrait);

        if (entityUI) Destroy(entityUI.gameObject);
    }

    protected override void Start()
    {
        base.Start();

        if (!GameManager.isMultiplayerSkirmish) GamePopupManager.ShowInteractivePopup(startPopup, null);
    }

    #endregion
    #region Virtual methods
    public override void Initialize()
    {
        Initialize(-1, null, DebuffEffectType.Unspecified, null);

        transform.localScale = _bossScale;
    }

    public override void ModifyArmor(int amount, out int leftoverArmorDamage)
    {
        armor += amount;

        // Example: armor 3 hit by -5 becomes -2, so leftover damage is 2 and armor is then clamped
        // to 0.
        leftoverArmorDamage = armor < 0 ? Mathf.Abs(armor) : 0;

        armor = Mathf.Clamp(armor, 0, maxArmor);
    }

    public override void ModifyHealth(int amount)
    {
        health += amount;

        health = Mathf.Clamp(health, 0, maxHealth);

        if (health <= 0) DestroyEntity();

        // The float cast avoids integer division. Example: 250 of 1000 health fills the bar to
        // 0.25.
        LevelTopUI.SetBossBarFill(health / (float)maxHealth);
    }
    #endregion
}
