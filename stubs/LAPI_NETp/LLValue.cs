// Stand-in for the LiveLink API (com.opentext.api): LLValue, the API's one data type (undefined, scalar,
// list, assoc, record or table), with its enumerations, its exceptions and its text form (crack).
// Field names are matched without regard to case. Dates print as D:yyyy/MM/dd:HH:mm:ss.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace com.opentext.api
{
    public class LLIOException : Exception
    {
        public LLIOException(string message) : base(message) { }
    }

    public class LLUnknownFieldException : Exception
    {
        public LLUnknownFieldException(string field) : base("LLValue unknown field name: " + field) { }

        public string getMessage() { return Message; }
    }

    public class LLIllegalOperationException : Exception
    {
        public LLIllegalOperationException(string message) : base(message) { }
    }

    public class LLValue
    {
        public const int LL_UNDEFINED = 0, LL_BOOLEAN = 1, LL_INTEGER = 2, LL_LONG = 3, LL_DOUBLE = 4, LL_STRING = 5,
            LL_DATE = 6, LL_ERROR = 7, LL_LIST = 8, LL_ASSOC = 9, LL_RECORD = 10, LL_TABLE = 11;

        private int _type;
        private object _scalar;
        private List<LLValue> _items;
        private List<string> _names;

        public LLValue() { }

        /// <summary>The value's content: assigning another value's content makes this value hold the same.</summary>
        public object fInstance
        {
            get { return new object[] { _type, _scalar, _items, _names }; }
            set
            {
                var content = (object[])value;
                _type = (int)content[0]; _scalar = content[1]; _items = (List<LLValue>)content[2]; _names = (List<string>)content[3];
            }
        }

        internal static LLValue From(object value)
        {
            var v = value as LLValue;
            if (v != null) return v;
            v = new LLValue();
            if (value == null) return v;
            if (value is bool) { v._type = LL_BOOLEAN; v._scalar = value; }
            else if (value is int) { v._type = LL_INTEGER; v._scalar = value; }
            else if (value is long) { v._type = LL_LONG; v._scalar = value; }
            else if (value is double) { v._type = LL_DOUBLE; v._scalar = value; }
            else if (value is DateTime) { v._type = LL_DATE; v._scalar = value; }
            else { v._type = LL_STRING; v._scalar = value.ToString(); }
            return v;
        }

        internal static LLValue NewRecord() { return new LLValue { _type = LL_RECORD, _items = new List<LLValue>(), _names = new List<string>() }; }
        internal static LLValue NewTable() { return new LLValue { _type = LL_TABLE, _items = new List<LLValue>() }; }
        internal static LLValue NewList() { return new LLValue { _type = LL_LIST, _items = new List<LLValue>() }; }
        internal static LLValue NewError(string message) { return new LLValue { _type = LL_ERROR, _scalar = message }; }

        public int type() { return _type; }
        public bool isDefined() { return _type != LL_UNDEFINED; }
        public bool isUndefined() { return _type == LL_UNDEFINED; }
        public bool isBoolean() { return _type == LL_BOOLEAN; }
        public bool isInteger() { return _type == LL_INTEGER; }
        public bool isLong() { return _type == LL_LONG; }
        public bool isDouble() { return _type == LL_DOUBLE; }
        public bool isString() { return _type == LL_STRING; }
        public bool isDate() { return _type == LL_DATE; }
        public bool isError() { return _type == LL_ERROR; }
        public bool isList() { return _type == LL_LIST; }
        public bool isAssoc() { return _type == LL_ASSOC; }
        public bool isRecord() { return _type == LL_RECORD; }
        public bool isTable() { return _type == LL_TABLE; }
        public bool isPoint() { return false; }
        public bool isSet() { return false; }

        public LLValue setAssoc()
        {
            _type = LL_ASSOC; _scalar = null; _items = new List<LLValue>(); _names = new List<string>();
            return this;
        }

        public LLValue setAssocNotSet() { return setAssoc(); }

        public LLValue setList()
        {
            _type = LL_LIST; _scalar = null; _items = new List<LLValue>(); _names = null;
            return this;
        }

        public LLValue setUndefined()
        {
            _type = LL_UNDEFINED; _scalar = null; _items = null; _names = null;
            return this;
        }

        /// <summary>Takes the content of value (an output parameter is filled this way).</summary>
        public int setValue(LLValue value)
        {
            if (value == null) { setUndefined(); return 0; }
            _type = value._type; _scalar = value._scalar; _items = value._items; _names = value._names;
            return 0;
        }

        /// <summary>Sets a field of an assoc or record, adding it when missing.</summary>
        public int add(string name, object value)
        {
            if (_type != LL_ASSOC && _type != LL_RECORD)
                throw new LLIllegalOperationException("add(name, value) needs an assoc or a record");
            int i = IndexOf(name);
            if (i >= 0) _items[i] = From(value);
            else { _names.Add(name); _items.Add(From(value)); }
            return 0;
        }

        /// <summary>Appends an element to a list (or a row to a table).</summary>
        public int add(LLValue value)
        {
            if (_type != LL_LIST && _type != LL_TABLE)
                throw new LLIllegalOperationException("add(value) needs a list or a table");
            _items.Add(value);
            return 0;
        }

        public int size()
        {
            return _items != null ? _items.Count : 0;
        }

        private int IndexOf(string name)
        {
            if (_names == null) return -1;
            for (int i = 0; i < _names.Count; i++)
                if (string.Equals(_names[i], name, StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }

        public LLValue toValue(string name)
        {
            if (_type != LL_ASSOC && _type != LL_RECORD)
                throw new LLIllegalOperationException("Value is not an assoc or a record");
            int i = IndexOf(name);
            if (i < 0) throw new LLUnknownFieldException(name);
            return _items[i];
        }

        public LLValue toValue(int index)
        {
            if (_items == null) throw new LLIllegalOperationException("Value has no elements");
            if (index < 0 || index >= _items.Count) throw new LLIllegalOperationException("Index out of range: " + index);
            return _items[index];
        }

        public LLValue toValue(int index, string name) { return toValue(index).toValue(name); }

        public int toInteger()
        {
            switch (_type)
            {
                case LL_INTEGER: return (int)_scalar;
                case LL_LONG: return (int)(long)_scalar;
                case LL_DOUBLE: return (int)(double)_scalar;
                case LL_BOOLEAN: return (bool)_scalar ? 1 : 0;
                case LL_STRING: return int.Parse((string)_scalar, CultureInfo.InvariantCulture);
                default: throw new LLIllegalOperationException("Value is not a number");
            }
        }

        public int toInteger(string name) { return toValue(name).toInteger(); }
        public int toInteger(int index) { return toValue(index).toInteger(); }

        public long toLong()
        {
            return _type == LL_LONG ? (long)_scalar : toInteger();
        }

        public double toDouble()
        {
            if (_type == LL_DOUBLE) return (double)_scalar;
            if (_type == LL_STRING) return double.Parse((string)_scalar, CultureInfo.InvariantCulture);
            return toInteger();
        }

        public double toDouble(int index) { return toValue(index).toDouble(); }

        public bool toBoolean()
        {
            if (_type == LL_BOOLEAN) return (bool)_scalar;
            if (_type == LL_STRING) return bool.Parse((string)_scalar);
            return toInteger() != 0;
        }

        public bool toBoolean(string name) { return toValue(name).toBoolean(); }
        public bool toBoolean(int index) { return toValue(index).toBoolean(); }

        public java.util.Date toDate()
        {
            if (_type != LL_DATE) throw new LLIllegalOperationException("Value is not a date");
            return new java.util.Date((DateTime)_scalar);
        }

        public string toString(string name) { return toValue(name).ToString(); }
        public string toString(int index) { return toValue(index).ToString(); }
        public string toString(int index, string name) { return toValue(index).toValue(name).ToString(); }

        public LLValueEnumeration enumerateValues()
        {
            return new LLValueEnumeration(_items ?? new List<LLValue>());
        }

        public LLNameEnumeration enumerateNames()
        {
            if (_type == LL_TABLE && _items.Count > 0) return _items[0].enumerateNames();
            return new LLNameEnumeration(_names ?? new List<string>());
        }

        public override string ToString()
        {
            switch (_type)
            {
                case LL_UNDEFINED: return "?";
                case LL_STRING: return (string)_scalar;
                case LL_ERROR: return "E(" + _scalar + ")";
                case LL_BOOLEAN: return (bool)_scalar ? "true" : "false";
                case LL_DOUBLE: return ((double)_scalar).ToString(CultureInfo.InvariantCulture);
                case LL_DATE: return ((DateTime)_scalar).ToString("'D:'yyyy/MM/dd':'HH:mm:ss", CultureInfo.InvariantCulture);
                case LL_INTEGER:
                case LL_LONG: return Convert.ToString(_scalar, CultureInfo.InvariantCulture);
            }
            var sb = new StringBuilder();
            sb.Append(_type == LL_LIST ? "{" : _type == LL_TABLE ? "T<" : _type == LL_RECORD ? "R<" : "A<1,?,");
            for (int i = 0; i < _items.Count; i++)
            {
                if (i > 0) sb.Append(',');
                if (_names != null) sb.Append(Quote(_names[i])).Append('=');
                sb.Append(_items[i].isString() ? Quote(_items[i].ToString()) : _items[i].ToString());
            }
            sb.Append(_type == LL_LIST ? "}" : ">");
            return sb.ToString();
        }

        private static string Quote(string s)
        {
            return "'" + s.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Reads a value from its text form: ? (undefined), numbers, 'text' or "text", D:yyyy/MM/dd:HH:mm:ss dates,
        /// {a,b} lists and A&lt;1,?,'name'=value,...&gt; assocs (also R&lt;...&gt; records).
        /// </summary>
        public static LLValue crack(LLInputStream stream)
        {
            var value = ReadValue(stream);
            return value;
        }

        private static LLValue ReadValue(LLInputStream s)
        {
            SkipBlanks(s);
            int c = s.Read();
            if (c == -1) return new LLValue();
            if (c == '?') return new LLValue();
            if (c == '\'' || c == '"') return From(ReadQuoted(s, (char)c));
            if (c == '{')
            {
                var list = NewList();
                SkipBlanks(s);
                int n = s.Read();
                if (n == '}') return list;
                s.Unread(n);
                while (true)
                {
                    list._items.Add(ReadValue(s));
                    SkipBlanks(s);
                    n = s.Read();
                    if (n == '}' || n == -1) return list;
                }
            }
            if ((c == 'A' || c == 'R') && s.Peek() == '<')
            {
                s.Read();
                var assoc = c == 'A' ? new LLValue().setAssoc() : NewRecord();
                if (c == 'A')
                {
                    ReadValue(s); Expect(s, ','); ReadValue(s); // the assoc's header: its kind and its default
                    SkipBlanks(s);
                    if (s.Peek() == ',') s.Read();
                }
                while (true)
                {
                    SkipBlanks(s);
                    if (s.Peek() == '>') { s.Read(); return assoc; }
                    if (s.Peek() == -1) return assoc;
                    string name = ReadValue(s).ToString();
                    Expect(s, '=');
                    assoc.add(name, ReadValue(s));
                    SkipBlanks(s);
                    if (s.Peek() == ',') s.Read();
                }
            }
            if (c == 'D' && s.Peek() == ':')
            {
                s.Read();
                string text = ReadToken(s, -1);
                DateTime date;
                if (DateTime.TryParseExact(text, "yyyy/MM/dd':'HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                    return From(date);
                return From("D:" + text);
            }
            string token = ReadToken(s, c);
            int i;
            if (int.TryParse(token, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) return From(i);
            double d;
            if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return From(d);
            if (token == "true" || token == "false") return From(token == "true");
            return From(token);
        }

        private static string ReadToken(LLInputStream s, int first)
        {
            var sb = new StringBuilder();
            if (first != -1) sb.Append((char)first);
            while (true)
            {
                int c = s.Peek();
                if (c == -1 || c == ',' || c == '}' || c == '>' || c == '=') break;
                sb.Append((char)s.Read());
            }
            return sb.ToString().Trim();
        }

        private static string ReadQuoted(LLInputStream s, char quote)
        {
            var sb = new StringBuilder();
            while (true)
            {
                int c = s.Read();
                if (c == -1) break;
                if (c == quote)
                {
                    if (s.Peek() == quote) { s.Read(); sb.Append(quote); continue; }
                    break;
                }
                sb.Append((char)c);
            }
            return sb.ToString();
        }

        private static void SkipBlanks(LLInputStream s)
        {
            while (s.Peek() != -1 && char.IsWhiteSpace((char)s.Peek())) s.Read();
        }

        private static void Expect(LLInputStream s, char c)
        {
            SkipBlanks(s);
            if (s.Read() != c) throw new LLIllegalOperationException("Bad value text: '" + c + "' expected");
        }
    }

    public class LLValueEnumeration
    {
        private readonly List<LLValue> _values;
        private int _pos;

        internal LLValueEnumeration(List<LLValue> values) { _values = values; }

        public bool hasMoreElements() { return _pos < _values.Count; }
        public LLValue nextValue() { return _values[_pos++]; }
        public object nextElement() { return nextValue(); }
    }

    public class LLNameEnumeration
    {
        private readonly List<string> _names;
        private int _pos;

        internal LLNameEnumeration(List<string> names) { _names = names; }

        public bool hasMoreElements() { return _pos < _names.Count; }
        public string nextName() { return _names[_pos++]; }
    }

    /// <summary>The character source LLValue.crack reads from.</summary>
    public class LLInputStream
    {
        private readonly java.io.PushbackInputStream _in;

        public LLInputStream(java.io.PushbackInputStream input) { _in = input; }

        internal int Read() { return _in.read(); }
        internal void Unread(int c) { if (c != -1) _in.unread(c); }
        internal int Peek() { int c = _in.read(); Unread(c); return c; }
    }
}
