/*
 * Plays the GUI manager's click sound every time the element is clicked.
 */
using UnityEngine;

internal class PlayClickSoundBhvr : GuiBehaviour {
	
	public PlayClickSoundBhvr(GuiElement element) : base(element) {
		Element.OnClicked += element_OnClicked;
	}
	
	protected void element_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down) {
		GuiManager.Instance.PlayGuiSound(GuiManager.Instance.clickSound);
	}
}
