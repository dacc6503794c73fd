/*
 * Tests FontUtils.Measure, which wraps text into lines inside a rectangle, on fonts that have
 * glyphs only for the characters requested. Box widths come from Width, measured on the same font,
 * so the expected breaks do not depend on particular glyph sizes; heights are multiples of
 * LineHeight.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class FontUtilsTests
    {
        private const float LineHeight = 48f;

        /// <summary>
        /// Only the requested characters get glyph info; UnrequestedGlyphIsMissing expects any
        /// other character to count as missing.
        /// </summary>
        private static Font FontWith(string chars)
        {
            Font font = new Font();
            font.RequestCharactersInTexture(chars);
            return font;
        }

        /// <summary>
        /// Adds the glyph widths with no spacing or kerning, the measure the expected line widths
        /// are compared against.
        /// </summary>
        private static float Width(Font font, string text)
        {
            float width = 0f;
            foreach (char c in text)
            {
                CharacterInfo ch;
                font.GetCharacterInfo(c, out ch);
                width += ch.width;
            }
            return width;
        }

        private static FontUtils.MeasureResult Measure(Font font, string text, float width, float height,
                                                       out string[] lines, out float[] widths, out Rect bounds)
        {
            return FontUtils.Measure(font, text, new Rect(0f, 0f, width, height), LineHeight, out lines, out widths, out bounds);
        }

        [Fact]
        public void FullLineWrapsAtItsLastBreakableChar()
        {
            Font font = FontWith("abc ");
            // The box is exactly as wide as "aa bb", so the space before "cc" is the last break
            // that fits; that space belongs to neither line, and ten lines of height leave ample
            // room.
            Assert.Equal(FontUtils.MeasureResult.Success,
                         Measure(font, "aa bb cc", Width(font, "aa bb"), 10 * LineHeight, out string[] lines, out float[] widths, out Rect bounds));
            Assert.Equal(new[] { "aa bb", "cc" }, lines);
            Assert.Equal(new[] { Width(font, "aa bb"), Width(font, "cc") }, widths);
            Assert.Equal(Width(font, "aa bb"), bounds.width);
            Assert.Equal(2 * LineHeight, bounds.height);
        }

        [Fact]
        public void WordLongerThanALineIsCut()
        {
            Font font = FontWith("abcdef");
            // With no breakable character in "abcdef", the word is cut where the width of "abc"
            // runs out.
            Measure(font, "abcdef", Width(font, "abc"), 10 * LineHeight, out string[] lines, out _, out _);
            Assert.Equal(new[] { "abc", "def" }, lines);
        }

        [Fact]
        public void NewlineStartsALineAndNeedsNoGlyph()
        {
            Font font = FontWith("abcd");
            // The newline was never requested, yet it breaks the line without counting as a
            // missing glyph.
            Assert.Equal(FontUtils.MeasureResult.Success,
                         Measure(font, "ab\ncd", 1000f, 10 * LineHeight, out string[] lines, out _, out _));
            Assert.Equal(new[] { "ab", "cd" }, lines);
        }

        [Fact]
        public void UnrequestedGlyphIsMissing()
        {
            Font font = FontWith("ab");
            Assert.Equal(FontUtils.MeasureResult.MissingGlyphsError, Measure(font, "abc", 1000f, 1000f, out _, out _, out _));
        }

        [Fact]
        public void TooManyLinesForTheHeightReachesMaxPixels()
        {
            Font font = FontWith("abc ");
            float width = Width(font, "aa");
            // A box as wide as "aa" forces three lines, 144 pixels at 48 each, so a height of 96
            // fails and 144 succeeds.
            Assert.Equal(FontUtils.MeasureResult.MaxPixelsReached, Measure(font, "aa bb cc", width, 2 * LineHeight, out _, out _, out _));
            Assert.Equal(FontUtils.MeasureResult.Success, Measure(font, "aa bb cc", width, 3 * LineHeight, out _, out _, out _));
        }
    }
}
