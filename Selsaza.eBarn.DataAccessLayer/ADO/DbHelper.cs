/*
 * Runs stored procedures and text commands over one SqlConnection per instance, using the
 * "DefaultConnection" configuration entry. Each command returns a reader, a DataTable, a DataSet,
 * a scalar or an affected-row count. Every public Execute method goes through a private helper
 * that calls CreateCommand. CreateCommand attaches the parameters, opens the shared connection if
 * it is closed, and enlists the command in the current transaction. BeginTransaction must come
 * before CommitTransaction or RollbackTransaction, and commands run between them share that
 * transaction. Dispose closes the connection, so one instance serves a short unit of work inside a
 * using block.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;

namespace Selsaza.eBarn.DataAccessLayer.ADO
{
    public sealed class DbHelper : IDisposable
    {
        /// <summary>
        /// Read as each instance is constructed; if the configuration has no "DefaultConnection"
        /// entry, the indexer yields null and construction throws NullReferenceException.
        /// </summary>
        private readonly string _connectionString = ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString;
        /// <summary>
        /// Guards Dispose so a second call, such as from the finalizer, returns at once.
        /// </summary>
        private bool Disposed { get; set; }
        /// <summary>
        /// Set by BeginTransaction and cleared by Commit or Rollback; CreateCommand and
        /// ExecuteDataReader read it to decide enlistment and reader behaviour.
        /// </summary>
        private bool InTransaction { get; set; }
        /// <summary>
        /// The single connection used by every command of this instance; created in the constructor
        /// but opened only when the first command or transaction needs it.
        /// </summary>
        private SqlConnection Connection { get; set; }
        private SqlTransaction Transaction { get; set; }
        internal string ConnectionString
        {
            get
            {
                return _connectionString;
            }
        }
        /// <summary>
        /// Copied onto each command as CommandTimeout in seconds, so a change affects only commands
        /// created afterwards; SqlCommand treats 0 as waiting without limit.
        /// </summary>
        public int Timeout { get; set; }

        public DbHelper()
        {
            Disposed = false;
            InTransaction = false;
            Timeout = 30;
            Connection = new SqlConnection(ConnectionString);
        }

        /// <summary>
        /// Parameter defaults are Input, VarChar, Size 0 and an empty-string value; with Size 0,
        /// SqlClient infers the size of a variable-length value from the value itself.
        /// </summary>
        public static SqlParameter CreateParameter()
        {
            return new SqlParameter
            {
                ParameterName = string.Empty,
                Direction = ParameterDirection.Input,
                SqlDbType = SqlDbType.VarChar,
                Size = 0,
                Value = string.Empty
            };
        }

        public static SqlParameter CreateParameter(string parameterName)
        {
            return new SqlParameter
            {
                ParameterName = parameterName,
                Direction = ParameterDirection.Input,
                SqlDbType = SqlDbType.VarChar,
                Size = 0,
                Value = string.Empty
            };
        }

        public static SqlParameter CreateParameter(string parameterName, ParameterDirection parameterDirection)
        {
            return new SqlParameter
            {
                ParameterName = parameterName,
                Direction = parameterDirection,
                SqlDbType = SqlDbType.VarChar,
                Size = 0,
                Value = string.Empty
            };
        }

        public static SqlParameter CreateParameter(string parameterName, ParameterDirection parameterDirection, SqlDbType sqlDbType)
        {
            return new SqlParameter
            {
                ParameterName = parameterName,
                Direction = parameterDirection,
                SqlDbType = sqlDbType,
                Size = 0,
                Value = string.Empty
            };
        }

        /// <summary>
        /// The value is sent as given: a C# null means no value is sent and the procedure default
        /// applies, while DBNull.Value sends SQL NULL.
        /// </summary>
        public static SqlParameter CreateParameter(string parameterName, ParameterDirection parameterDirection, SqlDbType sqlDbType, object value)
        {
            return new SqlParameter
            {
                ParameterName = parameterName,
                Direction = parameterDirection,
                SqlDbType = sqlDbType,
                Size = 0,
                Value = value
            };
        }

        /// <summary>
        /// For variable-length types, Size is the most data sent, so a longer string value is cut
        /// to this length before it reaches the server.
        /// </summary>
        public static SqlParameter CreateParameter(string parameterName, ParameterDirection parameterDirection, SqlDbType sqlDbType, int size, object value)
        {
            return new SqlParameter
            {
                ParameterName = parameterName,
                Direction = parameterDirection,
                SqlDbType = sqlDbType,
                Size = size,
                Value = value
            };
        }

        /// <summary>
        /// Null dbParams adds no parameters. A SqlParameter can belong to only one command's
        /// collection, so each call needs freshly created parameters.
        /// </summary>
        private SqlCommand CreateCommand(string cmdText, CommandType cmdType, params SqlParameter[] dbParams)
        {
            using (var result = new SqlCommand
            {
                CommandText = cmdText,
                CommandType = cmdType,
                CommandTimeout = Timeout
            })
            {
                if (dbParams != null)
                {
                    foreach (SqlParameter param in dbParams)
                    {
                        result.Parameters.Add(param);
                    }
                }
                // A reader opened with CloseConnection leaves the connection Closed, so it is
                // reopened here; the connection string is assigned again before opening.
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.ConnectionString = ConnectionString;
                    Connection.Open();
                }
                result.Connection = Connection;
                // SqlClient throws InvalidOperationException when a command runs on a connection
                // with a pending transaction but lacks that transaction, so every command is
                // enlisted.
                if (InTransaction)
                {
                    result.Transaction = Transaction;
                }
                return result;
            }
        }

        /// <summary>
        /// The caller owns the returned reader and must close it; while it is open, another command
        /// on the same connection fails unless the connection string enables multiple active result
        /// sets.
        /// </summary>
        private SqlDataReader ExecuteDataReader(string cmdText, CommandType cmdType,
                                                params SqlParameter[] dbParams)
        {
            using (SqlCommand cmd = CreateCommand(cmdText, cmdType, dbParams))
            {
                // Outside a transaction, CloseConnection makes closing the reader also close the
                // shared connection, and the next command on this helper reopens it; inside one the
                // connection stays open so the transaction is kept.
                return cmd.ExecuteReader(InTransaction ? CommandBehavior.Default : CommandBehavior.CloseConnection);
            }
        }

        /// <summary>
        /// The "Sp" overloads pass the name as a stored procedure, and the "Query" overloads send
        /// the text as a SQL batch; otherwise the pairs behave alike.
        /// </summary>
        public SqlDataReader ExecuteSpReturnsDr(string spName)
        {
            return ExecuteDataReader(spName, CommandType.StoredProcedure, null);
        }

        public SqlDataReader ExecuteSpReturnDr(string spName, params SqlParameter[] dbParams)
        {
            return ExecuteDataReader(spName, CommandType.StoredProcedure, dbParams);
        }

        public SqlDataReader ExecuteQueryReturnDr(string queryName)
        {
            return ExecuteDataReader(queryName, CommandType.Text, null);
        }

        public SqlDataReader ExecuteQueryReturnDr(string queryName, params SqlParameter[] dbParams)
        {
            return ExecuteDataReader(queryName, CommandType.Text, dbParams);
        }

        /// <summary>
        /// The invariant locale keeps sorting, filtering and string comparison in the table
        /// independent of the thread culture. Fill finds the connection already open, from
        /// CreateCommand, and leaves it open afterwards.
        /// </summary>
        private DataTable ExecuteDataTable(string tableName, string commandText, CommandType commandType,
                                           params SqlParameter[] dbParams)
        {
            using (var dataTable = new DataTable(tableName))
            {
                dataTable.Locale = CultureInfo.InvariantCulture;
                using (SqlCommand cmd = CreateCommand(commandText, commandType, dbParams))
                {
                    using (var dataAdapter = new SqlDataAdapter(cmd))
                    {
                        dataAdapter.Fill(dataTable);
                    }
                }
                return dataTable;
            }
        }

        public DataTable ExecuteSpReturnDt(string tableName, string spName)
        {
            return ExecuteDataTable(tableName, spName, CommandType.StoredProcedure, null);
        }

        public DataTable ExecuteSpReturnDt(string tableName, string spName, params SqlParameter[] dbParams)
        {
            return ExecuteDataTable(tableName, spName, CommandType.StoredProcedure, dbParams);
        }

        public DataTable ExecuteQueryReturnDt(string tableName, string commandText)
        {
            return ExecuteDataTable(tableName, commandText, CommandType.Text, null);
        }

        public DataTable ExecuteQueryReturnDt(string tableName, string commandText, params SqlParameter[] dbParams)
        {
            return ExecuteDataTable(tableName, commandText, CommandType.Text, dbParams);
        }

        /// <summary>
        /// Each result set the command returns becomes its own table in the DataSet; the adapter
        /// names them Table, Table1, Table2 and so on.
        /// </summary>
        private DataSet ExecuteDataSet(string dataSetName, string commandText, CommandType commandType,
                                       params SqlParameter[] dbParams)
        {
            using (var dataSet = new DataSet(dataSetName))
            {
                dataSet.Locale = CultureInfo.InvariantCulture;
                using (SqlCommand cmd = CreateCommand(commandText, commandType, dbParams))
                {
                    using (var dataAdapter = new SqlDataAdapter(cmd))
                    {
                        dataAdapter.Fill(dataSet);
                    }
                }
                return dataSet;
            }
        }

        public DataSet ExecuteSpReturnDs(string dataSetName, string spName)
        {
            return ExecuteDataSet(dataSetName, spName, CommandType.StoredProcedure, null);
        }

        public DataSet ExecuteSpReturnDs(string dataSetName, string spName, params SqlParameter[] dbParams)
        {
            return ExecuteDataSet(dataSetName, spName, CommandType.StoredProcedure, dbParams);
        }

        public DataSet ExecuteQueryReturnDs(string dataSetName, string commandText)
        {
            return ExecuteDataSet(dataSetName, commandText, CommandType.Text, null);
        }

        public DataSet ExecuteQueryReturnDs(string dataSetName, string commandText, params SqlParameter[] dbParams)
        {
            return ExecuteDataSet(dataSetName, commandText, CommandType.Text, dbParams);
        }

        /// <summary>
        /// Returns the first column of the first row: null when no row comes back, and DBNull.Value
        /// when that cell holds SQL NULL.
        /// </summary>
        private object ExecuteScalar(string commandText, CommandType commandType, params SqlParameter[] dbParams)
        {
            SqlCommand cmd = CreateCommand(commandText, commandType, dbParams);
            object result = cmd.ExecuteScalar();
            cmd.Dispose();
            return result;
        }

        public object ExecuteSpReturnScalar(string spName)
        {
            return ExecuteScalar(spName, CommandType.StoredProcedure, null);
        }

        public object ExecuteSpReturnScalar(string spName, params SqlParameter[] dbParams)
        {
            return ExecuteScalar(spName, CommandType.StoredProcedure, dbParams);
        }

        public object ExecuteQueryReturnScalar(string commandText)
        {
            return ExecuteScalar(commandText, CommandType.Text, null);
        }

        public object ExecuteQueryReturnScalar(string commandText, params SqlParameter[] dbParams)
        {
            return ExecuteScalar(commandText, CommandType.Text, dbParams);
        }

        private int Execute(string commandText, CommandType commandType, params SqlParameter[] dbParams)
        {
            using (SqlCommand cmd = CreateCommand(commandText, commandType, dbParams))
            {
                // ExecuteNonQuery returns the affected row count, or -1 when the procedure sets
                // NOCOUNT ON or the statement is not an INSERT, UPDATE or DELETE.
                return cmd.ExecuteNonQuery();
            }
        }

        public int ExecuteSp(string spName)
        {
            return Execute(spName, CommandType.StoredProcedure, null);
        }

        public int ExecuteSp(string spName, params SqlParameter[] dbParams)
        {
            return Execute(spName, CommandType.StoredProcedure, dbParams);
        }

        public int ExecuteQuery(string commandText)
        {
            return Execute(commandText, CommandType.Text, null);
        }

        public int ExecuteQuery(string commandText, params SqlParameter[] dbParams)
        {
            return Execute(commandText, CommandType.Text, dbParams);
        }

        /// <summary>
        /// Opens the connection if needed so the transaction and later commands share it;
        /// SqlConnection does not allow parallel transactions, so a second call before Commit or
        /// Rollback throws.
        /// </summary>
        public void BeginTransaction(IsolationLevel isolationLevel)
        {
            if (Connection.State == ConnectionState.Closed)
            {
                Connection.ConnectionString = ConnectionString;
                Connection.Open();
            }
            Transaction = Connection.BeginTransaction(isolationLevel);
            InTransaction = true;
        }

        /// <summary>
        /// Requires an earlier BeginTransaction, since Transaction is otherwise null. The committed
        /// transaction object stays referenced until Dispose, while later commands run outside it.
        /// </summary>
        public void CommitTransaction()
        {
            Transaction.Commit();
            InTransaction = false;
        }

        public void RollbackTransaction()
        {
            Transaction.Rollback();
            InTransaction = false;
        }

        /// <summary>
        /// Disposing a transaction that is still pending rolls it back, so work not committed
        /// before Dispose is undone. Closing the connection returns it to the pool.
        /// </summary>
        public void Dispose()
        {
            if (Disposed)
            {
                return;
            }
            if (Transaction != null)
            {
                Transaction.Dispose();
            }
            if (Connection != null)
            {
                if (Connection.State == ConnectionState.Open)
                {
                    Connection.Close();
                }
                Connection.Dispose();
                Transaction = null;
                Connection = null;
            }
            Disposed = true;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs Dispose only when the caller never did, because Dispose calls GC.SuppressFinalize
        /// after its first run.
        /// </summary>
        ~DbHelper()
        {
            Dispose();
        }
    }
}
