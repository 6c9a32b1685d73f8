/*
 * Tests the static GalraTia.Variant conversions: font text made of a name, a size and style words,
 * and the number, bool and date converters with their fallbacks.
 */
using System;
using System.Drawing;
using Xunit;
using Variant = global::GalraTia.Variant;

namespace Tests.GalraTia
{
    public class VariantTests
    {
        [Theory]
        [InlineData("Arial,10,bold,italic", 10, FontStyle.Bold | FontStyle.Italic)]
        [InlineData("Arial,12", 12, FontStyle.Regular)]
        [InlineData("Arial,9,underlined", 9, FontStyle.Underline)]
        [InlineData("Arial", 8, FontStyle.Regular)]
        [InlineData("Arial,big", 8, FontStyle.Regular)]
        public void ToFontReadsSizeAndStyle(string text, float size, FontStyle style)
        {
            // The cases show that a missing or non-numeric size gives 8, and that the style words
            // after the size add up.
            Font font = Variant.ToFont(text);
            Assert.Equal(size, font.Size);
            Assert.Equal(style, font.Style);
        }

        [Fact]
        public void ConversionsFallBackOnlyForMissingOrUncastableValues()
        {
            int number;
            bool flag;
            DateTime date;
            Assert.True(Variant.ToInt(7.6, out number));
            // 7.6 is rounded to 8, not truncated to 7.
            Assert.Equal(8, number);
            Assert.False(Variant.ToInt(null, out number));
            // A null input returns false and sets -1.
            Assert.Equal(-1, number);
            Assert.False(Variant.ToDateTime(3.0, out date));
            Assert.True(Variant.ToBool(1, out flag) && flag);
            // A string that doesn't parse throws instead of returning false.
            Assert.Throws<FormatException>(() => Variant.ToInt("Yes", out number));
            // ToIntRange returns its default, 3, for the same string.
            Assert.Equal(3, Variant.ToIntRange("Yes", 0, 11, 3));
            // 12 lies outside 0..11, so the default 0 is returned.
            Assert.Equal(0, Variant.ToIntRange(12, 0, 11, 0));
        }
    }
}
