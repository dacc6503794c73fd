// Stand-in for the Unity engine (not Unity's code): Application, Debug, Screen, Resources, SystemInfo, QualitySettings, WWW, Cursor.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Game.Tests")]

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Icelandic = 19, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18
    }

    public static class Application
    {
        /// <summary>Where the save lives: a setting of the host (and of each test).</summary>
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "game-data");
        /// <summary>Where Assets/Resources was copied; text assets are read from here.</summary>
        public static string dataPath { get; set; } = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>Decides which input devices the game expects; a desktop with mouse and keyboard unless set.</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsEditor;
        /// <summary>
        /// Settable here and English unless set, while in Unity it is read-only and reports the
        /// device's language.
        /// </summary>
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        /// <summary>
        /// Only logs and raises a flag; the game keeps running until Engine.Step finishes a frame
        /// and sends OnApplicationQuit, whereas Unity's player exits and Unity's editor ignores the
        /// call.
        /// </summary>
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            Engine.quitRequested = true;
        }

        /// <summary>
        /// Only logs the URL; Unity opens it in the browser.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
    }

    public static class Debug
    {
        /// <summary>Every line logged, in order; the host and tests read it back.</summary>
        public static event Action<string> Logged;

        private static void Write(string kind, object message)
        {
            string line = kind + message;
            Console.WriteLine(line);
            Logged?.Invoke(line);
        }

        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Exception: ", exception);
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }

    /// <summary>
    /// A fixed portrait 720 by 1280 that code may set, unlike Unity, where width and height are
    /// read-only and follow the real display.
    /// </summary>
    public static class Screen
    {
        // a phone held upright
        public static int width { get; set; } = 720;
        public static int height { get; set; } = 1280;
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        /// <summary>Registers an asset that the project's scene code builds, under its Resources path.</summary>
        public static void Register(string path, Object asset) => assets[path] = asset;

        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type type)
        {
            if (assets.TryGetValue(path, out Object asset))
            {
                return type.IsInstanceOfType(asset) ? asset : null;
            }
            string dir = Path.Combine(Application.dataPath, "Resources", Path.GetDirectoryName(path));
            string file = Directory.Exists(dir)
                ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault(f => !f.EndsWith(".meta")) : null;
            if (file != null && file.EndsWith(".png") && type.IsAssignableFrom(typeof(Texture2D)))
            {
                var texture = new Texture2D(0, 0) { name = Path.GetFileName(path) };
                texture.LoadImage(File.ReadAllBytes(file));
                return texture;
            }
            if (file == null || !type.IsAssignableFrom(typeof(TextAsset)))
            {
                return null;
            }
            return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
        }

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
    }

    public class TextAsset : Object
    {
        public readonly byte[] bytes;
        public TextAsset(byte[] bytes) { this.bytes = bytes; }
        public string text => System.Text.Encoding.UTF8.GetString(bytes);
    }

    public static class SystemInfo
    {
        public static string deviceModel => "Headless " + Environment.OSVersion.Platform;
        /// <summary>Stable per machine and user, like a device id.</summary>
        public static string deviceUniqueIdentifier =>
            Environment.GetEnvironmentVariable("DEVICE_ID") ?? (Environment.MachineName + "-" + Environment.UserName).GetHashCode().ToString("x8");
    }

    public static class QualitySettings
    {
        public static int level { get; private set; }
        /// <summary>
        /// Only stores the index, and applyExpensiveChanges is ignored; Unity also applies that
        /// level's settings.
        /// </summary>
        public static void SetQualityLevel(int index) => level = index;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = index;
    }

    public class WWW
    {
        public static string EscapeURL(string s) => LowerEscapes(Uri.EscapeDataString(s).Replace("%20", "+"));

        private static string LowerEscapes(string s)
        {
            var chars = s.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (chars[i] == '%' && i + 2 < chars.Length)
                {
                    chars[i + 1] = char.ToLowerInvariant(chars[i + 1]);
                    chars[i + 2] = char.ToLowerInvariant(chars[i + 2]);
                }
            }
            return new string(chars);
        }

        public static string UnEscapeURL(string s) => Uri.UnescapeDataString(s.Replace("+", " "));
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
    }
}
