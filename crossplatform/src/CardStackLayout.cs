/*
 * Lays out five children (a frame, a label, a frame, a label, a label) inside the given bounds.
 * Each child is measured in turn against the height the earlier ones left, and the total picks one
 * of three arrangements. If everything fits, it is one column with proportional gaps. If it does
 * not fit and the area is wider than tall, it is two columns. Otherwise it is one column with
 * fixed gaps. OnMeasure requests the full constraint, replacing infinite values with the page's
 * view size.
 */
using System;
using Xamarin.Forms;

internal class CardStackLayout : Layout<View>
{
    /// <summary>
    /// Side margin; _LayoutChildren overwrites it before reading it on every pass: 7 percent of the
    /// width, or 5 in the fallback arrangements.
    /// </summary>
    private double _LeftRigthGap = 5;
    private double _UpDownGap = 5;
    protected override void LayoutChildren(double x, double y, double width, double height)
    {
        try
        {
            _LayoutChildren(x, y, width, height);
        }
        catch (Exception e) when (MyCatch(e))
        {
        }
    }

    /// <summary>
    /// The filter logs the exception and returns false, so the empty catch body never runs and the
    /// exception keeps propagating.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private bool MyCatch(Exception e)
    {
        syrinex.logger.Logger.error(syrinex.logger.Logger.GetLogPrefix(), Module.ad<string>(2117128677), e);
        return false;
    }

    private void _LayoutChildren(double x, double y, double width, double height)
    {
        // The casts need exactly this order of child types; a missing child or another type
        // throws, which is logged by the filter above.
        var f1 = (Frame)Children[0];
        var l1 = (Label)Children[1];
        var f2 = (Frame)Children[2];
        var l2 = (Label)Children[3];
        var l3 = (Label)Children[4];

        // Example: width 400 gives a margin of 28 on each side, so every child is 344 wide.
        _LeftRigthGap = width / 100 * 7;

        // Each child is measured against the height the previous ones left, and the sum th decides
        // which arrangement is used.
        var sr1 = f1.Measure(width - _LeftRigthGap * 2, height);
        var h1 = sr1.Request.Height;
        var sr2 = l1.Measure(width - _LeftRigthGap * 2, height - h1);
        var h2 = sr2.Request.Height;
        var sr3 = f2.Measure(width - _LeftRigthGap * 2, height - h1 - h2);
        var h3 = sr3.Request.Height;
        var sr4 = l2.Measure(width - _LeftRigthGap * 2, height - h1 - h2 - h3);
        var h4 = sr4.Request.Height;
        var sr5 = l3.Measure(width - _LeftRigthGap * 2, height - h1 - h2 - h3 - h4);
        var h5 = sr5.Request.Height;

        double th = h1 + h2 + h3 + h4 + h5;
        double x1;
        if (height >= th)
        {
            var rh = height - th;
            var gs = GetGaps(rh);
            x1 = _LeftRigthGap;


            double y1 = gs[0];
            var r1 = new Rectangle(x + x1, y + y1, width - x1 * 2, h1);
            f1.Layout(r1);

            double y2 = y1 + h1 + gs[1];
            var r2 = new Rectangle(x + x1, y + y2, width - x1 * 2, h2);
            l1.Layout(r2);

            double y3 = y2 + h2 + gs[2];
            var r3 = new Rectangle(x + x1, y + y3, width - x1 * 2, h3);
            f2.Layout(r3);

            double y4 = y3 + h3 + gs[3];
            var r4 = new Rectangle(x + x1, y + y4, width - x1 * 2, h4);
            l2.Layout(r4);

            double y5 = y4 + h4 + gs[4];
            // The last label is stretched by the final gap so the column fills the height.
            // Example: height 600 and th 400 give rh 200 and gaps 40, 26, 26, 40, 26 and 42, so l3
            // ends exactly at 600.
            var r5 = new Rectangle(x + x1, y + y5, width - x1 * 2, h5 + gs[5]);
            l3.Layout(r5);

            return;
        }


        _LeftRigthGap = 5d;
        _UpDownGap = 5d;
        // Wider than tall: the left column holds f1, l1 and f2, the right column holds l2 and l3,
        // and each child is measured against half the width.
        if (width > height)
        {
            sr1 = f1.Measure(width / 2 - _LeftRigthGap * 2, height);
            h1 = sr1.Request.Height;
            sr2 = l1.Measure(width / 2 - _LeftRigthGap * 2, height - h1 - _UpDownGap * 2);
            h2 = sr2.Request.Height;
            sr3 = f2.Measure(width / 2 - _LeftRigthGap * 2, height - h1 - h2 - _UpDownGap * 3);
            h3 = sr3.Request.Height;
            sr4 = l2.Measure(width / 2 - _LeftRigthGap * 2, height);
            h4 = sr4.Request.Height;
            sr5 = l3.Measure(width / 2 - _LeftRigthGap * 2, height - h4 - _UpDownGap * 2);
            h5 = sr5.Request.Height;


            x1 = _LeftRigthGap;
            // The right column starts 10 past the middle, so with width 400 it spans 210 to 400.
            double x2 = width / 2 + _LeftRigthGap * 2;
            var r1 = new Rectangle(x + x1, y + _UpDownGap, width / 2 - _LeftRigthGap * 2, h1);
            f1.Layout(r1);

            double y2 = h1 + _UpDownGap * 2;
            var r2 = new Rectangle(x + x1, y + y2, width / 2 - _LeftRigthGap * 2, h2);
            l1.Layout(r2);

            double y3 = y2 + h2 + _UpDownGap;
            var r3 = new Rectangle(x + x1, y + y3, width / 2 - _LeftRigthGap * 2, h3);
            f2.Layout(r3);

            var r4 = new Rectangle(x + x2, y + _UpDownGap, width / 2 - _LeftRigthGap * 2, h4);
            l2.Layout(r4);

            double y4 = h4 + _UpDownGap * 2;
            var r5 = new Rectangle(x + x2, y + y4, width / 2 - _LeftRigthGap * 2, h5);
            l3.Layout(r5);

            return;
        }

        // One column with 5 between children; nothing is stretched, so the content can run past
        // the bottom.
        sr1 = f1.Measure(width - _LeftRigthGap * 2, height);
        h1 = sr1.Request.Height;
        sr2 = l1.Measure(width - _LeftRigthGap * 2, height - h1 - _UpDownGap * 2);
        h2 = sr2.Request.Height;
        sr3 = f2.Measure(width - _LeftRigthGap * 2, height - h1 - h2 - _UpDownGap * 3);
        h3 = sr3.Request.Height;
        sr4 = l2.Measure(width - _LeftRigthGap * 2, height - h1 - h2 - h3 - _UpDownGap * 4);
        h4 = sr4.Request.Height;
        sr5 = l3.Measure(width - _LeftRigthGap * 2, height - h1 - h2 - h4 - _UpDownGap * 5);
        h5 = sr5.Request.Height;


        x1 = _LeftRigthGap;
        double y11 = _UpDownGap;
        var r11 = new Rectangle(x + x1, y + y11, width - x1 * 2, h1);
        f1.Layout(r11);

        double y12 = y11 + h1 + _UpDownGap;
        var r12 = new Rectangle(x + x1, y + y12, width - x1 * 2, h2);
        l1.Layout(r12);

        double y13 = y12 + h2 + _UpDownGap;
        var r13 = new Rectangle(x + x1, y + y13, width - x1 * 2, h3);
        f2.Layout(r13);

        double y14 = y13 + h3 + _UpDownGap;
        var r14 = new Rectangle(x + x1, y + y14, width - x1 * 2, h4);
        l2.Layout(r14);

        double y15 = y14 + h4 + _UpDownGap;
        var r15 = new Rectangle(x + x1, y + y15, width - x1 * 2, h5);
        l3.Layout(r15);
    }

    /// <summary>
    /// Six shares of the spare height: before f1, between each pair of children, and after l3. They
    /// add up to 100 percent.
    /// </summary>
    private double[] GetGaps(double rh)
    {
        return new double[] { 20 * rh / 100, 13 * rh / 100, 13 * rh / 100, 20 * rh / 100, 13 * rh / 100, 21 * rh / 100 };
    }

    protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
    {
        // Infinite constraints are replaced by the current page's view size, with 50 taken off the
        // height.
        if (Double.IsInfinity(widthConstraint)) { widthConstraint = SyncStatePage.Current.GetViewWidth(); }
        if (Double.IsInfinity(heightConstraint)) { heightConstraint = SyncStatePage.Current.GetViewHeight() - 50; }
        Size minimum = new Size(widthConstraint, heightConstraint);
        Size request = new Size(widthConstraint, heightConstraint);
        return new SizeRequest(minimum, request);
    }
}
