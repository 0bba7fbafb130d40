// Engine stand-in: UnityEngine.Color (Unity's RGBA float color), written for the game's calls.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// An RGBA color with float components, normally 0..1. == compares like Vector4 (components
    /// closer than 1e-5 count as equal); Equals compares exactly. Converts implicitly to and from
    /// Vector4.
    /// </summary>
    [Serializable]
    public struct Color : IEquatable<Color>, IFormattable
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        /// <summary>An opaque color (alpha 1).</summary>
        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = 1f;
        }

        public float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return r;
                    case 1: return g;
                    case 2: return b;
                    case 3: return a;
                    default: throw new IndexOutOfRangeException("Invalid Color index(" + index + ")!");
                }
            }
            set
            {
                switch (index)
                {
                    case 0: r = value; break;
                    case 1: g = value; break;
                    case 2: b = value; break;
                    case 3: a = value; break;
                    default: throw new IndexOutOfRangeException("Invalid Color index(" + index + ")!");
                }
            }
        }

        // ---- named colors ----

        public static Color red { get { return new Color(1f, 0f, 0f, 1f); } }
        public static Color green { get { return new Color(0f, 1f, 0f, 1f); } }
        public static Color blue { get { return new Color(0f, 0f, 1f, 1f); } }
        public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
        public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }
        public static Color yellow { get { return new Color(1f, 0.92156863f, 0.015686275f, 1f); } }
        public static Color cyan { get { return new Color(0f, 1f, 1f, 1f); } }
        public static Color magenta { get { return new Color(1f, 0f, 1f, 1f); } }
        public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }
        public static Color grey { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }
        public static Color clear { get { return new Color(0f, 0f, 0f, 0f); } }

        // ---- derived values ----

        /// <summary>Perceived brightness: 0.299 r + 0.587 g + 0.114 b.</summary>
        public float grayscale { get { return 0.299f * r + 0.587f * g + 0.114f * b; } }

        public float maxColorComponent { get { return Math.Max(Math.Max(r, g), b); } }

        public static Color Lerp(Color a, Color b, float t)
        {
            return LerpUnclamped(a, b, Mathf.Clamp01(t));
        }

        public static Color LerpUnclamped(Color a, Color b, float t)
        {
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        /// <summary>Hue, saturation and value (each 0..1) of an RGB color.</summary>
        public static void RGBToHSV(Color rgbColor, out float H, out float S, out float V)
        {
            float max = Math.Max(rgbColor.r, Math.Max(rgbColor.g, rgbColor.b));
            float min = Math.Min(rgbColor.r, Math.Min(rgbColor.g, rgbColor.b));
            float range = max - min;
            V = max;
            S = max > 0f ? range / max : 0f;
            if (range <= 0f)
            {
                H = 0f;
                return;
            }
            float hue;
            if (max == rgbColor.r)
            {
                hue = (rgbColor.g - rgbColor.b) / range;
            }
            else if (max == rgbColor.g)
            {
                hue = 2f + (rgbColor.b - rgbColor.r) / range;
            }
            else
            {
                hue = 4f + (rgbColor.r - rgbColor.g) / range;
            }
            hue /= 6f;
            if (hue < 0f)
            {
                hue += 1f;
            }
            H = hue;
        }

        public static Color HSVToRGB(float H, float S, float V)
        {
            return HSVToRGB(H, S, V, true);
        }

        /// <summary>The opaque RGB color of a hue, saturation and value (each 0..1).</summary>
        public static Color HSVToRGB(float H, float S, float V, bool hdr)
        {
            if (S <= 0f)
            {
                return new Color(V, V, V, 1f);
            }
            float sector = (H - (float)Math.Floor(H)) * 6f;
            int index = (int)Math.Floor(sector);
            float fraction = sector - index;
            float p = V * (1f - S);
            float q = V * (1f - S * fraction);
            float t = V * (1f - S * (1f - fraction));
            Color result;
            switch (index % 6)
            {
                case 0: result = new Color(V, t, p, 1f); break;
                case 1: result = new Color(q, V, p, 1f); break;
                case 2: result = new Color(p, V, t, 1f); break;
                case 3: result = new Color(p, q, V, 1f); break;
                case 4: result = new Color(t, p, V, 1f); break;
                default: result = new Color(V, p, q, 1f); break;
            }
            if (!hdr)
            {
                result.r = Mathf.Clamp01(result.r);
                result.g = Mathf.Clamp01(result.g);
                result.b = Mathf.Clamp01(result.b);
            }
            return result;
        }

        // ---- conversions ----

        public static implicit operator Vector4(Color c)
        {
            return new Vector4(c.r, c.g, c.b, c.a);
        }

        public static implicit operator Color(Vector4 v)
        {
            return new Color(v.x, v.y, v.z, v.w);
        }

        // ---- operators ----

        public static Color operator +(Color a, Color b)
        {
            return new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);
        }

        public static Color operator -(Color a, Color b)
        {
            return new Color(a.r - b.r, a.g - b.g, a.b - b.b, a.a - b.a);
        }

        public static Color operator *(Color a, Color b)
        {
            return new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a);
        }

        public static Color operator *(Color a, float f)
        {
            return new Color(a.r * f, a.g * f, a.b * f, a.a * f);
        }

        public static Color operator *(float f, Color a)
        {
            return new Color(a.r * f, a.g * f, a.b * f, a.a * f);
        }

        public static Color operator /(Color a, float f)
        {
            return new Color(a.r / f, a.g / f, a.b / f, a.a / f);
        }

        public static bool operator ==(Color lhs, Color rhs)
        {
            return (Vector4)lhs == (Vector4)rhs;
        }

        public static bool operator !=(Color lhs, Color rhs)
        {
            return !(lhs == rhs);
        }

        // ---- equality and text ----

        public bool Equals(Color other)
        {
            return r == other.r && g == other.g && b == other.b && a == other.a;
        }

        public override bool Equals(object other)
        {
            return other is Color color && Equals(color);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(r, g, b, a);
        }

        public override string ToString()
        {
            return ToString(null, null);
        }

        public string ToString(string format)
        {
            return ToString(format, null);
        }

        /// <summary>"RGBA(r, g, b, a)" with three decimals unless another format is given.</summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format))
            {
                format = "F3";
            }
            if (formatProvider == null)
            {
                formatProvider = CultureInfo.InvariantCulture.NumberFormat;
            }
            return "RGBA(" + r.ToString(format, formatProvider) + ", " + g.ToString(format, formatProvider) + ", "
                + b.ToString(format, formatProvider) + ", " + a.ToString(format, formatProvider) + ")";
        }
    }
}
