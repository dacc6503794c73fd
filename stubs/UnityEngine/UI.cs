// Stand-in for the Unity engine (not Unity's code): uGUI (UnityEngine.UI), UnityEvent, EventSystems and TextMesh Pro's text
// components. Nothing is drawn: they keep their state, and a Button's onClick is invoked by the host's `click` command.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray())
            {
                call();
            }
        }

        /// <summary>Instantiate's copy: each call is bound to the copy of its target (or of the lambda's captures).</summary>
        internal UnityEvent Copy(Func<object, object> remap)
        {
            // Listeners added with AddListener are copied here and rebound to the copies of their
            // targets; Unity's Instantiate copies only persistent listeners set up in the
            // Inspector.
            var copy = (UnityEvent)MemberwiseClone();
            copy.listeners = new List<UnityAction>();
            foreach (UnityAction call in listeners)
            {
                copy.listeners.Add(call.Target == null ? call
                    : (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), CopyTarget(call.Target, remap), call.Method));
            }
            return copy;
        }

        private static object CopyTarget(object target, Func<object, object> remap)
        {
            if (target == null || !target.GetType().IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false))
            {
                return remap(target);
            }
            object closure = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(target.GetType());
            foreach (var f in target.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
            {
                f.SetValue(closure, CopyTarget(f.GetValue(target), remap));
            }
            return closure;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    public class Graphic : EventSystems.UIBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Selectable : EventSystems.UIBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
    }

    public sealed class Canvas : Behaviour
    {
        /// <summary>
        /// Empty here, since nothing is laid out; in Unity it brings every canvas's layout up to
        /// date.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }
}

namespace TMPro
{
    using UnityEngine;

    public class TMP_Text : UnityEngine.UI.Graphic
    {
        [SerializeField] private string m_text = "";
        public string text { get => m_text; set => m_text = value; }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : UnityEngine.UI.Selectable
    {
        [SerializeField] private string m_Text = "";
        public string text { get => m_Text; set => m_Text = value; }
    }
}
