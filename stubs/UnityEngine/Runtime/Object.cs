// Stand-in for UnityEngine.Object (Unity engine runtime): names, null-on-destroy, Instantiate, Destroy, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityStandIn;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId;
        internal int m_InstanceId = System.Threading.Interlocked.Increment(ref s_NextId);
        internal bool m_Destroyed;
        internal string m_Name = "";

        public string name
        {
            get { return GetName(); }
            set { SetName(value ?? ""); }
        }

        internal virtual string GetName() { return m_Name; }
        internal virtual void SetName(string value) { m_Name = value; }

        public int GetInstanceID() { return m_InstanceId; }

        // A member-wise copy with its own id (Instantiate of assets that are no GameObject or script).
        internal Object CloneRaw()
        {
            // MemberwiseClone is shallow, so arrays, lists and other referenced objects stay
            // shared with the original, while Unity's Instantiate of such an asset copies its
            // serialized data.
            Object o = (Object)MemberwiseClone();
            o.m_InstanceId = System.Threading.Interlocked.Increment(ref s_NextId);
            o.m_Destroyed = false;
            return o;
        }

        public override int GetHashCode() { return m_InstanceId; }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (other != null && o == null) return false;
            return CompareObjects(this, o);
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        static bool IsAlive(Object o) { return !ReferenceEquals(o, null) && !o.m_Destroyed; }

        static bool CompareObjects(Object a, Object b)
        {
            bool aNull = !IsAlive(a), bNull = !IsAlive(b);
            if (aNull && bNull) return true;
            if (aNull || bNull) return false;
            return ReferenceEquals(a, b);
        }

        public static implicit operator bool(Object exists) { return IsAlive(exists); }
        public static bool operator ==(Object x, Object y) { return CompareObjects(x, y); }
        public static bool operator !=(Object x, Object y) { return !CompareObjects(x, y); }

        // ---- destroy ----
        public static void Destroy(Object obj)
        {
            if (!IsAlive(obj)) return;
            Player.QueueDestroy(obj, 0f);
        }
        public static void DestroyImmediate(Object obj)
        {
            if (!IsAlive(obj)) return;
            Player.DestroyNow(obj);
        }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if ((object)go == null && target is Component) go = ((Component)target).gameObject;
            if (!IsAlive(go)) return;
            go.transform.root.gameObject.m_Scene = Player.DontDestroyScene;
        }

        // ---- instantiate ----
        public static Object Instantiate(Object original) { return Player.Clone(original, null, false, null, null); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Player.Clone(original, null, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Player.Clone(original, parent, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Player.Clone(original, parent, worldPositionStays, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Player.Clone(original, null, false, position, rotation); }

        // ---- find ----
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (Object o in Player.EnumerateLoadedObjects(typeof(T), false)) return (T)o;
            return null;
        }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> list = new List<T>();
            foreach (Object o in Player.EnumerateLoadedObjects(typeof(T), false)) list.Add((T)o);
            return list.ToArray();
        }
    }
}
