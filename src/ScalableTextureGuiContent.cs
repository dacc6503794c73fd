using UnityEngine;

/// <summary>
/// Draws a nine-slice style frame into the container's unit square: four fixed corners, top/bottom
/// and left/right borders tiled along the edges, and a tiled fill in the middle, each tiled run
/// ending in one partial tile.
/// </summary>
internal sealed class ScalableTextureGuiContent : GuiContent
{
	/// <summary>
	///   <para>The width of the borders in pixels on the left side.</para>
	/// </summary>
	internal float LeftBorderWidthTex;

	/// <summary>
	///   <para>The width of the borders in pixels on the right side.</para>
	/// </summary>
	internal float RightBorderWidthTex;

	/// <summary>
	///   <para>The height of the borders in pixels on the top.</para>
	/// </summary>
	internal float TopBorderHeightTex;

	/// <summary>
	///   <para>The height of the borders in pixels on the bottom.</para>
	/// </summary>
	internal float BottomBorderHeightTex;

	/// <summary>
	///   <para>The vertical repeat size of the borders in pixels.</para>
	/// </summary>
	internal float BorderVerticalRepeatTex;

	/// <summary>
	///   <para>The horizontal repeat size of the borders in pixels.</para>
	/// </summary>
	internal float BorderHorizontalRepeatTex;

	/// <summary>
	///   <para>The vertical repeat size of the middle piece in pixels.</para>
	/// </summary>
	internal float FillVerticalRepeatTex;

	/// <summary>
	///   <para>The horizontal repeat size of the middle piece in pixels.</para>
	/// </summary>
	internal float FillHorizontalRepeatTex;

	/// <summary>
	///   <para>The left border at the position in pixel coordinates.</para>
	/// </summary>
	internal Vector2 LeftBorderPosTex;

	/// <summary>
	///   <para>The right border at the position in pixel coordinates.</para>
	/// </summary>
	internal Vector2 RightBorderPosTex;

	/// <summary>
	///   <para>The top border at the position in pixel coordinates.</para>
	/// </summary>
	internal Vector2 TopBorderPosTex;

	/// <summary>
	///   <para>The bottom border at the position in pixel coordinates.</para>
	/// </summary>
	internal Vector2 BottomBorderPosTex;

	/// <summary>
	///   <para>The top left corner at the position in pixel coordinates.</para>
	/// </summary>
	internal Vector2 TopLeftCornerPosTex;

	/// <summary>
	///   <para>The top right corner at the position in pixel coordinates.</para>
	/// </summary>
	internal Vector2 TopRightCornerPosTex;

	/// <summary>
	///   <para>The bottom left corner at the position in pixel coordinates.</para>
	/// </summary>
	internal Vector2 BottomLeftCornerPosTex;

	/// <summary>
	///   <para>The bottom right corner at the position in pixel coordinates.</para>
	/// </summary>
	internal Vector2 BottomRightCornerPosTex;

	/// <summary>
	///   <para>Stretch horizontally insted of repeating horizontally.</para>
	/// </summary>
	internal bool HorizontalStretch;

	/// <summary>
	///   <para>The position of the middle piece in pixel coordinates.</para>
	/// </summary>
	internal Vector2 FillPosTex;

	/// <summary>
	///   <para>The width of the border on the left side in normalized coordinates.</para>
	/// </summary>
	internal float LeftBorderWidth;

	/// <summary>
	///   <para>The GUI material for the borders.</para>
	/// </summary>
	internal Material BorderMaterial;

	/// <summary>
	///   <para>The GUI material for the middle piece.</para>
	/// </summary>
	internal Material FillMaterial;

	/// <summary>
	///   <para>The update source texture.</para>
	/// </summary>
	internal Texture2D Texture;

	// scaled sizes in normalized coordinates
	private float BorderVerticalRepeat;
	/// <summary>
	/// These are recomputed on every Draw from the texel values, so writing them elsewhere has no
	/// lasting effect.
	/// </summary>
	private float BorderHorizontalRepeat;
	private float FillVerticalRepeat;
	private float FillHorizontalRepeat;
	private float RightBorderWidth;
	private float TopBorderHeight;
	private float BottomBorderHeight;


	/// <summary>
	/// Emits one quad as four vertices in the order top-left, top-right, bottom-right, bottom-left;
	/// it must be called between GL.Begin(GL.QUADS) and GL.End.
	/// </summary>
	private void drawQuad(float vxMin, float vyMin, float vxMax, float vyMax, float txMin, float tyMin, float txMax, float tyMax)
	{
		// Texture v is taken from tyMax at the vertex with y max, so texture rows run the same way
		// as screen y.
		GL.TexCoord2(txMin, tyMax);
		GL.Color(Color.gray);
		GL.Vertex3(vxMin, vyMax, 0f);
		GL.TexCoord2(txMax, tyMax);
		GL.Color(Color.gray);
		GL.Vertex3(vxMax, vyMax, 0f);
		GL.TexCoord2(txMax, tyMin);
		GL.Color(Color.gray);
		GL.Vertex3(vxMax, vyMin, 0f);
		GL.TexCoord2(txMin, tyMin);
		GL.Color(Color.gray);
		GL.Vertex3(vxMin, vyMin, 0f);
	}

	/// <summary>
	/// Draws nothing unless both materials are set; all vertex positions are in the 0..1 space of
	/// Container.GuiTransform.
	/// </summary>
	internal override void Draw()
	{
		if (BorderMaterial == null || FillMaterial == null)
		{
			return;
		}

		#region Calculate GUI scale correction

		// calculate vertical and horizontal scale in case element hasn't uniformed scale
		float xScale = Container.GuiTransform.MultiplyVector(new Vector3(1, 0, 0)).magnitude;
		// The magnitude of each transformed axis gives its scale, so a rotated or non-uniformly
		// scaled container still yields the true width and height.
		float yScale = Container.GuiTransform.MultiplyVector(new Vector3(0, 1, 0)).magnitude;

		// determines GUI element scale in absolute (screen pixel) coordinates (resolution limited)
		float xSizePix = xScale * Container.ScreenPixelWidth;
		float ySizePix = yScale * Container.ScreenPixelHeight;
		// Width-to-height ratio in screen pixels, e.g. 400 by 100 pixels gives 4; it keeps borders
		// square in pixels on a stretched element.
		float sizeRatio = xSizePix / ySizePix;

		#endregion

		#region Calculate scaled sizes

		// calculate scaled border sizes
		float borderFactor = LeftBorderWidth / LeftBorderWidthTex;
		// LeftBorderWidth is the only size set in normalized units; every other size is scaled
		// from it by the same texel-to-unit factor.
		RightBorderWidth = borderFactor * RightBorderWidthTex;
		// Heights are multiplied by sizeRatio because a unit of height spans fewer pixels than a
		// unit of width when the element is wider than tall, e.g. ratio 4 makes a 10-texel height
		// four times a 10-texel width in units.
		TopBorderHeight = borderFactor * TopBorderHeightTex * sizeRatio;
		BottomBorderHeight = borderFactor * BottomBorderHeightTex * sizeRatio;

		// Left border width in texels must not be zero, and top border height in texels too, or
		// these divisions give infinity or NaN.
		BorderHorizontalRepeat = (BorderHorizontalRepeatTex / LeftBorderWidthTex) * LeftBorderWidth;
		BorderVerticalRepeat = (BorderVerticalRepeatTex / TopBorderHeightTex) * TopBorderHeight;

		FillHorizontalRepeat = (FillHorizontalRepeatTex / LeftBorderWidthTex) * LeftBorderWidth;
		FillVerticalRepeat = (FillVerticalRepeatTex / TopBorderHeightTex) * TopBorderHeight;

		#endregion

		// used to correct the flickering at the intersection 
		// of two pieces (if texel positions overlap for sprites)
		float epsTx = 0.001953125f;

		#region Draw borders

		// set border material
		BorderMaterial.mainTexture = Texture;

		// load orthographic projection
		GL.LoadOrtho();

		// multiply with container transform
		GL.MultMatrix(Container.GuiTransform);

		// loop through every border material pass
		for (int p = 0; p < BorderMaterial.passCount; p++)
		{
			// Each pass redraws every border quad, so a material with several passes draws the
			// geometry once per pass.
			BorderMaterial.SetPass(p);

			// draw borders within one pass
			GL.Begin(GL.QUADS);

			// draw four corners

			drawQuad(// bottom left corner
					 0.0f,              // x - min
					 0.0f,              // y - min
					 LeftBorderWidth,   // x - max
					 BottomBorderHeight,// y - max
					 BottomLeftCornerPosTex.x + epsTx,              // x - min
					 BottomLeftCornerPosTex.y + epsTx,              // y - min
					 BottomLeftCornerPosTex.x - epsTx + LeftBorderWidthTex, // x - max
					 BottomLeftCornerPosTex.y - epsTx + BottomBorderHeightTex);// y - max

			// The top corners are anchored to y = 1 and the right ones to x = 1, so corners stay
			// fixed while the middle stretches.
			drawQuad(// top left corner
					 0.0f,              // x - min
					 1.0f - TopBorderHeight, // y - min
					 LeftBorderWidth,   // x - max
					 1.0f,   // y - max
					 TopLeftCornerPosTex.x + epsTx,      // x - min
					 TopLeftCornerPosTex.y + epsTx,      // y - min
					 TopLeftCornerPosTex.x - epsTx + LeftBorderWidthTex,   // x - max
					 TopLeftCornerPosTex.y - epsTx + TopBorderHeightTex);// y - max

			drawQuad(// bottom right corner
					 1.0f - RightBorderWidth,             // x - min
					 0.0f,            // y - min
					 1.0f,              // x - max
					 BottomBorderHeight,// y - max
					 BottomRightCornerPosTex.x + epsTx,  // x - min
					 BottomRightCornerPosTex.y + epsTx,       // y - min
					 BottomRightCornerPosTex.x - epsTx + RightBorderWidthTex,// x - max
					 BottomRightCornerPosTex.y - epsTx + BottomBorderHeightTex);// y - max
			drawQuad(// top right corner
					 1.0f - RightBorderWidth,   // x - min
					 1.0f - TopBorderHeight, // y - min
					 1.0f,   // x - max
					 1.0f, // y - max
					 TopRightCornerPosTex.x + epsTx,           // x - min
					 TopRightCornerPosTex.y + epsTx,      // y - min
					 TopRightCornerPosTex.x - epsTx + RightBorderWidthTex,  // x - max
					 TopRightCornerPosTex.y - epsTx + TopBorderHeightTex);// y - max

			// vertical and horizontal borders
			if (BorderHorizontalRepeat > 0)
			{
				// Span between the corners measured in tiles, e.g. span 0.8 and tile 0.3 gives
				// 2.666: two whole tiles and a remainder of 0.666.
				float horStretch = (1.0f - LeftBorderWidth - RightBorderWidth) / BorderHorizontalRepeat;
				int horCount = (int)horStretch;
				float horRes = horStretch - horCount;

				// With HorizontalStretch the whole tiles become one quad that stretches a single
				// tile's texels across them, instead of repeating it.
				if (!HorizontalStretch)
				{
					for (int n = 0; n < horCount; n++)
					{
						drawQuad(// bottom border
								 LeftBorderWidth + (n * BorderHorizontalRepeat),             // x - min
								 0.0f,            // y - min
								 LeftBorderWidth + ((n + 1) * BorderHorizontalRepeat), // x - max
								 BottomBorderHeight,// y - max
								 BottomBorderPosTex.x + epsTx,  // x - min
								 BottomBorderPosTex.y + epsTx,       // y - min
								 BottomBorderPosTex.x - epsTx + BorderHorizontalRepeatTex,// x - max
								 BottomBorderPosTex.y - epsTx + BottomBorderHeightTex);// y - max

						drawQuad(// top border
								 LeftBorderWidth + (n * BorderHorizontalRepeat),   // x - min
								 1.0f - TopBorderHeight, // y - min
								 LeftBorderWidth + ((n + 1) * BorderHorizontalRepeat),             // x - max
								 1.0f, // y - max
								 TopBorderPosTex.x + epsTx,           // x - min
								 TopBorderPosTex.y + epsTx,      // y - min
								 TopBorderPosTex.x - epsTx + BorderHorizontalRepeatTex,  // x - max
								 TopBorderPosTex.y - epsTx + TopBorderHeightTex);// y - max
					}
				}
				else
				{
					// bottom border
					drawQuad(LeftBorderWidth, 0.0f,
							LeftBorderWidth + (horCount * BorderHorizontalRepeat), BottomBorderHeight,
							BottomBorderPosTex.x + epsTx,
							BottomBorderPosTex.y + epsTx,
							BottomBorderPosTex.x - epsTx + BorderHorizontalRepeatTex,
							BottomBorderPosTex.y - epsTx + BottomBorderHeightTex);

					// top border
					drawQuad(LeftBorderWidth, 1.0f - TopBorderHeight,
							LeftBorderWidth + (horCount * BorderHorizontalRepeat), 1.0f,
							TopBorderPosTex.x + epsTx,
							TopBorderPosTex.y + epsTx,
							TopBorderPosTex.x - epsTx + BorderHorizontalRepeatTex,
							TopBorderPosTex.y - epsTx + TopBorderHeightTex);
				}

				// bottom border
				drawQuad(LeftBorderWidth + (horCount * BorderHorizontalRepeat), 0.0f,
						1.0f - RightBorderWidth, BottomBorderHeight,
						BottomBorderPosTex.x + epsTx,
						BottomBorderPosTex.y + epsTx,
						BottomBorderPosTex.x - epsTx + (BorderHorizontalRepeatTex * horRes),
						BottomBorderPosTex.y - epsTx + BottomBorderHeightTex);

				// top border
				drawQuad(LeftBorderWidth + (horCount * BorderHorizontalRepeat),
						1.0f - TopBorderHeight, 1.0f - RightBorderWidth, 1.0f,
						TopBorderPosTex.x + epsTx,
						TopBorderPosTex.y + epsTx,
						TopBorderPosTex.x - epsTx + (BorderHorizontalRepeatTex * horRes),
						TopBorderPosTex.y - epsTx + TopBorderHeightTex);
			}

			// A zero vertical repeat skips the side borders entirely, and the same holds for the
			// top and bottom borders with a zero horizontal repeat.
			if (BorderVerticalRepeat > 0)
			{
				float verStretch = (1.0f - TopBorderHeight - BottomBorderHeight) / BorderVerticalRepeat;
				int verCount = (int)verStretch;
				float verRes = verStretch - verCount;

				// Left border tiles are drawn in the same loop as the right ones, bottom to top.
				for (int n = 0; n < verCount; n++)
				{
					drawQuad(0.0f, BottomBorderHeight + (n * BorderVerticalRepeat),
							 LeftBorderWidth, BottomBorderHeight + ((n + 1) * BorderVerticalRepeat),
							 LeftBorderPosTex.x + epsTx,
							 LeftBorderPosTex.y + epsTx,
							 LeftBorderPosTex.x - epsTx + LeftBorderWidthTex,
							 LeftBorderPosTex.y - epsTx + BorderVerticalRepeatTex);

					// right border
					drawQuad(1.0f - RightBorderWidth, BottomBorderHeight + (n * BorderVerticalRepeat),
							1.0f, BottomBorderHeight + ((n + 1) * BorderVerticalRepeat),
							RightBorderPosTex.x + epsTx,
							RightBorderPosTex.y + epsTx,
							RightBorderPosTex.x - epsTx + RightBorderWidthTex,
							RightBorderPosTex.y - epsTx + BorderVerticalRepeatTex);
				}

				// left border
				drawQuad(0.0f, BottomBorderHeight + (verCount * BorderVerticalRepeat),
						LeftBorderWidth, 1.0f - TopBorderHeight,
						LeftBorderPosTex.x + epsTx,
						LeftBorderPosTex.y + epsTx,
						LeftBorderPosTex.x - epsTx + LeftBorderWidthTex,
						LeftBorderPosTex.y - epsTx + (BorderVerticalRepeatTex * verRes));

				// right border
				drawQuad(1.0f - RightBorderWidth, BottomBorderHeight + (verCount * BorderVerticalRepeat),
						1.0f, 1.0f - TopBorderHeight,
						RightBorderPosTex.x + epsTx,
						RightBorderPosTex.y + epsTx,
						RightBorderPosTex.x - epsTx + RightBorderWidthTex,
						RightBorderPosTex.y - epsTx + (BorderVerticalRepeatTex * verRes));
			}

			// The corner quads above are drawn even when both repeats are zero.
			GL.End();
		}

		#endregion

		#region Draw fill

		// The fill is skipped entirely if either fill repeat is not positive.
		if (FillHorizontalRepeat > 0 && FillVerticalRepeat > 0)
		{
			FillMaterial.mainTexture = Texture;

			for (int p = 0; p < FillMaterial.passCount; p++)
			{
				FillMaterial.SetPass(p);

				GL.Begin(GL.QUADS);

				// horizontal and vertical positions of fill pattern
				float horStretch = (1.0f - LeftBorderWidth - RightBorderWidth) / FillHorizontalRepeat;
				// The remainder tile uses only horRes of the tile's texels, so the pattern is cut
				// off rather than squashed.
				int horCount = (int)horStretch;
				float horRes = horStretch - horCount;
				float verStretch = (1.0f - TopBorderHeight - BottomBorderHeight) / FillVerticalRepeat;
				int verCount = (int)verStretch;
				float verRes = verStretch - verCount;

				// Full rows first; the partial top row and the partial top-right cell are drawn
				// after the loop.
				for (int m = 0; m < verCount; m++)
				{
					if (!HorizontalStretch)
					{
						for (int n = 0; n < horCount; n++)
						{
							drawQuad(LeftBorderWidth + (n * FillHorizontalRepeat),
									BottomBorderHeight + (m * FillVerticalRepeat),
									LeftBorderWidth + ((n + 1) * FillHorizontalRepeat),
									BottomBorderHeight + ((m + 1) * FillVerticalRepeat),
									FillPosTex.x + epsTx,
									FillPosTex.y + epsTx,
									FillPosTex.x - epsTx + FillHorizontalRepeatTex,
									FillPosTex.y - epsTx + FillVerticalRepeatTex);
						}
					}
					else
					{
						drawQuad(LeftBorderWidth,
								BottomBorderHeight + (m * FillVerticalRepeat),
								LeftBorderWidth + (horCount * FillHorizontalRepeat),
								BottomBorderHeight + ((m + 1) * FillVerticalRepeat),
								FillPosTex.x + epsTx,
								FillPosTex.y + epsTx,
								FillPosTex.x - epsTx + FillHorizontalRepeatTex,
								FillPosTex.y - epsTx + FillVerticalRepeatTex);
					}

					// Right end of each full row: a partial-width cell covering the horizontal
					// remainder.
					drawQuad(LeftBorderWidth + (horCount * FillHorizontalRepeat),
							BottomBorderHeight + (m * FillVerticalRepeat),
							1.0f - RightBorderWidth,
							BottomBorderHeight + ((m + 1) * FillVerticalRepeat),
							FillPosTex.x + epsTx,
							FillPosTex.y + epsTx,
							FillPosTex.x - epsTx + (FillHorizontalRepeatTex * horRes),
							FillPosTex.y - epsTx + FillVerticalRepeatTex);
				}

				if (!HorizontalStretch)
				{
					for (int n = 0; n < horCount; n++)
					{
						drawQuad(LeftBorderWidth + (n * FillHorizontalRepeat),
								BottomBorderHeight + (verCount * FillVerticalRepeat),
								LeftBorderWidth + ((n + 1) * FillHorizontalRepeat),
								1.0f - TopBorderHeight,
								FillPosTex.x + epsTx,
								FillPosTex.y + epsTx,
								FillPosTex.x - epsTx + FillHorizontalRepeatTex,
								FillPosTex.y - epsTx + (FillVerticalRepeatTex * verRes));
					}
				}
				else
				{
					drawQuad(LeftBorderWidth,
							BottomBorderHeight + (verCount * FillVerticalRepeat),
							LeftBorderWidth + (horCount * FillHorizontalRepeat),
							1.0f - TopBorderHeight,
							FillPosTex.x + epsTx,
							FillPosTex.y + epsTx,
							FillPosTex.x - epsTx + FillHorizontalRepeatTex,
							FillPosTex.y - epsTx + (FillVerticalRepeatTex * verRes));
				}

				drawQuad(LeftBorderWidth + (horCount * FillHorizontalRepeat),
						BottomBorderHeight + (verCount * FillVerticalRepeat),
						1.0f - RightBorderWidth,
						1.0f - TopBorderHeight,
						FillPosTex.x + epsTx,
						FillPosTex.y + epsTx,
						FillPosTex.x - epsTx + (FillHorizontalRepeatTex * horRes),
						FillPosTex.y - epsTx + (FillVerticalRepeatTex * verRes));

				// Borders are drawn before the fill, both with orthographic projection and the
				// container transform loaded once above.
				GL.End();
			}
		}

		#endregion
	}
}
