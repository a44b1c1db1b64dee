/*
 * Holds one domain's credentials, read and cache status, and cache file details; SetCacheStatus
 * receives a cache expiry time as an int.
 */
namespace Talnelio.Common.ActiveDirectory
{
    public interface IADContext
    {
        ADCacheStatus CacheStatus { get; set; }
        string DomainName { get; set; }
        string UserName { get; }
        string Password { get; }
        ADReadStatus ADReadStatus { get; set; }
        string CacheFile { get; }
        bool CacheCompleted { get; set; }
        CacheContext CacheContext { get; }
        void SetCacheStatus(int cacheExpiryTime);
    }
}
