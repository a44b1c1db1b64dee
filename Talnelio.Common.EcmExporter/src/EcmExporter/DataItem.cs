using System;
using System.Xml;
using System.Web;
using Talnelio.Common.ExecutionReport;


namespace Talnelio.Common.EcmExporter
{
	/// <summary>
	/// Represetation of an Item in a remote ECM (Enterprise Content Managemnet) or remote ERP.
	/// This is a Generic form of an item that can be interpreted for filesystem or a specific ECM.
	/// The embedded PropertySet object holds a the remote ECM item metadata.
	/// </summary>
	public class DataItem : Item
	{
		/// <summary>
		/// Short form: no ACL, no recurring support, and empty version and comment strings, so
		/// neither 'dv' nor 'vc' is written.
		/// </summary>
		public DataItem(Folder parent, string name, string href, PropertySet propertySet) : this(parent, name, href, propertySet, null, string.Empty) { }

		public DataItem(Folder parent, string name, string href, PropertySet propertySet, string uid, string parentItemId) : this(parent, name, href, propertySet, uid, parentItemId, null, false) { }

		public DataItem(Folder parent, string name, string href, PropertySet propertySet, string uid, string parentItemId, AccessControlList acl, bool supportRecurring)
			: this(parent, name, string.Empty, string.Empty, href, propertySet, uid, parentItemId, acl, supportRecurring)
		{
		}

		public DataItem(Folder parent, string name, string versions, string versionComments, string href, PropertySet propertySet, string uid, string parentItemId, AccessControlList acl, bool supportRecurring)
			: base(parent, name, href, propertySet)
		{
			// A null uid gets a fresh GUID so every 'dt' element carries a 'uid'. An empty string
			// is kept as given.
			if (uid == null)
				uid = Guid.NewGuid().ToString();
			this.Uid = uid;
			this.ParentItemId = parentItemId;

			this.ACL = acl;

			this.SupportRecurring = supportRecurring;
			this.Versions = versions;
			this.VersionComments = versionComments;
		}

		private string _uid = string.Empty;
		public string Uid
		{
			get { return _uid; }
			private set { _uid = value; }
		}

		private string _parentItemId = string.Empty;
		public string ParentItemId
		{
			get { return _parentItemId; }
			private set { _parentItemId = value; }
		}

		private bool _supportRecurring;
		public bool SupportRecurring
		{
			get { return _supportRecurring; }
			set { _supportRecurring = value; }
		}

		private string _versionComments;
		/// <summary>
		/// For a job/task level versionComments is the the last versioning comment seen during the job/task execution
		/// </summary>
		public string VersionComments
		{
			get { return _versionComments; }
			set { _versionComments = value; }
		}

		private string _versions;
		/// <summary>
		/// For a job/task level version is the last version seen during the job/task execution
		/// </summary>
		public string Versions
		{
			get { return _versions; }
			set { _versions = value; }
		}


		/// <summary>
		/// XML representation of the DataItem instance.
		/// XML element name 'dataItem'; Required attributes: 'name','href','folderRef','propertySet','uid','srec','inheritSecurity';
		/// Optional attributes: 'dv','vc','pitemid'; Sub-items: the ACL, the properties and the attachments.
		/// </summary>
		/// <param name="writer">The XML writer to write to.</param>
		public override void WriteXml(XmlTextWriter writer, IExecutionReport report)
		{
			writer.WriteStartElement("dataItem");
			writer.WriteAttributeString("name", HttpUtility.UrlEncode(Name));
			writer.WriteAttributeString("href", HttpUtility.UrlEncode(this.Href));
			// Parent is dereferenced here, so a DataItem must have a parent folder by the time it
			// is written.
			writer.WriteAttributeString("folderRef", HttpUtility.UrlEncode(this.Parent.Href));
			writer.WriteAttributeString("propertySet", this.PropertySet.Id);
			// 'vc' is only written together with 'dv', so a comment without a version is dropped.
			if (!string.IsNullOrEmpty(this.Versions))
			{
				writer.WriteAttributeString("version", this.Versions);
				if (!string.IsNullOrEmpty(this.VersionComments))
				{
					writer.WriteAttributeString("versionComments", this.VersionComments);
				}
			}
			writer.WriteAttributeString("uid", this.Uid);
			// bool.ToString writes "True" or "False", capitalised.
			writer.WriteAttributeString("srec", this.SupportRecurring.ToString()); //true - false
			writer.WriteAttributeString("inheritSecurity", this.InheritSecurity.ToString());
			if (!string.IsNullOrEmpty(this.ParentItemId))
				writer.WriteAttributeString("pitemid", this.ParentItemId);
			if (ACL != null)
				ACL.WriteXml(writer);
			WritePropertiesXml(writer, report);
			// With no attachments the whole 'attachments' element is left out, not written empty.
			if (_attachments != null && _attachments.Count > 0)
			{
				writer.WriteStartElement("attachments");
				foreach (Attachment attachment in _attachments)
				{
					writer.WriteStartElement("attachment");
					writer.WriteAttributeString("title", attachment.Title);
					writer.WriteAttributeString("id", attachment.Id);
					if (attachment.PhysicalPath != null)
						writer.WriteAttributeString("physicalPath", Utils.UrlEncode(attachment.PhysicalPath));
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}

			writer.WriteEndElement();
		}
	}
}
