// Stand-in for the Octane video player for Xamarin.Forms (its view, and the platform renderer and device that play
// the file), which is not served. A plain view that keeps what it is given: Play opens the source file (OnOpened when
// it exists) and decodes nothing, so the video's size stays 0. Only the members the program calls.
using System;

namespace Octane.Xamarin.Forms.VideoPlayer.Constants
{
    public enum FillMode { ResizeAspect }
}

namespace Octane.Xamarin.Forms.VideoPlayer
{
    using Constants;

    public class VideoSource
    {
        public string File { get; private set; }
        public static VideoSource FromFile(string file) => new VideoSource { File = file };
    }

    public class VideoPlayer : global::Xamarin.Forms.View
    {
        public string RootPath { get; set; }
        public VideoSource Source { get; set; }
        public int Volume { get; set; }
        public bool AutoPlay { get; set; }
        public FillMode FillMode { get; set; }
        public double VideoWidth { get; private set; }
        public double VideoHeight { get; private set; }

        /// <summary>Raised by the platform player's own fullscreen button, which this stand-in does not have.</summary>
#pragma warning disable CS0067
        public event Action<bool> OnChangeFullScreen;
#pragma warning restore CS0067
        public event Action OnOpened;

        public void Play()
        {
            if (Source != null && System.IO.File.Exists(Source.File))
                OnOpened?.Invoke();
        }
    }
}
