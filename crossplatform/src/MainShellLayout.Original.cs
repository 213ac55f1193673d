/*
 * Runs the app's top-level screen. It has a fixed header bar with a menu or back icon, a title or
 * offline notice and a status tap area, a content panel that shows one view at a time, and two
 * menu panels built from the same items. Navigation keeps a stack of views whose bottom entry is a
 * pinned page: pushing replaces what the content panel shows, and popping shows the view below.
 * layoutAllChildren places every child by hand from the header metrics and the current flags, so
 * position changes take effect only on a layout pass. The first layout pass sets the font scale
 * and then fires the constructor's callback.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using syrinex.helper;
using syrinex.logger;
using syrinex.platform;
using syrinex.ui;
using syrinex.ui.helper;
using syrinex.ui.style;
using Xamarin.Essentials;
using Xamarin.Forms;

class MainShellLayout : Layout<View>
{
    /// <summary>
    /// Callback from the constructor, invoked once, at the end of the first layout pass, after the
    /// font scale has been set.
    /// </summary>
    Action _completed;
    /// <summary>
    /// Once-flag for the first layout pass: it is 0 until Interlocked.Exchange in layoutAllChildren
    /// swaps it to 1, so the first-pass block runs a single time.
    /// </summary>
    int doesLayout = 0;
    /// <summary>
    /// Holds the loading label and is kept at 1x1; only its content's height is read, on the first
    /// layout pass, to set the font scale.
    /// </summary>
    readonly ScrollView scrollView;
    readonly BoxView topBg;
    readonly Image btnArrow;
    readonly Label title;
    readonly StackLayout offlinePanel;
    readonly Label offlineText;
    readonly Button btn;
    readonly AbsoluteLayout absPanel;
    readonly FlexLayout sidePanel;
    readonly FlexLayout hostPanel;
    readonly Frame txtSummaryInfo;
    readonly AnimatedBarView btnSummaryInfo;
    double doesLayoutWidth, doesLayoutHeight;
    /// <summary>
    /// Cached measured height of the title; null forces a fresh measure on the next layout pass,
    /// and SetTitle resets it whenever the text changes.
    /// </summary>
    double? titleHeight;
    /// <summary>
    /// Header and menu metrics used by layoutAllChildren: a 50-high header, 30-square icons with 10
    /// padding, 50 kept free on each side of the title, and a docked side panel 30 + 10 + 10 = 50
    /// wide.
    /// </summary>
    double sHeaderThk = 50f;
    double sHeaderPad = 10f;
    double sArrowSize = 30f;
    double sHeaderTitle = 50f;
    double sMenuWidth = 30f;
    double sMenuPad = 10f;
    /// <summary>
    /// Width threshold: the docked side panel is shown, and the content shifted right, only when
    /// the layout is wider than this value.
    /// </summary>
    double sTxtToolTip = 800f;
    double sTitleFontSize = 24f;
    double sTxtSummaryInfo = 20f;
    double sBtnTextSize = 16f;
    /// <summary>
    /// Whether the pinned page allows the menu; only pinned navigation sets it, and the icon
    /// choice, the tap handler and layout read it.
    /// </summary>
    bool _showMenu;
    bool _menuIconDisabled;
    bool _isOverlayShown;
    bool _isMenuOpened;
    /// <summary>
    /// True when not in developer mode; the page actions then show the offline panel instead of the
    /// title.
    /// </summary>
    bool _isShareMode;

    Lazy<ImageSource> menuIcon = new Lazy<ImageSource>(() => { return ImageProviderExtension.MakeImageSource("whiteham.png"); });
    Lazy<ImageSource> backIcon = new Lazy<ImageSource>(() => { return ImageProviderExtension.MakeImageSource("whiteleft.png"); });
    /// <summary>
    /// Navigation stack: the top is the view shown in absPanel and the bottom is the last pinned
    /// page. A count above 1 means a back icon and no docked menu.
    /// </summary>
    Stack<View> _pages = new Stack<View>();
    string rightArrowPath = "M 10 5 L 25 5";
    /// <summary>
    /// Image argument for the last menu item; UpdateMenuMode replaces it with a resource string and
    /// also updates items that are already built.
    /// </summary>
    string modeIcon = "M 25 5 L 10 5";

    /// <summary>
    /// Builds all children and wires their taps but positions nothing; layoutAllChildren sets every
    /// child's bounds.
    /// </summary>
    public MainShellLayout(Action a)
    {
        _completed = a;
        scrollView = new ScrollView
        {
            Orientation = ScrollOrientation.Both,
            Content = new Label
            {
                Text = Resource.Loading + " " + AppResources.StringAppName,
                Padding = 0,
                Margin = 0,
                FontSize = 32
            }
        };

        topBg = new BoxView();

        title = new Label
        {
            HorizontalTextAlignment = TextAlignment.Center,
            LineBreakMode = LineBreakMode.NoWrap,
            TextColor = Color.White,
            FontSize = sTitleFontSize
        };

        offlinePanel = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            IsVisible = false
        };

        offlineText = new Label
        {
            HorizontalOptions = LayoutOptions.EndAndExpand,
            VerticalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.Center,
            LineBreakMode = LineBreakMode.NoWrap,
            Text = ("OFFLINE"),
            TextColor = Color.Red
        };

        offlinePanel.Children.Add(offlineText);

        btn = new Button
        {
            Text = AppResources.StringDashboardReturn,
            TextColor = Color.Red,
            HorizontalOptions = LayoutOptions.StartAndExpand,
            VerticalOptions = LayoutOptions.Center,
            BackgroundColor = Color.Transparent,
            BorderColor = Color.Red,
            BorderWidth = 1,
            HeightRequest = sHeaderThk - 20f,
            Padding = new Thickness(6, 2, 6, 2),
            CornerRadius = 3
        };

        // The offline panel's button opens the about page, which also hides the offline panel
        // again.
        btn.Clicked += btnRet_Clicked;
        offlinePanel.Children.Add(btn);

        btnArrow = new Image
        {
            Aspect = Aspect.AspectFit
        };

        // Runs before any page is pushed: the stack is empty and _showMenu is false, so the icon
        // starts with no source.
        doMenuChange();
        RoutingEffectOne mge = new RoutingEffectOne();
        btnArrow.Effects.Add(mge);

        TapGestureRecognizer reth = new TapGestureRecognizer
        {
            NumberOfTapsRequired = 1
        };

        reth.Tapped += btnMenu_Clicked;
        btnArrow.GestureRecognizers.Add(reth);

        txtSummaryInfo = new Frame
        {
            BackgroundColor = Color.Transparent,
            HasShadow = false,
            CornerRadius = 0
        };

        RoutingEffectTwo mgr = new RoutingEffectTwo();
        txtSummaryInfo.Effects.Add(mgr);

        TapGestureRecognizer gr = new TapGestureRecognizer
        {
            NumberOfTapsRequired = 1
        };
        // The same recognizer is added to the frame and to the bar view below, so a tap on either
        // one opens the status page.
        gr.Tapped += gr_Tapped;
        txtSummaryInfo.GestureRecognizers.Add(gr);

        HoverParentEffect effect = new HoverParentEffect();
        effect.parent = txtSummaryInfo;

        btnSummaryInfo = new AnimatedBarView();
        btnSummaryInfo.GestureRecognizers.Add(gr);
        btnSummaryInfo.Effects.Add(effect);

        absPanel = new AbsoluteLayout();

        sidePanel = new FlexLayout
        {
            IsVisible = false,
            Direction = FlexDirection.Row
        };

        hostPanel = new FlexLayout
        {
            IsVisible = false,
            Direction = FlexDirection.Row
        };

        // The order of addition is the drawing order, with later children on top; ShowOverlay and
        // HideOverlay change it with RaiseChild.
        Children.Add(scrollView);
        Children.Add(topBg);
        Children.Add(title);
        Children.Add(offlinePanel);
        Children.Add(btnArrow);
        Children.Add(absPanel);
        Children.Add(sidePanel);
        Children.Add(hostPanel);
        Children.Add(txtSummaryInfo);
        Children.Add(btnSummaryInfo);
    }

    void gr_Tapped(object a, EventArgs b)
    {
        doStatus();
    }

    void btnRet_Clicked(object a, EventArgs b)
    {
        doAbout();
    }

    /// <summary>
    /// Header icon taps: nothing happens while the icon is disabled; with more than one page the
    /// tap goes back; otherwise, if the pinned page allows the menu, the tap toggles the popup.
    /// </summary>
    void btnMenu_Clicked(object a, EventArgs b)
    {
        if (_menuIconDisabled)
            return;

        if (_pages.Count > 1)
        {
            PopPage();
        }
        else
        {
            if (!_showMenu)
                return;

            // Popup items are built on the first open only; later opens just show the existing
            // panel.
            if (!_isMenuOpened)
            {
                openPageMenu(true);
                _isMenuOpened = true;
                hostPanel.IsVisible = true;
            }
            else
            {
                _isMenuOpened = false;
                hostPanel.IsVisible = false;
            }
        }
    }

    // pulic methods
    public double GetLayoutWidth()
    {
        // Size from the last layout pass; 0 until the first pass has run.
        return doesLayoutWidth;
    }

    public double GetLayoutHeight()
    {
        return doesLayoutHeight;
    }

    public void SetTitle(string title)
    {
        this.title.Text = title;
        // Clearing the cache makes the next layout pass measure the new text.
        titleHeight = null;
    }

    // push/pop pages
    public void PushPinnedPage(View v, bool showMenu)
    {
        // Clears the stack so this view becomes the new bottom; showMenu decides whether the menu
        // icon and panels appear while it is shown.
        doPageNav(v, true, showMenu);
    }

    public void PushPage(View v)
    {
        doPageNav(v, false, null);
    }

    /// <summary>
    /// Shared push path. In order, it refuses to navigate while the current top is uninitialized,
    /// makes the view fill absPanel, updates the stack, shows the view, passes it the overlay
    /// state, refreshes the icon, initializes it and applies the registry to its fields.
    /// </summary>
    void doPageNav(View v, bool showTopBar, bool? showReturnToMenu)
    {
        // A top view that implements IInitializable and reports false blocks navigation. A view
        // without the interface never blocks, because the ?. gives null, not false.
        if (_pages.Count > 0 && (_pages.Peek() as IInitializable)?.IsInitialized() == false)
            return;

        // Proportional bounds 0,0,1,1 make the view fill absPanel at any size.
        AbsoluteLayout.SetLayoutFlags(v, AbsoluteLayoutFlags.All);
        AbsoluteLayout.SetLayoutBounds(v, new Rectangle(0, 0, 1, 1));

        if (showTopBar)
        {
            // .Value is read only here; PushPage passes null together with showTopBar false, so
            // the null never reaches this line.
            _showMenu = showReturnToMenu.Value;
            _pages.Clear();
        }

        _pages.Push(v);

        // absPanel holds only the top view; views below stay in the stack but are detached until
        // PopPage adds them again.
        absPanel.Children.Clear();
        absPanel.Children.Add(v);

        (v as IFlagListener)?.OnFlagChanged(_isOverlayShown);
        // Runs after the push so the count is current; for example, a second page gives a count of
        // 2 and the back icon.
        doMenuChange();
        (v as IInitializable)?.Initialize();

        AutomationRegistry.Instance.ApplyToFields(v);
    } // doPageNav()

    /// <summary>
    /// Goes back one view. Needs at least two entries, since the pinned bottom page cannot be
    /// popped; the call does nothing while the top view is still uninitialized.
    /// </summary>
    public void PopPage()
    {
        if (_pages.Count == 0 || _pages.Count == 1)
            throw new InvalidOperationException();

        if (_pages.Peek() as IInitializable != null)
        {
            if (((IInitializable)_pages.Peek()).IsInitialized() == false)
                return;
        }

        _pages.Pop();
        View v = _pages.Peek();

        if (v as IntroPage != null)
            SetTitle("");

        absPanel.Children.Clear();

        // The icon changes only on return to the pinned page, from back to menu or none; with two
        // or more entries left it stays the back icon.
        if (_pages.Count == 1)
            doMenuChange();

        absPanel.Children.Add(v);

        (v as IInitializable)?.Initialize();
    }

    public void DisableMenuIcon()
    {
        _menuIconDisabled = true;
        doMenuChange();
    }

    public void EnableMenuIcon()
    {
        _menuIconDisabled = false;
        doMenuChange();
    }

    public bool IsMenuIconDisabled()
    {
        return _menuIconDisabled;
    }

    /// <summary>
    /// Gives the current page the whole area, header included: absPanel is raised above every other
    /// child, and a new layout gives it full bounds.
    /// </summary>
    public void ShowOverlay()
    {
        _isOverlayShown = true;

        if (_pages.Count > 0)
        {
            (_pages.Peek() as IFlagListener)?.OnFlagChanged(true);
        }

        RaiseChild(absPanel);
        InvalidateLayout();
    }

    public void HideOverlay()
    {
        _isOverlayShown = false;

        if (_pages.Count > 0)
        {
            (_pages.Peek() as IFlagListener)?.OnFlagChanged(false);
        }

        // Raises both menu panels back above absPanel; the next layout pass puts absPanel back
        // below the header.
        RaiseChild(sidePanel);
        RaiseChild(hostPanel);
        InvalidateLayout();
    }

    public bool IsOverlayShown()
    {
        return _isOverlayShown;
    }

    public void SetMenuToggleOffset(int i)
    {
        btnSummaryInfo.AnimateBars(i);
    }

    public void SetMenuToggleSpacing(int i)
    {
        btnSummaryInfo.SetSpacing(i);
    }

    // menu
    void doMenuChange()
    {
        // Icon priority: none while disabled, then back when more than one page, then menu when
        // the pinned page allows it, else none.
        if (_menuIconDisabled)
        {
            btnArrow.Source = null;
        }
        else if (_pages.Count > 1)
        {
            btnArrow.Source = backIcon.Value;
        }
        else if (_showMenu)
        {
            btnArrow.Source = menuIcon.Value;
        }
        else
        {
            btnArrow.Source = null;
        }
    }

    protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
    {
        // Requests more space than any screen has, so the parent gives this layout all the space
        // available; 50x50 is the minimum.
        var baseSize = new Size(10000, 10000);
        var minimum = new Size(50f, 50f);
        return new SizeRequest(baseSize, minimum);
    }

    protected override void LayoutChildren(double x, double y, double width, double height)
    {
        // The exception filter logs the error but returns false, so the catch block never runs and
        // the exception still leaves LayoutChildren.
        try
        {
            layoutAllChildren(x, y, width, height);
        }
        catch (Exception e) when (logLayoutError(e)) { }
    }

    /// <summary>
    /// Header items go in the top 50 and the content and menus fill the rest below. All bounds are
    /// recomputed on each pass; only the title height is cached.
    /// </summary>
    void layoutAllChildren(double x, double y, double width, double height)
    {
        // calc size for child layout
        doesLayoutWidth = width;
        doesLayoutHeight = height;

        Rectangle bounds = new Rectangle(x, y, 1, 1);
        scrollView.Layout(bounds);

        bounds = new Rectangle(x, y, width, sHeaderThk);
        topBg.Layout(bounds);

        // Vertical inset that centres a 30-high icon in the 50-high header: (50 - 30) / 2 = 10.
        double hText = (sHeaderThk - sArrowSize) / 2;

        // back button
        bounds = new Rectangle(x + sHeaderPad, y + hText, sArrowSize, sArrowSize);
        btnArrow.Layout(bounds);

        // title
        double hTitle;
        // Measures only when the cache is empty, that is on the first pass and after each
        // SetTitle.
        if (titleHeight == null)
        {
            hTitle = title.Measure(width, height).Request.Height;

            titleHeight = hTitle;
        }
        else
        {
            hTitle = titleHeight.Value;
        }

        // A title taller than the header is clamped to 50, which gives an offset of 0.
        if (hTitle > sHeaderThk)
            hTitle = sHeaderThk;

        double wTitle = sHeaderTitle;
        double hTitleOffset = (sHeaderThk - hTitle) / 2;

        // Leaves 50 on each side for the icons: at width 400 the title is 300 wide and starts at x
        // + 50.
        bounds = new Rectangle(x + wTitle, y + hTitleOffset, width - 2 * wTitle, hTitle);
        title.Layout(bounds);

        double pW = sHeaderThk;
        double swForTitle = sHeaderTitle;

        // offline panel and return button
        bounds = new Rectangle(x + swForTitle, y, width - swForTitle, pW);
        // Spans the header from x + 50 to the right edge and overlaps the title's area;
        // setOfflineShown keeps only one of the two visible.
        offlinePanel.Layout(bounds);

        // side and host layouting
        double sidePanelWidth = sMenuWidth + sMenuPad + sMenuPad;
        if (_isOverlayShown)
        {
            Rectangle ap1 = new Rectangle(x, y, width, height);
            absPanel.Layout(ap1);
        }
        else
        {
            // Content moves right only while the docked panel shows: at width 1024 with the menu
            // allowed and one page, aw = 50 and content spans 974; at width 700, aw = 0.
            double aw = width > sTxtToolTip && _showMenu && _pages.Count == 1 ? sidePanelWidth : 0f;
            Rectangle ap = new Rectangle(x + aw, y + sHeaderThk, width - aw, height - sHeaderThk);
            absPanel.Layout(ap);
        }

        bounds = new Rectangle(x, y + sHeaderThk, sidePanelWidth, height - sHeaderThk);
        sidePanel.Layout(bounds);

        if (width > sTxtToolTip && _showMenu && _pages.Count == 1)
        {
            // Same test as the content shift; the side panel's items are built the first time it
            // is shown.
            openPageMenu(false);
            sidePanel.IsVisible = true;
        }
        else
        {
            sidePanel.IsVisible = false;
        }

        // popup menu
        var scrc = hostPanel.Children;
        // Popup width starts at 10 and grows to the widest requested or minimum child width.
        double scw = 10f;

        foreach (View scrcitem in scrc)
        {
            SizeRequest cnt = scrcitem.Measure(width, height);
            if (cnt.Request.Width > scw)
                scw = cnt.Request.Width;

            if (cnt.Minimum.Width > scw)
                scw = cnt.Minimum.Width;
        }

        // Adds padding: children measuring at most 180 give 190, and an empty panel gives 10 + 10
        // = 20.
        scw += sMenuPad;
        bounds = new Rectangle(x, y + sHeaderThk, scw, height - sHeaderThk);
        hostPanel.Layout(bounds);

        double toolTipToBtnOffset = (sHeaderThk - sArrowSize) / 2;
        // Tap frame at the right end of the header: 30 + 2 * 10 = 50 wide, full header height.
        bounds = new Rectangle(width - sArrowSize - sHeaderPad * 2, y, sArrowSize + sHeaderPad * 2, sHeaderThk);
        txtSummaryInfo.Layout(bounds);

        bounds = new Rectangle(width - sArrowSize - sHeaderPad, y + toolTipToBtnOffset, sArrowSize, sArrowSize);
        // The bar view sits inside that frame with the same 10 inset as the left icon; at width
        // 400 it starts at 360.
        btnSummaryInfo.Layout(bounds);

        // first time layouting
        if (Interlocked.Exchange(ref doesLayout, 1) == 0)
        {
            // On the first pass only, the loading label's laid-out height, together with a fixed
            // width of 64 * 2 / 3 (about 42.67), goes to FontSizes.SetScale, and the title font is
            // then rescaled from its base size.
            View v = scrollView.Content;
            double new_w = 64.0 * 2 / 3;
            double new_h = v.Height;
            FontSizes.SetScale(new_w, new_h);
            title.FontSize = FontSizes.ApplyScale(sTitleFontSize);

            // Fires after positions and scale are set, and only once.
            _completed();
        }
    } // void LayoutChildren()

    #region menu pages
    /// <summary>
    /// Builds the menu items into hostPanel (the popup, leftToRight true) or sidePanel (docked,
    /// false). A panel that already has children is left unchanged, so later image changes go
    /// through UpdateMenuMode.
    /// </summary>
    void openPageMenu(bool leftToRight)
    {
        var flexLayout = leftToRight ? hostPanel : sidePanel;

        var c = flexLayout.Children;
        if (c.Count > 0)
            return;

        // Items copy the panel's background colour at build time; ApplyTheme re-themes them later.
        Color bgColor = flexLayout.BackgroundColor;

        ImageTextFrame tuie = new ImageTextFrame(doFileTransfer, Resource.FileTransfer, Assets.Svgs.Transfer, rightArrowPath, leftToRight);
        tuie.BackgroundColor = bgColor;
        c.Add(tuie);

        tuie = new ImageTextFrame(doControl, AppResources.StringControl, Assets.Svgs.Settings, rightArrowPath, leftToRight);
        tuie.BackgroundColor = bgColor;
        c.Add(tuie);

        tuie = new ImageTextFrame(doSettings, AppResources.StringToolTipAbout, Assets.Svgs.Show_code, rightArrowPath, leftToRight);
        tuie.BackgroundColor = bgColor;
        c.Add(tuie);

        AbsoluteLayout stuff = new AbsoluteLayout();
        stuff.BackgroundColor = Color.Transparent;
        stuff.WidthRequest = 1;
        stuff.HeightRequest = 1;
        stuff.MinimumWidthRequest = 1;
        stuff.MinimumHeightRequest = 1;
        // The spacer grows to take the free space, which pushes the last item to the far end of
        // the panel.
        FlexLayout.SetGrow(stuff, 1f);
        c.Add(stuff);

        // Uses modeIcon as it is at build time; UpdateMenuMode finds this item later by its
        // doAbout handler.
        tuie = new ImageTextFrame(doAbout, AppResources.StringToolTipStatus, modeIcon, AppResources.StringAppName + Resource.VersionBlank + AppVersion.APP_VERSION, leftToRight);
        tuie.BackgroundColor = bgColor;
        c.Add(tuie);
    }

    /// <summary>
    /// Each page action follows the same steps: close the popup, show the offline panel instead of
    /// the title in share mode, set the title, then pin a new page with the menu allowed.
    /// </summary>
    void doFileTransfer()
    {
        _isMenuOpened = false;
        hostPanel.IsVisible = false;
        setOfflineShown(_isShareMode);
        SetTitle(Resource.FileTransfer);

        View v = new FilePage();
        doPageNav(v, true, true);
    }

    void doControl()
    {
        _isMenuOpened = false;
        hostPanel.IsVisible = false;
        setOfflineShown(_isShareMode);
        SetTitle(AppResources.StringControl);

        View v = new DevicePage();
        doPageNav(v, true, true);
    }

    void doSettings()
    {
        _isMenuOpened = false;
        hostPanel.IsVisible = false;
        setOfflineShown(_isShareMode);
        SetTitle(AppResources.StringToolTipAbout);

        View v = new SettingsPage();
        doPageNav(v, true, true);
    }

    void doStatus()
    {
        _isMenuOpened = false;
        hostPanel.IsVisible = false;
        setOfflineShown(_isShareMode);
        SetTitle(AppResources.StringDashboard);

        View v = new StatusPage();
        doPageNav(v, true, true);
    }

    /// <summary>
    /// Unlike the other actions, it always hides the offline panel and shows the title.
    /// </summary>
    void doAbout()
    {
        _isMenuOpened = false;
        hostPanel.IsVisible = false;
        setOfflineShown(false);
        SetTitle(AppResources.StringAppName);

        View v = new AboutPage();
        doPageNav(v, true, true);
    }

    /// <summary>
    /// Title and offline panel share the header area, so exactly one of them is visible.
    /// </summary>
    void setOfflineShown(bool f)
    {
        title.IsVisible = !f;
        offlinePanel.IsVisible = f;
    }
    #endregion

    #region theme and mode
    /// <summary>
    /// Sets colours from UIConstants on the panels and header, re-themes any menu items already
    /// built, then applies the registry to absPanel's fields.
    /// </summary>
    public void ApplyTheme()
    {
        btnSummaryInfo.ApplyTheme();
        var barBgColor = Color.FromRgb(UIConstants.APP_BACKGROUND_R, UIConstants.APP_BACKGROUND_G, UIConstants.APP_BACKGROUND_B);
        absPanel.BackgroundColor = barBgColor;

        var barTopBgColor = Color.FromRgb(UIConstants.MENU_TOP_R, UIConstants.MENU_TOP_G, UIConstants.MENU_TOP_B);
        topBg.BackgroundColor = barTopBgColor;

        var barSideBgColor = Color.FromRgb(UIConstants.MENU_SIDE_R, UIConstants.MENU_SIDE_G, UIConstants.MENU_SIDE_B);
        sidePanel.BackgroundColor = barSideBgColor;
        hostPanel.BackgroundColor = barSideBgColor;

        // Skipped for panels not yet built; their items take the panel colour when they are
        // created.
        if (sidePanel.Children.Count > 0)
        {
            foreach (View side in sidePanel.Children)
            {
                (side as ImageTextFrame)?.ApplyTheme();
            }
        }

        if (hostPanel.Children.Count > 0)
        {
            foreach (View host in hostPanel.Children)
            {
                (host as ImageTextFrame)?.ApplyTheme();
            }
        }

        AutomationRegistry.Instance.ApplyToFields(absPanel);
    }

    /// <summary>
    /// In share mode the offline panel is shown; in both modes the about item's image is replaced
    /// in each panel already built, and the offline text and button fonts use the current scale.
    /// </summary>
    public void UpdateMenuMode(bool developerMode)
    {
        modeIcon = developerMode ? AppResources.StringDashboardDeveloperMode : AppResources.StringDashboardShareMode;
        _isShareMode = !developerMode;
        setOfflineShown(!developerMode);
        offlineText.FontSize = FontSizes.ApplyScale(sTxtSummaryInfo);
        btn.FontSize = FontSizes.ApplyScale(sBtnTextSize);

        // Only the item whose tap handler is doAbout is updated; panels not yet built pick up
        // modeIcon when openPageMenu runs.
        foreach (View userViewSide in sidePanel.Children)
        {
            ImageTextFrame v = userViewSide as ImageTextFrame;
            if (v != null)
            {
                if (v.IsTapHandler(doAbout))
                {
                    v.SetImageSource(modeIcon);
                }
            }
        }

        foreach (View userViewHost in hostPanel.Children)
        {
            ImageTextFrame v = userViewHost as ImageTextFrame;
            if (v != null)
            {
                if (v.IsTapHandler(doAbout))
                {
                    v.SetImageSource(modeIcon);
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Used only as the layout exception filter: it logs and returns false, so the exception is not
    /// caught.
    /// </summary>
    bool logLayoutError(Exception e)
    {
        Logger.error(Logger.GetLogPrefix(), "error during layouting..", e);
        return false;
    }
}
