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
        Success = 2
    }

    /// <summary>
    /// Same whitespace set that name input trims.
    /// </summary>
    internal static readonly char[] BreakableChars = new char[] { ' ', '\t', '\r', '\n' };
}
