// Engine stand-in: UnityEngine.InputSystem.PlayerInput (Unity's per-player input component). When enabled it takes a
// player index, uses its actions asset (a copy of it when another active player already uses the same asset, as Unity
// does when several players join), pairs devices (those a PlayerInputManager join hands it, or for a lone player the
// first control scheme the available devices satisfy), limits its actions to those devices and the scheme's binding
// group, and enables its default action map. Action, device-lost/regained and controls-changed notifications go out as
// its notificationBehavior says: messages, UnityEvents (the action events, wired by hosts with the stand-in's
// AddActionEventListener) or C# events. A lone player switches control scheme when a device of another scheme is
// used, unless its serialized never-auto-switch setting is on.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.InputSystem.UI;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum PlayerNotifications
    {
        SendMessages,
        BroadcastMessages,
        InvokeUnityEvents,
        InvokeCSharpEvents
    }

    /// <summary>The value an action message (SendMessages/BroadcastMessages) carries, e.g. OnMove(InputValue value).</summary>
    public class InputValue
    {
        /// <summary>
        /// This stub's InputValue holds only the callback context, with no Get&lt;TValue&gt;() or
        /// isPressed as Unity's InputValue has, so a message receiver such as OnMove(InputValue
        /// value) cannot read the action's value through it.
        /// </summary>
        internal InputAction.CallbackContext _context;
    }

    public class PlayerInput : MonoBehaviour
    {
        public const string DeviceLostMessage = "OnDeviceLost";
        public const string DeviceRegainedMessage = "OnDeviceRegained";
        public const string ControlsChangedMessage = "OnControlsChanged";

        [SerializeField] private InputActionAsset m_Actions;
        [SerializeField] private PlayerNotifications m_NotificationBehavior;
        [SerializeField] private string m_DefaultControlScheme;
        [SerializeField] private string m_DefaultActionMap;
        [SerializeField] private bool m_NeverAutoSwitchControlSchemes;
        /// <summary>
        /// m_SplitScreenIndex is set in OnEnable from a join but never read, m_Camera is never
        /// read, and this stub has no splitScreenIndex or camera property, unlike Unity's
        /// PlayerInput, which exposes both for split-screen setups.
        /// </summary>
        [SerializeField] private int m_SplitScreenIndex = -1;
        [SerializeField] private InputSystemUIInputModule m_UIInputModule;
        [SerializeField] private Camera m_Camera;
        [SerializeField] private List<ActionEvent> m_ActionEvents = new List<ActionEvent>();
        [SerializeField] private DeviceLostEvent m_DeviceLostEvent = new DeviceLostEvent();
        [SerializeField] private DeviceRegainedEvent m_DeviceRegainedEvent = new DeviceRegainedEvent();
        [SerializeField] private ControlsChangedEvent m_ControlsChangedEvent = new ControlsChangedEvent();

        [NonSerialized] private int m_PlayerIndex = -1;
        [NonSerialized] private bool m_Enabled;
        [NonSerialized] private bool m_InputActive;
        [NonSerialized] private bool m_ActionsInitialized;
        [NonSerialized] private InputActionAsset m_HookedAsset;
        [NonSerialized] private InputActionMap m_CurrentActionMap;
        [NonSerialized] private string m_CurrentControlScheme;
        [NonSerialized] private readonly List<InputDevice> m_Devices = new List<InputDevice>();
        [NonSerialized] private readonly List<InputDevice> m_LostDevices = new List<InputDevice>();
        [NonSerialized] private readonly InputValue m_InputValue = new InputValue();

        private static readonly List<PlayerInput> s_All = new List<PlayerInput>();
        private static JoinInfo s_PendingJoin;

        private sealed class JoinInfo
        {
            public int PlayerIndex = -1;
            public int SplitScreenIndex = -1;
            public string ControlScheme;
            public InputDevice[] Devices = new InputDevice[0];
        }

        public event Action<InputAction.CallbackContext> onActionTriggered;
        public event Action<PlayerInput> onDeviceLost;
        public event Action<PlayerInput> onDeviceRegained;
        public event Action<PlayerInput> onControlsChanged;

        // ------------------------------------------------------------------------------------------ statics

        public static ReadOnlyArray<PlayerInput> all
        {
            get
            {
                PruneDead();
                return new ReadOnlyArray<PlayerInput>(s_All.ToArray());
            }
        }

        // Engine.Reset destroys objects without OnDisable: such players leave here, and their actions stop listening.
        internal static void PruneDead()
        {
            for (int i = s_All.Count - 1; i >= 0; i--)
            {
                var p = s_All[i];
                if (IsAlive(p))
                    continue;
                s_All.RemoveAt(i);
                if (!ReferenceEquals(p.m_Actions, null) && !s_All.Any(o => ReferenceEquals(o.m_Actions, p.m_Actions)))
                {
                    p.m_Actions.Disable();
                    p.m_Actions.devices = new ReadOnlyArray<InputDevice>(new InputDevice[0]);
                }
            }
        }

        public static bool isSinglePlayer
        {
            get
            {
                var manager = PlayerInputManager.instance;
                return all.Count <= 1 && (manager == null || !manager.joiningEnabled);
            }
        }

        public static PlayerInput GetPlayerByIndex(int playerIndex)
        {
            return all.FirstOrDefault(p => p.m_PlayerIndex == playerIndex);
        }

        public static PlayerInput Instantiate(GameObject prefab, int playerIndex = -1, string controlScheme = null, int splitScreenIndex = -1, InputDevice pairWithDevice = null)
        {
            return Instantiate(prefab, playerIndex, controlScheme, splitScreenIndex, pairWithDevice == null ? new InputDevice[0] : new[] { pairWithDevice });
        }

        /// <summary>
        /// Instantiates the player prefab, its PlayerInput taking the given index, scheme and devices. A prefab that a host
        /// keeps inactive (so that it is not itself a live player) gives an instance that is activated here.
        /// </summary>
        public static PlayerInput Instantiate(GameObject prefab, int playerIndex = -1, string controlScheme = null, int splitScreenIndex = -1, params InputDevice[] pairWithDevices)
        {
            if (prefab == null)
                throw new ArgumentNullException(nameof(prefab));
            s_PendingJoin = new JoinInfo
            {
                PlayerIndex = playerIndex,
                SplitScreenIndex = splitScreenIndex,
                ControlScheme = controlScheme,
                Devices = (pairWithDevices ?? new InputDevice[0]).Where(d => d != null).ToArray()
            };
            try
            {
                var instance = Object.Instantiate(prefab);
                if (!instance.activeSelf)
                    instance.SetActive(true);
                var player = instance.GetComponentInChildren<PlayerInput>();
                if (player == null)
                {
                    Destroy(instance);
                    Debug.LogError("The GameObject '" + prefab.name + "' given to PlayerInput.Instantiate must have a PlayerInput component");
                    return null;
                }
                return player;
            }
            finally
            {
                s_PendingJoin = null;
            }
        }

        // ------------------------------------------------------------------------------------------ properties

        public int playerIndex
        {
            get { return m_PlayerIndex; }
        }

        public InputActionAsset actions
        {
            get
            {
                if (!m_ActionsInitialized && gameObject.activeInHierarchy)
                    InitializeActions();
                return m_Actions;
            }
            set
            {
                if (m_Actions == value)
                    return;
                if (m_Enabled)
                {
                    DeactivateInput();
                    UnhookActions();
                }
                m_Actions = value;
                m_ActionsInitialized = false;
                m_CurrentActionMap = null;
                EnsureActionEvents();
                if (m_Enabled)
                {
                    InitializeActions();
                    ApplyPairingToActions();
                    ActivateInput();
                }
            }
        }

        public string currentControlScheme
        {
            get { return m_CurrentControlScheme; }
        }

        public string defaultActionMap
        {
            get { return m_DefaultActionMap; }
            set { m_DefaultActionMap = value; }
        }

        public InputActionMap currentActionMap
        {
            get { return m_CurrentActionMap; }
            set
            {
                var old = m_CurrentActionMap;
                m_CurrentActionMap = null;
                old?.Disable();
                m_CurrentActionMap = value;
                m_CurrentActionMap?.Enable();
            }
        }

        public ReadOnlyArray<InputDevice> devices
        {
            get { return new ReadOnlyArray<InputDevice>(m_Devices.ToArray()); }
        }

        public PlayerNotifications notificationBehavior
        {
            get { return m_NotificationBehavior; }
            set { m_NotificationBehavior = value; }
        }

        public InputSystemUIInputModule uiInputModule
        {
            get { return m_UIInputModule; }
            // This setter only stores the module, unlike Unity's, which also gives the module this
            // player's actions asset.
            set { m_UIInputModule = value; }
        }

        public DeviceLostEvent deviceLostEvent
        {
            get { return m_DeviceLostEvent ?? (m_DeviceLostEvent = new DeviceLostEvent()); }
        }

        public DeviceRegainedEvent deviceRegainedEvent
        {
            get { return m_DeviceRegainedEvent ?? (m_DeviceRegainedEvent = new DeviceRegainedEvent()); }
        }

        public ControlsChangedEvent controlsChangedEvent
        {
            get { return m_ControlsChangedEvent ?? (m_ControlsChangedEvent = new ControlsChangedEvent()); }
        }

        /// <summary>
        /// Stand-in only: wires an action's event to a public method of a target, as the inspector does: a persistent
        /// call, which Instantiate copies (pointed at the copy when the target is in the copied hierarchy). Needs
        /// notificationBehavior InvokeUnityEvents to be heard.
        /// </summary>
        public void AddActionEventListener(string actionNameOrId, Object target, string methodName)
        {
            if (m_Actions == null)
                throw new InvalidOperationException("PlayerInput '" + name + "' has no actions asset");
            var action = m_Actions.FindAction(actionNameOrId, true);
            EnsureActionEvents();
            var ev = FindActionEvent(action);
            if (ev == null)
            {
                ev = new ActionEvent(action);
                m_ActionEvents.Add(ev);
            }
            ev.AddPersistentListener(target, methodName);
        }

        // ------------------------------------------------------------------------------------------ lifecycle

        private void OnEnable()
        {
            m_Enabled = true;
            var join = s_PendingJoin;
            s_PendingJoin = null;
            AssignPlayerIndex(join);
            if (join != null && join.SplitScreenIndex >= 0)
                m_SplitScreenIndex = join.SplitScreenIndex;
            InitializeActions();
            AssignDevices(join);
            PruneDead();
            if (!s_All.Contains(this))
            {
                s_All.Add(this);
                s_All.Sort((a, b) => a.m_PlayerIndex.CompareTo(b.m_PlayerIndex));
            }
            ActivateInput();
            var manager = PlayerInputManager.instance;
            if (manager != null)
                manager.NotifyPlayerJoined(this);
        }

        private void OnDisable()
        {
            m_Enabled = false;
            s_All.Remove(this);
            DeactivateInput();
            m_Devices.Clear();
            m_LostDevices.Clear();
            ApplyPairingToActions();
            var manager = PlayerInputManager.instance;
            if (manager != null)
                manager.NotifyPlayerLeft(this);
            m_PlayerIndex = -1;
        }

        public void ActivateInput()
        {
            m_InputActive = true;
            if (m_Actions == null)
                return;
            if (m_CurrentActionMap == null && !string.IsNullOrEmpty(m_DefaultActionMap))
                SwitchCurrentActionMap(m_DefaultActionMap);
            else
                m_CurrentActionMap?.Enable();
        }

        public void DeactivateInput()
        {
            m_CurrentActionMap?.Disable();
            m_InputActive = false;
        }

        public void SwitchCurrentActionMap(string mapNameOrId)
        {
            if (m_Actions == null)
                throw new InvalidOperationException("Must have actions asset to switch action maps (player '" + name + "')");
            var map = actions.FindActionMap(mapNameOrId);
            if (map == null)
            {
                Debug.LogError("Cannot find action map '" + mapNameOrId + "' in actions '" + m_Actions + "'");
                return;
            }
            currentActionMap = map;
        }

        // ------------------------------------------------------------------------------------------ internals

        private void AssignPlayerIndex(JoinInfo join)
        {
            if (join != null && join.PlayerIndex >= 0)
            {
                m_PlayerIndex = join.PlayerIndex;
                return;
            }
            var used = new HashSet<int>(all.Where(p => p != this).Select(p => p.m_PlayerIndex));
            int index = 0;
            while (used.Contains(index))
                index++;
            m_PlayerIndex = index;
        }

        private void InitializeActions()
        {
            if (m_ActionsInitialized || m_Actions == null)
                return;
            // Another active player on the same asset: this one gets its own copy, with the original's overrides.
            if (all.Any(p => p != this && p.m_Actions == m_Actions))
            {
                var original = m_Actions;
                m_Actions = Object.Instantiate(original);
                m_Actions.name = original.name;
                CopyOverrides(original, m_Actions);
            }
            HookActions();
            m_ActionsInitialized = true;
        }

        private static void CopyOverrides(InputActionAsset from, InputActionAsset to)
        {
            var source = from.Maps().ToList();
            var target = to.Maps().ToList();
            for (int m = 0; m < source.Count && m < target.Count; m++)
            {
                var a = source[m].m_Bindings ?? new InputBinding[0];
                var b = target[m].m_Bindings ?? new InputBinding[0];
                for (int i = 0; i < a.Length && i < b.Length; i++)
                {
                    b[i].overridePath = a[i].overridePath;
                    b[i].overrideInteractions = a[i].overrideInteractions;
                    b[i].overrideProcessors = a[i].overrideProcessors;
                }
            }
            InputRuntime.BumpVersion();
        }

        private void HookActions()
        {
            if (m_HookedAsset == m_Actions)
                return;
            UnhookActions();
            m_HookedAsset = m_Actions;
            if (m_Actions == null)
                return;
            foreach (var map in m_Actions.Maps())
                map.actionTriggeredInternal += OnActionTriggered;
        }

        private void UnhookActions()
        {
            if (m_HookedAsset == null)
                return;
            foreach (var map in m_HookedAsset.Maps())
                map.actionTriggeredInternal -= OnActionTriggered;
            m_HookedAsset = null;
        }

        private IEnumerable<InputDevice> AvailableDevices()
        {
            var others = new HashSet<InputDevice>(all.Where(p => p != this).SelectMany(p => p.m_Devices));
            return InputSystem.DeviceList().Where(d => !others.Contains(d)).ToList();
        }

        private void AssignDevices(JoinInfo join)
        {
            m_Devices.Clear();
            m_LostDevices.Clear();
            m_CurrentControlScheme = null;
            InputControlScheme? chosen = null;
            var schemes = m_Actions == null ? new InputControlScheme[0] : m_Actions.controlSchemes.ToArray();
            var given = join?.Devices ?? new InputDevice[0];

            if (schemes.Length == 0)
            {
                if (given.Length > 0)
                    m_Devices.AddRange(given);
                else
                    m_Devices.AddRange(AvailableDevices().Where(d => m_Actions == null || m_Actions.IsUsableWithDevice(d)));
            }
            else if (given.Length > 0 || join?.ControlScheme != null)
            {
                if (join.ControlScheme != null)
                    chosen = m_Actions.FindControlScheme(join.ControlScheme);
                if (!chosen.HasValue && given.Length > 0)
                {
                    foreach (var s in OrderedSchemes(schemes))
                    {
                        if (s.SupportsDevice(given[0]))
                        {
                            chosen = s;
                            break;
                        }
                    }
                }
                if (chosen.HasValue)
                {
                    var picked = new List<InputDevice>();
                    chosen.Value.PickDevices(given.Concat(AvailableDevices().Except(given)), picked);
                    foreach (var d in given)
                    {
                        if (!picked.Contains(d))
                            picked.Add(d);
                    }
                    m_Devices.AddRange(picked);
                }
                else
                    m_Devices.AddRange(given);
            }
            else
            {
                var pool = AvailableDevices().OrderByDescending(d => d.lastUpdateTime).ToList();
                foreach (var s in OrderedSchemes(schemes))
                {
                    var picked = new List<InputDevice>();
                    if (s.PickDevices(pool, picked) && picked.Count > 0)
                    {
                        chosen = s;
                        m_Devices.AddRange(picked);
                        break;
                    }
                }
            }
            m_CurrentControlScheme = chosen?.name;
            ApplyPairingToActions();
        }

        private IEnumerable<InputControlScheme> OrderedSchemes(IEnumerable<InputControlScheme> schemes)
        {
            var list = schemes.ToList();
            if (!string.IsNullOrEmpty(m_DefaultControlScheme))
            {
                int i = list.FindIndex(s => string.Equals(s.name, m_DefaultControlScheme, StringComparison.OrdinalIgnoreCase));
                if (i > 0)
                {
                    var s = list[i];
                    list.RemoveAt(i);
                    list.Insert(0, s);
                }
            }
            return list;
        }

        private void SetControlScheme(InputControlScheme scheme, IEnumerable<InputDevice> devices)
        {
            var list = devices.Where(d => d != null).Distinct().ToList();
            bool changed = !string.Equals(m_CurrentControlScheme, scheme.name, StringComparison.Ordinal) || !list.SequenceEqual(m_Devices);
            // Devices taken over from other players are unpaired from them.
            foreach (var other in all.Where(p => p != this))
            {
                if (other.m_Devices.RemoveAll(list.Contains) > 0)
                    other.ApplyPairingToActions();
            }
            m_Devices.Clear();
            m_Devices.AddRange(list);
            m_LostDevices.Clear();
            m_CurrentControlScheme = scheme.name;
            // The player hears of the switch before its actions hear the input that caused it, as in Unity.
            ApplyPairingToActions(false);
            if (changed)
                NotifyControlsChanged();
            InputRuntime.ReevaluateActions(null);
        }

        private void ApplyPairingToActions(bool reevaluate = true)
        {
            if (m_Actions == null)
                return;
            m_Actions.devices = new ReadOnlyArray<InputDevice>(m_Devices.ToArray());
            InputBinding? mask = null;
            if (m_CurrentControlScheme != null)
            {
                var scheme = m_Actions.FindControlScheme(m_CurrentControlScheme);
                if (scheme.HasValue && !string.IsNullOrEmpty(scheme.Value.bindingGroup))
                    mask = InputBinding.MaskByGroup(scheme.Value.bindingGroup);
            }
            m_Actions.bindingMask = mask;
            if (reevaluate)
                InputRuntime.ReevaluateActions(null);
        }

        private void EnsureActionEvents()
        {
            if (m_ActionEvents == null)
                m_ActionEvents = new List<ActionEvent>();
            if (m_Actions == null)
                return;
            foreach (var action in m_Actions)
            {
                if (FindActionEvent(action) == null)
                    m_ActionEvents.Add(new ActionEvent(action));
            }
        }

        private ActionEvent FindActionEvent(InputAction action)
        {
            if (m_ActionEvents == null)
                return null;
            string id = action.id.ToString();
            string full = action.actionMap != null ? action.actionMap.name + "/" + action.name : action.name;
            return m_ActionEvents.FirstOrDefault(e => e != null && string.Equals(e.actionId, id, StringComparison.OrdinalIgnoreCase))
                ?? m_ActionEvents.FirstOrDefault(e => e != null && e.actionName != null
                    && (string.Equals(e.actionName, full, StringComparison.OrdinalIgnoreCase) || e.actionName.StartsWith(full + "[", StringComparison.OrdinalIgnoreCase)));
        }

        private void OnActionTriggered(InputAction.CallbackContext context)
        {
            // This stub drops triggers only while the component is disabled, whereas Unity also
            // drops them after DeactivateInput, so here an action map that other code enabled
            // still notifies while input is deactivated.
            if (!m_Enabled)
                return;
            switch (m_NotificationBehavior)
            {
                case PlayerNotifications.SendMessages:
                case PlayerNotifications.BroadcastMessages:
                {
                    var action = context.action;
                    if (!(context.performed || (context.canceled && action.type == InputActionType.Value)))
                        return;
                    m_InputValue._context = context;
                    // This stub only strips spaces from the action name, while Unity builds the
                    // message name as a C# type name, capitalizing its first letter, so an action
                    // named "fire" calls "OnFire" in Unity but "Onfire" here.
                    var message = "On" + (action.name ?? string.Empty).Replace(" ", string.Empty);
                    if (m_NotificationBehavior == PlayerNotifications.SendMessages)
                        gameObject.SendMessage(message, m_InputValue, SendMessageOptions.DontRequireReceiver);
                    else
                        gameObject.BroadcastMessage(message, m_InputValue, SendMessageOptions.DontRequireReceiver);
                    break;
                }
                case PlayerNotifications.InvokeUnityEvents:
                {
                    var ev = FindActionEvent(context.action);
                    if (ev != null)
                        Engine.Call(() => ev.Invoke(context));
                    break;
                }
                case PlayerNotifications.InvokeCSharpEvents:
                    InputRuntime.InvokeSafely(onActionTriggered, context);
                    break;
            }
        }

        private void Notify(string message, UnityEvent<PlayerInput> unityEvent, Action<PlayerInput> csharpEvent)
        {
            switch (m_NotificationBehavior)
            {
                case PlayerNotifications.SendMessages:
                    gameObject.SendMessage(message, this, SendMessageOptions.DontRequireReceiver);
                    break;
                case PlayerNotifications.BroadcastMessages:
                    gameObject.BroadcastMessage(message, this, SendMessageOptions.DontRequireReceiver);
                    break;
                case PlayerNotifications.InvokeUnityEvents:
                    if (unityEvent != null)
                        Engine.Call(() => unityEvent.Invoke(this));
                    break;
                case PlayerNotifications.InvokeCSharpEvents:
                    InputRuntime.InvokeSafely(csharpEvent, this);
                    break;
            }
        }

        private void NotifyControlsChanged()
        {
            Notify(ControlsChangedMessage, m_ControlsChangedEvent, onControlsChanged);
        }

        // ------------------------------------------------------------------------------------------ device activity

        private static bool IsPaired(InputDevice device)
        {
            return all.Any(p => p.m_Devices.Contains(device));
        }

        /// <summary>A device was actuated: an unpaired one may join a player or switch the lone player's scheme.</summary>
        internal static void OnDeviceActuated(InputDevice device, bool buttonPressed)
        {
            if (IsPaired(device))
                return;
            var manager = PlayerInputManager.instance;
            if (manager != null && manager.JoinsOnButtonPress())
            {
                if (buttonPressed)
                    manager.JoinFromDevice(device);
                return;
            }
            var players = all;
            if (players.Count != 1 || !isSinglePlayer)
                return;
            players[0].OnUnpairedDeviceUsed(device);
        }

        private void OnUnpairedDeviceUsed(InputDevice device)
        {
            if (m_Actions == null || !m_Enabled)
                return;
            var schemes = m_Actions.controlSchemes;
            if (schemes.Count == 0)
            {
                if (!m_Actions.IsUsableWithDevice(device))
                    return;
                m_Devices.Add(device);
                ApplyPairingToActions(false);
                NotifyControlsChanged();
                InputRuntime.ReevaluateActions(null);
                return;
            }
            if (m_NeverAutoSwitchControlSchemes)
                return;
            foreach (var scheme in OrderedSchemes(schemes))
            {
                if (!scheme.SupportsDevice(device))
                    continue;
                var picked = new List<InputDevice>();
                var pool = new[] { device }.Concat(AvailableDevices().Where(d => d != device).OrderByDescending(d => d.lastUpdateTime));
                if (scheme.PickDevices(pool, picked) && picked.Contains(device))
                {
                    SetControlScheme(scheme, picked);
                    return;
                }
            }
        }

        internal static void OnDeviceRemoved(InputDevice device)
        {
            foreach (var player in all)
            {
                if (!player.m_Devices.Remove(device))
                    continue;
                player.m_LostDevices.Add(device);
                player.ApplyPairingToActions();
                player.Notify(DeviceLostMessage, player.m_DeviceLostEvent, player.onDeviceLost);
            }
        }

        internal static void OnDeviceAdded(InputDevice device)
        {
            foreach (var player in all)
            {
                // The same device coming back, or one of the same kind that no one uses, is regained.
                var lost = player.m_LostDevices.FirstOrDefault(d => d == device)
                    ?? player.m_LostDevices.FirstOrDefault(d => InputControlPath.GeneralLayout(d) == InputControlPath.GeneralLayout(device) && !IsPaired(device));
                if (lost == null)
                    continue;
                player.m_LostDevices.Remove(lost);
                player.m_Devices.Add(device);
                player.ApplyPairingToActions();
                player.Notify(DeviceRegainedMessage, player.m_DeviceRegainedEvent, player.onDeviceRegained);
                return;
            }
        }

        internal static void ResetStandIn()
        {
            s_All.Clear();
            s_PendingJoin = null;
        }

        // ------------------------------------------------------------------------------------------ events

        [Serializable]
        public class ActionEvent : UnityEvent<InputAction.CallbackContext>
        {
            [SerializeField] private string m_ActionId;
            [SerializeField] private string m_ActionName;

            public ActionEvent()
            {
            }

            public ActionEvent(InputAction action)
            {
                if (action == null)
                    throw new ArgumentNullException(nameof(action));
                m_ActionId = action.id.ToString();
                m_ActionName = action.actionMap != null ? action.actionMap.name + "/" + action.name : action.name;
            }

            public string actionId
            {
                get { return m_ActionId; }
            }

            public string actionName
            {
                get { return m_ActionName; }
            }
        }

        [Serializable]
        public class DeviceLostEvent : UnityEvent<PlayerInput>
        {
        }

        [Serializable]
        public class DeviceRegainedEvent : UnityEvent<PlayerInput>
        {
        }

        [Serializable]
        public class ControlsChangedEvent : UnityEvent<PlayerInput>
        {
        }
    }
}
