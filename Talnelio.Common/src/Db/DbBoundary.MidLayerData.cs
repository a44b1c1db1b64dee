/*
 * Declares the data-access operations each concrete backend must supply: filling DataSets from
 * select statements, writing DataSet changes back, running statements and raw commands, building
 * commands and parameters, and opening, checking and closing connections. The protected
 * transaction and schema members are the hooks the base class calls. BeginTransaction pushes what
 * GetNewTransaction returns. CommitTransaction and RollbackTransaction call the stack-top methods
 * only after VerifyConnection, and the DbSchema getter calls CreateSchema.
 */
using System.Data;
using System.Data.Common;

namespace Talnelio.Common.Db
{
    using SqlOM;

    public abstract partial class DbBoundary
    {
        #region Gets statments or data

        /// <summary>
        /// Several overloads exist: into a new DataSet, into a named table of a given DataSet, for
        /// several selects at once, or with a flag on keeping the data adapter.
        /// </summary>
        public abstract DataSet Query(SqlSelectStatement select);

        public abstract DataSet Query(SqlSelectStatement select, DataSet ds, string destTableName);
        public abstract DataSet Query(SqlSelectStatement[] selects);
        public abstract DataSet Query(SqlSelectStatement select, bool saveDataAdapter);

        #endregion // Gets statments or data

        #region Updates

        public abstract int UpdateChanges(DataSet dataSet);

        #endregion // Updates

        #region Executes statements

        public abstract object ExecuteScalar(SqlSelectStatement statement);

        public abstract int Execute(SqlStatement statement);
        public abstract void ExecuteSingleRecord(SqlStatement statement);
        public abstract void ExecuteNonQuery(IDbCommand commandToExecute);

        public abstract int SelectIdentity();

        #endregion // Executes statements

        #region Data Creation

        public abstract DataTable ConvertReaderToDataTable(IDataReader reader);

        public abstract DataTable ConvertReaderToDataTable(IDataReader reader, string tableName);

        public abstract IDbCommand CreateDataCommand(string sqlStatement);

        public abstract IDataParameter CreateDataParameter(DbSchemaColumn column, string parameterName, object paramValue);
        public abstract IDataParameter CreateDataParameter(DbSchemaColumn column, string parameterName);
        public abstract IDataParameter CreateDataParameter(string parameterName, object paramValue);

        public abstract void UpdateDataAdapter(DataSet dataSet);

        public abstract void AddDataTableToDataSet(DataTable table, DataSet dataSet);

        public abstract void AddDataTableToDataSet(DataTable dtSites, DataSet dataSet, IDbCommand commandToExecute);

        public abstract DataTable CreateTableUsingDataAdapter(IDbCommand command, DataSet dataSet);

        public abstract DataTable CreateTableUsingDataAdapter(IDbCommand command, DataSet dataSet, string tableName);

        /// <summary>
        /// BeginTransaction pushes the result onto _transactionStack, so it must return a live
        /// transaction on the current connection.
        /// </summary>
        protected abstract IDbTransaction GetNewTransaction();

        /// <summary>
        /// Called only when _transactionStack is non-empty and after VerifyConnection; the base
        /// class itself never pops the stack.
        /// </summary>
        protected abstract void CommitStackTopTransaction();

        protected abstract void RollbackStackTopTransaction();

        /// <summary>
        /// The DbSchema getter calls this and then returns _dbSchema, so an implementation that
        /// leaves _dbSchema unset makes the getter return null.
        /// </summary>
        protected abstract void CreateSchema();

        #endregion // Data Creation

        #region Connection

        public abstract IDbConnection CreateConnection(string connectionString);

        public abstract void CloseConnection();

        public abstract void VerifyConnection();

        #endregion // Connection

    }
}
