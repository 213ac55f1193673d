/// <summary>
/// Holds a text label and a selection flag, both set once by the constructor through private
/// setters and read-only afterwards.
/// </summary>
internal class LabeledFlag
{
    private string _imageName;
    private bool _isImage;
    internal string Label {
        get {
            return _imageName;
        }
        private set { _imageName = value; }
    }
    internal bool IsSelected {
        get {
            return _isImage;
        }
        private set { _isImage = value; }
    }

    internal LabeledFlag(string s, bool i)
    {
        Label = s;
        IsSelected = i;
    }
}
