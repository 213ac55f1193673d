/// <summary>
/// The names inside an installed theme's folder (LocalAppDataFolder/Themes/NAME): its icon, and the folder of its images,
/// as the theme import in the settings page writes them.
/// </summary>
internal static class FileSystemUtils
{
    internal const string SWITCHING_FAVICON_NAME = "theme.png";
    internal const string IMAGES_DIR_NAME = "images";
}
