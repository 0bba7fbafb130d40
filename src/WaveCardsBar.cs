/*
 * Drives a horizontal UI bar of wave cards. InitializeWaveCards groups the level's waves into
 * composites, each a timer card followed by one card per run of waves that share a card type, and
 * then instantiates the cards. UpdateCardLayout sets a goal offset that Update eases the layout
 * toward, and resizes the frame around the current composite. Static members forward to the single
 * instance assigned in Awake. UpdateTimer fills the current timer card, and UpdateWaveCardCounter
 * decrements the card that covers a given wave.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class WaveCardsBar : MonoBehaviour
{
    #region Events, Enums, Structs

    #endregion

    #region Variables

    private static WaveCardsBar _instance;
    /// <summary>
    /// Returns 0 when no instance is set.
    /// </summary>
    public static float spacing => _instance ? _instance._spacing : 0;
    public static float cardWidth => _instance ? _instance._cardWidth : 0;
    
    [SerializeField] 
    private RectTransform _layout;
    [SerializeField] 
    private GameObject _waveCardPrefab;
    
    private bool _isTimerOn;
    private float _spacing;
    private float _cardWidth;
    private WaveCardsBarFrame _frame;
    private Image _currentTimerImage;
    private Vector2 _layoutVelocity;
    private Vector2 _goalLayoutPosition;
    /// <summary>
    /// The first layout update snaps both the layout position and the frame width instead of easing
    /// them.
    /// </summary>
    private bool _firstUpdate = true;

    private const float SmoothTime = 0.2f;
    private WaveComposite.CardData _currentCardData;

    private EnemyWave[] _enemyWaves;
    private List<WaveComposite> _waveComposites;

    #endregion

    private void Awake()
    {
        _instance = this;
        _waveComposites = new List<WaveComposite>();
        _frame = GetComponentInChildren<WaveCardsBarFrame>();
        _spacing = _layout.GetComponent<HorizontalLayoutGroup>().spacing;
        // The timer sprite's rect width is used as the width of every card slot in the offset
        // maths.
        _cardWidth = GameManager.GetWaveCardSprite(WaveCardType.Timer).sprite.rect.width;
    }

    private void Update()
    {
        // Eases toward the goal about every frame with a smoothing time of 0.2 s, so goal changes
        // animate.
        _layout.anchoredPosition = Vector2.SmoothDamp(_layout.anchoredPosition, _goalLayoutPosition, ref _layoutVelocity, SmoothTime);
    }

    public static void InitializeWaveCards(EnemyWave[] enemyWaves)
    {
        _instance._enemyWaves = enemyWaves;
        // Composites must exist before FillWavesLayout creates cards for them.
        _instance.CreateWaveComposites();
        _instance.FillWavesLayout();
    }

    /// <summary>
    /// A composite closes at the last wave or before any wave that is not silent. Trace: waves 0-1
    /// Melee, wave 2 Ranged, wave 3 not silent gives a composite over waves 0-2 with cards Melee
    /// 0-1 and Ranged 2-?. Ranged's last index is filled in at i = 3, when the reset to Timer
    /// forces a new card.
    /// </summary>
    private void CreateWaveComposites()
    {
        var firstWaveIndex = 0;
        var previousCardType = WaveCardType.Timer;
        var cardsData = new List<WaveComposite.CardData>();

        for (var i = 0; i < _enemyWaves.Length; i++)
        {
            var isLastWave = i == _enemyWaves.Length - 1;
            var cardType = WaveCardType.Melee;

            try
            {
                // If this lookup throws, the type stays Melee and the wave index is logged.
                cardType = _enemyWaves[i].enemy.prefab.GetComponent<PawnMonster>().waveCardType;
            }
            catch (System.Exception)
            {
                Debug.Log($"{i}");
            }

            if (cardType != previousCardType)
            {
                // Uses CardData's implicit bool, so this is a null check.
                if (_currentCardData)
                    _currentCardData.lastWaveIndex = i - 1;

                _currentCardData = new WaveComposite.CardData(cardType, i);
                cardsData.Add(_currentCardData);
            }

            previousCardType = cardType;

            // isLastWave is checked first, so i + 1 is never read past the end of the array.
            if (isLastWave || !_enemyWaves[i + 1].silent)
            {
                if (isLastWave)
                    _currentCardData.lastWaveIndex = i;

                _waveComposites.Add(new WaveComposite(cardsData.ToArray(), firstWaveIndex, i));
                firstWaveIndex = i + 1;
                // Resetting to Timer forces a new card at the next composite's first wave, which
                // also closes the previous card's lastWaveIndex.
                previousCardType = WaveCardType.Timer;
                cardsData.Clear();
            }
        }
    }

    private void FillWavesLayout()
    {
        var timerSprite = GameManager.GetWaveCardSprite(WaveCardType.Timer);
        var currentWaveIndex = LevelManager.currentWaveIndex;

        foreach (var waveComposite in _waveComposites)
        {
            // The timer card is created and added first, so each composite's waveCards list
            // follows its layout order.
            var waveCard = Instantiate(_waveCardPrefab, _layout.transform).GetComponent<WaveCard>();
            waveCard.SetAsTimer();
            waveCard.SetCardSprites(timerSprite);
            waveComposite.timerCard = waveCard;
            waveComposite.AddCard(waveCard);

            foreach (var cardData in waveComposite.cardsData)
            {
                var cardSprite = GameManager.GetWaveCardSprite(cardData.waveCardType);
                var enemyCard = Instantiate(_waveCardPrefab, _layout.transform).GetComponent<WaveCard>();
                enemyCard.SetCardSprites(cardSprite);
                enemyCard.SetWaveIndexes(cardData.firstWaveIndex, cardData.lastWaveIndex);
                // A card whose waves are all before the current wave starts at zero monsters.
                enemyCard.SetInitialMonstersCount(currentWaveIndex > cardData.lastWaveIndex ? 0 : GetMonsterCount(cardData));
                waveComposite.AddCard(enemyCard);
            }
        }
    }

    /// <summary>
    /// Sums enemyCount over the inclusive range, e.g. waves 2..3 with 4 and 6 enemies give 10.
    /// </summary>
    private int GetMonsterCount(WaveComposite.CardData cardData)
    {
        var count = 0;
        for (var i = cardData.firstWaveIndex; i <= cardData.lastWaveIndex; i++)
        {
            count += _enemyWaves[i].enemyCount;
        }
        return count;
    }

    public static IEnumerator UpdateCardLayoutAsync(bool isTimerOn)
    {
        if (!_instance) yield break;
        _instance.UpdateCardLayout(isTimerOn);
        // The layout is computed immediately; the coroutine then waits only until the end of the
        // frame.
        yield return new WaitForEndOfFrame();
    }
    
    /// <summary>
    /// Example with cardWidth 100 and spacing 10: a past composite with 2 cards moves the offset by
    /// -(110 + 220). The current composite then adds -50 with the timer on, for a total of -380.
    /// </summary>
    private void UpdateCardLayout(bool isTimerOn)
    {
        _isTimerOn = isTimerOn;
        var goalOffset = 0f;
        var currentWaveIndex = LevelManager.currentWaveIndex;
        
        foreach (var waveComposite in _waveComposites)
        {
            // Stops at the composite holding the current wave, so later composites add nothing to
            // the offset.
            if (currentWaveIndex >= waveComposite.firstWaveIndex && currentWaveIndex <= waveComposite.lastWaveIndex)
            {
                _currentTimerImage = waveComposite.timerCard.timerFill;

                if (isTimerOn)
                {
                    goalOffset -= cardWidth / 2;
                    _frame.SetWidth(cardWidth, _firstUpdate);
                }
                else
                {
                    waveComposite.timerCard.SetGraySprite();
                    // With the timer off, this skips past the timer card and centres the enemy
                    // cards, and the frame fits the enemies' width.
                    goalOffset -= cardWidth + waveComposite.enemiesWidth / 2;
                    _frame.SetWidth(waveComposite.enemiesWidth, _firstUpdate);
                }
                break;
            }

            waveComposite.isPast = currentWaveIndex > waveComposite.lastWaveIndex;
            // Every composite before the current one has its timer fill reset and its full width
            // added to the offset.
            waveComposite.timerCard.timerFill.fillAmount = 0;
            goalOffset -= cardWidth + spacing;
            goalOffset -= waveComposite.enemiesWidth;

            if (waveComposite.isPast)
                waveComposite.waveCards.ForEach(c => c.SetGraySprite());
        }
        
        _goalLayoutPosition.Set(goalOffset, 0);
        
        if (_firstUpdate)
        {
            _firstUpdate = false;
            _layout.anchoredPosition = _goalLayoutPosition;
        }
    }

    public static void UpdateTimer(float fill)
    {
        // When the timer is off, the fill is cleared once and the reference dropped, so later
        // calls return at the first check until UpdateCardLayout sets it again.
        if (!_instance._currentTimerImage) return;
        
        if (!_instance._isTimerOn)
        {
            _instance._currentTimerImage.fillAmount = 0;
            _instance._currentTimerImage = null;
            return;
        }
        
        _instance._currentTimerImage.fillAmount = fill;
    }

    public static void UpdateWaveCardCounter(int waveIndex)
    {
        // -1 is ignored as "no wave".
        if (waveIndex == -1) return;

        if (_instance.TryFindWaveCard(waveIndex, out var waveCard))
            waveCard.DecrementMonsters();
    }

    /// <summary>
    /// Finds the composite whose range holds the wave, then the first card in that composite whose
    /// own range holds it.
    /// </summary>
    private bool TryFindWaveCard(int waveIndex, out WaveCard waveCard)
    {
        waveCard = null;

        foreach (var waveComposite in _waveComposites)
        {
            if (waveIndex < waveComposite.firstWaveIndex || waveIndex > waveComposite.lastWaveIndex)
                continue;

            foreach (var card in waveComposite.waveCards)
            {
                if (waveIndex >= card.firstWaveIndex && waveIndex <= card.lastWaveIndex)
                {
                    waveCard = card;
                    return true;
                }
            }
        }

        return false;
    }
}

/// <summary>
/// Holds one group of waves: its card data, its created cards with the timer first, its wave range
/// and the width of its enemy cards.
/// </summary>
[System.Serializable]
public class WaveComposite
{
    public CardData[] cardsData;
    public WaveCard timerCard;
    public int firstWaveIndex;
    public int lastWaveIndex;
    public float enemiesWidth;
    public bool isPast;
    public List<WaveCard> waveCards = new List<WaveCard>();

    public WaveComposite(CardData[] cardsData, int firstWaveIndex, int lastWaveIndex)
    {
        this.cardsData = cardsData;
        this.firstWaveIndex = firstWaveIndex;
        this.lastWaveIndex = lastWaveIndex;
        // With cardWidth 100, spacing 10 and 2 cards, enemiesWidth is 220. It reads the bar's
        // static values, so it needs an instance to give a nonzero width.
        enemiesWidth = cardsData.Length * (WaveCardsBar.cardWidth + WaveCardsBar.spacing);
    }

    public void AddCard(WaveCard waveCard)
    {
        waveCards.Add(waveCard);
    }

    public class CardData
    {
        public WaveCardType waveCardType;
        public int monsterCount;
        /// <summary>
        /// -1 marks an index that has not been set yet; lastWaveIndex is filled in later by
        /// WaveCardsBar.
        /// </summary>
        public int firstWaveIndex = -1;
        public int lastWaveIndex = -1;

        public CardData(WaveCardType waveCardType, int firstWaveIndex)
        {
            this.waveCardType = waveCardType;
            this.firstWaveIndex = firstWaveIndex;
        }
        
        /// <summary>
        /// Lets "if (cardData)" serve as a null test.
        /// </summary>
        public static implicit operator bool(CardData cardData) => cardData != null;
    }
}
