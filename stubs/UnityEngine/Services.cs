// Stand-in for the Unity engine (not Unity's code): Analytics (events are logged) and the touch-screen keyboard.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    public static class AnalyticsEvent
    {
        public static AnalyticsResult Custom(string customEventName, IDictionary<string, object> eventData = null)
        {
            // Only logs and returns Ok; Unity sends the event to its Analytics service and may
            // return errors.
            Debug.Log("Analytics: " + customEventName + (eventData == null ? "" : " " + string.Join(", ", eventData.Select(p => p.Key + "=" + p.Value))));
            return AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine
{
    public enum TouchScreenKeyboardType { Default }

    public sealed class TouchScreenKeyboard
    {
        public string text;
        public bool done;
        public bool active;
        public static TouchScreenKeyboard Open(string text) => new TouchScreenKeyboard { text = text, active = true };
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType type, bool autocorrection, bool multiline, bool secure, bool alert, string placeholder) => Open(text);
    }
}
