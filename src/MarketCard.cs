using UnityEngine;

/// <summary>
/// World-map shop card for one tower or upgrade config. Its config is the runtime clone held by
/// the map menu of the current mode (MenuMap, or MultiplayerCampaignUI in multiplayer), so buying
/// here is what the profile saves.
/// </summary>
public class MarketCard : MonoBehaviour
{
    [SerializeField] private BuildingConfigObject _buildingConfigObject;
    [SerializeField] private Transform _cameraTarget;
    [SerializeField] private SpriteRenderer _cardSprite;
    [SerializeField] private SpriteRenderer _hiddenSprite;
    [SerializeField] private SpriteRenderer _highlightSprite;

    private BuildingConfig _buildingConfig;

    /// <summary>
    /// Looked up on first read, since the map menu creates its configs in its own Awake.
    /// </summary>
    public BuildingConfig buildingConfig
    {
        get
        {
            if (_buildingConfig == null)
            {
                _buildingConfig = GameManager.GetBuildingConfigOfType(GameManager.isMultiplayer
                    ? MultiplayerCampaignUI.allBuildingConfigs
                    : MenuMap.allBuildingConfigs, _buildingConfigObject);
            }

            return _buildingConfig;
        }
    }

    /// <summary>
    /// Falls back to the card's own transform when no camera target is assigned.
    /// </summary>
    public Transform cameraTarget => _cameraTarget ? _cameraTarget : transform;

    /// <summary>
    /// A card stays undiscovered until the level named by the config's levelCompletedRequirement
    /// (its scene name, as saved in the profile's level data) has been won. An empty requirement
    /// means the card is always shown.
    /// </summary>
    public bool isHidden
    {
        get
        {
            string requirement = buildingConfig.levelCompletedRequirement;
            if (string.IsNullOrEmpty(requirement)) return false;

            return !GameData.profileData.levelsData.Any(l => l.isLevelWon && l.levelName == requirement);
        }
    }

    private void Awake()
    {
        // Only the card the market selects is highlighted.
        SetHighlightEnabled(false);
    }

    private void Start()
    {
        RefreshCard();
    }

    public void SetHighlightEnabled(bool enabled) => _highlightSprite.enabled = enabled;

    /// <summary>
    /// Buys the config for its artifacts cost. A card already bought is left as it is. For a card
    /// not yet discovered, or without enough artifacts, the map menu shows the not-available popup
    /// instead.
    /// </summary>
    public void BuyUpgrade()
    {
        if (buildingConfig.available) return;

        if (isHidden || GameData.artifactsCount < buildingConfig.artifactsCost)
        {
            if (!GameManager.isMultiplayer)
                MenuMap.InvokeLockedContentPopup(UIPopup.BuyUpgradeNotAvailableText);
            else
                MultiplayerCampaignUI.InvokeLockedContentPopup(UIPopup.BuyUpgradeNotAvailableText);

            return;
        }

        // Set before saving, because the save collects every available upgrade config.
        buildingConfig.available = true;
        GameData.AddUpgradeAndSaveProfile(buildingConfig.artifactsCost);
        SteamAchievementsManager.SetAchievement(AchievementType.BUY_UPGRADE);

        if (!GameManager.isMultiplayer)
        {
            MenuMap.UpdateArtifactsCountText();
            MenuMap.SetBuyContainerActive(false);
        }
        else
        {
            MultiplayerCampaignUI.UpdateArtifactsCountText();
            MultiplayerCampaignUI.SetBuyContainerActive(false);
        }

        RefreshCard();
    }

    /// <summary>
    /// A hidden card shows only its hidden sprite. Otherwise the card shows the config's active
    /// tile sprite once bought and its inactive one before.
    /// </summary>
    private void RefreshCard()
    {
        bool hidden = isHidden;
        _hiddenSprite.enabled = hidden;
        _cardSprite.enabled = !hidden;
        _cardSprite.sprite = buildingConfig.available ? buildingConfig.activeTileSprite : buildingConfig.inactiveTileSprite;
    }
}
