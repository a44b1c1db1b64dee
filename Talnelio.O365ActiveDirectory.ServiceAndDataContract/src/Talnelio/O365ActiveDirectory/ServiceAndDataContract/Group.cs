/*
 * A plain group record without data contract attributes.
 */
namespace Talnelio.O365ActiveDirectory.ServiceAndDataContract
{
    public class Group
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string EmailAddress { get; set; }
    }
}
