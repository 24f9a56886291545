/*
 * Carries one phone carrier: its id, name, e-mail and lookup key.
 */
namespace Garlebex.AMContract.Entities
{
    public class PhoneCarrierInfo
    {
        public int Id { get; set; }

        public string Carrier { get; set; }

        public string Email { get; set; }

        public string Key { get; set; }
    }
}
