/*
 * Records one alarm without a picture and one with, then checks that GetAlarms returns both with
 * each stored column, and with a HASATTACHMENT value of 1 only for the alarm that has a picture.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Xunit;

namespace Garlebex.AMData.Tests
{
    public class AlarmRecordTests : DatabaseTest
    {
        [Fact]
        public void InsertAlarm_RecordsTheAlarmThatGetAlarmsListsWithItsPicture()
        {
            Assert.True(AlarmInfoManager.InsertAlarm(3, 2, 1, "00:11:22:33:44:55", 4, "pid-7", "alice", "door opened", null, out int plainId, out DateTime occurAt));
            Assert.True(AlarmInfoManager.InsertAlarm(5, 6, 0, "00:11:22:33:44:66", 1, "pid-8", "bob", "glass broken", new byte[] { 1, 2, 3 }, out int pictureId, out _));
            Assert.True(pictureId > plainId);
            // The out time agrees with the database clock to within a minute.
            Assert.True(Math.Abs((AlarmInfoManager.GetDatabaseTime() - occurAt).TotalMinutes) < 1);

            DataTable alarms = AlarmInfoManager.GetAlarms(new Dictionary<string, object>(), 0, 10);

            Assert.Equal(2, alarms.Rows.Count);
            // Newest first: the alarm with a picture, inserted second, is row 0.
            DataRow withPicture = alarms.Rows[0];
            DataRow plain = alarms.Rows[1];
            Assert.Equal(pictureId, Convert.ToInt32(withPicture["IDX"]));
            Assert.Equal(1L, Convert.ToInt64(withPicture["HASATTACHMENT"]));
            Assert.Equal(plainId, Convert.ToInt32(plain["IDX"]));
            Assert.Equal(0L, Convert.ToInt64(plain["HASATTACHMENT"]));
            Assert.Equal(3, Convert.ToInt32(plain["TYPE_ID"]));
            Assert.Equal(2, Convert.ToInt32(plain["LEVEL_ID"]));
            Assert.Equal("00:11:22:33:44:55", plain["DEVICE_MAC"]);
            Assert.Equal(4, Convert.ToInt32(plain["CAMERA"]));
            Assert.Equal("pid-7", plain["PID"]);
            Assert.Equal("alice", plain["USER"]);
            Assert.Equal("door opened", plain["DESCRIPTION"]);
        }
    }
}
