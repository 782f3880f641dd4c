// Stand-in for Unity's UnityEngine.JsonUtility and PlayerPrefs (not Unity's code). JsonUtility maps
// the fields Unity serializes (public or [SerializeField], of serializable types: nested
// [Serializable] classes and structs, arrays, Lists) over System.Text.Json. An engine object
// field reads a string as a Resources path. PlayerPrefs live in $GAME_DATA_DIR/playerprefs.json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return WriteObject(obj).ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint, IndentSize = 4 });
        }
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            if (string.IsNullOrEmpty(json)) return null;
            object o = New(type);
            o = Fill(o, JsonNode.Parse(json) as JsonObject);
            return o;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (objectToOverwrite.GetType().IsValueType) throw new ArgumentException("Cannot overwrite a value type: it is boxed.");
            Fill(objectToOverwrite, JsonNode.Parse(json) as JsonObject);
        }

        internal static IEnumerable<FieldInfo> Fields(Type t)
        {
            var chain = new List<Type>();
            for (var x = t; x != null && x != typeof(object) && x.Assembly != typeof(Object).Assembly; x = x.BaseType) chain.Insert(0, x);
            if (t.Assembly == typeof(Object).Assembly) chain.Add(t);
            foreach (var x in chain)
                foreach (var f in x.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeFieldAttribute), false)) && Serializable(f.FieldType)) yield return f;
        }
        internal static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]);
            return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t);
        }
        static object New(Type t) => t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
            ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        static object Fill(object o, JsonObject j)
        {
            if (j == null) return o;
            foreach (var f in Fields(o.GetType()))
                if (j.TryGetPropertyValue(f.Name, out var node)) f.SetValue(o, Read(node, f.FieldType, f.GetValue(o)));
            return o;
        }
        static object Read(JsonNode n, Type t, object current)
        {
            if (n == null) return typeof(Object).IsAssignableFrom(t) ? null : current;
            if (typeof(Object).IsAssignableFrom(t))
                return n is JsonValue v && v.TryGetValue(out string path) && !string.IsNullOrEmpty(path) ? Resources.Load(path, t) : null;
            if (t == typeof(string)) return n is JsonValue s && s.TryGetValue(out string str) ? str : n.ToJsonString();
            if (t == typeof(bool)) return n.GetValueKind() == JsonValueKind.True || (n.GetValueKind() == JsonValueKind.Number && n.GetValue<double>() != 0);
            if (t.IsEnum)
                return n.GetValueKind() == JsonValueKind.String ? Enum.Parse(t, n.GetValue<string>(), true) : Enum.ToObject(t, Convert.ToInt64(n.GetValue<double>()));
            if (t.IsPrimitive) return Convert.ChangeType(n.GetValueKind() == JsonValueKind.String ? double.Parse(n.GetValue<string>(), CultureInfo.InvariantCulture) : n.GetValue<double>(), t, CultureInfo.InvariantCulture);
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = (n as JsonArray ?? new JsonArray()).Select(e => Read(e, et, et.IsValueType ? Activator.CreateInstance(et) : null)).ToList();
                if (t.IsArray) { var a = Array.CreateInstance(et, items.Count); for (int i = 0; i < a.Length; i++) a.SetValue(items[i], i); return a; }
                var l = (IList)Activator.CreateInstance(t); foreach (var e in items) l.Add(e); return l;
            }
            return Fill(current ?? New(t), n as JsonObject);
        }

        static JsonNode WriteValue(object v, Type t)
        {
            if (typeof(Object).IsAssignableFrom(t)) return new JsonObject { ["instanceID"] = v is Object o && o ? o.GetInstanceID() : 0 };
            if (t == typeof(string)) return JsonValue.Create((string)v ?? "");
            if (t == typeof(bool)) return JsonValue.Create((bool)v);
            if (t.IsEnum) return JsonValue.Create(Convert.ToInt64(v));
            if (t == typeof(float)) return JsonValue.Create((float)v);
            if (t == typeof(double)) return JsonValue.Create((double)v);
            if (t.IsPrimitive) return JsonValue.Create(Convert.ToInt64(v));
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var a = new JsonArray();
                if (v != null) foreach (var e in (IEnumerable)v) a.Add(WriteValue(e, et));
                return a;
            }
            return WriteObject(v ?? New(t));
        }
        static JsonObject WriteObject(object o)
        {
            var j = new JsonObject();
            foreach (var f in Fields(o.GetType())) j[f.Name] = WriteValue(f.GetValue(o), f.FieldType);
            return j;
        }
    }

    public static class PlayerPrefs
    {
        static readonly object gate = new object();
        static Dictionary<string, object> prefs;

        internal static string DataDir => Environment.GetEnvironmentVariable("GAME_DATA_DIR") is string d && d.Length > 0 ? d : Path.Combine(Directory.GetCurrentDirectory(), "gamedata");
        static string FilePath => Path.Combine(DataDir, "playerprefs.json");
        static Dictionary<string, object> Prefs
        {
            get
            {
                if (prefs != null) return prefs;
                prefs = new Dictionary<string, object>();
                if (!File.Exists(FilePath)) return prefs;
                var j = JsonNode.Parse(File.ReadAllText(FilePath)) as JsonObject;
                foreach (var (section, conv) in new (string, Func<JsonNode, object>)[] { ("ints", n => n.GetValue<int>()), ("floats", n => n.GetValue<float>()), ("strings", n => n.GetValue<string>()) })
                    if (j?[section] is JsonObject s) foreach (var kv in s) prefs[kv.Key] = conv(kv.Value);
                return prefs;
            }
        }
        static T Get<T>(string key, T def) { lock (gate) return Prefs.TryGetValue(key, out var v) && v is T t ? t : def; }
        /// <summary>
        /// Every SetInt, SetString, DeleteKey and DeleteAll rewrites playerprefs.json straight
        /// away. Unity keeps PlayerPrefs in memory and writes them to disk on Save or when the
        /// application quits.
        /// </summary>
        static void Set(string key, object v) { lock (gate) { Prefs[key] = v; Write(); } }

        /// <summary>
        /// This stub has no GetFloat or SetFloat, unlike Unity. Entries from the file's floats
        /// section are still loaded and written back. They can only be reached through HasKey and
        /// DeleteKey, since GetInt and GetString return the default for a float.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static bool HasKey(string key) { lock (gate) return Prefs.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (gate) if (Prefs.Remove(key)) Write(); }
        public static void DeleteAll() { lock (gate) { Prefs.Clear(); Write(); } }
        public static void Save() { lock (gate) Write(); }

        static void Write()
        {
            var j = new JsonObject { ["ints"] = new JsonObject(), ["floats"] = new JsonObject(), ["strings"] = new JsonObject() };
            foreach (var kv in Prefs)
                j[kv.Value is int ? "ints" : kv.Value is float ? "floats" : "strings"][kv.Key] = kv.Value switch
                {
                    int i => JsonValue.Create(i), float f => JsonValue.Create(f), _ => JsonValue.Create((string)kv.Value)
                };
            Directory.CreateDirectory(DataDir);
            File.WriteAllText(FilePath, j.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
