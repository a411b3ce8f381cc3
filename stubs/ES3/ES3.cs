// Stand-in for Easy Save 3: keys kept in a JSON file under Application.persistentDataPath.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

public static class ES3
{
    /// <summary>Each key holds the value's runtime type name and its fields as JSON.</summary>
    public static string FilePath => Path.Combine(Application.persistentDataPath, "SaveFile.es3");

    public static void Save<T>(string key, T value)
    {
        JsonObject file = ReadFile();
        Type t = value?.GetType() ?? typeof(T);
        file[key] = new JsonObject { ["type"] = t.AssemblyQualifiedName, ["value"] = ToNode(value, t) };
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
        File.WriteAllText(FilePath, file.ToJsonString());
    }

    public static object Load(string key)
    {
        if (ReadFile()[key] is not JsonObject entry) throw new KeyNotFoundException($"Key \"{key}\" was not found in {FilePath}");
        return Value(entry);
    }

    public static T Load<T>(string key, T defaultValue)
    {
        return ReadFile()[key] is JsonObject entry ? (T)Value(entry) : defaultValue;
    }

    static object Value(JsonObject entry)
    {
        return FromNode(entry["value"], Type.GetType((string)entry["type"], true));
    }

    public static bool KeyExists(string key)
    {
        return ReadFile().ContainsKey(key);
    }

    public static void DeleteKey(string key)
    {
        JsonObject file = ReadFile();
        if (file.Remove(key)) File.WriteAllText(FilePath, file.ToJsonString());
    }

    static JsonObject ReadFile()
    {
        return File.Exists(FilePath) ? (JsonObject)JsonNode.Parse(File.ReadAllText(FilePath)) : new JsonObject();
    }

    static bool IsLeaf(Type t)
    {
        return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal);
    }

    static IEnumerable<FieldInfo> Fields(Type t)
    {
        for (; t != null && t != typeof(object); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute))) yield return f;
    }

    static Type ElementType(Type t)
    {
        return t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
    }

    static JsonNode ToNode(object v, Type t)
    {
        if (v == null) return null;
        if (IsLeaf(t)) return JsonSerializer.SerializeToNode(v, t);
        if (v is IList list)
        {
            var a = new JsonArray();
            foreach (object item in list) a.Add(ToNode(item, ElementType(t)));
            return a;
        }
        var o = new JsonObject();
        foreach (FieldInfo f in Fields(t)) o[f.DeclaringType.Name + "." + f.Name] = ToNode(f.GetValue(v), f.FieldType);
        return o;
    }

    static object FromNode(JsonNode n, Type t)
    {
        if (n == null) return null;
        if (IsLeaf(t)) return n.Deserialize(t);
        if (n is JsonArray a)
        {
            Type e = ElementType(t);
            IList list = t.IsArray ? Array.CreateInstance(e, a.Count) : (IList)Activator.CreateInstance(t);
            for (int i = 0; i < a.Count; i++)
            {
                if (t.IsArray) list[i] = FromNode(a[i], e);
                else list.Add(FromNode(a[i], e));
            }
            return list;
        }
        object v = Activator.CreateInstance(t, true);
        foreach (FieldInfo f in Fields(t))
            if (((JsonObject)n).TryGetPropertyValue(f.DeclaringType.Name + "." + f.Name, out JsonNode fn)) f.SetValue(v, FromNode(fn, f.FieldType));
        return v;
    }
}
