/*
 * Wraps one BuildingConfig in a ScriptableObject asset that can be created from the editor's asset
 * menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "BuildingConfig", menuName = "BrineTia/Building Config", order = 0)]
public class BuildingConfigObject : ScriptableObject
{
    public BuildingConfig buildingConfig;
}
