/*
 * A data contract that pairs an old and a new name with a data type string and the SPFieldData
 * serialized with them.
 */
using Talnelio.Common.SPS2007Handler.ContentTypes;
using System.Runtime.Serialization;

namespace Talnelio.Common.SPS2003Handler
{
	[DataContract]
    public class RenamedSiteCol
    {
        [DataMember]
        public string OldName { get; set; }

        [DataMember]
        public string NewName { get; set; }

        [DataMember]
        public string DataType { get; set; }

        [DataMember]
        public SPFieldData SpFieldInfo { get; set; }
    }
}
