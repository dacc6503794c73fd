/*
 * Base for behaviours attached to one GuiElement, with an optional start hook and a dispose hook
 * that Dispose forwards to, plus an attribute for marking configurable properties.
 */
using System;


[AttributeUsage(AttributeTargets.Property)]
sealed class GuiBehaviourPropertyAttribute : Attribute {
    public object Default { get; set; }
}

internal abstract class GuiBehaviour : IDisposable {
    public GuiBehaviour(GuiElement element) {
        this.Element = element;
    }

    internal GuiElement Element { get; private set; }

    internal virtual void OnStart() {
    }

    public void Dispose() {
        dispose();
    }

    protected virtual void dispose() {
    }
}
