/*
 * Shows the build menu card for one building at a time: its resource cost cards, damage fill bars
 * and whether it can be afforded. Initialize must run first; it stores the input manager,
 * subscribes panel, info, navigation and resource events, and keeps only non-upgrade, unblocked
 * building configs. OnDisable removes the same handlers. The panel state goes to the Animator as
 * an integer, and cost cards are rebuilt only in the InfoOff state. The confirm icon follows the
 * input device or rebinding.
 */
using System.Linq;
using TMPro;
using Translatrone;
using UnityEngine;
using UnityEngine.UI;

public class BuildPanel : MonoBehaviour
{
    #region Serialized Fields

    [SerializeField]
    private Transform _resourcesLayout;

    [SerializeField]
    private Image _buildingCardImage;

    [SerializeField]
    private Image _confirmSymbol;

    [SerializeField]
    private Image _armorFillImage;

    [SerializeField]
    private Image _fleshFillImage;
    
    [SerializeField]
    private GameObject _buildingCostCardPrefab;

    [SerializeField]
    private TextMeshProUGUI _label;
    
    [SerializeField]
    private TextMeshProUGUI _description;
    
    #endregion

    #region Non-Serialized Fields

    /// <summary>
    /// Index into _buildingConfigs; it wraps around in both directions.
    /// </summary>
    private int _buildingConfigIndex;
    
    private Animator _animator;
    
    /// <summary>
    /// The default enum value is treated as the closed panel by the toggle methods.
    /// </summary>
    private BuildPanelState _state;

    private BuildPanelState _deltaState;

    private BuildingConfig[] _buildingConfigs;

    private BuildingCostCard[] _buildingCostCards;

    private InputActionsManager _inputActionsManager;

    private const string State = "State";
    
    private const string SwitchTrigger = "Switch";
    #endregion

    #region Properties

    public bool isBuildingEnabled { get; private set; }

    public BuildingConfig currentBuildingConfig => _buildingConfigs[_buildingConfigIndex];

    #endregion

    #region Unity Methods

    private void Awake()
    {
        _animator = GetComponent<Animator>();
    }

    #endregion

    #region Methods

    public void Initialize(InputActionsManager inputActionsManager)
    {
        _inputActionsManager = inputActionsManager;
        // In multiplayer the confirm icon is set once; in single player it also follows gamepad
        // and keyboard switches.
        if (GameManager.isMultiplayer)
        {
            SwapConfirmSprite();
        }
        else
        {
            _inputActionsManager.onGamepadSwitch += SwapConfirmSprite;
            _inputActionsManager.onKeyboardSwitch += SwapConfirmSprite;
        }

        LevelManager.onResourcesChange += RefreshBuildPanel;
        InputRebindingManager.instance.onSpriteSwap += SwapConfirmSprite;
        _inputActionsManager.onBuildPanelToggle += ToggleBuildPanel;
        _inputActionsManager.onBuildingInfoToggle += ToggleBuildingInfo;
        _inputActionsManager.onBuildPanelNavigation += SwitchBuildingConfigIndex;
        _buildingConfigs = LevelManager.allBuildingConfigs.Where(b => !b.isUpgrade &&
            !LevelManager.IsBuildingConfigBlocked(b)).ToArray();
    }

    /// <summary>
    /// Uses the same multiplayer test as Initialize, so the device-switch handlers are removed only
    /// when they were added.
    /// </summary>
    private void OnDisable()
    {
        if (!GameManager.isMultiplayer)
        {
            _inputActionsManager.onGamepadSwitch -= SwapConfirmSprite;
            _inputActionsManager.onKeyboardSwitch -= SwapConfirmSprite;
        }

        LevelManager.onResourcesChange -= RefreshBuildPanel;
        InputRebindingManager.instance.onSpriteSwap -= SwapConfirmSprite;
        _inputActionsManager.onBuildPanelToggle -= ToggleBuildPanel;
        _inputActionsManager.onBuildingInfoToggle -= ToggleBuildingInfo;
        _inputActionsManager.onBuildPanelNavigation -= SwitchBuildingConfigIndex;
    }

    /// <summary>
    /// Does nothing with fewer than two configs and closes the info view first. The wrap checks
    /// only for exact hits of Length and -1, so steps must be ±1: with 3 configs, index 2 + 1
    /// becomes 0 and 0 − 1 becomes 2. Affordability is checked directly from the inventory; cards
    /// are not rebuilt here.
    /// </summary>
    private void SwitchBuildingConfigIndex(int direction)
    {
        if (_buildingConfigs.Length < 2)
        {
            return;
        }

        if (_state == BuildPanelState.InfoOn)
        {
            ToggleBuildingInfo();
        }

        _buildingConfigIndex += direction;
        if (_buildingConfigIndex == _buildingConfigs.Length)
        {
            _buildingConfigIndex = 0;
        }
        if (_buildingConfigIndex == -1)
        {
            _buildingConfigIndex = _buildingConfigs.Length - 1;
        }

        isBuildingEnabled = LevelManager.AreResourcesInInventory(currentBuildingConfig);
        _animator.SetTrigger(SwitchTrigger);
    }

    /// <summary>
    /// Ignored while the panel is closed; otherwise flips between InfoOn and InfoOff.
    /// </summary>
    private void ToggleBuildingInfo()
    {
        if (_state == default)
        {
            return;
        }
        SetBuildPanelState(_state == BuildPanelState.InfoOn
            ? BuildPanelState.InfoOff
            : BuildPanelState.InfoOn);
    }

    public void ToggleBuildPanel()
    {
        SetBuildPanelState(_state == default 
            ? BuildPanelState.InfoOff 
            : default);
    }

    /// <summary>
    /// Clearing a pending Switch trigger keeps a queued switch animation from firing after the
    /// state change.
    /// </summary>
    public void SetBuildPanelState(BuildPanelState state)
    {
        _state = state;
        CreateAndUpdateCard();
        _animator.ResetTrigger(SwitchTrigger);
        _animator.SetInteger(State, (int) _state);
    }

    /// <summary>
    /// Destroys the previous cost cards, then creates one card per resource cost under the layout
    /// before setting the damage fills and refreshing.
    /// </summary>
    private void CreateAndUpdateCard()
    {
        if (_state != BuildPanelState.InfoOff)
        {
            return;
        }
        if (_buildingCostCards is not null)
        {
            _buildingCostCards.ForEach(c => Destroy(c.gameObject));
        }
        _buildingCostCards = new BuildingCostCard[currentBuildingConfig.resourceCost.Length];
        for (int i = 0; i < _buildingCostCards.Length; i++)
        {
            ResourcePackage resourcePackage = currentBuildingConfig.resourceCost[i];
            _buildingCostCards[i] = Instantiate(_buildingCostCardPrefab, _resourcesLayout)
                .GetComponent<BuildingCostCard>();
            _buildingCostCards[i].Initialize(GameManager.GetResourceConfig(resourcePackage.type), resourcePackage);
        }
        _armorFillImage.fillAmount = currentBuildingConfig.armorDamageFill;
        _fleshFillImage.fillAmount = currentBuildingConfig.fleshDamageFill;
        RefreshBuildPanel();
    }

    /// <summary>
    /// Runs on every resource change. A building counts as enabled only if every card is active;
    /// All is true for an empty array, so a building with no cost is enabled.
    /// </summary>
    private void RefreshBuildPanel()
    {
        if (_state != BuildPanelState.InfoOff)
        {
            return;
        }
        _buildingCostCards.ForEach(c => c.RefreshAvailability());
        isBuildingEnabled = _buildingCostCards.All(c => c.active);
        _buildingCardImage.overrideSprite = isBuildingEnabled ? currentBuildingConfig.activeTileSprite :
            currentBuildingConfig.inactiveTileSprite;
    }

    private void SwapConfirmSprite()
    {
        InputSprite[] inputSprites = InputRebindingManager.GetCurrentInputSprites(_inputActionsManager);
        _confirmSymbol.overrideSprite = InputRebindingManager.GetInputSprite(inputSprites,
            InteractionType.PrimaryAction);
    }
    
    /// <summary>
    /// Rebinding event handler; it reacts only to the interaction type with the enum's default
    /// value.
    /// </summary>
    private void SwapConfirmSprite(InteractionType interactionType, InputSprite inputSprite)
    {
        if (interactionType != default)
        {
            return;
        }
        _confirmSymbol.overrideSprite = inputSprite.sprite;
    }

    private void SwapBuildingCardGraphics()
    {
        CreateAndUpdateCard();
        SetProperDescriptionText();
    }

    private void SetProperDescriptionText()
    {
        string label = currentBuildingConfig.cardName;
        string description = currentBuildingConfig.cardDescription;
        // A found translation supplies the label at index 0 and the description at index 1;
        // otherwise the config's own text is kept.
        if (TranslationsManager.TryGetTranslation(currentBuildingConfig.translationKey, out string[] translations))
        {
            label = translations[0];
            description = translations[1];
        }

        _label.text = label;
        _description.text = description;
    }
    #endregion
}
