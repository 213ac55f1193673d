namespace syrinex.ui.helper
{
    /// <summary>
    /// Makes a view built in code findable by UI automation: its AutomationId becomes its ClassId, as XAML-built views
    /// are found by theirs.
    /// </summary>
    internal static class AutomationRegistry
    {
        internal static void Track(Xamarin.Forms.Element element)
        {
            if (element.AutomationId == null)
            {
                element.AutomationId = element.ClassId;
            }
        }
    }
}
