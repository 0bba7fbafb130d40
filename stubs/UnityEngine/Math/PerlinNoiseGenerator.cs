// Engine stand-in: the gradient noise behind UnityEngine.Mathf.PerlinNoise, written for the game's calls.
using System;

namespace UnityEngine
{
    /// <summary>
    /// 2D gradient noise: every whole-number lattice point gets a fixed pseudo-random unit
    /// gradient (from a hash of its coordinates); a sample blends the four surrounding corners'
    /// gradient ramps with a quintic fade. The raw value lies within +-sqrt(1/2), which is mapped
    /// onto 0..1, so lattice points give exactly 0.5.
    /// </summary>
    internal static class PerlinNoiseGenerator
    {
        private const float Diagonal = 0.70710678f;

        private static readonly float[] GradientX = { 1f, -1f, 0f, 0f, Diagonal, -Diagonal, Diagonal, -Diagonal };
        private static readonly float[] GradientY = { 0f, 0f, 1f, -1f, Diagonal, Diagonal, -Diagonal, -Diagonal };

        public static float Sample(float x, float y)
        {
            if (float.IsNaN(x) || float.IsNaN(y) || float.IsInfinity(x) || float.IsInfinity(y))
            {
                return 0.5f;
            }

            double floorX = Math.Floor(x);
            double floorY = Math.Floor(y);
            int cellX = unchecked((int)(long)floorX);
            int cellY = unchecked((int)(long)floorY);
            float fx = (float)(x - floorX);
            float fy = (float)(y - floorY);

            float n00 = Ramp(cellX, cellY, fx, fy);
            float n10 = Ramp(cellX + 1, cellY, fx - 1f, fy);
            float n01 = Ramp(cellX, cellY + 1, fx, fy - 1f);
            float n11 = Ramp(cellX + 1, cellY + 1, fx - 1f, fy - 1f);

            float u = Fade(fx);
            float v = Fade(fy);
            float bottom = n00 + (n10 - n00) * u;
            float top = n01 + (n11 - n01) * u;
            float raw = bottom + (top - bottom) * v;

            float result = 0.5f + raw * (0.5f / Diagonal);
            return Mathf.Clamp01(result);
        }

        private static float Fade(float t)
        {
            return t * t * t * (t * (t * 6f - 15f) + 10f);
        }

        private static float Ramp(int cellX, int cellY, float dx, float dy)
        {
            int index = (int)(Hash(cellX, cellY) & 7u);
            return GradientX[index] * dx + GradientY[index] * dy;
        }

        private static uint Hash(int cellX, int cellY)
        {
            unchecked
            {
                uint h = (uint)cellX * 0x8DA6B343u ^ (uint)cellY * 0xD8163841u;
                h ^= h >> 15;
                h *= 0x2C1B3C6Du;
                h ^= h >> 12;
                h *= 0x297A2D39u;
                h ^= h >> 15;
                return h >> 3;
            }
        }
    }
}
