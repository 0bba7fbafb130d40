// Engine stand-in: the copy that Unity's Instantiate makes. A GameObject is copied with its children and
// components; serialized fields are copied (nested [Serializable] values by value), and references into the copied
// hierarchy are pointed at the copies. Awake/OnEnable then run on the active copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Cloner
    {
        public static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (!Object.IsAlive(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go)
                return CloneGameObject(go, parent, worldSpace, position, rotation);
            if (original is Component c)
            {
                var copy = CloneGameObject(c.gameObject, parent, worldSpace, position, rotation);
                int index = c.gameObject.ComponentList.IndexOf(c);
                return copy.ComponentList[index];
            }
            var clone = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, clone, new Dictionary<object, object>());
            clone.name = original.name + "(Clone)";
            if (clone is ScriptableObject so)
                so.OnCreated();
            return clone;
        }

        private static GameObject CloneGameObject(GameObject original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            var scene = parent != null ? parent.gameObject.scene : SceneManager.GetActiveScene();
            var root = CreateCopies(original, map, pairs, scene);
            root.name = original.name + "(Clone)";
            foreach (var (src, dst) in pairs)
                CopyFields(src, dst, map);

            var t = root.transform;
            if (parent != null)
            {
                if (position.HasValue)
                {
                    t.SetParent(parent, false);
                    t.position = position.Value;
                    t.rotation = rotation.Value;
                }
                else if (worldSpace)
                {
                    t.SetParent(parent, true);
                }
                else
                {
                    t.SetParent(parent, false);
                }
            }
            else if (position.HasValue)
            {
                t.position = position.Value;
                t.rotation = rotation.Value;
            }

            var components = new List<Component>();
            CollectComponents(root, components);
            // Inside Engine.Build the copy's Awake and OnEnable wait until the builder returns,
            // whereas Unity runs them before Instantiate returns.
            Engine.ActivateAll(components);
            return root;
        }

        private static void CollectComponents(GameObject go, List<Component> list)
        {
            foreach (var c in go.ComponentList)
                list.Add(c);
            foreach (var child in go.transform.Children)
                CollectComponents(child.gameObject, list);
        }

        private static GameObject CreateCopies(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs, Scene scene)
        {
            var copy = new GameObject(src.name, scene, src.activeSelf);
            copy.tag = src.tag;
            copy.layer = src.layer;
            map[src] = copy;
            foreach (var c in src.ComponentList)
            {
                if (c._destroyed)
                    continue;
                Component cc;
                if (c is Transform)
                {
                    cc = copy.AddTransform(c.GetType());
                }
                else
                {
                    cc = (Component)Activator.CreateInstance(c.GetType(), true);
                    cc._gameObject = copy;
                    copy.ComponentList.Add(cc);
                    Engine.RegisterClonedComponent(cc);
                }
                map[c] = cc;
                pairs.Add((c, cc));
            }
            foreach (var child in src.transform.Children)
            {
                var childCopy = CreateCopies(child.gameObject, map, pairs, scene);
                childCopy.transform.SetParentRaw(copy.transform);
            }
            return copy;
        }

        private static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in JsonUtility.SerializableFields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map));
        }

        private static object CopyValue(object value, Type declared, Dictionary<object, object> map)
        {
            if (value == null)
                return null;
            if (value is Object o)
                return map.TryGetValue(o, out var mapped) ? mapped : o;
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is decimal)
                return value;
            if (value is Array array)
            {
                var elementType = type.GetElementType();
                var copy = Array.CreateInstance(elementType, array.Length);
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(CopyValue(array.GetValue(i), elementType, map), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var elementType = type.GetGenericArguments()[0];
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value)
                    copy.Add(CopyValue(item, elementType, map));
                return copy;
            }
            if (!JsonUtility.IsSerializableType(type, false))
                return value;
            // As Unity's serializer does, a class without a parameterless constructor is made without running one.
            object result = type.IsValueType ? value : type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            if (type.IsValueType)
            {
                // Boxed copy of the struct, then its serializable reference fields are copied in turn.
                result = RuntimeHelpersCopy(value);
            }
            CopyFields(value, result, map);
            return result;
        }

        private static object RuntimeHelpersCopy(object boxedStruct)
        {
            var m = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
            return m.Invoke(boxedStruct, null);
        }
    }
}
