/*
 * Static helpers used by the deployment service. They choose which list fields are carried over
 * and strip member ids and the root namespace from content-type XML. They also build the Type and
 * ErrorString XML fragments for replies, write a file's version history, and add or remove users
 * in site groups and roles. Finally they turn list template XML into an RSListTemplate and read or
 * set publishing navigation on a web. None of them keeps state between calls; each works only on
 * the SPWeb, field, file or XML nodes it is given.
 */
#pragma warning disable 1591

namespace Talnelio.Common.SPS2007Handler
{
	using Common;
	using Common.Interop.WinApi;
	using Common.LinkResolver;
	using Common.SPS2007LicenseService;
	using Microsoft.SharePoint;
	using Microsoft.SharePoint.Administration;
	using Microsoft.SharePoint.Publishing;
	using Microsoft.SharePoint.Taxonomy;
	using Microsoft.SharePoint.WebControls;
	using System;
	using System.Collections.Generic;
	using System.DirectoryServices;
	using System.DirectoryServices.ActiveDirectory;
	using System.IO;
	using System.Net.Security;
	using System.Reflection;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;
	using System.ServiceModel;
	using System.ServiceModel.Configuration;
	using System.ServiceModel.Description;
	using System.Web;
	using System.Xml;
	using System.Xml.XPath;
	using Talnelio.Common.Net3;
	using Talnelio.Common.SPOMigration.ServiceAndDataContract;

	public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
	{
		/// <summary>
		/// Returns whether a field is taken along, testing rules in order. Computed, file,
		/// recurrence, integer, cross-project-link and all-day-event fields are always excluded. A
		/// non-reorderable field passes only if it is a count-related lookup or a read-only user
		/// field. A field hidden from list settings is excluded. Writable or count-related fields
		/// are included. A read-only user or calculated field is included, and any other read-only
		/// field only if it has an XPath and is not hidden. For example, a read-only,
		/// non-reorderable text field stops at the second test and returns false.
		/// </summary>
		private static bool IsFieldIncluded(SPField fld)
		{
			SPFieldLookup fieldLookup = fld as SPFieldLookup;

			bool countRelated = fieldLookup != null && fieldLookup.CountRelated;

			SPFieldType fieldType = fld.Type;

			if (fieldType == SPFieldType.Computed
				|| fieldType == SPFieldType.File
				|| fieldType == SPFieldType.Recurrence
				|| fieldType == SPFieldType.Integer
				|| fieldType == SPFieldType.CrossProjectLink
				|| fieldType == SPFieldType.AllDayEvent)
				return false;

			if (!fld.Reorderable && !countRelated && !(fld.ReadOnlyField && fieldType == SPFieldType.User)) return false;

			if (fld.ShowInListSettings == false) return false;

			if (!fld.ReadOnlyField || countRelated) return true;

			if (fieldType == SPFieldType.User || fieldType == SPFieldType.Calculated) return true;

			return fld.XPath != null && !fld.Hidden;
		}

		/// <summary>
		/// В некоторых случаях в MOSS контент тайпы р одержат xml определение с ид членов развернутое из шаблона.
		/// Данные идентификаторы мигрируют вместе с контент тайпом и приводят к ошибкам. Поэтому мы их удаляем.
		/// </summary>
		private static string NormalizeXml(string str)
		{
			LogHelper.LogInfo(StringTable.zm(56394), new object[] { str });

			// Null or empty input skips parsing and is logged and returned unchanged. Malformed
			// XML makes LoadXml throw, and that exception reaches the caller.
			if (!string.IsNullOrEmpty(str))
			{
				XmlDocument doc = new XmlDocument();
				// With no resolver, loading does not fetch external DTDs or entities.
				doc.XmlResolver = null;
				XmlNode fields;

				doc.LoadXml(str);
				fields = doc.DocumentElement;

				if (!string.IsNullOrEmpty(fields.NamespaceURI))
				{
					LogHelper.LogInfo("Resetting namespace uri on node: {0}", new object[] { fields.NamespaceURI });
					doc.DocumentElement.RemoveAttribute("xmlns");
				}

				// Only the root element's markup is kept, so an XML declaration or anything
				// outside the root is dropped.
				str = doc.DocumentElement.OuterXml;

				// Removes every occurrence of this exact attribute text. Other index values or
				// different spacing are left as they are.
				if (str.IndexOf(" ma:index=\"8\"") != -1)
				{
					str = str.Replace(" ma:index=\"8\"", string.Empty);
				}
			}

			LogHelper.LogInfo(StringTable.zm(56616), new object[] { str });

			return str;
		}

		/// <summary>
		/// The Type element is prepended as a sibling of the given XML, not wrapped around it.
		/// </summary>
		private static string WrapInStatusElement(string xml)
		{
			return RemoteServiceXmlUtils.CreateElementVal(RootNames.Type, StringTable.zm(41961)) + xml;
		}

		/// <summary>
		/// Only a COMException carries its own details into the reply. For example, ErrorCode 0x1F
		/// gives the type "Message: 0000001F" with the exception's message. Any other exception
		/// gets the fixed type "Exception" and a fixed error string, without its own message.
		/// </summary>
		private static string BuildExceptionXml(Exception ex)
		{
			COMException cex = ex as COMException;
			if (cex == null)
				return RemoteServiceXmlUtils.CreateElementVal(RootNames.Type, "Exception") +
					   RemoteServiceXmlUtils.CreateElementVal(RootNames.ErrorString, StringTable.zm(56680));

			return RemoteServiceXmlUtils.CreateElementVal(RootNames.Type,
					   "Message: " + cex.ErrorCode.ToString("X8")) +
				   RemoteServiceXmlUtils.CreateElementVal(RootNames.ErrorString, cex.Message);
		}

		/// <summary>
		/// Uses the same "Message: " plus eight hex digit format as the COM branch of
		/// BuildExceptionXml, so callers see one shape for both error sources.
		/// </summary>
		private static string BuildErrorCodeXml(ErrorCodeAndString errAndString)
		{
			return RemoteServiceXmlUtils.CreateElementVal(RootNames.Type,
					   "Message: " + errAndString.ErrorCode.ToString("X8")) +
				   RemoteServiceXmlUtils.CreateElementVal(RootNames.ErrorString,
					   errAndString.ErrorString);
		}

		private static string CombineWebUrl(SPWeb web, string url)
		{
			// Plain concatenation with no slash trimming, so the url is expected to be relative to
			// the web.
			return web.Url + "/" + url;
		}

		private static void WriteFileVersions(SPFile file, XmlWriter wr, SPWeb web)
		{
			DateTime created;

			// The current version is written first. With no history, its date is the file's
			// creation time. Otherwise the current version came into being at the last
			// modification, so that time is used.
			if (file.Versions.Count == 0)
			{
				created = SPDateTimeUtils.ConvertToSPDateTime(
					file.TimeCreated,
					web.RegionalSettings.TimeZone);
			}
			else
			{
				created = SPDateTimeUtils.ConvertToSPDateTime(
					file.TimeLastModified,
					web.RegionalSettings.TimeZone);
			}

			// Falls back to the modifier when the author is not available, and writes an empty
			// CreatedBy when both are null.
			SPUser createdBy = file.Author ?? file.ModifiedBy;

			wr.WriteStartElement("FileVersion");
			wr.WriteAttributeString("VersionLabel", StringTable.zm(56646) +
				file.MajorVersion + "." + file.MinorVersion);
			wr.WriteAttributeString("Url", CombineWebUrl(web, file.Url));
			wr.WriteAttributeString("Created", created.ToString());
			wr.WriteAttributeString("CreatedBy", createdBy != null ? createdBy.LoginName : string.Empty);
			wr.WriteAttributeString("Size", file.Length.ToString());
			wr.WriteAttributeString("CheckInComment", file.CheckInComment);
			wr.WriteEndElement();

			// Earlier versions follow in the order the Versions collection returns them. Their
			// labels come from SharePoint rather than being built from the major and minor
			// numbers.
			foreach (SPFileVersion ver in file.Versions)
			{
				created = SPDateTimeUtils.ConvertToSPDateTime(ver.Created, web.RegionalSettings.TimeZone);
				wr.WriteStartElement("FileVersion");
				wr.WriteAttributeString("VersionLabel", ver.VersionLabel);
				wr.WriteAttributeString("Url", CombineWebUrl(web, ver.Url));
				wr.WriteAttributeString("Created", created.ToString());
				// As for the current version, CreatedBy is written empty when it is null.
				wr.WriteAttributeString("CreatedBy", ver.CreatedBy != null ? ver.CreatedBy.LoginName : string.Empty);
				wr.WriteAttributeString("Size", ver.Size.ToString());
				wr.WriteAttributeString("CheckInComment", ver.CheckInComment);
				wr.WriteEndElement();
			}
		}

		private static SPFile GetFileByUrl(SPWeb web, string fileUrlWithoutSiteUrl)
		{
			string fileUrl;
			// When "web/" occurs, the search for the next slash starts 13 characters after the
			// start of the match. The file url is what follows that slash. For example,
			// "web/subsite-name/Docs/a.doc" finds the slash at index 16 and yields "Docs/a.doc".
			// If no slash follows, IndexOf returns -1 and Substring(0) keeps the whole string.
			int webEndPos = fileUrlWithoutSiteUrl.IndexOf("web/");

			if (webEndPos != -1)
			{
				webEndPos = fileUrlWithoutSiteUrl.IndexOf('/', webEndPos + 13);

				fileUrl = fileUrlWithoutSiteUrl.Substring(webEndPos + 1);
			}
			else
			{
				fileUrl = fileUrlWithoutSiteUrl;
			}

			return web.GetFile(fileUrl);
		}

		private static void RemoveUserFromRole(SPWeb web, string roleDef, string loginName)
		{
			// The role is looked up again for Update, and Update is what saves the removal.
			web.Roles[roleDef].Users.Remove(loginName);
			web.Roles[roleDef].Update();
		}

		private static void AddUserToGroup(SPWeb web, string groupName, string userName, string login,
			string email, string notes)
		{
			SPGroup group = web.SiteGroups[groupName];

			// The group name must exist among the site groups of the web, otherwise a
			// NullReferenceException naming the group and the web is thrown.
			if (group == null)
				throw new NullReferenceException(string.Format("SPGroup {0} does not exists in Web {1}", groupName, web.Url));

			try
			{
				// The reflection path below is tried first. Any failure in it, including the
				// private method not being found, falls back to the public Users.Add with the same
				// login, email, name and notes.
				EnsureUserInCollection(web, group.Users, login, email, userName, notes);
				group.Update();
			}
			catch
			{
				LogHelper.LogInfo("SPUser {0} does not resolve. Please make sure it exists and it is present in SPWebGroup", new object[] { group.Name });
				group.Users.Add(login, email, userName, notes);
				group.Update();
			}

			LogHelper.LogInfo(StringTable.zm(53981), new object[0]);
		}

		private static void EnsureUserInCollection(SPWeb web, SPUserCollection spUsers, string login, string email, string userName, string notes)
		{
			try
			{
				// An HttpContext is set up for the web before the user is resolved. The finally
				// block clears it again even when resolution or the reflected call throws.
				SharePointHelper.EnsureHttpContext(web);

				// AddUserObjectsToMemberCache is a non-public SPUserCollection method. If it is
				// not found, method is null and Invoke throws, which sends the caller to its
				// fallback.
				MethodInfo method = typeof(SPUserCollection)
					.GetMethod("AddUserObjectsToMemberCache", BindingFlags.NonPublic | BindingFlags.Instance);

				SPUserInfo[] spUserInfos = Common.Collection.EmptyArray<SPUserInfo>.Instance;
				SPUser[] spUserObjects = new SPUser[1];

				login = SharePointHelper.ResolveAliasPath(login);

				// EnsureUser resolves the login and adds it to the web if needed. The email, name
				// and notes are set on the returned object and then handed to the collection with
				// an empty user-info array.
				spUserObjects[0] = web.EnsureUser(login);

				spUserObjects[0].Email = email;
				spUserObjects[0].Name = userName;
				spUserObjects[0].Notes = notes;
				object[] param = new object[] { spUserInfos, spUserObjects };
				method.Invoke(spUsers, param);
			}
			finally
			{
				SharePointHelper.ClearHttpContext();
			}
		}

		private static void RemoveUserFromGroup(SPWeb web, string groupName, string loginName)
		{
			SPGroup group = web.SiteGroups[groupName];

			if (group == null)
				throw new NullReferenceException(string.Format("SPGroup {0} does not exists in Web {1}", groupName, web.Url));

			group.Users.Remove(loginName);
			group.Update();
		}

		private static RSListTemplate ParseListTemplate(Guid featureId,
			XmlNode node, XmlNode metaData, uint lang)
		{
			// Integer attributes default to -1 and booleans to false, except AllowFolderCreation,
			// which defaults to true. The language is cast from uint to int.
			RSListTemplate output = new RSListTemplate
			{
				Name = XmlConvert.DecodeName(XmlUtils.GetNodeAttrStr(node, RootNames.Name)),
				DisplayName = XmlUtils.GetNodeAttrStr(node, RootNames.DisplayName),
				ServerTemplate = XmlUtils.GetNodeAttrInt(node, RootNames.ServerTemplate, -1),
				BaseType = XmlUtils.GetNodeAttrInt(node, RootNames.BaseType, -1),
				IsHidden = XmlUtils.GetNodeAttrBool(node, RootNames.IsHidden, false),
				IsHiddenList = XmlUtils.GetNodeAttrBool(node, RootNames.IsHiddenFromList, false),
				IsUnique = XmlUtils.GetNodeAttrBool(node, RootNames.IsUnique, false),
				RootWebOnly = XmlUtils.GetNodeAttrBool(node, RootNames.RootWebOnly, false),
				AllowFolderCreation = XmlUtils.GetNodeAttrBool(node, RootNames.FolderCreation, true),
				IsCatalog = XmlUtils.GetNodeAttrBool(node, RootNames.IsCatalog, false),
				EnableQuickLaunch = XmlUtils.GetNodeAttrBool(node, RootNames.OnQuickLaunch, false),
				FeatureId = featureId,
				Language = (int)lang
			};

			// DraftVisibilityType is set only when the attribute is present, so a missing
			// attribute leaves the template's own default in place.
			int draftVisibility = XmlUtils.GetNodeAttrInt(node, RootNames.DraftVisibilityType, -1);
			if (draftVisibility != -1)
			{
				output.DraftVisibilityType = draftVisibility;
			}

			if (metaData != null)
			{
				List<string> contentTypeIds = new List<string>();
				// The XPath starts with "/", so it is evaluated from the root of metaData's
				// document, not relative to metaData. Only the first ContentTypes element is read,
				// and children without an ID attribute are skipped.
				XmlNodeList contentTypes = metaData.SelectNodes("/List/ContentTypes");

				if (contentTypes != null && contentTypes.Count > 0)
				{
					foreach (XmlNode ct in contentTypes[0].ChildNodes)
					{
						if (ct.Attributes != null && ct.Attributes["ID"] != null)
						{
							contentTypeIds.Add(ct.Attributes["ID"].Value);
						}
					}
				}

				output.ContentTypesId = contentTypeIds;

				output.Title = XmlUtils.GetNodeAttrStr(metaData, RootNames.Title);
				string url = XmlUtils.GetNodeAttrStr(metaData, RootNames.PageUrl);

				// For BaseType 1 the title doubles as the url. Every other base type uses the
				// PageUrl attribute.
				output.Url = output.BaseType == 1 ? output.Title : url;

				bool canApproveItems = XmlUtils.GetNodeAttrBool(metaData, RootNames.CanApproveItems, false);
				bool requireApproval = XmlUtils.GetNodeAttrBool(metaData, RootNames.RequireApproval, false);

				// Moderation is only ever switched on here. If neither flag is set,
				// EnableModeration keeps whatever value the object already has.
				if (canApproveItems || requireApproval)
				{
					output.EnableModeration = true;
				}

				output.EnableContentTypes = XmlUtils.GetNodeAttrBool(metaData, RootNames.EnableContentTypes, false);
				output.EnableVersioning = XmlUtils.GetNodeAttrBool(metaData, RootNames.EnableVersioning, false);
				output.RequireCheckOut = XmlUtils.GetNodeAttrBool(metaData, RootNames.RequireCheckOut, false);

				XmlNode disableAttachments = metaData.SelectSingleNode("/List/DisableAttachments");

				bool bDisableAttachments;

				// A missing or unparsable DisableAttachments value falls back to true for base
				// types 1 and 4 and to false for all others.
				if (bool.TryParse(disableAttachments != null ? disableAttachments.InnerText : null, out bDisableAttachments))
				{
					output.DisableAttachments = bDisableAttachments;
				}
				else
				{
					output.DisableAttachments = output.BaseType == 1 || output.BaseType == 4;
				}

				// FolderCreation is considered only when folder creation is allowed. A missing or
				// empty node gives true, and a parsed value is copied as it is. Text that does not
				// parse leaves FolderCreation unchanged.
				if (output.AllowFolderCreation)
				{
					XmlNode folderCreationNode = metaData.SelectSingleNode("/List/FolderCreationDisabled");

					if (folderCreationNode != null && !string.IsNullOrEmpty(folderCreationNode.InnerText))
					{
						bool folderCreationDefault;

						if (bool.TryParse(folderCreationNode.InnerText, out folderCreationDefault))
						{
							output.FolderCreation = folderCreationDefault;
						}
					}
					else
					{
						output.FolderCreation = true;
					}
				}

				XmlNode fields = metaData.SelectSingleNode("/List/Fields");

				// If the unprefixed path finds nothing, the lookup is retried with the "w" prefix
				// bound to the namespace "/w". FieldsXml stays unset when neither path matches.
				if (fields == null)
				{
					XmlNamespaceManager nsmgr = new XmlNamespaceManager(new NameTable());
					nsmgr.AddNamespace("w", "/w");
					fields = metaData.SelectSingleNode("w:List/w:Fields", nsmgr);
				}

				if (fields != null)
				{
					output.FieldsXml = fields.OuterXml;
				}
			}

			return output;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool GetInheritNavigation(SPWeb web)
		{
			PublishingWeb pubWeb = null;

			try
			{
				pubWeb = PublishingWeb.GetPublishingWeb(web);

				// A web that is not a publishing web, or any exception, yields false. The
				// publishing wrapper is closed in every case.
				if (pubWeb != null) return pubWeb.InheritCurrentNavigation;

				return false;
			}
			catch (Exception e)
			{
				Log.WriteLine(string.Empty, "[!] staunch, InheritCurrentNavigation ignored for {0}", new object[] { e });
				return false;
			}
			finally
			{
				if (pubWeb != null) pubWeb.Close();
			}
		}

		private static void SetInheritNavigation(SPWeb web, bool value)
		{
			PublishingWeb pubWeb = null;

			try
			{
				pubWeb = PublishingWeb.GetPublishingWeb(web);

				// Update saves the change. Exceptions are logged and swallowed, so the caller
				// cannot tell whether the value was applied.
				if (pubWeb != null)
				{
					pubWeb.InheritCurrentNavigation = value;
					pubWeb.Update();
				}
			}
			catch (Exception e)
			{
				Log.WriteLine(string.Empty, "[!] staunch, InheritCurrentNavigation ignored for {0}", new object[] { e });
			}
			finally
			{
				if (pubWeb != null) pubWeb.Close();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool TryGetInheritNavigation(SPWeb web)
		{
			// GetInheritNavigation already catches its own exceptions. This outer catch also
			// covers failures that happen before its body runs, such as loading the publishing
			// types when it is compiled, and returns false for them.
			try
			{
				return GetInheritNavigation(web);
			}
			catch (System.Exception e)
			{
				Log.WriteLine(string.Empty, "[!] staunch, InheritCurrentNavigation failed: {0}", new object[] { e });
				return false;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void TrySetInheritNavigation(SPWeb web, bool value)
		{
			try
			{
				// As with the getter, any failure reaching this wrapper is logged and the setting
				// is left as it was.
				SetInheritNavigation(web, value);
			}
			catch (System.Exception e)
			{
				Log.WriteLine(string.Empty, "[!] staunch, InheritCurrentNavigation failed: {0}", new object[] { e });
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void ApplyNavigationSettings(bool subSites, bool pages, SPWeb web, string orderBy)
		{
			// Webs without publishing are left untouched.
			PublishingWeb pubWeb = PublishingWeb.GetPublishingWeb(web);

			if (pubWeb == null)
			{
				return;
			}

			LogHelper.LogInfo(StringTable.zm(53466), new object[] { subSites, pages, orderBy });

			// Ordering is always set to manual. The orderBy argument is only written to the log,
			// and Update saves the three settings before the wrapper is closed.
			pubWeb.NavigationOrderingMethod = OrderingMethod.Manual;
			pubWeb.IncludeSubSitesInNavigation = subSites;
			pubWeb.IncludePagesInNavigation = pages;
			pubWeb.Update();
			pubWeb.Close();
		}
	}
}

#pragma warning restore 1591
