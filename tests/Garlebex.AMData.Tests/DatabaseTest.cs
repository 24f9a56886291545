using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Garlebex.DataAccess.DALFactory;
using Garlebex.DataAccess.IDAL;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Garlebex.AMData.Tests
{
    /// <summary>
    /// Each test starts on empty tables of the server that db/start.sh started.
    /// </summary>
    public abstract class DatabaseTest
    {
        protected DatabaseTest()
        {
            DataTable tables = Query("SELECT table_name FROM information_schema.tables WHERE table_schema = 'garlebexamdb' AND table_type = 'BASE TABLE'");
            foreach (DataRow row in tables.Rows)
            {
                Execute("TRUNCATE TABLE `" + row[0] + "`");
            }
        }

        /// <summary>
        /// Records an alarm through InsertAlarm and returns its id.
        /// </summary>
        protected static int RecordAlarm(short type, short level, string device, short camera = 1, string pid = "pid", string user = "user", string description = "alarm")
        {
            Assert.True(AlarmInfoManager.InsertAlarm(type, level, 0, device, camera, pid, user, description, null, out int id, out _));
            return id;
        }

        /// <summary>
        /// A table with the given columns, one row for each array of values.
        /// </summary>
        protected static DataTable Table(string[] columns, params object[][] rows)
        {
            DataTable table = new DataTable();
            foreach (string column in columns)
            {
                table.Columns.Add(column, typeof(object));
            }
            foreach (object[] row in rows)
            {
                table.Rows.Add(row);
            }
            return table;
        }

        /// <summary>
        /// The values of one column, as text, row by row.
        /// </summary>
        protected static string[] Column(DataTable table, string column)
        {
            return table.Rows.Cast<DataRow>().Select(row => Convert.ToString(row[column])).ToArray();
        }

        /// <summary>
        /// Runs SQL text with its values as parameters @p0, @p1, ...
        /// </summary>
        protected static int Execute(string sql, params object[] values)
        {
            using (IComDataVisitor visitor = Prepare(values))
            {
                return visitor.ExecuteSQL(sql);
            }
        }

        protected static DataTable Query(string sql, params object[] values)
        {
            using (IComDataVisitor visitor = Prepare(values))
            {
                return visitor.GetDataTable(sql);
            }
        }

        private static IComDataVisitor Prepare(object[] values)
        {
            IComDataVisitor visitor = VisitorFactory.CreateComDataVisitor();
            visitor.Initialize();
            for (int i = 0; i < values.Length; i++)
            {
                var parameter = visitor.ComCommand.CreateParameter();
                parameter.ParameterName = "@p" + i;
                parameter.Value = values[i];
                visitor.ComCommand.Parameters.Add(parameter);
            }
            visitor.OpenConnection();
            return visitor;
        }
    }
}
