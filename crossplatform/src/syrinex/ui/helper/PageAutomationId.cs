namespace syrinex.ui.helper
{
    /// <summary>
    /// The ClassIds UI automation finds the licence texts by. Values not in the tree: each is its placeholder key (its own
    /// name), as the hidden-string stand-in gives keys.
    /// </summary>
    internal static class PageAutomationId
    {
        internal const string ID_LICENSE_TEXT = nameof(ID_LICENSE_TEXT);
    }
}
