/*
 * Credits dialog whose menu button closes it.
 */
using UnityEngine; 

sealed class CreditsWindow : GuiWindow
{
	internal CreditsWindow(GuiPage page, GuiSetup guiSetup) : base(page, guiSetup)
	{
        this.windowContent["Menu_Button"].OnClicked += new GuiElement.MouseButtonEventHandler(menuButton_OnClicked);
	}

    private void menuButton_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down)
    {
        Close();
    }
} 
