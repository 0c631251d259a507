// Stand-in for the Unity engine: Application, Screen, SystemInfo, PlayerPrefs and Debug, set from the machine and
// the environment (PERSISTENT_DATA_PATH, SCREEN_SIZE, NETWORK_REACHABILITY).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }

    public static class Application
    {
        public delegate void LowMemoryCallback();

        // Never raised: the host does not run short of memory.
        public static event LowMemoryCallback lowMemory { add { } remove { } }

        static string s_Persistent;
        public static string persistentDataPath
        {
            get
            {
                if (s_Persistent == null)
                {
                    string p = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                    if (string.IsNullOrEmpty(p))
                        p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", companyName, productName);
                    Directory.CreateDirectory(p);
                    s_Persistent = Path.GetFullPath(p).TrimEnd('/');
                }
                return s_Persistent;
            }
        }

        /// <summary>
        /// Unity asks the device for its network state; here an unset or unparsable
        /// NETWORK_REACHABILITY gives ReachableViaLocalAreaNetwork.
        /// </summary>
        public static NetworkReachability internetReachability =>
            Enum.TryParse(Environment.GetEnvironmentVariable("NETWORK_REACHABILITY"), out NetworkReachability r)
                ? r : NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>
        /// Fixed values here; in Unity both come from the project's player settings, and the
        /// default persistentDataPath and the prefs file move with them.
        /// </summary>
        public static string companyName => "DefaultCompany";
        public static string productName => "App";

        /// <summary>
        /// Only logs the address; Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL " + url);
    }

    public static class Screen
    {
        static int s_W, s_H;
        static void Load()
        {
            if (s_W > 0) return;
            // Unity reports the real window size; here SCREEN_SIZE such as 720x1280 is used only
            // when both parts parse as positive numbers, else 1920x1080, and a taller-than-wide
            // size starts in Portrait.
            s_W = 1920; s_H = 1080;
            var v = Environment.GetEnvironmentVariable("SCREEN_SIZE");
            var parts = v?.ToLowerInvariant().Split('x');
            if (parts != null && parts.Length == 2 && int.TryParse(parts[0], out int w) && int.TryParse(parts[1], out int h) && w > 0 && h > 0)
            { s_W = w; s_H = h; }
            s_Orientation = s_H > s_W ? ScreenOrientation.Portrait : ScreenOrientation.LandscapeLeft;
        }
        static ScreenOrientation s_Orientation;
        public static int width { get { Load(); return s_W; } }
        public static int height { get { Load(); return s_H; } }
        public static ScreenOrientation orientation { get { Load(); return s_Orientation; } set { Load(); s_Orientation = value; } }
    }

    public static class SystemInfo
    {
        public static string deviceModel
        {
            get
            {
                string Read(string f) => File.Exists(f) ? File.ReadAllText(f).Trim() : "";
                string m = (Read("/sys/class/dmi/id/sys_vendor") + " " + Read("/sys/class/dmi/id/product_name")).Trim();
                return m.Length > 0 ? m : Environment.MachineName;
            }
        }
        public static string deviceName => Environment.MachineName;
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static string deviceUniqueIdentifier
        {
            get
            {
                foreach (var f in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
                    if (File.Exists(f)) { var id = File.ReadAllText(f).Trim(); if (id.Length > 0) return id; }
                return Environment.MachineName.GetHashCode().ToString("x8");
            }
        }
    }

    // Kept as JSON in <persistentDataPath>/PlayerPrefs.json, written on every change.
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_Data;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Dictionary<string, object> Data
        {
            get
            {
                if (s_Data == null)
                {
                    s_Data = File.Exists(FilePath)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, object>()
                        : new Dictionary<string, object>();
                }
                return s_Data;
            }
        }
        static void Set(string key, object v) { Data[key] = v; Save(); }
        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Data));

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) =>
            Data.TryGetValue(key, out var v) && (v is long || v is int) ? Convert.ToInt32(v) : defaultValue;
        public static void SetInt(string key, int value) => Set(key, (long)value);
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) =>
            Data.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetString(string key, string value) => Set(key, value);
    }

    public static class Debug
    {
        static readonly object s_Lock = new object();
        static string Text(object m) => m == null ? "Null" : Convert.ToString(m, CultureInfo.InvariantCulture);
        static void Write(TextWriter w, string s) { lock (s_Lock) { w.WriteLine(s); w.Flush(); } }
        public static void Log(object message) => Write(Console.Out, Text(message));
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Write(Console.Out, Text(message));
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Write(Console.Error, Text(message));
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Write(Console.Error, exception.ToString());
        public static void LogException(Exception exception, Object context) => LogException(exception);
        /// <summary>
        /// Empty body: Unity draws the ray in the editor's Scene view, while this stub draws
        /// nothing.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir) { }
    }
}

namespace UnityEngine.SceneManagement
{
    // Placeholder: the app imports the namespace but uses none of its types; scenes are built in code.
    public struct Scene
    {
        public string name { get; internal set; }
    }
}

namespace UnityEngine.Rendering
{
    // Placeholder: the app imports the namespace but uses none of its types.
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}
