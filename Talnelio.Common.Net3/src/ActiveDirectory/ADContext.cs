/*
 * Holds one domain's credentials, cache file path and cache state, and decides at construction
 * whether the cache can be reused, must be rebuilt or is being built elsewhere. The check runs
 * under a per-domain mutex, and an expired, removed or leftover file is deleted. When the result
 * is NotCached, the context opens a new progress file and writers that ADCacheManager later fills
 * and closes. A progress file that cannot be deleted is taken to be held by another writer, giving
 * CachingInProgress.
 */
using System;
using System.IO;
using System.Threading;
using Talnelio.Common.SPS2007Handler;

namespace Talnelio.Common.ActiveDirectory
{
    public class ADContext: IADContext
    {
        private string _cacheFile;
        private ADCacheStatus _cacheStatus;
        private string _domainName;
        private string _userName;
        private string _password;
        private bool _cacheCompleted;
        private ADReadStatus _aDReadStatus;
        private CacheContext _cacheContext;
        private readonly IADStatusMessagesHandler _adStatusMessageHandler;
        private readonly bool _removeCache;
        
        public ADContext(TrustedDomainInfo trustedDomainInfo, int cacheExpiryTime, IADStatusMessagesHandler adStatusMessageHandler)
        {
            // DomainName, the handler and _removeCache must be set before SetCacheStatus, which
            // uses all three.
            DomainName = trustedDomainInfo.DomainName;
            _adStatusMessageHandler = adStatusMessageHandler;
            UserName = trustedDomainInfo.UserName;
            _removeCache = trustedDomainInfo.RemoveCache;
            SetCacheStatus(cacheExpiryTime);
            Password = trustedDomainInfo.Password;
        }

        /// <summary>
        /// Determines the cache status of the domain given the file path of the cache file
        /// If a cache file exists and is valid, the Cache Status is set to Cached or else
        /// NotCached
        /// </summary>
        /// <param name="cacheExpiryTime"></param>
        public void SetCacheStatus(int cacheExpiryTime)
        {
            // The cache path is the cache folder plus a fixed prefix and the domain name; the
            // progress file adds an extension to this path.
            string aDCacheFile = Path.Combine(Utils.GetADCachePath(), Resources.AdGeneralPrefixCache + DomainName);
            CacheFile = aDCacheFile;
            Mutex mutex = null;
            try
            {
                mutex = SyncUtils.GetMutexLock(DomainName);
                // After a one-minute timeout the mutex is not owned, so the cache files are left
                // alone, the status is reported as caching in progress and the mutex is not released.
                if (!mutex.WaitOne(new TimeSpan(0, 1, 0), false))
                {
                    mutex = null;
                    CacheStatus = ADCacheStatus.CachingInProgress;
                    return;
                }
                //We have acquired the mutex, the other instances of this code wait here untill the mutex is released
                //^^^^^^^^
                //dont change anything up there ^^^
                CacheStatus = GetCacheStatus(CacheFile, cacheExpiryTime);
                //vvvvvvvv
                //dont change anything down there vvv
                if (CacheStatus != ADCacheStatus.NotCached)
                {
                    return;
                }
                // Runs only for NotCached, so only then does CacheContext get a progress file and
                // writers.
                InitCacheDescriptor(CacheFile);
            }
            finally
            {
                if (mutex != null)
                {
                    mutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Determines the status of the cache
        /// </summary>
        /// <param name="aDCacheFile"></param>
        /// <param name="cacheExpiryTime"></param>
        /// <returns></returns>
        private ADCacheStatus GetCacheStatus(string aDCacheFile, int cacheExpiryTime)
        {
            string progressFile = aDCacheFile + Resources.AdProgressCacheExtension;
            ADCacheStatus cacheStatus;
            // This tests CacheFile, which SetCacheStatus set to the same path as aDCacheFile just
            // before the call.
            if (File.Exists(CacheFile))
            {
                TimeSpan cacheAge = DateTime.Now - File.GetCreationTime(CacheFile);
                // Age is measured in days from the creation time: a file made 3 days ago is kept
                // with an expiry of 7, but deleted with an expiry of 2 or when RemoveCache is set.
                if (cacheAge.TotalDays < cacheExpiryTime && !_removeCache)
                {
                    cacheStatus = ADCacheStatus.Cached;
                }
                else
                {
                    try
                    {
                        File.Delete(CacheFile);
                        cacheStatus = ADCacheStatus.NotCached;
                        if (File.Exists(progressFile))
                        {
                            try
                            {
                                File.Delete(progressFile);
                            }
                            catch
                            {
                                // The old cache is gone but the progress file is still held open,
                                // which is taken as another writer building the cache.
                                cacheStatus = ADCacheStatus.CachingInProgress;
                            }
                        }
                    }
                    catch
                    {
                        _adStatusMessageHandler.Add(ADStatusMessageType.Error, string.Format(Resources.CacheExpiryPopupMessageFail, DomainName));
                        // An expired cache that cannot be deleted is still reported as Cached, so
                        // the stale file is read.
                        cacheStatus = ADCacheStatus.Cached;
                    }
                }
                return cacheStatus;
            }
            if (!File.Exists(progressFile))
            {
                cacheStatus = ADCacheStatus.NotCached;
            }
            else
            {
                try
                {
                    // With no cache file, a progress file that can be deleted is a leftover and is
                    // removed; one that cannot be deleted is still open in a writer.
                    File.Delete(progressFile);
                    cacheStatus = ADCacheStatus.NotCached;
                }
                catch
                {
                    cacheStatus = ADCacheStatus.CachingInProgress;
                }
            }
            return cacheStatus;
        }

        /// <summary>
        /// Creates the progress file, opens the input and output streams, initializes the JSON writer
        /// to write the data in the output stream
        /// </summary>
        /// <param name="domainCacheFile"></param>
        private void InitCacheDescriptor(string domainCacheFile)
        {
            try
            {
                CacheContext = new CacheContext();

                // CreateNew throws if the progress file already exists, and FileShare.None makes
                // another instance's delete attempt fail, which GetCacheStatus reports as
                // CachingInProgress.
                CacheContext.CacheProgressFileHandle = File.Open(domainCacheFile + Resources.AdProgressCacheExtension, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None);
                CacheContext.CacheProgressFileHandle.Write(BitConverter.GetBytes('['), 0, 2);
                CacheContext.CacheWriterStream = new StreamWriter(CacheContext.CacheProgressFileHandle);
                CacheContext.JsonTextWriter = new Newtonsoft.Json.JsonTextWriter(CacheContext.CacheWriterStream);
                CacheContext.JsonTextWriter.Formatting = Newtonsoft.Json.Formatting.None;
                CacheContext.CacheWriteEvent = SyncUtils.GetCacheWriteEventHandle(DomainName);
                // Resetting the event makes ReadCacheFile callers wait until ADCacheManager.Cache
                // sets it after the last chunk.
                bool eventResetState = CacheContext.CacheWriteEvent.Reset();
            }
            catch
            {
                // On failure CacheContext may be partly filled and CacheStatus stays NotCached.
                _adStatusMessageHandler.Add(ADStatusMessageType.Critical, string.Format(Resources.CacheInitFailed, DomainName));
            }
        }

        /// <summary>
        /// Path to the AD cache file
        /// </summary>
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

        /// <summary>
        /// Set by ADCacheManager.Cache after the progress file is moved, and read by its
        /// CachePending to decide when the worker stops.
        /// </summary>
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

        public ADReadStatus ADReadStatus
        {
            get
            {
                return _aDReadStatus;
            }
            set
            {
                _aDReadStatus = value;
            }
        }

        /// <summary>
        /// Null unless InitCacheDescriptor ran, that is, unless the status was NotCached at
        /// construction.
        /// </summary>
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
    }
}
