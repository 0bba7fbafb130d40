// Engine stand-in: UnityEngine.InputSystem.InputActionSetupExtensions (building maps, actions, bindings, composites
// and control schemes in code, as Unity allows), for hosts and tests that do not load an .inputactions file.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public static class InputActionSetupExtensions
    {
        public static InputActionMap AddActionMap(this InputActionAsset asset, string name)
        {
            if (asset == null)
                throw new ArgumentNullException(nameof(asset));
            if (asset.FindActionMap(name) != null)
                throw new InvalidOperationException("An action map called '" + name + "' already exists in '" + asset + "'");
            var map = new InputActionMap(name);
            asset.m_ActionMaps = (asset.m_ActionMaps ?? new InputActionMap[0]).Concat(new[] { map }).ToArray();
            map.Relink(asset);
            return map;
        }

        public static InputAction AddAction(this InputActionMap map, string name, InputActionType type = default, string binding = null,
            string interactions = null, string processors = null, string groups = null, string expectedControlType = null)
        {
            if (map == null)
                throw new ArgumentNullException(nameof(map));
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("Action must have a name", nameof(name));
            map.ThrowIfEnabled("add actions");
            if (map.FindAction(name) != null)
                throw new InvalidOperationException("Cannot add action with duplicate name '" + name + "' to map '" + map.name + "'");
            var action = new InputAction
            {
                m_Name = name,
                m_Type = type,
                m_Interactions = interactions,
                m_Processors = processors,
                m_ExpectedControlType = expectedControlType
            };
            map.m_Actions = (map.m_Actions ?? new InputAction[0]).Concat(new[] { action }).ToArray();
            action.m_ActionMap = map;
            map.BindingsChanged();
            if (!string.IsNullOrEmpty(binding))
                action.AddBinding(binding, groups: groups);
            return action;
        }

        public static BindingSyntax AddBinding(this InputAction action, string path, string interactions = null, string processors = null, string groups = null)
        {
            var binding = new InputBinding(path, action.name, groups, processors, interactions);
            return AddBinding(action, binding);
        }

        public static BindingSyntax AddBinding(this InputAction action, InputBinding binding)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            var map = action.map;
            if (action.enabled)
                throw new InvalidOperationException("Cannot add a binding to action '" + action + "' while it is enabled");
            binding.action = action.name;
            binding.EnsureId();
            int index = InsertAfterAction(map, action, binding);
            return new BindingSyntax(map, index);
        }

        public static CompositeSyntax AddCompositeBinding(this InputAction action, string composite, string interactions = null, string processors = null)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            if (action.enabled)
                throw new InvalidOperationException("Cannot add a binding to action '" + action + "' while it is enabled");
            var binding = new InputBinding(composite, action.name, null, processors, interactions) { isComposite = true };
            int slash = composite.IndexOf('(');
            binding.name = slash < 0 ? composite : composite.Substring(0, slash);
            binding.EnsureId();
            var map = action.map;
            int index = InsertAfterAction(map, action, binding);
            return new CompositeSyntax(map, action, index);
        }

        private static int InsertAfterAction(InputActionMap map, InputAction action, InputBinding binding)
        {
            var list = (map.m_Bindings ?? new InputBinding[0]).ToList();
            var indices = action.BindingIndices();
            int index = indices.Count > 0 ? indices[indices.Count - 1] + 1 : list.Count;
            // Keep a composite's parts together: insert after the parts that follow the action's last binding.
            while (index < list.Count && list[index].isPartOfComposite)
                index++;
            list.Insert(index, binding);
            map.m_Bindings = list.ToArray();
            map.BindingsChanged();
            return index;
        }

        public static ControlSchemeSyntax AddControlScheme(this InputActionAsset asset, string name)
        {
            if (asset == null)
                throw new ArgumentNullException(nameof(asset));
            if (asset.FindControlSchemeIndex(name) >= 0)
                throw new InvalidOperationException("Asset '" + asset + "' already has a control scheme called '" + name + "'");
            var scheme = new InputControlScheme(name, null, name);
            asset.m_ControlSchemes = (asset.m_ControlSchemes ?? new InputControlScheme[0]).Concat(new[] { scheme }).ToArray();
            InputRuntime.BumpVersion();
            return new ControlSchemeSyntax(asset, asset.m_ControlSchemes.Length - 1);
        }

        public struct BindingSyntax
        {
            private readonly InputActionMap _map;
            private readonly int _index;

            internal BindingSyntax(InputActionMap map, int index)
            {
                _map = map;
                _index = index;
            }

            public bool valid
            {
                get { return _map != null && _index >= 0 && _index < _map.m_Bindings.Length; }
            }

            public int bindingIndex
            {
                get { return _index; }
            }

            public InputBinding binding
            {
                get { return _map.m_Bindings[_index]; }
            }

            public BindingSyntax WithName(string name)
            {
                _map.m_Bindings[_index].name = name;
                return this;
            }

            public BindingSyntax WithPath(string path)
            {
                _map.m_Bindings[_index].path = path;
                _map.BindingsChanged();
                return this;
            }

            public BindingSyntax WithGroup(string group)
            {
                var b = _map.m_Bindings[_index];
                b.groups = string.IsNullOrEmpty(b.groups) ? group : b.groups + InputBinding.Separator + group;
                _map.m_Bindings[_index] = b;
                _map.BindingsChanged();
                return this;
            }

            public BindingSyntax WithGroups(string groups)
            {
                return WithGroup(groups);
            }

            public BindingSyntax WithInteraction(string interaction)
            {
                var b = _map.m_Bindings[_index];
                b.interactions = string.IsNullOrEmpty(b.interactions) ? interaction : b.interactions + "," + interaction;
                _map.m_Bindings[_index] = b;
                _map.BindingsChanged();
                return this;
            }

            public BindingSyntax WithProcessor(string processor)
            {
                var b = _map.m_Bindings[_index];
                b.processors = string.IsNullOrEmpty(b.processors) ? processor : b.processors + "," + processor;
                _map.m_Bindings[_index] = b;
                _map.BindingsChanged();
                return this;
            }
        }

        public struct CompositeSyntax
        {
            private readonly InputActionMap _map;
            private readonly InputAction _action;
            private readonly int _index;

            internal CompositeSyntax(InputActionMap map, InputAction action, int index)
            {
                _map = map;
                _action = action;
                _index = index;
            }

            public int bindingIndex
            {
                get { return _index; }
            }

            public CompositeSyntax With(string name, string binding, string groups = null, string processors = null)
            {
                var part = new InputBinding(binding, _action.name, groups, processors, null, name) { isPartOfComposite = true };
                part.EnsureId();
                var list = _map.m_Bindings.ToList();
                int insert = _index + 1;
                while (insert < list.Count && list[insert].isPartOfComposite)
                    insert++;
                list.Insert(insert, part);
                _map.m_Bindings = list.ToArray();
                _map.BindingsChanged();
                return this;
            }
        }

        public struct ControlSchemeSyntax
        {
            private readonly InputActionAsset _asset;
            private readonly int _index;

            internal ControlSchemeSyntax(InputActionAsset asset, int index)
            {
                _asset = asset;
                _index = index;
            }

            public InputControlScheme Done()
            {
                return _asset.m_ControlSchemes[_index];
            }

            public ControlSchemeSyntax WithBindingGroup(string bindingGroup)
            {
                _asset.m_ControlSchemes[_index].m_BindingGroup = bindingGroup;
                return this;
            }

            public ControlSchemeSyntax WithRequiredDevice(string controlPath)
            {
                return Add(controlPath, false, false);
            }

            public ControlSchemeSyntax WithOptionalDevice(string controlPath)
            {
                return Add(controlPath, true, false);
            }

            public ControlSchemeSyntax OrWithRequiredDevice(string controlPath)
            {
                return Add(controlPath, false, true);
            }

            public ControlSchemeSyntax OrWithOptionalDevice(string controlPath)
            {
                return Add(controlPath, true, true);
            }

            private ControlSchemeSyntax Add(string controlPath, bool optional, bool or)
            {
                var scheme = _asset.m_ControlSchemes[_index];
                var list = (scheme.m_DeviceRequirements ?? new InputControlScheme.DeviceRequirement[0]).ToList();
                list.Add(new InputControlScheme.DeviceRequirement { controlPath = controlPath, isOptional = optional, isOR = or });
                scheme.m_DeviceRequirements = list.ToArray();
                _asset.m_ControlSchemes[_index] = scheme;
                InputRuntime.BumpVersion();
                return this;
            }
        }
    }
}
