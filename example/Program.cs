/*
 * Records two alarms through InsertAlarm, each reporting its new id and time through out values,
 * then lists the stored rows with GetAlarms, using an empty condition with offset 0 and count 10.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Garlebex.AMData;

// Records two alarms, one with a picture, and lists the alarms that the database holds.
AlarmInfoManager.InsertAlarm(1, 2, 0, "00:11:22:33:44:55", 1, "pid-1", "operator", "door opened", null, out int firstId, out DateTime firstAt);
Console.WriteLine($"recorded alarm {firstId} at {firstAt}");
AlarmInfoManager.InsertAlarm(2, 5, 1, "00:11:22:33:44:66", 2, "pid-2", "operator", "motion with picture", new byte[] { 0xFF, 0xD8, 0xFF }, out int secondId, out DateTime secondAt);
Console.WriteLine($"recorded alarm {secondId} at {secondAt}");

DataTable alarms = AlarmInfoManager.GetAlarms(new Dictionary<string, object>(), 0, 10);
foreach (DataRow row in alarms.Rows)
{
    // HASATTACHMENT comes back as a number (0 or 1), hence Convert.ToBoolean.
    Console.WriteLine($"alarm {row["IDX"]}: type {row["TYPE_ID"]}, level {row["LEVEL_ID"]}, device {row["DEVICE_MAC"]}, camera {row["CAMERA"]}, " +
        $"PID {row["PID"]}, user {row["USER"]}, \"{row["DESCRIPTION"]}\", attachment {Convert.ToBoolean(row["HASATTACHMENT"])}");
}
