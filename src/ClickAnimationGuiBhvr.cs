using UnityEngine;


/// <summary>
/// Swaps to the pressed texture while held, restoring the rect read from the content on first
/// press.
/// </summary>
internal class ClickAnimationGuiBhvr : GuiBehaviour {
    protected Rect defaultTexCoords;

    public ClickAnimationGuiBhvr(GuiElement element) : base(element) {
        Element.OnMouseDown += element_OnMouseDown;
        Element.OnMouseUp += element_OnMouseUp;
        Element.OnClicked += element_OnClicked;
    }

    [GuiBehaviourProperty]
    public Rect PressedTexCoords { get; set; }

    [GuiBehaviourProperty(Default = true)]
    public bool PlayClickSound { get; set; }

    protected virtual void element_OnMouseDown(GuiElement sender, int button, Vector3 localPos, bool down) {
        // An x below 0.001 is taken to mean the rect is not read yet, so a texture really starting
        // at x 0 would never get a pressed look.
        if (defaultTexCoords.x < 0.001f) { // default tex coords have not been fetched from the content yet
            defaultTexCoords = ((TextureGuiContent)Element.Content).TexRect;
            if (defaultTexCoords.x < 0.001f) {
                return; // still getting coords from uninitialized content, abort
            }
        }

        ((TextureGuiContent)Element.Content).TexRect = PressedTexCoords;
    }

    protected virtual void element_OnMouseUp(GuiElement sender, int button, Vector3 localPos, bool down) {
        // Nothing was swapped on press, so there is nothing to restore.
        if (defaultTexCoords.x < 0.001f) { // default tex coords have not been fetched from the content yet
            return; // abort
        }
        ((TextureGuiContent)Element.Content).TexRect = defaultTexCoords;
    }

    protected void element_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down) {
        if (PlayClickSound && GuiManager.Instance != null) {
            GuiManager.Instance.PlayGuiSound(GuiManager.Instance.clickSound);
        }
    }
}
