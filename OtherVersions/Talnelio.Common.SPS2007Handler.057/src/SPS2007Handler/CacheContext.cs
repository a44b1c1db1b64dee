/*
 * Bundles the open handles used to write a JSON cache progress file, plus a named wait handle, so
 * that they can be released together.
 */
using System;
using System.IO;
using System.Threading;
using Newtonsoft.Json;

namespace Talnelio.Common.SPS2007Handler
{
	public class CacheContext : IDisposable
	{
		/// <summary>
		/// JSON written with these settings omits properties whose value is null.
		/// </summary>
		public JsonSerializerSettings SerializationSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
		public FileStream CacheProgressFileHandle { get; set; }
		public StreamWriter CacheWriterStream { get; set; }
		public JsonTextWriter JsonTextWriter { get; set; }
		public EventWaitHandle CacheWriteEvent { get; set; }
		/// <summary>
		/// Perform application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			// Closes from the outermost writer inward: the JSON writer, then the stream writer,
			// then the file stream. Each property is set to null, so a second Dispose call skips
			// whatever has already been released.
			if (JsonTextWriter != null)
			{
				JsonTextWriter.Close();
				JsonTextWriter = null;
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
				try
				{
					// The file is deleted only after its handle has been closed. Any failure to
					// delete is swallowed, so it does not stop disposal.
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
