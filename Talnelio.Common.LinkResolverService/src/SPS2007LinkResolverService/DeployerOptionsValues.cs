/*
 * Serializable holder for a single option: the target field name to check for duplicates.
 */
namespace Talnelio.Common.SPS2007LinkResolverService
{
    using System.Runtime.Serialization;

    [DataContract]
    public class DeployerOptionsValues
    {
        [DataMember]
        public string OptionTargetFieldToCheckForDuplicates { get; set; }
    }
}
