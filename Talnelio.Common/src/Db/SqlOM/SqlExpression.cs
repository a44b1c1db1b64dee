using System;
using System.Data.Common;

namespace Talnelio.Common.Db.SqlOM
{
    /// <summary>
    /// The building block of any 'SqlOM' query portion.
    /// Represent any SQL value expression, such as: SQL function call,
    /// SQL arythmetic expression, column name, value literal
    /// </summary>
    public abstract class SqlExpression
    {
        public static String SqlEncodeValue(String s)
        {
            // Wraps the text in quotes and doubles any embedded quote, so it stays one literal; a
            // null string throws.
            return df.bxy(28613) + s.Replace(df.bxy(28613), df.bxy(104093)) + df.bxy(28613);
        }

        /// <summary>Encodes a value of any type as its invariant text.</summary>
        public static String SqlEncodeValue(object value)
        {
            return SqlEncodeValue(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
