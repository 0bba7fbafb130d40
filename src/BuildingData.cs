/*
 * Serializable snapshot of a placed building: its config's type and upgrade type, whether it is a
 * site, its health, the site complexity and the x and z of its position. The static helper maps
 * buildings into a list in the same order.
 */
using System.Collections.Generic;
using System;

[Serializable]
public class BuildingData
{
    public BuildingType buildingType;
    public BuildingUpgradeType upgradeType;
    public bool isBuildingSite;
    public int health;
    public int complexity;
    public float x;
    public float z;

    public BuildingData(Building building)
    {
        buildingType = building.buildingConfig.buildingType;
        upgradeType = building.buildingConfig.upgradeType;
        isBuildingSite = building.isBuildingSite;
        health = building.health;
        // Complexity is read only from sites and is 0 for everything else. The cast relies on
        // isBuildingSite marking an actual BuildingSite.
        complexity = isBuildingSite ? (building as BuildingSite).complexity : 0;
        x = building.transform.position.x;
        z = building.transform.position.z;
    }

    public static IEnumerable<BuildingData> GetInitiatedBuildingsData(IEnumerable<Building> buildings)
    {
        var buildingsData = new List<BuildingData>();

        foreach(Building building in buildings)
        {
            buildingsData.Add(new BuildingData(building));
        }

        return buildingsData;
    }
}
