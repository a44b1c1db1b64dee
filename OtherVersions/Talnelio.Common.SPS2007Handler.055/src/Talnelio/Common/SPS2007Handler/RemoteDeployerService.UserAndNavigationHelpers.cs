/*
 * Static helpers for a remote SharePoint deployer: they turn list schema XML and field metadata
 * into template objects and export decisions, write file version history and status or error
 * results as XML fragments, add and remove users in groups and roles, and read or write publishing
 * navigation inheritance. Each method works on an SPWeb or XML passed in and keeps no state
 * between calls. User addition runs through an HTTP context bound to the web and cleared
 * afterwards. The navigation accessors come in pairs: the Try variants wrap the plain ones so that
 * no exception reaches the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.Linq;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;

using Talnelio.Common;

namespace Talnelio.Common.SPS2007Handler
{
	public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, System.IDisposable
	{

		/// <summary>
		/// A field is exported only if it clears every check in order. Excluded types go first.
		/// Then a field that is neither reorderable nor a count-related lookup is kept only when it
		/// is a read-only user field. Next, fields hidden from list settings are dropped. Finally,
		/// read-only fields other than count-related, user or calculated ones are dropped when they
		/// have no XPath or are hidden.
		/// </summary>
		private static bool IsFieldExportable(SPField field)
		{
			SPFieldLookup lookupField = field as SPFieldLookup;
			bool countRelated = lookupField != null && lookupField.CountRelated;
			SPFieldType fieldType = field.Type;
			switch (fieldType)
			{
			case SPFieldType.Computed:
			case SPFieldType.File:
			case SPFieldType.Recurrence:
			case SPFieldType.Integer:
			case SPFieldType.CrossProjectLink:
			case SPFieldType.AllDayEvent:
				return false;
			}
			if (!field.Reorderable && !countRelated && (!field.ReadOnlyField || fieldType != SPFieldType.User))
			{
				return false;
			}
			if (field.ShowInListSettings == false)
			{
				return false;
			}
			if (field.ReadOnlyField && !countRelated && fieldType != SPFieldType.User && fieldType != SPFieldType.Calculated && (field.XPath == null || field.Hidden))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Loads the XML with external resolution turned off, strips the root's xmlns attribute
		/// when a namespace is present, and returns the root's outer XML with every literal
		/// "&lt;fields&gt;" tag text removed; null or empty input is returned unchanged.
		/// </summary>
		private static string NormalizeXmlNamespace(string xml)
		{
			LogHelper.WriteInfoLog("convertContentTypeXmlFromOldFormat(XML:{0})", new object[] {
				 xml
			});
			if (!string.IsNullOrEmpty(xml))
			{
				XmlDocument document = new XmlDocument();
				document.XmlResolver = null;
				document.LoadXml(xml);
				XmlNode root = document.DocumentElement;
				if (!string.IsNullOrEmpty(root.NamespaceURI))
				{
					LogHelper.WriteInfoLog("ConvertContentTypeXmlFromOldFormat: Fixing namespace URI from \"{0}\" to \"http://schemas.microsoft.com/sharepoint/soap/\"", new object[] {
						 root.NamespaceURI
					 });
					document.DocumentElement.RemoveAttribute("xmlns");
				}
				xml = document.DocumentElement.OuterXml;
				if (xml.IndexOf("<fields>") != -1)
				{
					xml = xml.Replace("<fields>", string.Empty);
				}
			}
			LogHelper.WriteInfoLog("ConvertContentTypeXmlFromOldFormat return value: {0}", new object[] {
				 xml
			 });
			return xml;
		}

		/// <summary>
		/// Puts a Succeeded status element in front of an already formed value fragment.
		/// </summary>
		private static string WrapValueElement(string value)
		{
			return RemoteServiceXmlUtils.CreateElementVal("Status", "Succeeded") + value;
		}

		private static string ExceptionToXml(Exception exception)
		{
			if (exception is COMException)
			{
				COMException comException = (COMException) exception;
				// X8 prints the HRESULT as eight hex digits in two's complement, so ErrorCode
				// -2147024891 becomes "80070005".
				return RemoteServiceXmlUtils.CreateElementVal("Status", "ErrCode: " + comException.ErrorCode.ToString("X8")) + RemoteServiceXmlUtils.CreateElementVal(StringResolver.GetString(64657), comException.Message);
			}
			// Non-COM exceptions lose their message and report only a generic failure.
			return RemoteServiceXmlUtils.CreateElementVal("Status", "Failed") + RemoteServiceXmlUtils.CreateElementVal(StringResolver.GetString(64657), "Unknown failure");
		}

		private static string ErrorToXml(ErrorCodeAndString error)
		{
			return RemoteServiceXmlUtils.CreateElementVal("Status", "ErrCode: " + error.ErrorCode.ToString("X8")) + RemoteServiceXmlUtils.CreateElementVal(StringResolver.GetString(64657), error.ErrorString);
		}

		private static string BuildAbsoluteUrl(SPWeb web, string relativeUrl)
		{
			return web.Url + "/" + relativeUrl;
		}

		private static void WriteFileInfo(SPFile file, XmlWriter writer, SPWeb web)
		{
			DateTime modified;
			// With no version history the creation time is used; otherwise the last-modified time
			// stands for the current version.
			if (file.Versions.Count == 0)
			{
				modified = SPDateTimeUtils.ConvertToSPDateTime(file.TimeCreated, web.RegionalSettings.TimeZone);
			}
			else
			{
				modified = SPDateTimeUtils.ConvertToSPDateTime(file.TimeLastModified, web.RegionalSettings.TimeZone);
			}
			SPUser author = file.Author;
			// ModifiedBy stands in when Author is null; if both are null, createdBy is written as
			// an empty string.
			if (author == null)
				author = file.ModifiedBy;
			// The current version is written first as its own element, then one element follows
			// for each history entry, so a file with two history versions produces three elements.
			writer.WriteStartElement("version");
			writer.WriteAttributeString("m", StringResolver.GetString(64713) + file.MajorVersion + "." + file.MinorVersion);
			writer.WriteAttributeString("url", BuildAbsoluteUrl(web, file.Url));
			writer.WriteAttributeString("modified", modified.ToString());
			writer.WriteAttributeString("createdBy", author != null ? author.LoginName : string.Empty);
			writer.WriteAttributeString("size", file.Length.ToString());
			writer.WriteAttributeString("checkinComment", file.CheckInComment);
			writer.WriteEndElement();
			foreach (SPFileVersion version in file.Versions)
			{
				modified = SPDateTimeUtils.ConvertToSPDateTime(version.Created, web.RegionalSettings.TimeZone);
				writer.WriteStartElement("version");
				writer.WriteAttributeString("m", version.VersionLabel);
				writer.WriteAttributeString("url", BuildAbsoluteUrl(web, version.Url));
				writer.WriteAttributeString("modified", modified.ToString());
				writer.WriteAttributeString("createdBy", version.CreatedBy != null ? version.CreatedBy.LoginName : string.Empty);
				writer.WriteAttributeString("size", version.Size.ToString());
				writer.WriteAttributeString("checkinComment", version.CheckInComment);
				writer.WriteEndElement();
			}
		}

		private static SPFile GetFileByUrl(SPWeb web, string url)
		{
			// For catalog URLs, the search for the next slash starts 13 characters after the
			// match, and everything after that slash is kept. For "/_catalogs/masterpage/a.master"
			// the slash sits at 21, so "a.master" is passed to GetFile. Other URLs are passed as
			// they are.
			int index = url.IndexOf("/_catalogs/");
			if (index != -1)
			{
				index = url.IndexOf('/', index + 13);
			}
			string fileUrl;
			if (index != -1)
			{
				fileUrl = url.Substring(index + 1);
			}
			else
			{
				fileUrl = url;
			}
			return web.GetFile(fileUrl);
		}

		private static void RemoveUserFromRole(SPWeb web, string roleName, string loginName)
		{
			// The role is looked up twice, and Update persists the removal.
			web.Roles[roleName].Users.Remove(loginName);
			web.Roles[roleName].Update();
		}

		private static void AddUserToGroup(SPWeb web, string groupName, string userName, string loginName, string email, string notes)
		{
			// A missing group is reported as a NullReferenceException carrying a formatted message
			// with the group name and web URL.
			SPGroup group = web.SiteGroups[groupName];
			
			if (group == null)
				throw new NullReferenceException(string.Format(StringResolver.GetString(64817), groupName, web.Url));
			
			try
			{
				// The reflective path is tried first. Any exception, including a
				// TargetInvocationException from the invoked method, falls through to the public
				// Users.Add with the same details.
				AddUserToCollection(web, group.Users, loginName, email, userName, notes);
				group.Update();
			}
			catch
			{
				LogHelper.WriteInfoLog("Trying added existing user in group: {0} - and failed, fail modify SPGroup", new object[] {
						 group.Name
					 });
				group.Users.Add(loginName, email, userName, notes);
				group.Update();
			}
			LogHelper.WriteInfoLog("User success added to group ", new object[] {});
		}
		
		private static void AddUserToCollection(SPWeb web, SPUserCollection users, string loginName, string email, string userName, string notes)
		{
			try
			{
				// The web is bound to the HTTP context before EnsureUser and the reflective call,
				// and the finally block clears it even when either of them throws.
				SharePointUtils.SetHttpContextWeb(web);
				// Invokes SPUserCollection's non-public instance AddUser with an empty user-info
				// array and a one-element user array.
				MethodInfo method = typeof(SPUserCollection).GetMethod("AddUser", BindingFlags.NonPublic | BindingFlags.Instance);
				SPUserInfo[] userInfos = Talnelio.Common.Collection.EmptyArray<SPUserInfo>.Instance;
				SPUser[] user = new SPUser[1];
				// The login is mapped before EnsureUser, and the returned user's email, name and
				// notes are set before it is added.
				loginName = SharePointUtils.ResolveUrlMapping(loginName);
				user[0] = web.EnsureUser(loginName);
				user[0].Email = email;
				user[0].Name = userName;
				user[0].Notes = notes;
				method.Invoke(users, new object[] {userInfos, user});
			}
			finally
			{
				SharePointUtils.ClearHttpContext();
			}

		}

		private static void RemoveUserFromGroup(SPWeb web, string groupName, string loginName)
		{
			SPGroup group = web.SiteGroups[groupName];
			if (group == null)
				throw new NullReferenceException(string.Format(StringResolver.GetString(64817), groupName, web.Url));
			group.Users.Remove(loginName);
			group.Update();
		}

		private static RSListTemplate ParseListTemplate(Guid featureId, XmlNode templateNode, XmlNode schemaNode, uint language)
		{
			// Missing attributes take these defaults: -1 for numeric IDs, false for flags, and
			// true for FolderCreation.
			RSListTemplate template = new RSListTemplate() { Name = XmlConvert.DecodeName(XmlUtils.GetNodeAttrStr(templateNode, "Name")), DisplayName = XmlUtils.GetNodeAttrStr(templateNode, "DisplayName"), ServerTemplate = XmlUtils.GetNodeAttrInt(templateNode, "ID", -1), BaseType = XmlUtils.GetNodeAttrInt(templateNode, "BaseType", -1), IsHidden = XmlUtils.GetNodeAttrBool(templateNode, "Hidden", false), IsHiddenList = XmlUtils.GetNodeAttrBool(templateNode, "HiddenList", false), IsUnique = XmlUtils.GetNodeAttrBool(templateNode, "Unique", false), RootWebOnly = XmlUtils.GetNodeAttrBool(templateNode, "RootWebOnly", false), AllowFolderCreation = XmlUtils.GetNodeAttrBool(templateNode, "FolderCreation", true), IsCatalog = XmlUtils.GetNodeAttrBool(templateNode, "Catalog", false), EnableQuickLaunch = XmlUtils.GetNodeAttrBool(templateNode, "OnQuickLaunch", false), FeatureId = featureId, Language = (int)language };
			int draftVisibility = XmlUtils.GetNodeAttrInt(templateNode, "DefaultDraftVisibility", -1);
			// -1 marks a missing DefaultDraftVisibility, which leaves the template's own value
			// untouched.
			if (draftVisibility != -1)
			{
				template.DraftVisibilityType = draftVisibility;
			}
			if (schemaNode != null)
			{
				List<string> contentTypeIds = new List<string>();
				// The "//" path searches the whole owning document, not just schemaNode, and only
				// the children of the first match are read.
				XmlNodeList contentTypeRefs = schemaNode.SelectNodes("//ContentTypeRefs");
				if (contentTypeRefs != null && contentTypeRefs.Count > 0)
				{
					foreach (XmlNode contentTypeRef in contentTypeRefs[0].ChildNodes)
					{
						if (contentTypeRef.Attributes != null)
						{
							if (contentTypeRef.Attributes[StringResolver.GetString(9326)] != null)
							{
								contentTypeIds.Add(contentTypeRef.Attributes[StringResolver.GetString(9326)].Value);
							}
						}
					}
				}
				template.ContentTypesId = contentTypeIds;
				template.Title = XmlUtils.GetNodeAttrStr(schemaNode, "Title");
				string url = XmlUtils.GetNodeAttrStr(schemaNode, "Url");
				// For BaseType 1 the title doubles as the URL.
				template.Url = template.BaseType == 1 ? template.Title : url;
				template.EnableVersioning = XmlUtils.GetNodeAttrBool(schemaNode, "Versioning", false);
				template.EnableContentTypes = XmlUtils.GetNodeAttrBool(schemaNode, StringResolver.GetString(49770), false);
				template.RequireCheckOut = XmlUtils.GetNodeAttrBool(schemaNode, "VersioningWithCheckout", false);
				bool approval = XmlUtils.GetNodeAttrBool(schemaNode, "Approval", false);
				bool draftVersioning = XmlUtils.GetNodeAttrBool(schemaNode, "DraftVersioning", false);
				// Moderation is only ever switched on here, never explicitly set to false.
				if (approval || draftVersioning)
				{
					template.EnableModeration = true;
				}
				XmlNode attachmentsNode = schemaNode.SelectSingleNode("//Id/Value");
				bool disableAttachments;
				// An unparsable or missing value falls back to disabling attachments for base
				// types 1 and 4 only.
				if (bool.TryParse(attachmentsNode != null ? attachmentsNode.Value : null, out disableAttachments))
				{
					template.DisableAttachments = disableAttachments;
				}
				else
				{
					template.DisableAttachments = template.BaseType == 1 || template.BaseType == 4;
				}
				// When the node is present but does not parse as a boolean, FolderCreation keeps
				// its prior value. When the node is missing or empty, it becomes true.
				if (template.AllowFolderCreation)
				{
					XmlNode folderCreationNode = schemaNode.SelectSingleNode(StringResolver.GetString(49757));
					if ((folderCreationNode != null) && (!string.IsNullOrEmpty(folderCreationNode.Value)))
					{
						bool folderCreation;
						if (bool.TryParse(folderCreationNode.Value, out folderCreation))
						{
							template.FolderCreation = folderCreation;
						}
					}
					else
					{
						template.FolderCreation = true; // set to default value
					}
				}
				// The unqualified path is tried first; if nothing matches, the same path is
				// retried with the SOAP 2003 namespace bound to s2.
				XmlNode fieldNode = schemaNode.SelectSingleNode("//Field[ShowInListSettings='NotSet']");
				if (fieldNode == null)
				{
					XmlNamespaceManager namespaceManager = new XmlNamespaceManager(new NameTable());
					namespaceManager.AddNamespace("s2", "http://schemas.microsoft.com/sharepoint/soap/2003/");
					fieldNode = schemaNode.SelectSingleNode("//s2:Field[ShowInListSettings='NotSet']", namespaceManager);
				}
				if (fieldNode != null)
				{
					template.FieldsXml = fieldNode.OuterXml;
				}
			}
			return template;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool GetInheritNavigation(SPWeb web)
		{
			// Returns false for non-publishing webs and on any exception, which is logged. Close
			// runs in finally whenever a publishing web was obtained.
			PublishingWeb publishingWeb = null;
			try
			{
				publishingWeb = PublishingWeb.GetPublishingWeb(web);
				if (publishingWeb != null)
				{
					return publishingWeb.InheritCurrentNavigation;
				}
				return false;
			}
			catch (Exception ex)
			{
				Log.WriteLine("", StringResolver.GetString(49865), new object[] { ex });
				return false;
			}
			finally
			{
				if (publishingWeb != null)
					publishingWeb.Close();
			}
		}

		private static void SetInheritNavigation(SPWeb web, bool inherit)
		{
			PublishingWeb publishingWeb = null;
			try
			{
				// Update runs only for publishing webs. Exceptions are logged and swallowed, so
				// callers cannot tell whether the change was saved.
				publishingWeb = PublishingWeb.GetPublishingWeb(web);
				if (publishingWeb != null)
				{
					publishingWeb.InheritCurrentNavigation = inherit;
					publishingWeb.Update();
				}
				return;
			}
			catch (Exception ex)
			{
				Log.WriteLine("", StringResolver.GetString(49976), new object[] { ex });
				return;
			}
			finally
			{
				if (publishingWeb != null)
					publishingWeb.Close();
			}

		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool TryGetInheritNavigation(SPWeb web)
		{
			// Catches anything that escapes GetInheritNavigation as a call, and yields false after
			// logging it.
			try
			{
				return GetInheritNavigation(web);
			}
			catch (Exception ex)
			{
				Log.WriteLine("", StringResolver.GetString(50039), new object[] { ex });
				return false;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void TrySetInheritNavigation(SPWeb web, bool inherit)
		{
			// Logs and discards any failure from the set call, so the web may be left with its
			// previous setting.
			try
			{
				SetInheritNavigation(web, inherit);
			}
			catch (Exception ex)
			{
				Log.WriteLine("", StringResolver.GetString(49990), new object[] { ex });
			}
		}

	}
}
