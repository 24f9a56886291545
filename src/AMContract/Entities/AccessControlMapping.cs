namespace Garlebex.AMContract.Entities
{
    /// <summary>
    /// The mapping of a card-reader endpoint to a server device.
    /// </summary>
    public class AccessControlMapping
    {
        public int MappingID { get; set; }

        public string Name { get; set; }

        public string Server { get; set; }

        public int LocalId { get; set; }

        public AccessControlMappingDevice Device { get; set; }

        public AccessControlEndpoint Endpoint { get; set; }

        public class AccessControlMappingDevice
        {
            public string MacAddress { get; set; }

            public string Name { get; set; }
        }
    }
}
