using syrinex.helper;
using Xamarin.Forms;

namespace syrinex.ui
{
    /// <summary>
    /// Shown while the modules build on their thread after start (CrossplatformApp); the file page replaces it.
    /// </summary>
    public sealed class SplashPage : ContentView
    {
        public SplashPage()
        {
            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Children =
                {
                    new ActivityIndicator { IsRunning = true },
                    new Label { Text = Resource.Loading + " " + AppResources.StringAppName, HorizontalTextAlignment = TextAlignment.Center },
                },
            };
        }
    }
}
