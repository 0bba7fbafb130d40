/*
 * Keeps only the building type and upgrade type of each config as a small serializable record. The
 * static helper maps a sequence of configs into an array in the same order.
 */
using System.Collections.Generic;
using System;

[Serializable]
public class BuildingConfigData
{
    public BuildingType buildingType;
    public BuildingUpgradeType upgradeType;

    public BuildingConfigData(BuildingConfig buildingConfig)
    {
        buildingType = buildingConfig.buildingType;
        upgradeType = buildingConfig.upgradeType;
    }

    public static BuildingConfigData[] GetInitiatedBuildingConfigsData(IEnumerable<BuildingConfig> buildingConfigs)
    {
        var buildingConfigsData = new List<BuildingConfigData>();

        foreach(BuildingConfig buildingConfig in buildingConfigs)
        {
            buildingConfigsData.Add(new BuildingConfigData(buildingConfig));
        }

        return buildingConfigsData.ToArray();
    }
}
