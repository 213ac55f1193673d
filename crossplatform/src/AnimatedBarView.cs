/*
 * A four-bar loader icon with a base line under the bars and a round count badge in the top-left
 * corner. The constructor builds the children and adds them in a fixed order, bars first, so
 * Children[0..3] are the four bars. ArrangeChildren sizes everything from the current bounds and
 * stores the height. AnimateBars later reads that height to size its bounce. SetBadgeCount shows
 * or hides the badge independently of the bars.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Syncfusion.Data;
using System.Collections;

internal class AnimatedBarView : AbsoluteLayout
{
    #region Private Fields

    double _width;
    double _height;
    Frame _bar1;
    Frame _bar2;
    Frame _bar3;
    Frame _bar4;
    Frame _badge;
    Label _badgeLabel;
    BoxView _baseLine;

    #endregion     
    #region Private Fields

    /// <summary>
    /// One busy flag per bar index (0 to 3), seeded in the constructor; AnimateBars reads these
    /// keys directly, so only those four indexes are valid.
    /// </summary>
    IDictionary<int, bool> _animating = new Dictionary<int, bool>();

    #endregion

    #region Constructors

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public AnimatedBarView()
    {
        _animating.Add(0, false);
        _animating.Add(1, false);
        _animating.Add(2, false);
        _animating.Add(3, false);

        _bar1 = new Frame()
        {
            ClassId = "loader1",
            BackgroundColor = Color.FromRgb(223, 240, 254),
            HasShadow = false
        };

        ThemeManager.Instance.ApplyToElement(_bar1);
        _bar2 = new Frame()
        {
            ClassId = "loader2",
            BackgroundColor = Color.FromRgb(223, 240, 254),
            HasShadow = false
        };
        ThemeManager.Instance.ApplyToElement(_bar2);
        _bar3 = new Frame()
        {
            ClassId = "loader2",
            BackgroundColor = Color.FromRgb(223, 240, 254),
            HasShadow = false
        };
        ThemeManager.Instance.ApplyToElement(_bar3);
        _bar4 = new Frame()
        {
            ClassId = "loader4",
            BackgroundColor = Color.FromRgb(223, 240, 254),
            HasShadow = false
        };
        ThemeManager.Instance.ApplyToElement(_bar4);
        _baseLine = new BoxView()
        {
            ClassId ="loaderbox",
            BackgroundColor = Color.FromRgb(71, 136, 199)
        };
        ThemeManager.Instance.ApplyToElement(_baseLine);
        BackgroundColor = Color.Transparent;
        _badge = new Frame
        {
            ClassId = "headbadge",
            BackgroundColor = Color.Red,
            HasShadow = false,
            Padding = 0,
            Margin = 0,
            IsVisible = false
        };

        ThemeManager.Instance.ApplyToElement(_badge);

        _badgeLabel = new Label()
        {
            ClassId = "headbadgelabel",
            TextColor = Color.White,
            Text = "1",
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center,
            Padding = 0,
            Margin = 0,
        };

        ThemeManager.Instance.ApplyToElement(_badgeLabel);
        _badge.Content = _badgeLabel;
        // The Add order matters: AnimateBars treats Children[index] as a bar, so the four bars
        // must stay at positions 0 to 3.
        Children.Add(_bar1);
        Children.Add(_bar2);
        Children.Add(_bar3);
        Children.Add(_bar4);
        Children.Add(_baseLine);
        Children.Add(_badge);
    }

    #endregion
    #region Public Methods

    /// <summary>
    /// Repeats the ThemeManager call from the constructor on all seven elements, so it can be
    /// called again after the elements' state changes.
    /// </summary>
    public void RefreshAutomation()
    {
        ThemeManager.Instance.ApplyToElement(_bar1);
        ThemeManager.Instance.ApplyToElement(_bar2);
        ThemeManager.Instance.ApplyToElement(_bar3);
        ThemeManager.Instance.ApplyToElement(_bar4);  
        ThemeManager.Instance.ApplyToElement(_badge);
        ThemeManager.Instance.ApplyToElement(_badgeLabel);
        ThemeManager.Instance.ApplyToElement(_baseLine);
    }
    #endregion
    #region Overrides

    protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
    {
        // Asks for far more space than any parent gives, so the view takes whatever room it is
        // offered, but never less than 50 by 50.
        var request = new Size(10000, 10000);
        var minimum = new Size(50, 50);
        return new SizeRequest(request, minimum);
    }

    protected override void LayoutChildren(double x, double y, double width, double height)
    {
        // Any exception during arrangement is swallowed, so a bad layout pass leaves children at
        // their previous bounds instead of failing.
        try
        {
            ArrangeChildren(x, y, width, height);
        }
        catch (Exception)
        {
        }
    }
    #endregion
    #region Private Methods

    void ArrangeChildren(double x, double y, double width, double height)
    {
        _height = height;
        _width = width;
        // The width is split into nine slots, and bars sit in slots 1, 3, 5 and 7 with empty slots
        // between them. The bars use the top 80% of the height. Each bar's y is chosen so that its
        // bottom lands exactly on barAreaHeight. For width 90 and height 100: bars are 10 wide at
        // x 10, 30, 50 and 70. Their heights are 40, 26.7, 53.3 and 64 out of 80.
        var barWidth = width / 9;
        var barAreaHeight = (height / 100) * 80;
        var firstX = barWidth;
        var firstHeight = barAreaHeight / 2;
        var firstY = firstHeight;
        var firstRect = new Rectangle(x + firstX, y + firstY, barWidth, firstHeight);
        _bar1.Layout(firstRect);
        var secondX = firstX + barWidth * 2;
        var secondHeight = barAreaHeight / 3;
        var secondY = secondHeight * 2;
        var secondRect = new Rectangle(x + secondX, y + secondY, barWidth, secondHeight);
        _bar2.Layout(secondRect);
        var thirdX = secondX + barWidth * 2;
        var thirdHeight = barAreaHeight / 3 * 2;
        var thirdY = barAreaHeight - thirdHeight;
        var thirdRect = new Rectangle(x + thirdX, y + thirdY, barWidth, thirdHeight);
        _bar3.Layout(thirdRect);
        var fourthX = thirdX + barWidth * 2;
        var fourthHeight = barAreaHeight / 5 * 4;
        var fourthY = barAreaHeight - fourthHeight;
        var fourthRect = new Rectangle(x + fourthX, y + fourthY, barWidth, fourthHeight);
        _bar4.Layout(fourthRect);
        var baseX = 0;
        // The base line takes half of the remaining 20%, so with height 100 it is 10 tall at y 90,
        // leaving a 10-unit gap below the bars.
        var baseHeight = (height - barAreaHeight) / 2;
        var baseY = height - baseHeight;
        var baseRect = new Rectangle(baseX, baseY, width, baseHeight);
        _baseLine.Layout(baseRect);
        var badgeX = 0;
        var badgeY = 0;
        // The badge is a square 55% of the height tall. Half its size as corner radius makes it a
        // circle, for example 55 with radius 27.
        var badgeSize = (height / 100) * 55;
        var badgeWidth = badgeSize;
        var badgeRect = new Rectangle(badgeX, badgeY, badgeWidth, badgeSize);
        _badge.CornerRadius = (int)badgeSize / 2;
        _badgeLabel.FontSize = syrinex.ui.style.FontSizes.ApplyScale(badgeSize / 1.5);
        _badge.Layout(badgeRect);
    }
    #endregion
    #region Public Methods

    public void SetBadgeCount(int count)
    {
        // Zero or negative counts only hide the badge; the label keeps its old text.
        if (count > 0)
        {
            _badge.IsVisible = true;
            _badgeLabel.Text = count.ToString();
        }
        else
        {
            _badge.IsVisible = false;
        }
    }



    /// <summary>
    /// Callers cannot await this method. A call on a bar that is already running returns at once,
    /// and indexes of 4 or more throw.
    /// </summary>
    public async void AnimateBars(int index)
    {
        if (index >= 4)
        {
            throw new Exception();
        }

        if (_animating[index])
        {
            return;
        }

        _animating[index] = true;
        var length = AppConstants2.BarAnimationLength;
        // The bounce peak is the full bar area, taken from the height stored by the last layout.
        var bounceheighttop = _height / 100 * 80;
        var originalWidth = this.Children[index].Width;
        var originalHeight = this.Children[index].Height;

        // Durations scale with distance so the bar moves at a steady speed. With peak 80 and bar
        // height 40, rising to the peak takes half the base length, and regrowing takes the other
        // half. Collapsing from 80 to zero always takes the full length.
        var retii = (int)(((length / bounceheighttop) * (bounceheighttop - originalHeight)));
        var rer = (int)(((length / bounceheighttop) * originalHeight));

        var firstr = new Rectangle(this.Children[index].X, 0, originalWidth, bounceheighttop);
        await this.Children[index].LayoutTo(firstr, (uint)retii, Easing.Linear);
        var secondr = new Rectangle(this.Children[index].X, bounceheighttop, originalWidth, 0);
        await this.Children[index].LayoutTo(secondr, (uint)length, Easing.Linear);
        var thirdr = new Rectangle(this.Children[index].X, bounceheighttop - originalHeight, originalWidth, originalHeight); 
        await this.Children[index].LayoutTo(thirdr, (uint)rer, Easing.Linear);

        // The flag is cleared only after all three stages finish, so the bar can be animated
        // again.
        _animating[index] = false;
    }


    #endregion
}
