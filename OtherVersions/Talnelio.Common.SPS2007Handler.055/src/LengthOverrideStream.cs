/*
 * Wraps another stream and passes every read, write, seek, flush and position call straight
 * through, so it behaves like the inner stream. The one difference is Length: when a length was
 * given to the constructor, that value is reported instead of the inner stream's own length.
 * Closing or disposing the wrapper also closes the inner stream.
 */
using System;

using System.IO;
using System.Net.Cache;

using System.Security.Principal;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Talnelio.Common;
using Talnelio.Common.SPS2007Handler.Navigation;

#region class LengthOverrideStream
/// <summary>
/// Length reports the constructor's value when one was given, and otherwise asks the inner stream.
/// </summary>
class LengthOverrideStream : Stream
{
    private Stream stream;
    private long? length;

    public LengthOverrideStream(Stream w)
        : this(w, null)
    {
    }

    /// <summary>
    /// A null length means no override; a supplied length of zero or below throws before any field
    /// is set.
    /// </summary>
    public LengthOverrideStream(Stream w, long? x)
    {
        if (w == null)
            throw new ArgumentNullException("stream");
        if (x.GetValueOrDefault() <= 0L & x.HasValue)
            throw new ArgumentOutOfRangeException("stream", "Length must be non-negative");
        this.stream = w;
        this.length = x;
    }

    /// <summary>
    /// When the inner stream cannot seek, nothing moves and 0 is returned rather than an exception.
    /// </summary>
    public override long Seek(long offset, SeekOrigin origin)
    {
        if (stream.CanSeek)
            return stream.Seek(offset, origin);
        return 0L;
    }

    /// <summary>
    /// Close goes through Dispose(true), so closing the wrapper closes the inner stream as well.
    /// </summary>
    public override void Close()
    {
        this.Dispose(true);
        GC.SuppressFinalize((object)this);
    }

    /// <summary>
    /// The inner stream is closed only on an explicit dispose; the finally block clears the
    /// reference and calls the base dispose even when Close throws.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        try
        {
            if (!disposing || this.stream == null)
                return;
            this.stream.Close();
        }
        finally
        {
            this.stream = (Stream)null;
            base.Dispose(disposing);
        }
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        return this.stream.Read(buffer, offset, count);
    }

    public override long Position
    {
        get
        {
            return this.stream.Position;
        }
        set
        {
            this.stream.Position = value;
        }
    }

    public override bool CanRead
    {
        get
        {
            return this.stream.CanRead;
        }
    }

    public override bool CanWrite
    {
        get
        {
            return this.stream.CanWrite;
        }
    }

    public override bool CanSeek
    {
        get
        {
            return this.stream.CanSeek;
        }
    }

    public override void Flush()
    {
        this.stream.Flush();
    }

    public override long Length
    {
        get
        {
            if (!this.length.HasValue)
                return this.stream.Length;
            return this.length.Value;
        }
    }

    public override void SetLength(long value)
    {
        this.stream.SetLength(value);
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        this.stream.Write(buffer, offset, count);
    }
}
#endregion class LengthOverrideStream
