namespace Talnelio.Common.ActiveDirectory
{
    /// <summary>
    /// File names and status messages of the directory cache; {0} is the domain name.
    /// </summary>
    internal static class Resources
    {
        internal const string AdGeneralPrefixCache = "ADR_";
        internal const string AdProgressCacheExtension = ".lock";
        internal const string CacheExpiryPopupMessageFail = "The expired cache file of domain {0} could not be deleted; it is used as it is.";
        internal const string CacheInitFailed = "Unable to cache chunks for domain = {0}";
        internal const string WriteInProgressFailed = "Moving of cache file failed for domain {0}";
        internal const string CacheFileDoesNotExist = "The cache file of domain {0} does not exist; the domain is read from the directory.";
        internal const string ReadingFromCache = "Reading domain {0} from the local cache file.";
        internal const string CacheReadFailed = "Reading of local cache file for domain {0} failed.";
        internal const string CacheDeleteFailed = "The cache file of domain {0} could not be deleted.";
    }
}
