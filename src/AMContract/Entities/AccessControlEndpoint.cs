/*
 * Holds a card-reader endpoint's id, address and name as settable properties.
 */
namespace Garlebex.AMContract.Entities
{
    /// <summary>
    /// A card-reader endpoint.
    /// </summary>
    public class AccessControlEndpoint
    {
        public int ID { get; set; }

        public string Address { get; set; }

        public string Name { get; set; }
    }
}
