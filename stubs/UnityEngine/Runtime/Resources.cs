// Stand-in for UnityEngine.Resources and TextAsset (Unity engine runtime): reads ReduxStyleStatus/Resources/
// (found from UNITY_RESOURCES_DIR, or by searching up from the working folder and the program's folder).
// Text files load as TextAsset, other types from loaders the other engine stand-ins register; anything else
// is null. Prefabs come from the host (Player.RegisterResource), as scenes do.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityStandIn;

namespace UnityEngine
{
    /// <summary>
    /// A Resources path is first checked against the prefabs the host registered, then against a
    /// file whose name without extension matches case-insensitively, skipping .meta files. The file
    /// is built by the first loader found along the requested type's base types, else as an
    /// inactive JSON-filled component, else as a TextAsset. Successful file loads are cached per
    /// type and path, and a failing load is logged and gives null.
    /// </summary>
    public class TextAsset : Object
    {
        internal byte[] m_Bytes = new byte[0];

        public string text
        {
            get
            {
                string s = Encoding.UTF8.GetString(m_Bytes);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }
        public byte[] bytes { get { return (byte[])m_Bytes.Clone(); } }

        public override string ToString() { return text; }
    }

    public static class Resources
    {
        static string s_Dir;
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        // Loaders for asset types the other stand-ins own (Texture2D, Sprite, AudioClip...): file path -> asset.
        internal static readonly Dictionary<Type, Func<string, Object>> s_Loaders = new Dictionary<Type, Func<string, Object>>
        {
            // an image file: a texture of its size (see Texture2D.LoadImage) and a sprite over the whole of it
            { typeof(Texture2D), LoadTexture },
            { typeof(Sprite), LoadSprite },
        };

        static Sprite LoadSprite(string file)
        {
            Texture2D t = LoadTexture(file);
            if (t == null) return null;
            Sprite s = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f));
            s.name = t.name;
            return s;
        }

        static Texture2D LoadTexture(string file)
        {
            Texture2D t = new Texture2D(1, 1);
            if (!t.LoadImage(File.ReadAllBytes(file))) return null;
            t.name = Path.GetFileNameWithoutExtension(file);
            return t;
        }

        // Prefabs the host supplies under Resources paths (Player.RegisterResource).
        internal static readonly Dictionary<string, Object> s_Prefabs = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        internal static string Folder
        {
            get
            {
                if (s_Dir != null) return s_Dir;
                string env = Environment.GetEnvironmentVariable("UNITY_RESOURCES_DIR");
                if (!string.IsNullOrEmpty(env)) return s_Dir = Path.GetFullPath(env);
                foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                    for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
                    {
                        string p = Path.Combine(d.FullName, "ReduxStyleStatus", "Resources");
                        if (Directory.Exists(p)) return s_Dir = p;
                        if (d.Name == "ReduxStyleStatus" && Directory.Exists(Path.Combine(d.FullName, "Resources")))
                            return s_Dir = Path.Combine(d.FullName, "Resources");
                    }
                return s_Dir = Path.Combine(Directory.GetCurrentDirectory(), "Resources");
            }
        }

        internal static void ResetCache()
        {
            s_Dir = null;
            s_Cache.Clear();
            s_Prefabs.Clear();
        }

        static string FindFile(string path)
        {
            string full = Path.Combine(Folder, path.Replace('\\', '/'));
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            string name = Path.GetFileName(full);
            foreach (string f in Directory.GetFiles(dir))
            {
                if (f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
                if (string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase)) return f;
            }
            return null;
        }

        static Object LoadFile(string file, Type type)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                Func<string, Object> loader;
                if (s_Loaders.TryGetValue(t, out loader)) return loader(file);
            }
            // a prefab loaded by its root script: <name>.json holds that script's serialized fields (JsonUtility's
            // form); the asset is an inactive object kept across scenes, so it runs nothing, as an asset does not
            if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && file.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
            {
                GameObject go = new GameObject(Path.GetFileNameWithoutExtension(file));
                go.SetActive(false);
                Object.DontDestroyOnLoad(go);
                Component c = go.AddComponent(type);
                JsonUtility.Overwrite(File.ReadAllText(file), c);
                return c;
            }
            // Unlike Unity, where an untyped Resources.Load of an image gives its Texture2D, a
            // request for Object or another base of TextAsset finds no loader here. So an image,
            // sound or Unity asset file gives null rather than any asset.
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                if (type != typeof(TextAsset) && IsImageOrSound(file)) return null;
                return new TextAsset { m_Bytes = File.ReadAllBytes(file), name = Path.GetFileNameWithoutExtension(file) };
            }
            return null;
        }

        static bool IsImageOrSound(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".png": case ".jpg": case ".jpeg": case ".tga": case ".psd": case ".mp3": case ".ogg": case ".wav": case ".prefab": case ".mat": case ".asset":
                    return true;
                default:
                    return false;
            }
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            Type type = systemTypeInstance ?? typeof(Object);
            string key = type.FullName + ":" + path;
            Object cached;
            if (s_Cache.TryGetValue(key, out cached) && cached) return cached;
            Object result = null;
            Object prefab;
            if (s_Prefabs.TryGetValue(path, out prefab) && prefab)
            {
                if (typeof(Component).IsAssignableFrom(type) && prefab is GameObject) return ((GameObject)prefab).GetComponent(type);
                return type.IsInstanceOfType(prefab) ? prefab : null;
            }
            string file = FindFile(path);
            if (file != null)
            {
                try { result = LoadFile(file, type); }
                catch (Exception ex) { Debug.LogException(ex); }
            }
            if ((object)result != null) s_Cache[key] = result;
            return result;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> list = new List<T>();
            foreach (Object o in LoadAll(path, typeof(T))) list.Add((T)o);
            return list.ToArray();
        }
        static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            List<Object> list = new List<Object>();
            string dir = Path.Combine(Folder, (path ?? "").Replace('\\', '/'));
            if (!Directory.Exists(dir))
            {
                Object one = Load(path, systemTypeInstance);
                if ((object)one != null) list.Add(one);
                return list.ToArray();
            }
            string[] files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string f in files)
            {
                if (f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
                string rel = Path.GetRelativePath(Folder, f).Replace('\\', '/');
                rel = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
                Object o = Load(rel, systemTypeInstance);
                if ((object)o != null) list.Add(o);
            }
            return list.ToArray();
        }

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            ResourceRequest r = new ResourceRequest();
            Player.Post(() =>
            {
                r.m_Asset = Load(path, type);
                r.Finish();
            });
            return r;
        }
    }
}
