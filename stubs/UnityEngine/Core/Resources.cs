// Engine stand-in: UnityEngine.Resources, reading the game's data folder (src/Resources, copied beside
// the build). A ScriptableObject is a .asset file of JSON whose "m_Script" names its class; a TextAsset is a text or
// binary file; art files give blank placeholders; any other file is handed to the requested type's static
// FromJson(string). One object is kept per asset file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly string[] TextExtensions = { ".txt", ".bytes", ".json", ".csv", ".xml", ".html", ".htm", ".yaml", ".yml", ".md", ".fnt" };
        private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".psd", ".tga", ".tif", ".bmp", ".gif" };
        private static readonly string[] AudioExtensions = { ".wav", ".mp3", ".ogg", ".aif", ".aiff" };

        private static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();
        private static readonly Dictionary<(string, Type), Object> _placeholders = new Dictionary<(string, Type), Object>();
        private static string _root;

        /// <summary>Stand-in only: the data folder; by default the Resources folder beside the build.</summary>
        public static string root
        {
            get { return _root ?? Path.Combine(AppContext.BaseDirectory, "Resources"); }
            set
            {
                _root = value;
                ClearCache();
            }
        }

        internal static void ClearCache()
        {
            _cache.Clear();
            _placeholders.Clear();
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            string full = Path.Combine(root, path.Replace('\\', '/'));
            string dir = Path.GetDirectoryName(full);
            string name = Path.GetFileName(full);
            if (!Directory.Exists(dir))
                return null;
            foreach (var file in Directory.GetFiles(dir, name + ".*").OrderBy(f => f, StringComparer.Ordinal))
            {
                if (Path.GetFileNameWithoutExtension(file) != name)
                    continue;
                var asset = LoadFile(file, systemTypeInstance);
                if (asset != null && systemTypeInstance.IsInstanceOfType(asset))
                    return asset;
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            return LoadAll(path, typeof(T)).Cast<T>().ToArray();
        }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string full = Path.Combine(root, (path ?? string.Empty).Replace('\\', '/'));
            var result = new List<Object>();
            if (Directory.Exists(full))
            {
                foreach (var file in Directory.GetFiles(full, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    if (file.EndsWith(".meta", StringComparison.Ordinal))
                        continue;
                    var asset = LoadFile(file, systemTypeInstance);
                    if (asset != null && systemTypeInstance.IsInstanceOfType(asset))
                        result.Add(asset);
                }
            }
            else
            {
                var single = Load(path, systemTypeInstance);
                if (single != null)
                    result.Add(single);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Resolves an asset reference written in a data file: the asset at that Resources path, or for art that
        /// has no file (sprites, sounds, fonts, materials) a blank placeholder named after the path.
        /// </summary>
        internal static Object Resolve(string path, Type type)
        {
            var found = Load(path, type);
            if (found != null)
                return found;
            if (typeof(ScriptableObject).IsAssignableFrom(type) || typeof(TextAsset).IsAssignableFrom(type)
                || typeof(GameObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type)
                || type == typeof(Object) || type.IsAbstract)
                return null;
            if (!_placeholders.TryGetValue((path, type), out var placeholder))
            {
                placeholder = (Object)Activator.CreateInstance(type, true);
                placeholder.name = Path.GetFileName(path);
                placeholder._resourcePath = path;
                _placeholders[(path, type)] = placeholder;
            }
            return placeholder;
        }

        private static Object LoadFile(string file, Type requested)
        {
            string key = Path.GetFullPath(file);
            if (_cache.TryGetValue(key, out var cached))
                return cached;
            string ext = Path.GetExtension(file).ToLowerInvariant();
            string resourcePath = Path.GetRelativePath(root, file).Replace('\\', '/');
            resourcePath = resourcePath.Substring(0, resourcePath.Length - ext.Length);
            Object asset;
            if (ext == ".asset")
            {
                asset = JsonUtility.LoadScriptableObject(File.ReadAllText(file), requested, resourcePath, key, _cache);
                return asset;
            }
            if (TextExtensions.Contains(ext))
            {
                asset = new TextAsset(File.ReadAllBytes(file));
            }
            else if (ImageExtensions.Contains(ext))
            {
                if (!typeof(Sprite).IsAssignableFrom(requested) && requested != typeof(Object) && typeof(Texture2D).IsAssignableFrom(requested))
                    asset = new Texture2D(1, 1);
                else
                    asset = new Sprite();
            }
            else if (AudioExtensions.Contains(ext))
            {
                asset = new AudioClip();
            }
            else
            {
                var fromJson = requested.GetMethod("FromJson", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
                if (fromJson != null && requested.IsAssignableFrom(fromJson.ReturnType))
                    asset = (Object)fromJson.Invoke(null, new object[] { File.ReadAllText(file) });
                else if (requested == typeof(Object) || requested == typeof(TextAsset))
                    asset = new TextAsset(File.ReadAllBytes(file));
                else
                    return null;
            }
            asset.name = Path.GetFileNameWithoutExtension(file);
            asset._resourcePath = resourcePath;
            _cache[key] = asset;
            return asset;
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] _bytes;

        public TextAsset() : this(string.Empty)
        {
        }

        public TextAsset(string text)
        {
            _bytes = System.Text.Encoding.UTF8.GetBytes(text ?? string.Empty);
        }

        internal TextAsset(byte[] bytes)
        {
            _bytes = bytes;
        }

        public string text
        {
            get
            {
                var s = System.Text.Encoding.UTF8.GetString(_bytes);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        public byte[] bytes
        {
            get { return (byte[])_bytes.Clone(); }
        }

        public override string ToString()
        {
            return text;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            // An abstract type, or one that is not a ScriptableObject, throws here. Unity's
            // ScriptableObject.CreateInstance logs an error and returns null.
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = string.Empty;
            so.OnCreated();
            return so;
        }

        internal void OnCreated()
        {
            Messages.Send(this, "Awake", null);
            Messages.Send(this, "OnEnable", null);
        }
    }

    /// <summary>Blank placeholder for missing art: a sprite with no pixels.</summary>
    public partial class Sprite : Object
    {
    }

    public partial class Texture : Object
    {
        public virtual int width { get; set; } = 1;
        public virtual int height { get; set; } = 1;
    }

    /// <summary>Blank placeholder for missing art: a texture whose pixels are kept in memory.</summary>
    public partial class Texture2D : Texture
    {
        public Texture2D() : this(1, 1)
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    /// <summary>Blank placeholder for missing sound: a clip that plays nothing.</summary>
    public partial class AudioClip : Object
    {
    }
}
