// Stand-in for Pathfinding.Serialization.JsonFx.JsonReader (the JsonFx reader bundled with the A* Pathfinding package):
// reads JSON text into plain objects as its callers cast them: an object is a Dictionary<string, object>, an array whose
// items are all of one kind is an array of that kind (string[], int[], Dictionary<string, object>[]...) and otherwise
// object[], a whole number is an int (long if it does not fit), other numbers double, true/false bool, null null.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Pathfinding.Serialization.JsonFx
{
    public class JsonReader
    {
        public static object Deserialize(string value)
        {
            if (value == null) return null;
            value = value.Trim();
            if (value.Length == 0) return null;
            try
            {
                using (var doc = JsonDocument.Parse(value, new JsonDocumentOptions { AllowTrailingCommas = true }))
                    return Read(doc.RootElement);
            }
            catch (JsonException e)
            {
                throw new JsonDeserializationException(e.Message, e);
            }
        }

        public static T Deserialize<T>(string value) { return (T)Deserialize(value); }

        static object Read(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (var p in e.EnumerateObject()) dict[p.Name] = Read(p.Value);
                    return dict;
                case JsonValueKind.Array:
                    var items = e.EnumerateArray().Select(Read).ToList();
                    var kinds = items.Select(i => i?.GetType()).Distinct().ToList();
                    if (items.Count > 0 && kinds.Count == 1 && kinds[0] != null)
                    {
                        var typed = Array.CreateInstance(kinds[0], items.Count);
                        for (int i = 0; i < items.Count; i++) typed.SetValue(items[i], i);
                        return typed;
                    }
                    return items.ToArray();
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number:
                    if (e.TryGetInt32(out var i32)) return i32;
                    if (e.TryGetInt64(out var i64)) return i64;
                    return e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }
    }
}
