// Engine stand-in: the processors, composites and interactions of Unity's Input System, as named in an action's or a
// binding's "processors"/"interactions" strings and in composite paths ("2DVector(mode=2)", "Hold(duration=0.5)").
// Processors: invert, invertVector2, scale, scaleVector2, clamp, normalize, normalizeVector2, axisDeadzone,
// stickDeadzone. Composites: 2DVector (Dpad), 1DAxis (Axis), ButtonWithOneModifier/OneModifier,
// ButtonWithTwoModifiers/TwoModifiers. Interactions: Press, Hold, Tap, SlowTap (MultiTap is read as Tap).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.InputSystem
{
    internal struct NameAndParameters
    {
        public string Name;
        public Dictionary<string, string> Parameters;

        public float GetFloat(string key, float fallback)
        {
            if (Parameters != null && Parameters.TryGetValue(key, out var s)
                && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v))
                return v;
            if (Parameters != null && Parameters.TryGetValue(key, out s) && bool.TryParse(s, out var b))
                return b ? 1f : 0f;
            return fallback;
        }

        public bool GetBool(string key, bool fallback)
        {
            if (Parameters == null || !Parameters.TryGetValue(key, out var s))
                return fallback;
            if (bool.TryParse(s, out var b))
                return b;
            if (float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var f))
                return f != 0f;
            return fallback;
        }

        /// <summary>"name(a=1,b=2), other" → two entries.</summary>
        public static List<NameAndParameters> ParseList(string text)
        {
            var result = new List<NameAndParameters>();
            if (string.IsNullOrWhiteSpace(text))
                return result;
            int depth = 0;
            int start = 0;
            for (int i = 0; i <= text.Length; i++)
            {
                if (i < text.Length)
                {
                    char c = text[i];
                    if (c == '(')
                        depth++;
                    else if (c == ')')
                        depth--;
                    if (!((c == ',' || c == ';') && depth == 0))
                        continue;
                }
                var item = text.Substring(start, i - start).Trim();
                if (item.Length > 0)
                    result.Add(Parse(item));
                start = i + 1;
            }
            return result;
        }

        public static NameAndParameters Parse(string text)
        {
            var result = new NameAndParameters { Parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) };
            text = text.Trim();
            int open = text.IndexOf('(');
            if (open < 0)
            {
                result.Name = text;
                return result;
            }
            result.Name = text.Substring(0, open).Trim();
            int close = text.LastIndexOf(')');
            if (close < open)
                close = text.Length;
            foreach (var pair in text.Substring(open + 1, close - open - 1).Split(','))
            {
                var kv = pair.Split('=');
                if (kv.Length == 2)
                    result.Parameters[kv[0].Trim()] = kv[1].Trim();
                else if (kv[0].Trim().Length > 0)
                    result.Parameters[kv[0].Trim()] = "true";
            }
            return result;
        }
    }

    internal enum InteractionKind
    {
        Default,
        Press,
        Hold,
        Tap,
        SlowTap
    }

    internal struct InteractionSpec
    {
        public InteractionKind Kind;
        public float Duration;
        public float PressPoint;
        public int Behavior;
        public string Name;
    }

    internal static class InputProcessing
    {
        private static readonly HashSet<string> _warned = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        private static void WarnOnce(string what)
        {
            if (_warned.Add(what))
                Debug.LogWarning("Input System stand-in: '" + what + "' is not modelled and is ignored.");
        }

        public static Vector2 StickDeadzone(Vector2 value, float min, float max)
        {
            float m = value.magnitude;
            if (m <= 0f)
                return Vector2.zero;
            float adjusted = AxisDeadzone(m, min, max);
            if (adjusted == 0f)
                return Vector2.zero;
            return value * (adjusted / m);
        }

        public static float AxisDeadzone(float value, float min, float max)
        {
            float abs = Math.Abs(value);
            if (abs < min)
                return 0f;
            if (abs > max)
                return Math.Sign(value);
            return Math.Sign(value) * ((abs - min) / (max - min));
        }

        public static object Apply(object value, string processors)
        {
            if (value == null || string.IsNullOrWhiteSpace(processors))
                return value;
            foreach (var p in NameAndParameters.ParseList(processors))
                value = ApplyOne(value, p);
            return value;
        }

        private static object ApplyOne(object value, NameAndParameters p)
        {
            var settings = InputSystem.settings;
            switch (p.Name.ToLowerInvariant())
            {
                case "invert":
                    if (value is float f)
                        return -f;
                    if (value is Vector2 v)
                        return -v;
                    return value;
                case "invertvector2":
                    if (value is Vector2 iv)
                        return new Vector2(p.GetBool("invertX", true) ? -iv.x : iv.x, p.GetBool("invertY", true) ? -iv.y : iv.y);
                    return value;
                case "scale":
                    if (value is float sf)
                        return sf * p.GetFloat("factor", 1f);
                    return value;
                case "scalevector2":
                    if (value is Vector2 sv)
                        return new Vector2(sv.x * p.GetFloat("x", 1f), sv.y * p.GetFloat("y", 1f));
                    return value;
                case "clamp":
                    if (value is float cf)
                        return Mathf.Clamp(cf, p.GetFloat("min", 0f), p.GetFloat("max", 0f));
                    return value;
                case "normalize":
                    if (value is float nf)
                    {
                        float min = p.GetFloat("min", 0f);
                        float max = p.GetFloat("max", 1f);
                        float zero = p.GetFloat("zero", min);
                        if (max == min)
                            return 0f;
                        if (zero > min)
                        {
                            if (nf >= zero)
                                return (nf - zero) / (max - zero);
                            return -(zero - nf) / (zero - min);
                        }
                        return (nf - min) / (max - min);
                    }
                    return value;
                case "normalizevector2":
                    if (value is Vector2 nv)
                        return nv.normalized;
                    return value;
                case "axisdeadzone":
                    if (value is float af)
                        return AxisDeadzone(af, p.GetFloat("min", settings.defaultDeadzoneMin), p.GetFloat("max", settings.defaultDeadzoneMax));
                    return value;
                case "stickdeadzone":
                    if (value is Vector2 dv)
                        return StickDeadzone(dv, p.GetFloat("min", settings.defaultDeadzoneMin), p.GetFloat("max", settings.defaultDeadzoneMax));
                    return value;
                // An unknown processor name is logged once and the value passes through unchanged
                // here, whereas Unity reports an unregistered processor name as an error when it
                // resolves the binding.
                default:
                    WarnOnce("processor " + p.Name);
                    return value;
            }
        }

        public static float Magnitude(object value)
        {
            if (value is float f)
                return Math.Abs(f);
            if (value is Vector2 v)
                return v.magnitude;
            if (value is double d)
                return (float)Math.Abs(d);
            if (value is int i)
                return Math.Abs(i);
            return value == null ? 0f : 1f;
        }

        public static InteractionSpec ParseInteraction(string interactions)
        {
            var spec = new InteractionSpec { Kind = InteractionKind.Default, PressPoint = -1f };
            // Only the first recognised interaction in the list is kept and returned, whereas
            // Unity runs every interaction listed on a binding.
            foreach (var p in NameAndParameters.ParseList(interactions))
            {
                var settings = InputSystem.settings;
                spec.Name = p.Name;
                spec.PressPoint = p.GetFloat("pressPoint", -1f);
                switch (p.Name.ToLowerInvariant())
                {
                    case "press":
                        spec.Kind = InteractionKind.Press;
                        spec.Behavior = (int)p.GetFloat("behavior", 0f);
                        return spec;
                    case "hold":
                        spec.Kind = InteractionKind.Hold;
                        spec.Duration = p.GetFloat("duration", settings.defaultHoldTime);
                        return spec;
                    case "tap":
                    // MultiTap's tapCount is ignored here, so a single tap completes it, whereas
                    // Unity's MultiTapInteraction waits for tapCount taps (two by default).
                    case "multitap":
                        spec.Kind = InteractionKind.Tap;
                        spec.Duration = p.GetFloat("duration", p.GetFloat("tapTime", settings.defaultTapTime));
                        return spec;
                    case "slowtap":
                        spec.Kind = InteractionKind.SlowTap;
                        spec.Duration = p.GetFloat("duration", settings.defaultSlowTapTime);
                        return spec;
                    // An unrecognised interaction is warned about once and skipped so later
                    // entries can still match, whereas Unity reports an unregistered interaction
                    // name as an error.
                    default:
                        WarnOnce("interaction " + p.Name);
                        break;
                }
            }
            spec.Kind = InteractionKind.Default;
            return spec;
        }

        public static void WarnComposite(string name)
        {
            WarnOnce("composite " + name);
        }
    }

    internal static class InputValueConversion
    {
        public static float ToFloat(object value, InputControl control)
        {
            switch (value)
            {
                case float f:
                    return f;
                case double d:
                    return (float)d;
                case int i:
                    return i;
                case bool b:
                    return b ? 1f : 0f;
                default:
                    throw new ArgumentException("Cannot write a value of type '" + (value == null ? "null" : value.GetType().Name) + "' to control '" + control + "', which takes a float.");
            }
        }

        public static Vector2 ToVector2(object value, InputControl control)
        {
            switch (value)
            {
                case Vector2 v:
                    return v;
                case Vector3 v3:
                    return new Vector2(v3.x, v3.y);
                default:
                    throw new ArgumentException("Cannot write a value of type '" + (value == null ? "null" : value.GetType().Name) + "' to control '" + control + "', which takes a Vector2.");
            }
        }

        /// <summary>Reads a value as TValue, as InputAction.ReadValue does; a mismatched type throws as Unity's does.</summary>
        public static TValue Convert<TValue>(object value, string what)
        {
            if (value == null)
                return default(TValue);
            if (value is TValue t)
                return t;
            var target = typeof(TValue);
            if (value is float f)
            {
                if (target == typeof(double))
                    return (TValue)(object)(double)f;
                if (target == typeof(int))
                    return (TValue)(object)(int)f;
                if (target == typeof(bool))
                    return (TValue)(object)(f >= InputSystem.settings.defaultButtonPressPoint);
            }
            if (value is Vector2 v && target == typeof(Vector3))
                return (TValue)(object)new Vector3(v.x, v.y, 0f);
            throw new InvalidOperationException("Cannot read value of type '" + target.Name + "' from " + what + " (value type is '" + value.GetType().Name + "')");
        }
    }
}
