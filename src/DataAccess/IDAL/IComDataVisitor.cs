using System;
using System.Data;
using System.Data.Common;

namespace Garlebex.DataAccess.IDAL
{
    /// <summary>
    /// One connection and one command to the alarm database. The command keeps its parameters
    /// from call to call; each call runs the given text as ComCommand.CommandType says.
    /// </summary>
    public interface IComDataVisitor : IDisposable
    {
        /// <summary>
        /// The command that every call runs.
        /// </summary>
        DbCommand ComCommand { get; }

        /// <summary>
        /// Creates the connection and the command.
        /// </summary>
        void Initialize();

        void OpenConnection();

        void CloseConnection();

        void BeginTransaction();

        void CommitTransaction();

        /// <summary>
        /// Rolls back the open transaction, if one has begun.
        /// </summary>
        void RollbackTransaction();

        /// <summary>
        /// Runs the text and returns the number of rows affected.
        /// </summary>
        int ExecuteSQL(string text);

        DataTable GetDataTable(string text);

        /// <summary>
        /// Returns the first column of the first row, or null when there is no row.
        /// </summary>
        object GetFirstValue(string text);

        DbDataReader GetDataReader(string text);
    }
}
