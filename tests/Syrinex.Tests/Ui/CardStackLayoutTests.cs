using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace Syrinex.Tests.Ui
{
    public class CardStackLayoutTests
    {
        private static Rectangle[] LayOut(double width, double height, double cardHeight)
        {
            return HeadlessUi.Run(() =>
            {
                // The intro page's cards: frame, label, frame, label, label.
                var stack = new CardStackLayout();
                foreach (var v in new View[] { new Frame { Padding = 0 }, new Label { Text = "a" }, new Frame { Padding = 0 }, new Label { Text = "b" }, new Label { Text = "c" } })
                {
                    v.HeightRequest = cardHeight;
                    stack.Children.Add(v);
                }
                HeadlessUi.LayOut(stack, width, height);
                return stack.Children.Select(c => c.Bounds).ToArray();
            });
        }

        [Fact]
        public void Cards_spread_over_the_height_and_fall_back_to_two_columns_when_too_tall()
        {
            // Fits: 7% side gaps, the spare height (500) split 20/13/13/20/13/21 %, the last card reaching the bottom.
            var fit = LayOut(400, 1000, 100);
            Assert.All(fit, r => Assert.Equal(28, r.X));
            Assert.All(fit, r => Assert.Equal(344, r.Width));
            Assert.Equal(100, fit[0].Y);
            Assert.Equal(100 + 100 + 65, fit[1].Y);
            Assert.Equal(1000, fit[4].Bottom);

            // Too tall and wider than high: the first three cards stack on the left, the last two on the right.
            var wide = LayOut(800, 300, 100);
            Assert.Equal(new[] { 5d, 5d, 5d, 410d, 410d }, wide.Select(r => r.X));
            Assert.Equal(new[] { 5d, 110d, 215d, 5d, 110d }, wide.Select(r => r.Y));
        }
    }
}
