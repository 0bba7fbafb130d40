/*
 * A serializable pair of resource type and count, with a copy constructor and a helper that copies
 * an array entry by entry, so edits to the clones leave the source packages untouched.
 */
using UnityEngine;

[System.Serializable]
public class ResourcePackage
{
    public ResourceType type;
    public int count;

    public ResourcePackage(ResourceType type, int count)
    {
        this.type = type;
        this.count = count;
    }

    public ResourcePackage(ResourcePackage resourcePackage)
    {
        this.type = resourcePackage.type;
        this.count = resourcePackage.count;
    }

    public static ResourcePackage[] GetClonesOfResourcePackages(ResourcePackage[] resourcePackageArray)
    {
        ResourcePackage[] clonedResourcePackages = new ResourcePackage[resourcePackageArray.Length];

        for (int i = 0; i < clonedResourcePackages.Length; i++)
        {
            clonedResourcePackages[i] = new ResourcePackage(resourcePackageArray[i]);
        }

        return clonedResourcePackages;
    }

    /// <summary>
    /// True only for the Artifact type.
    /// </summary>
    public bool isArtifact { get => type == ResourceType.Artifact; }
}
