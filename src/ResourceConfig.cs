/*
 * Groups a resource type with its sort order, its large-version flag and threshold, and its
 * sprites. GetClonesOfResourceConfigs builds a fresh ResourceConfig from each asset's data, in the
 * same order. Edits to those copies therefore do not write back into the assets.
 */
using UnityEngine;

[System.Serializable]
public class ResourceConfig
{
    public ResourceType type;
    public int sortingOrder;

    public bool hasLargeVersion;
    public Sprite carryingSprite;

    public int largeThreshold;
    public Sprite largeCarryingSprite;

    public Sprite resourcePanelSprite;

    public Sprite buildingPanelActiveSprite;
    public Sprite buildingPanelInactiveSprite;

    /// <summary>
    /// Copies every field one by one. The sprites are object references, so the copies share the
    /// same Sprite assets.
    /// </summary>
    public ResourceConfig(ResourceConfig resourceConfig)
    {
        type = resourceConfig.type;
        sortingOrder = resourceConfig.sortingOrder;
        hasLargeVersion = resourceConfig.hasLargeVersion;
        largeThreshold = resourceConfig.largeThreshold;
        carryingSprite = resourceConfig.carryingSprite;
        largeCarryingSprite = resourceConfig.largeCarryingSprite;
        resourcePanelSprite = resourceConfig.resourcePanelSprite;
        buildingPanelActiveSprite = resourceConfig.buildingPanelActiveSprite;
        buildingPanelInactiveSprite = resourceConfig.buildingPanelInactiveSprite;
    }

    /// <summary>
    /// An empty input gives an empty array. A null entry, or an entry with a null resourceConfig,
    /// throws.
    /// </summary>
    public static ResourceConfig[] GetClonesOfResourceConfigs(ResourceConfigObject[] resourceConfigObjects)
    {
        ResourceConfig[] resourceConfigs = new ResourceConfig[resourceConfigObjects.Length];

        for (int i = 0; i < resourceConfigs.Length; i++)
        {
            resourceConfigs[i] = new ResourceConfig(resourceConfigObjects[i].resourceConfig);
        }

        return resourceConfigs;
    }
}
