/// <summary>
/// One entry of a TutorialEvent: a scene entity and the interaction the event asks for on it.
/// ApplyBuilding names no entity, since the building shadow exists only at runtime. Unspecified
/// asks for no interaction: the entity's own end (a monster killed) or, for the player base, its
/// move to the next waypoint.
/// </summary>
[System.Serializable]
public class EventEntity
{
    public EntityBase entity;
    public InteractOptionType interactOptionType;
}
