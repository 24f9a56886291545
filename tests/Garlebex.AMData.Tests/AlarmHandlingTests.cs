/*
 * Exercises the AlarmInfoManager calls that change recorded alarms: stopping, acknowledging,
 * notes, attachments, archiving, purging and guid lookups. Each test records alarms through
 * RecordAlarm, changes them, and reads single columns back through GetAlarms by id. Many calls are
 * also checked to return false when nothing matches, such as a second stop or archive over alarms
 * already handled.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Xunit;

namespace Garlebex.AMData.Tests
{
    public class AlarmHandlingTests : DatabaseTest
    {
        /// <summary>
        /// Reads one column of one alarm; Rows[0] throws if the id matches no alarm.
        /// </summary>
        private static object Column(int alarmId, string column)
        {
            return AlarmInfoManager.GetAlarms(new[] { alarmId }).Rows[0][column];
        }

        /// <summary>
        /// Lists the ids of alarms whose CLOSED_AT is null, in rising order; null paging values ask
        /// for every row.
        /// </summary>
        private static int[] OpenAlarms()
        {
            return AlarmInfoManager.GetAlarms(new Dictionary<string, object> { { "CLOSED_AT", "NULL" } }, null, null)
                .Rows.Cast<DataRow>().Select(row => Convert.ToInt32(row["IDX"])).OrderBy(id => id).ToArray();
        }

        [Fact]
        public void StopAlarm_And_ResetTriggeredAlarms_StopTheRunningAlarms()
        {
            // The arguments follow type, level, device, camera and PID, as the filter test in
            // AlarmListTests bears out, so only door matches the StopAlarm call below.
            int door = RecordAlarm(1, 1, "mac-a", 2, "p1");
            int motion = RecordAlarm(2, 1, "mac-a", 2, "p1");
            int other = RecordAlarm(1, 1, "mac-b", 2, "p1");

            // The out value is the stop time that door's STOP_AT then holds; a repeat stop finds
            // nothing running and returns false.
            Assert.True(AlarmInfoManager.StopAlarm("mac-a", 1, 2, "p1", out DateTime stopAt));
            Assert.Equal(stopAt, Column(door, "STOP_AT"));
            Assert.Equal(DBNull.Value, Column(motion, "STOP_AT"));
            Assert.False(AlarmInfoManager.StopAlarm("mac-a", 1, 2, "p1", out _));

            // Resetting a device stops each of its still-running alarms: motion gets the reset
            // time, door keeps its earlier stop time, and other, on mac-b, stays running.
            Assert.True(AlarmInfoManager.ResetTriggeredAlarms("mac-a", out DateTime resetAt));
            Assert.Equal(resetAt, Column(motion, "STOP_AT"));
            Assert.Equal(stopAt, Column(door, "STOP_AT"));
            Assert.Equal(DBNull.Value, Column(other, "STOP_AT"));
            Assert.False(AlarmInfoManager.ResetTriggeredAlarms("mac-a", out _));
        }

        [Fact]
        public void AcknowledgeAlarm_SetsTheListedAlarms_AndUnacknowledgeClearsOne()
        {
            int a = RecordAlarm(1, 1, "mac-a");
            int b = RecordAlarm(1, 1, "mac-a");
            int c = RecordAlarm(1, 1, "mac-a");

            // Acknowledging writes the user and time to each listed alarm; GetAcknowledgeTime
            // returns that time as a value DateTime.FromBinary decodes, or -1 while
            // unacknowledged.
            Assert.True(AlarmInfoManager.AcknowledgeAlarm(new[] { a, b }, "carol"));
            Assert.Equal("carol", Column(b, "ACKNOWLEDGED_BY"));
            Assert.Equal(DBNull.Value, Column(c, "ACKNOWLEDGED_AT"));
            Assert.Equal((DateTime)Column(a, "ACKNOWLEDGED_AT"), DateTime.FromBinary(AlarmInfoManager.GetAcknowledgeTime(a)));
            Assert.Equal(-1, AlarmInfoManager.GetAcknowledgeTime(c));

            // Unacknowledging a clears its user and time but leaves b, acknowledged in the same
            // call, untouched.
            Assert.True(AlarmInfoManager.UnacknowledgeAlarm(a));
            Assert.Equal(DBNull.Value, Column(a, "ACKNOWLEDGED_BY"));
            Assert.Equal(-1, AlarmInfoManager.GetAcknowledgeTime(a));
            Assert.Equal("carol", Column(b, "ACKNOWLEDGED_BY"));
        }

        [Fact]
        public void AlarmNotes_AreAddedToEachAlarm_ListedAndDeleted()
        {
            int a = RecordAlarm(1, 1, "mac-a");
            int b = RecordAlarm(1, 1, "mac-a");

            // The last two arguments land in PROCEDURE_ID and STEP_ID; each listed alarm gets its
            // own note row, so b keeps its note after a's is deleted.
            Assert.True(AlarmInfoManager.InsertAlarmNote(new[] { a, b }, "checked the door", "dave", 7, 2));
            Assert.True(AlarmInfoManager.InsertAlarmNote(new[] { a }, "closed it", "erin", 7, 3));

            // Notes come back in the order they were added.
            DataTable notes = AlarmInfoManager.GetAlarmNotes(a);
            Assert.Equal(new[] { "checked the door", "closed it" }, notes.Rows.Cast<DataRow>().Select(row => (string)row["COMMENT"]).ToArray());
            Assert.Equal("erin", notes.Rows[1]["ADDED_BY"]);
            Assert.Equal(7, Convert.ToInt32(notes.Rows[1]["PROCEDURE_ID"]));
            Assert.Equal(3, Convert.ToInt32(notes.Rows[1]["STEP_ID"]));
            int noteOfB = Convert.ToInt32(AlarmInfoManager.GetAlarmNotes(b).Rows[0]["IDX"]);

            // Deleting a note also checks its alarm, so b's note given with alarm a is refused
            // with false.
            Assert.False(AlarmInfoManager.DeleteAlarmNote(new[] { noteOfB }, a));
            Assert.True(AlarmInfoManager.DeleteAlarmNote(new[] { Convert.ToInt32(notes.Rows[0]["IDX"]) }, a));
            Assert.Single(AlarmInfoManager.GetAlarmNotes(a).Rows);
            Assert.Single(AlarmInfoManager.GetAlarmNotes(b).Rows);
        }

        [Fact]
        public void UpdateAlarmAttachment_StoresThePictureOfEachAlarm()
        {
            int a = RecordAlarm(1, 1, "mac-a");
            int b = RecordAlarm(1, 1, "mac-a");
            // c starts with a picture of its own, so the update must replace an existing
            // attachment as well as add new ones.
            Assert.True(AlarmInfoManager.InsertAlarm(1, 1, 0, "mac-a", 1, "p", "u", "d", new byte[] { 9 }, out int c, out _));

            Assert.True(AlarmInfoManager.UpdateAlarmAttachment(new[] { a, b, c }, "snap.jpg", new byte[] { 1, 2, 3 }, "frank"));

            foreach (int id in new[] { a, b, c })
            {
                DataRow attachment = AlarmInfoManager.GetAlarmAttachment(id).Rows[0];
                Assert.Equal("snap.jpg", attachment["FILENAME"]);
                Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])attachment["PICTURE"]);
                Assert.Equal("frank", attachment["UPDATED_BY"]);
            }
            // An id that matches no alarm makes the update return false.
            Assert.False(AlarmInfoManager.UpdateAlarmAttachment(new[] { c + 100 }, "none.jpg", new byte[] { 1 }, "frank"));
        }

        [Fact]
        public void Archive_ClosesAcknowledged_Selected_AndTimedOutAlarms()
        {
            int acknowledged = RecordAlarm(1, 1, "mac-a");
            int selected1 = RecordAlarm(1, 1, "mac-a");
            int selected2 = RecordAlarm(1, 1, "mac-a");
            int old = RecordAlarm(1, 1, "mac-a");
            int oldAcknowledged = RecordAlarm(1, 1, "mac-a");
            int fresh = RecordAlarm(1, 1, "mac-a");
            // Moving these two an hour into the past makes only them old enough for
            // ArchiveTimeouted(600) below.
            Execute("UPDATE alarm_info SET OCCUR_AT = NOW() - INTERVAL 1 HOUR WHERE IDX IN (@p0, @p1)", old, oldAcknowledged);

            Assert.True(AlarmInfoManager.AcknowledgeAlarm(new[] { acknowledged }, "gina"));
            // Only acknowledged open alarms close, with the given user in CLOSED_BY; the repeat
            // finds none and returns false.
            Assert.True(AlarmInfoManager.ArchiveAcknowledged("gina"));
            Assert.Equal("gina", Column(acknowledged, "CLOSED_BY"));
            Assert.False(AlarmInfoManager.ArchiveAcknowledged("gina"));

            Assert.True(AlarmInfoManager.ArchiveSelected(new[] { selected1, selected2 }, "hank"));
            Assert.Equal("hank", Column(selected2, "CLOSED_BY"));
            Assert.Equal(new[] { old, oldAcknowledged, fresh }, OpenAlarms());

            Execute("UPDATE alarm_info SET ACKNOWLEDGED_AT = NOW() WHERE IDX = @p0", oldAcknowledged);
            // Of the two hour-old alarms only old, never acknowledged, is closed; oldAcknowledged
            // differs from it only by its acknowledgement, and fresh is too recent.
            Assert.True(AlarmInfoManager.ArchiveTimeouted(600));
            Assert.Equal(new[] { oldAcknowledged, fresh }, OpenAlarms());
            Assert.NotEqual(DBNull.Value, Column(old, "CLOSED_AT"));
            Assert.False(AlarmInfoManager.ArchiveTimeouted(600));
        }

        [Fact]
        public void DeleteAlarmInfos_PurgesAlarmsAndAttachmentsBeforeTheDate()
        {
            DateTime cutoff = new DateTime(2026, 6, 1, 0, 0, 0);
            int old = RecordAlarm(1, 1, "mac-a");
            int recent = RecordAlarm(1, 1, "mac-a");
            Assert.True(AlarmInfoManager.UpdateAlarmAttachment(new[] { old, recent }, "snap.jpg", new byte[] { 1 }, "ivan"));
            // old falls one second before the cutoff and recent exactly on it, so only alarms
            // strictly before the date are purged; old's attachment is also back-dated a day.
            Execute("UPDATE alarm_info SET OCCUR_AT = @p0 WHERE IDX = @p1", cutoff.AddSeconds(-1), old);
            Execute("UPDATE alarm_attachment SET UPDATED_AT = @p0 WHERE ALARM = @p1", cutoff.AddDays(-1), old);
            Execute("UPDATE alarm_info SET OCCUR_AT = @p0 WHERE IDX = @p1", cutoff, recent);

            Assert.True(AlarmInfoManager.DeleteAlarmInfos(cutoff));

            Assert.Equal(new[] { recent }, OpenAlarms());
            // The purge removes the old alarm's attachment along with the alarm.
            Assert.Empty(AlarmInfoManager.GetAlarmAttachment(old).Rows);
            Assert.Single(AlarmInfoManager.GetAlarmAttachment(recent).Rows);

            // The cutoff keeps its Gregorian year under a culture with another calendar.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("th-TH");
            try
            {
                Assert.True(AlarmInfoManager.DeleteAlarmInfos(cutoff));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            Assert.Equal(new[] { recent }, OpenAlarms());
        }

        [Fact]
        public void AlarmGuids_MapToIdsAndBack()
        {
            int a = RecordAlarm(1, 1, "mac-a");
            int b = RecordAlarm(1, 1, "mac-a");

            // Ids with no alarm are skipped and guids follow the order of the ids asked for; the
            // reverse lookup likewise skips the unknown guid.
            List<string> guids = AlarmInfoManager.GetAlarmGuidByIndeies(new List<int> { b, a, b + 100 });

            Assert.Equal(2, guids.Count);
            Assert.NotEqual(guids[0], guids[1]);
            Assert.Equal(new List<int> { b, a }, AlarmInfoManager.GetAlarmIndeiesByGuid(new List<string> { guids[0], "no-such-guid", guids[1] }));
        }
    }
}
