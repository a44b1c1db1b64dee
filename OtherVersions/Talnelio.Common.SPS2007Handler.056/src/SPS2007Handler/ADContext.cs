/*
 * Holds one domain's credentials, its cache file path and its caching status, and prepares the
 * on-disk cache when no usable one exists. Construction calls SetCacheStatus, which takes a
 * per-domain mutex and classifies the existing cache file through GetCacheState. Only when the
 * result is NotCached does it call InitCache, which creates the in-progress .lock file that
 * ADCacheManager.DoCache later fills and renames. Other code, such as the cache manager, sets
 * CacheCompleted and ADReadStatus.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Talnelio.Common.SPS2007Handler
{
    public class ADContext : IADContext
    {
        private string _cacheFile;
        public string CacheFile 
        { 
            get 
            {
                return _cacheFile;
            }
            private set 
            {
                _cacheFile = value;
            }
        }

        private ADCacheStatus _cacheStatus;
        public ADCacheStatus CacheStatus 
        {
            get
            {
                return _cacheStatus;
            }
            set
            {
                _cacheStatus = value;
            }
        }

        private string _domainName;
        public string DomainName
        {
            get
            {
                return _domainName;
            }
            set
            {
                _domainName = value;
            }
        }

        private string _userName;
        public string UserName
        {
            get
            {
                return _userName;
            }
            private set
            {
                _userName = value;
            }
        }

        private string _password;
        public string Password
        {
            get
            {
                return _password;
            }
            private set
            {
                _password = value;
            }
        }

        private bool _cacheCompleted;
        public bool CacheCompleted
        {
            get 
            {
                return _cacheCompleted;
            }
            set
            {
                _cacheCompleted = value;
            }
        }

        private ADReadStatus _adReadStatus;
        public ADReadStatus ADReadStatus
        {
            get
            {
                return _adReadStatus;
            }
            set
            {
                _adReadStatus = value;
            }
        }

        private CacheContext _cacheContext;
        public CacheContext CacheContext 
        {
            get
            {
                return _cacheContext;
            }
            private set
            {
                _cacheContext = value;
            }
        }

        private readonly IADStatusMessagesHandler _adStatusMessageHandler;
        /// <summary>
        /// When set, GetCacheState deletes an existing cache file whatever its age.
        /// </summary>
        private readonly bool _removeCache;

        public ADContext(TrustedDomainInfo trustedDomainInfo, int cacheExpiryTime, IADStatusMessagesHandler adStatusMessageHandler)
        {
            DomainName = trustedDomainInfo.DomainName;
            UserName = trustedDomainInfo.UserName;
            Password = trustedDomainInfo.Password;
            _adStatusMessageHandler = adStatusMessageHandler;
            _removeCache = trustedDomainInfo.RemoveCache;
            SetCacheStatus(cacheExpiryTime);
        }

        public void SetCacheStatus(int cacheExpiryTime)
        {
            // The final cache file is ADR_ plus the domain name under the cache directory, and the
            // in-progress file is the same path with .lock appended.
            string cacheFile = Path.Combine(Utils.GetADCachePath(), DotNet.Remove("B60239CE-8900-4D90-B02A-18EEEAFC06BA", "ADR_") + DomainName);
            CacheFile = cacheFile;

            System.Threading.Mutex mutex = null;
            try
            {
                // The domain's mutex from SyncUtils serialises this check-and-create step.
                mutex = SyncUtils.GetMutexLock(DomainName);
                // After a one minute timeout the mutex is not owned, so the cache files are left
                // alone, the status is reported as caching in progress and the mutex is not released.
                if (!mutex.WaitOne(new TimeSpan(0, 1, 0), false))
                {
                    mutex = null;
                    CacheStatus = ADCacheStatus.CachingInProgress;
                    return;
                }
                // Only NotCached leads to InitCache; Cached and CachingInProgress leave the files
                // untouched.
                CacheStatus = GetCacheState(CacheFile, cacheExpiryTime);
                if (CacheStatus == ADCacheStatus.NotCached) 
                {
                    InitCache(cacheFile);
                }
            }
            finally
            {
                // Because this runs in finally, the owned mutex is also released when
                // GetCacheState or InitCache throws.
                if (mutex != null) { mutex.ReleaseMutex(); }
            }
        }

        /// <summary>
        /// Age is measured from the file's creation time and truncated to whole days. With an
        /// expiry of 7, a file created 6.9 days ago gives 6 and stays Cached, while one created 7.2
        /// days ago gives 7 and is deleted.
        /// </summary>
        private ADCacheStatus GetCacheState(string file, int daysFromLastWriteTime)
        {
            TimeSpan dateDiff;
            string cacheLockFilePath = file + DotNet.Remove("A52E1F72-3027-4CCB-B2E6-052F7C00A52A", ".lock");
            // With no cache file, a leftover .lock file is removed. If it cannot be deleted, the
            // status becomes CachingInProgress instead of NotCached.
            if (!File.Exists(CacheFile)) 
            {
                CacheStatus = ADCacheStatus.NotCached;
                if (File.Exists(cacheLockFilePath))
                {
                    try
                    {
                        File.Delete(cacheLockFilePath);
                    }
                    catch
                    {
                        CacheStatus = ADCacheStatus.CachingInProgress;
                    }
                }
                return CacheStatus;
            }

            dateDiff = DateTime.Now - File.GetCreationTime(CacheFile);
            if (!_removeCache && (int)dateDiff.TotalDays < daysFromLastWriteTime)
            {
                CacheStatus = ADCacheStatus.Cached;
                return CacheStatus;
            }

            // For an expired or forced removal, deleting the cache file and any .lock file returns
            // NotCached so SetCacheStatus rebuilds it; a failed .lock delete gives
            // CachingInProgress.
            try
            {
                File.Delete(CacheFile);
                CacheStatus = ADCacheStatus.NotCached;

                if (File.Exists(cacheLockFilePath))
                {
                    try
                    {
                        File.Delete(cacheLockFilePath);
                    }
                    catch
                    {
                        CacheStatus = ADCacheStatus.CachingInProgress;
                    }
                }
            }
            catch
            {
                // If the cache file itself cannot be deleted, a Fatal message is raised and the
                // old file is kept and reported as Cached.
                _adStatusMessageHandler.Add(ADStatusMessageType.Fatal, string.Format(DotNet.Remove("B759DE7C-D98C-4DC5-9D9C-FB8D9128A615", "Unable to delete cache file for domain {0}.  Restarting cache process."), DomainName));
                CacheStatus = ADCacheStatus.Cached;
            }

            return CacheStatus;
        }

        private void InitCache(string cacheFile)
        {
            try
            {
                CacheContext = new CacheContext();
                // CreateNew fails if a .lock file already exists, and no sharing keeps others from
                // opening it during the write. Any failure in this setup is reported as Critical
                // and is not rethrown.
                CacheContext.CacheProgressFileHandle = File.Open(cacheFile + DotNet.Remove("D0985FB8-4CD8-4DF3-8F0F-5B4B0F0271F5", ".lock"), FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None);
                // Writes the two bytes BitConverter gives for the char '[' straight to the file
                // before the StreamWriter is attached, which opens the JSON array; DoCache writes
                // the commas and the closing ']'.
                CacheContext.CacheProgressFileHandle.Write(BitConverter.GetBytes('['), 0, 2);
                CacheContext.CacheWriteEvent = SyncUtils.GetCacheWriteEventHandle(DomainName);
                // The domain's cache-write event is reset so ReadCacheFile blocks until DoCache
                // sets it after the last chunk.
                CacheContext.CacheWriteEvent.Reset();
                CacheContext.CacheWriterStream = new StreamWriter(CacheContext.CacheProgressFileHandle);
                // This JsonTextWriter wraps the same StreamWriter, and DoCache closes it before
                // the StreamWriter and the file handle.
                CacheContext.JsonTextWriter = new Newtonsoft.Json.JsonTextWriter(CacheContext.CacheWriterStream) { Formatting = Newtonsoft.Json.Formatting.None };
            }
            catch
            {
                _adStatusMessageHandler.Add(ADStatusMessageType.Critical, string.Format(DotNet.Remove("DA00C552-88AF-4E1E-A88C-B057A19C689A", "Unable to cache chunks for domain = {0}"), DomainName));
            }
        }
    }
}
