using System;
using Headless;
using Xamarin.Forms;

namespace Syrinex.Tests.Ui
{
    /// <summary>
    /// The headless Xamarin.Forms platform, started once per process (after TestEnvironment's platform start); all
    /// view work of a test runs on its UI thread through Run.
    /// </summary>
    internal static class HeadlessUi
    {
        private static readonly Lazy<UiDispatcher> Dispatcher = new Lazy<UiDispatcher>(() =>
        {
            _ = TestEnvironment.Platform;
            return HeadlessForms.Init();
        });

        public static UiDispatcher Ui => Dispatcher.Value;

        public static T Run<T>(Func<T> f) => Dispatcher.Value.Invoke(f);
        public static void Run(Action a) => Dispatcher.Value.Invoke(a);

        /// <summary>Lays a view out at the given frame, as a platform renderer would (on the UI thread).</summary>
        public static void LayOut(VisualElement view, double width, double height)
        {
            HeadlessForms.EnablePlatform(view);
            view.Layout(new Rectangle(0, 0, width, height));
        }
    }
}
