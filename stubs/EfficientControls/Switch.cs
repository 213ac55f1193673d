// Stand-in for the EfficientControls library (its Switch toggle), which is not served: a working toggle built on
// Xamarin.Forms, with only the members the program uses. A tap asks SwitchingEvent (a handler may cancel), then flips
// Switched; every change of Switched, by a tap or by code, raises SwitchedEvent.
using System;
using Xamarin.Forms;

namespace EfficientControls
{
    public class SwitchingEventArgs : EventArgs
    {
        public SwitchingEventArgs(bool newValue) { NewValue = newValue; }
        public bool NewValue { get; }
        public bool Cancel { get; set; }
    }

    public class Switch : ContentView
    {
        public delegate void SwitchedEventHandler(object sender, EventArgs e);

        public static readonly BindableProperty SwitchedProperty = Create(nameof(Switched), false);
        public static readonly BindableProperty TextProperty = Create(nameof(Text), (string)null);
        public static readonly BindableProperty TextColorProperty = Create(nameof(TextColor), Color.Default);
        public static readonly BindableProperty BorderColorProperty = Create(nameof(BorderColor), Color.Default);
        public static readonly BindableProperty BackgroundSwitchOnProperty = Create(nameof(BackgroundSwitchOn), Color.Default);
        public static readonly BindableProperty BackgroundSwitchOffProperty = Create(nameof(BackgroundSwitchOff), Color.Default);
        public static readonly BindableProperty SwitchBackWidthProperty = Create(nameof(SwitchBackWidth), 50d);
        public static readonly BindableProperty SwitchFrontWidthProperty = Create(nameof(SwitchFrontWidth), 15d);

        private readonly Frame _back = new Frame { Padding = 2, HasShadow = false };
        private readonly BoxView _front = new BoxView();
        private readonly Label _label = new Label { VerticalOptions = LayoutOptions.Center };

        public Switch()
        {
            _back.Content = _front;
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { _back, _label } };
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => Toggle();
            GestureRecognizers.Add(tap);
            Update();
        }

        public Switch(bool switched) : this() { Switched = switched; }

        public event SwitchedEventHandler SwitchedEvent;
        public event EventHandler<SwitchingEventArgs> SwitchingEvent;

        /// <summary>Whatever the caller keeps with the switch.</summary>
        public object UserState { get; set; }

        public bool Switched { get => (bool)GetValue(SwitchedProperty); set => SetValue(SwitchedProperty, value); }
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public Color BackgroundSwitchOn { get => (Color)GetValue(BackgroundSwitchOnProperty); set => SetValue(BackgroundSwitchOnProperty, value); }
        public Color BackgroundSwitchOff { get => (Color)GetValue(BackgroundSwitchOffProperty); set => SetValue(BackgroundSwitchOffProperty, value); }
        public double SwitchBackWidth { get => (double)GetValue(SwitchBackWidthProperty); set => SetValue(SwitchBackWidthProperty, value); }
        public double SwitchFrontWidth { get => (double)GetValue(SwitchFrontWidthProperty); set => SetValue(SwitchFrontWidthProperty, value); }

        private static BindableProperty Create<T>(string name, T defaultValue) =>
            BindableProperty.Create(name, typeof(T), typeof(Switch), defaultValue, propertyChanged: (b, o, n) => ((Switch)b).Changed(name));

        private void Toggle()
        {
            var args = new SwitchingEventArgs(!Switched);
            SwitchingEvent?.Invoke(this, args);
            if (!args.Cancel)
                Switched = args.NewValue;
        }

        private void Changed(string property)
        {
            Update();
            if (property == nameof(Switched))
                SwitchedEvent?.Invoke(this, EventArgs.Empty);
        }

        private void Update()
        {
            _label.Text = Text;
            _label.TextColor = TextColor;
            _label.IsVisible = !string.IsNullOrEmpty(Text);
            _back.BorderColor = BorderColor;
            _back.BackgroundColor = Switched ? BackgroundSwitchOn : BackgroundSwitchOff;
            _back.WidthRequest = SwitchBackWidth;
            _front.WidthRequest = SwitchFrontWidth;
            _front.Color = BorderColor;
            _front.HorizontalOptions = Switched ? LayoutOptions.End : LayoutOptions.Start;
        }
    }
}
