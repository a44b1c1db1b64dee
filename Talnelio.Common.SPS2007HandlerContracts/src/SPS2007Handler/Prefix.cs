/*
 * Data contract pairing a name with a PrefixType, holding no logic.
 */
using System.Runtime.Serialization;

namespace Talnelio.Common.SPS2007Handler
{
	[DataContractAttribute]
   public class Prefix
   {
	   [DataMember]
	   public string Name { get; set; }
	   [DataMember]
	   public PrefixType PrefixType { get; set; }
   }
}
