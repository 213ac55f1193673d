/*
 * Turns relative image paths into ImageSources, for XAML through the markup extension and for code
 * through a string extension method. To resolve a path, it first asks the current theme's loader
 * for the file and otherwise falls back to an embedded resource in the resource assembly.
 */
using System;
using System.IO;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace syrinex.ui.helper
{
    /// <summary>
    /// ContentProperty lets XAML give the path as element content instead of as an XamlValue
    /// attribute.
    /// </summary>
    [ContentProperty(nameof(XamlValue))]
    public class ImageProviderExtension : IMarkupExtension
    {
        private static Assembly _assembly = EmbeddedResources.GetEmbeddedResourceAssembly();

        public string XamlValue { get; set; }

        public static Stream ResolveImageStream(string relativePath)
        {
            ThemeLoader resourcesProvider = ThemeManager.Instance.GetSettings();
            if (resourcesProvider != null)
            {
                Stream resourceStream = resourcesProvider.OpenResource(relativePath);
                if (resourceStream != null)
                {
                    return resourceStream;
                }
            }

            // For example, "icons/home.png" becomes the resource id
            // "AppDroid.Resources.Resources.Drawable.icons.home.png".
            var pathComponents = "Resources.Drawable." + relativePath.Replace('/', '.');
            var resourceId = $"AppDroid.Resources.{pathComponents}";
            Stream fsstream = _assembly.GetManifestResourceStream(resourceId);
            if (fsstream == null)
            {
                throw new ArgumentException("Invalid relative resource path: " + relativePath);
            }

            return fsstream;
        }

        public static ImageSource MakeImageSource(string relativePath)
        {
            // The stream factory runs each time the image loads, so a missing resource throws at
            // that point, not when the source is created.
            return ImageSource.FromStream(() => ResolveImageStream(relativePath));
        }

        // IMarkupExtension 
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return MakeImageSource(this.XamlValue);
        }
    }

    /// <summary>
    /// The form the views call MakeImageSource in: "name.png".MakeImageSource().
    /// </summary>
    internal static class ImageNameExtensions
    {
        internal static ImageSource MakeImageSource(this string relativePath)
        {
            return ImageProviderExtension.MakeImageSource(relativePath);
        }
    }
}
