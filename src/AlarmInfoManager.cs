/*
 * Reads and writes alarm-system data through a database access object created by VisitorFactory.
 * Stored-procedure names are kept as fields of this static partial class. Each method follows the
 * same order: create the visitor, Initialize it, configure ComCommand (command type and
 * parameters), OpenConnection, run one query, then release the visitor. Exceptions raised inside
 * the try blocks are caught, so callers get a fallback result (null, 0, local time or an empty
 * dictionary). GetSimpleData refills a shared key-to-bytes cache in SimpleDataMemoryCache only
 * when that cache's NeedReload flag is set. The alarm queries take a dictionary keyed by SQL
 * parameter names and bind one parameter for each key they recognise.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Garlebex.AMData.MemoryCaches;
using Garlebex.Share.Extensions;
using Garlebex.DataAccess.DALFactory;
using Garlebex.DataAccess.IDAL;

namespace Garlebex.AMData {
    /// <summary>
    /// 警報資料的管理類別
    /// </summary>
    public static partial class AlarmInfoManager {
        #region Stored Procedure Name List
        /// <summary>
        /// 建立UserIdx
        /// 預存程序必須存在，依UserIdx最大值自動產生下一個。
        /// </summary>
        private static readonly string _cmdCreateUserIdx = "CREATE_USER_IDX";

        /// <summary>
        /// 建立GroupIdx
        /// 預存程序必須存在，依GroupIdx最大值自動產生下一個。
        /// </summary>
        private static readonly string _cmdCreateGroupIdx = "CREATE_GROUP_IDX";

        /// <summary>
        /// Name of the AD variant of the user password cache procedure; the _AD suffix follows the
        /// same pairing as the other AD procedures in this list. Entries in this region are sent as
        /// command text with CommandType.StoredProcedure, as CreateUserIdx and GetSimpleData do, so
        /// each string must match the procedure name in the database exactly.
        /// </summary>
        private static readonly string _cmdCacheUserPasswordAd = "CACHE_USER_PASSWORD_AD";

        /// <summary>
        /// 取得系統資料表
        /// </summary>
        private static readonly string _cmdGetSimpleData = "GET_SIMPLE_DATA";

        /// <summary>
        /// 取得系統組態的最近一次修改紀錄的時間(DateTime)
        /// </summary>
        private static readonly string _cmdGetSimpleDataLastLog = "GET_SIMPLEDATA_LASTLOG";

        /// <summary>
        /// 取得最後一次登入系統的時間(DateTime)
        /// </summary>
        private static readonly string _cmdGetLastLoginRecord = "GET_LAST_LOGINRECORD";

        /// <summary>
        /// 取得指定的警報資料的附件內容
        /// </summary>
        private static readonly string _cmdGetAlarmAttachment = "GET_ALARM_ATTACHMENT";

        /// <summary>
        /// Name of the stored procedure that lists every action. Because it is used as command
        /// text, renaming the procedure in the database means changing this string as well.
        /// </summary>
        private static readonly string _cmdGetAllActions = "GET_ALL_ACTIONS";

        /// <summary>
        /// 取得系統中的所有登入使用者資料
        /// </summary>
        private static readonly string _cmdGetAllUsers = "GET_ALL_USERS";

        /// <summary>
        /// 取得系統中的所有AD登入使用者資料
        /// </summary>
        private static readonly string _cmdGetAllUsersAd = "GET_ALL_USERS_AD";

        /// <summary>
        /// 依使用者編號IDX取得指定登入使用者資料
        /// </summary>
        private static readonly string _cmdGetUserByIdx = "GET_USER_BY_IDX";

        /// <summary>
        /// 依使用者編號IDX取得指定AD登入使用者資料
        /// </summary>
        private static readonly string _cmdGetUserByIdxAd = "GET_USER_BY_IDX_AD";

        /// <summary>
        /// 依使用者帳號取得指定登入使用者資料
        /// </summary>
        private static readonly string _cmdGetUserByUserId = "GET_USER_BY_USERID";

        /// <summary>
        /// 依使用者帳號取得指定AD登入使用者資料
        /// </summary>
        private static readonly string _cmdGetUserByUserIdAD = "GET_USER_BY_USERID_AD";

        /// <summary>
        /// Get User Permission
        /// </summary>
        private static readonly string _cmdGetPermissionEx = "GET_PERMISSIONEX";

        /// <summary>
        /// 取得系統中所有群組資料
        /// </summary>
        private static readonly string _cmdGetAllGroups = "GET_ALL_GROUPS";

        /// <summary>
        /// 取得系統中所有AD群組資料
        /// </summary>
        private static readonly string _cmdGetAllGroupsAD = "GET_ALL_GROUPS_AD";

        /// <summary>
        /// 依群組名稱取得指定群組資料
        /// </summary>
        private static readonly string _cmdGetGroupByGroupName = "GET_GROUP_BY_GROUPNAME";

        /// <summary>
        /// 依群組名稱取得指定AD群組資料
        /// </summary>
        private static readonly string _cmdGetGroupByGroupNameAD = "GET_GROUP_BY_GROUPNAME_AD";

        /// <summary>
        /// 取得系統中設定的警報層級資料
        /// </summary>
        private static readonly string _cmdGetAlarmLevels = "GET_ALARM_LEVELS";

        /// <summary>
        /// 取得系統中設定的設備地點資料
        /// </summary>
        private static readonly string _cmdGetLocations = "GET_LOCATIONS";

        /// <summary>
        /// 取得系統中設備設備地點為指定編號的底下所屬相關的設備資料
        /// </summary>
        private static readonly string _cmdGetDevicesByLocation = "GET_DEVICES_BY_LOCATION";

        /// <summary>
        /// 取得系統中指定設備MAC的設備設備地點資料
        /// </summary>
        private static readonly string _cmdGetLocationIdByMac = "GET_LOCATION_BY_MAC";

        /// <summary>
        /// 取得系統中設定的警報類型資料
        /// </summary>
        private static readonly string _cmdGetAlarmTypes = "GET_ALARM_TYPES";

        /// <summary>
        /// 依警報層級編號IDX取得指定警報層級資料
        /// </summary>
        private static readonly string _cmdGetLevelByIdx = "GET_LEVEL_BY_IDX";

        /// <summary>
        /// 取得系統中設定的設備類型資料
        /// </summary>
        private static readonly string _cmdGetAllDeviceTypes = "GET_ALL_DEVICE_TYPES";

        /// <summary>
        /// 取得指定設備類型資料
        /// </summary>
        private static readonly string _cmdGetSpecifiedDeviceType = "GET_SPECIFIED_DEVICE_TYPE";

        /// <summary>
        /// 取得系統中的所有設備資料
        /// </summary>
        private static readonly string _cmdGetAllDevices = "GET_ALL_DEVICES";

        /// <summary>
        /// 取得流程資料清單
        /// </summary>
        private static readonly string _cmdGetProcedures = "GET_ALL_PROCEDURES";

        /// <summary>
        /// 取得指定流程編號開始後續所有的流程內容詳細步驟
        /// </summary>
        private static readonly string _cmdGetProcedureStep = "GET_PROCEDURE_STEP";

        /// <summary>
        /// 取得系統中設定的行動通訊業者資料
        /// </summary>
        private static readonly string _cmdGetPhoneCarriers = "GET_PHONE_CARRIERS";

        /// <summary>
        /// 取得系統中設定的行動通訊業者資料
        /// </summary>
        private static readonly string _cmdGetPhoneCarrierByKey = "GET_PHONE_CARRIER_BY_KEY";

        /// <summary>
        /// 依MAC取得指定設備的資料
        /// </summary>
        private static readonly string _cmdGetDeviceByMac = "GET_DEVICE_BY_MAC";

        /// <summary>
        /// 依MAC取得指定設備的附屬資料
        /// </summary>
        private static readonly string _cmdGetDeviceAdditional = "GET_DEVICE_ADDITIONAL";

        /// <summary>
        /// 依MAC取得指定設備的電話聯絡人清單
        /// </summary>
        private static readonly string _cmdGetDeviceContacts = "GET_DEVICE_CONTACTS";

        /// <summary>
        /// 取得設備資料表的最近一次修改紀錄的時間(DateTime)
        /// </summary>
        private static readonly string _cmdGetDeviceLastLog = "GET_DEVICE_LASTLOG";

        /// <summary>
        /// 取得設備類型資料表的最近一次修改紀錄的時間(DateTime)
        /// </summary>
        private static readonly string _cmdGetDeviceTypeLastLog = "GET_DEVICETYPE_LASTLOG";

        /// <summary>
        /// 取得設備對應警報層級資對應表
        /// </summary>
        private static readonly string _cmdGetDeviceLevelCollection = "GET_DEVICELEVELCOLLECTION";

        /// <summary>
        /// 取得警報設定中的訂閱紀錄
        /// </summary>
        private static readonly string _cmdGetAlarmUsers = "GET_ALARM_USERS";

        /// <summary>
        /// 取得指定的警報資料紀錄備註內容
        /// </summary>
        private static readonly string _cmdGetAlarmNotes = "GET_ALARM_NOTES";

        /// <summary>
        /// 取得設備攝影機對應關係中的設備類型關係
        /// </summary>
        private static readonly string _cmdGetCameraMappings = "GET_CAMERA_MAPPINGS";

        /// <summary>
        /// 取得設備攝影機對應關係中的特定設備類型關係
        /// </summary>
        private static readonly string _cmdGetSingleCameraMapping = "GET_SINGLE_CAMERA_MAPPING";

        /// <summary>
        /// 取得設備攝影機對應關係中的快速取得所有設備類型關係暫存資料
        /// </summary>
        private static readonly string _cmdGetChannelCache = "GET_CHANNELCACHE";

        /// <summary>
        /// 寫入系統登入紀錄
        /// </summary>
        private static readonly string _cmdInsertLoginRecord = "INS_LOGINRECORD";

        /// <summary>
        /// Name of the stored procedure that inserts an alarm row; like every name here, it must
        /// match the database object exactly.
        /// </summary>
        private static readonly string _cmdInsertAlarm = "INS_ALARM";

        /// <summary>
        /// Name of the stored procedure that stops an alarm.
        /// </summary>
        private static readonly string _cmdStopAlarm = "STOP_ALARM";

        /// <summary>
        /// Name of the stored procedure that resets triggered alarms.
        /// </summary>
        private static readonly string _cmdResetTriggeredAlarms = "RESET_TRIGGERED_ALARMS";

        /// <summary>
        /// 在指定的警報記錄裡，新增一筆警報紀錄註解
        /// </summary>
        private static readonly string _cmdInsertAlarmNote = "INS_ALARM_NOTE";

        /// <summary>
        /// 將設備寫入目前偵測到的聯絡人清單中
        /// </summary>
        private static readonly string _cmdInsertDeviceContact = "INS_DEVICE_CONTACT";

        /// <summary>
        /// Name of the stored procedure that marks an alarm as acknowledged; UNACKNOWLEDGE_ALARM
        /// below is its counterpart.
        /// </summary>
        private static readonly string _cmdAcknowledgeAlarm = "ACKNOWLEDGE_ALARM";

        /// <summary>
        /// Name of the stored procedure that removes an alarm's acknowledged state.
        /// </summary>
        private static readonly string _cmdUnacknowledgeAlarm = "UNACKNOWLEDGE_ALARM";

        /// <summary>
        /// 更新一筆主系統磁碟中使用暫存的資料表
        /// </summary>
        private static readonly string _cmdUpdateSimpleData = "UPD_SIMPLE_DATA";

        /// <summary>
        ///  更新指定警報資料的附件內容
        /// </summary>
        private static readonly string _cmdUpdateAlarmAttachment = "UPD_ALARM_ATTACHMENT";

        /// <summary>
        /// 依預存程序名稱UPD_USER及相關參數來更新一筆使用者資料(存在者)
        /// </summary>
        private static readonly string _cmdUpdateUser = "UPD_USER";

        /// <summary>
        /// 依預存程序名稱UPD_USER_AD及相關參數來更新一筆使用者資料(存在者)
        /// </summary>
        private static readonly string _cmdUpdateUserAD = "UPD_USER_AD";

        /// <summary>
        /// 依預存程序名稱UPD_GROUP及相關參數來更新一筆群組資料(存在者)
        /// </summary>
        private static readonly string _cmdUpdateGroup = "UPD_GROUP";

        /// <summary>
        /// AD counterpart of UPD_GROUP, following the same _AD pairing used for the user and group
        /// reads above.
        /// </summary>
        private static readonly string _cmdUpdateGroupAd = "UPD_GROUP_AD";

        /// <summary>
        /// 依預存程序名稱UPD_ALARM_Level及相關參數來更新一筆警報層級資料(存在者)
        /// </summary>
        private static readonly string _cmdUpdateAlarmLevel = "UPD_ALARM_LEVEL";

        /// <summary>
        /// 依預存程序名稱UPD_ALARM_Type及相關參數來更新一筆警報類型持續資料(存在者)
        /// </summary>
        private static readonly string _cmdUpdateAlarmType = "UPD_ALARM_TYPE";

        /// <summary>
        /// 依預存程序名稱UPD_Device_Location及相關參數來更新一筆設備地點資料
        /// </summary>
        private static readonly string _cmdUpdateDeviceLocation = "UPD_DEVICE_LOCATION";

        /// <summary>
        /// 依預存程序名稱UPD_Device_Type及相關參數來更新一筆設備類型資料(存在者)
        /// </summary>
        private static readonly string _cmdUpdateDeviceType = "UPD_DEVICE_TYPE";

        /// <summary>
        /// 依預存程序名稱UPD_Device及相關參數來更新一筆設備資料(存在者)
        /// </summary>
        private static readonly string _cmdUpdateDevice = "UPD_DEVICE";

        /// <summary>
        /// 依預存程序名稱UPD_Prodecures及相關參數來更新一筆流程步驟內容之流程資料(存在者)
        /// </summary>
        private static readonly string _cmdUpdateProcedures = "UPD_PROCEDURES";

        /// <summary>
        /// 依預存程序名稱UPD_Locations及相關參數來更新一筆設備地點資料(存在著)
        /// </summary>
        private static readonly string _cmdUpdateLocation = "UPD_LOCATION";

        /// <summary>
        /// 依預存程序名稱UPD_ProcedureSteps及相關參數來更新一筆流程步驟內容(存在者)
        /// </summary>
        private static readonly string _cmdUpdateProcedureSteps = "UPD_PROCEDURE_STEPS";

        /// <summary>
        /// 依預存程序名稱UPD_Device_Auto及相關參數來更新一筆設備資料(存在者)
        /// </summary>
        private static readonly string _cmdUpdateDeviceAuto = "UPD_DEVICE_AUTO";

        /// <summary>
        /// 依預存程序名稱UPD_Device_Additional及相關參數來更新一筆設備附屬資料(存在者)
        /// </summary>
        private static readonly string _cmdUpdateDeviceAdditional = "UPD_DEVICE_ADDITIONAL";

        /// <summary>
        /// 依預存程序名稱UPD_Device_Contact及相關參數來更新一筆設備電話聯絡人資料(存在者)
        /// </summary>
        private static readonly string _cmdUpdateDeviceContact = "UPD_DEVICE_CONTACT";

        /// <summary>
        /// 依預存程序名稱UPD_CAMERA_MAPPING及相關參數來更新一筆設備對應攝影機關係(存在者)
        /// </summary>
        private static readonly string _cmdUpdateCameraMapping = "UPD_CAMERA_MAPPING";

        /// <summary>
        /// 依預存程序名稱UPD_CHANNELCACHE及相關參數來更新一筆設備類型為頻道的暫存資料(存在著)
        /// </summary>
        private static readonly string _cmdUpdateChannelCache = "UPD_CHANNELCACHE";

        /// <summary>
        /// 依使用者編號IDX刪除指定登入使用者資料
        /// </summary>
        private static readonly string _cmdDeleteUser = "DEL_USER";

        /// <summary>
        /// AD counterpart of DEL_USER, following the same _AD pairing used elsewhere in this list.
        /// </summary>
        private static readonly string _cmdDeleteUserAd = "DEL_USER_AD";


        /// <summary>
        /// 依群組編號IDX刪除指定群組資料
        /// </summary>
        private static readonly string _cmdDeleteGroup = "DEL_GROUP";

        /// <summary>
        /// 依群組編號IDX刪除指定群組資料
        /// </summary>
        private static readonly string _cmdDeleteGroupAd = "DEL_GROUP_AD";

        /// <summary>
        /// 依警報層級編號IDX刪除指定警報層級資料(不存在者)
        /// </summary>
        private static readonly string _cmdDeleteAlarmLevel = "DEL_ALARM_LEVEL";

        /// <summary>
        /// 依警報類型編號IDX刪除指定警報類型持續資料(不存在者)
        /// </summary>
        private static readonly string _cmdDeleteAlarmType = "DEL_ALARM_TYPE";

        /// <summary>
        /// 依設備類型編號IDX刪除指定設備類型資料(不存在者)
        /// </summary>
        private static readonly string _cmdDeleteDeviceType = "DEL_DEVICE_TYPE";

        /// <summary>
        /// 依設備編號IDX刪除指定設備資料(不存在者)
        /// </summary>
        private static readonly string _cmdDeleteDevice = "DEL_DEVICE";

        /// <summary>
        /// 依流程編號IDX刪除指定流程資料
        /// </summary>
        private static readonly string _cmdDeleteProcedures = "DEL_PROCEDURES";

        /// <summary>
        /// 依流程內容步驟Idx刪除指定流程內容資料
        /// </summary>
        private static readonly string _cmdDeleteProcedureSteps = "DEL_PROCEDURE_STEPS";

        /// <summary>
        /// 依設備的MAC及電話號碼刪除指定電話聯絡人資料(不存在者)
        /// </summary>
        private static readonly string _cmdDeleteDeviceContact = "DEL_DEVICE_CONTACT";
        
        /// <summary>
        /// 依設備類型編號IDX刪除指定備註資料(不存在者)
        /// </summary>
        private static readonly string _cmdDeleteAlarmNote = "DEL_ALARM_NOTE";

        /// <summary>
        /// 依攝影機對應之設備類型編號IDX刪除指定關係資料(不存在者)
        /// </summary>
        private static readonly string _cmdDeleteCameraMapping = "DEL_CAMERA_MAPPING";

        /// <summary>
        /// 依設備地點編號IDX,將該設備地點之下所屬設備資料的地點設定0
        /// </summary>
        private static readonly string _cmdRemoveLocationId = "REM_LOCATION_ID";
        
        /// <summary>
        /// 將已確認的的警報資料移動到已刪除的警報資料表中
        /// </summary>
        private static readonly string _cmdArchiveAcknowledged = "ARCHIVE_ACKNOWLEDGED";

        /// <summary>
        /// 依預存程序名稱*ARCHIVE及相關參數刪除此次選取資料
        /// </summary>
        private static readonly string _cmdArchiveSelected = "ARCHIVE_SELECTED";

        /// <summary>
        /// 將逾時未確認的的警報資料移動到已刪除的警報資料表中
        /// </summary>
        private static readonly string _cmdArchiveTimeouted = "ARCHIVE_TIMEOUTED";

        /// <summary>
        /// 更新刷新記錄及操作鎖定狀態的最後時間
        /// </summary>
        private static readonly string _cmdRefreshLockTick = "REFRESH_LOCK_TICK";

        /// <summary>
        /// 依設備地點編號IDX刪除指定設備地點資料
        /// </summary>
        private static readonly string _cmdDeleteLocation = "DEL_LOCATION";

        /// <summary>
        /// Name of the stored procedure that reads a phone carrier by id; it sits beside
        /// GET_PHONE_CARRIER_BY_KEY, which looks carriers up by key instead.
        /// </summary>
        private static readonly string _cmdGetPhoneCarrierById = "GET_PHONE_CARRIER_BY_ID";

        /// <summary>
        /// Name of the stored procedure that saves Twitter information.
        /// </summary>
        private static readonly string _cmdSaveTwitterInfo = "SAVE_TWITTER_INFO";

        /// <summary>
        /// Name of the stored procedure that reads all saved Twitter information.
        /// </summary>
        private static readonly string _cmdGetAllTwitterInfo = "GET_ALL_TWITTER_INFO";

        /// <summary>
        /// Name of the stored procedure that reads a contact by its index.
        /// </summary>
        private static readonly string _cmdGetContactByIdx = "GET_CONTACT_BY_IDX";

        /// <summary>
        /// Name of the stored procedure that deletes Twitter information.
        /// </summary>
        private static readonly string _cmdDeleteTwitterInformation = "DEL_TWITTER_INFO";

        /// <summary>
        /// Name of the stored procedure that reads an acknowledge time.
        /// </summary>
        private static readonly string _cmdGetAcknowledgeTime = "GET_ACKNOWLEDGETIME";

        /// <summary>
        /// Names of two lookup procedures that convert in opposite directions: this one goes from
        /// an alarm GUID to its index, and the next goes from an index to its GUID.
        /// </summary>
        private static readonly string _cmdGetAlarmIdxByGuid = "GET_ALARMIDX_BY_GUID";

        /// <summary>
        /// Name of the stored procedure that reads an alarm's GUID from its index.
        /// </summary>
        private static readonly string _cmdGetAlarmGuidByIdx = "GET_ALARMGUID_BY_IDX";

        /// <summary>
        /// Declared const rather than static readonly, so it can be used where C# requires a
        /// constant expression, such as a case label or an attribute argument; its mixed-case
        /// spelling is sent exactly as written.
        /// </summary>
        private const string _cmdUpdatePermissionSave = "UPD_Permission_Save";

        /// <summary>
        /// 依預存程序名稱UPD_FILTER_SENSOR_MAPPING及相關參數來更新一筆濾波器對應的偵測器
        /// </summary>
        private static readonly string _cmdUpdateFilterSensorMapping = "UPD_FILTER_SENSOR_MAPPING";

        /// <summary>
        /// 依預存程序名稱GET_FILTER_SENSORS
        /// 取得使用者在那些區域設定檔底下的設備類型對應連線資料
        /// </summary>
        private static readonly string _cmdGetFilterSensorMapping = "GET_FILTER_SENSORS";

        /// <summary>
        /// 依預存程序名稱TRUNCATE_VIRTUAL_FILTER_ALARMS刪除此次主機底下的所有關係
        /// </summary>
        private static readonly string _cmdTruncateFilterSensorMapping = "TRUNCATE_VIRTUAL_FILTER_ALARMS";

        /// <summary>
        /// 依預存程序名稱DEL_MAPPING_BY_ENDPOINT刪除指定設備底下的所有關係
        /// </summary>
        private static readonly string _cmdDeleteMappingByEndpoint = "DEL_MAPPING_BY_ENDPOINT";

        /// <summary>
        /// 取得所有刷卡設備端點
        /// </summary>
        private static readonly string _cmdGetAccessControlEndpoints = "GET_ACCESS_CONTROL_DEVICES";

        /// <summary>
        /// 依預存程序名稱GET_ACCESS_CONTROL_MAPPINGS取得IO對應的設備
        /// </summary>
        private static readonly string _cmdGetAccessControlMappings = "GET_ACCESS_CONTROL_MAPPINGS";


        /// <summary>
        /// 依預存程序名稱GET_SINGLE_ACCESS_CONTROL_MAPPING及相關參數來取指定的刷卡讀卡機和門禁對應資料
        /// </summary>
        private static readonly string _cmdGetSingleAccessControlMapping = "GET_SINGLE_ACCESS_CONTROL_MAPPING";

        /// <summary>
        /// 依預存程序名稱GET_MAPPED_ENDPOINTS及相關參數來取使用者門禁設備清單
        /// </summary>
        private static readonly string _cmdGetMappedEndpoints = "GET_MAPPED_ENDPOINTS";


        /// <summary>
        /// 依預存程序名稱INS_ACCESS_CONTROL_MAPPING及相關參數來插入IO對應的刷卡讀卡機和門禁裝置
        /// </summary>
        private static readonly string _cmdInsertAccessControlMapping = "INS_ACCESS_CONTROL_MAPPING";

        /// <summary>
        /// 依預存程序名稱UPD_ACCESS_CONTROL_DEVICE及相關參數來更新刷卡設備
        /// </summary>
        private static readonly string _cmdUpdateAccessControlEndpoints = "UPD_ACCESS_CONTROL_DEVICE";

        /// <summary>
        /// 依預存程序名稱UPD_ACCESS_CONTROL_MAPPING及相關參數來更新IO對應的刷卡讀卡機和門禁裝置
        /// </summary>
        private static readonly string _cmdUpdateAccessControlMapping = "UPD_ACCESS_CONTROL_MAPPING";

        #endregion

        /// <summary>
        /// 取得資料庫目前時間
        /// </summary>
        /// <returns>資料庫目前時間，失敗時為本機時間</returns>
        public static DateTime GetDatabaseTime() {
            // The result starts as the local clock, so a missing visitor or any failure below
            // still returns a usable time; only a successful database read replaces it.
            DateTime retVal = DateTime.Now;
            //建立與連線指定的資料來源物件
            IComDataVisitor comDataVisitor = VisitorFactory.CreateComDataVisitor();
            // VisitorFactory may return null; in that case no query runs and the local time set
            // above is returned.
            if(comDataVisitor != null) {
                // The statement is plain SQL text, and CommandType is not set here, unlike the
                // procedure calls below. The result is unboxed straight to DateTime, so a null
                // first value throws NullReferenceException and a DBNull or any other type throws
                // InvalidCastException. The empty catch absorbs either one and the local time is
                // kept.
                try {
                    //載入相關必要相關類別
                    comDataVisitor.Initialize();
                    //開啟資料庫連線
                    comDataVisitor.OpenConnection();
                    //取得資料庫目前時間
                    retVal = (DateTime)comDataVisitor.GetFirstValue("SELECT NOW() DBTIME");
                } catch { }
                //鍵接資料來源使用完畢後則關閉，並交給垃圾回收集中回收
                comDataVisitor.Dispose();
            }
            // The caller cannot tell whether this is the database clock or the local fallback;
            // GetSimpleData stores it as its cache reload time.
            return retVal;
        }

        /// <summary>
        /// 建立UserIdx
        /// 依UserIdx最大值自動產生下一個。
        /// </summary>
        /// <returns>指定的UserIdx</returns>
        public static String CreateUserIdx() {
            // Null stays the result when no visitor can be created or when any step inside the try
            // fails.
            string retVal = null;
            //建立與連線指定的資料來源物件
            IComDataVisitor comDataVisitor = VisitorFactory.CreateComDataVisitor();
            // With a null visitor nothing runs and null is returned.
            if(comDataVisitor != null) {
                // ToString is called on the first value, so if GetFirstValue returns null the call
                // throws inside the try and the method returns null. Example: a scalar of 42 from
                // the procedure becomes the string "42".
                try {
                    //載入相關必要相關類別
                    comDataVisitor.Initialize();
                    // Setting StoredProcedure before execution makes the provider treat
                    // _cmdCreateUserIdx as a procedure name rather than as SQL text. Without it,
                    // the bare name would be run as a statement.
                    comDataVisitor.ComCommand.CommandType = CommandType.StoredProcedure;
                    //開啟資料庫連線
                    comDataVisitor.OpenConnection();
                    //取得下一個UserIdx
                    retVal = comDataVisitor.GetFirstValue(_cmdCreateUserIdx).ToString();
                } catch { }
                // Dispose sits after the try/catch rather than in a finally. The bare catch
                // absorbs every exception, so control always reaches this line.
                comDataVisitor.Dispose();
            }
            // Returns the text of the next user index as computed by the procedure, or null on
            // failure.
            return retVal;
        }

        /// <summary>
        /// 建立GroupIdx
        /// 依GroupIdx最大值自動產生下一個。
        /// </summary>
        /// <returns>指定的GroupIdx</returns>
        public static String CreateGroupIdx() {
            // Same flow as CreateUserIdx, calling the group-index procedure instead; null signals
            // that the visitor was missing or the call failed.
            string retVal = null;
            //建立與連線指定的資料來源物件
            IComDataVisitor comDataVisitor = VisitorFactory.CreateComDataVisitor();
            // With a null visitor nothing runs and null is returned.
            if(comDataVisitor != null) {
                // If GetFirstValue yields null, the ToString call throws inside the try and the
                // result stays null.
                try {
                    //載入相關必要相關類別
                    comDataVisitor.Initialize();
                    // StoredProcedure makes the group-index name run as a procedure call, not as a
                    // SQL statement.
                    comDataVisitor.ComCommand.CommandType = CommandType.StoredProcedure;
                    //開啟資料庫連線
                    comDataVisitor.OpenConnection();
                    //取得下一個GroupIdx
                    retVal = comDataVisitor.GetFirstValue(_cmdCreateGroupIdx).ToString();
                } catch { }
                // Reached on success and on failure alike, because the catch above swallows
                // everything.
                comDataVisitor.Dispose();
            }
            // Text of the next group index, or null.
            return retVal;
        }

        /// <summary>
        /// 取得資料主系統磁碟中使用暫存的資料表
        /// </summary>
        /// <returns>系統設定值</returns>
        public static Byte[] GetSimpleData(String dataKey) {
            // Looks up dataKey in the shared cache. When SimpleDataMemoryCache reports that a
            // reload is due, every row is reread from the database first; no query for a single
            // key is ever made.
            Byte[] retVal = null;
            // NeedReload is shared state on the cache singleton. Whatever sets it to true causes
            // the next call here to reread the whole table.
            if(SimpleDataMemoryCache.Instance.NeedReload) {
                //建立與連線指定的資料來源物件
                IComDataVisitor comDataVisitor = VisitorFactory.CreateComDataVisitor();
                // If no visitor can be created, NeedReload stays true so the next call tries
                // again, and the lookup below uses whatever the cache already holds.
                if(comDataVisitor != null) {
                    // A failure anywhere in this block still falls through to the reload-time and
                    // flag updates below.
                    try {
                        //載入相關必要相關類別
                        comDataVisitor.Initialize();

                        // The table is read through the GET_SIMPLE_DATA procedure, so the command
                        // type must be StoredProcedure.
                        comDataVisitor.ComCommand.CommandType = CommandType.StoredProcedure;
                        //開啟資料庫連線
                        comDataVisitor.OpenConnection();
                        //取得所有系統設定資料
                        DataTable dt = comDataVisitor.GetDataTable(_cmdGetSimpleData);
                        // The buffer is cleared only when at least one row came back. An empty
                        // result or a failed read leaves the previous entries in place instead of
                        // emptying the cache.
                        if(dt != null && dt.Rows.Count > 0) {
                            // Clearing before refilling removes keys that no longer exist in the
                            // table.
                            SimpleDataMemoryCache.Instance.Buffer.Clear();
                            // If a cast below throws partway through this loop, the cache keeps
                            // only the rows read before the failure, because Clear has already
                            // run.
                            foreach(DataRow dr in dt.Rows) {
                                // DATA_KEY goes through ToString, so a non-text key column still
                                // produces a string key.
                                String dkey = dr["DATA_KEY"].ToString();
                                // A database null in DATA_VALUE is stored as a null array rather
                                // than skipped, so the key exists but maps to null. Any non-null
                                // value must be binary data for the byte-array cast to succeed.
                                Byte[] dvalue = dr.IsNull("DATA_VALUE") ? null : (Byte[])dr["DATA_VALUE"];
                                // Indexer assignment means a repeated DATA_KEY overwrites the
                                // earlier row, so the last row read wins.
                                SimpleDataMemoryCache.Instance.Buffer[dkey] = dvalue;
                            }
                        }
                    } catch { }
                    //鍵接資料來源使用完畢後則關閉，並交給垃圾回收集中回收
                    comDataVisitor.Dispose();
                    // The reload time comes from GetDatabaseTime, which opens a separate
                    // connection of its own. If that read fails, the local clock is stored
                    // instead.
                    SimpleDataMemoryCache.Instance.LastReloadTime = GetDatabaseTime();
                    // The flag is cleared even when the read above failed, so a failed reload is
                    // not retried until something sets NeedReload again.
                    SimpleDataMemoryCache.Instance.NeedReload = false;
                }
            }
            // A missing key and a key whose stored value was null both produce null, so callers
            // cannot tell the two apart.
            if(SimpleDataMemoryCache.Instance.Buffer.ContainsKey(dataKey)) {
                retVal = SimpleDataMemoryCache.Instance.Buffer[dataKey];
            }
            // Null when the key is absent or holds no value.
            return retVal;
        }
        
        /// <summary>
        /// 取得系統設定組態的最近一次修改紀錄
        /// </summary>
        /// <returns>系統設定組態的最近一次修改資料</returns>
        public static DataTable GetSimpleDataLastLog() {
            // Null is returned when there is no visitor or the procedure call fails. Otherwise the
            // table holds whatever rows the last-log procedure produced.
            DataTable retVal = null;
            //建立與連線指定的資料來源物件
            IComDataVisitor comDataVisitor = VisitorFactory.CreateComDataVisitor();
            // With a null visitor nothing runs and null is returned.
            if(comDataVisitor != null) {
                // Any exception from Initialize, OpenConnection or the read leaves retVal null.
                try {
                    //載入相關必要相關類別
                    comDataVisitor.Initialize();

                    // The procedure takes no parameters here; only the command type is configured
                    // before the connection opens.
                    comDataVisitor.ComCommand.CommandType = CommandType.StoredProcedure;
                    //開啟資料庫連線
                    comDataVisitor.OpenConnection();
                    //取得最近一次修改紀錄
                    retVal = comDataVisitor.GetDataTable(_cmdGetSimpleDataLastLog);
                } catch { }
                //鍵接資料來源使用完畢後則關閉，並交給垃圾回收集中回收
                comDataVisitor.Dispose();
            }
            // A table from the database, or null.
            return retVal;
        }


        /// <summary>
        /// 取得最後一次登入系統的記錄
        /// </summary>
        /// <param name="ip">登入者之IP</param>
        /// <param name="uniqueId">登入者之代號</param>
        /// <returns>最後一次登入系統的記錄</returns>
        public static DataTable GetLastLoginRecord(String ip, String uniqueId) {
            // Reads the latest login entry for an IP and identifier pair through a procedure that
            // takes two string parameters; returns null on any failure.
            DataTable retVal = null;
            //建立與連線指定的資料來源物件
            IComDataVisitor comDataVisitor = VisitorFactory.CreateComDataVisitor();
            // A null visitor skips the query and returns null.
            if(comDataVisitor != null) {
                // Declared outside the try so they can be cleared after the catch.
                DbParameter pIp = null;
                // Holds the identifier parameter; declared outside the try for the same reason as
                // pIp.
                DbParameter pUniqueId = null;
                // The names @pIP and @pUNIQUE_ID are sent exactly as written, so they have to
                // correspond to the procedure's own parameter names.
                try {
                    //載入相關必要相關類別
                    comDataVisitor.Initialize();

                    // Both parameters are added before OpenConnection. The command only executes
                    // when GetDataTable is called.
                    comDataVisitor.ComCommand.CommandType = CommandType.StoredProcedure;

                    //建立參數並初始化 
                    pIp = comDataVisitor.ComCommand.CreateParameter();
                    //參數pIp註冊為指定登入者之IP
                    pIp.ParameterName = "@pIP";
                    //資料庫存放時為字串型別
                    pIp.DbType = DbType.String;
                    //放入欲查詢的指定登入者IP
                    pIp.Value = ip;
                    //將SQL指令所需參數加入
                    comDataVisitor.ComCommand.Parameters.Add(pIp);

                    //建立參數並初始化 
                    pUniqueId = comDataVisitor.ComCommand.CreateParameter();
                    //參數pUniqueId註冊為指定登入者之UniqueId
                    pUniqueId.ParameterName = "@pUNIQUE_ID";
                    //資料庫存放時為字串型別
                    pUniqueId.DbType = DbType.String;
                    //放入欲查詢的指定登入者代號
                    pUniqueId.Value = uniqueId;
                    //將SQL指令所需參數加入
                    comDataVisitor.ComCommand.Parameters.Add(pUniqueId);

                    //開啟資料庫連線
                    comDataVisitor.OpenConnection();
                    //取得最後一次登入紀錄
                    retVal = comDataVisitor.GetDataTable(_cmdGetLastLoginRecord);
                } catch { }
                // The parameters remain in ComCommand.Parameters; clearing these locals only drops
                // these references.
                pIp = null;
                // Clears the second local in the same way as pIp.
                pUniqueId = null;
                //鍵接資料來源使用完畢後則關閉，並交給垃圾回收集中回收
                comDataVisitor.Dispose();
            }
            // Either the login record table or null.
            return retVal;
        }

        /// <summary>
        /// 取得警報總比數
        /// </summary>
        /// <returns>目的資料庫中指定的警報總比數</returns>
        public static int GetAlarmCount(Dictionary<String, Object> condition) {
            // Zero is also the failure value, so a query error looks the same as a real count of
            // zero.
            int retValue = 0;
            // The SQL text is built before the visitor exists and outside any try block. An
            // exception from CreateSqlForGetAlarmCount therefore reaches the caller instead of
            // producing 0.
            String sqlStatement = CreateSqlForGetAlarmCount(condition);
            //建立與連線指定的資料來源物件
            IComDataVisitor comDataVisitor = VisitorFactory.CreateComDataVisitor();
            // A null visitor skips everything and returns 0.
            if(comDataVisitor != null) {
                // One variable is reused for every parameter. Each CreateParameter call returns a
                // new object, so reassigning it does not disturb parameters already added.
                DbParameter parm = null;
                // Each recognised key in condition becomes one bound parameter whose name is the
                // key itself, and keys not tested below are not bound. Values pass through
                // unchanged, except that @LEVEL_ID is parsed and @CONTAINING is wrapped in %
                // wildcards, the LIKE pattern form; for example "door" becomes "%door%".
                try {
                    //載入相關必要相關類別
                    comDataVisitor.Initialize();
                    #region 將各個欄位條件對應組合

                    //有無設備類型條件本身
                    if(condition.ContainsKey("@TYPE_ID")) {
                        //建立並初始化 
                        parm = comDataVisitor.ComCommand.CreateParameter();
                        //參數註冊為警報類型條件
                        parm.ParameterName = "@TYPE_ID";
                        //資料庫存放時為16位元整數型別
                        parm.DbType = DbType.Int16;
                        //放入欲查詢的指定的警報類型條件
                        parm.Value = condition[parm.ParameterName];
                        //將SQL指令所需參數加入
                        comDataVisitor.ComCommand.Parameters.Add(parm);
                    }
                    //有無警報層級條件本身
                    if(condition.ContainsKey("@LEVEL_ID")) {
                        // The level condition may carry a prefix: an optional +, -, +# or -#
                        // followed by digits.
                        String strValue = condition["@LEVEL_ID"].ToString();
                        // Worked example: "+#3" matches with group 1 = "+#" and group 2 = "3";
                        // "12" matches with an empty group 1; "x2" and "3.5" do not match.
                        // IgnoreCase has no effect here because the pattern contains no letters.
                        Regex reg = new Regex(@"^(\+|-|\+#|-#)?(\d+)$", RegexOptions.IgnoreCase);
                        // When the text does not match, no @LEVEL_ID parameter is bound at all,
                        // even though the key is present in the dictionary.
                        if(reg.IsMatch(strValue)) {
                            // IsMatch and then Match run the same pattern twice on the same
                            // string; the second call supplies the groups.
                            Match match = reg.Match(strValue);
                            // Only the digits from group 2 are bound, as a string with DbType
                            // Int16; the prefix itself is never sent as a parameter.
                            parm = comDataVisitor.ComCommand.CreateParameter();
                            //參數註冊為警報層級條件
                            parm.ParameterName = "@LEVEL_ID";
                            //資料庫存放時為16位元整數型別
                            parm.DbType = DbType.Int16;
                            //警報層級值
                            parm.Value = match.Groups[2].Value;
                            //將SQL指令所需參數加入
                            comDataVisitor.ComCommand.Parameters.Add(parm);
                        }
                    }
                    //有無設備MAC條件本身
                    if(condition.ContainsKey("@DEVICE_MAC")) {
                        //建立並初始化 
                        parm = comDataVisitor.ComCommand.CreateParameter();
                        //參數註冊為設備MAC條件
                        parm.ParameterName = "@DEVICE_MAC";
                        //資料庫存放時為字串型別
                        parm.DbType = DbType.String;
                        //放入欲查詢的指定的設備MAC條件
                        parm.Value = condition[parm.ParameterName];
                        //將SQL指令所需參數加入
                        comDataVisitor.ComCommand.Parameters.Add(parm);
                    }
                    //有無攝影機條件本身
                    if(condition.ContainsKey("@CAMERA")) {
                        //建立並初始化 
                        parm = comDataVisitor.ComCommand.CreateParameter();
                        //參數註冊為攝影機條件
                        parm.ParameterName = "@CAMERA";
                        //資料庫存放時為16位元整數型別
                        parm.DbType = DbType.Int16;
                        //放入欲查詢的指定的攝影機條件
                        parm.Value = condition[parm.ParameterName];
                        //將SQL指令所需參數加入
                        comDataVisitor.ComCommand.Parameters.Add(parm);
                    }
                    //有無PID條件本身
                    if(condition.ContainsKey("@PID")) {
                        //建立並初始化 
                        parm = comDataVisitor.ComCommand.CreateParameter();
                        //參數註冊為PID條件
                        parm.ParameterName = "@PID";
                        //資料庫存放時為字串型別
                        parm.DbType = DbType.String;
                        //放入欲查詢的指定的PID條件
                        parm.Value = condition[parm.ParameterName];
                        //將SQL指令所需參數加入
                        comDataVisitor.ComCommand.Parameters.Add(parm);
                    }
                    //有無使用者條件本身
                    if(condition.ContainsKey("@USER")) {
                        // The user condition is bound as a string, with the dictionary value
                        // passed through unchanged.
                        parm = comDataVisitor.ComCommand.CreateParameter();
                        //參數註冊為使用者條件
                        parm.ParameterName = "@USER";
                        //資料庫存放時為字串型別
                        parm.DbType = DbType.String;
                        //放入欲查詢的指定的使用者條件
                        parm.Value = condition[parm.ParameterName];
                        //將SQL指令所需參數加入
                        comDataVisitor.ComCommand.Parameters.Add(parm);
                    }
                    //有無包含文字條件本身
                    if(condition.ContainsKey("@CONTAINING")) {
                        //建立並初始化 
                        parm = comDataVisitor.ComCommand.CreateParameter();
                        //參數註冊為包含文字條件
                        parm.ParameterName = "@CONTAINING";
                        //資料庫存放時為字串型別
                        parm.DbType = DbType.String;
                        //放入欲查詢的指定的包含文字條件
                        parm.Value = String.Format("%{0}%", condition[parm.ParameterName]);
                        //將SQL指令所需參數加入
                        comDataVisitor.ComCommand.Parameters.Add(parm);
                    }

                    //有無時間區間條件(時間起始)本身
                    if(condition.ContainsKey("@TIME_ST")) {
                        // Each side of the time range is optional, so a condition may carry only a
                        // start, only an end, both or neither.
                        parm = comDataVisitor.ComCommand.CreateParameter();
                        //參數註冊為系統時間全部條件之開始時間。
                        parm.ParameterName = "@TIME_ST";
                        //資料庫存放時為DateTime(datetime)型別
                        parm.DbType = DbType.DateTime;
                        //放入欲查詢的指定的警報時間區間(時間起始)條件
                        parm.Value = condition[parm.ParameterName];
                        //將SQL指令所需參數加入
                        comDataVisitor.ComCommand.Parameters.Add(parm);
                    }
                    //有無時間區間條件(時間結束)本身
                    if(condition.ContainsKey("@TIME_ED")) {
                        // The end bound is bound as DateTime, independently of whether a start
                        // bound was given.
                        parm = comDataVisitor.ComCommand.CreateParameter();
                        //參數註冊為系統時間全部條件之結束時間
                        parm.ParameterName = "@TIME_ED";
                        //資料庫存放時為DateTime(datetime)型別
                        parm.DbType = DbType.DateTime;
                        //放入欲查詢的指定的警報時間區間(時間結束)條件
                        parm.Value = condition[parm.ParameterName];
                        //將SQL指令所需參數加入
                        comDataVisitor.ComCommand.Parameters.Add(parm);
                    }
                    #endregion
                    //開啟資料庫連線
                    comDataVisitor.OpenConnection();
                    // The scalar goes through ToString and then int.Parse, so any numeric type
                    // whose value fits in Int32 is accepted. A null result or non-integer text
                    // throws, and the method returns 0. Example: a scalar of 1250 becomes "1250"
                    // and then 1250.
                    retValue = int.Parse(comDataVisitor.GetFirstValue(sqlStatement).ToString());
                } catch(Exception) { }
                // The parameter stays attached to the command; only the local reference is
                // cleared.
                parm = null;
                //鍵接資料來源使用完畢後則關閉，並交給垃圾回收集中回收
                comDataVisitor.Dispose();
            }
            // The parsed count, or 0 when the visitor was missing or any step failed.
            return retValue;
        }

        /// <summary>
        /// 取得各警報層級的警報總比數
        /// </summary>
        /// <returns>目的資料庫中各警報層級的警報總比數</returns>
        public static Dictionary<short, int> GetAlarmCountEx() {
            // Starts empty, so any failure returns an empty dictionary rather than null.
            Dictionary<short, int> retValue = new Dictionary<short, int>();
            // Fixed SQL with no parameters: it sums AlarmCount for each AlarmLevel across the
            // devicealarm table, giving one row per distinct level.
            string sqlStatement = "SELECT AlarmLevel,sum(AlarmCount) as AlarmCount FROM `garlebexamdb`.`devicealarm` group by AlarmLevel";
            // There is no null check on the visitor here. A null from the factory makes Initialize
            // throw, and the catch below returns the empty dictionary.
            try {
                // The using block disposes the visitor even when reading throws. The reader's
                // using declaration ends inside this block, so the reader is disposed before the
                // visitor.
                using(IComDataVisitor comDataVisitor = VisitorFactory.CreateComDataVisitor()) {
                    comDataVisitor.Initialize();
                    // The connection must be open before GetDataReader is called; the reader is
                    // consumed fully before the explicit close below.
                    comDataVisitor.OpenConnection();
                    using DbDataReader r= comDataVisitor.GetDataReader(sqlStatement);
                    // Each row adds one entry. Example: rows (1, 4) and (3, 9) give {1: 4, 3: 9}.
                    // A level with no rows is absent from the dictionary rather than present with
                    // 0.
                    while (r.Read()) {
                        // The inner cast unboxes to int, so AlarmLevel must arrive boxed as
                        // exactly Int32. Any other type throws InvalidCastException, and the catch
                        // returns the entries added so far. In an unchecked context, values
                        // outside the short range wrap without error.
                        short key = (short)(int)r["AlarmLevel"];
                        // Convert.ToInt32 accepts the sum even when it arrives as a wider numeric
                        // type. A sum above Int32.MaxValue throws OverflowException, and a DBNull
                        // sum throws InvalidCastException; either one ends the loop through the
                        // catch.
                        int val = Convert.ToInt32(r["AlarmCount"]);
                        // Indexer assignment would overwrite a repeated level, although GROUP BY
                        // yields each level only once.
                        retValue[key] = val;
                    }
                    // Closed explicitly inside the using block; disposal of the visitor follows
                    // when the block ends.
                    comDataVisitor.CloseConnection();
                }
            } catch (Exception ex){
                // Only the exception message is written, and only to Debug listeners; the partial
                // or empty dictionary is still returned.
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            // Level-to-count map, possibly partial when a row failed to convert.
            return retValue;
        }

        /// <summary>
        /// 取得設備群警報總比數
        /// </summary>
        /// <returns>目的資料庫中指定的設備群警報總比數1,0,levelID</returns>
        public static DataTable GetAlarmCountEx(Dictionary<String, Object> condition) {
            // Binds parameters the same way as GetAlarmCount, but returns the whole table from the
            // statement built by CreateSqlForGetAlarmCountEx. Returns null on failure.
            DataTable retValue = null;
            // Built outside the try, so exceptions from the SQL builder reach the caller.
            String sqlStatement = CreateSqlForGetAlarmCountEx(condition);
            //建立與連線指定的資料來源物件
            IComDataVisitor comDataVisitor = VisitorFactory.CreateComDataVisitor();
            // A null visitor returns null without querying.
            if(comDataVisitor != null) {
                // Reused for each parameter; every CreateParameter call yields a fresh object.
                DbParameter parm = null;
                // This differs from GetAlarmCount in two ways: @LEVEL_ID is bound from the raw
                // dictionary value without prefix parsing, so a value like "+#3" is sent as it is,
                // and @PID is never bound here.
                try {
                    //載入相關必要相關類別
                    comDataVisitor.Initialize();
                    #region 將各個欄位條件對應組合

                    //有無設備類型條件本身
                    if(condition.ContainsKey("@TYPE_ID")) {
                        //建立並初始化 
                        parm = comDataVisitor.ComCommand.CreateParameter();
                        //參數註冊為警報類型條件
                        parm.ParameterName = "@TYPE_ID";
                        //資料庫存放時為16位元整數型別
                        parm.DbType = DbType.Int16;
                        //放入欲查詢的指定的警報類型條件
                        parm.Value = condition[parm.ParameterName];
                        //將SQL指令所需參數加入
                        comDataVisitor.ComCommand.Parameters.Add(parm);
                    }
                    //有無警報層級條件本身
                    if(condition.ContainsKey("@LEVEL_ID")) {
                        //建立並初始化 
                        parm = comDataVisitor.ComCommand.CreateParameter();
                        //參數註冊為警報層級條件
                        parm.ParameterName = "@LEVEL_ID";
                        //資料庫存放時為16位元整數型別
                        parm.DbType = DbType.Int16;
                        //警報層級值
                        parm.Value = condition[parm.ParameterName];
                        //將SQL指令所需參數加入
                        comDataVisitor.ComCommand.Parameters.Add(parm);
                    }
                    //有無設備MAC條件本身
                    if(condition.ContainsKey("@DEVICE_MAC")) {
                        //建立並初始化 
                        parm = comDataVisitor.ComCommand.CreateParameter();
                        //參數註冊為設備MAC條件
                        parm.ParameterName = "@DEVICE_MAC";
                        //資料庫存放時為字串型別
                        parm.DbType = DbType.String;
                        //放入欲查詢的指定的設備MAC條件
                        parm.Value = condition[parm.ParameterName];
                        //將SQL指令所需參數加入
                        comDataVisitor.ComCommand.Parameters.Add(parm);
                    }
                    //有無攝影機條件本身
                    if(condition.ContainsKey("@CAMERA")) {
                        //建立並初始化 
                        parm = comDataVisitor.ComCommand.CreateParameter();
                        //參數註冊為攝影機條件
                        parm.ParameterName = "@CAMERA";
                        //資料庫存放時為16位元整數型別
                        parm.DbType = DbType.Int16;
                        //放入欲查詢的指定的攝影機條件
                        parm.Value = condition[parm.ParameterName];
                        //將SQL指令所需參數加入
                        comDataVisitor.ComCommand.Parameters.Add(parm);
                    }
                    //有無使用者條件本身
                    if (condition.ContainsKey("@USER")) {
                        // The user condition is passed through unchanged as a string parameter.
                        parm = comDataVisitor.ComCommand.CreateParameter();
                        //參數註冊為使用者條件
                        parm.ParameterName = "@USER";
                        //資料庫存放時為字串型別
                        parm.DbType = DbType.String;
                        //放入欲查詢的指定的使用者條件
                        parm.Value = condition[parm.ParameterName];
                        //將SQL指令所需參數加入
                        comDataVisitor.ComCommand.Parameters.Add(parm);
                    }
                    //有無包含文字條件本身
                    if(condition.ContainsKey("@CONTAINING")) {
                        //建立並初始化 
                        parm = comDataVisitor.ComCommand.CreateParameter();
                        //參數註冊為包含文字條件
                        parm.ParameterName = "@CONTAINING";
                        //資料庫存放時為字串型別
                        parm.DbType = DbType.String;
                        //放入欲查詢的指定的包含文字條件
                        parm.Value = String.Format("%{0}%", condition[parm.ParameterName]);
                        //將SQL指令所需參數加入
                        comDataVisitor.ComCommand.Parameters.Add(parm);
                    }

                    //有無時間區間條件(時間起始)本身
                    if(condition.ContainsKey("@TIME_ST")) {
                        // The start bound is optional and independent of the end bound.
                        parm = comDataVisitor.ComCommand.CreateParameter();
                        //參數註冊為系統時間全部條件之開始時間。
                        parm.ParameterName = "@TIME_ST";
                        //資料庫存放時為DateTime(datetime)型別
                        parm.DbType = DbType.DateTime;
                        //放入欲查詢的指定的警報時間區間(時間起始)條件
                        parm.Value = condition[parm.ParameterName];
                        //將SQL指令所需參數加入
                        comDataVisitor.ComCommand.Parameters.Add(parm);
                    }
                    //有無時間區間條件(時間結束)本身
                    if(condition.ContainsKey("@TIME_ED")) {
                        // The end bound is optional and independent of the start bound.
                        parm = comDataVisitor.ComCommand.CreateParameter();
                        //參數註冊為系統時間全部條件之結束時間
                        parm.ParameterName = "@TIME_ED";
                        //資料庫存放時為DateTime(datetime)型別
                        parm.DbType = DbType.DateTime;
                        //放入欲查詢的指定的警報時間區間(時間結束)條件
                        parm.Value = condition[parm.ParameterName];
                        //將SQL指令所需參數加入
                        comDataVisitor.ComCommand.Parameters.Add(parm);
                    }
                    #endregion
                    //開啟資料庫連線
                    comDataVisitor.OpenConnection();
                    // The table comes from the generated statement. Any exception leaves retValue
                    // null through the empty catch.
                    retValue = comDataVisitor.GetDataTable(sqlStatement);
                } catch { }
                // Only the local reference is cleared; the command still holds its parameters.
                parm = null;
                //鍵接資料來源使用完畢後則關閉，並交給垃圾回收集中回收
                comDataVisitor.Dispose();
            }
            // Grouped count table, or null.
            return retValue;
        }
        
        /// <summary>
        /// 依指定的條件取得符合條件的警報資料
        /// </summary>
        /// <param name="condition">條件</param>
        /// <param name="offset">起始資料列號</param>
        /// <param name="count">要讀取的資料列數</param>
        /// <returns>符合條件的警報資料</returns>
        public static DataTable GetAlarms(Dictionary<String, Object> condition, int? offset, int? count) {
            // Null is returned when the visitor is missing or the query throws.
            DataTable retValue = null;
            // offset and count go only into the SQL text builder; neither is bound as a parameter,
            // and either may be null. Building happens outside the try, so builder exceptions
            // propagate to the caller.
            string sqlStatement = CreateSqlForGetAlarms(condition, offset, count);
            //建立與連線指定的資料來源物件
            IComDataVisitor comDataVisitor = VisitorFactory.CreateComDataVisitor();
            // A null visitor returns null without querying.
            if(comDataVisitor != null) {
                // Reused for each condition parameter; each CreateParameter call returns a new
                // object.
                DbParameter parm = null;
                // Binds the same keys, in the same way, as GetAlarmCount, including @PID and the
                // prefix parsing of @LEVEL_ID.
                try {
                    //載入相關必要相關類別
                    comDataVisitor.Initialize();
                    #region 將各個欄位條件對應組合

                    //有無設備類型條件本身
                    if(condition.ContainsKey("@TYPE_ID")) {
                        //建立並初始化 
                        parm = comDataVisitor.ComCommand.CreateParameter();
                        //參數註冊為警報類型條件
                        parm.ParameterName = "@TYPE_ID";
                        //資料庫存放時為16位元整數型別
                        parm.DbType = DbType.Int16;
                        //放入欲查詢的指定的警報類型條件
                        parm.Value = condition[parm.ParameterName];
                        //將SQL指令所需參數加入
                        comDataVisitor.ComCommand.Parameters.Add(parm);
                    }
                    //有無警報層級條件本身
                    if(condition.ContainsKey("@LEVEL_ID")) {
                        // ToString on the condition value means a numeric level such as 3 becomes
                        // "3" and matches the pattern below.
                        String strValue = condition["@LEVEL_ID"].ToString();
                        // Same pattern as in GetAlarmCount: an optional +, -, +# or -# prefix
                        // followed by digits. Example: "-2" binds "2".
                        Regex reg = new Regex(@"^(\+|-|\+#|-#)?(\d+)$", RegexOptions.IgnoreCase);
                        // A non-matching level leaves @LEVEL_ID unbound.
                        if(reg.IsMatch(strValue)) {
                            // The second pass over the string supplies the capture groups used
                            // below.
                            Match match = reg.Match(strValue);
                            // Only group 2, the digits, becomes the Int16 parameter value.
                            parm = comDataVisitor.ComCommand.CreateParameter();
                            //參數註冊為警報層級條件
                            parm.ParameterName = "@LEVEL_ID";
                            //資料庫存放時為16位元整數型別
                            parm.DbType = DbType.Int16;
                            //警報層級值
                            parm.Value = match.Groups[2].Value;
                            //將SQL指令所需參數加入
                            comDataVisitor.ComCommand.Parameters.Add(parm);
                        }
                    }
                    //有無設備MAC條件本身
                    if(condition.ContainsKey("@DEVICE_MAC")) {
                        //建立並初始化 
                        parm = comDataVisitor.ComCommand.CreateParameter();
                        //參數註冊為設備MAC條件
                        parm.ParameterName = "@DEVICE_MAC";
                        //資料庫存放時為字串型別
                        parm.DbType = DbType.String;
                        //放入欲查詢的指定的設備MAC條件
                        parm.Value = condition[parm.ParameterName];
                        //將SQL指令所需參數加入
                        comDataVisitor.ComCommand.Parameters.Add(parm);
                    }
                    //有無攝影機條件本身
                    if(condition.ContainsKey("@CAMERA")) {
                        //建立並初始化 
                        parm = comDataVisitor.ComCommand.CreateParameter();
                        //參數註冊為攝影機條件
                        parm.ParameterName = "@CAMERA";
                        //資料庫存放時為16位元整數型別
                        parm.DbType = DbType.Int16;
                        //放入欲查詢的指定的攝影機條件
                        parm.Value = condition[parm.ParameterName];
                        //將SQL指令所需參數加入
                        comDataVisitor.ComCommand.Parameters.Add(parm);
                    }
                    //有無PID條件本身
                    if(condition.ContainsKey("@PID")) {
                        //建立並初始化 
                        parm = comDataVisitor.ComCommand.CreateParameter();
                        //參數註冊為PID條件
                        parm.ParameterName = "@PID";
                        //資料庫存放時為字串型別
                        parm.DbType = DbType.String;
                        //放入欲查詢的指定的PID條件
                        parm.Value = condition[parm.ParameterName];
                        //將SQL指令所需參數加入
                        comDataVisitor.ComCommand.Parameters.Add(parm);
                    }
                    //有無使用者條件本身
                    if(condition.ContainsKey("@USER")) {
                        // The user condition is bound unchanged as a string.
                        parm = comDataVisitor.ComCommand.CreateParameter();
                        //參數註冊為使用者條件
                        parm.ParameterName = "@USER";
                        //資料庫存放時為字串型別
                        parm.DbType = DbType.String;
                        //放入欲查詢的指定的使用者條件
                        parm.Value = condition[parm.ParameterName];
                        //將SQL指令所需參數加入
                        comDataVisitor.ComCommand.Parameters.Add(parm);
                    }
                    //有無包含文字條件本身
                    if(condition.ContainsKey("@CONTAINING")) {
                        //建立並初始化 
                        parm = comDataVisitor.ComCommand.CreateParameter();
                        //參數註冊為包含文字條件
                        parm.ParameterName = "@CONTAINING";
                        //資料庫存放時為字串型別
                        parm.DbType = DbType.String;
                        //放入欲查詢的指定的包含文字條件
                        parm.Value = String.Format("%{0}%", condition[parm.ParameterName]);
                        //將SQL指令所需參數加入
                        comDataVisitor.ComCommand.Parameters.Add(parm);
                    }

                    //有無時間區間條件(時間起始)本身
                    if(condition.ContainsKey("@TIME_ST")) {
                        // The start bound is bound as DateTime only when present.
                        parm = comDataVisitor.ComCommand.CreateParameter();
                        //參數註冊為系統時間全部條件之開始時間。
                        parm.ParameterName = "@TIME_ST";
                        //資料庫存放時為DateTime(datetime)型別
                        parm.DbType = DbType.DateTime;
                        //放入欲查詢的指定的警報時間區間(時間起始)條件
                        parm.Value = condition[parm.ParameterName];
                        //將SQL指令所需參數加入
                        comDataVisitor.ComCommand.Parameters.Add(parm);
                    }
                    //有無時間區間條件(時間結束)本身
                    if(condition.ContainsKey("@TIME_ED")) {
                        // The end bound is bound as DateTime only when present.
                        parm = comDataVisitor.ComCommand.CreateParameter();
                        //參數註冊為系統時間全部條件之結束時間
                        parm.ParameterName = "@TIME_ED";
                        //資料庫存放時為DateTime(datetime)型別
                        parm.DbType = DbType.DateTime;
                        //放入欲查詢的指定的警報時間區間(時間結束)條件
                        parm.Value = condition[parm.ParameterName];
                        //將SQL指令所需參數加入
                        comDataVisitor.ComCommand.Parameters.Add(parm);
                    }
                    #endregion
                    //開啟資料庫連線
                    comDataVisitor.OpenConnection();
                    // The connection is already open, and all parameters were added before this
                    // single execution.
                    retValue = comDataVisitor.GetDataTable(sqlStatement);
                } catch {
                    // On failure the generated SQL text, not the exception, is written to Trace
                    // listeners, and retValue stays null.
                    Trace.WriteLine(String.Format("AlarmInfoManager::GetAlarms() : Exception {0}", sqlStatement));
                }
                // Only the local is cleared; the parameters remain on the command.
                parm = null;
                //鍵接資料來源使用完畢後則關閉，並交給垃圾回收集中回收
                comDataVisitor.Dispose();
            }
            // Matching alarm rows, or null.
            return retValue;
        }

        /// <summary>
        /// 取得警報總比數
        /// </summary>
        /// <returns>目的資料庫中指定的警報總比數</returns>
        public static int GetAlarmCountForMultipleCondition(Dictionary<String, Object> condition) {
            // Counts alarms with the same SQL builder as GetAlarmCount, but each condition value
            // first passes through GetConditionValue. The level condition is read only when it is
            // itself a nested dictionary. Zero again also stands for failure.
            int retValue = 0;
            // Built outside the try, so builder exceptions reach the caller rather than producing
            // 0.
            String sqlStatement = CreateSqlForGetAlarmCount(condition);
            //建立與連線指定的資料來源物件
            IComDataVisitor comDataVisitor = VisitorFactory.CreateComDataVisitor();
            // A null visitor returns 0 without querying.
            if(comDataVisitor != null) {
                // Reused for each parameter; each CreateParameter call yields a new object.
                DbParameter parm = null;
                // Every bound value here comes from GetConditionValue rather than straight from
                // the dictionary. @CONTAINING wraps that result in % wildcards.
                try {
                    //載入相關必要相關類別
                    comDataVisitor.Initialize();
                    #region 將各個欄位條件對應組合

                    //有無設備類型條件本身
                    if(condition.ContainsKey("@TYPE_ID")) {
                        //建立並初始化 
                        parm = comDataVisitor.ComCommand.CreateParameter();
                        //參數註冊為警報類型條件
                        parm.ParameterName = "@TYPE_ID";
                        //資料庫存放時為16位元整數型別
                        parm.DbType = DbType.Int16;
                        //放入欲查詢的指定的警報類型條件
                        parm.Value = GetConditionValue(condition[parm.ParameterName]);
                        //將SQL指令所需參數加入
                        comDataVisitor.ComCommand.Parameters.Add(parm);
                    }
                    //有無警報層級條件本身
                    if (condition.ContainsKey("@LEVEL_ID") && condition["@LEVEL_ID"] is Dictionary<String, Object>) {
                        // The nested level dictionary is reduced to one string by
                        // DirectoryInfoExtensions.ToString. That string must fit the pattern below
                        // for a parameter to be bound.
                        String strValue = DirectoryInfoExtensions.ToString<String, Object>((Dictionary<String, Object>)condition["@LEVEL_ID"]);
                        // This pattern also accepts a leading "=": "=4" gives group 2 = "4". A
                        // @LEVEL_ID value that is not a Dictionary<String, Object> skips this
                        // block entirely, so no level parameter is bound.
                        Regex reg = new Regex(@"^(\+|-|\+#|-#|=)?(\d+)$", RegexOptions.IgnoreCase);
                        // When the reduced string does not match, for example "3,4" or "=x",
                        // @LEVEL_ID is left unbound.
                        if(reg.IsMatch(strValue)) {
                            // The second pass over the string supplies the groups used for the
                            // value.
                            Match match = reg.Match(strValue);
                            // Only the digits from group 2 are bound as the Int16 level; the
                            // prefix, including "=", is not sent.
                            parm = comDataVisitor.ComCommand.CreateParameter();
                            //參數註冊為警報層級條件
                            parm.ParameterName = "@LEVEL_ID";
                            //資料庫存放時為16位元整數型別
                            parm.DbType = DbType.Int16;
                            //警報層級值
                            parm.Value = match.Groups[2].Value;
                            //將SQL指令所需參數加入
                            comDataVisitor.ComCommand.Parameters.Add(parm);
                        }
                    }
                    //有無設備MAC條件本身
                    if(condition.ContainsKey("@DEVICE_MAC")) {
                        //建立並初始化 
                        parm = comDataVisitor.ComCommand.CreateParameter();
                        //參數註冊為設備MAC條件
                        parm.ParameterName = "@DEVICE_MAC";
                        //資料庫存放時為字串型別
                        parm.DbType = DbType.String;
                        //放入欲查詢的指定的設備MAC條件
                        parm.Value = GetConditionValue(condition[parm.ParameterName]);
                        //將SQL指令所需參數加入
                        comDataVisitor.ComCommand.Parameters.Add(parm);
                    }
                    //有無攝影機條件本身
                    if(condition.ContainsKey("@CAMERA")) {
                        //建立並初始化 
                        parm = comDataVisitor.ComCommand.CreateParameter();
                        //參數註冊為攝影機條件
                        parm.ParameterName = "@CAMERA";
                        //資料庫存放時為16位元整數型別
                        parm.DbType = DbType.Int16;
                        //放入欲查詢的指定的攝影機條件
                        parm.Value = GetConditionValue(condition[parm.ParameterName]);
                        //將SQL指令所需參數加入
                        comDataVisitor.ComCommand.Parameters.Add(parm);
                    }
                    //有無PID條件本身
                    if(condition.ContainsKey("@PID")) {
                        //建立並初始化 
                        parm = comDataVisitor.ComCommand.CreateParameter();
                        //參數註冊為PID條件
                        parm.ParameterName = "@PID";
                        //資料庫存放時為字串型別
                        parm.DbType = DbType.String;
                        //放入欲查詢的指定的PID條件
                        parm.Value = GetConditionValue(condition[parm.ParameterName]);
                        //將SQL指令所需參數加入
                        comDataVisitor.ComCommand.Parameters.Add(parm);
                    }
                    //有無使用者條件本身
                    if(condition.ContainsKey("@USER")) {
                        // The user value passes through GetConditionValue before being bound as a
                        // string.
                        parm = comDataVisitor.ComCommand.CreateParameter();
                        //參數註冊為使用者條件
                        parm.ParameterName = "@USER";
                        //資料庫存放時為字串型別
                        parm.DbType = DbType.String;
                        //放入欲查詢的指定的使用者條件
                        parm.Value = GetConditionValue(condition[parm.ParameterName]);
                        //將SQL指令所需參數加入
                        comDataVisitor.ComCommand.Parameters.Add(parm);
                    }
                    //有無包含文字條件本身
                    if(condition.ContainsKey("@CONTAINING")) {
                        //建立並初始化 
                        parm = comDataVisitor.ComCommand.CreateParameter();
                        //參數註冊為包含文字條件
                        parm.ParameterName = "@CONTAINING";
                        //資料庫存放時為字串型別
                        parm.DbType = DbType.String;
                        //放入欲查詢的指定的包含文字條件
                        parm.Value = String.Format("%{0}%", GetConditionValue(condition[parm.ParameterName]));
                        //將SQL指令所需參數加入
                        comDataVisitor.ComCommand.Parameters.Add(parm);
                    }

                    //有無時間區間條件(時間起始)本身
                    if(condition.ContainsKey("@TIME_ST")) {
                        // The start bound passes through GetConditionValue and is bound as
                        // DateTime.
                        parm = comDataVisitor.ComCommand.CreateParameter();
                        //參數註冊為系統時間全部條件之開始時間。
                        parm.ParameterName = "@TIME_ST";
                        //資料庫存放時為DateTime(datetime)型別
                        parm.DbType = DbType.DateTime;
                        //放入欲查詢的指定的警報時間區間(時間起始)條件
                        parm.Value = GetConditionValue(condition[parm.ParameterName]);
                        //將SQL指令所需參數加入
                        comDataVisitor.ComCommand.Parameters.Add(parm);
                    }
                    //有無時間區間條件(時間結束)本身
                    if(condition.ContainsKey("@TIME_ED")) {
                        // The end bound passes through GetConditionValue and is bound as DateTime.
                        parm = comDataVisitor.ComCommand.CreateParameter();
                        //參數註冊為系統時間全部條件之結束時間
                        parm.ParameterName = "@TIME_ED";
                        //資料庫存放時為DateTime(datetime)型別
                        parm.DbType = DbType.DateTime;
                        //放入欲查詢的指定的警報時間區間(時間結束)條件
                        parm.Value = GetConditionValue(condition[parm.ParameterName]);
                        //將SQL指令所需參數加入
                        comDataVisitor.ComCommand.Parameters.Add(parm);
                    }
                    #endregion
                    //開啟資料庫連線
                    comDataVisitor.OpenConnection();
                    // Same conversion as GetAlarmCount: ToString then int.Parse. A null or
                    // non-integer scalar throws, and the result stays 0.
                    retValue = int.Parse(comDataVisitor.GetFirstValue(sqlStatement).ToString());
                } catch(Exception) { }
                // Only the local reference is cleared.
                parm = null;
                //鍵接資料來源使用完畢後則關閉，並交給垃圾回收集中回收
                comDataVisitor.Dispose();
            }
            // The parsed count, or 0 on failure or when the visitor is missing.
            return retValue;
        }
    }
}
