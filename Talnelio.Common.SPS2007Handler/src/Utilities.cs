using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Permissions;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Publishing;
using Talnelio.Common.SPS2003Handler;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.WebPartPages;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// This class contains specific functionality for SPS2007
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Using Utilities")]
    public class Utilities:IUtilities
    {
        /// <summary>
        /// Retreive the SchemaList Template from WSS.
        /// </summary>
        /// <param name="featureId">The schema feature id</param>
        /// <param name="listName">The list name</param>
        /// <param name="lcid">The language of the list</param>
        /// <returns>
        /// Returns Xml document that point to the schema.xml file in the WSS 
        /// </returns>
        public XmlDocument RetrieveFeatureListTemplateSchemaXml(Guid featureId, string listName, uint lcid)
        {
            // The indexer lookup is not null-checked here, so an unknown feature id is only
            // detected when the reflective call below fails on a null definition.
            SPFeatureDefinition definition = SPFarm.Local.FeatureDefinitions[featureId];

            // Build the "Custom Definition Path" 
            // It points to "wss\template\features\{Feature Folder}\{List Name}\schema.xml"
            string definitionPath = listName + Path.DirectorySeparatorChar + Strings.SchemaXmlFileName;

            // Retreive the schema.xml file using internal APIs
            try
            {
                // The schema loader is not public, so it is found by type and member name inside
                // the assembly that holds SPFeatureDefinition; the culture picks the localised
                // resources used while parsing the schema.
                return definition.GetType().Assembly.GetType(Strings.InternalAPIGetClassType).InvokeMember(Strings.InternalAPIGetAPIMethod,
            BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod,
            null, definition,
            new object[]
                {
                    definition,
                    definitionPath,
                    new CultureInfo((int)lcid, false)
                }) as XmlDocument;
            }
            catch (TargetInvocationException ex)
            {
                // Reflection wraps whatever the target throws; rethrowing the inner exception
                // gives callers the SharePoint error itself, at the cost of its original stack
                // trace.
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// To handle list data validation exception.
        /// </summary>
        /// <param name="errException">errException.</param>
        /// <param name="validationMessage">validationMessage.</param>
        /// <returns>
        /// Returns true if exception is handled.
        /// </returns>
        public bool HandleListDataValidationException(Exception errException, out string validationMessage)
        {
            // This farm version needs no special validation handling, so the exception is never
            // treated as handled and the message stays empty.
            validationMessage = string.Empty;
            return false;
        }

        /// <summary>
        /// Gets the special fields to be modified.
        /// </summary>
        public List<Guid> SpecialFieldsToBeModified
        {
            get
            {
                // A new empty list is returned on every read, so callers may change it without
                // affecting later reads.
                return new List<Guid>();
            }
        }

        /// <summary>
        /// Get the current qualified assembly name for 2007.
        /// </summary>
        /// <param name="assemblyName">The current SPS2007 AssemblyName</param>
        /// <returns> new qualified assembly name.</returns>
        public string GetCurrentQualifiedAssemblyName(string assemblyName)
        {
            var currentAssembly = new AssemblyName(assemblyName);
            if (currentAssembly.Name.StartsWith("Microsoft.SharePoint", StringComparison.InvariantCultureIgnoreCase))
            {
                if (currentAssembly.Version != null)
                {
                    if (currentAssembly.Version.ToString() != "12.0.0.0")
                    {
                        assemblyName = assemblyName.Replace(currentAssembly.Version.ToString(), "12.0.0.0");
                    }
                }
                else
                {
                    assemblyName += ", Version=12.0.0.0";
                }
            }

            return assemblyName;
        }

        /// <summary>
        /// To handle default view conflict
        /// </summary>
        /// <param name="listTemplateType">listTemplateType.</param>
        /// <returns>
        /// Returns true if exception is handled.
        /// </returns>
        public bool HandleDefaultViewConflict(int listTemplateType)
        {
            return false;
        }

        /// <summary>
        /// Changes the view type.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="listGuid">The list GUID.</param>
        /// <param name="viewUrl">The view URL.</param>
        /// <param name="orderedView">if set to <c>true</c> [ordered view].</param>
        /// <returns></returns>
        public bool ModifyViewFlags(string siteUrl, Guid listGuid, String viewUrl, bool orderedView)
        {
            return false;
        }

        /// <summary>
        /// Return branding flags of site
        /// </summary>
        /// <param name="siteUrl">The siteUrl</param>
        /// <returns>
        /// Dictionary
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Everything must be swallowed")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Only using internally")]
        public Dictionary<string, bool> GetNavigationFlags(string siteUrl)
        {
            // On any failure, or for a web that is not a publishing web, the dictionary comes back
            // empty rather than null, so callers must test for missing keys.
            var brandingFlags = new Dictionary<string, bool>();
            SPWeb targetWeb = null;
            PublishingWeb publishingWeb = null;
            try
            {
                targetWeb = SharePointHelper.OpenWeb(siteUrl);
                LogHelper.LogLevelMessage(LogLevel.High, Resources.HandlerLogClassProcessingPublishingWeb, new object[] { targetWeb.Title });
                publishingWeb = PublishingWeb.GetPublishingWeb(targetWeb);
                if (publishingWeb != null)
                {
                    LogHelper.LogLevelMessage(LogLevel.High, Resources.HandlerLogClassAddingSubNavigationIndicator, new object[] { publishingWeb.IncludeSubSitesInNavigation, publishingWeb.IncludePagesInNavigation });
                    brandingFlags.Add(TalnelioBranding.SubNavigation, publishingWeb.IncludeSubSitesInNavigation);
                    brandingFlags.Add(TalnelioBranding.CurrentNavigation, publishingWeb.IncludePagesInNavigation);
                }
            }
            catch (Exception exception)
            {
                // Errors are logged and swallowed; the flags already added, if any, are still
                // returned.
                LogHelper.LogLevelMessage(LogLevel.High, Resources.HandlerLogClassErrorGetNavigationFlags, new object[] { siteUrl, exception });
            }
            finally
            {
                // The publishing wrapper is closed before the web is disposed, and both steps run
                // even when opening or reading failed.
                if (publishingWeb != null)
                {
                    publishingWeb.Close();
                }

                SharePointHelper.DisposeWebAndSite(targetWeb);
            }

            return brandingFlags;
        }

        /// <summary>
        /// Return branding flags of site
        /// </summary>
        /// <param name="siteUrl">The siteUrl</param>
        /// <param name="includeSubSiteNavigation">The includeSubSiteNavigation</param>
        /// <param name="includePageNavigation">The includePageNavigation</param>
        /// <param name="isGlobal">The isGlobal</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Everything must be swallowed")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Only using internally")]
        public void UpdateNavigationFlags(string siteUrl, bool includeSubSiteNavigation, bool includePageNavigation, bool isGlobal)
        {
            SPWeb targetWeb = null;
            PublishingWeb publishingWeb = null;
            try
            {
                targetWeb = SharePointHelper.OpenWeb(siteUrl);
                LogHelper.LogMessage(Resources.HandlerLogClassProcessingPublishingWeb, new object[] { targetWeb.Title });
                LogHelper.LogMessage(Resources.HandlerLogClassSubAndCurrentNavigation, new object[] { includeSubSiteNavigation, includePageNavigation });
                publishingWeb = PublishingWeb.GetPublishingWeb(targetWeb);
                // Ordering is switched to manual before the include flags are set; isGlobal is not
                // used by this method.
                publishingWeb.NavigationOrderingMethod = OrderingMethod.Manual;
                publishingWeb.IncludeSubSitesInNavigation = includeSubSiteNavigation;
                publishingWeb.IncludePagesInNavigation = includePageNavigation;
                // Logs the values read back from the object, so the log shows what will be saved
                // rather than only what was requested.
                LogHelper.LogMessage(Resources.HandlerLogClassSubAndCurrentNavigation, new object[] { publishingWeb.IncludeSubSitesInNavigation, publishingWeb.IncludePagesInNavigation });
                // Nothing is saved unless Update is reached; an exception on any earlier line
                // leaves the site unchanged and is only logged.
                publishingWeb.Update();
            }
            catch (Exception exception)
            {
                LogHelper.LogMessage(Resources.HandlerLogClassErrorUpdateNavigationFlags, new object[] { siteUrl, exception });
            }
            finally
            {
                if (publishingWeb != null)
                {
                    publishingWeb.Close();
                }

                SharePointHelper.DisposeWebAndSite(targetWeb);
            }
        }


        /// <summary>
        /// Fails to fields with diff internal and static name.
        /// </summary>
        /// <param name="listGuid">The list GUID.</param>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="sourceTargetFields">The source target fields.</param>
        /// <returns></returns>
        public Dictionary<string, string> FieldsWithDiffInternalAndStaticName(string siteUrl, Guid listGuid, Dictionary<string, string> sourceTargetFields)
        {
            return new Dictionary<string, string>(0);
        }

        /// <summary>
        /// Get list name from web part for wsp
        /// </summary>
        /// <param name="srcWebPart">The source web part</param>
        /// <param name="targetWebPart">The targetWebPart</param>
        /// <returns> The list name.</returns>
        public string ListNameFromWebPart(TzSPWebPart srcWebPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
        {
            // The cast yields null for anything that is not a ListViewWebPart, which then throws
            // NullReferenceException instead of returning null.
            return (targetWebPart as ListViewWebPart).ListName;
        }

        /// <summary>
        /// Get targetview id from web part for wsp
        /// </summary>
        /// <param name="srcWebPart">The source web part</param>
        /// <param name="targetWebPart">The targetWebPart</param>
        /// <returns> The view id.</returns>
        public string TargetViewId(TzSPWebPart srcWebPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
        {
            // Same cast rule as above: a web part that is not a ListViewWebPart throws rather than
            // returning null.
            return (targetWebPart as ListViewWebPart).ViewGuid;
        }

        /// <summary>
        /// Gets the list folders default values list.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="listId">List Id.</param>
        /// <param name="folderName">The folder name.</param>
        /// <returns></returns>
        public List<MetaDataDefaults> GetListFoldersDefaultValues(string siteUrl, Guid listId, string folderName)
        {
            return null;
        }

        /// <summary>
        /// Gets the list folders default values list.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="listId">List Id.</param>
        /// <returns></returns>
        public List<MetaDataDefaults> GetListMetaDataDefaults(string siteUrl, Guid listId)
        {
            return null;
        }

        /// <summary>
        /// To check whether it is WSS version or not
        /// </summary>
        public bool SharepointIsWSSVersion
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Is Feature compatible to WSS SP V3 or MOSS.
        /// </summary>
        /// <param name="featureDefinition">The featureDefinition.</param>
        /// <returns>
        /// Returns true if the feature is WSS SP V3 or MOSS
        /// </returns>
        public bool FeatureIsCompatible(object featureDefinition)
        {
            return true;
        }

        /// <summary>
        ///  Gets the major version of SP. Not file version of Dlls.
        /// </summary>
        /// <returns> Returns int</returns>
        public int GetSPMajorVersion()
        {
            return 12;
        }

        public void ProvisionDocumentSet(object objList, string listItemId)
        {
        }

        /// <summary>
        /// Add the nodes to the quick launch.
        /// </summary>
        /// <param name="spweb">The spweb.</param>
        /// <param name="spnode">The spnode.</param>
        public void AddtoQuickLaunch(object spweb, object spnode)
        {
            var webobj = spweb as SPWeb;
            var childnode = spnode as SPNavigationNode;
            // Node id 1026 is looked up on the parent web's navigation, so spweb must be a
            // subsite; for a root web ParentWeb is null and this throws.
            SPNavigationNode mainnode = webobj.ParentWeb.Navigation.GetNodeById(1026);
            // If that node is absent the link is silently not added.
            if (mainnode != null)
            {
                mainnode.Children.AddAsLast(childnode);
            }
        }

        public void FixRecurrenceOnCalenderView(object currentView)
        {
        }
            // SharePoint 2007 has no managed metadata (term store) and no business data fields, so the
        // members below that serve them find nothing to read and nothing to change.

        public void UpdateManagedMetadataField(XmlNode fieldNode, object field)
        {
        }

        public List<string> UpdateTermStore(string listUrl, List<string> terms, string listName, string propName)
        {
            return new List<string>();
        }

        public List<string> GetTermsOfTermSet(string siteUrl, string sspId, string termSetId, string anchorId)
        {
            return new List<string>();
        }

        public object GetTaxonomyFieldValuesForDeployer(object spItem, object spField)
        {
            return null;
        }

        public int GetWssIdByTermId(object rootWeb, Guid termId)
        {
            return -1;
        }

        public int GetWssIdByTermId(object rootWeb, Guid termId, string siteUrl)
        {
            return -1;
        }

        public void SetTaxonomyFieldValue(object spItem, Dictionary<object, List<string>> taxonomyFields)
        {
        }

        public void SetBusinessDataValue(object spItem, object spField, string value)
        {
        }

        /// <summary>
        /// Puts the quick launch nodes of the web at url in the order of the given titles; nodes
        /// whose title is not listed keep their place after them.
        /// </summary>
        public void OrderQuickLaunch(string[] title, string url)
        {
            SPWeb web = null;
            try
            {
                web = SharePointHelper.OpenWeb(url);
                SPNavigationNodeCollection quickLaunch = web.Navigation.QuickLaunch;
                for (int i = title.Length - 1; i >= 0; i--)
                {
                    foreach (SPNavigationNode node in quickLaunch)
                    {
                        if (string.Equals(node.Title, title[i], StringComparison.OrdinalIgnoreCase))
                        {
                            node.MoveToFirst(quickLaunch);
                            break;
                        }
                    }
                }
                web.Update();
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }
    }
}
