/*
 * Checks AlarmInfoManager's users, groups, permissions, alarm subscribers and Twitter account
 * against the database server. The boolean passed to the user and group methods picks between a
 * local store and a directory store, and the tests expect the two to stay apart while id
 * allocation through CreateUserIdx and CreateGroupIdx counts both. UpdateUser rejects a whole
 * table if any of its @p-prefixed columns has no matching parameter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Garlebex.AMContract.Entities;
using Xunit;

namespace Garlebex.AMData.Tests
{
    public class UserTests : DatabaseTest
    {
        private static readonly string[] UserColumns = { "@pIDX", "@pUSER_ID", "@pPASSWORD", "@pFULL_NAME", "@pEMAIL", "@pENABLED", "@pBELONG_GROUPS", "@pCARRIER_KEY", "@pPHONE" };

        [Fact]
        public void Users_AreCreatedReadUpdatedAndDeleted()
        {
            // On empty tables the first free user idx is 1; after ids 1 and 2 it is 3.
            Assert.Equal("1", AlarmInfoManager.CreateUserIdx());
            Assert.True(AlarmInfoManager.UpdateUser(Table(UserColumns,
                new object[] { "1", "alice", "secret", "Alice A", "alice@example.com", true, "1,2", "att", "555-0101" },
                new object[] { "2", "bob", "hidden", "Bob B", "bob@example.com", false, "2", "tmo", "555-0102" }), false));
            Assert.Equal("3", AlarmInfoManager.CreateUserIdx());

            Assert.Equal(new[] { "alice", "bob" }, Column(AlarmInfoManager.GetAllUsers(false), "USER_ID"));
            DataRow bob = AlarmInfoManager.GetUserByIdx("2", false).Rows[0];
            // The password reads back as the text written, hidden.
            Assert.Equal("hidden", bob["PASSWORD"]);
            Assert.False(Convert.ToBoolean(bob["ENABLED"]));
            Assert.Equal("555-0101", AlarmInfoManager.GetUserByUserId("alice", false).Rows[0]["PHONE"]);

            // A table with only three columns changes bob's full name through his IDX and leaves
            // alice untouched.
            Assert.True(AlarmInfoManager.UpdateUser(Table(new[] { "@pIDX", "@pUSER_ID", "@pFULL_NAME" }, new object[] { "2", "bob", "Robert B" }), false));
            Assert.Equal(new[] { "Alice A", "Robert B" }, Column(AlarmInfoManager.GetAllUsers(false), "FULL_NAME"));

            // The call succeeds although id 9 matches nobody; compare the directory test, where a
            // delete matching no id returns false.
            Assert.True(AlarmInfoManager.DeleteUser(new[] { "1", "9" }, false));
            Assert.Equal(new[] { "bob" }, Column(AlarmInfoManager.GetAllUsers(false), "USER_ID"));
            // Local writes leave the directory store empty.
            Assert.Empty(AlarmInfoManager.GetAllUsers(true).Rows);
        }

        [Fact]
        public void ActiveDirectoryUsers_HaveNoPasswordButACachedOne()
        {
            string[] columns = UserColumns.Where(column => column != "@pPASSWORD").ToArray();
            Assert.True(AlarmInfoManager.UpdateUser(Table(columns,
                new object[] { "5", "corp\\carol", "Carol C", "carol@example.com", true, "1", "att", "555-0103" },
                new object[] { "6", "corp\\dan", "Dan D", "dan@example.com", true, "1", "att", "555-0104" }), true));
            // CreateUserIdx takes no flag and still returns 7 after directory ids 5 and 6, so
            // allocation counts that store too.
            Assert.Equal("7", AlarmInfoManager.CreateUserIdx());

            // Directory users have no stored password; this caches one, read back later as
            // PASSWORD.
            AlarmInfoManager.CacheUserPasswordAd("5", "cached");

            Assert.Equal(new[] { "corp\\carol", "corp\\dan" }, Column(AlarmInfoManager.GetAllUsers(true), "USER_ID"));
            Assert.Equal("cached", AlarmInfoManager.GetUserByIdx("5", true).Rows[0]["PASSWORD"]);
            Assert.Equal("Dan D", AlarmInfoManager.GetUserByUserId("corp\\dan", true).Rows[0]["FULL_NAME"]);
            Assert.Empty(AlarmInfoManager.GetUserByIdx("5", false).Rows);
            // Id 5 lives only in the directory store, so deleting it from the local store matches
            // nothing and fails.
            Assert.False(AlarmInfoManager.DeleteUser(new[] { "5" }, false));
            Assert.True(AlarmInfoManager.DeleteUser(new[] { "5" }, true));
            Assert.Equal(new[] { "6" }, Column(AlarmInfoManager.GetAllUsers(true), "IDX"));
        }

        [Fact]
        public void UpdateUser_WithAColumnThatHasNoParameter_WritesNothing()
        {
            DataTable users = Table(UserColumns.Append("@pNICKNAME").ToArray(),
                new object[] { "1", "alice", "secret", "Alice A", "alice@example.com", true, "1", "att", "555-0101", "ali" });

            // The extra column makes the call fail and nothing is written, not even the valid
            // columns.
            Assert.False(AlarmInfoManager.UpdateUser(users, false));
            Assert.Empty(AlarmInfoManager.GetAllUsers(false).Rows);
            // The full column list includes @pPASSWORD, which the directory store does not take,
            // so this write fails too.
            Assert.False(AlarmInfoManager.UpdateUser(Table(UserColumns, new object[] { "1", "alice", "secret", "Alice A", "a@example.com", true, "1", "att", "5" }), true));
        }

        [Fact]
        public void Groups_AreCreatedReadUpdatedAndDeleted_InTheirOwnDirectory()
        {
            string[] columns = { "@pIDX", "@pGROUP_NM", "@pEMAIL", "@pDESCRIPTION" };
            Assert.Equal("1", AlarmInfoManager.CreateGroupIdx());
            Assert.True(AlarmInfoManager.UpdateGroup(Table(columns,
                new object[] { "1", "guards", "guards@example.com", "night shift" },
                new object[] { "2", "admins", "admins@example.com", "all rights" }), false));
            // The same group name may exist in both stores; idx 3 goes to the directory, so the
            // next free idx is 4.
            Assert.True(AlarmInfoManager.UpdateGroup(Table(columns, new object[] { "3", "guards", "corp@example.com", "directory group" }), true));
            Assert.Equal("4", AlarmInfoManager.CreateGroupIdx());

            Assert.Equal(new[] { "guards", "admins" }, Column(AlarmInfoManager.GetAllGroups(false), "GROUP_NM"));
            Assert.Equal("night shift", AlarmInfoManager.GetGroupByGroupName("guards", false).Rows[0]["DESCRIPTION"]);
            // The flag picks which of the two guards groups is read.
            Assert.Equal("directory group", AlarmInfoManager.GetGroupByGroupName("guards", true).Rows[0]["DESCRIPTION"]);

            // Rewriting idx 2 replaces its email.
            Assert.True(AlarmInfoManager.UpdateGroup(Table(columns, new object[] { "2", "admins", "root@example.com", "all rights" }), false));
            Assert.Equal("root@example.com", AlarmInfoManager.GetGroupByGroupName("admins", false).Rows[0]["EMAIL"]);

            Assert.True(AlarmInfoManager.DeleteGroup(new[] { "1" }, false));
            Assert.True(AlarmInfoManager.DeleteGroup(new[] { "3" }, true));
            Assert.Equal(new[] { "admins" }, Column(AlarmInfoManager.GetAllGroups(false), "GROUP_NM"));
            Assert.Empty(AlarmInfoManager.GetAllGroups(true).Rows);
        }

        [Fact]
        public void Permissions_AreSavedPerUserAndDevice_AndReadBack()
        {
            // Actions are seeded with raw SQL so GetAllActions has rows to list.
            Execute("INSERT INTO actions (IDX, NAME) VALUES (@p0, @p1), (@p2, @p3)", 1, "Acknowledge", 2, "Archive");
            var alice = new PermissionInfo { Idx = "1", Actions = { { "Acknowledge", true }, { "Archive", false } } };
            alice.Devices["mac-a"] = new List<PKey> { new PKey { Key = "View", Value = true } };
            alice.Devices["mac-b"] = new List<PKey> { new PKey { Key = "View", Value = false } };
            var bob = new PermissionInfo { Idx = "2", Actions = { { "Acknowledge", false } } };

            // UpdatePermissionEx takes the group selector as its second argument; GetPermissionEx,
            // below and in the next test, takes it as its third.
            Assert.True(AlarmInfoManager.UpdatePermissionEx(new List<PermissionInfo> { alice, bob }, false, false));

            Assert.Equal(new[] { "Acknowledge", "Archive" }, Column(AlarmInfoManager.GetAllActions(), "NAME"));
            DataTable rows = AlarmInfoManager.GetPermissionEx("1", false, false);
            // One row holds the action set under an empty DeviceId, followed by one row per
            // device.
            Assert.Equal(new[] { "", "mac-a", "mac-b" }, Column(rows, "DeviceId"));
            // Actions are stored as a JSON object of name to flag, device keys as a JSON array of
            // Key and Value pairs.
            Assert.Equal("{\"Acknowledge\":true,\"Archive\":false}", rows.Rows[0]["Permission"]);
            Assert.Equal("[{\"Key\":\"View\",\"Value\":true}]", rows.Rows[1]["Permission"]);
            // Bob has actions but no devices, so only the action row exists.
            Assert.Single(AlarmInfoManager.GetPermissionEx("2", false, false).Rows);
            // The second GetPermissionEx flag selects a separate set, empty here.
            Assert.Empty(AlarmInfoManager.GetPermissionEx("1", true, false).Rows);
            // Saving permissions also writes the UsersUpdatedAt settings key.
            Assert.NotNull(AlarmInfoManager.GetSimpleData("UsersUpdatedAt"));
        }

        [Fact]
        public void GetPermissionEx_KeepsAUsersRowsApartFromAGroupsOfTheSameId()
        {
            var user = new PermissionInfo { Idx = "3", Actions = { { "Acknowledge", true } } };
            var group = new PermissionInfo { Idx = "3", Actions = { { "Acknowledge", false } } };

            Assert.True(AlarmInfoManager.UpdatePermissionEx(new List<PermissionInfo> { user }, false, false));
            Assert.True(AlarmInfoManager.UpdatePermissionEx(new List<PermissionInfo> { group }, true, false));

            Assert.Equal("{\"Acknowledge\":true}", AlarmInfoManager.GetPermissionEx("3", false, false).Rows[0]["Permission"]);
            // User 3 and group 3 share an id, yet each read returns its own action set.
            Assert.Equal("{\"Acknowledge\":false}", AlarmInfoManager.GetPermissionEx("3", false, true).Rows[0]["Permission"]);
        }

        [Fact]
        public void GetAlarmUsers_ListsTheSubscribers()
        {
            // Rows go in as 2:5 then 1:3 and are expected back as 1:3 then 2:5.
            Execute("INSERT INTO alarm_user (USER_IDX, ALARM_TYPE) VALUES (@p0, @p1), (@p2, @p3)", 2, 5, 1, 3);

            DataTable subscribers = AlarmInfoManager.GetAlarmUsers();

            Assert.Equal(new[] { "1:3", "2:5" }, subscribers.Rows.Cast<DataRow>().Select(row => row["USER_IDX"] + ":" + row["ALARM_TYPE"]).ToArray());
        }

        [Fact]
        public void TwitterAccount_IsSavedReadAndDeleted()
        {
            Assert.True(AlarmInfoManager.SaveTwitterInformation(new TwitterInfo { Id = 1, UserName = "old", Token = "t0", TokenSecret = "s0" }));
            // Saving a second account replaces the first, so only id 2 remains.
            Assert.True(AlarmInfoManager.SaveTwitterInformation(new TwitterInfo { Id = 2, UserName = "alarms", Token = "t1", TokenSecret = "s1" }));

            TwitterInfo saved = Assert.Single(AlarmInfoManager.GetAllTwitterInfo());
            Assert.Equal((2, "alarms", "t1", "s1"), (saved.Id, saved.UserName, saved.Token, saved.TokenSecret));

            // Delete takes no id and removes the saved account.
            Assert.True(AlarmInfoManager.DeleteTwitterInformation());
            Assert.Empty(AlarmInfoManager.GetAllTwitterInfo());
        }
    }
}
