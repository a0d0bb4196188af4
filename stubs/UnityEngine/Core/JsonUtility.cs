// Stand-in for UnityEngine.JsonUtility (Unity engine): JSON of an object's serialized fields (public or [SerializeField], not [NonSerialized]), as Unity's serializer sees them; properties are left out.
using System;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static JsonSerializerOptions Options(bool indented)
        {
            var resolver = new DefaultJsonTypeInfoResolver();
            resolver.Modifiers.Add(UnityFieldsOnly);
            return new JsonSerializerOptions { TypeInfoResolver = resolver, WriteIndented = indented, IncludeFields = true };
        }

        static readonly JsonSerializerOptions s_Compact = Options(false);
        static readonly JsonSerializerOptions s_Pretty = Options(true);

        static void UnityFieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            info.Properties.Clear();
            for (var t = info.Type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (info.Properties.Any(p => p.Name == f.Name)) continue;
                    var field = f;
                    // Fields of any type are kept, so dictionaries and nested classes lacking
                    // [Serializable] are written and read here, while Unity's serializer skips
                    // them.
                    var p = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
                    p.Get = o => field.GetValue(o);
                    p.Set = (o, v) => field.SetValue(o, v);
                    info.Properties.Add(p);
                }
            }
        }

        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? s_Pretty : s_Compact);
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            // Types derived from MonoBehaviour or ScriptableObject are not refused here, while
            // Unity throws an ArgumentException for them.
            try { return JsonSerializer.Deserialize(json, type, s_Compact); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            var fresh = FromJson(json, objectToOverwrite.GetType());
            using var doc = JsonDocument.Parse(json);
            foreach (var f in objectToOverwrite.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (doc.RootElement.TryGetProperty(f.Name, out _)) f.SetValue(objectToOverwrite, f.GetValue(fresh));
        }
    }
}
