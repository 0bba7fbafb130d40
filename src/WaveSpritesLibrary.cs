/*
 * Asset that lists, for each wave card type, its normal sprite and its gray sprite.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "WaveSpritesLibrary", menuName = "BrineTia/Wave Sprites Library", order = 0)]
public class WaveSpritesLibrary : ScriptableObject
{
    #region Variables

    public WaveCardSprite[] waveCardSprites;
    
    #endregion
}

[System.Serializable]
public class WaveCardSprite
{
    public WaveCardType waveCardType;
    public Sprite sprite;
    public Sprite graySprite;
}
