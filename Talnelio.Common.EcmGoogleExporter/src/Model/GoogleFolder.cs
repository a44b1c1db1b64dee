/*
 * A folder model that passes parent, name, href, property set and an optional access list (null
 * from the four-argument constructor) to the base Folder, clears Id, and can carry a Google
 * TaskList.
 */
using Talnelio.Common.EcmExporter;
using System.Xml.Serialization;
using Google.Apis.Tasks.v1.Data;

namespace Talnelio.Common.EcmGoogleExporter.Model
{
    class GoogleFolder : Folder
	{
		public GoogleFolder(Talnelio.Common.EcmExporter.Folder parent, string name, string href, PropertySet propertySet) : this(parent, name, href, propertySet, null)
		{
			
		}

		public GoogleFolder(Talnelio.Common.EcmExporter.Folder parent, string name, string href,  PropertySet propertySet, AccessControlList acl)
				: base(parent, name, href, propertySet, acl)
		{
			this.Id = string.Empty;
		}

        public TaskList TaskList { get; set; }
	}

}
