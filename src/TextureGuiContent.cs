/*
 * Draws a textured quad over its container's unit square, using the container's GuiTransform, a
 * sub-rectangle of the texture and an optional tint.
 */
using UnityEngine;

internal sealed class TextureGuiContent : GuiContent
	{
		// members =============================================================
		private Rect texRect;
		private Vector3[] texCoords;
		
		// properties ==========================================================
		internal Texture2D Texture;
		internal Material BorderMaterial;
		internal Color Color			= Color.white;
		internal bool ColorEnable		= true;

		internal Rect TexRect
		{
			get { return this.texRect; }
			set
			{
				this.texRect = value;
				// Corners follow StandardQuad's order, so (xMin, yMax) pairs with quad corner (0,
				// 1) and the rectangle maps onto the quad without flipping.
				this.texCoords = new Vector3[4];
				this.texCoords[0] = new Vector3(this.texRect.xMin, this.texRect.yMax, 0f);
				this.texCoords[1] = new Vector3(this.texRect.xMax, this.texRect.yMax, 0f);
				this.texCoords[2] = new Vector3(this.texRect.xMax, this.texRect.yMin, 0f);
				this.texCoords[3] = new Vector3(this.texRect.xMin, this.texRect.yMin, 0f);
			}
		}

		// drawing -------------------------------------------------------------
		internal override void Draw()
		{
			// Nothing is drawn until both a material and a TexRect are set.
			if (BorderMaterial == null || texCoords == null)
				return;
			
			BorderMaterial.mainTexture = Texture;
			if (ColorEnable)
			{
				// Both the _TintColor property and the main color are set, so the tint applies
				// whichever of the two the shader reads.
				BorderMaterial.SetColor("_TintColor", Color);
				BorderMaterial.color = Color;
			}
			
			
			GL.LoadOrtho();
			// Needs Container to be set, which assigning this object to GuiElement.Content does.
			GL.MultMatrix(Container.GuiTransform);
	
			for (int p = 0; p < BorderMaterial.passCount; p++)
			{
				BorderMaterial.SetPass(p);
				
				GL.Begin(GL.QUADS);
				for (int v = 0; v < 4; v++)
				{
					GL.TexCoord(texCoords[v]);
					GL.Color(Color.gray);
					GL.Vertex(StandardQuad[v]);
				}
				GL.End();
			}
		}
	}
