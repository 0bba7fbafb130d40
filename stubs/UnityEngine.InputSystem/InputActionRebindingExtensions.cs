// Engine stand-in: UnityEngine.InputSystem.InputActionRebindingExtensions (Unity's binding overrides, their JSON save
// and load, and interactive rebinding). A started RebindingOperation waits for the next
// control actuated through the stand-in's driving calls (InputSystem.Press/SetValue …): a control on its canceling path
// cancels it; otherwise a control that passes its filters becomes the binding's override path and OnComplete runs.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public static class InputActionRebindingExtensions
    {
        // ------------------------------------------------------------------------------------------ lookup

        public static int GetBindingIndex(this InputAction action, InputBinding bindingMask)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            var list = action.bindings;
            for (int i = 0; i < list.Count; i++)
            {
                if (bindingMask.Matches(list[i]))
                    return i;
            }
            return -1;
        }

        // ------------------------------------------------------------------------------------------ overrides

        private static int MapIndex(InputAction action, int bindingIndex)
        {
            var indices = action.BindingIndices();
            if (bindingIndex < 0 || bindingIndex >= indices.Count)
                throw new ArgumentOutOfRangeException(nameof(bindingIndex), "Binding index " + bindingIndex + " is out of range for action '" + action + "' with " + indices.Count + " bindings");
            return indices[bindingIndex];
        }

        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));
            ApplyBindingOverride(action, bindingIndex, new InputBinding { overridePath = path });
        }

        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, InputBinding bindingOverride)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            var map = action.map;
            int i = MapIndex(action, bindingIndex);
            map.m_Bindings[i].overridePath = bindingOverride.overridePath;
            map.m_Bindings[i].overrideInteractions = bindingOverride.overrideInteractions;
            map.m_Bindings[i].overrideProcessors = bindingOverride.overrideProcessors;
            OverridesChanged(action);
        }

        public static void RemoveAllBindingOverrides(this InputAction action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            var map = action.map;
            foreach (int i in action.BindingIndices())
            {
                map.m_Bindings[i].overridePath = null;
                map.m_Bindings[i].overrideInteractions = null;
                map.m_Bindings[i].overrideProcessors = null;
            }
            OverridesChanged(action);
        }

        public static void RemoveAllBindingOverrides(this IInputActionCollection2 actions)
        {
            if (actions == null)
                throw new ArgumentNullException(nameof(actions));
            foreach (var action in actions.ToArray())
                action.RemoveAllBindingOverrides();
        }

        private static void OverridesChanged(InputAction action)
        {
            InputRuntime.BumpVersion();
            // Unity re-resolves an enabled action at once: a control already held under the new path counts from now.
            if (action.enabled)
                action.Evaluate(false);
        }

        // ------------------------------------------------------------------------------------------ JSON

        public static string SaveBindingOverridesAsJson(this IInputActionCollection2 actions)
        {
            if (actions == null)
                throw new ArgumentNullException(nameof(actions));
            var list = new JArray();
            foreach (var action in actions)
                AddOverrides(action, list);
            return new JObject { ["bindings"] = list }.ToString(Formatting.None);
        }

        private static void AddOverrides(InputAction action, JArray list)
        {
            var map = action.map;
            string actionName = action.actionMap != null ? action.actionMap.name + "/" + action.name : action.name;
            foreach (int i in action.BindingIndices())
            {
                var b = map.m_Bindings[i];
                if (!b.hasOverrides)
                    continue;
                list.Add(new JObject
                {
                    ["action"] = actionName,
                    ["id"] = b.m_Id ?? string.Empty,
                    ["path"] = b.overridePath ?? string.Empty,
                    ["interactions"] = b.overrideInteractions ?? string.Empty,
                    ["processors"] = b.overrideProcessors ?? string.Empty
                });
            }
        }

        public static void LoadBindingOverridesFromJson(this IInputActionCollection2 actions, string json, bool removeExisting = true)
        {
            if (actions == null)
                throw new ArgumentNullException(nameof(actions));
            if (removeExisting)
                actions.RemoveAllBindingOverrides();
            foreach (var action in actions.ToArray())
                ApplyOverridesFromJson(action, json);
        }

        private static void ApplyOverridesFromJson(InputAction action, string json)
        {
            if (string.IsNullOrEmpty(json))
                return;
            var root = JObject.Parse(json);
            var entries = root["bindings"] as JArray;
            if (entries == null)
                return;
            var map = action.map;
            bool changed = false;
            foreach (JObject e in entries)
            {
                var id = (string)e["id"];
                if (string.IsNullOrEmpty(id))
                    continue;
                foreach (int i in action.BindingIndices())
                {
                    if (!string.Equals(map.m_Bindings[i].m_Id, id, StringComparison.OrdinalIgnoreCase))
                        continue;
                    map.m_Bindings[i].overridePath = NullIfEmpty((string)e["path"], e["path"] != null);
                    map.m_Bindings[i].overrideInteractions = NullIfEmpty((string)e["interactions"], false);
                    map.m_Bindings[i].overrideProcessors = NullIfEmpty((string)e["processors"], false);
                    changed = true;
                }
            }
            if (changed)
                OverridesChanged(action);
        }

        // An empty override path is kept as "" (a binding overridden to nothing); empty interactions/processors mean none.
        private static string NullIfEmpty(string s, bool keepEmpty)
        {
            if (s == null)
                return null;
            if (s.Length == 0 && !keepEmpty)
                return null;
            return s;
        }

        // ------------------------------------------------------------------------------------------ rebinding

        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            // Unity's version of this method also sets a short wait for another match and excludes
            // pointer position and delta controls. Here only the action and the target binding are
            // set, so a rebind completes on the first suitable control that is actuated.
            var op = new RebindingOperation().WithAction(action);
            if (bindingIndex >= 0)
                op.WithTargetBinding(bindingIndex);
            return op;
        }

        public sealed class RebindingOperation : IDisposable
        {
            public const float kDefaultMagnitudeThreshold = 0.2f;

            private static readonly List<RebindingOperation> _active = new List<RebindingOperation>();

            private InputAction _action;
            private int _targetBinding = -1;
            private InputBinding? _bindingMask;
            private string _expectedControlType;
            private readonly List<string> _excludePaths = new List<string>();
            private readonly List<string> _includePaths = new List<string>();
            private readonly List<string> _cancelPaths = new List<string>();
            private readonly List<InputControl> _cancelControls = new List<InputControl>();
            private readonly List<InputControl> _candidates = new List<InputControl>();
            private float _magnitudeThreshold = kDefaultMagnitudeThreshold;
            private bool _ignoreNoisy = true;
            private bool _generalizePath = true;
            private bool _addNewBinding;
            private string _newBindingGroup;
            private float _timeout;
            private float _waitForAnother = -1f;
            private double _startTime;
            private double _lastMatchTime = -1;
            private Action<RebindingOperation> _onComplete;
            private Action<RebindingOperation> _onCancel;
            private Action<RebindingOperation> _onPotentialMatch;
            private Action<RebindingOperation, string> _onApplyBinding;
            private Func<InputControl, string> _onGeneratePath;
            private InputControl _selected;
            private bool _started;
            private bool _completed;
            private bool _canceled;

            public InputAction action
            {
                get { return _action; }
            }

            public string expectedControlType
            {
                get { return _expectedControlType; }
            }

            public bool started
            {
                get { return _started; }
            }

            public RebindingOperation WithAction(InputAction action)
            {
                ThrowIfStarted();
                _action = action;
                return this;
            }

            public RebindingOperation WithTargetBinding(int bindingIndex)
            {
                ThrowIfStarted();
                _targetBinding = bindingIndex;
                return this;
            }

            public RebindingOperation WithControlsHavingToMatchPath(string path)
            {
                ThrowIfStarted();
                _includePaths.Add(path);
                return this;
            }

            public RebindingOperation WithCancelingThrough(string binding)
            {
                ThrowIfStarted();
                _cancelPaths.Add(binding);
                return this;
            }

            public RebindingOperation OnComplete(Action<RebindingOperation> callback)
            {
                _onComplete = callback;
                return this;
            }

            public RebindingOperation OnCancel(Action<RebindingOperation> callback)
            {
                _onCancel = callback;
                return this;
            }

            public RebindingOperation Start()
            {
                if (_started && !_completed && !_canceled)
                    return this;
                if (_action == null)
                    throw new InvalidOperationException("Must set action to rebind with WithAction() before starting the rebinding operation");
                if (_action.enabled)
                    throw new InvalidOperationException("Cannot rebind action '" + _action + "' while it is enabled");
                if (_targetBinding < 0 && !_addNewBinding)
                    _targetBinding = PickTargetBinding();
                if (_targetBinding >= 0 && _targetBinding >= _action.bindings.Count)
                    throw new InvalidOperationException("Target binding index " + _targetBinding + " is out of range for action '" + _action + "'");
                _started = true;
                _completed = false;
                _canceled = false;
                _selected = null;
                _candidates.Clear();
                _lastMatchTime = -1;
                _startTime = InputRuntime.now;
                if (!_active.Contains(this))
                    _active.Add(this);
                return this;
            }

            private int PickTargetBinding()
            {
                var list = _action.bindings;
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].isComposite)
                        continue;
                    if (_bindingMask.HasValue && !_bindingMask.Value.Matches(list[i]))
                        continue;
                    return i;
                }
                return -1;
            }

            public void Cancel()
            {
                if (!_started || _completed || _canceled)
                    return;
                _canceled = true;
                _active.Remove(this);
                InputRuntime.InvokeSafely(_onCancel, this);
            }

            public void Complete()
            {
                if (!_started || _completed || _canceled)
                    return;
                if (_candidates.Count == 0)
                {
                    Cancel();
                    return;
                }
                // The earliest candidate found is chosen. Unity instead ranks the candidates by
                // score and takes the highest.
                _selected = _candidates[0];
                _completed = true;
                _active.Remove(this);
                string path = _onGeneratePath != null ? _onGeneratePath(_selected) : GeneratePath(_selected);
                if (_onApplyBinding != null)
                    InputRuntime.InvokeSafely(_onApplyBinding, this, path);
                else
                    ApplyPath(path);
                InputRuntime.InvokeSafely(_onComplete, this);
            }

            /// <summary>
            /// Only the run state is cleared here: the action, paths, thresholds and callbacks stay
            /// as configured. Unity's Reset returns all of these settings to their defaults as
            /// well.
            /// </summary>
            public RebindingOperation Reset()
            {
                Cancel();
                _started = _completed = _canceled = false;
                _candidates.Clear();
                _selected = null;
                return this;
            }

            public void Dispose()
            {
                _active.Remove(this);
            }

            private void ApplyPath(string path)
            {
                if (_addNewBinding)
                {
                    var syntax = _action.AddBinding(path, groups: _newBindingGroup);
                    return;
                }
                if (_targetBinding < 0)
                    return;
                _action.ApplyBindingOverride(_targetBinding, path);
            }

            private string GeneratePath(InputControl control)
            {
                if (!_generalizePath)
                    return control.path;
                return "<" + InputControlPath.GeneralLayout(control.device) + ">/" + control.PathBelowDevice();
            }

            private void ThrowIfStarted()
            {
                if (_started && !_completed && !_canceled)
                    throw new InvalidOperationException("Cannot reconfigure rebinding while operation is in progress");
            }

            // -------------------------------------------------------------------------------------- input

            /// <summary>Called for each control write on a device; "pressed" lists the buttons that went down.</summary>
            internal static void OnInput(InputControl written, List<ButtonControl> pressed)
            {
                if (_active.Count == 0)
                    return;
                foreach (var op in _active.ToArray())
                    op.Consider(written, pressed);
            }

            private void Consider(InputControl written, List<ButtonControl> pressed)
            {
                var actuated = new List<InputControl>();
                foreach (var b in pressed)
                {
                    if (!b.synthetic)
                        actuated.Add(b);
                }
                if (!(written is ButtonControl) && !(written is InputDevice) && written.EvaluateMagnitude() >= _magnitudeThreshold && !actuated.Contains(written))
                    actuated.Add(written);
                foreach (var c in actuated)
                {
                    if (_cancelControls.Contains(c) || _cancelPaths.Any(p => InputControlPath.MatchesPrefix(p, c)))
                    {
                        Cancel();
                        return;
                    }
                }
                bool found = false;
                foreach (var c in actuated)
                {
                    if (!Suitable(c) || _candidates.Contains(c))
                        continue;
                    _candidates.Add(c);
                    found = true;
                }
                if (!found)
                    return;
                _lastMatchTime = InputRuntime.now;
                if (_onPotentialMatch != null)
                {
                    InputRuntime.InvokeSafely(_onPotentialMatch, this);
                    return;
                }
                if (_waitForAnother <= 0f)
                    Complete();
            }

            private bool Suitable(InputControl c)
            {
                if (c is InputDevice)
                    return false;
                if (_ignoreNoisy && c.noisy)
                    return false;
                if (c.EvaluateMagnitude() < _magnitudeThreshold)
                    return false;
                if (_excludePaths.Any(p => InputControlPath.MatchesPrefix(p, c)))
                    return false;
                if (_includePaths.Count > 0 && !_includePaths.Any(p => InputControlPath.MatchesPrefix(p, c)))
                    return false;
                if (!string.IsNullOrEmpty(_expectedControlType)
                    && !InputControlPath.LayoutChain(c).Any(l => string.Equals(l, _expectedControlType, StringComparison.OrdinalIgnoreCase)))
                    return false;
                return true;
            }

            /// <summary>Timeouts and the wait for another match, once per frame before Update.</summary>
            internal static void Tick()
            {
                if (_active.Count == 0)
                    return;
                double now = InputRuntime.now;
                foreach (var op in _active.ToArray())
                {
                    if (op._waitForAnother > 0f && op._lastMatchTime >= 0 && op._onPotentialMatch == null && now - op._lastMatchTime >= op._waitForAnother)
                        op.Complete();
                    else if (op._timeout > 0f && op._candidates.Count == 0 && now - op._startTime >= op._timeout)
                        op.Cancel();
                }
            }

            internal static void CancelAll()
            {
                foreach (var op in _active.ToArray())
                    op.Cancel();
                _active.Clear();
            }
        }
    }
}
