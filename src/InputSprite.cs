/*
 * A serializable pairing of an interaction type, a keyboard key and a sprite, with a copy
 * constructor and a helper that clones a library's entries.
 */
using UnityEngine.InputSystem;
using UnityEngine;

[System.Serializable]
public class InputSprite
{
    public InteractionType interactionType;
    public Key key;
    public Sprite sprite;

    public InputSprite(InputSprite inputSprite)
    {
        interactionType = inputSprite.interactionType;
        sprite = inputSprite.sprite;
        key = inputSprite.key;
    }
    
    /// <summary>
    /// Builds new entries one by one, so edits to the returned array leave the library asset
    /// unchanged; the Sprite references themselves are shared.
    /// </summary>
    public static InputSprite[] GetClonesOfInputSprites(InputSpritesLibrary inputSpritesLibrary)
    {
        InputSprite[] clonedInputSprites = new InputSprite[inputSpritesLibrary.inputSprites.Length];

        for (int i = 0; i < clonedInputSprites.Length; i++)
        {
            clonedInputSprites[i] = new InputSprite(inputSpritesLibrary.inputSprites[i]);
        }

        return clonedInputSprites;
    }
}
