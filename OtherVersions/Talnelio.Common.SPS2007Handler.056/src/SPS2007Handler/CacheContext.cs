using System;
using Newtonsoft.Json;
using System.IO;
using System.Threading;
using Newtonsoft.Json.Linq;
using Microsoft.SharePoint;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Holds the per-library cache file, its writer chain and the signal used to feed the writer
    /// thread; Dispose releases all of them and deletes the file.
    /// </summary>
    public class CacheContext : IDisposable
    {
        /// <summary>
        /// Handle to the cache file (being written by the cache thread, while being read by writer thread)
        /// </summary>
        private FileStream cacheProgressFileHandle;

        /// <summary>
        /// Used by cache thread to write the cache files being read by writer thread
        /// </summary>
        private StreamWriter streamCacheWriter;

        /// <summary>
        /// Json writer used to write json objects to stream
        /// </summary>
        private JsonTextWriter jsonTextWriter;

        /// <summary>
        /// Used to Sync with writer thread and signal arrival of new cache "row"
        /// </summary>
        private EventWaitHandle eventWaitHandle;

        /// <summary>
        /// Provides the json serialization setting used by all downstream code, reside inside cache context as we
        /// have one cache context per document library (cuncurently) so each thread can have it's own way to serialize.
        /// </summary>
        public JsonSerializerSettings SerializationSettings = new JsonSerializerSettings()
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        public FileStream CacheProgressFileHandle
        {
            get
            {
                return this.cacheProgressFileHandle;
            }
            set
            {
                this.cacheProgressFileHandle = value;
            }
        }

        public StreamWriter CacheWriterStream
        {
            get
            {
                return this.streamCacheWriter;
            }
            set
            {
                this.streamCacheWriter = value;
            }
        }

        public JsonTextWriter JsonTextWriter
        {
            get
            {
                return this.jsonTextWriter;
            }
            set
            {
                this.jsonTextWriter = value;
            }
        }

        public EventWaitHandle CacheWriteEvent
        {
            get
            {
                return this.eventWaitHandle;
            }
            set
            {
                this.eventWaitHandle = value;
            }
        }

        public void Dispose()
        {
            // Close from the outermost writer inward, JSON writer first, then stream writer, then
            // file, so buffered data is flushed before the layers underneath are closed.
            if (this.JsonTextWriter != null)
            {
                this.JsonTextWriter.Close();
                this.JsonTextWriter = null;
            }

            if (CacheWriterStream != null)
            {
                CacheWriterStream.Close();
                CacheWriterStream.Dispose();
                CacheWriterStream = null;
            }
            if (CacheProgressFileHandle != null)
            {
                CacheProgressFileHandle.Close();
                CacheProgressFileHandle.Dispose();
                // Name can still be read after the stream is disposed; a failed delete is
                // swallowed so disposal always goes on to clear the field.
                try { File.Delete(CacheProgressFileHandle.Name); }
                catch { }
                CacheProgressFileHandle = null;
            } 
        }
    }
}
