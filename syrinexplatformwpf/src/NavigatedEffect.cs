/*
 * Sets the WebBrowser's underlying ActiveX browser to Silent after each navigation, which stops it
 * from showing dialog boxes such as script errors.
 */
using System;
using System.Windows.Controls;
using System.Windows.Navigation;
using Xamarin.Forms.Platform.WPF;

[assembly: Xamarin.Forms.ExportEffect(typeof(syrinex.platform.wpf.NavigatedEffect), "NavigatedEffect")]

namespace syrinex.platform.wpf
{
    public class NavigatedEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            try
            {
                WebBrowser ctrl = (WebBrowser)Control;
                ctrl.Navigated += WebBrowser_Navigated;

            }
            catch (Exception)
            {

            }
        }
        private void WebBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            var webBrowser = (WebBrowser)sender;
            // ActiveXInstance is non-public on the WPF WebBrowser, so it is read by reflection,
            // and dynamic lets Silent be set without a COM interop type.
            dynamic activeX = webBrowser.GetType().InvokeMember("ActiveXInstance",
                      System.Reflection.BindingFlags.GetProperty |
                      System.Reflection.BindingFlags.Instance |
                      System.Reflection.BindingFlags.NonPublic,
                      null, webBrowser, new object[] { });
            activeX.Silent = true;
        }
        protected override void OnDetached()
        {
        }
    }
}
