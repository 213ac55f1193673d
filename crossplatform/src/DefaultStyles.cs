/*
 * Supplies fixed layout values shared across pages: a transparent color, paddings, a hidden-header
 * flag and centered layout options. LargeFontSize instead follows the current FontSizes scale.
 */
using Xamarin.Forms;

internal static class DefaultStyles
{
    public static Xamarin.Forms.Color TransparentColor
    {
        get
        {
            return Xamarin.Forms.Color.Transparent;
        }
    }

    public static Thickness LargePadding
    {
        get
        {
            return new Thickness(30d);
        }
    }

    public static Thickness SmallPadding
    {
        get
        {
            return new Thickness(8d);
        }
    }

    public static Thickness CompactPadding
    {
        get
        {
            return new Thickness(8d);
        }
    }

    /// <summary>
    /// Read on each access, so it reflects whatever scale FontSizes.SetScale last set, e.g. 30 at
    /// the default scale of 1.
    /// </summary>
    public static double LargeFontSize
    {
        get
        {
            return syrinex.ui.style.FontSizes.ScaledSize30;
        }
    }

    public static bool ShowHeader
    { 
        get
        {
            return false;
        }
    }

    public static LayoutOptions CenteredLayoutOptions
    {
        get
        {
            return LayoutOptions.CenterAndExpand;
        }
    }
}
