/*
 * Writes configuration changes to the database through stored procedures: user and group
 * permissions, groups, alarm levels and types, device types, devices and their extra details,
 * contacts and location links. Each public method gets a data visitor from VisitorFactory,
 * declares the procedure's parameters on its one command, opens the connection, begins a
 * transaction, executes once per input item, then commits. The DataTable-driven methods copy each
 * column into the parameter of the same name, so column names must equal the parameter names. Any
 * exception rolls the transaction back and makes the method return false. True means the summed
 * affected-row count was above zero.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Timers;
using System.Data;
using System.Data.Common;

using Garlebex.DataAccess.DALFactory;
using Garlebex.AMContract.Entities;
using Garlebex.AMData.MemoryCaches;
using Garlebex.Common.Serialization;
using IDAL = Garlebex.DataAccess.IDAL;

namespace Garlebex.AMData
{
    public static partial class AlarmInfoManager
    {
        #region UPD_Permission_Save
        /// <summary>
        /// Saves every PermissionInfo in one transaction. For each entry it runs the
        /// permission-save procedure once for the action map and once per device key, then writes
        /// the users timestamp. Example: two entries, the first with three device keys and the
        /// second with none, give (1+3) + (1+0) = 5 executions plus one timestamp write. isGroup
        /// and isAdUser apply to every entry, so permissions of different kinds need separate
        /// calls. Returns true only when the total affected count is positive. A null visitor, an
        /// exception or a zero total returns false.
        /// </summary>
        public static bool UpdatePermissionEx(List<PermissionInfo> permissions, bool isGroup, bool isAdUser)
        {
            using (IDAL.IComDataVisitor dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                // C# allows a null resource in a using statement and then skips Dispose. Returning
                // here writes nothing and reports false.
                if (dataVisitor == null)
                {
                    return false;
                }

                bool ret = false;
                DbParameter param = null;
                try
                {
                    dataVisitor.Initialize();

                    // Every execution in this method goes through this single command. The command
                    // type and the parameter set declared below are therefore shared by the action
                    // records, the device records and the timestamp write.
                    dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;

                    // The five parameters are declared with types but no values. Each execution in
                    // the loop overwrites all five values, so nothing carries over from one entry
                    // to the next.
                    param = dataVisitor.ComCommand.CreateParameter();
                    param.ParameterName = "@_Id";
                    param.DbType = System.Data.DbType.String;
                    dataVisitor.ComCommand.Parameters.Add(param);

                    param = dataVisitor.ComCommand.CreateParameter();
                    param.ParameterName = "@_DeviceId";
                    param.DbType = System.Data.DbType.String;
                    dataVisitor.ComCommand.Parameters.Add(param);

                    param = dataVisitor.ComCommand.CreateParameter();
                    param.ParameterName = "@_Permission";
                    param.DbType = System.Data.DbType.String;
                    dataVisitor.ComCommand.Parameters.Add(param);
                    
                    param = dataVisitor.ComCommand.CreateParameter();
                    param.ParameterName = "@_IsAdUser";
                    param.DbType = System.Data.DbType.Boolean;
                    dataVisitor.ComCommand.Parameters.Add(param);

                    param = dataVisitor.ComCommand.CreateParameter();
                    param.ParameterName = "@_IsGroup";
                    param.DbType = System.Data.DbType.Boolean;
                    dataVisitor.ComCommand.Parameters.Add(param);
                    
                    // The connection opens only after the parameters exist, and the transaction
                    // begins right after it. Every ExecuteSQL below, including the timestamp
                    // write, therefore runs inside one transaction on this connection.
                    dataVisitor.OpenConnection();

                    int affectedRowCount = 0;
                    dataVisitor.BeginTransaction();
                    Dictionary<string, List<PKey>> devicePermissions;
                    // A null permissions list makes this foreach throw, which goes to the catch
                    // and returns false. An empty list skips the loop, so the timestamp write
                    // alone decides the result.
                    foreach (PermissionInfo permission in permissions)
                    {
                        // Save the action permissions of each user.

                        dataVisitor.ComCommand.Parameters["@_Id"].Value = permission.Idx;
                        // The action record carries an empty device id in place of a device key.
                        // The device records below carry each dictionary key instead, under the
                        // same Idx.
                        dataVisitor.ComCommand.Parameters["@_DeviceId"].Value = "";
                        // Actions is stored as JSON text of a string-to-bool map. The device
                        // records store JSON of a PKey list, so both kinds fit the same string
                        // parameter.
                        dataVisitor.ComCommand.Parameters["@_Permission"].Value = SerializeProvider.Current.JsonSerialize<Dictionary<string, bool>>(permission.Actions);
                        dataVisitor.ComCommand.Parameters["@_IsAdUser"].Value = isAdUser;
                        dataVisitor.ComCommand.Parameters["@_IsGroup"].Value = isGroup;
                        // The count is added to a running total and is not checked per call. A
                        // single zero result neither stops the loop nor fails the method.
                        affectedRowCount += dataVisitor.ExecuteSQL(_cmdUpdatePermissionSave);

                        // Save each user's device permission list
                        devicePermissions = permission.GetDevicesString();

                        // One execution runs per key of the dictionary from GetDevicesString. If
                        // the dictionary is empty, the entry writes only its action record. If it
                        // is null, this foreach throws and the whole batch rolls back.
                        foreach (var item in devicePermissions)
                        {
                            // All five values are set again on each pass. Within one entry only
                            // @_DeviceId and @_Permission change between device records.
                            dataVisitor.ComCommand.Parameters["@_Id"].Value = permission.Idx;
                            dataVisitor.ComCommand.Parameters["@_DeviceId"].Value = item.Key;
                            dataVisitor.ComCommand.Parameters["@_Permission"].Value = SerializeProvider.Current.JsonSerialize<List<PKey>>(item.Value);
                            dataVisitor.ComCommand.Parameters["@_IsAdUser"].Value = isAdUser;
                            dataVisitor.ComCommand.Parameters["@_IsGroup"].Value = isGroup;
                            affectedRowCount += dataVisitor.ExecuteSQL(_cmdUpdatePermissionSave);
                        }
                    }

                    // Update Date At
                    affectedRowCount += AlarmInfoManager.UpdateUsersUpdatedAt(dataVisitor);

                    // The commit comes only after every permission record and the timestamp write
                    // have run without an exception. The timestamp count is part of
                    // affectedRowCount, so an empty list still returns true if that write touches
                    // a row.
                    dataVisitor.CommitTransaction();

                    // The commit happens even when the total is zero. In that case the method
                    // returns false although the transaction was committed, and the cache flag is
                    // not set.
                    if (affectedRowCount > 0)
                    {
                        ret = true;
                        // Only this method in the file sets NeedReload on the shared
                        // SimpleDataMemoryCache instance. It does so only after a commit that
                        // reported changed rows.
                        SimpleDataMemoryCache.Instance.NeedReload = true;
                    }
                }
                catch
                {
                    // Any exception from setup, serialization, execution or commit ends up here.
                    // The whole batch is rolled back, including records that already executed, and
                    // ret stays false.
                    dataVisitor.RollbackTransaction();
                }
                finally
                {
                    param = null;
                }

                return ret;
            }
        }

        /// <summary>
        /// Writes the key UsersUpdatedAt with the current time through the simple-data procedure,
        /// using the caller's visitor. It neither opens a connection nor begins or commits a
        /// transaction, so the caller must already have done the first two and must commit
        /// afterwards. Its two parameters are appended to the caller's command. The affected-row
        /// count is returned so that the caller can add it to its total.
        /// </summary>
        private static int UpdateUsersUpdatedAt(IDAL.IComDataVisitor dataVisitor)
        {
            DbParameter param = dataVisitor.ComCommand.CreateParameter();
            param.ParameterName = "@pDATA_KEY";
            param.DbType = System.Data.DbType.String;
            param.Value = "UsersUpdatedAt";
            dataVisitor.ComCommand.Parameters.Add(param);

            param = dataVisitor.ComCommand.CreateParameter();
            param.ParameterName = "@pDATA_VALUE";
            param.DbType = System.Data.DbType.Binary;
            // ToFileTime converts the local time to a UTC Windows file time counted in
            // 100-nanosecond ticks. BitConverter then turns that long into 8 bytes in the
            // machine's byte order. On a little-endian machine, 0x0102030405060708 becomes 08 07
            // 06 05 04 03 02 01, so anything that reads the value back must decode it with the
            // same byte order.
            param.Value = BitConverter.GetBytes(DateTime.Now.ToFileTime());
            dataVisitor.ComCommand.Parameters.Add(param);

            return dataVisitor.ExecuteSQL(_cmdUpdateSimpleData);
        }
        #endregion

        #region _cmdUpdateGroup
        /// <summary>
        /// Saves every row of groupInfos in one transaction, running one of two group procedures
        /// per row. useActiveDirectory only chooses which procedure runs; the four parameters are
        /// the same for both. Returns true when the summed affected count is positive. A null
        /// visitor returns false, and so does any exception, after all rows have been rolled back.
        /// </summary>
        public static bool UpdateGroup(DataTable groupInfos, bool useActiveDirectory)
        {
            bool ret = false;
            using (IDAL.IComDataVisitor dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    DbParameter param = null;
                    try
                    {
                        dataVisitor.Initialize();

                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        // Group Idx
                        param = dataVisitor.ComCommand.CreateParameter();
                        // These names must match the column names of groupInfos exactly, including
                        // the @p prefix. The row loop looks each parameter up by
                        // DataColumn.ColumnName.
                        param.ParameterName = "@pIDX";
                        param.DbType = System.Data.DbType.String;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // Group 이름
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pGROUP_NM";
                        param.DbType = System.Data.DbType.String;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // Email
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pEMAIL";
                        param.DbType = System.Data.DbType.String;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // 설명
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pDESCRIPTION";
                        param.DbType = System.Data.DbType.String;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // Nothing reaches the database until every parameter is declared. From
                        // here on, all rows run on this one connection inside a single
                        // transaction.
                        dataVisitor.OpenConnection();

                        int affectedRowCount = 0;
                        dataVisitor.BeginTransaction();
                        // A table with no rows skips the loop and commits an empty transaction.
                        // The method then returns false because the total stays zero.
                        foreach (DataRow row in groupInfos.Rows)
                        {
                            // Only the columns present in the table are copied. A parameter with
                            // no matching column keeps its value from the previous row, or its
                            // initial unset value on the first row. Example: if the table has only
                            // @pIDX and @pGROUP_NM, then @pEMAIL and @pDESCRIPTION never get a
                            // value for any row.
                            foreach (DataColumn column in groupInfos.Columns)
                            {
                                // Cell values are passed as they are stored in the DataRow. An
                                // empty cell holds DBNull, which ADO.NET sends as a database NULL.
                                dataVisitor.ComCommand.Parameters[column.ColumnName].Value = row[column];
                            }

                            // The procedure is chosen per execution, but useActiveDirectory is
                            // fixed for the whole call, so every row in one call goes to the same
                            // procedure.
                            affectedRowCount += dataVisitor.ExecuteSQL(useActiveDirectory ? _cmdUpdateGroupAd : _cmdUpdateGroup);
                        }

                        dataVisitor.CommitTransaction();

                        if (affectedRowCount > 0)
                        {
                            ret = true;
                        }
                    }
                    catch
                    {
                        // The rollback covers every row of this call, so a failure on the last row
                        // also undoes the rows saved before it.
                        dataVisitor.RollbackTransaction();
                    }
                    finally
                    {
                        param = null;
                    }
                }
            }

            return ret;
        }
        #endregion

        #region _cmdUpdateAlarmLevel
        public static bool UpdateAlarmLevel(DataTable levelInfos)
        {
            bool ret = false;
            using (IDAL.IComDataVisitor dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    DbParameter param = null;
                    try
                    {
                        dataVisitor.Initialize();

                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        // 경보 레벨 Idx
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pIDX";
                        param.DbType = System.Data.DbType.Int16;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // 설명
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pDESCRIPTION";
                        param.DbType = System.Data.DbType.String;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // 기호
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pSYMBOL";
                        param.DbType = System.Data.DbType.Binary;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // 상태에 포함
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pINCLUDE_IN_STATUS";
                        param.DbType = System.Data.DbType.Boolean;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // 상태 색상
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pCOLOR_ON_STATUS";
                        param.DbType = System.Data.DbType.String;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // 경보 색상
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pCOLOR_ON_ALARMS";
                        param.DbType = System.Data.DbType.String;
                        dataVisitor.ComCommand.Parameters.Add(param);
                        
                        // 글자 색상
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pFONT_COLOR";
                        param.DbType = System.Data.DbType.String;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // 오디오 이름
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pAUDIO_NAME";
                        param.DbType = System.Data.DbType.String;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // 오디오 데이터
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pAUDIO_DATA";
                        param.DbType = System.Data.DbType.Binary;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // All nine parameters exist before the connection opens and the
                        // transaction starts. A failure while declaring them therefore happens
                        // before any procedure runs.
                        dataVisitor.OpenConnection();

                        int affectedRowCount = 0;
                        dataVisitor.BeginTransaction();
                        // Each row yields one execution. Example: three rows that each report one
                        // changed row give a total of 3, so the method returns true.
                        foreach (DataRow row in levelInfos.Rows)
                        {
                            foreach (DataColumn column in levelInfos.Columns)
                            {
                                // Values are read by DataColumn and written by the column's name.
                                // Column order in the table does not matter; only the names do.
                                dataVisitor.ComCommand.Parameters[column.ColumnName].Value = row[column];
                            }

                            affectedRowCount += dataVisitor.ExecuteSQL(_cmdUpdateAlarmLevel);
                        }

                        dataVisitor.CommitTransaction();

                        if (affectedRowCount > 0)
                        {
                            ret = true;
                        }
                    }
                    catch
                    {
                        // The rollback undoes every level saved earlier in this call. The caller
                        // sees only false, with no error detail.
                        dataVisitor.RollbackTransaction();
                    }
                    finally
                    {
                        param = null;
                    }
                }
            }

            return ret;
        }
        #endregion

        #region _cmdUpdateAlarmType
        /// <summary>
        /// Saves alarm type rows, each with an Int16 index and a description, through the
        /// alarm-type procedure. All rows run in one transaction, and the method returns true only
        /// when the summed affected count is positive.
        /// </summary>
        public static bool UpdateAlarmType(DataTable typeInfos)
        {
            bool ret = false;
            using (IDAL.IComDataVisitor dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    DbParameter param = null;
                    try
                    {
                        dataVisitor.Initialize();

                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        // 경보 Idx
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pIDX";
                        param.DbType = System.Data.DbType.Int16;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // 경보 설명
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pDESCRIPTION";
                        param.DbType = System.Data.DbType.String;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        dataVisitor.OpenConnection();

                        int affectedRowCount = 0;
                        dataVisitor.BeginTransaction();
                        // Every column of typeInfos must name @pIDX or @pDESCRIPTION, because each
                        // column is looked up as a parameter.
                        foreach (DataRow row in typeInfos.Rows)
                        {
                            foreach (DataColumn column in typeInfos.Columns)
                            {
                                dataVisitor.ComCommand.Parameters[column.ColumnName].Value = row[column];
                            }

                            // affectedRowCount sums over all rows. One row reporting zero does not
                            // fail the call as long as another row reports a change. Example:
                            // counts 0, 1 and 0 give a total of 1, so the method returns true.
                            affectedRowCount += dataVisitor.ExecuteSQL(_cmdUpdateAlarmType);
                        }

                        dataVisitor.CommitTransaction();

                        if (affectedRowCount > 0)
                        {
                            ret = true;
                        }
                    }
                    catch
                    {
                        // The exception is not rethrown. All rows of this call are undone and
                        // false is returned.
                        dataVisitor.RollbackTransaction();
                    }
                    finally
                    {
                        param = null;
                    }
                }
            }

            return ret;
        }
        #endregion

        #region _cmdUpdateDeviceType
        /// <summary>
        /// Saves device type rows (an Int16 index, a description and a binary symbol) through the
        /// device-type procedure in one transaction. It copies columns to parameters the same way
        /// as the other table-driven savers.
        /// </summary>
        public static bool UpdateDeviceType(DataTable deviceTypes)
        {
            bool ret = false;
            using (IDAL.IComDataVisitor dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    DbParameter param = null;
                    try
                    {
                        dataVisitor.Initialize();

                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        // 유형 Idx
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pIDX";
                        param.DbType = System.Data.DbType.Int16;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // 유형 설명
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pDESCRIPTION";
                        param.DbType = System.Data.DbType.String;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // 기호
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pSYMBOL";
                        param.DbType = System.Data.DbType.Binary;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        dataVisitor.OpenConnection();

                        int affectedRowCount = 0;
                        dataVisitor.BeginTransaction();
                        // Rows are executed in table order. If two rows share an @pIDX value, both
                        // executions still run, one after the other, within the same transaction.
                        foreach (DataRow row in deviceTypes.Rows)
                        {
                            foreach (DataColumn column in deviceTypes.Columns)
                            {
                                dataVisitor.ComCommand.Parameters[column.ColumnName].Value = row[column];
                            }

                            // The total decides the result. If every row reports zero, the commit
                            // still happens but the method returns false.
                            affectedRowCount += dataVisitor.ExecuteSQL(_cmdUpdateDeviceType);
                        }

                        dataVisitor.CommitTransaction();

                        if (affectedRowCount > 0)
                        {
                            ret = true;
                        }
                    }
                    catch
                    {
                        dataVisitor.RollbackTransaction();
                    }
                    finally
                    {
                        param = null;
                    }
                }
            }

            return ret;
        }
        #endregion

        #region _cmdUpdateDevice
        public static bool UpdateDevice(DataTable deviceInfos)
        {
            bool ret = false;
            using (IDAL.IComDataVisitor dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    DbParameter param = null;
                    try
                    {
                        dataVisitor.Initialize();

                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        // MAC 주소
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pMAC";
                        param.DbType = System.Data.DbType.String;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // IP 주소
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pHOST";
                        param.DbType = System.Data.DbType.String;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // 포트 넘버
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pPORT";
                        // The port is declared UInt16, so port values must lie in 0..65535.
                        param.DbType = System.Data.DbType.UInt16;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // 장비 이름
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pNAME";
                        param.DbType = System.Data.DbType.String;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // 장비 유형
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pTYPE";
                        param.DbType = System.Data.DbType.Int16;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // 사용자 Idx
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pUSER_IDX";
                        param.DbType = System.Data.DbType.String;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // 스트림 유형
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pSTREAM_TYPE";
                        param.DbType = System.Data.DbType.Byte;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // 최대 바이트 단위 크기
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pMAX_FSIZE";
                        param.DbType = System.Data.DbType.Int32;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // PING 인터벌
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pPING_INTERVAL";
                        param.DbType = System.Data.DbType.Int32;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // 사용중인 장비 포함
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pINCLUDE_IN_DEVICE";
                        param.DbType = System.Data.DbType.Boolean;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // 잠금 유무
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pLOCKED";
                        param.DbType = System.Data.DbType.Boolean;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // 잠금 시간
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pLOCK_TICK";
                        param.DbType = System.Data.DbType.Int32;
                        dataVisitor.ComCommand.Parameters.Add(param);
                        
                        // 신규 여부
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pISNEW";
                        param.DbType = System.Data.DbType.Boolean;
                        // Marking @pISNEW as Output lets the procedure fill it on each execution.
                        // The copy loop below checks Direction and skips it, so the row's old
                        // @pISNEW cell is never sent as input.
                        param.Direction = ParameterDirection.Output;
                        dataVisitor.ComCommand.Parameters.Add(param);
                        
                        dataVisitor.OpenConnection();

                        int affectedRowCount = 0;
                        dataVisitor.BeginTransaction();
                        foreach (DataRow row in deviceInfos.Rows)
                        {
                            // Only Input and InputOutput parameters receive row values. Example:
                            // for a table with columns @pMAC, @pNAME and @pISNEW, the first two
                            // are copied and @pISNEW is skipped because its Direction is Output.
                            foreach (DataColumn column in deviceInfos.Columns)
                            {
                                // Direction is read by the column's name, so every column, @pISNEW
                                // included, must exist among the declared parameters.
                                ParameterDirection dir = dataVisitor.ComCommand.Parameters[column.ColumnName].Direction;
                                if (dir == ParameterDirection.Input || dir == ParameterDirection.InputOutput)
                                {
                                    dataVisitor.ComCommand.Parameters[column.ColumnName].Value = row[column];
                                }
                            }

                            // The result for this row is kept apart from the total, so that the
                            // output flag is read only when this execution reported a change.
                            int r = dataVisitor.ExecuteSQL(_cmdUpdateDevice);
                            // When r is zero or less, the row's @pISNEW cell keeps whatever it
                            // held before. It then does not reflect this execution.
                            if (r > 0)
                            {
                                // Assigning by the string @pISNEW requires deviceInfos to have a
                                // column of that name. The output value is converted with
                                // Convert.ToBoolean before it is stored. Changing a cell while
                                // enumerating Rows is allowed because no row is added or removed.
                                row["@pISNEW"] = Convert.ToBoolean(dataVisitor.ComCommand.Parameters["@pISNEW"].Value);
                            }
                            affectedRowCount += r;
                        }

                        // The flags are written into deviceInfos before the commit. If the commit
                        // or a later row fails and everything is rolled back, the flags already
                        // written stay in the table.
                        dataVisitor.CommitTransaction();

                        if (affectedRowCount > 0)
                        {
                            ret = true;
                        }
                    }
                    catch
                    {
                        dataVisitor.RollbackTransaction();
                    }
                    finally
                    {
                        param = null;
                    }
                }
            }

            return ret;
        }
        #endregion

        #region _cmdUpdateDeviceAuto
        public static bool UpdateDeviceAuto(DataTable deviceInfos)
        {
            bool ret = false;
            using (IDAL.IComDataVisitor dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    DbParameter param = null;
                    try
                    {
                        dataVisitor.Initialize();

                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        // MAC 주소
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pMAC";
                        param.DbType = System.Data.DbType.String;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // IP 주소
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pHOST";
                        param.DbType = System.Data.DbType.String;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // 포트 넘버
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pPORT";
                        param.DbType = System.Data.DbType.UInt16;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // 장비 이름
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pNAME";
                        param.DbType = System.Data.DbType.String;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // 장비 유형
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pTYPE";
                        param.DbType = System.Data.DbType.Int16;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // 신규 여부
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pISNEW";
                        param.DbType = System.Data.DbType.Boolean;
                        param.Direction = ParameterDirection.Output;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        dataVisitor.OpenConnection();

                        int affectedRowCount = 0;
                        dataVisitor.BeginTransaction();
                        foreach (DataRow row in deviceInfos.Rows)
                        {
                            foreach (DataColumn column in deviceInfos.Columns)
                            {
                                // The Direction check keeps the output parameter out of the copy.
                                // A table can therefore carry an @pISNEW column to receive results
                                // without sending it.
                                ParameterDirection dir = dataVisitor.ComCommand.Parameters[column.ColumnName].Direction;
                                if (dir == ParameterDirection.Input || dir == ParameterDirection.InputOutput)
                                {
                                    dataVisitor.ComCommand.Parameters[column.ColumnName].Value = row[column];
                                }
                            }

                            // r is the affected count of this single row's execution. It is
                            // checked before being added to the total.
                            int r = dataVisitor.ExecuteSQL(_cmdUpdateDeviceAuto);
                            if (r > 0)
                            {
                                // The @pISNEW column must exist in deviceInfos for this
                                // assignment. Rows whose execution reported no change keep their
                                // previous flag.
                                row["@pISNEW"] = Convert.ToBoolean(dataVisitor.ComCommand.Parameters["@pISNEW"].Value);
                            }
                            affectedRowCount += r;
                        }

                        // The commit covers all rows. Like UpdateDevice, the flags written back
                        // into the table are not undone if a later step fails.
                        dataVisitor.CommitTransaction();

                        if (affectedRowCount > 0)
                        {
                            ret = true;
                        }
                    }
                    catch
                    {
                        // The rollback undoes every device saved earlier in this call, but it does
                        // not reset @pISNEW cells already written into deviceInfos.
                        dataVisitor.RollbackTransaction();
                    }
                    finally
                    {
                        param = null;
                    }
                }
            }

            return ret;
        }
        #endregion

        #region _cmdUpdateDeviceAdditional
        /// <summary>
        /// Saves extra detail rows for devices through _cmdUpdateDeviceAdditional in one
        /// transaction. Each row holds a MAC, an Int32 location id and nine text fields. The
        /// columns are copied into parameters of the same name, and a positive summed affected
        /// count means true.
        /// </summary>
        public static bool UpdateDeviceAdditional(DataTable additionalInfos)
        {
            bool ret = false;
            using (IDAL.IComDataVisitor dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    DbParameter param = null;
                    try
                    {
                        dataVisitor.Initialize();

                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        // MAC 주소 
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pMAC";
                        param.DbType = System.Data.DbType.String;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // 설치 위치 Idx
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pLOCATION_ID";
                        // @pLOCATION_ID is Int32, the same type that DeleteLocation and
                        // UpdateDeviceLocation use for a location id.
                        param.DbType = System.Data.DbType.Int32;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // 이름
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pNAME";
                        param.DbType = System.Data.DbType.String;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // 주소
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pADDRESS";
                        param.DbType = System.Data.DbType.String;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // 도시
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pCITY";
                        param.DbType = System.Data.DbType.String;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // 주
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pSTATE";
                        param.DbType = System.Data.DbType.String;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // 우편번호
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pZIP_CODE";
                        param.DbType = System.Data.DbType.String;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // 전화번호
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pPHONE";
                        param.DbType = System.Data.DbType.String;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // 팩스번호
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pFAX";
                        param.DbType = System.Data.DbType.String;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // 비고
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pNOTE";
                        param.DbType = System.Data.DbType.String;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        // 국가
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pCOUNTRY";
                        param.DbType = System.Data.DbType.String;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        dataVisitor.OpenConnection();

                        int affectedRowCount = 0;
                        dataVisitor.BeginTransaction();
                        // An empty table skips the loop, commits nothing and returns false.
                        foreach (DataRow row in additionalInfos.Rows)
                        {
                            foreach (DataColumn column in additionalInfos.Columns)
                            {
                                // Every column must name one of the eleven parameters above.
                                // Parameters with no matching column keep the previous row's
                                // value.
                                dataVisitor.ComCommand.Parameters[column.ColumnName].Value = row[column];
                            }

                            affectedRowCount += dataVisitor.ExecuteSQL(_cmdUpdateDeviceAdditional);
                        }

                        dataVisitor.CommitTransaction();

                        if (affectedRowCount > 0)
                        {
                            ret = true;
                        }
                    }
                    catch (Exception e)
                    {
                        // This is the only catch in the file that reports the exception.
                        // Debug.WriteLine is compiled only into builds that define DEBUG, so other
                        // builds record nothing before the rollback.
                        System.Diagnostics.Debug.WriteLine(e.Message);
                        dataVisitor.RollbackTransaction();
                    }
                    finally
                    {
                        param = null;
                    }
                }
            }

            return ret;
        }
        #endregion

        #region _cmdDeleteLocation
        /// <summary>
        /// Deletes one location by iD in its own transaction, with a single execution deciding the
        /// result. Returns true if that execution reported at least one affected row. Zero rows, a
        /// null visitor or an exception return false.
        /// </summary>
        public static bool DeleteLocation(int iD)
        {
            bool ret = false;
            using (IDAL.IComDataVisitor dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    DbParameter param = null;
                    try
                    {
                        dataVisitor.Initialize();

                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pID";
                        param.DbType = System.Data.DbType.Int32;
                        // The value is set when the parameter is declared because there is only
                        // one execution. The table-driven methods above set values inside their
                        // row loops instead.
                        param.Value = iD;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        dataVisitor.OpenConnection();

                        int affectedRowCount = 0;
                        dataVisitor.BeginTransaction();

                        // Only one execution runs, so the count is assigned rather than summed.
                        affectedRowCount = dataVisitor.ExecuteSQL(_cmdDeleteLocation);

                        dataVisitor.CommitTransaction();

                        if (affectedRowCount > 0)
                        {
                            ret = true;
                        }
                    }
                    catch
                    {
                        // An exception from the procedure call is not rethrown. The delete is
                        // rolled back and false is returned.
                        dataVisitor.RollbackTransaction();
                    }
                    finally
                    {
                        param = null;
                    }
                }
            }

            return ret;
        }
        #endregion
        
        #region _cmdUpdateDeviceContact
        /// <summary>
        /// Writes one contact record for a device from eight scalar arguments in a single
        /// transaction. Each argument is set directly as the value of its parameter, so no column
        /// names are involved. A null string argument leaves that parameter's Value null.
        /// </summary>
        public static bool UpdateDeviceContact(int idx, string mac, string fullName, string phone, string email, string note, int locationId, int carrierId)
        {
            bool ret = false;
            using (IDAL.IComDataVisitor dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    DbParameter param = null;
                    try
                    {
                        dataVisitor.Initialize();

                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        // @pIDX is Int32 here, whereas the table-driven methods above declare
                        // their @pIDX as String or Int16. Each procedure defines its own parameter
                        // types.
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pIDX";
                        param.DbType = System.Data.DbType.Int32;
                        param.Value = idx;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pMAC";
                        param.DbType = System.Data.DbType.String;
                        param.Value = mac;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pFULL_NAME";
                        param.DbType = System.Data.DbType.String;
                        param.Value = fullName;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pPHONE";
                        param.DbType = System.Data.DbType.String;
                        param.Value = phone;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pEMAIL";
                        param.DbType = System.Data.DbType.String;
                        param.Value = email;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pNOTE";
                        param.DbType = System.Data.DbType.String;
                        param.Value = note;
                        dataVisitor.ComCommand.Parameters.Add(param);
                        
                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pLOCATION_ID";
                        param.DbType = System.Data.DbType.Int32;
                        param.Value = locationId;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pCARRIER_ID";
                        param.DbType = System.Data.DbType.Int32;
                        param.Value = carrierId;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        dataVisitor.OpenConnection();

                        int affectedRowCount = 0;
                        dataVisitor.BeginTransaction();

                        // The single execution decides the result. A positive count gives true,
                        // and zero gives false after a committed but empty transaction.
                        affectedRowCount = dataVisitor.ExecuteSQL(_cmdUpdateDeviceContact);

                        dataVisitor.CommitTransaction();

                        if (affectedRowCount > 0)
                        {
                            ret = true;
                        }
                    }
                    catch
                    {
                        // The exception is not rethrown. The contact write is rolled back and the
                        // method reports false.
                        dataVisitor.RollbackTransaction();
                    }
                    finally
                    {
                        param = null;
                    }
                }
            }

            return ret;
        }
        #endregion

        #region _cmdRemoveLocationId
        /// <summary>
        /// Clears the location of the device with the given MAC through _cmdRemoveLocationId in one
        /// transaction. Returns true when the execution reports an affected row. A MAC that matches
        /// nothing, a null visitor or an exception give false.
        /// </summary>
        public static bool RemoveLocationId(string macAddr)
        {
            bool ret = false;
            using (IDAL.IComDataVisitor dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    DbParameter param = null;
                    try
                    {
                        dataVisitor.Initialize();

                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pMAC";
                        param.DbType = System.Data.DbType.String;
                        param.Value = macAddr;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        dataVisitor.OpenConnection();

                        int affectedRowCount = 0;
                        dataVisitor.BeginTransaction();

                        // The count from the one execution is the whole result; nothing is summed.
                        affectedRowCount = dataVisitor.ExecuteSQL(_cmdRemoveLocationId);

                        dataVisitor.CommitTransaction();

                        if (affectedRowCount > 0)
                        {
                            ret = true;
                        }
                    }
                    catch
                    {
                        dataVisitor.RollbackTransaction();
                    }
                    finally
                    {
                        param = null;
                    }
                }
            }

            return ret;
        }
        #endregion

        /// <summary>
        /// Sets the location of the device with the given MAC to id through
        /// _cmdUpdateDeviceLocation in one transaction. Returns false if the procedure reports no
        /// affected row, the visitor is null or any exception occurs.
        /// </summary>
        public static bool UpdateDeviceLocation(string macAddr, int id)
        {
            bool ret = false;
            using (IDAL.IComDataVisitor dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    DbParameter param = null;
                    try
                    {
                        dataVisitor.Initialize();

                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pID";
                        param.DbType = System.Data.DbType.Int32;
                        param.Value = id;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        param = dataVisitor.ComCommand.CreateParameter();
                        param.ParameterName = "@pMAC";
                        param.DbType = System.Data.DbType.String;
                        param.Value = macAddr;
                        dataVisitor.ComCommand.Parameters.Add(param);

                        dataVisitor.OpenConnection();

                        int affectedRowCount = 0;
                        dataVisitor.BeginTransaction();

                        // Only one execution runs, so affectedRowCount is assigned rather than
                        // summed.
                        affectedRowCount = dataVisitor.ExecuteSQL(_cmdUpdateDeviceLocation);

                        dataVisitor.CommitTransaction();

                        if (affectedRowCount > 0)
                        {
                            ret = true;
                        }
                    }
                    catch 
                    {
                        // The exception is not rethrown. The location update is rolled back and
                        // the caller gets false with no error detail.
                        dataVisitor.RollbackTransaction();
                    }
                    finally
                    {
                        param = null;
                    }
                }
            }

            return ret;
        }
    }
}
