using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Renaming is excluded for the type only, not for its members.
/// </summary>
[Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = false)]
internal sealed class TextGuiContent : GuiContent, IDisposable
{
	/// <summary>
	/// Every instance registers itself here so a language change can mark all of them dirty;
	/// Dispose must be called or the instance stays referenced.
	/// </summary>
	private static List<TextGuiContent> allTextGuiContent = new List<TextGuiContent>();

	/// <summary>
	///   <para>The 3D text mesh font.</para>
	/// </summary>
	internal Font Font;

	/// <summary>
	/// Fixed line height used to measure and normalize glyph metrics.
	/// </summary>
	internal const float FontSize = 48f;

	/// <summary>
	///   <para>Text color.</para>
	/// </summary>
	internal Color Color;

	/// <summary>
	///   <para>Text to be rendered.</para>
	/// </summary>
	private string text;

	// caches the final text after localization
	private string finalText;
	// indication whether the text has changed
	private bool isFinalTextDirty;

	// internal indication whether this is measured
	private bool isMeasureRequired;

	// text size relative to GUI element height 
	private float textSize;
	/// <summary>
	/// Value set through TextSize; textSize itself may shrink while fitting and is reset to this
	/// before each measure.
	/// </summary>
	private float originalTextSize;

	// lines of text according alignment settings
	private string[] textLines;
	// lengths of the text lines
	private float[] textLineLengths;

	// boundaries of text within the content itself
	private Rect measureBounds;
	// boundaries of the text on screen relative to GUI element
	private Rect textDrawBounds;
	// text offset of the text on screen relative to the GUI element
	private Vector2 textDrawOffset;
	// the height of text to be drawn
	private float textYScale;
	// the width of text to be drawn
	private float textXScale;
	// alignment of the text within its box
	private GuiTextAlignments alignments;

	// the line height
	private float fontHeight = -1;

	internal List<TextGuiContentPlaceholderReplacer> replacers;

	static TextGuiContent()
	{
		// Subscribed once for the type, never removed.
		Localization.Instance.OnLocalizationChanged += Localization_LanguageChanged;
	}

	internal TextGuiContent()
	{
		textLines = new string[0];
		textLineLengths = new float[0];
		replacers = new List<TextGuiContentPlaceholderReplacer>();

		text = string.Empty;

		allTextGuiContent.Add(this);
	}

	internal float TextSize
	{
		get
		{
			return textSize;
		}
		set
		{
			// Changes smaller than 0.001 are ignored and do not force a new measurement.
			if (Math.Abs(textSize - value) < 0.001f)
			{
				return;
			}

			textSize = value;
			originalTextSize = value;
			isMeasureRequired = true;
		}
	}

	/// <summary>
	///   <para>Text to be rendered.</para>
	/// </summary>
	internal string Text
	{
		get
		{
			return text;
		}
		set
		{
			// Throws if value is null, since Equals is called on the current non-null text.
			if (text.Equals(value))
			{
				return;
			}

			text = value;
			isFinalTextDirty = true;
			isMeasureRequired = true;
		}
	}

	internal string FinalText
	{
		get
		{
			if (isFinalTextDirty)
			{
				// Localization and placeholder replacement run lazily on first read after a
				// change.
				buildFinalText();
			}

			return finalText;
		}
	}

	internal GuiTextAlignments Alignments
	{
		get
		{
			return alignments;
		}
		set
		{
			alignments = value;
			isMeasureRequired = true;
		}
	}

	private static void Localization_LanguageChanged(object sender, EventArgs args)
	{
		foreach (TextGuiContent content in allTextGuiContent)
		{
			content.InvalidateText();
		}
	}

	public void Dispose()
	{
		allTextGuiContent.Remove(this);
	}

	internal void InvalidateMeasurement()
	{
		isMeasureRequired = true;
	}

	internal void InvalidateText()
	{
		isFinalTextDirty = true;
		InvalidateMeasurement();
	}

	internal override void Draw()
	{
		// if the text is empty no measurement and no drawing is required
		if (string.IsNullOrEmpty(FinalText))
		{
			return;
		}

		// A failed measurement skips the frame and leaves isMeasureRequired set, so it is retried
		// next Draw.
		if (isMeasureRequired && !measure())
		{
			return;
		}

		Font.material.color = Color;

		GL.LoadOrtho();

		GL.MultMatrix(Container.GuiTransform);

		for (int p = 0; p < Font.material.passCount; p++)
		{
			Font.material.SetPass(p);

			GL.Begin(GL.QUADS);

			// drawing position in text height
			float currentYPos = textDrawBounds.y;

			// loop through lines
			for (int lineIdx = 0; lineIdx < textLines.Length; lineIdx++)
			{
				string lineText = textLines[lineIdx];
				float lineWidth = textLineLengths[lineIdx];

				// determine line alignment
				float currentXPos;

				// HorizontalCenter is tested before Right, so it wins when both flags are set.
				if ((alignments & GuiTextAlignments.HorizontalCenter) == GuiTextAlignments.HorizontalCenter)
				{
					currentXPos = textDrawBounds.x + (textDrawBounds.width - lineWidth * textXScale) * 0.5f;
				}
				else if ((alignments & GuiTextAlignments.Right) == GuiTextAlignments.Right)
				{
					currentXPos = textDrawBounds.x + textDrawBounds.width - (lineWidth * textXScale);
				}
				else
				{
					currentXPos = textDrawBounds.x;
				}

				// go through all chars of the text
				foreach (char c in lineText)
				{
					CharacterInfo ch;
					bool found = Font.GetCharacterInfo(c, out ch);

					// A missing glyph requests the characters, closes the open GL.Begin and
					// abandons the frame; the next measure repeats the layout.
					if (!found)
					{
						GL.End();
						addFontCharacters(FinalText);
						return;
					}

					GL.Color(Color.white);

					if (ch.flipped)
					{
						GL.TexCoord2(ch.uv.xMax, ch.uv.yMin);
						GL.Vertex3(currentXPos + (ch.vert.xMin * textXScale), currentYPos + (ch.vert.yMin * textYScale), 0f);
						GL.TexCoord2(ch.uv.xMax, ch.uv.yMax);
						GL.Vertex3(currentXPos + (ch.vert.xMax * textXScale), currentYPos + (ch.vert.yMin * textYScale), 0f);
						GL.TexCoord2(ch.uv.xMin, ch.uv.yMax);
						GL.Vertex3(currentXPos + (ch.vert.xMax * textXScale), currentYPos + (ch.vert.yMax * textYScale), 0f);
						GL.TexCoord2(ch.uv.xMin, ch.uv.yMin);
						GL.Vertex3(currentXPos + (ch.vert.xMin * textXScale), currentYPos + (ch.vert.yMax * textYScale), 0f);
					}
					else
					{
						GL.TexCoord2(ch.uv.xMin, ch.uv.yMax);
						GL.Vertex3(currentXPos + (ch.vert.xMin * textXScale), currentYPos + (ch.vert.yMin * textYScale), 0f);
						GL.TexCoord2(ch.uv.xMax, ch.uv.yMax);
						GL.Vertex3(currentXPos + (ch.vert.xMax * textXScale), currentYPos + (ch.vert.yMin * textYScale), 0f);
						GL.TexCoord2(ch.uv.xMax, ch.uv.yMin);
						GL.Vertex3(currentXPos + (ch.vert.xMax * textXScale), currentYPos + (ch.vert.yMax * textYScale), 0f);
						GL.TexCoord2(ch.uv.xMin, ch.uv.yMin);
						GL.Vertex3(currentXPos + (ch.vert.xMin * textXScale), currentYPos + (ch.vert.yMax * textYScale), 0f);
					}

					currentXPos += ch.width * textXScale;
				}

				// Lines go downward: y starts at the top of the block and drops by one scaled line
				// height each line.
				currentYPos -= fontHeight * textYScale;
			}

			GL.End();
		}
	}

	private bool measure()
	{
		if (Container == null || Font == null)
		{
			return false;
		}

		// calculate vertical and horizontal scale in case element hasn't uniformed scale
		float xScale = Container.GuiTransform.MultiplyVector(new Vector3(1, 0, 0)).magnitude;
		float yScale = Container.GuiTransform.MultiplyVector(new Vector3(0, 1, 0)).magnitude;

		// determines GUI element scale in absolute (screen pixel) coordinates (resolution limited)
		float xSizePix = xScale * Container.ScreenPixelWidth;
		float ySizePix = yScale * Container.ScreenPixelHeight;
		float sizeRatio = xSizePix / ySizePix;

		// set font height
		this.fontHeight = FontSize;

		textSize = originalTextSize;
		// normalize text size with GUI its height
		textYScale = textSize / fontHeight;

		// correct text stretching with element horizontal scale
		textXScale = textYScale / sizeRatio;

		// check for minimum text scale
		if (fontHeight <= 0.0001f)
		{
			return false;
		}

		// The measure box is the element in font units, e.g. text size 0.5 gives a height of 96
		// for font height 48.
		FontUtils.MeasureResult result =
			FontUtils.Measure(Font, FinalText, new Rect(0.0f, 0.0f, (fontHeight / TextSize) * sizeRatio, fontHeight / TextSize), fontHeight,
							out textLines, out textLineLengths, out measureBounds);

		// Shrinks the size by 0.05 at a time until the text fits, giving up once the scale reaches
		// almost zero.
		while (result == FontUtils.MeasureResult.MaxPixelsReached)
		{
			textSize -= 0.05f;

			// normalize text size with GUI its height
			textYScale = textSize / fontHeight;

			// correct text stretching with element horizontal scale
			textXScale = textYScale / sizeRatio;

			// check for minimum text scale
			if (textYScale <= 0.0001f)
			{
				return false;
			}

			result = FontUtils.Measure(Font, FinalText, new Rect(0.0f, 0.0f, (fontHeight / TextSize) * sizeRatio, fontHeight / TextSize), fontHeight,
										out textLines, out textLineLengths, out measureBounds);
		}

		if (result == FontUtils.MeasureResult.MissingGlyphsError)
		{
			addFontCharacters(FinalText);
			return false;
		}

		// determine bounds for drawing the text with given alignment config
		textDrawBounds = default(Rect);
		textDrawBounds.width = measureBounds.width * textXScale;
		textDrawBounds.height = measureBounds.height * textYScale;

		if ((alignments & GuiTextAlignments.Left) == GuiTextAlignments.Left)
		{
			textDrawBounds.x = 0;
		}
		else if ((alignments & GuiTextAlignments.Right) == GuiTextAlignments.Right)
		{
			textDrawBounds.x = 1.0f - textDrawBounds.width;
		}
		else if ((alignments & GuiTextAlignments.HorizontalCenter) == GuiTextAlignments.HorizontalCenter)
		{
			textDrawBounds.x = (1.0f - textDrawBounds.width) * 0.5f;
		}

		if ((alignments & GuiTextAlignments.Bottom) == GuiTextAlignments.Bottom)
		{
			// y holds the top line's position, so bottom alignment places the top one block height
			// above 0.
			textDrawBounds.y = textDrawBounds.height;
		}
		else if ((alignments & GuiTextAlignments.Top) == GuiTextAlignments.Top)
		{
			textDrawBounds.y = 1.0f;
		}
		else if ((alignments & GuiTextAlignments.VerticalCenter) == GuiTextAlignments.VerticalCenter)
		{
			textDrawBounds.y = (1.0f + textDrawBounds.height) * 0.5f;
		}

		isMeasureRequired = false;

		return true;
	}

	protected override void onContainerChanged(GuiElement oldContainer)
	{
		if (ReferenceEquals(oldContainer, Container))
		{
			return;
		}

		if (oldContainer != null)
		{
			oldContainer.OnTransformChanged -= Container_OnTransformChanged;
		}
		// Container is assumed non-null here; a new container makes the cached layout stale.
		Container.OnTransformChanged += Container_OnTransformChanged;
		isMeasureRequired = true;
	}

	private void Container_OnTransformChanged(object sender, EventArgs e)
	{
		isMeasureRequired = true;
	}

	private void buildFinalText()
	{
		finalText = Localization.Instance.GetLocaText(Text);
		foreach (TextGuiContentPlaceholderReplacer replacer in replacers)
		{
			// Replacers run in list order, each receiving the previous one's output.
			finalText = replacer(Container, finalText);
		}

		buildFontCharacters(finalText);

		isFinalTextDirty = false;
	}

	private void buildFontCharacters(string text)
	{
		if (Font == null)
		{
			return;
		}

		char[] chars = text.ToCharArray();

		CharacterInfo ch;
		foreach(char c in chars)
		{
			if (!Font.GetCharacterInfo(c, out ch))
			{
				addFontCharacters(text);
				break;
			}
		}
	}

	private void addFontCharacters(string text)
	{
		// The localization character set is requested along with the text so that later strings in
		// the language need no new glyphs.
		Font.RequestCharactersInTexture(text + Localization.Instance.FontCharSetSorted);
		InvalidateMeasurement();
	}
}
