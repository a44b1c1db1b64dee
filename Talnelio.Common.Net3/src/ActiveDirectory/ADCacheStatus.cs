/*
 * Names the three states of a domain's cache: cached, caching in progress, or not cached.
 */
namespace Talnelio.Common.ActiveDirectory
{
    public enum ADCacheStatus
    {
        Cached = 0,
        CachingInProgress = 1,
        NotCached = 2,
    }
}
