/*
 * Holds the open cache progress file, the writers stacked on it and a shared cache-write event.
 * Dispose tears these down with the writers first and the file last, then deletes the file.
 */
using System;
using System.IO;

namespace Talnelio.Common.ActiveDirectory
{
    using Newtonsoft.Json;
    using System.Threading;

    public class CacheContext : IDisposable
    {
        public FileStream CacheProgressFileHandle { get; set; }
        public StreamWriter CacheWriterStream { get; set; }
        public JsonTextWriter JsonTextWriter { get; set; }

		public JsonSerializerSettings SerializationSettings = new JsonSerializerSettings
		                                                      	{
		                                                      		NullValueHandling = NullValueHandling.Ignore
		                                                      	};

        public EventWaitHandle CacheWriteEvent { get; set; }

        public void Dispose()
        {
            // Closing the outermost writer first lets buffered JSON flush down the stack before
            // the file beneath it is closed.
            if (JsonTextWriter != null) 
            { 
                JsonTextWriter.Close(); 
                JsonTextWriter = null; 
            }

            if (CacheWriterStream != null) { CacheWriterStream.Close(); CacheWriterStream.Dispose(); CacheWriterStream = null; }
            if (CacheProgressFileHandle != null) 
            { 
                CacheProgressFileHandle.Close(); CacheProgressFileHandle.Dispose();
                try
                {
                    // Name is still readable after the stream is closed, and a failed delete is
                    // ignored so Dispose still clears the property.
                    File.Delete(CacheProgressFileHandle.Name);
                }
                catch
                {
                }

                CacheProgressFileHandle = null; 
            }
        }
    }
}
