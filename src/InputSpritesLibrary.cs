/*
 * An asset holding a typed array of input sprites, created from the editor's asset menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "InputSpritesLibrary", menuName = "BrineTia/Input Sprites Library")]
public class InputSpritesLibrary : ScriptableObject
{
    public InputSpritesLibraryType type;

    public InputSprite[] inputSprites;
}
