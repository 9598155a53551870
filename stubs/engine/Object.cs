// Stand-in for Unity's Object (UnityEngine): name, instance id, Unity's "destroyed equals null" comparison and
// implicit bool, Destroy/DestroyImmediate, Instantiate (deep copy, see Clone.cs) and FindObjectsByType over a
// registry of live objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId;
        static readonly List<Object> s_all = new List<Object>();
        static int s_dead;

        [NonSerialized] internal int m_id;
        [NonSerialized] internal bool m_destroyed;
        [NonSerialized] internal bool m_destroying;
        [NonSerialized] string m_name = "";
        [NonSerialized] HideFlags m_hideFlags;

        public Object() => Register(this);

        static void Register(Object o)
        {
            o.m_id = ++s_nextId;
            s_all.Add(o);
        }

        // Every live object in creation order.
        internal static IEnumerable<Object> Live()
        {
            if (s_dead > 256 && s_dead > s_all.Count / 2) { s_all.RemoveAll(o => o.m_destroyed); s_dead = 0; }
            for (int i = 0; i < s_all.Count; i++)
                if (!s_all[i].m_destroyed) yield return s_all[i];
        }

        internal void MarkDestroyed()
        {
            if (m_destroyed) return;
            m_destroyed = true;
            s_dead++;
        }

        internal virtual string GetName() => m_name;
        internal virtual void SetName(string v) => m_name = v ?? "";
        public string name { get => GetName(); set => SetName(value); }
        public HideFlags hideFlags { get => m_hideFlags; set => m_hideFlags = value; }
        public int GetInstanceID() => m_id;

        // A member-wise copy with a new identity; subclasses deep-copy what they own (AfterClone).
        internal Object CloneAsset()
        {
            var c = (Object)MemberwiseClone();
            c.m_destroyed = false;
            c.m_destroying = false;
            Register(c);
            c.AfterClone();
            c.m_name = m_name + "(Clone)";
            return c;
        }
        internal virtual void AfterClone() { }

        public static bool operator ==(Object a, Object b)
        {
            if (a is null) return b is null || b.m_destroyed;
            if (b is null) return a.m_destroyed;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.m_destroyed;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && m_destroyed;
        public override int GetHashCode() => m_id;
        public override string ToString() => m_destroyed ? "null" : $"{name} ({GetType().FullName})";

        // Destroy takes effect at the end of the frame (or after t seconds of game time).
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (obj is null || obj.m_destroyed) return;
            Lifecycle.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) => Lifecycle.DestroyNow(obj);
        /// <summary>
        /// allowDestroyingAssets is ignored here, so an asset is destroyed like any other object;
        /// Unity refuses to destroy an asset without it and reports an error.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => Lifecycle.DestroyNow(obj);
        /// <summary>
        /// Does nothing here; in Unity it keeps the object alive when a new scene is loaded.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T Instantiate<T>(T original) where T : Object => (T)Clone.Instantiate(original, null, false, false, default, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone.Instantiate(original, parent, false, false, default, default);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone.Instantiate(original, parent, worldPositionStays, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone.Instantiate(original, null, false, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone.Instantiate(original, parent, false, true, position, rotation);
        public static Object Instantiate(Object original) => Clone.Instantiate(original, null, false, false, default, default);
        public static Object Instantiate(Object original, Transform parent) => Clone.Instantiate(original, parent, false, false, default, default);
        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays) => Clone.Instantiate(original, parent, worldPositionStays, false, default, default);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone.Instantiate(original, null, false, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Clone.Instantiate(original, parent, false, true, position, rotation);

        // Components and GameObjects count only on active GameObjects unless inactive ones are asked for.
        internal static List<T> FindAll<T>(Type type, bool includeInactive)
        {
            // Unlike Unity's scene queries, which leave out assets and objects marked
            // HideFlags.DontSave, every live instance of the type counts here, meshes included.
            var found = new List<T>();
            foreach (Object o in Live())
            {
                if (!type.IsInstanceOfType(o)) continue;
                if (!includeInactive)
                {
                    if (o is Component c && (c.m_gameObject == null || !c.m_gameObject.activeInHierarchy)) continue;
                    if (o is GameObject g && !g.activeInHierarchy) continue;
                }
                found.Add((T)(object)o);
            }
            return found;
        }
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindAll<T>(typeof(T), false).ToArray();
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object =>
            FindAll<T>(typeof(T), findObjectsInactive == FindObjectsInactive.Include).ToArray();
        public static Object[] FindObjectsByType(Type type, FindObjectsSortMode sortMode) => FindAll<Object>(type, false).ToArray();
        public static T[] FindObjectsOfType<T>() where T : Object => FindAll<T>(typeof(T), false).ToArray();
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => FindAll<T>(typeof(T), includeInactive).ToArray();
        public static T FindObjectOfType<T>() where T : Object => FindFirstObjectByType<T>();
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
        {
            var all = FindAll<T>(typeof(T), includeInactive);
            return all.Count > 0 ? all[0] : null;
        }
        public static T FindFirstObjectByType<T>() where T : Object => FindObjectOfType<T>(false);
        public static T FindAnyObjectByType<T>() where T : Object => FindObjectOfType<T>(false);
    }

    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }

    [Flags]
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
        DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
}
