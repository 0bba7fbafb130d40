/*
 * Serializable float interval used for random picks, clamped interpolation and remapping by
 * Extensions.Remap.
 */
using System;
using UnityEngine;

[Serializable]
public class Range
{
    public float from;
    public float to;

    public Range(float from, float to)
    {
        this.from = from;
        this.to = to;
    }

    public float RandomFromRange()
    {
        return UnityEngine.Random.Range(from, to);
    }

    public float Lerp(float value)
    {
        // The factor is clamped to 0..1, so the result stays between from and to, e.g. 0.5 on 2..6
        // gives 4.
        value = Mathf.Clamp01(value);
        
        return Mathf.Lerp(from, to, value);
    }

    /// <summary>
    /// Each access returns a new 0..1 instance.
    /// </summary>
    public static Range one => new Range(0, 1);
}
