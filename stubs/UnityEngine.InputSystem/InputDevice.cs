// Engine stand-in: UnityEngine.InputSystem.InputDevice, Keyboard, Pointer, Mouse and Gamepad (Unity's Input System
// devices) with the controls the game reads. Devices are created by hosts and tests with InputSystem.AddDevice<T>()
// and driven with InputSystem.Press/Release/SetValue (see InputSystem.cs).
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Each device builds its control tree in its constructor through AddControl. AddControl links
    /// the new control to its device and parent and clears the cached flat list, so allControls
    /// rebuilds it on the next read. Synthetic controls such as anyKey, the modifier keys and the
    /// mouse's left button get their values through _source and _sink delegates rather than device
    /// state memory. OnAdded and OnRemoved keep the static current properties and Gamepad.all in
    /// step with added devices. A mouse uses Pointer's OnAdded, whose virtual MakeCurrent call sets
    /// both Pointer.current and Mouse.current.
    /// </summary>
    public class InputDevice : InputControl
    {
        internal int _deviceId;
        internal bool _added;
        internal bool _enabled = true;
        internal double _lastUpdateTime;
        internal int _updateStamp = int.MinValue;
        private List<InputControl> _allControls;

        public const int InvalidDeviceId = 0;

        public InputDevice()
        {
            _device = this;
            _name = InputControlPath.LayoutName(GetType());
        }

        public bool added
        {
            get { return _added; }
        }

        public bool enabled
        {
            get { return _enabled; }
        }

        public double lastUpdateTime
        {
            get { return _lastUpdateTime; }
        }

        public ReadOnlyArray<InputControl> allControls
        {
            get { return new ReadOnlyArray<InputControl>(AllControlsList().ToArray()); }
        }

        public override object ReadValueAsObject()
        {
            return null;
        }

        internal override void WriteValueFromObject(object value)
        {
            throw new InvalidOperationException("Cannot write a value to the device '" + name + "' itself; write to one of its controls.");
        }

        /// <summary>Makes this the device that Keyboard.current, Gamepad.current … return.</summary>
        public virtual void MakeCurrent()
        {
        }

        protected virtual void OnAdded()
        {
        }

        protected virtual void OnRemoved()
        {
        }

        internal void NotifyAdded()
        {
            OnAdded();
        }

        internal void NotifyRemoved()
        {
            OnRemoved();
        }

        internal List<InputControl> AllControlsList()
        {
            if (_allControls == null)
                _allControls = new List<InputControl>(Descendants());
            return _allControls;
        }

        internal static T AddControl<T>(InputDevice device, InputControl parent, T control, string name, string displayName, params string[] aliases) where T : InputControl
        {
            control._name = name;
            control._displayName = displayName;
            control._device = device;
            control._parent = parent;
            control._aliases = aliases ?? new string[0];
            parent._children.Add(control);
            device._allControls = null;
            return control;
        }

        internal ButtonControl AddButton(string name, string displayName, params string[] aliases)
        {
            return AddControl(this, this, new ButtonControl(), name, displayName, aliases);
        }

        internal StickControl AddStick(string name, string displayName)
        {
            var stick = AddControl(this, this, new StickControl(), name, displayName);
            stick.BuildAxes(this);
            stick.BuildDirections(this);
            return stick;
        }

        /// <summary>"leftShoulder" → "Left Shoulder".</summary>
        internal static string Words(string name)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (i == 0)
                {
                    sb.Append(char.ToUpperInvariant(c));
                    continue;
                }
                if (char.IsUpper(c) && !char.IsUpper(name[i - 1]))
                    sb.Append(' ');
                else if (char.IsDigit(c) && !char.IsDigit(name[i - 1]))
                    sb.Append(' ');
                sb.Append(c);
            }
            return sb.ToString();
        }
    }

    // ---------------------------------------------------------------------------------------------------- keyboard

    public enum Key
    {
        None = 0,
        Space = 1,
        Enter = 2,
        Tab = 3,
        Backquote = 4,
        Quote = 5,
        Semicolon = 6,
        Comma = 7,
        Period = 8,
        Slash = 9,
        Backslash = 10,
        LeftBracket = 11,
        RightBracket = 12,
        Minus = 13,
        Equals = 14,
        A = 15,
        B = 16,
        C = 17,
        D = 18,
        E = 19,
        F = 20,
        G = 21,
        H = 22,
        I = 23,
        J = 24,
        K = 25,
        L = 26,
        M = 27,
        N = 28,
        O = 29,
        P = 30,
        Q = 31,
        R = 32,
        S = 33,
        T = 34,
        U = 35,
        V = 36,
        W = 37,
        X = 38,
        Y = 39,
        Z = 40,
        Digit1 = 41,
        Digit2 = 42,
        Digit3 = 43,
        Digit4 = 44,
        Digit5 = 45,
        Digit6 = 46,
        Digit7 = 47,
        Digit8 = 48,
        Digit9 = 49,
        Digit0 = 50,
        LeftShift = 51,
        RightShift = 52,
        LeftAlt = 53,
        RightAlt = 54,
        AltGr = 54,
        LeftCtrl = 55,
        RightCtrl = 56,
        LeftMeta = 57,
        RightMeta = 58,
        LeftWindows = 57,
        RightWindows = 58,
        LeftApple = 57,
        RightApple = 58,
        LeftCommand = 57,
        RightCommand = 58,
        ContextMenu = 59,
        Escape = 60,
        LeftArrow = 61,
        RightArrow = 62,
        UpArrow = 63,
        DownArrow = 64,
        Backspace = 65,
        PageDown = 66,
        PageUp = 67,
        Home = 68,
        End = 69,
        Insert = 70,
        Delete = 71,
        CapsLock = 72,
        NumLock = 73,
        PrintScreen = 74,
        ScrollLock = 75,
        Pause = 76,
        NumpadEnter = 77,
        NumpadDivide = 78,
        NumpadMultiply = 79,
        NumpadPlus = 80,
        NumpadMinus = 81,
        NumpadPeriod = 82,
        NumpadEquals = 83,
        Numpad0 = 84,
        Numpad1 = 85,
        Numpad2 = 86,
        Numpad3 = 87,
        Numpad4 = 88,
        Numpad5 = 89,
        Numpad6 = 90,
        Numpad7 = 91,
        Numpad8 = 92,
        Numpad9 = 93,
        F1 = 94,
        F2 = 95,
        F3 = 96,
        F4 = 97,
        F5 = 98,
        F6 = 99,
        F7 = 100,
        F8 = 101,
        F9 = 102,
        F10 = 103,
        F11 = 104,
        F12 = 105,
        OEM1 = 106,
        OEM2 = 107,
        OEM3 = 108,
        OEM4 = 109,
        OEM5 = 110,
        IMESelected = 111
    }

    public class Keyboard : InputDevice
    {
        public const int KeyCount = (int)Key.OEM5;

        private readonly KeyControl[] _keys = new KeyControl[KeyCount];

        public static Keyboard current { get; private set; }

        public Keyboard()
        {
            _displayName = "Keyboard";
            anyKey = AddControl(this, this, new AnyKeyControl(), "anyKey", "Any Key");
            anyKey._synthetic = true;
            anyKey._source = () =>
            {
                foreach (var k in _keys)
                {
                    if (k.ReadValue() >= k.pressPointOrDefault)
                        return 1f;
                }
                return 0f;
            };
            for (int i = 1; i <= KeyCount; i++)
            {
                var key = (Key)i;
                var control = AddControl(this, this, new KeyControl(), ControlName(key), KeyDisplayName(key), KeyAliases(key));
                control.keyCode = key;
                _keys[i - 1] = control;
            }
            shiftKey = Modifier("shift", "Shift", Key.LeftShift, Key.RightShift);
            ctrlKey = Modifier("ctrl", "Control", Key.LeftCtrl, Key.RightCtrl);
            altKey = Modifier("alt", "Alt", Key.LeftAlt, Key.RightAlt);
        }

        private ButtonControl Modifier(string name, string displayName, Key left, Key right)
        {
            var control = AddButton(name, displayName);
            control._synthetic = true;
            var l = this[left];
            var r = this[right];
            control._source = () => Math.Max(l.ReadValue(), r.ReadValue());
            return control;
        }

        public KeyControl this[Key key]
        {
            get
            {
                int index = (int)key - 1;
                if (index < 0 || index >= _keys.Length)
                    throw new ArgumentOutOfRangeException(nameof(key));
                return _keys[index];
            }
        }

        public ReadOnlyArray<KeyControl> allKeys
        {
            get { return new ReadOnlyArray<KeyControl>((KeyControl[])_keys.Clone()); }
        }

        public AnyKeyControl anyKey { get; private set; }
        public ButtonControl shiftKey { get; private set; }
        public ButtonControl ctrlKey { get; private set; }
        public ButtonControl altKey { get; private set; }

        public KeyControl enterKey => this[Key.Enter];
        public KeyControl tabKey => this[Key.Tab];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl aKey => this[Key.A];
        public KeyControl dKey => this[Key.D];
        public KeyControl sKey => this[Key.S];
        public KeyControl wKey => this[Key.W];

        public override void MakeCurrent()
        {
            current = this;
        }

        protected override void OnAdded()
        {
            MakeCurrent();
        }

        protected override void OnRemoved()
        {
            if (current == this)
                current = null;
        }

        /// <summary>The control name Unity gives each key: "space", "a", "1", "leftArrow", "numpad0", "f1", "oem1".</summary>
        internal static string ControlName(Key key)
        {
            string n = Enum.GetName(typeof(Key), key);
            switch (key)
            {
                case Key.RightAlt:
                    return "rightAlt";
                case Key.LeftMeta:
                    return "leftMeta";
                case Key.RightMeta:
                    return "rightMeta";
            }
            if (n.StartsWith("Digit", StringComparison.Ordinal))
                return n.Substring(5);
            if (n.StartsWith("OEM", StringComparison.Ordinal))
                return "oem" + n.Substring(3);
            return char.ToLowerInvariant(n[0]) + n.Substring(1);
        }

        /// <summary>
        /// Display names here are fixed strings. In Unity a key's displayName follows the keyboard
        /// layout the platform reports, so it can differ, for example on non-English layouts.
        /// </summary>
        private static string KeyDisplayName(Key key)
        {
            switch (key)
            {
                case Key.Backquote:
                    return "`";
                case Key.Quote:
                    return "'";
                case Key.Semicolon:
                    return ";";
                case Key.Comma:
                    return ",";
                case Key.Period:
                    return ".";
                case Key.Slash:
                    return "/";
                case Key.Backslash:
                    return "\\";
                case Key.LeftBracket:
                    return "[";
                case Key.RightBracket:
                    return "]";
                case Key.Minus:
                    return "-";
                case Key.Equals:
                    return "=";
                case Key.LeftCtrl:
                    return "Left Control";
                case Key.RightCtrl:
                    return "Right Control";
                case Key.RightAlt:
                    return "Right Alt";
                case Key.LeftMeta:
                    return "Left System";
                case Key.RightMeta:
                    return "Right System";
            }
            string n = ControlName(key);
            if (n.Length == 1)
                return n.ToUpperInvariant();
            return Words(n);
        }

        private static string[] KeyAliases(Key key)
        {
            switch (key)
            {
                case Key.RightAlt:
                    return new[] { "altGr" };
                case Key.LeftMeta:
                    return new[] { "leftWindows", "leftApple", "leftCommand" };
                case Key.RightMeta:
                    return new[] { "rightWindows", "rightApple", "rightCommand" };
                default:
                    return new string[0];
            }
        }
    }

    // ---------------------------------------------------------------------------------------------------- mouse

    public class Pointer : InputDevice
    {
        public static Pointer current { get; internal set; }

        public Pointer()
        {
            _displayName = "Pointer";
            position = AddControl(this, this, new Vector2Control(), "position", "Position");
            position.BuildAxes(this);
            position._noisy = true;
            delta = AddControl(this, this, new DeltaControl(), "delta", "Delta");
            delta.BuildAxes(this);
            delta.BuildDirections(this);
            delta._noisy = true;
            press = AddButton("press", "Press");
        }

        public Vector2Control position { get; private set; }
        public DeltaControl delta { get; private set; }
        public ButtonControl press { get; private set; }

        public override void MakeCurrent()
        {
            current = this;
        }

        protected override void OnAdded()
        {
            MakeCurrent();
        }

        protected override void OnRemoved()
        {
            if (current == this)
                current = null;
        }
    }

    public class Mouse : Pointer
    {
        public static new Mouse current { get; private set; }

        public Mouse()
        {
            _displayName = "Mouse";
            scroll = AddControl(this, this, new DeltaControl(), "scroll", "Scroll");
            scroll.BuildAxes(this);
            scroll.BuildDirections(this);
            leftButton = AddButton("leftButton", "Left Button");
            // The pointer's press is the left button on a mouse.
            var pressButton = press;
            leftButton._source = () => pressButton.ReadValue();
            leftButton._sink = v => pressButton._stored = v;
            rightButton = AddButton("rightButton", "Right Button");
            middleButton = AddButton("middleButton", "Middle Button");
            forwardButton = AddButton("forwardButton", "Forward");
            backButton = AddButton("backButton", "Back");
        }

        public DeltaControl scroll { get; private set; }
        public ButtonControl leftButton { get; private set; }
        public ButtonControl rightButton { get; private set; }
        public ButtonControl middleButton { get; private set; }
        public ButtonControl forwardButton { get; private set; }
        public ButtonControl backButton { get; private set; }

        public override void MakeCurrent()
        {
            base.MakeCurrent();
            current = this;
        }

        protected override void OnRemoved()
        {
            base.OnRemoved();
            if (current == this)
                current = null;
        }
    }

    // ---------------------------------------------------------------------------------------------------- gamepad

    public class Gamepad : InputDevice
    {
        private static readonly List<Gamepad> _all = new List<Gamepad>();

        public static Gamepad current { get; private set; }

        public static ReadOnlyArray<Gamepad> all
        {
            get { return new ReadOnlyArray<Gamepad>(_all.ToArray()); }
        }

        public Gamepad()
        {
            _displayName = "Gamepad";
            dpad = AddControl(this, this, new DpadControl(), "dpad", "D-Pad");
            dpad.BuildButtons(this);
            buttonSouth = AddButton("buttonSouth", "Button South", "a", "cross");
            buttonWest = AddButton("buttonWest", "Button West", "x", "square");
            buttonNorth = AddButton("buttonNorth", "Button North", "y", "triangle");
            buttonEast = AddButton("buttonEast", "Button East", "b", "circle");
            leftStickButton = AddButton("leftStickPress", "Left Stick Press");
            rightStickButton = AddButton("rightStickPress", "Right Stick Press");
            startButton = AddButton("start", "Start");
            selectButton = AddButton("select", "Select");
            leftStick = AddStick("leftStick", "Left Stick");
            rightStick = AddStick("rightStick", "Right Stick");
            leftShoulder = AddButton("leftShoulder", "Left Shoulder");
            rightShoulder = AddButton("rightShoulder", "Right Shoulder");
            leftTrigger = AddButton("leftTrigger", "Left Trigger");
            rightTrigger = AddButton("rightTrigger", "Right Trigger");
        }

        public ButtonControl buttonWest { get; private set; }
        public ButtonControl buttonNorth { get; private set; }
        public ButtonControl buttonSouth { get; private set; }
        public ButtonControl buttonEast { get; private set; }
        public ButtonControl leftStickButton { get; private set; }
        public ButtonControl rightStickButton { get; private set; }
        public ButtonControl startButton { get; private set; }
        public ButtonControl selectButton { get; private set; }
        public DpadControl dpad { get; private set; }
        public ButtonControl leftShoulder { get; private set; }
        public ButtonControl rightShoulder { get; private set; }
        public StickControl leftStick { get; private set; }
        public StickControl rightStick { get; private set; }
        public ButtonControl leftTrigger { get; private set; }
        public ButtonControl rightTrigger { get; private set; }

        public ButtonControl this[GamepadButton button]
        {
            get
            {
                switch (button)
                {
                    case GamepadButton.North:
                        return buttonNorth;
                    case GamepadButton.South:
                        return buttonSouth;
                    case GamepadButton.East:
                        return buttonEast;
                    case GamepadButton.West:
                        return buttonWest;
                    case GamepadButton.Start:
                        return startButton;
                    case GamepadButton.Select:
                        return selectButton;
                    case GamepadButton.LeftShoulder:
                        return leftShoulder;
                    case GamepadButton.RightShoulder:
                        return rightShoulder;
                    case GamepadButton.LeftTrigger:
                        return leftTrigger;
                    case GamepadButton.RightTrigger:
                        return rightTrigger;
                    case GamepadButton.LeftStick:
                        return leftStickButton;
                    case GamepadButton.RightStick:
                        return rightStickButton;
                    case GamepadButton.DpadUp:
                        return dpad.up;
                    case GamepadButton.DpadDown:
                        return dpad.down;
                    case GamepadButton.DpadLeft:
                        return dpad.left;
                    case GamepadButton.DpadRight:
                        return dpad.right;
                    default:
                        throw new ArgumentException("The value " + (int)button + " is not a GamepadButton.", nameof(button));
                }
            }
        }

        public override void MakeCurrent()
        {
            current = this;
        }

        protected override void OnAdded()
        {
            if (!_all.Contains(this))
                _all.Add(this);
            MakeCurrent();
        }

        protected override void OnRemoved()
        {
            _all.Remove(this);
            if (current == this)
                current = null;
        }
    }
}

namespace UnityEngine.InputSystem.LowLevel
{
    public enum GamepadButton
    {
        DpadUp = 0,
        DpadDown = 1,
        DpadLeft = 2,
        DpadRight = 3,
        North = 4,
        East = 5,
        South = 6,
        West = 7,
        LeftStick = 8,
        RightStick = 9,
        LeftShoulder = 10,
        RightShoulder = 11,
        Start = 12,
        Select = 13,
        LeftTrigger = 32,
        RightTrigger = 33,
        X = West,
        Y = North,
        A = South,
        B = East,
        Cross = South,
        Square = West,
        Triangle = North,
        Circle = East
    }
}
