/*
 * Acts as the root of the element tree: its combined transform is a fixed orthographic projection
 * and its local transform is identity, so its children are laid out relative to the full screen.
 */
using UnityEngine;

// the GUI root element
internal sealed class GuiPage : GuiElement
	{
		// construction ========================================================
		public GuiPage()
		{
			// The root only forwards mouse events and never claims a press itself.
			this.WantsMouseEvents = false;
		}

		// calculations --------------------------------------------------------
		protected override void calculateTransform()
		{
			//classical 2D ortho-projection
			guiTransform = Matrix4x4.Ortho(-1f, 1f, -1f, 1f, 0f, 1000f);
			
			// calculate width and height in pixel coordinates
			viewportPixelWidth = ScreenPixelWidth;
			viewportPixelHeight = ScreenPixelHeight;
			
			guiTransformValid = true;

			raiseOnTransformChanged();
		}

		protected override void calculateLocalTransform()
		{
			localGuiTransform = Matrix4x4.identity;
			localGuiTransformValid = true;
		}

		// event handlers ------------------------------------------------------
		internal void OnScreenResolutionChanged(float width, float height)
		{
			// Aspect is width over height; for example, 1920 by 1080 gives about 1.78.
			base.ResizeScreen(width, height, width / height);
		}
	}
