/*
 * Gives a native WPF element a styled tooltip from the shared TooltipEffect. The text comes from
 * the effect, the colours, font and opacity come from UIConstants, and zero show delays make it
 * appear at once. It runs only on attach, so a later change to the effect's Tooltip is not
 * reflected.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Xamarin.Forms.Platform.WPF;
using System.Windows.Controls;

// The effects resolve as "<Module.Id>.<name>" (002's TooltipEffect); Xamarin.Forms takes one group per assembly.
[assembly: Xamarin.Forms.ResolutionGroupName(Module.Id)]
[assembly: Xamarin.Forms.ExportEffect(typeof(syrinex.platform.wpf.TooltipEffect), "TooltipEffect")]

namespace syrinex.platform.wpf
{
    public class TooltipEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            try
            {
                // Falls back to Container when there is no Control, for elements rendered without
                // a native control of their own.
                FrameworkElement frameworkElement = (Control ?? Container) as FrameworkElement;
                var effect = Element.Effects.OfType<syrinex.ui.helper.TooltipEffect>().FirstOrDefault();
                // A missing effect, or null, empty or whitespace-only text, leaves the element
                // without a tooltip.
                if (!String.IsNullOrWhiteSpace(effect?.Tooltip) && frameworkElement != null)
                {
                    // Update tooltip text
                    byte backgroundR = (byte)syrinex.ui.helper.UIConstants.TOOLTIP_BACKGROUND_R;
                    byte backgroundG = (byte)syrinex.ui.helper.UIConstants.TOOLTIP_BACKGROUND_G;
                    byte backgroundB = (byte)syrinex.ui.helper.UIConstants.TOOLTIP_BACKGROUND_B;

                    byte textColorR = (byte)syrinex.ui.helper.UIConstants.TOOLTIP_TEXT_COLOR_R;
                    byte textColorG = (byte)syrinex.ui.helper.UIConstants.TOOLTIP_TEXT_COLOR_G;
                    byte textColorB = (byte)syrinex.ui.helper.UIConstants.TOOLTIP_TEXT_COLOR_B;

                    // Colour constants are cast to byte, so each is expected to be between 0 and
                    // 255; alpha is fixed at 255, and transparency comes only from Opacity.
                    ToolTip winTooltip = new ToolTip
                    {
                        Content = effect?.Tooltip,
                        Background = new SolidColorBrush(Color.FromArgb(255, backgroundR, backgroundG, backgroundB)),
                        Foreground = new SolidColorBrush(Color.FromArgb(255, textColorR, textColorG, textColorB)),
                    };
                    // Without a font name the tooltip keeps the default WPF font.
                    if (!String.IsNullOrEmpty(syrinex.ui.helper.UIConstants.TOOLTIP_FONT_FAMILY))
                    {
                        winTooltip.FontFamily = new FontFamily(syrinex.ui.helper.UIConstants.TOOLTIP_FONT_FAMILY);
                    }
                    winTooltip.Opacity = syrinex.ui.helper.UIConstants.TOOLTIP_OPACITY;

                    ToolTipService.SetToolTip(frameworkElement, winTooltip);
                    // Zero initial and between-show delays make the tooltip appear immediately,
                    // and again at once when the pointer moves between elements.
                    ToolTipService.SetInitialShowDelay(frameworkElement, 0);
                    ToolTipService.SetBetweenShowDelay(frameworkElement, 0);
                }
            }
            catch (Exception)
            {
                // Perhaps the control has been destroyed
            }
        }
        protected override void OnDetached()
        {
        }
    }
}
