// Stand-in for Unity's JsonUtility that only holds what the game's scripts call: public and [SerializeField]
// fields, nested [Serializable] classes, arrays and List<T>, with System.Text.Json underneath.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var options = new JsonSerializerOptions { WriteIndented = prettyPrint, IndentSize = 4, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            return WriteObject(obj, 0).ToJsonString(options);
        }

        /// <summary>Sets the fields the JSON names; the others keep their values.</summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite) => ReadObject(Parse(json), objectToOverwrite);

        static JsonObject Parse(string json)
        {
            try
            {
                if (JsonNode.Parse(json ?? "") is JsonObject o) return o;
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            throw new ArgumentException("JSON parse error: the text is not a JSON object.");
        }

        // The serialized fields, base class first.
        static FieldInfo[] Fields(Type t)
        {
            if (s_fields.TryGetValue(t, out var found)) return found;
            var list = new List<FieldInfo>();
            if (t.BaseType != null && t.BaseType != typeof(object) && t.BaseType != typeof(ValueType)) list.AddRange(Fields(t.BaseType));
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType, false))
                    list.Add(f);
            return s_fields[t] = list.ToArray();
        }

        static Type Element(Type t)
            => t.IsArray && t.GetArrayRank() == 1 ? t.GetElementType()
                : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        // Unity's rules: no references, no dictionaries, no collections of collections.
        static bool Serializable(Type t, bool inCollection)
        {
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum) return true;
            // UnityEngine.Object and delegate fields are left out of both writing and reading in
            // this stub, unlike Unity's JsonUtility, which writes a reference to a
            // UnityEngine.Object as an object holding its instanceID.
            if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return false;
            var e = Element(t);
            if (e != null) return !inCollection && Serializable(e, true);
            if (t.IsValueType && t.Namespace == "UnityEngine") return true;   // Vector3, Quaternion, Color...
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.Assembly.GetName().Name.StartsWith("System")
                && t.Assembly != typeof(object).Assembly;
        }

        static JsonNode Write(object v, Type t, int depth)
        {
            if (t == typeof(string)) return JsonValue.Create((string)v ?? "");
            if (t == typeof(bool)) return JsonValue.Create((bool)v);
            if (t == typeof(float)) return JsonValue.Create((float)v);
            if (t == typeof(double)) return JsonValue.Create((double)v);
            if (t == typeof(ulong)) return JsonValue.Create((ulong)v);
            if (t.IsPrimitive || t.IsEnum) return JsonValue.Create(Convert.ToInt64(v, CultureInfo.InvariantCulture));
            var e = Element(t);
            if (e != null)
            {
                var a = new JsonArray();
                if (v != null) foreach (var x in (IEnumerable)v) a.Add(Write(x, e, depth + 1));
                return a;
            }
            // Unity writes a missing object as a default one, up to a depth limit.
            if (v == null && depth > 8) return new JsonObject();
            return WriteObject(v ?? Activator.CreateInstance(t, true), depth + 1);
        }

        static JsonObject WriteObject(object obj, int depth)
        {
            var o = new JsonObject();
            foreach (var f in Fields(obj.GetType())) o[f.Name] = Write(f.GetValue(obj), f.FieldType, depth);
            return o;
        }

        static object Read(JsonNode n, Type t, object old)
        {
            if (n == null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(string)) return n.GetValue<string>();
            if (t == typeof(bool)) return n.GetValue<bool>();
            if (t.IsEnum) return Enum.ToObject(t, (long)n.GetValue<double>());
            if (t.IsPrimitive) return Convert.ChangeType(n.GetValue<double>(), t, CultureInfo.InvariantCulture);
            var e = Element(t);
            if (e != null)
            {
                var items = (JsonArray)n;
                IList list = t.IsArray ? Array.CreateInstance(e, items.Count) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < items.Count; i++)
                {
                    object item = Read(items[i], e, null);
                    if (t.IsArray) list[i] = item;
                    else list.Add(item);
                }
                return list;
            }
            return ReadObject((JsonObject)n, old ?? Activator.CreateInstance(t, true));
        }

        static object ReadObject(JsonObject o, object obj)
        {
            foreach (var f in Fields(obj.GetType()))
            {
                if (!o.TryGetPropertyValue(f.Name, out var n)) continue;
                try
                {
                    f.SetValue(obj, Read(n, f.FieldType, f.GetValue(obj)));
                }
                catch (Exception e) when (e is InvalidOperationException || e is InvalidCastException || e is FormatException || e is OverflowException)
                {
                    // A value of the wrong kind is passed over and the field keeps its value.
                }
            }
            return obj;
        }
    }
}
