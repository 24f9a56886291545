/*
 * Runs a filtered, paged alarm search. The SQL text comes from
 * CreateSqlForGetAlarmsMultipleOperation using the condition dictionary with offset and count.
 * Each recognised key present in that same dictionary is then bound as a typed command parameter
 * under the same name. Condition values are expected to be nested dictionaries, which
 * GetConditionValue unwraps to their first entry's value. The steps run in a fixed order
 * (Initialize, add parameters, OpenConnection, GetDataTable), and a null visitor or any exception
 * yields null instead of a table.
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
        /// 다중 Condition에 대한 Alarm 정보를 조회한다.
        /// </summary>
        /// <param name="condition">Condition을 저장한 Object</param>
        /// <param name="offset">Paging을 위한 Offset</param>
        /// <param name="count">Paging을 위한 Count</param>
        /// <returns>DataTable</returns>
        /// <remarks>
        /// 아웃바운드 화면의 서브 화면 수를 표시하기 위해 사용.
        /// EX) 장비 단말인 경우 전체 알람수, 전송 실패 수, 전송 유보 수 로봇인 경우 전체 알람수, 알림 실패 수.
        /// [2013-07-02] gp_AlarmLog2 Procedure에 대한 Access 로직 변경에 의한 변경.
        /// </remarks>
        public static DataTable GetAlarmsForMultipleCondition
            (Dictionary<string, object> condition,
             int? offset,
             int? count)
        {
            // Stays null unless GetDataTable completes, so callers must handle null both when the
            // factory yields no visitor and when any step below throws.
            DataTable dt = null;

            // The SQL is built before the visitor exists, from the same condition, offset and
            // count; null offset or count are handed on as they are.
            var sql = CreateSqlForGetAlarmsMultipleOperation(condition, offset, count);

            using (var dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    DbParameter prm = null;

                    try
                    {
                        // Initialize runs before ComCommand is touched, and every parameter below
                        // is added to the command it then exposes.
                        dataVisitor.Initialize();

                        // Each key is bound only when present, so an absent key adds no parameter
                        // at all rather than a null one; a condition holding only @LEVEL_ID and
                        // @TIME_ST binds exactly those two.
                        if (condition.ContainsKey("@TYPE_ID"))
                        {
                            prm = dataVisitor.ComCommand.CreateParameter();
                            prm.ParameterName = "@TYPE_ID";
                            // Int16 binding, so the unwrapped value has to fit the range -32768 to
                            // 32767; @TYPE_ID and @CAMERA use the same type.
                            prm.DbType = DbType.Int16;
                            prm.Value = GetConditionValue(condition[prm.ParameterName]);
                            dataVisitor.ComCommand.Parameters.Add(prm);
                        }

                        if (condition.ContainsKey("@LEVEL_ID"))
                        {
                            prm = dataVisitor.ComCommand.CreateParameter();
                            prm.ParameterName = "@LEVEL_ID";
                            prm.DbType = DbType.Int16;
                            prm.Value = GetConditionValue(condition[prm.ParameterName]);
                            dataVisitor.ComCommand.Parameters.Add(prm);
                        }

                        if (condition.ContainsKey("@DEVICE_MAC"))
                        {
                            prm = dataVisitor.ComCommand.CreateParameter();
                            prm.ParameterName = "@DEVICE_MAC";
                            prm.DbType = DbType.String;
                            prm.Value = GetConditionValue(condition[prm.ParameterName]);
                            dataVisitor.ComCommand.Parameters.Add(prm);
                        }

                        if (condition.ContainsKey("@CAMERA"))
                        {
                            prm = dataVisitor.ComCommand.CreateParameter();
                            prm.ParameterName = "@CAMERA";
                            prm.DbType = DbType.Int16;
                            prm.Value = GetConditionValue(condition[prm.ParameterName]);
                            dataVisitor.ComCommand.Parameters.Add(prm);
                        }

                        if (condition.ContainsKey("@PID"))
                        {
                            prm = dataVisitor.ComCommand.CreateParameter();
                            prm.ParameterName = "@PID";
                            prm.DbType = DbType.String;
                            prm.Value = GetConditionValue(condition[prm.ParameterName]);
                            dataVisitor.ComCommand.Parameters.Add(prm);
                        }

                        if (condition.ContainsKey("@USER"))
                        {
                            prm = dataVisitor.ComCommand.CreateParameter();
                            prm.ParameterName = "@USER";
                            prm.DbType = DbType.String;
                            prm.Value = GetConditionValue(condition[prm.ParameterName]);
                            dataVisitor.ComCommand.Parameters.Add(prm);
                        }

                        if (condition.ContainsKey("@CONTAINING"))
                        {
                            prm = dataVisitor.ComCommand.CreateParameter();
                            prm.ParameterName = "@CONTAINING";
                            prm.DbType = DbType.String;
                            // Wraps the search text in % on both sides so a LIKE comparison
                            // matches it anywhere: "door" becomes "%door%". When the value is not
                            // a nested dictionary, GetConditionValue returns DBNull, which formats
                            // as an empty string and gives "%%".
                            prm.Value = string.Format("%{0}%", GetConditionValue(condition[prm.ParameterName]));
                            dataVisitor.ComCommand.Parameters.Add(prm);
                        }

                        if (condition.ContainsKey("@TIME_ST"))
                        {
                            prm = dataVisitor.ComCommand.CreateParameter();
                            prm.ParameterName = "@TIME_ST";
                            // Start and end times are bound as DateTime; GetNewAlarms binds
                            // @TIME_ST the same way but from a raw DateTime rather than a nested
                            // dictionary.
                            prm.DbType = DbType.DateTime;
                            prm.Value = GetConditionValue(condition[prm.ParameterName]);
                            dataVisitor.ComCommand.Parameters.Add(prm);
                        }

                        if (condition.ContainsKey("@TIME_ED"))
                        {
                            prm = dataVisitor.ComCommand.CreateParameter();
                            prm.ParameterName = "@TIME_ED";
                            prm.DbType = DbType.DateTime;
                            prm.Value = GetConditionValue(condition[prm.ParameterName]);
                            dataVisitor.ComCommand.Parameters.Add(prm);
                        }

                        // The connection opens only after all parameters are in place, right
                        // before the query runs.
                        dataVisitor.OpenConnection();

                        dt = dataVisitor.GetDataTable(sql);
                    }
                    catch
                    {
                    }
                    finally
                    {
                        // Clearing prm only drops the local reference; the parameters already
                        // added stay in the command's collection.
                        prm = null;
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// Unwraps a condition value. For a Dictionary&lt;string, object&gt; it returns the Value
        /// of the first entry in enumeration order, so a dictionary whose one entry holds 3 yields
        /// 3. Any other object, including a bare number, string, DateTime or null, yields
        /// DBNull.Value, and the parameter is then sent as a database null.
        /// </summary>
        private static object GetConditionValue(object dic)
        {
            if (dic is Dictionary<string, object>)
            {
                var d = (dic as Dictionary<string, object>).GetEnumerator();
                d.MoveNext();
                // With several entries only the first in enumeration order is used and the rest
                // are ignored.
                object obj = d.Current.Value;
                // Now, dispose the enumerator
                d.Dispose();
                return obj;
            }

            return DBNull.Value;
        }
    }
}
