/*
 * Gathers SharePoint web, list, template and item metadata into the deployer's RS_* transfer
 * objects and XML strings. BuildWebMetadata is the core: it copies identity and regional settings,
 * then fills security fields from either the web's own role assignments or an external security
 * provider (found by HasExternalSecurity, built by LoadExternalSecurityWeb and queried through
 * FindPropertyValue). Methods that can hit access denial set SPSecurity.CatchAccessDeniedException
 * to false first, so denial surfaces as UnauthorizedAccessException, and put the saved value back
 * in finally. Each SPWeb taken from a web collection is disposed or closed once it has been read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using Microsoft.SharePoint;
using CalneNia;

namespace Talnelio.Common.SPS2007Handler
{
	public partial class RemoteDeployerService : IRemoteDeployer
	#region IRedirectorServiceProxy
	, IRedirectorServiceProxy
	#endregion
	, IDisposable
	{
		#region Private Methods
		/// <summary>
		/// Produces a Webs root holding one Web element per sub-web, with WebName and URL
		/// attributes taken from Title and Url; an empty collection yields a Webs element with no
		/// children.
		/// </summary>
		private static string BuildWebsXml(SPWebCollection swc)
        {
            StringBuilder stringBuilder = new StringBuilder();
            StringWriter stringWriter = new StringWriter(stringBuilder);
            using (XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter))
            {
                xmlTextWriter.WriteStartElement("Webs");
                foreach (SPWeb subWeb in swc)
                {
                    // Each SPWeb handed out by the enumerator is disposed as soon as its title and
                    // URL have been written.
                    using (subWeb)
                    {
                        xmlTextWriter.WriteStartElement("Web");
                        xmlTextWriter.WriteAttributeString("WebName", subWeb.Title);
                        xmlTextWriter.WriteAttributeString("URL", subWeb.Url);
                        xmlTextWriter.WriteEndElement();
                    }
                }
                xmlTextWriter.WriteEndElement();
                // Closing the writer flushes its buffered output into stringBuilder, so the
                // builder holds the full XML before it is returned below.
                xmlTextWriter.Close();
            }
            return stringBuilder.ToString();
        }
        /// <summary>
        /// Maps a SharePoint web template to RSTemplate; IsUnique is always false and IsCustom
        /// always true, whatever the template says, and HasProvisionClass is true only when
        /// ProvisionClass is non-empty.
        /// </summary>
        private static RSTemplate ToTemplateModel(SPWebTemplate template)
        {
            RSTemplate rsTemplate = new RSTemplate();
            rsTemplate.Id = template.ID;
            rsTemplate.Title = template.Title;
            rsTemplate.Name = template.Name;
            rsTemplate.IsUnique = false;
            rsTemplate.IsHidden = template.IsHidden;
            rsTemplate.IsCustom = true;
            rsTemplate.IsSubWebOnly = template.IsSubWebOnly;
            rsTemplate.IsRootWebOnly = template.IsRootWebOnly;
            rsTemplate.ImageUrl = template.ImageUrl;
            rsTemplate.DisplayCategory = template.DisplayCategory;
            rsTemplate.FilterCategories = template.FilterCategories;
            rsTemplate.HasProvisionClass = !string.IsNullOrEmpty(template.ProvisionClass);
            return rsTemplate;
        }
        /// <summary>
        /// An SPException while resolving the list author gives an empty name; any other exception
        /// propagates to the caller.
        /// </summary>
        private static string GetListAuthorName(SPList parentList)
        {
            try
            {
                return ((SPPrincipal) parentList.Author).Name;
            }
            catch (SPException)
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Leaves PropertyBag untouched when the web has no properties; otherwise replaces it with
        /// a new dictionary holding only entries whose key and value are both strings.
        /// </summary>
        private static void CopyWebProperties(SPWeb spWeb, RS_sWebMetadata rsWebMetadata)
        {
            string key=default(string); string value=default(string);
            LogHelper.LogMessage("Copy Web '{0}' properties..", new object[] { spWeb.Title });
            if (spWeb.Properties == null || spWeb.Properties.Count <= 0)
              return;
             rsWebMetadata.PropertyBag = new Dictionary<string, string>(spWeb.Properties.Count);
            foreach (DictionaryEntry dictionaryEntry in spWeb.Properties)
            {
                key = dictionaryEntry.Key as string;
                value = dictionaryEntry.Value as string;
                if (key != null)
                {
                  if (value != null)
                  {
                    // A key equal to Constants.Workflows in any casing is stored under the
                    // constant's own spelling, so two keys differing only in case collapse into
                    // one entry and the later one wins; all other keys keep their original case.
                    if (string.Compare(key, Constants.Workflows, true) == 0)
                      rsWebMetadata.PropertyBag[Constants.Workflows] = value;
                    else
                      rsWebMetadata.PropertyBag[key] = value;
                  }
                }
            }
        }
        /// <summary>
        /// Returns one entry per non-hidden list, in the order of spWeb.Lists, with the list GUID
        /// as 32 upper-case hex digits and IsEmpty true when ItemCount is 0.
        /// </summary>
        private static void GetListsWithTime(SPWeb spWeb, out RS_sListWithTime[] listsTime)
        {
            List<RS_sListWithTime> rsListWithTimeList=default(List<RS_sListWithTime>); int index=default(int); SPList list=default(SPList); RS_sListWithTime rsSListWithTime=default(RS_sListWithTime);
            // Gives "Title (Name)" for log lines, or just the title when Name is empty.
            string webLabel = spWeb.Title + (string.IsNullOrEmpty(spWeb.Name) ? string.Empty : " (" + spWeb.Name + ")");
            LogHelper.LogMessage("{0} contains {1} Lists", new object[] { webLabel, spWeb.Lists.Count });
            rsListWithTimeList = new List<RS_sListWithTime>();
            for (index = 0; index < spWeb.Lists.Count; ++index)
            {
              list = spWeb.Lists[index];
              rsSListWithTime = new RS_sListWithTime();
              // Hidden lists are skipped, so the result can be shorter than the count logged
              // above.
              if (!list.Hidden)
              {
                rsSListWithTime.InternalName = list.ID.ToString("N").ToUpper();
                rsSListWithTime.LastModified = list.LastItemModifiedDate;
                rsSListWithTime.IsEmpty = list.ItemCount == 0;
                rsListWithTimeList.Add(rsSListWithTime);
              }
            }
            listsTime = rsListWithTimeList.ToArray();
            LogHelper.LogMessage("Finished getting lists of web {0}.", new object[] { webLabel });
        }
        /// <summary>
        /// Lists the direct sub-webs of spWeb by URL; every entry receives the same LastModified,
        /// the LastContentModifiedDate of the site collection opened from webUrl, not a per-sub-web
        /// time.
        /// </summary>
        private static void GetSubWebsWithTime(SPWeb spWeb, out RS_sWebWithTime[] subWebs, string webUrl)
        {
            SPSite spSite = default(SPSite); RS_sWebWithTime rsWebWithTime=default(RS_sWebWithTime);
            LogHelper.LogMessage("Get sub web Url list for parent...", new object[1]{webUrl});
            RS_sWebWithTime[] rsWebWithTimeArray=default(RS_sWebWithTime[]);
            // The out parameter is set to null up front and only gets the real array after
            // enumeration succeeds.
            subWebs = rsWebWithTimeArray;
            bool catchAccessDeniedException = SPSecurity.CatchAccessDeniedException;
            // With access-denied catching off, a web the caller may not enumerate throws
            // UnauthorizedAccessException, which the catch below handles.
            SPSecurity.CatchAccessDeniedException = false;
            spSite = SharePointHelper.OpenSite(webUrl);
            List<RS_sWebWithTime> rsWebWithTimeList;
            try
            {
                LogHelper.LogMessage("Get SubWebs from '{0}' with time..", new object[]{spWeb.Webs.Count });
                rsWebWithTimeList = new List<RS_sWebWithTime>(spWeb.Webs.Count);
                // Each sub-web is disposed right after its URL is read.
                foreach (SPWeb subWeb in spWeb.Webs)
                {
                    using (subWeb)
                    {
                        RS_sWebWithTime sWebWithTime = new RS_sWebWithTime();
                        LogHelper.LogMessage("Get SubWeb = '{0}'", new object[] { subWeb.Url });
                        sWebWithTime.Url = subWeb.Url;
                        sWebWithTime.LastModified = spSite.LastContentModifiedDate;
                        rsWebWithTimeList.Add(sWebWithTime);
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                // When full enumeration is denied, the list is rebuilt from scratch using only the
                // sub-webs the current user can see, dropping any entries gathered before the
                // failure.
                SPWebCollection scriptWebs = spWeb.GetSubwebsForCurrentUser();
                rsWebWithTimeList = new List<RS_sWebWithTime>(scriptWebs.Count);
                foreach (SPWeb subWeb in scriptWebs)
                {
                    rsWebWithTime = new RS_sWebWithTime()
                    {
                        Url = subWeb.Url,
                        LastModified = spSite.LastContentModifiedDate
                    };
                    rsWebWithTimeList.Add(rsWebWithTime);
                    subWeb.Close();
                }
            }
            finally
            {
                // Restores the caller's access-denied setting and releases the site opened from
                // webUrl, whether or not enumeration succeeded.
                SPSecurity.CatchAccessDeniedException = catchAccessDeniedException;
                spSite.Dispose();
			}
            
            subWebs = rsWebWithTimeList.ToArray();
            LogHelper.LogMessage("Sucessfully got subWeb with time.", new object[0]);
        }
        /// <summary>
        /// Builds one RS_sWebMetadata for a web: identity, language, navigation and regional
        /// settings first, then security either from SharePoint role assignments or from an
        /// external provider when the web has a provider setting.
        /// </summary>
        private static void BuildWebMetadata(SPWeb web, out RS_sWebMetadata webMetadata)
        {
            SourceSiteCustomMetaData sourceSiteCustomMetaData = default(SourceSiteCustomMetaData); IExternalSecurityWeb externalSecurityWeb=default(IExternalSecurityWeb); ExternalSecurityWebProperty[] securityWebPropertyArray=default(ExternalSecurityWebProperty[]); Guid id=default(Guid);
            RS_sWebMetadata rsWebMetadata = new RS_sWebMetadata();
            id = web.ID;
            // The web GUID is written as 32 upper-case hex digits without hyphens.
            rsWebMetadata.WebID = id.ToString("N").ToUpper();
            rsWebMetadata.Title = web.Title;
            rsWebMetadata.Description = web.Description;
            rsWebMetadata.Author = GetWebAuthorName(web);
            rsWebMetadata.Language = web.Language;
            rsWebMetadata.NoIndex = web.Properties[Constants.ConstNoneIndexableWeb];
            rsWebMetadata.InheritNavigation = web.Navigation.UseShared;
            rsWebMetadata.TimeZone = web.RegionalSettings.TimeZone.ID;
            // The out parameter gets the object here; the fields set afterwards still reach the
            // caller because they go to the same instance.
            webMetadata = rsWebMetadata;
            SourceSiteCustomMetaData siteCustomMetaData = new SourceSiteCustomMetaData();
            siteCustomMetaData.Locale = new uint?(web.RegionalSettings.LocaleId);
            siteCustomMetaData.Collation = new short?(web.RegionalSettings.Collation);
            siteCustomMetaData.TimeZone = new ushort?(web.RegionalSettings.TimeZone.ID);
            siteCustomMetaData.CalendarType = new short?(web.RegionalSettings.CalendarType);
            siteCustomMetaData.AdjustHijriDays = new short?(web.RegionalSettings.AdjustHijriDays);
            siteCustomMetaData.ShowWeeks = web.RegionalSettings.ShowWeeks;
            siteCustomMetaData.AlternateCalendarType = new short?(web.RegionalSettings.AlternateCalendarType);
            siteCustomMetaData.WorkDays = new short?(web.RegionalSettings.WorkDays);
            siteCustomMetaData.FirstDayOfWeek = new uint?(web.RegionalSettings.FirstDayOfWeek);
            siteCustomMetaData.FirstWeekOfYear = new short?(web.RegionalSettings.FirstWeekOfYear);
            siteCustomMetaData.WorkDayStartHour = new short?(web.RegionalSettings.WorkDayStartHour);
            siteCustomMetaData.WorkDayEndHour = new short?(web.RegionalSettings.WorkDayEndHour);
            siteCustomMetaData.Time24 = web.RegionalSettings.Time24;
            sourceSiteCustomMetaData = siteCustomMetaData;
            rsWebMetadata.LastModified = web.Site.LastContentModifiedDate;
            // DateTime.MinValue means no forced recrawl time; only the external-security branch
            // replaces it.
            rsWebMetadata.LastModifiedForceRecrawl = DateTime.MinValue;
            rsWebMetadata.SourceSiteCustomMetaData = sourceSiteCustomMetaData;
            rsWebMetadata.ExternalSecurity = HasExternalSecurity(web);
            if (!HasExternalSecurity(web))
            {
                bool cad = SPSecurity.CatchAccessDeniedException;
                SPSecurity.CatchAccessDeniedException = false;
                try
                {
                    // If access is denied partway through this block, fields assigned before the
                    // throw keep their values and ValidSecurityInfo is not set to true, so the
                    // failure shows up as invalid security info rather than an exception.
                    rsWebMetadata.InheritedSecurity = !web.HasUniqueRoleAssignments;
                    rsWebMetadata.AllowAnonymousAccess = web.AllowAnonymousAccess;
                    rsWebMetadata.AnonymousViewListItems = true;
                    // Webs with unique role assignments send their permissions XML; inheriting
                    // webs send the parent web's URL, which names where the permissions come from.
                    rsWebMetadata.Permissions = web.HasUniqueRoleAssignments ? web.Permissions.Xml2 : web.ParentWeb.Url;
                    rsWebMetadata.ValidSecurityInfo = true;
                }
                catch (UnauthorizedAccessException)
                {
                }
                finally
                {
                    SPSecurity.CatchAccessDeniedException = cad;
            	}
            }
            else
            {
                externalSecurityWeb = LoadExternalSecurityWeb(web);
                rsWebMetadata.InheritedSecurity = false;
                rsWebMetadata.Permissions = externalSecurityWeb.GetPermission();
                // Security info counts as valid only when the provider returned a non-empty
                // permission string.
                rsWebMetadata.ValidSecurityInfo = rsWebMetadata.Permissions.Length > 0;
                rsWebMetadata.AllowAnonymousAccess = externalSecurityWeb.GetAnonymousState();
                rsWebMetadata.AnonymousViewListItems = true;
                rsWebMetadata.LastModifiedForceRecrawl = externalSecurityWeb.GetLastModified();
                // The later of the site's content time and the provider's time wins; e.g. if the
                // provider reports a change after the site's last content change, LastModified
                // moves up to the provider's time.
                if (rsWebMetadata.LastModifiedForceRecrawl > rsWebMetadata.LastModified)
                    rsWebMetadata.LastModified = rsWebMetadata.LastModifiedForceRecrawl;
                securityWebPropertyArray = externalSecurityWeb.GetProperties();
                rsWebMetadata.CategoryName = FindPropertyValue(securityWebPropertyArray, Constants.CategoryName);
                rsWebMetadata.CategoryId = FindPropertyValue(securityWebPropertyArray, "CategoryId");
                rsWebMetadata.CategoryIdPath = FindPropertyValue(securityWebPropertyArray, Constants.CategoryIdPath);
                // UsedInAutocat and IsBucketWeb depend only on whether the property exists, not on
                // its value.
                rsWebMetadata.UsedInAutocat = FindPropertyValue(securityWebPropertyArray, Constants.UsedInAutocat) != null;
                rsWebMetadata.CategoryBucketID = FindPropertyValue(securityWebPropertyArray, Constants.CategoryBucketID);
                rsWebMetadata.IsBucketWeb = FindPropertyValue(securityWebPropertyArray, Constants.IsBucketWeb) != null;
            }
        }
        private static string GetWebAuthorName(SPWeb web)
        {
            try
            {
                return ((SPPrincipal)web.Author).Name;
            }
            catch (SPException)
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// A null or empty provider setting means the web uses SharePoint's own security.
        /// </summary>
        private static bool HasExternalSecurity(SPWeb web)
        {
            if (web.ExternalSecurityProviderSetting == null)
                return false;

            return web.ExternalSecurityProviderSetting.Length > 0;
        }
        /// <summary>
        /// The provider setting is split on semicolons: part 0 is loaded as an assembly and part 1
        /// is the type name created from that assembly's file; the instance is initialized with the
        /// site and web before it is returned.
        /// </summary>
        private static IExternalSecurityWeb LoadExternalSecurityWeb(SPWeb web)
        {
            string[] strArray = web.ExternalSecurityProviderSetting.Split(StringSplits.SemiColon);
            IExternalSecurityWeb externalSecurityWeb = (IExternalSecurityWeb)Activator.CreateInstanceFrom(Assembly.Load(strArray[0]).Location, strArray[1]).Unwrap();
            externalSecurityWeb.Init(web.Site, web);
            return externalSecurityWeb;
        }
        /// <summary>
        /// Returns the value of the first property whose name matches exactly (case-sensitive),
        /// cast to string, or null when no property matches.
        /// </summary>
        private static string FindPropertyValue(IEnumerable<ExternalSecurityWebProperty> properties, string name)
        {
            using (IEnumerator<ExternalSecurityWebProperty> enumerator = properties.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    ExternalSecurityWebProperty current = enumerator.Current;
                    if (current.PropertyName == name)
                        return (string)current.PropertyValue;
                }
            }
            return null;
        }
        /// <summary>
        /// Reads the object type, item OID and property nodes from the query XML, writes the
        /// properties through UpdateItemProperties when there are enough of them, then loads the
        /// item by OID, updates it and returns its XML.
        /// </summary>
        private string UpdateItemFromXml(SPList list, XmlNode xmlQuery)
        {
            SPFileSystemObjectType fileObjectType = SPFileSystemObjectType.File; XmlNodeList xmlNodeList = default(XmlNodeList);
            LogHelper.LogMessage("Enter UpdateItemFromXml.", new object[0]);
            string objectTypeValue = string.Empty;
            XmlNode xmlNode = xmlQuery.SelectSingleNode(Constants.Value);
            if (xmlNode != null)
                objectTypeValue = xmlNode.InnerText;
            string oidValue = string.Empty;
            // Stays -1 when the query has no OID node.
            int oid=-1;
            XmlNode oidNode = xmlQuery.SelectSingleNode(Constants.xQuery_ItemProperty_OID);
            if (oidNode != null)
            {
                LogHelper.LogMessage("xmlItemProperty is not NULL!", new object[0]);
                oidValue = oidNode.InnerText;
                // A non-numeric OID makes int.Parse throw FormatException, ending the method
                // before any update.
                oid = int.Parse(oidValue);
                LogHelper.LogMessage("Item OID: {0}", new object[] { oid });
            }
            LogHelper.LogMessage("temp: {0}", new object[] { oidValue });
            // The Value node must name an SPFileSystemObjectType member; when it is missing, objectTypeValue
            // is empty and Enum.Parse throws ArgumentException.
            fileObjectType = (SPFileSystemObjectType)Enum.Parse(typeof(SPFileSystemObjectType), objectTypeValue);
            xmlNodeList = xmlQuery.SelectNodes(Constants.Properties);
            // Properties are written only above a per-type count: more than 5 nodes for a folder,
            // more than 4 for a file; e.g. a file with 5 property nodes is updated, one with 4 is
            // not, and any other object type is never updated here.
            if (fileObjectType == SPFileSystemObjectType.Folder && xmlNodeList.Count > 5 || fileObjectType == SPFileSystemObjectType.File && xmlNodeList.Count > 4)
            {
                Dictionary<string, object> query = ReadPropertyNodes(xmlQuery);
                StringBuilder stringBuilder = new StringBuilder();
                // The keys are joined with spaces only for the log line.
                foreach (string index in query.Keys)
                    stringBuilder.Append(index + " ");
                string properties = stringBuilder.ToString();
                LogHelper.LogMessage("Update {0} properties[{1}] before getting xml.", new object[] { query.Count, properties });
                UpdateItemProperties(list.ParentWeb.Url, list.ID, oid, query);
            }
            LogHelper.LogMessage("Leave UpdateItemFromXml.", new object[0]);
            // The item is fetched from the list after any property write, so the returned XML is
            // read from the freshly loaded item.
            SPListItem item = list.GetItemById(oid);
            ((SPItem) item).Update();
            return item.Xml;
        }
		#endregion
    }
}
