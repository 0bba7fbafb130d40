// Engine stand-in: UnityEngine.InputSystem.InputControlPath (Unity's control paths such as "<Gamepad>/buttonSouth",
// "<Keyboard>/space", "/Mouse/position", "*/leftStick/x"): matching a path against controls and finding the controls a
// path names. Usages ("{Submit}") are not modelled and match nothing.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Splits a path on slashes outside &lt;&gt;, {} and #() groups and turns each part into a
    /// layout, usage, display-name and name test. It then either compares those parts level by
    /// level against a control and its parents, or walks a device's children to collect every
    /// control that matches. A leading slash makes the first part name a device rather than a
    /// layout.
    /// </summary>
    public static class InputControlPath
    {
        public const char Separator = '/';
        public const string Wildcard = "*";

        private struct Component
        {
            public string Layout;
            public string Usage;
            public string Name;
            public string DisplayName;
            public bool Wild;
        }

        /// <summary>"ButtonControl" → "Button", "Gamepad" → "Gamepad".</summary>
        internal static string LayoutName(Type type)
        {
            string n = type.Name;
            int tick = n.IndexOf('`');
            if (tick >= 0)
                n = n.Substring(0, tick);
            if (!typeof(InputDevice).IsAssignableFrom(type) && n.EndsWith("Control", StringComparison.Ordinal) && n.Length > 7)
                n = n.Substring(0, n.Length - 7);
            return n;
        }

        /// <summary>The layouts a control is an instance of, most specific first ("Key", "Button", "Axis").</summary>
        internal static IEnumerable<string> LayoutChain(InputControl control)
        {
            // Layout inheritance here comes from the C# base classes. Unity resolves it from its
            // layout registry, so a layout registered there with another base, or from JSON, has
            // no counterpart in this stub.
            for (var t = control.GetType(); t != null && t != typeof(InputControl) && t != typeof(InputDevice) && t != typeof(object); t = t.BaseType)
            {
                if (t.IsGenericType)
                    continue;
                yield return LayoutName(t);
            }
        }

        /// <summary>The most general built-in layout of a device ("Gamepad" for any gamepad).</summary>
        internal static string GeneralLayout(InputDevice device)
        {
            string result = LayoutName(device.GetType());
            for (var t = device.GetType(); t != null && t != typeof(InputDevice); t = t.BaseType)
            {
                if (t == typeof(Gamepad) || t == typeof(Keyboard) || t == typeof(Mouse) || t == typeof(Pointer))
                    return LayoutName(t);
            }
            return result;
        }

        public static bool Matches(string expected, InputControl control)
        {
            if (string.IsNullOrEmpty(expected) || control == null)
                return false;
            var components = Parse(expected, out bool byDeviceName);
            var chain = new List<InputControl>();
            for (var c = control; c != null; c = c.parent)
                chain.Insert(0, c);
            if (components.Count != chain.Count)
                return false;
            for (int i = 0; i < chain.Count; i++)
            {
                if (!ComponentMatches(components[i], chain[i], i == 0 && byDeviceName))
                    return false;
            }
            return true;
        }

        /// <summary>True when the control is the one the path names or lies below it (e.g. "<Gamepad>" or "<Mouse>/scroll").</summary>
        public static bool MatchesPrefix(string expected, InputControl control)
        {
            for (var c = control; c != null; c = c.parent)
            {
                if (Matches(expected, c))
                    return true;
            }
            return false;
        }

        /// <summary>Adds every control on the given devices that the path names.</summary>
        internal static void FindControls(string path, IEnumerable<InputDevice> devices, List<InputControl> results)
        {
            if (string.IsNullOrEmpty(path))
                return;
            var components = Parse(path, out bool byDeviceName);
            if (components.Count == 0)
                return;
            foreach (var device in devices)
            {
                if (!ComponentMatches(components[0], device, byDeviceName))
                    continue;
                if (components.Count == 1)
                {
                    results.Add(device);
                    continue;
                }
                Walk(device, components, 1, results);
            }
        }

        /// <summary>True when the path names the device itself (a device requirement such as "<Keyboard>").</summary>
        internal static bool MatchesDevice(string path, InputDevice device)
        {
            var components = Parse(path, out bool byDeviceName);
            return components.Count == 1 && ComponentMatches(components[0], device, byDeviceName);
        }

        private static void Walk(InputControl parent, List<Component> components, int index, List<InputControl> results)
        {
            foreach (var child in parent._children)
            {
                if (!ComponentMatches(components[index], child, false))
                    continue;
                if (index == components.Count - 1)
                    results.Add(child);
                else
                    Walk(child, components, index + 1, results);
            }
        }

        private static bool ComponentMatches(Component component, InputControl control, bool byDeviceName)
        {
            if (component.Wild)
                return true;
            if (component.Usage != null)
                return false;
            if (component.Layout != null)
            {
                bool found = false;
                foreach (var l in LayoutChain(control))
                {
                    if (string.Equals(l, component.Layout, StringComparison.OrdinalIgnoreCase))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                    return false;
            }
            if (component.DisplayName != null && !string.Equals(component.DisplayName, control.displayName, StringComparison.OrdinalIgnoreCase))
                return false;
            if (component.Name != null)
            {
                if (component.Name == Wildcard)
                    return true;
                if (!control.MatchesName(component.Name))
                    return false;
            }
            return component.Layout != null || component.Name != null || component.DisplayName != null;
        }

        private static List<Component> Parse(string path, out bool byDeviceName)
        {
            var result = new List<Component>();
            byDeviceName = path.StartsWith("/", StringComparison.Ordinal);
            foreach (var part in Split(path))
            {
                if (part.Length == 0)
                    continue;
                result.Add(ParseComponent(part));
            }
            return result;
        }

        private static IEnumerable<string> Split(string path)
        {
            int depth = 0;
            int start = 0;
            for (int i = 0; i < path.Length; i++)
            {
                char c = path[i];
                if (c == '(' || c == '<' || c == '{')
                    depth++;
                else if (c == ')' || c == '>' || c == '}')
                    depth--;
                else if (c == Separator && depth == 0)
                {
                    yield return path.Substring(start, i - start);
                    start = i + 1;
                }
            }
            yield return path.Substring(start);
        }

        private static Component ParseComponent(string part)
        {
            var c = new Component();
            if (part == Wildcard)
            {
                c.Wild = true;
                return c;
            }
            int i = 0;
            while (i < part.Length)
            {
                char ch = part[i];
                if (ch == '<')
                {
                    int end = part.IndexOf('>', i);
                    if (end < 0)
                        end = part.Length;
                    c.Layout = part.Substring(i + 1, end - i - 1);
                    i = end + 1;
                }
                else if (ch == '{')
                {
                    int end = part.IndexOf('}', i);
                    if (end < 0)
                        end = part.Length;
                    c.Usage = part.Substring(i + 1, end - i - 1);
                    i = end + 1;
                }
                else if (ch == '#' && i + 1 < part.Length && part[i + 1] == '(')
                {
                    int end = part.IndexOf(')', i);
                    if (end < 0)
                        end = part.Length;
                    c.DisplayName = part.Substring(i + 2, end - i - 2);
                    i = end + 1;
                }
                else
                {
                    int end = i;
                    while (end < part.Length && part[end] != '<' && part[end] != '{' && part[end] != '#')
                        end++;
                    c.Name = part.Substring(i, end - i);
                    i = end;
                }
            }
            return c;
        }
    }
}
