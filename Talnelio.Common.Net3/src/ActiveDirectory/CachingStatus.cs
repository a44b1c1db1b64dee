/*
 * Two-state flag: either all caching has completed or caching is still ongoing.
 */
namespace Talnelio.Common.ActiveDirectory
{
    public enum CachingStatus
    {
        AllCompleted = 0,
        Ongoing = 1,
    }
}
