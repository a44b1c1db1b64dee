/*
 * Writes each domain's chunks to a JSON array file on a background thread, and reads a finished
 * file back into a queue supplied by the caller. Producers register each domain's context with
 * AddDomainToCacheList, push chunks with AddChunkToCacheQueue, and then call StartCaching. The
 * writer thread drains the chunk queue into each domain's open cache stream until the queue is
 * empty and every registered context is complete. ReadCacheFile waits on the per-domain event that
 * the last chunk's write sets, then deserializes the file and enqueues its chunks into the
 * constructor's queue.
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
		private Thread cacheWriterThread;

		/// <summary>
		/// Chunks waiting to be written: producers fill it and the writer thread drains it, with
		/// Enqueue and Dequeue done under a lock on the queue itself.
		/// </summary>
		private readonly Queue<IADChunk> chunkQueue = new Queue<IADChunk>(1);

		/// <summary>
		/// The constructor replaces this with the caller's queue, so chunks read back from a cache
		/// file land in the queue the caller reads from.
		/// </summary>
		private readonly Queue<IADChunk> crawlQueue = new Queue<IADChunk>(1);

		private readonly Dictionary<string, IADContext> _cacheContextDictionary = new Dictionary<string, IADContext>();

		private readonly IADStatusMessagesHandler _adStatusMessagesHandler;

		private int _cacheCompletionWaitTime = 10;

		/// <summary>
		/// True while chunks are queued or any registered domain has not yet written its last
		/// chunk; with no domains registered and an empty queue it is false, which ends the writer
		/// loop.
		/// </summary>
		public bool CachePending
		{
			get
			{
				if (chunkQueue.Count > 0)
				{
					return true;
				}
				lock (_cacheContextDictionary)
				{
					Dictionary<string, IADContext>.ValueCollection contexts = _cacheContextDictionary.Values;
					return contexts.Any(context => !context.CacheCompleted);
				}
			}
		}

		public int CacheCompletionWaitTime
		{
			get
			{
				string completionTime = ConfigurationManager.AppSettings["CacheCompletionTime"];
				if (!string.IsNullOrEmpty(completionTime))
				{
					// The CacheCompletionTime app setting is reread on each access and is used as
					// minutes by ReadCacheFile; a missing setting keeps the last value (initially
					// 10), and an unparseable one such as "ten" resets it to 10.
					if (!int.TryParse(completionTime, out _cacheCompletionWaitTime))
					{
						_cacheCompletionWaitTime = 10;
					}
				}
				return _cacheCompletionWaitTime;
			}
		}

		public ADCacheManager(Queue<IADChunk> adChunksToBeReturned, IADStatusMessagesHandler adStatusMessagesHandler)
		{
			crawlQueue = adChunksToBeReturned;
			_adStatusMessagesHandler = adStatusMessagesHandler;
		}

		public void AddChunkToCacheQueue(IADChunk chunk)
		{
			lock (chunkQueue)
			{
				chunkQueue.Enqueue(chunk);
			}
		}

		public void AddDomainToCacheList(IADContext context)
		{
			lock (_cacheContextDictionary)
			{
				// Dictionary.Add throws on a domain name that is already registered, so each
				// domain can be added only once.
				_cacheContextDictionary.Add(context.DomainName, context);
			}
		}

		public void StartCaching()
		{
			lock (_cacheContextDictionary)
			{
				// Returns without starting a thread when there is nothing to cache or the writer
				// is already running or sleeping, so a second call during a write starts no second
				// writer; a finished thread is replaced by a new one.
				if (_cacheContextDictionary.Count == 0 || (cacheWriterThread != null && (cacheWriterThread.ThreadState == ThreadState.Running || cacheWriterThread.ThreadState == ThreadState.WaitSleepJoin)))
				{
					return;
				}
				cacheWriterThread = new Thread(CacheChunks);
				cacheWriterThread.Start();
			}
		}

		private void WriteFileToCache(IADChunk chunk)
		{
			IADContext adContext;
			lock (_cacheContextDictionary)
			{
				adContext = _cacheContextDictionary[chunk.DomainName];
			}
			CacheContext cacheContext = adContext.CacheContext;
			// Chunks are appended as compact JSON, each followed by a comma or, for the last one,
			// the closing bracket. For chunks A, B and C (last), the file reads [A,B,C] after the
			// opening bracket that was written when the context was created.
			cacheContext.CacheWriterStream.Write(JsonConvert.SerializeObject(chunk, Formatting.None, cacheContext.SerializationSettings));
			if (chunk.IsLastChunk)
			{
				try
				{
					cacheContext.CacheWriterStream.Write(']');
					cacheContext.JsonTextWriter.Close();
					cacheContext.CacheWriterStream.Close();
					cacheContext.CacheProgressFileHandle.Close();
					// Renaming the progress file to the cache file name is what lets
					// ReadCacheFile's existence check find the completed cache.
					File.Move(cacheContext.CacheProgressFileHandle.Name, adContext.CacheFile);
					File.Delete(cacheContext.CacheProgressFileHandle.Name);
					adContext.CacheCompleted = true;
					_adStatusMessagesHandler.Add(ADStatusMessageType.Information, string.Format(BridgeImplmentationStrings.cacheIncompleteMessage03, adContext.DomainName));
				}
				finally
				{
					// Signalled in finally so that readers waiting in ReadCacheFile wake even when
					// closing or renaming fails.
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
			// Once a chunk is serialized, its entities are cleared from memory.
			chunk.Clear();
		}

		public void ReadCacheFile(IADContext adContext)
		{
			// Waits up to CacheCompletionWaitTime minutes for the domain's write event; the result
			// is not checked, so a timeout falls through to the file check below.
			SyncUtils.GetCacheWriteEventHandle(adContext.DomainName).WaitOne(new TimeSpan(0, 0, CacheCompletionWaitTime, 0), false);
			string errMsg;
			if (!File.Exists(adContext.CacheFile))
			{
				errMsg = string.Format(BridgeImplmentationStrings.cacheIncompleteMessage01, adContext.DomainName);
				_adStatusMessagesHandler.Add(ADStatusMessageType.Information, errMsg);
				Log.WriteLine(LogLevel.Info, errMsg);
				adContext.ADReadStatus = ADReadStatus.NotStarted;
				adContext.CacheStatus = ADCacheStatus.NotCached;
				return;
			}
			errMsg = string.Format(BridgeImplmentationStrings.updateState02, adContext.DomainName);
			_adStatusMessagesHandler.Add(ADStatusMessageType.Information, errMsg);
			Log.WriteLine(LogLevel.Info, errMsg);
			using (FileStream fs = File.Open(adContext.CacheFile, FileMode.Open, FileAccess.Read, FileShare.Read))
			using (StreamReader sr = new StreamReader(fs))
			using (JsonTextReader jsonReader = new JsonTextReader(sr))
			{
				JsonSerializer jsonSerializer = new JsonSerializer();
				JArray chunks;
				try
				{
					// The whole file must be a single JSON array. A truncated or malformed file
					// throws, the domain is marked not cached, and the file is deleted so that a
					// later SetCacheStatus finds no file and rebuilds it.
					chunks = (JArray)jsonSerializer.Deserialize(jsonReader);
				}
				catch (Exception e)
				{
					errMsg = string.Format(BridgeImplmentationStrings.cacheIncompleteMessage02, adContext.DomainName);
					_adStatusMessagesHandler.Add(ADStatusMessageType.Information, errMsg);
					Log.WriteLine(LogLevel.Info, errMsg, e);
					adContext.ADReadStatus = ADReadStatus.NotStarted;
					adContext.CacheStatus = ADCacheStatus.NotCached;
					try
					{
						// The reader and streams are closed before File.Delete because the handle
						// opened above would otherwise keep the file open.
						jsonReader.Close();
						sr.Close();
						fs.Close();
						File.Delete(adContext.CacheFile);
					}
					catch
					{
						errMsg = string.Format(BridgeImplmentationStrings.filedDeleteErrorMessage, adContext.DomainName);
						_adStatusMessagesHandler.Add(ADStatusMessageType.Warning, errMsg);
						Log.WriteLine(LogLevel.Warning, errMsg);
					}
					return;
				}
				foreach (JToken token in chunks.Children())
				{
					ADChunk chunk = JsonConvert.DeserializeObject<ADChunk>(token.ToString());
					// Marked so that consumers of the crawl queue can tell replayed chunks from
					// newly fetched ones.
					chunk.FetchedFromCache = true;
					lock (crawlQueue)
					{
						crawlQueue.Enqueue(chunk);
					}
				}
			}
		}

		private void CacheChunks()
		{
			while (CachePending)
			{
				// The thread sleeps a second only when the queue is empty, so it polls instead of
				// spinning while it waits for more chunks or for contexts to complete.
				int forcastedChunkCount = chunkQueue.Count;
				if (forcastedChunkCount == 0)
				{
					Thread.Sleep(1000);
				}
				while (chunkQueue.Count > 0)
				{
					IADChunk cacheChunk;
					lock (chunkQueue)
					{
						cacheChunk = chunkQueue.Dequeue();
					}
					WriteFileToCache(cacheChunk);
				}
			}
		}
	}
}
