/*
 * Turns comma-separated text into string arrays and DataTables. The nested Parser pulls characters
 * from a TextReader through a fixed buffer. ReadNextValue cuts one field at a time and signals
 * where a row ends, and ReadNextRow collects fields until that signal. The Parse overloads feed
 * every row into a DataTable of string columns, optionally naming the columns from the first row.
 * ReadDataFromFile opens a file for Parse and turns failures into a null table plus an error
 * message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Text;
using System.Windows.Forms;
using Talnelio.Common.MessageBoxes;

namespace Talnelio.Common.CSV
{
    public class CsvParser
    {
        /// <summary>
        /// Returns the first row
        /// </summary>
        public static string[] GetNextRow(string row)
        {
            // Only the first row of the string is parsed and the rest is ignored. Null comes back
            // when the string yields no field, for example an empty string.
            using (StringReader sr = new StringReader(row))
            {
                Parser parser = new Parser(sr);
                return parser.ReadNextRow();
            }
        }
        

        public static DataTable Parse(string data, bool headers)
        {
            using (var stream = new StringReader(data))
            {
                return Parse(stream, headers);
            }
        }

        public static DataTable Parse(string data)
        {
            using (var stream = new StringReader(data))
            {
                return Parse(stream);
            }
        }
        public static DataTable Parse(TextReader stream)
        {
            return Parse(stream, false);
        }

        /// <summary>
        /// Returns null when the input holds no row at all. With headers, input that has only a
        /// header row gives a table with columns and no rows.
        /// </summary>
        public static DataTable Parse(TextReader stream, bool headers)
        {
            var parser = new Parser(stream);
            var data = new DataTable();
            var row = parser.ReadNextRow();

            if (row == null) return null;

            if (headers)
            {
                foreach (string header in row)
                {
                    // Blank or already used header names get a generated name, so a header line
                    // a,,a yields the columns a, Column1 and Column2.
                    if (string.IsNullOrEmpty(header) || (data.Columns.Contains(header)))
                    {
                        data.Columns.Add(GetUniqueColumnName(data), typeof (string));
                    }
                    else
                    {
                        data.Columns.Add(header, typeof (string));
                    }
                }

                row = parser.ReadNextRow();
            }

            while (row != null)
            {
                // A row longer than any before it widens the table with generated columns, so no
                // field is dropped. Earlier rows are not given values for the added columns.
                while (row.Length > data.Columns.Count)
                {
                    data.Columns.Add(GetUniqueColumnName(data), typeof (string));
                }
                data.Rows.Add(row);
                row = parser.ReadNextRow();
            }

            return data;
        }
        private static string GetUniqueColumnName(DataTable data)
        {
            // Tries Column1, Column2 and so on, and returns the first name not taken.
            for (int i = 1; ; i++)
            {
                var name = $"Column{i}";
                if (!data.Columns.Contains(name))
                    return name;
            }
        }

        public static DataTable ReadDataFromFile(string fileName, string typeOfMappingsInFile, object sender, out string errorMessage)
        {
            try
            {
                DataTable table;

                // The second argument lets StreamReader pick the encoding from a byte order mark.
                using (StreamReader streamReader = new StreamReader(fileName, true))
                {
                    try
                    {
                        table = Parse(streamReader, true);
                    }
                    catch (Exception exception)
                    {
                        // Any failure while parsing or reading is logged and passed to
                        // MessageBoxManager. The method then returns null with errorMessage set,
                        // so the out parameter is assigned on this path as well.
                        Log.WriteLine(LogLevel.Low, sender, "ReadDataFromFile: CSV parser error in read " + typeOfMappingsInFile + " mappings from file " + fileName, exception);

                        errorMessage = "Error reading file: " + exception.Message;

                        MessageBoxManager.Instance.Show(null,"The file is not in the correct format.\n{0}",exception.Message);

                        return null;
                    }
                }

                errorMessage = string.Empty;

                return table;
            }
            catch (IOException exception)
            {
                // Handles an IOException from opening the file, such as a missing file. Exceptions
                // of other types propagate to the caller.
                errorMessage = exception.Message;
                return null;
            }
        }


        /// <summary>
        /// Keeps reading state between calls, so one instance serves one stream from start to end
        /// and hands out its rows in order.
        /// </summary>
        class Parser
        {
            readonly TextReader _stream;
            /// <summary>
            /// Becomes true once ReadBlock returns no characters.
            /// </summary>
            bool _finished;
            /// <summary>
            /// Set when a field ended at a line break, so the next ReadNextValue returns null to
            /// close the row without consuming input.
            /// </summary>
            bool _sawEol;
            /// <summary>
            /// Unread characters lie from _bufferStart up to _bufferEnd. When the two are equal,
            /// the buffer must be refilled.
            /// </summary>
            int _bufferStart;
            int _bufferEnd;
            readonly char[] _buffer = new char[4096];

            public Parser(TextReader stream)
            {
                _stream = stream;
            }

            public string[] ReadNextRow()
            {
                List<string> row = new List<string>();

                while (true)
                {
                    string value = ReadNextValue();
                    // A null from ReadNextValue ends the row. An empty list means the input is
                    // exhausted, and Parse relies on that null as its stop signal.
                    if (value == null)
                        return row.Count != 0 ? row.ToArray() : null;

                    row.Add(value);
                }
            }
            string ReadNextValue()
            {
                if (_sawEol)
                {
                    _sawEol = false;
                    return null;
                }

                // quoted means the field opened with a double quote. leading means no non-space
                // character has been seen yet. quoteClosed means the opening quote has been
                // matched, after which commas and line breaks end the field again.
                bool quoted = false;
                bool leading = true;
                bool quoteClosed = false;
                StringBuilder result = new StringBuilder();
                while (true)
                {
                    char c = ReadChar(true);

                    // At end of input a pending value is returned, but an empty one is not. A
                    // trailing comma on the last line, or an empty quoted field there, therefore
                    // adds no field.
                    if (_finished)
                    {
                        if (result.Length > 0)
                        {
                            return result.ToString();
                        }
                        return null;
                    }

                    if ((quoteClosed || !quoted) && c == ',')
                    {
                        return result.ToString();
                    }

                    // Inside an open quote, commas and line breaks belong to the value. CR
                    // followed by LF counts as one break, and the peek refills the buffer when
                    // needed.
                    if ((leading || quoteClosed || !quoted) && (c == '\n' || c == '\r'))
                    {
                        _sawEol = true;
                        if (c == '\r' && ReadChar(false) == '\n')
                            ReadChar(true);
                        return result.ToString();
                    }

                    // Spaces before the first character are dropped. Later spaces, including
                    // trailing ones, are kept.
                    if (leading && c == ' ')
                    {
                        continue;
                    }

                    if (leading && c == '"')
                    {
                        quoted = true;
                        leading = false;
                        continue;
                    }

                    if (leading)
                    {
                        leading = false;
                        result.Append(c);
                        continue;
                    }

                    // A doubled quote inside a quoted field yields one quote, so "a""b" reads as
                    // a"b. A single quote closes the field, but any characters after it are still
                    // appended.
                    if (c == '"' && quoted)
                    {
                        if (ReadChar(false) == '"')
                        {
                            result.Append(ReadChar(true));
                        }
                        else
                        {
                            quoteClosed = true;
                        }
                        continue;
                    }

                    // A quote inside an unquoted field is kept as an ordinary character.
                    result.Append(c);
                }
            }
            /// <summary>
            /// With advance false, the method only peeks at the next character without consuming
            /// it. At end of input it returns '\0' and sets _finished, so callers must test
            /// _finished rather than the character.
            /// </summary>
            char ReadChar(bool advance)
            {
                if (_bufferStart >= _bufferEnd)
                {
                    _bufferEnd = _stream.ReadBlock(_buffer, 0, _buffer.Length);
                    if (_bufferEnd == 0)
                    {
                        _finished = true;
                        return '\0';
                    }
                    _bufferStart = 0;
                }

                if (advance)
                    return _buffer[_bufferStart++];
                else
                    return _buffer[_bufferStart];
            }
        }

    }
}
