/*
 * Checks how AlarmInfoManager selects and counts alarms: condition dictionaries keyed by column,
 * level prefixes, per-operator conditions, paging, time ranges, and summaries per device or per
 * level. Conditions are built with the Condition helper, and results are compared as id lists,
 * which GetAlarms returns newest first. Most keys carry an @ prefix, while CLOSED_AT takes a bare
 * key with a NULL or NOT NULL operand.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace Garlebex.AMData.Tests
{
    public class AlarmListTests : DatabaseTest
    {
        private static int[] Ids(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Select(row => Convert.ToInt32(row["IDX"])).ToArray();
        }

        /// <summary>
        /// Builds a condition from key and value pairs; as with any ToDictionary call, a duplicate
        /// key throws.
        /// </summary>
        private static Dictionary<string, object> Condition(params (string Key, object Value)[] entries)
        {
            return entries.ToDictionary(entry => entry.Key, entry => entry.Value);
        }

        [Fact]
        public void GetAlarms_ListsByCondition_ByIds_AndNewOpenAlarms()
        {
            int a = RecordAlarm(1, 2, "mac-a", 1, "p1", "alice", "front door opened");
            int b = RecordAlarm(2, 3, "mac-a", 2, "p2", "bob", "back door opened");
            int c = RecordAlarm(1, 4, "mac-b", 1, "p1", "alice", "window broken");
            DateTime start = AlarmInfoManager.GetDatabaseTime();
            // a is moved an hour before start and c is acknowledged, which sets them apart from b
            // in the GetNewAlarms check below.
            Execute("UPDATE alarm_info SET OCCUR_AT = @p0 WHERE IDX = @p1", start.AddHours(-1), a);
            Execute("UPDATE alarm_info SET ACKNOWLEDGED_AT = NOW() WHERE IDX = @p0", c);

            // Every filter value matches b's recorded values; @CONTAINING matches door inside the
            // description.
            Assert.Equal(new[] { b }, Ids(AlarmInfoManager.GetAlarms(Condition(("@DEVICE_MAC", "mac-a"), ("@TYPE_ID", 2), ("@CAMERA", 2), ("@PID", "p2"), ("@USER", "bob"), ("@CONTAINING", "door")), 0, 10)));
            Assert.Equal(new[] { c, a }, Ids(AlarmInfoManager.GetAlarms(Condition(("@USER", "alice")), null, null)));
            // Ids given in any order still come back newest first.
            Assert.Equal(new[] { c, a }, Ids(AlarmInfoManager.GetAlarms(new[] { a, c })));
            // b is the only alarm both recent enough and unacknowledged.
            Assert.Equal(new[] { b }, Ids(AlarmInfoManager.GetNewAlarms(start.AddMinutes(-1))));
        }

        [Fact]
        public void GetAlarmCount_CountsAllAndPerLevel()
        {
            RecordAlarm(1, 2, "mac-a");
            RecordAlarm(1, 2, "mac-a");
            int closed = RecordAlarm(1, 5, "mac-b");
            Execute("UPDATE alarm_info SET CLOSED_AT = NOW() WHERE IDX = @p0", closed);

            Assert.Equal(2, AlarmInfoManager.GetAlarmCount(Condition(("@DEVICE_MAC", "mac-a"))));
            // The CLOSED_AT NULL condition leaves out the closed level-5 alarm, giving 2 of 3.
            Assert.Equal(2, AlarmInfoManager.GetAlarmCount(Condition(("CLOSED_AT", "NULL"))));

            // This per-level table, with columns LEVEL and CNT, includes closed alarms (5:1),
            // while the parameterless overload below counts open alarms only, as a level-to-count
            // dictionary.
            DataTable perLevel = AlarmInfoManager.GetAlarmCountEx(Condition(("@TYPE_ID", 1)));
            Assert.Equal(new[] { "2:2", "5:1" }, perLevel.Rows.Cast<DataRow>().Select(row => row["LEVEL"] + ":" + row["CNT"]).OrderBy(text => text).ToArray());

            Dictionary<short, int> open = AlarmInfoManager.GetAlarmCountEx();
            Assert.Equal(new Dictionary<short, int> { { 2, 2 } }, open);
        }

        [Fact]
        public void MultipleCondition_TakesTheOperatorOfEachEntry()
        {
            RecordAlarm(1, 2, "mac-a");
            int b = RecordAlarm(1, 3, "mac-a");
            int c = RecordAlarm(2, 4, "mac-a");
            RecordAlarm(1, 4, "mac-b");
            Execute("UPDATE alarm_info SET CLOSED_AT = NOW() WHERE IDX = @p0", c);

            // Each value maps an operator to its operand: mac-a, level at least 3 and still open
            // leaves b, since c is closed.
            var condition = Condition(
                ("@DEVICE_MAC", new Dictionary<string, object> { { "=", "mac-a" } }),
                ("@LEVEL_ID", new Dictionary<string, object> { { ">=", 3 } }),
                ("CLOSED_AT", new Dictionary<string, object> { { "IS", "NULL" } }));
            Assert.Equal(new[] { b }, Ids(AlarmInfoManager.GetAlarmsForMultipleCondition(condition, 0, 10)));

            // With null paging and no CLOSED_AT entry, the closed c is returned, being the only
            // alarm whose type is not 1.
            var notType = Condition(("@TYPE_ID", new Dictionary<string, object> { { "<>", 1 } }));
            Assert.Equal(new[] { c }, Ids(AlarmInfoManager.GetAlarmsForMultipleCondition(notType, null, null)));

            // +# means at least here too, as with level prefixes; b and c both count, though c is
            // closed.
            var count = Condition(
                ("@DEVICE_MAC", new Dictionary<string, object> { { "=", "mac-a" } }),
                ("@LEVEL_ID", new Dictionary<string, object> { { "+#", 3 } }));
            Assert.Equal(2, AlarmInfoManager.GetAlarmCountForMultipleCondition(count));
        }

        [Fact]
        public void DeviceLevelCollections_GiveTheHighestOpenLevelOfEachDevice()
        {
            RecordAlarm(1, 2, "mac-a");
            RecordAlarm(1, 5, "mac-a");
            RecordAlarm(1, 3, "mac-b");
            int closed = RecordAlarm(1, 9, "mac-b");
            Execute("UPDATE alarm_info SET CLOSED_AT = NOW() WHERE IDX = @p0", closed);

            // Both methods give each device its highest level among open alarms; the closed
            // level-9 alarm does not lift mac-b.
            foreach (DataTable levels in new[] { AlarmInfoManager.GetDeviceLevelCollection(), AlarmInfoManager.GetDeviceLevelCollection2() })
            {
                Assert.Equal(new[] { "mac-a:5", "mac-b:3" }, levels.Rows.Cast<DataRow>().Select(row => row["DEVICE"] + ":" + row["LEVEL"]).OrderBy(text => text).ToArray());
            }
        }

        [Fact]
        public void GetDatabaseTime_ReadsTheServerClock()
        {
            DateTime time = AlarmInfoManager.GetDatabaseTime();

            // The time has whole seconds only and lies within a second of the server's NOW().
            Assert.Equal(0, time.Ticks % TimeSpan.TicksPerSecond);
            DateTime server = (DateTime)Query("SELECT NOW()").Rows[0][0];
            Assert.True(Math.Abs((server - time).TotalSeconds) <= 1);
        }

        [Fact]
        public void LevelPrefixes_CompareTheLevelInListsAndCounts()
        {
            RecordAlarm(1, 2, "mac-a");
            RecordAlarm(1, 3, "mac-a");
            RecordAlarm(1, 4, "mac-a");

            // Against levels 2, 3 and 4, + means greater, - means less, # makes the bound
            // inclusive, and a bare number means equal.
            var expected = new Dictionary<string, int> { { "+3", 1 }, { "-3", 1 }, { "+#3", 2 }, { "-#3", 2 }, { "3", 1 } };
            foreach (var pair in expected)
            {
                Assert.Equal(pair.Value, AlarmInfoManager.GetAlarms(Condition(("@LEVEL_ID", pair.Key)), null, null).Rows.Count);
                Assert.Equal(pair.Value, AlarmInfoManager.GetAlarmCount(Condition(("@LEVEL_ID", pair.Key))));
            }
        }

        [Fact]
        public void Paging_SkipsOffsetRowsNewestFirst_AndNeedsBothValues()
        {
            int[] ids = Enumerable.Range(0, 5).Select(i => RecordAlarm(1, 1, "mac-a")).ToArray();

            // Offset 1 and count 2 skip the newest (ids[4]) and return the next two; with only an
            // offset given, all five come back.
            Assert.Equal(new[] { ids[3], ids[2] }, Ids(AlarmInfoManager.GetAlarms(Condition(), 1, 2)));
            Assert.Equal(5, AlarmInfoManager.GetAlarms(Condition(), 1, null).Rows.Count);
        }

        [Fact]
        public void TimeRange_IncludesBothBounds()
        {
            DateTime noon = new DateTime(2026, 1, 1, 12, 0, 0);
            int[] ids = Enumerable.Range(0, 4).Select(i => RecordAlarm(1, 1, "mac-a")).ToArray();
            for (int i = 0; i < ids.Length; i++)
            {
                Execute("UPDATE alarm_info SET OCCUR_AT = @p0 WHERE IDX = @p1", noon.AddHours(i), ids[i]);
            }

            // Times are noon plus 0 to 3 hours, so the range of plus 1 to plus 2 hours keeps both
            // ends (ids[1] and ids[2]), and a start alone takes ids[1] to ids[3].
            var range = Condition(("@TIME_ST", noon.AddHours(1)), ("@TIME_ED", noon.AddHours(2)));
            Assert.Equal(new[] { ids[2], ids[1] }, Ids(AlarmInfoManager.GetAlarms(range, null, null)));
            Assert.Equal(2, AlarmInfoManager.GetAlarmCount(range));
            Assert.Equal(3, AlarmInfoManager.GetAlarmCount(Condition(("@TIME_ST", noon.AddHours(1)))));
        }

        [Fact]
        public void IsOperands_KeepWhitelistedWords_AndDropOthers()
        {
            int open = RecordAlarm(1, 1, "mac-a");
            int closed = RecordAlarm(1, 1, "mac-a");
            Execute("UPDATE alarm_info SET CLOSED_AT = NOW() WHERE IDX = @p0", closed);

            // The operand is matched without regard to case or surrounding spaces; any other text
            // makes GetAlarms return null and GetAlarmCount 0.
            Assert.Equal(new[] { closed }, Ids(AlarmInfoManager.GetAlarms(Condition(("CLOSED_AT", " not null ")), null, null)));
            Assert.Equal(1, AlarmInfoManager.GetAlarmCount(Condition(("CLOSED_AT", "NULL"))));
            Assert.Null(AlarmInfoManager.GetAlarms(Condition(("CLOSED_AT", "NULL OR 1 = 1")), null, null));
            Assert.Equal(0, AlarmInfoManager.GetAlarmCount(Condition(("CLOSED_AT", "NULL OR 1 = 1"))));
            // An empty condition lists every alarm, open and closed, newest first.
            Assert.Equal(new[] { closed, open }, Ids(AlarmInfoManager.GetAlarms(Condition(), null, null)));
        }
    }
}
