// Compile-only stand-in for Hardcodet's WPF notify icon (namespace Hardcodet.Wpf.TaskbarNotification), which is not
// served: the members the WPF head (003) calls. WPF can't run here, so it shows nothing.
using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public enum PopupActivationMode { All }

    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        public System.Drawing.Icon Icon { get; set; }
        public string ToolTipText { get; set; }
        public PopupActivationMode MenuActivation { get; set; }

        public void ShowCustomBalloon(UIElement balloon, PopupAnimation animation, int? timeout) { }
        public void CloseBalloon() { }
        public void ResetBalloonCloseTimer() { }
        public static TaskbarIcon GetParentTaskbarIcon(DependencyObject element) => null;
        public void Dispose() { }
    }
}
