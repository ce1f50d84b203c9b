/*
 * Event handler signature that takes a sender and a LockContentedEventArgs.
 */
namespace ProtoBuf.Meta
{
    public delegate void LockContentedEventHandler(object sender, LockContentedEventArgs args);
}
