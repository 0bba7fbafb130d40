// Engine stand-in: UnityEngine.Input (the legacy input manager, read by the game's debug tools). Keys and mouse buttons
// follow the Input System stand-in's Keyboard and Mouse (the project reads both, as Unity's "Both" input handling
// does): a key pressed through InputSystem.PressKey is down here too, and sends an IMGUI KeyDown event to OnGUI.
// GetKeyDown counts for the frame in progress, or for the next frame when pressed between frames.
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine
{
    public static class Input
    {
        private sealed class KeyState
        {
            public bool Down;
            public int PressStamp = int.MinValue;
            public int ReleaseStamp = int.MinValue;
        }

        private static readonly Dictionary<KeyCode, KeyState> _keys = new Dictionary<KeyCode, KeyState>();

        private static KeyState State(KeyCode key)
        {
            if (!_keys.TryGetValue(key, out var state))
            {
                state = new KeyState();
                _keys[key] = state;
            }
            return state;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return _keys.TryGetValue(key, out var s) && s.PressStamp == InputRuntime.frame;
        }

        public static bool anyKey
        {
            get
            {
                foreach (var s in _keys.Values)
                {
                    if (s.Down)
                        return true;
                }
                return false;
            }
        }

        // ------------------------------------------------------------------------------------------ stand-in driving

        private static void SetKey(KeyCode key, bool down)
        {
            if (key == KeyCode.None)
                return;
            var state = State(key);
            if (state.Down == down)
                return;
            state.Down = down;
            if (down)
                state.PressStamp = InputRuntime.frame;
            else
                state.ReleaseStamp = InputRuntime.frame;
            // Mouse buttons (Mouse0 and above) queue no IMGUI event, so OnGUI never sees a
            // MouseDown or MouseUp from them, whereas Unity sends both for real clicks. IMGUI
            // buttons here are clicked only through GUI.ClickButton.
            if (key < KeyCode.Mouse0)
                GUI.QueueKeyEvent(key, down, CharacterOf(key));
        }

        /// <summary>Called by the Input System stand-in for the buttons that went down or up in one write.</summary>
        internal static void OnInputSystemButtons(List<ButtonControl> pressed, List<ButtonControl> released)
        {
            foreach (var b in released)
            {
                var code = ToKeyCode(b);
                if (code != KeyCode.None)
                    SetKey(code, false);
            }
            foreach (var b in pressed)
            {
                var code = ToKeyCode(b);
                if (code != KeyCode.None)
                    SetKey(code, true);
            }
        }

        private static KeyCode ToKeyCode(ButtonControl button)
        {
            if (button is KeyControl key)
                return ToKeyCode(key.keyCode);
            if (button.device is Mouse mouse)
            {
                if (button == mouse.leftButton)
                    return KeyCode.Mouse0;
                if (button == mouse.rightButton)
                    return KeyCode.Mouse1;
                if (button == mouse.middleButton)
                    return KeyCode.Mouse2;
                if (button == mouse.backButton)
                    return KeyCode.Mouse3;
                if (button == mouse.forwardButton)
                    return KeyCode.Mouse4;
            }
            return KeyCode.None;
        }

        // ------------------------------------------------------------------------------------------ key mapping

        private static readonly Dictionary<Key, KeyCode> _toKeyCode = BuildMap();

        private static Dictionary<Key, KeyCode> BuildMap()
        {
            var map = new Dictionary<Key, KeyCode>
            {
                { Key.Space, KeyCode.Space },
                { Key.Enter, KeyCode.Return },
                { Key.Tab, KeyCode.Tab },
                { Key.Backquote, KeyCode.BackQuote },
                { Key.Quote, KeyCode.Quote },
                { Key.Semicolon, KeyCode.Semicolon },
                { Key.Comma, KeyCode.Comma },
                { Key.Period, KeyCode.Period },
                { Key.Slash, KeyCode.Slash },
                { Key.Backslash, KeyCode.Backslash },
                { Key.LeftBracket, KeyCode.LeftBracket },
                { Key.RightBracket, KeyCode.RightBracket },
                { Key.Minus, KeyCode.Minus },
                { Key.Equals, KeyCode.Equals },
                { Key.LeftShift, KeyCode.LeftShift },
                { Key.RightShift, KeyCode.RightShift },
                { Key.LeftAlt, KeyCode.LeftAlt },
                { Key.RightAlt, KeyCode.RightAlt },
                { Key.LeftCtrl, KeyCode.LeftControl },
                { Key.RightCtrl, KeyCode.RightControl },
                { Key.LeftMeta, KeyCode.LeftCommand },
                { Key.RightMeta, KeyCode.RightCommand },
                { Key.ContextMenu, KeyCode.Menu },
                { Key.Escape, KeyCode.Escape },
                { Key.LeftArrow, KeyCode.LeftArrow },
                { Key.RightArrow, KeyCode.RightArrow },
                { Key.UpArrow, KeyCode.UpArrow },
                { Key.DownArrow, KeyCode.DownArrow },
                { Key.Backspace, KeyCode.Backspace },
                { Key.PageDown, KeyCode.PageDown },
                { Key.PageUp, KeyCode.PageUp },
                { Key.Home, KeyCode.Home },
                { Key.End, KeyCode.End },
                { Key.Insert, KeyCode.Insert },
                { Key.Delete, KeyCode.Delete },
                { Key.CapsLock, KeyCode.CapsLock },
                { Key.NumLock, KeyCode.Numlock },
                { Key.PrintScreen, KeyCode.Print },
                { Key.ScrollLock, KeyCode.ScrollLock },
                { Key.Pause, KeyCode.Pause },
                { Key.NumpadEnter, KeyCode.KeypadEnter },
                { Key.NumpadDivide, KeyCode.KeypadDivide },
                { Key.NumpadMultiply, KeyCode.KeypadMultiply },
                { Key.NumpadPlus, KeyCode.KeypadPlus },
                { Key.NumpadMinus, KeyCode.KeypadMinus },
                { Key.NumpadPeriod, KeyCode.KeypadPeriod },
                { Key.NumpadEquals, KeyCode.KeypadEquals }
            };
            for (int i = 0; i < 26; i++)
                map[Key.A + i] = KeyCode.A + i;
            for (int i = 1; i <= 9; i++)
                map[Key.Digit1 + (i - 1)] = KeyCode.Alpha1 + (i - 1);
            map[Key.Digit0] = KeyCode.Alpha0;
            for (int i = 0; i <= 9; i++)
                map[Key.Numpad0 + i] = KeyCode.Keypad0 + i;
            for (int i = 0; i < 12; i++)
                map[Key.F1 + i] = KeyCode.F1 + i;
            return map;
        }

        internal static KeyCode ToKeyCode(Key key)
        {
            return _toKeyCode.TryGetValue(key, out var code) ? code : KeyCode.None;
        }

        /// <summary>The character a key types on a US layout without modifiers; '\0' for keys that type none.</summary>
        private static char CharacterOf(KeyCode code)
        {
            // Shift and Caps Lock are never consulted, so a letter always types lowercase even
            // with Shift held, where Unity would give the capital. The cast works because the
            // KeyCode values from Space to Tilde equal their ASCII codes; for example, KeyCode.A
            // is 97, which is 'a'.
            if (code >= KeyCode.Space && code <= KeyCode.Tilde)
                return (char)(int)code;
            if (code >= KeyCode.Keypad0 && code <= KeyCode.Keypad9)
                return (char)('0' + (code - KeyCode.Keypad0));
            switch (code)
            {
                case KeyCode.KeypadPeriod:
                    return '.';
                case KeyCode.KeypadDivide:
                    return '/';
                case KeyCode.KeypadMultiply:
                    return '*';
                case KeyCode.KeypadMinus:
                    return '-';
                case KeyCode.KeypadPlus:
                    return '+';
                case KeyCode.KeypadEquals:
                    return '=';
                default:
                    return '\0';
            }
        }

        internal static void ResetStandIn()
        {
            _keys.Clear();
        }
    }
}
