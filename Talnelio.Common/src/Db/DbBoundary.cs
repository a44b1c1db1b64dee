/*
 * Holds the state shared by every backend: the connection string, a lazily built schema, a stack
 * of nested transactions, a DataSet-to-adapter map and a cache of named commands. Transactions are
 * pushed by BeginTransaction, and commit and rollback go to the derived class's stack-top methods.
 * Cached commands are handed back only while their connection is still open, and they are tied to
 * the current top transaction each time. Disposal follows the standard pattern and delegates the
 * real release to ConcreteDispose.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Talnelio.Common.Db
{
    using Db.SqlOM;

    public abstract partial class DbBoundary : IDisposable
    {
        /// <summary>
        /// Only stored and exposed through BackendDb; nothing in this file reads it.
        /// </summary>
        private DbBoundaryUtils.BackEndDbType _backendDb;

        /// <summary>
        /// The top entry is the current transaction. TryGetDataCommand attaches it to every cached
        /// command it returns.
        /// </summary>
        protected Stack<IDbTransaction> _transactionStack =
            new Stack<IDbTransaction>();

        protected string _connectionString;
        protected DbSchema _dbSchema;
        /// <summary>
        /// Keyed by DataSet instance with default reference equality, starting at capacity zero.
        /// </summary>
        protected Dictionary<DataSet, IDbDataAdapter> _dataSetToDataAdapter =
            new Dictionary<DataSet, IDbDataAdapter>(0);

        /// <summary>
        /// Every read and write happens inside a lock on this dictionary itself.
        /// </summary>
        private readonly Dictionary<string, IDbCommand> _dataCommands =
            new Dictionary<string, IDbCommand>();

        protected DbBoundary()
        {
        }

        protected DbBoundary(string connectionString)
        {
            // Only null is rejected; an empty string is accepted here.
            if (connectionString == null)
                throw new ArgumentNullException(df.bxy(105622));
            _connectionString = connectionString;
        }

        /// <summary>
        /// Rows go into the named table, which is created if absent, or into a newly added
        /// default-named table when no name is given. For example, if ds already holds "Orders" and
        /// destTableName is "Orders", da.Fill loads into that existing table instead of adding a
        /// second one. A null ds is replaced by a fresh DataSet, so callers must use the returned
        /// set.
        /// </summary>
        protected static DataSet Fill(DbDataAdapter da, DataSet ds, string destTableName)
        {
            DataTable dt;

            if (ds == null)
                ds = new DataSet();

            if (destTableName != null)
            {
                // The DataTableCollection string indexer returns null for an unknown name, which
                // selects the Add branch.
                DataTable temp = ds.Tables[destTableName];
                if (temp != null)
                    dt = temp;
                else
                    dt = ds.Tables.Add(destTableName);
            }
            else
                dt = ds.Tables.Add();

            da.Fill(dt);
            return ds;
        }

        /// <summary>
        /// Returns null when the name is missing or when the cached command or its connection is
        /// null. It also returns null when the connection is Broken or Closed, and both of those
        /// entries are evicted. A null command or null connection is left in the cache.
        /// </summary>
        public IDbCommand TryGetDataCommand(string commandName)
        {
            IDbCommand result = null;
            // note: by design, the dictionary is not thread safe
            lock (_dataCommands)
            {
                IDbCommand tryGetTemp;
                if (_dataCommands.TryGetValue(commandName, out tryGetTemp))
                {
                    try
                    {
                        // Reading Connection.State on a disposed connection can throw
                        // ObjectDisposedException, which the catch below turns into eviction.
                        if (tryGetTemp != null && tryGetTemp.Connection != null)
                        {
                            // SqlServer: the SqlConnection won't go back to Open state after a ObjectDisposedException
                            if (tryGetTemp.Connection.State == ConnectionState.Broken)
                            {
                                _dataCommands.Remove(commandName);
                                result = null;
                            }
                            else if (tryGetTemp.Connection.State == ConnectionState.Closed)
                            {
                                _dataCommands.Remove(commandName);
                                return null;
                            }
                            else
                            {
                                // Set the transaction on dbCommand according to transaction stack.s
                                if (_transactionStack.Count > 0)
                                    tryGetTemp.Transaction = _transactionStack.Peek();
                                else
                                    tryGetTemp.Transaction = null;
                                result = tryGetTemp;
                            }
                        }
                    }
                    catch (ObjectDisposedException)
                    {
                        _dataCommands.Remove(commandName);
                        result = null;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// An existing entry with the same name is overwritten. If the store throws, the whole
        /// cache is cleared instead of being left partly updated.
        /// </summary>
        public void AddCommandToCache(string commandName, IDbCommand cmd)
        {
            if (cmd == null)
                throw new ArgumentNullException(df.bxy(30108));
            // An empty name is rejected with ArgumentNullException as well as a null one.
            if (string.IsNullOrEmpty(commandName))
                throw new ArgumentNullException(df.bxy(105601));

            lock (_dataCommands)
            {
                try
                {
                    _dataCommands[commandName] = cmd;
                }
                catch (Exception)
                {
                    _dataCommands.Clear();
                }
            }
        }

        public void ClearCommandsCache()
        {
            // note: by design, the dictionary is not thread safe
            lock (_dataCommands)
            {
                _dataCommands.Clear();
            }
        }

        /// <summary>
        /// Passing null as paramValue will result in a DBNull value in the parameter
        /// </summary>
        public static void SetDataParameterValue(object parameter, object paramValue)
        {
            // A null parameter also fails this cast and gets the ArgumentException.
            IDataParameter p = parameter as IDataParameter;
            if (p == null)
                throw new ArgumentException(df.bxy(105653), df.bxy(105566));

            object vToPut = paramValue;
            if (paramValue == null)
                vToPut = DBNull.Value;

            p.Value = vToPut;
        }

        /// <summary>
        /// Passing null as paramValue will result in a DBNull value in the parameter
        /// </summary>
        public static void SetDataParameterValue(IDbCommand cmd, string parameterName, object paramValue)
        {
            SetDataParameterValue(cmd.Parameters[parameterName], paramValue);
        }

        /// <summary>
        /// The connection is checked first; if GetNewTransaction throws, nothing is pushed.
        /// </summary>
        public virtual void BeginTransaction()
        {
            VerifyConnection();
            _transactionStack.Push(GetNewTransaction());
        }

        public void CommitTransaction()
        {
            // A commit with no open transaction is silently ignored, and RollbackTransaction
            // behaves the same way.
            if (_transactionStack.Count == 0)
                return;
            VerifyConnection();
            CommitStackTopTransaction();
        }

        public void RollbackTransaction()
        {
            if (_transactionStack.Count == 0)
                return;
            VerifyConnection();
            RollbackStackTopTransaction();
        }

        public DbSchema DbSchema
        {
            get
            {
                if (_dbSchema == null)
                    CreateSchema();
                return _dbSchema;
            }
        }

        public string ConnectionString
        {
            get { return _connectionString; }
        }

        public virtual void RenewConnection()
        {
        }

        public virtual void CompressDatabase()
        {
        }

        /// <summary>
        /// Dispose the connection
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose the connection
        /// </summary>
        ~DbBoundary()
        {
            // The finalizer passes false, so ConcreteDispose never runs on the finalizer thread.
            Dispose(false);
        }

        private bool _disposed;


        /// <summary>
        /// Dispose the connection
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Only the first call with disposing true runs ConcreteDispose. If the finalizer has
            // already set _disposed, it is skipped.
            if (!_disposed)
            {
                if (disposing)
                {
                    ConcreteDispose();
                }
                _disposed = true;
            }
        }

        protected abstract void ConcreteDispose();


        public DbBoundaryUtils.BackEndDbType BackendDb
        {
            get { return _backendDb; }
            set { _backendDb = value; }
        }
    }
}
