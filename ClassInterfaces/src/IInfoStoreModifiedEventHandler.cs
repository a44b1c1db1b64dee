/*
 * Defines a void handler signature taking the sender and InfoStoreModifiedEventArgs.
 */
namespace ClassInterfaces
{
    public delegate void InfoStoreModifiedEventHandler(object sender, InfoStoreModifiedEventArgs e);
}
