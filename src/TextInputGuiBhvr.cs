/*
 * Edits an element's text from hardware keys or from the touch-screen keyboard, which opens on
 * click. Update copies the keyboard's text into the element each frame. Both paths cut the text to
 * MaxLength and raise OnMaxLengthReached when they do.
 */
using UnityEngine;


internal sealed class TextInputGuiBhvr : GuiBehaviour {
    private TouchScreenKeyboard keyboard;
    private TextGuiContent content;

    internal System.EventHandler OnMaxLengthReached;

    public TextInputGuiBhvr(GuiElement element) : base(element) {
        element.OnClicked += element_OnClicked;
        if (InputManager.Instance != null) {
            InputManager.Instance.OnHardwareKey += InputManager_OnHardwareKey;
        }

        content = element.Content as TextGuiContent;
    }

    [GuiBehaviourProperty]
    public int MaxLength { get; set; }

    protected override void dispose() {
        if (InputManager.Instance != null) {
            InputManager.Instance.OnHardwareKey -= InputManager_OnHardwareKey;
        }
    }

    private void element_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down) {
        if (keyboard == null) {
            // A second click while the keyboard is open does nothing.
            keyboard = TouchScreenKeyboard.Open(content.Text, TouchScreenKeyboardType.Default, false, false, false, false, "Name");
        }
    }

    private void InputManager_OnHardwareKey(string key) {
        if (key == "\b") { // 0x8 = backspace key
            if (content.Text.Length > 0) {
                content.Text = content.Text.Substring(0, content.Text.Length - 1);
            }
        } else if (key != "\n" && key != "\r" && key != "\r\n") { // ignore the enter key
            content.Text += key;
        }

        // Typed keys are cut back to MaxLength after being appended.
        content.Text = GetValidText(content.Text);
    }

    internal void Update() {
        if (keyboard == null) {
            return;
        }

        // The cut text is written back to the keyboard so its field also stops at MaxLength.
        content.Text = GetValidText(keyboard.text);

        if (keyboard.text != content.Text) {
            keyboard.text = content.Text;
        }

        if (keyboard.done) {
            // Dropping the reference lets the next click open a new keyboard.
            keyboard = null;
        }
    }

    private string GetValidText(string text) {
        // A MaxLength of 0 or less means no limit; with MaxLength 10, a 12-character text becomes
        // its first 10 characters and the event fires.
        if (MaxLength > 0 && text.Length > MaxLength) {
            if (OnMaxLengthReached != null) {
                OnMaxLengthReached(this, null);
            }

            return text.Substring(0, MaxLength);
        }

        return text;
    }
}
