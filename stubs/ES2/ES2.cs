// Stand-in for Easy Save 2 (ES2): keys "file?tag=name", one JSON file (tag -> value) per file name under
// Application.persistentDataPath. Components are written as their serializable fields and loaded onto new
// "Easy Save" GameObjects, dormant until the game moves one under a live object, as the game expects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public static class ES2
{
    // Parsed files, kept while the file on disk is unchanged (stamp = write time and length).
    static readonly Dictionary<string, KeyValuePair<string, JObject>> files = new Dictionary<string, KeyValuePair<string, JObject>>();
    static GameObject holders;
    const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    public static void Save<T>(T data, string key) { Put(key, data); }

    public static void Save<T>(List<T> data, string key) { Put(key, data); }

    public static T Load<T>(string key) { return (T)FromToken(Get(key), typeof(T)); }

    public static List<T> LoadList<T>(string key) { return (List<T>)FromToken(Get(key), typeof(List<T>)); }

    public static bool Exists(string key)
    {
        string tag;
        JObject data = ReadFile(PathOf(key, out tag));
        return data != null && (tag == null || data.ContainsKey(tag));
    }

    public static void Delete(string key)
    {
        string tag, path = PathOf(key, out tag);
        JObject data = ReadFile(path);
        if (data == null) return;
        if (tag == null)
        {
            File.Delete(path);
            files.Remove(path);
        }
        else if (data.Remove(tag))
        {
            WriteFile(path, data);
        }
    }

    static void Put(string key, object value)
    {
        string tag, path = PathOf(key, out tag);
        JObject data = tag == null ? null : ReadFile(path);
        data = data ?? new JObject();
        data[tag ?? ""] = ToToken(value, 0);
        WriteFile(path, data);
    }

    static JToken Get(string key)
    {
        string tag;
        return Find(ReadFile(PathOf(key, out tag)), tag ?? "", key);
    }

    internal static JToken Find(JObject data, string tag, string key)
    {
        JToken token = data == null ? null : data[tag];
        if (token == null) throw new Exception("Easy Save: nothing saved at \"" + key + "\" (tag \"" + tag + "\")");
        return token;
    }

    // "file?tag=name": the file under persistentDataPath, and the tag (null when the key names only a file).
    internal static string PathOf(string key, out string tag)
    {
        int i = key.IndexOf("?tag=", StringComparison.Ordinal);
        tag = i < 0 ? null : key.Substring(i + 5);
        return Path.Combine(Application.persistentDataPath, i < 0 ? key : key.Substring(0, i));
    }

    // The file's tags, or null when there is no such file.
    internal static JObject ReadFile(string path)
    {
        if (!File.Exists(path)) return null;
        KeyValuePair<string, JObject> known;
        if (!files.TryGetValue(path, out known) || known.Key != Stamp(path))
        {
            known = new KeyValuePair<string, JObject>(Stamp(path), JObject.Parse(File.ReadAllText(path)));
            files[path] = known;
        }
        return known.Value;
    }

    internal static void WriteFile(string path, JObject data)
    {
        string folder = Path.GetDirectoryName(path);
        if (folder != "") Directory.CreateDirectory(folder);
        File.WriteAllText(path, data.ToString(Formatting.None));
        files[path] = new KeyValuePair<string, JObject>(Stamp(path), data);
    }

    static string Stamp(string path)
    {
        FileInfo info = new FileInfo(path);
        return info.LastWriteTimeUtc.Ticks + ":" + info.Length;
    }

    internal static JToken ToToken(object value, int depth)
    {
        if (value == null || (value is UnityEngine.Object && (UnityEngine.Object)value == null) || depth > 10) return JValue.CreateNull();
        Type type = value.GetType();
        if (type.IsEnum) return new JValue(Convert.ToInt64(value));
        if (type.IsPrimitive || value is string || value is decimal) return new JValue(value);
        if (value is IList)
        {
            JArray array = new JArray();
            foreach (object item in (IList)value) array.Add(ToToken(item, depth + 1));
            return array;
        }
        JObject fields = new JObject();
        if (value is Component) fields["$tag"] = ((Component)value).tag;
        foreach (FieldInfo field in Fields(type)) fields[field.Name] = ToToken(field.GetValue(value), depth + 1);
        return fields;
    }

    internal static object FromToken(JToken token, Type type)
    {
        if (token.Type == JTokenType.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
        if (type.IsEnum) return Enum.ToObject(type, token.Value<long>());
        if (type.IsPrimitive || type == typeof(string) || type == typeof(decimal)) return token.ToObject(type);
        if (type.IsArray)
        {
            Array array = Array.CreateInstance(type.GetElementType(), ((JArray)token).Count);
            for (int i = 0; i < array.Length; i++) array.SetValue(FromToken(token[i], type.GetElementType()), i);
            return array;
        }
        if (typeof(IList).IsAssignableFrom(type))
        {
            IList list = (IList)Activator.CreateInstance(type);
            foreach (JToken item in token) list.Add(FromToken(item, type.GetGenericArguments()[0]));
            return list;
        }
        object value;
        if (typeof(Component).IsAssignableFrom(type))
        {
            // The holder lies under an inactive root: it only carries the saved values (no Awake, Start or Update
            // runs on it, and searches by tag do not find it) until the game destroys it, or moves it under a live
            // object, where it comes to life as a loaded component does.
            if (holders == null) { holders = new GameObject("Easy Save"); holders.SetActive(false); }
            GameObject holder = new GameObject("Easy Save " + type.Name);
            holder.transform.SetParent(holders.transform, false);
            value = holder.AddComponent(type);
            if (token["$tag"] != null) ((Component)value).tag = (string)token["$tag"];
        }
        else if (type.IsValueType || type.GetConstructor(Declared & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null)
        {
            value = Activator.CreateInstance(type, true);
        }
        else
        {
            value = RuntimeHelpers.GetUninitializedObject(type);
        }
        foreach (FieldInfo field in Fields(type))
        {
            if (token[field.Name] != null) field.SetValue(value, FromToken(token[field.Name], field.FieldType));
        }
        return value;
    }

    // The fields a save holds: every instance field of the game's types (public or private, not [NonSerialized])
    // whose type can be stored; the engine's own base classes add none, a Unity struct gives its x,y,z / r,g,b,a.
    static IEnumerable<FieldInfo> Fields(Type type)
    {
        for (; type != null && (type.IsValueType || type.Assembly != typeof(ES2).Assembly); type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(Declared))
            {
                if (!field.IsDefined(typeof(NonSerializedAttribute), false) && !field.Name.Contains("<") && Storable(field.FieldType)) yield return field;
            }
        }
    }

    // Values, strings, enums, structs, lists and arrays of these, and the game's [Serializable] classes; not
    // engine objects, delegates, dictionaries or other generic types.
    static bool Storable(Type type)
    {
        if (type.IsPrimitive || type.IsEnum || type == typeof(string)) return type != typeof(IntPtr) && type != typeof(UIntPtr);
        if (typeof(UnityEngine.Object).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(type) || type.IsPointer) return false;
        if (type.IsArray) return type.GetArrayRank() == 1 && Storable(type.GetElementType());
        if (type.IsGenericType) return type.GetGenericTypeDefinition() == typeof(List<>) && Storable(type.GetGenericArguments()[0]);
        if (type.IsValueType) return true;
        return !type.IsAbstract && !type.IsInterface && type.IsDefined(typeof(SerializableAttribute), false)
            && type.Assembly != typeof(ES2).Assembly && type.Assembly != typeof(object).Assembly;
    }
}
