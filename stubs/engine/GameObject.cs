// Stand-in for Unity's GameObject (UnityEngine): a named node with a Transform (a RectTransform when one is asked
// for), components, layer, tag and active state; AddComponent and activation run the component lifecycle.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_components = new List<Component>();
        [NonSerialized] internal Transform m_transform;
        [NonSerialized] internal bool m_activeSelf = true;
        [NonSerialized] string m_tag = "Untagged";
        [NonSerialized] int m_layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = Array.Exists(components ?? Type.EmptyTypes, t => typeof(RectTransform).IsAssignableFrom(t));
            m_transform = rect ? new RectTransform() : new Transform();
            Attach(m_transform);
            foreach (Type t in components ?? Type.EmptyTypes)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        internal void Attach(Component c)
        {
            c.m_gameObject = this;
            m_components.Add(c);
            if (c is MonoBehaviour mb) Lifecycle.Track(mb);
        }

        public Transform transform => m_transform;
        public GameObject gameObject => this;
        public int layer
        {
            get => m_layer;
            set { if (value < 0 || value > 31) Debug.LogError("A game object can only be in one layer. The layer needs to be in the range [0...31]"); else m_layer = value; }
        }
        /// <summary>
        /// Any string is taken as a tag and null or empty becomes "Untagged", whereas Unity rejects
        /// a tag that is not defined in the Tag Manager with an error.
        /// </summary>
        public string tag { get => m_tag; set => m_tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        /// <summary>
        /// A tag that is not defined just gives false here, whereas Unity also logs an error for
        /// it.
        /// </summary>
        public bool CompareTag(string t) => m_tag == t;

        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_transform; t != null; t = t.m_parent)
                    if (!t.m_gameObject.m_activeSelf) return false;
                return !m_destroyed;
            }
        }
        public void SetActive(bool value)
        {
            if (m_activeSelf == value || m_destroyed) return;
            m_activeSelf = value;
            Lifecycle.RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (m_destroyed) return null;
            if (typeof(Transform).IsAssignableFrom(type))
            {
                Debug.LogWarning($"Can't add component '{type.Name}' to {name} because such a component is already added to the game object!");
                return null;
            }
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError($"AddComponent asking for invalid type '{type.Name}'");
                return null;
            }
            // RequireComponent and DisallowMultipleComponent attributes are not looked at here,
            // whereas Unity adds the required components first and refuses a second copy of a
            // disallowed one.
            var c = (Component)Activator.CreateInstance(type, nonPublic: true);
            Attach(c);
            Lifecycle.Refresh(c);
            return c;
        }

        // component queries (destroyed components no longer count)
        internal Component Find(Type t)
        {
            foreach (Component c in m_components)
                if (!c.m_destroyed && t.IsInstanceOfType(c)) return c;
            return null;
        }
        internal void FindAll<T>(Type t, List<T> into)
        {
            foreach (Component c in m_components)
                if (!c.m_destroyed && t.IsInstanceOfType(c)) into.Add((T)(object)c);
        }
        internal Component FindInChildren(Type t, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return null;
            Component c = Find(t);
            if (c != null) return c;
            foreach (Transform child in m_transform.m_children)
            {
                c = child.m_gameObject.FindInChildren(t, includeInactive);
                if (c != null) return c;
            }
            return null;
        }
        internal void FindAllInChildren<T>(Type t, bool includeInactive, List<T> into)
        {
            if (!includeInactive && !activeInHierarchy) return;
            FindAll(t, into);
            foreach (Transform child in m_transform.m_children)
                child.m_gameObject.FindAllInChildren(t, includeInactive, into);
        }
        internal Component FindInParent(Type t, bool includeInactive)
        {
            for (Transform p = m_transform; p != null; p = p.m_parent)
            {
                if (!includeInactive && !p.m_gameObject.activeInHierarchy) continue;
                Component c = p.m_gameObject.Find(t);
                if (c != null) return c;
            }
            return null;
        }
        internal void FindAllInParent<T>(Type t, bool includeInactive, List<T> into)
        {
            for (Transform p = m_transform; p != null; p = p.m_parent)
                if (includeInactive || p.m_gameObject.activeInHierarchy) p.m_gameObject.FindAll(t, into);
        }

        public T GetComponent<T>() => (T)(object)Find(typeof(T));
        public Component GetComponent(Type type) => Find(type);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() { var l = new List<T>(); FindAll(typeof(T), l); return l.ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); FindAll(typeof(T), results); }
        public Component[] GetComponents(Type type) { var l = new List<Component>(); FindAll(type, l); return l.ToArray(); }
        public T GetComponentInChildren<T>() => (T)(object)FindInChildren(typeof(T), false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)FindInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => FindInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); FindAllInChildren(typeof(T), includeInactive, l); return l.ToArray(); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); FindAllInChildren(typeof(T), includeInactive, results); }
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { var l = new List<Component>(); FindAllInChildren(type, includeInactive, l); return l.ToArray(); }
        public T GetComponentInParent<T>() => (T)(object)FindInParent(typeof(T), false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)FindInParent(typeof(T), includeInactive);
        public Component GetComponentInParent(Type type, bool includeInactive = false) => FindInParent(type, includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { var l = new List<T>(); FindAllInParent(typeof(T), includeInactive, l); return l.ToArray(); }

        // The first active GameObject with that name (a path "a/b" is looked up below a root named "a").
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            int slash = name.IndexOf('/');
            foreach (Object o in Live())
            {
                if (!(o is GameObject g) || !g.activeInHierarchy) continue;
                if (slash < 0) { if (g.name == name) return g; continue; }
                if (g.m_transform.m_parent == null && g.name == name.Substring(0, slash))
                {
                    Transform t = g.m_transform.Find(name.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
            }
            return null;
        }
    }
}
