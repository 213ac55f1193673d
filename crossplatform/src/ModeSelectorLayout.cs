/*
 * Lays out three pairs of views in a row and turns taps on them into a connection state. Each pair
 * is an image with a transparent tappable frame over it. A tap calls ApplyState, which swaps the
 * three image sources for that state and records it, then raises SelectionChanged. Layout spreads
 * the pairs evenly across the width and depends on Children holding image and frame alternately,
 * in the order the constructor adds them.
 */
using System;
using syrinex.ui.helper;
using syrinex.logger;
using syrinex.platform;
using System.Runtime.CompilerServices;

internal class ModeSelectorLayout : Xamarin.Forms.Layout<Xamarin.Forms.View>
{
    private Xamarin.Forms.Image _normalButton;
    private Xamarin.Forms.Image _hoverButton;
    private Xamarin.Forms.Image _activeButton;

    /// <summary>
    /// Transparent frames that take the taps; each covers its whole slot, border included, so the
    /// tap area is larger than its image.
    /// </summary>
    private Xamarin.Forms.Frame _normalFrame;
    private Xamarin.Forms.Frame _hoverFrame;
    private Xamarin.Forms.Frame _activeFrame;

    private bool IsMobile;
    private double _buttonSize;
    private double _buttonBorder;

    /// <summary>
    /// Null until the first ApplyState call, so that first call always sets the images.
    /// </summary>
    private ConnectionState? ButtonStateShown;

    public event EventHandler<EventArgs> SelectionChanged;

    public ModeSelectorLayout()
    {
        PlatformKind kind = PlatformSupport.CurrentPlatformKind;
        // iOS and Android get 20-unit images and other platforms 30; the border is 10 on both.
        IsMobile = kind == PlatformKind.IOS || kind == PlatformKind.ANDROID;
        if (IsMobile)
        {
            _buttonSize = 20;
            _buttonBorder = 10;
        }
        else
        {
            _buttonSize = 30;
            _buttonBorder = 10;
        }

        _normalButton = new Xamarin.Forms.Image();
        _hoverButton = new Xamarin.Forms.Image();
        _activeButton = new Xamarin.Forms.Image();

        _normalFrame = MakeFrame(OnClickNormalFrame);
        _hoverFrame = MakeFrame(OnClickHoverFrame);
        _activeFrame = MakeFrame(OnClickActiveFrame);

        // Order matters: LayoutEverything treats even indices as images and the next odd index as
        // that image's frame.
        this.Children.Add(_normalButton);
        this.Children.Add(_normalFrame);
        this.Children.Add(_hoverButton);
        this.Children.Add(_hoverFrame);
        this.Children.Add(_activeButton);
        this.Children.Add(_activeFrame);
    }

    /// <summary>
    /// Each frame gets a single-tap recognizer calling the given handler; the transparent
    /// background keeps the image under it visible.
    /// </summary>
    private Xamarin.Forms.Frame MakeFrame(EventHandler handler)
    {
        Xamarin.Forms.Frame frame = new Xamarin.Forms.Frame();
        frame.BackgroundColor = Xamarin.Forms.Color.Transparent;
        Xamarin.Forms.TapGestureRecognizer recognizer = new Xamarin.Forms.TapGestureRecognizer();
        recognizer.NumberOfTapsRequired = 1;
        recognizer.Tapped += handler;
        frame.GestureRecognizers.Add(recognizer);
        return frame;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void ApplyState(ConnectionState b)
    {
        // Nullable comparison, so only a repeat of the state already shown returns early.
        if(b == ButtonStateShown)
        {
            return;
        }
        switch (b)
        {
            case ConnectionState.Disconnected:
                _normalButton.Source = ImageProviderExtension.MakeImageSource("ButtonContainer_Normal");
                _hoverButton.Source = ImageProviderExtension.MakeImageSource("ButtonContainer_Hover");
                _activeButton.Source = ImageProviderExtension.MakeImageSource("ButtonContainer_Active");
                break;
            case ConnectionState.Connected:
                _normalButton.Source = ImageProviderExtension.MakeImageSource("ButtonContainer_Normal_Hover");
                _hoverButton.Source = ImageProviderExtension.MakeImageSource("ButtonContainer_Hover_Hover");
                _activeButton.Source = ImageProviderExtension.MakeImageSource("ButtonContainer_Active_Hover");
                break;
            // Connecting mixes the sets: the normal and active images use the connected sources
            // while the middle one keeps its disconnected source.
            case ConnectionState.Connecting:
                _normalButton.Source = ImageProviderExtension.MakeImageSource("ButtonContainer_Normal_Hover");
                _hoverButton.Source = ImageProviderExtension.MakeImageSource("ButtonContainer_Hover");
                _activeButton.Source = ImageProviderExtension.MakeImageSource("ButtonContainer_Active_Hover");
                break;
        }
        ButtonStateShown = b;
    }

    internal ConnectionState? GetState()
    {
        return ButtonStateShown;
    }

    /// <summary>
    /// The filter logs and returns false, so the catch block never runs and the exception keeps
    /// propagating.
    /// </summary>
    protected override void LayoutChildren(double x, double y, double width, double height)
    {
        try
        {
            LayoutEverything(x, y, width, height);

        }catch(Exception e) when (LogLayoutFailure(e)){
        }
    }

    private void LayoutEverything(double x, double y, double width, double height)
    {
        int numButtons = this.Children.Count / 2;
        // Example on desktop with width 300: each slot is 30 + 2*10 = 50, leaving 300 - 3*50 =
        // 150, so spacing is 150 / 6 = 25 on each side of a slot. When nothing is left, slots pack
        // from the left with no gap.
        double distBetweenButtons = (width - numButtons * (2 * _buttonBorder + _buttonSize));
        double spacing;
        if (distBetweenButtons > 0)
        {
            spacing = distBetweenButtons / (numButtons * 2);
        }
        else
        {
            spacing = 0;
        }
        double totalsize = _buttonSize + 2 * _buttonBorder;

        // buttonsize is the whole slot and goes to the frame; framesize is inset by the border and
        // goes to the image. In the example they start at x 25 and 35 and step by 50 + 2*25 = 100.
        Xamarin.Forms.Rectangle buttonsize = new Xamarin.Forms.Rectangle(spacing, 0, totalsize, totalsize);
        Xamarin.Forms.Rectangle framesize = new Xamarin.Forms.Rectangle((spacing + _buttonBorder), _buttonBorder, _buttonSize, _buttonSize);

        double xspace = _buttonSize + 2 * _buttonBorder + 2 * spacing;
        for (int i = 0; i < numButtons; i++)
        {
            Xamarin.Forms.View button = this.Children[i * 2];
            Xamarin.Forms.View frame = this.Children[i * 2 + 1];

            button.Layout(framesize);
            frame.Layout(buttonsize);

            button.WidthRequest = _buttonSize;
            button.HeightRequest = _buttonSize;

            framesize.X += xspace;
            buttonsize.X += xspace;
        }
    }

    /// <summary>
    /// Child measurements are discarded; SizeRequest takes the request first and the minimum
    /// second, so this asks for 10000 by 10000 with a 50 by 50 minimum.
    /// </summary>
    protected override Xamarin.Forms.SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
    {
        foreach(Xamarin.Forms.View child in Children)
        {
            child.Measure(widthConstraint, heightConstraint);
        }
        Xamarin.Forms.Size minimum = new Xamarin.Forms.Size(10000, 10000);
        Xamarin.Forms.Size maximum = new Xamarin.Forms.Size(50, 50);

        return new Xamarin.Forms.SizeRequest(minimum, maximum);
    }

    /// <summary>
    /// Each tap raises SelectionChanged even when ApplyState returned early for an unchanged state.
    /// </summary>
    private void OnClickNormalFrame(object sender, EventArgs e)
    {
        ApplyState(ConnectionState.Disconnected);
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }
    private void OnClickHoverFrame(object sender, EventArgs e)
    {
        ApplyState(ConnectionState.Connecting);
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }
    private void OnClickActiveFrame(object sender, EventArgs e)
    {
        ApplyState(ConnectionState.Connected);
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool LogLayoutFailure(Exception e)
    {
        Logger.error(Logger.GetLogPrefix(), "ButtonAware.LayoutAware_onLayoutFails", e);
        return false;
    }
}
