using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Translatrone;

/// <summary>
/// One option row of an InteractionsHUBContainer: the icon of the input that picks it, the
/// option's name, the fill of a hold in progress and, for an upgrade, its cost. A disabled option
/// stays listed but dimmed, and InteractionsHUB never picks it for an input.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class InteractOption : MonoBehaviour
{
    [SerializeField] private Image _inputImage;
    [SerializeField] private Image _holdFillImage;
    [SerializeField] private TextMeshProUGUI _nameLabel;
    [SerializeField] private Image _costImage;
    [SerializeField] private TextMeshProUGUI _costLabel;
    [SerializeField, Range(0f, 1f)] private float _disabledAlpha = 0.5f;

    private CanvasGroup _canvasGroup;

    public InteractionType interactionType { get; private set; }
    public InteractOptionType interactOptionType { get; private set; }
    public bool isOptionActive { get; private set; }

    private void Awake()
    {
        _canvasGroup = GetComponent<CanvasGroup>();
    }

    /// <summary>
    /// upgradeCost is null for every option but an upgrade, and then the cost is hidden.
    /// </summary>
    public void Initialize(InteractionType interactionType, InteractOptionType interactOptionType, bool isActionEnabled, Sprite inputSprite, ResourcePackage upgradeCost)
    {
        this.interactionType = interactionType;
        this.interactOptionType = interactOptionType;

        _inputImage.sprite = inputSprite;
        // The option type's name is its translation key; without a translation the name itself
        // is shown.
        _nameLabel.text = interactOptionType.ToString().Translate();

        var hasCost = upgradeCost != null;
        _costImage.enabled = hasCost;
        _costLabel.enabled = hasCost;

        if (hasCost)
        {
            _costImage.sprite = GameManager.GetResourceConfig(upgradeCost.type).resourcePanelSprite;
            _costLabel.text = upgradeCost.count.ToString();
        }

        SetHoldImageFill(0f);
        SetOptionActive(isActionEnabled);
    }

    /// <summary>
    /// fill is the elapsed share of the hold, from 0 to 1.
    /// </summary>
    public void SetHoldImageFill(float fill)
    {
        _holdFillImage.fillAmount = fill;
    }

    /// <summary>
    /// The container calls this every frame with the option's current state.
    /// </summary>
    public void SetOptionActive(bool active)
    {
        isOptionActive = active;
        _canvasGroup.alpha = active ? 1f : _disabledAlpha;
    }
}
