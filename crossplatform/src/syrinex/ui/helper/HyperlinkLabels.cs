/*
 * Provides tappable hyperlink elements for Xamarin.Forms text. HyperlinkSpan is an underlined span
 * inside formatted text that opens its Url through the Essentials launcher when tapped.
 * HyperlinkLabel is a horizontal stack of two labels that never wrap: an underlined main text and
 * a plain additional text. Tapping any part of it opens its Url with Device.OpenUri. Its CLR
 * property setters store the bindable value and also copy it straight onto the inner labels, which
 * is where the visible text and styling come from.
 */
using System;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace syrinex.ui.helper
{
    public class HyperlinkSpan : Span
    {
        public static readonly BindableProperty UrlProperty = BindableProperty.Create("Url", typeof(string), typeof(HyperlinkSpan), null);

        public string Url
        {
            get { return (string)GetValue(UrlProperty); }
            set { SetValue(UrlProperty, value); }
        }
        public HyperlinkSpan()
        {
            // Url is read when the span is tapped, not at construction, so it may be set
            // afterwards; by tap time it must hold an absolute URI, or new Uri throws.
            GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(async () => await Launcher.OpenAsync(new Uri(this.Url))) });
            this.TextDecorations = TextDecorations.Underline;
            this.Effects.Add(new PlainRoutingEffect());
        }
    }


    public class HyperlinkLabel : StackLayout
    {
        public string Url
        {
            get { return (string)GetValue(UrlProperty); }
            set {
                SetValue(UrlProperty, value);
                // Setting Url also shows it as the visible main text while no MainString is set.
                if (MainString == null)
                    _mainLabel.Text = value;
            }
        }
        public string MainString
        {
            get { return (string)GetValue(MainStringProperty); }
            set {

                // MainString takes precedence over Url: once it is set, later Url changes leave
                // the main text alone, and setting it back to null lets the next Url assignment
                // show again.
                SetValue(MainStringProperty, value);
                _mainLabel.Text = value;
            }
        }
        public string AdditionalString
        {
            get { return (string)GetValue(AdditionalStringProperty); }
            set {
                SetValue(AdditionalStringProperty, value);
                _additionalLabel.Text = value;
            }
        }
        public Color MainTextColor
        {
            get { return (Color)GetValue(MainTextColorProperty); }
            set { 
                SetValue(MainTextColorProperty, value);
                _mainLabel.TextColor = value;
            }
        }
        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set 
            { 
                // A single FontSize value is applied to both inner labels; the bindable default is
                // 14.
                SetValue(FontSizeProperty, value);
                _mainLabel.FontSize = value;
                _additionalLabel.FontSize = value;
            }
        }
        public Color AdditionalTextColor
        {
            get { return (Color)GetValue(AdditionalTextColorProperty); }
            set { 
                SetValue(AdditionalTextColorProperty, value);
                _additionalLabel.TextColor = value;
            }
        }

        public static readonly BindableProperty UrlProperty = BindableProperty.Create("Url", typeof(string), typeof(HyperlinkLabel), null);
        public static readonly BindableProperty MainStringProperty = BindableProperty.Create("MainString", typeof(string), typeof(HyperlinkLabel), null);
        public static readonly BindableProperty AdditionalStringProperty = BindableProperty.Create("AdditionalString", typeof(string), typeof(HyperlinkLabel), null);
        /// <summary>
        /// The Black defaults exist only on the bindable properties; the inner labels keep their
        /// own default colours until these setters run.
        /// </summary>
        public static readonly BindableProperty MainTextColorProperty = BindableProperty.Create("MainTextColor", typeof(Color), typeof(HyperlinkLabel), Color.Black);
        public static readonly BindableProperty AdditionalTextColorProperty = BindableProperty.Create("AdditionalTextColor", typeof(Color), typeof(HyperlinkLabel), Color.Black);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(HyperlinkLabel), (double)14);

        /// <summary>
        /// Field initializers create the inner labels before the constructor body runs, so the
        /// property setters can write to them at any time.
        /// </summary>
        Label _mainLabel= new Label();
        Label _additionalLabel = new Label();

        public HyperlinkLabel()
        {
            this.Spacing = 0;
            this.Margin = 0;
            this.Padding = 0;
            this.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    // Url is parsed again on every tap; a null or relative Url makes new Uri throw
                    // inside the command.
                    Device.OpenUri(new Uri(Url));
                })
            });
            this.Orientation = StackOrientation.Horizontal;
            this.Effects.Add(new PlainRoutingEffect());
            _mainLabel.TextDecorations = TextDecorations.Underline;
            // NoWrap keeps each label on a single line, so long text is cut off instead of growing
            // the row.
            _mainLabel.LineBreakMode = LineBreakMode.NoWrap;
            _mainLabel.Margin = 0;
            _additionalLabel.LineBreakMode = LineBreakMode.NoWrap;
            _additionalLabel.Margin = 0;
            // The order children are added sets the layout: the main text sits on the left and the
            // additional text follows directly after it, with no gap because Spacing is 0.
            this.Children.Add(_mainLabel);
            this.Children.Add(_additionalLabel);
        }
    }

}
