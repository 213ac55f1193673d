/*
 * Intro screen that shows localized text explaining why to log in and has two buttons that each
 * open AuthorizationPage through SyncStatePage, one passing true and the other false. When a child
 * control gains or loses focus, except on UWP, its parent Frame's custom focus flag is set and the
 * theme is reapplied. Font sizes switch between two sets based on the allocated height.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using syrinex.platform;
using syrinex.ui.helper;
using syrinex.ui.style;
using syrinex.resources.all;

namespace syrinex.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class IntroPage : Grid
    {
        /// <summary>
        /// Last allocated size, starting at 0, so any first allocation with a nonzero side updates
        /// the fonts.
        /// </summary>
        private double heightSize = 0;
        private double widthSize = 0;
        public IntroPage()
        {
            InitializeComponent();

            lbWhyLoginQ.Text = Language.syrinexAskWhyLogin;
            lbWhyLoginA.Text = Language.syrinexAnswWhyLogin;
        }


        private void GoToRegistrarion_Clicked(object sender, EventArgs e)
        {
            // Registration passes true, while the authorization handler below passes false.
            View view = new AuthorizationPage(true);
            SyncStatePage.Current.AddView(view);
        }
        private void GoToAuthorization_Clicked(object sender, EventArgs e)
        {
            View view = new AuthorizationPage(false);
            SyncStatePage.Current.AddView(view);
        }

        private void frm_Focused(object sender, FocusEventArgs e)
        {
            if (PlatformSupport.CurrentPlatformKind == PlatformKind.UWP)
                return;
            
            // The sender's parent must be a Frame, or this cast throws InvalidCastException.
            Frame frameParent = (Frame)((VisualElement)sender).Parent;
            // After setting the flag, the theme is reapplied to the frame so its look follows the
            // new focus state.
            BorderFrame.SetIsCustomFocusedProperty(frameParent, true);
            ThemeManager.Instance.ApplyToElement(frameParent);
        }


        private void frm_Unfocused(object sender, FocusEventArgs e)
        {
            if (PlatformSupport.CurrentPlatformKind == PlatformKind.UWP)
                return;

            Frame frameParent = (Frame)((VisualElement)sender).Parent;
            BorderFrame.SetIsCustomFocusedProperty(frameParent, false);
            ThemeManager.Instance.ApplyToElement(frameParent);
        }


        // Размер текста кнопок на акк и регистр. страницах
        // больше 500 - кнопки и надписи на них - крупные
        // меньше 500 - кнопки и надписи на них - мелкие
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Xamarin.Forms reports -1 before layout, so negative sizes are skipped.
            if (width < 0 || height < 0)
                return;

            // Fonts are reassigned only when the size changes, so repeated allocations of the same
            // size do nothing.
            if (widthSize != width || heightSize != height)
            {
                widthSize = width;
                heightSize = height;

                // Only height is checked: a height of 499 gives 18/16, and 500 or more gives
                // 32/22.
                if (height < 500)
                {
                    btnGoToRegistration.FontSize = FontSizes.ScaledSize18;
                    btnGoToAuthorization.FontSize = FontSizes.ScaledSize18;
                    lbWhyLoginQ.FontSize = FontSizes.ScaledSize16;
                    lbWhyLoginA.FontSize = FontSizes.ScaledSize16;
                }
                else
                {
                    btnGoToRegistration.FontSize = FontSizes.ScaledSize32;
                    btnGoToAuthorization.FontSize = FontSizes.ScaledSize32;
                    lbWhyLoginQ.FontSize = FontSizes.ScaledSize22;
                    lbWhyLoginA.FontSize = FontSizes.ScaledSize22;
                }
            }
        }
    }
}
