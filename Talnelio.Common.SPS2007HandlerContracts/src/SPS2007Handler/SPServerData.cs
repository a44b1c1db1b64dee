/*
 * Describes one server as a data contract: address, names, id, role and version, with virtual
 * members that derived types may override.
 */
using System.Runtime.Serialization;

namespace Talnelio.Common.SPS2007Handler
{
    [DataContract]
    public class SPServerData
    {
        [DataMember]
        public virtual string Address { get; set; }
        [DataMember]
        public virtual string Name { get; set; }
        [DataMember]
        public virtual string DisplayName { get; set; }

        [DataMember]
        public virtual System.Guid Id { get; set; }
        [DataMember]
        public virtual string Role { get; set; }
        [DataMember]
        public virtual string Version { get; set; }
    }
}
