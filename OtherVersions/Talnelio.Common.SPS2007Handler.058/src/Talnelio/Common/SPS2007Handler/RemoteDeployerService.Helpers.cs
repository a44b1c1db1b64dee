/*
 * Static helpers for the partial RemoteDeployerService that work on SharePoint objects: they
 * decide which fields can be copied, strip namespaces from XML, turn exceptions into parameter XML
 * fragments, write a file's version history as XML, find files by URL, add and remove users in
 * roles and site groups, parse list template XML into an RSListTemplate, and read or set a
 * publishing web's inherit-current-navigation flag. No instance state is shared.
 * AddUserToSiteGroup relies on EnsureUserInCollection, which sets a current web in DeployerHelpers
 * and always clears it again. WriteFileVersionsXml builds its URLs through GetFullUrl. The Try*
 * navigation methods wrap the Get/Set pair so that failures are only logged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Xml;
using DataTable = System.Data.DataTable;
using System.ServiceModel;
using Talnelio.Common.SPS2007RH.SDC;
using Talnelio.Common.LinkResolver.SDC;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;
using Microsoft.Office.DocumentManagement.DocumentSets;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.WebPartPages.Communication;
using Microsoft.SharePoint.Taxonomy;

using Talnelio.Common;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Checks if field can be copied
        /// </summary>
        /// <param name="field">Field to check</param>
        /// <returns>Can be copied</returns>
        static bool IsFieldExportable(SPField field)
        {
            // Only lookups flagged CountRelated count as count-related; every other field type
            // leaves the lookup null, so isCountRelated is false.
            SPFieldLookup _lookup = field as SPFieldLookup;
            bool isCountRelated = _lookup != null && _lookup.CountRelated;
            SPFieldType type = field.Type;
            // These types are rejected before any other check, so for example a Computed field is
            // never exported, even if it is reorderable.
            if (type == SPFieldType.Computed ||
                type == SPFieldType.File ||
                type == SPFieldType.Recurrence ||
                type == SPFieldType.Integer ||
                type == SPFieldType.CrossProjectLink ||
                type == SPFieldType.AllDayEvent)
            {
                return false;
            }

            // Only a reorderable field, a count-related lookup or a read-only User field can get
            // past this point; everything else returns false.
            if (field.Reorderable || isCountRelated || (field.ReadOnlyField && type == SPFieldType.User))
            {
                SPField spField = field;

                // A field whose ShowInListSettings is false is skipped, whatever its other flags.
                if (spField.ShowInListSettings != false)
                {
                    // Editable fields and count-related lookups are exported at once. Only
                    // read-only fields reach the switch below.
                    if (!spField.ReadOnlyField || isCountRelated)
                    {
                        return true;
                    }
                    // Case order inside the switch does not matter: read-only User and Calculated
                    // fields return true. Any other read-only type without an XPath returns false.
                    // With an XPath it goes on to the Hidden check.
                    switch (type)
                    {
                        case SPFieldType.User:
                            {
                                return true;
                            }
                        default:
                            {
                                if (field.XPath == null)
                                {
                                    return false;
                                }
                                break;
                            }
                        case SPFieldType.Calculated:
                            {
                                return true;
                            }
                    }
					// Example: a read-only, reorderable Text field that has an XPath is exported
					// only when it is not hidden.
					if (field.Hidden)
					{
						return false;
					}
					return true;
				}
            }
            return false;
        }
        
        private static string NormalizeXml(string fileXml)
        {
            LogHelper.LogInfo("NormalizeXml {0}", new object[] { fileXml });

            // GUIDs.xmlns_decl holds the literal declaration text that is cut from the serialized
            // XML at the end.
            string xmlns = GUIDs.xmlns_decl;

            // Null or empty input is returned unchanged without being parsed.
            if (!String.IsNullOrEmpty(fileXml))
            {
                //Remove namespaces
                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs or entities referenced by the input are not
                // fetched while loading.
                doc.XmlResolver = null;
                doc.LoadXml(fileXml);

                XmlNode item = doc.DocumentElement;
                if (String.IsNullOrEmpty(item.NamespaceURI) == false)
                {
                    LogHelper.LogInfo("doc.DocumentElement.NamespaceURI: {0}", new object[] { item.NamespaceURI });
                    // Removing the xmlns attribute does not change the namespace of the nodes
                    // themselves, so serialization can still emit a declaration; the string
                    // Replace below removes any that remain.
                    doc.DocumentElement.RemoveAttribute("xmlns");
                }

                // Only the root element is kept, so an XML declaration or any nodes outside the
                // root are dropped from the result.
                fileXml = doc.DocumentElement.OuterXml;

                if (fileXml.IndexOf(xmlns) != -1)
                {
                    fileXml = fileXml.Replace(xmlns, String.Empty);
                }
            }

            LogHelper.LogInfo("NormalizeFileXml RETURN {0}", new object[] { fileXml });

            return fileXml;
        }

        private static string BuildResultXml(string innerStack)
        {
            // Prefixes the given inner stack text with a msg_param element that carries the
            // inner-exception marker.
            return RemoteServiceXmlUtils.CreateElementVal(GUIDs.msg_param, GUIDs.inner_ex) + innerStack;
        }

        private static string ExceptionToXml(Exception ex)
        {
            // Only COMException carries an HRESULT. Any other exception type gets a fixed
            // "unknown" message pair, and its own message is not included.
            COMException ex1 = ex as COMException;
            if (ex1 == null)
            {
                return RemoteServiceXmlUtils.CreateElementVal(GUIDs.msg_param, GUIDs.msg_unknown_ex)
                    + RemoteServiceXmlUtils.CreateElementVal(GUIDs.msg_param_err_msg, GUIDs.msg_unknown_ex_text);
            }
            COMException ex2 = (COMException) ex;
            // ToString("X") writes the HRESULT in two's-complement hex; for example, ErrorCode
            // -2147024809 becomes "80070057", appended to GUIDs.msg_ex.
            return RemoteServiceXmlUtils.CreateElementVal(GUIDs.msg_param, GUIDs.msg_ex + ex2.ErrorCode.ToString("X"))
                + RemoteServiceXmlUtils.CreateElementVal(GUIDs.msg_param_err_msg, ex2.Message);
        }


        private static string ErrorCodeAndStringToXml(ErrorCodeAndString ex)
        {
            // Produces the same two-element shape as ExceptionToXml for COM errors, so callers can
            // treat both results alike.
            return RemoteServiceXmlUtils.CreateElementVal(GUIDs.msg_param, GUIDs.msg_ex + ex.ErrorCode.ToString("X"))
            + RemoteServiceXmlUtils.CreateElementVal(GUIDs.msg_param_err_msg, ex.ErrorString);
        }

        /// <summary>
        /// Creates URI by connecting web and path to object. 
        /// If an object is a direct child of web, the method returns web.Url + "/" + stringObject
        /// Note: method assumes that web and objUrlPath are relative to the same root web
        /// </summary>
        /// <param name="web"></param>
        /// <param name="objUrlPath"></param>
        /// <returns></returns>
        private static string GetFullUrl(SPWeb web, string objUrlPath)
        {
            return web.Url + "/" + objUrlPath;
        }

        private static void WriteFileVersionsXml(SPFile file, XmlWriter writer, SPWeb web)
        {
            int versionCount = file.Versions.Count;
                    
            // Holds the creation time of the current version in the web's regional time zone.
            DateTime dtVersionCreated;

            // With no history, the current version is the first one, so the file's creation time
            // applies. Otherwise the current version began at the last modification.
            if (versionCount == 0)
            {
                dtVersionCreated = SPDateTimeUtils.ConvertToSPDateTime(file.TimeCreated, web.RegionalSettings.TimeZone);
            }
            else
            {
                dtVersionCreated = SPDateTimeUtils.ConvertToSPDateTime(file.TimeLastModified, web.RegionalSettings.TimeZone);
            }
                        
                
            //get document's author
            SPUser author = file.Author != null ? file.Author : file.ModifiedBy;

            // The current version is written first, before the entries from file.Versions, which
            // hold the earlier versions.
            writer.WriteStartElement(RsNodes.RSVersion);
            // The label is built from the major and minor numbers; for example, major 3 and minor
            // 1 give the prefix followed by "3.1".
            writer.WriteAttributeString(RsAttr.RSNO_VersLabel, RsAttr.RSNO_VersLabelPrefix + file.MajorVersion.ToString() + "." + file.MinorVersion.ToString());
            writer.WriteAttributeString(RsAttr.RSNO_Url, GetFullUrl(web, file.Url));
            // DateTime.ToString() with no format uses the current culture, so the text depends on
            // the thread's culture settings.
            writer.WriteAttributeString(RsAttr.RSNO_Created, dtVersionCreated.ToString());
            // An empty login is written when neither Author nor ModifiedBy is available.
            writer.WriteAttributeString(RsAttr.RSNO_CreatedBy, author != null ? author.LoginName : String.Empty);

            writer.WriteAttributeString(RsAttr.RSNO_Size, file.Length.ToString());
            writer.WriteAttributeString(RsAttr.RSNO_CheckInComment, file.CheckInComment);

            writer.WriteEndElement();

            // Each historical version writes the same attributes as the current version, but its
            // label, URL, size and comment come from the SPFileVersion itself.
            foreach (SPFileVersion version in file.Versions)
            {

                DateTime dtVersionCreated2 = SPDateTimeUtils.ConvertToSPDateTime(version.Created, web.RegionalSettings.TimeZone);
              
                writer.WriteStartElement(RsNodes.RSVersion);
                writer.WriteAttributeString(RsAttr.RSNO_VersLabel, version.VersionLabel);
                writer.WriteAttributeString(RsAttr.RSNO_Url, GetFullUrl(web, version.Url));
                writer.WriteAttributeString(RsAttr.RSNO_Created, dtVersionCreated2.ToString());
                writer.WriteAttributeString(RsAttr.RSNO_CreatedBy, version.CreatedBy != null ? version.CreatedBy.LoginName : String.Empty);

                writer.WriteAttributeString(RsAttr.RSNO_Size, version.Size.ToString());
                writer.WriteAttributeString(RsAttr.RSNO_CheckInComment, version.CheckInComment);

                writer.WriteEndElement();
            }
        }



        /// <summary>
        /// Finds file inside site collection using objUrlPath.
        /// </summary>
        /// <param name="siteCollWeb">Web inside a target site collection</param>
        /// <param name="objUrlPath">URL of a file. For an absolute URL the path after the host part is used, otherwise the URL is used as is</param>
        /// <returns></returns>
        static private SPFile GetFileByUrl(SPWeb siteCollWeb, string objUrlPath)
        {
            string fileName;

            int position = objUrlPath.IndexOf("://");
            if (position != -1)
            {
                // absolute URL
                position = objUrlPath.IndexOf('/', position + 3);
                if (position != -1)
                {
                    fileName = objUrlPath.Substring(position + 1);
                }
                else
                {
                    fileName = objUrlPath;
                }
            }
            else
            {
                fileName = objUrlPath;
            }

            // GetFile resolves the path against siteCollWeb, so a relative path is taken relative
            // to that web.
            SPFile spfile = siteCollWeb.GetFile(fileName);
            return spfile;
        }

		static private void RemoveUserFromRole( SPWeb spWeb, string roleName, string userLogin )
		{
			// Update must follow Remove, or the change to the role's membership is not saved.
			spWeb.Roles[roleName].Users.Remove( userLogin );
			spWeb.Roles[roleName].Update();
		}

		static private void AddUserToSiteGroup( SPWeb spWeb, string groupName, string userName, string userLogin, string email, string notes )
		{
			// A missing group is turned into a NullReferenceException whose message names the
			// group and the web URL.
			SPGroup spGroup = spWeb.SiteGroups[groupName];
			if ( spGroup == null )
				throw new NullReferenceException( String.Format( GUIDs.err_failed_access_group, groupName, spWeb.Url ) );

			try
			{
				// Users are first added through EnsureUserInCollection. If that throws for any
				// reason, the catch below falls back to Users.Add with the same details, and a
				// failure there is not caught.
				EnsureUserInCollection( spWeb, spGroup.Users, userLogin, email, userName, notes );
				spGroup.Update();
			}
			catch
			{
				LogHelper.LogInfo( "Failed to ensure user in group {0}, adding it directly", new object[] { spGroup.Name } );
				spGroup.Users.Add( userLogin, email, userName, notes );
				spGroup.Update();
			}

			LogHelper.LogInfo( "AddUserToSiteGroup finished", new object[0] );
		}

		static private void EnsureUserInCollection( SPWeb spWeb, SPUserCollection users, string userLogin, string email, string userName, string Notes )
		{
			try
			{
				// The current web is set before the user is resolved, and the finally block clears
				// it even if resolution or the call throws.
				DeployerHelpers.SetCurrentWeb( spWeb );

				// NewUser is a non-public SPUserCollection method found by reflection. If it is
				// not found, m is null, Invoke throws, and AddUserToSiteGroup falls back to a
				// direct add.
				MethodInfo m = typeof( SPUserCollection ).GetMethod( "NewUser", BindingFlags.NonPublic | BindingFlags.Instance );
				SPUserInfo[] adapterInfo = Collection.EmptyArray<SPUserInfo>.Instance;

				SPUser[] userNewMethodResult = new SPUser[1];
				// The login is first mapped through DeployerHelpers.ResolveMappedUrl, so
				// EnsureUser receives the mapped value rather than the one passed in.
				userLogin = DeployerHelpers.ResolveMappedUrl( userLogin );
				userNewMethodResult[0] = spWeb.EnsureUser( userLogin );
				userNewMethodResult[0].Email = email;
				userNewMethodResult[ 0 ].Name = userName;
				userNewMethodResult[ 0 ].Notes = Notes;
				// The user resolved by EnsureUser, with its email, name and notes set, is handed
				// to the collection along with an empty SPUserInfo array.
				m.Invoke( users , new object[] {adapterInfo, userNewMethodResult} );
			}
			finally
			{
				DeployerHelpers.ClearCurrentWebContext();
			}
		}


		static private void RemoveUserFromSiteGroup( SPWeb spWeb, string groupName, string userLogin )
		{
			// Uses the same missing-group check as AddUserToSiteGroup; Update saves the removal.
			SPGroup spGroup = spWeb.SiteGroups[groupName];
			if ( spGroup == null )
				throw new NullReferenceException( String.Format( GUIDs.err_failed_access_group, groupName, spWeb.Url ) );
			spGroup.Users.Remove( userLogin );
			spGroup.Update();
		}
		
		static private RSListTemplate ParseListTemplate ( Guid featureId, XmlNode genListTemplateXmlNode, XmlNode listTemplateXmlNode, uint LCID)
		{
			// Values are read from the generic template node. Missing integer attributes become
			// -1, and AllowFolderCreation defaults to true while the other flags default to false.
			RSListTemplate listTemplate = new RSListTemplate
			{
				Name                = XmlConvert.DecodeName(XmlUtils.GetNodeAttrStr(genListTemplateXmlNode, RsAttr.LT_Name)),
				DisplayName         = XmlUtils.GetNodeAttrStr(genListTemplateXmlNode, RsAttr.LT_DisplayName),
				ServerTemplate      = XmlUtils.GetNodeAttrInt(genListTemplateXmlNode, RsAttr.LT_Type, -1),
				BaseType            = XmlUtils.GetNodeAttrInt(genListTemplateXmlNode, RsAttr.LT_BaseType, -1),
				IsHidden            = XmlUtils.GetNodeAttrBool(genListTemplateXmlNode, RsAttr.LT_Hidden, false),
				IsHiddenList        = XmlUtils.GetNodeAttrBool(genListTemplateXmlNode, RsAttr.LT_HiddenList, false),
				IsUnique            = XmlUtils.GetNodeAttrBool(genListTemplateXmlNode, RsAttr.LT_Unique, false),
				RootWebOnly         = XmlUtils.GetNodeAttrBool(genListTemplateXmlNode, RsAttr.LT_RootWebOnly, false),
				AllowFolderCreation = XmlUtils.GetNodeAttrBool(genListTemplateXmlNode, RsAttr.LT_FolderCreation, true),
				IsCatalog           = XmlUtils.GetNodeAttrBool(genListTemplateXmlNode, RsAttr.LT_Catalog, false),
				EnableQuickLaunch   = XmlUtils.GetNodeAttrBool(genListTemplateXmlNode, RsAttr.LT_OnQuickLaunch, false),
				FeatureId           = featureId,
				Language            = (int)LCID
			};

			// DraftVisibilityType is assigned only when the attribute is present, so an absent
			// attribute leaves the object's own default in place.
			int lTemplateDraftVisType = XmlUtils.GetNodeAttrInt(genListTemplateXmlNode, RsAttr.LT_DraftVisibilityType, -1);
			if (lTemplateDraftVisType != -1)
			{
				listTemplate.DraftVisibilityType = lTemplateDraftVisType;	
			}
			// Without a concrete list template node, only the generic values above are filled in.
			if (listTemplateXmlNode != null)
			{
				var contentTypesId = new List<string>();
				XmlNodeList ctId = listTemplateXmlNode.SelectNodes(GUIDs.content_types);
				// Only the first node matched by GUIDs.content_types is read, and any child
				// without the id attribute is skipped. The list is set even when it is empty.
				if (ctId != null && ctId.Count > 0)
				{
					foreach (XmlNode node in ctId[0].ChildNodes)
					{
						if (node.Attributes != null)
							if (node.Attributes[GUIDs.xml_id] != null)
								contentTypesId.Add(node.Attributes[GUIDs.xml_id].Value);
					}
				}
				listTemplate.ContentTypesId = contentTypesId;

				listTemplate.Title = XmlUtils.GetNodeAttrStr(listTemplateXmlNode, RsAttr.LT_Title);
				string	url = XmlUtils.GetNodeAttrStr(listTemplateXmlNode, RsAttr.LT_Url);
				// Document libraries take their Url from the Title; other base types use the Url
				// attribute.
				listTemplate.Url = listTemplate.BaseType == (int)SPBaseType.DocumentLibrary ? listTemplate.Title : url;
				
				listTemplate.EnableVersioning           = XmlUtils.GetNodeAttrBool(listTemplateXmlNode, RsAttr.LT_VersioningEnabled, false);
				listTemplate.RequireCheckOut            = XmlUtils.GetNodeAttrBool(listTemplateXmlNode, RsAttr.LT_RequireCheckout, false);
				listTemplate.EnableContentTypes         = XmlUtils.GetNodeAttrBool(listTemplateXmlNode, RsAttr.LT_EnableContentTypes, false);

				bool versioning         = XmlUtils.GetNodeAttrBool(listTemplateXmlNode, RsAttr.LT_Versioning, false);
				bool contentApproval    = XmlUtils.GetNodeAttrBool(listTemplateXmlNode, RsAttr.LT_ContentApproval, false);
				// Either flag turns moderation on. The method never sets it to false, so otherwise
				// the object's default stays.
				if(versioning || contentApproval)
				{
					listTemplate.EnableModeration = true;
				}

				XmlNode disAttachments = listTemplateXmlNode.SelectSingleNode(GUIDs.non_strict_ns + RsAttr.LT_DisableAttachments);
				// A missing node or a value that is not a valid bool falls to the else branch,
				// where attachments are disabled only for document libraries and surveys.
				if (bool.TryParse(disAttachments != null ? disAttachments.Value : null, out bool flag))
				{
					listTemplate.DisableAttachments = flag;
				}
				else
				{
					//We override the field only if the flag does not exist in list template
					listTemplate.DisableAttachments =
						listTemplate.BaseType == (int)SPBaseType.DocumentLibrary ||
						listTemplate.BaseType == (int)SPBaseType.Survey;
				}

				//folder creation
				if (listTemplate.AllowFolderCreation)
				{
					// A present, non-empty value that does not parse as a bool leaves
					// FolderCreation untouched. A missing or empty value sets it to true.
					XmlNode fldCreation = listTemplateXmlNode.SelectSingleNode(GUIDs.non_strict_ns + RsAttr.LT_FolderCreation);
					if (fldCreation != null && !String.IsNullOrEmpty(fldCreation.Value))
					{
						if (bool.TryParse(fldCreation.Value, out Boolean isFldCreationEnabled))
						{
							listTemplate.FolderCreation = isFldCreationEnabled;
						}
					}
					else
					{
						listTemplate.FolderCreation = true;
					}
				}

				// The first lookup is tried as is. If it finds nothing, an absolute,
				// namespace-qualified path from the document root is tried instead.
				XmlNode fieldsNode = listTemplateXmlNode.SelectSingleNode(RsAttr.LT_Fields);
				if (fieldsNode == null)
				{
					//we must add the namespace to the root element
					XmlNamespaceManager nsMan = new XmlNamespaceManager(new NameTable()); //create an XmlNamespaceManager to resolve the default namespace.
					nsMan.AddNamespace("ns", GUIDs.ns_xml);
					fieldsNode = listTemplateXmlNode.SelectSingleNode("/ns:List/ns:MetaData/ns:Fields", nsMan);
				}

				// When neither lookup finds the Fields node, FieldsXml is left unset.
				if (fieldsNode != null)
				{
					//TargetListTemplate contains fieldsXml with all field nodes for the current list
					listTemplate.FieldsXml = fieldsNode.OuterXml;
				}
			}

			return listTemplate;
		}

		/// <summary>
		/// Because this method is not inlined, it is compiled separately when first called, so a
		/// failure while preparing it surfaces in TryGetInheritNavigation, where it is caught.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool GetInheritNavigation(SPWeb web)
		{
			PublishingWeb dummyPubWeb = null;
			try
			{
				// Any web that is not a publishing web, and any exception, gives false. Exceptions
				// are logged, not thrown.
				dummyPubWeb = PublishingWeb.GetPublishingWeb(web);
				if (dummyPubWeb != null)
				{
					return dummyPubWeb.InheritCurrentNavigation;
				}

				return false;
			}
			catch (Exception e)
			{
				Log.WriteLine(LogDetailLevel.Info, "localDestListTitle_IsInheritCurrentNavigationTurnedOn: thrown exception {0}", e);
				return false;
			}
			finally
			{
				// The PublishingWeb is closed in every path once it has been obtained, including
				// the early returns.
				if (dummyPubWeb != null)
				{
					dummyPubWeb.Close();
				}
			}
		}

		private static void SetInheritNavigation(SPWeb web, bool value)
		{
			PublishingWeb dummyPubWeb = null;
			try
			{
				dummyPubWeb = PublishingWeb.GetPublishingWeb(web);
				if (dummyPubWeb != null)
				{
					dummyPubWeb.InheritCurrentNavigation = value;
					// Update saves the new flag. A failure is logged and swallowed, so the caller
					// cannot tell whether the value changed.
					dummyPubWeb.Update();
				}

				return;
			}
			catch (Exception e)
			{
				Log.WriteLine(LogDetailLevel.Info, "localDestListTitle_SetInheritCurrentNavigationValue: thrown exception {0}", e);
				return;
			}
			finally
			{
				if (dummyPubWeb != null)
				{
					dummyPubWeb.Close();
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool TryGetInheritNavigation(SPWeb web)
		{
			try
			{
				// This outer catch handles failures that happen before GetInheritNavigation's own
				// try block runs, and returns false for them as well.
				return GetInheritNavigation(web);
			}
			catch (Exception e)
			{
				Log.WriteLine(LogDetailLevel.Info, "SPPublishingWeb_IsInheritCurrentNavigationTurnedOn: thrown exception {0}", e);
				return false;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void TrySetInheritNavigation(SPWeb web, bool value)
		{
			try
			{
				// Any exception from SetInheritNavigation is logged at Info level and never passed
				// on to the caller.
				SetInheritNavigation(web, value);
			}
			catch (Exception e)
			{
				Log.WriteLine(LogDetailLevel.Info, "SPPublishingWeb_SetInheritCurrentNavigationValue: thrown exception {0}", e);
			}
		}
	}
}
