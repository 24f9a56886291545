/*
 * Checks the key-value settings store, its in-memory cache and the login record table. The cache
 * is the process-wide SimpleDataMemoryCache.Instance, which the base constructor's truncation does
 * not reset, so the cache test reads its flag only after its own writes and reads.
 */
using System;
using System.Data;
using Garlebex.AMData.MemoryCaches;
using Xunit;

namespace Garlebex.AMData.Tests
{
    public class SettingsTests : DatabaseTest
    {
        [Fact]
        public void SimpleData_IsWrittenReadAndStampedWithItsLastChange()
        {
            Assert.True(AlarmInfoManager.UpdateSimpleData("Theme", new byte[] { 1 }));
            Assert.True(AlarmInfoManager.UpdateSimpleData("Language", new byte[] { 2, 3 }));
            // Rewriting Theme replaces its value; an unknown key reads as null.
            Assert.True(AlarmInfoManager.UpdateSimpleData("Theme", new byte[] { 4 }));

            Assert.Equal(new byte[] { 4 }, AlarmInfoManager.GetSimpleData("Theme"));
            Assert.Equal(new byte[] { 2, 3 }, AlarmInfoManager.GetSimpleData("Language"));
            Assert.Null(AlarmInfoManager.GetSimpleData("Missing"));
            DateTime lastChange = (DateTime)AlarmInfoManager.GetSimpleDataLastLog().Rows[0][0];
            // Comparing with the database clock instead of the local one keeps the check
            // independent of the test machine's time; one minute is the allowed gap.
            Assert.True(Math.Abs((AlarmInfoManager.GetDatabaseTime() - lastChange).TotalMinutes) < 1);
        }

        [Fact]
        public void GetSimpleData_AnswersFromMemoryUntilAnUpdateSetsTheReloadFlag()
        {
            Assert.True(AlarmInfoManager.UpdateSimpleData("Theme", new byte[] { 1 }));
            Assert.Equal(new byte[] { 1 }, AlarmInfoManager.GetSimpleData("Theme"));
            Assert.False(SimpleDataMemoryCache.Instance.NeedReload);

            // Raw SQL bypasses AlarmInfoManager, so the cache is not told and still answers { 1 }.
            Execute("UPDATE simple_data SET DATA_VALUE = @p0 WHERE DATA_KEY = @p1", new byte[] { 9 }, "Theme");
            Assert.Equal(new byte[] { 1 }, AlarmInfoManager.GetSimpleData("Theme"));

            Assert.True(AlarmInfoManager.UpdateSimpleData("Language", new byte[] { 2 }));
            Assert.True(SimpleDataMemoryCache.Instance.NeedReload);
            // Updating another key sets the flag, and the next read reloads and picks up the { 9 }
            // written behind its back.
            Assert.Equal(new byte[] { 9 }, AlarmInfoManager.GetSimpleData("Theme"));
        }

        [Fact]
        public void LoginRecords_AreInsertedAndTheLatestIsRead()
        {
            Assert.True(AlarmInfoManager.InsertLoginRecord("10.0.0.5", "station-1", "1", 0, out int first, out _));
            Assert.True(AlarmInfoManager.InsertLoginRecord("10.0.0.6", "station-1", "2", 0, out _, out _));
            Assert.True(AlarmInfoManager.InsertLoginRecord("10.0.0.5", "station-1", "3", 1, out int latest, out DateTime occurAt));
            Assert.True(latest > first);

            DataRow record = AlarmInfoManager.GetLastLoginRecord("10.0.0.5", "station-1").Rows[0];

            Assert.Equal(latest, Convert.ToInt32(record["IDX"]));
            Assert.Equal("3", record["USER_IDX"]);
            Assert.Equal(1, Convert.ToInt32(record["OCCUR_ST"]));
            // The time handed out by the insert must equal the stored OCCUR_AT exactly.
            Assert.Equal(occurAt, record["OCCUR_AT"]);
            Assert.Empty(AlarmInfoManager.GetLastLoginRecord("10.0.0.7", "station-1").Rows);
        }
    }
}
