using System.Text;
using Xunit;

namespace Game.Tests
{
    /// <summary>Every backend body goes through LZW both ways.</summary>
    public class LzwTests
    {
        [Fact]
        public void RoundTripKeepsTextWithRepeatsAndWidthGrowth()
        {
            // Long enough for the code width to grow past 9 bits; repeats hit the KwKwK case.
            var text = new StringBuilder("method=device.register&language=de&x=aaaaaaaaaaaaaaa");
            for (int i = 0; i < 400; i++)
            {
                text.Append((char)('a' + i * 7 % 26)).Append(i);
            }
            byte[] encoded = LZW.Encode(text.ToString());
            Assert.Equal(text.ToString(), LZW.Decode(encoded));
            Assert.True(encoded.Length < text.Length);
        }

        [Fact]
        public void RoundTripKeepsTextThroughBytesAndString()
        {
            const string text = "Grüße aus dem All: the drones are ready, the drones are ready!";
            Assert.Equal(text, LZW.Decode(LZW.Encode(text)));
            Assert.Equal(text, LZW.Decode(LZW.StringEncode(text)));
        }
    }
}
