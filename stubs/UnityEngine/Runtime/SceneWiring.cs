// What a Unity scene file supplies when a scene loads (not Unity API: scenes are not written here). After the
// host's build action, each script's serialized fields (public or [SerializeField], not static, readonly or
// [NonSerialized]) that are still unset get what the serializer would give them: a string is "", an array or
// List<T> is empty, a [Serializable] class is a new instance, and a GameObject, Transform or Component reference
// is a blank object named after the field, made a child of the script's object. A reference to one of the game's
// own script types points at the one already in the loaded scenes when there is one. A blank Button gets an
// Image and a child "Text", as Unity's default button has. Objects added later (Instantiate, AddComponent) are
// not touched, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    internal static class SceneWiring
    {
        static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;

        internal static void Wire(int sceneHandle)
        {
            Queue<MonoBehaviour> todo = new Queue<MonoBehaviour>();
            foreach (GameObject root in Player.RootsOf(sceneHandle))
                foreach (MonoBehaviour mb in root.GetComponentsInChildren<MonoBehaviour>(true)) todo.Enqueue(mb);
            HashSet<MonoBehaviour> done = new HashSet<MonoBehaviour>();
            while (todo.Count > 0)
            {
                MonoBehaviour mb = todo.Dequeue();
                if (!done.Add(mb) || mb.GetType().Assembly == s_EngineAssembly) continue;
                for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    if (t.Assembly == s_EngineAssembly) break;
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsNotSerialized || f.IsLiteral) continue;
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                        if (f.GetValue(mb) != null) continue;
                        object v;
                        try { v = Supply(f.FieldType, f.Name, mb, sceneHandle, todo, 0); }
                        catch (Exception ex) { Debug.LogException(ex); continue; }
                        if (v != null) f.SetValue(mb, v);
                    }
                }
            }
        }

        static object Supply(Type type, string name, MonoBehaviour owner, int sceneHandle, Queue<MonoBehaviour> todo, int depth)
        {
            if (type == typeof(string)) return "";
            if (type.IsArray) return type.GetArrayRank() == 1 && IsSerializable(type.GetElementType()) ? Array.CreateInstance(type.GetElementType(), 0) : null;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return IsSerializable(type.GetGenericArguments()[0]) ? Activator.CreateInstance(type) : null;
            if (type == typeof(GameObject)) return Blank(name, owner, null);
            if (type == typeof(Transform)) return Blank(name, owner, null).transform;
            if (type == typeof(RectTransform)) return Blank(name, owner, typeof(RectTransform)).transform;
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (type.IsAbstract) return null;
                if (type.Assembly != s_EngineAssembly)
                {
                    Component found = FindInScenes(type, sceneHandle);
                    if ((object)found != null) return found;
                }
                GameObject go = Blank(name, owner, typeof(RectTransform).IsAssignableFrom(type) ? typeof(RectTransform) : null);
                Component c = go.AddComponent(type);
                if (c is Button)
                {
                    go.AddComponent<Image>();
                    GameObject label = new GameObject("Text", typeof(RectTransform));
                    label.transform.SetParent(go.transform, false);
                    label.AddComponent<Text>();
                }
                foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>()) todo.Enqueue(mb);
                return c;
            }
            if (typeof(Object).IsAssignableFrom(type) || depth > 7) return null;
            if (!type.IsClass || type.IsAbstract || !type.IsSerializable || type.IsGenericType || typeof(Delegate).IsAssignableFrom(type) || type.Assembly == typeof(object).Assembly) return null;
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
            object obj = Activator.CreateInstance(type, true);
            // a [Serializable] class's own fields: strings and collections as the serializer leaves them
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || f.IsLiteral || typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    if (f.GetValue(obj) != null) continue;
                    object v = Supply(f.FieldType, f.Name, owner, sceneHandle, todo, depth + 1);
                    if (v != null) f.SetValue(obj, v);
                }
            return obj;
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsArray || t.IsGenericType) return false;
            return t.IsSerializable;
        }

        static GameObject Blank(string name, MonoBehaviour owner, Type transformType)
        {
            GameObject go = transformType == null && !(owner.transform is RectTransform) ? new GameObject(name) : new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(owner.transform, false);
            return go;
        }

        static Component FindInScenes(Type type, int sceneHandle)
        {
            Component best = null;
            foreach (GameObject go in Player.AllGameObjects())
            {
                if (go.transform.root.gameObject.m_Scene != sceneHandle && go.transform.root.gameObject.m_Scene != Player.DontDestroyScene) continue;
                foreach (Component c in go.m_Components)
                {
                    if (c.m_Destroyed || !type.IsInstanceOfType(c)) continue;
                    if (c.GetType() == type) return c;
                    if ((object)best == null) best = c;
                }
            }
            return best;
        }
    }
}
