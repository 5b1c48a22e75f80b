// Stand-in for Unity's runtime services: Time, Input, Resources, PlayerPrefs, Application and
// SystemInfo, read from this machine or set by the Host class.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum KeyCode
    {
        A,
        D,
        E,
        R,
        S,
        W,
        Space,
        Escape,
        LeftControl,
        LeftAlt,
        F1
    }

    public enum SystemLanguage
    {
        English,
        Unknown
    }

    public enum RuntimePlatform
    {
        LinuxPlayer,
        WindowsPlayer,
        OSXPlayer
    }

    public static class Time
    {
        public static float timeScale = 1f;

        public static float unscaledDeltaTime
        {
            get
            {
                return Host.FrameTime;
            }
        }

        public static float deltaTime
        {
            get
            {
                return Host.FrameTime * timeScale;
            }
        }

        internal static double time;
        internal static double unscaledTime;
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        internal static bool mouseHeld;
        internal static bool mouseDown;

        public static Vector3 mousePosition { get; internal set; }

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return down.Contains(key);
        }

        public static bool GetMouseButtonDown(int button)
        {
            // Only the left button (0) is tracked; other buttons always give false, while Unity
            // reports them.
            return button == 0 && mouseDown;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; private set; }
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        // A TextAsset read from Resources/<path>.xml beside the running assembly, or null.
        public static Object Load(string path)
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".xml");
            return File.Exists(file) ? new TextAsset(File.ReadAllText(file)) : null;
        }

        public static Object[] LoadAll(string path)
        {
            return assets.Where(pair => pair.Key.StartsWith(path + "/")).Select(pair => pair.Value).ToArray();
        }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Kept in memory only, so values last only as long as the process, while Unity saves
        /// PlayerPrefs to disk.
        /// </summary>
        static readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public static string GetString(string key)
        {
            return values.TryGetValue(key, out string value) ? value : "";
        }

        public static void SetString(string key, string value)
        {
            values[key] = value;
        }
    }

    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                return Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "persistent")).FullName;
            }
        }

        public static string version
        {
            get
            {
                // A fixed value, while Unity returns the version set in the project's player
                // settings.
                return "1.0";
            }
        }

        public static SystemLanguage systemLanguage
        {
            get
            {
                // Only English is recognised, from the parent culture's English name; Unity's
                // other languages come back Unknown here.
                return Enum.TryParse(CultureInfo.CurrentUICulture.Parent.EnglishName, out SystemLanguage language) ? language : SystemLanguage.Unknown;
            }
        }

        public static RuntimePlatform platform
        {
            get
            {
                return OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
            }
        }

        public static bool isMobilePlatform
        {
            get
            {
                return false;
            }
        }
    }

    public static class SystemInfo
    {
        public static string operatingSystem
        {
            get
            {
                return RuntimeInformation.OSDescription;
            }
        }

        public static string deviceName
        {
            get
            {
                return Environment.MachineName;
            }
        }

        public static int processorCount
        {
            get
            {
                return Environment.ProcessorCount;
            }
        }

        public static int systemMemorySize
        {
            get
            {
                return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);
            }
        }
    }
}
