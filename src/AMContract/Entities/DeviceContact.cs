namespace Garlebex.AMContract.Entities
{
    public class DeviceContact
    {
        public int Idx { get; set; }

        public string FullName { get; set; }

        public string Phone { get; set; }

        public string Email { get; set; }

        public int CarrierId { get; set; }

        /// <summary>
        /// The e-mail address of the phone's carrier.
        /// </summary>
        public string PhoneEmail { get; set; }
    }
}
