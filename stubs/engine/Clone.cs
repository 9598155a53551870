// Stand-in for Unity's Instantiate (UnityEngine): a deep copy of a GameObject hierarchy as Unity's serializer
// makes it. New GameObjects and components; the serialized fields (public non-static non-readonly fields without
// [NonSerialized], private ones with [SerializeField]) are copied up the class chain; references to objects of
// the copied hierarchy point at the copies, other UnityEngine.Objects are kept; [Serializable] classes, arrays
// and List<T> are copied deeply; other fields keep their constructor values. The engine stand-ins' own
// components copy all their (non-[NonSerialized]) fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Clone
    {
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        internal static Object Instantiate(Object original, Transform parent, bool worldStays, bool hasPose, Vector3 pos, Quaternion rot)
        {
            if (original is null || original.m_destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(original is GameObject) && !(original is Component))
                return original.CloneAsset();

            GameObject src = original as GameObject ?? ((Component)original).m_gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy;
            Lifecycle.s_suspend++;
            try
            {
                copy = CopyTree(src, null, map);
                foreach (var pair in map)
                    if (pair.Key is Component from && !(pair.Key.GetType() == typeof(Transform)))
                        CopyFields(from, pair.Value, from.GetType(), map, 0);
                copy.name = src.name + "(Clone)";
                Transform t = copy.m_transform;
                if (hasPose)
                {
                    if (parent != null) t.SetParentRaw(parent);
                    t.position = pos;
                    t.rotation = rot;
                }
                else if (parent != null)
                {
                    if (worldStays)
                    {
                        Vector3 p = src.m_transform.position;
                        Quaternion r = src.m_transform.rotation;
                        t.SetParentRaw(parent);
                        t.position = p;
                        t.rotation = r;
                    }
                    else t.SetParentRaw(parent);
                }
                else
                {
                    t.m_localPosition = src.m_transform.position;
                    t.m_localRotation = src.m_transform.rotation;
                }
            }
            finally { Lifecycle.s_suspend--; }
            Lifecycle.RefreshTree(copy);
            return original is GameObject ? copy : map[original];
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src.m_transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go.layer = src.layer;
            go.tag = src.tag;
            go.hideFlags = src.hideFlags;
            go.m_activeSelf = src.m_activeSelf;
            Transform t = go.m_transform, st = src.m_transform;
            t.m_localPosition = st.m_localPosition;
            t.m_localRotation = st.m_localRotation;
            t.m_localScale = st.m_localScale;
            if (parent != null) t.SetParentRaw(parent);
            map[src] = go;
            map[st] = t;
            foreach (Component c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), nonPublic: true);
                cc.hideFlags = c.hideFlags;
                go.Attach(cc);
                map[c] = cc;
            }
            foreach (Transform child in st.m_children)
                CopyTree(child.m_gameObject, t, map);
            return go;
        }

        static bool IsEngineType(Type t) =>
            t.Assembly == typeof(Object).Assembly && t.Namespace != null && t.Namespace.StartsWith("UnityEngine", StringComparison.Ordinal);

        // The fields Unity would serialize, from the type up to (not including) Component / Object.
        static FieldInfo[] SerializedFields(Type type)
        {
            if (s_fields.TryGetValue(type, out FieldInfo[] fs)) return fs;
            var list = new List<FieldInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(Transform) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(flags))
                {
                    if (f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (IsEngineType(t)) { list.Add(f); continue; }
                    if (f.IsInitOnly) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    if (IsSerializable(f.FieldType)) list.Add(f);
                }
            fs = list.ToArray();
            s_fields[type] = fs;
            return fs;
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && !IsList(t.GetElementType()) && IsSerializable(t.GetElementType());
            if (IsList(t)) { Type e = t.GetGenericArguments()[0]; return !e.IsArray && !IsList(e) && IsSerializable(e); }
            if (t.IsInterface || t.IsAbstract || t.IsPointer || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System", StringComparison.Ordinal)) return false;
            if (IsEngineType(t) && t.IsValueType) return true;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(type))
                f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object m) ? m : o;
                case string _: return v;
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum) return v;
            if (depth > 10) return null;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (IsList(t))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v) nl.Add(CopyValue(e, map, depth + 1));
                return nl;
            }
            if (t.IsValueType)
            {
                if (IsEngineType(t)) return v;
                object box = RuntimeHelpers.GetUninitializedObject(t);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    f.SetValue(box, f.GetValue(v));      // unserialized struct fields keep their values
                CopyFields(v, box, t, map, depth + 1);
                return box;
            }
            if (!IsSerializable(t)) return v;
            object n;
            try { n = Activator.CreateInstance(t, nonPublic: true); }
            catch (MissingMethodException) { n = RuntimeHelpers.GetUninitializedObject(t); }
            CopyFields(v, n, t, map, depth + 1);
            return n;
        }
    }
}
