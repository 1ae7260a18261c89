// Stand-in for UnityEngine.Application and its enums (Unity engine runtime): folders under the working
// folder, quitting through UnityStandIn.Player, the log event.
using System;
using System.Globalization;
using System.IO;
using UnityStandIn;

namespace UnityEngine
{
    /// <summary>
    /// The path getters create their folders under Root on each call. RaiseLog hands main-thread
    /// log messages to logMessageReceived, and a thread-static flag keeps a handler that logs from
    /// re-entering it.
    /// </summary>
    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7,
        Danish = 8, Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15,
        Greek = 16, Hebrew = 17, Hungarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22,
        Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29,
        Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36,
        Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        static string s_Root;

        // The folder the stand-in keeps the player's folders in: the working folder, or UNITY_PLAYER_DIR.
        static string Root
        {
            get
            {
                if (s_Root == null)
                {
                    string env = Environment.GetEnvironmentVariable("UNITY_PLAYER_DIR");
                    s_Root = Path.GetFullPath(string.IsNullOrEmpty(env) ? Directory.GetCurrentDirectory() : env);
                }
                return s_Root;
            }
        }

        internal static void ResetRoot() { s_Root = null; }

        static string Folder(params string[] parts)
        {
            string p = Path.Combine(Root, Path.Combine(parts));
            Directory.CreateDirectory(p);
            return p.Replace('\\', '/');
        }

        public static string dataPath { get { return Folder("PlayerData", "Data"); } }
        public static string streamingAssetsPath { get { return Folder("PlayerData", "Data", "StreamingAssets"); } }
        public static string persistentDataPath { get { return Folder("PlayerData", "Persistent"); } }

        /// <summary>
        /// A fixed "1.0" here, unlike Unity, which returns the version set in the project's Player
        /// Settings.
        /// </summary>
        public static string version { get; } = "1.0";

        public static NetworkReachability internetReachability
        {
            get
            {
                try
                {
                    return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable()
                        ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
                }
                catch (Exception) { return NetworkReachability.ReachableViaLocalAreaNetwork; }
            }
        }

        public static SystemLanguage systemLanguage
        {
            get
            {
                CultureInfo c = CultureInfo.CurrentUICulture;
                string n = c.Name;
                if (n.StartsWith("zh", StringComparison.OrdinalIgnoreCase))
                    return n.Contains("TW") || n.Contains("HK") || n.Contains("Hant") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                SystemLanguage lang;
                if (c.TwoLetterISOLanguageName != "iv" && Enum.TryParse(c.EnglishName.Split(' ')[0], out lang)) return lang;
                return SystemLanguage.English;
            }
        }

        /// <summary>
        /// Only prints the URL here, unlike Unity, which opens it with the system's default
        /// handler.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }

        public static void Quit() { Player.RequestQuit(); }
        [Obsolete("CancelQuit is deprecated. Use the wantsToQuit event instead.")]
        public static void CancelQuit() { Player.CancelQuit(); }

        [ThreadStatic] static bool s_InLog;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback cb = logMessageReceived;
            // as in Unity, only messages logged on the main thread reach this event
            if (cb == null || s_InLog || !Player.IsMainThread) return;
            s_InLog = true;
            try { cb(condition, stackTrace, type); }
            catch (Exception) { }
            finally { s_InLog = false; }
        }
    }
}
