/// <summary>
/// Keeps one string that Text returns and replaces as given, null included.
/// </summary>
class TextValueHolder
{
    private string text;
    public string Text
    {
        get
        {
            return text;
        }
        set
        {
            text = value;
        }
    }
}
