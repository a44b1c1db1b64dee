/*
 * Writes AD chunks to per-domain JSON cache files on a background thread, and reads finished cache
 * files back into a shared output queue. Callers register each domain's context with
 * AddDomainToCacheList, enqueue chunks with AddChunkToCacheQueue and then call StartCaching, which
 * runs Cache until no chunk is queued and every registered context reports CacheCompleted. DoCache
 * appends each chunk to the domain's in-progress file. On the chunk flagged as last, it closes the
 * JSON array, moves the file to its final name and sets the domain's cache-write event.
 * ReadCacheFile waits on that same event before it parses the file and enqueues its chunks, each
 * marked as fetched from cache.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using Talnelio.Common;

namespace Talnelio.Common.SPS2007Handler
{
    public class ADCacheManager : IADCacheManager
    {
        private Thread _cacheThread = null;
        private readonly IADStatusMessagesHandler _adStatusMessageHandler;
        /// <summary>
        /// Chunks waiting to be written. Each access locks on the queue object itself, because
        /// producers enqueue from other threads while Cache dequeues.
        /// </summary>
        private readonly Queue<IADChunk> _adChunksToBeCached = new Queue<IADChunk>(1);
        /// <summary>
        /// The constructor replaces this initial queue with the caller's queue, so the caller also
        /// consumes chunks read back from cache; enqueues lock on that queue object.
        /// </summary>
        private readonly Queue<IADChunk> _adChunksToBeReturned = new Queue<IADChunk>(1);
        private readonly Dictionary<string, IADContext> _cacheDomains = new Dictionary<string, IADContext>();

        /// <summary>
        /// Holds the last value CacheCompletionWaitTime produced, which is kept when the setting is
        /// absent.
        /// </summary>
        private int _cacheCompletionWaitTime = 10;  // MINS

        public ADCacheManager(Queue<IADChunk> adChunksToBeReturned, IADStatusMessagesHandler adStatusMessagesHandler)
        {
            _adChunksToBeReturned = adChunksToBeReturned;
            _adStatusMessageHandler = adStatusMessagesHandler;
        }

        public void AddChunkToCacheQueue(IADChunk chunk)
        {
            lock (_adChunksToBeCached) { _adChunksToBeCached.Enqueue(chunk); }
        }

        public void AddDomainToCacheList(IADContext context)
        {
            // Contexts are keyed by DomainName, so registering the same domain twice makes
            // Dictionary.Add throw ArgumentException.
            lock (_cacheDomains) { _cacheDomains.Add(context.DomainName, context); }
        }

        public void StartCaching()
        {
            lock (_cacheDomains)
            {
                // With no registered domains there is nothing to cache, and a thread that is still
                // running or blocked is kept instead of a second writer being started.
                if (_cacheDomains.Count == 0) { return; }
                if (null != _cacheThread)
                {
                    if (_cacheThread.ThreadState == System.Threading.ThreadState.Running || _cacheThread.ThreadState == System.Threading.ThreadState.WaitSleepJoin) { return; }
                }

                _cacheThread = new Thread(Cache);
                _cacheThread.Start();
            }
        }

        /// <summary>
        /// Looks up the chunk's domain context, which throws KeyNotFoundException for an
        /// unregistered domain. It then appends the chunk as compact JSON followed by a comma, or
        /// by ']' for the last chunk, so that together with the '[' written by InitCache the file
        /// forms one JSON array.
        /// </summary>
        private void DoCache(IADChunk o)
        {
            IADContext adContext;
            lock (_cacheDomains) { adContext = _cacheDomains[o.DomainName]; }

            var context = adContext.CacheContext;
            string json = JsonConvert.SerializeObject(o, Formatting.None, context.SerializationSettings);
            context.CacheWriterStream.Write(json);

            // Writers are closed before the move so buffered text is flushed and the handle
            // released; the event is set in finally so ReadCacheFile stops waiting even if the
            // move fails.
            if (o.IsLastChunk)
            {
                try
                {
                    context.CacheWriterStream.Write(']');
                    context.JsonTextWriter.Close();
                    context.CacheWriterStream.Close();
                    context.CacheProgressFileHandle.Close();
                    File.Move(context.CacheProgressFileHandle.Name, adContext.CacheFile);
                    File.Delete(context.CacheProgressFileHandle.Name);

                    adContext.CacheCompleted = true;
                }
                catch
                {
                    _adStatusMessageHandler.Add(ADStatusMessageType.Warning, string.Format(DotNet.Remove("14B7119B-B050-4BCE-8C8D-47E27E16E274", "Moving of cache file failed for domain {0}"), adContext.DomainName));
                    // After the warning the exception still propagates out of DoCache into the
                    // Cache loop.
                    throw;
                }
                finally
                {
                    if (context.CacheWriteEvent != null) 
                    { 
                        context.CacheWriteEvent.Set(); 
                    }

                    context.Dispose();
                }
            }
            else
            {
                context.CacheWriterStream.Write(',');
            }
            // Empties the chunk's entity list in place once it is written, so any other holder of
            // this chunk instance sees it empty; a Copy keeps its own list.
            o.Clear();
        }

        public void ReadCacheFile(IADContext adContext)
        {
            // Blocks for up to CacheCompletionWaitTime minutes on the event that InitCache resets
            // and DoCache sets. The result of WaitOne is ignored, so a timeout simply falls
            // through to the file check.
            SyncUtils.GetCacheWriteEventHandle(adContext.DomainName).WaitOne(new TimeSpan(0, CacheCompletionWaitTime, 0), false);
            // A missing file resets both statuses so the domain is treated as not read and not
            // cached.
            if (!File.Exists(adContext.CacheFile))
            {
                string msg = string.Format(DotNet.Remove("EE92F411-E23A-42AA-93D6-24319460A9E7", "Reading of local cache file for domain {0} failed.  No board cast will be sent "), adContext.DomainName);
                _adStatusMessageHandler.Add(ADStatusMessageType.Warning, msg);
                Log.Warning(msg);
                adContext.ADReadStatus = ADReadStatus.NotStarted;
                adContext.CacheStatus = ADCacheStatus.NotCached;
                return;
            }

            string openMsg = string.Format(DotNet.Remove("F4C42ED2-6D1F-4882-BCEF-F2F4D2DBA710", "Reading of local cache file for domain {0} failed.  No board cast will be sent "), adContext.DomainName);
            FileStream fileHandle;
            try
            {
                // Read sharing allows other readers to open the file at the same time; open
                // failures are reported and rethrown.
                fileHandle = File.Open(adContext.CacheFile, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch
            {
                _adStatusMessageHandler.Add(ADStatusMessageType.Warning, openMsg);
                Log.Warning(openMsg);
                throw;
            }

            using (fileHandle)
            {
                using (StreamReader reader = new StreamReader(fileHandle))
                {
                    using (JsonTextReader jReader = new JsonTextReader(reader))
                    {
                        var serializer = new JsonSerializer();
                        Newtonsoft.Json.Linq.JArray o;

                        try
                        {
                            // The whole file is parsed as one JSON array. A truncated file or a
                            // non-array top level lands in the catch, which resets the statuses
                            // and deletes the file so the next GetCacheState finds no cache.
                            o = (Newtonsoft.Json.Linq.JArray)serializer.Deserialize(jReader);
                        }
                        catch (Exception ex)
                        {
                            string msg = string.Format(DotNet.Remove("45187FDF-1EB7-4D79-B864-16C20C761019", "Reading of local cache file for domain {0} failed.  No broad cast will be sent "), adContext.DomainName);
                            _adStatusMessageHandler.Add(ADStatusMessageType.Warning, msg);
                            Log.Warning(msg, ex);
                            adContext.ADReadStatus = ADReadStatus.NotStarted;

                            adContext.CacheStatus = ADCacheStatus.NotCached;
                            try
                            {
                                // Handles are closed before File.Delete because the file is still
                                // open at this point; a failed delete raises a Fatal message.
                                jReader.Close();
                                reader.Close();
                                fileHandle.Close();
                                File.Delete(adContext.CacheFile);
                            }
                            catch
                            {
                                msg = string.Format(DotNet.Remove("C5A8E84F-8C3E-4942-A579-DA72DF0F63FB", "File deleted for domain {0} could not be done restart the service."), adContext.DomainName);
                                _adStatusMessageHandler.Add(ADStatusMessageType.Fatal, msg);
                                Log.Fatal(msg);
                            }
                            return;
                        }

                        var serializerChildren = o.Children();
                        foreach (var child in serializerChildren)
                        {
                            // Each array element becomes an ADChunk again. FetchedFromCache is
                            // JsonIgnore and so is absent from the file, which is why it is set
                            // here.
                            ADChunk chunk = JsonConvert.DeserializeObject<ADChunk>(child.ToString());
                            chunk.FetchedFromCache = true;
                            lock(_adChunksToBeReturned)
                            {
                                _adChunksToBeReturned.Enqueue(chunk);
                            }
                        }
                        return;
                    }
                }
            }
        }

        public bool CachePending 
        { 
            get 
            {
                // The value stays pending while any chunk is queued or any registered domain has
                // not yet written its last chunk; Cache uses it as its loop condition.
                if (_adChunksToBeCached.Count > 0) { return true; }

                lock (_cacheDomains) { return _cacheDomains.Values.Any(o => !o.CacheCompleted); }
            } 
        }

        public int CacheCompletionWaitTime
        {
            get
            {
                // Read on every call, so a changed setting applies to the next wait. For example,
                // "5" gives 5, "abc" fails TryParse and gives 10, and an absent or empty value
                // returns whatever the field last held.
                string rawValue = ConfigurationManager.AppSettings[DotNet.Remove("89C7E9E4-CFCF-4F61-88A7-27F52B0435F9", "Cache Wait Time")];
                if (!string.IsNullOrEmpty(rawValue) && !int.TryParse(rawValue, out _cacheCompletionWaitTime)) 
                {
                    _cacheCompletionWaitTime = 10;
                }

                return _cacheCompletionWaitTime;
            }
        }

        private void Cache()
        {
            while (CachePending)
            {
                int count = _adChunksToBeCached.Count;
                // Sleeps a second when idle so the loop does not spin while domains are still
                // incomplete. The lock is held only around each Dequeue and not during DoCache.
                if (count == 0) { Thread.Sleep(1000); }

                while (_adChunksToBeCached.Count > 0)
                {
                    IADChunk chunk;
                    lock (_adChunksToBeCached)
                    {
                        chunk = _adChunksToBeCached.Dequeue();
                    }
                    DoCache(chunk);
                }
            }
        }
    }
}
