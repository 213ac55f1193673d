using Xamarin.Forms;
using Xunit;

namespace Syrinex.Tests.Ui
{
    public class RegistrationLayoutTests
    {
        [Fact]
        public void Panel_marked_as_registration_through_its_property_lays_out_the_registration_form()
        {
            // As the authorization page builds its registration panel: title, e-mail, password, repeat password,
            // options, form frame, choice label, three provider cards, bottom frame; the flag set by SetValue.
            var entries = HeadlessUi.Run(() =>
            {
                var panel = new RegistrationLayout();
                panel.SetValue(RegistrationLayout.IsRegistrationProperty, true);
                var views = new View[] { new Label { Text = "Register" }, new Entry(), new Entry(), new Entry(), new StackLayout(),
                    new Frame(), new Label { Text = "or" }, new Frame(), new Frame(), new Frame(), new Frame() };
                foreach (var v in views) panel.Children.Add(v);
                HeadlessUi.LayOut(panel, 1000, 800);
                return new[] { views[1].Bounds, views[2].Bounds, views[3].Bounds };
            });

            // Three entries stacked inside the 30% side margins.
            foreach (var bounds in entries)
            {
                Assert.Equal(300, bounds.X);
                Assert.Equal(400, bounds.Width);
            }
            Assert.True(entries[0].Bottom <= entries[1].Y && entries[1].Bottom <= entries[2].Y);
        }
    }
}
