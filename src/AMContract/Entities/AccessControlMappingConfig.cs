/*
 * Wraps the list of endpoint mappings, which starts empty rather than null.
 */
using System.Collections.Generic;

namespace Garlebex.AMContract.Entities
{
    public class AccessControlMappingConfig
    {
        public List<AccessControlMapping> Items { get; set; } = new List<AccessControlMapping>();
    }
}
