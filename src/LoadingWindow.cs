/*
 * A window whose Open also plays the supplied animation; when that animation is null, only the
 * window opens.
 */
using UnityEngine;

internal sealed class LoadingWindow : GuiWindow {

	private Animation LoadingAnimation;

	internal LoadingWindow(GuiPage page, GuiSetup guiSetup, Animation LoadingAnimation) : base(page, guiSetup)
	{
		this.LoadingAnimation = LoadingAnimation;
	}

	internal override void Open ()
	{
		base.Open ();
		if(this.LoadingAnimation != null)
		{ this.LoadingAnimation.Play(); }
	}
}
