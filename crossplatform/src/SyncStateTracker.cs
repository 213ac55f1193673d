/*
 * Holds a ConnectionMode behind a lock and raises StateChanged only when the value actually
 * changes. The event is raised outside the lock. The tracker starts Offline, and IsCompleted is
 * true only while the state is Online.
 */
using System;

internal class SyncStateTracker
{
    private object syncRoot;
    private ConnectionMode state;

    internal event EventHandler<StateChangedEventArgs> StateChanged;

    internal SyncStateTracker()
    {
        syncRoot = new object();
        state = ConnectionMode.Offline;
    }

    internal void SetState(ConnectionMode newState)
    {
        bool changed = false;
        lock (syncRoot)
        {
            // Setting the same state again updates nothing visible and raises no event.
            if (state != newState)
            {
                changed = true;
            }
            state = newState;
        }
        if (changed)
        {
            StateChangedEventArgs args = new StateChangedEventArgs(newState);
            // Raised after the lock is released, so handlers run without holding syncRoot.
            StateChanged?.Invoke(this, args);
        }
    }

    internal bool IsCompleted
    {
        get
        {
            lock (syncRoot)
            {
                return state == ConnectionMode.Online;
            }
        }
    }
}
