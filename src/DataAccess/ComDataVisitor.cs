/*
 * Runs SQL against MySQL through one connection and one command object that every call reuses.
 * Initialize must come first, because every other member uses the connection or command it
 * creates, and most queries also need OpenConnection before they run. Each query call replaces
 * only CommandText, so parameters and CommandType set on ComCommand carry over from call to call.
 * BeginTransaction binds a transaction to the shared command until CommitTransaction or
 * RollbackTransaction ends it.
 */
using System.Data;
using System.Data.Common;
using Garlebex.DataAccess.IDAL;
using MySqlConnector;

namespace Garlebex.DataAccess
{
    /// <summary>
    /// The data visitor on MySqlConnector.
    /// </summary>
    public class ComDataVisitor : IComDataVisitor
    {
        private readonly string _connectionString;
        private MySqlConnection _connection;
        private MySqlCommand _command;
        private MySqlTransaction _transaction;

        public ComDataVisitor(string connectionString)
        {
            _connectionString = connectionString;
        }

        public DbCommand ComCommand
        {
            get { return _command; }
        }

        public void Initialize()
        {
            _connection = new MySqlConnection(_connectionString);
            _command = _connection.CreateCommand();
        }

        public void OpenConnection()
        {
            _connection.Open();
        }

        public void CloseConnection()
        {
            _connection.Close();
        }

        public void BeginTransaction()
        {
            // Binding the transaction to the shared command makes every later call run inside it.
            _transaction = _connection.BeginTransaction();
            _command.Transaction = _transaction;
        }

        public void CommitTransaction()
        {
            _transaction.Commit();
            EndTransaction();
        }

        public void RollbackTransaction()
        {
            // With no transaction begun, rollback does nothing rather than failing on null.
            if (_transaction != null)
            {
                _transaction.Rollback();
                EndTransaction();
            }
        }

        private void EndTransaction()
        {
            _transaction.Dispose();
            _transaction = null;
            // Clearing the command's Transaction keeps later calls from referring to a disposed
            // transaction.
            _command.Transaction = null;
        }

        public int ExecuteSQL(string text)
        {
            _command.CommandText = text;
            return _command.ExecuteNonQuery();
        }

        public DataTable GetDataTable(string text)
        {
            _command.CommandText = text;
            DataTable table = new DataTable();
            using (MySqlDataAdapter adapter = new MySqlDataAdapter(_command))
            {
                // Fill opens the connection itself if it is closed, and closes it again
                // afterwards.
                adapter.Fill(table);
            }
            return table;
        }

        public object GetFirstValue(string text)
        {
            _command.CommandText = text;
            return _command.ExecuteScalar();
        }

        public DbDataReader GetDataReader(string text)
        {
            _command.CommandText = text;
            // The caller owns the returned reader and must dispose it before the next call, since
            // a MySQL connection carries one open reader at a time.
            return _command.ExecuteReader();
        }

        public void Dispose()
        {
            // Disposal goes transaction, command, then connection; the null checks let Dispose run
            // before Initialize.
            if (_transaction != null)
            {
                _transaction.Dispose();
            }
            if (_command != null)
            {
                _command.Dispose();
            }
            if (_connection != null)
            {
                _connection.Dispose();
            }
        }
    }
}
