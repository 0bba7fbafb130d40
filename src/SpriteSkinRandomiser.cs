/*
 * On start, switches the SpriteResolver to a random label within its current category, chosen from
 * the labels its sprite library asset lists for that category.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Experimental.U2D.Animation;

[RequireComponent(typeof(SpriteResolver))]
public class SpriteSkinRandomiser : MonoBehaviour
{
    private void Start()
    {
        SpriteResolver spriteResolver = GetComponent<SpriteResolver>();
        string[] spriteNames = spriteResolver.spriteLibrary.spriteLibraryAsset.GetCategoryLabelNames(spriteResolver.GetCategory()).ToArray();

        int randomSpriteIndex = Random.Range(0, spriteNames.Length);
        spriteResolver.SetCategoryAndLabel(spriteResolver.GetCategory(), spriteNames[randomSpriteIndex]);
    }
}
