// Engine stand-in: UnityEngine.InputSystem.InputAction (Unity's input action) with its phases and callbacks. An enabled
// action listens to the controls its bindings resolve to (on the devices its map or asset allows, through its binding
// mask), and raises started/performed/canceled as Unity's default interaction for its type does: a Button starts and
// performs when pressed and cancels when released; a Value starts and performs when actuated, performs on every change
// and cancels when back to zero; a PassThrough performs on every change. Press, Hold, Tap and SlowTap interactions are
// modelled (timed ones advance with the frame loop, on Time.realtimeSinceStartup).
// Stand-in only: Start (with a given value) and Cancel raise the same callbacks a device would.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled
    }

    public enum InputActionType
    {
        Value,
        Button,
        PassThrough
    }

    [Serializable]
    public sealed class InputAction : IDisposable
    {
        [SerializeField] internal string m_Name;
        [SerializeField] internal InputActionType m_Type;
        [SerializeField] internal string m_ExpectedControlType;
        [SerializeField] internal string m_Id;
        [SerializeField] internal string m_Processors;
        [SerializeField] internal string m_Interactions;
        [SerializeField] internal bool m_InitialStateCheck;

        [NonSerialized] internal InputActionMap m_ActionMap;
        [NonSerialized] private InputActionMap m_SingletonMap;
        [NonSerialized] internal List<int> m_BindingIndices = new List<int>();

        // Runtime state.
        [NonSerialized] private bool _enabled;
        [NonSerialized] private InputActionPhase _phase = InputActionPhase.Disabled;
        [NonSerialized] private object _value;
        [NonSerialized] private float _magnitude;
        [NonSerialized] private InputControl _activeControl;
        [NonSerialized] private object _lastReported;
        [NonSerialized] private bool _isPressed;
        [NonSerialized] private int _pressStamp = int.MinValue;
        [NonSerialized] private int _releaseStamp = int.MinValue;
        [NonSerialized] private int _performStamp = int.MinValue;
        [NonSerialized] private double _startTime;
        [NonSerialized] private bool _suppressed;
        [NonSerialized] private InteractionSpec _spec;
        [NonSerialized] private List<ResolvedEntry> _entries = new List<ResolvedEntry>();
        [NonSerialized] private List<InputControl> _controls = new List<InputControl>();
        [NonSerialized] private int _resolvedVersion = -1;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public InputAction()
        {
            m_Id = Guid.NewGuid().ToString();
        }

        public string name
        {
            get { return m_Name; }
        }

        public InputActionType type
        {
            get { return m_Type; }
        }

        public Guid id
        {
            get
            {
                if (string.IsNullOrEmpty(m_Id))
                    m_Id = Guid.NewGuid().ToString();
                // A stored id that does not parse as a Guid gives Guid.Empty in this stub, unlike
                // Unity, whose id getter builds the Guid from the string and throws on a malformed
                // one.
                return Guid.TryParse(m_Id, out var g) ? g : Guid.Empty;
            }
        }

        public string expectedControlType
        {
            get { return m_ExpectedControlType; }
            set { m_ExpectedControlType = value; }
        }

        public string processors
        {
            get { return m_Processors; }
        }

        public string interactions
        {
            get { return m_Interactions; }
        }

        /// <summary>The map the action belongs to; null for an action made on its own.</summary>
        public InputActionMap actionMap
        {
            get { return m_ActionMap; }
        }

        internal InputActionMap map
        {
            get
            {
                if (m_ActionMap != null)
                    return m_ActionMap;
                if (m_SingletonMap == null)
                {
                    m_SingletonMap = new InputActionMap(m_Name) { m_Singleton = true };
                    m_SingletonMap.m_Actions = new[] { this };
                    m_SingletonMap.m_SingletonAction = this;
                }
                return m_SingletonMap;
            }
        }

        public ReadOnlyArray<InputBinding> bindings
        {
            get
            {
                var all = map.m_Bindings ?? new InputBinding[0];
                return new ReadOnlyArray<InputBinding>(BindingIndices().Select(i => all[i]).ToArray());
            }
        }

        public bool enabled
        {
            get { return _enabled; }
        }

        public override string ToString()
        {
            var text = m_ActionMap != null && !m_ActionMap.m_Singleton ? m_ActionMap.name + "/" + m_Name : m_Name ?? "<Unnamed>";
            var list = bindings.Select(b => b.isComposite ? b.path : b.effectivePath).ToArray();
            return text + (list.Length > 0 ? "[" + string.Join(",", list) + "]" : string.Empty);
        }

        public void Dispose()
        {
            Disable();
        }

        // ------------------------------------------------------------------------------------------ enabling

        public void Enable()
        {
            if (_enabled)
                return;
            _enabled = true;
            _phase = InputActionPhase.Waiting;
            _value = null;
            _magnitude = 0f;
            _lastReported = null;
            _isPressed = false;
            _suppressed = false;
            _activeControl = null;
            InputRuntime.RegisterAction(this);
            Resolve();
            Compute(out var value, out var mag, out var control, out var interactions);
            // Only a Button without the initial-state flag skips the first evaluation here. So a
            // PassThrough action enabled while its control is already actuated raises performed at
            // once through Evaluate(true). Unity checks the initial state only for Value actions,
            // or when that flag is set, so there such a PassThrough action waits for the control's
            // next change.
            if (m_Type == InputActionType.Button && !m_InitialStateCheck)
            {
                // A button already held when the action is enabled is not a press: it is ignored until released.
                _value = value;
                _magnitude = mag;
                _activeControl = control;
                _suppressed = mag > 0f;
                return;
            }
            Evaluate(true);
        }

        public void Disable()
        {
            if (!_enabled)
                return;
            if (_phase == InputActionPhase.Started || _phase == InputActionPhase.Performed)
            {
                _value = ZeroLike(_value);
                _magnitude = 0f;
                Raise(InputActionPhase.Canceled);
            }
            _enabled = false;
            _phase = InputActionPhase.Disabled;
            _value = null;
            _magnitude = 0f;
            _isPressed = false;
            _suppressed = false;
            InputRuntime.UnregisterAction(this);
        }

        // ------------------------------------------------------------------------------------------ polling

        public TValue ReadValue<TValue>() where TValue : struct
        {
            if (!_enabled)
                return default(TValue);
            return InputValueConversion.Convert<TValue>(_value, "action '" + this + "'");
        }

        public bool IsPressed()
        {
            return _enabled && _isPressed;
        }

        public bool WasReleasedThisFrame()
        {
            return _enabled && _releaseStamp == InputRuntime.frame;
        }

        public bool WasPerformedThisFrame()
        {
            return _enabled && _performStamp == InputRuntime.frame;
        }

        // ------------------------------------------------------------------------------------------ stand-in driving

        /// <summary>Stand-in only: starts the action (started callback) with a value (1 when none is given).</summary>
        public bool Start(object value = null)
        {
            if (!_enabled || _phase != InputActionPhase.Waiting)
                return false;
            SetSimulatedValue(value ?? 1f);
            Raise(InputActionPhase.Started);
            return true;
        }

        /// <summary>Stand-in only: cancels an action in progress (canceled callback), its value back to zero.</summary>
        public bool Cancel()
        {
            if (!_enabled || (_phase != InputActionPhase.Started && _phase != InputActionPhase.Performed))
                return false;
            SetSimulatedValue(ZeroLike(_value));
            Raise(InputActionPhase.Canceled);
            if (_enabled)
                _phase = InputActionPhase.Waiting;
            return true;
        }

        private void SetSimulatedValue(object value)
        {
            _value = value;
            _magnitude = InputProcessing.Magnitude(value);
            _activeControl = null;
            _suppressed = false;
            TrackPress(_magnitude, InputSystem.settings.defaultButtonPressPoint);
        }

        private static object ZeroLike(object value)
        {
            if (value is Vector2)
                return Vector2.zero;
            if (value is float)
                return 0f;
            if (value is double)
                return 0d;
            if (value is int)
                return 0;
            return null;
        }

        // ------------------------------------------------------------------------------------------ bindings

        internal List<int> BindingIndices()
        {
            var m = map;
            m.EnsureBindingIndices();
            return m_BindingIndices;
        }

        internal bool ListensTo(InputDevice device)
        {
            Resolve();
            foreach (var c in _controls)
            {
                if (c.device == device)
                    return true;
            }
            return false;
        }

        private sealed class ResolvedEntry
        {
            public InputControl Control;
            public string Processors;
            public string Interactions;
            public NameAndParameters Composite;
            public List<(string Part, InputControl Control, string Processors)> Parts;
        }

        private void Resolve()
        {
            if (_resolvedVersion == InputRuntime.version)
                return;
            _resolvedVersion = InputRuntime.version;
            _entries.Clear();
            _controls.Clear();
            var m = map;
            var all = m.m_Bindings ?? new InputBinding[0];
            var devices = m.EffectiveDevices();
            var mask = m.EffectiveBindingMask();
            var found = new List<InputControl>();
            foreach (int index in BindingIndices())
            {
                var b = all[index];
                if (b.isPartOfComposite)
                    continue;
                if (b.isComposite)
                {
                    var entry = new ResolvedEntry
                    {
                        Composite = NameAndParameters.Parse(b.effectivePath ?? string.Empty),
                        Processors = b.effectiveProcessors,
                        Interactions = b.effectiveInteractions,
                        Parts = new List<(string, InputControl, string)>()
                    };
                    bool anyPart = false;
                    for (int j = index + 1; j < all.Length && all[j].isPartOfComposite; j++)
                    {
                        var part = all[j];
                        if (!PassesMask(part, mask))
                            continue;
                        anyPart = true;
                        found.Clear();
                        InputControlPath.FindControls(part.effectivePath, devices, found);
                        foreach (var c in found)
                        {
                            entry.Parts.Add((part.name ?? string.Empty, c, part.effectiveProcessors));
                            if (!_controls.Contains(c))
                                _controls.Add(c);
                        }
                    }
                    if (anyPart)
                        _entries.Add(entry);
                    continue;
                }
                if (!PassesMask(b, mask))
                    continue;
                found.Clear();
                InputControlPath.FindControls(b.effectivePath, devices, found);
                foreach (var c in found)
                {
                    _entries.Add(new ResolvedEntry { Control = c, Processors = b.effectiveProcessors, Interactions = b.effectiveInteractions });
                    if (!_controls.Contains(c))
                        _controls.Add(c);
                }
            }
        }

        private static bool PassesMask(InputBinding b, InputBinding? mask)
        {
            if (!mask.HasValue)
                return true;
            var m = mask.Value;
            if (!string.IsNullOrEmpty(m.groups))
                return InputBinding.GroupsOverlap(m.groups, b.groups);
            return m.Matches(b);
        }

        // ------------------------------------------------------------------------------------------ evaluation

        private void Compute(out object value, out float magnitude, out InputControl control, out string interactions)
        {
            value = null;
            magnitude = 0f;
            control = null;
            interactions = null;
            float best = -1f;
            foreach (var e in _entries)
            {
                object v;
                InputControl c;
                if (e.Parts != null)
                    v = EvaluateComposite(e, out c);
                else
                {
                    c = e.Control;
                    v = InputProcessing.Apply(c.ReadValueAsObject(), e.Processors);
                }
                float m = InputProcessing.Magnitude(v);
                // Of several bound controls the most actuated one drives the action; on a tie the one already driving
                // it stays.
                if (m > best || (m == best && m > 0f && c == _activeControl))
                {
                    best = m;
                    value = v;
                    control = c;
                    interactions = e.Interactions;
                }
            }
            value = InputProcessing.Apply(value, m_Processors);
            magnitude = InputProcessing.Magnitude(value);
        }

        private static float PartValue(ResolvedEntry e, string part, out InputControl control)
        {
            control = null;
            float best = 0f;
            foreach (var p in e.Parts)
            {
                if (!string.Equals(p.Part, part, StringComparison.OrdinalIgnoreCase))
                    continue;
                var v = InputProcessing.Apply(p.Control.ReadValueAsObject(), p.Processors);
                float f = v is float fv ? fv : InputProcessing.Magnitude(v);
                if (control == null || Math.Abs(f) > Math.Abs(best))
                {
                    best = f;
                    control = p.Control;
                }
            }
            return best;
        }

        private static bool PartPressed(ResolvedEntry e, string part)
        {
            return PartValue(e, part, out _) >= InputSystem.settings.defaultButtonPressPoint;
        }

        private static object PartObject(ResolvedEntry e, string part, out InputControl control)
        {
            control = null;
            object best = null;
            float bestMag = -1f;
            foreach (var p in e.Parts)
            {
                if (!string.Equals(p.Part, part, StringComparison.OrdinalIgnoreCase))
                    continue;
                var v = InputProcessing.Apply(p.Control.ReadValueAsObject(), p.Processors);
                float m = InputProcessing.Magnitude(v);
                if (m > bestMag)
                {
                    bestMag = m;
                    best = v;
                    control = p.Control;
                }
            }
            return best;
        }

        private object EvaluateComposite(ResolvedEntry e, out InputControl control)
        {
            control = null;
            var spec = e.Composite;
            object result;
            switch ((spec.Name ?? string.Empty).ToLowerInvariant())
            {
                case "2dvector":
                case "dpad":
                {
                    float up = PartValue(e, "up", out var cu);
                    float down = PartValue(e, "down", out var cd);
                    float left = PartValue(e, "left", out var cl);
                    float right = PartValue(e, "right", out var cr);
                    int mode = (int)spec.GetFloat("mode", spec.GetBool("normalize", true) ? 0f : 1f);
                    if (mode != 2)
                    {
                        float pp = InputSystem.settings.defaultButtonPressPoint;
                        up = up >= pp ? 1f : 0f;
                        down = down >= pp ? 1f : 0f;
                        left = left >= pp ? 1f : 0f;
                        right = right >= pp ? 1f : 0f;
                    }
                    var v = new Vector2(right - left, up - down);
                    if (mode == 0 && v.sqrMagnitude > 0f)
                        v = v.normalized;
                    result = v;
                    control = Strongest((up, cu), (down, cd), (left, cl), (right, cr));
                    break;
                }
                case "1daxis":
                case "axis":
                {
                    float negative = PartValue(e, "negative", out var cn);
                    float positive = PartValue(e, "positive", out var cp);
                    float min = spec.GetFloat("minValue", -1f);
                    float max = spec.GetFloat("maxValue", 1f);
                    int wins = (int)spec.GetFloat("whichSideWins", 0f);
                    float mid = (min + max) / 2f;
                    bool n = Math.Abs(negative) > 0f;
                    bool p = Math.Abs(positive) > 0f;
                    if (n && p)
                    {
                        if (wins == 1)
                            n = false;
                        else if (wins == 2)
                            p = false;
                        else
                            n = p = false;
                    }
                    float f = mid;
                    if (p)
                        f = mid + (max - mid) * Math.Abs(positive);
                    else if (n)
                        f = mid - (mid - min) * Math.Abs(negative);
                    result = f;
                    control = Strongest((negative, cn), (positive, cp));
                    break;
                }
                case "buttonwithonemodifier":
                case "onemodifier":
                {
                    var main = PartObject(e, "button", out control) ?? PartObject(e, "binding", out control);
                    result = PartPressed(e, "modifier") ? main ?? 0f : ZeroLike(main) ?? 0f;
                    break;
                }
                case "buttonwithtwomodifiers":
                case "twomodifiers":
                {
                    var main = PartObject(e, "button", out control) ?? PartObject(e, "binding", out control);
                    result = PartPressed(e, "modifier1") && PartPressed(e, "modifier2") ? main ?? 0f : ZeroLike(main) ?? 0f;
                    break;
                }
                default:
                    InputProcessing.WarnComposite(spec.Name);
                    result = 0f;
                    break;
            }
            return InputProcessing.Apply(result, e.Processors);
        }

        private static InputControl Strongest(params (float Value, InputControl Control)[] parts)
        {
            InputControl result = null;
            float best = -1f;
            foreach (var p in parts)
            {
                if (p.Control != null && Math.Abs(p.Value) > best)
                {
                    best = Math.Abs(p.Value);
                    result = p.Control;
                }
            }
            return result;
        }

        private float PressPoint()
        {
            if (_spec.PressPoint > 0f)
                return _spec.PressPoint;
            if (_activeControl is ButtonControl button)
                return button.pressPointOrDefault;
            return InputSystem.settings.defaultButtonPressPoint;
        }

        private void TrackPress(float magnitude, float pressPoint)
        {
            if (!_isPressed && magnitude >= pressPoint && magnitude > 0f)
            {
                _isPressed = true;
                _pressStamp = InputRuntime.frame;
            }
            else if (_isPressed && magnitude < pressPoint * InputSystem.settings.buttonReleaseThreshold)
            {
                _isPressed = false;
                _releaseStamp = InputRuntime.frame;
            }
        }

        /// <summary>Re-reads the bound controls and raises whatever phase changes follow.</summary>
        internal void Evaluate(bool fromEnable)
        {
            if (!_enabled)
                return;
            Resolve();
            Compute(out var value, out var mag, out var control, out var bindingInteractions);
            _value = value;
            _magnitude = mag;
            if (control != null && (mag > 0f || _activeControl == null))
                _activeControl = control;
            if (_phase == InputActionPhase.Waiting)
                _spec = InputProcessing.ParseInteraction(string.IsNullOrEmpty(bindingInteractions) ? m_Interactions : bindingInteractions);
            float pp = PressPoint();
            TrackPress(mag, pp);
            if (_suppressed)
            {
                if (mag <= 0f)
                    _suppressed = false;
                return;
            }
            if (_spec.Kind != InteractionKind.Default)
            {
                RunInteraction(mag, pp);
                return;
            }
            switch (m_Type)
            {
                case InputActionType.PassThrough:
                    if (fromEnable && mag <= 0f)
                        return;
                    if (fromEnable || !ValuesEqual(value, _lastReported))
                        Raise(InputActionPhase.Performed);
                    break;
                case InputActionType.Value:
                    if (mag > 0f)
                    {
                        if (_phase == InputActionPhase.Waiting)
                        {
                            Raise(InputActionPhase.Started);
                            if (_enabled)
                                Raise(InputActionPhase.Performed);
                        }
                        else if (!ValuesEqual(value, _lastReported))
                            Raise(InputActionPhase.Performed);
                    }
                    else if (_phase == InputActionPhase.Started || _phase == InputActionPhase.Performed)
                        CancelToWaiting();
                    break;
                default:
                    if (_phase == InputActionPhase.Waiting)
                    {
                        if (mag > 0f)
                        {
                            Raise(InputActionPhase.Started);
                            if (_enabled && mag >= pp)
                                Raise(InputActionPhase.Performed);
                        }
                    }
                    else if (_phase == InputActionPhase.Started)
                    {
                        if (mag >= pp)
                            Raise(InputActionPhase.Performed);
                        else if (mag <= 0f)
                            CancelToWaiting();
                    }
                    else if (_phase == InputActionPhase.Performed)
                    {
                        if (mag < pp * InputSystem.settings.buttonReleaseThreshold)
                            CancelToWaiting();
                    }
                    break;
            }
        }

        private void RunInteraction(float mag, float pp)
        {
            bool pressed = mag >= pp && mag > 0f;
            bool released = mag < pp * InputSystem.settings.buttonReleaseThreshold;
            double now = InputRuntime.now;
            switch (_spec.Kind)
            {
                case InteractionKind.Press:
                    if (_spec.Behavior == 1)
                    {
                        if (_phase == InputActionPhase.Waiting && pressed)
                            Raise(InputActionPhase.Started);
                        else if (_phase == InputActionPhase.Started && released)
                            PerformToWaiting();
                    }
                    else if (_spec.Behavior == 2)
                    {
                        if (_phase == InputActionPhase.Waiting && pressed)
                        {
                            Raise(InputActionPhase.Started);
                            if (_enabled)
                                Raise(InputActionPhase.Performed);
                        }
                        else if (_phase == InputActionPhase.Performed && released)
                            PerformToWaiting();
                    }
                    else
                    {
                        if (_phase == InputActionPhase.Waiting && pressed)
                        {
                            Raise(InputActionPhase.Started);
                            if (_enabled)
                                Raise(InputActionPhase.Performed);
                        }
                        else if (_phase == InputActionPhase.Performed && released)
                            CancelToWaiting();
                    }
                    break;
                case InteractionKind.Hold:
                    if (_phase == InputActionPhase.Waiting && pressed)
                    {
                        Raise(InputActionPhase.Started);
                        if (_enabled && _spec.Duration <= 0f)
                            Raise(InputActionPhase.Performed);
                    }
                    else if (_phase == InputActionPhase.Started && released)
                        CancelToWaiting();
                    else if (_phase == InputActionPhase.Started && now - _startTime >= _spec.Duration)
                        Raise(InputActionPhase.Performed);
                    else if (_phase == InputActionPhase.Performed && released)
                        CancelToWaiting();
                    break;
                case InteractionKind.Tap:
                    if (_phase == InputActionPhase.Waiting && pressed)
                        Raise(InputActionPhase.Started);
                    else if (_phase == InputActionPhase.Started && released)
                    {
                        if (now - _startTime <= _spec.Duration)
                            PerformToWaiting();
                        else
                            CancelToWaiting();
                    }
                    break;
                case InteractionKind.SlowTap:
                    if (_phase == InputActionPhase.Waiting && pressed)
                        Raise(InputActionPhase.Started);
                    else if (_phase == InputActionPhase.Started && released)
                    {
                        if (now - _startTime >= _spec.Duration)
                            PerformToWaiting();
                        else
                            CancelToWaiting();
                    }
                    break;
            }
        }

        /// <summary>Advances timed interactions; called once per frame before Update.</summary>
        internal void Tick()
        {
            if (!_enabled || _phase != InputActionPhase.Started)
                return;
            double elapsed = InputRuntime.now - _startTime;
            if (_spec.Kind == InteractionKind.Hold && elapsed >= _spec.Duration)
                Raise(InputActionPhase.Performed);
            else if (_spec.Kind == InteractionKind.Tap && elapsed > _spec.Duration)
                CancelToWaiting();
        }

        private void CancelToWaiting()
        {
            Raise(InputActionPhase.Canceled);
            if (_enabled && _phase == InputActionPhase.Canceled)
                _phase = InputActionPhase.Waiting;
        }

        private void PerformToWaiting()
        {
            Raise(InputActionPhase.Performed);
            if (_enabled && _phase == InputActionPhase.Performed)
                _phase = InputActionPhase.Waiting;
        }

        private static bool ValuesEqual(object a, object b)
        {
            if (a == null || b == null)
                return a == null && b == null;
            if (a is Vector2 va && b is Vector2 vb)
                return va.x == vb.x && va.y == vb.y;
            return a.Equals(b);
        }

        private void Raise(InputActionPhase phase)
        {
            var previous = _phase;
            _phase = phase;
            double now = InputRuntime.now;
            if (phase == InputActionPhase.Started || (phase == InputActionPhase.Performed && previous == InputActionPhase.Waiting))
                _startTime = now;
            if (phase == InputActionPhase.Performed)
                _performStamp = InputRuntime.frame;
            _lastReported = _value;
            var context = new CallbackContext(this, phase, _activeControl, _value, _magnitude, now, _startTime, _spec.Name);
            Action<CallbackContext> handler = phase == InputActionPhase.Started ? started
                : phase == InputActionPhase.Performed ? performed
                : canceled;
            InputRuntime.InvokeSafely(handler, context);
            map.RaiseActionTriggered(context);
        }

        // ------------------------------------------------------------------------------------------ context

        public struct CallbackContext
        {
            private readonly InputAction _action;
            private readonly InputActionPhase _phase;
            private readonly InputControl _control;
            private readonly object _value;
            private readonly float _magnitude;
            private readonly double _time;
            private readonly double _startTime;
            private readonly string _interaction;

            internal CallbackContext(InputAction action, InputActionPhase phase, InputControl control, object value, float magnitude, double time, double startTime, string interaction)
            {
                _action = action;
                _phase = phase;
                _control = control;
                _value = value;
                _magnitude = magnitude;
                _time = time;
                _startTime = startTime;
                _interaction = interaction;
            }

            public InputAction action
            {
                get { return _action; }
            }

            public InputActionPhase phase
            {
                get { return _action == null ? InputActionPhase.Disabled : _phase; }
            }

            public bool started
            {
                get { return phase == InputActionPhase.Started; }
            }

            public bool performed
            {
                get { return phase == InputActionPhase.Performed; }
            }

            public bool canceled
            {
                get { return phase == InputActionPhase.Canceled; }
            }

            /// <summary>The control that drove the action; null when the stand-in's Start/Cancel raised it.</summary>
            public InputControl control
            {
                get { return _control; }
            }

            public double duration
            {
                get { return _time - _startTime; }
            }

            public TValue ReadValue<TValue>() where TValue : struct
            {
                return InputValueConversion.Convert<TValue>(_value, "action '" + _action + "'");
            }

            public override string ToString()
            {
                return "{ action=" + _action + " phase=" + phase + " time=" + _time + " control=" + _control + " value=" + _value + " interaction=" + _interaction + " }";
            }
        }
    }
}
