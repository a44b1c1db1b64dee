/*
 * Request for GetRegisteredItem, naming an item by ECM type and source item ID.
 */
namespace Talnelio.Common.SPS2007LinkResolverService
{
    using System.Runtime.Serialization;
    
    [DataContract]
    public class GetUrlRequest
    {
        [DataMember]
        public string EcmType { get; set; }

        [DataMember]
        public string SourceItemId { get; set; }
    }
}
