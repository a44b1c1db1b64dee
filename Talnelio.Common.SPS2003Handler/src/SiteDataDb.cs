/*
 * Holds one site's ids, URL path, title, language and description as public fields.
 */
using System;

namespace Talnelio.Common.SPS2003Handler
{
	public class SiteDataDb 
	{
		
		public Guid SiteId;
		public Guid VirtualServerId;
		public Guid DatabaseId;
		public string UrlPath;
		public string Title;
		public string Language;
		public string Description;
		
	}
}
