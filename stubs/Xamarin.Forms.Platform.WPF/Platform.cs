// Compile-only stand-in for the Xamarin.Forms WPF backend (package Xamarin.Forms.Platform.WPF), which is not served
// and can't run here: the members the WPF head (003) names. The head is only built here; the headless platform
// (stubs/Headless) is what runs the pages.
using System.Windows;
using System.Windows.Controls;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init() { }
    }
}

namespace Xamarin.Forms.Platform.WPF.Controls
{
    public class FormsWindow : Window { }

    public class FormsAppBar : ContentControl { }
}

namespace Xamarin.Forms.Platform.WPF
{
    public class FormsApplicationPage : Controls.FormsWindow
    {
        public void LoadApplication(Application application) => Application.Current = application;
    }

    public abstract class PlatformEffect : PlatformEffect<FrameworkElement, FrameworkElement> { }

    public class ElementChangedEventArgs<TElement> : System.EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public class ViewRenderer<TElement, TNativeElement>
        where TElement : VisualElement where TNativeElement : FrameworkElement
    {
        public TElement Element { get; private set; }
        public TNativeElement Control { get; private set; }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) => Element = e.NewElement;
        protected void SetNativeControl(TNativeElement control) => Control = control;
    }

    [System.AttributeUsage(System.AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(System.Type handler, System.Type target) : base(handler, target) { }
    }
}
