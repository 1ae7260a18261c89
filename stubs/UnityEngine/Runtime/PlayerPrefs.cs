// Stand-in for UnityEngine.PlayerPrefs (Unity engine runtime): int and string values kept in
// PlayerPrefs.json under Application.persistentDataPath; written by Save, on quit and at process exit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, which keeps prefs in platform storage such as the registry or a plist and also
    /// stores floats, this keeps only int and string values. Each value is tagged "i:" or "s:", so
    /// asking for the other kind gives the default. The values live in a JSON file that is read on
    /// first use and written by Save, or at process exit, only when something has changed.
    /// </summary>
    public class PlayerPrefs
    {
        static readonly object s_Lock = new object();
        static Dictionary<string, string> s_Values;
        static bool s_Dirty;
        static bool s_ExitHooked;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                s_Values = new Dictionary<string, string>();
                try
                {
                    if (File.Exists(FilePath))
                        s_Values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>();
                }
                catch (Exception ex) { Debug.LogWarning("PlayerPrefs: could not read " + FilePath + ": " + ex.Message); }
                if (!s_ExitHooked)
                {
                    s_ExitHooked = true;
                    AppDomain.CurrentDomain.ProcessExit += (s, e) => Save();
                }
                return s_Values;
            }
        }

        static void Set(string key, string value)
        {
            if (key == null) throw new ArgumentNullException("key");
            lock (s_Lock) { Values[key] = value; s_Dirty = true; }
        }

        static string Get(string key, char kind)
        {
            string v;
            lock (s_Lock)
                if (key != null && Values.TryGetValue(key, out v) && v.Length > 1 && v[0] == kind) return v.Substring(2);
            return null;
        }

        // Writes what is unsaved and forgets the values, so they are read again from the (maybe new) folder.
        internal static void Unload()
        {
            Save();
            lock (s_Lock) s_Values = null;
        }

        public static void SetInt(string key, int value) { Set(key, "i:" + value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetString(string key, string value) { Set(key, "s:" + (value ?? "")); }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue)
        {
            string v = Get(key, 'i');
            return v != null ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue)
        {
            string v = Get(key, 's');
            return v ?? defaultValue;
        }

        public static bool HasKey(string key)
        {
            lock (s_Lock) return key != null && Values.ContainsKey(key);
        }
        public static void DeleteKey(string key)
        {
            lock (s_Lock) if (key != null && Values.Remove(key)) s_Dirty = true;
        }

        public static void Save()
        {
            lock (s_Lock)
            {
                if (s_Values == null || !s_Dirty) return;
                try
                {
                    File.WriteAllText(FilePath, JsonSerializer.Serialize(s_Values));
                    s_Dirty = false;
                }
                catch (Exception ex) { Console.Error.WriteLine("PlayerPrefs: could not write " + FilePath + ": " + ex.Message); }
            }
        }
    }
}
