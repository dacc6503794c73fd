/*
 * Swaps a textured GUI element's texture rectangle to show its state, and plays the GUI click
 * sound on click when PlayClickSound is set. Mouse down and up set a pressed flag, the Active and
 * Disabled setters set their own flags, and every change re-runs updateTexRect.
 */
using UnityEngine;


internal class ButtonBehaviour : GuiBehaviour {
    protected Rect defaultTexCoords;
    private bool active;
    private bool disabled;
	private bool pressed;
	
	public ButtonBehaviour(GuiElement element) : base(element) {
        // The rectangle the content has when the behaviour is built becomes the default rectangle,
        // so the content must already have its normal rectangle at that point.
        defaultTexCoords = ((TextureGuiContent)Element.Content).TexRect;

        Element.OnMouseDown += element_OnMouseDown;
        Element.OnMouseUp += element_OnMouseUp;
        Element.OnClicked += element_OnClicked;
	}

    [GuiBehaviourProperty]
    public Rect PressedTexCoords { get; set; }

    [GuiBehaviourProperty(Default = true)]
    public bool PlayClickSound { get; set; }
    [GuiBehaviourProperty]
    public Rect ActiveTexCoords { get; set; }
    [GuiBehaviourProperty]
    public Rect DisabledTexCoords { get; set; }

    internal bool Active { get { return active; } set { active = value; updateTexRect(); } } 
    internal bool Disabled { get { return disabled; } set { disabled = value; updateTexRect(); } }

	protected virtual void element_OnMouseDown(GuiElement sender, int button, Vector3 localPos, bool down) {
        pressed = true;
		updateTexRect();
	}
	
	protected virtual void element_OnMouseUp(GuiElement sender, int button, Vector3 localPos, bool down) {
        pressed = false;
		updateTexRect();
	}

    protected void element_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down) {
        if (PlayClickSound && GuiManager.Instance != null) {
            GuiManager.Instance.PlayGuiSound(GuiManager.Instance.clickSound);
        }
    }
	
	/// <summary>
	/// Priority is disabled, then pressed, then active, then default, so a disabled button keeps
	/// its disabled look while pressed.
	/// </summary>
	private void updateTexRect() {
        if (disabled) {
            ((TextureGuiContent)Element.Content).TexRect = DisabledTexCoords;
        } else if (pressed) {
            ((TextureGuiContent)Element.Content).TexRect = PressedTexCoords;
        } else if (active) {
            ((TextureGuiContent)Element.Content).TexRect = ActiveTexCoords;
        } else {
            ((TextureGuiContent)Element.Content).TexRect = defaultTexCoords;
		}
	}
}
