/*
 * Builds MySQL-style query text for the alarm_info table, and runs stored-procedure commands that
 * delete or update procedures, procedure steps and locations and read procedure steps back. Each
 * query builder starts from a fixed SELECT and adds one AND clause for each key it recognises in a
 * condition dictionary. Values under keys that begin with @ stay out of the text as placeholders
 * for the caller to bind, while operator words pass through SafeSqlToken or AnalyseCondition
 * first. Each write method gets a visitor from VisitorFactory, declares its parameters and opens
 * the connection. It then copies DataTable columns into the parameters of the same name and
 * executes inside BeginTransaction and CommitTransaction, calling RollbackTransaction from its
 * catch.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Garlebex.DataAccess;
using Garlebex.DataAccess.DALFactory;
using Garlebex.DataAccess.IDAL;
using Garlebex.Share.Extensions;

namespace Garlebex.AMData
 {
    static public partial class AlarmInfoManager
    {
        #region SQL
        /// <summary>
        /// Words allowed after "IS" in the CLOSED_AT and ACKNOWLEDGED_AT clauses; SafeSqlToken
        /// returns one of these strings or an empty string, so the caller's value itself is never
        /// written into the SQL.
        /// </summary>
        static readonly string[] _sqlIsOperands = { "NULL", "NOT NULL", "TRUE", "FALSE", "NOT TRUE", "NOT FALSE", "UNKNOWN", "NOT UNKNOWN" };
        /// <summary>
        /// Operators a multiple-condition dictionary key may name; AnalyseCondition with forWhat 0
        /// passes the key through SafeSqlToken against this list before placing it between a column
        /// and its placeholder.
        /// </summary>
        static readonly string[] _sqlCompareOperators = { "=", "<>", "!=", "<", ">", "<=", ">=", "<=>", "LIKE", "NOT LIKE" };

        /// <summary>
        /// Returns a single-value count query over alarm_info; a null or empty condition leaves
        /// only "WHERE 1 = 1", so every row is counted.
        /// </summary>
        static string CreateSqlForGetAlarmCount(Dictionary<string, object> condition)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("SELECT count(*)");

            sb.AppendLine("FROM alarm_info");

            // "1 = 1" is always true, so every optional filter below can begin with AND no matter
            // which ones are present.
            sb.AppendLine("WHERE 1 = 1");

            // Keys starting with @ only switch a clause on and name its placeholder, and their
            // values are not read here; CLOSED_AT and ACKNOWLEDGED_AT have no @ because their
            // values become part of the text.
            if (condition != null && condition.Count > 0)
            {
                if (condition.ContainsKey("CLOSED_AT"))
                {
                    // A value of "not null" yields "IS NOT NULL" in the listed casing; a value
                    // outside _sqlIsOperands yields an empty string after "IS".
                    sb.AppendFormat("    AND alarm_info.CLOSED_AT IS {0}\r\n", SafeSqlToken(condition["CLOSED_AT"], _sqlIsOperands));
                }
                if (condition.ContainsKey("ACKNOWLEDGED_AT"))
                {
                    sb.AppendFormat("    AND alarm_info.ACKNOWLEDGED_AT IS {0}\r\n", SafeSqlToken(condition["ACKNOWLEDGED_AT"], _sqlIsOperands));
                }
                if (condition.ContainsKey("@TYPE_ID"))
                {
                    sb.AppendLine("    AND alarm_info.TYPE = @TYPE_ID");
                }
                if (condition.ContainsKey("@LEVEL_ID"))
                {
                    // The level condition is either text such as "+3", as GetAlarmCount gives it, or
                    // a dictionary such as { "+": 3 }, as GetAlarmCountForMultipleCondition gives
                    // it, which is flattened to text before the prefix is parsed.
                    string levelId = condition["@LEVEL_ID"] is Dictionary<string, object> ? DirectoryInfoExtensions.ToString<string, object>((Dictionary<string, object>)condition["@LEVEL_ID"]) : condition["@LEVEL_ID"].ToString();

                    // The optional prefix picks the comparison and the digits must make up the
                    // rest. For "+#3" the regex first tries "+", fails to match "#3" as digits,
                    // then backtracks to "+#", so the longer prefixes still match.
                    Regex regex = new Regex(@"^(\+|-|\+#|-#|=)?(\d+)$", RegexOptions.IgnoreCase);
                    // Text that does not match, such as "abc" or "+3.5", adds no level clause at
                    // all, so the count is not filtered by level.
                    if (regex.IsMatch(levelId))
                    {
                        Match match = regex.Match(levelId);
                        string op = null;
                        // Example: "+3" maps to ">" and gives "AND alarm_info.LEVEL > @LEVEL_ID",
                        // and "-#2" maps to "<=". The number itself stays in the bound parameter
                        // and is not written into the text.
                        switch (match.Groups[1].Value)
                        {
                            case "+":
                                op = ">";
                                break;
                            case "-":
                                op = "<";
                                break;
                            case "+#":
                                op = ">=";
                                break;
                            case "-#":
                                op = "<=";
                                break;
                            // Reached for a bare number such as "3", where group 1 is empty, and
                            // for the "=" prefix.
                            default:
                                op = "=";
                                break;
                        }

                        sb.AppendFormat("    AND alarm_info.LEVEL {0} @LEVEL_ID\r\n", op);
                    }
                }
                if (condition.ContainsKey("@DEVICE_MAC"))
                {
                    sb.AppendLine("    AND alarm_info.DEVICE = @DEVICE_MAC");
                }
                if (condition.ContainsKey("@CAMERA"))
                {
                    sb.AppendLine("    AND alarm_info.CAMERA = @CAMERA");
                }
                if (condition.ContainsKey("@PID"))
                {
                    sb.AppendLine("    AND alarm_info.PID = @PID");
                }
                if (condition.ContainsKey("@USER"))
                {
                    // IFNULL turns a NULL USER into '', so a @USER value of "" also matches alarms
                    // that have no user.
                    sb.AppendLine("    AND IFNULL(alarm_info.USER, '') = @USER");
                }
                if (condition.ContainsKey("@CONTAINING"))
                {
                    sb.AppendLine("    AND alarm_info.DESCRIPTION LIKE @CONTAINING");
                }
                if (condition.ContainsKey("@TIME_ST"))
                {
                    // Both time bounds are inclusive and are compared as unix_timestamp seconds,
                    // so an alarm at exactly @TIME_ST or @TIME_ED is counted.
                    sb.AppendLine("    AND unix_timestamp(alarm_info.OCCUR_AT) >= unix_timestamp(@TIME_ST)");
                }
                if (condition.ContainsKey("@TIME_ED"))
                {
                    sb.AppendLine("    AND unix_timestamp(alarm_info.OCCUR_AT) <= unix_timestamp(@TIME_ED)");
                }
            }


            return sb.ToString();
        }

        static string CreateSqlForGetAlarmCountEx(Dictionary<string, object> condition)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("SELECT");
            sb.AppendLine("    LEVEL,");
            sb.AppendLine("    count(*) CNT");
            sb.AppendLine("FROM alarm_info");
            sb.AppendLine("WHERE 1 = 1");

            if (condition != null && condition.Count > 0)
            {
                if (condition.ContainsKey("CLOSED_AT"))
                {
                    sb.AppendFormat("    AND alarm_info.CLOSED_AT IS {0}\r\n", SafeSqlToken(condition["CLOSED_AT"], _sqlIsOperands));
                }
                if (condition.ContainsKey("ACKNOWLEDGED_AT"))
                {
                    sb.AppendFormat("    AND alarm_info.ACKNOWLEDGED_AT IS {0}\r\n", SafeSqlToken(condition["ACKNOWLEDGED_AT"], _sqlIsOperands));
                }
                if (condition.ContainsKey("@TYPE_ID"))
                {
                    sb.AppendLine("    AND alarm_info.TYPE = @TYPE_ID");
                }
                if (condition.ContainsKey("@LEVEL_ID"))
                {
                    // The level filter is equality only; prefixes such as "+" are not parsed here.
                    sb.AppendLine("    AND alarm_info.LEVEL = @LEVEL_ID");
                }
                if (condition.ContainsKey("@DEVICE_MAC"))
                {
                    sb.AppendLine("    AND alarm_info.DEVICE = @DEVICE_MAC");
                }
                if (condition.ContainsKey("@CAMERA"))
                {
                    sb.AppendLine("    AND alarm_info.CAMERA = @CAMERA");
                }
                if (condition.ContainsKey("@USER"))
                {
                    sb.AppendLine("    AND IFNULL(alarm_info.USER, '') = @USER");
                }
                if (condition.ContainsKey("@CONTAINING"))
                {
                    sb.AppendLine("    AND alarm_info.DESCRIPTION LIKE @CONTAINING");
                }
                if (condition.ContainsKey("@TIME_ST"))
                {
                    sb.AppendLine("    AND unix_timestamp(alarm_info.OCCUR_AT) >= unix_timestamp(@TIME_ST)");
                }
                if (condition.ContainsKey("@TIME_ED"))
                {
                    sb.AppendLine("    AND unix_timestamp(alarm_info.OCCUR_AT) <= unix_timestamp(@TIME_ED)");
                }
            }

            // Grouping by LEVEL leaves levels with no matching alarms out of the result rather
            // than returning them with a count of zero.
            sb.AppendLine("GROUP BY LEVEL");

            return sb.ToString();
        }

        /// <summary>
        /// Returns the alarm list query with type, level, device and attachment columns joined in,
        /// filtered like CreateSqlForGetAlarmCount and optionally paged by offset and count.
        /// </summary>
        static string CreateSqlForGetAlarms(Dictionary<string, object> condition, int? offset, int? count)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("SELECT");
            sb.AppendLine("    alarm_info.IDX,");
            sb.AppendLine("    alarm_info.TYPE TYPE_ID,");
            sb.AppendLine("    alarm_type.DESCRIPTION TYPE_DESC,");
            sb.AppendLine("    alarm_info.LEVEL LEVEL_ID,");
            sb.AppendLine("    alarm_level.DESCRIPTION LEVEL_DESC,");
            sb.AppendLine("    alarm_level.COLOR_ON_ALARMS,");
            sb.AppendLine("    alarm_level.FONT_COLOR,");
            sb.AppendLine("    alarm_info.EMERGENCY EMERGENCY_ID,");
            sb.AppendLine("    alarm_info.OCCUR_AT,");
            sb.AppendLine("    alarm_info.STOP_AT,");
            sb.AppendLine("    alarm_info.DEVICE DEVICE_MAC,");
            sb.AppendLine("    alarm_info.CAMERA,");
            sb.AppendLine("    alarm_info.PID,");

            sb.AppendLine("    device_info.HOST DEVICE_HOST,");
            sb.AppendLine("    device_info.PORT DEVICE_PORT,");
            sb.AppendLine("    device_info.NAME DEVICE_NM,");

            sb.AppendLine("    alarm_info.USER,");
            sb.AppendLine("    alarm_info.DESCRIPTION,");
            sb.AppendLine("    alarm_info.ACKNOWLEDGED_BY,");
            sb.AppendLine("    alarm_info.ACKNOWLEDGED_AT,");
            sb.AppendLine("    alarm_info.CLOSED_BY,");
            sb.AppendLine("    alarm_info.CLOSED_AT,");
            // Evaluates to true when the joined attachment row has a PICTURE, and to false when
            // there is no attachment row, because the LEFT JOIN then gives NULL.
            sb.AppendLine("    alarm_attachment.PICTURE IS NOT NULL HASATTACHMENT");
            sb.AppendLine("FROM alarm_info");
            // LEFT JOINs keep alarms whose type, attachment, level or device row is missing; the
            // joined columns are then NULL.
            sb.AppendLine("LEFT JOIN alarm_type");
            sb.AppendLine("    ON alarm_type.IDX = alarm_info.TYPE");
            sb.AppendLine("LEFT JOIN alarm_attachment");
            sb.AppendLine("    ON alarm_attachment.ALARM = alarm_info.IDX");
            sb.AppendLine("LEFT JOIN alarm_level");
            sb.AppendLine("    ON alarm_level.IDX = alarm_info.LEVEL");
            sb.AppendLine("LEFT JOIN device_info");
            sb.AppendLine("    ON device_info.MAC = alarm_info.DEVICE");

            sb.AppendLine("WHERE 1 = 1");

            if (condition != null && condition.Count > 0)
            {
                if (condition.ContainsKey("CLOSED_AT"))
                {
                    sb.AppendFormat("    AND alarm_info.CLOSED_AT IS {0}\r\n", SafeSqlToken(condition["CLOSED_AT"], _sqlIsOperands));
                }
                if (condition.ContainsKey("ACKNOWLEDGED_AT"))
                {
                    sb.AppendFormat("    AND alarm_info.ACKNOWLEDGED_AT IS {0}\r\n", SafeSqlToken(condition["ACKNOWLEDGED_AT"], _sqlIsOperands));
                }
                if (condition.ContainsKey("@TYPE_ID"))
                {
                    sb.AppendLine("    AND alarm_info.TYPE = @TYPE_ID");
                }
                if (condition.ContainsKey("@LEVEL_ID"))
                {
                    string levelId = condition["@LEVEL_ID"].ToString();

                    // This pattern has no "=" alternative, so here "=3" matches nothing and adds
                    // no level clause, while a bare "3" still gives "=".
                    Regex regex = new Regex(@"^(\+|-|\+#|-#)?(\d+)$", RegexOptions.IgnoreCase);
                    if (regex.IsMatch(levelId))
                    {
                        Match match = regex.Match(levelId);
                        string op = null;
                        switch (match.Groups[1].Value)
                        {
                            case "+":
                                op = ">";
                                break;
                            case "-":
                                op = "<";
                                break;
                            case "+#":
                                op = ">=";
                                break;
                            case "-#":
                                op = "<=";
                                break;
                            default:
                                op = "=";
                                break;
                        }

                        sb.AppendFormat("    AND alarm_info.LEVEL {0} @LEVEL_ID\r\n", op);
                    }
                }
                if (condition.ContainsKey("@DEVICE_MAC"))
                {
                    sb.AppendLine("    AND alarm_info.DEVICE = @DEVICE_MAC");
                }
                if (condition.ContainsKey("@CAMERA"))
                {
                    sb.AppendLine("    AND alarm_info.CAMERA = @CAMERA");
                }
                if (condition.ContainsKey("@PID"))
                {
                    sb.AppendLine("    AND alarm_info.PID = @PID");
                }
                if (condition.ContainsKey("@USER"))
                {
                    sb.AppendLine("    AND IFNULL(alarm_info.USER, '') = @USER");
                }
                if (condition.ContainsKey("@CONTAINING"))
                {
                    sb.AppendLine("    AND alarm_info.DESCRIPTION LIKE @CONTAINING");
                }
                if (condition.ContainsKey("@TIME_ST"))
                {
                    sb.AppendLine("    AND unix_timestamp(alarm_info.OCCUR_AT) >= unix_timestamp(@TIME_ST)");
                }
                if (condition.ContainsKey("@TIME_ED"))
                {
                    sb.AppendLine("    AND unix_timestamp(alarm_info.OCCUR_AT) <= unix_timestamp(@TIME_ED)");
                }
            }

            sb.AppendLine("ORDER BY");
            // Sorting by descending IDX returns the highest IDX first, which also fixes the page
            // boundaries used by LIMIT.
            sb.AppendLine("    alarm_info.IDX DESC");

            // Paging needs both values. For example, offset 20 and count 10 give "LIMIT 20,10",
            // which skips 20 rows and returns the next 10; if either value is missing, all rows
            // come back.
            if (offset.HasValue && count.HasValue)
            {
                sb.AppendFormat("LIMIT {0},{1}\r\n", offset.Value, count.Value);
            }

            return sb.ToString();
        }

        static string CreateSqlForGetAlarmsMultipleOperation(Dictionary<string, object> condition, int? offset, int? count)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("SELECT");
            sb.AppendLine("    alarm_info.IDX,");
            sb.AppendLine("    alarm_info.TYPE TYPE_ID,");
            sb.AppendLine("    alarm_type.DESCRIPTION TYPE_DESC,");
            sb.AppendLine("    alarm_info.LEVEL LEVEL_ID,");
            sb.AppendLine("    alarm_level.DESCRIPTION LEVEL_DESC,");
            sb.AppendLine("    alarm_level.COLOR_ON_ALARMS,");
            sb.AppendLine("    alarm_level.FONT_COLOR,");
            sb.AppendLine("    alarm_info.EMERGENCY EMERGENCY_ID,");
            sb.AppendLine("    alarm_info.OCCUR_AT,");
            sb.AppendLine("    alarm_info.STOP_AT,");
            sb.AppendLine("    alarm_info.DEVICE DEVICE_MAC,");
            sb.AppendLine("    alarm_info.CAMERA,");
            sb.AppendLine("    alarm_info.PID,");

            sb.AppendLine("    device_info.HOST DEVICE_HOST,");
            sb.AppendLine("    device_info.PORT DEVICE_PORT,");
            sb.AppendLine("    device_info.NAME DEVICE_NM,");

            sb.AppendLine("    alarm_info.USER,");
            sb.AppendLine("    alarm_info.DESCRIPTION,");
            sb.AppendLine("    alarm_info.ACKNOWLEDGED_BY,");
            sb.AppendLine("    alarm_info.ACKNOWLEDGED_AT,");
            sb.AppendLine("    alarm_info.CLOSED_BY,");
            sb.AppendLine("    alarm_info.CLOSED_AT,");
            sb.AppendLine("    alarm_attachment.PICTURE IS NOT NULL HASATTACHMENT");
            sb.AppendLine("FROM alarm_info");
            sb.AppendLine("LEFT JOIN alarm_type");
            sb.AppendLine("    ON alarm_type.IDX = alarm_info.TYPE");
            sb.AppendLine("LEFT JOIN alarm_attachment");
            sb.AppendLine("    ON alarm_attachment.ALARM = alarm_info.IDX");
            sb.AppendLine("LEFT JOIN alarm_level");
            sb.AppendLine("    ON alarm_level.IDX = alarm_info.LEVEL");
            sb.AppendLine("LEFT JOIN device_info");
            sb.AppendLine("    ON device_info.MAC = alarm_info.DEVICE");

            sb.AppendLine("WHERE 1 = 1");

            if (condition != null && condition.Count > 0)
            {
                if (condition.ContainsKey("CLOSED_AT"))
                {
                    // Uses Append, not AppendLine, because this format already ends in \r\n. With
                    // forWhat 1 the dictionary's value, not its key, must be an IS operand, as in
                    // { "x": "NOT NULL" }.
                    sb.Append(AnalyseCondition("    AND alarm_info.CLOSED_AT IS {0}\r\n", condition["CLOSED_AT"], 1));
                }
                if (condition.ContainsKey("ACKNOWLEDGED_AT"))
                {
                    // ACKNOWLEDGED_AT still takes a plain value, as in the other builders, not a
                    // dictionary.
                    sb.AppendFormat("    AND alarm_info.ACKNOWLEDGED_AT IS {0}\r\n", SafeSqlToken(condition["ACKNOWLEDGED_AT"], _sqlIsOperands));
                }
                if (condition.ContainsKey("@TYPE_ID"))
                {
                    // Example: { "<>": 5 } gives "AND alarm_info.TYPE <> @TYPE_ID". A plain value
                    // that is not a dictionary gives an empty string, so only a blank line is
                    // added and no type filter applies.
                    sb.AppendLine(AnalyseCondition("    AND alarm_info.TYPE {0} @TYPE_ID", condition["@TYPE_ID"], 0));
                }
                if (condition.ContainsKey("@LEVEL_ID"))
                {
                    sb.AppendLine(AnalyseCondition("    AND alarm_info.LEVEL {0} @LEVEL_ID", condition["@LEVEL_ID"], 0));
                }
                if (condition.ContainsKey("@DEVICE_MAC"))
                {
                    sb.AppendLine(AnalyseCondition("    AND alarm_info.DEVICE {0} @DEVICE_MAC", condition["@DEVICE_MAC"], 0));
                }
                if (condition.ContainsKey("@CAMERA"))
                {
                    sb.AppendLine(AnalyseCondition("    AND alarm_info.CAMERA {0} @CAMERA", condition["@CAMERA"], 0));
                }
                if (condition.ContainsKey("@PID"))
                {
                    sb.AppendLine(AnalyseCondition("    AND alarm_info.PID {0} @PID", condition["@PID"], 0));
                }
                if (condition.ContainsKey("@USER"))
                {
                    sb.AppendLine(AnalyseCondition("    AND IFNULL(alarm_info.USER, '') {0} @USER", condition["@USER"], 0));
                }
                if (condition.ContainsKey("@CONTAINING"))
                {
                    // The format has no {0}, so the operator key is ignored, but the value must
                    // still be a dictionary or no LIKE clause is added.
                    sb.AppendLine(AnalyseCondition("    AND alarm_info.DESCRIPTION LIKE @CONTAINING", condition["@CONTAINING"], 0));
                }
                if (condition.ContainsKey("@TIME_ST"))
                {
                    // Time bounds are fixed inclusive comparisons and take plain values, not
                    // operator dictionaries.
                    sb.AppendLine("    AND unix_timestamp(alarm_info.OCCUR_AT) >= unix_timestamp(@TIME_ST)");
                }
                if (condition.ContainsKey("@TIME_ED"))
                {
                    sb.AppendLine("    AND unix_timestamp(alarm_info.OCCUR_AT) <= unix_timestamp(@TIME_ED)");
                }
            }

            sb.AppendLine("ORDER BY");
            sb.AppendLine("    alarm_info.IDX DESC");

            if (offset.HasValue && count.HasValue)
            {
                sb.AppendFormat("LIMIT {0},{1}\r\n", offset.Value, count.Value);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Turns a one-entry dictionary into clause text by filling the format with its first
        /// entry. forWhat 0 uses the checked key as an operator, 1 uses the checked value as an IS
        /// operand, and 2 inserts the key and value as they stand. Any other forWhat returns an
        /// empty string.
        /// </summary>
        static string AnalyseCondition(string format, object condition, int forWhat)
        {
            if (condition is Dictionary<string, object>)
            {
                var iter = (condition as Dictionary<string, object>).GetEnumerator();

                // Only the first entry is read, and later entries are ignored. For an empty
                // dictionary MoveNext returns false and Current is the default pair with a null
                // key, which SafeSqlToken turns into an empty string.
                iter.MoveNext();

                string ret = string.Empty;

                switch (forWhat)
                {
                    case 0:
                        // The key is matched against _sqlCompareOperators; "like" comes back as
                        // "LIKE", and an unlisted key leaves an empty string between the column
                        // and its placeholder.
                        ret = string.Format(format, SafeSqlToken(iter.Current.Key, _sqlCompareOperators));
                        break;

                    case 1:
                        // The value is matched against _sqlIsOperands, so { "x": "null" } fills
                        // the format with "NULL".
                        ret = string.Format(format, SafeSqlToken(iter.Current.Value, _sqlIsOperands));
                        break;

                    case 2:
                        // Fills {0} with the key and {1} with the value, with no list check.
                        ret = string.Format(format, iter.Current.Key, iter.Current.Value);
                        break;

                    default:
                        break;
                }

                iter.Dispose();

                return ret;
            }

            // A condition that is not a Dictionary<string, object> (a plain string or number, for
            // example) produces no clause text at all.
            return string.Empty;
        }

        /// <summary>
        /// Returns the entry of allowed that equals the trimmed text of value, ignoring case, in
        /// the entry's own casing. A null value or one with no match returns an empty string.
        /// </summary>
        static string SafeSqlToken(object value, string[] allowed)
        {
            string text = value == null ? string.Empty : value.ToString().Trim();
            foreach (string token in allowed)
            {
                if (string.Equals(text, token, StringComparison.OrdinalIgnoreCase))
                {
                    // Returning the list's own token rather than the input means the SQL text only
                    // ever contains strings from the allowed array.
                    return token;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the alarm list query limited to the given IDX values. The ids are written into
        /// the text directly, which keeps them to digits and minus signs because they are ints.
        /// </summary>
        static string CreateSqlForGetAlarms(int[] alarmIdxArray)
        {
            StringBuilder idxArray = new StringBuilder();
            // Joins the ids with commas, for example { 5, 9, 12 } becomes "5,9,12". A null array
            // throws here on Length.
            for (int i = 0; i < alarmIdxArray.Length; i++)
            {
                if (i > 0)
                {
                    idxArray.Append(',');
                }
                idxArray.Append(alarmIdxArray[i]);
            }

            StringBuilder sb = new StringBuilder();

            sb.AppendLine("SELECT");
            sb.AppendLine("    alarm_info.IDX,");
            sb.AppendLine("    alarm_info.TYPE TYPE_ID,");
            sb.AppendLine("    alarm_type.DESCRIPTION TYPE_DESC,");
            sb.AppendLine("    alarm_info.LEVEL LEVEL_ID,");
            sb.AppendLine("    alarm_level.DESCRIPTION LEVEL_DESC,");
            sb.AppendLine("    alarm_level.COLOR_ON_ALARMS,");
            sb.AppendLine("    alarm_level.FONT_COLOR,");
            sb.AppendLine("    alarm_info.EMERGENCY EMERGENCY_ID,");
            sb.AppendLine("    alarm_info.OCCUR_AT,");
            sb.AppendLine("    alarm_info.STOP_AT,");
            sb.AppendLine("    alarm_info.DEVICE DEVICE_MAC,");
            sb.AppendLine("    alarm_info.CAMERA,");
            sb.AppendLine("    alarm_info.PID,");

            sb.AppendLine("    device_info.HOST DEVICE_HOST,");
            sb.AppendLine("    device_info.PORT DEVICE_PORT,");
            sb.AppendLine("    device_info.NAME DEVICE_NM,");

            sb.AppendLine("    alarm_info.USER,");
            sb.AppendLine("    alarm_info.DESCRIPTION,");
            sb.AppendLine("    alarm_info.ACKNOWLEDGED_BY,");
            sb.AppendLine("    alarm_info.ACKNOWLEDGED_AT,");
            sb.AppendLine("    alarm_info.CLOSED_BY,");
            sb.AppendLine("    alarm_info.CLOSED_AT,");
            sb.AppendLine("    alarm_attachment.PICTURE IS NOT NULL HASATTACHMENT");
            sb.AppendLine("FROM alarm_info");
            sb.AppendLine("LEFT JOIN alarm_type");
            sb.AppendLine("    ON alarm_type.IDX = alarm_info.TYPE");
            sb.AppendLine("LEFT JOIN alarm_attachment");
            sb.AppendLine("    ON alarm_attachment.ALARM = alarm_info.IDX");
            sb.AppendLine("LEFT JOIN alarm_level");
            sb.AppendLine("    ON alarm_level.IDX = alarm_info.LEVEL");
            sb.AppendLine("LEFT JOIN device_info");
            sb.AppendLine("    ON device_info.MAC = alarm_info.DEVICE");

            // An empty array adds no WHERE clause, so the query selects every alarm.
            if (idxArray.Length > 0)
            {
                sb.AppendFormat("WHERE alarm_info.IDX IN ({0})", idxArray);
            }

            sb.AppendLine("ORDER BY");
            sb.AppendLine("    alarm_info.IDX DESC");

            return sb.ToString();
        }

        #endregion

        #region Procedures and locations

        public static bool DeleteProcedures(DataTable deletedProcedures)
        {
            bool retValue = false;

            IComDataVisitor visitor = VisitorFactory.CreateComDataVisitor();

            if (visitor != null)
                using (visitor)
                {
                    DbParameter param = null;
                    try
                    {
                        visitor.Initialize();

                        // Every ExecuteSQL call below reuses this one command, so the single @pID
                        // parameter is refilled for each row rather than added again.
                        visitor.ComCommand.CommandType = CommandType.StoredProcedure;

                        // @pID
                        param = visitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pID";
                        param.DbType = DbType.Int32;
                        visitor.ComCommand.Parameters.Add(param);

                        visitor.OpenConnection();

                        int affected = 0;

                        visitor.BeginTransaction();

                        // An empty table runs nothing, commits, and returns false because affected
                        // stays 0.
                        foreach (DataRow row in deletedProcedures.Rows)
                        {
                            foreach (DataColumn col in deletedProcedures.Columns)
                            {
                                // Each column's name is used to look up a parameter, so every
                                // column must be named exactly like a declared parameter, here
                                // "@pID".
                                visitor.ComCommand.Parameters[col.ColumnName].Value = row[col];
                            }

                            // The affected counts are summed over all rows, so one row that
                            // deletes something is enough for a true result.
                            affected += visitor.ExecuteSQL(_cmdDeleteProcedures);
                        }

                        visitor.CommitTransaction();

                        if (affected > 0)
                        {
                            retValue = true;
                        }
                    }
                    catch
                    {
                        // Any exception, from opening the connection through commit, rolls back
                        // and leaves retValue false.
                        visitor.RollbackTransaction();
                    }
                    finally
                    {
                        param = null;
                    }
                }

            return retValue;
        }

        public static bool DeleteProcedureSteps(DataTable deletedProcedureSteps)
        {
            bool retValue = false;

            IComDataVisitor visitor = VisitorFactory.CreateComDataVisitor();

            if (visitor != null)
                using (visitor)
                {
                    DbParameter param = null;
                    try
                    {
                        visitor.Initialize();

                        visitor.ComCommand.CommandType = CommandType.StoredProcedure;

                        // @pSTEP_ID
                        param = visitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pSTEP_ID";
                        param.DbType = DbType.Int32;
                        visitor.ComCommand.Parameters.Add(param);

                        visitor.OpenConnection();

                        int affected = 0;

                        visitor.BeginTransaction();

                        foreach (DataRow row in deletedProcedureSteps.Rows)
                        {
                            foreach (DataColumn col in deletedProcedureSteps.Columns)
                            {
                                // Only columns named like declared parameters can be copied; here
                                // that means "@pSTEP_ID".
                                visitor.ComCommand.Parameters[col.ColumnName].Value = row[col];
                            }

                            affected += visitor.ExecuteSQL(_cmdDeleteProcedureSteps);
                        }

                        visitor.CommitTransaction();

                        if (affected > 0)
                        {
                            retValue = true;
                        }
                    }
                    catch
                    {
                        visitor.RollbackTransaction();
                    }
                    finally
                    {
                        param = null;
                    }
                }

            return retValue;
        }



        public static bool UpdateProcedures(DataTable updatedProcedures, ref int procId)
        {
            Debug.WriteLine("Entered UpdateProcedures in AlarmInfo Manager");
            bool retValue = false;

            IComDataVisitor visitor = VisitorFactory.CreateComDataVisitor();

            if (visitor != null)
            {
                DbParameter param = null;

                try
                {
                    visitor.Initialize();

                    visitor.ComCommand.CommandType = CommandType.StoredProcedure;

                    // @pID
                    param = visitor.ComCommand.CreateParameter();
                    param.ParameterName = "@pID";
                    param.DbType = DbType.Int32;
                    visitor.ComCommand.Parameters.Add(param);


                    //PROC_NAME
                    param = visitor.ComCommand.CreateParameter();
                    param.ParameterName = "@pNAME";
                    param.DbType = DbType.String;
                    visitor.ComCommand.Parameters.Add(param);


                    //OUT_ID
                    param = visitor.ComCommand.CreateParameter();
                    param.ParameterName = "@pOUT_ID";
                    param.DbType = DbType.Int32;
                    param.Direction = ParameterDirection.Output;
                    visitor.ComCommand.Parameters.Add(param);


                    //FOLLOW_ORDER
                    param = visitor.ComCommand.CreateParameter();
                    param.ParameterName = "@pFOLLOW_ORDER";
                    param.DbType = DbType.Boolean;
                    visitor.ComCommand.Parameters.Add(param);


                    visitor.OpenConnection();

                    int affected = 0;

                    visitor.BeginTransaction();
                    Debug.WriteLine("Adding paramater in alarminfomanager updat procedures");
                    foreach (DataColumn col in updatedProcedures.Columns)
                    {
                        // Only the last row is sent, and earlier rows are ignored. On an empty
                        // table Rows[-1] throws when there is any column, so the call ends in the
                        // catch and returns false.
                        visitor.ComCommand.Parameters[col.ColumnName].Value =
                            updatedProcedures.Rows[updatedProcedures.Rows.Count - 1][col];
                    }

                    // Copies @pID into @pOUT_ID before execution. The value the command leaves
                    // there afterwards is what procId receives.
                    visitor.ComCommand.Parameters["@pOUT_ID"].Value = visitor.ComCommand.Parameters["@pID"].Value;

                    affected += visitor.ExecuteSQL(_cmdUpdateProcedures);

                    visitor.CommitTransaction();

                    // The cast needs the output to hold an int; anything else throws into the
                    // catch, which logs the message and rolls back.
                    procId = (int)(visitor.ComCommand.Parameters["@pOUT_ID"].Value);

                    if (affected > 0)
                    {
                        retValue = true;
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                    visitor.RollbackTransaction();
                }
                finally
                {
                    param = null;
                    // There is no using block here, so the finally disposes the visitor whether
                    // the work succeeded or not.
                    visitor.Dispose();
                }
            }

            return retValue;
        }


        public static bool UpdateProcedureSteps(DataTable updatedProcedureSteps, ref int stepId)
        {
            bool retValue = false;

            IComDataVisitor visitor = VisitorFactory.CreateComDataVisitor();

            if (visitor != null)
            {
                DbParameter param = null;
                try
                {
                    visitor.Initialize();

                    visitor.ComCommand.CommandType = CommandType.StoredProcedure;

                    // @pID
                    param = visitor.ComCommand.CreateParameter();
                    param.ParameterName = "@pID";
                    param.DbType = DbType.Int32;
                    visitor.ComCommand.Parameters.Add(param);


                    //STEP_NUM
                    param = visitor.ComCommand.CreateParameter();
                    param.ParameterName = "@pSTEP_NUM";
                    param.DbType = DbType.Int32;
                    visitor.ComCommand.Parameters.Add(param);


                    //STEP
                    param = visitor.ComCommand.CreateParameter();
                    param.ParameterName = "@pSTEP";
                    param.DbType = DbType.String;
                    visitor.ComCommand.Parameters.Add(param);

                    //STEP_ID
                    param = visitor.ComCommand.CreateParameter();
                    param.ParameterName = "@pSTEP_ID";
                    param.DbType = DbType.Int32;
                    visitor.ComCommand.Parameters.Add(param);


                    //OUT_ID
                    param = visitor.ComCommand.CreateParameter();
                    param.ParameterName = "@pOUT_ID";
                    param.DbType = DbType.Int32;
                    param.Direction = ParameterDirection.Output;
                    visitor.ComCommand.Parameters.Add(param);


                    visitor.OpenConnection();

                    int affected = 0;

                    visitor.BeginTransaction();

                    foreach (DataColumn col in updatedProcedureSteps.Columns)
                    {
                        // Column names must match the parameter names declared above, and only the
                        // final row's values are used.
                        visitor.ComCommand.Parameters[col.ColumnName].Value =
                            updatedProcedureSteps.Rows[updatedProcedureSteps.Rows.Count - 1][col];
                    }

                    visitor.ComCommand.Parameters["@pOUT_ID"].Value = visitor.ComCommand.Parameters["@pID"].Value;

                    affected += visitor.ExecuteSQL(_cmdUpdateProcedureSteps);

                    visitor.CommitTransaction();

                    // stepId is set only after commit; an exception before this line leaves the
                    // caller's value as it was.
                    stepId = (int)(visitor.ComCommand.Parameters["@pOUT_ID"].Value);

                    if (affected > 0)
                    {
                        retValue = true;
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                    visitor.RollbackTransaction();
                }
                finally
                {
                    param = null;
                    visitor.Dispose();
                }
            }

            return retValue;
        }


        public static int UpdateLocation(DataTable updatedLocation)
        {
            int retValue = -1;
            IComDataVisitor visitor = VisitorFactory.CreateComDataVisitor();
            if (visitor != null)
            {
                DbParameter param = null;

                try
                {
                    visitor.Initialize();

                    visitor.ComCommand.CommandType = CommandType.StoredProcedure;

                    // @pID
                    param = visitor.ComCommand.CreateParameter();
                    param.ParameterName = "@pID";
                    param.DbType = DbType.Int32;
                    visitor.ComCommand.Parameters.Add(param);

                    param = visitor.ComCommand.CreateParameter();
                    param.ParameterName = "@pNAME";
                    param.DbType = DbType.String;
                    visitor.ComCommand.Parameters.Add(param);

                    //OUT_ID
                    param = visitor.ComCommand.CreateParameter();
                    param.ParameterName = "@pOUT_ID";
                    param.DbType = DbType.Int32;
                    param.Direction = ParameterDirection.Output;
                    visitor.ComCommand.Parameters.Add(param);


                    param = visitor.ComCommand.CreateParameter();
                    param.ParameterName = "@pADDRESS";
                    param.DbType = DbType.String;
                    visitor.ComCommand.Parameters.Add(param);


                    visitor.OpenConnection();

                    int affected = 0;

                    visitor.BeginTransaction();

                    foreach (DataColumn col in updatedLocation.Columns)
                    {
                        // As in the other update methods, every column must be named like one of
                        // @pID, @pNAME, @pOUT_ID or @pADDRESS.
                        visitor.ComCommand.Parameters[col.ColumnName].Value =
                            updatedLocation.Rows[updatedLocation.Rows.Count - 1][col];
                    }

                    visitor.ComCommand.Parameters["@pOUT_ID"].Value = visitor.ComCommand.Parameters["@pID"].Value;

                    affected += visitor.ExecuteSQL(_cmdUpdateLocation);

                    visitor.CommitTransaction();

                    // If this cast throws, retValue keeps its initial -1 through the catch.
                    retValue = (int)(visitor.ComCommand.Parameters["@pOUT_ID"].Value);


                    // Even after a successful commit and id read, zero affected rows replaces the
                    // id with -1, so callers see a single failure value.
                    if (affected <= 0)
                    {
                        retValue = -1;
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                    visitor.RollbackTransaction();
                }
                finally
                {
                    param = null;
                    visitor.Dispose();
                }
            }

            return retValue;

        }

        /// <summary>
        /// Returns the steps that the command in _cmdGetProcedureStep returns for procedure id, or
        /// null when no visitor is created or any exception occurs. No transaction is opened
        /// because nothing is written.
        /// </summary>
        public static DataTable GetProcedureSteps(int id)
        {


            DataTable dt = null;

            IComDataVisitor visitor = VisitorFactory.CreateComDataVisitor();

            if (visitor != null)
            {
                DbParameter param = null;
                Debug.WriteLine("Datavisitor != null");
                try
                {
                    visitor.Initialize();

                    visitor.ComCommand.CommandType = CommandType.StoredProcedure;
                   
                    //Parameters to retrieve steps
                    //pID
                    param = visitor.ComCommand.CreateParameter();
                    param.ParameterName = "@pID";
                    param.DbType = DbType.Int32;
                    // The id is bound as @pID directly, so unlike the update methods no DataTable
                    // supplies the value.
                    param.Value = id;
                    visitor.ComCommand.Parameters.Add(param);
                    Debug.WriteLine("Data Table is about to be created");

                    visitor.OpenConnection();

                    // GetDataTable is called only after OpenConnection; if it throws, dt stays
                    // null and only the message is logged.
                    dt = visitor.GetDataTable(_cmdGetProcedureStep);
                    Debug.WriteLine("Data Table is being created");
                }
               catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
                finally
                {
                    visitor.Dispose();
                }
            }


            // Callers must handle null as well as an empty table, since failures return null
            // instead of throwing.
            return dt;


            #endregion
        }
    }
}
