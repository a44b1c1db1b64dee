/*
 * Helpers that turn SharePoint webs, lists and templates into plain result objects or XML, and
 * apply an XML description back onto a list item. The Get* methods fill the out parameters with
 * RS_ types: GetWebMetadata builds one web's metadata, GetListsWithTime and GetWebsWithTime give
 * time-stamped child lists and subwebs, and BuildWebsXml and ConvertTemplate shape collections and
 * templates. For security data, a web with an external security provider setting is asked through
 * a provider loaded by reflection; any other web is read directly from its role assignments. Both
 * SharePoint reads temporarily clear SPSecurity.CatchAccessDeniedException so denied access
 * surfaces as UnauthorizedAccessException, and they restore it in a finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using System.Xml;

using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

using Microsoft.Office.InfoPath.Server;
using Microsoft.Office.InfoPath.Server.Administration;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Administration.Health;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Publishing;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// The Service WCF
    /// </summary>
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        #region helper methods

        /// <summary>
        /// Writes no XML declaration, so the result is a bare fragment such as
        /// &lt;WebCollection&gt;&lt;web title="T" url="U" /&gt;&lt;/WebCollection&gt;, and an empty
        /// collection gives &lt;WebCollection /&gt;.
        /// </summary>
        private static string BuildWebsXml(SPWebCollection webs)
        {
            StringBuilder output = new StringBuilder();

            using (StringWriter stringWriter = new StringWriter(output))
            using (XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter))
            {
                xmlWriter.WriteStartElement("WebCollection");
                foreach (SPWeb web in webs)
                {
                    // Each SPWeb the enumerator hands out is disposed as soon as its title and URL
                    // are written, so no more than one is open at a time.
                    using (web)
                    {
                        xmlWriter.WriteStartElement("web");
                        xmlWriter.WriteAttributeString("title", web.Title);
                        xmlWriter.WriteAttributeString("url", web.Url);
                        xmlWriter.WriteEndElement();
                    }
                }
                xmlWriter.WriteEndElement();
                // Closing the writer flushes pending output into the StringBuilder before it is
                // read below.
                xmlWriter.Close();
            }

            return output.ToString();
        }

        /// <summary>
        /// IsUnique is always false and IsCustom always true, whatever the template;
        /// HasProvisionClass is true only when ProvisionClass is non-empty.
        /// </summary>
        private static RSTemplate ConvertTemplate(SPWebTemplate template)
        {
            return new RSTemplate()
            {
                Id = template.ID,
                Title = template.Title,
                Name = template.Name,
                IsUnique = false,
                IsHidden = template.IsHidden,
                IsCustom = true,
                IsSubWebOnly = template.IsSubWebOnly,
                IsRootWebOnly = template.IsRootWebOnly,
                ImageUrl = template.ImageUrl,
                DisplayCategory = template.DisplayCategory,
                FilterCategories = template.FilterCategories,
                HasProvisionClass = (!string.IsNullOrEmpty(template.ProvisionClass))
            };
        }

        /// <summary>
        /// Yields an empty string instead of failing when reading the list author throws
        /// SPException.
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
        /// Leaves webinfo.PropertyBag untouched when the web has no properties. Entries whose key
        /// or value is not a string are skipped.
        /// </summary>
        private static void FillPropertyBag(SPWeb web, RS_sWebMetadata webinfo)
        {
            LogHelper.WriteInfoLog("FixWebCustomProperties for web {0}.", new object[] { web.Title });

            if (web.Properties == null || web.Properties.Count <= 0) return;

            // Created with the default comparer, so keys differing only in case stay separate
            // entries.
            webinfo.PropertyBag = new Dictionary<string, string>(web.Properties.Count);

            foreach (DictionaryEntry entry in web.Properties)
            {
                string propertyKey = entry.Key as string;
                if (propertyKey == null) continue;
                string propertyValue = entry.Value as string;
                if (propertyValue == null) continue;
                // A key matching vti_associatedvisitorgroup in any case is stored under the
                // lower-case spelling, so readers find it under one fixed key; if several such
                // keys exist, the last one enumerated wins.
                if (string.Compare(propertyKey, "vti_associatedvisitorgroup", true) == 0)
                {
                    webinfo.PropertyBag["vti_associatedvisitorgroup"] = propertyValue;
                }
                else
                {
                    webinfo.PropertyBag[propertyKey] = propertyValue; 
                }
            }
        }

        /// <summary>
        /// Only visible lists are returned, in the order of web.Lists.
        /// </summary>
        private static void GetListsWithTime(SPWeb web, out RS_sListWithTime[] lists)
        {
            // Label for the log lines only, e.g. title "Docs" and name "docs" give "Docs(docs)",
            // and an empty name gives just "Docs".
            string webKey = web.Title + (string.IsNullOrEmpty(web.Name) ? string.Empty : "(" + web.Name + ")");
            LogHelper.WriteInfoLog("GetLists for web {0}, looking between {1} lists...", new object[] { webKey, web.Lists.Count });
            List<RS_sListWithTime> listWithTime = new List<RS_sListWithTime>();
            for (int i = 0; i < web.Lists.Count; i++)
            {
                SPList list = web.Lists[i];
                if (!list.Hidden)
                {
                    RS_sListWithTime listTime = new RS_sListWithTime();
                    // The "B" format gives a braced GUID such as {0a1b...}, and ToUpper makes its
                    // hex digits upper-case, the same form used for WebID below.
                    listTime.InternalName = list.ID.ToString("B").ToUpper();
                    // IsEmpty is true exactly when ItemCount is 0.
                    listTime.IsEmpty = list.ItemCount == 0;
                    listTime.LastModified = list.LastItemModifiedDate;
                    listWithTime.Add(listTime);
                }
            }
            lists = listWithTime.ToArray();            
            LogHelper.WriteInfoLog("GetLists for web {0} finished", new object[] { webKey });
        }

        /// <summary>
        /// Every entry gets the same LastModified, the content modified date of the site opened
        /// from parentid, not a per-subweb time.
        /// </summary>
        private static void GetWebsWithTime(SPWeb web, out RS_sWebWithTime[] webs,string parentid)
        {
            LogHelper.WriteInfoLog("GetWebs for web {0}", new object[] { parentid });
            webs = null;
            // With the flag off, a denied read of web.Webs throws UnauthorizedAccessException,
            // which the catch block below handles.
            bool currVal = Microsoft.SharePoint.SPSecurity.CatchAccessDeniedException;
            Microsoft.SharePoint.SPSecurity.CatchAccessDeniedException = false;
            // Opened before the try so the finally block can dispose it whichever path runs.
            SPSite currSite = SharePointUtils.OpenSite(parentid);
            RS_sWebWithTime webTime = null;
            List<RS_sWebWithTime> webCollection;
            try
            {
                LogHelper.WriteInfoLog("Get {0} SubWebs for current web", new object[] { web.Webs.Count });
                webCollection = new List<RS_sWebWithTime>(web.Webs.Count);
                foreach (SPWeb subWeb in web.Webs)
                {
                    using (subWeb)
                    {
                        RS_sWebWithTime webWithTime = new RS_sWebWithTime();
                        LogHelper.WriteInfoLog("Searching for subWeb {0}", new object[] { subWeb.Url });
                        webWithTime.Url = subWeb.Url;
                        webWithTime.LastModified = currSite.LastContentModifiedDate;
                        webCollection.Add(webWithTime);
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                // On access denied, entries already collected are dropped and the list is rebuilt
                // only from the subwebs the current user can see.
                SPWebCollection subWebs = web.GetSubwebsForCurrentUser();
                webCollection = new List<RS_sWebWithTime>(subWebs.Count);
                foreach (SPWeb subWeb in subWebs)
                {
                    webTime = new RS_sWebWithTime { 
                        Url = subWeb.Url, 
                        LastModified = currSite.LastContentModifiedDate
                    };
                    webCollection.Add(webTime);
                    subWeb.Close();
                }

            }
            finally
            {
                // Restored even when an exception escapes, so the process-wide setting is not left
                // changed for later calls.
                Microsoft.SharePoint.SPSecurity.CatchAccessDeniedException = currVal;
                if (currSite != null)
                {
                    currSite.Dispose();
                }
            }
            // If an exception other than UnauthorizedAccessException escapes the try, this line is
            // not reached and it propagates to the caller.
            webs = webCollection.ToArray();            
            LogHelper.WriteInfoLog("GetWebs for web {0} finished", new object[0]);
        }

        /// <summary>
        /// The security fields come from one of two sources: the external provider when a provider
        /// setting exists, otherwise the web's own role assignments.
        /// </summary>
        private static void GetWebMetadata(SPWeb web, out RS_sWebMetadata webinfo)
        {
            SourceSiteCustomMetaData scsmd;
            webinfo = new RS_sWebMetadata();
            webinfo.WebID = web.ID.ToString("B").ToUpper();            
            webinfo.Title = web.Title;
            webinfo.Description = web.Description;
            webinfo.Author = GetWebAuthorName(web);
            webinfo.Language = web.Language;
            // Raw property bag value, null when the key is absent.
            webinfo.NoIndex = web.Properties["vti_indexwebdefault"];
            webinfo.InheritNavigation = web.Navigation.UseShared;
            webinfo.TimeZone = web.RegionalSettings.TimeZone.ID;

            // Each regional setting is cast to a nullable numeric type; values are copied, not
            // looked up again later.
            scsmd = new SourceSiteCustomMetaData
            {
                Locale = (uint?)web.RegionalSettings.LocaleId,
                Collation = (short?)web.RegionalSettings.Collation,
                TimeZone = (ushort?)web.RegionalSettings.TimeZone.ID,
                CalendarType = (short?)web.RegionalSettings.CalendarType,
                AdjustHijriDays = (short?)web.RegionalSettings.AdjustHijriDays,
                ShowWeeks = web.RegionalSettings.ShowWeeks,
                AlternateCalendarType = (short?)web.RegionalSettings.AlternateCalendarType,
                WorkDays = (short?)web.RegionalSettings.WorkDays,
                FirstDayOfWeek = (uint?)web.RegionalSettings.FirstDayOfWeek,
                FirstWeekOfYear = (short?)web.RegionalSettings.FirstWeekOfYear,
                WorkDayStartHour = (short?)web.RegionalSettings.WorkDayStartHour,
                WorkDayEndHour = (short?)web.RegionalSettings.WorkDayEndHour,
                Time24 = web.RegionalSettings.Time24
            };
            webinfo.SourceSiteCustomMetaData = scsmd;

            // Starts as the site-wide content modified date, and DateTime.MinValue marks that no
            // provider has forced a recrawl time yet.
            webinfo.LastModified = web.Site.LastContentModifiedDate;
            webinfo.LastModifiedForceRecrawl = DateTime.MinValue;

            webinfo.ExternalSecurity = HasExternalSecurity(web);
            if (HasExternalSecurity(web))
            {
                IExternalSecurityWeb provider = LoadExternalSecurity(web);
                webinfo.Permissions = provider.GetPermission();
                webinfo.LastModifiedForceRecrawl = provider.GetLastModified();
                webinfo.InheritedSecurity = false;
                webinfo.AllowAnonymousAccess = provider.GetAnonymousState();
                webinfo.AnonymousViewListItems = true;
                // LastModified becomes the later of the two times; if the provider reports a time
                // after the site's, that time wins, otherwise the site's is kept.
                if (webinfo.LastModifiedForceRecrawl > webinfo.LastModified)
                {
                    webinfo.LastModified = webinfo.LastModifiedForceRecrawl;
                }
                // Security info counts as valid only when the provider returned non-empty
                // permissions.
                webinfo.ValidSecurityInfo = webinfo.Permissions.Length > 0;

                IEnumerable<ExternalSecurityWebProperty> properties = provider.GetProperties();
                webinfo.CategoryId = GetPropertyValue(properties, "CategoryId");
                webinfo.CategoryIdPath = GetPropertyValue(properties, "CategoryIdPath");
                // UsedInAutocat and IsBucketWeb are true whenever the property exists with a
                // non-null value, whatever that value is; the other category fields are null when
                // absent.
                webinfo.UsedInAutocat = (GetPropertyValue(properties, "UsedInAutocat") != null);
                webinfo.CategoryName = GetPropertyValue(properties, "CategoryName");
                webinfo.CategoryBucketID = GetPropertyValue(properties, "CategoryBucketID");
                webinfo.IsBucketWeb = (GetPropertyValue(properties, "IsBucketWeb") != null);
            }
            else
            {
                bool currVal = Microsoft.SharePoint.SPSecurity.CatchAccessDeniedException;
                Microsoft.SharePoint.SPSecurity.CatchAccessDeniedException = false;
                // If access is denied part way, the fields already set keep their values and
                // ValidSecurityInfo is not set to true here.
                try
                {
                    webinfo.InheritedSecurity = !web.HasUniqueRoleAssignments;

                    webinfo.AllowAnonymousAccess = web.AllowAnonymousAccess;
                    webinfo.AnonymousViewListItems = true;
                    // Holds the permission XML when the web has unique role assignments, otherwise
                    // the parent web's URL, so consumers must tell the two forms apart by
                    // InheritedSecurity.
                    webinfo.Permissions = web.HasUniqueRoleAssignments ? web.Permissions.Xml2 : web.ParentWeb.Url;
                    webinfo.ValidSecurityInfo = true;
                }
                catch (UnauthorizedAccessException)
                {
                }
                finally
                {
                    Microsoft.SharePoint.SPSecurity.CatchAccessDeniedException = currVal;
                }
            }
        }

        private static string GetWebAuthorName(SPWeb web)
        {
            try
            {
                return web.Author.Name;
            }
            catch (SPException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// True only for a non-null, non-empty ExternalSecurityProviderSetting.
        /// </summary>
        private static bool HasExternalSecurity(SPWeb web)
        {
            if (web.ExternalSecurityProviderSetting == null)
            {
                return false;
            }
            return (web.ExternalSecurityProviderSetting.Length > 0);
        }

        /// <summary>
        /// The setting must hold at least two parts: the first is an assembly name and the second a
        /// type name in that assembly; fewer parts make the array index throw.
        /// </summary>
        private static IExternalSecurityWeb LoadExternalSecurity(SPWeb web)
        {
            string[] strArray = web.ExternalSecurityProviderSetting.Split(StringSplits.SemiColon);
            // The assembly is loaded only to find its file path, which CreateInstanceFrom then
            // needs.
            string location = Assembly.Load(strArray[0]).Location;
            IExternalSecurityWeb unwrap = (IExternalSecurityWeb)Activator.CreateInstanceFrom(location, strArray[1]).Unwrap();
            // The provider is initialised with the site and web before any of its getters are
            // called in GetWebMetadata.
            unwrap.Init(web.Site, web);
            return unwrap;
        }

        /// <summary>
        /// Returns the first property whose name matches exactly, case-sensitively, or null when
        /// none matches.
        /// </summary>
        private static string GetPropertyValue(IEnumerable<ExternalSecurityWebProperty> properties, string name)
        {
            foreach (ExternalSecurityWebProperty property in properties)
            {
                if (property.PropertyName == name)
                {
                    // Throws InvalidCastException if the matched value is not a string.
                    return (string) property.PropertyValue;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the object type and item ID from itemNode, pushes any extra field values through
        /// UpdateItemProperties, then reloads the item and returns its XML after Update.
        /// </summary>
        private string UpdateListItem(SPList list, XmlNode itemNode)
        {
            LogHelper.WriteInfoLog(StringResolver.GetString(60676), new object[0]);
            string objectType = string.Empty;
            XmlNode typeNode = itemNode.SelectSingleNode(StringResolver.GetString(60694));
            if (typeNode != null)
            {
                objectType = typeNode.InnerText;
            }

            string itemIdText = string.Empty;
            // Stays -1 when itemNode has no ID node.
            int itemId = -1;
            XmlNode idNode = itemNode.SelectSingleNode(StringResolver.GetString(60779));
            if (idNode != null)
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(60743), new object[0]);
                itemIdText = idNode.InnerText;
                // Throws FormatException if the ID text is not an integer.
                itemId = int.Parse(itemIdText);
                LogHelper.WriteInfoLog(StringResolver.GetString(60836), new object[] { itemId });
            }
            LogHelper.WriteInfoLog(StringResolver.GetString(60800), new object[] { itemIdText });

            // Throws if the type text is empty or not an SPFileSystemObjectType name.
            SPFileSystemObjectType fileSystemObjectType = (SPFileSystemObjectType)Enum.Parse(typeof(SPFileSystemObjectType), objectType);
            XmlNodeList fieldNodes = itemNode.SelectNodes(StringResolver.GetString(60919));

            bool hasProperties;
            // Properties are applied only past a per-type field count: a folder needs more than 5
            // field nodes and a file more than 4, so a file with 5 qualifies and a folder with 5
            // does not; other types never qualify.
            if (fileSystemObjectType == SPFileSystemObjectType.Folder)
            {
                hasProperties = fieldNodes.Count > 5;
            }
            else
            {
                hasProperties = fileSystemObjectType == SPFileSystemObjectType.File && fieldNodes.Count > 4;
            }

            if (hasProperties)
            {
                // The key list is built only for the log line; the dictionary itself is what
                // UpdateItemProperties receives.
                Dictionary<string, object> properties = ReadPropertyBag(itemNode);
                StringBuilder keys = new StringBuilder();
                foreach (string key in properties.Keys)
                {
                    keys.Append(key + StringResolver.GetString(17809));
                }
                string keyList = keys.ToString();
                LogHelper.WriteInfoLog(StringResolver.GetString(60927), new object[] { properties.Count, keyList });
                UpdateItemProperties(list.ParentWeb.Url, list.ID, itemId, properties);
            }

            LogHelper.WriteInfoLog(StringResolver.GetString(60891), new object[0]);
            // The item is fetched after UpdateItemProperties has run, so the returned XML comes
            // from the item as it is read at this point.
            SPListItem item = list.GetItemById(itemId);
            item.Update();
            return item.Xml;
        }

        #endregion

    }
}
