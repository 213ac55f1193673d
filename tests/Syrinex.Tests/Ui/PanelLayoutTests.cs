using System.Linq;
using syrinex.ui.helper;
using Xamarin.Forms;
using Xunit;

namespace Syrinex.Tests.Ui
{
    public class PanelLayoutTests
    {
        // The file page's panel: toolbar (one item of frame, icon, label, hide frame, then the options view), four
        // border lines, the media area, the file list, the info frame, the resolution info, separator, status label.
        private static PanelLayout NewPanel()
        {
            var toolbar = new AbsoluteLayout();
            foreach (var v in new View[] { new Frame(), new Image(), new Label { Text = "Home" }, new CustomFrame(), new Label { Text = "folder" } })
                toolbar.Children.Add(v);
            var panel = new PanelLayout();
            panel.Children.Add(toolbar);
            panel.Children.Add(new BoxView { HeightRequest = 1 });
            panel.Children.Add(new BoxView { WidthRequest = 1 });
            panel.Children.Add(new BoxView { WidthRequest = 1 });
            panel.Children.Add(new BoxView { HeightRequest = 1 });
            foreach (var _ in Enumerable.Range(0, 6))
                panel.Children.Add(new ContentView());
            return panel;
        }

        [Fact]
        public void File_list_sits_beside_the_info_panel_in_landscape_and_above_it_in_portrait()
        {
            var (landscape, portrait) = HeadlessUi.Run(() =>
            {
                var panel = NewPanel();
                HeadlessUi.LayOut(panel, 1000, 600);
                var wide = panel.Children.Select(c => c.Bounds).ToArray();
                HeadlessUi.LayOut(panel, 600, 1000);
                return (wide, panel.Children.Select(c => c.Bounds).ToArray());
            });

            // Landscape: 6 side margins, a 40 high toolbar 10 from the top, the content from y 61 (toolbar 60 + top line).
            Assert.Equal(new Rectangle(6, 10, 988, 40), landscape[0]);
            // The right border line stands at the right edge inside the side margin.
            Assert.Equal(new Rectangle(993, 61, 1, 539), landscape[3]);
            Assert.Equal(new Rectangle(7, 61, 986, 538), landscape[5]);
            Assert.Equal(new Rectangle(7, 61, 986 * 0.7, 538), landscape[6]);
            Assert.Equal(new Rectangle(7 + 986 * 0.7, 61, 986 - 986 * 0.7, 538), landscape[7]);
            Assert.Equal(new Rectangle(7 + 986 * 0.7, 91, 986 - 986 * 0.7, 508), landscape[8]);

            // Portrait: no side margins; the file list takes 60% of the height, the info frame the rest below it.
            Assert.Equal(new Rectangle(1, 61, 598, 938 * 0.6), portrait[6]);
            Assert.Equal(new Rectangle(1, 61 + 938 * 0.6, 598, 938 - 938 * 0.6), portrait[7]);
        }

        [Fact]
        public void Collapsed_panel_gives_both_info_panels_the_whole_frame()
        {
            var bounds = HeadlessUi.Run(() =>
            {
                var panel = NewPanel();
                panel.SetCollapsed(true);
                HeadlessUi.LayOut(panel, 1000, 600);
                return panel.Children.Select(c => c.Bounds).ToArray();
            });

            Assert.Equal(new Rectangle(0, 0, 1000, 600), bounds[7]);
            Assert.Equal(new Rectangle(0, 0, 1000, 600), bounds[8]);
            Assert.Equal(new Rectangle(0, 10, 1000, 40), bounds[0]);
        }
    }
}
