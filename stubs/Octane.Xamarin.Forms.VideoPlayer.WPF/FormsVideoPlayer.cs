// Compile-only stand-in for the Octane video player's WPF renderer package, which is not served: the call the WPF
// head (003) makes to register it.
namespace Octane.Xamarin.Forms.VideoPlayer.WPF
{
    public static class FormsVideoPlayer
    {
        public static void Init() { }
    }
}
