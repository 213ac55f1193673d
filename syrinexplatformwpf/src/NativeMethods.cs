/*
 * Declares the native entry points and Win32 constants used by this platform layer, in one static
 * class. It covers handlers exported by NativeHelper.dll, a user32 message loop, message posting
 * and registration for messages between processes, system menu editing, and a few shell, gdi32 and
 * class-long calls. The structs are passed by ref or out, so their layouts must match the native
 * ones. The constants are mutable static fields rather than const. Only WM_CUSTOM_IPC keeps state,
 * a message id registered on first read and then cached.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace syrinex.platform.wpf
{
    internal static class NativeMethods
    {
        //memthods from NativeHelper.dll
        [DllImport("NativeHelper.dll")]
        public static extern void InstallHandler();

        /// <summary>
        /// The five uint values are passed to the native side unchanged; nothing here checks them.
        /// </summary>
        [DllImport("NativeHelper.dll")]
        public static extern void InstallHandlerNew(uint status1, uint status2, uint status3, uint status4, uint status5);

        [DllImport("NativeHelper.dll")]
        public static extern void TestHandler();

        //system methods
        [DllImport("user32.dll")]
        internal static extern int GetSystemMetrics(int whichMetric);

        /// <summary>
        /// Index for GetSystemMetrics, which returns nonzero while the session is shutting down.
        /// </summary>
        internal static int SM_SHUTTINGDOWN = 0x2000;

        /// <summary>
        /// Field order and types follow the Win32 MSG layout; reordering them breaks GetMessage
        /// marshalling.
        /// </summary>
        internal struct MSG
        {
            internal IntPtr hwnd;
            internal uint message;
            internal IntPtr wParam;
            internal IntPtr lParam;
            internal uint time;
            internal int ptX;
            internal int ptY;
        }

        /// <summary>
        /// Blocks until a message arrives for the calling thread. A zero hWnd also takes thread
        /// messages, such as those sent by PostThreadMessage. It returns false on WM_QUIT.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern bool GetMessage(out MSG lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax);

        /// <summary>
        /// For each message from GetMessage, TranslateMessage runs first to turn key messages into
        /// character messages, and then DispatchMessage sends it to the window procedure.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern bool TranslateMessage([In] ref MSG lpMsg);

        [DllImport("user32.dll")]
        internal static extern bool DispatchMessage([In] ref MSG lpMsg);

        /// <summary>
        /// Returns without waiting for the message to be handled; with HWND_BROADCAST it goes to
        /// every top-level window.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern bool PostMessage(IntPtr hwnd, uint msg, IntPtr wparam, IntPtr lparam);

        internal static IntPtr HWND_BROADCAST = 0xffff;

        internal static uint WM_CLOSE = 0x0010;

        internal static uint WM_SYSCOMMAND = 0x0112;

        /// <summary>
        /// Null until WM_CUSTOM_IPC is first read. There is no lock, so two threads reading at once
        /// may both register, and both get the same id.
        /// </summary>
        static uint? msgIpc = null;
        /// <summary>
        /// Registered on first read and cached; every process that registers the same name gets the
        /// same message id for the session.
        /// </summary>
        internal static uint WM_CUSTOM_IPC
        {
            get
            {
                if (msgIpc == null)
                {
                    msgIpc = RegisterWindowMessage("TotalSyncMsg2");
                }
                // A failed registration returns zero, and that zero is then cached and returned.
                return (uint)msgIpc;
            }
        }

        /// <summary>
        /// SetLastError is set so failures can be read with Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        internal static extern int PostThreadMessage(uint threadId, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern uint RegisterWindowMessage([MarshalAs(UnmanagedType.LPStr)]string str);

        /// <summary>
        /// Sets whether the UIPI filter for one window lets the given message through from
        /// lower-integrity processes.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        internal static extern bool ChangeWindowMessageFilterEx(IntPtr hWnd, uint msg, uint action, IntPtr changeInfo);


        //menu methods
        public struct MENUITEMINFO
        {
            /// <summary>
            /// cbSize must hold the struct size before GetMenuItemInfo, and fMask selects which
            /// fields the call fills.
            /// </summary>
            public uint cbSize;
            public uint fMask;
            public uint fType;
            public uint fState;
            public uint wID;
            public IntPtr hSubMenu;
            public IntPtr hbmpChecked;
            public IntPtr hbmpUnchecked;
            public IntPtr dwItemData;
            public IntPtr dwTypeData;
            public uint cch;
            public IntPtr hbmpItem;
        }

        /// <summary>
        /// These values arrive in the wParam of WM_SYSCOMMAND, where the system uses the low four
        /// bits.
        /// </summary>
        internal static uint SC_SIZE = 0xF000;

        internal static uint SC_MINIMIZE = 0xF020;

        internal static uint SC_CLOSE = 0xF060;

        internal static uint SC_RESTORE = 0xF120;

        /// <summary>
        /// An app-defined command id for the system menu; it is not a Win32 SC_ value.
        /// </summary>
        internal static uint SC_TAKE_SCREENSHOT = 0x1111;


        /// <summary>
        /// bRevert false returns the window's own copy of the menu for editing, and true resets it
        /// to the default.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern int GetMenuItemCount(IntPtr hMenu);

        /// <summary>
        /// With fByPosition true, uItem is a zero-based position below GetMenuItemCount; otherwise
        /// it is a command id.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        internal static extern bool GetMenuItemInfo(IntPtr hMenu, uint uItem, bool fByPosition, ref MENUITEMINFO menuItemInfo);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern bool AppendMenu(IntPtr hMenu, uint uFlags, IntPtr uIDNewItem, string lpNewItem);

        [DllImport("user32.dll")]
        internal static extern bool RemoveMenu(IntPtr hMenu, uint uPosition, uint uFlags);


        // other
        [DllImport("Kernel32.dll")]
        internal static extern uint GetCurrentThreadId();

        /// <summary>
        /// Sets the taskbar identity of the process; it only takes effect if it runs before any
        /// window is shown.
        /// </summary>
        [DllImport("shell32.dll", SetLastError = true)]
        internal static extern void SetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)] string AppID);

        /// <summary>
        /// Stock objects are shared by the system and are not deleted by the caller.
        /// </summary>
        [DllImport("gdi32.dll")]
        internal static extern IntPtr GetStockObject(int which);


        /// <summary>
        /// SetClassLong is the 32-bit entry point; 64-bit processes must call SetClassLongPtr64.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetClassLong")]
        internal static extern UInt32 SetClassLongPtr32(IntPtr hWnd, int nIndex, UInt32 dwNewLong);

        [DllImport("user32.dll", EntryPoint = "SetClassLongPtr")]
        internal static extern IntPtr SetClassLongPtr64(IntPtr hWnd, int nIndex, IntPtr dwNewLong);
    }
}
