/*
 * Reads and writes the alarm service's lookup data through stored procedures: phone carriers and
 * device contacts, stored Twitter credentials, the mapping between alarm GUIDs and integer
 * indexes, filter-to-sensor mappings, and a date-based purge of old alarms. Most methods follow
 * the same sequence: get a visitor from VisitorFactory inside a using block, Initialize it, set
 * the command type, add parameters, OpenConnection, run one command, then convert the result after
 * the visitor is disposed. Database failures are swallowed and show up only in the return value,
 * as an empty object or list, false or null. The Twitter save and delete and the mapping update
 * wrap their commands in BeginTransaction and CommitTransaction and roll back in the catch.
 * GetContactByIdx chains into GetPhoneCarrierInfoById, so one contact lookup costs two separate
 * queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garlebex.DataAccess.DALFactory;
using Garlebex.AMContract.Entities;
using System.Data;
using System.Diagnostics;
using Garlebex.DataAccess.IDAL;
using System.Data.Common;
using System.Windows;

namespace Garlebex.AMData
{
    public static partial class AlarmInfoManager
    {

        /// <summary>
        /// Returns every carrier row from the procedure as a PhoneCarrierInfo. The list is empty
        /// when the visitor can't be created, the query fails or no rows come back.
        /// </summary>
        public static List<PhoneCarrierInfo> GetPhoneCarriers()
        {
            List<PhoneCarrierInfo> phoneCarrierList = new List<PhoneCarrierInfo>();
            // Starts as an empty table so a failed query leaves nothing to map. The null check
            // below still guards against GetDataTable itself returning null.
            DataTable dataTable = new DataTable();

            using (IComDataVisitor dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                // When the factory returns null, the method skips the query and returns an empty
                // list.
                if (dataVisitor != null)
                {
                    try
                    {
                        dataVisitor.Initialize();
                        // GetDataTable is given a procedure name rather than SQL text, so the
                        // command type is set before the call.
                        dataVisitor.ComCommand.CommandType = CommandType.StoredProcedure;
                        dataVisitor.OpenConnection();

                        dataTable = dataVisitor.GetDataTable(_cmdGetPhoneCarriers);
                    }
                    catch (Exception ex)
                    {
                        // Errors go only to the debug output, so the caller cannot tell a failure
                        // from a table with no rows.
                        Debug.WriteLine(ex.Message);
                    }

                }
            }

            if (dataTable != null && dataTable.Rows.Count > 0)
            {
                foreach (DataRow row in dataTable.Rows)
                {
                    // Mapping runs outside the try, so a null or non-integer ID makes the cast
                    // throw to the caller instead of being swallowed. CARRIER_KEY is read only
                    // here; the by-id and by-key lookups leave Key unset.
                    var info = new PhoneCarrierInfo
                    {
                        Id = (int)row["ID"],
                        Carrier = row["CARRIER"].ToString(),
                        Email = row["EMAIL"].ToString(),
                        Key = row["CARRIER_KEY"].ToString()
                    };
                    phoneCarrierList.Add(info);
                }
            }

            return phoneCarrierList;
        }

        /// <summary>
        /// Loads one contact by its IDX and fills in PhoneEmail from the carrier the contact refers
        /// to. An unknown IDX, a missing visitor or a failed query returns a freshly constructed
        /// DeviceContact with nothing set from the database.
        /// </summary>
        public static DeviceContact GetContactByIdx(int id)
        {
            DeviceContact deviceContact = new DeviceContact();
            DataTable dataTable = null;

            using (IComDataVisitor dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    DbParameter dbParameter = null;

                    Debug.WriteLine("Datavisitor != null");

                    try
                    {
                        dataVisitor.Initialize();
                        dataVisitor.ComCommand.CommandType = CommandType.StoredProcedure;
                        dbParameter = dataVisitor.ComCommand.CreateParameter();
                        // The parameter name must match the one the stored procedure declares.
                        dbParameter.ParameterName = "@pIDX";
                        dbParameter.DbType = DbType.Int32;

                        dbParameter.Value = id;
                        dataVisitor.ComCommand.Parameters.Add(dbParameter);

                        dataVisitor.OpenConnection();

                        dataTable = dataVisitor.GetDataTable(_cmdGetContactByIdx);
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex.Message);
                    }

                }
            }
            if (dataTable != null && dataTable.Rows.Count > 0)
            {
                // Only the first row is used; any further rows from the procedure are ignored.
                var row = dataTable.Rows[0];
                deviceContact.Idx = (int)row["IDX"];
                deviceContact.Phone = row["PHONE"].ToString();
                deviceContact.Email = row["EMAIL"].ToString();
                // CARRIER_ID is cast directly, so a NULL carrier column throws here, outside the
                // try, and reaches the caller.
                deviceContact.CarrierId = (int)row["CARRIER_ID"];
                deviceContact.FullName = row["FULL_NAME"].ToString();

                // Runs a second query with its own visitor after the first one has been disposed.
                // If the carrier is not found, pcInfo is a new PhoneCarrierInfo, so PhoneEmail
                // gets whatever Email such an object holds by default rather than an error.
                PhoneCarrierInfo pcInfo = GetPhoneCarrierInfoById(deviceContact.CarrierId);
                deviceContact.PhoneEmail = pcInfo.Email;
            }

            return deviceContact;
        }

        /// <summary>
        /// Looks up one carrier by ID. On no match or any failure it returns a new PhoneCarrierInfo
        /// whose fields were not set from the database, so callers can tell absence from failure
        /// only by inspecting those fields.
        /// </summary>
        public static PhoneCarrierInfo GetPhoneCarrierInfoById(int carrierId)
        {
            PhoneCarrierInfo pcInfo = new PhoneCarrierInfo();
            DataTable dataTable = null;

            using (IComDataVisitor dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    DbParameter dbParameter = null;

                    Debug.WriteLine("Datavisitor != null");

                    try
                    {
                        dataVisitor.Initialize();
                        dataVisitor.ComCommand.CommandType = CommandType.StoredProcedure;
                        dbParameter = dataVisitor.ComCommand.CreateParameter();
                        dbParameter.ParameterName = "@pID";
                        dbParameter.DbType = DbType.Int32;

                        dbParameter.Value = carrierId;
                        dataVisitor.ComCommand.Parameters.Add(dbParameter);

                        dataVisitor.OpenConnection();

                        dataTable = dataVisitor.GetDataTable(_cmdGetPhoneCarrierById);
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex.Message);
                    }
                   
                }
            }
            if (dataTable != null && dataTable.Rows.Count > 0)
            {
                // Only the first row counts, and Key is not read here, unlike in GetPhoneCarriers.
                var row = dataTable.Rows[0];
                pcInfo.Id = (int)row["ID"];
                pcInfo.Carrier = row["CARRIER"].ToString();
                pcInfo.Email = row["EMAIL"].ToString();
            }

            return pcInfo;
        }

        public static PhoneCarrierInfo GetPhoneCarrierInfoByKey(string carrierKey)
        {
            PhoneCarrierInfo pcInfo = new PhoneCarrierInfo();
            DataTable dataTable = null;

            using (IComDataVisitor dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if(dataVisitor != null)
                {
                    DbParameter dbParameter = null;

                    Debug.WriteLine("Datavisitor != null");

                    try
                    {
                        dataVisitor.Initialize();
                        dataVisitor.ComCommand.CommandType = CommandType.StoredProcedure;
                        dbParameter = dataVisitor.ComCommand.CreateParameter();
                        dbParameter.ParameterName = "@pKEY";
                        dbParameter.DbType = DbType.String;

                        dbParameter.Value = carrierKey;
                        dataVisitor.ComCommand.Parameters.Add(dbParameter);

                        dataVisitor.OpenConnection();

                        dataTable = dataVisitor.GetDataTable(_cmdGetPhoneCarrierByKey);
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex.Message);
                    }

                }
            }
            if(dataTable != null && dataTable.Rows.Count > 0)
            {
                var row = dataTable.Rows[0];
                // Key stays unset even though the match was made on it; the caller already holds
                // that value as the argument.
                pcInfo.Id = (int)row["ID"];
                pcInfo.Carrier = row["CARRIER"].ToString();
                pcInfo.Email = row["EMAIL"].ToString();
            }

            return pcInfo;
        }

        /// <summary>
        /// Writes one Twitter account's ID, user name, token and token secret through the save
        /// procedure inside a transaction. It returns true only when the procedure reports at least
        /// one affected row, so a procedure that runs but reports zero rows reads as failure.
        /// </summary>
        public static bool SaveTwitterInformation(TwitterInfo twitterInfo)
        {
            bool isSucceeded = false;

            using (IComDataVisitor visitor = VisitorFactory.CreateComDataVisitor())
            {
                if (visitor != null)
                {
                    DbParameter parameter = null;
                    try
                    {
                        visitor.Initialize();
                        visitor.ComCommand.CommandType = CommandType.StoredProcedure;
                        parameter = visitor.ComCommand.CreateParameter();
                        // All four parameters are built by reusing one variable, and each is added
                        // to the command before the variable is reassigned.
                        parameter.ParameterName = "@pID";
                        parameter.DbType = DbType.Int32;

                        parameter.Value = twitterInfo.Id;
                        visitor.ComCommand.Parameters.Add(parameter);

                        parameter = visitor.ComCommand.CreateParameter();
                        parameter.ParameterName = "@pUSER_NAME";
                        parameter.DbType = DbType.String;
                        parameter.Value = twitterInfo.UserName;
                        visitor.ComCommand.Parameters.Add(parameter);

                        parameter = visitor.ComCommand.CreateParameter();
                        parameter.ParameterName = "@pTOKEN_KEY";
                        parameter.DbType = DbType.String;
                        parameter.Value = twitterInfo.Token;
                        visitor.ComCommand.Parameters.Add(parameter);

                        parameter = visitor.ComCommand.CreateParameter();
                        parameter.ParameterName = "@pTOKEN_SECRET";
                        parameter.DbType = DbType.String;
                        parameter.Value = twitterInfo.TokenSecret;
                        visitor.ComCommand.Parameters.Add(parameter);

                        visitor.OpenConnection();

                        int addedRowCount = 0;
                        // The transaction opens after the connection. ExecuteSQL's row count is
                        // captured before the commit and checked after it.
                        visitor.BeginTransaction();
                        addedRowCount = visitor.ExecuteSQL(_cmdSaveTwitterInfo);
                        visitor.CommitTransaction();

                        if (addedRowCount > 0)
                        {
                            isSucceeded = true;
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception rolls back and leaves isSucceeded false, so the caller
                        // sees only false.
                        visitor.RollbackTransaction();
                    }
                    finally
                    {
                        parameter = null;
                    }
                }
            }

            return isSucceeded;
        }

        /// <summary>
        /// Returns every stored Twitter record, or an empty list on failure, in the same way as
        /// GetPhoneCarriers.
        /// </summary>
        public static List<TwitterInfo> GetAllTwitterInfo()
        {
            List<TwitterInfo> twitterInfoList = new List<TwitterInfo>();
            DataTable dataTable = new DataTable();

            using (IComDataVisitor dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    try
                    {
                        dataVisitor.Initialize();
                        dataVisitor.ComCommand.CommandType = CommandType.StoredProcedure;
                        dataVisitor.OpenConnection();

                        dataTable = dataVisitor.GetDataTable(_cmdGetAllTwitterInfo);
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex.Message);
                    }
                    
                }
            }

            if (dataTable != null && dataTable.Rows.Count > 0)
            {
                foreach (DataRow row in dataTable.Rows)
                {
                    // Token and TokenSecret are read from TOKEN_KEY and TOKEN_SECRET, the same
                    // names as the parameters SaveTwitterInformation sends.
                    var twitterInfo = new TwitterInfo
                    {
                        Id = (int)row["ID"],
                        UserName = row["USER_NAME"].ToString(),
                        Token = row["TOKEN_KEY"].ToString(),
                        TokenSecret = row["TOKEN_SECRET"].ToString()
                    };
                    twitterInfoList.Add(twitterInfo);
                }
            }

            return twitterInfoList;
        }

        /// <summary>
        /// Runs the delete procedure, with no parameters, inside a transaction. Unlike
        /// SaveTwitterInformation it ignores the row count, so it returns true whenever the
        /// procedure runs without throwing, even when nothing was deleted.
        /// </summary>
        public static bool DeleteTwitterInformation()
        {
            bool isSucceeded = false;

            using (IComDataVisitor visitor = VisitorFactory.CreateComDataVisitor())
            {
                if(visitor != null)
                {
                    try
                    {
                        visitor.Initialize();
                        visitor.ComCommand.CommandType = CommandType.StoredProcedure;

                        visitor.OpenConnection();

                        visitor.BeginTransaction();
                        visitor.ExecuteSQL(_cmdDeleteTwitterInformation);
                        visitor.CommitTransaction();

                        isSucceeded = true;
                    }
                    catch 
                    {
                        isSucceeded = false;
                        visitor.RollbackTransaction();
                    }
                }
            }

            return isSucceeded;
        }

        /// <summary>
        /// Maps each GUID to its alarm index with one scalar query per GUID over a single open
        /// connection. Unmatched GUIDs are skipped, so the result can be shorter than the input and
        /// positions don't line up: three GUIDs with the second unknown give two indexes, for the
        /// first and third. An exception stops the loop and returns the indexes gathered so far.
        /// </summary>
        public static List<int> GetAlarmIndeiesByGuid(List<string> guids)
        {
            List<int> idies = new List<int>();
            using (IComDataVisitor visitor = VisitorFactory.CreateComDataVisitor())
            {
                if (visitor != null)
                {
                    try
                    {
                        visitor.Initialize();
                        visitor.ComCommand.CommandType = CommandType.StoredProcedure;
                        visitor.OpenConnection();

                        foreach (var guid in guids)
                        {
                            // The command object is reused on every pass, so the previous GUID's
                            // parameter must be cleared or the command would carry two @pGUID
                            // parameters.
                            visitor.ComCommand.Parameters.Clear();
                            DbParameter parameter = visitor.ComCommand.CreateParameter();
                            parameter.ParameterName = "@pGUID";
                            parameter.DbType = DbType.String;
                            parameter.Value = guid;
                            visitor.ComCommand.Parameters.Add(parameter);

                            object retValue = visitor.GetFirstValue(_cmdGetAlarmIdxByGuid);
                            // Convert.ToInt32 accepts whatever numeric type the provider returns
                            // for the index column.
                            if(retValue != null)
                                idies.Add(Convert.ToInt32(retValue));
                        }
                        
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex.Message);
                    }
                }
            }

            return idies;
        }

        /// <summary>
        /// Reverse of GetAlarmIndeiesByGuid: one scalar query per index over one connection,
        /// unmatched indexes skipped, and an exception returns the GUIDs found before it.
        /// </summary>
        public static List<string> GetAlarmGuidByIndeies(List<int> idies)
        {
            List<string> guids = new List<string>();
            using (IComDataVisitor visitor = VisitorFactory.CreateComDataVisitor())
            {
                if (visitor != null)
                {
                    try
                    {
                        visitor.Initialize();
                        visitor.ComCommand.CommandType = CommandType.StoredProcedure;
                        visitor.OpenConnection();

                        foreach (var idx in idies)
                        {
                            // Same reset on every pass as in the GUID lookup; without it @pIDX
                            // would be added a second time.
                            visitor.ComCommand.Parameters.Clear();
                            DbParameter parameter = visitor.ComCommand.CreateParameter();
                            parameter.ParameterName = "@pIDX";
                            parameter.DbType = DbType.Int32;
                            parameter.Value = idx;
                            visitor.ComCommand.Parameters.Add(parameter);

                            object retValue = visitor.GetFirstValue(_cmdGetAlarmGuidByIdx);
                            if (retValue != null)
                                guids.Add(retValue.ToString());
                        }

                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex.Message);
                    }
                }
            }

            return guids;
        }

        /// <summary>
        /// Purges alarms that occurred before endDate and attachments updated before it. Both
        /// deletes go as one text batch with no transaction of their own.
        /// </summary>
        public static bool DeleteAlarmInfos(DateTime endDate)
        {
            int retValue = -1;

            using (IComDataVisitor visitor = VisitorFactory.CreateComDataVisitor())
            {
                if (visitor != null)
                {
                    try
                    {
                        // The cutoff is written into the SQL text, so this fixed 24-hour pattern,
                        // in the invariant culture's Gregorian calendar and separators, decides how
                        // the server parses it. For example, 5 March 2013 at 2:07:09 PM becomes
                        // "2013-03-05 14:07:09". The comparison is strict, so rows stamped exactly
                        // at the cutoff are kept.
                        string dateString = endDate.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                        // The trailing "; " separates the two statements once the strings are
                        // joined.
                        string sqlText1 = string.Format("delete from alarm_info where OCCUR_AT < '{0}'; ", dateString);
                        string sqlText2 = string.Format("delete from alarm_attachment where UPDATED_AT < '{0}'", dateString);
                        visitor.Initialize();
                        // Text, not StoredProcedure, because the command is literal SQL rather
                        // than a procedure name.
                        visitor.ComCommand.CommandType = CommandType.Text;
                        visitor.OpenConnection();

                        // Both deletes run in a single call on one command.
                        retValue = visitor.ExecuteSQL(sqlText1 + sqlText2);
                    }
                    catch { }
                }
            }

            // retValue stays -1 when the visitor is missing or anything throws, since the empty
            // catch discards the error. Any count from zero up reports success, so a purge that
            // deleted nothing still returns true.
            return retValue > -1;
        }

        /// <summary>
        /// Writes every row of filterMappings through the mapping procedure in one transaction, so
        /// a failing row rolls back all rows. It returns true only when the summed affected counts
        /// exceed zero, so an empty table commits nothing and returns false.
        /// </summary>
        public static bool UpdateFilterSensorMappings(DataTable filterMappings)
        {
            bool isSucceeded = false;

            using (IComDataVisitor visitor = VisitorFactory.CreateComDataVisitor())
            {
                if (visitor != null)
                {
                    DbParameter parameter = null;
                    try
                    {
                        visitor.Initialize();
                        visitor.ComCommand.CommandType = CommandType.StoredProcedure;

                        // The five parameters are created once, without values. The loop below
                        // only assigns values, so the command's parameter set is the same for
                        // every row.
                        parameter = visitor.ComCommand.CreateParameter();
                        parameter.ParameterName = "@pidx";
                        parameter.DbType = DbType.Int32;
                        visitor.ComCommand.Parameters.Add(parameter);

                        parameter = visitor.ComCommand.CreateParameter();
                        parameter.ParameterName = "@pname";
                        parameter.DbType = DbType.String;
                        visitor.ComCommand.Parameters.Add(parameter);

                        parameter = visitor.ComCommand.CreateParameter();
                        parameter.ParameterName = "@pfilter";
                        parameter.DbType = DbType.String;
                        visitor.ComCommand.Parameters.Add(parameter);

                        parameter = visitor.ComCommand.CreateParameter();
                        parameter.ParameterName = "@pserver";
                        parameter.DbType = DbType.String;
                        visitor.ComCommand.Parameters.Add(parameter);

                        parameter = visitor.ComCommand.CreateParameter();
                        parameter.ParameterName = "@psensor";
                        parameter.DbType = DbType.Int32;
                        visitor.ComCommand.Parameters.Add(parameter);

                        visitor.OpenConnection();

                        int addedRowCount = 0;

                        visitor.BeginTransaction();
                        // A null filterMappings throws here, inside the try, and ends in a
                        // rollback and false.
                        foreach (DataRow row in filterMappings.Rows)
                        {

                            // Column names must equal the parameter names exactly, such as "@pidx"
                            // or "@psensor", because each column's name is used to look up a
                            // parameter. A column with no matching parameter makes the lookup fail
                            // and rolls back the batch, and a parameter with no matching column
                            // keeps the value it got for the previous row.
                            foreach (DataColumn dc in filterMappings.Columns)
                            {
                                // The row value is assigned as is, so a DBNull cell is sent as a
                                // database null.
                                visitor.ComCommand.Parameters[dc.ColumnName].Value = row[dc];
                            }
                            addedRowCount += visitor.ExecuteSQL(_cmdUpdateFilterSensorMapping);
                        }

                        visitor.CommitTransaction();

                        if (addedRowCount > 0)
                        {
                            isSucceeded = true;
                        }
                    }
                    catch 
                    {
                        visitor.RollbackTransaction();
                    }
                    finally
                    {
                        parameter = null;
                    }
                }
            }

            return isSucceeded;
        }

        /// <summary>
        /// Returns the mapping table from the procedure, or null when the visitor is missing or the
        /// query throws. Unlike the list methods here, which return empty collections, this one can
        /// return null, so callers must check for it.
        /// </summary>
        public static DataTable GetAllFilterSensors()
        {
            DataTable filterAndSensors = null;

            using (IComDataVisitor visitor = VisitorFactory.CreateComDataVisitor())
            {
                if (visitor != null)
                {
                    try
                    {
                        visitor.Initialize();
                        visitor.ComCommand.CommandType = CommandType.StoredProcedure;
                        visitor.OpenConnection();

                        filterAndSensors = visitor.GetDataTable(_cmdGetFilterSensorMapping);
                    }
                    catch 
                    {
                    }
                }
            }
            return filterAndSensors;
        }

    }   
}
