/// <summary>
/// How a finished sign-in goes on (SessionSetup.ConfigureSession): the callers pick one per sign-in path.
/// </summary>
internal enum ViewMode
{
    Icons,
    Tiles,
    Details,
    Thumbnails,
}
