/*
 * Data contract pairing a URL with a last-modified DateTime.
 */
using System;
using System.Runtime.Serialization;

namespace Talnelio.Common.SPS2007Handler
{
	[DataContractAttribute]
	public class RS_sWebWithTime
	{
		[DataMember]
		public string Url { get; set; }
		[DataMember]
		public System.DateTime LastModified { get; set; }
	}
}
