/*
 * A plain user record without data contract attributes.
 */
namespace Talnelio.O365ActiveDirectory.ServiceAndDataContract
{
    public class User  
    {   
        public string Id { get; set; }
        public string UserPrincipalName { get; set; }
        public string DisplayName { get; set; }
        public string Title { get; set; }
        public string UserType { get; set; }
    }
}
