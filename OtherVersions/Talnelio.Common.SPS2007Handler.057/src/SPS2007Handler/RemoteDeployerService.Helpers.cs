/*
 * Private static helpers for RemoteDeployerService that turn SharePoint objects into XML and
 * strings, change group and role membership, read list templates out of feature XML, and read or
 * set publishing navigation. The methods keep no shared state: each one works only on the web,
 * file, field or XML it is passed. WriteFileXml builds its URLs through BuildFileUrl, and
 * AddUserToSiteGroup first tries EnsureUserInCollection and falls back to a plain add if that
 * throws. The navigation helpers are layered, with the Safe variants adding a second catch around
 * the plain get and set.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using System.Xml;
using Talnelio.Common.SPS2007RH.SDC;
using Talnelio.Common;
using Talnelio.Common.Interop.WinApi;
using Talnelio.Common.Net3;
using Microsoft.SharePoint.Publishing;
using System.ServiceModel;
using Talnelio.Common.SPS2007LicenseService.ServiceAndDataContract;
using System.Runtime.InteropServices;
using CalneNia;
using System.Reflection;
using Talnelio.Common.LinkResolver.SDC;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;
using Microsoft.SharePoint.Utilities;

namespace Talnelio.Common.SPS2007Handler {

    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable {
		/// <summary>
		/// Decides by elimination. Six field types are always rejected, then the field's flags are
		/// checked in order, and the first rule that matches gives the result.
		/// </summary>
		private static Boolean IsExportableField(SPField obj) {
			var field = obj as SPFieldLookup;
			bool countRelated = (field != null) && (field.CountRelated);
			SPFieldType type = obj.Type;
			if (type == SPFieldType.Computed || type == SPFieldType.File || type == SPFieldType.Recurrence || type == SPFieldType.Integer || type == SPFieldType.CrossProjectLink || type == SPFieldType.AllDayEvent) {
				return false;
			}
			
			// A field that is not reorderable survives this check only if it is a count-related
			// lookup or a read-only User field. For example, a read-only User field that is not
			// reorderable goes on, and is accepted below as long as ShowInListSettings is not
			// false.
			if ( ! (obj.Reorderable) && ! countRelated && ( ! (obj.ReadOnlyField) || type != SPFieldType.User)) {
				return false;
			}
			
			if (obj.ShowInListSettings == false) {
				return false;
			}
			
			if ( ! (obj.ReadOnlyField) || countRelated) {
				return true;
			}
			
			if (type == SPFieldType.User || type == SPFieldType.Calculated) {
				return true;
			}
			
			// This is reached only by read-only fields that are not count-related and are neither
			// User nor Calculated, so such a field must have an XPath and must not be hidden.
			return (obj.XPath != null) && ( ! (obj.Hidden));
		}
		/// <summary>
		/// Null or empty input is logged and returned unchanged. Otherwise the text must parse as
		/// XML, or LoadXml throws XmlException.
		/// </summary>
		private static String NormalizeXml(String xmlBody) {
			LogHelper.LogInfo(StringTable.zm(38258), new Object [] {xmlBody});
			if ( ! String.IsNullOrEmpty(xmlBody)) {
				var document = new XmlDocument();
				// With the resolver set to null, LoadXml does not fetch any external DTDs or
				// entities that the input refers to.
				document.XmlResolver = null;
				document.LoadXml(xmlBody);
				if ( ! (String.IsNullOrEmpty(document.DocumentElement.NamespaceURI))) {
					LogHelper.LogInfo(StringTable.zm(38214), new Object [] {document.DocumentElement.NamespaceURI});
					document.DocumentElement.RemoveAttribute(StringTable.zm(38032));
				}
				// Only the root element is kept, so anything outside it, such as an XML
				// declaration or comments, is dropped.
				xmlBody = document.DocumentElement.OuterXml;
				// Replace removes every non-overlapping match in one pass. Repeating it also
				// removes any match that is newly formed where two removed pieces joined.
				while (xmlBody.IndexOf(StringTable.zm(38042)) != -1) {
					xmlBody = xmlBody.Replace(StringTable.zm(38042), String.Empty);
				}
			}
			
			LogHelper.LogInfo(StringTable.zm(38100), new Object [] {xmlBody});
			return xmlBody;
		}
		/// <summary>
		/// Starts the fragment with the same leading element that ExceptionToXml and
		/// ErrorCodeAndStringToXml write, here with a fixed value. The caller's fragment is then
		/// appended as it is.
		/// </summary>
		private static String WrapInResultElement(String inner) {
			return (RemoteServiceXmlUtils.CreateElementVal(StringTable.zm(60056), StringTable.zm(60046)) + inner);
		}
		/// <summary>
		/// A COMException yields its formatted ErrorCode and its Message. Any other exception
		/// yields a fixed code and a fixed text, and its own message is not included.
		/// </summary>
		private static String ExceptionToXml(Exception ex) {
			if (ex is COMException) {
				var comEx = (COMException)ex;
				return (RemoteServiceXmlUtils.CreateElementVal(StringTable.zm(60056), StringTable.zm(37891) + comEx.ErrorCode.ToString(StringTable.zm(37888))) + RemoteServiceXmlUtils.CreateElementVal(StringTable.zm(37934), comEx.Message));
			}
			
			return (RemoteServiceXmlUtils.CreateElementVal(StringTable.zm(60056), StringTable.zm(37945)) + RemoteServiceXmlUtils.CreateElementVal(StringTable.zm(37934), StringTable.zm(37908)));
		}
		/// <summary>
		/// Builds the same two-element shape as the COMException branch of ExceptionToXml, using
		/// the code and text that the caller supplies.
		/// </summary>
		private static String ErrorCodeAndStringToXml(ErrorCodeAndString ex) {
			return (RemoteServiceXmlUtils.CreateElementVal(StringTable.zm(60056), StringTable.zm(37891) + ex.ErrorCode.ToString(StringTable.zm(37888))) + RemoteServiceXmlUtils.CreateElementVal(StringTable.zm(37934), ex.ErrorString));
		}
		/// <summary>
		/// Plain concatenation: neither part is trimmed, so any separator that is already in the
		/// inputs stays in the result.
		/// </summary>
		private static String BuildFileUrl(SPWeb currentWeb, String webRelativeFileUrl) {
			return (currentWeb.Url + StringTable.zm(28349) + webRelativeFileUrl);
		}
		/// <summary>
		/// Writes one element for the current file, then one element per stored version, all with
		/// the same element name and attributes. For example, a file with two stored versions
		/// produces three elements.
		/// </summary>
		private static void WriteFileXml(SPFile file, XmlWriter xwr, SPWeb web) {
			DateTime converted;
			// A file with no stored versions is stamped with its creation time, and otherwise with
			// its last-modified time. Both are converted to the web's regional time zone.
			if (file.Versions.Count == 0) 
				 converted = SPDateTimeUtils.ConvertToSPDateTime(file.TimeCreated, web.RegionalSettings.TimeZone);
			else 
				 converted = SPDateTimeUtils.ConvertToSPDateTime(file.TimeLastModified, web.RegionalSettings.TimeZone);
			// The author is preferred, and ModifiedBy is used only when Author is null. If both
			// are null, the login attribute is written as an empty string.
			SPUser lastModifier = file.Author ?? file.ModifiedBy;
			xwr.WriteStartElement(StringTable.zm(38005));
			// The version text is a fixed prefix, then the major number, a separator and the minor
			// number.
			xwr.WriteAttributeString(StringTable.zm(38014), StringTable.zm(37990) + file.MajorVersion.ToString() + StringTable.zm(24339) + file.MinorVersion.ToString());
			xwr.WriteAttributeString(StringTable.zm(1342), BuildFileUrl(web, file.Url));
			xwr.WriteAttributeString(StringTable.zm(37901), converted.ToString());
			xwr.WriteAttributeString(StringTable.zm(37988), (lastModifier != null) ? lastModifier.LoginName : String.Empty);
			xwr.WriteAttributeString(StringTable.zm(37994), file.Length.ToString());
			xwr.WriteAttributeString(StringTable.zm(37973), file.CheckInComment);
			xwr.WriteEndElement();
			if (file.Versions.Count != 0) {
				foreach (SPFileVersion version in file.Versions) {
					// Each version element uses that version's own label, creation time, creator
					// and size instead of the file's current values.
					converted = SPDateTimeUtils.ConvertToSPDateTime(version.Created, web.RegionalSettings.TimeZone);
					xwr.WriteStartElement(StringTable.zm(38005));
					xwr.WriteAttributeString(StringTable.zm(38014), version.VersionLabel);
					xwr.WriteAttributeString(StringTable.zm(1342), BuildFileUrl(web, version.Url));
					xwr.WriteAttributeString(StringTable.zm(37901), converted.ToString());
					xwr.WriteAttributeString(StringTable.zm(37988), (version.CreatedBy != null) ? version.CreatedBy.LoginName : String.Empty);
					xwr.WriteAttributeString(StringTable.zm(37994), version.Size.ToString());
					xwr.WriteAttributeString(StringTable.zm(37973), version.CheckInComment);
					xwr.WriteEndElement();
				}
			}
			
		}
		/// <summary>
		/// If the marker text is found, the search for the next '/' starts 13 characters after the
		/// marker's start, and everything after that slash is used as the file URL. If either
		/// search fails, the whole string is passed to GetFile.
		/// </summary>
		private static SPFile GetFileFromUrl(SPWeb parentWeb, string strFileUrl) {
			string fileUrl;
			int slash = strFileUrl.IndexOf(StringTable.zm(37980));
			if (slash != -1) {
				// If the string ends sooner than 13 characters after the marker's start, IndexOf
				// throws ArgumentOutOfRangeException.
				slash = strFileUrl.IndexOf('/', slash + 13);
				if (slash != -1) {
					fileUrl = strFileUrl.Substring(slash + 1);
				} else 
					 fileUrl = strFileUrl;
			} else 
				 fileUrl = strFileUrl;
			return parentWeb.GetFile(fileUrl);
		}
		private static void RemoveUserFromRole(SPWeb web, String groupName, String userNameToRemove) {
			// The role is looked up by name again for each line. Update is what saves the removal.
			web.Roles[groupName].Users.Remove(userNameToRemove);
			web.Roles[groupName].Update();
		}
		/// <summary>
		/// Throws NullReferenceException, with the group name and web URL in its message, when the
		/// group lookup returns null.
		/// </summary>
		private static void AddUserToSiteGroup(SPWeb web, String adGroupName, String principalName, String loginName, String email, String notes) {
			SPGroup group = web.SiteGroups[adGroupName];
			if (group == null) 
				 throw new NullReferenceException(String.Format(StringTable.zm(37966), adGroupName, web.Url));
			try {
				// Any exception here, including a failed reflection lookup or invocation, sends
				// control to the catch, which adds the user through the public Users.Add with the
				// same data.
				EnsureUserInCollection(web, group.Users, loginName, email, principalName, notes);
				group.Update();
			}catch  {
				LogHelper.LogInfo(StringTable.zm(39826), new Object [] {group.Name});
				// If this fallback also throws, the exception goes to the caller and the final log
				// line is skipped.
				group.Users.Add(loginName, email, principalName, notes);
				group.Update();
			}
			
			LogHelper.LogInfo(StringTable.zm(39919), new Object [0]);
		}
		/// <summary>
		/// Adds the user through a non-public SPUserCollection method found by reflection. It
		/// passes an empty SPUserInfo array and a one-element SPUser array.
		/// </summary>
		private static void EnsureUserInCollection(SPWeb web, SPUserCollection userCol, String loginName, String email, String principalName, String notes) {
			try {
				// An HTTP context is set up before the SharePoint calls and cleared in the
				// finally, so it is removed even when EnsureUser or Invoke throws.
				SharePointUtils.EnsureHttpContext(web);
				MethodInfo addMethod = typeof(SPUserCollection).GetMethod(StringTable.zm(39882), BindingFlags.Instance | BindingFlags.NonPublic);
				SPUserInfo[] userInfos = Talnelio.Common.Collection.EmptyArray<SPUserInfo>.Instance;
				SPUser[] users = new SPUser[1];
				loginName = SharePointUtils.ResolveLookupPath(loginName);
				users[0] = web.EnsureUser(loginName);
				// Email, name and notes are set on the SPUser object returned by EnsureUser before
				// it is handed to the collection method.
				users[0].Email = email;
				users[0].Name = principalName;
				users[0].Notes = notes;
				// If GetMethod found nothing, addMethod is null and this line throws
				// NullReferenceException. Exceptions thrown inside the invoked method arrive
				// wrapped in TargetInvocationException.
				addMethod.Invoke(userCol, new Object [] {userInfos, users});
			} finally {
				SharePointUtils.ClearHttpContext();
			}
		}
		/// <summary>
		/// Uses the same null-group check and message as AddUserToSiteGroup, then saves the removal
		/// with Update.
		/// </summary>
		private static void RemoveUserFromSiteGroup(SPWeb web, String adGroupName, String userNameToRemove) {
			SPGroup group = web.SiteGroups[adGroupName];
			if (group == null) 
				 throw new NullReferenceException(String.Format(StringTable.zm(37966), adGroupName, web.Url));
			group.Users.Remove(userNameToRemove);
			group.Update();
		}
		private static RSListTemplate ParseListTemplate(Guid featureId, XmlNode template, XmlNode listDefinition, uint language) {
			// Missing integer attributes default to -1 and missing booleans to false, except
			// AllowFolderCreation, which defaults to true. XmlConvert.DecodeName turns _xHHHH_
			// escapes in the name back into characters.
			RSListTemplate srcTemplate = new RSListTemplate() {Name = XmlConvert.DecodeName(XmlUtils.GetNodeAttrStr(template, StringTable.zm(27289))), DisplayName = XmlUtils.GetNodeAttrStr(template, StringTable.zm(27273)), ServerTemplate = XmlUtils.GetNodeAttrInt(template, StringTable.zm(30179), -1), BaseType = XmlUtils.GetNodeAttrInt(template, StringTable.zm(39740), -1), IsHidden = XmlUtils.GetNodeAttrBool(template, StringTable.zm(27549), false), IsHiddenList = XmlUtils.GetNodeAttrBool(template, StringTable.zm(39715), false), IsUnique = XmlUtils.GetNodeAttrBool(template, StringTable.zm(39720), false), RootWebOnly = XmlUtils.GetNodeAttrBool(template, StringTable.zm(39697), false), AllowFolderCreation = XmlUtils.GetNodeAttrBool(template, StringTable.zm(39685), true), IsCatalog = XmlUtils.GetNodeAttrBool(template, StringTable.zm(39798), false), EnableQuickLaunch = XmlUtils.GetNodeAttrBool(template, StringTable.zm(37128), false), FeatureId = featureId, Language = (Int32)language};
			Int32 draftVisibilityType = XmlUtils.GetNodeAttrInt(template, StringTable.zm(39806), -1);
			// DraftVisibilityType is set only when the attribute is present. Otherwise it keeps
			// the default that RSListTemplate gives it.
			if (draftVisibilityType != -1) {
				srcTemplate.DraftVisibilityType = draftVisibilityType;
			}
			
			// When listDefinition is null, only the template-level properties above are filled.
			if (listDefinition != null) {
				List<String> contentTypes = new List<String>();
				var contentTypesNodes = listDefinition.SelectNodes(StringTable.zm(39786));
				if ((contentTypesNodes != null) && (contentTypesNodes.Count > 0)) {
					// Only the children of the first matched node are read. Children without the
					// id attribute are skipped, so ContentTypesId can end up as an empty list but
					// not null.
					foreach (XmlNode node in contentTypesNodes[0].ChildNodes) {
						if (node.Attributes != null) {
							if (node.Attributes[StringTable.zm(31153)] != null) {
								contentTypes.Add(node.Attributes[StringTable.zm(31153)].Value);
							}
							
						}
						
					}
				}
				
				srcTemplate.ContentTypesId = contentTypes;
				srcTemplate.Title = XmlUtils.GetNodeAttrStr(listDefinition, StringTable.zm(12749));
				var listUrl = XmlUtils.GetNodeAttrStr(listDefinition, StringTable.zm(63621));
				srcTemplate.Url = (srcTemplate.BaseType == 1) ? srcTemplate.Title : listUrl;
				srcTemplate.EnableVersioning = XmlUtils.GetNodeAttrBool(listDefinition, StringTable.zm(39748), false);
				srcTemplate.EnableContentTypes = XmlUtils.GetNodeAttrBool(listDefinition, StringTable.zm(39602), false);
				srcTemplate.RequireCheckOut = XmlUtils.GetNodeAttrBool(listDefinition, StringTable.zm(39554), false);
				bool onlyHide = XmlUtils.GetNodeAttrBool(listDefinition, StringTable.zm(39599), false);
				bool explicitHide = XmlUtils.GetNodeAttrBool(listDefinition, StringTable.zm(39569), false);
				// Either flag being true turns moderation on. When both are false,
				// EnableModeration keeps its default.
				if (onlyHide || explicitHide) {
					srcTemplate.EnableModeration = true;
				}
				
				var disableAttachmentNode = listDefinition.SelectSingleNode(StringTable.zm(39668));
				bool disableAttachments;
				// bool.TryParse accepts only "true" or "false", in any case. A missing node or a
				// value such as "yes" falls back to the rule based on BaseType.
				if (bool.TryParse((disableAttachmentNode != null) ? disableAttachmentNode.Value : null, out disableAttachments)) {
					srcTemplate.DisableAttachments = disableAttachments;
				}
				 else {
					srcTemplate.DisableAttachments = (srcTemplate.BaseType == 1) || (srcTemplate.BaseType == 4);
				}
				
				// FolderCreation is considered only when AllowFolderCreation is true. A missing or
				// empty node gives true, while text that does not parse leaves FolderCreation
				// unset.
				if (srcTemplate.AllowFolderCreation) {
					var folderCreationNode = listDefinition.SelectSingleNode(StringTable.zm(39658));
					if ((folderCreationNode != null) && (string.IsNullOrEmpty(folderCreationNode.Value) == false)) {
						bool flag;
						if (bool.TryParse(folderCreationNode.Value, out flag)) {
							srcTemplate.FolderCreation = flag;
						}
						
					}
					 else 
						 srcTemplate.FolderCreation = true;
					
				}
				
				// The fields node is first searched for without a namespace, then with a prefix
				// mapped in a new namespace manager. If neither search finds it, FieldsXml stays
				// unset.
				XmlNode fieldsNode = listDefinition.SelectSingleNode(StringTable.zm(39620));
				if (fieldsNode == null) {
					var oNamespaceManager = new XmlNamespaceManager(new NameTable());
					oNamespaceManager.AddNamespace(StringTable.zm(26909), StringTable.zm(39486));
					fieldsNode = listDefinition.SelectSingleNode(StringTable.zm(39429), oNamespaceManager);
				}
				
				if (fieldsNode != null) {
					srcTemplate.FieldsXml = fieldsNode.OuterXml;
				}
				
			}
			
			return srcTemplate;
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static Boolean GetInheritNavigation(SPWeb web) {
			PublishingWeb publishingWeb = null;
			try {
				publishingWeb = PublishingWeb.GetPublishingWeb(web);
				if (publishingWeb != null) {
					return publishingWeb.InheritCurrentNavigation;
				}
				
			}catch (Exception e) {
				Log.WriteLine("", StringTable.zm(39526), new Object [] {e});
			}
			finally {
				if (publishingWeb != null) {
					publishingWeb.Close();
				}
				
			}
			
			return false;
		}
		/// <summary>
		/// Update saves the new value. Exceptions are logged and swallowed, so the caller cannot
		/// tell whether the change was applied.
		/// </summary>
		private static void SetInheritNavigation(SPWeb web, Boolean inherit) {
			PublishingWeb publishingWeb = null;
			try {
				publishingWeb = PublishingWeb.GetPublishingWeb(web);
				if (publishingWeb != null) {
					publishingWeb.InheritCurrentNavigation = inherit;
					publishingWeb.Update();
				}
				
			}catch (Exception e) {
				Log.WriteLine("", StringTable.zm(39349), new Object [] {e});
			}
			finally {
				if (publishingWeb != null) {
					publishingWeb.Close();
				}
				
			}
			
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static Boolean SafeGetInheritNavigation(SPWeb web) {
			try {
				return GetInheritNavigation(web);
			}catch (Exception ex) {
				Log.WriteLine("", StringTable.zm(39300), new Object [] {ex});
				return false;
			}
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void SafeSetInheritNavigation(SPWeb web, Boolean includeInNavigation) {
			try {
				SetInheritNavigation(web, includeInNavigation);
			}catch (Exception ex) {
				Log.WriteLine("", StringTable.zm(39411), new Object [] {ex});
			}
			
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void ConfigurePublishingNavigation(Boolean skipPageInNavigationBarAndTree, Boolean skipPageInNavigation, SPWeb currentWeb, String targetPageFileName) {
			var publishingWeb = Microsoft.SharePoint.Publishing.PublishingWeb.GetPublishingWeb(currentWeb);
			if (publishingWeb != null) {
				LogHelper.LogInfo(StringTable.zm(39394), new Object [] {skipPageInNavigationBarAndTree, skipPageInNavigation, targetPageFileName});
				// Sets ordering to Manual before the two include flags. All three changes are
				// saved together by the single Update below.
				publishingWeb.NavigationOrderingMethod = Microsoft.SharePoint.Publishing.OrderingMethod.Manual;
				publishingWeb.IncludeSubSitesInNavigation = skipPageInNavigationBarAndTree;
				publishingWeb.IncludePagesInNavigation = skipPageInNavigation;
				publishingWeb.Update();
				publishingWeb.Close();
			}
			
		}
    }
    
}
