using System.Collections.Generic;
using syrinex.ui.helper;

/// <summary>
/// One folder's rows as FolderLoader.BuildFolderListing builds them: its files (Content) and its folders
/// (ParentContent); Success is false when the folder is absent.
/// </summary>
internal class FolderListing
{
    public List<FileExplorerObject> Content;
    public List<FileExplorerObject> ParentContent;
    public bool Success;
}
