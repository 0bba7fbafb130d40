/*
 * Shows one resource's sprite and count on a UI card, taking the sprite and sort order from the
 * shared resource configuration.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ResourceCard : MonoBehaviour
{
    public ResourceType type { get; private set; }
    public int sortingOrder { get; private set; }

    private Image _image;
    private TextMeshProUGUI _amountText;

    private void Awake()
    {
        // Each lookup takes the first matching component on this object or its children, so the
        // card expects a single image and a single text.
        _image = GetComponentInChildren<Image>();
        _amountText = GetComponentInChildren<TextMeshProUGUI>();
    }

    public void Initialize(ResourcePackage resourcePackage)
    {
        ResourceConfig resourceConfig = GameManager.GetResourceConfig(resourcePackage.type);

        sortingOrder = resourceConfig.sortingOrder;
        _image.sprite = resourceConfig.resourcePanelSprite;
        SetAmountText(resourcePackage.count);
        type = resourcePackage.type;
    }

    public void SetAmountText(int amount)
    {
        _amountText.text = amount.ToString();
    }
}
