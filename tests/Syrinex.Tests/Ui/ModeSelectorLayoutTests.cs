using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace Syrinex.Tests.Ui
{
    public class ModeSelectorLayoutTests
    {
        [Fact]
        public void Tapping_a_tab_shows_its_state_and_reports_the_change()
        {
            HeadlessUi.Run(() =>
            {
                var tabs = new ModeSelectorLayout();
                int changes = 0;
                tabs.SelectionChanged += (s, e) => changes++;
                tabs.ApplyState(ConnectionState.Disconnected);
                HeadlessUi.LayOut(tabs, 300, 50);

                // Three tap frames of 50, spread with 25 on each side of each; the images 30 square inside them.
                var frames = tabs.Children.OfType<Frame>().ToArray();
                Assert.Equal(new[] { 25d, 125d, 225d }, frames.Select(f => f.X));
                Assert.Equal(new Rectangle(35, 10, 30, 30), tabs.Children[0].Bounds);

                ((TapGestureRecognizer)frames[2].GestureRecognizers[0]).SendTapped(frames[2]);
                Assert.Equal(ConnectionState.Connected, tabs.GetState());
                ((TapGestureRecognizer)frames[2].GestureRecognizers[0]).SendTapped(frames[2]);
                ((TapGestureRecognizer)frames[1].GestureRecognizers[0]).SendTapped(frames[1]);
                Assert.Equal(ConnectionState.Connecting, tabs.GetState());
                Assert.Equal(3, changes);
            });
        }
    }
}
