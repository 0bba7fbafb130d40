/*
 * Serializable inspector entry for one player ammo type; the Stun entry counts as the default one.
 */
using UnityEngine;

[System.Serializable]
public class PlayerProjectile
{
    public bool isDefault => effectType == DebuffEffectType.Stun;

    public DebuffEffectType effectType;

    public Sprite ammoPanelSprite;

    public GameObject itemPrefab;

    public GameObject projectilePrefab;

    public Color aimRectColor;
}
