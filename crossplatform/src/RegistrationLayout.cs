/*
 * Positions the first eleven children of a Xamarin.Forms layout by fixed index, using one of six
 * arrangements chosen by two bindable values: a registering flag and a screen type. LayoutChildren
 * hands off to ArrangeChildren, which picks the registering or non-registering branch and then
 * switches on the screen type. Types 1 to 3 show a single choice frame, 4 shows the form rows, and
 * any other value shows every child. Each arrangement measures children top to bottom, taking each
 * height off what is left, and then places them with a running top offset. Exceptions thrown
 * during layout are logged and then keep propagating.
 */
using System;
using Xamarin.Forms;
using syrinex.logger;
using syrinex.platform;

internal class RegistrationLayout : Layout<View>
{
    /// <summary>
    /// A bound change lands in isRegistering through this callback, so the layout code reads the
    /// field instead of calling GetValue. The new value takes effect on the next layout pass.
    /// </summary>
    public static readonly BindableProperty IsRegistrationProperty =
        BindableProperty.Create(nameof(IsRegistration), typeof(bool), typeof(RegistrationLayout), null, BindingMode.OneWay,
            propertyChanged: (b, o, n) => ((RegistrationLayout)b).isRegistering = (bool)n);

    /// <summary>
    /// Mirrored into typeScreen in the same way. Values 1, 2 and 3 pick the matching single choice
    /// frame, 4 picks the form, and anything else gives the full screen.
    /// </summary>
    public static readonly BindableProperty TypeScreenProperty =
        BindableProperty.Create(nameof(TypeScreen), typeof(int), typeof(RegistrationLayout), null, BindingMode.OneWay,
            propertyChanged: (b, o, n) => ((RegistrationLayout)b).typeScreen = (int)n);

    private bool isRegistering;
    private int typeScreen;

    public RegistrationLayout()
    {
    }

    public bool IsRegistration
    {
        get { return isRegistering; }
        // Writes both the bindable store and the field, so the getter is right even when SetValue
        // sees no change and the callback does not fire.
        set
        {
            SetValue(IsRegistrationProperty, value);
            isRegistering = value;
        }
    }

    public int TypeScreen
    {
        get { return typeScreen; }
        set
        {
            SetValue(TypeScreenProperty, value);
            typeScreen = value;
        }
    }

    /// <summary>
    /// The filter always returns false, so the catch body never runs. The exception is logged
    /// inside the filter and then carries on up the stack as if it were uncaught. A child count
    /// below eleven, or a child of the wrong type at a fixed index, ends up here.
    /// </summary>
    protected override void LayoutChildren(double x, double y, double width, double height)
    {
        try
        {
            ArrangeChildren(x, y, width, height);
        }
        catch (Exception ex) when (LogLayoutError(ex))
        {
        }
    }

    private bool LogLayoutError(Exception ex)
    {
        Logger.error(Logger.GetLogPrefix(), "", ex);
        return false;
    }

    private void ArrangeChildren(double x, double y, double width, double height)
    {
        // Every arrangement reads children at fixed indexes up to 10. Children past index 10 are
        // never measured or placed.
        if (Children.Count < 11)
        {
            throw new Exception("");
        }

        if (isRegistering)
        {
            LayoutRegistering(x, y, width, height);
            return;
        }
        LayoutNotRegistering(x, y, width, height);
    }

    private void LayoutRegistering(double x, double y, double width, double height)
    {
        switch (typeScreen)
        {
            // These three types share one method. SelectedOption later maps the type to child 7, 8
            // or 9.
            case 1:
            case 2:
            case 3:
                LayoutRegisteringSingleOption(x, y, width, height);
                return;
            case 4:
                LayoutRegisteringForm(x, y, width, height);
                return;
            default:
                LayoutRegisteringFull(x, y, width, height);
                return;
        }
    }

    private void LayoutNotRegistering(double x, double y, double width, double height)
    {
        // Same dispatch as the registering case, but the arrangements here treat children 3 and 4
        // as frames instead of an entry and a stack.
        switch (typeScreen)
        {
            case 1:
            case 2:
            case 3:
                LayoutSingleOption(x, y, width, height);
                return;
            case 4:
                LayoutForm(x, y, width, height);
                return;
            default:
                LayoutFull(x, y, width, height);
                return;
        }
    }

    /// <summary>
    /// Places every child. Spacing spreads the spare height when everything fits. A wide screen
    /// that overflows gets two columns, and a tall screen that overflows gets one column that runs
    /// past the bottom.
    /// </summary>
    private void LayoutRegisteringFull(double x, double y, double width, double height)
    {
        Label title = (Label)Children[0];
        Entry firstEntry = (Entry)Children[1];
        Entry secondEntry = (Entry)Children[2];
        Entry thirdEntry = (Entry)Children[3];
        StackLayout optionsStack = (StackLayout)Children[4];
        Frame formFrame = (Frame)Children[5];
        Label choiceLabel = (Label)Children[6];
        Frame firstChoice = (Frame)Children[7];
        Frame secondChoice = (Frame)Children[8];
        Frame thirdChoice = (Frame)Children[9];
        Frame bottomFrame = (Frame)Children[10];

        // The starting margin of 30% of the width is used only for measuring, and it is replaced
        // once the total height is known. On Android, measuring uses a fixed 10 instead.
        double margin = width / 100d * 30d;
        if (PlatformSupport.CurrentPlatformKind == PlatformKind.ANDROID)
        {
            margin = 10d;
        }
        double spacing = 5d;

        double innerWidth = width - margin * 2d;
        double titleHeight = MeasureHeight(title, width, height);
        double remaining = height - titleHeight;
        // Each row is measured against the height still left after the rows above it. Later rows
        // see a shrinking constraint, which can reach zero or below.
        double firstEntryHeight = MeasureHeight(firstEntry, innerWidth, remaining);
        remaining -= firstEntryHeight;
        double secondEntryHeight = MeasureHeight(secondEntry, innerWidth, remaining);
        remaining -= secondEntryHeight;
        double thirdEntryHeight = MeasureHeight(thirdEntry, innerWidth, remaining);
        remaining -= thirdEntryHeight;
        double optionsHeight = MeasureHeight(optionsStack, innerWidth, remaining);
        remaining -= optionsHeight;
        double formHeight = MeasureHeight(formFrame, innerWidth, remaining);
        remaining -= formHeight;
        double choiceLabelHeight = MeasureHeight(choiceLabel, innerWidth, remaining);
        remaining -= choiceLabelHeight;
        // In the single-column arrangement the choices sit side by side. Each gets a third of the
        // width and the same remaining height, so none of their heights is taken off.
        double firstChoiceHeight = MeasureHeight(firstChoice, innerWidth / 3d, remaining);
        double secondChoiceHeight = MeasureHeight(secondChoice, innerWidth / 3d, remaining);
        double thirdChoiceHeight = MeasureHeight(thirdChoice, innerWidth / 3d, remaining);
        // The bottom frame sits under the choice row, so only the first choice's height is taken
        // off before it is measured.
        double bottomHeight = MeasureHeight(bottomFrame, innerWidth, remaining - firstChoiceHeight);

        // The choice row is counted once, by the first choice's height. Taller second or third
        // choices are not in the sum.
        double totalHeight = titleHeight + firstEntryHeight + secondEntryHeight + thirdEntryHeight + optionsHeight + formHeight + choiceLabelHeight + firstChoiceHeight + bottomHeight;
        if (height >= totalHeight)
        {
            if (width <= 750d)
            {
                // Screens 750 wide or less get a 10% margin, so 700 gives 70. Wider screens keep
                // the 30% margin.
                margin = width / 100d * 10d;
            }
            // The spare height is split into eleven gaps, and nine are used. For example, height
            // 800 and total 580 leave 220, so spacing is 20, the nine gaps use 180, and 40 stays
            // empty below the bottom frame.
            spacing = (height - totalHeight) / 11d;
        }
        else
        {
            // The content does not fit, so margin and spacing are fixed. In the single-column
            // arrangement, the children then run past the bottom of the given height.
            margin = 15d;
            spacing = 5d;
            if (height < 300d)
            {
                // Below 300 high, the gaps are removed entirely. LayoutFull has no such step.
                spacing = 0d;
            }
        }

        double top;
        // Wide and overflowing: two columns. Margin is always 15 here, because height <
        // totalHeight means the else branch above ran. Width 1000 gives halfWidth 470 at x+15, and
        // narrowWidth 440 at x+530, ending at 970.
        if (width > height && height < totalHeight)
        {
            double halfWidth = width / 2d - margin * 2d;
            double narrowWidth = width / 2d - margin * 4d;

            // Heights are measured again at the column widths. Each column starts its remaining
            // height from the full height, and the title is inset by the margin rather than
            // spanning the full width.
            titleHeight = MeasureHeight(title, halfWidth, height);
            remaining = height - titleHeight;
            firstEntryHeight = MeasureHeight(firstEntry, halfWidth, remaining);
            remaining -= firstEntryHeight;
            secondEntryHeight = MeasureHeight(secondEntry, halfWidth, remaining);
            remaining -= secondEntryHeight;
            thirdEntryHeight = MeasureHeight(thirdEntry, halfWidth, remaining);
            remaining -= thirdEntryHeight;
            optionsHeight = MeasureHeight(optionsStack, halfWidth, remaining);
            remaining -= optionsHeight;
            formHeight = MeasureHeight(formFrame, halfWidth, remaining);

            // In the right column the choices stack vertically instead of sharing a row, so each
            // one takes height off what is left.
            choiceLabelHeight = MeasureHeight(choiceLabel, narrowWidth, height);
            remaining = height - choiceLabelHeight;
            firstChoiceHeight = MeasureHeight(firstChoice, narrowWidth, remaining);
            remaining -= firstChoiceHeight;
            secondChoiceHeight = MeasureHeight(secondChoice, narrowWidth, remaining);
            remaining -= secondChoiceHeight;
            thirdChoiceHeight = MeasureHeight(thirdChoice, narrowWidth, remaining);
            remaining -= thirdChoiceHeight;
            bottomHeight = MeasureHeight(bottomFrame, narrowWidth, remaining);

            double rightOffset = width / 2d + margin * 2d;

            top = spacing;
            Place(title, x + margin, y + top, halfWidth, titleHeight);
            top = top + titleHeight + spacing;
            Place(firstEntry, x + margin, y + top, halfWidth, firstEntryHeight);
            top = top + firstEntryHeight + spacing;
            Place(secondEntry, x + margin, y + top, halfWidth, secondEntryHeight);
            top = top + secondEntryHeight + spacing;
            Place(thirdEntry, x + margin, y + top, halfWidth, thirdEntryHeight);
            top = top + thirdEntryHeight + spacing;
            Place(optionsStack, x + margin, y + top, halfWidth, optionsHeight);
            top = top + optionsHeight + spacing;
            Place(formFrame, x + margin, y + top, halfWidth, formHeight);

            top = spacing;
            Place(choiceLabel, x + rightOffset, y + top, narrowWidth, choiceLabelHeight);
            top = top + choiceLabelHeight + spacing;
            Place(firstChoice, x + rightOffset, y + top, narrowWidth, firstChoiceHeight);
            top = top + firstChoiceHeight + spacing;
            Place(secondChoice, x + rightOffset, y + top, narrowWidth, secondChoiceHeight);
            top = top + secondChoiceHeight + spacing;
            Place(thirdChoice, x + rightOffset, y + top, narrowWidth, thirdChoiceHeight);
            top = top + thirdChoiceHeight + spacing;
            Place(bottomFrame, x + rightOffset, y + top, narrowWidth, bottomHeight);
            return;
        }

        // The margin may have changed since measuring, so the placement width is recomputed. The
        // heights keep the values measured with the starting margin.
        innerWidth = width - margin * 2d;

        top = spacing;
        // The title spans the full width with no margin. The rows below are inset on both sides.
        Place(title, x, y + top, width, titleHeight);
        top = top + titleHeight + spacing;
        Place(firstEntry, x + margin, y + top, innerWidth, firstEntryHeight);
        top = top + firstEntryHeight + spacing;
        Place(secondEntry, x + margin, y + top, innerWidth, secondEntryHeight);
        top = top + secondEntryHeight + spacing;
        Place(thirdEntry, x + margin, y + top, innerWidth, thirdEntryHeight);
        top = top + thirdEntryHeight + spacing;
        Place(optionsStack, x + margin, y + top, innerWidth, optionsHeight);
        top = top + optionsHeight + spacing;
        Place(formFrame, x + margin, y + top, innerWidth, formHeight);
        top = top + formHeight + spacing;
        Place(choiceLabel, x + margin, y + top, innerWidth, choiceLabelHeight);
        top = top + choiceLabelHeight + spacing;

        // The call does not move top, so the bottom frame's offset adds the first choice's height
        // and one more gap.
        LayoutChoiceRow(x, y, top, margin, innerWidth, firstChoice, secondChoice, thirdChoice, firstChoiceHeight, secondChoiceHeight, thirdChoiceHeight);

        double bottomTop = top + firstChoiceHeight + spacing;
        Place(bottomFrame, x + margin, y + bottomTop, innerWidth, bottomHeight);
    }

    /// <summary>
    /// Same steps as LayoutRegisteringFull, except that children 3 and 4 are frames. There is also
    /// no Android margin override and no zero spacing under 300 high.
    /// </summary>
    private void LayoutFull(double x, double y, double width, double height)
    {
        Label title = (Label)Children[0];
        Entry firstEntry = (Entry)Children[1];
        Entry secondEntry = (Entry)Children[2];
        Frame thirdRow = (Frame)Children[3];
        Frame fourthRow = (Frame)Children[4];
        Frame formFrame = (Frame)Children[5];
        Label choiceLabel = (Label)Children[6];
        Frame firstChoice = (Frame)Children[7];
        Frame secondChoice = (Frame)Children[8];
        Frame thirdChoice = (Frame)Children[9];
        Frame bottomFrame = (Frame)Children[10];

        double margin = width / 100d * 30d;
        double spacing = 5d;

        double innerWidth = width - margin * 2d;
        double titleHeight = MeasureHeight(title, width, height);
        double remaining = height - titleHeight;
        double firstEntryHeight = MeasureHeight(firstEntry, innerWidth, remaining);
        remaining -= firstEntryHeight;
        double secondEntryHeight = MeasureHeight(secondEntry, innerWidth, remaining);
        remaining -= secondEntryHeight;
        double thirdRowHeight = MeasureHeight(thirdRow, innerWidth, remaining);
        remaining -= thirdRowHeight;
        double fourthRowHeight = MeasureHeight(fourthRow, innerWidth, remaining);
        remaining -= fourthRowHeight;
        double formHeight = MeasureHeight(formFrame, innerWidth, remaining);
        remaining -= formHeight;
        double choiceLabelHeight = MeasureHeight(choiceLabel, innerWidth, remaining);
        remaining -= choiceLabelHeight;
        double firstChoiceHeight = MeasureHeight(firstChoice, innerWidth / 3d, remaining);
        double secondChoiceHeight = MeasureHeight(secondChoice, innerWidth / 3d, remaining);
        double thirdChoiceHeight = MeasureHeight(thirdChoice, innerWidth / 3d, remaining);
        double bottomHeight = MeasureHeight(bottomFrame, innerWidth, remaining - firstChoiceHeight);

        double totalHeight = titleHeight + firstEntryHeight + secondEntryHeight + thirdRowHeight + fourthRowHeight + formHeight + choiceLabelHeight + firstChoiceHeight + bottomHeight;
        if (height >= totalHeight)
        {
            if (width <= 750d)
            {
                margin = width / 100d * 10d;
            }
            spacing = (height - totalHeight) / 11d;
        }
        else
        {
            margin = 15d;
            spacing = 5d;
        }

        double top;
        // Wide and overflowing: the same two-column split, with margin 15 from the else branch
        // above.
        if (width > height && height < totalHeight)
        {
            double halfWidth = width / 2d - margin * 2d;
            double narrowWidth = width / 2d - margin * 4d;

            titleHeight = MeasureHeight(title, halfWidth, height);
            remaining = height - titleHeight;
            firstEntryHeight = MeasureHeight(firstEntry, halfWidth, remaining);
            remaining -= firstEntryHeight;
            secondEntryHeight = MeasureHeight(secondEntry, halfWidth, remaining);
            remaining -= secondEntryHeight;
            thirdRowHeight = MeasureHeight(thirdRow, halfWidth, remaining);
            remaining -= thirdRowHeight;
            fourthRowHeight = MeasureHeight(fourthRow, halfWidth, remaining);
            remaining -= fourthRowHeight;
            formHeight = MeasureHeight(formFrame, halfWidth, remaining);

            choiceLabelHeight = MeasureHeight(choiceLabel, narrowWidth, height);
            remaining = height - choiceLabelHeight;
            firstChoiceHeight = MeasureHeight(firstChoice, narrowWidth, remaining);
            remaining -= firstChoiceHeight;
            secondChoiceHeight = MeasureHeight(secondChoice, narrowWidth, remaining);
            remaining -= secondChoiceHeight;
            thirdChoiceHeight = MeasureHeight(thirdChoice, narrowWidth, remaining);
            remaining -= thirdChoiceHeight;
            bottomHeight = MeasureHeight(bottomFrame, narrowWidth, remaining);

            double rightOffset = width / 2d + margin * 2d;

            top = spacing;
            Place(title, x + margin, y + top, halfWidth, titleHeight);
            top = top + titleHeight + spacing;
            Place(firstEntry, x + margin, y + top, halfWidth, firstEntryHeight);
            top = top + firstEntryHeight + spacing;
            Place(secondEntry, x + margin, y + top, halfWidth, secondEntryHeight);
            top = top + secondEntryHeight + spacing;
            Place(thirdRow, x + margin, y + top, halfWidth, thirdRowHeight);
            top = top + thirdRowHeight + spacing;
            Place(fourthRow, x + margin, y + top, halfWidth, fourthRowHeight);
            top = top + fourthRowHeight + spacing;
            Place(formFrame, x + margin, y + top, halfWidth, formHeight);

            top = spacing;
            Place(choiceLabel, x + rightOffset, y + top, narrowWidth, choiceLabelHeight);
            top = top + choiceLabelHeight + spacing;
            Place(firstChoice, x + rightOffset, y + top, narrowWidth, firstChoiceHeight);
            top = top + firstChoiceHeight + spacing;
            Place(secondChoice, x + rightOffset, y + top, narrowWidth, secondChoiceHeight);
            top = top + secondChoiceHeight + spacing;
            Place(thirdChoice, x + rightOffset, y + top, narrowWidth, thirdChoiceHeight);
            top = top + thirdChoiceHeight + spacing;
            Place(bottomFrame, x + rightOffset, y + top, narrowWidth, bottomHeight);
            return;
        }

        innerWidth = width - margin * 2d;

        top = spacing;
        Place(title, x, y + top, width, titleHeight);
        top = top + titleHeight + spacing;
        Place(firstEntry, x + margin, y + top, innerWidth, firstEntryHeight);
        top = top + firstEntryHeight + spacing;
        Place(secondEntry, x + margin, y + top, innerWidth, secondEntryHeight);
        top = top + secondEntryHeight + spacing;
        Place(thirdRow, x + margin, y + top, innerWidth, thirdRowHeight);
        top = top + thirdRowHeight + spacing;
        Place(fourthRow, x + margin, y + top, innerWidth, fourthRowHeight);
        top = top + fourthRowHeight + spacing;
        Place(formFrame, x + margin, y + top, innerWidth, formHeight);
        top = top + formHeight + spacing;
        Place(choiceLabel, x + margin, y + top, innerWidth, choiceLabelHeight);
        top = top + choiceLabelHeight + spacing;

        LayoutChoiceRow(x, y, top, margin, innerWidth, firstChoice, secondChoice, thirdChoice, firstChoiceHeight, secondChoiceHeight, thirdChoiceHeight);

        double bottomTop = top + firstChoiceHeight + spacing;
        Place(bottomFrame, x + margin, y + bottomTop, innerWidth, bottomHeight);
    }

    /// <summary>
    /// Places three choices in one row starting at margin. On most platforms each cell is a third
    /// of innerWidth. On UWP each cell is square, sized by the first choice's height, and the two
    /// gaps make the row span innerWidth: innerWidth 600 and height 100 give a third of 200, gaps
    /// of 150, and cells at margin, margin+250 and margin+500, the last ending at margin+600.
    /// </summary>
    private static void LayoutChoiceRow(double x, double y, double top, double margin, double innerWidth,
        View firstChoice, View secondChoice, View thirdChoice,
        double firstChoiceHeight, double secondChoiceHeight, double thirdChoiceHeight)
    {
        bool isUwp = PlatformSupport.CurrentPlatformKind == PlatformKind.UWP;

        double cellWidth = innerWidth / 3d;
        double startX = margin;
        if (isUwp)
        {
            cellWidth = firstChoiceHeight;
        }
        Place(firstChoice, x + startX, y + top, cellWidth, firstChoiceHeight);

        double secondX = margin + cellWidth;
        if (isUwp)
        {
            // The gap is 1.5 times the amount by which a third exceeds the cell height, so three
            // cells plus two gaps equal innerWidth. A height above a third makes the gap negative,
            // and the cells overlap.
            secondX = startX + cellWidth + (innerWidth / 3d - firstChoiceHeight) / 2d * 3d;
        }
        Place(secondChoice, x + secondX, y + top, cellWidth, secondChoiceHeight);

        // Off UWP, the third cell follows the second directly, so the cells run edge to edge
        // across innerWidth.
        double thirdX = secondX + cellWidth;
        if (isUwp)
        {
            thirdX = secondX + cellWidth + (innerWidth / 3d - firstChoiceHeight) / 2d * 3d;
        }
        Place(thirdChoice, x + thirdX, y + top, cellWidth, thirdChoiceHeight);
    }

    /// <summary>
    /// Registering single-choice screen: the title, the options stack, the chosen frame and the
    /// bottom frame, stacked with spacing 5.
    /// </summary>
    private void LayoutRegisteringSingleOption(double x, double y, double width, double height)
    {
        Label title = (Label)Children[0];
        StackLayout optionsStack = (StackLayout)Children[4];
        Frame option = SelectedOption();
        Frame bottomFrame = (Frame)Children[10];

        LayoutStacked(x, y, width, height, SideMargin(width), 5d, title, optionsStack, option, bottomFrame);
    }

    /// <summary>
    /// Non-registering single-choice screen: there is no options stack, and the wider spacing of 15
    /// is used.
    /// </summary>
    private void LayoutSingleOption(double x, double y, double width, double height)
    {
        Label title = (Label)Children[0];
        Frame option = SelectedOption();
        Frame bottomFrame = (Frame)Children[10];

        LayoutStacked(x, y, width, height, SideMargin(width), 15d, title, option, bottomFrame);
    }

    /// <summary>
    /// Maps type 1, 2 and 3 to child 7, 8 and 9. Any other type gives null, but the callers are
    /// only reached for 1 to 3.
    /// </summary>
    private Frame SelectedOption()
    {
        Frame option = null;
        if (typeScreen == 1)
        {
            option = (Frame)Children[7];
        }
        if (typeScreen == 2)
        {
            option = (Frame)Children[8];
        }
        if (typeScreen == 3)
        {
            option = (Frame)Children[9];
        }
        return option;
    }

    /// <summary>
    /// Registering form: children 0 to 5 and the bottom frame. The choice label and the three
    /// choices are left unplaced.
    /// </summary>
    private void LayoutRegisteringForm(double x, double y, double width, double height)
    {
        Label title = (Label)Children[0];
        Entry firstEntry = (Entry)Children[1];
        Entry secondEntry = (Entry)Children[2];
        Entry thirdEntry = (Entry)Children[3];
        StackLayout optionsStack = (StackLayout)Children[4];
        Frame formFrame = (Frame)Children[5];
        Frame bottomFrame = (Frame)Children[10];

        LayoutStacked(x, y, width, height, SideMargin(width), 5d, title, firstEntry, secondEntry, thirdEntry, optionsStack, formFrame, bottomFrame);
    }

    /// <summary>
    /// Non-registering form: the same selection, with frames at indexes 3 and 4.
    /// </summary>
    private void LayoutForm(double x, double y, double width, double height)
    {
        Label title = (Label)Children[0];
        Entry firstEntry = (Entry)Children[1];
        Entry secondEntry = (Entry)Children[2];
        Frame thirdRow = (Frame)Children[3];
        Frame fourthRow = (Frame)Children[4];
        Frame formFrame = (Frame)Children[5];
        Frame bottomFrame = (Frame)Children[10];

        LayoutStacked(x, y, width, height, SideMargin(width), 5d, title, firstEntry, secondEntry, thirdRow, fourthRow, formFrame, bottomFrame);
    }

    /// <summary>
    /// Uses 30% of the width, or 10% at 750 wide or less. For example, 1000 gives 300 and 700 gives
    /// 70.
    /// </summary>
    private static double SideMargin(double width)
    {
        double margin = width / 100d * 30d;
        if (width <= 750d)
        {
            margin = width / 100d * 10d;
        }
        return margin;
    }

    /// <summary>
    /// Spacing is fixed, and nothing checks whether the rows fit, so an overflowing stack runs past
    /// the height. The title takes the full width and the rows are inset by the margin. For
    /// example, spacing 5, a title of 40 and rows of 30 and 50 put the title at 5 and the rows at
    /// 50 and 85.
    /// </summary>
    private static void LayoutStacked(double x, double y, double width, double height, double margin, double spacing, View title, params View[] rows)
    {
        double innerWidth = width - margin * 2d;

        double titleHeight = MeasureHeight(title, width, height);
        double remaining = height - titleHeight;
        double[] rowHeights = new double[rows.Length];
        // Rows are measured in order against the height still left, so each row's constraint
        // depends on the rows before it.
        for (int i = 0; i < rows.Length; i++)
        {
            rowHeights[i] = MeasureHeight(rows[i], innerWidth, remaining);
            remaining -= rowHeights[i];
        }

        double top = spacing;
        Place(title, x, y + top, width, titleHeight);
        top = top + titleHeight + spacing;
        for (int i = 0; i < rows.Length; i++)
        {
            Place(rows[i], x + margin, y + top, innerWidth, rowHeights[i]);
            top = top + rowHeights[i] + spacing;
        }
    }

    /// <summary>
    /// Returns the requested height, not the minimum, for the given constraints.
    /// </summary>
    private static double MeasureHeight(View view, double widthConstraint, double heightConstraint)
    {
        return view.Measure(widthConstraint, heightConstraint).Request.Height;
    }

    /// <summary>
    /// The rectangle is in the parent's coordinates, so every caller adds the x and y of the layout
    /// area.
    /// </summary>
    private static void Place(View view, double x, double y, double width, double height)
    {
        view.Layout(new Rectangle(x, y, width, height));
    }

    /// <summary>
    /// The request is fixed and ignores both the children and the constraints. The parent's own
    /// rules decide how much of the 10000 by 10000 request is granted, down to the minimum of 50 by
    /// 50.
    /// </summary>
    protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
    {
        Size request = new Size(10000d, 10000d);
        Size minimum = new Size(50d, 50d);
        return new SizeRequest(request, minimum);
    }
}
