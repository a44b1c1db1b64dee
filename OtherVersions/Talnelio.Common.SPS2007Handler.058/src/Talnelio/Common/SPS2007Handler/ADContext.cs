/*
 * Holds one domain's credentials and cache state, and on construction decides whether its cache
 * file is fresh, needs rebuilding or is being built. Under a per-domain mutex it checks the cache
 * file's age and whether an in-progress file exists. When a rebuild is needed, it deletes the old
 * files and opens a new in-progress file with a JSON writer and a reset completion event.
 * ADCacheManager then writes chunks into that file and signals the event when done.
 */
using System;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using Talnelio.Common;

namespace Talnelio.Common.SPS2007Handler
{
	public class ADContext : IADContext
	{
		private string _cacheFile;

		private ADCacheStatus _cacheStatus;

		private string _domainName;

		private string _userName;

		private string _password;

		private bool _cacheComplete;

		private ADReadStatus _adReadStatus;

		private CacheContext _cacheContext;

		private readonly IADStatusMessagesHandler _adStatusMessageHandler;

		private readonly bool _removeCache;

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

		public bool CacheCompleted
		{
			get
			{
				return _cacheComplete;
			}
			set
			{
				_cacheComplete = value;
			}
		}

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
			// The cache file is Cache_ plus the domain name in the cache directory; the
			// in-progress file adds the _Message suffix.
			CacheFile = Path.Combine(Utils.GetADCachePath(), "Cache_" + DomainName);
			Mutex cacheMutex = null;
			try
			{
				cacheMutex = SyncUtils.GetMutexLock(DomainName);
				// Serializes the expiry check and rebuild for a domain. After a one-minute timeout
				// the mutex is not owned, so the status is reported as caching in progress and the
				// mutex is not released.
				if (!cacheMutex.WaitOne(new TimeSpan(0, 1, 0), false))
				{
					cacheMutex = null;
					CacheStatus = ADCacheStatus.CachingInProgress;
					return;
				}
				CacheStatus = CheckCacheExpiry(CacheFile, cacheExpiryTime);
				if (CacheStatus == ADCacheStatus.NotCached)
				{
					// A rebuild is prepared only for NotCached; the Cached and CachingInProgress
					// results leave CacheContext as it was.
					RemoveAndRecreateCache(CacheFile);
				}
			}
			finally
			{
				if (cacheMutex != null)
				{
					cacheMutex.ReleaseMutex();
				}
			}
		}

		private ADCacheStatus CheckCacheExpiry(string cacheFile, int cacheActiveDays)
		{
			string messageCacheFile = cacheFile + "_Message";
			ADCacheStatus retValue;
			bool fileExist = File.Exists(CacheFile);
			if (fileExist)
			{
				TimeSpan t = DateTime.Now - File.GetCreationTime(CacheFile);
				// Age is truncated to whole days: with cacheActiveDays 3, a file 2.9 days old
				// gives 2 < 3 and stays Cached, while one 3.0 days old expires. The RemoveCache
				// option forces expiry whatever the age.
				if ((int)t.TotalDays < cacheActiveDays && !_removeCache)
				{
					return ADCacheStatus.Cached;
				}
				try
				{
					File.Delete(CacheFile);
					retValue = ADCacheStatus.NotCached;
					if (File.Exists(messageCacheFile))
					{
						try
						{
							File.Delete(messageCacheFile);
						}
						catch
						{
							// RemoveAndRecreateCache opens the in-progress file with
							// FileShare.None, so a failed delete is treated as another build still
							// writing it.
							retValue = ADCacheStatus.CachingInProgress;
						}
					}
				}
				catch
				{
					// An expired cache file that cannot be deleted is kept and reported as Cached
					// instead of being rebuilt.
					_adStatusMessageHandler.Add(ADStatusMessageType.Warning, string.Format("Previous cache file for forest {0} could not be deleted. Using previously cached content.", DomainName));
					retValue = ADCacheStatus.Cached;
				}
				return retValue;
			}
			// With no cache file but a leftover in-progress file, a deletable one counts as stale
			// and leads to a rebuild, while a locked one means a build is under way.
			if (File.Exists(messageCacheFile))
			{
				try
				{
					File.Delete(messageCacheFile);
					retValue = ADCacheStatus.NotCached;
				}
				catch
				{
					retValue = ADCacheStatus.CachingInProgress;
				}
				return retValue;
			}
			return ADCacheStatus.NotCached;
		}

		private void RemoveAndRecreateCache(string cacheFileName)
		{
			try
			{
				CacheContext = new CacheContext();
				// CreateNew fails if the in-progress file already exists. Any failure in this
				// block is reported and leaves the status NotCached with a partly built
				// CacheContext.
				CacheContext.CacheProgressFileHandle = File.Open(cacheFileName + "_Message", FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None);
				// The opening array bracket goes straight onto the file handle before the
				// StreamWriter wraps it; WriteFileToCache adds the commas and the closing bracket.
				CacheContext.CacheProgressFileHandle.Write(BitConverter.GetBytes('['), 0, 2);
				CacheContext.CacheWriterStream = new StreamWriter(CacheContext.CacheProgressFileHandle);
				JsonTextWriter jsonTextWriter = new JsonTextWriter(CacheContext.CacheWriterStream);
				jsonTextWriter.Formatting = Formatting.None;
				CacheContext.JsonTextWriter = jsonTextWriter;
				EventWaitHandle eh = SyncUtils.GetCacheWriteEventHandle(DomainName);
				CacheContext.CacheWriteEvent = eh;
				// Reset so that ReadCacheFile blocks until the last chunk's write sets the event
				// again.
				CacheContext.CacheWriteEvent.Reset();
			}
			catch
			{
				_adStatusMessageHandler.Add(ADStatusMessageType.Error, string.Format(BridgeImplmentationStrings.cacheExpiryStatusMessage01, DomainName));
			}
		}
	}
}
