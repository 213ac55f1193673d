/*
 * Carries one key code for a key event, with a Handled flag that starts false.
 */
using syrinex.ui.helper;
using System;

class SyrinexKeyEventArgs : EventArgs
{
    private SyrinexKeyCode keyCode;
    private bool handled;

    internal SyrinexKeyEventArgs(SyrinexKeyCode keyCode)
    {
        this.KeyCode = keyCode;
        this.Handled = false;
    }

    internal SyrinexKeyCode KeyCode
    {
        get { return keyCode; }
        private set { keyCode = value; }
    }

    /// <summary>
    /// Any handler can set this, while KeyCode stays fixed after construction.
    /// </summary>
    internal Boolean Handled
    {
        get { return handled; }
        set { this.handled = value; }
    }
}
