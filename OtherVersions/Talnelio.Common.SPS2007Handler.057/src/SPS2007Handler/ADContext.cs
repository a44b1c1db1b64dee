/*
 * Holds one trusted domain's credentials and cache state, and decides on construction whether the
 * domain's cache file can be reused. Under a per-domain mutex it classifies the cache as Cached,
 * NotCached or CachingInProgress and removes expired or abandoned files. When the result is
 * NotCached, it creates the exclusive in-progress file and a CacheContext, which ADCacheManager
 * later fills and finalizes.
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
		private readonly IADStatusMessagesHandler _adStatusMessageHandler;
		private readonly bool _removeCache;

		/// <summary>
		/// Construction runs the status check, so it does file system work and may block for up to
		/// a minute on the domain mutex.
		/// </summary>
		public ADContext(TrustedDomainInfo trustedDomainInfo, int cacheExpiryTime, IADStatusMessagesHandler adStatusMessageHandler)
		{
			this.DomainName = trustedDomainInfo.DomainName;
			this.UserName = trustedDomainInfo.UserName;
			this.Password = trustedDomainInfo.Password;
			this._removeCache = trustedDomainInfo.RemoveCache;
			this._adStatusMessageHandler = adStatusMessageHandler;
			this.SetCacheStatus(cacheExpiryTime);
		}

		public void SetCacheStatus(int cacheExpiryTime)
		{
			// CacheFile is set first because GetCacheStatus reads the property rather than its
			// parameter.
			this.CacheFile = Path.Combine(Utils.GetADCachePath(), StringTable.zm(25581) + this.DomainName);
			Mutex mutex = null;
			try
			{
				mutex = SyncUtils.GetMutexLock(this.DomainName);
				// Serializes the status check and file creation per domain across processes; after
				// a one-minute timeout the mutex is not owned, so the status is reported as caching
				// in progress and the mutex is not released.
				if (!mutex.WaitOne(new TimeSpan(0, 1, 0), false))
				{
					mutex = null;
					this.CacheStatus = ADCacheStatus.CachingInProgress;
					return;
				}
				this.CacheStatus = this.GetCacheStatus(this.CacheFile, cacheExpiryTime);
				// Only NotCached leads to creating a file, so a cached or in-progress domain is
				// left without a CacheContext.
				if (this.CacheStatus != ADCacheStatus.NotCached)
					return;
				this.CreateCacheFile(this.CacheFile);
			}
			finally
			{
				if (mutex != null)
				{
					mutex.ReleaseMutex();
				}
			}
		}

		private ADCacheStatus GetCacheStatus(string cacheFile, int cacheExpiryTime)
		{
			// This is the same suffix CreateCacheFile uses for the in-progress file.
			string cacheProgressFile = cacheFile + StringTable.zm(25556);

			bool isCaching = File.Exists(CacheFile);

			ADCacheStatus adCacheStatus;
			if (isCaching)
			{
				TimeSpan cacheAge = DateTime.Now - File.GetCreationTime(CacheFile);
				// Age is truncated to whole days. A file 3.9 days old with an expiry of 4 gives 3,
				// which is under 4, so it is kept; at 4.2 days it gives 4 and is deleted.
				// RemoveCache forces deletion at any age.
				if (((int) cacheAge.TotalDays) < cacheExpiryTime && !_removeCache)
				{
					adCacheStatus = ADCacheStatus.Cached;
				}
				else
				{
					try
					{
						File.Delete(CacheFile);
						adCacheStatus = ADCacheStatus.NotCached;
						if (File.Exists(cacheProgressFile))
						{
							try
							{
								File.Delete(cacheProgressFile);
							}
							catch
							{
								// A progress file that cannot be deleted is taken to be held open
								// by another writer.
								adCacheStatus = ADCacheStatus.CachingInProgress;
							}
						}
					}
					catch
					{
						_adStatusMessageHandler.Add(ADStatusMessageType.Warning, string.Format(StringTable.zm(25562), this.DomainName));
						// If the expired cache cannot be deleted, it is still reported as Cached
						// so it is reused rather than rewritten.
						adCacheStatus = ADCacheStatus.Cached;
					}
				}
			}
			else if (File.Exists(cacheProgressFile))
			{
				try
				{
					// A progress file without a finished cache is left over from an unfinished run
					// and is removed so caching can start again.
					File.Delete(cacheProgressFile);
					adCacheStatus = ADCacheStatus.NotCached;
				}
				catch
				{
					adCacheStatus = ADCacheStatus.CachingInProgress;
				}
			}
			else
			{
				adCacheStatus = ADCacheStatus.NotCached;
			}
			return adCacheStatus;
		}

		private void CreateCacheFile(string cacheFile)
		{
			try
			{
				this.CacheContext = new CacheContext();

				// CreateNew with FileShare.None fails if the progress file already exists and
				// keeps other openers out while it is written.
				var adCacheFilehandle = File.Open(cacheFile + StringTable.zm(25556), FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None);
				this.CacheContext.CacheProgressFileHandle = adCacheFilehandle;
				// The two bytes of the '[' char are written straight to the handle before the
				// StreamWriter is layered over it. This opens the array that ADCacheManager closes
				// with ']'.
				this.CacheContext.CacheProgressFileHandle.Write(BitConverter.GetBytes('['), 0, 2);
				this.CacheContext.CacheWriterStream = new StreamWriter(this.CacheContext.CacheProgressFileHandle);
				this.CacheContext.JsonTextWriter = new JsonTextWriter(this.CacheContext.CacheWriterStream) { Formatting = Newtonsoft.Json.Formatting.None };
				this.CacheContext.CacheWriteEvent = SyncUtils.GetCacheWriteEventHandle(this.DomainName);
				// The event is reset so ReadCacheFile callers wait until the last chunk has been
				// written and the event is set again.
				this.CacheContext.CacheWriteEvent.Reset();
			}
			catch
			{
				// On failure the status stays NotCached, and CacheContext keeps whichever members
				// were assigned before the exception.
				_adStatusMessageHandler.Add(ADStatusMessageType.Error, string.Format(StringTable.zm(25389), this.DomainName));
			}
		}

		public string CacheFile
		{
			get; private set;
		}

		public ADCacheStatus CacheStatus
		{
			get; set;
		}

		public string DomainName
		{
			get; set;
		}

		public string UserName
		{
			get; private set;
		}

		public string Password
		{
			get; private set;
		}

		public bool CacheCompleted
		{
			get; set;
		}

		public ADReadStatus ADReadStatus
		{
			get; set;
		}

		public CacheContext CacheContext
		{
			get; private set;
		}
	}
}
