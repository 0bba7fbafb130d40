// Engine stand-in: UnityEngine.InputSystem.InputSystem (Unity's Input System entry point: devices, settings, device
// changes) and InputSettings.
// Stand-in only (for hosts and tests): InputSystem.PressKey/ReleaseKey, Press/Release/PressAndRelease, SetValue and
// ResetStandIn drive devices as a user would. A write updates the control at once: its per-frame flags
// (wasPressedThisFrame …) count for the frame in progress, or for the next frame when written between frames; enabled
// actions bound to it raise their callbacks at once; an unpaired device used while a PlayerInputManager is joining (or
// by the single player of another control scheme) joins a player (or switches the player's scheme), as Unity does.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputDeviceChange
    {
        Added,
        Removed,
    }

    public class InputSettings : ScriptableObject
    {
        public float defaultDeadzoneMin { get; set; } = 0.125f;
        public float defaultDeadzoneMax { get; set; } = 0.925f;
        public float defaultButtonPressPoint { get; set; } = 0.5f;
        public float buttonReleaseThreshold { get; set; } = 0.75f;
        public float defaultTapTime { get; set; } = 0.2f;
        public float defaultSlowTapTime { get; set; } = 0.5f;
        public float defaultHoldTime { get; set; } = 0.4f;
    }

    public static class InputSystem
    {
        private static readonly List<InputDevice> _devices = new List<InputDevice>();
        private static readonly List<InputDevice> _removed = new List<InputDevice>();
        private static InputSettings _settings;
        private static int _nextDeviceId = 1;

        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

        public static InputSettings settings
        {
            get
            {
                if (_settings == null)
                    _settings = ScriptableObject.CreateInstance<InputSettings>();
                return _settings;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                _settings = value;
            }
        }

        public static ReadOnlyArray<InputDevice> devices
        {
            get { return new ReadOnlyArray<InputDevice>(_devices.ToArray()); }
        }

        internal static List<InputDevice> DeviceList()
        {
            return _devices;
        }

        // ------------------------------------------------------------------------------------------ devices

        public static TDevice AddDevice<TDevice>(string name = null) where TDevice : InputDevice, new()
        {
            return AddDevice<TDevice>(name, null);
        }

        /// <summary>Stand-in only: adds a device with the display name a product would report (e.g. "Xbox Controller").</summary>
        public static TDevice AddDevice<TDevice>(string name, string displayName) where TDevice : InputDevice, new()
        {
            var device = new TDevice();
            string baseName = string.IsNullOrEmpty(name) ? InputControlPath.LayoutName(typeof(TDevice)) : name;
            device._name = UniqueName(baseName);
            if (!string.IsNullOrEmpty(displayName))
                device._displayName = displayName;
            else if (!string.IsNullOrEmpty(name))
                device._displayName = name;
            device._deviceId = _nextDeviceId++;
            Add(device);
            return device;
        }

        /// <summary>Adds a device made earlier (for instance one that was removed: players that lost it regain it).</summary>
        public static void AddDevice(InputDevice device)
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));
            if (device._added)
                throw new InvalidOperationException("Device '" + device + "' has already been added");
            if (device._deviceId == InputDevice.InvalidDeviceId)
                device._deviceId = _nextDeviceId++;
            if (_devices.Any(d => string.Equals(d.name, device.name, StringComparison.OrdinalIgnoreCase)))
                device._name = UniqueName(device.name);
            Add(device);
        }

        private static void Add(InputDevice device)
        {
            InputRuntime.EnsureHooks();
            _devices.Add(device);
            _removed.Remove(device);
            device._added = true;
            device.NotifyAdded();
            InputRuntime.BumpVersion();
            InputRuntime.InvokeSafely(onDeviceChange, device, InputDeviceChange.Added);
            PlayerInput.OnDeviceAdded(device);
        }

        public static void RemoveDevice(InputDevice device)
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));
            if (!device._added)
                return;
            _devices.Remove(device);
            _removed.Add(device);
            device._added = false;
            device.NotifyRemoved();
            InputRuntime.BumpVersion();
            InputRuntime.ReevaluateActions(null);
            InputRuntime.InvokeSafely(onDeviceChange, device, InputDeviceChange.Removed);
            PlayerInput.OnDeviceRemoved(device);
        }

        private static string UniqueName(string baseName)
        {
            string candidate = baseName;
            int n = 1;
            while (_devices.Any(d => string.Equals(d.name, candidate, StringComparison.OrdinalIgnoreCase)))
                candidate = baseName + n++;
            return candidate;
        }

        // ------------------------------------------------------------------------------------------ stand-in driving

        /// <summary>Stand-in only: presses a key of Keyboard.current.</summary>
        public static void PressKey(Key key)
        {
            Press(CurrentKeyboard()[key]);
        }

        /// <summary>Stand-in only: releases a key of Keyboard.current.</summary>
        public static void ReleaseKey(Key key)
        {
            Release(CurrentKeyboard()[key]);
        }

        /// <summary>Stand-in only: fully actuates a control (1 for a button or axis).</summary>
        public static void Press(InputControl control)
        {
            if (control is Vector2Control)
                throw new ArgumentException("Control '" + control + "' is a 2D vector: use SetValue(control, Vector2) to move it.", nameof(control));
            Write(control, 1f);
        }

        /// <summary>Stand-in only: returns a control to its resting value (0, or Vector2.zero).</summary>
        public static void Release(InputControl control)
        {
            if (control is Vector2Control)
                Write(control, Vector2.zero);
            else
                Write(control, 0f);
        }

        /// <summary>Stand-in only: presses then releases a control within the same frame.</summary>
        public static void PressAndRelease(InputControl control)
        {
            Press(control);
            Release(control);
        }

        /// <summary>Stand-in only: sets a 2D control (stick, d-pad, mouse position, delta, scroll) to a value.</summary>
        public static void SetValue(InputControl control, Vector2 value)
        {
            Write(control, value);
        }

        /// <summary>
        /// Stand-in only: removes every device, disables every action, cancels rebinding and clears the legacy Input and
        /// IMGUI state, for a fresh start in tests (Engine.Reset does not reach the input stand-in).
        /// </summary>
        public static void ResetStandIn()
        {
            InputActionRebindingExtensions.RebindingOperation.CancelAll();
            foreach (var d in _devices.ToArray())
                RemoveDevice(d);
            _removed.Clear();
            _settings = null;
            PlayerInput.ResetStandIn();
            InputRuntime.ResetStandIn();
            Input.ResetStandIn();
            GUI.ResetStandIn();
        }

        private static Keyboard CurrentKeyboard()
        {
            var keyboard = Keyboard.current;
            if (keyboard == null)
                throw new InvalidOperationException("No keyboard: add one first with InputSystem.AddDevice<Keyboard>().");
            return keyboard;
        }

        private static void Write(InputControl control, object value)
        {
            if (control == null)
                throw new ArgumentNullException(nameof(control));
            var device = control.device;
            if (device == null || !device._added)
                throw new InvalidOperationException("Control '" + control + "' is not on an added device: add the device with InputSystem.AddDevice first.");
            if (!device._enabled)
                return;
            control.WriteValueFromObject(value);
            InputRuntime.OnControlWritten(control);
        }
    }
}
