/*
 * Gathers SharePoint web metadata for a remote deployer and updates list items from request XML.
 * The helpers turn a subweb collection into XML, map web templates to remote template records,
 * copy a web's property bag, and list non-hidden lists and subwebs with modification times.
 * FillWebMetadata builds a web metadata record with regional settings and security data. That data
 * comes from the web's role assignments, or from an external provider created by reflection from
 * the web's provider setting. Two helpers change the process-wide
 * SPSecurity.CatchAccessDeniedException flag and restore it in a finally block.
 */
#pragma warning disable CA2202
#pragma warning disable CS0414
// ReSharper disable RedundantCast
// ReSharper disable InconsistentNaming
// ReSharper disable IdentifierTypo
// ReSharper disable StringLiteralTypo
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Xml;
using Microsoft.SharePoint;
using Talnelio.Common;
using Talnelio.Common.SPS2007LicenseService.ServiceAndDataContract;
using Talnelio.Common.SPS2007RH.SDC;
using CalneNia;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService :
        IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Writes one root element with one child per web, each child carrying the title and URL as
        /// attributes. Every enumerated SPWeb is disposed after it is written, so the caller must
        /// not reuse webs from this collection.
        /// </summary>
        private static string GetWebsXml(SPWebCollection webs)
        {
            var sb = new StringBuilder();
            using (var xmlWriter = new XmlTextWriter(new StringWriter(sb)))
            {
                xmlWriter.WriteStartElement(StringTable.zm(42511));
                {
                    foreach (SPWeb web in webs)
                    {
                        // Each SPWeb opened by the enumeration is disposed here, so no web stays
                        // open after its element is written.
                        using (web)
                        {
                            xmlWriter.WriteStartElement(StringTable.zm(42514));
                            xmlWriter.WriteAttributeString(StringTable.zm(12749), web.Title);
                            xmlWriter.WriteAttributeString(StringTable.zm(63621), web.Url);
                            xmlWriter.WriteEndElement();
                        }
                    }
                }

                xmlWriter.WriteEndElement();
                // Closing flushes the writer into the StringBuilder, so the builder holds the
                // complete document when it is read below.
                xmlWriter.Close();
            }

            return sb.ToString();
        }

        /// <summary>
        /// IsUnique is always false and IsCustom always true, whatever the template says.
        /// HasProvisionClass is true only when ProvisionClass is non-null and non-empty.
        /// </summary>
        private static RSTemplate CreateRemoteTemplate(SPWebTemplate template)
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
                HasProvisionClass = !string.IsNullOrEmpty(template.ProvisionClass)
            };
        }

        /// <summary>
        /// Returns an empty string instead of failing when reading the author throws SPException;
        /// any other exception propagates.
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

        private static void CopyPropertyBag(SPWeb web, RS_sWebMetadata targetWebMetadata)
        {
            LogHelper.LogInfo(StringTable.zm(42506), new object[] { web.Title });

            // When the web has no properties, PropertyBag is left as it was and is not replaced
            // with an empty dictionary.
            if (web.Properties == null || web.Properties.Count <= 0) return;

            targetWebMetadata.PropertyBag = new Dictionary<string, string>(web.Properties.Count);
            foreach (DictionaryEntry item in web.Properties)
            {
                string key, value;
                // Entries whose key or value is not a string are skipped.
                if (null == (key = item.Key as string)
                    || null == (value = item.Value as string)) 
                    continue;
                // A key matching this one name, ignoring case, is stored under the spelling from
                // the string table, so differently cased variants collapse into one entry and the
                // later one wins. All other keys are stored as they are.
                if (0 == string.Compare(key, StringTable.zm(21413), true))
                    targetWebMetadata.PropertyBag[StringTable.zm(21413)] = value;
                else
                    targetWebMetadata.PropertyBag[key] = value;
            }
        }

        /// <summary>
        /// Produces one record per non-hidden list, holding its ID, its last item modification date
        /// and whether its item count is zero.
        /// </summary>
        private static void GetListsWithTime(SPWeb web, out RS_sListWithTime[] lists)
        {
            var newLists = new List<RS_sListWithTime>();
            // The web name is added between two fixed strings only when it is non-empty. The
            // result is used only in log messages.
            string webString = web.Title + (string.IsNullOrEmpty(web.Name) ? string.Empty : StringTable.zm(42586)
                                                                                           + web.Name + StringTable.zm(42567));
            LogHelper.LogInfo(StringTable.zm(42565), new object[] { webString, web.Lists.Count });
            for (var index = 0; index < web.Lists.Count; index++)
            {
                var spList = web.Lists[index];
                if (spList.Hidden)
                {
                    continue;
                }
                // The list ID uses the same format string as WebID in FillWebMetadata and is
                // uppercased, so list and web identifiers share one textual form.
                var item = new RS_sListWithTime { InternalName = spList.ID.ToString(StringTable.zm(19506)).ToUpper() };

                item.LastModified = spList.LastItemModifiedDate;
                item.IsEmpty = (spList.ItemCount == 0);

                newLists.Add(item);
            }

            lists = newLists.ToArray();

            LogHelper.LogInfo(StringTable.zm(42495), new object[] { webString });
        }

        private static void GetSubwebsWithTime(SPWeb web, out RS_sWebWithTime[] webs, string webUrl)
        {
            LogHelper.LogInfo(StringTable.zm(42301), new object[] { webUrl });
            // We would like to catch access denied exceptions when we are enumarating subwebs
            var catchAccessDenied = SPSecurity.CatchAccessDeniedException;
            // With the flag off, SharePoint throws UnauthorizedAccessException instead of
            // redirecting to an access-denied page, which lets the catch below handle it.
            SPSecurity.CatchAccessDeniedException = false;
            SPSite site = SharePointUtils.OpenSite(webUrl);

            try
            {
                LogHelper.LogInfo(StringTable.zm(42268), new object[] { web.Webs.Count });

                List<RS_sWebWithTime> resultList = new List<RS_sWebWithTime>(web.Webs.Count);
                try
                {
                    foreach (SPWeb subWeb in web.Webs)
                    {
                        using (subWeb)
                        {
                            RS_sWebWithTime result = new RS_sWebWithTime();
                            LogHelper.LogInfo(StringTable.zm(42349), new object[] { subWeb.Url });
                            result.Url = subWeb.Url;
                            // Every entry gets the containing site collection's last content
                            // modification date, so all subwebs share one timestamp.
                            result.LastModified = site.LastContentModifiedDate;
                            resultList.Add(result);
                        }
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    // If full enumeration is denied partway, the partial results are discarded and
                    // the list is rebuilt from the subwebs the current user can access. Each of
                    // those webs is closed after its URL is read.
                    var cachedSubWebs = web.GetSubwebsForCurrentUser();
                    resultList = new List<RS_sWebWithTime>(cachedSubWebs.Count);
                    foreach (SPWeb subWeb in cachedSubWebs)
                    {
                        RS_sWebWithTime result = new RS_sWebWithTime()
                        {
                            Url = subWeb.Url,
                            LastModified = site.LastContentModifiedDate
                        };
                        resultList.Add(result);
                        subWeb.Close();
                    }
                }

                // The out parameter is assigned only after one of the two paths finishes. If the
                // fallback throws, the exception propagates after the finally block runs.
                webs = resultList.ToArray();
            }
            finally
            {
                // Disposing the site and restoring the caller's flag value run whether enumeration
                // succeeded or not.
                site.Dispose();
                SPSecurity.CatchAccessDeniedException = catchAccessDenied;
            }

            LogHelper.LogInfo(StringTable.zm(42162), new object[0]);
        }

        private static void FillWebMetadata(SPWeb web, out RS_sWebMetadata webMetadata)
        {
            // Author uses GetWebAuthorName, so an unreadable author becomes an empty string.
            // TimeZone is also copied into the custom record below.
            var wmd = new RS_sWebMetadata
            {
                WebID = web.ID.ToString(StringTable.zm(19506)).ToUpper(),
                Title = web.Title,
                Description = web.Description,
                Author = GetWebAuthorName(web),
                Language = web.Language,
                NoIndex = web.Properties[StringTable.zm(42132)],
                InheritNavigation = web.Navigation.UseShared,
                TimeZone = web.RegionalSettings.TimeZone.ID,
            };

            // webMetadata and wmd point to the same object, so later assignments through wmd still
            // reach the caller.
            webMetadata = wmd;
            
            //s2007 - get webs regionals settings

            {
                // Regional settings are copied into a separate record, with several enum and
                // numeric values narrowed to short.
                var custom = new SourceSiteCustomMetaData
                {
                    Locale = web.RegionalSettings.LocaleId,
                    Collation = web.RegionalSettings.Collation,
                    TimeZone = web.RegionalSettings.TimeZone.ID,
                    CalendarType = (short)web.RegionalSettings.CalendarType,
                    AdjustHijriDays = (short)web.RegionalSettings.AdjustHijriDays,
                    ShowWeeks = web.RegionalSettings.ShowWeeks,
                    AlternateCalendarType = (short)web.RegionalSettings.AlternateCalendarType,
                    WorkDays = (short)web.RegionalSettings.WorkDays,
                    FirstDayOfWeek = web.RegionalSettings.FirstDayOfWeek,
                    FirstWeekOfYear = (short)web.RegionalSettings.FirstWeekOfYear,
                    WorkDayStartHour = (short)web.RegionalSettings.WorkDayStartHour,
                    WorkDayEndHour = (short)web.RegionalSettings.WorkDayEndHour,
                    Time24 = web.RegionalSettings.Time24
                };

                webMetadata.SourceSiteCustomMetaData = custom;
            }

            // LastModified starts as the site collection's date. LastModifiedForceRecrawl stays at
            // MinValue unless the external provider path changes it.
            wmd.LastModified = web.Site.LastContentModifiedDate;
            wmd.LastModifiedForceRecrawl = DateTime.MinValue;
            wmd.ExternalSecurity = HasExternalSecurity(web);

            if (!HasExternalSecurity(web))
            {
                var catchAccessDenied = SPSecurity.CatchAccessDeniedException;
                // The flag is turned off so that an access failure throws
                // UnauthorizedAccessException. The empty catch then leaves ValidSecurityInfo
                // unset, and any fields assigned before the failure keep their values.
                SPSecurity.CatchAccessDeniedException = false;
                try
                {
                    wmd.InheritedSecurity = !web.HasUniqueRoleAssignments;
                    wmd.AllowAnonymousAccess = web.AllowAnonymousAccess;
                    wmd.AnonymousViewListItems = true;

                    // Holds the web's permission XML when it has unique role assignments;
                    // otherwise it holds the parent web's URL.
                    wmd.Permissions = web.HasUniqueRoleAssignments
                                          ? web.Permissions.Xml2
                                          : web.ParentWeb.Url;
                    
                    wmd.ValidSecurityInfo = true;
                }
                catch (UnauthorizedAccessException)
                {
                }
                finally
                {
                    SPSecurity.CatchAccessDeniedException = catchAccessDenied;
                }
                // Returning here skips the external provider path below.
                return;
            }

            // From here on, security comes only from the provider named in the web's setting.
            // Inheritance is reported as false.
            IExternalSecurityWeb provider = CreateExternalSecurity(web);
            wmd.InheritedSecurity = false;
            wmd.AllowAnonymousAccess = provider.GetAnonymousState();
            wmd.AnonymousViewListItems = true;
            wmd.Permissions = provider.GetPermission();
            // Security info counts as valid only when the provider returned a non-empty permission
            // string.
            wmd.ValidSecurityInfo = wmd.Permissions.Length > 0;
            wmd.LastModifiedForceRecrawl = provider.GetLastModified();
            // If the site date is day 10 and the provider reports day 12, LastModified becomes day
            // 12. A provider date of day 8 leaves day 10 in place.
            if (wmd.LastModifiedForceRecrawl > wmd.LastModified)
            {
                wmd.LastModified = wmd.LastModifiedForceRecrawl;
            }

            ExternalSecurityWebProperty[] properties = provider.GetProperties();
            // Each lookup returns the first matching value or null. The two flags test only for a
            // non-null value, so a property present with a null value reads as false.
            wmd.CategoryName = FindPropertyValue(properties, StringTable.zm(42041));
            wmd.CategoryId = FindPropertyValue(properties, StringTable.zm(42025));
            wmd.CategoryIdPath = FindPropertyValue(properties, StringTable.zm(42220));
            wmd.UsedInAutocat = FindPropertyValue(properties, StringTable.zm(42140)) != null;
            wmd.CategoryBucketID = FindPropertyValue(properties, StringTable.zm(42107));
            wmd.IsBucketWeb = FindPropertyValue(properties, StringTable.zm(42061)) != null;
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
        /// External security applies when the provider setting is non-null and non-empty.
        /// </summary>
        private static bool HasExternalSecurity(SPWeb web)
        {
            return (web.ExternalSecurityProviderSetting != null && web.ExternalSecurityProviderSetting.Length > 0);
        }

        /// <summary>
        /// The setting is split on semicolons. Assembly.Load finds the assembly file, the type is
        /// instantiated from it and unwrapped, and Init receives the site and web before the
        /// provider is used. A setting with fewer than two parts throws IndexOutOfRangeException.
        /// </summary>
        private static IExternalSecurityWeb CreateExternalSecurity(SPWeb web)
        {
            // item1 == assembly name, item2 == type name
            string[] items = web.ExternalSecurityProviderSetting.Split(StringSplits.SemiColon);

            IExternalSecurityWeb provider = (IExternalSecurityWeb)Activator.CreateInstanceFrom(
                                                Assembly.Load(items[0]).Location,
                                                items[1]).Unwrap();
            provider.Init(web.Site, web);

            return provider;
        }

        /// <summary>
        /// Searches linearly with case-sensitive ordinal string equality. The cast throws
        /// InvalidCastException if the matching value is not a string.
        /// </summary>
        private static string FindPropertyValue(IEnumerable<ExternalSecurityWebProperty> permissions, string propertyName)
        {
            foreach (ExternalSecurityWebProperty perm in permissions)
            {
                if (perm.PropertyName == propertyName)
                {
                    return (string)perm.PropertyValue;
                }
            }
            return null;
        }

        private string UpdateListItemFromXml(SPList requestList, XmlNode requestPropertiesXml)
        {
            LogHelper.LogInfo(StringTable.zm(43953), new object[0]);
            string elementValue = string.Empty;
            XmlNode item = requestPropertiesXml.SelectSingleNode(StringTable.zm(43939));
            if (item != null)
            {
                elementValue = item.InnerText;
            }
            string elementValue2 = string.Empty;
            // num stays -1 when the request has no id node, and GetItemById below is then called
            // with -1.
            int num = -1;
            XmlNode xmlNode = requestPropertiesXml.SelectSingleNode(StringTable.zm(43928));
            if (xmlNode != null)
            {
                LogHelper.LogInfo(StringTable.zm(44020), new object[0]);
                elementValue2 = xmlNode.InnerText;
                // int.Parse throws FormatException on non-numeric text.
                num = int.Parse(elementValue2);
                LogHelper.LogInfo(StringTable.zm(43985), new object[] { num });
            }
            LogHelper.LogInfo(StringTable.zm(43837), new object[] { elementValue2 });

            // If the type node is missing, elementValue stays empty and Enum.Parse throws
            // ArgumentException.
            SPFileSystemObjectType requestType = (SPFileSystemObjectType)Enum.Parse(typeof(SPFileSystemObjectType), elementValue);
            XmlNodeList props = requestPropertiesXml.SelectNodes(StringTable.zm(43780));

            // Field values are written only when there are more than five property nodes for a
            // folder or more than four for a file. A file request with exactly four nodes skips
            // the update, and other object types never update.
            if ((requestType == SPFileSystemObjectType.Folder && props.Count > 5)
                || (requestType == SPFileSystemObjectType.File && props.Count > 4))
            {
                Dictionary<string, object> propertyCollection = ReadFieldValues(requestPropertiesXml);
                StringBuilder sb = new StringBuilder();
                foreach (string current in propertyCollection.Keys)
                {
                    // The keys are joined with a separator only to build a log message.
                    sb.Append(current + StringTable.zm(798));
                }
                string value = sb.ToString();
                LogHelper.LogInfo(StringTable.zm(43788), new object[] { propertyCollection.Count, value });
                // The update is addressed by the parent web URL, the list ID and the parsed item
                // id.
                UpdateItemProperties(requestList.ParentWeb.Url, requestList.ID, num, propertyCollection);
            }

            LogHelper.LogInfo(StringTable.zm(43880), new object[0]);
            // The item is reloaded by id after any property update and then saved. Its XML is
            // returned whether or not any fields were written.
            SPListItem item2 = requestList.GetItemById(num);
            item2.Update();
            return item2.Xml;
        }
    }
}
