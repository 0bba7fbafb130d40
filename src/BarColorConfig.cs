/*
 * Pairs a BarColor value with the Color that EntityUI paints a bar.
 */
using UnityEngine;

[System.Serializable]
public class BarColorConfig
{
    public BarColor barColor;
    public Color color;
}
