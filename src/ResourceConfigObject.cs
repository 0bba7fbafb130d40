/*
 * Asset wrapper that lets a ResourceConfig be created and edited from the editor's Create menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = nameof(ResourceConfig), menuName = "BrineTia/Resource Config")]
public class ResourceConfigObject : ScriptableObject
{
    public ResourceConfig resourceConfig;
}
