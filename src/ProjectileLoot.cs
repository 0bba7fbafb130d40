/*
 * Serializable pairing of a debuff projectile type with a count; the empty constructor allows
 * building it field by field.
 */
using System;

[Serializable]
public class ProjectileLoot
{
    public DebuffEffectType type;
    public int count;

    public ProjectileLoot() { }

    public ProjectileLoot(DebuffEffectType type, int count)
    {
        this.type = type;
        this.count = count;
    }
}
