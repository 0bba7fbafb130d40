/*
 * Serializable settings for one repeating animation: the trigger name, its random delay range and
 * its hold flag.
 */
using System;

[Serializable]
public class ExtraAnimation
{
    public string trigger;
    public Range timeRange;

    public bool skipOnTemporaryHold;
}
