/*
 * A yes/no confirmation window. Each button raises OnYes or OnNo with the window as sender, and
 * these handlers don't close the window themselves.
 */
using System;

using UnityEngine;

internal sealed class ReallyQuitWindow : GuiWindow {

	internal ReallyQuitWindow (GuiPage page, GuiSetup guiSetup) :
	base(page, guiSetup)
	{
		this.windowContent["Yes_Button"].OnClicked += this.YesButton_OnClicked;
		this.windowContent["No_Button"].OnClicked += this.NoButton_OnClicked;
	}

	internal event EventHandler OnYes;
	internal event EventHandler OnNo;
	private void YesButton_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down)
	{
		if (this.OnYes != null)
		{
			this.OnYes(this, null);
		}
	}

	private void NoButton_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down)
	{
		if (this.OnNo != null)
		{
			this.OnNo(this, null);
		}
	}
}
