// Stand-in for UnityEngine.GameObject (Unity engine runtime): components, activation, tags, find.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityStandIn;

namespace UnityEngine
{
    public class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal int m_Scene;
        string m_Tag = "Untagged";

        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            m_Name = name ?? "";
            bool rect = false;
            if (components != null)
                foreach (Type t in components) if (t == typeof(RectTransform)) rect = true;
            Player.RegisterGameObject(this, rect);
            if (components != null)
                foreach (Type t in components)
                    if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any int is kept here, while Unity rejects a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public string tag
        {
            get { return m_Tag; }
            // Any non-empty string is stored here, and null or empty becomes Untagged; Unity
            // throws for a tag that is not defined in its tag settings.
            set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }
        public bool CompareTag(string tag) { return m_Tag == tag; }

        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed) return false;
                for (Transform t = m_Transform; (object)t != null; t = t.m_Parent)
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            Player.ActiveChanged(this, was);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(m_Transform is RectTransform)) Player.UpgradeToRect(this);
                return m_Transform;
            }
            return Player.AddComponent(this, componentType);
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        internal Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        /// <summary>
        /// This is internal in this stub, like GetComponentInChildren(bool) and
        /// GetComponentInParent below, though Unity makes all three public.
        /// </summary>
        internal T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            Collect(this, typeof(T), list);
            return list.ToArray();
        }
        internal Component[] GetComponents(Type type)
        {
            List<Component> list = new List<Component>();
            Collect(this, type, list);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        internal T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        internal Component GetComponentInChildren(Type type, bool includeInactive)
        {
            List<Component> list = new List<Component>();
            CollectChildren(this, type, includeInactive, list, true);
            return list.Count > 0 ? list[0] : null;
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            CollectChildren(this, typeof(T), includeInactive, list, false);
            return list.ToArray();
        }
        internal Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            List<Component> list = new List<Component>();
            CollectChildren(this, type, includeInactive, list, false);
            return list.ToArray();
        }

        internal T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
        internal Component GetComponentInParent(Type type) { return GetComponentInParent(type, false); }
        internal Component GetComponentInParent(Type type, bool includeInactive)
        {
            for (Transform t = m_Transform; (object)t != null; t = t.m_Parent)
            {
                GameObject go = t.m_GameObject;
                if (!includeInactive && !go.activeInHierarchy) continue;
                Component c = go.GetComponent(type);
                if ((object)c != null) return c;
            }
            return null;
        }

        static void Collect<T>(GameObject go, Type type, List<T> into)
        {
            foreach (Component c in go.m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) into.Add((T)(object)c);
        }

        static bool CollectChildren<T>(GameObject go, Type type, bool includeInactive, List<T> into, bool firstOnly)
        {
            if (!includeInactive && !go.activeInHierarchy) return false;
            foreach (Component c in go.m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c))
                {
                    into.Add((T)(object)c);
                    if (firstOnly) return true;
                }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                if (CollectChildren(child.m_GameObject, type, includeInactive, into, firstOnly) && firstOnly) return true;
            return false;
        }

        // ---- find ----
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        /// <summary>
        /// An undefined tag just finds nothing here, giving null, or an empty array in
        /// FindGameObjectsWithTag; Unity throws for such a tag.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in Player.AllGameObjects())
                if (go.activeInHierarchy && go.m_Tag == tag) return go;
            return null;
        }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in Player.AllGameObjects())
                if (go.activeInHierarchy && go.m_Tag == tag) list.Add(go);
            return list.ToArray();
        }
    }
}
