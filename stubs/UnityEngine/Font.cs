// Stand-in for the Unity engine (not Unity's code): Font and CharacterInfo, with plain glyph metrics.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Metrics of one glyph: quad (vert) and atlas cell (uv) in font units, advance in width.</summary>
    public struct CharacterInfo
    {
        public float width;
        public Rect uv;
        public Rect vert;
        public bool flipped;
    }

    /// <summary>
    /// A font of nominal size 40 that knows only the chars requested so far. Every glyph advances
    /// half the size (a space a quarter) and spans the size downward from the top of its line.
    /// </summary>
    public sealed class Font : Object
    {
        private const float Size = 40f;

        private readonly HashSet<char> glyphs = new HashSet<char>();

        public Material material = new Material();

        public bool GetCharacterInfo(char ch, out CharacterInfo info)
        {
            info = default(CharacterInfo);
            if (!glyphs.Contains(ch))
            {
                return false;
            }
            info.width = (ch == ' ' ? 0.25f : 0.5f) * Size;
            info.vert = new Rect(0f, -Size, info.width, Size);
            info.uv = new Rect(ch % 16 / 16f, ch / 16 % 16 / 16f, 1f / 16f, 1f / 16f);
            return true;
        }

        public void RequestCharactersInTexture(string characters)
        {
            glyphs.UnionWith(characters);
        }
    }
}
