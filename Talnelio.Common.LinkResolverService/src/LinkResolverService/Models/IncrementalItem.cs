/*
 * Settable, serializable implementation of IIncrementalItem with the same fields as
 * IncrementalItemInfo, except that CreatedDate is a string here and a DateTime there.
 */
namespace Talnelio.Common.LinkResolverService.Models
{
    using System.Runtime.Serialization;
    using Talnelio.Common.LinkResolverService.Interfaces;

    [DataContract]
    public class IncrementalItem : IIncrementalItem
    {
        [DataMember]
        public string ListID { get; set; }

        [DataMember]
        public string WebUrl { get; set; }

        [DataMember]
        public string ListUrl { get; set; }

        [DataMember]
        public string ItemID { get; set; }

        [DataMember]
        public string UniqueProp { get; set; }

        [DataMember]
        public string UniquePropVal { get; set; }

        /// <summary>
        /// Being a string, CreatedDate carries no format rule; producer and consumer must agree on
        /// one.
        /// </summary>
        [DataMember]
        public string CreatedDate { get; set; }
    }
}
