/*
 * Builds a condition with CLOSED_AT and ACKNOWLEDGED_AT set to the text "NULL" and @TIME_ST set to
 * the given time. It turns that condition into SQL through CreateSqlForGetAlarms without paging
 * and binds only @TIME_ST, as a DateTime. A null visitor or any exception returns null.
 */
namespace Garlebex.AMData
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;

    using Garlebex.DataAccess.DALFactory;

    public static partial class AlarmInfoManager
    {
        /// <summary>
        /// 주어진 일시 이후의 알림 정보를 최신 것 부터 Sort한 DataTable을 반환한다.
        /// </summary>
        public static DataTable GetNewAlarms(DateTime lastCheckTime)
        {
            DataTable dt = null;

            var condition = new Dictionary<string, object>();
            // These two entries only shape the SQL text; no parameter is bound for them.
            condition["CLOSED_AT"] = "NULL";
            condition["ACKNOWLEDGED_AT"] = "NULL";
            // Holds the raw DateTime rather than a nested dictionary, so it is read back directly
            // below instead of through GetConditionValue.
            condition["@TIME_ST"] = lastCheckTime;

            var sql = CreateSqlForGetAlarms(condition, null, null);

            using (var dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    DbParameter prm = null;

                    try
                    {
                        dataVisitor.Initialize();

                        prm = dataVisitor.ComCommand.CreateParameter();
                        prm.ParameterName = "@TIME_ST";
                        prm.DbType = System.Data.DbType.DateTime;
                        prm.Value = condition[prm.ParameterName];
                        dataVisitor.ComCommand.Parameters.Add(prm);

                        dataVisitor.OpenConnection();

                        dt = dataVisitor.GetDataTable(sql);
                    }
                    catch
                    {
                    }
                    finally
                    {
                        prm = null;
                    }
                }
            }

            return dt;
        }
    }
}
