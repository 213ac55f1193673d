/*
 * Holds an icon path and two flags, and converts them into a Xamarin.Forms stream image source
 * whose stream is opened through the app file system's icon loader only when Forms requests it.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace syrinex.ui.helper {
    class StreamImageSource
    {
        public string Path;
        public bool UseCache;
        public bool AllowFallback;
        public StreamImageSource(string path, bool useCache, bool allowFallback = false)
        {
            Path = path;
            UseCache = useCache;
            AllowFallback = allowFallback;
        }

        public ImageSource ToImageSource()
        {
            return ImageSource.FromStream(OpenStream);
        }

        /// <summary>
        /// The public fields are read here, not in ToImageSource, so changes made after conversion
        /// affect the icon that loads.
        /// </summary>
        private Task<Stream> OpenStream(CancellationToken cancellationToken)
        {
            return AppServices.AppServices.FileSystem.GetIconStreamAsync(Path, UseCache, AllowFallback);
        }
    }
}
