/*
 * Builds a borderless, tappable frame showing an image, optionally followed by a label. When right
 * is true, the constructor puts the image and label in a row FlexLayout. Otherwise it puts the
 * image alone in a fixed-size AbsoluteLayout. A tap on the frame runs the supplied action.
 * SetImageSource and ReplaceByOriginal share _OriginalPath, so a restore uses the latest path set.
 * OnMeasure sizes the frame from the image box plus the label.
 */
using Xamarin.Forms;

using syrinex.ui.helper;

internal class ImageTextFrame : Frame
{
    Image _Im; Label _Tp;
    System.Action _ClickAction;
    string _Path;
    string _OriginalPath;

    internal double ImageSize { get; set; } = 30;
    internal double ImageMargin { get; set; } = 10;
    private static Thickness _NotRoundingThickness = new Thickness(0);

    /// <summary>
    /// Label font size, read from the scaled font sizes on the first right-hand construction and
    /// shared by every later instance.
    /// </summary>
    static double _LabelSize = -1;
    public ImageTextFrame(System.Action onclick, string tooltip, string imagepath, string classid, bool right)
    {
        _ClickAction = onclick;
        _Path = tooltip;
        _OriginalPath = imagepath;

        // These are read during construction, so setting ImageSize or ImageMargin afterwards
        // leaves the image unchanged but still alters OnMeasure.
        double mysize = ImageSize, mymargin = ImageMargin;

        var img = new Image
        {
            Aspect = Aspect.AspectFit,
            WidthRequest = mysize,
            HeightRequest = mysize,
            MinimumWidthRequest = mysize,
            MinimumHeightRequest = mysize,
            Margin = new Thickness(mymargin),
            Source = imagepath.MakeImageSource()
        };
        _Im = img;
        Layout flex;
        if (right)
        {
            if (_LabelSize < 0)
            {
                _LabelSize = syrinex.ui.style.FontSizes.ScaledSize20;
            }
            var tp = new Label
            {
                Text = tooltip,
                FontSize = _LabelSize,
                TextColor = Color.White,
                BackgroundColor = Color.Transparent,
                ClassId = classid
            };
            _Tp = tp;
            ThemeManager.Instance.ApplyToElement(_Tp);
            flex = new FlexLayout
            {
                Direction = FlexDirection.Row,
                AlignItems = FlexAlignItems.Start,
                Children =
                {
                    img, tp
                }
            };
        }
        else
        {
            // With the defaults 30 and 10, the box is 50 by 50: the image plus its margin on both
            // sides.
            var wh = mysize + 2 * ImageMargin;
            AbsoluteLayout.SetLayoutBounds(img, new Rectangle(0, 0, wh, wh));

            flex = new AbsoluteLayout
            {
                WidthRequest = wh,
                HeightRequest = wh,
                MinimumWidthRequest = wh,
                MinimumHeightRequest = wh,
                Children =
                {
                    img
                }
            };
        }

        var tap = new TapGestureRecognizer
        {
            NumberOfTapsRequired = 1
        };
        tap.Tapped += _OnButtonClick;

        base.GestureRecognizers.Add(tap);
        var effectb = new RoutingEffectTwo();
        base.Effects.Add(effectb);

        var aeffect = new TooltipEffect();
        aeffect.Tooltip = tooltip;
        base.Effects.Add(aeffect);

        base.Margin = _NotRoundingThickness;

        base.Padding = _NotRoundingThickness;
        base.CornerRadius = 0;
        base.HasShadow = false;
        base.Content = flex;
    }
    /// <summary>
    /// Compares delegates for equality, so callers can find the frame created for a given action.
    /// </summary>
    internal bool IsTapHandler(System.Action a) { return _ClickAction == a; }
    internal void SetImageSource(string p)
    {
        _OriginalPath = p;
        var imsource = p.MakeImageSource();
        _Im.Source = imsource;
    }
    internal void ReplaceByOriginal()
    {
        var imsource = _OriginalPath.MakeImageSource();
        _Im.Source = imsource;
        ThemeManager.Instance.ApplyToElement(_Im);
        if (_Tp != null) { ThemeManager.Instance.ApplyToElement(_Tp); }
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
    {
        // Example with the defaults and a label measuring 80 by 24: minimum starts at 50 by 50,
        // the width grows to 130, and the height stays 50. Request equals minimum.
        var mysize = ImageSize + 2 * ImageMargin;
        var minimum = new Size(mysize, mysize);

        if (_Tp != null)
        {
            var tps = _Tp.Measure(widthConstraint, heightConstraint);
            if (tps.Request.Width > 0)
                minimum.Width += tps.Request.Width;

            if (tps.Request.Height > 0)
            {
                if (minimum.Height < tps.Request.Height) minimum.Height = tps.Request.Height;
            }
        }

        return new SizeRequest(minimum, minimum);
    }

    void _OnButtonClick(object obj, System.EventArgs ev)
    {
        _ClickAction?.Invoke();
    }
}
