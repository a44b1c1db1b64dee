/*
 * Wraps another stream and passes reads, writes, seeking, position and flushing straight through
 * to it, while letting the caller fix the value that Length reports. Length comes from the
 * override when one was given and from the wrapped stream otherwise. Closing the wrapper also
 * closes the wrapped stream.
 */
using System;
using System.IO;

internal class LengthOverrideStream : System.IO.Stream {
	private Stream innerStream;
	private long? lengthOverride;

	public LengthOverrideStream(Stream stream) : this(stream, null) {
	}

	/// <summary>
	/// A null stream is rejected, and so is a zero or negative length. A null length passes because
	/// the lifted comparison with null is false, which leaves Length to the wrapped stream.
	/// </summary>
	public LengthOverrideStream(Stream stream, long? length) {
		if (stream == null) {
			throw new ArgumentNullException(ResourceStrings.zm(79130));
		}
		if (length <= 0L) {
			throw new ArgumentOutOfRangeException(ResourceStrings.zm(79133), ResourceStrings.zm(79118));
		}
		innerStream = stream;
		lengthOverride = length;
	}

	public override long Seek(long offset, System.IO.SeekOrigin origin) {
		if (innerStream.CanSeek) {
			return innerStream.Seek(offset, origin);
		}
		return 0L;
	}

	public override void Close() {
		Dispose(true);
		System.GC.SuppressFinalize(this);
	}

	protected override void Dispose(bool disposing) {
		try {
			// The wrapped stream is closed only on explicit disposal. The finally block clears the
			// reference and runs the base disposal even if closing throws.
			if (disposing && innerStream != null) {
				innerStream.Close();
			}
		} finally {
			innerStream = null;
			base.Dispose(disposing);
		}
	}

	public override int Read(byte[] buffer, int offset, int count) {
		return innerStream.Read(buffer, offset, count);
	}

	public override long Position {
		get {
			return innerStream.Position;
		}
		set {
			innerStream.Position = value;
		}
	}

	public override bool CanRead {
		get {
			return innerStream.CanRead;
		}
	}

	public override bool CanWrite {
		get {
			return innerStream.CanWrite;
		}
	}

	public override bool CanSeek {
		get {
			return innerStream.CanSeek;
		}
	}

	public override void Flush() {
		innerStream.Flush();
	}

	public override long Length {
		get {
			// Example: an override of 1024 reports 1024 whatever the wrapped stream holds; without
			// an override, the wrapped stream's own Length is returned.
			if (!lengthOverride.HasValue) {
				return innerStream.Length;
			}
			return lengthOverride.Value;
		}
	}

	public override void SetLength(long value) {
		innerStream.SetLength(value);
	}

	public override void Write(byte[] buffer, int offset, int count) {
		innerStream.Write(buffer, offset, count);
	}
}
