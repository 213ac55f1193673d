/// <summary>
/// Vertical stack with a bold title above a horizontal row that holds a 20-unit icon and a detail
/// label. The constructor builds, themes and attaches the children once. SetItem then fills all
/// three, and SetDetail later updates only the detail text.
/// </summary>
internal class StatusItemView : Xamarin.Forms.StackLayout {
    private Xamarin.Forms.Label _titleLabel;
    private Xamarin.Forms.StackLayout _detailRow;
    private Xamarin.Forms.Image _iconImage;
    private Xamarin.Forms.Label _detailLabel;
    public StatusItemView() {
        _titleLabel = new Xamarin.Forms.Label {
            FontAttributes = Xamarin.Forms.FontAttributes.Bold, 
            FontSize = 12d, 
            Margin = 5d, 
            TextColor = Xamarin.Forms.Color.Black, 
            ClassId = Module.ac<string>(727490740), 
        };
        // The theme is applied after the initializer, so anything the theme sets comes after the
        // defaults above.
        ThemeManager.Instance.ApplyToElement(_titleLabel);
        _detailRow = new Xamarin.Forms.StackLayout {
            Orientation = Xamarin.Forms.StackOrientation.Horizontal, 
        };
        // MinimumWidthRequest matches WidthRequest, so the icon keeps its 20-unit width when the
        // row runs short of space.
        _iconImage = new Xamarin.Forms.Image {
            MinimumWidthRequest = 20d, 
            WidthRequest = 20d, 
        };
        _detailLabel = new Xamarin.Forms.Label {
            FontSize = 12d, 
            TextColor = Xamarin.Forms.Color.Black, 
            ClassId = Module.ad<string>(-1478386348), 
            Margin = new Xamarin.Forms.Thickness(){Left = 15d, Right = 5d, Top = 5d, Bottom = 5d}, 
        };
        ThemeManager.Instance.ApplyToElement(_detailLabel);
        ThemeManager.Instance.ApplyToElement(_iconImage);
        _detailRow.Children.Add(_iconImage);
        _detailRow.Children.Add(_detailLabel);
        Children.Add(_titleLabel);
        Children.Add(_detailRow);
    }
    /// <summary>
    /// imageName becomes an image source through ImageProviderExtension.MakeImageSource; title and
    /// detail are set as given.
    /// </summary>
    public void SetItem(string title, string imageName, string detail) {
        (_titleLabel).Text = title;
        (_iconImage).Source = syrinex.ui.helper.ImageProviderExtension.MakeImageSource(imageName);
        (_detailLabel).Text = detail;
    }
    /// <summary>
    /// The title and icon keep whatever the last SetItem call gave them.
    /// </summary>
    public void SetDetail(string detail) {
        (_detailLabel).Text = detail;
    }
}
