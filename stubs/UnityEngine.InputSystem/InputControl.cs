// Engine stand-in: UnityEngine.InputSystem.InputControl (the base of Unity's Input System controls and devices): name,
// path, device, children, value reading. The control types themselves are in Controls.cs.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Keeps each control's name, display name, device, parent and children as plain fields that
    /// the devices fill in, and builds the path by walking parents up to the root. A typed
    /// control's value comes from its ReadUnprocessedValue override and then passes through
    /// ProcessValue. Unity reads values from the device's state memory instead.
    /// </summary>
    public abstract class InputControl
    {
        internal string _name;
        internal string _displayName;
        internal InputDevice _device;
        internal InputControl _parent;
        internal readonly List<InputControl> _children = new List<InputControl>();
        internal string[] _aliases = new string[0];
        internal bool _noisy;
        internal bool _synthetic;

        public string name
        {
            get { return _name; }
        }

        public string displayName
        {
            get { return _displayName ?? _name; }
        }

        /// <summary>The full path, e.g. "/Keyboard/space" or "/Gamepad1/leftStick/x".</summary>
        public string path
        {
            get
            {
                if (_parent == null)
                    return "/" + _name;
                return _parent.path + "/" + _name;
            }
        }

        public string layout
        {
            get { return InputControlPath.LayoutName(GetType()); }
        }

        public InputDevice device
        {
            get { return _device; }
        }

        public InputControl parent
        {
            get { return _parent; }
        }

        public bool noisy
        {
            get { return _noisy; }
        }

        public bool synthetic
        {
            get { return _synthetic; }
        }

        public virtual float EvaluateMagnitude()
        {
            return -1f;
        }

        public abstract object ReadValueAsObject();

        public override string ToString()
        {
            return layout + ":" + path;
        }

        internal bool MatchesName(string candidate)
        {
            if (string.Equals(_name, candidate, StringComparison.OrdinalIgnoreCase))
                return true;
            foreach (var alias in _aliases)
            {
                if (string.Equals(alias, candidate, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>Writes a value the way a device report would; the driving calls in InputSystem use this.</summary>
        internal abstract void WriteValueFromObject(object value);

        /// <summary>The path below the device, e.g. "leftStick/x".</summary>
        internal string PathBelowDevice()
        {
            if (_parent == null)
                return string.Empty;
            var parentPath = _parent.PathBelowDevice();
            return parentPath.Length == 0 ? _name : parentPath + "/" + _name;
        }

        internal IEnumerable<InputControl> Descendants()
        {
            foreach (var child in _children)
            {
                yield return child;
                foreach (var d in child.Descendants())
                    yield return d;
            }
        }
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public TValue ReadValue()
        {
            return ProcessValue(ReadUnprocessedValue());
        }

        public abstract TValue ReadUnprocessedValue();

        /// <summary>Control-level processing (for instance a stick's deadzone).</summary>
        public virtual TValue ProcessValue(TValue value)
        {
            return value;
        }

        public override object ReadValueAsObject()
        {
            return ReadValue();
        }
    }
}
