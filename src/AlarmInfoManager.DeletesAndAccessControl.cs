/*
 * Reads and writes alarm records, users, groups, lookup tables, devices, camera mappings,
 * access-control endpoints and access-control mappings. Every call goes through a stored procedure
 * on a visitor from VisitorFactory. Each method runs in the same order: create the visitor,
 * Initialize, set StoredProcedure, add parameters, OpenConnection, execute, with most writes
 * between BeginTransaction and CommitTransaction. The bool writers in the first half catch every
 * exception, roll back and return false. They return true only when the summed ExecuteSQL counts
 * exceed zero. The access-control methods in the second half dispose through using and let
 * exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;

using Garlebex.DataAccess.DALFactory;
using Garlebex.DataAccess.IDAL;
using Garlebex.AMContract.Entities;

namespace Garlebex.AMData
{
    public static partial class AlarmInfoManager
    {
        public static bool UpdateCameraMappings(DataTable mappingInfos) {
            bool result = false;
            IComDataVisitor visitor = VisitorFactory.CreateComDataVisitor();
            // With a null visitor no database work happens and result stays false.
            if (visitor != null) {
                DbParameter param = null;
                try {
                    visitor.Initialize();
                    visitor.ComCommand.CommandType = CommandType.StoredProcedure;

                    // Parameters are declared once with a type and no value; the row loop only
                    // changes their values, so one command serves every row.
                    param = visitor.ComCommand.CreateParameter();
                    param.ParameterName = "@pPRIMARY_SERVER";
                    param.DbType = DbType.String;
                    visitor.ComCommand.Parameters.Add(param);
                    param = visitor.ComCommand.CreateParameter();
                    param.ParameterName = "@pPRIMARY_CAMERA";
                    param.DbType = DbType.Int32;
                    visitor.ComCommand.Parameters.Add(param);

                    param = visitor.ComCommand.CreateParameter();
                    param.ParameterName = "@pMATRIX_ID";
                    param.DbType = DbType.Int32;
                    visitor.ComCommand.Parameters.Add(param);
                    param = visitor.ComCommand.CreateParameter();
                    param.ParameterName = "@pNAME";
                    param.DbType = DbType.String;
                    visitor.ComCommand.Parameters.Add(param);

                    param = visitor.ComCommand.CreateParameter();
                    param.ParameterName = "@pSECONDARY_SERVER";
                    param.DbType = DbType.String;
                    visitor.ComCommand.Parameters.Add(param);
                    param = visitor.ComCommand.CreateParameter();
                    param.ParameterName = "@pSECONDARY_CAMERA";
                    param.DbType = DbType.Int32;
                    visitor.ComCommand.Parameters.Add(param);

                    visitor.OpenConnection();
                    int i = 0;
                    // The transaction starts after the connection opens. The catch calls
                    // RollbackTransaction, so an exception anywhere from here through the commit
                    // undoes every row written so far.
                    visitor.BeginTransaction();
                    foreach (DataRow row in mappingInfos.Rows) {
                        foreach (DataColumn col in mappingInfos.Columns) {
                            // A parameter with no matching column keeps its previous value, which
                            // for the first row is the unset value it was created with.
                            visitor.ComCommand.Parameters[col.ColumnName].Value = row[col];
                        }
                        // i sums the ExecuteSQL results across rows. Three rows returning 1, 0 and
                        // 1 give i = 2 and a true result, so true does not mean every row matched.
                        i += visitor.ExecuteSQL(_cmdUpdateCameraMapping);
                    }
                    // The commit happens even when i is 0, in which case the transaction completes
                    // but the method still reports false.
                    visitor.CommitTransaction();
                    if (i > 0) {
                        result = true;
                    }
                } catch {
                    visitor.RollbackTransaction();
                } finally {
                    param = null;
                    // Disposal runs on both the success and the failure path, releasing the
                    // visitor created at the top.
                    visitor.Dispose();
                }
            }
            return result;
        }
        /// <summary>
        /// Stores one binary value under a string key through the channel-cache procedure, inside a
        /// transaction holding that single call. dataKey and dataValue are bound directly. True
        /// means the procedure reported more than zero rows; any exception rolls back and returns
        /// false.
        /// </summary>
        public static bool UpdateChannelCache(string dataKey, byte[] dataValue) {
            bool result = false;
            IComDataVisitor visitor = VisitorFactory.CreateComDataVisitor();
            if (visitor != null) {
                DbParameter param = null;
                try {
                    visitor.Initialize();
                    visitor.ComCommand.CommandType = CommandType.StoredProcedure;
                    param = visitor.ComCommand.CreateParameter();
                    param.ParameterName = "@pDATA_KEY";
                    param.DbType = DbType.String;
                    param.Value = dataKey;
                    visitor.ComCommand.Parameters.Add(param);
                    param = visitor.ComCommand.CreateParameter();
                    param.ParameterName = "@pDATA_VALUE";
                    param.DbType = DbType.Binary;
                    param.Value = dataValue;
                    visitor.ComCommand.Parameters.Add(param);

                    visitor.OpenConnection();
                    int i = 0;
                    visitor.BeginTransaction();
                    i += visitor.ExecuteSQL(_cmdUpdateChannelCache);
                    visitor.CommitTransaction();
                    if (i > 0) {
                        result = true;
                    }
                } catch {
                    visitor.RollbackTransaction();
                } finally {
                    param = null;
                    visitor.Dispose();
                }
            }
            return result;
        }

        public static bool DeleteUser(string[] idxArray, bool useActiveDirectory) {
            bool result = false;
            IComDataVisitor visitor = VisitorFactory.CreateComDataVisitor();
            if (visitor != null) {
                DbParameter param = null;
                try {
                    visitor.Initialize();
                    visitor.ComCommand.CommandType = CommandType.StoredProcedure;
                    param = visitor.ComCommand.CreateParameter();
                    param.ParameterName = "@pIDX";
                    param.DbType = DbType.String;
                    visitor.ComCommand.Parameters.Add(param);
                    visitor.OpenConnection();
                    int i = 0;
                    visitor.BeginTransaction();
                    foreach (string idx in idxArray) {
                        // Only Value changes per item; the parameter object was added once before
                        // the loop.
                        visitor.ComCommand.Parameters["@pIDX"].Value = idx;
                        i += visitor.ExecuteSQL(useActiveDirectory ? _cmdDeleteUserAd : _cmdDeleteUser);
                    }
                    visitor.CommitTransaction();
                    if (i > 0) {
                        result = true;
                    }
                } catch {
                    visitor.RollbackTransaction();
                } finally {
                    param = null;
                    visitor.Dispose();
                }
            }
            return result;
        }

        public static bool DeleteGroup(string[] idxArray, bool useActiveDirectory) {
            bool result = false;
            IComDataVisitor visitor = VisitorFactory.CreateComDataVisitor();
            if (visitor != null) {
                DbParameter param = null;
                try {
                    visitor.Initialize();
                    visitor.ComCommand.CommandType = CommandType.StoredProcedure;
                    param = visitor.ComCommand.CreateParameter();
                    param.ParameterName = "@pIDX";
                    param.DbType = DbType.String;
                    visitor.ComCommand.Parameters.Add(param);
                    visitor.OpenConnection();
                    int i = 0;
                    visitor.BeginTransaction();
                    foreach (string idx in idxArray) {
                        visitor.ComCommand.Parameters["@pIDX"].Value = idx;
                        i += visitor.ExecuteSQL(useActiveDirectory ? _cmdDeleteGroupAd : _cmdDeleteGroup);
                    }
                    visitor.CommitTransaction();
                    if (i > 0) {
                        result = true;
                    }
                } catch {
                    visitor.RollbackTransaction();
                } finally {
                    param = null;
                    visitor.Dispose();
                }
            }
            return result;
        }

        public static bool DeleteAlarmLevel(short[] idxArray) {
            bool result = false;
            IComDataVisitor visitor = VisitorFactory.CreateComDataVisitor();
            if (visitor != null) {
                DbParameter param = null;
                try {
                    visitor.Initialize();
                    visitor.ComCommand.CommandType = CommandType.StoredProcedure;
                    param = visitor.ComCommand.CreateParameter();
                    param.ParameterName = "@pIDX";
                    param.DbType = DbType.Int16;
                    visitor.ComCommand.Parameters.Add(param);
                    visitor.OpenConnection();
                    int i = 0;
                    visitor.BeginTransaction();
                    foreach (short idx in idxArray) {
                        visitor.ComCommand.Parameters["@pIDX"].Value = idx;
                        i += visitor.ExecuteSQL(_cmdDeleteAlarmLevel);
                    }
                    visitor.CommitTransaction();
                    if (i > 0) {
                        result = true;
                    }
                } catch {
                    visitor.RollbackTransaction();
                } finally {
                    param = null;
                    visitor.Dispose();
                }
            }
            return result;
        }
        /// <summary>
        /// Deletes alarm types by short index the same way DeleteAlarmLevel deletes levels: Int16
        /// parameter, one transaction, true when any deletion reported affected rows.
        /// </summary>
        public static bool DeleteAlarmType(short[] idxArray) {
            bool result = false;
            IComDataVisitor visitor = VisitorFactory.CreateComDataVisitor();
            if (visitor != null) {
                DbParameter param = null;
                try {
                    visitor.Initialize();
                    visitor.ComCommand.CommandType = CommandType.StoredProcedure;
                    param = visitor.ComCommand.CreateParameter();
                    param.ParameterName = "@pIDX";
                    param.DbType = DbType.Int16;
                    visitor.ComCommand.Parameters.Add(param);
                    visitor.OpenConnection();
                    int i = 0;
                    visitor.BeginTransaction();
                    foreach (short idx in idxArray) {
                        visitor.ComCommand.Parameters["@pIDX"].Value = idx;
                        i += visitor.ExecuteSQL(_cmdDeleteAlarmType);
                    }
                    visitor.CommitTransaction();
                    if (i > 0) {
                        result = true;
                    }
                } catch {
                    visitor.RollbackTransaction();
                } finally {
                    param = null;
                    visitor.Dispose();
                }
            }
            return result;
        }
        public static bool DeleteDeviceType(short[] idxArray) {
            bool result = false;
            IComDataVisitor visitor = VisitorFactory.CreateComDataVisitor();
            if (visitor != null) {
                DbParameter param = null;
                try {
                    visitor.Initialize();
                    visitor.ComCommand.CommandType = CommandType.StoredProcedure;
                    param = visitor.ComCommand.CreateParameter();
                    param.ParameterName = "@pIDX";
                    param.DbType = DbType.Int16;
                    visitor.ComCommand.Parameters.Add(param);
                    visitor.OpenConnection();
                    int i = 0;
                    visitor.BeginTransaction();
                    foreach (short idx in idxArray) {
                        visitor.ComCommand.Parameters["@pIDX"].Value = idx;
                        i += visitor.ExecuteSQL(_cmdDeleteDeviceType);
                    }
                    visitor.CommitTransaction();
                    if (i > 0) {
                        result = true;
                    }
                } catch {
                    visitor.RollbackTransaction();
                } finally {
                    param = null;
                    visitor.Dispose();
                }
            }
            return result;
        }
        public static bool DeleteDevice(string[] macArray) {
            bool result = false;
            IComDataVisitor visitor = VisitorFactory.CreateComDataVisitor();
            if (visitor != null) {
                DbParameter param = null;
                try {
                    visitor.Initialize();
                    visitor.ComCommand.CommandType = CommandType.StoredProcedure;
                    param = visitor.ComCommand.CreateParameter();
                    param.ParameterName = "@pMAC";
                    param.DbType = DbType.String;
                    visitor.ComCommand.Parameters.Add(param);
                    visitor.OpenConnection();
                    int i = 0;
                    visitor.BeginTransaction();
                    foreach (string mac in macArray) {
                        visitor.ComCommand.Parameters["@pMAC"].Value = mac;
                        i += visitor.ExecuteSQL(_cmdDeleteDevice);
                    }
                    visitor.CommitTransaction();
                    if (i > 0) {
                        result = true;
                    }
                } catch {
                    visitor.RollbackTransaction();
                } finally {
                    param = null;
                    visitor.Dispose();
                }
            }
            return result;
        }
        public static bool DeleteDeviceContacts(int[] idxArray) {
            bool result = false;
            IComDataVisitor visitor = VisitorFactory.CreateComDataVisitor();
            if (visitor != null) {
                DbParameter param = null;
                try {
                    visitor.Initialize();
                    visitor.ComCommand.CommandType = CommandType.StoredProcedure;

                    param = visitor.ComCommand.CreateParameter();
                    param.ParameterName = "@pIDX";
                    param.DbType = DbType.Int32;
                    visitor.ComCommand.Parameters.Add(param);
                    visitor.OpenConnection();
                    int i = 0;
                    visitor.BeginTransaction();
                    foreach (int idx in idxArray) {
                        visitor.ComCommand.Parameters["@pIDX"].Value = idx;
                        i += visitor.ExecuteSQL(_cmdDeleteDeviceContact);
                    }
                    visitor.CommitTransaction();
                    if (i > 0) {
                        result = true;
                    }
                } catch {
                    visitor.RollbackTransaction();
                } finally {
                    param = null;
                    visitor.Dispose();
                }
            }
            return result;
        }
        public static bool DeleteAlarmNote(int[] noteIdxArray, int alarmIdx) {
            bool result = false;
            IComDataVisitor visitor = VisitorFactory.CreateComDataVisitor();
            if (visitor != null) {
                DbParameter param = null;
                try {
                    visitor.Initialize();
                    visitor.ComCommand.CommandType = CommandType.StoredProcedure;
                    param = visitor.ComCommand.CreateParameter();
                    param.ParameterName = "@pIDX";
                    param.DbType = DbType.Int32;
                    visitor.ComCommand.Parameters.Add(param);
                    param = visitor.ComCommand.CreateParameter();
                    param.ParameterName = "@pALARM";
                    param.DbType = DbType.Int32;
                    param.Value = alarmIdx;
                    visitor.ComCommand.Parameters.Add(param);

                    visitor.OpenConnection();
                    int i = 0;
                    visitor.BeginTransaction();
                    foreach (int noteIdx in noteIdxArray) {
                        visitor.ComCommand.Parameters["@pIDX"].Value = noteIdx;
                        i += visitor.ExecuteSQL(_cmdDeleteAlarmNote);
                    }
                    visitor.CommitTransaction();
                    if (i > 0) {
                        result = true;
                    }
                } catch {
                    visitor.RollbackTransaction();
                } finally {
                    param = null;
                    visitor.Dispose();
                }
            }
            return result;
        }

        public static bool DeleteCameraMappings(DataTable mappingInfos) {
            bool result = false;
            IComDataVisitor visitor = VisitorFactory.CreateComDataVisitor();
            if (visitor != null) {
                DbParameter param = null;
                try {
                    visitor.Initialize();
                    visitor.ComCommand.CommandType = CommandType.StoredProcedure;
                    param = visitor.ComCommand.CreateParameter();
                    param.ParameterName = "@pPRIMARY_SERVER";
                    param.DbType = DbType.String;
                    visitor.ComCommand.Parameters.Add(param);
                    param = visitor.ComCommand.CreateParameter();
                    param.ParameterName = "@pPRIMARY_CAMERA";
                    param.DbType = DbType.Int32;
                    visitor.ComCommand.Parameters.Add(param);

                    visitor.OpenConnection();
                    int i = 0;
                    visitor.BeginTransaction();
                    foreach (DataRow row in mappingInfos.Rows) {
                        foreach (DataColumn col in mappingInfos.Columns) {
                            visitor.ComCommand.Parameters[col.ColumnName].Value = row[col];
                        }
                        i += visitor.ExecuteSQL(_cmdDeleteCameraMapping);
                    }
                    visitor.CommitTransaction();
                    if (i > 0) {
                        result = true;
                    }
                } catch {
                    visitor.RollbackTransaction();
                } finally {
                    param = null;
                    visitor.Dispose();
                }
            }
            return result;
        }

        public static bool ArchiveAcknowledged(string closedBy) {
            bool result = false;
            IComDataVisitor visitor = VisitorFactory.CreateComDataVisitor();
            if (visitor != null) {
                DbParameter param = null;
                try {
                    visitor.Initialize();
                    visitor.ComCommand.CommandType = CommandType.StoredProcedure;
                    param = visitor.ComCommand.CreateParameter();
                    param.ParameterName = "@pCLOSED_BY";
                    param.DbType = DbType.String;
                    param.Value = closedBy;
                    visitor.ComCommand.Parameters.Add(param);

                    visitor.OpenConnection();
                    int i = 0;
                    visitor.BeginTransaction();
                    i = visitor.ExecuteSQL(_cmdArchiveAcknowledged);
                    visitor.CommitTransaction();
                    if (i > 0) {
                        result = true;
                    }
                } catch {
                    visitor.RollbackTransaction();
                } finally {
                    param = null;
                    visitor.Dispose();
                }
            }
            return result;
        }
        public static bool ArchiveSelected(int[] idxArray, string closedBy) {
            bool result = false;
            IComDataVisitor visitor = VisitorFactory.CreateComDataVisitor();
            if (visitor != null) {
                DbParameter param = null;
                try {
                    visitor.Initialize();
                    visitor.ComCommand.CommandType = CommandType.StoredProcedure;
                    param = visitor.ComCommand.CreateParameter();
                    param.ParameterName = "@pIDXS";
                    param.DbType = DbType.String;
                    visitor.ComCommand.Parameters.Add(param);
                    param = visitor.ComCommand.CreateParameter();
                    param.ParameterName = "@pCLOSED_BY";
                    param.DbType = DbType.String;
                    param.Value = closedBy;
                    visitor.ComCommand.Parameters.Add(param);
                    visitor.OpenConnection();
                    int i = 0;
                    visitor.BeginTransaction();
                    StringBuilder strIdxs = new StringBuilder();
                    int indexIdx = 0, indexStr = 0; //indexIdx: 索引index idx, indexStr索引index Str
                    while(true)
                    {
                        // An index joins the current chunk while items remain, the chunk text plus
                        // the new number fits in 65535 characters, and the chunk holds fewer than
                        // 1000 entries. The trailing comma is not counted in the length test. With
                        // 2500 indexes the chunks hold 1000, 1000 and 500 items, so the procedure
                        // runs three times.
                        if (indexIdx < idxArray.Length && strIdxs.Length+idxArray[indexIdx].ToString().Length <= 65535 && indexStr < 1000)
                        {
                            strIdxs.AppendFormat("{0},", idxArray[indexIdx]);
                            indexIdx++;
                            indexStr++;
                        }
                        else
                        {
                            // With an empty idxArray the builder is still empty on the first pass,
                            // this index lookup throws, and the catch returns false without
                            // calling the procedure.
                            if (strIdxs[strIdxs.Length - 1] == ',') strIdxs.Remove(strIdxs.Length - 1, 1);
                            //strIdxs去除最后一个逗号
                            visitor.ComCommand.Parameters["@pIDXS"].Value = strIdxs.ToString();
                            i += visitor.ExecuteSQL(_cmdArchiveSelected);
                            // The loop stops only after the chunk holding the last index has been
                            // sent. Otherwise a fresh builder and counter start the next chunk,
                            // and the index that failed the test is tried again on the next pass.
                            if (indexIdx >= idxArray.Length)
                                break;
                            else
                            {
                                strIdxs = new StringBuilder();
                                indexStr = 0;
                            }
                        }                       
                    }
                    visitor.CommitTransaction();
                    if (i > 0) {
                        result = true;
                    }
                } catch {
                    visitor.RollbackTransaction();
                } finally {
                    param = null;
                    visitor.Dispose();
                }
            }
            return result;
        }
        /// <summary>
        /// Archives alarms by the timeout value through one procedure call inside a transaction.
        /// True when more than zero rows were reported; false after a rollback on any exception.
        /// </summary>
        public static bool ArchiveTimeouted(long timeout) {
            bool result = false;
            IComDataVisitor visitor = VisitorFactory.CreateComDataVisitor();
            if (visitor != null) {
                DbParameter param = null;
                try {
                    visitor.Initialize();
                    visitor.ComCommand.CommandType = CommandType.StoredProcedure;
                    param = visitor.ComCommand.CreateParameter();
                    param.ParameterName = "@pTIMEOUT";
                    param.DbType = DbType.Int32;
                    param.Value = timeout;
                    visitor.ComCommand.Parameters.Add(param);
                    visitor.OpenConnection();
                    int i = 0;
                    visitor.BeginTransaction();
                    i += visitor.ExecuteSQL(_cmdArchiveTimeouted);
                    visitor.CommitTransaction();
                    if (i > 0) {
                        result = true;
                    }
                } catch {
                    visitor.RollbackTransaction();
                } finally {
                    param = null;
                    visitor.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// Runs the lock-tick procedure, with no parameters, inside a transaction. Nothing is
        /// returned, and any exception is rolled back and discarded, so callers cannot tell whether
        /// the refresh took effect.
        /// </summary>
        public static void RefreshLockTick() {
            IComDataVisitor visitor = VisitorFactory.CreateComDataVisitor();
            if (visitor != null) {
                try {
                    visitor.Initialize();
                    visitor.ComCommand.CommandType = CommandType.StoredProcedure;
                    visitor.OpenConnection();
                    visitor.BeginTransaction();
                    visitor.ExecuteSQL(_cmdRefreshLockTick);
                    visitor.CommitTransaction();
                } catch {
                    visitor.RollbackTransaction();
                } finally {
                    visitor.Dispose();
                }
            }
        }



        /// <summary>
        /// Reads every endpoint into an AccessControlEndpoint with ID, Address and Name, and
        /// returns an empty list when no visitor is available. The using block disposes the visitor
        /// on every exit, and exceptions from the query or the casts reach the caller.
        /// </summary>
        public static List<AccessControlEndpoint> GetAccessControlEndpoints() {
            List<AccessControlEndpoint> endpoints = new List<AccessControlEndpoint>();

            using (IComDataVisitor visitor = VisitorFactory.CreateComDataVisitor()) {
                if (visitor == null) {
                    return endpoints;
                }

                visitor.Initialize();
                visitor.ComCommand.CommandType = CommandType.StoredProcedure;
                visitor.OpenConnection();
                // GetDataTable runs the procedure and holds the whole result set in memory before
                // any row is converted.
                DataTable result = visitor.GetDataTable(_cmdGetAccessControlEndpoints);

                foreach (DataRow row in result.Rows) {
                    // Direct casts need non-null values: a DBNull in any of the three columns
                    // throws InvalidCastException instead of producing a partial item.
                    endpoints.Add(new AccessControlEndpoint { ID = (int)row["idaccess_control_endpoints"], Address = (string)row["address"], Name = (string)row["name"] });
                }

                return endpoints;
            }
        }

        /// <summary>
        /// Builds an AccessControlMappingConfig with one AccessControlMapping per row. Each mapping
        /// joins the device (server and server name), the endpoint (id, name, address) and its own
        /// id, local id and name. A missing visitor returns null rather than an empty config, so
        /// callers must handle both null and empty.
        /// </summary>
        public static AccessControlMappingConfig GetAccessControlMappings() {
            AccessControlMappingConfig mappings = new AccessControlMappingConfig();

            using (IComDataVisitor visitor = VisitorFactory.CreateComDataVisitor()) {
                if (visitor == null) {
                    return null;
                }

                visitor.Initialize();
                visitor.ComCommand.CommandType = CommandType.StoredProcedure;
                visitor.OpenConnection();
                DataTable result = visitor.GetDataTable(_cmdGetAccessControlMappings);

                foreach (DataRow row in result.Rows) {
                    // The int fields use direct casts and throw on DBNull, while the string fields
                    // use as string and become null on DBNull. Server is not assigned in this
                    // initializer, yet UpdateAccessControlMappings writes mapping.Server.
                    mappings.Items.Add(new AccessControlMapping() {
                        MappingID = (int)row["idaccess_control_mapping"],
                        Device = new AccessControlMapping.AccessControlMappingDevice() {
                            MacAddress = row["server"] as string,
                            Name = row["serverName"] as string,
                        },
                        Endpoint = new AccessControlEndpoint() {
                            ID = (int)row["endpoint"],
                            Name = row["deviceName"] as string,
                            Address = row["addressName"] as string,
                        },
                        LocalId = (int)row["localId"],
                        Name = row["mappingName"] as string,
                    });
                }

                return mappings;
            }
        }

        /// <summary>
        /// Looks up the mapping for one address and returns it only when the procedure yields
        /// exactly one row. Zero or several rows give null, as does a missing visitor. The returned
        /// object carries only Server and LocalId; its other properties keep their defaults.
        /// </summary>
        public static AccessControlMapping GetSingleAccessControlMapping(string address) {
            using (IComDataVisitor visitor = VisitorFactory.CreateComDataVisitor()) {
                if (visitor == null) {
                    return null;
                }

                visitor.Initialize();
                visitor.ComCommand.CommandType = CommandType.StoredProcedure;
                DbParameter param = visitor.ComCommand.CreateParameter();
                // Parameter names in the access-control methods have no @ prefix, and the indexer
                // lookups in those methods use the same spelling.
                param.ParameterName = "pAddress";
                param.DbType = DbType.String;
                param.Value = address;
                visitor.ComCommand.Parameters.Add(param);

                visitor.OpenConnection();
                DataTable result = visitor.GetDataTable(_cmdGetSingleAccessControlMapping);
                if (result.Rows.Count != 1) {
                    return null;
                }

                DataRow row = result.Rows[0];
                AccessControlMapping mapping = new AccessControlMapping();
                mapping.Server = row["server"] as string;
                // localid is cast directly, so a DBNull local id throws instead of producing null.
                mapping.LocalId = (int)row["localid"];

                return mapping;
            }
        }

        /// <summary>
        /// Returns the endpoint id from every row of the mapped-endpoints procedure, or an empty
        /// list when no visitor is available. Ids are not de-duplicated, so a repeated row gives a
        /// repeated id.
        /// </summary>
        public static List<int> GetMappedEndpoints() {
            List<int> endpoints = new List<int>();

            using (IComDataVisitor visitor = VisitorFactory.CreateComDataVisitor()) {
                if (visitor == null) {
                    return endpoints;
                }

                visitor.Initialize();
                visitor.ComCommand.CommandType = CommandType.StoredProcedure;
                visitor.OpenConnection();
                DataTable result = visitor.GetDataTable(_cmdGetMappedEndpoints);

                foreach (DataRow row in result.Rows) {
                    endpoints.Add((int)row["endpoint"]);
                }

                return endpoints;
            }
        }

        /// <summary>
        /// Deletes mappings for each endpoint id in turn, without a transaction. Each delete stands
        /// alone: if one call throws, the earlier deletes stay applied and the exception reaches
        /// the caller. Result counts are ignored, and a null visitor makes the method return
        /// without doing anything.
        /// </summary>
        public static void DeleteMappingsByEndpoint(List<int> endpoints) {
            using (IComDataVisitor visitor = VisitorFactory.CreateComDataVisitor()) {
                if (visitor == null) {
                    return;
                }

                visitor.Initialize();
                visitor.ComCommand.CommandType = CommandType.StoredProcedure;
                DbParameter param = visitor.ComCommand.CreateParameter();
                param.ParameterName = "pEndpoint";
                param.DbType = DbType.Int32;
                visitor.ComCommand.Parameters.Add(param);

                visitor.OpenConnection();
                // Only the value of pEndpoint changes per iteration; an empty list opens the
                // connection and runs nothing.
                foreach (int endpoint in endpoints) {
                    visitor.ComCommand.Parameters["pEndpoint"].Value = endpoint;
                    visitor.ExecuteSQL(_cmdDeleteMappingByEndpoint);
                }
            }
        }

        /// <summary>
        /// Runs the insert-mapping procedure once per endpoint, passing only endpoint.ID. There is
        /// no transaction and counts are ignored, so an exception leaves earlier inserts in place
        /// and reaches the caller.
        /// </summary>
        public static void InsertAlarmMappings(List<AccessControlEndpoint> endpoints) {
            using (IComDataVisitor visitor = VisitorFactory.CreateComDataVisitor()) {
                if (visitor == null) {
                    return;
                }

                visitor.Initialize();
                visitor.ComCommand.CommandType = CommandType.StoredProcedure;
                DbParameter param = visitor.ComCommand.CreateParameter();
                param.ParameterName = "pEndpoint";
                param.DbType = DbType.Int32;
                visitor.ComCommand.Parameters.Add(param);

                visitor.OpenConnection();
                foreach (AccessControlEndpoint endpoint in endpoints) {
                    visitor.ComCommand.Parameters["pEndpoint"].Value = endpoint.ID;
                    visitor.ExecuteSQL(_cmdInsertAccessControlMapping);
                }
            }
        }

        /// <summary>
        /// Writes name, server and local id for every mapping in config, keyed by MappingID, inside
        /// one transaction. An empty Items list commits and returns true. A null visitor returns
        /// false without touching the database.
        /// </summary>
        public static bool UpdateAccessControlMappings(AccessControlMappingConfig config) {
            bool writeResult = true;

            using (IComDataVisitor visitor = VisitorFactory.CreateComDataVisitor()) {
                if (visitor == null) {
                    return false;
                }

                visitor.Initialize();
                visitor.ComCommand.CommandType = CommandType.StoredProcedure;
                DbParameter param = visitor.ComCommand.CreateParameter();
                param.ParameterName = "pId";
                param.DbType = DbType.Int32;
                visitor.ComCommand.Parameters.Add(param);

                param = visitor.ComCommand.CreateParameter();
                param.ParameterName = "pName";
                param.DbType = DbType.String;
                visitor.ComCommand.Parameters.Add(param);

                param = visitor.ComCommand.CreateParameter();
                param.ParameterName = "pServer";
                param.DbType = DbType.String;
                visitor.ComCommand.Parameters.Add(param);

                param = visitor.ComCommand.CreateParameter();
                param.ParameterName = "pLocalId";
                param.DbType = DbType.Int32;
                visitor.ComCommand.Parameters.Add(param);

                visitor.OpenConnection();

                // An exception inside the loop leaves through the using block with neither commit
                // nor rollback called here.
                visitor.BeginTransaction();

                foreach (AccessControlMapping mapping in config.Items) {
                    visitor.ComCommand.Parameters["pId"].Value = mapping.MappingID;
                    visitor.ComCommand.Parameters["pName"].Value = mapping.Name;
                    visitor.ComCommand.Parameters["pServer"].Value = mapping.Server;
                    visitor.ComCommand.Parameters["pLocalId"].Value = mapping.LocalId;
                    // A zero count from any single mapping marks the whole write as failed, and
                    // break leaves the remaining mappings unwritten.
                    if (visitor.ExecuteSQL(_cmdUpdateAccessControlMapping) == 0) {
                        writeResult = false;
                        break;
                    }
                }

                // Commit only when every mapping reported rows; otherwise the rollback undoes the
                // mappings already written, so the configuration is stored all or nothing.
                if (writeResult) {
                    visitor.CommitTransaction();
                } else {
                    visitor.RollbackTransaction();
                }
            }

            return writeResult;
        }

        /// <summary>
        /// Sends each address and name pair as one procedure call, the key to pAddress and the
        /// value to pName, so each address is sent at most once per call. There is no transaction
        /// and counts are ignored. An exception partway leaves earlier pairs written and reaches
        /// the caller.
        /// </summary>
        public static void UpdateAccessControlEndpoints(Dictionary<string, string> endpoints) {
            using (IComDataVisitor visitor = VisitorFactory.CreateComDataVisitor()) {
                if (visitor == null) {
                    return;
                }

                visitor.Initialize();
                visitor.ComCommand.CommandType = CommandType.StoredProcedure;
                DbParameter param = visitor.ComCommand.CreateParameter();
                param.ParameterName = "pAddress";
                param.DbType = DbType.String;
                visitor.ComCommand.Parameters.Add(param);

                param = visitor.ComCommand.CreateParameter();
                param.ParameterName = "pName";
                param.DbType = DbType.String;
                visitor.ComCommand.Parameters.Add(param);

                visitor.OpenConnection();
                foreach (KeyValuePair<string, string> pair in endpoints) {
                    visitor.ComCommand.Parameters["pAddress"].Value = pair.Key;
                    visitor.ComCommand.Parameters["pName"].Value = pair.Value;
                    visitor.ExecuteSQL(_cmdUpdateAccessControlEndpoints);
                }
            }
        }
    }
}
