// Engine stand-in: UnityEngine.InputSystem.InputActionAsset (an .inputactions file: action maps, their actions and
// bindings, and control schemes), read from Unity's JSON format. Resources.Load<InputActionAsset> of an .inputactions
// file reaches it through the static FromJson(string).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public class InputActionAsset : ScriptableObject, IInputActionCollection2
    {
        [SerializeField] internal InputActionMap[] m_ActionMaps = new InputActionMap[0];
        [SerializeField] internal InputControlScheme[] m_ControlSchemes = new InputControlScheme[0];

        [NonSerialized] private ReadOnlyArray<InputDevice>? m_Devices;
        [NonSerialized] private InputBinding? m_BindingMask;

        // A copy made by Instantiate has its fields copied but not the links from maps and actions back to it.
        private void OnEnable()
        {
            Relink();
        }

        internal void Relink()
        {
            if (m_ActionMaps == null)
                m_ActionMaps = new InputActionMap[0];
            if (m_ControlSchemes == null)
                m_ControlSchemes = new InputControlScheme[0];
            foreach (var map in m_ActionMaps)
                map.Relink(this);
        }

        public static InputActionAsset FromJson(string json)
        {
            var asset = CreateInstance<InputActionAsset>();
            asset.LoadFromJson(json);
            return asset;
        }

        public void LoadFromJson(string json)
        {
            if (string.IsNullOrEmpty(json))
                throw new ArgumentNullException(nameof(json));
            foreach (var map in m_ActionMaps ?? new InputActionMap[0])
                map.Disable();
            var root = JObject.Parse(json);
            var assetName = (string)root["name"];
            if (!string.IsNullOrEmpty(assetName))
                name = assetName;
            var maps = new List<InputActionMap>();
            foreach (JObject jm in (root["maps"] as JArray) ?? new JArray())
            {
                var map = new InputActionMap((string)jm["name"]);
                var mapId = (string)jm["id"];
                if (!string.IsNullOrEmpty(mapId))
                    map.m_Id = mapId;
                var actions = new List<InputAction>();
                foreach (JObject ja in (jm["actions"] as JArray) ?? new JArray())
                {
                    var action = new InputAction
                    {
                        m_Name = (string)ja["name"],
                        m_Type = ParseType((string)ja["type"]),
                        m_ExpectedControlType = EmptyToNull((string)ja["expectedControlType"]),
                        m_Processors = EmptyToNull((string)ja["processors"]),
                        m_Interactions = EmptyToNull((string)ja["interactions"]),
                        m_InitialStateCheck = ja["initialStateCheck"] != null && ja["initialStateCheck"].Type == JTokenType.Boolean && (bool)ja["initialStateCheck"]
                    };
                    var actionId = (string)ja["id"];
                    if (!string.IsNullOrEmpty(actionId))
                        action.m_Id = actionId;
                    actions.Add(action);
                }
                var bindings = new List<InputBinding>();
                foreach (JObject jb in (jm["bindings"] as JArray) ?? new JArray())
                {
                    var b = new InputBinding(
                        (string)jb["path"],
                        EmptyToNull((string)jb["action"]),
                        EmptyToNull((string)jb["groups"]),
                        EmptyToNull((string)jb["processors"]),
                        EmptyToNull((string)jb["interactions"]),
                        EmptyToNull((string)jb["name"]));
                    b.m_Id = EmptyToNull((string)jb["id"]);
                    b.EnsureId();
                    b.isComposite = Flag(jb, "isComposite");
                    b.isPartOfComposite = Flag(jb, "isPartOfComposite");
                    bindings.Add(b);
                }
                map.m_Actions = actions.ToArray();
                map.m_Bindings = bindings.ToArray();
                maps.Add(map);
            }
            var schemes = new List<InputControlScheme>();
            foreach (JObject js in (root["controlSchemes"] as JArray) ?? new JArray())
            {
                var reqs = new List<InputControlScheme.DeviceRequirement>();
                foreach (JObject jd in (js["devices"] as JArray) ?? new JArray())
                {
                    reqs.Add(new InputControlScheme.DeviceRequirement
                    {
                        controlPath = (string)jd["devicePath"],
                        isOptional = Flag(jd, "isOptional"),
                        isOR = Flag(jd, "isOR")
                    });
                }
                schemes.Add(new InputControlScheme((string)js["name"], reqs, (string)js["bindingGroup"]));
            }
            m_ActionMaps = maps.ToArray();
            m_ControlSchemes = schemes.ToArray();
            Relink();
        }

        private static InputActionType ParseType(string text)
        {
            if (!string.IsNullOrEmpty(text) && Enum.TryParse(text, true, out InputActionType type))
                return type;
            return InputActionType.Value;
        }

        private static bool Flag(JObject o, string key)
        {
            var t = o[key];
            return t != null && t.Type == JTokenType.Boolean && (bool)t;
        }

        private static string EmptyToNull(string s)
        {
            return string.IsNullOrEmpty(s) ? null : s;
        }

        // ------------------------------------------------------------------------------------------ queries

        public ReadOnlyArray<InputControlScheme> controlSchemes
        {
            get { return new ReadOnlyArray<InputControlScheme>((InputControlScheme[])(m_ControlSchemes ?? new InputControlScheme[0]).Clone()); }
        }

        public IEnumerable<InputBinding> bindings
        {
            get { return (m_ActionMaps ?? new InputActionMap[0]).SelectMany(m => m.m_Bindings ?? new InputBinding[0]); }
        }

        public ReadOnlyArray<InputDevice>? devices
        {
            get { return m_Devices; }
            set
            {
                m_Devices = value;
                InputRuntime.BumpVersion();
            }
        }

        public InputBinding? bindingMask
        {
            get { return m_BindingMask; }
            set
            {
                m_BindingMask = value;
                InputRuntime.BumpVersion();
            }
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            if (nameOrId == null)
                throw new ArgumentNullException(nameof(nameOrId));
            string wanted = nameOrId.Trim('{', '}');
            var map = (m_ActionMaps ?? new InputActionMap[0]).FirstOrDefault(m =>
                string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase) || string.Equals(m.m_Id, wanted, StringComparison.OrdinalIgnoreCase));
            if (map == null && throwIfNotFound)
                throw new ArgumentException("Cannot find action map '" + nameOrId + "' in '" + this + "'", nameof(nameOrId));
            return map;
        }

        /// <summary>Finds "Map/Action", a bare action name (first map that has it) or an action id.</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            if (actionNameOrId == null)
                throw new ArgumentNullException(nameof(actionNameOrId));
            InputAction found = null;
            int slash = actionNameOrId.IndexOf('/');
            if (slash > 0)
            {
                var map = FindActionMap(actionNameOrId.Substring(0, slash));
                found = map?.FindAction(actionNameOrId.Substring(slash + 1));
            }
            else
            {
                foreach (var map in m_ActionMaps ?? new InputActionMap[0])
                {
                    found = map.FindAction(actionNameOrId);
                    if (found != null)
                        break;
                }
            }
            if (found == null && throwIfNotFound)
                throw new ArgumentException("No action '" + actionNameOrId + "' in '" + this + "'", nameof(actionNameOrId));
            return found;
        }

        public InputControlScheme? FindControlScheme(string name)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));
            int i = FindControlSchemeIndex(name);
            return i < 0 ? (InputControlScheme?)null : m_ControlSchemes[i];
        }

        public int FindControlSchemeIndex(string name)
        {
            var schemes = m_ControlSchemes ?? new InputControlScheme[0];
            for (int i = 0; i < schemes.Length; i++)
            {
                if (string.Equals(schemes[i].name, name, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        public bool IsUsableWithDevice(InputDevice device)
        {
            if (m_ControlSchemes != null && m_ControlSchemes.Length > 0)
                return m_ControlSchemes.Any(s => s.SupportsDevice(device));
            var list = new List<InputControl>();
            foreach (var b in bindings)
            {
                if (b.isComposite || string.IsNullOrEmpty(b.effectivePath))
                    continue;
                list.Clear();
                InputControlPath.FindControls(b.effectivePath, new[] { device }, list);
                if (list.Count > 0)
                    return true;
            }
            return false;
        }

        public void Enable()
        {
            foreach (var map in (m_ActionMaps ?? new InputActionMap[0]).ToArray())
                map.Enable();
        }

        public void Disable()
        {
            foreach (var map in (m_ActionMaps ?? new InputActionMap[0]).ToArray())
                map.Disable();
        }

        public IEnumerator<InputAction> GetEnumerator()
        {
            return (m_ActionMaps ?? new InputActionMap[0]).SelectMany(m => m.m_Actions ?? new InputAction[0]).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal IEnumerable<InputActionMap> Maps()
        {
            return m_ActionMaps ?? new InputActionMap[0];
        }
    }
}
