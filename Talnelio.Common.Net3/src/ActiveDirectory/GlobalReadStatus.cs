/*
 * Overall read state of completed, pending or closed; a field of this type left unset reads as
 * Completed, the zero value.
 */
namespace Talnelio.Common.ActiveDirectory
{
    public enum GlobalReadStatus
    {
        Completed = 0,
        Pending = 1,
        Closed = 2,
    }
}
