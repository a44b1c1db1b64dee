/*
 * Copies all bytes that remain in one stream into another, starting at each stream's current
 * position, in 4096-byte chunks. The public method first checks both streams and then hands off to
 * a private loop.
 */
using System;
using System.IO;

namespace Talnelio.Common
{
    public static class StreamExtensions
    {
        public static void CopyTo(Stream source, Stream destination)
        {
            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }

            // A stream that can neither read nor write is treated as disposed. This check runs
            // before the capability checks, so a disposed stream gets ObjectDisposedException
            // rather than NotSupportedException.
            if (!source.CanRead && !source.CanWrite)
            {
                throw new ObjectDisposedException(null, "source is disposed");
            }

            if (!destination.CanRead && !destination.CanWrite)
            {
                throw new ObjectDisposedException("destination",
                    "destination is disposed");
            }

            if (!source.CanRead)
            {
                throw new NotSupportedException("source does not support reading");
            }

            if (!destination.CanWrite)
            {
                throw new NotSupportedException(
                    "destination does not support writing");
            }
            CopyTo(source, destination, 4096);
        }

        private static void CopyTo(Stream src, Stream dest, int bufferSize)
        {
            int bytesRead;
            var buffer = new byte[bufferSize];
            // Read returns 0 only at the end of the stream, and a short read writes only the bytes
            // it got. For example, 10000 bytes copy as 4096, 4096 and then 1808.
            while ((bytesRead = src.Read(buffer, 0, buffer.Length)) != 0)
                dest.Write(buffer, 0, bytesRead);
        }
    }
}
