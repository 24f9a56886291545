namespace Garlebex.AMContract.Entities
{
    /// <summary>
    /// One entry of a device's permission list.
    /// </summary>
    public class PKey
    {
        public string Key { get; set; }

        public bool Value { get; set; }
    }
}
