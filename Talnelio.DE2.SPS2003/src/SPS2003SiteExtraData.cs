/*
 * Holds the settings of an SPS2003 site and writes and reads them as XML through hand-written
 * IXmlSerializable code. The constructor copies values from an SPS2003Site. WriteXml emits a fixed
 * run of elements from Roles to WebId, and ReadXml reads them back in the same order, skipping
 * optional elements it cannot parse. While reading roles, BuildSecurityRoleFromXml records each
 * role's Mask attribute in RoleToMask. SetRolesContext later needs that map to rebuild
 * permissions, so it must run after ReadXml.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Talnelio.Common.SPS2003Handler;

using Talnelio.Common.Security;

using System.Xml;
using System.Xml.Schema;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common;

namespace Talnelio.DE2.SPS2003
{
    [Serializable]
	public class SPS2003SiteExtraData : IXmlSerializable
	{
		public int TemplateID;
		public List<SecurityRole> Roles;
        /// <summary>
        /// Filled only by BuildSecurityRoleFromXml during ReadXml; it is keyed by the role instance
        /// that was read.
        /// </summary>
        public Dictionary<SecurityRole, ulong> RoleToMask = new Dictionary<SecurityRole, ulong>();
		public string SourceInfoStoreType = String.Empty;
		public string SourceSiteCustomMetaData = string.Empty;
		public string TemplateName = String.Empty;
		public bool IsSPS2003PortalArea = false;
		public string WelcomePageUrl = string.Empty;
		public ushort TimeZone = 0;
		public bool IsPublishingActivated = false;
        public bool IsPublishingInfrastructureActivated = false;
		public int LocaleID = 0;
		public List<TzSPWebPart> WelcomePageWebParts = null;
		public Guid WebId = Guid.Empty;
        public int ConfigurationId=0;

		/// <summary>
		/// Needed by XmlSerializer to create the object before it calls ReadXml.
		/// </summary>
		public SPS2003SiteExtraData()
		{
		}
		public SPS2003SiteExtraData(SPS2003Site site)
		{
			if(site != null)
			{
				this.IsSPS2003PortalArea = site.IsSPS2003PortalArea;
				WelcomePageUrl = site.WelcomePageUrl;
				this.TemplateID = site.TemplateId;
				// Keep the roles only when the site has its own security settings
				bool isSiteSecurityInherited = !site.InheritSecurity;
				// The local flag is true when site.InheritSecurity is false; in that case Roles
				// stays null.
				if (site.Roles != null && isSiteSecurityInherited)
				{
					this.Roles = site.Roles;
				}
				if (site.DeploySource != null)
				{
					// Stores only the short runtime type name of the deploy source's info store,
					// not its full name.
					this.SourceInfoStoreType = site.DeploySource.InfoStore.GetType().Name;
				}
				this.SourceSiteCustomMetaData = site.SourceSiteCustomMetaData;
				this.TimeZone = site.TimeZone;

				// If the site's property set lacks the template-name property, TemplateName stays
				// an empty string.
				if(site.PropertySet[SPS2003InfoStore.SiteTemplateNameProperty.Name] != null)
				{
					this.TemplateName = site.TemplateName;
				}
				if (site.Locale != null)
				{
					this.LocaleID = site.Locale.LanguageId;
				}
				if (site.WebID != Guid.Empty)
				{
					this.WebId = site.WebID;
				}
				// An empty web part list leaves the field null, and WriteXml then writes an empty
				// WelcomePageWebParts element; site.WelcomePageWebParts itself must be non-null.
				if (site.WelcomePageWebParts.Count > 0)
				{
					this.WelcomePageWebParts = site.WelcomePageWebParts;
				}

			    // With no template, ConfigurationId keeps its default of 0.
			    ConfigurationId = site.Template != null ? site.Template.ConfigurationId : ConfigurationId; 
			}
		}

		/// <summary>
		/// For each role that is not an SPRoleDefinition, it rebuilds Permissions from the mask
		/// stored in RoleToMask, using the info store's security. Roles must be non-null and each
		/// such role must have a mask entry, which only ReadXml provides.
		/// </summary>
		internal void SetRolesContext(SPS2003Site site)
		{
			foreach (SecurityRole role in this.Roles)
			{
				SPRoleDefinition rd = role as SPRoleDefinition;
				if (rd == null)
				{
					SecurityPermissionCollection perCollection =
						new SecurityPermissionCollection(site.InfoStore.InfoStoreSecurity.GetAllowedPermissions(site, RoleToMask[role]));
					role.Permissions = perCollection;
				}
			}
		}
		#region IXmlSerializable Members

		/// <summary>
		/// Returning null is the usual IXmlSerializable answer when no schema is supplied.
		/// </summary>
		public XmlSchema GetSchema()
		{
			return null;
		}

		public virtual void ReadXml(XmlReader reader)
		{
			// Skips any nodes before Roles; then ReadStartElement consumes the Roles start tag and
			// stops on its first child.
			reader.ReadToFollowing("Roles");
			this.Roles = new List<SecurityRole>();
			bool roles = true;
			reader.ReadStartElement();
			while (roles)
			{
				if (reader.Name == "SecurityRole")
				{
					// The role's XML was written as escaped text, so ReadString gives back the
					// markup string; empty entries are skipped but their end tag is still
					// consumed.
					string sRole = reader.ReadString();
					if(!string.IsNullOrEmpty(sRole))
					{
						this.Roles.Add(BuildSecurityRoleFromXml(sRole));
					}
					reader.ReadEndElement();
				}
				else
				{
					roles = false;
				}
			}
			// After a non-empty Roles, the reader stops on its end tag. An empty <Roles/> leaves
			// it already on TemplateID.
			if (reader.Name == "Roles")
			{
				reader.ReadEndElement();
			}
			// ReadString reads the TemplateID text and ReadEndElement moves past its end tag.
			string val = reader.ReadString();
			if (val != null)
			{
				this.TemplateID = Int32.Parse(val);
			}
			reader.ReadEndElement();
			// Each optional element from here on is read only if the reader is on it, and any
			// exception is swallowed, so a missing or bad value keeps the field's previous value.
			try
			{
				if (reader.Name == "SourceInfoStoreType")
				{
						string sourceInfoStore = reader.ReadString();
						this.SourceInfoStoreType = sourceInfoStore;
					reader.Read();
				}
			}
			catch { }
			try
			{
				if (reader.Name == "SourceSiteCustomMetaData")
				{
					string temp = reader.ReadString();
					this.SourceSiteCustomMetaData = temp;
					reader.Read();
				}
			}
			catch { }
			try
			{
				if (String.Compare(reader.Name, "TemplateName") == 0)
				{
					this.TemplateName = reader.ReadString();
					reader.Read();
				}
			}
			catch { }
			try
			{
				if (String.Compare(reader.Name, "TimeZone") == 0)
				{
					string sTimeZone = reader.ReadString();
					// WriteXml stores TimeZone as an int; a value outside 0–65535 fails
					// ushort.Parse and is ignored.
					this.TimeZone = ushort.Parse(sTimeZone);
					reader.Read();
				}
			}
			catch { }
			try
			{
				if (String.Compare(reader.Name, "IsSPS2003PortalArea") == 0)
				{
					string sIsSPS2003PortalArea = reader.ReadString();
					this.IsSPS2003PortalArea = Boolean.Parse(sIsSPS2003PortalArea);
					reader.Read();
				}
			}
			catch { }
			try
			{
				if (String.Compare(reader.Name, "WelcomePageUrl") == 0)
				{
					string temp = reader.ReadString();
					this.WelcomePageUrl = temp;
					reader.Read();
				}
			}
			catch { }

			// Jumps forward to the web parts wrapper, which passes over any elements between
			// WelcomePageUrl and it.
			if (reader.Name != "WelcomePageWebParts")
			{
				reader.ReadToFollowing("WelcomePageWebParts");
			}
			this.WelcomePageWebParts = new List<TzSPWebPart>(0);
			// Moves onto the first WelcomePageWebPart, or past the wrapper if it has none, so the
			// loop does not run.
			reader.Read();
			while (reader.Name == "WelcomePageWebPart")
			{
				string webPartXml = reader.ReadString();
				if (!string.IsNullOrEmpty(webPartXml))
				{
					try
					{
						TzSPWebPart webPart;
						// Text that begins with a utf-16 XML declaration, a newline and a
						// TzSPWebPartV3 root is read as V3; all other text is read as V2.
						if (webPartXml.StartsWith("<?xml version=\"1.0\" encoding=\"utf-16\"?>\n<TzSPWebPartV3 "))
						{
							webPart = Talnelio.Common.Utils.DeserializeFromXml<TzSPWebPartV3>(webPartXml);
						}
						else
						{
							webPart = Talnelio.Common.Utils.DeserializeFromXml<TzSPWebPartV2>(webPartXml);
						}

						if (webPart != null)
							this.WelcomePageWebParts.Add(webPart);
					}
					catch (Exception ex)
					{
						// A web part that fails to load is logged and dropped, and the loop goes
						// on to the next one.
						Log.WriteLine(LogLevel.Warning, this, "Failed loading webpart", ex);
					}
				}
				// Moves past the current element's end tag to the next sibling, which ends the
				// loop once the name stops matching.
				reader.Read();
			}
			if (reader.Name == "WelcomePageWebParts")
			{
				reader.ReadEndElement();
			}

			try
			{
				if (String.Compare(reader.Name, "LocaleID") == 0)
				{
					string sLocaleID = reader.ReadString();
					this.LocaleID = Int32.Parse(sLocaleID);
					reader.Read();
				}
			}
			catch { }

			try
			{
				if (String.Compare(reader.Name, "WebId") == 0)
				{
					string sWebId = reader.ReadString();
					// WriteXml uses the "B" format, for example
					// {xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}, which the Guid string constructor
					// accepts.
					this.WebId = new Guid(sWebId);
					reader.Read();
				}
			}
			catch { }

			// Advances one more node past the last field read.
			reader.Read();
		}

        protected SecurityRole BuildSecurityRoleFromXml(string xml)
		{
			// A role with no Mask attribute gets mask 0.
			ulong mask = Talnelio.Common.XmlUtils.GetNodeAttrInt(xml, "Mask", 0ul);
			SecurityRole role = SecurityRole.BuildSecurityRoleFromXml(xml);
			RoleToMask[role] = mask;
			return role;
		}
		/// <summary>
		/// The element order here must match what ReadXml expects: Roles, TemplateID,
		/// SourceInfoStoreType, SourceSiteCustomMetaData, TemplateName, TimeZone,
		/// IsSPS2003PortalArea, WelcomePageUrl, WelcomePageWebParts, LocaleID, WebId.
		/// </summary>
		public virtual void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("Roles");
			if (Roles != null)
			{
				foreach (SecurityRole role in this.Roles)
				{
					writer.WriteStartElement("SecurityRole");
					// Role XML is written as text, so the writer escapes it; ReadXml reads it back
					// with ReadString.
					writer.WriteString(role.GetXml());
					writer.WriteEndElement();
				}
			}
			writer.WriteEndElement();
			writer.WriteStartElement("TemplateID");
			writer.WriteValue(this.TemplateID);
			writer.WriteEndElement();
			writer.WriteStartElement("SourceInfoStoreType");
			writer.WriteValue(SourceInfoStoreType);
			writer.WriteEndElement();
			writer.WriteStartElement("SourceSiteCustomMetaData");
			writer.WriteValue(SourceSiteCustomMetaData);
			writer.WriteEndElement();
			writer.WriteStartElement("TemplateName");
			writer.WriteValue(TemplateName);
			writer.WriteEndElement();
			writer.WriteStartElement("TimeZone");
			// Written as an int; ReadXml parses it back into a ushort.
			writer.WriteValue((int) TimeZone);
			writer.WriteEndElement();
			writer.WriteStartElement("IsSPS2003PortalArea");
			writer.WriteValue(IsSPS2003PortalArea);
			writer.WriteEndElement();
			writer.WriteStartElement("WelcomePageUrl");
			// A null URL is written as an empty string.
			writer.WriteValue(WelcomePageUrl ?? string.Empty);
			writer.WriteEndElement();
			writer.WriteStartElement("WelcomePageWebParts");
			if (WelcomePageWebParts != null)
			{
				foreach (TzSPWebPart webPart in this.WelcomePageWebParts)
				{
					writer.WriteStartElement("WelcomePageWebPart");
					// Each web part is serialized to an XML string and stored as escaped text,
					// which ReadXml checks for a V3 root before deserializing.
					writer.WriteValue(Talnelio.Common.Utils.SerializeToXml(webPart));
					writer.WriteEndElement();
				}
			}
			writer.WriteEndElement();
			writer.WriteStartElement("LocaleID");
			writer.WriteValue(LocaleID);
			writer.WriteEndElement();
			writer.WriteStartElement("WebId");
			writer.WriteValue(WebId.ToString("B"));
			writer.WriteEndElement();
		}
		#endregion
	}
}
