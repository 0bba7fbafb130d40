// Engine stand-in: UnityEngine.JsonUtility, handed on to Newtonsoft.Json with Unity's field rules: public fields and
// [SerializeField] private ones of [Serializable] types, arrays and lists, enums as numbers; no properties and no
// dictionaries. A reference to an asset is written as its Resources path.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Converters = { new AssetReferenceConverter() },
            MissingMemberHandling = MissingMemberHandling.Ignore,
            FloatFormatHandling = FloatFormatHandling.DefaultValue,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
                return string.Empty;
            var serializer = JsonSerializer.Create(Settings);
            serializer.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
            using (var sw = new System.IO.StringWriter(System.Globalization.CultureInfo.InvariantCulture))
            using (var writer = new JsonTextWriter(sw) { Indentation = 4 })
            {
                serializer.Serialize(writer, obj);
                return sw.ToString();
            }
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
                return null;
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            // Newtonsoft reads any JSON value here, including a top-level array or a bare number.
            // Unity's JsonUtility accepts only a JSON object and throws an ArgumentException for
            // anything else.
            return JsonConvert.DeserializeObject(json, type, Settings);
        }

        internal static Type FindType(string name)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                var t = asm.GetType(name, false);
                if (t != null)
                    return t;
            }
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = asm.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(x => x != null).ToArray();
                }
                var t = types.FirstOrDefault(x => x.Name == name);
                if (t != null)
                    return t;
            }
            return null;
        }

        internal static Object LoadScriptableObject(string json, Type requested, string resourcePath, string cacheKey, Dictionary<string, Object> cache)
        {
            var jo = JObject.Parse(json);
            Type type = requested;
            var script = (string)jo["m_Script"];
            if (!string.IsNullOrEmpty(script))
                type = FindType(script);
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
                return null;
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = System.IO.Path.GetFileName(resourcePath);
            so._resourcePath = resourcePath;
            // Cached before its fields are read, so assets that refer to each other get the same objects.
            cache[cacheKey] = so;
            jo.Remove("m_Script");
            using (var reader = jo.CreateReader())
                JsonSerializer.Create(Settings).Populate(reader, so);
            so.OnCreated();
            return so;
        }

        internal static bool IsSerializableField(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized)
                return false;
            if (f.IsDefined(typeof(CompilerGeneratedAttribute), false))
                return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false) && !f.IsDefined(typeof(SerializeReference), false))
                return false;
            return IsSerializableType(f.FieldType, true);
        }

        internal static bool IsSerializableType(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal))
                return true;
            if (typeof(Object).IsAssignableFrom(t))
                return true;
            if (allowCollection && t.IsArray && t.GetArrayRank() == 1)
                return IsSerializableType(t.GetElementType(), false);
            if (allowCollection && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return IsSerializableType(t.GetGenericArguments()[0], false);
            if (t.IsGenericType && !t.IsGenericTypeDefinition && t.GetGenericTypeDefinition() == typeof(Nullable<>))
                return false;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsPointer)
                return false;
            if (typeof(IDictionary).IsAssignableFrom(t))
                return false;
            return t.IsDefined(typeof(SerializableAttribute), false) && (t.IsValueType || t.IsClass);
        }

        internal static IEnumerable<FieldInfo> SerializableFields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                chain.Insert(0, t);
            foreach (var t in chain)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerializableField(f))
                        yield return f;
                }
            }
        }

        private sealed class UnityFieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return SerializableFields(objectType).Cast<MemberInfo>().ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var c = base.CreateObjectContract(objectType);
                if (!objectType.IsValueType && objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                {
                    c.OverrideCreator = null;
                    c.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                    c.DefaultCreatorNonPublic = false;
                }
                else if (!objectType.IsValueType)
                {
                    var ctor = objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                    c.DefaultCreator = () => ctor.Invoke(null);
                }
                c.ItemRequired = Required.Default;
                return c;
            }
        }

        private sealed class AssetReferenceConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return typeof(Object).IsAssignableFrom(objectType);
            }

            public override bool CanRead
            {
                get { return true; }
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.String)
                    return Resources.Resolve((string)reader.Value, objectType);
                if (reader.TokenType == JsonToken.StartObject && existingValue != null && reader.Depth == 0)
                {
                    serializer.Populate(reader, existingValue);
                    return existingValue;
                }
                JToken.Load(reader);
                return null;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var o = (Object)value;
                if (writer.Path.Length == 0)
                {
                    writer.WriteStartObject();
                    foreach (var f in SerializableFields(o.GetType()))
                    {
                        writer.WritePropertyName(f.Name);
                        serializer.Serialize(writer, f.GetValue(o));
                    }
                    writer.WriteEndObject();
                    return;
                }
                // A destroyed object, or one with no Resources path, is written as null. Unity's
                // JsonUtility instead writes a reference as an object that holds its instanceID.
                if (Object.IsAlive(o) && o._resourcePath != null)
                    writer.WriteValue(o._resourcePath);
                else
                    writer.WriteNull();
            }
        }
    }
}
