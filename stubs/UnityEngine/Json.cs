// Stand-in for UnityEngine.JsonUtility (Unity engine): fields that are public or [SerializeField], nested classes, arrays and List<T>.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            if (obj == null)
            {
                return "";
            }
            var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream))
            {
                WriteObject(writer, obj, 0);
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return default(T);
            }
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(json))
                {
                    if (doc.RootElement.ValueKind != JsonValueKind.Object)
                    {
                        throw new ArgumentException("JSON must represent an object type.");
                    }
                    // Any T is built here, including UnityEngine.Object types such as
                    // MonoBehaviour, which Unity's FromJson refuses with an ArgumentException.
                    return (T)Read(doc.RootElement, typeof(T), 0);
                }
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                chain.Insert(0, t);
            }
            foreach (Type t in chain)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
                    {
                        yield return f;
                    }
                }
            }
        }

        static bool IsList(Type type, out Type element)
        {
            element = type.IsArray ? type.GetElementType()
                : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
            return element != null;
        }

        static void WriteObject(Utf8JsonWriter writer, object obj, int depth)
        {
            writer.WriteStartObject();
            foreach (FieldInfo f in Fields(obj.GetType()))
            {
                if (Supported(f.FieldType))
                {
                    writer.WritePropertyName(f.Name);
                    WriteValue(writer, f.GetValue(obj), f.FieldType, depth);
                }
            }
            writer.WriteEndObject();
        }

        static bool Supported(Type type)
        {
            if (IsList(type, out Type element))
            {
                return !IsList(element, out _) && Supported(element);
            }
            // Any struct passes this test even without [Serializable], and decimal is written and
            // read as a number; Unity serializes neither a custom struct that lacks the attribute
            // nor a decimal field.
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || (!typeof(Delegate).IsAssignableFrom(type) && !typeof(Object).IsAssignableFrom(type) && !type.IsInterface && !type.IsAbstract
                    && (type.IsValueType || type.IsDefined(typeof(SerializableAttribute), false)));
        }

        static void WriteValue(Utf8JsonWriter writer, object value, Type type, int depth)
        {
            if (type == typeof(string))
            {
                writer.WriteStringValue((string)value ?? "");
            }
            else if (type == typeof(bool))
            {
                writer.WriteBooleanValue((bool)value);
            }
            else if (type.IsEnum)
            {
                writer.WriteNumberValue(Convert.ToInt64(value));
            }
            else if (type == typeof(float))
            {
                writer.WriteNumberValue((float)value);
            }
            else if (type == typeof(double))
            {
                writer.WriteNumberValue((double)value);
            }
            else if (type == typeof(ulong))
            {
                writer.WriteNumberValue((ulong)value);
            }
            else if (type.IsPrimitive || type == typeof(decimal))
            {
                writer.WriteNumberValue(Convert.ToDecimal(value));
            }
            else if (IsList(type, out Type element))
            {
                writer.WriteStartArray();
                if (value != null)
                {
                    foreach (object item in (IEnumerable)value)
                    {
                        WriteValue(writer, item, element, depth + 1);
                    }
                }
                writer.WriteEndArray();
            }
            else if (depth < 10)
            {
                WriteObject(writer, value ?? Create(type), depth + 1);
            }
            else
            {
                writer.WriteNullValue();
            }
        }

        static object Create(Type type)
        {
            return type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
        }

        static object Read(JsonElement e, Type type, int depth)
        {
            object obj = Create(type);
            foreach (FieldInfo f in Fields(type))
            {
                if (Supported(f.FieldType) && e.TryGetProperty(f.Name, out JsonElement v))
                {
                    f.SetValue(obj, ReadValue(v, f.FieldType, depth));
                }
            }
            return obj;
        }

        static object ReadValue(JsonElement v, Type type, int depth)
        {
            if (type == typeof(string))
            {
                return v.ValueKind == JsonValueKind.String ? v.GetString() : v.ValueKind == JsonValueKind.Null ? null : v.GetRawText();
            }
            if (type == typeof(bool))
            {
                return v.ValueKind == JsonValueKind.True || (v.ValueKind == JsonValueKind.Number && v.GetDouble() != 0);
            }
            if (type.IsEnum || type.IsPrimitive || type == typeof(decimal))
            {
                double number = v.ValueKind == JsonValueKind.Number ? v.GetDouble()
                    : v.ValueKind == JsonValueKind.String && double.TryParse(v.GetString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double parsed) ? parsed : 0;
                if (type.IsEnum)
                {
                    return Enum.ToObject(type, (long)number);
                }
                if (type == typeof(long) && v.ValueKind == JsonValueKind.Number && v.TryGetInt64(out long whole))
                {
                    return whole;
                }
                return Convert.ChangeType(type == typeof(float) || type == typeof(double) || type == typeof(decimal) ? number : Math.Truncate(number), type, System.Globalization.CultureInfo.InvariantCulture);
            }
            if (IsList(type, out Type element))
            {
                var items = new List<object>();
                if (v.ValueKind == JsonValueKind.Array)
                {
                    foreach (JsonElement item in v.EnumerateArray())
                    {
                        items.Add(ReadValue(item, element, depth + 1));
                    }
                }
                if (type.IsArray)
                {
                    Array array = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++)
                    {
                        array.SetValue(items[i], i);
                    }
                    return array;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in items)
                {
                    list.Add(item);
                }
                return list;
            }
            return v.ValueKind == JsonValueKind.Object && depth < 10 ? Read(v, type, depth + 1) : Create(type);
        }
    }
}
