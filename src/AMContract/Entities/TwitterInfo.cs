/*
 * Holds one account's id, user name, token and token secret as settable properties.
 */
namespace Garlebex.AMContract.Entities
{
    public class TwitterInfo
    {
        public int Id { get; set; }

        public string UserName { get; set; }

        public string Token { get; set; }

        public string TokenSecret { get; set; }
    }
}
