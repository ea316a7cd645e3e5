// Stand-in for the Boomlagoon.JSON plug-in (JSONObject, JSONArray, JSONValue, JSONValueType; called members only). Parsing and writing go through System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Boomlagoon.JSON
{
    public enum JSONValueType { String, Number, Object, Array, Boolean, Null }

    // One JSON value. The typed properties answer only for their own type: Str null, Number NaN, Obj/Array null, Boolean false otherwise.
    public class JSONValue
    {
        public JSONValueType Type { get; private set; }
        public string Str { get; private set; }
        public double Number { get; private set; } = double.NaN;
        public JSONObject Obj { get; private set; }
        public JSONArray Array { get; private set; }
        public bool Boolean { get; private set; }

        public JSONValue(JSONValueType type) { Type = type; }
        public JSONValue(string str) { Type = str == null ? JSONValueType.Null : JSONValueType.String; Str = str; }
        public JSONValue(double number) { Type = JSONValueType.Number; Number = number; }
        public JSONValue(JSONObject obj) { Type = obj == null ? JSONValueType.Null : JSONValueType.Object; Obj = obj; }
        public JSONValue(JSONArray array) { Type = array == null ? JSONValueType.Null : JSONValueType.Array; Array = array; }
        public JSONValue(bool boolean) { Type = JSONValueType.Boolean; Boolean = boolean; }

        public static implicit operator JSONValue(string str) { return new JSONValue(str); }
        public static implicit operator JSONValue(double number) { return new JSONValue(number); }
        public static implicit operator JSONValue(JSONObject obj) { return new JSONValue(obj); }
        public static implicit operator JSONValue(JSONArray array) { return new JSONValue(array); }
        public static implicit operator JSONValue(bool boolean) { return new JSONValue(boolean); }

        public override string ToString() { return Json.Write(Write); }

        internal void Write(Utf8JsonWriter w)
        {
            switch (Type)
            {
                case JSONValueType.String: w.WriteStringValue(Str); break;
                case JSONValueType.Number:
                    if (double.IsFinite(Number)) w.WriteNumberValue(Number); else w.WriteNullValue();
                    break;
                case JSONValueType.Object: Obj.Write(w); break;
                case JSONValueType.Array: Array.Write(w); break;
                case JSONValueType.Boolean: w.WriteBooleanValue(Boolean); break;
                default: w.WriteNullValue(); break;
            }
        }

        internal static JSONValue From(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.String: return new JSONValue(e.GetString());
                case JsonValueKind.Number: return new JSONValue(e.GetDouble());
                case JsonValueKind.True: return new JSONValue(true);
                case JsonValueKind.False: return new JSONValue(false);
                case JsonValueKind.Object:
                    JSONObject obj = new JSONObject();
                    foreach (JsonProperty p in e.EnumerateObject()) obj.Add(p.Name, From(p.Value));
                    return new JSONValue(obj);
                case JsonValueKind.Array:
                    JSONArray arr = new JSONArray();
                    foreach (JsonElement item in e.EnumerateArray()) arr.Add(From(item));
                    return new JSONValue(arr);
                default: return new JSONValue(JSONValueType.Null);
            }
        }
    }

    public class JSONObject
    {
        readonly Dictionary<string, JSONValue> values = new Dictionary<string, JSONValue>();

        public JSONValue this[string key]
        {
            get { return GetValue(key); }
            set { values[key] = value; }
        }

        public void Add(string key, JSONValue value) { values[key] = value; }
        public bool ContainsKey(string key) { return values.ContainsKey(key); }

        public JSONValue GetValue(string key)
        {
            JSONValue v;
            return values.TryGetValue(key, out v) ? v : null;
        }

        // Typed getters: a value of another JSON type (or a missing key) gives null / NaN / false.
        public string GetString(string key) { JSONValue v = GetValue(key); return v == null ? null : v.Str; }
        public double GetNumber(string key) { JSONValue v = GetValue(key); return v == null ? double.NaN : v.Number; }
        public bool GetBoolean(string key) { JSONValue v = GetValue(key); return v != null && v.Boolean; }
        public JSONArray GetArray(string key) { JSONValue v = GetValue(key); return v == null ? null : v.Array; }

        // Null when the text is not a JSON object.
        public static JSONObject Parse(string text)
        {
            JSONValue v = Json.Parse(text);
            return v == null ? null : v.Obj;
        }

        public override string ToString() { return Json.Write(Write); }

        internal void Write(Utf8JsonWriter w)
        {
            w.WriteStartObject();
            foreach (KeyValuePair<string, JSONValue> kv in values)
            {
                w.WritePropertyName(kv.Key);
                if (kv.Value == null) w.WriteNullValue(); else kv.Value.Write(w);
            }
            w.WriteEndObject();
        }
    }

    public class JSONArray : IEnumerable<JSONValue>
    {
        readonly List<JSONValue> values = new List<JSONValue>();

        public JSONValue this[int index]
        {
            get { return values[index]; }
            set { values[index] = value; }
        }

        public int Length { get { return values.Count; } }
        public void Add(JSONValue value) { values.Add(value); }

        // Null when the text is not a JSON array.
        public static JSONArray Parse(string text)
        {
            JSONValue v = Json.Parse(text);
            return v == null ? null : v.Array;
        }

        public override string ToString() { return Json.Write(Write); }

        internal void Write(Utf8JsonWriter w)
        {
            w.WriteStartArray();
            foreach (JSONValue v in values)
                if (v == null) w.WriteNullValue(); else v.Write(w);
            w.WriteEndArray();
        }

        public IEnumerator<JSONValue> GetEnumerator() { return values.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    static class Json
    {
        static readonly JsonWriterOptions Options = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        internal static JSONValue Parse(string text)
        {
            if (string.IsNullOrEmpty(text)) return null;
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(text))
                    return JSONValue.From(doc.RootElement);
            }
            catch (JsonException e)
            {
                UnityEngine.Debug.LogError("Boomlagoon.JSON: cannot parse: " + e.Message);
                return null;
            }
        }

        internal static string Write(Action<Utf8JsonWriter> write)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (Utf8JsonWriter w = new Utf8JsonWriter(ms, Options)) write(w);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }
    }
}
