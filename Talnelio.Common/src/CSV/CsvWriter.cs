/*
 * Writes tabular data as delimited text. WriteToStream emits an optional line of column captions
 * and then every DataRow, with WriteValue deciding per field whether to quote it, and
 * WriteToString runs the same code into a string. ExportCsv appends the public property values of
 * a list of objects to a file, quoting every field. GetCsvColumn and AddCsvRow build
 * caret-separated lines in a StringBuilder with escaping of their own.
 */
using System;
using System.IO;
using System.Text;
using System.Data;
using System.Collections.Generic;
using System.Reflection;

namespace Talnelio.Common.CSV
{
    public static class CsvWriter
    {
        public static string WriteToString(DataTable table,
            bool header, bool quoteAll)
        {
            using (StringWriter s = new StringWriter())
            {
                WriteToStream(s, table, header, quoteAll);
                return s.ToString();
            }
        }

        public static void WriteToStream(TextWriter stream, DataTable table,
            bool header, bool quoteAll)
        {
            if (header)
            {
                // Lines end with a bare LF. A table with no columns writes neither a header nor
                // any line for its rows.
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    WriteValue(stream, table.Columns[i].Caption, quoteAll);
                    if (i < table.Columns.Count - 1)
                        stream.Write(',');
                    else
                        stream.Write('\n');
                }
            }

            foreach (DataRow row in table.Rows)
            {
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    WriteValue(stream, row[i], quoteAll);
                    if (i < table.Columns.Count - 1)
                        stream.Write(',');
                    else
                        stream.Write('\n');
                }
            }
        }

        static void WriteValue(TextWriter stream, object val, bool alwaysQuote)
        {
            // A null value writes nothing, even when alwaysQuote is set. DBNull becomes an empty
            // string through ToString.
            if (val == null)
                return;

            string strValue = val.ToString();

            // Quoting is forced by a quote, comma, LF or CR, and inner quotes are doubled, so
            // a"b,c is written as "a""b,c".
            if (alwaysQuote ||
                strValue.IndexOfAny("\",\x0A\x0D".ToCharArray()) > -1)
            {
                stream.Write("\"" + strValue.Replace("\"", "\"\"") + "\"");
            }
            else
                stream.Write(strValue);
        }

        /// <summary>
        /// 记录导出csv文件
        /// </summary>
        /// <param name="genericList">list</param>
        /// <param name="exportHeaders">list反射属性</param>
        public static void ExportCsv<T>(List<T> genericList, string fileName, Dictionary<string, string> exportHeaders)
        {
            var strBuilder = new StringBuilder();
            // The output begins with an empty line before the header. The file is opened in append
            // mode, so repeated exports stack up, each one after a blank line.
            strBuilder.AppendLine("");
            var columnNames = string.Empty;
            var propertys = typeof (T).GetProperties();
            for (var i = 0; i < propertys.Length; i++)
            {
                var name = string.Empty;
                var prop = propertys[i];
                // The header uses the mapped display name when it is present and not empty;
                // otherwise it uses the property name.
                exportHeaders.TryGetValue(prop.Name, out name);
                columnNames += string.IsNullOrEmpty(name)
                    ? "\"" + prop.Name + "\","
                    : "\"" + name + "\",";
            }
            // Removes the comma left after the last header.
            columnNames = columnNames.Substring(0, columnNames.Length - 1);
            strBuilder.AppendLine(columnNames);
            using (var writer = new StreamWriter(fileName, true))
            {
                writer.Write(strBuilder.ToString());
                foreach (var item in genericList)
                {
                    strBuilder = new StringBuilder();
                    var columnValues = string.Empty;
                    // Each item writes its public property values in the order GetProperties
                    // returns them, one line per item.
                    var propertys1 = typeof (T).GetProperties();
                    for (var i = 0; i < propertys1.Length; i++)
                    {
                        var prop = propertys1[i];
                        // Values are quoted with inner quotes doubled; a null property
                        // writes as "".
                        columnValues += "\"" + (prop.GetValue(item, null) + "").Replace("\"", "\"\"") + "\",";
                    }
                    columnValues = columnValues.Substring(0, columnValues.Length - 1);
                    strBuilder.AppendLine(columnValues);
                    writer.Write(strBuilder.ToString());
                }
                writer.Close();
            }
        }

        /// <summary>
        /// 返回一个csv格式的列
        /// </summary>
        public static string GetCsvColumn(string value, string delimiter = ",")
        {
            // Null or empty input gives an empty string.
            if (String.IsNullOrEmpty(value))
                return string.Empty;

            // Only a quote or the delimiter triggers quoting, and line breaks are left as they
            // are. For example, with delimiter ^ the value a"b^c becomes "a''b\^c".
            if (value.Contains("\"") || value.Contains(delimiter))
            {
                //双引号暂时用两个单引号代替
                var csvValue = value.Replace("\"", "''").Replace(delimiter, "\\" + delimiter);
                return "\"" + csvValue + "\"";
            }
                
            return value;
        }

        /// <summary>
        /// 向StringBuilder中添加一行csv格式的数据
        /// </summary>
        public static StringBuilder AddCsvRow(StringBuilder builder, params object[] args)
        {
            // Returns the same builder so calls can be chained. With no arguments it appends only
            // a line break, and no separator follows the last field.
            for (int i = 0; i < args.Length; i++)
            {
                // Fields are caret-separated; a null argument writes an empty field.
                string s = GetCsvColumn(args[i] + "", "^");

                builder.Append(s);
                if (i < args.Length - 1)
                {

                    builder.Append("^");
                }
            }
            builder.AppendLine();
            return builder;
        }
    }
}
