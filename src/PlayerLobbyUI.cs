/*
 * Lobby panel for one of two players, used to choose a player skin and a minion skin from six
 * slots shared through MultiplayerLobby.skinIndexes, where an enabled flag means the slot is free.
 * SwitchToCharactersSelection picks the mode: in full mode arrow buttons cycle through free slots,
 * the prologue assigns fixed slots by player index, and the demo takes the next free slots. Taking
 * a slot frees the one held before and claims the new one, so the two panels never hold the same
 * slot. The apply button appears once both skins are set, and applying records this player's
 * readiness with the lobby.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerLobbyUI : MultiplayerUIBase
{
    /// <summary>
    /// Set only by ApplySkinsSettings, after the player confirms.
    /// </summary>
    public bool areSkinsSelected { get; private set; }
    public int playerIndex => _playerIndex;
    public SkinsData skinsData { get; private set; }

    /// <summary>
    /// Limited to 0 or 1. The prologue uses it to choose which fixed pair of skins to assign.
    /// </summary>
    [SerializeField, Range(0, 1)] int _playerIndex;

    [SerializeField] Image _notJoinedImage;
    [SerializeField] Image _joinedImage;
    [SerializeField] TMPro.TextMeshProUGUI _statusText;

    [SerializeField] Image _playerPortraitImage;
    [SerializeField] Image _minionPortraitImage;
    [SerializeField] MultiplayerButton _leftPlayerSkinButton;
    [SerializeField] MultiplayerButton _rightPlayerSkinButton;
    [SerializeField] MultiplayerButton _leftMinionSkinButton;
    [SerializeField] MultiplayerButton _rightMinionSkinButton;
    [SerializeField] MultiplayerButton _applySkinsButton;

    /// <summary>
    /// Each button passes a SkinsData field by ref, so TrySetSkinIndex writes the chosen slot
    /// straight into skinsData.
    /// </summary>
    private UnityEngine.Events.UnityAction leftPlayerSkinButtonAction => () => UpdateSkinIndexOnLeft(ref skinsData.playerSkinIndex, _playerPortraitImage, true);
    private UnityEngine.Events.UnityAction rightPlayerSkinButtonAction => () => UpdateSkinIndexOnRight(ref skinsData.playerSkinIndex, _playerPortraitImage, true);
    private UnityEngine.Events.UnityAction leftMinionSkinButtonAction => () => UpdateSkinIndexOnLeft(ref skinsData.minionSkinIndex, _minionPortraitImage, false);
    private UnityEngine.Events.UnityAction rightMinionSkinButtonAction => () => UpdateSkinIndexOnRight(ref skinsData.minionSkinIndex, _minionPortraitImage, false);
    private UnityEngine.Events.UnityAction applySkinsButtonAction => () => ApplySkinsSettings();

    protected override void Awake()
    {
        base.Awake();

        // Both skin indexes start at -1, meaning unset, which TrySetSkinIndex and
        // ActivateApplySkinButton depend on.
        skinsData = new SkinsData(playerIndex);
    }

    protected override void Start()
    {
        base.Start();
            
        // The apply button starts hidden. The selection modes, or ActivateApplySkinButton, bring
        // it back.
        _applySkinsButton.gameObject.SetActive(false);
        // Outside full mode skins are chosen automatically, so the arrow buttons are removed.
        if (!GameManager.isFull) DisableSkinButtons();
    }

    public override void Initialize(params InputActionsManager[] inputActionsManager)
    {
        base.Initialize(inputActionsManager);

        _notJoinedImage.enabled = false;
        _joinedImage.enabled = true;
        _statusText.enabled = false;
    }

    public void SwitchToCharactersSelection()
    {
        if (GameManager.isFull) OnFullMultiplayer();
        
        else if(GameManager.isPrologue) OnPrologMultiplayer();

        else OnDemoMultiplayer();
    }

    private void DisableSkinButtons()
    {
        _leftPlayerSkinButton.gameObject.SetActive(false);
        _rightPlayerSkinButton.gameObject.SetActive(false);
        _leftMinionSkinButton.gameObject.SetActive(false);
        _rightMinionSkinButton.gameObject.SetActive(false);
    }
    private void OnFullMultiplayer()
    {
        _leftPlayerSkinButton.Initialize(leftPlayerSkinButtonAction);
        _rightPlayerSkinButton.Initialize(rightPlayerSkinButtonAction);
        _leftMinionSkinButton.Initialize(leftMinionSkinButtonAction);
        _rightMinionSkinButton.Initialize(rightMinionSkinButtonAction);

        _applySkinsButton.Initialize(applySkinsButtonAction);
        // The apply button gets its action but is set inactive until both skins are chosen.
        _applySkinsButton.SetActive(false);

        SelectButton(_leftPlayerSkinButton);
    }
    private void OnPrologMultiplayer()
    {
        _applySkinsButton.gameObject.SetActive(true);
        _applySkinsButton.Initialize(applySkinsButtonAction);

        // Player 0 gets player slot 1 and minion slot 4, and player 1 gets slots 2 and 3. If a
        // slot is taken, TrySetSkinIndex leaves the index unchanged.
        if (playerIndex == 0)
        {
            SetSkinWithIndex(ref skinsData.playerSkinIndex, 1, _playerPortraitImage, true);
            SetSkinWithIndex(ref skinsData.minionSkinIndex, 4, _minionPortraitImage, false);
        }
        else
        {
            SetSkinWithIndex(ref skinsData.playerSkinIndex, 2, _playerPortraitImage, true);
            SetSkinWithIndex(ref skinsData.minionSkinIndex, 3, _minionPortraitImage, false);
        }

        SelectButton(_applySkinsButton);
    }
      private void OnDemoMultiplayer()
    {
        _applySkinsButton.gameObject.SetActive(true);
        _applySkinsButton.Initialize(applySkinsButtonAction);

        // Starting from -1, the search begins at slot 0, so each skin takes the lowest free slot:
        // with slot 0 taken, slot 1.
        UpdateSkinIndexOnRight(ref skinsData.playerSkinIndex, _playerPortraitImage, true);
        UpdateSkinIndexOnRight(ref skinsData.minionSkinIndex, _minionPortraitImage, false);

        SelectButton(_applySkinsButton);
    }

    /// <summary>
    /// Marks selection done, hides the apply button so it can't be pressed again, reports
    /// readiness, then clears the selection.
    /// </summary>
    private void ApplySkinsSettings()
    {
        areSkinsSelected = true;
        _applySkinsButton.gameObject.SetActive(false);
        MultiplayerLobby.RegisterPlayerReadiness();
        DeselectButton();
    }

    private void SetSkinWithIndex(ref int indexReference, int index, Image portraitImage, bool player)
    {
        TrySetSkinIndex(ref indexReference, index, out bool _);
        // The portrait arrays are indexed by slot, so the image always shows whatever
        // indexReference holds after the attempt.
        portraitImage.overrideSprite = player ? MultiplayerLobby.playerPortraits[indexReference] : MultiplayerLobby.minionPortraits[indexReference];
    }
    /// <summary>
    /// Searches downward from the slot below the current one to 0, then wraps from 5 down to just
    /// above the current slot. From 2, with 1 and 0 taken and 5 free, it picks 5. If no slot is
    /// free, the index stays and the same portrait is set again.
    /// </summary>
    private void UpdateSkinIndexOnLeft(ref int indexReference, Image portraitImage, bool player)
    {
        bool isIndexFound = false;

        for (int i = indexReference - 1; i >= 0; i--)
            if (TrySetSkinIndex(ref indexReference, i, out isIndexFound))
                break;

        // From -1 the first loop does not run and this one scans 5 down to 0.
        if (!isIndexFound)
            for (int i = 5; i > indexReference; i--)
                if (TrySetSkinIndex(ref indexReference, i, out isIndexFound))
                    break;

        portraitImage.overrideSprite = player ? MultiplayerLobby.playerPortraits[indexReference] : MultiplayerLobby.minionPortraits[indexReference];
    }
    /// <summary>
    /// Searches upward from the slot after the current one to 5, then wraps from 0 to just below
    /// it. From 4, with 5 taken and 0 free, it picks 0.
    /// </summary>
    private void UpdateSkinIndexOnRight(ref int indexReference, Image portraitImage, bool player)
    {
        bool isIndexFound = false;

        for (int i = indexReference + 1; i < 6; i++)
            if (TrySetSkinIndex(ref indexReference, i, out isIndexFound))
                break;

        if (!isIndexFound)
            for (int i = 0; i < indexReference; i++)
                if (TrySetSkinIndex(ref indexReference, i, out isIndexFound))
                    break;

        portraitImage.overrideSprite = player ? MultiplayerLobby.playerPortraits[indexReference] : MultiplayerLobby.minionPortraits[indexReference];
    }
    /// <summary>
    /// Returns false and changes nothing when the target slot is taken. Otherwise it frees the slot
    /// held before (or, from -1, tries to show the apply button), then claims the target slot.
    /// </summary>
    private bool TrySetSkinIndex(ref int indexReference, int index, out bool isIndexFound)
    {
        isIndexFound = false;
        if (!MultiplayerLobby.skinIndexes[index].enabled) return false;

        var indexToDisable = indexReference;
        // Updated before ActivateApplySkinButton runs, so areSet already sees the new value. In
        // the prologue the player skin is set first and fails the check, and the minion skin then
        // passes it.
        indexReference = index;

        if (indexToDisable == -1)
            ActivateApplySkinButton();
        else
            MultiplayerLobby.skinIndexes[indexToDisable].enabled = true;

        MultiplayerLobby.skinIndexes[indexReference].enabled = false;

        isIndexFound = true;
        return true;
    }
    private void ActivateApplySkinButton()
    {
        // Runs only when a skin leaves -1, and shows the button only once both skins are set.
        if (!skinsData.areSet) return;

        _applySkinsButton.gameObject.SetActive(true);
        _applySkinsButton.SetActive(true);
    }
}
