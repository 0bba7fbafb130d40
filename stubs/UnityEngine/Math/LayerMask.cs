// Engine stand-in: UnityEngine.LayerMask (Unity's layer bit mask and layer names), written for the game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A 32-bit mask with one bit per layer, convertible to and from int. Layer names are project
    /// settings that are not available here, so the stand-in keeps its own table: Unity's built-in
    /// layers (0 Default, 1 TransparentFX, 2 Ignore Raycast, 4 Water, 5 UI), and every other name
    /// gets the next free index from 6 up the first time it is asked for, so names and indices
    /// round-trip for the rest of the run.
    /// </summary>
    [Serializable]
    public struct LayerMask
    {
        private const int LayerCount = 32;
        private const int FirstUserLayer = 6;

        private static readonly object s_Lock = new object();
        private static readonly string[] s_Names = new string[LayerCount];
        private static readonly Dictionary<string, int> s_Indices = new Dictionary<string, int>(StringComparer.Ordinal);

        private int m_Mask;

        static LayerMask()
        {
            Name(0, "Default");
            Name(1, "TransparentFX");
            Name(2, "Ignore Raycast");
            Name(4, "Water");
            Name(5, "UI");
        }

        private static void Name(int layer, string name)
        {
            s_Names[layer] = name;
            s_Indices[name] = layer;
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_Mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }

        /// <summary>The name of a layer index, or "" for an unnamed or out-of-range index.</summary>
        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer >= LayerCount)
            {
                return string.Empty;
            }
            lock (s_Lock)
            {
                return s_Names[layer] ?? string.Empty;
            }
        }

        /// <summary>
        /// The index of a named layer. A name not yet known takes the next free index from 6 up;
        /// an empty name, or a new one when all layers are taken, gives -1.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            lock (s_Lock)
            {
                int layer;
                if (s_Indices.TryGetValue(layerName, out layer))
                {
                    return layer;
                }
                for (int index = FirstUserLayer; index < LayerCount; index++)
                {
                    if (s_Names[index] == null)
                    {
                        Name(index, layerName);
                        return index;
                    }
                }
                return -1;
            }
        }

        /// <summary>The mask with the bits of all the named layers set.</summary>
        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null)
            {
                throw new ArgumentNullException("layerNames");
            }
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }
}
