using System;
using System.Xml;
using System.Web;
using Talnelio.Common.ExecutionReport;

namespace Talnelio.Common.EcmExporter
{
	/// <summary>
	/// This class represents a remote ECM (Enterprise Content Management) or ERP Item that has binary data to be exported. <br />
	/// This class is a subclass of item that holds main properties of an object that would represent a file in an ECM or ERP. 
	/// </summary>
	public class Document : Item
	{
		/// <summary>
		/// Without an explicit type the document is treated as DocumentType.MailItem.
		/// </summary>
		public Document(Folder parent, string name, string href, PropertySet propertySet, string physicalPath, string version) : this(parent, name, href, propertySet, physicalPath, version, string.Empty, false, false) { }

		public Document(Folder parent, string name, string href, PropertySet propertySet, string physicalPath, string version, string versionComments, bool isCheckedOut, bool isDraft) : this(parent, name, href, propertySet, physicalPath, version, versionComments, isCheckedOut, isDraft, DocumentType.MailItem) { }

		public Document(Folder parent, string name, string href, PropertySet propertySet, string physicalPath, string version, string versionComments, bool isCheckedOut, bool isDraft, DocumentType type) : this(parent, name, href, propertySet, physicalPath, version, versionComments, isCheckedOut, isDraft, type, null) { }

		public Document(Folder parent, string name, string href, PropertySet propertySet, string physicalPath, string version, string versionComments, bool isCheckedOut, bool isDraft, DocumentType type, AccessControlList acl) : base(parent, name, href, propertySet, acl)
		{
			// -1 marks the size as unknown until a caller sets it through the public setter.
			Size = -1;
			PhysicalPath = physicalPath;
			IsCheckedOut = isCheckedOut;
			IsDraft = isDraft;
			Version = version;
			VersionComments = versionComments;
			Type = type;
		}

		/// <summary>
		/// Stores whether this item currently checked out.
		/// </summary>
		private bool _isCheckedOut = false;
		/// <summary>
		/// For an ECM item that supports such, is it currently checked out.
		/// </summary>
		public bool IsCheckedOut
		{
			get { return _isCheckedOut; }
			private set { _isCheckedOut = value; }
		}

		/// <summary>
		/// Stores whether this item currently in draft mode.
		/// </summary>
		private bool _isDraft = false;
		/// <summary>
		/// For an ECM item that supports such, is it currently in draft mode.
		/// </summary>
		public bool IsDraft
		{
			get { return _isDraft; }
			private set { _isDraft = value; }
		}

		/// <summary>
		/// Stores the location to the file that we would need to migrate.
		/// </summary>
		private string _physicalPath = "";
		/// <summary>
		/// The location on the filesystem where the file 
		/// was stored in case it had to be downloaded prior to importing it elsewhere.
		/// </summary>
		public string PhysicalPath
		{
			get { return _physicalPath; }
			set { _physicalPath = value; }
		}

		/// <summary>
		/// Stores the vesion of the file that we would want to migrate. This is ECM specific
		/// </summary>
		private string _version = "";
		/// <summary>
		/// Hold the version of the current ECM item on the server.
		/// That is the current state of the item on the source.
		/// </summary>
		public string Version
		{
			get { return _version; }
			private set { _version = value; }
		}

		private string _versionComments;
		/// <summary>
		/// For a file level versionComments is the version comment for THIS version from the remote eCM.
		/// </summary>
		public string VersionComments
		{
			get { return _versionComments; }
			set { _versionComments = value; }
		}

		/// <summary>
		/// The type of the ECM item
		/// </summary>
		private DocumentType _type = DocumentType.MailItem;
		/// <summary>
		/// Describes the type of ECM item that this object came from.
		/// </summary>
		public DocumentType Type
		{
			get { return _type; }
			private set { _type = value; }
		}


		/// <summary>
		/// Stores the size of the file. A negative value (such as -1) means the size is not known.
		/// </summary>
		private long _size;
		/// <summary>
		/// For files this indicates the size in bytes of the file as downloaded form the ECM.
		/// </summary>
		public long Size
		{
			get { return _size; }
			set { _size = value; }
		}


		/// <summary>
		/// XML representation of the Document instance.
		/// XML element name 'document'; Required attributes: 'name','href','folderRef','physicalPath','propertySet','inheritSecurity';
		/// Optional attributes: 'dv','vc','is_draft','is_checked_out'; Sub-items: the ACL, the properties and the attachments.
		/// </summary>
		/// <param name="writer">The XML writer to write to.</param>
		public override void WriteXml(XmlTextWriter writer, Talnelio.Common.ExecutionReport.IExecutionReport report)
		{
			writer.WriteStartElement("document");
			writer.WriteAttributeString("name", HttpUtility.UrlEncode(Name));
			writer.WriteAttributeString("href", HttpUtility.UrlEncode(this.Href));
			// Parent is dereferenced, so the document must belong to a folder before it is
			// written.
			writer.WriteAttributeString("folderRef", HttpUtility.UrlEncode(this.Parent.Href));
			// 'physicalPath' is always written, even when the path is empty.
			writer.WriteAttributeString("physicalPath", HttpUtility.UrlEncode(this.PhysicalPath));
			writer.WriteAttributeString("propertySet", this.PropertySet.Id);
			// Unlike DataItem, an empty version still writes 'dv'; only null leaves it out. The
			// field defaults to "", but the constructor overwrites it with whatever is passed.
			if (this.Version != null)
			{
				writer.WriteAttributeString("version", this.Version);
				if (!string.IsNullOrEmpty(this.VersionComments))
				{
					writer.WriteAttributeString("versionComments", this.VersionComments);
				}
			}
			// 'is_draft' and 'is_checked_out' appear only when true, so a missing attribute means
			// false. When present, the value is "True".
			if (IsDraft)
				writer.WriteAttributeString("is_draft", this.IsDraft.ToString());
			if (IsCheckedOut)
				writer.WriteAttributeString("is_checked_out", this.IsCheckedOut.ToString());
			writer.WriteAttributeString("inheritSecurity", this.InheritSecurity.ToString());
			if (ACL != null)
				ACL.WriteXml(writer);
			WritePropertiesXml(writer, report);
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
			// Each item is flushed to the underlying stream as soon as its element closes;
			// DataItem.WriteXml does not flush.
			writer.Flush();
		}
	}
}
