/*
 * Contract for a cache manager that takes domain contexts and entity chunks, starts caching, and
 * reads back a context's cache file.
 */
namespace Talnelio.Common.ActiveDirectory
{
    public interface IADCacheManager
    {
        void AddDomainToCacheList(IADContext context);
        void StartCaching();
        void AddChunkToCacheQueue(IADChunk chunk);
        void ReadCacheFile(IADContext adContext);
    }
}
