// The Unity player's loop (not Unity API: Unity has no public driver). Keeps the objects, scenes, script
// lifecycle, coroutines, Destroy and time, and runs frames as the Unity player does.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    public static class Player
    {
        // ================= scenes =================
        sealed class SceneEntry
        {
            public int BuildIndex;
            public string Name;
            public Action Build;
        }

        internal sealed class SceneInfo
        {
            public int Handle;
            public int BuildIndex;
            public string Name;
            public bool IsLoaded;
        }

        sealed class PendingLoad
        {
            public SceneEntry Entry;
            public LoadSceneMode Mode;
            public AsyncOperation Operation;
        }

        static readonly List<SceneEntry> s_SceneTable = new List<SceneEntry>();
        static readonly Dictionary<int, SceneInfo> s_SceneInfos = new Dictionary<int, SceneInfo>();
        static readonly List<int> s_LoadedScenes = new List<int>();
        static readonly List<PendingLoad> s_PendingLoads = new List<PendingLoad>();
        static int s_NextSceneHandle;
        static int s_ActiveScene;
        internal const int DontDestroyScene = 1;

        /// <summary>Called at the start of each frame, after time and input advanced, before scene loads and scripts.</summary>
        public static event Action FrameStarting;

        /// <summary>The host's scene table: buildIndex and name as the code loads them; build creates the root objects.</summary>
        public static void RegisterScene(int buildIndex, string name, Action build)
        {
            s_SceneTable.RemoveAll(e => e.BuildIndex == buildIndex);
            s_SceneTable.Add(new SceneEntry { BuildIndex = buildIndex, Name = name, Build = build });
            s_SceneTable.Sort((a, b) => a.BuildIndex.CompareTo(b.BuildIndex));
        }

        /// <summary>A prefab under a Resources path (prefabs, like scenes, are not written as files): the host supplies
        /// it while building the scene that holds it, and Resources.Load answers it (or its component of the type asked).</summary>
        public static void RegisterResource(string path, Object prefab)
        {
            Resources.s_Prefabs[path] = prefab;
        }

        static SceneEntry FindEntry(int buildIndex)
        {
            foreach (SceneEntry e in s_SceneTable) if (e.BuildIndex == buildIndex) return e;
            return null;
        }

        static SceneEntry FindEntry(string name)
        {
            foreach (SceneEntry e in s_SceneTable)
                if (e.Name == name) return e;
            string shortName = ShortName(name);
            foreach (SceneEntry e in s_SceneTable)
                if (ShortName(e.Name) == shortName) return e;
            return null;
        }

        static string ShortName(string path)
        {
            if (path == null) return "";
            string s = path.Replace('\\', '/');
            int slash = s.LastIndexOf('/');
            if (slash >= 0) s = s.Substring(slash + 1);
            if (s.EndsWith(".unity", StringComparison.OrdinalIgnoreCase)) s = s.Substring(0, s.Length - 6);
            return s;
        }

        /// <summary>Queues a scene load by build index; it happens at the start of the next frame.</summary>
        internal static AsyncOperation LoadScene(int buildIndex, LoadSceneMode mode)
        {
            SceneEntry e = FindEntry(buildIndex);
            if (e == null)
            {
                Debug.LogError("Scene with build index: " + buildIndex + " couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            return QueueLoad(e, mode);
        }

        /// <summary>Queues a scene load by name or path; it happens at the start of the next frame.</summary>
        public static AsyncOperation LoadScene(string sceneName, LoadSceneMode mode)
        {
            SceneEntry e = FindEntry(sceneName);
            if (e == null)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            return QueueLoad(e, mode);
        }

        static AsyncOperation QueueLoad(SceneEntry e, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation();
            s_PendingLoads.Add(new PendingLoad { Entry = e, Mode = mode, Operation = op });
            return op;
        }

        /// <summary>
        /// Every queued load, an async one too, is built and finished here before this frame's
        /// scripts run; in Unity an async load can stay unfinished over several frames.
        /// </summary>
        static void ProcessPendingLoads()
        {
            while (s_PendingLoads.Count > 0)
            {
                PendingLoad p = s_PendingLoads[0];
                s_PendingLoads.RemoveAt(0);
                DoLoad(p);
            }
        }

        static void DoLoad(PendingLoad p)
        {
            if (p.Mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in s_Objects.ToArray())
                    if (!go.m_Destroyed && (object)go.m_Transform.m_Parent == null && go.m_Scene != DontDestroyScene)
                        DestroyNow(go);
                foreach (int h in s_LoadedScenes)
                    if (h != DontDestroyScene) s_SceneInfos[h].IsLoaded = false;
                s_LoadedScenes.RemoveAll(h => h != DontDestroyScene);
            }
            SceneInfo info = NewScene(p.Entry.BuildIndex, p.Entry.Name);
            if (p.Mode == LoadSceneMode.Single) s_ActiveScene = info.Handle;
            int savedTarget = s_NewObjectScene;
            s_NewObjectScene = info.Handle;
            s_DeferDepth++;
            try
            {
                try { p.Entry.Build(); }
                catch (Exception ex) { Debug.LogException(ex); }
                SceneWiring.Wire(info.Handle);
            }
            finally
            {
                s_DeferDepth--;
                s_NewObjectScene = savedTarget == 0 || p.Mode == LoadSceneMode.Single ? s_ActiveScene : savedTarget;
            }
            if (s_DeferDepth == 0)
                foreach (GameObject go in RootsOf(info.Handle)) ActivateHierarchy(go);
            p.Operation.Finish();
        }

        static SceneInfo NewScene(int buildIndex, string name)
        {
            SceneInfo info = new SceneInfo
            {
                Handle = ++s_NextSceneHandle,
                BuildIndex = buildIndex,
                Name = ShortName(name),
                IsLoaded = true
            };
            s_SceneInfos[info.Handle] = info;
            s_LoadedScenes.Add(info.Handle);
            return info;
        }

        internal static SceneInfo GetSceneInfo(int handle)
        {
            SceneInfo info;
            return s_SceneInfos.TryGetValue(handle, out info) ? info : null;
        }

        internal static int ActiveSceneHandle { get { return s_ActiveScene; } }
        internal static int LoadedSceneAt(int index)
        {
            int i = 0;
            foreach (int h in s_LoadedScenes)
            {
                if (h == DontDestroyScene) continue;
                if (i++ == index) return h;
            }
            throw new ArgumentException("Invalid scene index " + index);
        }

        internal static List<GameObject> RootsOf(int handle)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in s_Objects)
                if (!go.m_Destroyed && (object)go.m_Transform.m_Parent == null && go.m_Scene == handle) list.Add(go);
            return list;
        }

        internal static int RootIndex(GameObject go) { return RootsOf(go.m_Scene).IndexOf(go); }

        internal static void SetRootIndex(GameObject go, int index)
        {
            List<GameObject> roots = RootsOf(go.m_Scene);
            roots.Remove(go);
            index = Math.Max(0, Math.Min(index, roots.Count));
            int at = index < roots.Count ? s_Objects.IndexOf(roots[index]) : -1;
            s_Objects.Remove(go);
            if (at < 0) s_Objects.Add(go);
            else s_Objects.Insert(s_Objects.IndexOf(roots[index]), go);
        }

        // ================= objects =================
        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<ScriptableObject> s_ScriptableObjects = new List<ScriptableObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static int s_NewObjectScene;
        static int s_DeferDepth;

        /// <summary>Every live GameObject of the loaded scenes (active or not), in creation order.</summary>
        internal static IEnumerable<GameObject> AllGameObjects()
        {
            foreach (GameObject go in s_Objects.ToArray())
                if (!go.m_Destroyed) yield return go;
        }

        /// <summary>Every live GameObject that is active in the hierarchy, in creation order.</summary>
        public static IEnumerable<GameObject> ActiveGameObjects()
        {
            foreach (GameObject go in s_Objects.ToArray())
                if (!go.m_Destroyed && go.activeInHierarchy) yield return go;
        }

        internal static IEnumerable<Object> EnumerateLoadedObjects(Type type, bool includeInactive)
        {
            bool wantGo = type.IsAssignableFrom(typeof(GameObject));
            foreach (GameObject go in s_Objects.ToArray())
            {
                if (go.m_Destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                if (wantGo) yield return go;
                foreach (Component c in go.m_Components.ToArray())
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            }
            foreach (ScriptableObject so in s_ScriptableObjects.ToArray())
                if (!so.m_Destroyed && type.IsInstanceOfType(so)) yield return so;
        }

        internal static void RegisterGameObject(GameObject go, bool rect)
        {
            Transform t = rect ? new RectTransform() : new Transform();
            t.m_GameObject = go;
            go.m_Transform = t;
            go.m_Components.Add(t);
            if (s_NewObjectScene == 0) s_NewObjectScene = s_ActiveScene = NewScene(-1, "Untitled").Handle;
            go.m_Scene = s_NewObjectScene;
            s_Objects.Add(go);
            t.m_Awoken = true;
        }

        internal static void RegisterScriptableObject(ScriptableObject so)
        {
            s_ScriptableObjects.Add(so);
            Messages m = MessagesOf(so.GetType());
            Call(so, m.Awake, null);
            Call(so, m.OnEnable, null);
        }

        internal static void UpgradeToRect(GameObject go)
        {
            Transform old = go.m_Transform;
            RectTransform r = new RectTransform();
            r.m_GameObject = go;
            r.m_Awoken = true;
            r.CopyFrom(old);
            r.m_Parent = old.m_Parent;
            if ((object)old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = r;
            r.m_Children.AddRange(old.m_Children);
            foreach (Transform c in r.m_Children) c.m_Parent = r;
            go.m_Components[go.m_Components.IndexOf(old)] = r;
            go.m_Transform = r;
            old.m_Destroyed = true;
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (go.m_Destroyed) return null;
            if (type == null || type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError("AddComponent asking for invalid type " + (type == null ? "null" : type.FullName));
                return null;
            }
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && (object)go.GetComponent(type) != null)
            {
                Debug.LogWarning("Can't add component '" + type.Name + "' to " + go.name + " because such a component is already added to the game object!");
                return null;
            }
            // Only the first type of each RequireComponent is added here; Unity's RequireComponent
            // can name up to three types and adds each one that is missing.
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (rc.m_Type0 != null && (object)go.GetComponent(rc.m_Type0) == null) go.AddComponent(rc.m_Type0);
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); return null; }
            c.m_GameObject = go;
            go.m_Components.Add(c);
            if (s_DeferDepth == 0 && go.activeInHierarchy) Awaken(c);
            return c;
        }

        // ---- activation ----
        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (wasActive && !now) DeactivateHierarchy(go);
            else if (!wasActive && now && s_DeferDepth == 0) ActivateHierarchy(go);
        }

        internal static void HierarchyChanged(GameObject go, bool wasActive) { ActiveChanged(go, wasActive); }

        static void ActivateHierarchy(GameObject go)
        {
            if (go.m_Destroyed || !go.activeInHierarchy) return;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                Awaken(c);
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray()) ActivateHierarchy(child.m_GameObject);
        }

        static void Awaken(Component c)
        {
            if (c.m_Destroyed) return;
            GameObject go = c.m_GameObject;
            MonoBehaviour mb = c as MonoBehaviour;
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                if ((object)mb != null)
                {
                    s_Behaviours.Add(mb);
                    Call(mb, MessagesOf(mb).Awake, null);
                }
            }
            Behaviour b = c as Behaviour;
            if ((object)b != null && b.m_Enabled && !b.m_OnEnableCalled && !b.m_Destroyed && go.activeInHierarchy)
            {
                b.m_OnEnableCalled = true;
                if ((object)mb != null)
                {
                    Call(mb, MessagesOf(mb).OnEnable, null);
                    if (!mb.m_Started && !mb.m_StartQueued)
                    {
                        mb.m_StartQueued = true;
                        s_StartQueue.Add(mb);
                    }
                }
            }
        }

        static void DeactivateHierarchy(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                Behaviour b = c as Behaviour;
                if ((object)b == null) continue;
                if (b.m_OnEnableCalled)
                {
                    b.m_OnEnableCalled = false;
                    if (b is MonoBehaviour) Call((MonoBehaviour)b, MessagesOf((MonoBehaviour)b).OnDisable, null);
                }
                if (b is MonoBehaviour) StopCoroutines((MonoBehaviour)b, co => true);
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                if (child.m_GameObject.m_ActiveSelf) DeactivateHierarchy(child.m_GameObject);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.m_Destroyed || (object)b.m_GameObject == null) return;
            if (b.m_Enabled)
            {
                if (s_DeferDepth == 0 && b.m_GameObject.activeInHierarchy) Awaken(b);
            }
            else if (b.m_OnEnableCalled)
            {
                b.m_OnEnableCalled = false;
                if (b is MonoBehaviour) Call((MonoBehaviour)b, MessagesOf((MonoBehaviour)b).OnDisable, null);
            }
        }

        // ---- destroy ----
        sealed class DestroyEntry
        {
            public Object Target;
            public float Time;
        }
        static readonly List<DestroyEntry> s_DestroyQueue = new List<DestroyEntry>();

        internal static void QueueDestroy(Object obj, float t)
        {
            s_DestroyQueue.Add(new DestroyEntry { Target = obj, Time = UnityEngine.Time.s_Time + Math.Max(0f, t) });
        }

        static void ProcessDestroyQueue()
        {
            if (s_DestroyQueue.Count == 0) return;
            foreach (DestroyEntry e in s_DestroyQueue.ToArray())
            {
                if (e.Time > UnityEngine.Time.s_Time) continue;
                s_DestroyQueue.Remove(e);
                DestroyNow(e.Target);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.m_Destroyed) return;
            GameObject go = obj as GameObject;
            if ((object)go != null)
            {
                if (go.activeInHierarchy) DeactivateHierarchy(go);
                DestroyTree(go);
                Transform p = go.m_Transform.m_Parent;
                if ((object)p != null) p.m_Children.Remove(go.m_Transform);
                return;
            }
            Component c = obj as Component;
            if ((object)c != null)
            {
                if (c is Transform)
                {
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    return;
                }
                DestroyComponent(c);
                c.m_GameObject.m_Components.Remove(c);
                return;
            }
            ScriptableObject so = obj as ScriptableObject;
            if ((object)so != null)
            {
                Messages m = MessagesOf(so.GetType());
                Call(so, m.OnDisable, null);
                Call(so, m.OnDestroy, null);
                s_ScriptableObjects.Remove(so);
            }
            obj.m_Destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray()) DestroyComponent(c);
            foreach (Transform child in go.m_Transform.m_Children.ToArray()) DestroyTree(child.m_GameObject);
            go.m_Destroyed = true;
            s_Objects.Remove(go);
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed) return;
            Behaviour b = c as Behaviour;
            if ((object)b != null && b.m_OnEnableCalled)
            {
                b.m_OnEnableCalled = false;
                if (b is MonoBehaviour) Call((MonoBehaviour)b, MessagesOf((MonoBehaviour)b).OnDisable, null);
            }
            MonoBehaviour mb = c as MonoBehaviour;
            if ((object)mb != null)
            {
                StopCoroutines(mb, co => true);
                if (mb.m_Awoken) Call(mb, MessagesOf(mb).OnDestroy, null);
            }
            c.m_Destroyed = true;
        }

        // ---- instantiate ----
        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null) || original.m_Destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject;
            if ((object)srcGo == null && original is Component) srcGo = ((Component)original).m_GameObject;
            if ((object)srcGo == null)
            {
                Object copy = original is ScriptableObject ? CloneScriptable((ScriptableObject)original) : original.CloneRaw();
                copy.m_Name = original.m_Name + "(Clone)";
                return copy;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            Vector3 srcPos = srcGo.m_Transform.position;
            Quaternion srcRot = srcGo.m_Transform.rotation;
            s_DeferDepth++;
            GameObject root;
            try
            {
                root = CloneTree(srcGo, map);
                root.m_Name = srcGo.m_Name + "(Clone)";
                foreach (KeyValuePair<object, object> kv in map)
                    if (kv.Value is Component && !(kv.Value is Transform)) CopyFields((Component)kv.Key, (Component)kv.Value, map);
                if ((object)parent != null)
                {
                    root.m_Transform.SetParent(parent, false);
                    if (position.HasValue)
                    {
                        root.m_Transform.position = position.Value;
                        root.m_Transform.rotation = rotation.Value;
                    }
                    else if (worldStays)
                    {
                        root.m_Transform.position = srcPos;
                        root.m_Transform.rotation = srcRot;
                    }
                }
                else
                {
                    root.m_Transform.position = position.HasValue ? position.Value : srcPos;
                    root.m_Transform.rotation = rotation.HasValue ? rotation.Value : srcRot;
                }
            }
            finally
            {
                s_DeferDepth--;
            }
            if (s_DeferDepth == 0) ActivateHierarchy(root);
            object result;
            return map.TryGetValue(original, out result) ? (Object)result : root;
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(src.m_Name, src.m_Transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go.layer = src.layer;
            go.tag = src.tag;
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.m_Transform.CopyFrom(src.m_Transform);
            map[src] = go;
            map[src.m_Transform] = go.m_Transform;
            foreach (Component c in src.m_Components)
            {
                if (c.m_Destroyed || c is Transform) continue;
                Component copy;
                try { copy = (Component)Activator.CreateInstance(c.GetType(), true); }
                catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); continue; }
                copy.m_GameObject = go;
                Behaviour b = copy as Behaviour;
                if ((object)b != null) b.m_Enabled = ((Behaviour)c).m_Enabled;
                go.m_Components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.m_Transform.m_Children)
            {
                if (child.m_Destroyed) continue;
                GameObject cc = CloneTree(child.m_GameObject, map);
                cc.m_Transform.m_Parent = go.m_Transform;
                go.m_Transform.m_Children.Add(cc.m_Transform);
            }
            return go;
        }

        static ScriptableObject CloneScriptable(ScriptableObject src)
        {
            ScriptableObject copy = (ScriptableObject)Activator.CreateInstance(src.GetType(), true);
            CopyFields(src, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
            RegisterScriptableObject(copy);
            return copy;
        }

        static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;

        // Copies what Unity would serialize: for the game's types the public and [SerializeField] fields
        // (deep for lists, arrays and [Serializable] classes), for the engine's own types every field.
        // References into the cloned hierarchy are pointed at the clones; UnityEvents start without runtime listeners.
        static void CopyFields(Object src, Object dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            {
                bool engine = t.Assembly == s_EngineAssembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly && !engine) continue;
                    if (!engine && !IsSerializedField(f)) continue;
                    object v = f.GetValue(src);
                    f.SetValue(dst, CopyValue(v, map, engine, 0));
                }
            }
        }

        static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsNotSerialized) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
            return IsSerializableType(f.FieldType);
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Nested containers such as int[][], int[,] or List<List<int>> pass this check, so
            // clones copy them, while Unity's serializer skips such fields and a Unity clone
            // leaves them at their initial value.
            if (t.IsArray) return IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract && !t.IsSealed) return false;
            if (t.Assembly == s_EngineAssembly) return true;
            return t.IsSerializable && !t.IsGenericType;
        }

        static object CopyValue(object v, Dictionary<object, object> map, bool engine, int depth)
        {
            // A null field stays null in the copy; Unity's serializer turns a null field of a
            // [Serializable] class, array or List into a new or empty instance, so a Unity clone
            // never holds null there.
            if (v == null || v is string || v is Delegate) return v;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum) return v;
            object mapped;
            if (v is Object) return map.TryGetValue(v, out mapped) ? mapped : v;
            // The copy is a new UnityEvent that keeps nothing of the original; Unity's Instantiate
            // keeps the listeners set in the Inspector and drops only those added at runtime.
            if (IsUnityEvent(t))
            {
                try { return Activator.CreateInstance(t, true); }
                catch (Exception) { return v; }
            }
            // Values nested deeper than 16 levels are shared with the original instead of copied;
            // Unity's serializer stops at 10 levels of nested [Serializable] classes and warns.
            if (depth > 16) return v;
            if (t.IsArray)
            {
                Array a = (Array)v;
                if (a.Rank != 1) return a.Clone();
                Array na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, engine, depth + 1), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList src = (IList)v;
                IList nl = (IList)Activator.CreateInstance(t, src.Count);
                foreach (object e in src) nl.Add(CopyValue(e, map, engine, depth + 1));
                return nl;
            }
            if (t.IsValueType || engine && t.Assembly != s_EngineAssembly) return v;
            if (!t.IsSerializable && t.Assembly != s_EngineAssembly) return v;
            if (typeof(IDictionary).IsAssignableFrom(t) || t.Assembly == typeof(object).Assembly) return v;
            object copy;
            try { copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
            catch (Exception) { return v; }
            for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                foreach (FieldInfo f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(copy, CopyValue(f.GetValue(v), map, engine, depth + 1));
            return copy;
        }

        static bool IsUnityEvent(Type t)
        {
            for (Type b = t; b != null && !b.IsValueType; b = b.BaseType)
                if (b.Namespace == "UnityEngine.Events") return true;
            return false;
        }

        // ================= messages =================
        internal sealed class Messages
        {
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy,
                OnApplicationQuit;
        }

        static readonly Dictionary<Type, Messages> s_Messages = new Dictionary<Type, Messages>();

        internal static Messages MessagesOf(MonoBehaviour mb)
        {
            return mb.m_Messages ?? (mb.m_Messages = MessagesOf(mb.GetType()));
        }

        internal static Messages MessagesOf(Type type)
        {
            Messages m;
            if (s_Messages.TryGetValue(type, out m)) return m;
            m = new Messages
            {
                Awake = FindMessage(type, "Awake"),
                OnEnable = FindMessage(type, "OnEnable"),
                Start = FindMessage(type, "Start"),
                Update = FindMessage(type, "Update"),
                LateUpdate = FindMessage(type, "LateUpdate"),
                FixedUpdate = FindMessage(type, "FixedUpdate"),
                OnDisable = FindMessage(type, "OnDisable"),
                OnDestroy = FindMessage(type, "OnDestroy"),
                OnApplicationQuit = FindMessage(type, "OnApplicationQuit")
            };
            s_Messages[type] = m;
            return m;
        }

        static MethodInfo FindMessage(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            {
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (mi.Name != name || mi.IsAbstract || mi.ContainsGenericParameters) continue;
                    ParameterInfo[] ps = mi.GetParameters();
                    if (ps.Length == 0) return mi;
                }
            }
            return null;
        }

        // Runs a message; one that returns an IEnumerator starts as a coroutine (Start, for one). Exceptions are logged.
        static void Call(Object target, MethodInfo m, object arg)
        {
            if (m == null) return;
            object r;
            try { r = m.Invoke(target, arg == null ? null : new[] { arg }); }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); return; }
            catch (Exception ex) { Debug.LogException(ex); return; }
            // Any message that returns an IEnumerator starts a coroutine here, Awake and Update
            // included; Unity does this for Start, but Awake and Update cannot act as coroutines
            // there.
            IEnumerator e = r as IEnumerator;
            MonoBehaviour mb = target as MonoBehaviour;
            if (e != null && (object)mb != null) StartCoroutine(mb, e, null);
        }

        static MethodInfo FindByName(Type type, string name, object arg, bool wantEnumerator)
        {
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (mi.Name != name || mi.ContainsGenericParameters) continue;
                    ParameterInfo[] ps = mi.GetParameters();
                    bool fits = ps.Length == 0 || ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg));
                    if (!fits) continue;
                    if (wantEnumerator && !typeof(IEnumerator).IsAssignableFrom(mi.ReturnType)) continue;
                    return mi;
                }
            return null;
        }

        internal static IEnumerator CallForEnumerator(MonoBehaviour mb, string name, object arg)
        {
            MethodInfo mi = FindByName(mb.GetType(), name, arg, true);
            if (mi == null) return null;
            try { return (IEnumerator)mi.Invoke(mb, mi.GetParameters().Length == 1 ? new[] { arg } : null); }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); return null; }
        }

        // ================= coroutines =================
        const int WaitNextFrame = 0, WaitSeconds = 1, WaitEndOfFrame = 2, WaitCoroutine = 4, WaitAsync = 5;
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string methodName)
        {
            if (mb.m_Destroyed || (object)mb.m_GameObject == null || !mb.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { m_Owner = mb, m_Root = routine, m_MethodName = methodName };
            c.m_Stack.Push(routine);
            s_Coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour mb, Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in s_Coroutines.ToArray())
                if (!c.m_Done && ReferenceEquals(c.m_Owner, mb) && which(c)) FinishCoroutine(c);
        }

        static void FinishCoroutine(Coroutine c)
        {
            c.m_Done = true;
            c.m_Stack.Clear();
            s_Coroutines.Remove(c);
        }

        static void Advance(Coroutine c)
        {
            while (!c.m_Done && c.m_Stack.Count > 0)
            {
                IEnumerator top = c.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    FinishCoroutine(c);
                    return;
                }
                if (c.m_Done) return;
                if (!moved)
                {
                    c.m_Stack.Pop();
                    continue;
                }
                object y = top.Current;
                c.m_WaitObject = null;
                if (y == null) { c.m_Wait = WaitNextFrame; c.m_ResumeFrame = UnityEngine.Time.s_FrameCount + 1; return; }
                if (y is WaitForSeconds)
                {
                    c.m_Wait = WaitSeconds;
                    c.m_ResumeTime = UnityEngine.Time.s_Time + ((WaitForSeconds)y).m_Seconds;
                    c.m_ResumeFrame = UnityEngine.Time.s_FrameCount + 1;
                    return;
                }
                if (y is WaitForEndOfFrame) { c.m_Wait = WaitEndOfFrame; return; }
                if (y is Coroutine)
                {
                    if (((Coroutine)y).m_Done) continue;
                    c.m_Wait = WaitCoroutine;
                    c.m_WaitObject = y;
                    return;
                }
                if (y is AsyncOperation) { c.m_Wait = WaitAsync; c.m_WaitObject = y; c.m_ResumeFrame = UnityEngine.Time.s_FrameCount + 1; return; }
                if (y is IEnumerator)
                {
                    c.m_Stack.Push((IEnumerator)y);
                    continue;
                }
                c.m_Wait = WaitNextFrame;
                c.m_ResumeFrame = UnityEngine.Time.s_FrameCount + 1;
                return;
            }
            if (!c.m_Done) FinishCoroutine(c);
        }

        static void StepCoroutines(int phase)
        {
            if (s_Coroutines.Count == 0) return;
            int frame = UnityEngine.Time.s_FrameCount;
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (c.m_Done) continue;
                MonoBehaviour mb = c.m_Owner;
                if (mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy) { FinishCoroutine(c); continue; }
                bool ready;
                switch (c.m_Wait)
                {
                    case WaitNextFrame: ready = phase == WaitNextFrame && frame >= c.m_ResumeFrame; break;
                    case WaitSeconds: ready = phase == WaitNextFrame && frame >= c.m_ResumeFrame && UnityEngine.Time.s_Time >= c.m_ResumeTime; break;
                    case WaitCoroutine: ready = phase == WaitNextFrame && ((Coroutine)c.m_WaitObject).m_Done; break;
                    case WaitAsync: ready = phase == WaitNextFrame && frame >= c.m_ResumeFrame && ((AsyncOperation)c.m_WaitObject).isDone; break;
                    default: ready = phase == c.m_Wait; break;
                }
                if (ready) Advance(c);
            }
        }

        // ================= the frame =================
        static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
        static readonly ConcurrentQueue<Action> s_Posted = new ConcurrentQueue<Action>();
        static Stopwatch s_FrameClock;
        static bool s_QuitRequested;
        static bool s_HasQuit;
        static bool s_InFrame;
        static Thread s_MainThread = Thread.CurrentThread;

        /// <summary>Where Debug.Log* lines go; null means the console.</summary>
        public static System.IO.TextWriter LogWriter
        {
            get { return Debug.s_Writer; }
            set { Debug.s_Writer = value; }
        }

        /// <summary>Runs an action on the main thread at the start of the next frame (safe from any thread).</summary>
        internal static void Post(Action action) { s_Posted.Enqueue(action); }

        public static bool IsMainThread { get { return Thread.CurrentThread == s_MainThread; } }

        static void RunStarts()
        {
            while (s_StartQueue.Count > 0)
            {
                MonoBehaviour[] batch = s_StartQueue.ToArray();
                s_StartQueue.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    mb.m_StartQueued = false;
                    if (mb.m_Destroyed || mb.m_Started || DestroyDue(mb)) continue;
                    if (!mb.m_OnEnableCalled) continue; // Start comes when it is first enabled
                    mb.m_Started = true;
                    Call(mb, MessagesOf(mb).Start, null);
                }
            }
        }

        // A script whose Destroy has come due (it goes at the end of this frame) gets no Start, as in Unity.
        static bool DestroyDue(MonoBehaviour mb)
        {
            foreach (DestroyEntry e in s_DestroyQueue)
                if (e.Time <= UnityEngine.Time.s_Time && (ReferenceEquals(e.Target, mb) || ReferenceEquals(e.Target, mb.m_GameObject))) return true;
            return false;
        }

        static bool Running(MonoBehaviour mb) { return mb.m_Started && mb.m_OnEnableCalled && !mb.m_Destroyed; }

        static void RunMessage(Func<Messages, MethodInfo> pick)
        {
            MonoBehaviour[] all = s_Behaviours.ToArray();
            foreach (MonoBehaviour mb in all)
            {
                if (!Running(mb)) continue;
                MethodInfo m = pick(MessagesOf(mb));
                if (m != null) Call(mb, m, null);
            }
        }

        /// <summary>Runs one frame with the real time passed since the last frame as deltaTime.</summary>
        public static void RunFrame()
        {
            float dt;
            if (s_FrameClock == null) { s_FrameClock = Stopwatch.StartNew(); dt = 1f / 60f; }
            else { dt = (float)s_FrameClock.Elapsed.TotalSeconds; s_FrameClock.Restart(); }
            RunFrame(dt);
        }

        /// <summary>Runs one frame: input, pending scene load, Start, FixedUpdate, Update, coroutines,
        /// LateUpdate, end-of-frame waits, the destroy queue.</summary>
        public static void RunFrame(float deltaTime)
        {
            if (s_HasQuit || s_InFrame) return;
            s_InFrame = true;
            s_MainThread = Thread.CurrentThread;
            try
            {
                UnityEngine.Time.BeginFrame(deltaTime);
                Input.BeginFrame();
                Action a;
                while (s_Posted.TryDequeue(out a))
                {
                    try { a(); }
                    catch (Exception ex) { Debug.LogException(ex); }
                }
                Action starting = FrameStarting;
                if (starting != null)
                {
                    try { starting(); }
                    catch (Exception ex) { Debug.LogException(ex); }
                }
                ProcessPendingLoads();
                RunStarts();

                // fixed steps
                int steps = 0;
                // At most 20 FixedUpdate calls run per frame, after which fixed time jumps to the
                // frame's time and the remaining steps are dropped; Unity limits this catch-up
                // with Time.maximumDeltaTime rather than a step count. Example: with
                // fixedDeltaTime 0.02 and time 1 s ahead of fixed time, 20 steps cover 0.4 s and
                // the other 0.6 s is skipped.
                while (UnityEngine.Time.s_FixedTime + UnityEngine.Time.s_FixedDeltaTime <= UnityEngine.Time.s_Time + 1e-5f && steps < 20)
                {
                    steps++;
                    UnityEngine.Time.s_FixedTime += UnityEngine.Time.s_FixedDeltaTime;
                    UnityEngine.Time.s_InFixedStep = true;
                    try { RunMessage(m => m.FixedUpdate); }
                    finally { UnityEngine.Time.s_InFixedStep = false; }
                }
                if (steps == 20) UnityEngine.Time.s_FixedTime = UnityEngine.Time.s_Time;

                RunStarts();
                RunMessage(m => m.Update);
                StepCoroutines(WaitNextFrame);
                RunStarts();
                RunMessage(m => m.LateUpdate);
                // End-of-frame coroutines run here, ahead of the destroy queue below; in Unity
                // they resume after rendering, when objects Destroyed this frame are already gone,
                // so here such an object still tests as alive inside them.
                StepCoroutines(WaitEndOfFrame);
                ProcessDestroyQueue();
                s_Behaviours.RemoveAll(mb => mb.m_Destroyed);
            }
            finally { s_InFrame = false; }
            if (s_QuitRequested) DoQuit();
        }

        /// <summary>Runs frames in real time, fps frames a second, until Application.Quit.</summary>
        public static void Run(int fps = 60)
        {
            s_MainThread = Thread.CurrentThread;
            Stopwatch sw = Stopwatch.StartNew();
            while (!s_HasQuit)
            {
                int target = fps;
                double frameStart = sw.Elapsed.TotalSeconds;
                RunFrame();
                double wait = 1.0 / Math.Max(1, target) - (sw.Elapsed.TotalSeconds - frameStart);
                if (wait > 0.001) Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
        }

        internal static void RequestQuit()
        {
            s_QuitRequested = true;
            if (!s_InFrame) DoQuit();
        }

        static bool s_QuitCancelled;
        internal static void CancelQuit() { s_QuitCancelled = true; }

        static void DoQuit()
        {
            s_QuitRequested = false;
            if (s_HasQuit) return;
            s_QuitCancelled = false;
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (!mb.m_Destroyed) Call(mb, MessagesOf(mb).OnApplicationQuit, null);
            if (s_QuitCancelled) { s_QuitCancelled = false; return; }
            s_HasQuit = true;
            PlayerPrefs.Save();
            foreach (GameObject go in s_Objects.ToArray())
                if (!go.m_Destroyed && (object)go.m_Transform.m_Parent == null) DestroyNow(go);
        }

        // ================= input =================
        /// <summary>Presses and releases a key: GetKeyDown and GetKey are true in the next frame, GetKeyUp in the one after.</summary>
        internal static void PressKey(KeyCode key) { Input.Queue(key); }

        // ================= reset =================
        /// <summary>Clears every object, scene, queue and clock (for tests), saves PlayerPrefs and reads the folders
        /// (UNITY_PLAYER_DIR, UNITY_RESOURCES_DIR) again; the scene table stays unless clearScenes.</summary>
        public static void Reset(bool clearScenes = false)
        {
            // what is still alive is torn down first (OnDisable, OnDestroy), as when the player stops
            foreach (GameObject go in s_Objects.ToArray())
                if (!go.m_Destroyed && (object)go.m_Transform.m_Parent == null) DestroyNow(go);
            foreach (GameObject go in s_Objects.ToArray()) { go.m_Destroyed = true; foreach (Component c in go.m_Components) c.m_Destroyed = true; }
            foreach (ScriptableObject so in s_ScriptableObjects) so.m_Destroyed = true;
            s_Objects.Clear();
            s_ScriptableObjects.Clear();
            s_Behaviours.Clear();
            s_StartQueue.Clear();
            s_Coroutines.Clear();
            s_DestroyQueue.Clear();
            s_PendingLoads.Clear();
            s_SceneInfos.Clear();
            s_LoadedScenes.Clear();
            Action a;
            while (s_Posted.TryDequeue(out a)) { }
            if (clearScenes) s_SceneTable.Clear();
            s_DeferDepth = 0;
            s_NextSceneHandle = 1;
            s_SceneInfos[DontDestroyScene] = new SceneInfo { Handle = DontDestroyScene, BuildIndex = -1, Name = "DontDestroyOnLoad", IsLoaded = true };
            s_LoadedScenes.Add(DontDestroyScene);
            s_ActiveScene = 0;
            s_NewObjectScene = 0;
            s_QuitRequested = false;
            s_QuitCancelled = false;
            s_HasQuit = false;
            s_InFrame = false;
            s_FrameClock = null;
            s_MainThread = Thread.CurrentThread;
            UnityEngine.Time.Reset();
            Input.Reset();
            if (s_ResetOnce)
            {
                PlayerPrefs.Unload();
                Application.ResetRoot();
                Resources.ResetCache();
            }
            s_ResetOnce = true;
        }

        static bool s_ResetOnce;

        /// <summary>An asset of the downloaded bundles, by its path in them (bundles, like scenes, are not written as
        /// files): the host supplies it, and AssetBundle.LoadAsset answers it (or its component of the type asked).</summary>
        public static void RegisterBundleAsset(string path, Object asset)
        {
            AssetBundle.s_Assets[path] = asset;
        }

        static Player() { Reset(); }
    }
}
