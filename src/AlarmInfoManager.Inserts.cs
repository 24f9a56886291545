/*
 * Runs the alarm database's stored procedures for login records, alarms, alarm notes,
 * acknowledgements, device contacts, attachments, simple data and users. Each method creates its
 * own data visitor from VisitorFactory, adds named parameters to its command, opens the connection
 * and then either reads a result or writes inside a transaction that is committed after execution.
 * Failure is reported as a return value, such as false, -1 or null, and never as an exception:
 * write methods roll back in their catch block, GetAcknowledgeTime traces the message and
 * GetChannelCache discards it. The two methods that take an array of alarm indexes as comma-joined
 * text send it in batches of at most 1000 ids, all under one transaction. A successful login
 * insert or simple-data update also raises a flag on a shared memory cache.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Text;
using Garlebex.AMContract.MemoryCaches;
using Garlebex.AMData.MemoryCaches;
using Garlebex.DataAccess.DALFactory;

namespace Garlebex.AMData
{
    public static partial class AlarmInfoManager
    {
        #region GetChannelCache

        /// <summary>
        /// Get specific channel cache data by data key.
        /// </summary>
        /// <param name="dataKey">Data key</param>
        /// <returns>Channel cache info</returns>
        public static DataTable GetChannelCache(string dataKey)
        {
            // dtInfos stays null unless GetDataTable completes, so a null result covers three
            // cases: the factory returned no visitor, an exception occurred while preparing or
            // querying, or GetDataTable itself returned null.
            DataTable dtInfos = null;

            // A new visitor is created for every call, and the using block disposes it on every
            // exit path, including the return inside it. No visitor, command or connection is
            // shared between calls.
            using (DataAccess.IDAL.IComDataVisitor comDataVisitor = DataAccess.DALFactory.VisitorFactory.CreateComDataVisitor())
            {
                // When the factory yields no visitor, all database work is skipped and the initial
                // null is returned.
                if (comDataVisitor != null)
                {
                    DbParameter paramTemp = null;

                    try
                    {
                        // Initialize runs before ComCommand is touched, because every later step
                        // sets or reads that command, its command type and its parameter
                        // collection.
                        comDataVisitor.Initialize();
                        comDataVisitor.ComCommand.CommandType = CommandType.StoredProcedure;

                        // The key is the only input and is assigned to the parameter exactly as
                        // given.
                        paramTemp = comDataVisitor.ComCommand.CreateParameter();
                        paramTemp.ParameterName = "@pDATA_KEY";
                        paramTemp.DbType = DbType.String;
                        paramTemp.Value = dataKey;
                        comDataVisitor.ComCommand.Parameters.Add(paramTemp);

                        // The connection is opened only after the parameter list is complete. This
                        // read runs without a transaction, unlike the writing methods below.
                        comDataVisitor.OpenConnection();

                        // _cmdGetChannelCache is executed on the command prepared above, whose
                        // type has already been set to StoredProcedure.
                        dtInfos = comDataVisitor.GetDataTable(_cmdGetChannelCache);
                    }
                    catch (Exception ex)
                    {
                    }
                    finally
                    {
                        // Clearing the local reference does not take the parameter out of the
                        // command's collection. It only drops this method's own pointer to it.
                        paramTemp = null;
                    }
                }

                return dtInfos;
            }
        }

        #endregion

        #region InsertLoginRecord

        /// <summary>
        /// Insert a login record to alarm database.
        /// </summary>
        /// <param name="ip">Client IP address</param>
        /// <param name="uniqueId">Unique ID</param>
        /// <param name="userIdx">User index</param>
        /// <param name="occurSt">Occur status</param>
        /// <param name="recordIdx">Record index returned</param>
        /// <param name="occurAt">Occur time returned</param>
        /// <returns>True—Success；False—Failure.</returns>
        public static bool InsertLoginRecord(string ip, string uniqueId, string userIdx, short occurSt, out int recordIdx, out DateTime occurAt)      
        {
            // The out values are set before any database work, so on failure the caller receives
            // recordIdx -1 and the local time at the moment of the call.
            bool isSuccess = false;
            recordIdx = -1;
            occurAt = DateTime.Now;

            using (DataAccess.IDAL.IComDataVisitor comDataVisitor = DataAccess.DALFactory.VisitorFactory.CreateComDataVisitor())
            {
                if (comDataVisitor != null)
                {
                    DbParameter paramTemp = null;

                    try
                    {
                        comDataVisitor.Initialize();
                        comDataVisitor.ComCommand.CommandType = CommandType.StoredProcedure;

                        // @pIDX has no input value. Its value is read back by name after the
                        // commit as the new record's index.
                        paramTemp = comDataVisitor.ComCommand.CreateParameter();
                        paramTemp.ParameterName = "@pIDX";
                        paramTemp.DbType = DbType.Int32;
                        paramTemp.Direction = ParameterDirection.Output;
                        comDataVisitor.ComCommand.Parameters.Add(paramTemp);

                        paramTemp = comDataVisitor.ComCommand.CreateParameter();
                        paramTemp.ParameterName = "@pIP";
                        paramTemp.DbType = DbType.String;
                        paramTemp.Value = ip;
                        comDataVisitor.ComCommand.Parameters.Add(paramTemp);

                        paramTemp = comDataVisitor.ComCommand.CreateParameter();
                        paramTemp.ParameterName = "@pUNIQUE_ID";
                        paramTemp.DbType = DbType.String;
                        paramTemp.Value = uniqueId;
                        comDataVisitor.ComCommand.Parameters.Add(paramTemp);

                        paramTemp = comDataVisitor.ComCommand.CreateParameter();
                        paramTemp.ParameterName = "@pUSER_IDX";
                        paramTemp.DbType = DbType.String;
                        paramTemp.Value = userIdx;
                        comDataVisitor.ComCommand.Parameters.Add(paramTemp);

                        paramTemp = comDataVisitor.ComCommand.CreateParameter();
                        paramTemp.ParameterName = "@pOCCUR_ST";
                        paramTemp.DbType = DbType.Int16;
                        paramTemp.Value = occurSt;
                        comDataVisitor.ComCommand.Parameters.Add(paramTemp);

                        // @pOCCUR_AT is an output, and on success the procedure's time replaces
                        // the local fallback in occurAt.
                        paramTemp = comDataVisitor.ComCommand.CreateParameter();
                        paramTemp.ParameterName = "@pOCCUR_AT";
                        paramTemp.DbType = DbType.DateTime;
                        paramTemp.Direction = ParameterDirection.Output;
                        comDataVisitor.ComCommand.Parameters.Add(paramTemp);

                        // The connection is opened once all six parameters are attached, and the
                        // transaction is started on it afterwards.
                        comDataVisitor.OpenConnection();

                        int successNum = 0;

                        // The single insert is committed before the output parameters are read.
                        // Those values are taken from the same command object after execution.
                        comDataVisitor.BeginTransaction();
                        successNum = comDataVisitor.ExecuteSQL(_cmdInsertLoginRecord);
                        comDataVisitor.CommitTransaction();

                        // successNum is the row count ExecuteSQL reports. A value of zero or less
                        // leaves both out values at their fallbacks and returns false.
                        if (successNum > 0)
                        {
                            // These direct casts need an int and a DateTime. A DBNull would throw
                            // and send control to the catch with isSuccess still false; if only
                            // the second cast fails, recordIdx already holds the new index.
                            recordIdx = (int)comDataVisitor.ComCommand.Parameters["@pIDX"].Value;
                            occurAt = (DateTime)comDataVisitor.ComCommand.Parameters["@pOCCUR_AT"].Value;

                            isSuccess = true;

                            // For example, ip "A" and uniqueId "B" give the key "LoginRecord_A_B".
                            // A caller that caches login data must use the same format for its
                            // entries to be found.
                            string key = string.Format("LoginRecord_{0}_{1}", ip, uniqueId);
                            // Only an existing entry is flagged by setting NeedUpdateData. A key
                            // that is not in the cache is not added.
                            if (CommonMemoryCache.Instance.Items.ContainsKey(key))
                            {
                                CommonMemoryCache.Instance.Items[key].NeedUpdateData = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from building parameters, executing, committing or casting
                        // the outputs ends here. The out values keep whatever had been assigned
                        // when it was thrown.
                        comDataVisitor.RollbackTransaction();
                    }
                    finally
                    {
                        paramTemp = null;
                    }
                }

                // The result is returned from inside the using block, so the visitor is disposed
                // after the value has been computed.
                return isSuccess;
            }
        }

        #endregion

        #region InsertAlarm

        /// <summary>
        /// Insert a alarm record to alarm database.
        /// </summary>
        /// <param name="type">Alarm type</param>
        /// <param name="level">Alarm level</param>
        /// <param name="emergency">Alarm emergency level</param>
        /// <param name="device">Alarm device</param>
        /// <param name="camera">Alarm channel</param>
        /// <param name="pid">Alarm PID</param>
        /// <param name="user">Alarm user</param>
        /// <param name="description">Alarm description</param>
        /// <param name="picture">Alarm picture</param>
        /// <param name="alarmId">Record index returned</param>
        /// <param name="occurAt">Occure time returned</param>
        /// <returns>True—Success；False—Failure.</returns>
        public static bool InsertAlarm(short type, short level, short emergency, string device, short camera, string pid, string user, string description, byte[] picture, out int alarmId, out DateTime occurAt)
        {
            // These fallbacks match InsertLoginRecord: alarmId -1 and the local time at the call,
            // kept on every failure path.
            bool isSuccess = false;
            alarmId = -1;
            occurAt = DateTime.Now;

            using (DataAccess.IDAL.IComDataVisitor comDataVisitor = DataAccess.DALFactory.VisitorFactory.CreateComDataVisitor())
            {
                if (comDataVisitor != null)
                {
                    DbParameter paramTemp = null;

                    try
                    {
                        comDataVisitor.Initialize();
                        comDataVisitor.ComCommand.CommandType = CommandType.StoredProcedure;

                        // @pIDX is declared InputOutput but no input value is assigned. Only its
                        // value after execution is used, as the new alarm's id.
                        paramTemp = comDataVisitor.ComCommand.CreateParameter();
                        paramTemp.ParameterName = "@pIDX";
                        paramTemp.DbType = DbType.Int32;
                        paramTemp.Direction = ParameterDirection.InputOutput;
                        comDataVisitor.ComCommand.Parameters.Add(paramTemp);

                        // The procedure's occurrence time comes back here and replaces the local
                        // fallback only when at least one row was affected.
                        paramTemp = comDataVisitor.ComCommand.CreateParameter();
                        paramTemp.ParameterName = "@pOCCUR_AT";
                        paramTemp.DbType = DbType.DateTime;
                        paramTemp.Direction = ParameterDirection.Output;
                        comDataVisitor.ComCommand.Parameters.Add(paramTemp);

                        // type, level, emergency and camera arrive as short and are sent as Int16,
                        // so no conversion or range check happens here.
                        paramTemp = comDataVisitor.ComCommand.CreateParameter();
                        paramTemp.ParameterName = "@pTYPE";
                        paramTemp.DbType = DbType.Int16;
                        paramTemp.Value = type;
                        comDataVisitor.ComCommand.Parameters.Add(paramTemp);

                        paramTemp = comDataVisitor.ComCommand.CreateParameter();
                        paramTemp.ParameterName = "@pLEVEL";
                        paramTemp.DbType = DbType.Int16;
                        paramTemp.Value = level;
                        comDataVisitor.ComCommand.Parameters.Add(paramTemp);

                        paramTemp = comDataVisitor.ComCommand.CreateParameter();
                        paramTemp.ParameterName = "@pEMERGENCY";
                        paramTemp.DbType = DbType.Int16;
                        paramTemp.Value = emergency;
                        comDataVisitor.ComCommand.Parameters.Add(paramTemp);

                        paramTemp = comDataVisitor.ComCommand.CreateParameter();
                        paramTemp.ParameterName = "@pDEVICE";
                        paramTemp.DbType = DbType.String;
                        paramTemp.Value = device;
                        comDataVisitor.ComCommand.Parameters.Add(paramTemp);

                        paramTemp = comDataVisitor.ComCommand.CreateParameter();
                        paramTemp.ParameterName = "@pCAMERA";
                        paramTemp.DbType = DbType.Int16;
                        paramTemp.Value = camera;
                        comDataVisitor.ComCommand.Parameters.Add(paramTemp);

                        paramTemp = comDataVisitor.ComCommand.CreateParameter();
                        paramTemp.ParameterName = "@pPID";
                        paramTemp.DbType = DbType.String;
                        paramTemp.Value = pid;
                        comDataVisitor.ComCommand.Parameters.Add(paramTemp);

                        paramTemp = comDataVisitor.ComCommand.CreateParameter();
                        paramTemp.ParameterName = "@pUSER";
                        paramTemp.DbType = DbType.String;
                        paramTemp.Value = user;
                        comDataVisitor.ComCommand.Parameters.Add(paramTemp);

                        paramTemp = comDataVisitor.ComCommand.CreateParameter();
                        paramTemp.ParameterName = "@pDESCRIPTION";
                        paramTemp.DbType = DbType.String;
                        paramTemp.Value = description;
                        comDataVisitor.ComCommand.Parameters.Add(paramTemp);

                        // The picture bytes go to @pATTACHMENT as Binary, assigned exactly as
                        // passed, null included.
                        paramTemp = comDataVisitor.ComCommand.CreateParameter();
                        paramTemp.ParameterName = "@pATTACHMENT";
                        paramTemp.DbType = DbType.Binary;
                        paramTemp.Value = picture;
                        comDataVisitor.ComCommand.Parameters.Add(paramTemp);

                        comDataVisitor.OpenConnection();

                        int successNum = 0;

                        // A single execution is wrapped in a transaction that is committed before
                        // the outputs are read, as in InsertLoginRecord.
                        comDataVisitor.BeginTransaction();
                        successNum = comDataVisitor.ExecuteSQL(_cmdInsertAlarm);
                        comDataVisitor.CommitTransaction();

                        // Both outputs are read only when ExecuteSQL reports a positive row count.
                        // Otherwise the method returns false with the fallbacks in place.
                        if (successNum > 0)
                        {
                            // The casts require int and DateTime values. If the first succeeds and
                            // the second throws, alarmId holds the new id while the method still
                            // returns false.
                            alarmId = (int)comDataVisitor.ComCommand.Parameters["@pIDX"].Value;
                            occurAt = (DateTime)comDataVisitor.ComCommand.Parameters["@pOCCUR_AT"].Value;

                            isSuccess = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Every exception after the visitor is created, including a failing cast,
                        // ends in this rollback request and a false result.
                        comDataVisitor.RollbackTransaction();
                    }
                    finally
                    {
                        paramTemp = null;
                    }
                }

                return isSuccess;
            }
        }

        #endregion

        #region StopAlarm

        /// <summary>
        /// Stop an alarm.
        /// </summary>
        /// <param name="device">Alarm device</param>
        /// <param name="type">Alarm type</param>
        /// <param name="camera">Alarm channel</param>
        /// <param name="pid">Alarm PID</param>
        /// <param name="stopAt">Alarm stop time returned</param>
        /// <returns>True—Success；False—Failure.</returns>
        public static bool StopAlarm(string device, short type, short camera, string pid, out DateTime stopAt)
        {
            // stopAt keeps the local time at entry unless the procedure reports affected rows.
            bool isSuccess = false;
            stopAt = DateTime.Now;

            using (DataAccess.IDAL.IComDataVisitor comDataVisitor = DataAccess.DALFactory.VisitorFactory.CreateComDataVisitor())
            {
                if (comDataVisitor != null)
                {
                    DbParameter paramTemp = null;

                    try
                    {
                        comDataVisitor.Initialize();
                        comDataVisitor.ComCommand.CommandType = CommandType.StoredProcedure;

                        // The alarm is identified only by the combination of device, type, camera
                        // and pid; no alarm id is sent. Input is also the default direction of a
                        // DbParameter, so setting it here changes nothing.
                        paramTemp = comDataVisitor.ComCommand.CreateParameter();
                        paramTemp.ParameterName = "@pDEVICE";
                        paramTemp.DbType = DbType.String;
                        paramTemp.Value = device;
                        paramTemp.Direction = ParameterDirection.Input;
                        comDataVisitor.ComCommand.Parameters.Add(paramTemp);

                        paramTemp = comDataVisitor.ComCommand.CreateParameter();
                        paramTemp.ParameterName = "@pTYPE";
                        paramTemp.DbType = DbType.Int16;
                        paramTemp.Value = type;
                        paramTemp.Direction = ParameterDirection.Input;
                        comDataVisitor.ComCommand.Parameters.Add(paramTemp);

                        paramTemp = comDataVisitor.ComCommand.CreateParameter();
                        paramTemp.ParameterName = "@pCAMERA";
                        paramTemp.DbType = DbType.Int16;
                        paramTemp.Value = camera;
                        paramTemp.Direction = ParameterDirection.Input;
                        comDataVisitor.ComCommand.Parameters.Add(paramTemp);

                        paramTemp = comDataVisitor.ComCommand.CreateParameter();
                        paramTemp.ParameterName = "@pPID";
                        paramTemp.DbType = DbType.String;
                        paramTemp.Value = pid;
                        paramTemp.Direction = ParameterDirection.Input;
                        comDataVisitor.ComCommand.Parameters.Add(paramTemp);

                        // @pSTOP_AT receives the stop time chosen by the procedure.
                        paramTemp = comDataVisitor.ComCommand.CreateParameter();
                        paramTemp.ParameterName = "@pSTOP_AT";
                        paramTemp.DbType = DbType.DateTime;
                        paramTemp.Direction = ParameterDirection.Output;
                        comDataVisitor.ComCommand.Parameters.Add(paramTemp);

                        comDataVisitor.OpenConnection();

                        int successNum = 0;

                        // The stop is committed before the output is read.
                        comDataVisitor.BeginTransaction();
                        successNum = comDataVisitor.ExecuteSQL(_cmdStopAlarm);
                        comDataVisitor.CommitTransaction();

                        // A call that affects no rows returns false and leaves stopAt at the local
                        // time set on entry.
                        if (successNum > 0)
                        {
                            // This direct cast requires a DateTime output. Any other value throws,
                            // which ends in the catch and a false result.
                            stopAt = (DateTime)comDataVisitor.ComCommand.Parameters["@pSTOP_AT"].Value;

                            isSuccess = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        comDataVisitor.RollbackTransaction();
                    }
                    finally
                    {
                        paramTemp = null;
                    }
                }

                return isSuccess;
            }
        }

        #endregion

        #region ResetTriggeredAlarms

        /// <summary>
        /// Reset triggered alarms.
        /// </summary>
        /// <param name="device">Alarm device</param>
        /// <param name="stopAt">Alarm stop time</param>
        /// <returns>True—Success；False—Failure.</returns>
        public static bool ResetTriggeredAlarms(string device, out DateTime stopAt)
        {
            // Same fallback as StopAlarm: the local time at entry remains when nothing is reset.
            bool isSuccess = false;
            stopAt = DateTime.Now;

            using (DataAccess.IDAL.IComDataVisitor comDataVisitor = DataAccess.DALFactory.VisitorFactory.CreateComDataVisitor())
            {
                if (comDataVisitor != null)
                {
                    DbParameter paramTemp = null;

                    try
                    {
                        comDataVisitor.Initialize();
                        comDataVisitor.ComCommand.CommandType = CommandType.StoredProcedure;

                        // Only the device is sent, so the procedure selects the alarms to reset
                        // from that value alone.
                        paramTemp = comDataVisitor.ComCommand.CreateParameter();
                        paramTemp.ParameterName = "@pDEVICE";
                        paramTemp.DbType = DbType.String;
                        paramTemp.Value = device;
                        paramTemp.Direction = ParameterDirection.Input;
                        comDataVisitor.ComCommand.Parameters.Add(paramTemp);

                        paramTemp = comDataVisitor.ComCommand.CreateParameter();
                        paramTemp.ParameterName = "@pSTOP_AT";
                        paramTemp.DbType = DbType.DateTime;
                        paramTemp.Direction = ParameterDirection.Output;
                        comDataVisitor.ComCommand.Parameters.Add(paramTemp);

                        comDataVisitor.OpenConnection();

                        int successNum = 0;

                        // A single execution inside a transaction; the output is read after the
                        // commit.
                        comDataVisitor.BeginTransaction();
                        successNum = comDataVisitor.ExecuteSQL(_cmdResetTriggeredAlarms);
                        comDataVisitor.CommitTransaction();

                        // When no row is affected, for example because the device has nothing to
                        // reset, the result is false.
                        if (successNum > 0)
                        {
                            // The stop time comes from the procedure's output parameter, not from
                            // the local clock.
                            stopAt = (DateTime)comDataVisitor.ComCommand.Parameters["@pSTOP_AT"].Value;

                            isSuccess = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        comDataVisitor.RollbackTransaction();
                    }
                    finally
                    {
                        paramTemp = null;
                    }
                }

                return isSuccess;
            }
        }

        #endregion

        #region InsertAlarmNote

        /// <summary>
        /// Insert an alarm note to alarm database.
        /// </summary>
        /// <param name="alarmIdxArray">Alarm index queue.</param>
        /// <param name="comment">Alarm note comment</param>
        /// <param name="addedBy">Alarm notes are added by</param>
        /// <param name="procedureID">Procedure identifier</param>
        /// <param name="stepNumber">Procedure step number</param>
        /// <returns>True—Success；False—Failure.</returns>
        public static bool InsertAlarmNote(int[] alarmIdxArray, string comment, string addedBy, int procedureID, int stepNumber)
        {
            // The result stays false unless the batches together affect at least one row.
            bool isSuccess = false;

            using (DataAccess.IDAL.IComDataVisitor comDataVisitor = DataAccess.DALFactory.VisitorFactory.CreateComDataVisitor())
            {
                if (comDataVisitor != null)
                {
                    // Each parameter has its own variable because only @pALARMS changes between
                    // executions. The other four are set once and reused for every batch.
                    DbParameter paramIdxs = null;
                    DbParameter paramComment = null;
                    DbParameter paramAddedBy = null;
                    DbParameter procedureIDparam = null;
                    DbParameter stepNumberParam = null;

                    try
                    {
                        comDataVisitor.Initialize();
                        comDataVisitor.ComCommand.CommandType = CommandType.StoredProcedure;
                        
                        // @pALARMS is created without a value, which is filled in with one
                        // comma-joined batch of alarm indexes before each execution.
                        paramIdxs = comDataVisitor.ComCommand.CreateParameter();
                        paramIdxs.ParameterName = "@pALARMS";
                        paramIdxs.DbType = DbType.String;
                        comDataVisitor.ComCommand.Parameters.Add(paramIdxs);

                        paramComment = comDataVisitor.ComCommand.CreateParameter();
                        paramComment.ParameterName = "@pCOMMENT";
                        paramComment.DbType = DbType.String;
                        paramComment.Value = comment;
                        comDataVisitor.ComCommand.Parameters.Add(paramComment);

                        paramAddedBy = comDataVisitor.ComCommand.CreateParameter();
                        paramAddedBy.ParameterName = "@pADDED_BY";
                        paramAddedBy.DbType = DbType.String;
                        paramAddedBy.Value = addedBy;
                        comDataVisitor.ComCommand.Parameters.Add(paramAddedBy);

                        // The procedure id and step number are sent as Int32 and are the same for
                        // every batch.
                        procedureIDparam = comDataVisitor.ComCommand.CreateParameter();
                        procedureIDparam.ParameterName = "@pPROCEDURE_ID";
                        procedureIDparam.DbType = DbType.Int32;
                        procedureIDparam.Value = procedureID;
                        comDataVisitor.ComCommand.Parameters.Add(procedureIDparam);

                        stepNumberParam = comDataVisitor.ComCommand.CreateParameter();
                        stepNumberParam.ParameterName = "@pSTEP_ID";
                        stepNumberParam.DbType = DbType.Int32;
                        stepNumberParam.Value = stepNumber;
                        comDataVisitor.ComCommand.Parameters.Add(stepNumberParam);

                        comDataVisitor.OpenConnection();

                        int successNum = 0;

                        // The transaction begins before the batching loop, so all batches are
                        // committed together or rolled back together.
                        comDataVisitor.BeginTransaction();

                        // sql holds the current batch as comma-separated ids. i is the position in
                        // the whole array and j is the number of ids in the current batch.
                        StringBuilder sql = new StringBuilder();
                        int i = 0;

                        int j = 0;  // step count
                        // Ids are appended until a limit is hit, then the batch is sent and a new
                        // one started. For an empty array nothing is appended, and reading
                        // sql[sql.Length - 1] at index -1 throws, so the method rolls back and
                        // returns false; a null array fails the same way at its first use.
                        while (true)
                        {
                            // If the length of sql string less than  65536 and step count less than 1000.
                            if (i < alarmIdxArray.Length && sql.Length + alarmIdxArray[i].ToString().Length <= 65535 && j < 1000)
                            {
                                // The length check counts the digits but not the comma added here.
                                // Because that trailing comma is removed before sending, each sent
                                // string is at most 65535 characters. With 2500 four-digit ids,
                                // 1000 ids make 5000 characters, so the 1000-id limit applies
                                // first and gives batches of 1000, 1000 and 500.
                                sql.AppendFormat("{0},", alarmIdxArray[i]);

                                // i keeps advancing across batches while j counts only within the
                                // current batch.
                                ++i;
                                ++j;
                            }
                            else
                            {
                                // Remove the last comma.
                                if (sql[sql.Length - 1] == ',')
                                {
                                    // The length can never be zero here, because the empty case
                                    // has already thrown.
                                    sql.Remove(sql.Length - 1, 1);
                                }

                                // Only the id list changes between executions; the comment,
                                // author, procedure and step values stay as set above.
                                paramIdxs.Value = sql.ToString();
                                // Row counts from every batch are added together, so a batch that
                                // affects nothing does not by itself cause failure.
                                successNum += comDataVisitor.ExecuteSQL(_cmdInsertAlarmNote);

                                // The loop ends only after the batch holding the last id has been
                                // sent, so every id is sent in exactly one batch.
                                if (i >= alarmIdxArray.Length)
                                {
                                    break;
                                }
                                else
                                {
                                    // A fresh builder and a zero j start the next batch, while i
                                    // continues from where the previous batch stopped.
                                    sql = new StringBuilder();
                                    j = 0;
                                }
                            }
                        }

                        // The commit comes after the last batch, so a failure in any batch
                        // discards all the earlier ones.
                        comDataVisitor.CommitTransaction();

                        // Success needs a positive total across all batches.
                        if (successNum > 0)
                        {
                            isSuccess = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception, including the one raised by an empty or null array, rolls
                        // back every batch sent so far and returns false.
                        comDataVisitor.RollbackTransaction();
                    }
                    finally
                    {
                        paramIdxs = null;
                        paramComment = null;
                        paramAddedBy = null;
                        procedureIDparam = null;
                        stepNumberParam = null;

                    }
                }

                return isSuccess;
            }
        }

        #endregion

        #region InsertDeviceContact

        /// <summary>
        /// Insert a device contact to alarm database.
        /// </summary>
        /// <param name="mac">Device MAC address</param>
        /// <param name="fullName">Full name</param>
        /// <param name="phone">Phone number</param>
        /// <param name="email">Email address</param>
        /// <param name="note">Note</param>
        /// <param name="locationId">Location identifier</param>
        /// <param name="carrierId">Carrier identifier</param>
        /// <returns>
        /// -1: Failure. 
        /// Other: Identifier.
        /// </returns>
        public static int InsertDeviceContact(string mac, string fullName, string phone, string email, string note, int locationId, int carrierId)
        {
            // -1 is returned when the factory yields no visitor, when an exception occurs, or when
            // no row is affected.
            int id = -1;

            using (DataAccess.IDAL.IComDataVisitor comDataVisitor = DataAccess.DALFactory.VisitorFactory.CreateComDataVisitor())
            {
                if (comDataVisitor != null)
                {
                    DbParameter paramTemp = null;

                    try
                    {
                        comDataVisitor.Initialize();
                        comDataVisitor.ComCommand.CommandType = CommandType.StoredProcedure;

                        paramTemp = comDataVisitor.ComCommand.CreateParameter();
                        paramTemp.ParameterName = "@pMAC";
                        paramTemp.DbType = DbType.String;
                        paramTemp.Value = mac;
                        comDataVisitor.ComCommand.Parameters.Add(paramTemp);

                        paramTemp = comDataVisitor.ComCommand.CreateParameter();
                        paramTemp.ParameterName = "@pFULL_NAME";
                        paramTemp.DbType = DbType.String;
                        paramTemp.Value = fullName;
                        comDataVisitor.ComCommand.Parameters.Add(paramTemp);

                        paramTemp = comDataVisitor.ComCommand.CreateParameter();
                        paramTemp.ParameterName = "@pPHONE";
                        paramTemp.DbType = DbType.String;
                        paramTemp.Value = phone;
                        comDataVisitor.ComCommand.Parameters.Add(paramTemp);

                        paramTemp = comDataVisitor.ComCommand.CreateParameter();
                        paramTemp.ParameterName = "@pEMAIL";
                        paramTemp.DbType = DbType.String;
                        paramTemp.Value = email;
                        comDataVisitor.ComCommand.Parameters.Add(paramTemp);

                        paramTemp = comDataVisitor.ComCommand.CreateParameter();
                        paramTemp.ParameterName = "@pNOTE";
                        paramTemp.DbType = DbType.String;
                        paramTemp.Value = note;
                        comDataVisitor.ComCommand.Parameters.Add(paramTemp);

                        paramTemp = comDataVisitor.ComCommand.CreateParameter();
                        paramTemp.ParameterName = "@pLOCATION_ID";
                        paramTemp.DbType = DbType.Int32;
                        paramTemp.Value = locationId;
                        comDataVisitor.ComCommand.Parameters.Add(paramTemp);

                        paramTemp = comDataVisitor.ComCommand.CreateParameter();
                        paramTemp.ParameterName = "@pCARRIER_ID";
                        paramTemp.DbType = DbType.Int32;
                        paramTemp.Value = carrierId;
                        comDataVisitor.ComCommand.Parameters.Add(paramTemp);

                        // @pOUT_ID is an output with -1 preset as its value. It is read only when
                        // ExecuteSQL reports at least one affected row.
                        paramTemp = comDataVisitor.ComCommand.CreateParameter();
                        paramTemp.ParameterName = "@pOUT_ID";
                        paramTemp.DbType = DbType.Int32;
                        paramTemp.Direction = ParameterDirection.Output;
                        paramTemp.Value = -1;
                        comDataVisitor.ComCommand.Parameters.Add(paramTemp);

                        comDataVisitor.OpenConnection();

                        int successNum = 0;

                        // The insert is committed before the new identifier is read from the
                        // output parameter.
                        comDataVisitor.BeginTransaction();
                        successNum = comDataVisitor.ExecuteSQL(_cmdInsertDeviceContact);
                        comDataVisitor.CommitTransaction();

                        // A zero or negative row count sets id to -1, which is the same value the
                        // method starts with.
                        if (successNum <= 0)
                        {
                            id = -1;
                        }
                        else
                        {
                            // This direct cast requires an int output. A DBNull would throw, and
                            // id would stay -1.
                            id = (int)comDataVisitor.ComCommand.Parameters["@pOUT_ID"].Value;
                        }
                    }
                    catch (Exception ex)
                    {
                        // The rollback request covers every failure after the visitor is created.
                        // id is not changed here, so it stays -1 on this path unless it had
                        // already been set.
                        comDataVisitor.RollbackTransaction();
                    }
                    finally
                    {
                        paramTemp = null;
                    }
                }

                return id;
            }
        }

        #endregion

        #region AcknowledgeAlarm

        /// <summary>
        /// Acknowledge an alarm.
        /// </summary>
        /// <param name="idxArray">Alarm index queue.</param>
        /// <param name="acknowledgedBy">Acknowledged by</param>
        /// <returns>
        /// True: Success.
        /// False: Failure.
        /// </returns>
        public static bool AcknowledgeAlarm(int[] idxArray, string acknowledgedBy)
        {
            // Unlike InsertAlarmNote, success here does not depend on a row count.
            bool isSuccess = false;

            using (DataAccess.IDAL.IComDataVisitor comDataVisitor = DataAccess.DALFactory.VisitorFactory.CreateComDataVisitor())
            {
                if (comDataVisitor != null)
                {
                    DbParameter paramIdxs = null;
                    DbParameter paramAcknowledgedBy = null;

                    try
                    {
                        comDataVisitor.Initialize();
                        comDataVisitor.ComCommand.CommandType = CommandType.StoredProcedure;

                        // @pIDXS receives one comma-joined batch of alarm indexes before each
                        // execution. @pACKNOWLEDGED_BY is set once for every batch.
                        paramIdxs = comDataVisitor.ComCommand.CreateParameter();
                        paramIdxs.ParameterName = "@pIDXS";
                        paramIdxs.DbType = DbType.String;
                        comDataVisitor.ComCommand.Parameters.Add(paramIdxs);

                        paramAcknowledgedBy = comDataVisitor.ComCommand.CreateParameter();
                        paramAcknowledgedBy.ParameterName = "@pACKNOWLEDGED_BY";
                        paramAcknowledgedBy.DbType = DbType.String;
                        paramAcknowledgedBy.Value = acknowledgedBy;
                        comDataVisitor.ComCommand.Parameters.Add(paramAcknowledgedBy);

                        comDataVisitor.OpenConnection();

                        int successNum = 0;

                        // All batches run inside this one transaction, so they are committed or
                        // rolled back together.
                        comDataVisitor.BeginTransaction();

                        // The batching matches InsertAlarmNote: at most 1000 ids per batch, and
                        // each sent string is at most 65535 characters after the trailing comma is
                        // removed.
                        StringBuilder sql = new StringBuilder();
                        int i = 0;

                        int j = 0;  // step count
                        while (true)
                        {
                            // If the length of sql string less than  65536 and step count less than 1000.
                            if (i < idxArray.Length && sql.Length + idxArray[i].ToString().Length <= 65535 && j < 1000)
                            {
                                // For example, 1500 ids are sent as one batch of 1000 and one of
                                // 500, which means two executions.
                                sql.AppendFormat("{0},", idxArray[i]);

                                ++i;
                                ++j;
                            }
                            else
                            {
                                // Remove the last comma.
                                if (sql[sql.Length - 1] == ',')
                                {
                                    sql.Remove(sql.Length - 1, 1);
                                }

                                // Only the id list changes between executions; the acknowledging
                                // user stays the same.
                                paramIdxs.Value = sql.ToString();
                                // Row counts are added up but never checked below, so this total
                                // does not affect the result.
                                successNum += comDataVisitor.ExecuteSQL(_cmdAcknowledgeAlarm);

                                if (i >= idxArray.Length)
                                {
                                    break;
                                }
                                else
                                {
                                    // A new builder and a zero j begin the next batch, while i
                                    // continues from where it stopped.
                                    sql = new StringBuilder();
                                    j = 0;
                                }
                            }
                        }

                        // The commit follows the last batch, so a failure in any batch rolls back
                        // all of them.
                        comDataVisitor.CommitTransaction();

                        // true is returned once the commit completes, even if no batch affected
                        // any row. An empty array still fails, because the trailing-comma check
                        // throws on an empty builder.
                        isSuccess = true;
                    }
                    catch (Exception ex)
                    {
                        comDataVisitor.RollbackTransaction();

                        // This repeats the initial false so that the catch path returns false
                        // explicitly.
                        isSuccess = false;
                    }
                    finally
                    {
                        paramIdxs = null;
                        paramAcknowledgedBy = null;
                    }
                }

                return isSuccess;
            }
        }

        #endregion

        #region GetAcknowledgeTime

        /// <summary>
        /// Get acknowledge time by specified alarm id
        /// </summary>
        /// <param name="id">Alarm ID</param>
        /// <returns>
        /// -1: Failure.
        /// Other: Time binary value.
        /// </returns>
        public static long GetAcknowledgeTime(int id)
        {
            // -1 is returned for no visitor, a null value, or any exception.
            long value = -1;

            using (DataAccess.IDAL.IComDataVisitor comDataVisitor = DataAccess.DALFactory.VisitorFactory.CreateComDataVisitor())
            {
                if (comDataVisitor != null)
                {
                    DbParameter paramTemp = null;

                    try
                    {
                        comDataVisitor.Initialize();
                        comDataVisitor.ComCommand.CommandType = CommandType.StoredProcedure;

                        // The alarm is looked up by its int id alone.
                        paramTemp = comDataVisitor.ComCommand.CreateParameter();
                        paramTemp.ParameterName = "@pIDX";
                        paramTemp.DbType = DbType.Int32;
                        paramTemp.Value = id;
                        comDataVisitor.ComCommand.Parameters.Add(paramTemp);

                        // This read runs without a transaction, like GetChannelCache.
                        comDataVisitor.OpenConnection();
                        // Only the single value returned by GetFirstValue is used.
                        object objTemp = comDataVisitor.GetFirstValue(_cmdGetAcknowledgeTime);
                        
                        // Only a null reference is skipped. A DBNull value passes this check,
                        // Convert.ToDateTime then throws InvalidCastException, and the method
                        // returns -1.
                        if (objTemp != null)
                        {
                            // The value is converted as it came, fractions of a second included,
                            // then packed with its Kind into a long.
                            value = Convert.ToDateTime(objTemp).ToBinary();
                        }                      
                    }
                    catch (Exception ex)
                    {
                        // This is the only method here that records the exception, and it writes
                        // just the message to Trace before returning -1.
                        Trace.WriteLine(ex.Message);
                    }
                    finally
                    {
                        paramTemp = null;
                    }
                }

                return value;
            }
        }

        #endregion

        #region UnacknowledgeAlarm

        /// <summary>
        /// Unacknowledge an alarm.
        /// </summary>
        /// <param name="idx">Alarm index.</param>
        /// <returns>
        /// True: Success.
        /// False: Failure.
        /// </returns>
        public static bool UnacknowledgeAlarm(int idx)
        {
            // The result becomes true only when the single execution affects at least one row.
            bool isSuccess = false;

            using (DataAccess.IDAL.IComDataVisitor comDataVisitor = DataAccess.DALFactory.VisitorFactory.CreateComDataVisitor())
            {
                if (comDataVisitor != null)
                {
                    DbParameter paramIdx = null;

                    try
                    {
                        comDataVisitor.Initialize();
                        comDataVisitor.ComCommand.CommandType = CommandType.StoredProcedure;

                        // Only one alarm index is sent here, not a comma-joined list as in
                        // AcknowledgeAlarm.
                        paramIdx = comDataVisitor.ComCommand.CreateParameter();
                        paramIdx.ParameterName = "@pIDX";
                        paramIdx.DbType = DbType.Int32;
                        paramIdx.Value = idx;
                        comDataVisitor.ComCommand.Parameters.Add(paramIdx);

                        comDataVisitor.OpenConnection();

                        int successNum = 0;

                        // The single execution is wrapped in a transaction so that a failure can
                        // be rolled back.
                        comDataVisitor.BeginTransaction();
                        // Because successNum starts at zero, adding to it here is the same as
                        // assigning the row count.
                        successNum += comDataVisitor.ExecuteSQL(_cmdUnacknowledgeAlarm);
                        comDataVisitor.CommitTransaction();

                        // Zero affected rows, for example because no alarm with that index exists,
                        // gives false.
                        if (successNum > 0)
                        {
                            isSuccess = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        comDataVisitor.RollbackTransaction();
                    }
                    finally
                    {
                        paramIdx = null;
                    }
                }

                return isSuccess;
            }
        }

        #endregion

        #region UpdateSimpleData

        /// <summary>
        /// Update simple data.
        /// </summary>
        /// <param name="dataKey">Data key</param>
        /// <param name="dataValue">Data value</param>
        /// <returns>
        /// True: Success.
        /// False: Failure.
        /// </returns>
        public static bool UpdateSimpleData(string dataKey, byte[] dataValue)
        {
            // The result also decides whether the cache flag after the using block is raised.
            bool isSuccess = false;

            using (DataAccess.IDAL.IComDataVisitor comDataVisitor = DataAccess.DALFactory.VisitorFactory.CreateComDataVisitor())
            {
                if (comDataVisitor != null)
                {
                    DbParameter paramDataKey = null;
                    DbParameter paramDataValue = null;

                    try
                    {
                        comDataVisitor.Initialize();
                        comDataVisitor.ComCommand.CommandType = CommandType.StoredProcedure;

                        // The key is sent as a string and the value as Binary, both assigned
                        // exactly as passed.
                        paramDataKey = comDataVisitor.ComCommand.CreateParameter();
                        paramDataKey.ParameterName = "@pDATA_KEY";
                        paramDataKey.DbType = DbType.String;
                        paramDataKey.Value = dataKey;
                        comDataVisitor.ComCommand.Parameters.Add(paramDataKey);

                        paramDataValue = comDataVisitor.ComCommand.CreateParameter();
                        paramDataValue.ParameterName = "@pDATA_VALUE";
                        paramDataValue.DbType = DbType.Binary;
                        paramDataValue.Value = dataValue;
                        comDataVisitor.ComCommand.Parameters.Add(paramDataValue);

                        comDataVisitor.OpenConnection();

                        int successNum = 0;

                        // The update is committed before the row count is checked.
                        comDataVisitor.BeginTransaction();
                        successNum = comDataVisitor.ExecuteSQL(_cmdUpdateSimpleData);
                        comDataVisitor.CommitTransaction();

                        // A positive row count is required before the cache is flagged.
                        if (successNum > 0)
                        {
                            isSuccess = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // On any exception the update is rolled back and isSuccess stays false, so
                        // the cache is not flagged.
                        comDataVisitor.RollbackTransaction();
                    }
                    finally
                    {
                        paramDataKey = null;
                        paramDataValue = null;
                    }
                }
            }

            // update simple data memory cache.
            if (isSuccess)
            {
                // The flag is raised only after the using block has ended, so the commit is done
                // and the visitor is disposed before the shared SimpleDataMemoryCache instance is
                // marked.
                SimpleDataMemoryCache.Instance.NeedReload = true;
            }

            // Unlike most methods here, the return comes after the using block so that the cache
            // step can run in between.
            return isSuccess;
        }

        #endregion

        #region UpdateAlarmAttachment

        /// <summary>
        /// Update an alarm attachment.
        /// </summary>
        /// <param name="idxArray">Alarm index queue.</param>
        /// <param name="fileName">File name</param>
        /// <param name="picture">Attachment data</param>
        /// <param name="updateBy">Updated by</param>
        /// <returns>
        /// True: Success.
        /// False: Failure.
        /// </returns>
        public static bool UpdateAlarmAttachment(int[] idxArray, string fileName, byte[] picture, string updateBy)
        {
            // The result becomes true if at least one id's update affects a row.
            bool isSuccess = false;

            using (DataAccess.IDAL.IComDataVisitor comDataVisitor = DataAccess.DALFactory.VisitorFactory.CreateComDataVisitor())
            {
                if (comDataVisitor != null)
                {
                    DbParameter paramIdx = null;
                    DbParameter paramFileName = null;
                    DbParameter paramPicture = null;
                    DbParameter paramUpdateBy = null;

                    try
                    {
                        comDataVisitor.Initialize();
                        comDataVisitor.ComCommand.CommandType = CommandType.StoredProcedure;

                        // @pIDX has no value yet; the loop below sets it once for each alarm
                        // index.
                        paramIdx = comDataVisitor.ComCommand.CreateParameter();
                        paramIdx.ParameterName = "@pIDX";
                        paramIdx.DbType = DbType.Int32;
                        comDataVisitor.ComCommand.Parameters.Add(paramIdx);

                        paramFileName = comDataVisitor.ComCommand.CreateParameter();
                        paramFileName.ParameterName = "@pFILENAME";
                        paramFileName.DbType = DbType.String;
                        paramFileName.Value = fileName;
                        comDataVisitor.ComCommand.Parameters.Add(paramFileName);

                        // The file name, picture and updater are set once and sent unchanged with
                        // every id.
                        paramPicture = comDataVisitor.ComCommand.CreateParameter();
                        paramPicture.ParameterName = "@pPICTURE";
                        paramPicture.DbType = DbType.Binary;
                        paramPicture.Value = picture;
                        comDataVisitor.ComCommand.Parameters.Add(paramPicture);

                        paramUpdateBy = comDataVisitor.ComCommand.CreateParameter();
                        paramUpdateBy.ParameterName = "@pUPDATED_BY";
                        paramUpdateBy.DbType = DbType.String;
                        paramUpdateBy.Value = updateBy;
                        comDataVisitor.ComCommand.Parameters.Add(paramUpdateBy);

                        comDataVisitor.OpenConnection();

                        int successNum = 0;

                        // All per-id updates share this transaction.
                        comDataVisitor.BeginTransaction();

                        // One execution is made per id. An empty array runs nothing, commits, and
                        // returns false; a null array throws here and is rolled back.
                        foreach (int idx in idxArray)
                        {
                            paramIdx.Value = idx;
                            // Each execution reuses the same command and parameter objects, with
                            // only @pIDX reassigned.
                            successNum += comDataVisitor.ExecuteSQL(_cmdUpdateAlarmAttachment);
                        }

                        // The commit comes after the last id, so a failure on any id discards the
                        // updates for all of them.
                        comDataVisitor.CommitTransaction();

                        // Success needs the combined row count over all ids to be positive.
                        if (successNum > 0)
                        {
                            isSuccess = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception, including one on the last id, rolls back the updates for
                        // every id.
                        comDataVisitor.RollbackTransaction();
                    }
                    finally
                    {
                        paramIdx = null;
                        paramFileName = null;
                        paramPicture = null;
                        paramUpdateBy = null;
                    }
                }

                return isSuccess;
            }
        }

        #endregion

        #region UpdateUser

        /// <summary>
        /// Update user's information.
        /// </summary>
        /// <param name="userInfos">User information rows, columns named after the command parameters.</param>
        /// <param name="useActiveDirectory">Whether to use active directory account.</param>
        /// <returns>
        /// True: Success.
        /// False: Failure.
        /// </returns>
        public static bool UpdateUser(DataTable userInfos, bool useActiveDirectory)
        {
            // The result becomes true when at least one row in the table leads to an affected
            // database row.
            bool isSuccess = false;

            using (DataAccess.IDAL.IComDataVisitor comDataVisitor = DataAccess.DALFactory.VisitorFactory.CreateComDataVisitor())
            {
                if (comDataVisitor != null)
                {
                    // Each parameter is created once and then given new values for every row of
                    // userInfos.
                    DbParameter paramIdx = null;
                    DbParameter paramUserId = null;
                    DbParameter paramPWD = null;
                    DbParameter paramFullName = null;
                    DbParameter paramEmail = null;
                    DbParameter paramEnabled = null;
                    DbParameter paramBelongGroups = null;
                    DbParameter paramCarrierKey = null;
                    DbParameter paramPhone = null;

                    try
                    {
                        comDataVisitor.Initialize();
                        comDataVisitor.ComCommand.CommandType = CommandType.StoredProcedure;

                        // The user index is sent as a string here, not as Int32 as in the alarm
                        // methods.
                        paramIdx = comDataVisitor.ComCommand.CreateParameter();
                        paramIdx.ParameterName = "@pIDX";
                        paramIdx.DbType = DbType.String;
                        comDataVisitor.ComCommand.Parameters.Add(paramIdx);

                        paramUserId = comDataVisitor.ComCommand.CreateParameter();
                        paramUserId.ParameterName = "@pUSER_ID";
                        paramUserId.DbType = DbType.String;
                        comDataVisitor.ComCommand.Parameters.Add(paramUserId);

                        // Active directory does not have password.
                        if (!useActiveDirectory)
                        {
                            // When useActiveDirectory is true, paramPWD stays null and no
                            // @pPASSWORD parameter exists, so a password column in userInfos would
                            // have no parameter to match.
                            paramPWD = comDataVisitor.ComCommand.CreateParameter();
                            paramPWD.ParameterName = "@pPASSWORD";
                            paramPWD.DbType = DbType.String;
                            comDataVisitor.ComCommand.Parameters.Add(paramPWD);
                        }

                        paramFullName = comDataVisitor.ComCommand.CreateParameter();
                        paramFullName.ParameterName = "@pFULL_NAME";
                        paramFullName.DbType = DbType.String;
                        comDataVisitor.ComCommand.Parameters.Add(paramFullName);

                        paramEmail = comDataVisitor.ComCommand.CreateParameter();
                        paramEmail.ParameterName = "@pEMAIL";
                        paramEmail.DbType = DbType.String;
                        comDataVisitor.ComCommand.Parameters.Add(paramEmail);

                        // The enabled flag is typed Boolean. The value placed in it comes straight
                        // from the row, without conversion.
                        paramEnabled = comDataVisitor.ComCommand.CreateParameter();
                        paramEnabled.ParameterName = "@pENABLED";
                        paramEnabled.DbType = DbType.Boolean;
                        comDataVisitor.ComCommand.Parameters.Add(paramEnabled);

                        paramBelongGroups = comDataVisitor.ComCommand.CreateParameter();
                        paramBelongGroups.ParameterName = "@pBELONG_GROUPS";
                        paramBelongGroups.DbType = DbType.String;
                        comDataVisitor.ComCommand.Parameters.Add(paramBelongGroups);

                        paramCarrierKey = comDataVisitor.ComCommand.CreateParameter();
                        paramCarrierKey.ParameterName = "@pCARRIER_KEY";
                        paramCarrierKey.DbType = DbType.String;
                        comDataVisitor.ComCommand.Parameters.Add(paramCarrierKey);

                        paramPhone = comDataVisitor.ComCommand.CreateParameter();
                        paramPhone.ParameterName = "@pPHONE";
                        paramPhone.DbType = DbType.String;
                        comDataVisitor.ComCommand.Parameters.Add(paramPhone);

                        comDataVisitor.OpenConnection();

                        int successNum = 0;

                        // All rows share one transaction, so either every row's update is
                        // committed or all of them are rolled back.
                        comDataVisitor.BeginTransaction();

                        // Each row produces one execution of the selected command. An empty table
                        // runs nothing and returns false.
                        foreach (DataRow drTemp in userInfos.Rows)
                        {
                            foreach (DataColumn dcTemp in userInfos.Columns)
                            {
                                // Values are assigned by looking up each column's name in the
                                // parameter collection, so each column must be named exactly like
                                // a parameter, including the "@p" prefix. A parameter with no
                                // matching column is never given a value, and the values of
                                // matched parameters carry over from one row to the next until
                                // overwritten.
                                comDataVisitor.ComCommand.Parameters[dcTemp.ColumnName].Value = drTemp[dcTemp];
                            }

                            // useActiveDirectory chooses _cmdUpdateUserAD or _cmdUpdateUser. The
                            // same choice also decided above whether the password parameter was
                            // added.
                            successNum += comDataVisitor.ExecuteSQL(useActiveDirectory ? _cmdUpdateUserAD : _cmdUpdateUser);
                        }

                        // The commit follows the last row, so an error in any row discards the
                        // updates for all rows.
                        comDataVisitor.CommitTransaction();

                        if (successNum > 0)
                        {
                            isSuccess = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception, including a failed name lookup for a column, rolls back
                        // every row and returns false.
                        comDataVisitor.RollbackTransaction();
                    }
                    finally
                    {
                        paramIdx = null;
                        paramUserId = null;
                        paramPWD = null;
                        paramFullName = null;
                        paramEmail = null;
                        paramEnabled = null;
                        paramBelongGroups = null;
                        paramCarrierKey = null;
                        paramPhone = null;
                    }
                }
            }

            // The return comes after the using block, so the visitor has already been disposed by
            // this point.
            return isSuccess;
        }

        #endregion
    }
}
