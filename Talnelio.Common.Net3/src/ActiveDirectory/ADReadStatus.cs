/*
 * Tracks whether reading a domain has not started, is ongoing, or has completed.
 */
namespace Talnelio.Common.ActiveDirectory
{
    public enum ADReadStatus
    {
        NotStarted = 0,
        Ongoing = 1,
        Completed = 2,
    }
}
