/*
 * Checks the configuration tables that AlarmInfoManager writes from DataTables: alarm levels and
 * types, device types, devices and their extra details, locations, contacts, phone carriers and
 * operating procedures. Input tables use @p-prefixed column names and are built by the Table
 * helper. Most writes replace the row when the key, such as IDX, MAC or an id, already exists.
 * Some calls write results back, either as @pISNEW flags in the given table or as new ids through
 * a return value or ref parameter.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Garlebex.AMData.Tests
{
    public class ConfigurationTests : DatabaseTest
    {
        /// <summary>
        /// The column names of a full device row, in the order that Devices fills them.
        /// </summary>
        private static readonly string[] DeviceColumns = { "@pMAC", "@pHOST", "@pPORT", "@pNAME", "@pTYPE", "@pUSER_IDX", "@pSTREAM_TYPE", "@pMAX_FSIZE", "@pPING_INTERVAL", "@pINCLUDE_IN_DEVICE", "@pLOCKED", "@pLOCK_TICK", "@pISNEW" };

        private static DataTable Devices(params string[] macs)
        {
            // Each device gets the same fixed settings, with @pISNEW left null for UpdateDevice to
            // fill; MAX_FSIZE 1024 is checked later to survive UpdateDeviceAuto.
            return Table(DeviceColumns, macs.Select(mac => new object[] { mac, "10.1.0.1", 8080, "camera " + mac, 2, "1", 1, 1024, 30, true, false, 0, null }).ToArray());
        }

        [Fact]
        public void AlarmLevels_AreWrittenReadAndDeleted()
        {
            string[] columns = { "@pIDX", "@pDESCRIPTION", "@pSYMBOL", "@pINCLUDE_IN_STATUS", "@pCOLOR_ON_STATUS", "@pCOLOR_ON_ALARMS", "@pFONT_COLOR", "@pAUDIO_NAME", "@pAUDIO_DATA" };
            // Two rows are written at once; the second call, keyed by IDX 2, replaces the high
            // level instead of adding a row.
            Assert.True(AlarmInfoManager.UpdateAlarmLevel(Table(columns,
                new object[] { (short)1, "low", new byte[] { 1 }, true, "green", "white", "black", "beep.wav", new byte[] { 7, 7 } },
                new object[] { (short)2, "high", null, false, "red", "red", "white", null, null })));
            Assert.True(AlarmInfoManager.UpdateAlarmLevel(Table(columns, new object[] { (short)2, "critical", null, true, "red", "red", "yellow", null, null })));

            Assert.Equal(new[] { "low", "critical" }, Column(AlarmInfoManager.GetAlarmLevels(), "DESCRIPTION"));
            // GetLevelByIdx returns the full row, audio bytes included.
            DataRow low = AlarmInfoManager.GetLevelByIdx(1).Rows[0];
            Assert.Equal(new byte[] { 7, 7 }, (byte[])low["AUDIO_DATA"]);
            Assert.Equal("white", low["COLOR_ON_ALARMS"]);

            Assert.True(AlarmInfoManager.DeleteAlarmLevel(new short[] { 1 }));
            Assert.Equal(new[] { "2" }, Column(AlarmInfoManager.GetAlarmLevels(), "IDX"));
        }

        [Fact]
        public void AlarmTypes_AreWrittenReadAndDeleted()
        {
            string[] columns = { "@pIDX", "@pDESCRIPTION" };
            Assert.True(AlarmInfoManager.UpdateAlarmType(Table(columns, new object[] { (short)1, "door" }, new object[] { (short)2, "motion" })));
            // Id 1 is renamed, while type 2 stays as first written.
            Assert.True(AlarmInfoManager.UpdateAlarmType(Table(columns, new object[] { (short)1, "door forced" })));
            Assert.Equal(new[] { "door forced", "motion" }, Column(AlarmInfoManager.GetAlarmTypes(), "DESCRIPTION"));

            Assert.True(AlarmInfoManager.DeleteAlarmType(new short[] { 1, 2 }));
            Assert.Empty(AlarmInfoManager.GetAlarmTypes().Rows);
        }

        [Fact]
        public void DeviceTypes_AreWrittenReadDeletedAndLogged()
        {
            string[] columns = { "@pIDX", "@pDESCRIPTION", "@pSYMBOL" };
            Assert.True(AlarmInfoManager.UpdateDeviceType(Table(columns, new object[] { (short)1, "camera", new byte[] { 1 } }, new object[] { (short)2, "sensor", null })));
            // Back-dating every type's UPDATED_AT lets the check below show that the second update
            // set a fresh change time.
            Execute("UPDATE device_type SET UPDATED_AT = @p0", new DateTime(2020, 1, 1));
            Assert.True(AlarmInfoManager.UpdateDeviceType(Table(columns, new object[] { (short)2, "door sensor", new byte[] { 2 } })));

            Assert.Equal(new[] { "camera", "door sensor" }, Column(AlarmInfoManager.GetAllDeviceTypes(), "DESCRIPTION"));
            Assert.Equal(new byte[] { 2 }, (byte[])AlarmInfoManager.GetSpecifiedDeviceType(2).Rows[0]["SYMBOL"]);
            DateTime lastChange = (DateTime)AlarmInfoManager.GetDeviceTypeLastLog().Rows[0][0];
            Assert.True(Math.Abs((AlarmInfoManager.GetDatabaseTime() - lastChange).TotalMinutes) < 1);

            Assert.True(AlarmInfoManager.DeleteDeviceType(new short[] { 1 }));
            Assert.Empty(AlarmInfoManager.GetSpecifiedDeviceType(1).Rows);
        }

        [Fact]
        public void Devices_AreWrittenReadLockedAndDeleted()
        {
            Assert.True(AlarmInfoManager.UpdateDevice(Devices("mac-a", "mac-b")));
            // UpdateDeviceAuto takes only address, name and type columns; MAX_FSIZE keeps the
            // value UpdateDevice wrote.
            DataTable auto = Table(new[] { "@pMAC", "@pHOST", "@pPORT", "@pNAME", "@pTYPE", "@pISNEW" }, new object[] { "mac-a", "10.1.0.9", 9090, "renamed", 3, null });
            Assert.True(AlarmInfoManager.UpdateDeviceAuto(auto));

            Assert.Equal(new[] { "mac-a", "mac-b" }, Column(AlarmInfoManager.GetAllDevices(), "MAC"));
            DataRow a = AlarmInfoManager.GetDeviceByMac("mac-a").Rows[0];
            Assert.Equal(("10.1.0.9", 9090, "renamed", 3, 1024), ((string)a["HOST"], Convert.ToInt32(a["PORT"]), (string)a["NAME"], Convert.ToInt32(a["TYPE"]), Convert.ToInt32(a["MAX_FSIZE"])));
            DateTime lastChange = (DateTime)AlarmInfoManager.GetDeviceLastLog().Rows[0][0];
            Assert.True(Math.Abs((AlarmInfoManager.GetDatabaseTime() - lastChange).TotalMinutes) < 1);

            DataTable locked = Devices("mac-b");
            // Only mac-b is locked, so RefreshLockTick sets only its LOCK_TICK, to about the
            // current Unix time in seconds, and mac-a stays 0.
            locked.Rows[0]["@pLOCKED"] = true;
            Assert.True(AlarmInfoManager.UpdateDevice(locked));
            AlarmInfoManager.RefreshLockTick();
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            Assert.InRange(Convert.ToInt64(AlarmInfoManager.GetDeviceByMac("mac-b").Rows[0]["LOCK_TICK"]), now - 60, now + 60);
            Assert.Equal(0, Convert.ToInt32(AlarmInfoManager.GetDeviceByMac("mac-a").Rows[0]["LOCK_TICK"]));

            Assert.True(AlarmInfoManager.DeleteDevice(new[] { "mac-a" }));
            Assert.Equal(new[] { "mac-b" }, Column(AlarmInfoManager.GetAllDevices(), "MAC"));
        }

        [Fact]
        public void UpdateDevice_WritesBackWhetherEachDeviceWasNew()
        {
            Assert.True(AlarmInfoManager.UpdateDevice(Devices("mac-a")));
            DataTable devices = Devices("mac-a", "mac-b");

            // @pISNEW is written back as false for mac-a, already stored, and true for mac-b,
            // added now.
            Assert.True(AlarmInfoManager.UpdateDevice(devices));
            Assert.Equal(new object[] { false, true }, devices.Rows.Cast<DataRow>().Select(row => row["@pISNEW"]).ToArray());

            DataTable auto = Table(new[] { "@pMAC", "@pHOST", "@pPORT", "@pNAME", "@pTYPE", "@pISNEW" },
                new object[] { "mac-b", "h", 1, "n", 1, null }, new object[] { "mac-c", "h", 1, "n", 1, null });
            // UpdateDeviceAuto writes back the same flags: mac-b exists from the earlier call and
            // mac-c is new.
            Assert.True(AlarmInfoManager.UpdateDeviceAuto(auto));
            Assert.Equal(new object[] { false, true }, auto.Rows.Cast<DataRow>().Select(row => row["@pISNEW"]).ToArray());
        }

        [Fact]
        public void Deletes_OfUnknownKeys_ReturnFalse()
        {
            // Each delete reports whether it removed anything.
            Assert.False(AlarmInfoManager.DeleteDevice(new[] { "no-such-mac" }));
            Assert.False(AlarmInfoManager.DeleteAlarmLevel(new short[] { 42 }));
            Assert.False(AlarmInfoManager.DeleteLocation(42));
            Assert.False(AlarmInfoManager.DeleteDeviceContacts(new[] { 42 }));
            Assert.False(AlarmInfoManager.DeleteProcedures(Table(new[] { "@pID" }, new object[] { 42 })));
        }

        [Fact]
        public void DeviceAdditional_IsWrittenAndReadByLocation()
        {
            string[] columns = { "@pMAC", "@pLOCATION_ID", "@pNAME", "@pADDRESS", "@pCITY", "@pSTATE", "@pZIP_CODE", "@pPHONE", "@pFAX", "@pNOTE", "@pCOUNTRY" };
            // Rows are keyed by MAC and carry a location id; the second write replaces mac-a's
            // note.
            Assert.True(AlarmInfoManager.UpdateDeviceAdditional(Table(columns,
                new object[] { "mac-a", 3, "lobby", "1 Main St", "Springfield", "IL", "62701", "555-0100", "555-0199", "front", "US" },
                new object[] { "mac-b", 3, "garage", "1 Main St", "Springfield", "IL", "62701", "555-0100", null, null, "US" },
                new object[] { "mac-c", 4, "office", "2 Side St", "Shelbyville", "IL", "62565", null, null, null, "US" })));
            Assert.True(AlarmInfoManager.UpdateDeviceAdditional(Table(columns, new object[] { "mac-a", 3, "lobby", "1 Main St", "Springfield", "IL", "62701", "555-0100", "555-0199", "moved", "US" })));

            // Only the two devices at location 3 are listed.
            DataTable atThree = AlarmInfoManager.GetDeviceAdditional(3);
            Assert.Equal(new[] { "mac-a", "mac-b" }, Column(atThree, "MAC"));
            Assert.Equal("moved", atThree.Rows[0]["NOTE"]);
        }

        [Fact]
        public void Locations_AreWritten_AndHoldDevices()
        {
            string[] columns = { "@pID", "@pNAME", "@pADDRESS" };
            // ID 0 inserts and returns a new, larger id; an existing id updates that location and
            // returns the same id.
            int hq = AlarmInfoManager.UpdateLocation(Table(columns, new object[] { 0, "HQ", "1 Main St" }));
            int depot = AlarmInfoManager.UpdateLocation(Table(columns, new object[] { 0, "Depot", "9 Dock Rd" }));
            Assert.True(hq > 0 && depot > hq);
            Assert.Equal(hq, AlarmInfoManager.UpdateLocation(Table(columns, new object[] { hq, "Head office", "1 Main St" })));
            Assert.Equal(new[] { "Head office", "Depot" }, Column(AlarmInfoManager.GetAllLocationData(), "NAME"));

            Assert.True(AlarmInfoManager.UpdateDevice(Devices("mac-a", "mac-b", "mac-c")));
            Assert.True(AlarmInfoManager.UpdateDeviceLocation("mac-a", hq));
            Assert.True(AlarmInfoManager.UpdateDeviceLocation("mac-b", hq));
            Assert.Equal(hq, AlarmInfoManager.GetLocationIdByMac("mac-a"));
            Assert.Equal(new[] { "mac-a", "mac-b" }, Column(AlarmInfoManager.GetDevicesByLocation(hq), "MAC"));

            // Removing a device's location makes GetLocationIdByMac return 0 and drops the device
            // from that location's list.
            Assert.True(AlarmInfoManager.RemoveLocationId("mac-a"));
            Assert.Equal(0, AlarmInfoManager.GetLocationIdByMac("mac-a"));
            Assert.Equal(new[] { "mac-b" }, Column(AlarmInfoManager.GetDevicesByLocation(hq), "MAC"));

            Assert.True(AlarmInfoManager.DeleteLocation(depot));
            Assert.Equal(new[] { "Head office" }, Column(AlarmInfoManager.GetAllLocationData(), "NAME"));
        }

        [Fact]
        public void DeviceContacts_AreInsertedUpdatedReadAndDeleted()
        {
            // The carrier row goes in directly so that carrier id 5 has an e-mail to resolve.
            Execute("INSERT INTO phone_carrier (ID, CARRIER, EMAIL, CARRIER_KEY) VALUES (@p0, @p1, @p2, @p3)", 5, "Acme Mobile", "sms.acme.example", "acme");
            // 3 is the value GetDeviceContacts(3) later filters on and 5 is the carrier id; each
            // insert returns a new, larger id.
            int first = AlarmInfoManager.InsertDeviceContact("mac-a", "Ann", "555-0111", "ann@example.com", "day", 3, 5);
            int second = AlarmInfoManager.InsertDeviceContact("mac-b", "Ben", "555-0112", "ben@example.com", "night", 3, 5);
            Assert.True(first > 0 && second > first);

            // The update is keyed by the contact id given first.
            Assert.True(AlarmInfoManager.UpdateDeviceContact(second, "mac-b", "Benjamin", "555-0113", "ben@example.com", "night", 3, 5));
            Assert.Equal(new[] { "Ann", "Benjamin" }, Column(AlarmInfoManager.GetDeviceContacts(3), "FULL_NAME"));

            // GetContactByIdx fills PhoneEmail from the EMAIL column of the carrier named by
            // CarrierId.
            var contact = AlarmInfoManager.GetContactByIdx(second);
            Assert.Equal((second, "Benjamin", "555-0113", 5, "sms.acme.example"), (contact.Idx, contact.FullName, contact.Phone, contact.CarrierId, contact.PhoneEmail));

            Assert.True(AlarmInfoManager.DeleteDeviceContacts(new[] { first }));
            Assert.Equal(new[] { "Benjamin" }, Column(AlarmInfoManager.GetDeviceContacts(3), "FULL_NAME"));
        }

        [Fact]
        public void PhoneCarriers_AreListedAndFoundByIdAndKey()
        {
            Execute("INSERT INTO phone_carrier (ID, CARRIER, EMAIL, CARRIER_KEY) VALUES (@p0, @p1, @p2, @p3), (@p4, @p5, @p6, @p7)",
                1, "Acme Mobile", "sms.acme.example", "acme", 2, "Beta Tel", "txt.beta.example", "beta");

            // Key is read from CARRIER_KEY, and carriers can be found by id or by that key.
            Assert.Equal(new[] { "acme", "beta" }, AlarmInfoManager.GetPhoneCarriers().Select(carrier => carrier.Key).ToArray());
            Assert.Equal("Beta Tel", AlarmInfoManager.GetPhoneCarrierInfoById(2).Carrier);
            Assert.Equal((1, "sms.acme.example"), (AlarmInfoManager.GetPhoneCarrierInfoByKey("acme").Id, AlarmInfoManager.GetPhoneCarrierInfoByKey("acme").Email));
        }

        [Fact]
        public void OperatingProcedures_AndTheirSteps_AreWrittenReadAndDeleted()
        {
            int procedure = 0;
            // New rows pass ID 0 and ref receives a positive procedure id; passing an existing ID
            // keeps ref at that id.
            Assert.True(AlarmInfoManager.UpdateProcedures(Table(new[] { "@pID", "@pNAME", "@pFOLLOW_ORDER" }, new object[] { 0, "draft", false }, new object[] { 0, "Fire", true }), ref procedure));
            Assert.True(procedure > 0);
            int kept = procedure;
            Assert.True(AlarmInfoManager.UpdateProcedures(Table(new[] { "@pID", "@pNAME", "@pFOLLOW_ORDER" }, new object[] { procedure, "Fire alarm", true }), ref kept));
            Assert.Equal(procedure, kept);
            Assert.Equal(new[] { "Fire alarm" }, Column(AlarmInfoManager.GetProcedures(), "NAME"));

            string[] stepColumns = { "@pID", "@pSTEP_NUM", "@pSTEP", "@pSTEP_ID" };
            int first = 0, second = 0;
            // Step id 0 inserts and writes the new step id to ref; step 2 goes in before step 1,
            // which shows that the list follows STEP_NUM.
            Assert.True(AlarmInfoManager.UpdateProcedureSteps(Table(stepColumns, new object[] { procedure, 2, "Call the fire brigade", 0 }), ref second));
            Assert.True(AlarmInfoManager.UpdateProcedureSteps(Table(stepColumns, new object[] { procedure, 1, "Sound the alarm", 0 }), ref first));
            int keptStep = 0;
            // Passing second as the step id updates that step, and ref returns the same id.
            Assert.True(AlarmInfoManager.UpdateProcedureSteps(Table(stepColumns, new object[] { procedure, 2, "Call 112", second }), ref keptStep));
            Assert.Equal(second, keptStep);
            Assert.Equal(new[] { "Sound the alarm", "Call 112" }, Column(AlarmInfoManager.GetProcedureSteps(procedure), "STEP"));

            // Steps are deleted by step id and procedures by ID.
            Assert.True(AlarmInfoManager.DeleteProcedureSteps(Table(new[] { "@pSTEP_ID" }, new object[] { first })));
            Assert.Equal(new[] { "Call 112" }, Column(AlarmInfoManager.GetProcedureSteps(procedure), "STEP"));
            Assert.True(AlarmInfoManager.DeleteProcedures(Table(new[] { "@pID" }, new object[] { procedure })));
            Assert.Empty(AlarmInfoManager.GetProcedures().Rows);
        }
    }
}
