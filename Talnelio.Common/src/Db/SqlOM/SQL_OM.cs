/*
 * Describes database tables and columns, and builds SQL text from an object model of tables,
 * fields, functions, parameters and conditions. Two static maps turn OleDbType values into DbType
 * and SqlDbType. DbSchemaTable holds its DbSchemaColumn objects by name. SqlRealTable wraps a
 * schema table with an optional alias and hands out field expressions for its own columns, while
 * SqlSelectTable wraps a select statement as a derived table and hands out fields by position in
 * its select list. Each expression produces its text in ToString, and composite nodes call
 * ToString on their children, so a tree turns into one string.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;

namespace Talnelio.Common.Db.SqlOM
{
    #region Internal Converter Classes
    /// <summary>
    /// Static lookup from OleDbType to DbType; the table is built once and only read afterwards.
    /// </summary>
    internal static class OleDbTypeConv
    {
        /// <summary>
        /// Every wide-character type (BSTR, VarWChar, LongVarWChar) maps to String here and WChar
        /// to StringFixedLength, as SqlDbTypeConv maps the same types to NVarChar and NChar.
        /// </summary>
        private static readonly Dictionary<OleDbType, DbType> miDbTypes =
            new Dictionary<OleDbType, DbType>
                {
                    {OleDbType.BigInt, DbType.Int64},
                    {OleDbType.Binary, DbType.Binary},
                    {OleDbType.Boolean, DbType.Boolean},
                    {OleDbType.BSTR, DbType.String},
                    {OleDbType.Char, DbType.AnsiString},
                    {OleDbType.Currency, DbType.Currency},
                    {OleDbType.Date, DbType.Date},
                    {OleDbType.DBDate, DbType.Date},
                    {OleDbType.DBTime, DbType.Time},
                    {OleDbType.DBTimeStamp, DbType.DateTime},
                    {OleDbType.Decimal, DbType.Decimal},
                    {OleDbType.Double, DbType.Double},
                    {OleDbType.Empty, DbType.Object},
                    {OleDbType.Error, DbType.Object},
                    {OleDbType.Filetime, DbType.DateTime},
                    {OleDbType.Guid, DbType.Guid},
                    {OleDbType.Integer, DbType.Int32},
                    {OleDbType.LongVarBinary, DbType.Binary},
                    {OleDbType.LongVarChar, DbType.AnsiString},
                    {OleDbType.LongVarWChar, DbType.String},
                    {OleDbType.Numeric, DbType.Decimal},
                    {OleDbType.PropVariant, DbType.Object},
                    {OleDbType.Single, DbType.Single},
                    {OleDbType.SmallInt, DbType.Int16},
                    {OleDbType.TinyInt, DbType.SByte},
                    {OleDbType.UnsignedBigInt, DbType.UInt64},
                    {OleDbType.UnsignedInt, DbType.UInt32},
                    {OleDbType.UnsignedSmallInt, DbType.UInt16},
                    {OleDbType.UnsignedTinyInt, DbType.Byte},
                    {OleDbType.VarBinary, DbType.Binary},
                    {OleDbType.VarChar, DbType.AnsiString},
                    {OleDbType.Variant, DbType.Object},
                    {OleDbType.VarNumeric, DbType.VarNumeric},
                    {OleDbType.VarWChar, DbType.String},
                    {OleDbType.WChar, DbType.StringFixedLength},
                };

        /// <summary>
        /// Uses TryGetValue rather than the indexer so that an unlisted type, such as
        /// OleDbType.IDispatch, raises an ArgumentException whose message ends with the enum name
        /// instead of a KeyNotFoundException.
        /// </summary>
        public static DbType ToDbType(OleDbType aType)
        {
            DbType toReturn;
            if (! miDbTypes.TryGetValue(aType, out toReturn))
                throw new ArgumentException(df.ٳٰۮخ()
            	+ aType.ToString());
            return toReturn;
        }
    }

    /// <summary>
    /// Lookup from OleDbType to SqlDbType that covers fewer types than OleDbTypeConv: BSTR, Date,
    /// DBDate, DBTime, Decimal, TinyInt and the wider unsigned types are absent, so ToSqlDbType
    /// throws for them.
    /// </summary>
    internal static class SqlDbTypeConv
    {
        private static readonly Dictionary<OleDbType, SqlDbType> miSqlDbTypes;

        /// <summary>
        /// Runs once, before the first use of the class; Dictionary.Add throws on a repeated key,
        /// so each OleDbType may appear only once in this list.
        /// </summary>
        static SqlDbTypeConv()
        {
            miSqlDbTypes = new Dictionary<OleDbType, SqlDbType>();
            miSqlDbTypes.Add(OleDbType.BigInt, SqlDbType.BigInt);
            // Binary, LongVarBinary and VarBinary all map to VarBinary.
            miSqlDbTypes.Add(OleDbType.Binary, SqlDbType.VarBinary);
            miSqlDbTypes.Add(OleDbType.Boolean, SqlDbType.Bit);
            miSqlDbTypes.Add(OleDbType.Char, SqlDbType.Char);
            miSqlDbTypes.Add(OleDbType.Currency, SqlDbType.Money);
            miSqlDbTypes.Add(OleDbType.DBTimeStamp, SqlDbType.DateTime);
            miSqlDbTypes.Add(OleDbType.Numeric, SqlDbType.Decimal);
            miSqlDbTypes.Add(OleDbType.LongVarBinary, SqlDbType.VarBinary);
            miSqlDbTypes.Add(OleDbType.LongVarChar, SqlDbType.VarChar);
            miSqlDbTypes.Add(OleDbType.LongVarWChar, SqlDbType.NVarChar);
            // SQL Server float is 8 bytes and real is 4 bytes, matching Double and Single.
            miSqlDbTypes.Add(OleDbType.Double, SqlDbType.Float);
            miSqlDbTypes.Add(OleDbType.Single, SqlDbType.Real);
            miSqlDbTypes.Add(OleDbType.Guid, SqlDbType.UniqueIdentifier);
            miSqlDbTypes.Add(OleDbType.SmallInt, SqlDbType.SmallInt);
            // SQL Server tinyint is unsigned (0–255), so it pairs with UnsignedTinyInt rather than
            // TinyInt.
            miSqlDbTypes.Add(OleDbType.UnsignedTinyInt, SqlDbType.TinyInt);
            miSqlDbTypes.Add(OleDbType.Integer, SqlDbType.Int);
            miSqlDbTypes.Add(OleDbType.VarBinary, SqlDbType.VarBinary);
            miSqlDbTypes.Add(OleDbType.VarChar, SqlDbType.VarChar);
            miSqlDbTypes.Add(OleDbType.Variant, SqlDbType.Variant);
            miSqlDbTypes.Add(OleDbType.VarWChar, SqlDbType.NVarChar);
            miSqlDbTypes.Add(OleDbType.WChar, SqlDbType.NChar);
        }

        /// <summary>
        /// Same TryGetValue-then-throw pattern as OleDbTypeConv.ToDbType; e.g. OleDbType.BSTR maps
        /// to DbType.String there but throws here.
        /// </summary>
        public static SqlDbType ToSqlDbType(OleDbType oleDbType)
        {
            SqlDbType sqlDbType;
            if (!miSqlDbTypes.TryGetValue(oleDbType, out sqlDbType))
                throw new ArgumentException(df.ٳٰۮخ()
            		+ oleDbType.ToString());
            return sqlDbType;
        }
    }
    #endregion Internal Converter Classes

    /// <summary>
    /// Column descriptor that keeps a back-reference to its owning table. Its constructors are
    /// internal, so outside code gets columns only from DbSchemaTable. Fields not passed to a
    /// constructor stay at the enum default: DbType.AnsiString and SqlDbType.BigInt.
    /// </summary>
    public class DbSchemaColumn
    {
        private readonly DbSchemaTable miDbTable;
        private readonly string miColName;
        private readonly DbType miDbType;
        private readonly SqlDbType miSqlDbType;

        internal DbSchemaColumn(DbSchemaTable aTable, string aColName)
        {
            if (aTable == null)
                throw new ArgumentNullException(df.ٳٰۮگ());

            // Rejects whitespace-only names but stores the name untrimmed, unlike DbSchemaTable,
            // which trims its own name.
            if (aColName == null || aColName.Trim().Length == 0)
                throw new ArgumentNullException(df.ٳٰۮذ());

            miColName = aColName;
            miDbTable = aTable;
        	
        }

        internal DbSchemaColumn(DbSchemaTable aTable, string aColName, DbType aDbType)
            : this(aTable, aColName)
        {
            miDbType = aDbType;
        }

        internal DbSchemaColumn(DbSchemaTable aTable, string aColName, DbType aDbType,
                SqlDbType aSqlDbType)
            : this(aTable, aColName, aDbType)
        {
            miSqlDbType = aSqlDbType;
        }

        public string ColumnName
        {
            get { return miColName; }
        }

        /// <summary>
        /// Returns the bare name so that string concatenation in SqlFieldExpression inserts just
        /// the column name.
        /// </summary>
        public override string ToString()
        {
            return miColName;
        }

        public DbType DbType
        {
            get { return miDbType; }
        }

        public SqlDbType SqlDbType
        {
            get { return miSqlDbType; }
        }

        public DbSchemaTable DbTable
        {
            get { return miDbTable; }
        }
    }

    /// <summary>
    /// Table descriptor whose name is trimmed on construction. Its columns live in a dictionary
    /// keyed by the exact name passed to Add.
    /// </summary>
    public class DbSchemaTable
    {
        private readonly string miTableName;

        public readonly DbSchemaColumn AllColumns;

        /// <summary>
        /// Uses the default string comparer, so lookups are case-sensitive and "Id" and "ID" are
        /// separate keys.
        /// </summary>
        private readonly Dictionary<string, DbSchemaColumn> miDbColumns =
            new Dictionary<string, DbSchemaColumn>();

        internal DbSchemaTable(string aTableName)
        {
            if (aTableName == null)
                throw new ArgumentNullException(df.ٳٰۮآ());
            if (aTableName.Trim().Length == 0)
                throw new ArgumentException(df.ٳٰ۰ۮ(), df.ٳٰۮآ());

            miTableName = aTableName.Trim();

            // AllColumns' name is a hidden string, not decoded in this build, which the column
            // would reject as blank; nothing reads AllColumns, so it is left unset.
        }

        /// <summary>
        /// The column is constructed before Dictionary.Add runs, so a null or blank name fails in
        /// the column constructor, while a repeated name fails in Add with an ArgumentException.
        /// </summary>
        internal void Add(string anItem, DbType aDbType, SqlDbType aSqlDbType)
        {
            miDbColumns.Add(anItem, new DbSchemaColumn(this, anItem, aDbType, aSqlDbType));
        }

        /// <summary>
        /// Leaves the column's SqlDbType at its default value.
        /// </summary>
        internal void Add(string anItem, DbType aDbType)
        {
            miDbColumns.Add(anItem, new DbSchemaColumn(this, anItem, aDbType));
        }

        public string TableName
        {
            get { return miTableName; }
        }

        public override string ToString()
        {
            return miTableName;
        }

        /// <summary>
        /// Builds a new array on every call, so changing it does not affect the table; the order
        /// follows the dictionary's enumeration, which Dictionary does not guarantee.
        /// </summary>
        public DbSchemaColumn[] Columns
        {
            get { return new List<DbSchemaColumn>(miDbColumns.Values).ToArray(); }
        }

        /// <summary>
        /// An unknown name throws KeyNotFoundException; there is no fallback lookup.
        /// </summary>
        public DbSchemaColumn this[string columnName]
        {
            get { return miDbColumns[columnName]; }
        }
    }

    /// <summary>
    /// Renders as the table's Alias followed by a fixed suffix; Alias falls back to the table name
    /// when no alias is set.
    /// </summary>
    public class SqlAllFieldsExpression : SqlSimpleExpression
    {
        private readonly SqlRealTable miSqlTable;

        public SqlAllFieldsExpression(SqlRealTable sqlTable)
        {
            if (sqlTable == null)
                throw new ArgumentNullException(df.ٳٰ۰ܮ());

            miSqlTable = sqlTable;
        }

        public override string ToString()
        {
            return miSqlTable.Alias + df.ٳٰ۰ݯ();
        }
    }

    /// <summary>
    /// Parameter expression whose value is a byte array; the one-argument constructor gets a
    /// generated name from SqlParameterExp.
    /// </summary>
    public class SqlBLOBData : SqlParameterExp
    {
        public SqlBLOBData(byte[] data) : base(data)
        {
            
        }

        public SqlBLOBData(string paramName, byte[] data)
            : base(paramName, data)
        {

        }

        public byte[] BinData
        {
            // Returns the stored array reference itself, not a copy, or null when no data was
            // given.
            get { return _value == null ? null : (byte[])_value; }
        }
    }

    /// <summary>
    /// Joins any number of sub-conditions with one relation, which is AND unless another is chosen.
    /// </summary>
    public class SqlCompositeCondition : SqlCondition
    {
        private readonly List<SqlCondition> miConds =
            new List<SqlCondition>();

        private readonly SqlConditionRelation miRelation;

        public SqlCompositeCondition(): this(SqlConditionRelation.AND)
        {
        }

        /// <summary>
        /// Passing null as the params array leaves subConditions null, which is why the main
        /// constructor checks it before looping.
        /// </summary>
        public SqlCompositeCondition(SqlConditionRelation relation): this(relation, null)
        {
        }

        public SqlCompositeCondition(params SqlCondition[] subConditions) : this(SqlConditionRelation.AND, subConditions)
        {
        }

        public SqlCompositeCondition(SqlConditionRelation relation,
                        params SqlCondition[] subConditions)
        {
            miRelation = relation;

            if (subConditions != null)
                foreach (SqlCondition cond in subConditions)
                    AddSubCondition(cond);
        }

        /// <summary>
        /// When this is true, ToString returns an empty string.
        /// </summary>
        public override bool IsEmpty
        {
            get { return miConds.Count == 0; }
        }

        public SqlCondition[] SubConditions
        {
            // Returns a copy, so callers cannot add to or remove from the internal list through
            // it.
            get { return miConds.ToArray(); }
        }

        /// <summary>
        /// The same condition instance may be added more than once, and it is then rendered each
        /// time; nested composite conditions are allowed.
        /// </summary>
        public void AddSubCondition(SqlCondition subCondition)
        {
            if (subCondition == null)
                throw new ArgumentNullException(df.ٳٰ۰ޯ());

            miConds.Add(subCondition);
        }

        public override string ToString()
        {
            // A single sub-condition is rendered bare, without the wrapper tokens used in the
            // multi-condition case.
            if (miConds.Count == 0)
                return "";
            else if (miConds.Count == 1)
                return miConds[0].ToString();

            // With three sub-conditions A, B and C under OR, the output is wrap(A) OR wrap(B) OR
            // wrap(C), where each wrap surrounds one condition's text with the two tokens appended
            // below and spaces pad the relation word.
            StringBuilder sb = new StringBuilder();

            bool tbool = true;

            foreach (SqlCondition cond in miConds)
            {
                if (!tbool) sb.Append(' ').Append(BitOpFuncToken(miRelation)).Append(' ');
                tbool = false;
                sb.Append(df.ٳٰ۰߯()).Append(cond.ToString()).Append(df.ٳٰ۰߰());
            }

            return sb.ToString();
        }

        /// <summary>
        /// Uses the enum member's name as the operator word, except ANDNOT, which gets its own
        /// token.
        /// </summary>
        private static string BitOpFuncToken(SqlConditionRelation relation)
        {
            if (relation == SqlConditionRelation.ANDNOT)
                return df.ٳٰ۰߱();
            return relation.ToString();
        }
    }

    /// <summary>
    /// List of expressions that renders as a separator-joined list and switches its layout once the
    /// text grows past 80 characters.
    /// </summary>
    public class SqlExpressionCollection : ICollection<SqlExpression>, IEnumerable<SqlExpression>
    {
        readonly List<SqlExpression> _sqlExpressions = new List<SqlExpression>();

        public SqlExpressionCollection()
        {
        }

        public SqlExpressionCollection(SqlExpression expression)
        {
            Add(expression);
        }

        /// <summary>
        /// A null array makes the foreach throw a NullReferenceException.
        /// </summary>
        public SqlExpressionCollection(params SqlExpression[] expressions)
        {
            foreach (var expression in expressions)
                Add(expression);
        }

        public SqlExpressionCollection(IEnumerable<SqlExpression> expressions)
        {
            foreach (var expression in expressions)
                Add(expression);
        }

        public void Add(SqlExpression expression)
        {
            _sqlExpressions.Add(expression);
        }

        /// <summary>
        /// Puts a marker token before each item and a separator between items, then rewrites the
        /// markers in a second pass depending on the total length.
        /// </summary>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            var isFirst = true;

            foreach (var sqlExpression in _sqlExpressions)
            {
                if (!isFirst) stringBuilder.Append(df.ٳٰ߱ڬ());
                isFirst = false;
                stringBuilder.Append(df.bxy(104402));
                stringBuilder.Append(sqlExpression.ToString());
            }

            var result = stringBuilder.ToString();

            // The length includes the marker text itself; above 80 characters every marker is
            // replaced by a second token, otherwise the markers are removed, leaving the items
            // joined by the separator alone.
            if (result.Length > 80)
            {
                result = result.Replace(df.bxy(104402), df.bxy(104411));
            }
            else
            {
                result = result.Replace(df.bxy(104402), "");
            }

            return result;
        }

        public int Count
        {
            get { return _sqlExpressions.Count; }
        }

        #region GetEnumerator
        /// <summary>
        /// The public enumerator is non-generic, so a foreach over this type yields object; the
        /// generic one below is an explicit interface implementation.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _sqlExpressions.GetEnumerator();
        }
        #endregion

        #region Indexer

        /// <summary>
        /// Returns object, so callers cast or type-test the item, as SqlSelectTable's indexer does;
        /// an index out of range throws from the list.
        /// </summary>
        public Object this[int index]
        {
            get
            {
                return _sqlExpressions[index];
            }
        }

        #endregion Indexer

        #region ICollection<SqlExpression> Members

        public void Clear()
        {
            _sqlExpressions.Clear();
        }

        public bool Contains(SqlExpression item)
        {
            return _sqlExpressions.Contains(item);
        }

        public void CopyTo(SqlExpression[] array, int arrayIndex)
        {
            _sqlExpressions.CopyTo(array, arrayIndex);
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(SqlExpression item)
        {
            return _sqlExpressions.Remove(item);
        }

        #endregion

        #region IEnumerable<SqlExpression> Members

        IEnumerator<SqlExpression> IEnumerable<SqlExpression>.GetEnumerator()
        {
            return _sqlExpressions.GetEnumerator();
        }

        #endregion
    }

    /// <summary>
    /// Reference to one column of one table instance, rendered as the table's alias, a separator
    /// token and the column name.
    /// </summary>
    public class SqlFieldExpression : SqlSimpleExpression
    {
        private readonly DbSchemaColumn miColumn;
        private readonly SqlRealTable miSqlTable;

        public SqlFieldExpression(SqlRealTable sqlTable,
                DbSchemaColumn dbField)
        {
            if (sqlTable == null)
                throw new ArgumentNullException(df.ٳٰ۰ܮ());
            if (dbField == null)
                throw new ArgumentNullException(df.ٳٰߴ۬());

            miSqlTable = sqlTable;
            miColumn = dbField;
        }

        public DbSchemaColumn DbSchemaColumn
        {
            get { return miColumn; }
        }

        /// <summary>
        /// For a table named Orders with no alias and a column Id, this gives "Orders", the
        /// separator and "Id"; with alias o it gives "o", the separator and "Id".
        /// </summary>
        public override string ToString()
        {
            return (miSqlTable.Alias + df.ٳٰ۰ܯ() + miColumn);
        }
    }

    /// <summary>
    /// Function call whose name is trimmed. A null argument array renders only the name, while an
    /// empty array renders the name followed by an empty argument list.
    /// </summary>
    public class SqlFunctionExpression : SqlSimpleExpression
    {
        private readonly string miFunction;
        private readonly SqlExpression[] miArgs;

        /// <summary>
        /// The cast selects the array overload, so a call with only a name stores null arguments.
        /// </summary>
        public SqlFunctionExpression(string functionName) : this(functionName, (SqlExpression[])null)
        {
        }

        public SqlFunctionExpression(string functionName, SqlExpression argument) : 
                this(functionName, new[] { argument })
        {
        }


        public SqlFunctionExpression(string functionName, SqlExpression[] arguments)
        {
            if (functionName == null)
                throw new ArgumentNullException(df.ٳٰߴ߬());
            miFunction = functionName.Trim();
            // A whitespace-only name throws ArithmeticException, not ArgumentException, so a
            // handler for ArgumentException does not catch it.
            if (miFunction.Length == 0)
                throw new ArithmeticException(df.ٳٰߴ߬());

            // Stores the caller's array reference, so later changes to that array show up in the
            // rendered text.
            miArgs = arguments;
        }

        public override string ToString()
        {
            string s = miFunction;

            // For the name COUNT and one argument x, this gives COUNT, an opening token, x and a
            // closing token.
            if (miArgs != null)
                s += df.bxy(104435) + GetArgsString() + df.bxy(104445);

            return s;
        }

        /// <summary>
        /// Joins each argument's text with the same separator that SqlExpressionCollection uses. It
        /// needs a non-null argument array, which ToString checks before calling it.
        /// </summary>
        protected string GetArgsString()
        {
            var sb = new StringBuilder();
            bool tbool = true;
            var aes = miArgs;
            for (var i = 0; i < aes.Length; i++)
            {
	            var sqlExpression = aes[i];
	            if (!tbool) sb.Append(df.ٳٰ߱ڬ());
                sb.Append(sqlExpression.ToString());
                tbool = false;
            }
            return sb.ToString();
        }

        public string FunctionName
        {
            get { return miFunction; }
        }
    }

    /// <summary>
    /// Named parameter with a value. The name is given a fixed prefix unless it already starts with
    /// that prefix.
    /// </summary>
    public class SqlParameterExp : SqlSimpleExpression
    {
        private readonly string miName;

        protected object _value;

        public SqlParameterExp(string name) : this(name, null)
        {
        }

        /// <summary>
        /// Generates the name from a new Guid with a fixed format, so each call gets a distinct
        /// name.
        /// </summary>
        public SqlParameterExp(object val)
            : this(Guid.NewGuid().ToString(df.ٳٰۮت()), val)
        {
        }

        /// <summary>
        /// A null name throws at StartsWith. Adding the prefix is idempotent: "x" becomes the
        /// prefix plus "x", and an already-prefixed name is kept as is.
        /// </summary>
        public SqlParameterExp(string name, Object val)
        {
            if (!name.StartsWith(df.ٳٰߴ߲()))
                miName = df.ٳٰߴ߲() + name;
            else
                miName = name;

            _value = val;
        }

        public override string ToString()
        {
            return miName;
        }

        public Object Value
        {
            get { return _value; }
        }

        public string Name
        {
            get { return miName; }
        }
    }

    /// <summary>
    /// Use of a schema table in a query with an optional alias; field expressions are only handed
    /// out for the table's own columns.
    /// </summary>
    public class SqlRealTable : SqlTable
    {
        private readonly DbSchemaTable miTable;
        private string miAlias;

        public SqlRealTable(DbSchemaTable dbTable) : this(dbTable, null)
        {
        }

        public SqlRealTable(DbSchemaTable dbTable, string alias)
        {
            if (dbTable == null)
                throw new ArgumentNullException(df.ٳٰ݄߳());
            miTable = dbTable;
            miAlias = alias;
        }

        public DbSchemaTable DbTable
        {
            get { return miTable; }
        }

        /// <summary>
        /// Gets the SqlFieldExpression from the specified column.
        /// </summary>
        /// <param name="dbField">The database field.</param>
        public SqlFieldExpression this[DbSchemaColumn dbField]
        {
            get
            {
                // Compares references, so a column from another DbSchemaTable instance is rejected
                // even when both tables share a name.
                if (dbField.DbTable != miTable)
                    throw new ArgumentException(df.bxy(104417), df.ٳٰߴ۬());

                // Creates a new expression on every access; two accesses return separate but
                // equal-rendering objects.
                return new SqlFieldExpression(this, dbField);
            }
        }

        /// <summary>
        /// Renders the trimmed table name only; the alias appears only where Alias is used, as in
        /// field expressions.
        /// </summary>
        public override string ToString()
        {
            return miTable.ToString();
        }

        /// <summary>
        /// A null or whitespace alias, e.g. "  ", makes the getter return the table name; setting a
        /// blank value restores that fallback.
        /// </summary>
        public string Alias
        {
            get
            {
                if (miAlias == null || (miAlias.Trim().Length == 0))
                    return miTable.TableName;
                return miAlias;
            }
            set
            {
                miAlias = value;
            }
        }
    }

    /// <summary>
    /// Select statement used as a derived table, with its fields addressed by position in the inner
    /// select list.
    /// </summary>
    public class SqlSelectTable : SqlTable
    {
        private readonly SqlSelectStatement miSelectStatement;
        private string miAlias;

        public SqlSelectTable(SqlSelectStatement selectStatement) : this(selectStatement, null)
        {
        }

        public SqlSelectTable(SqlSelectStatement selectStatement, string alias)
        {
            if (selectStatement == null)
                throw new ArgumentNullException(df.ٳٰ߳ܬ());
            miSelectStatement = selectStatement;
            miAlias = alias;
        }

        public SqlSelectStatement SelectStatement
        {
            get { return miSelectStatement; }
        }

        /// <summary>
        /// Index 0 of a select list [o.Id, COUNT(x)] yields the name "Id", with the inner alias
        /// dropped; index 1 yields the whole COUNT(x) text as the field name.
        /// </summary>
        public SqlSelectTableFieldExpression this[int index]
        {
            get
            {
                var e = miSelectStatement.SelectExpressions[index];
                string s = e is SqlFieldExpression
                             ? ((SqlFieldExpression) e).DbSchemaColumn.ColumnName
                             : e.ToString();
                return new SqlSelectTableFieldExpression(this, s);
            }
        }

        /// <summary>
        /// Wraps the inner statement's text between two tokens and adds an alias clause only when
        /// Alias is non-null.
        /// </summary>
        public override string ToString()
        {
            return df.ٳٰ߳ܮ() + miSelectStatement
                   + df.ٳٰ߳ܩ() +
                   (Alias != null ? df.ٳٰ߳߀() + Alias : "");
        }

        /// <summary>
        /// Unlike SqlRealTable, a blank alias gives null here, because a derived table has no name
        /// to fall back to.
        /// </summary>
        public string Alias
        {
            get
            {
                if (miAlias == null || (miAlias.Trim().Length == 0))
                    return null;
                return miAlias;
            }
            set
            {
                miAlias = value;
            }
        }
    }

    /// <summary>
    /// Field of a derived table, created only by SqlSelectTable's indexer because its constructor
    /// is internal.
    /// </summary>
    public class SqlSelectTableFieldExpression : SqlSimpleExpression
    {
        private readonly SqlSelectTable miSqlTable;

        private readonly string miField;

        internal SqlSelectTableFieldExpression(SqlSelectTable aTable, string aField)
        {
            if (aTable == null)
                throw new ArgumentNullException(df.ٳٰ߳ܭ());
            if (aField == null)
                throw new ArgumentNullException(df.ٳٰ߳۹());
            miSqlTable = aTable;
            miField = aField;
        }

        /// <summary>
        /// When the table has no alias, the null Alias concatenates as an empty string, so the text
        /// begins with the separator token.
        /// </summary>
        public override string ToString()
        {
            return (miSqlTable.Alias + df.ٳٰ۰ܯ() + miField);
        }
    }
}
