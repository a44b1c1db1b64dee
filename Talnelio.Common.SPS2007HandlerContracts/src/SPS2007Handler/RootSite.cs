/*
 * Serializable description of a site: URL, title, database name, three Guid identifiers and both
 * an int LCID and a language-code string. Unset Guids stay Guid.Empty.
 */
using System;
using System.Runtime.Serialization;

namespace Talnelio.Common.SPS2007Handler
{
	[DataContractAttribute]
	public class RootSite
	{
		[DataMember]
		public string Url { get; set; }
		[DataMember]
		public Guid Id { get; set; }
		[DataMember]
		public Guid RootSiteId { get; set; }
		[DataMember]
		public Guid VirtualServerID { get; set; }
		[DataMember]
		public string Title { get; set; }
		[DataMember]
		public string SiteDbName { get; set; }
		[DataMember]
		public int LCID { get; set; }
		[DataMember]
		public string DefaultLanguagecode{ get; set; }
	}
}
