/*
 * An asset holding the minimap icon entries, created from the editor's asset menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "MinimapIconsLibrary", menuName = "BrineTia/Minimap Icons Library")]
public class MinimapIconsLibrary : ScriptableObject
{
    public MinimapIcon[] minimapIcons;
}
