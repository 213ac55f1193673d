/// <summary>
/// Carries the ConnectionMode reported with a state change.
/// </summary>
internal class StateChangedEventArgs
{
    internal ConnectionMode State;

    internal StateChangedEventArgs(ConnectionMode state)
    {
        State = state;
    }
}
