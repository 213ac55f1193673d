using syrinex.ui.helper;

/// <summary>
/// A file tab (preview, share) told which file row of which repository is selected.
/// </summary>
internal interface IItemSelectionListener
{
    void NotifyItemSelected(long repoId, FileExplorerObject currentItem);
}
