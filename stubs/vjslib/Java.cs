// Stand-in for vjslib (the J# runtime): the few java.io / java.util types the LiveLink exporter names.
// Streams read characters from a string; Date prints itself in GMT.
using System;
using System.Globalization;

namespace java.io
{
    public abstract class InputStream
    {
        /// <summary>Next character as 0..65535, or -1 at the end.</summary>
        public abstract int read();
    }

    /// <summary>Reads the characters of a string.</summary>
    public class StringBufferInputStream : InputStream
    {
        private readonly string _buffer;
        private int _pos;

        public StringBufferInputStream(string s)
        {
            _buffer = s ?? string.Empty;
        }

        public override int read()
        {
            return _pos < _buffer.Length ? _buffer[_pos++] : -1;
        }
    }

    /// <summary>An input stream that can take back the characters it gave.</summary>
    public class PushbackInputStream : InputStream
    {
        private readonly InputStream _in;
        private readonly System.Collections.Generic.Stack<int> _back = new System.Collections.Generic.Stack<int>();

        public PushbackInputStream(InputStream input)
        {
            _in = input;
        }

        public override int read()
        {
            return _back.Count > 0 ? _back.Pop() : _in.read();
        }

        public void unread(int b)
        {
            _back.Push(b);
        }
    }
}

namespace java.util
{
    public class Date
    {
        private readonly DateTime _utc;

        public Date(DateTime value)
        {
            _utc = value.ToUniversalTime();
        }

        public string toGMTString()
        {
            return _utc.ToString("d MMM yyyy HH:mm:ss", CultureInfo.InvariantCulture) + " GMT";
        }

        public override string ToString()
        {
            return _utc.ToLocalTime().ToString("ddd MMM dd HH:mm:ss yyyy", CultureInfo.InvariantCulture);
        }
    }
}
