// Engine stand-in: UnityEngine.InputSystem.Controls (Unity's Input System control types: buttons, keys, axes, 2D
// vectors, sticks, d-pads, deltas). A control keeps the value last written through the stand-in's driving calls
// (InputSystem.Press/Release/SetValue); derived controls (a stick's up/down/left/right and x/y, a d-pad's x/y, the
// keyboard's anyKey) read their value from the control they belong to.
using System;

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        internal float _stored;
        internal Func<float> _source;
        internal Action<float> _sink;

        public override float ReadUnprocessedValue()
        {
            return _source != null ? _source() : _stored;
        }

        public override float EvaluateMagnitude()
        {
            return Math.Abs(ReadValue());
        }

        internal void Write(float v)
        {
            if (_sink != null)
                _sink(v);
            else
                _stored = v;
        }

        internal override void WriteValueFromObject(object value)
        {
            Write(InputValueConversion.ToFloat(value, this));
        }
    }

    public class ButtonControl : AxisControl
    {
        internal bool _pressedState;
        internal int _pressStamp = int.MinValue;
        internal int _releaseStamp = int.MinValue;

        /// <summary>The value at which the button counts as pressed; below zero means InputSettings.defaultButtonPressPoint.</summary>
        public float pressPoint = -1f;

        public float pressPointOrDefault
        {
            get { return pressPoint >= 0f ? pressPoint : InputSystem.settings.defaultButtonPressPoint; }
        }

        public bool isPressed
        {
            get { return _pressedState; }
        }

        public bool wasPressedThisFrame
        {
            get { return _pressStamp == InputRuntime.frame; }
        }

        /// <summary>Updates the pressed state from the value; true when the button has just been pressed.</summary>
        internal bool RefreshPressedState()
        {
            float v = ReadValue();
            float pp = pressPointOrDefault;
            if (!_pressedState && v >= pp && v > 0f)
            {
                _pressedState = true;
                _pressStamp = InputRuntime.frame;
                return true;
            }
            if (_pressedState && v < pp * InputSystem.settings.buttonReleaseThreshold)
            {
                _pressedState = false;
                _releaseStamp = InputRuntime.frame;
            }
            return false;
        }
    }

    public class KeyControl : ButtonControl
    {
        public Key keyCode { get; internal set; }
    }

    public class AnyKeyControl : ButtonControl
    {
    }

    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2 _stored;

        public AxisControl x { get; internal set; }
        public AxisControl y { get; internal set; }

        public override Vector2 ReadUnprocessedValue()
        {
            return _stored;
        }

        public override float EvaluateMagnitude()
        {
            return ReadValue().magnitude;
        }

        internal virtual void WriteVector(Vector2 v)
        {
            _stored = v;
        }

        internal virtual void WriteComponent(int axis, float v)
        {
            var current = ReadUnprocessedValue();
            if (axis == 0)
                current.x = v;
            else
                current.y = v;
            WriteVector(current);
        }

        internal override void WriteValueFromObject(object value)
        {
            WriteVector(InputValueConversion.ToVector2(value, this));
        }

        internal void BuildAxes(InputDevice device)
        {
            x = InputDevice.AddControl(device, this, new AxisControl(), "x", "X");
            y = InputDevice.AddControl(device, this, new AxisControl(), "y", "Y");
            x._source = () => ReadValue().x;
            x._sink = v => WriteComponent(0, v);
            y._source = () => ReadValue().y;
            y._sink = v => WriteComponent(1, v);
            x._synthetic = true;
            y._synthetic = true;
        }

        /// <summary>Adds up/down/left/right buttons that read the (processed) vector, as sticks and deltas have.</summary>
        internal void BuildDirections(InputDevice device)
        {
            var up = InputDevice.AddControl(device, this, new ButtonControl(), "up", "Up");
            var down = InputDevice.AddControl(device, this, new ButtonControl(), "down", "Down");
            var left = InputDevice.AddControl(device, this, new ButtonControl(), "left", "Left");
            var right = InputDevice.AddControl(device, this, new ButtonControl(), "right", "Right");
            up._source = () => Mathf.Clamp01(ReadValue().y);
            down._source = () => Mathf.Clamp01(-ReadValue().y);
            left._source = () => Mathf.Clamp01(-ReadValue().x);
            right._source = () => Mathf.Clamp01(ReadValue().x);
            up._sink = v => WriteComponent(1, v);
            down._sink = v => WriteComponent(1, -v);
            left._sink = v => WriteComponent(0, -v);
            right._sink = v => WriteComponent(0, v);
            up._synthetic = down._synthetic = left._synthetic = right._synthetic = true;
        }
    }

    public class DeltaControl : Vector2Control
    {
        internal override void WriteVector(Vector2 v)
        {
            base.WriteVector(v);
            // A delta is a per-frame amount: it goes back to zero at the start of the frame after the one it
            // belongs to.
            InputRuntime.ScheduleDeltaReset(this);
        }
    }

    /// <summary>A thumbstick: reads with Unity's default radial deadzone (InputSettings.defaultDeadzoneMin/Max).</summary>
    public class StickControl : Vector2Control
    {
        public override Vector2 ProcessValue(Vector2 value)
        {
            return InputProcessing.StickDeadzone(value, InputSystem.settings.defaultDeadzoneMin, InputSystem.settings.defaultDeadzoneMax);
        }
    }

    /// <summary>A d-pad: four buttons, read together as a vector.</summary>
    public class DpadControl : Vector2Control
    {
        public ButtonControl up { get; private set; }
        public ButtonControl down { get; private set; }
        public ButtonControl left { get; private set; }
        public ButtonControl right { get; private set; }

        internal void BuildButtons(InputDevice device)
        {
            up = InputDevice.AddControl(device, this, new ButtonControl(), "up", "Up");
            down = InputDevice.AddControl(device, this, new ButtonControl(), "down", "Down");
            left = InputDevice.AddControl(device, this, new ButtonControl(), "left", "Left");
            right = InputDevice.AddControl(device, this, new ButtonControl(), "right", "Right");
            BuildAxes(device);
        }

        public override Vector2 ReadUnprocessedValue()
        {
            // This stub subtracts the raw button values and does not normalize, so right and up
            // both at 1 read as (1, 1), with a magnitude of about 1.41. Unity's d-pad builds its
            // vector from which buttons count as pressed and normalizes it, so the same diagonal
            // reads about (0.71, 0.71).
            return new Vector2(right.ReadValue() - left.ReadValue(), up.ReadValue() - down.ReadValue());
        }

        internal override void WriteVector(Vector2 v)
        {
            right._stored = Mathf.Clamp01(v.x);
            left._stored = Mathf.Clamp01(-v.x);
            up._stored = Mathf.Clamp01(v.y);
            down._stored = Mathf.Clamp01(-v.y);
        }
    }
}
