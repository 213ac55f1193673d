/*
 * Splits the given text into lines and splits each line into plain and highlighted parts, keeping
 * them in _Textss.
 */
using System.Collections.Generic;
using Xamarin.Forms;

internal class HighlightedTextLayout : AbsoluteLayout
{
    List<List<(string txt, bool url)>> _Textss;
    public HighlightedTextLayout(string text)
    {
        // Both carriage returns and newlines split the text, and empty entries are dropped, so
        // "a\r\n\r\nb" gives two lines.
        var lines = text.Split(new[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
        _Textss = new List<List<(string txt, bool url)>>();
        foreach(var line in lines)
        {
            _Textss.Add(HighlightSplitter.SplitHighlights(line));
        }
    }

    protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
    {
        var minimum = new Size(10000, 10000);
        var request = new Size(50, 50);
        return new SizeRequest(request, minimum);
    }

    protected override void LayoutChildren(double x, double y, double width, double height)
    {
        // Any exception thrown during layout is swallowed here.
        try
        {
            _LayoutChildren(x, y, width, height);
        }
        catch (System.Exception)
        {
        }
    }

    private void _LayoutChildren(double x, double y, double width, double height)
    {
    }
}
