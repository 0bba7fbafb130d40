/*
 * Shows one resource cost as a sprite and a count, swapping between the active and inactive
 * sprites by whether the level inventory holds that package. Initialize must run before
 * RefreshAvailability, because it finds the child image and text and stores the package. The card
 * shows the active sprite until the first refresh.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BuildingCostCard : MonoBehaviour
{
    public bool active { get; private set; }

    private Image _image;
    private Sprite _activeSprite;
    private Sprite _inactiveSprite;
    private TextMeshProUGUI _costText;
    private ResourcePackage _resourcePackage;

    public void Initialize(ResourceConfig resourceConfig, ResourcePackage resourcePackage)
    {
        _image = GetComponentInChildren<Image>();
        _costText = GetComponentInChildren<TextMeshProUGUI>();
        _resourcePackage = resourcePackage;
        _activeSprite = resourceConfig.buildingPanelActiveSprite;
        _inactiveSprite = resourceConfig.buildingPanelInactiveSprite;
        _image.overrideSprite = _activeSprite;
        _costText.text = _resourcePackage.count.ToString();
    }

    public void RefreshAvailability()
    {
        active = LevelManager.AreResourcesInInventory(_resourcePackage);
        _image.overrideSprite = active ? _activeSprite : _inactiveSprite;
    }
}
