// Engine stand-in: UnityEngine.InputSystem.InputActionSetupExtensions (adding bindings to actions in code, as Unity
// allows), for hosts and tests that do not load an .inputactions file.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public static class InputActionSetupExtensions
    {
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

        /// <summary>
        /// Only the added binding can be read back here. Unity's BindingSyntax also offers chained
        /// setters such as WithGroup, WithInteraction and WithProcessor.
        /// </summary>
        public struct BindingSyntax
        {
            private readonly InputActionMap _map;
            private readonly int _index;

            internal BindingSyntax(InputActionMap map, int index)
            {
                _map = map;
                _index = index;
            }

            public InputBinding binding
            {
                get { return _map.m_Bindings[_index]; }
            }
        }
    }
}
