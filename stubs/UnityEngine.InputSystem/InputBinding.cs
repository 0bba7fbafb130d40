// Engine stand-in: UnityEngine.InputSystem.InputBinding (a binding of an action to a control path, with its override,
// groups, composite flags) and InputControlScheme (a named set of device requirements and its binding group).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    [Serializable]
    public struct InputBinding : IEquatable<InputBinding>
    {
        public const char Separator = ';';

        [Flags]
        internal enum Flags
        {
            None = 0,
            Composite = 1 << 2,
            PartOfComposite = 1 << 3
        }

        [SerializeField] private string m_Name;
        [SerializeField] internal string m_Id;
        [SerializeField] private string m_Path;
        [SerializeField] private string m_Interactions;
        [SerializeField] private string m_Processors;
        [SerializeField] internal string m_Groups;
        [SerializeField] private string m_Action;
        [SerializeField] internal Flags m_Flags;
        [NonSerialized] private string m_OverridePath;
        [NonSerialized] private string m_OverrideInteractions;
        [NonSerialized] private string m_OverrideProcessors;

        public InputBinding(string path, string action = null, string groups = null, string processors = null, string interactions = null, string name = null)
        {
            m_Path = path;
            m_Action = action;
            m_Groups = groups;
            m_Processors = processors;
            m_Interactions = interactions;
            m_Name = name;
            m_Id = null;
            m_Flags = Flags.None;
            m_OverridePath = null;
            m_OverrideInteractions = null;
            m_OverrideProcessors = null;
        }

        public string name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public Guid id
        {
            get { return Guid.TryParse(m_Id, out var g) ? g : Guid.Empty; }
            set { m_Id = value.ToString(); }
        }

        public string path
        {
            get { return m_Path; }
            set { m_Path = value; }
        }

        public string overridePath
        {
            get { return m_OverridePath; }
            set { m_OverridePath = value; }
        }

        public string effectivePath
        {
            get { return m_OverridePath ?? m_Path; }
        }

        public string interactions
        {
            get { return m_Interactions; }
            set { m_Interactions = value; }
        }

        public string overrideInteractions
        {
            get { return m_OverrideInteractions; }
            set { m_OverrideInteractions = value; }
        }

        public string effectiveInteractions
        {
            get { return m_OverrideInteractions ?? m_Interactions; }
        }

        public string processors
        {
            get { return m_Processors; }
            set { m_Processors = value; }
        }

        public string overrideProcessors
        {
            get { return m_OverrideProcessors; }
            set { m_OverrideProcessors = value; }
        }

        public string effectiveProcessors
        {
            get { return m_OverrideProcessors ?? m_Processors; }
        }

        public string groups
        {
            get { return m_Groups; }
            set { m_Groups = value; }
        }

        public string action
        {
            get { return m_Action; }
            set { m_Action = value; }
        }

        public bool isComposite
        {
            get { return (m_Flags & Flags.Composite) != 0; }
            set { m_Flags = value ? m_Flags | Flags.Composite : m_Flags & ~Flags.Composite; }
        }

        public bool isPartOfComposite
        {
            get { return (m_Flags & Flags.PartOfComposite) != 0; }
            set { m_Flags = value ? m_Flags | Flags.PartOfComposite : m_Flags & ~Flags.PartOfComposite; }
        }

        public bool hasOverrides
        {
            get { return m_OverridePath != null || m_OverrideInteractions != null || m_OverrideProcessors != null; }
        }

        public static InputBinding MaskByGroup(string group)
        {
            return new InputBinding { groups = group };
        }

        /// <summary>Treats this binding as a mask: every field set on it must match the given binding.</summary>
        public bool Matches(InputBinding binding)
        {
            if (m_Path != null && !PathEquals(m_Path, binding.path) && !PathEquals(m_Path, binding.effectivePath))
                return false;
            if (m_Action != null && !ActionEquals(m_Action, binding.action))
                return false;
            if (m_Name != null && !string.Equals(m_Name, binding.name, StringComparison.OrdinalIgnoreCase))
                return false;
            if (!string.IsNullOrEmpty(m_Id) && !string.Equals(m_Id, binding.m_Id, StringComparison.OrdinalIgnoreCase))
                return false;
            if (m_Groups != null && !GroupsOverlap(m_Groups, binding.groups))
                return false;
            return true;
        }

        internal static bool GroupsOverlap(string maskGroups, string bindingGroups)
        {
            var wanted = SplitGroups(maskGroups);
            if (wanted.Length == 0)
                return true;
            var have = SplitGroups(bindingGroups);
            return wanted.Any(w => have.Any(h => string.Equals(w, h, StringComparison.OrdinalIgnoreCase)));
        }

        internal static string[] SplitGroups(string groups)
        {
            if (string.IsNullOrEmpty(groups))
                return new string[0];
            return groups.Split(Separator).Select(g => g.Trim()).Where(g => g.Length > 0).ToArray();
        }

        private static bool PathEquals(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private static bool ActionEquals(string mask, string action)
        {
            if (string.Equals(mask, action, StringComparison.OrdinalIgnoreCase))
                return true;
            if (action == null)
                return false;
            int slash = mask.LastIndexOf('/');
            return slash >= 0 && string.Equals(mask.Substring(slash + 1), action, StringComparison.OrdinalIgnoreCase);
        }

        public bool Equals(InputBinding other)
        {
            return string.Equals(effectivePath, other.effectivePath, StringComparison.OrdinalIgnoreCase)
                && string.Equals(effectiveInteractions, other.effectiveInteractions, StringComparison.OrdinalIgnoreCase)
                && string.Equals(effectiveProcessors, other.effectiveProcessors, StringComparison.OrdinalIgnoreCase)
                && string.Equals(groups, other.groups, StringComparison.OrdinalIgnoreCase)
                && string.Equals(action, other.action, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return obj is InputBinding other && Equals(other);
        }

        public override int GetHashCode()
        {
            return (effectivePath ?? string.Empty).ToLowerInvariant().GetHashCode() ^ (action ?? string.Empty).ToLowerInvariant().GetHashCode();
        }

        public override string ToString()
        {
            var text = (action != null ? action + ":" : string.Empty) + (isComposite ? "Composite(" + path + ")" : effectivePath);
            if (!string.IsNullOrEmpty(groups))
                text += "[" + groups + "]";
            return text;
        }

        internal void EnsureId()
        {
            if (string.IsNullOrEmpty(m_Id))
                m_Id = Guid.NewGuid().ToString();
        }
    }

    [Serializable]
    public struct InputControlScheme : IEquatable<InputControlScheme>
    {
        [SerializeField] internal string m_Name;
        [SerializeField] internal string m_BindingGroup;
        /// <summary>
        /// The requirements are reachable only internally here, whereas Unity's scheme exposes them
        /// through a public deviceRequirements property.
        /// </summary>
        [SerializeField] internal DeviceRequirement[] m_DeviceRequirements;

        public InputControlScheme(string name, IEnumerable<DeviceRequirement> devices = null, string bindingGroup = null)
        {
            m_Name = name;
            m_BindingGroup = string.IsNullOrEmpty(bindingGroup) ? name : bindingGroup;
            m_DeviceRequirements = devices == null ? new DeviceRequirement[0] : devices.ToArray();
        }

        public string name
        {
            get { return m_Name; }
        }

        public string bindingGroup
        {
            get { return m_BindingGroup; }
            set { m_BindingGroup = value; }
        }

        public bool SupportsDevice(InputDevice device)
        {
            if (device == null || m_DeviceRequirements == null)
                return false;
            return m_DeviceRequirements.Any(r => InputControlPath.MatchesDevice(r.controlPath, device));
        }

        /// <summary>
        /// Picks devices for this scheme from the candidates (in order): one per requirement; false when a required
        /// device (or every alternative of an OR group) is missing.
        /// </summary>
        internal bool PickDevices(IEnumerable<InputDevice> candidates, List<InputDevice> picked)
        {
            var pool = candidates.ToList();
            var reqs = m_DeviceRequirements ?? new DeviceRequirement[0];
            int i = 0;
            while (i < reqs.Length)
            {
                // An OR group: this requirement and the following ones flagged isOR.
                int end = i + 1;
                while (end < reqs.Length && reqs[end].isOR)
                    end++;
                bool satisfied = false;
                bool optional = true;
                for (int k = i; k < end && !satisfied; k++)
                {
                    if (!reqs[k].isOptional)
                        optional = false;
                    var device = pool.FirstOrDefault(d => !picked.Contains(d) && InputControlPath.MatchesDevice(reqs[k].controlPath, d));
                    if (device != null)
                    {
                        picked.Add(device);
                        satisfied = true;
                    }
                }
                if (!satisfied && !optional)
                    return false;
                i = end;
            }
            return true;
        }

        /// <summary>
        /// Only the name and the binding group are compared. Unity's Equals also compares the
        /// device requirements, so two schemes that differ only in their devices count as equal
        /// here.
        /// </summary>
        public bool Equals(InputControlScheme other)
        {
            return string.Equals(m_Name, other.m_Name, StringComparison.OrdinalIgnoreCase)
                && string.Equals(m_BindingGroup, other.m_BindingGroup, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return obj is InputControlScheme other && Equals(other);
        }

        public override int GetHashCode()
        {
            return (m_Name ?? string.Empty).ToLowerInvariant().GetHashCode();
        }

        public override string ToString()
        {
            return m_Name + "(" + string.Join(",", (m_DeviceRequirements ?? new DeviceRequirement[0]).Select(r => r.ToString())) + ")";
        }

        [Serializable]
        public struct DeviceRequirement : IEquatable<DeviceRequirement>
        {
            [Flags]
            internal enum Flags
            {
                None = 0,
                Optional = 1 << 0,
                Or = 1 << 1
            }

            [SerializeField] internal string m_ControlPath;
            [SerializeField] internal Flags m_Flags;

            public string controlPath
            {
                get { return m_ControlPath; }
                set { m_ControlPath = value; }
            }

            public bool isOptional
            {
                get { return (m_Flags & Flags.Optional) != 0; }
                set { m_Flags = value ? m_Flags | Flags.Optional : m_Flags & ~Flags.Optional; }
            }

            public bool isOR
            {
                get { return (m_Flags & Flags.Or) != 0; }
                set { m_Flags = value ? m_Flags | Flags.Or : m_Flags & ~Flags.Or; }
            }

            public bool Equals(DeviceRequirement other)
            {
                return string.Equals(m_ControlPath, other.m_ControlPath, StringComparison.OrdinalIgnoreCase) && m_Flags == other.m_Flags;
            }

            public override bool Equals(object obj)
            {
                return obj is DeviceRequirement other && Equals(other);
            }

            public override int GetHashCode()
            {
                return (m_ControlPath ?? string.Empty).GetHashCode();
            }

            public override string ToString()
            {
                return (isOR ? "OR " : string.Empty) + m_ControlPath + (isOptional ? " (Optional)" : string.Empty);
            }
        }
    }
}
