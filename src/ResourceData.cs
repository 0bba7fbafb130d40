/*
 * Serializable snapshot of an in-game resource's health and stage index, keyed by the guid of the
 * Serializator on the same GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ResourceData
{
    public string guid;
    public int health;
    public int stageIndex;

    public static IEnumerable<ResourceData> GetInitiatedResourcesData(List<IngameResource> resources)
    {
        List<ResourceData> resourcesData = new List<ResourceData>();

        foreach (IngameResource resource in resources)
        {
            // Every resource must carry a Serializator. Without one, GetComponent returns null and
            // reading guid throws.
            resourcesData.Add(new ResourceData(resource, resource.GetComponent<Serializator>().guid));
        }

        return resourcesData;
    }

    public ResourceData(IngameResource resource, string guid)
    {
        this.guid = guid;
        health = resource.health;
        stageIndex = resource.stageIndex;
    }
}
