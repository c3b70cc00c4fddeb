// Stand-in for Unity's UnityEngine.JsonUtility: JSON of the serialized fields (public and
// [SerializeField]) of [Serializable] types, by Unity's rules (Serialization.cs); properties,
// dictionaries and other unserialized members are left out. Enums are written as numbers and
// engine object references as their instance id.
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            if (obj == null) return "";
            StringBuilder sb = new StringBuilder();
            WriteObject(sb, obj, 0);
            return sb.ToString();
        }

        static void WriteObject(StringBuilder sb, object obj, int depth)
        {
            sb.Append('{');
            bool first = true;
            foreach (FieldInfo f in Serialization.Fields(obj.GetType()))
            {
                if (!first) sb.Append(',');
                first = false;
                WriteString(sb, f.Name);
                sb.Append(':');
                WriteValue(sb, f.GetValue(obj), f.FieldType, depth + 1);
            }
            sb.Append('}');
        }

        static void WriteValue(StringBuilder sb, object value, Type type, int depth)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                Object obj = value as Object;
                sb.Append("{\"instanceID\":").Append((object)obj == null ? 0 : obj.GetInstanceID()).Append('}');
            }
            else if (type == typeof(string)) WriteString(sb, (string)value ?? "");
            else if (type == typeof(bool)) sb.Append((bool)value ? "true" : "false");
            else if (type == typeof(float)) sb.Append(((float)value).ToString("R", CultureInfo.InvariantCulture));
            else if (type == typeof(double)) sb.Append(((double)value).ToString("R", CultureInfo.InvariantCulture));
            else if (type.IsEnum) sb.Append(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            else if (type.IsPrimitive) sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            else if (type.IsArray || Serialization.IsList(type))
            {
                Type element = Serialization.ElementType(type);
                sb.Append('[');
                bool first = true;
                if (value != null)
                {
                    foreach (object item in (IList)value)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        WriteValue(sb, item, element, depth + 1);
                    }
                }
                sb.Append(']');
            }
            else if (depth < Serialization.MaxDepth)
                WriteObject(sb, value ?? Serialization.New(type), depth);
            else
                sb.Append("{}");
        }

        static void WriteString(StringBuilder sb, string s)
        {
            sb.Append(JsonSerializer.Serialize(s));
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) throw new ArgumentException("JSON parse error: The document is empty.");
            if (typeof(Object).IsAssignableFrom(typeof(T)))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + typeof(T).Name + ".'");
            using (JsonDocument doc = Parse(json))
            {
                return (T)Read(doc.RootElement, typeof(T), null);
            }
        }

        internal static JsonDocument Parse(string json)
        {
            try
            {
                return JsonDocument.Parse(json);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message);
            }
        }

        /// <summary>Sets the fields the JSON names on an existing object (also a MonoBehaviour or ScriptableObject).</summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException("objectToOverwrite");
            if (string.IsNullOrWhiteSpace(json)) return;
            using (JsonDocument doc = Parse(json))
            {
                if (doc.RootElement.ValueKind == JsonValueKind.Object) ReadFields(doc.RootElement, objectToOverwrite);
            }
        }

        internal static object Read(JsonElement e, Type type, object existing)
        {
            try
            {
                if (typeof(Object).IsAssignableFrom(type)) return existing;
                if (type == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : existing;
                if (type == typeof(bool))
                    return e.ValueKind == JsonValueKind.True ? true : e.ValueKind == JsonValueKind.False ? (object)false : existing;
                if (type.IsEnum) return e.ValueKind == JsonValueKind.Number ? Enum.ToObject(type, e.GetInt64()) : existing;
                if (type.IsPrimitive)
                {
                    if (e.ValueKind != JsonValueKind.Number) return existing;
                    if (type == typeof(float) || type == typeof(double)) return Convert.ChangeType(e.GetDouble(), type, CultureInfo.InvariantCulture);
                    return Convert.ChangeType(e.GetDecimal(), type, CultureInfo.InvariantCulture);
                }
                if (type.IsArray || Serialization.IsList(type))
                {
                    if (e.ValueKind != JsonValueKind.Array) return existing;
                    Type element = Serialization.ElementType(type);
                    int count = e.GetArrayLength();
                    IList list = type.IsArray ? (IList)Array.CreateInstance(element, count) : (IList)Activator.CreateInstance(type);
                    int i = 0;
                    foreach (JsonElement item in e.EnumerateArray())
                    {
                        object value = Read(item, element, element.IsValueType ? Activator.CreateInstance(element) : null);
                        if (type.IsArray) list[i++] = value;
                        else list.Add(value);
                    }
                    return list;
                }
                if (e.ValueKind != JsonValueKind.Object) return existing;
                object target = existing ?? Serialization.New(type);
                ReadFields(e, target);
                return target;
            }
            catch (FormatException)
            {
                return existing;
            }
            catch (OverflowException)
            {
                return existing;
            }
        }

        static void ReadFields(JsonElement e, object target)
        {
            foreach (FieldInfo f in Serialization.Fields(target.GetType()))
            {
                JsonElement value;
                if (e.TryGetProperty(f.Name, out value))
                    f.SetValue(target, Read(value, f.FieldType, f.GetValue(target)));
            }
        }
    }
}
