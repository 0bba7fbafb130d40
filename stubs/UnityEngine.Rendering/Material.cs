// Engine stand-in: UnityEngine.Material and Shader (Unity's shading assets). A material is a bag of named
// properties (colours, numbers, textures) that keeps what is set; a shader is a named placeholder.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps materials as lists of named, typed properties, and shaders as one placeholder object
    /// per name, with no real shading.
    /// </summary>
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> _byName = new Dictionary<string, Shader>();

        private Shader()
        {
        }

        /// <summary>The shader with this name: one placeholder per name.</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            // Any non-empty name gets a placeholder shader here, unlike Unity, where Shader.Find
            // gives null for a shader that does not exist.
            if (!_byName.TryGetValue(name, out var shader) || !Object.IsAlive(shader))
            {
                shader = new Shader();
                shader.name = name;
                _byName[name] = shader;
            }
            return shader;
        }
    }

    public class Material : Object
    {
        private const string MainTextureProperty = "_MainTex";

        [Serializable]
        private sealed class Property
        {
            public string name;
            public int kind;
            public Color color;
            public Vector4 vector;
            public float number;
            public Texture texture;
        }

        private const int KindColor = 0;
        private const int KindTexture = 2;

        [SerializeField] private Shader m_Shader;
        [SerializeField] private int m_RenderQueue = -1;
        [SerializeField] private List<Property> m_Properties = new List<Property>();

        public Material(Shader shader)
        {
            m_Shader = shader;
            name = shader != null ? shader.name : string.Empty;
        }

        /// <summary>A copy of another material: same shader and property values.</summary>
        public Material(Material source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            m_Shader = source.m_Shader;
            m_RenderQueue = source.m_RenderQueue;
            name = source.name;
            foreach (var p in source.m_Properties)
            {
                m_Properties.Add(new Property { name = p.name, kind = p.kind, color = p.color, vector = p.vector, number = p.number, texture = p.texture });
            }
        }

        private Material()
        {
        }

        public Texture mainTexture
        {
            get { return GetTexture(MainTextureProperty); }
            set { SetTexture(MainTextureProperty, value); }
        }

        private Property Find(string propertyName, int kind, bool create)
        {
            foreach (var p in m_Properties)
            {
                if (p.name == propertyName && p.kind == kind)
                    return p;
            }
            if (!create)
                return null;
            var added = new Property { name = propertyName, kind = kind };
            if (kind == KindColor)
                added.color = Color.white;
            m_Properties.Add(added);
            return added;
        }

        public void SetColor(string propertyName, Color value)
        {
            Find(propertyName, KindColor, true).color = value;
        }

        /// <summary>The colour set under this name; white when none was set (the stand-in has no shader defaults).</summary>
        public Color GetColor(string propertyName)
        {
            var p = Find(propertyName, KindColor, false);
            return p != null ? p.color : Color.white;
        }

        public void SetTexture(string propertyName, Texture value)
        {
            Find(propertyName, KindTexture, true).texture = value;
        }

        public Texture GetTexture(string propertyName)
        {
            var p = Find(propertyName, KindTexture, false);
            return p != null ? p.texture : null;
        }
    }
}
