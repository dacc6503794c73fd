/*
 * Shows button states on a nine-slice textured element by shifting every piece's texture position
 * by one offset per state, and plays the click sound on click when PlayClickSound is set. Mouse
 * events set the pressed flag, the Active and Disabled setters set theirs, and each change re-runs
 * updateTexRect.
 */
using UnityEngine;

internal sealed class ScalableClickAnimationGuiBhvr : GuiBehaviour {
    /// <summary>
    /// Base texture positions of the nine pieces, read once when the behaviour is built; every
    /// state offset is added to these.
    /// </summary>
    private Vector2 topLeftCornerTex;
    private Vector2 topRightCornerTex;
    private Vector2 bottomLeftCornerTex;
    private Vector2 bottomRightCornerTex;
    private Vector2 leftBorderTex;
    private Vector2 rightBorderTex;
    private Vector2 topBorderTex;
    private Vector2 bottomBorderTex;
    private Vector2 fillTex;
    private bool active;
    private bool disabled;
    private bool pressed;

    public ScalableClickAnimationGuiBhvr(GuiElement element) : base(element) {
        Element.OnMouseDown += element_OnMouseDown;
        Element.OnMouseUp += element_OnMouseUp;
        Element.OnClicked += element_OnClicked;

        ScalableTextureGuiContent content = (ScalableTextureGuiContent)Element.Content;
        topLeftCornerTex = content.TopLeftCornerPosTex;
        topRightCornerTex = content.TopRightCornerPosTex;
        bottomLeftCornerTex = content.BottomLeftCornerPosTex;
        bottomRightCornerTex = content.BottomRightCornerPosTex;
        leftBorderTex = content.LeftBorderPosTex;
        rightBorderTex = content.RightBorderPosTex;
        topBorderTex = content.TopBorderPosTex;
        bottomBorderTex = content.BottomBorderPosTex;
        fillTex = content.FillPosTex;

        // Applies the current state at once, which with all flags false means the zero offset.
        updateTexRect();
    }

    [GuiBehaviourProperty]
    public float OffsetX { get; set; }

    [GuiBehaviourProperty]
    public float OffsetY { get; set; }

    [GuiBehaviourProperty]
    public Vector2 ActiveOffset { get; set; }
    
    [GuiBehaviourProperty]
    public Vector2 DisabledOffset { get; set; }

    [GuiBehaviourProperty(Default = true)]
    public bool PlayClickSound { get; set; }

    internal bool Active {
        get { return active; }
        set { Activate(value); }
    }

    internal bool Disabled {
        get { return disabled; }
        set { Disable(value); }
    }

    /// <summary>
    /// While disabled, mouse down and up leave the pressed flag unchanged.
    /// </summary>
    private void element_OnMouseDown(GuiElement sender, int button, Vector3 localPos, bool down) {
        if (!Disabled) {
            pressed = true;
            updateTexRect();
        }
    }

    private void element_OnMouseUp(GuiElement sender, int button, Vector3 localPos, bool down) {
        if (!Disabled) {
            pressed = false;
            updateTexRect();
        }
    }

    private void element_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down) {
        if (PlayClickSound && GuiManager.Instance != null) {
            GuiManager.Instance.PlayGuiSound(GuiManager.Instance.clickSound);
        }
    }

    /// <summary>
    /// Offsets are added to the saved base positions, not to the current ones, so switching states
    /// never accumulates; e.g. OffsetX 0.1 and OffsetY 0 move the fill to fillTex + (0.1, 0) and
    /// back to fillTex with the zero offset.
    /// </summary>
    private void setOffset(Vector2 offset) {
        ScalableTextureGuiContent content = (ScalableTextureGuiContent)Element.Content;
        content.TopLeftCornerPosTex = topLeftCornerTex + offset;
        content.TopRightCornerPosTex = topRightCornerTex + offset;
        content.BottomLeftCornerPosTex = bottomLeftCornerTex + offset;
        content.BottomRightCornerPosTex = bottomRightCornerTex + offset;
        content.LeftBorderPosTex = leftBorderTex + offset;
        content.RightBorderPosTex = rightBorderTex + offset;
        content.TopBorderPosTex = topBorderTex + offset;
        content.BottomBorderPosTex = bottomBorderTex + offset;
        content.FillPosTex = fillTex + offset;
    }

    /// <summary>
    /// Setting the same value again returns early without touching the content.
    /// </summary>
    private void Disable(bool disable) {
        if (disable == disabled) {
            return;
        }
        disabled = disable; 
        updateTexRect();
    }

    private void Activate(bool activate) {
        if (active == activate) {
            return;
        }
        active = activate; 
        updateTexRect();
    }

    /// <summary>
    /// Priority is disabled, then pressed, then active, then none, so DisabledOffset wins over
    /// every other state.
    /// </summary>
    private void updateTexRect() {
        if (disabled) {
            setOffset(DisabledOffset);
        } else if (pressed) {
            setOffset(new Vector2(OffsetX, OffsetY));
        } else if (active) {
            setOffset(ActiveOffset);
        } else {
            setOffset(Vector2.zero);
        }
    }
}
