/*
 * Pairs a display name with an int LCID, both set by the only constructor.
 */
using System.Runtime.Serialization;

namespace Talnelio.Common.SPS2007Handler
{
	[DataContractAttribute]
   public class TSPLanguage
   {

       public TSPLanguage(string displayName, int lcid)
        {
			DisplayName = displayName;
			LCID = lcid;
        }
		[DataMember]
		public string DisplayName { get; set; }
		[DataMember]
		public int LCID { get; set; }
   }
}
