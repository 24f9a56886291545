using System.Collections.Generic;

namespace Garlebex.AMContract.Entities
{
    /// <summary>
    /// The permissions of one user or group: its actions, and a permission list for each device.
    /// </summary>
    public class PermissionInfo
    {
        public string Idx { get; set; }

        /// <summary>
        /// Action name to whether it is allowed.
        /// </summary>
        public Dictionary<string, bool> Actions { get; set; } = new Dictionary<string, bool>();

        /// <summary>
        /// The permission list of each device, by the device's id.
        /// </summary>
        public Dictionary<string, List<PKey>> Devices { get; set; } = new Dictionary<string, List<PKey>>();

        /// <summary>
        /// The permission lists keyed by the device's id as text, one saved row each.
        /// </summary>
        public Dictionary<string, List<PKey>> GetDevicesString()
        {
            return Devices;
        }
    }
}
