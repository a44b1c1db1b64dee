/*
 * Writes Active Directory chunks for each registered domain into a JSON array cache file on a
 * background thread, and reads finished cache files back into a shared output queue. Callers
 * register each domain's context with AddDomainToCacheList, enqueue chunks with
 * AddChunkToCacheQueue and then call StartCaching. The worker drains the queue and appends each
 * chunk to that domain's progress file; a chunk marked last closes the array and moves the file to
 * the cache path. ReadCacheFile waits on the domain's write event, which Cache sets when it
 * handles the last chunk, then turns every array element back into a chunk and enqueues it. The
 * worker runs until the queue is empty and each registered context reports its cache completed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Talnelio.Common.SPS2007Handler;
using Formatting = Newtonsoft.Json.Formatting;

namespace Talnelio.Common.ActiveDirectory
{
    public class ADCacheManager : IADCacheManager
    {
        private Thread _cacheManagerThread = null;
        /// <summary>
        /// Chunks waiting to be written; enqueue and dequeue happen under a lock on this queue.
        /// </summary>
        private readonly Queue<IADChunk> _cacheQueue = new Queue<IADChunk>(1);
        /// <summary>
        /// The initializer's queue is replaced by the one given to the constructor, so chunks read
        /// from cache land in the caller's queue.
        /// </summary>
        private readonly Queue<IADChunk> _adChunksToBeReturned = new Queue<IADChunk>(1);
        private readonly IADStatusMessagesHandler _adStatusMessagesHandler = null;
        /// <summary>
        /// Registered contexts keyed by domain name; Cache finds a chunk's context here by the
        /// chunk's DomainName.
        /// </summary>
        private readonly Dictionary<string, IADContext> _contextTable = new Dictionary<string, IADContext>();

        private int _cacheCompletionWaitTime = 10;
        /// <summary>
        /// Wait time in minutes, because ReadCacheFile passes it as the minutes argument of
        /// TimeSpan.
        /// </summary>
        public int CacheCompletionWaitTime
        {
            get
            {
                decimal waitTimeOption = Options.OptionCacheCompletionWaitTime;
                string waitTime = waitTimeOption.ToString();
                // The decimal option is parsed as an int, so a whole value works but a fraction
                // does not: 15 becomes "15" and gives 15, while 2.5 becomes "2.5", fails the parse
                // and falls back to 10.
                if (!string.IsNullOrEmpty(waitTime))
                {
                    if (!int.TryParse(waitTime, out _cacheCompletionWaitTime))
                    {
                        _cacheCompletionWaitTime = 10;
                    }
                }
                return _cacheCompletionWaitTime;
            }
        }

        public ADCacheManager(Queue<IADChunk> adChunksToBeReturned, IADStatusMessagesHandler adStatusMessagesHandler)
        {
            _adChunksToBeReturned = adChunksToBeReturned;
            _adStatusMessagesHandler = adStatusMessagesHandler;
        }

        /// <summary>
        /// Only queues the chunk; nothing is written until StartCaching has started the worker and
        /// it reaches this chunk.
        /// </summary>
        public void AddChunkToCacheQueue(IADChunk chunk)
        {
            lock (_cacheQueue)
            {
                _cacheQueue.Enqueue(chunk);
            }
        }

        /// <summary>
        /// Dictionary.Add throws if the same domain name is registered twice.
        /// </summary>
        public void AddDomainToCacheList(IADContext context)
        {
            lock (_contextTable)
            {
                _contextTable.Add(context.DomainName, context);
            }
        }

        /// <summary>
        /// True while chunks are queued or any registered context has not completed its cache; with
        /// no contexts and an empty queue it is false, which ends Work.
        /// </summary>
        public bool CachePending
        {
            get
            {
                if (_cacheQueue.Count > 0)
                {
                    return true;
                }

                lock (_contextTable)
                {
                    foreach (IADContext cacheContext in _contextTable.Values)
                    {
                        if (!cacheContext.CacheCompleted)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Starts the caching thread to cache the AD file
        /// </summary>
        public void StartCaching()
        {
            lock (_contextTable)
            {
                // && binds tighter than ||, so this returns when no domain is registered, or when
                // the existing thread is running or sleeping; a thread that has stopped is
                // replaced by a new one.
                if (_contextTable.Count == 0 || _cacheManagerThread != null
                                             && (_cacheManagerThread.ThreadState == ThreadState.Running ||
                                                 _cacheManagerThread.ThreadState == ThreadState.WaitSleepJoin))
                {
                    return;
                }

                _cacheManagerThread = new Thread(Work);
                _cacheManagerThread.Start();
            }
        }

        /// <summary>
        /// Work function
        /// </summary>
        private void Work()
        {
            // The loop keeps polling about once a second while any context is incomplete, so a
            // domain whose last chunk never arrives keeps the thread alive.
            while (CachePending)
            {
                if (_cacheQueue.Count == 0) Thread.Sleep(1000);
                while (_cacheQueue.Count > 0)
                {
                    IADChunk chunk;
                    lock (_cacheQueue)
                    {
                        chunk = _cacheQueue.Dequeue();
                    }
                    // Cache runs outside the queue lock, so producers can keep enqueuing while a
                    // chunk is written.
                    Cache(chunk);
                }
            }
        }

        /// <summary>
        /// Caches the context and the entities in the files 
        /// </summary>
        private void Cache(IADChunk cacheChunk)
        {
            IADContext adContext;
            lock (_contextTable)
            {
                // Throws KeyNotFoundException for a chunk whose domain was never added with
                // AddDomainToCacheList.
                adContext = _contextTable[cacheChunk.DomainName];
            }
            CacheContext context = adContext.CacheContext;
            string cacheChunkJson = Newtonsoft.Json.JsonConvert.SerializeObject(cacheChunk, Formatting.None, context.SerializationSettings);
            // Chunks are written as raw text to the stream, not through the JsonTextWriter. For
            // three chunks the file reads "[" (written by InitCacheDescriptor), chunk1, ",",
            // chunk2, ",", chunk3, "]", which forms one JSON array.
            context.CacheWriterStream.Write(cacheChunkJson);
            if (!cacheChunk.IsLastChunk)
            {
                context.CacheWriterStream.Write(",");
            }
            if (cacheChunk.IsLastChunk)
            {
                try
                {
                    context.CacheWriterStream.Write("]"); //end of array
                    context.JsonTextWriter.Close(); //close the json writer
                    context.CacheWriterStream.Close(); //Close the writer stream
                    context.CacheProgressFileHandle.Close(); //close the progress stream
                    File.Move(context.CacheProgressFileHandle.Name, adContext.CacheFile); //rename to cache file
                    File.Delete(context.CacheProgressFileHandle.Name); //Delete the progress file
                    // Only a successful close and move marks the context complete, which lets
                    // CachePending turn false once the queue is empty as well.
                    adContext.CacheCompleted = true;
                }
                catch
                {
                    _adStatusMessagesHandler.Add(ADStatusMessageType.Warning, string.Format(Resources.WriteInProgressFailed, adContext.DomainName));
                    // The rethrow happens on the worker thread, so the warning message is the only
                    // report the caller receives.
                    throw;
                }
                finally
                {
                    // Setting the event releases ReadCacheFile callers waiting on this domain, on
                    // success as well as on failure.
                    if (context.CacheWriteEvent != null)
                    {
                        context.CacheWriteEvent.Set();
                    }
                    context.Dispose();
                }
            }
            // Emptying the entity list in place frees the entities once they are serialized; any
            // other holder of this chunk's list sees it empty afterwards.
            cacheChunk.Clear();
            cacheChunk = null;
        }

        /// <summary>
        /// Reads the ad cache and enqueues the entities in the _adChunksToBeReturned queue
        /// </summary>
        /// <param name="adContext"></param>
        public void ReadCacheFile(IADContext adContext)
        {
            var waitHandle = SyncUtils.GetCacheWriteEventHandle(adContext.DomainName);
            // The result is not checked: after a signal or after the full timeout, the method goes
            // on to look for the cache file.
            bool isSignaled = waitHandle.WaitOne(new TimeSpan(0, 0, CacheCompletionWaitTime, 0), false);
            // The body always returns, so this runs at most once: a missing file resets both
            // statuses so the domain counts as neither read nor cached.
            while (!File.Exists(adContext.CacheFile))
            {
                string message = string.Format(Resources.CacheFileDoesNotExist, adContext.DomainName);
                _adStatusMessagesHandler.Add(ADStatusMessageType.Warning, message);
                Log.WriteLine(LogLevel.Normal, message);
                adContext.ADReadStatus = ADReadStatus.NotStarted;
                adContext.CacheStatus = ADCacheStatus.NotCached;
                return;
            }
            string errorText = string.Format(Resources.ReadingFromCache, adContext.DomainName);
            _adStatusMessagesHandler.Add(ADStatusMessageType.Warning, errorText);
            Log.WriteLine(LogLevel.Normal, errorText);
            using (var cacheFileStream = File.Open(adContext.CacheFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var streamReader = new StreamReader(cacheFileStream))
            using (var jsonReader = new Newtonsoft.Json.JsonTextReader(streamReader))
            {
                Newtonsoft.Json.JsonSerializer jsonSerializer = new Newtonsoft.Json.JsonSerializer();
                Newtonsoft.Json.Linq.JArray cachedChunks;
                try
                {
                    // The whole file is loaded as one array before any chunk is enqueued; a file
                    // whose root is not an array fails the cast and lands in the catch below.
                    cachedChunks = (Newtonsoft.Json.Linq.JArray)jsonSerializer.Deserialize(jsonReader);
                }
                catch (Exception exp)
                {
                    errorText = string.Format(Resources.CacheReadFailed, adContext.DomainName);
                    _adStatusMessagesHandler.Add(ADStatusMessageType.Warning, errorText);
                    Log.WriteLine(LogLevel.Normal, errorText, exp);
                    adContext.ADReadStatus = ADReadStatus.NotStarted;
                    adContext.CacheStatus = ADCacheStatus.NotCached;
                    try
                    {
                        // The readers are closed before File.Delete so this process no longer
                        // holds the file open; the using blocks dispose them again afterwards.
                        jsonReader.Close();
                        streamReader.Close();
                        cacheFileStream.Close();
                        File.Delete(adContext.CacheFile);
                    }
                    catch
                    {
                        errorText = string.Format(Resources.CacheDeleteFailed, adContext.DomainName);
                        _adStatusMessagesHandler.Add(ADStatusMessageType.Error, errorText);
                        Log.WriteLine(LogLevel.Low, errorText);
                    }
                    return;
                }

                var json = cachedChunks.Children();
                using (var enumerator = json.GetEnumerator())
                {                    
                    while (enumerator.MoveNext())
                    {
                        ADChunk cachedChunk = Newtonsoft.Json.JsonConvert.DeserializeObject<ADChunk>(enumerator.Current.ToString());
                        // FetchedFromCache is JSON-ignored, so it is not stored in the file and
                        // has to be set on each chunk read back.
                        cachedChunk.FetchedFromCache = true;
                        lock (_adChunksToBeReturned)
                        {
                            _adChunksToBeReturned.Enqueue(cachedChunk); //send to the AbstractADReader thread
                        }
                    }
                }
            }            
        }
    }
}
