using System;
using Xamarin.Forms;
using Xunit;

namespace Syrinex.Tests.Foundation
{
    public class ValueParsersTests
    {
        [Fact]
        public void A_thickness_is_one_number_or_all_four_named_sides()
        {
            Assert.Equal(new Thickness(5), ValueParsers.ParseThickness("5"));
            Assert.Equal(new Thickness(1, 2, 3, 4), ValueParsers.ParseThickness("(bottom(4)left(1)top(2)right(3))"));
            Assert.Throws<ArgumentException>(() => ValueParsers.ParseThickness("(left(1)top(2)right(3))"));
            Assert.Throws<ArgumentException>(() => ValueParsers.ParseThickness("(left(1)up(2)right(3)bottom(4))"));
        }

        [Fact]
        public void Styles_combine_but_alignments_and_layouts_must_match_exactly()
        {
            Assert.Equal(FontAttributes.Bold | FontAttributes.Italic, ValueParsers.ParseFontAttributes("italic,bold"));
            Assert.Equal(TextDecorations.Underline, ValueParsers.ParseTextDecorations("underline"));
            Assert.Equal(TextAlignment.Center, ValueParsers.ParseTextAlignment("center"));
            Assert.Equal(LayoutOptions.FillAndExpand, ValueParsers.ParseLayoutOptions("fillandexpand"));
            Assert.Throws<Exception>(() => ValueParsers.ParseTextAlignment("Center"));
            Assert.Throws<Exception>(() => ValueParsers.ParseLineBreakMode("wrap"));
        }
    }
}
