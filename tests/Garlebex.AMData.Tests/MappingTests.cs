/*
 * Checks AlarmInfoManager's mapping stores (camera mappings, channel cache, access-control
 * endpoints and mappings, filter sensors) against the database server, each test beginning on
 * tables the base constructor truncated. Writes go in as DataTables built with Table, whose column
 * names carry the @p prefix, and reads are compared row by row through Column or direct field
 * access. Within a test the calls must keep their order: endpoints are stored before mappings are
 * inserted for them, and a device row must exist before a mapping's Device can show its name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Garlebex.AMContract.Entities;
using Xunit;

namespace Garlebex.AMData.Tests
{
    public class MappingTests : DatabaseTest
    {
        private static readonly string[] CameraColumns = { "@pPRIMARY_SERVER", "@pPRIMARY_CAMERA", "@pMATRIX_ID", "@pNAME", "@pSECONDARY_SERVER", "@pSECONDARY_CAMERA" };

        [Fact]
        public void CameraMappings_AreWrittenListedBySearchTypeAndDeleted()
        {
            // Rows differ on purpose: lobby has no matrix id, garage has no secondary server or
            // camera, gate has both.
            Assert.True(AlarmInfoManager.UpdateCameraMappings(Table(CameraColumns,
                new object[] { "mac-a", 1, null, "lobby", "mac-b", 3 },
                new object[] { "mac-a", 2, 7, "garage", null, null },
                new object[] { "mac-c", 1, 8, "gate", "mac-b", 4 })));

            Assert.Equal(new[] { "lobby", "garage", "gate" }, Column(AlarmInfoManager.GetCameraMappings(0), "NAME"));
            // Search type 1 expects only rows with a secondary server (lobby, gate); garage, whose
            // secondary is null, drops out.
            Assert.Equal(new[] { "lobby", "gate" }, Column(AlarmInfoManager.GetCameraMappings(1), "NAME"));
            // Search type 2 expects rows with a matrix id, garage 7 and gate 8; lobby's is null.
            Assert.Equal(new[] { "garage", "gate" }, Column(AlarmInfoManager.GetCameraMappings(2), "NAME"));
            // The camera number separates mappings of one server: mac-a with camera 1 is lobby,
            // with camera 2 garage.
            DataRow lobby = AlarmInfoManager.GetSingleCameraMapping("mac-a", 1).Rows[0];
            Assert.Equal(("mac-b", 3), ((string)lobby["SECONDARY_SERVER"], Convert.ToInt32(lobby["SECONDARY_CAMERA"])));

            // Deletion needs only the two key columns; removing lobby and gate leaves garage
            // alone.
            Assert.True(AlarmInfoManager.DeleteCameraMappings(Table(new[] { "@pPRIMARY_SERVER", "@pPRIMARY_CAMERA" }, new object[] { "mac-a", 1 }, new object[] { "mac-c", 1 })));
            Assert.Equal(new[] { "garage" }, Column(AlarmInfoManager.GetCameraMappings(0), "NAME"));
        }

        [Fact]
        public void ChannelCache_KeepsOneValuePerKey()
        {
            Assert.True(AlarmInfoManager.UpdateChannelCache("server-1", new byte[] { 1, 2 }));
            Assert.True(AlarmInfoManager.UpdateChannelCache("server-2", new byte[] { 3 }));
            // A second write for server-1 replaces its value, so one row with { 4 } is expected,
            // not two.
            Assert.True(AlarmInfoManager.UpdateChannelCache("server-1", new byte[] { 4 }));

            DataTable cache = AlarmInfoManager.GetChannelCache("server-1");
            Assert.Equal(new byte[] { 4 }, (byte[])Assert.Single(cache.Rows.Cast<DataRow>())["DATA_VALUE"]);
            Assert.Equal(new byte[] { 3 }, (byte[])AlarmInfoManager.GetChannelCache("server-2").Rows[0]["DATA_VALUE"]);
        }

        [Fact]
        public void AccessControl_EndpointsAreMappedToServerDevices()
        {
            AlarmInfoManager.UpdateAccessControlEndpoints(new Dictionary<string, string> { { "10.2.0.1:4001", "front reader" }, { "10.2.0.2:4001", "back reader" } });
            // The second call renames the existing address and leaves front reader untouched, so
            // updates merge into the stored set rather than replace it.
            AlarmInfoManager.UpdateAccessControlEndpoints(new Dictionary<string, string> { { "10.2.0.2:4001", "rear reader" } });
            List<AccessControlEndpoint> endpoints = AlarmInfoManager.GetAccessControlEndpoints();
            Assert.Equal(new[] { "front reader", "rear reader" }, endpoints.Select(endpoint => endpoint.Name).ToArray());
            Assert.True(AlarmInfoManager.UpdateDevice(Table(new[] { "@pMAC", "@pNAME", "@pISNEW" }, new object[] { "mac-a", "door server", null })));

            // One mapping is inserted for each endpoint, and the mapped ids come back in endpoint
            // order.
            AlarmInfoManager.InsertAlarmMappings(endpoints);
            Assert.Equal(endpoints.Select(endpoint => endpoint.ID).ToList(), AlarmInfoManager.GetMappedEndpoints());
            AccessControlMappingConfig config = AlarmInfoManager.GetAccessControlMappings();
            foreach (AccessControlMapping mapping in config.Items)
            {
                mapping.Name = "door of " + mapping.Endpoint.Name;
                mapping.Server = "mac-a";
                // LocalId is the endpoint id plus 10 so later checks can tie each mapping to its
                // endpoint.
                mapping.LocalId = mapping.Endpoint.ID + 10;
            }
            Assert.True(AlarmInfoManager.UpdateAccessControlMappings(config));

            AccessControlMapping rear = AlarmInfoManager.GetAccessControlMappings().Items[1];
            // The expected device name is the one UpdateDevice stored for mac-a, the server given
            // to every mapping.
            Assert.Equal(("door of rear reader", "mac-a", "door server", "10.2.0.2:4001", endpoints[1].ID + 10),
                (rear.Name, rear.Device.MacAddress, rear.Device.Name, rear.Endpoint.Address, rear.LocalId));
            AccessControlMapping single = AlarmInfoManager.GetSingleAccessControlMapping("10.2.0.1:4001");
            Assert.Equal(("mac-a", endpoints[0].ID + 10), (single.Server, single.LocalId));

            AlarmInfoManager.DeleteMappingsByEndpoint(new List<int> { endpoints[0].ID });
            Assert.Equal(new List<int> { endpoints[1].ID }, AlarmInfoManager.GetMappedEndpoints());
            // Once its endpoint's mapping is deleted, a lookup by that address yields null instead
            // of throwing.
            Assert.Null(AlarmInfoManager.GetSingleAccessControlMapping("10.2.0.1:4001"));
        }

        [Fact]
        public void UpdateAccessControlMappings_WithAnUnknownId_RollsBackTheWholeSet()
        {
            AlarmInfoManager.UpdateAccessControlEndpoints(new Dictionary<string, string> { { "10.2.0.1:4001", "front reader" } });
            AlarmInfoManager.InsertAlarmMappings(AlarmInfoManager.GetAccessControlEndpoints());
            AccessControlMappingConfig config = AlarmInfoManager.GetAccessControlMappings();
            config.Items[0].Name = "changed";
            // Id 999 matches no stored mapping, which should make the whole update fail.
            config.Items.Add(new AccessControlMapping { MappingID = 999, Name = "unknown" });

            Assert.False(AlarmInfoManager.UpdateAccessControlMappings(config));

            // The rename made alongside the bad item is not kept: the first mapping still has the
            // null name it got on insert.
            Assert.Null(AlarmInfoManager.GetAccessControlMappings().Items[0].Name);
        }

        [Fact]
        public void FilterSensors_AreWrittenAndListed()
        {
            string[] columns = { "@pidx", "@pname", "@pfilter", "@pserver", "@psensor" };
            Assert.True(AlarmInfoManager.UpdateFilterSensorMappings(Table(columns,
                new object[] { 1, "smoke", "f-1", "mac-a", 3 },
                new object[] { 2, "heat", "f-2", "mac-b", 4 })));
            // Writing idx 2 again with sensor 5 replaces its row, while smoke, absent from this
            // table, stays.
            Assert.True(AlarmInfoManager.UpdateFilterSensorMappings(Table(columns, new object[] { 2, "heat", "f-2", "mac-b", 5 })));

            DataTable sensors = AlarmInfoManager.GetAllFilterSensors();
            Assert.Equal(new[] { "smoke:3", "heat:5" }, sensors.Rows.Cast<DataRow>().Select(row => row["name"] + ":" + row["sensor"]).ToArray());
        }
    }
}
