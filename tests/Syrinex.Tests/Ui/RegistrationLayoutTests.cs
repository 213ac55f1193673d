using System;
using Xamarin.Forms;
using Xunit;

namespace Syrinex.Tests.Ui
{
    public class RegistrationLayoutTests
    {
        /// <summary>A title whose text takes 600 wide (or the width given): it wraps to 20-high lines of the width it is measured at.</summary>
        private sealed class WrappingTitle : Label
        {
            private readonly double textWidth;
            public WrappingTitle(double textWidth = 600) { this.textWidth = textWidth; }
            protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint) =>
                new SizeRequest(new Size(widthConstraint, 20 * Math.Ceiling(textWidth / widthConstraint)));
        }

        // As the authorization page builds its registration panel: title, e-mail, password, repeat password,
        // options, form frame, choice label, three provider cards, bottom frame.
        private static View[] NewPanel(RegistrationLayout panel, Label title, Label choice = null)
        {
            var views = new View[] { title, new Entry(), new Entry(), new Entry(), new StackLayout(),
                new Frame(), choice ?? new Label { Text = "or" }, new Frame(), new Frame(), new Frame(), new Frame() };
            foreach (var v in views) panel.Children.Add(v);
            return views;
        }

        [Fact]
        public void Panel_marked_as_registration_through_its_property_lays_out_the_registration_form()
        {
            // The flag set by SetValue, as the page does.
            var entries = HeadlessUi.Run(() =>
            {
                var panel = new RegistrationLayout();
                panel.SetValue(RegistrationLayout.IsRegistrationProperty, true);
                var views = NewPanel(panel, new Label { Text = "Register" });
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

        [Fact]
        public void A_screen_type_set_through_its_property_and_a_landscape_overflow_lay_out_as_they_ask()
        {
            HeadlessUi.Run(() =>
            {
                // Type 4 (the form alone), set by SetValue: the provider cards are not placed.
                var form = new RegistrationLayout();
                form.SetValue(RegistrationLayout.IsRegistrationProperty, true);
                form.SetValue(RegistrationLayout.TypeScreenProperty, 4);
                var formViews = NewPanel(form, new Label { Text = "Register" });
                HeadlessUi.LayOut(form, 1000, 800);
                Assert.True(formViews[7].Bounds.Width < 0);

                // Too tall for a wide, low screen: two columns, the title and the choice label measured at the
                // widths they are placed in (half, and the narrower right column: 900 wraps to three lines there).
                var wide = new RegistrationLayout();
                wide.SetValue(RegistrationLayout.IsRegistrationProperty, true);
                var title = new WrappingTitle();
                var choice = new WrappingTitle(900);
                NewPanel(wide, title, choice);
                HeadlessUi.LayOut(wide, 1000, 150);
                Assert.Equal((470d, 40d), (title.Bounds.Width, title.Bounds.Height));
                Assert.Equal((440d, 60d), (choice.Bounds.Width, choice.Bounds.Height));
            });
        }
    }
}
