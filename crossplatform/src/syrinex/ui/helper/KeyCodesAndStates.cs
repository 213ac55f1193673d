/*
 * Enums for UI helpers: key codes numbered from 1, an application status level and per-item sync
 * states.
 */
namespace syrinex.ui.helper
{
public enum SyrinexKeyCode
{
    CMD_DOWN = 1,
    CMD_UP,
    LEFT,
    RIGHT,
    DOWN,
    UP,
    ENTER,
    BACKSPACE,
    ESC,
    TAB,
    CTRL_R,
}

public enum AppStatus
{
    NORMAL,
    WARNING,
    ERROR,
}

public enum SyncStateEnum
{
    InSync,
    Missing,
    SyncNeeded,
    NeedUpload,
    NeedUploadNew,
    Deleted,
    DeletionPending
};

}
