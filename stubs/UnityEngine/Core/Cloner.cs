// Stand-in for the Unity engine's Instantiate: clones a GameObject tree with its components, copying serialized
// fields and remapping references into the cloned tree.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Fields of a [Serializable] value class are copied here without Unity's filter: see 104.
    /// </summary>
    internal static class Cloner
    {
        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent, bool worldPositionStays)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return CloneAsset(original);
            var map = new Dictionary<Object, Object>();
            GameObject copy = null;
            Engine.Build(() =>
            {
                copy = CopyTree(source, map, false);
                copy.name = source.name + "(Clone)";
                if (parent != null) copy.transform.SetParent(parent, worldPositionStays);
                if (position.HasValue) copy.transform.position = position.Value;
                if (rotation.HasValue) copy.transform.rotation = rotation.Value;
                foreach (var pair in map) if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
                foreach (var pair in map) if (pair.Value is Component c) Engine.Added(c);
            });
            return original is GameObject ? copy : map[original];
        }

        // Builds the object tree (inactive flags, tags, layers, transforms) and empty components; fields come after.
        internal static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map, bool prefab)
        {
            var copy = new GameObject(source.name, prefab, source.transform is RectTransform);
            map[source] = copy;
            copy.tag = source.tag; copy.layer = source.layer; copy.activeSelfFlag = source.activeSelfFlag;
            Transform t = source.transform, ct = copy.transform;
            map[t] = ct;
            ct.localPosition = t.localPosition; ct.localRotation = t.localRotation; ct.localScale = t.localScale;
            if (t is RectTransform rt) CopyFields(rt, ct, map);
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.gameObject = copy;
                if (c is Behaviour b) ((Behaviour)nc).enabledFlag = b.enabledFlag;
                copy.components.Add(nc);
                map[c] = nc;
            }
            foreach (Transform child in t.children)
                if (!child.gameObject.destroyed) CopyTree(child.gameObject, map, prefab).transform.SetParent(ct, false);
            return copy;
        }

        static bool Serialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized || f.IsLiteral) return false;
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            Type d = f.DeclaringType;
            if (d == typeof(Object) || d == typeof(Component) || d == typeof(Behaviour) || d == typeof(MonoBehaviour) || d == typeof(Transform)) return false;
            if (d.Assembly == typeof(Object).Assembly) return true;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
                if (Serialized(f)) f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        internal static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            // A null field value stays null in the clone here, while Unity's serializer turns a
            // null array, List or serializable-class field into an empty or new one.
            if (v == null) return null;
            if (v is Object o) { Object m; return map != null && map.TryGetValue(o, out m) ? m : o; }
            Type type = v.GetType();
            if (type.IsValueType || v is string) return v;
            if (v is Array a)
            {
                Array na = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
                return na;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(type);
                foreach (object e in (IList)v) nl.Add(CopyValue(e, map));
                return nl;
            }
            // The copy keeps the value's runtime type here, while Unity, without
            // SerializeReference, rebuilds it as the field's declared type. A public Dictionary
            // field passes this test and is copied, though Unity doesn't serialize dictionaries.
            if (type.IsSerializable || type.IsDefined(typeof(SerializableAttribute), false))
            {
                object n = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
                // Inside a [Serializable] class every instance field is copied here, private and
                // readonly ones included, while Unity copies only its public or [SerializeField]
                // fields.
                foreach (FieldInfo f in Fields(type))
                    if (!f.IsStatic && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(n, CopyValue(f.GetValue(v), map));
                return n;
            }
            return v;
        }

        static Object CloneAsset(Object original)
        {
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, null);
            copy.name = original.name + "(Clone)";
            return copy;
        }
    }
}
