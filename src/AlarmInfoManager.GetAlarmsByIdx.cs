/*
 * Fetches alarms for a set of indices; the whole SQL text, indices included, comes from
 * CreateSqlForGetAlarms, so no parameters are bound, and a null visitor or any exception returns
 * null.
 */
namespace Garlebex.AMData
{
    using System.Data;
    using System.Data.Common;

    using Garlebex.DataAccess.DALFactory;

    public static partial class AlarmInfoManager
    {
        public static DataTable GetAlarms(int[] alarmIdxArray)
        {
            DataTable dt = null;

            var sql = CreateSqlForGetAlarms(alarmIdxArray);

            using (var dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    try
                    {
                        dataVisitor.Initialize();

                        dataVisitor.OpenConnection();

                        // Runs only after OpenConnection; its table is the only non-null result.
                        dt = dataVisitor.GetDataTable(sql);
                    }
                    catch
                    {
                    }
                }
            }

            return dt;
        }
    }
}
