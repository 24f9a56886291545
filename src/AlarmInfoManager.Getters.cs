/*
 * Wraps single database calls behind static methods that share one pattern: create a visitor from
 * VisitorFactory, call Initialize, set the command type, add any typed parameters, OpenConnection,
 * then run one command through GetDataTable, GetFirstValue or ExecuteSQL. Every method except
 * GetDeviceLevelCollection2 runs a stored procedure named by a _cmd field, and several pick a
 * plain or Active Directory variant by a flag. Each visitor lives only for one call inside a using
 * block. Every method except GetUserByIdx catches exceptions and returns null, 0 or nothing, some
 * after writing the message to Trace or Debug.
 */
namespace Garlebex.AMData
{
    using System;
    using System.Data;
    using System.Diagnostics;
    using System.Data.Common;

    using Garlebex.DataAccess.DALFactory;

    public static partial class AlarmInfoManager
    {
        /// <summary>
        /// 주어진 알림의 첨부 파일을 반환한다.
        /// </summary>
        /// <param name="alarmIdx">알림의 INDEX</param>
        /// <returns>첨부 파일</returns>
        public static DataTable GetAlarmAttachment(int alarmIdx)
        {
            // Null until GetDataTable returns, so a null visitor and a caught exception both reach
            // the caller as the same null.
            DataTable dt = null;

            using (var dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    DbParameter prm = null;

                    try
                    {
                        dataVisitor.Initialize();
                        // The command type is set right after Initialize and before any parameter
                        // is added; with StoredProcedure, the text handed to GetDataTable is
                        // expected to be a procedure name rather than a SQL statement.
                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        prm = dataVisitor.ComCommand.CreateParameter();
                        prm.ParameterName = "@pIDX";
                        prm.DbType = System.Data.DbType.Int32;
                        // The alarm index is bound as Int32 under @pIDX; other lookups below reuse
                        // the @pIDX name with Int16 or String types, each for its own procedure.
                        prm.Value = alarmIdx;
                        dataVisitor.ComCommand.Parameters.Add(prm);

                        dataVisitor.OpenConnection();

                        dt = dataVisitor.GetDataTable(_cmdGetAlarmAttachment);
                    }
                    catch
                    {
                    }
                    finally
                    {
                        // Clearing prm only drops the local variable; the parameter added above is
                        // still on the command.
                        prm = null;
                    }
                }
            }

            return dt;
        }

        #region GET ALL:ACTIONS, USERS, LEVELS, DEVICE TYPES, DEVICES, LOCATIONS

        /// <summary>
        /// 모든 Action Data를 Table로 반환한다.
        /// </summary>
        public static DataTable GetAllActions()
        {
            // No parameters here; the procedure in _cmdGetAllActions is called as is, and the
            // result is null on a null visitor or any exception.
            DataTable dt = null;

            using (var dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    try
                    {
                        dataVisitor.Initialize();
                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        dataVisitor.OpenConnection();

                        dt = dataVisitor.GetDataTable(_cmdGetAllActions);
                    }
                    catch
                    {
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// 모든 유저정보를 Table로 반환한다.
        /// </summary>
        public static DataTable GetAllUsers(bool useActiveDirectory)
        {
            DataTable dt = null;

            using (var dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    try
                    {
                        dataVisitor.Initialize();
                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        dataVisitor.OpenConnection();

                        // The flag only picks which procedure runs, the Active Directory variant
                        // or the plain one; the call sequence is otherwise identical.
                        dt = dataVisitor.GetDataTable(useActiveDirectory ? _cmdGetAllUsersAd : _cmdGetAllUsers);
                    }
                    catch
                    {
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// Looks up one user by an index passed as a string. With no catch block, an exception from
        /// Initialize, OpenConnection or GetDataTable reaches the caller after the finally clears
        /// prm and the using disposes the visitor. A null visitor still returns null without
        /// throwing.
        /// </summary>
        public static DataTable GetUserByIdx(string idx, bool useActiveDirectory)
        {
            DataTable dt = null;

            using (var dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    DbParameter prm = null;

                    try
                    {
                        // Initialize comes before setting CommandType and creating parameters, as
                        // in every method here, because both go through ComCommand.
                        dataVisitor.Initialize();
                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        prm = dataVisitor.ComCommand.CreateParameter();
                        prm.ParameterName = "@pIDX";
                        prm.DbType = System.Data.DbType.String;
                        prm.Value = idx;
                        dataVisitor.ComCommand.Parameters.Add(prm);

                        dataVisitor.OpenConnection();

                        // Same plain/AD selection as GetAllUsers, applied to the by-index
                        // procedures.
                        dt = dataVisitor.GetDataTable(useActiveDirectory ? _cmdGetUserByIdxAd : _cmdGetUserByIdx);
                    }
                    finally
                    {
                        prm = null;
                    }
                }
            }

            // Reached only when nothing was thrown, since exceptions leave the method above.
            return dt;
        }

        /// <summary>
        /// 사용자 ID로 유저정보를 Table로 반환한다.
        /// </summary>
        public static DataTable GetUserByUserId(string userId, bool useActiveDirectory)
        {
            DataTable dt = null;

            using (var dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    DbParameter prm = null;
                    try
                    {
                        dataVisitor.Initialize();
                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        prm = dataVisitor.ComCommand.CreateParameter();
                        prm.ParameterName = "@pUSER_ID";
                        prm.DbType = System.Data.DbType.String;
                        prm.Value = userId;
                        dataVisitor.ComCommand.Parameters.Add(prm);

                        dataVisitor.OpenConnection();

                        dt = dataVisitor.GetDataTable(useActiveDirectory ? _cmdGetUserByUserIdAD : _cmdGetUserByUserId);
                    }
                    catch (Exception ex)
                    {
                        // On failure the user id and exception message are written to Trace, and
                        // the caller still receives null.
                        string msg = string.Format("AlarmInfoManager::GetUserByUserId({0}) - {1}\n", userId, ex.Message);
                        Trace.WriteLine(msg);
                    }
                    finally
                    {
                        prm = null;
                    }
                }
            }

            // Null after a traced failure and also when the factory yields no visitor.
            return dt;
        }

        /// <summary>
        /// Sends a user index and a password to the procedure in _cmdCacheUserPasswordAd. It
        /// returns nothing and catches every exception, so a caller gets no indication of whether
        /// the call succeeded or whether a visitor was even created.
        /// </summary>
        public static void CacheUserPasswordAd(string userIdx, string password)
        {
            using (var dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    DbParameter prm = null;
                    try
                    {
                        dataVisitor.Initialize();
                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        prm = dataVisitor.ComCommand.CreateParameter();
                        prm.ParameterName = "@pIDX";
                        prm.DbType = System.Data.DbType.String;
                        prm.Value = userIdx;
                        dataVisitor.ComCommand.Parameters.Add(prm);

                        // prm is reused for the second parameter; the first was already added to
                        // the collection, so reassigning the variable does not replace it.
                        prm = dataVisitor.ComCommand.CreateParameter();
                        prm.ParameterName = "@pPASSWORD";
                        prm.DbType = System.Data.DbType.String;
                        prm.Value = password;
                        dataVisitor.ComCommand.Parameters.Add(prm);

                        dataVisitor.OpenConnection();

                        // ExecuteSQL is used instead of GetDataTable, so no rows are read back.
                        dataVisitor.ExecuteSQL(_cmdCacheUserPasswordAd);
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
        }

        /// <summary>
        /// 권한정보 조회.
        /// </summary>
        /// <param name="id">Groups or userID.</param>
        /// <param name="useActiveDirectory">AD Setting info.</param>
        /// <param name="isGroup">Group or UserId.</param>
        /// <returns>권한정보 Table</returns>
        public static DataTable GetPermissionEx(string id, bool useActiveDirectory, bool isGroup)
        {
            DataTable dt = null;

            using (var dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    DbParameter prm = null;
                    try
                    {
                        dataVisitor.Initialize();
                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        // All three values go to one procedure, which receives the AD flag and the
                        // group/user switch as Boolean parameters instead of this method choosing
                        // between procedure names.
                        prm = dataVisitor.ComCommand.CreateParameter();
                        prm.ParameterName = "@pID";
                        prm.DbType = System.Data.DbType.String;
                        prm.Value = id;
                        dataVisitor.ComCommand.Parameters.Add(prm);

                        prm = dataVisitor.ComCommand.CreateParameter();
                        prm.ParameterName = "@pUSEAD";
                        prm.DbType = System.Data.DbType.Boolean;
                        prm.Value = useActiveDirectory;
                        dataVisitor.ComCommand.Parameters.Add(prm);

                        prm = dataVisitor.ComCommand.CreateParameter();
                        prm.ParameterName = "@pISGROUP";
                        prm.DbType = System.Data.DbType.Boolean;
                        prm.Value = isGroup;
                        dataVisitor.ComCommand.Parameters.Add(prm);

                        dataVisitor.OpenConnection();

                        // Returns the procedure's table, or null when no visitor exists or any
                        // step throws.
                        dt = dataVisitor.GetDataTable(_cmdGetPermissionEx);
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

        /// <summary>
        /// 모든 그룹정보를 Table로 반환한다.
        /// </summary>
        public static DataTable GetAllGroups(bool useActiveDirectory)
        {
            DataTable dt = null;

            using (var dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    try
                    {
                        dataVisitor.Initialize();
                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        dataVisitor.OpenConnection();

                        // Parameterless; as in GetAllUsers, the flag only chooses between
                        // _cmdGetAllGroupsAD and _cmdGetAllGroups.
                        dt = dataVisitor.GetDataTable(useActiveDirectory ? _cmdGetAllGroupsAD : _cmdGetAllGroups);
                    }
                    catch
                    {
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// 그룹명으로 그룹정보를 Table로 반환한다.
        /// </summary>
        public static DataTable GetGroupByGroupName(string groupName, bool useActiveDirectory)
        {
            DataTable dt = null;

            using (var dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    DbParameter prm = null;

                    try
                    {
                        dataVisitor.Initialize();
                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;
                        // The group name is the only parameter and is bound as a String under
                        // @pGROUP_NM for either procedure variant.
                        prm = dataVisitor.ComCommand.CreateParameter();
                        prm.ParameterName = "@pGROUP_NM";
                        prm.DbType = System.Data.DbType.String;
                        prm.Value = groupName;
                        dataVisitor.ComCommand.Parameters.Add(prm);

                        dataVisitor.OpenConnection();

                        dt = dataVisitor.GetDataTable(useActiveDirectory ? _cmdGetGroupByGroupNameAD : _cmdGetGroupByGroupName);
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

        /// <summary>
        /// 레벨정보를 Table로 반환한다.
        /// </summary>
        public static DataTable GetAlarmLevels()
        {
            DataTable dt = null;

            using (var dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    try
                    {
                        dataVisitor.Initialize();
                        // CommandType here is the imported System.Data enum, the same value the
                        // other methods spell out with its full namespace.
                        dataVisitor.ComCommand.CommandType = CommandType.StoredProcedure;

                        dataVisitor.OpenConnection();

                        // Reads the level list with no parameters; null on a null visitor or any
                        // exception.
                        dt = dataVisitor.GetDataTable(_cmdGetAlarmLevels);
                    }
                    catch
                    {
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// 알람종류 Table을 반환한다.
        /// </summary>
        public static DataTable GetAlarmTypes()
        {
            DataTable dt = null;

            using (var dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    try
                    {
                        dataVisitor.Initialize();
                        dataVisitor.ComCommand.CommandType = CommandType.StoredProcedure;

                        dataVisitor.OpenConnection();

                        // Alarm types come from _cmdGetAlarmTypes with no parameters bound.
                        dt = dataVisitor.GetDataTable(_cmdGetAlarmTypes);
                    }
                    catch
                    {
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// 레벨 INDEX로 레벨정보를 Table로 반환한다.
        /// </summary>
        public static DataTable GetLevelByIdx(short idx)
        {
            DataTable dt = null;

            using (var dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    DbParameter prm = null;

                    try
                    {
                        dataVisitor.Initialize();
                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;
                        prm = dataVisitor.ComCommand.CreateParameter();
                        prm.ParameterName = "@pIDX";
                        prm.DbType = System.Data.DbType.Int16;
                        // The short index is bound as Int16, matching the argument's type, so no
                        // narrowing happens here.
                        prm.Value = idx;
                        dataVisitor.ComCommand.Parameters.Add(prm);

                        dataVisitor.OpenConnection();

                        dt = dataVisitor.GetDataTable(_cmdGetLevelByIdx);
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

        /// <summary>
        /// 전체 장치종류 정보를 Table로 반환한다.
        /// </summary>
        public static DataTable GetAllDeviceTypes()
        {
            DataTable dt = null;

            using (var dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    try
                    {
                        dataVisitor.Initialize();
                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        dataVisitor.OpenConnection();

                        dt = dataVisitor.GetDataTable(_cmdGetAllDeviceTypes);
                    }
                    catch
                    {
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// 장치종류 정보를 Table로 반환한다.
        /// </summary>
        public static DataTable GetSpecifiedDeviceType(short idx)
        {
            DataTable dt = null;

            using (var dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    DbParameter prm = null;

                    try
                    {
                        dataVisitor.Initialize();
                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        prm = dataVisitor.ComCommand.CreateParameter();
                        prm.ParameterName = "@pIDX";
                        prm.DbType = System.Data.DbType.Int16;
                        // Same Int16 @pIDX binding as GetLevelByIdx, aimed at the device type
                        // procedure.
                        prm.Value = idx;
                        dataVisitor.ComCommand.Parameters.Add(prm);

                        dataVisitor.OpenConnection();

                        dt = dataVisitor.GetDataTable(_cmdGetSpecifiedDeviceType);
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

        /// <summary>
        /// Returns the location id for a MAC address as a single scalar read through GetFirstValue
        /// rather than a table. The result is 0 when no visitor is created or when any step throws,
        /// so a caller cannot tell a location id of 0 from a failure.
        /// </summary>
        public static Int32 GetLocationIdByMac(string macAddr)
        {
            int locId = 0;

            using (var dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    DbParameter prm = null;

                    try
                    {
                        dataVisitor.Initialize();
                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        prm = dataVisitor.ComCommand.CreateParameter();
                        prm.ParameterName = "@pMAC";
                        prm.DbType = System.Data.DbType.String;
                        prm.Value = macAddr;
                        dataVisitor.ComCommand.Parameters.Add(prm);

                        dataVisitor.OpenConnection();

                        // The (int) cast unboxes the object from GetFirstValue and succeeds only
                        // for a boxed Int32. A DBNull or a boxed Int64 or Int16 throws
                        // InvalidCastException, and a null reference throws
                        // NullReferenceException; both are caught, leaving locId at 0.
                        locId = (int)(dataVisitor.GetFirstValue(_cmdGetLocationIdByMac));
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

            // Either the unboxed id or the initial 0.
            return locId;
        }

        /// <summary>
        /// 지정한 List가 속한 장비 정보를 Table로 반환한다.
        /// </summary>
        public static DataTable GetDevicesByLocation(int locId)
        {
            DataTable dt = null;

            using (var dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    DbParameter prm = null;
                    try
                    {
                        dataVisitor.Initialize();
                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        prm = dataVisitor.ComCommand.CreateParameter();
                        prm.ParameterName = "@pLOC_ID";
                        prm.DbType = System.Data.DbType.Int32;
                        // The location id is bound as Int32 under @pLOC_ID, the same name and type
                        // used by GetDeviceAdditional.
                        prm.Value = locId;
                        dataVisitor.ComCommand.Parameters.Add(prm);

                        dataVisitor.OpenConnection();

                        dt = dataVisitor.GetDataTable(_cmdGetDevicesByLocation);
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

        /// <summary>
        /// 전체 장비 정보를 Table로 반환한다.
        /// </summary>
        public static DataTable GetAllDevices()
        {
            DataTable dt = null;

            using (var dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    try
                    {
                        dataVisitor.Initialize();
                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        dataVisitor.OpenConnection();

                        // Parameterless read of every device through _cmdGetAllDevices.
                        dt = dataVisitor.GetDataTable(_cmdGetAllDevices);
                    }
                    catch
                    {
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// SP의 목록을 Table로 반환한다.
        /// </summary>
        public static DataTable GetProcedures()
        {
            DataTable dt = null;

            using (var dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    try
                    {
                        dataVisitor.Initialize();
                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        dataVisitor.OpenConnection();

                        dt = dataVisitor.GetDataTable(_cmdGetProcedures);
                    }
                    catch (Exception e)
                    {
                        // Debug.WriteLine is compiled only into builds with DEBUG defined, so in
                        // other builds the exception leaves no output and null is returned.
                        Debug.WriteLine(e.Message);
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// 장치가 사용되는 리스트 정보를 Table로 반환한다.
        /// </summary>
        public static DataTable GetAllLocationData()
        {
            DataTable dt = null;

            using (var dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    try
                    {
                        dataVisitor.Initialize();
                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        dataVisitor.OpenConnection();

                        // The procedure comes from _cmdGetLocations, whose name differs from the
                        // method's; search for the field when tracing which procedure runs.
                        dt = dataVisitor.GetDataTable(_cmdGetLocations);

                    }
                    catch (Exception e)
                    {
                        // As in GetProcedures, the message reaches Debug output only in DEBUG
                        // builds, and null is returned.
                        Debug.WriteLine(e.Message);
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// 지정된 MAC에 속한 장비 정보를 Table를 반환한다.
        /// </summary>
        public static DataTable GetDeviceByMac(string mac)
        {
            DataTable dt = null;

            using (var dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    DbParameter prm = null;

                    try
                    {
                        dataVisitor.Initialize();
                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        prm = dataVisitor.ComCommand.CreateParameter();
                        prm.ParameterName = "@pMAC";
                        prm.DbType = System.Data.DbType.String;
                        // The MAC string is bound as given, with no formatting or case change
                        // before binding.
                        prm.Value = mac;
                        dataVisitor.ComCommand.Parameters.Add(prm);

                        dataVisitor.OpenConnection();

                        dt = dataVisitor.GetDataTable(_cmdGetDeviceByMac);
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

        /// <summary>
        /// 전송여부 Table을 반환한다.
        /// </summary>
        public static DataTable GetDeviceAdditional(int locId)
        {
            DataTable dt = null;

            using (var dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    DbParameter prm = null;

                    try
                    {
                        dataVisitor.Initialize();
                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;
                        prm = dataVisitor.ComCommand.CreateParameter();
                        prm.ParameterName = "@pLOC_ID";
                        prm.DbType = System.Data.DbType.Int32;
                        prm.Value = locId;
                        dataVisitor.ComCommand.Parameters.Add(prm);

                        dataVisitor.OpenConnection();

                        // Reads from _cmdGetDeviceAdditional with the same single @pLOC_ID
                        // parameter as GetDevicesByLocation.
                        dt = dataVisitor.GetDataTable(_cmdGetDeviceAdditional);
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

        /// <summary>
        /// 지정된 위치에 속한 장비 담당자 정보를 Table로 반환한다.
        /// </summary>
        public static DataTable GetDeviceContacts(int locId)
        {
            DataTable dt = null;

            using (var dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    DbParameter prm = null;
                    try
                    {
                        dataVisitor.Initialize();
                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        prm = dataVisitor.ComCommand.CreateParameter();
                        prm.ParameterName = "@pLOC_ID";
                        prm.DbType = System.Data.DbType.String;
                        prm.Value = locId;
                        dataVisitor.ComCommand.Parameters.Add(prm);

                        dataVisitor.OpenConnection();

                        // Contacts for the location come from _cmdGetDeviceContacts; null on a
                        // null visitor or any exception.
                        dt = dataVisitor.GetDataTable(_cmdGetDeviceContacts);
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

        /// <summary>
        /// 장치별 최근 알림을 Table로 반환한다.
        /// </summary>
        public static DataTable GetDeviceLastLog()
        {
            DataTable dt = null;

            using (var dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    try
                    {
                        dataVisitor.Initialize();
                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        dataVisitor.OpenConnection();

                        // No parameters are bound; the table is whatever _cmdGetDeviceLastLog
                        // returns.
                        dt = dataVisitor.GetDataTable(_cmdGetDeviceLastLog);
                    }
                    catch
                    {
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// 장치종류별 최근 알림 Table를 반환한다.
        /// </summary>
        public static DataTable GetDeviceTypeLastLog()
        {
            DataTable dt = null;

            using (var dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    try
                    {
                        dataVisitor.Initialize();
                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        dataVisitor.OpenConnection();

                        // Same parameterless pattern, using _cmdGetDeviceTypeLastLog.
                        dt = dataVisitor.GetDataTable(_cmdGetDeviceTypeLastLog);
                    }
                    catch
                    {
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// 장치의 최고 경보 수준 정보를 Table로 반환한다.
        /// </summary>
        public static DataTable GetDeviceLevelCollection()
        {
            DataTable dt = null;

            using (var dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    try
                    {
                        dataVisitor.Initialize();
                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        dataVisitor.OpenConnection();

                        // Procedure-based counterpart of GetDeviceLevelCollection2, which builds a
                        // device-to-level table with inline SQL instead.
                        dt = dataVisitor.GetDataTable(_cmdGetDeviceLevelCollection);
                    }
                    catch
                    {
                    }
                }
            }

            return dt;

        }

        /// <summary>
        /// 장치의 최고 경보 수준 정보를 Table로 반환한다.
        /// </summary>
        public static DataTable GetDeviceLevelCollection2()
        {
            DataTable dt = null;

            using (var dataVisitor = VisitorFactory.CreateComDataVisitor())
            {

                // Groups DeviceAlarm rows by device, keeps only rows with AlarmCount above zero,
                // and returns the highest AlarmLevel per device as LEVEL. For example, device A
                // with rows (level 2, count 3), (level 5, count 0) and (level 4, count 1) gives
                // LEVEL 4, and a device whose rows all have count 0 is left out.
                var sql = "select device as DEVICE ,max(AlarmLevel) as LEVEL from DeviceAlarm where AlarmCount > 0 group by device";


                try
                {
                    dataVisitor.Initialize();
                    // Text is needed because sql is a full statement; under StoredProcedure the
                    // provider would treat the whole statement as a procedure name.
                    dataVisitor.ComCommand.CommandType = System.Data.CommandType.Text;

                    dataVisitor.OpenConnection();

                    dt = dataVisitor.GetDataTable(sql);

                    // CloseConnection runs only when GetDataTable succeeds; after an exception the
                    // visitor is left to the using block's disposal.
                    dataVisitor.CloseConnection();
                }
                catch (Exception e)
                {
                    // The message goes to Debug output and null is returned.
                    Debug.WriteLine(e.Message);
                }

            }

            return dt;
        }


        /// <summary>
        /// 알림 수신자 Table을 반환한다.
        /// </summary>
        public static DataTable GetAlarmUsers()
        {
            DataTable dt = null;

            using (var dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    try
                    {
                        dataVisitor.Initialize();
                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        dataVisitor.OpenConnection();

                        // Alarm recipients come from _cmdGetAlarmUsers without parameters.
                        dt = dataVisitor.GetDataTable(_cmdGetAlarmUsers);
                    }
                    catch
                    {
                    }
                }
            }

            return dt;
        }

        #endregion

        public static DataTable GetAlarmNotes(int alarmIdx)
        {
            DataTable dt = null;

            using (var dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    DbParameter prm = null;

                    try
                    {
                        dataVisitor.Initialize();
                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;
                        prm = dataVisitor.ComCommand.CreateParameter();
                        prm.ParameterName = "@pALARM";
                        prm.DbType = System.Data.DbType.Int32;
                        prm.Value = alarmIdx;
                        dataVisitor.ComCommand.Parameters.Add(prm);

                        dataVisitor.OpenConnection();

                        dt = dataVisitor.GetDataTable(_cmdGetAlarmNotes);   // GetAlarmNotes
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

        /// <summary>
        /// Camera Mapping Info
        /// </summary>
        public static DataTable GetCameraMappings(int serchType)
        {
            DataTable dt = null;

            using (var dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    DbParameter prm = null;

                    try
                    {
                        dataVisitor.Initialize();
                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;
                        prm = dataVisitor.ComCommand.CreateParameter();
                        prm.ParameterName = "@pSEARCHTYPE";
                        prm.DbType = System.Data.DbType.Int32;
                        // serchType is forwarded unchanged as Int32; this method does not restrict
                        // its values.
                        prm.Value = serchType;
                        dataVisitor.ComCommand.Parameters.Add(prm);

                        dataVisitor.OpenConnection();

                        dt = dataVisitor.GetDataTable(_cmdGetCameraMappings);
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

        /// <summary>
        /// 단일 Camera Mapping Info
        /// </summary>
        public static DataTable GetSingleCameraMapping(string device, int camera)
        {
            DataTable dt = null;

            using (var dataVisitor = VisitorFactory.CreateComDataVisitor())
            {
                if (dataVisitor != null)
                {
                    DbParameter prm = null;

                    try
                    {
                        dataVisitor.Initialize();
                        dataVisitor.ComCommand.CommandType = System.Data.CommandType.StoredProcedure;
                        // Two parameters in order: the device MAC as a String under @pMAC, then
                        // the camera number as Int32 under @pCam; the procedure runs once both are
                        // on the command.
                        prm = dataVisitor.ComCommand.CreateParameter();
                        prm.ParameterName = "@pMAC";
                        prm.DbType = System.Data.DbType.String;
                        prm.Value = device;
                        dataVisitor.ComCommand.Parameters.Add(prm);

                        prm = dataVisitor.ComCommand.CreateParameter();
                        prm.ParameterName = "@pCam";
                        prm.DbType = System.Data.DbType.Int32;
                        prm.Value = camera;
                        dataVisitor.ComCommand.Parameters.Add(prm);

                        dataVisitor.OpenConnection();

                        dt = dataVisitor.GetDataTable(_cmdGetSingleCameraMapping);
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

            // The single-mapping table, or null on a null visitor or any caught exception.
            return dt;
        }

    }
}
