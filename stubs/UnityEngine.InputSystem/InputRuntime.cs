// Engine stand-in: the update side of Unity's Input System. Hooks into the stand-in's frame loop (Engine.beforeUpdate /
// afterUpdate, registered once when the assembly loads): a frame counter for per-frame flags, deltas (mouse delta and
// scroll) going back to zero, timed interactions and rebinding timeouts; and the path a control write takes (buttons'
// pressed state, legacy Input and IMGUI key events, rebinding, joining and scheme switching, then actions).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    internal static class InputRuntime
    {
        private static bool _hooked;
        private static int _updateCount;
        private static bool _inFrame;
        private static readonly List<InputAction> _enabledActions = new List<InputAction>();
        private static readonly List<(DeltaControl Control, int Stamp)> _deltaResets = new List<(DeltaControl, int)>();

        /// <summary>Bumped whenever what bindings resolve to may have changed (devices, overrides, masks, pairing).</summary>
        internal static int version;

        /// <summary>
        /// The frame that input counts for: the frame in progress, or, between frames, the next one (a host writes input
        /// before running the frame that should see it).
        /// </summary>
        internal static int frame
        {
            get { return _inFrame ? _updateCount : _updateCount + 1; }
        }

        internal static double now
        {
            get { return Time.realtimeSinceStartup; }
        }

        // Registers the frame hooks once, when the engine assembly loads, whether or not a device is ever added.
#pragma warning disable CA2255
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Initialize()
        {
            EnsureHooks();
        }

        internal static void EnsureHooks()
        {
            if (_hooked)
                return;
            _hooked = true;
            Engine.beforeUpdate += BeforeUpdate;
            Engine.afterUpdate += AfterUpdate;
        }

        internal static void BumpVersion()
        {
            version++;
        }

        private static void BeforeUpdate()
        {
            _updateCount++;
            _inFrame = true;
            PlayerInput.PruneDead();
            foreach (var entry in _deltaResets.ToArray())
            {
                if (entry.Stamp >= frame)
                    continue;
                _deltaResets.Remove(entry);
                entry.Control._stored = Vector2.zero;
                if (entry.Control.device != null && entry.Control.device._added)
                    OnControlWritten(entry.Control);
            }
            foreach (var action in _enabledActions.ToArray())
                action.Tick();
            InputActionRebindingExtensions.RebindingOperation.Tick();
        }

        private static void AfterUpdate()
        {
            GUI.RunFramePasses();
            _inFrame = false;
        }

        internal static void ScheduleDeltaReset(DeltaControl control)
        {
            _deltaResets.RemoveAll(e => e.Control == control);
            _deltaResets.Add((control, frame));
        }

        internal static void RegisterAction(InputAction action)
        {
            if (!_enabledActions.Contains(action))
                _enabledActions.Add(action);
        }

        internal static void UnregisterAction(InputAction action)
        {
            _enabledActions.Remove(action);
        }

        internal static void ResetStandIn()
        {
            foreach (var action in _enabledActions.ToArray())
                action.Disable();
            _enabledActions.Clear();
            _deltaResets.Clear();
            BumpVersion();
        }

        /// <summary>Everything that follows a write to a control, in the order Unity's event processing has it.</summary>
        internal static void OnControlWritten(InputControl control)
        {
            PlayerInput.PruneDead();
            var device = control.device;
            device._lastUpdateTime = now;
            device._updateStamp = frame;
            var pressed = new List<ButtonControl>();
            var released = new List<ButtonControl>();
            foreach (var c in device.AllControlsList())
            {
                if (!(c is ButtonControl button))
                    continue;
                bool was = button._pressedState;
                if (button.RefreshPressedState())
                    pressed.Add(button);
                else if (was && !button._pressedState)
                    released.Add(button);
            }
            bool buttonPressed = pressed.Any(b => !b.synthetic);
            bool actuated = buttonPressed || (!control.noisy && !(control is ButtonControl) && control.EvaluateMagnitude() > 0f);
            if (actuated)
                device.MakeCurrent();
            Input.OnInputSystemButtons(pressed, released);
            InputActionRebindingExtensions.RebindingOperation.OnInput(control, pressed);
            if (actuated)
                PlayerInput.OnDeviceActuated(device, buttonPressed);
            ReevaluateActions(device);
        }

        /// <summary>Re-reads every enabled action that listens to the device (all of them when null).</summary>
        internal static void ReevaluateActions(InputDevice device)
        {
            foreach (var action in _enabledActions.ToArray())
            {
                if (!action.enabled)
                    continue;
                if (device == null || action.ListensTo(device))
                    action.Evaluate(false);
            }
        }

        // ------------------------------------------------------------------------------------------ callbacks

        // Unity logs an exception thrown by a callback and goes on with the next one.
        internal static void InvokeSafely<T>(Action<T> handler, T arg)
        {
            if (handler == null)
                return;
            foreach (Action<T> d in handler.GetInvocationList())
                Engine.Call(() => d(arg));
        }

        internal static void InvokeSafely<T1, T2>(Action<T1, T2> handler, T1 arg1, T2 arg2)
        {
            if (handler == null)
                return;
            foreach (Action<T1, T2> d in handler.GetInvocationList())
                Engine.Call(() => d(arg1, arg2));
        }
    }
}
