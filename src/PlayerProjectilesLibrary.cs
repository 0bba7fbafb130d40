/*
 * Asset holding the player's projectile entries, created from the editor's Create menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PlayerProjectilesLibrary", menuName = "BrineTia/Player Projectiles Library", order = 0)]
public class PlayerProjectilesLibrary : ScriptableObject
{
    public PlayerProjectile[] playerProjectiles;
}
