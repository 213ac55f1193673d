/*
 * A Frame that carries a ChangeKind value in MessageType for callers.
 */
using Xamarin.Forms;

internal class MessageFrame : Frame
{
    public ChangeKind MessageType { get; set; }
}
