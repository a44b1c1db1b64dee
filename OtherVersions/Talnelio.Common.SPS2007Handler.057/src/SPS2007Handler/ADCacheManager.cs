/*
 * Buffers chunks read from AD on a queue, and a background thread writes each one into the
 * in-progress cache file of its domain. When a chunk marked last arrives, the thread closes the
 * JSON array and moves the file to the domain's cache file. ReadCacheFile goes the other way: it
 * parses a finished cache file and puts its chunks on the processing queue passed to the
 * constructor. A domain must be registered with AddDomainToCacheList before its chunks are queued,
 * because the writer looks up each chunk's context by domain name. The thread runs while
 * CachePending holds, polling once a second when idle.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talnelio.Common;

namespace Talnelio.Common.SPS2007Handler
{
	public class ADCacheManager : IADCacheManager
	{
		private Thread _cachingQueueThread;
		//this holds the chunks read from AD which gets dequeued and serialized to the disk
		private readonly Queue<IADChunk> _adChunksCacheQueue = new Queue<IADChunk>(1);

		//this holds the chunks read from cache which is enqueued to be processed
		private readonly Queue<IADChunk> _adChunksToBeProcessedQueue;
		private readonly IADStatusMessagesHandler _adStatusMessagesHandler;

		private int _cacheCompletionWaitTime = 10; //default is 10 minutes
		/// <summary>
		/// Keyed by domain name. All reads and writes lock this dictionary, and StartCaching also
		/// uses it to guard thread creation.
		/// </summary>
		private readonly Dictionary<string, IADContext> _adDomains = new Dictionary<string, IADContext>();

		public ADCacheManager(Queue<IADChunk> adChunksToBeReturned, IADStatusMessagesHandler adStatusMessagesHandler)
		{
			this._adChunksToBeProcessedQueue = adChunksToBeReturned;
			this._adStatusMessagesHandler = adStatusMessagesHandler;
		}

		public void AddChunkToCacheQueue(IADChunk chunk)
		{
			lock (this._adChunksCacheQueue)
			{
				this._adChunksCacheQueue.Enqueue(chunk);
			}
		}

		public void AddDomainToCacheList(IADContext context)
		{
			lock (this._adDomains)
			{
				// Registering the same domain name twice throws, because Dictionary.Add rejects
				// duplicate keys.
				this._adDomains.Add(context.DomainName, context);
			}
		}

		public void StartCaching()
		{
			lock (this._adDomains)
			{
				// Nothing starts with no registered domains, since CachePending would be false at
				// once. A second thread is not started while one is running or sleeping in its
				// poll.
				if (this._adDomains.Count == 0 || (this._cachingQueueThread != null && (this._cachingQueueThread.ThreadState == ThreadState.Running || this._cachingQueueThread.ThreadState == ThreadState.WaitSleepJoin)))
					return;
				this._cachingQueueThread = new Thread(new ThreadStart(this.StartCacheQueueThread));
				this._cachingQueueThread.Start();
			}
		}

		private void ProcessCacheQueueChunk(IADChunk cacheChunk)
		{
			IADContext context;
			lock (this._adDomains)
			{
				// A chunk for an unregistered domain throws KeyNotFoundException here and ends the
				// writer thread.
				context = this._adDomains[cacheChunk.DomainName];
			}
			CacheContext cacheContext = context.CacheContext;
			// Chunks are written one after another inside the array that CreateCacheFile opened. A
			// comma follows every chunk except the last, which is followed by ']'.
			cacheContext.CacheWriterStream.Write(JsonConvert.SerializeObject(cacheChunk, Formatting.None, cacheContext.SerializationSettings));
			if (cacheChunk.IsLastChunk)
			{
				try
				{
					cacheContext.CacheWriterStream.Write(']');
					// The writers are closed before the progress file handle so buffered text is
					// flushed before the file is moved to CacheFile.
					cacheContext.JsonTextWriter.Close();
					cacheContext.CacheWriterStream.Close();
					cacheContext.CacheProgressFileHandle.Close();
					File.Move(cacheContext.CacheProgressFileHandle.Name, context.CacheFile);
					File.Delete(cacheContext.CacheProgressFileHandle.Name);
					// Marking the context completed lets CachePending turn false once every domain
					// is done, which ends the writer loop.
					context.CacheCompleted = true;
					_adStatusMessagesHandler.Add(ADStatusMessageType.Information, string.Format(StringTable.zm(32023), context.DomainName));
				}
				finally
				{
					// The event is set in finally, so readers blocked in ReadCacheFile are
					// released even if closing or moving the file throws.
					if (cacheContext.CacheWriteEvent != null)
					{
						cacheContext.CacheWriteEvent.Set();
					}
					cacheContext.Dispose();
				}
			}
			else
			{
				cacheContext.CacheWriterStream.Write(',');
			}
			// Emptying the entity list after it is written frees the data while the chunk object
			// may still be referenced elsewhere.
			cacheChunk.Clear();
		}

		public void ReadCacheFile(IADContext adContext)
		{
			FileStream fileStream = null;
			// This waits up to CacheCompletionWaitTime minutes for a writer of this domain to
			// signal completion. Execution continues whether or not the wait timed out.
			bool foundInCache = SyncUtils.GetCacheWriteEventHandle(adContext.DomainName).WaitOne(new TimeSpan(0, CacheCompletionWaitTime, 0), false);
			string exceptionMessage;
			if (!File.Exists(adContext.CacheFile))
			{
				exceptionMessage = string.Format(StringTable.zm(32124), adContext.DomainName);
				_adStatusMessagesHandler.Add(ADStatusMessageType.Information, exceptionMessage);
				Log.WriteLine(LogLevel.INFO, exceptionMessage);
				// With no cache file, both statuses are reset so the domain is treated as unread
				// and uncached.
				adContext.ADReadStatus = ADReadStatus.NotStarted;
				adContext.CacheStatus = ADCacheStatus.NotCached;
				return;
			}
			exceptionMessage = string.Format(StringTable.zm(31916), adContext.DomainName);
			_adStatusMessagesHandler.Add(ADStatusMessageType.Information, exceptionMessage);
			Log.WriteLine(LogLevel.INFO, exceptionMessage);
			fileStream = File.Open(adContext.CacheFile, FileMode.Open, FileAccess.Read, FileShare.Read);
			try
			{
				using (StreamReader streamReader = new StreamReader(fileStream))
				using (JsonTextReader jsonReader = new JsonTextReader(streamReader))
				{
					JsonSerializer serializer = new JsonSerializer();
					JArray chunks;
					try
					{
						// The whole file must parse as one JSON array. A file missing its closing
						// ']' fails here.
						chunks = (JArray)serializer.Deserialize(jsonReader);
					}
					catch (Exception exception)
					{
						exceptionMessage = string.Format(StringTable.zm(31972), adContext.DomainName);
						_adStatusMessagesHandler.Add(ADStatusMessageType.Information, exceptionMessage);
						Log.WriteLine(LogLevel.INFO, exceptionMessage, exception);
						adContext.ADReadStatus = ADReadStatus.NotStarted;
						adContext.CacheStatus = ADCacheStatus.NotCached;
						try
						{
							jsonReader.Close();
							streamReader.Close();
							fileStream.Close();
							// The unreadable file is deleted so a later status check will not
							// report it as cached. If closing or deleting fails, only a warning is
							// issued.
							File.Delete(adContext.CacheFile);
							return;
						}
						catch
						{
							exceptionMessage = string.Format(StringTable.zm(31828), adContext.DomainName);
							_adStatusMessagesHandler.Add(ADStatusMessageType.Warning, exceptionMessage);
							Log.WriteLine(LogLevel.WARNING, exceptionMessage);
							return;
						}
					}

					foreach (JToken token in chunks.Children())
					{
						ADChunk chunk = JsonConvert.DeserializeObject<ADChunk>(token.ToString());
						// FetchedFromCache is not serialized, so it has to be set after
						// deserializing each chunk.
						chunk.FetchedFromCache = true;
						lock (this._adChunksToBeProcessedQueue)
						{
							this._adChunksToBeProcessedQueue.Enqueue(chunk);
						}
					}
				}
			}
			finally
			{
				if (fileStream != null)
				{
					fileStream.Dispose();
				}
			}
		}

		private void StartCacheQueueThread()
		{
			while (this.CachePending)
			{
				int count;
				// This count is read without the lock and only decides whether to sleep for a
				// second before draining.
				count = this._adChunksCacheQueue.Count;
				if (count == 0)
					Thread.Sleep(1000);

				while (this._adChunksCacheQueue.Count > 0)
				{
					IADChunk chunk;
					lock (this._adChunksCacheQueue)
					{
						chunk = this._adChunksCacheQueue.Dequeue();
					}

					this.ProcessCacheQueueChunk(chunk);
				}
			}
		}

		public bool CachePending
		{
			get
			{
				// Queued chunks keep the thread alive even after every domain is marked complete.
				if (this._adChunksCacheQueue.Count > 0)
				{
					return true;
				}
				lock (this._adDomains)
				{
					return this._adDomains.Values.Any(o => !o.CacheCompleted);
				}
			}
		}

		public int CacheCompletionWaitTime
		{
			get
			{
				// The app setting is read on every access. For example, "15" gives 15, "abc" gives
				// 10, and a missing or empty setting leaves the last stored value, which is
				// initially 10.
				string settings = ConfigurationManager.AppSettings[StringTable.zm(25589)];
				if (!string.IsNullOrEmpty(settings))
				{
					if (!int.TryParse(settings, out _cacheCompletionWaitTime))
						_cacheCompletionWaitTime = 10;
				}
				return this._cacheCompletionWaitTime;
			}
		}
	}
}
