using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class FontUtils
{
    /// <summary>
    /// Outcome of fitting text into a given font size.
    /// </summary>
    internal enum MeasureResult
    {
        FontSizeError = 0,
        MissingGlyphsError = 1,
        Success = 2,
        /// <summary>
        /// The wrapped lines need more height than the box has; the caller shrinks the text and
        /// measures again.
        /// </summary>
        MaxPixelsReached = 3
    }

    /// <summary>
    /// Same whitespace set that name input trims.
    /// </summary>
    internal static readonly char[] BreakableChars = new char[] { ' ', '\t', '\r', '\n' };

    /// <summary>
    /// Wraps text into lines no wider than the box, in the font's own units.
    /// </summary>
    /// <remarks>
    /// '\n' always starts a new line. A full line is wrapped at its last breakable char, which is
    /// dropped; a word with no breakable char before it is cut at the last char that still fits.
    /// Breakable chars never wrap by themselves, so trailing whitespace may overhang the box.
    /// Line widths add up the glyph widths, the same advance that drawing uses. The bounds are the
    /// widest line by the line count times the line height. On FontSizeError or MissingGlyphsError
    /// the lines are empty.
    /// </remarks>
    /// <param name="font">Font giving the glyph widths.</param>
    /// <param name="text">Text to lay out.</param>
    /// <param name="box">Box the text must fit in; only its size matters for the fit.</param>
    /// <param name="lineHeight">Height of one line.</param>
    /// <param name="lines">The wrapped lines, without the chars they were broken at.</param>
    /// <param name="lineWidths">Width of each line.</param>
    /// <param name="bounds">Box of the laid-out text, at the position of the given box.</param>
    internal static MeasureResult Measure(Font font, string text, Rect box, float lineHeight,
                                          out string[] lines, out float[] lineWidths, out Rect bounds)
    {
        lines = new string[0];
        lineWidths = new float[0];
        bounds = new Rect(box.x, box.y, 0f, 0f);

        if (lineHeight <= 0f || box.width <= 0f || box.height <= 0f)
        {
            return MeasureResult.FontSizeError;
        }

        List<string> lineList = new List<string>();
        List<float> widthList = new List<float>();
        int start = 0;                // first char of the current line
        float width = 0f;             // width of the current line so far
        int breakAt = -1;             // last breakable char of the current line, -1 for none
        float widthBeforeBreak = 0f;  // line width up to that char
        float widthAfterBreak = 0f;   // line width up to and including that char

        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (c == '\n')
            {
                lineList.Add(text.Substring(start, i - start));
                widthList.Add(width);
                start = i + 1;
                width = 0f;
                breakAt = -1;
                continue;
            }

            CharacterInfo ch;
            if (!font.GetCharacterInfo(c, out ch))
            {
                return MeasureResult.MissingGlyphsError;
            }

            if (Array.IndexOf(BreakableChars, c) >= 0)
            {
                breakAt = i;
                widthBeforeBreak = width;
                widthAfterBreak = width + ch.width;
            }
            else
            {
                // Runs at most twice: wrap at the last break, then cut the word if it still overflows.
                while (width + ch.width > box.width && i > start)
                {
                    if (breakAt >= 0)
                    {
                        lineList.Add(text.Substring(start, breakAt - start));
                        widthList.Add(widthBeforeBreak);
                        start = breakAt + 1;
                        width -= widthAfterBreak;
                        breakAt = -1;
                    }
                    else
                    {
                        lineList.Add(text.Substring(start, i - start));
                        widthList.Add(width);
                        start = i;
                        width = 0f;
                    }
                }
            }

            width += ch.width;
        }

        lineList.Add(text.Substring(start));
        widthList.Add(width);

        float maxWidth = 0f;
        foreach (float lineWidth in widthList)
        {
            maxWidth = Math.Max(maxWidth, lineWidth);
        }

        lines = lineList.ToArray();
        lineWidths = widthList.ToArray();
        bounds = new Rect(box.x, box.y, maxWidth, lines.Length * lineHeight);

        return bounds.height > box.height ? MeasureResult.MaxPixelsReached : MeasureResult.Success;
    }
}
