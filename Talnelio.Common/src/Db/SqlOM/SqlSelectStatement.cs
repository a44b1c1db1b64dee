/*
 * Models a select statement as a list of select expressions, a list of tables, optional where and
 * having conditions, and optional group-by and order-by lists, and renders it as text in ToString.
 * Every constructor ends in Init. Some reach it through the general six-argument constructor; the
 * schema-based ones wrap a DbSchemaTable in a SqlRealTable and turn schema columns into field
 * expressions. When no columns are given, the statement selects all fields of its first table.
 * ToString reads the stored fields directly and needs at least one select expression.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Talnelio.Common.Db.SqlOM
{
    public class SqlSelectStatement : SqlStatement
    {
        /// <summary>
        /// Set only by Init; each constructor shown passes a non-null collection here.
        /// </summary>
        private SqlExpressionCollection columns;
        /// <summary>
        /// Stays null when Init gets no table array, as with the constructor that takes a bare
        /// expression string.
        /// </summary>
        private List<SqlTable> tableList;
        /// <summary>
        /// The group-by, order-by, where and having parts are optional; a null field leaves that
        /// clause out of the text.
        /// </summary>
        private SqlExpressionCollection groupByExpressions;
        private SqlExpressionCollection orderByExpressions;
        private SqlCondition whereCondition;
        private SqlCondition havingCondition;

        public SqlSelectStatement(SqlTable fromTable)
            : this(null, new SqlTable[] { fromTable }, null, null, null, null)
        {
        }

        public SqlSelectStatement(SqlTable fromTable, SqlExpressionCollection orderBy)
            : this(null, new SqlTable[] { fromTable }, null, null, null, orderBy)
        {
        }

        public SqlSelectStatement(SqlExpressionCollection selectExpressions, SqlTable[] fromTables)
            : this(selectExpressions, fromTables, null, null, null, null)
        {
        }


        public SqlSelectStatement(SqlTable fromTable, SqlCondition whereCondition)
            : this(null, new SqlTable[] { fromTable }, whereCondition, null, null, null)
        {
        }

        public SqlSelectStatement(SqlExpression selectExpression, SqlTable fromTable)
            : this(new SqlExpressionCollection(selectExpression), new SqlTable[] { fromTable }, null, null, null, null)
        {
        }

        public SqlSelectStatement(SqlExpression selectExpression, SqlTable fromTable, SqlCondition whereCondition)
            : this(new SqlExpressionCollection(selectExpression), new SqlTable[] { fromTable }, whereCondition, null, null, null)
        {
        }

        public SqlSelectStatement(SqlExpressionCollection selectExpressions, SqlTable[] fromTables, SqlCondition whereCondition)
            : this(selectExpressions, fromTables, whereCondition, null, null, null)
        {
        }

        public SqlSelectStatement(SqlExpressionCollection selectExpressions, SqlTable[] fromTables, SqlCondition whereCondition, SqlExpressionCollection orderByExpressions)
            : this(selectExpressions, fromTables, whereCondition, null, null, orderByExpressions)
        {
        }

        /// <summary>
        /// With no select expressions, the first table is cast to SqlRealTable and all its fields
        /// are selected. In that case fromTables must be non-empty and begin with a SqlRealTable,
        /// or the index or the cast throws.
        /// </summary>
        public SqlSelectStatement(SqlExpressionCollection selectExpressions, SqlTable[] fromTables, SqlCondition whereCondition, SqlExpressionCollection groupByExpressions, SqlCondition havingCondition, SqlExpressionCollection orderByExpressions)
        {
            if (selectExpressions == null)
                selectExpressions = new SqlExpressionCollection { new SqlAllFieldsExpression((SqlRealTable)fromTables[0]) };
            Init(selectExpressions, fromTables, whereCondition, groupByExpressions, havingCondition, orderByExpressions);
        }

        /// <summary>
        /// Example: new SqlSelectStatement(dbTable) passes null columns down to the schema
        /// constructor, which builds one all-fields expression over a single SqlRealTable for
        /// dbTable and sets no condition.
        /// </summary>
        public SqlSelectStatement(DbSchemaTable dbTable)
            : this((ICollection<DbSchemaColumn>)null, dbTable)
        {
        }

        public SqlSelectStatement(DbSchemaColumn dbColumn, DbSchemaTable dbTable)
            : this(new DbSchemaColumn[] { dbColumn }, dbTable)
        {
        }

        public SqlSelectStatement(ICollection<DbSchemaColumn> dbColumns, DbSchemaTable dbTable)
            : this(dbColumns, dbTable, null, null)
        {
        }


        /// <summary>
        /// The conditioned forms that take no operator supply the same fixed operator string that
        /// SqlSimpleCondition's two-argument constructor uses.
        /// </summary>
        public SqlSelectStatement(DbSchemaTable dbTable, DbSchemaColumn condField, 
            object condValue)
            : this((ICollection<DbSchemaColumn>)null, dbTable, condField, df.bxy(27842), condValue)
        {
        }

        public SqlSelectStatement(ICollection<DbSchemaColumn> dbColumns, DbSchemaTable dbTable, DbSchemaColumn condField, 
            object condValue)
            : this(dbColumns, dbTable, condField, df.bxy(27842), condValue)
        {
        }

        public SqlSelectStatement(DbSchemaColumn dbColumn, DbSchemaTable dbTable, DbSchemaColumn condField, 
            object condValue)
            : this(new DbSchemaColumn[] { dbColumn }, dbTable, condField, df.bxy(27842), condValue)
        {
        }

        public SqlSelectStatement(ICollection<DbSchemaColumn> dbColumns, DbSchemaTable dbTable, DbSchemaColumn condField, 
            string condOperator, object condValue)
        {
            // The table is checked first because every column check below compares against it.
            if (dbTable == null)
                throw new ArgumentNullException(df.bxy(104441));
            SqlRealTable realTable = new SqlRealTable(dbTable);
            SqlExpressionCollection expressions = new SqlExpressionCollection();
            // A null or empty column collection selects all fields. Otherwise each column's
            // DbTable must equal dbTable, and each column becomes a field expression in the order
            // given.
            if (dbColumns == null || dbColumns.Count == 0)
                expressions.Add(new SqlAllFieldsExpression(realTable));
            else
                foreach (DbSchemaColumn dbColumn in dbColumns)
                {
                    if (dbColumn.DbTable != dbTable)
                        throw new ArgumentException(df.bxy(104417), df.bxy(104094));
                    expressions.Add(new SqlFieldExpression(realTable, dbColumn));
                }

            SqlSimpleCondition condition = null;
            // With no condField there is no where condition, and condOperator and condValue are
            // ignored; otherwise the condition field must also come from dbTable.
            if (condField != null)
            {
                if (condField.DbTable != dbTable)
                    throw new ArgumentException(df.bxy(104064), df.bxy(104024));

                condition = new SqlSimpleCondition(new SqlFieldExpression(realTable, condField),
                    condOperator, condValue);
            }
            // The one SqlRealTable created above is shared by the select expressions, the
            // condition and the table list.
            Init(expressions, new SqlTable[] { realTable }, condition, null, null, null);
        }

        public SqlSelectStatement(DbSchemaColumn dbColumn, DbSchemaTable dbTable, SqlCondition condition)
            : this(new DbSchemaColumn[] { dbColumn }, dbTable, condition)
        { }

        /// <summary>
        /// The whole string becomes one function expression with no tables, so ToString emits only
        /// the select part, and reading FromTables throws because the table list stays null.
        /// </summary>
        public SqlSelectStatement(string expression)
        {
            SqlExpressionCollection columns = new SqlExpressionCollection() {new SqlFunctionExpression(expression)};
            Init(columns, null,null, null, null, null);
        }


        /// <summary>
        /// Handles columns like the operator-based constructor, but the caller supplies the whole
        /// condition, which is stored without checking which table it refers to.
        /// </summary>
        public SqlSelectStatement(ICollection<DbSchemaColumn> dbColumns, DbSchemaTable dbTable,
            SqlCondition condition)
        {
            if (dbTable == null)
                throw new ArgumentNullException(df.bxy(104441));
            SqlRealTable realTable = new SqlRealTable(dbTable);
            SqlExpressionCollection expressions = new SqlExpressionCollection();
            if (dbColumns == null || dbColumns.Count == 0)
                expressions.Add(new SqlAllFieldsExpression(realTable));
            else
                foreach (DbSchemaColumn dbColumn in dbColumns)
                {
                    if (dbColumn.DbTable != dbTable)
                        throw new ArgumentException(df.bxy(104417), df.bxy(104094));
                    expressions.Add(new SqlFieldExpression(realTable, dbColumn));
                }
            Init(expressions, new SqlTable[] { realTable }, condition, null, null, null);
        }

        /// <summary>
        /// Stores the parts as given. Only the table array is copied into a new list, so later
        /// changes to the caller's array do not reach the statement.
        /// </summary>
        protected void Init(SqlExpressionCollection selectExpressions, SqlTable[] fromTables, SqlCondition whereCondition, SqlExpressionCollection groupByExpressions, SqlCondition havingCondition, SqlExpressionCollection orderByExpressions)
        {
            this.columns = selectExpressions;
            if (fromTables != null)
                this.tableList = new List<SqlTable>(fromTables);
            this.whereCondition = whereCondition;
            this.groupByExpressions = groupByExpressions;
            this.havingCondition = havingCondition;
            this.orderByExpressions = orderByExpressions;
        }

        /// <summary>
        /// Throws InvalidOperationException when there are no select expressions.
        /// </summary>
        public override string ToString()
        {
            int cCount = SelectExpressions.Count;
            if (cCount == 0)
                throw new InvalidOperationException();
            StringBuilder selectStatement = new StringBuilder();

            bool first;
            selectStatement.Append(df.bxy(104002)).Append(columns.ToString());
            List<SqlTable> tables = tableList;
            // A null or empty table list leaves out the table part and its leading string.
            if (tables != null && tableList.Count > 0)
            {
                selectStatement.Append(df.bxy(104010));
                first = true;
                foreach (SqlTable table in tableList)
                {
                    // The separator goes before every table except the first, so two tables render
                    // as first, separator, second.
                    if (!first) selectStatement.Append(df.bxy(34278));
                    selectStatement.Append(table.ToString());
                    first = false;
                }
            }
            // Each optional part is added only when its field is non-null, always in the order
            // where, group-by, having, order-by, whatever order the constructor received them in.
            if (whereCondition != null) selectStatement.Append(df.bxy(104183)).Append(whereCondition.ToString());
            if (groupByExpressions != null) selectStatement.Append(df.bxy(104051)).Append(groupByExpressions.ToString());
            if (havingCondition != null) selectStatement.Append(df.bxy(104036)).Append(havingCondition.ToString());
            if (orderByExpressions != null) selectStatement.Append(df.bxy(104047)).Append(orderByExpressions.ToString());
            return selectStatement.ToString();
        }

        // **************************************************** properties ****************
        // ********************************************************************************
        public SqlExpressionCollection SelectExpressions { get { return columns; } }
        /// <summary>
        /// Returns a new array on each read; it throws when the statement has no table list.
        /// </summary>
        public SqlTable[] FromTables { get { return tableList.ToArray(); } }
        public SqlExpressionCollection GroupByExpressions { get { return groupByExpressions; } }
        public SqlExpressionCollection OrderByExpressions { get { return orderByExpressions; } }
        public SqlCondition WhereCondition { get { return whereCondition; } }
        public SqlCondition HavingCondition { get { return havingCondition; } }
        // **************************************************** properties ****************
    }
}
