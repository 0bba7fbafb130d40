/*
 * Serializable resource type and stack count; LootManager gives each stack its own enemy index.
 */
using System;

[Serializable]
public class ResourceLoot
{
    public ResourceType type;
    public int stackCount;

    public ResourceLoot(ResourceType type, int stackCount)
    {
        this.type = type;
        this.stackCount = stackCount;
    }
}
