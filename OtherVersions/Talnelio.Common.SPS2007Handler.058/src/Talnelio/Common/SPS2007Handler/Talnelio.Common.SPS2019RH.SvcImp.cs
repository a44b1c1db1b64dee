/*
 * Gathers SharePoint web and list metadata for a remote deployer service. It serializes a web
 * collection to XML, maps web templates, lists subweb URLs and visible lists, and builds one web's
 * metadata, including security and regional settings. A web's security comes from SharePoint role
 * assignments, or from a provider type loaded by reflection when the web names an external
 * security provider. Two methods switch SPSecurity.CatchAccessDeniedException off so access denial
 * arrives as UnauthorizedAccessException, and restore the saved value in finally.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Xml;
using Microsoft.SharePoint;
using Talnelio.Common.Net3;
using Talnelio.Common.SPS2007LicenseService.ServiceAndDataContract;
using Talnelio.Common.SPS2007RH.SDC;
using CalneNia;

namespace Talnelio.Common.SPS2007Handler
{
	#region #ServiceImplementation

	#region #RemoteDeployerService

    public partial class RemoteDeployerService
		: IRemoteDeployer, IRedirectorServiceProxy, IDisposable
	{
        #region Get Webs And Lists Resources ByXpath

        /// <summary>
        /// Writes one Webs root element with a Web child per web, carrying Title and Path (the web
        /// URL) attributes; an empty collection yields just an empty Webs element.
        /// </summary>
        private static string BuildWebsXml(SPWebCollection webs)
        {
            StringBuilder stringBuilder = new StringBuilder();
            using (StringWriter stringWriter = new StringWriter(stringBuilder))
            {
                using (XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter))
                {
                    xmlTextWriter.WriteStartElement("Webs");
                    foreach (var webMetadataInfo in webs)
                    {
                        // Each SPWeb handed out by the enumeration is disposed right after its two
                        // attributes are written.
                        using (var web = (SPWeb)webMetadataInfo)
                        {
                            xmlTextWriter.WriteStartElement("Web");
                            xmlTextWriter.WriteAttributeString("Title", web.Title);
                            xmlTextWriter.WriteAttributeString("Path", web.Url);
                            xmlTextWriter.WriteEndElement();
                        }
                    }
                    xmlTextWriter.WriteEndElement();

                    // Closing the writer flushes buffered output into the StringBuilder before
                    // ToString reads it.
                    xmlTextWriter.Close();
                }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// IsUnique is always false and IsCustom always true whatever the template;
        /// HasProvisionClass is true only when ProvisionClass is non-empty.
        /// </summary>
        private static RSTemplate CreateTemplate(SPWebTemplate spWebTemplate)
        {
            return new RSTemplate()
            {
                Id = spWebTemplate.ID,
                Title = spWebTemplate.Title,
                Name = spWebTemplate.Name,
                IsUnique = false,
                IsHidden = spWebTemplate.IsHidden,
                IsCustom = true,
                IsSubWebOnly = spWebTemplate.IsSubWebOnly,
                IsRootWebOnly = spWebTemplate.IsRootWebOnly,
                ImageUrl = spWebTemplate.ImageUrl,
                DisplayCategory = spWebTemplate.DisplayCategory,
                FilterCategories = spWebTemplate.FilterCategories,
                HasProvisionClass = !string.IsNullOrEmpty(spWebTemplate.ProvisionClass)
            };
        }

        /// <summary>
        /// An SPException while reading the author yields an empty string; any other exception type
        /// propagates to the caller.
        /// </summary>
        private static string GetListAuthorName(SPList list)
        {
            try
            {
                return list.Author.Name;
            }
            catch (SPException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Leaves PropertyBag unassigned when the web has no properties; otherwise copies only
        /// entries whose key and value are both strings, skipping the rest.
        /// </summary>
        private static void LoadPropertyBag(SPWeb spWeb, RS_sWebMetadata webMetadata)
        {
            LogHelper.LogInfo("RemoteDeployerService.GetWebMetadata({0})", new object[] { spWeb.Title });
            if (spWeb.Properties == null || (spWeb.Properties.Count <= 0))
                return;
            webMetadata.PropertyBag = new Dictionary<string, string>(spWeb.Properties.Count);
            foreach (DictionaryEntry dictionaryEntry in spWeb.Properties)
            {
                string strValue = dictionaryEntry.Key as string;
                if (strValue != null)
                {
                    var str = dictionaryEntry.Value as string;
                    if (str != null)
                    {
                        // Any casing of this key, such as "_catchaccessdeniedexception", is stored
                        // under one fixed spelling; all other keys keep their own casing.
                        if (string.Compare(strValue, "_CatchAccessDeniedException", true) == 0)
                            webMetadata.PropertyBag["_CatchAccessDeniedException"] = str;
                        else
                            webMetadata.PropertyBag[strValue] = str;
                    }
                }
            }
        }

        /// <summary>
        /// Collects the URL of each direct subweb; every entry gets the same LastModified, the
        /// opened site's LastContentModifiedDate, rather than a per-web date.
        /// </summary>
        private static void GetSubWebsWithTime(SPWeb spRootWeb, out RS_sWebWithTime[] subWebsWithTime, string rootWizardStageTitle)
        {
            LogHelper.LogInfo("{0} started", new object[] { rootWizardStageTitle });
            subWebsWithTime = null;
            // The previous flag value is saved so finally can restore it; with the flag off,
            // access denial throws UnauthorizedAccessException into the catch below.
            bool catchAccessDeniedException = SPSecurity.CatchAccessDeniedException;
            SPSecurity.CatchAccessDeniedException = false;
            SPSite spSite = DeployerHelpers.OpenSite(rootWizardStageTitle);
            List<RS_sWebWithTime> webWithTimeList;
            try
            {
                LogHelper.LogInfo("Accessing spRootWeb.Webs collection and getting {0} subwebs", new object[] { spRootWeb.Webs.Count });
                webWithTimeList = new List<RS_sWebWithTime>(spRootWeb.Webs.Count);
                foreach (SPWeb spWeb in spRootWeb.Webs)
                {
                    // Disposes each subweb after its URL has been copied.
                    using (spWeb)
                    {
                        RS_sWebWithTime rsSWebWithTime = new RS_sWebWithTime();
                        LogHelper.LogInfo("WIZARD/FullDeploy/{0}", new object[] { spWeb.Url });
                        rsSWebWithTime.Url = spWeb.Url;
                        rsSWebWithTime.LastModified = spSite.LastContentModifiedDate;
                        webWithTimeList.Add(rsSWebWithTime);
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Fallback to only the subwebs the current user can reach; entries gathered before
                // the exception are dropped because the list is recreated.
                SPWebCollection subwebsForCurrentUser = spRootWeb.GetSubwebsForCurrentUser();
                webWithTimeList = new List<RS_sWebWithTime>(subwebsForCurrentUser.Count);
                foreach (SPWeb spWeb in subwebsForCurrentUser)
                {
                    webWithTimeList.Add(new RS_sWebWithTime() { Url = spWeb.Url, LastModified = spSite.LastContentModifiedDate });
                    spWeb.Close();
                }
            }
            finally
            {
                // Runs after either path; if the fallback itself throws, the flag is still
                // restored and subWebsWithTime stays null.
                SPSecurity.CatchAccessDeniedException = catchAccessDeniedException;
                spSite.Dispose();
            }
            subWebsWithTime = webWithTimeList.ToArray();
            LogHelper.LogInfo("Done", new object[0]);
        }

        /// <summary>
        /// Walks the web's lists by index, skipping hidden ones, and records each visible list's
        /// ID, emptiness and last item modification date.
        /// </summary>
        private static void GetListsWithTime(SPWeb spWeb, out RS_sListWithTime[] lists)
        {
            // Display text for logging, e.g. title "Docs" and name "team" give "Docs ({team})"; an
            // empty name gives just "Docs".
            string webTitleAndName = spWeb.Title + ((string.IsNullOrEmpty(spWeb.Name)) ? string.Empty : " ({" + spWeb.Name + "})");
            LogHelper.LogInfo(@"Getting list of web #""{0}"" ({1})", new object[] { webTitleAndName, spWeb.Lists.Count });
            List<RS_sListWithTime> list = new List<RS_sListWithTime>();
            for (int index = 0; index < spWeb.Lists.Count; ++index)
            {
                SPList spList = spWeb.Lists[index];
                if (!spList.Hidden)
                {
                    RS_sListWithTime listWithTime = new RS_sListWithTime();
                    // Format "B" gives a braced GUID and ToUpper makes its hex digits uppercase,
                    // e.g. "{0A1B...}"; the web ID uses the same form.
                    listWithTime.InternalName = spList.ID.ToString("B").ToUpper();
                    listWithTime.IsEmpty = spList.ItemCount == 0;
                    listWithTime.LastModified = spList.LastItemModifiedDate;
                    list.Add(listWithTime);
                }
            }
            lists = list.ToArray();
            LogHelper.LogInfo(@"Done list web #""{0}""", new object[] { webTitleAndName });
        }

        /// <summary>
        /// Fills identity, author, language, navigation and regional settings first, then security
        /// from exactly one source: SharePoint role assignments or the external provider.
        /// </summary>
        private static void GetWebMetadata(SPWeb spWeb, out RS_sWebMetadata webMetadata)
        {
            SourceSiteCustomMetaData siteCustomMetaData = null;
            webMetadata = new RS_sWebMetadata();
            webMetadata.WebID = spWeb.ID.ToString("B").ToUpper();
            webMetadata.Title = spWeb.Title;
            webMetadata.Description = spWeb.Description;
            webMetadata.Author = GetWebAuthorName(spWeb);
            webMetadata.Language = spWeb.Language;
            // Raw value of the "vti_indexedrootweb" property, null when the web lacks it.
            webMetadata.NoIndex = spWeb.Properties["vti_indexedrootweb"];
            webMetadata.InheritNavigation = spWeb.Navigation.UseShared;
            webMetadata.TimeZone = spWeb.RegionalSettings.TimeZone.ID;
            siteCustomMetaData = new SourceSiteCustomMetaData()
            {
                Locale = spWeb.RegionalSettings.LocaleId,
                Collation = spWeb.RegionalSettings.Collation,
                TimeZone = spWeb.RegionalSettings.TimeZone.ID,
                CalendarType = spWeb.RegionalSettings.CalendarType,
                AdjustHijriDays = spWeb.RegionalSettings.AdjustHijriDays,
                ShowWeeks = spWeb.RegionalSettings.ShowWeeks,
                AlternateCalendarType = spWeb.RegionalSettings.AlternateCalendarType,
                WorkDays = spWeb.RegionalSettings.WorkDays,
                FirstDayOfWeek = spWeb.RegionalSettings.FirstDayOfWeek,
                FirstWeekOfYear = spWeb.RegionalSettings.FirstWeekOfYear,
                WorkDayStartHour = spWeb.RegionalSettings.WorkDayStartHour,
                WorkDayEndHour = spWeb.RegionalSettings.WorkDayEndHour,
                Time24 = spWeb.RegionalSettings.Time24
            };
            webMetadata.SourceSiteCustomMetaData = siteCustomMetaData;
            webMetadata.ExternalSecurity = HasExternalSecurity(spWeb);
            // Stays DateTime.MinValue unless the external-provider path below replaces it.
            webMetadata.LastModifiedForceRecrawl = DateTime.MinValue;
            webMetadata.LastModified = spWeb.Site.LastContentModifiedDate;
            // Native security path, used when the web names no external provider.
            if (!HasExternalSecurity(spWeb))
            {
                var accessDeniedException = SPSecurity.CatchAccessDeniedException;
                SPSecurity.CatchAccessDeniedException = false;
                try
                {
                    webMetadata.InheritedSecurity = !spWeb.HasUniqueRoleAssignments;
                    webMetadata.AllowAnonymousAccess = spWeb.AllowAnonymousAccess;
                    webMetadata.AnonymousViewListItems = true;
                    // Unique assignments store the permissions XML; inherited ones store the
                    // parent web's URL.
                    webMetadata.Permissions = spWeb.HasUniqueRoleAssignments ? spWeb.Permissions.Xml2 : spWeb.ParentWeb.Url;
                    webMetadata.ValidSecurityInfo = true;
                    // The return inside try still runs finally, so the flag is restored on success
                    // and on denial alike.
                    return;
                }
                catch (UnauthorizedAccessException)
                {
                    // On denial ValidSecurityInfo is not set to true, and fields assigned before
                    // the failing read keep their values.
                    return;
                }
                finally
                {
                    SPSecurity.CatchAccessDeniedException = accessDeniedException;
                }
            }
            // Loads and initializes the provider named in the web's setting; it supplies
            // permissions, anonymous state, a recrawl date and custom properties.
            IExternalSecurityWeb securityWeb = LoadExternalSecurity(spWeb);

            webMetadata.InheritedSecurity = false;
            webMetadata.Permissions = securityWeb.GetPermission();
            webMetadata.AllowAnonymousAccess = securityWeb.GetAnonymousState();
            webMetadata.LastModifiedForceRecrawl = securityWeb.GetLastModified();
            webMetadata.AnonymousViewListItems = true;
            // Keeps the later date, e.g. a provider date newer than the site's content date
            // replaces LastModified.
            if (webMetadata.LastModifiedForceRecrawl > webMetadata.LastModified)
                webMetadata.LastModified = webMetadata.LastModifiedForceRecrawl;
            // Security info counts as valid only when the provider returned a non-empty permission
            // string.
            webMetadata.ValidSecurityInfo = webMetadata.Permissions.Length > 0;
            var customMetaData = securityWeb.GetProperties();
            webMetadata.CategoryName = FindPropertyValue(customMetaData, "CategoryName");
            webMetadata.CategoryId = FindPropertyValue(customMetaData, "CategoryId");
            webMetadata.CategoryIdPath = FindPropertyValue(customMetaData, "KeyPath");
            // These two flags are true whenever the property exists at all, whatever its value.
            webMetadata.UsedInAutocat = FindPropertyValue(customMetaData, "UsedInAutocat") != null;
            webMetadata.CategoryBucketID = FindPropertyValue(customMetaData, "CategoryBucketID");
            webMetadata.IsBucketWeb = FindPropertyValue(customMetaData, "IsBucketWeb") != null;
        }

        private static string GetWebAuthorName(SPWeb spWeb)
        {
            try
            {
                return spWeb.Author.Name;
            }
            catch (SPException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// True only for a non-null, non-empty provider setting.
        /// </summary>
        private static bool HasExternalSecurity(SPWeb spWeb)
        {
            if (spWeb.ExternalSecurityProviderSetting == null)
                return false;

            return spWeb.ExternalSecurityProviderSetting.Length > 0;
        }

        private static IExternalSecurityWeb LoadExternalSecurity(SPWeb spWeb)
        {
            // The setting is split on semicolons: part 0 is loaded as an assembly and part 1 names
            // the type; a setting with fewer than two parts throws IndexOutOfRangeException.
            string[] providerSettingParts = spWeb.ExternalSecurityProviderSetting.Split(StringSplits.SemiColon);
            // Creates the type from the loaded assembly's file location and unwraps the handle to
            // the instance.
            IExternalSecurityWeb securityWeb = (IExternalSecurityWeb)Activator.CreateInstanceFrom(Assembly.Load(providerSettingParts[0]).Location, providerSettingParts[1]).Unwrap();
            securityWeb.Init(spWeb.Site, spWeb);
            return securityWeb;
        }

        /// <summary>
        /// Returns the first property whose name matches exactly, case-sensitively, or null when
        /// none does; a non-string value throws InvalidCastException at the cast.
        /// </summary>
        private static string FindPropertyValue(IEnumerable<ExternalSecurityWebProperty> customMetaData, string keyName)
        {
            foreach (ExternalSecurityWebProperty securityWebProperty in customMetaData)
            {
                if (securityWebProperty.PropertyName == keyName)
                    return (string)securityWebProperty.PropertyValue;
            }
            return null;
        }

        #endregion Get Webs And Lists Resources ByXpath

        private string UpdateListItem(SPList spList, XmlNode view)
        {
            LogHelper.LogInfo("AddView enter", new object[0]);
            SPFileSystemObjectType fileSystemObjectType = default(SPFileSystemObjectType);
            string typeStr = string.Empty;
            XmlNode viewTypeTypeValue = view.SelectSingleNode("View/@Type");
            if (viewTypeTypeValue != null)
            {
                typeStr = viewTypeTypeValue.InnerText;
            }
            XmlNode viewIdTypeValue = view.SelectSingleNode("View/@Name");
            string valueView = string.Empty;
            int itemId = -1;
            if (viewIdTypeValue != null)
            {
                LogHelper.LogInfo("AddView reading item id", new object[0]);
                valueView = viewIdTypeValue.InnerText;
                // int.Parse throws FormatException on a non-numeric name; without a Name attribute
                // itemId stays -1.
                itemId = int.Parse(valueView);
                LogHelper.LogInfo("AddView item id {0}", new object[] { itemId });
            }

            LogHelper.LogInfo("AddView ViewName {0}", new object[] { valueView });
            // Enum.Parse throws ArgumentException when the Type attribute is missing, since
            // typeStr is then empty.
            fileSystemObjectType = (SPFileSystemObjectType)Enum.Parse(typeof(SPFileSystemObjectType), typeStr);
            var nodeList = view.SelectNodes("View/ViewFields/FieldRef");

            // Properties are written only above these counts, e.g. a File with 5 FieldRefs
            // qualifies but one with 4 does not; a Folder needs at least 6.
            if ((fileSystemObjectType == SPFileSystemObjectType.File && nodeList.Count > 4)
                || (fileSystemObjectType == SPFileSystemObjectType.Folder && nodeList.Count > 5))
            {
                Dictionary<string, object> addViewFiledsDictionary = ReadItemProperties(view);

                var sbView = new StringBuilder();
                foreach (var key in addViewFiledsDictionary.Keys)
                {
                    sbView.Append(key + ", ");
                }
                LogHelper.LogInfo("Creating {0} views, fields {1}", new object[] { addViewFiledsDictionary.Count, sbView.ToString() });
                // The web URL, list ID and item id let UpdateItemProperties locate the same item
                // independently of spList.
                UpdateItemProperties(spList.ParentWeb.Url, spList.ID, itemId, addViewFiledsDictionary);
            }

            LogHelper.LogInfo("AddView is not in use", new object[0]);
            // Runs whether or not properties were written above, so the returned XML reflects the
            // item after this Update call.
            SPListItem spListItem = spList.GetItemById(itemId);
            spListItem.Update();
            return spListItem.Xml;
        }

    }
    #endregion
    #endregion
}
