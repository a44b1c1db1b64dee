/*
 * Holds the open handles for writing a cache file as JSON, plus a wait handle. Dispose closes the
 * JSON writer, then the stream writer, then the file, and deletes that file from disk. The wait
 * handle is not touched by Dispose.
 */
using Newtonsoft.Json;
using System;

namespace Talnelio.Common.SPS2007Handler
{
	public class CacheContext : IDisposable
	{
		public System.IO.FileStream		CacheProgressFileHandle { get; set; }
		public System.IO.StreamWriter	CacheWriterStream { get; set; }
		public JsonTextWriter			JsonTextWriter { get; set; }
		public System.Threading.EventWaitHandle	CacheWriteEvent { get; set; }
		/// <summary>
		/// With these settings, properties whose value is null are left out of the serialized JSON.
		/// </summary>
		public JsonSerializerSettings SerializationSettings = new JsonSerializerSettings()
		{
			NullValueHandling = NullValueHandling.Ignore
		};

		public void Dispose() 
		{
			if (this.JsonTextWriter != null)
			{
				this.JsonTextWriter.Close();
				this.JsonTextWriter = null;
			}

			if (this.CacheWriterStream != null)
			{
				this.CacheWriterStream.Close();
				this.CacheWriterStream.Dispose();
				this.CacheWriterStream = null;
			}

			// The file is closed before it is deleted. A failed delete is ignored, and each
			// property is set to null so that a second Dispose call skips it.
			if (this.CacheProgressFileHandle != null)
			{
				this.CacheProgressFileHandle.Close();
				this.CacheProgressFileHandle.Dispose();

				// RemoveThe Cache File
				try { System.IO.File.Delete(this.CacheProgressFileHandle.Name); } catch {}

				this.CacheProgressFileHandle = null;
			}
		}
	}
}
