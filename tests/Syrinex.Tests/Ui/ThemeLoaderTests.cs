using System;
using System.IO;
using syrinex.platform;
using Xamarin.Forms;
using Xunit;

namespace Syrinex.Tests.Ui
{
    public class ThemeLoaderTests
    {
        // The keys ThemeManager asks for: the open menu width (UpdateUIConstants) and the status badge's label.
        private static readonly string[] MenuWidthKey = { Module.ac<string>(172354654) };
        private static readonly string[] BadgeLabelKey = { Module.z<string>(-1738111682) + "headbadgelabel" };

        [Fact]
        public void Built_in_themes_are_read_from_the_resource_assembly()
        {
            foreach (var name in ThemeLoader.builtInThemeNames)
            {
                var theme = new ThemeLoader(name, true);
                Assert.Equal(170, theme.GetMinWidth(MenuWidthKey));
                Assert.Equal(Color.White, theme.GetTextColor(BadgeLabelKey));
                Assert.Equal(FontAttributes.Bold, theme.GetFontAttributes(BadgeLabelKey));
                Assert.Equal(LayoutOptions.FillAndExpand.Alignment, theme.GetHorizontalOptions(BadgeLabelKey)?.Alignment);
            }
        }

        [Fact]
        public void A_theme_in_the_themes_folder_is_read_from_there_and_a_bad_line_stops_loading()
        {
            _ = TestEnvironment.Platform;
            var name = "Dark" + Guid.NewGuid().ToString("N");
            var folder = Path.Combine(PlatformSupport.LocalAppDataFolder, "Themes", name);
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, "TitaniumLunarLigh.AATbres");
            File.WriteAllText(file, "# a user theme\n" + MenuWidthKey[0] + " integer.min.width 220\n"
                + BadgeLabelKey[0].ToUpperInvariant() + "\tcolor.text #00FF00 # green\n");

            var theme = new ThemeLoader(name, false);
            Assert.Equal(220, theme.GetMinWidth(MenuWidthKey));
            Assert.Equal(Color.FromRgb(0, 255, 0), theme.GetTextColor(BadgeLabelKey));
            Assert.Null(theme.GetFontAttributes(BadgeLabelKey));

            File.AppendAllText(file, MenuWidthKey[0] + " integer.min.width\n");
            var error = Assert.Throws<Exception>(() => new ThemeLoader(name, false));
            Assert.Contains("integer.min.width", error.Message);
        }
    }
}
