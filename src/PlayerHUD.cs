/*
 * HUD singleton that spawns resource, artifact and minion cards into their layouts and keeps them
 * in lists so later calls can refresh or switch them. Resource cards are reordered by sortingOrder
 * as they are added. Minion cards get indexes in order of creation, which callers use to change
 * their state. A danger frame follows LevelManager's combat switch, and an autosave icon shows
 * briefly on request. In debug builds, F9 hides every child canvas and reports it through
 * onUIToggle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class PlayerHUD : MonoBehaviour
{
    public static PlayerHUD instance { get; private set; }
    /// <summary>
    /// Passes true when the UI has just been hidden and false when it is shown again.
    /// </summary>
    public static event Action<bool> onUIToggle;


    [SerializeField] private Transform _artifactsLayout;
    [SerializeField] private Transform _resourceCardsLayout;
    [SerializeField] private Transform _minionsLayout;
    [SerializeField] private GameObject _resourceCardPrefab;
    [SerializeField] private GameObject _minionCardPrefab;
    [SerializeField] private Image _autosaveImage;
    [SerializeField] private TextMeshProUGUI _buildVersionText;
    [SerializeField] private Image _dangerFrame;

    

    private List<MinionCard> _minionCards;
    private List<ResourceCard> _resourceCards;

    /// <summary>
    /// Changes only through the debug-only F9 toggle.
    /// </summary>
    private bool _isUIHidden;

    private void OnEnable() => LevelManager.onCombatSwitch += OnCombatSwitch;

    private void OnDisable() => LevelManager.onCombatSwitch -= OnCombatSwitch;

    private void Awake()
    {
        instance = this;

        _minionCards = new List<MinionCard>();
        _resourceCards = new List<ResourceCard>();
    }

    private void Start()
    {
        _buildVersionText.text = GameManager.gameSettings.version;
        // The autosave icon starts hidden and appears only through DisplayAutosaveImage.
        HideAutosaveImage();
    }

    private void Update() => ToggleUIVisibility();

    public static void AddResourceCard(ResourcePackage resourcePackage)
    {
        // Artifacts go to their own layout, are still kept in the resource list for refreshes, and
        // return before sorting.
        var parent = resourcePackage.isArtifact ? instance._artifactsLayout : instance._resourceCardsLayout;
        var resourceCard = Instantiate(instance._resourceCardPrefab, parent).GetComponent<ResourceCard>();
        resourceCard.Initialize(resourcePackage);

        instance._resourceCards.Add(resourceCard);

        if (resourcePackage.isArtifact) return;

        // Cards with sortingOrder -1 are left out. The rest are placed by descending order, so
        // orders 2 and 5 give the 5 card sibling index 0 and the 2 card index 1.
        var normalResourceCards = instance._resourceCards.Where(c => c.sortingOrder != -1);
        normalResourceCards = normalResourceCards.OrderByDescending(c => c.sortingOrder);
        var resourceCardsList = normalResourceCards.ToList();
        for (int i = 0; i < resourceCardsList.Count; i++)
            resourceCardsList[i].transform.SetSiblingIndex(i);
    }

    public static int InitializeMinionCards(Sprite[] minionSprites)
    {
        // The index is the count before adding, so cards are numbered 0, 1, 2 in creation order.
        // The caller keeps the returned number for SetMinionCardsState.
        int minionIndex = instance._minionCards.Count;
        var minionCard = Instantiate(instance._minionCardPrefab, instance._minionsLayout).GetComponent<MinionCard>();
        minionCard.Initialize(minionIndex, minionSprites);

        instance._minionCards.Add(minionCard);

        return minionIndex;
    }

    public static void SetMinionCardsState(int minionIndex, int state)
    {
        // Finds the card by the index handed out in InitializeMinionCards, not by list position.
        instance._minionCards.Find(m => m.index == minionIndex).SwitchState(state);
    }

    public static void RefreshResourceCards()
    {
        // Each card reads the current count of its own resource type from LevelManager.
        instance._resourceCards.ForEach(r => r.SetAmountText(LevelManager.GetPlayerResource(r.type).count));
    }

    private void ToggleUIVisibility()
    {
        // Does anything only in debug builds, and only on the frame F9 goes down.
        if (!Debug.isDebugBuild) return;
        if (!Input.GetKeyDown(KeyCode.F9)) return;

        _isUIHidden = !_isUIHidden;
        GetComponentsInChildren<Canvas>().ForEach(c => c.enabled = !_isUIHidden);

        onUIToggle?.Invoke(_isUIHidden);
    }


    public static void DisplayAutosaveImage()
    {
        instance.ShowAutosaveImage();
        // The hide is scheduled by method name through Invoke, 2 seconds after the icon appears.
        instance.Invoke(nameof(HideAutosaveImage), 2);
    }
    private void ShowAutosaveImage() => _autosaveImage.enabled = true;
    private void HideAutosaveImage() => _autosaveImage.enabled = false;
    /// <summary>
    /// The danger frame is visible exactly while combat is on.
    /// </summary>
    private void OnCombatSwitch(bool combatOn) => _dangerFrame.enabled = combatOn;
}
