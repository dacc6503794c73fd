// Stand-in for the Unity player (not Unity's code): starts the game headless on the engine stand-in, runs its frames,
// and plays the user's part from commands read from standard input or a script file.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace HostProgram
{
    public sealed class Host
    {
        private const float FrameTime = 1f / 60f;
        private readonly bool realTime;
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private double lastFrame;

        /// <summary>
        /// Settings: the data folder (the save lives there), the backend URL, and whether frames follow the clock
        /// (a run) or follow each other at once (a test).
        /// </summary>
        public Host(string dataFolder, string backendUrl, bool realTime = true)
        {
            this.realTime = realTime;
            Directory.CreateDirectory(dataFolder);
            Application.persistentDataPath = dataFolder;
            if (!string.IsNullOrEmpty(backendUrl))
            {
                Backend.BackendUrl = backendUrl;
            }
            Engine.RegisterScene(AppStateHolder.SplashSceneName, SplashScreenScene.Build);
            Engine.RegisterScene(AppStateHolder.StartSceneName, StartScreenScene.Build);
            Engine.RegisterScene(AppStateHolder.LevelName, LevelScene.Build);
            Engine.Start(AppStateHolder.SplashSceneName);
            // Focus is reported once, as true, at launch and never again, whereas Unity's player
            // sends OnApplicationFocus each time focus is gained or lost.
            Engine.Broadcast("OnApplicationFocus", true);
        }

        public void Frame()
        {
            double wait = lastFrame + FrameTime - clock.Elapsed.TotalSeconds;
            // a test's frames leave the backend's threads a moment
            Thread.Sleep(realTime ? TimeSpan.FromSeconds(Math.Max(wait, 0)) : TimeSpan.FromMilliseconds(2));
            double now = clock.Elapsed.TotalSeconds;
            // A slow frame counts as at most 0.1 s of game time, while Unity's own cap,
            // Time.maximumDeltaTime, defaults to about a third of a second; a test's frames always
            // count exactly 1/60 s.
            Engine.Step(realTime ? (float)Math.Min(now - lastFrame, 0.1) : FrameTime);
            lastFrame = now;
        }

        public void Wait(float seconds)
        {
            float until = Time.realtimeSinceStartup + seconds;
            while (Time.realtimeSinceStartup < until && !Engine.HasQuit)
            {
                Frame();
            }
        }

        /// <summary>Runs one command; returns what it prints.</summary>
        public string Execute(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                return "";
            }
            Func<int, float> number = i => float.Parse(words[i], CultureInfo.InvariantCulture);
            switch (words[0])
            {
                case "wait":
                    Wait(number(1));
                    return "";
                case "click":
                    return Click(string.Join(" ", words.Skip(1)));
                case "type":
                    var field = Find<TMP_InputField>(words[1]);
                    if (field == null)
                    {
                        return "no input field " + words[1] + "\n";
                    }
                    field.text = string.Join(" ", words.Skip(2));
                    return "";
                case "tap":
                    Press(new Vector2(number(1), number(2)), new Vector2(number(1), number(2)));
                    return "";
                case "drag":
                    Press(new Vector2(number(1), number(2)), new Vector2(number(3), number(4)));
                    return "";
                case "key":
                    Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
                    Frame();
                    Input.ReleaseKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
                    Frame();
                    return "";
                case "axis":
                    Input.SetAxis(string.Join(" ", words.Skip(1).Take(words.Length - 2)), number(words.Length - 1));
                    return "";
                case "screen":
                    return Screen();
                case "quit":
                    Application.Quit();
                    return "";
                default:
                    return "unknown command: " + words[0] + "\n";
            }
        }

        private static T Find<T>(string name) where T : Component =>
            UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => c.gameObject.name == name);

        private string Click(string name)
        {
            Button button = Find<Button>(name);
            if (button == null)
            {
                return "no active button " + name + "\n";
            }
            if (!button.interactable)
            {
                return "button " + name + " is not interactable\n";
            }
            button.onClick.Invoke();
            Frame();
            return "";
        }

        /// <summary>A touch on touch devices, else the left mouse button: down, moved to the end point, up.</summary>
        private void Press(Vector2 from, Vector2 to)
        {
            bool touch = Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
            const int steps = 5;
            for (int i = 0; i <= steps + 1; i++)
            {
                Vector3 at = Vector3.Lerp(from, to, (float)i / steps);
                TouchPhase phase = i == 0 ? TouchPhase.Began : i > steps ? TouchPhase.Ended : TouchPhase.Moved;
                if (touch)
                {
                    Input.SetTouch(0, at, phase);
                }
                else
                {
                    Input.mousePosition = at;
                    if (phase != TouchPhase.Moved)
                    {
                        Input.MouseButton(0, phase == TouchPhase.Began);
                    }
                }
                Frame();
            }
        }

        /// <summary>The headless display: active texts and buttons, then the legacy interface's visible texts.</summary>
        public string Screen()
        {
            var text = new StringBuilder();
            foreach (Component c in UnityEngine.Object.FindObjectsOfType<Component>())
            {
                if (c is TMP_Text label && label.text.Length > 0)
                {
                    text.AppendLine("text " + c.gameObject.name + ": " + label.text.Replace("\n", " | "));
                }
                else if (c is Button button)
                {
                    text.AppendLine("button " + c.gameObject.name + (button.interactable ? "" : " (not interactable)"));
                }
                else if (c is TMP_InputField field)
                {
                    text.AppendLine("field " + c.gameObject.name + ": " + field.text);
                }
            }
            if (GuiManager.Instance != null)
            {
                LegacyTexts(GuiManager.Instance.page, text);
            }
            return text.ToString();
        }

        private static void LegacyTexts(GuiElement element, StringBuilder text)
        {
            if (element == null || !element.Visible)
            {
                return;
            }
            if (element.Content is TextGuiContent content && !string.IsNullOrEmpty(content.FinalText))
            {
                Vector3 v = element.GuiTransform.MultiplyPoint(new Vector3(0.5f, 0.5f, 0f));
                Rect r = Camera.main != null ? Camera.main.rect : new Rect(0f, 0f, 1f, 1f);
                text.AppendLine(string.Format(CultureInfo.InvariantCulture, "gui {0}: {1} (at {2:0} {3:0})", element.Name, content.FinalText,
                    (r.x + v.x * r.width) * UnityEngine.Screen.width, (r.y + v.y * r.height) * UnityEngine.Screen.height));
            }
            foreach (GuiElement child in element.Children.ToList())
            {
                LegacyTexts(child, text);
            }
        }

        public static int Main(string[] args)
        {
            string Setting(string option, string variable, string fallback)
            {
                int i = Array.IndexOf(args, option);
                return i >= 0 && i + 1 < args.Length ? args[i + 1] : Environment.GetEnvironmentVariable(variable) ?? fallback;
            }
            string script = Setting("--script", "GAME_SCRIPT", null);
            var host = new Host(Setting("--data", "GAME_DATA", Path.Combine(Path.GetTempPath(), "game-data")),
                Setting("--backend", "BACKEND_URL", "http://127.0.0.1:8787/rest.php"));
            var commands = new BlockingCollection<string>();
            new Thread(() =>
            {
                TextReader reader = script != null ? new StreamReader(script) : Console.In;
                for (string line; (line = reader.ReadLine()) != null;)
                {
                    commands.Add(line);
                }
                commands.Add("quit");
            }) { IsBackground = true }.Start();

            while (!Engine.HasQuit)
            {
                if (commands.TryTake(out string line))
                {
                    Console.Write(host.Execute(line));
                }
                host.Frame();
            }
            return 0;
        }
    }
}
