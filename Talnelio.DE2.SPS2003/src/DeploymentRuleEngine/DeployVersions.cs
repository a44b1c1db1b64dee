/*
 * Data-contract settings for which item versions a deployment carries. A new instance defaults to
 * all versions, a version count of zero, and approved-only switched off.
 */
using System.Runtime.Serialization;

namespace Talnelio.DE2.SPS2003.DeploymentRuleEngine
{
    [DataContract(Name = "DeployVersions", Namespace = "DRE")]
    public class DeployVersions
    {
        public DeployVersions()
        {
            this.OnlyApproved = false;
            this.ItemVersions = DeployItemVersions.All;
            this.NumVersions = 0;
        }

        [DataMember]
        public DeployItemVersions ItemVersions { get; set; }

        [DataMember]
        public int NumVersions { get; set; }

        [DataMember]
        public bool OnlyApproved { get; set; }
    }

}
