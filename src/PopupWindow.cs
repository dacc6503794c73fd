/*
 * A message popup with one action button. ShowMessage sets the text, an optional placeholder
 * replacer and the button, then opens the popup. OnPopupButtonClicked holds the button's handler
 * and is cleared whenever either button closes the popup. The handler gets the sender stored by
 * ShowMessage.
 */
using System;

using UnityEngine;

internal sealed class PopupWindow : GuiWindow {

	internal PopupWindow (GuiPage page, GuiSetup guiSetup) :
	base(page, guiSetup)
	{
		this.windowContent["Close_Button_ClickArea"].OnClicked += this.closeButton_OnClicked;
		this.windowContent["Popup_Button"].OnClicked += this.popupButton_OnClicked;
	}

	internal event EventHandler OnPopupButtonClicked;

	internal void ShowMessage(object sender, string title, string message, TextGuiContentPlaceholderReplacer replacer, string buttonText, EventHandler buttonHandler)
	{
		this.sender = sender;

		(this.windowContent["PopupText_Label"].Content as TextGuiContent).Text = message;
		// A supplied replacer replaces every earlier replacer. Without one, replacers from the
		// previous message stay in place.
		if (replacer != null)
		{

			(this.windowContent["PopupText_Label"].Content as TextGuiContent).replacers.Clear();
			(this.windowContent["PopupText_Label"].Content as TextGuiContent).replacers.Add(replacer);
			(this.windowContent["PopupText_Label"].Content as TextGuiContent).InvalidateText();
		}

		// The handler is used only when button text is also given; otherwise the button has no
		// handler and shows the back label.
		if((buttonHandler != null) && !string.IsNullOrEmpty(buttonText))
		{
			OnPopupButtonClicked += buttonHandler;
			(this.windowContent["Button_Label"].Content as TextGuiContent).Text = buttonText;
		}
		else
		{
			OnPopupButtonClicked = null;
			(this.windowContent["Button_Label"].Content as TextGuiContent).Text = "general/back";
		}
		this.Open();
	}
	
	private void closeButton_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down)
	{
		this.Close();
		OnPopupButtonClicked = null;
	}

	private void popupButton_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down)
	{
		// The popup closes first, then the handler runs with the original sender and is then
		// cleared.
		this.Close();
		if(this.OnPopupButtonClicked != null)
		{
			this.OnPopupButtonClicked(this.sender, null);
		}
		OnPopupButtonClicked = null;
	}

	internal object sender;
}
