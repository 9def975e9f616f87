// Stand-in for Unity's asset types (Sprite, Texture, Texture2D, TextAsset), Resources and JsonUtility.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        static Texture2D white;
        public static Texture2D whiteTexture => white ??= new Texture2D(4, 4) { name = "white" };
    }

    public class Sprite : Object { }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
        public override string ToString() => text;
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        /// <summary>The asset registered with StandIn.RegisterAsset; else, for TextAsset, the file
        /// &lt;AppContext.BaseDirectory&gt;/Resources/&lt;path&gt;.json (or .txt); else null.</summary>
        public static T Load<T>(string path) where T : Object
        {
            if (assets.TryGetValue(path, out var asset)) return asset as T;
            if (typeof(T).IsAssignableFrom(typeof(TextAsset)))
                foreach (var ext in new[] { ".json", ".txt" })
                {
                    // Only .json and .txt files are tried. Unity also loads other text extensions
                    // from Resources folders as a TextAsset, such as .bytes, .csv or .xml.
                    var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ext);
                    // A new TextAsset is made on each call, while Unity returns the same loaded
                    // asset for repeated loads of one path.
                    if (File.Exists(file)) return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) } as T;
                }
            return null;
        }
    }

    /// <summary>Hands on to Newtonsoft.Json with Unity's rules: public and [SerializeField] fields of serializable types,
    /// no properties. ToJson writes a null string, array, list or [Serializable] class as "", [] or a default
    /// instance, as Unity's serializer does; FromJson keeps an explicit JSON null as null.</summary>
    public static class JsonUtility
    {
        sealed class UnityFieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                // Base class fields first, each in declaration order.
                var list = new List<MemberInfo>();
                // A field holding an engine Object passes this filter and is written as a nested
                // object of its own fields. Unity's JsonUtility writes such a reference as an
                // instance id.
                for (var t = objectType; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                    list.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Cloner.Serializable(f.FieldType)));
                return list;
            }
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                var t = ((FieldInfo)member).FieldType;
                if (t == typeof(string) || t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                    || (Cloner.UserSerializable(t) && t.IsClass && t != member.DeclaringType && t.GetConstructor(Type.EmptyTypes) != null))
                    p.ValueProvider = new DefaultWhenNull(p.ValueProvider, t);
                return p;
            }
        }
        sealed class DefaultWhenNull : IValueProvider
        {
            readonly IValueProvider inner; readonly Type type;
            public DefaultWhenNull(IValueProvider inner, Type type) { this.inner = inner; this.type = type; }
            public void SetValue(object target, object value) => inner.SetValue(target, value);
            public object GetValue(object target) => inner.GetValue(target) ?? (type == typeof(string) ? ""
                : type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : Activator.CreateInstance(type));
        }
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldsResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
        };

        public static string ToJson(object obj) => obj == null ? "" : JsonConvert.SerializeObject(obj, Formatting.None, settings);
        public static T FromJson<T>(string json) => string.IsNullOrEmpty(json) ? default : JsonConvert.DeserializeObject<T>(json, settings);
    }
}
