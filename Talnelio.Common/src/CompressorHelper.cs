/*
 * Provides GZip compression and decompression for byte arrays, UTF-8 strings and files, with all
 * buffering done in memory. The string helpers encode or decode UTF-8 and delegate to Compress and
 * Decompress. CompressFile streams a file through a GZipStream into memory, and DecompressToFile
 * writes the inflated bytes straight to disk. Each method creates and disposes its own streams,
 * and no state is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.IO.Compression;

namespace Talnelio.Common
{
	public static class CompressorHelper
	{
		public static byte[] Compress(byte[] data)
		{
			using (MemoryStream output = new MemoryStream())
			{
				// Passing true for leaveOpen keeps the MemoryStream alive after the GZipStream is
				// disposed. Disposing the GZipStream flushes the final block and the footer, so
				// ToArray has to run after this using block closes.
				using (GZipStream gzip = new GZipStream(
					output, CompressionMode.Compress, true))
				{
					gzip.Write(data, 0, data.Length);
				}
				return output.ToArray();
			}
		}

		public static byte[] Decompress(byte[] data)
		{
			using (MemoryStream input = new MemoryStream())
			{
				input.Write(data, 0, data.Length);
				// The buffer is rewound to the start so that GZipStream reads the compressed bytes
				// from offset 0 rather than from the end of what was just written.
				input.Position = 0;
				using (MemoryStream output = new MemoryStream())
				{
					using (GZipStream gzip = new GZipStream(
						input, CompressionMode.Decompress, true))
					{
						byte[] buff = new byte[1024];
						// Data is copied in 1024-byte chunks until Read returns 0, which marks the
						// end of the decompressed data.
						Int32 read = gzip.Read(buff, 0, buff.Length);
						while (read > 0)
						{
							output.Write(buff, 0, read);
							read = gzip.Read(buff, 0, buff.Length);
						}
					}
					return output.ToArray();
				}
			}
		}

		public static byte[] CompressString(string str)
		{
			// Null or empty input returns the shared empty array without compressing anything.
			// DecompressString maps an empty array back to "", so an empty string round-trips.
			if (string.IsNullOrEmpty(str))
			{
				return Collection.EmptyArray<byte>.Instance;
			}
			return Compress(System.Text.Encoding.UTF8.GetBytes(str));
		}

		public static string DecompressString(byte[] data)
		{
			if (data == null || data.Length == 0)
			{
				return "";
			}
			byte[] decmpressedData = Decompress(data);
			return System.Text.Encoding.UTF8.GetString(decmpressedData);
		}

		public static byte[] CompressFile(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				throw new ArgumentNullException(("dADaDaDaOuC"));
			}
			if (! File.Exists(path))
			{
				throw new FileNotFoundException(path);
			}
			// The try block only adds a log entry; the bare throw rethrows the original exception
			// with its stack trace intact.
			try
			{
				using (MemoryStream ms = new MemoryStream())
				{
					using (GZipStream zs = new GZipStream(ms, CompressionMode.Compress, true))
					{
						// The file is opened read-only, and it is closed before the GZipStream is
						// flushed and before ToArray reads the result.
						using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
						{
							StreamExtensions.CopyTo(fs, zs);
						}
					}
					return ms.ToArray();
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(("DuAOAOuCADAuODuAOCADAAODDAAODAODADAAODCDuOCADuAO" +
						"CDDDADDOuCADOOODyOCOOADAADADADOuCODuODDDACO"), ("ODOOODO"), path, ex);
				throw;
			}
		}

		public static void DecompressToFile(string targetPath, byte[] compressedData)
		{
			using (MemoryStream input = new MemoryStream())
			{
				input.Write(compressedData, 0, compressedData.Length);
				input.Position = 0;
				// FileMode.Create creates the target file or truncates an existing one before the
				// decompressed bytes are written.
				using (FileStream output = new FileStream(targetPath, FileMode.Create, FileAccess.Write))
				{
					using (GZipStream gzip = new GZipStream(
						input, CompressionMode.Decompress, true))
					{
						byte[] buff = new byte[1024];
						Int32 read = gzip.Read(buff, 0, buff.Length);
						while (read > 0)
						{
							output.Write(buff, 0, read);
							read = gzip.Read(buff, 0, buff.Length);
						}
					}
				}
			}
		}


	}
}
