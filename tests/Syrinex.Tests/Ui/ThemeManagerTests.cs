using System;
using System.IO;
using syrinex.platform;
using syrinex.ui.helper;
using Xamarin.Forms;
using Xunit;

namespace Syrinex.Tests.Ui
{
    [Collection("Shell")]
    public class ThemeManagerTests
    {
        [Fact]
        public void Built_in_theme_from_the_resource_assembly_styles_views_by_their_class_id()
        {
            HeadlessUi.Run(() =>
            {
                ThemeManager.Instance.SetSettings(new ThemeLoader("TitaniumLunarLight", true));

                var badge = new Label { ClassId = "headbadgelabel", TextColor = Color.Black };
                var other = new Label { ClassId = "title", TextColor = Color.Black };
                ThemeManager.Instance.ApplyToElement(badge);
                ThemeManager.Instance.ApplyToElement(other);

                Assert.Equal(Color.White, badge.TextColor);
                Assert.Equal(FontAttributes.Bold, badge.FontAttributes);
                Assert.Equal(TextAlignment.Center, badge.HorizontalTextAlignment);
                Assert.Equal(Color.Black, other.TextColor);
            });
        }

        [Fact]
        public void Image_is_taken_from_the_active_theme_before_the_resource_assembly()
        {
            HeadlessUi.Run(() => ThemeManager.Instance.SetSettings(new ThemeLoader("LunarLight", true)));
            Assert.Equal(0x89, ImageProviderExtension.ResolveImageStream("whiteleft.png").ReadByte());
            Assert.Throws<ArgumentException>(() => ImageProviderExtension.ResolveImageStream("no-such-image.png"));

            var name = "Icons" + Guid.NewGuid().ToString("N");
            var folder = Path.Combine(PlatformSupport.LocalAppDataFolder, "Themes", name);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "TitaniumLunarLigh.AATbres"), "# no entries\n");
            File.WriteAllText(Path.Combine(folder, "whiteleft.png"), "T");
            try
            {
                HeadlessUi.Run(() => ThemeManager.Instance.SetSettings(new ThemeLoader(name, false)));
                using (var stream = ImageProviderExtension.ResolveImageStream("whiteleft.png"))
                    Assert.Equal('T', stream.ReadByte());
                Assert.Equal(0x89, ImageProviderExtension.ResolveImageStream("whiteham.png").ReadByte());
            }
            finally
            {
                HeadlessUi.Run(() => ThemeManager.Instance.SetSettings(new ThemeLoader("TitaniumLunarLight", true)));
            }
        }
    }
}
