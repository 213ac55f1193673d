/// <summary>
/// The account service's error codes: the number in the error-code header (ServiceConstants.ProfilesFolderName) or
/// in a body's errorCode is cast to this enum.
/// </summary>
internal enum MenuCommand
{
    Open = 1,
    Close = 2,
    Copy = 3,
    Cut = 4,
    Delete = 5,
    Download = 6,
    Help = 7,
    NewFile = 8,
    NewFolder = 9,
    Paste = 10,
    Pause = 11,
    Properties = 12,
    Redo = 13,
    Refresh = 14,
    Rename = 15,
    Resume = 16,
    SelectAll = 17,
    Settings = 18,
}
