/*
 * Serializable data for one building kind or upgrade: card texts, unlock conditions, prefabs for
 * the shadow, site and finished building, tile sprites, audio clips, resource cost and two
 * damage-fill ratios. The copy constructor copies every field, but arrays and Unity objects are
 * shared by reference. As a result, the clip and resource-cost arrays of a copy still point at the
 * source's arrays. GetClonesOfBuildingConfigs uses it to turn ScriptableObject assets into
 * separate instances, so changing a clone's scalar fields leaves the assets untouched.
 */
using UnityEngine;
using System;

[Serializable]
public class BuildingConfig
{
    public string translationKey;
    public string cardName;
    public string cardDescription;

    public bool available;
    public string levelCompletedRequirement;
    public int artifactsCost;
    public int sortingOrder;

    [Range(0, 1.0f)] public float armorDamageFill = 0.5f;
    [Range(0, 1.0f)] public float fleshDamageFill = 0.5f;

    public BuildingType buildingType;
    public AchievementType achievementType;
    public GameObject shadowPrefab;
    public GameObject buildingSitePrefab;
    public GameObject buildingPrefab;

    public Sprite activeTileSprite;
    public Sprite inactiveTileSprite;

    public BuildingUpgradeType upgradeType;
    public BuildingUpgradeType possibleUpgradeType;

    public AudioClip[] fireClips;
    public AudioClip[] destructionClips;

    /// <summary>
    /// upgradeType names the upgrade this config is, and possibleUpgradeType names the one it can
    /// become. Unspecified means none in both.
    /// </summary>
    public bool isUpgrade => upgradeType != BuildingUpgradeType.Unspecified;
    public bool isPossibleUpgrade => possibleUpgradeType != BuildingUpgradeType.Unspecified;

    public ResourcePackage[] resourceCost;

    /// <summary>
    /// Declaring the copy constructor removes the implicit parameterless one, so it is written out
    /// here.
    /// </summary>
    public BuildingConfig() {}

    public BuildingConfig(BuildingConfig buildingConfig)
    {
        translationKey = buildingConfig.translationKey;
        cardName = buildingConfig.cardName;
        cardDescription = buildingConfig.cardDescription;

        available = buildingConfig.available;
        levelCompletedRequirement = buildingConfig.levelCompletedRequirement;
        artifactsCost = buildingConfig.artifactsCost;
        sortingOrder = buildingConfig.sortingOrder;

        armorDamageFill = buildingConfig.armorDamageFill;
        fleshDamageFill = buildingConfig.fleshDamageFill;

        buildingType = buildingConfig.buildingType;
        achievementType = buildingConfig.achievementType;
        shadowPrefab = buildingConfig.shadowPrefab;
        buildingSitePrefab = buildingConfig.buildingSitePrefab;
        buildingPrefab = buildingConfig.buildingPrefab;

        fireClips = buildingConfig.fireClips;
        destructionClips = buildingConfig.destructionClips;

        activeTileSprite = buildingConfig.activeTileSprite;
        inactiveTileSprite = buildingConfig.inactiveTileSprite;

        resourceCost = buildingConfig.resourceCost;

        upgradeType = buildingConfig.upgradeType;
        possibleUpgradeType = buildingConfig.possibleUpgradeType;
    }

    public static BuildingConfig[] GetClonesOfBuildingConfigs(BuildingConfigObject[] buildingConfigObjects)
    {
        // The output has the same length and order as the assets, and a null asset entry throws
        // when its buildingConfig is read.
        BuildingConfig[] buildingConfigs = new BuildingConfig[buildingConfigObjects.Length];

        for(int i = 0; i < buildingConfigs.Length; i++)
        {
            buildingConfigs[i] = new BuildingConfig(buildingConfigObjects[i].buildingConfig);
        }

        return buildingConfigs;
    }
}
