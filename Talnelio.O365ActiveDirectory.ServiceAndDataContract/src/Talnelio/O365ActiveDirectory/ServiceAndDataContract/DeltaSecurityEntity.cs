/*
 * Extends SecurityEntity with two flags that mark a change. The base class's data members are sent
 * along with them.
 */
using System.Runtime.Serialization;

namespace Talnelio.O365ActiveDirectory.ServiceAndDataContract
{
    [DataContract]
    public class DeltaSecurityEntity : SecurityEntity
    {
        [DataMember]
        public bool IsDeleted { get; set; }
        [DataMember]
        public bool IsAdded { get; set; }
    }
}
