/*
 * Pairs columns of one schema table with new values and renders them as text: the table, each
 * column name with its value, and an optional condition. The constructors funnel into the
 * four-argument one, which validates the arrays and records the column-value pairs in order.
 * ToString then converts and encodes each plain value inline, and routes parameter objects and
 * byte arrays through CmdParameters.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Text;

namespace Talnelio.Common.Db.SqlOM
{
    public class SqlUpdateStatement : SqlStatement
    {
        /// <summary>
        /// ListDictionary keeps insertion order, so the assignments render in column order; adding
        /// the same column twice makes Add throw.
        /// </summary>
        protected ListDictionary _fieldValues = new ListDictionary();


        public SqlUpdateStatement(DbSchemaTable dbTable, object[] values)
            : this(dbTable, null, values)
        {
        }

        public SqlUpdateStatement(DbSchemaTable dbTable, DbSchemaColumn column, object value)
            : this(dbTable, new DbSchemaColumn[] { column }, new object[] { value }, null)
        {
        }

        /// <summary>
        /// The condition is built on conditionColumn's own table, so a null conditionColumn fails
        /// here before any argument check runs.
        /// </summary>
        public SqlUpdateStatement(DbSchemaTable dbTable, DbSchemaColumn column, object value, DbSchemaColumn conditionColumn, object conditionValue)
            : this(dbTable, new DbSchemaColumn[] { column }, new object[] { value }, new SqlSimpleCondition(new SqlFieldExpression(new SqlRealTable(conditionColumn.DbTable), conditionColumn), conditionValue))
        {
        }

        public SqlUpdateStatement(DbSchemaTable dbTable, DbSchemaColumn[] columns, object[] values)
            : this(dbTable, columns, values, null)
        {
        }

        public SqlUpdateStatement(DbSchemaTable dbTable, DbSchemaColumn column, object value, SqlCondition condition)
            : this(dbTable, new DbSchemaColumn[] { column }, new object[] { value }, condition)
        {
        }

        public SqlUpdateStatement(DbSchemaTable dbTable, DbSchemaColumn[] columns, object[] values, DbSchemaColumn conditionColumn, object conditionValue)
            : this(dbTable, columns, values, new SqlSimpleCondition(new SqlFieldExpression(new SqlRealTable(conditionColumn.DbTable), conditionColumn), conditionValue))
        {
        }

        public SqlUpdateStatement(DbSchemaTable dbTable, DbSchemaColumn[] columns, object[] values, SqlCondition condition)
            : base(new SqlRealTable(dbTable), condition)
        {
            if (values == null)
                throw new ArgumentNullException(df.bxy(104270));
            if (values.Length == 0)
                throw new ArgumentException(df.bxy(104311), df.bxy(104270));

            // With no columns, the values map by position onto every column of dbTable, so a
            // three-column table needs exactly three values.
            if (columns == null)
            {
                if (values.Length != dbTable.Columns.Length)
                    throw new ArgumentException(df.bxy(104212), df.bxy(104270));

                for (int i = 0; i < values.Length; i++)
                    _fieldValues.Add(dbTable.Columns[i], values[i]);
            }
            else
            {
                if (values.Length != columns.Length)
                    throw new ArgumentException(df.bxy(104200));

                for (int i = 0; i < columns.Length; i++)
                {
                    // Each column's DbTable must equal dbTable, or the constructor throws.
                    if (columns[i].DbTable != dbTable)
                        throw new ArgumentException(df.bxy(104148));
                    _fieldValues.Add(columns[i], values[i]);
                }
            }
        }

        /// <summary>
        /// Rendering adds entries to CmdParameters as a side effect, so repeated calls overwrite
        /// the same keys rather than adding new ones.
        /// </summary>
        public override string ToString()
        {
            string colParameterName;
            bool first;

            if (_table == null)
                throw new InvalidOperationException();

            StringBuilder updateStatement = new StringBuilder();

            updateStatement.Append(df.bxy(104131)).Append((_table).ToString());
            updateStatement.Append(df.bxy(104133));

            first = true;
            foreach (DictionaryEntry de in _fieldValues)
            {
                if (!first) updateStatement.Append(df.bxy(34278));
                object colValue = de.Value;
                // Plain values are converted to the column's DbType with Utils.Convert and then
                // encoded inline; a SqlParameterExp is written as its own text and stored under
                // that text in CmdParameters.
                if (!(de.Value is SqlParameterExp))
                {
                    colValue = Utils.Convert(de.Value, ((DbSchemaColumn)de.Key).DbType);
                    colParameterName = SqlExpression.SqlEncodeValue(colValue);
                }
                else
                {
                    colParameterName = de.Value.ToString();
                    _cmdParameters[colParameterName] = de.Value;
                }

                updateStatement.Append(((DbSchemaColumn)de.Key).ColumnName).Append(df.bxy(104139));
                updateStatement.Append(colParameterName);
                // A value that is a byte array after conversion is also stored in CmdParameters,
                // keyed by its encoded text.
                if (colValue is Byte[])
                    _cmdParameters[colParameterName] = colValue;
                first = false;
            }

            // The condition is appended after a fixed string by string concatenation, which calls
            // its ToString.
            if (_condition != null)
                updateStatement.Append(df.bxy(104183) + _condition);

            return updateStatement.ToString();
        }
    }

}
