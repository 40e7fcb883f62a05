// Stand-in for Unity's JsonUtility: Unity's field rules (public or [SerializeField], [Serializable] nesting) over System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        const int MaxDepth = 10;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            if (string.IsNullOrWhiteSpace(json))
                throw new ArgumentException("JSON parse error: The document is empty.");
            JsonDocument doc;
            try
            {
                doc = JsonDocument.Parse(json.TrimStart('\uFEFF'));
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object)
                    throw new ArgumentException("JSON must represent an object type.");
                return ReadObject(doc.RootElement, type, New(type), 0);
            }
        }

        public static string ToJson(object obj, bool prettyPrint = false)
        {
            if (obj == null)
                return "";
            var ms = new MemoryStream();
            var options = new JsonWriterOptions { Indented = prettyPrint, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            using (var w = new Utf8JsonWriter(ms, options))
                Write(w, obj, obj.GetType(), 0);
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        // Serialized fields, base classes first: public or [SerializeField]; not static, const, readonly or [NonSerialized].
        static List<FieldInfo> Fields(Type t)
        {
            var list = t.BaseType == null || t.BaseType == typeof(object) || t.BaseType == typeof(ValueType) || t.BaseType == typeof(Object)
                ? new List<FieldInfo>() : Fields(t.BaseType);
            foreach (var f in t.GetFields(Declared))
                if (!f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Supported(f.FieldType, false))
                    list.Add(f);
            return list;
        }

        // Object references are left out: plain JSON cannot bring an engine object back.
        static bool Supported(Type t, bool inCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string))
                return t != typeof(IntPtr) && t != typeof(UIntPtr);
            if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsPointer)
                return false;
            if (t.IsArray && t.GetArrayRank() != 1)
                return false;
            Type e = Element(t);
            if (e != null)
                return !inCollection && Supported(e, true);
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static Type Element(Type t) => t.IsArray ? t.GetElementType()
            : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        static object New(Type t) => t.IsValueType || t.GetConstructor(Declared, Type.EmptyTypes) != null
            ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        static object ReadObject(JsonElement e, Type t, object o, int depth)
        {
            if (depth > MaxDepth)
                return o;
            foreach (var f in Fields(t))
                if (e.TryGetProperty(f.Name, out JsonElement v))
                    f.SetValue(o, Read(v, f.FieldType, f.GetValue(o), depth + 1));
            return o;
        }

        // A value of the wrong kind leaves the field as it was.
        static object Read(JsonElement e, Type t, object current, int depth)
        {
            try
            {
                switch (e.ValueKind)
                {
                    case JsonValueKind.String when t == typeof(string):
                        return e.GetString();
                    case JsonValueKind.True or JsonValueKind.False when t == typeof(bool):
                        return e.GetBoolean();
                    case JsonValueKind.Number when t.IsEnum:
                        return Enum.ToObject(t, e.GetInt64());
                    case JsonValueKind.Number when t.IsPrimitive:
                        return e.TryGetInt64(out long l) ? Convert.ChangeType(l, t, Inv) : Convert.ChangeType(e.GetDouble(), t, Inv);
                    case JsonValueKind.Array when Element(t) != null:
                        Type et = Element(t);
                        var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(et));
                        foreach (JsonElement x in e.EnumerateArray())
                            list.Add(Read(x, et, et.IsValueType ? Activator.CreateInstance(et) : null, depth + 1));
                        if (!t.IsArray)
                            return list;
                        var array = Array.CreateInstance(et, list.Count);
                        list.CopyTo(array, 0);
                        return array;
                    case JsonValueKind.Object when !t.IsPrimitive && !t.IsEnum && t != typeof(string) && Element(t) == null:
                        return ReadObject(e, t, current ?? New(t), depth);
                    default:
                        return current;
                }
            }
            catch (Exception x) when (x is FormatException || x is InvalidCastException || x is OverflowException || x is ArgumentException)
            {
                return current;
            }
        }

        static void Write(Utf8JsonWriter w, object v, Type t, int depth)
        {
            if (t == typeof(string))
                w.WriteStringValue((string)v ?? "");
            else if (t == typeof(bool))
                w.WriteBooleanValue((bool)v);
            else if (t == typeof(float))
                w.WriteNumberValue((float)v);
            else if (t == typeof(double))
                w.WriteNumberValue((double)v);
            else if (t.IsPrimitive || t.IsEnum)
                w.WriteNumberValue(Convert.ToInt64(v, Inv));
            else if (Element(t) != null)
            {
                w.WriteStartArray();
                if (v != null)
                    foreach (object x in (IEnumerable)v)
                        Write(w, x, Element(t), depth + 1);
                w.WriteEndArray();
            }
            else
            {
                // A null class is written with its default fields, as Unity does.
                w.WriteStartObject();
                if (depth <= MaxDepth)
                {
                    v ??= New(t);
                    foreach (var f in Fields(t))
                    {
                        w.WritePropertyName(f.Name);
                        Write(w, f.GetValue(v), f.FieldType, depth + 1);
                    }
                }
                w.WriteEndObject();
            }
        }
    }
}
