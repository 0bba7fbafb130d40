/*
 * Shows one wave card in the UI. A card either counts down the monsters left in a range of waves
 * or, after SetAsTimer, hides the count and shows a fill image instead. The card sprite and its
 * gray version are set together, and the gray one is swapped in later.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WaveCard : MonoBehaviour
{
    [SerializeField] private Image _cardImage;
    [SerializeField] private Image _timerFill;
    [SerializeField] private TextMeshProUGUI _monstersText;
    /// <summary>
    /// -1 means no waves have been given yet. SetWaveIndexes sets both bounds.
    /// </summary>
    public int firstWaveIndex { get; private set; } = -1;
    public int lastWaveIndex { get; private set; } = -1;
    public Image timerFill => _timerFill;
    private int _monstersCount;
    private Sprite _graySprite;

    private void Awake()
    {
        // The timer fill stays hidden unless SetAsTimer is called.
        _timerFill.enabled = false;
    }

    public void SetGraySprite()
    {
        // overrideSprite covers the card's base sprite. The gray sprite is null until
        // SetCardSprites has run.
        _cardImage.overrideSprite = _graySprite;
    }

    public void SetAsTimer()
    {
        _timerFill.enabled = true;
        _monstersText.enabled = false;
    }

    public void SetCardSprites(WaveCardSprite waveCardSprite)
    {
        _cardImage.overrideSprite = waveCardSprite.sprite;
        _graySprite = waveCardSprite.graySprite;
    }

    public void SetWaveIndexes(int firstWaveIndex, int lastWaveIndex)
    {
        this.firstWaveIndex = firstWaveIndex;
        this.lastWaveIndex = lastWaveIndex;
    }

    public void SetInitialMonstersCount(int monstersCount)
    {
        _monstersCount = monstersCount;
        _monstersText.text = _monstersCount.ToString();
    }

    public void DecrementMonsters()
    {
        // Each call takes one from the count and redraws it, so 5 becomes 4.
        _monstersCount--;
        _monstersText.text = _monstersCount.ToString();
    }
}
