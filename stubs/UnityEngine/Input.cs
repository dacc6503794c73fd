// Stand-in for the Unity engine (not Unity's code): Input, fed by the host program (or a test) between frames.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, P = 112, X = 120,
        Mouse0 = 323, Mouse1 = 324, JoystickButton0 = 330, Joystick1Button0 = 350, Joystick2Button0 = 370,
        Joystick3Button0 = 390, Joystick4Button0 = 410
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
        private static readonly HashSet<int> mouseDown = new HashSet<int>();
        private static readonly HashSet<int> mouseUp = new HashSet<int>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private static readonly List<Touch> touchList = new List<Touch>();

        public static bool simulateMouseWithTouches { get; set; } = true;
        public static Vector3 mousePosition { get; set; }
        /// <summary>
        /// Always empty here; Unity gives the characters typed during the frame.
        /// </summary>
        public static string inputString => "";
        public static Touch[] touches => touchList.ToArray();
        public static int touchCount => touchList.Count;

        /// <summary>
        /// An axis that was never set gives 0 here; Unity throws an ArgumentException for an axis
        /// not set up in its input settings.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        public static bool GetKeyUp(KeyCode key) => keysUp.Contains(key);
        public static bool GetMouseButtonDown(int button) => mouseDown.Contains(button);
        public static bool GetMouseButtonUp(int button) => mouseUp.Contains(button);
        /// <summary>
        /// Always an empty array here; Unity lists one name per connected joystick.
        /// </summary>
        public static string[] GetJoystickNames() => new string[0];

        // The feeding side: what the host's commands (or a test) press for the next frame.
        public static void PressKey(KeyCode key) => keysDown.Add(key);
        public static void ReleaseKey(KeyCode key) => keysUp.Add(key);
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;

        public static void MouseButton(int button, bool down) => (down ? mouseDown : mouseUp).Add(button);

        public static void SetTouch(int fingerId, Vector2 position, TouchPhase phase) =>
            touchList.Add(new Touch { fingerId = fingerId, position = position, phase = phase });

        /// <summary>Clears what lasts one frame; called by the engine at the end of each frame.</summary>
        internal static void EndFrame()
        {
            keysDown.Clear();
            keysUp.Clear();
            mouseDown.Clear();
            mouseUp.Clear();
            touchList.Clear();
        }
    }
}
