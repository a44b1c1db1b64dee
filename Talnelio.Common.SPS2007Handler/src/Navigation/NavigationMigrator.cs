/*
 * Exports SharePoint quick launch and top navigation to an XML string and rebuilds them on a
 * target web, rewriting titles and URLs through a link resolver service on the way. Export writes
 * nested node elements, each holding one ChildNodes element. Import walks the same XML forward
 * with an XmlReader and keeps a map from exported node Ids to newly created Ids, so later nodes
 * can find their parents. Unresolved values go to ReportWriter, or for the top bar to ErrorUrl.
 * Helpers also check whether a web is listed in its parent's navigation, and carry
 * excluded-navigation GUID lists in web properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Meetings;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Publishing.Navigation;
using System.Web;
using Talnelio.Common;
using Talnelio.Common.SPS2007LinkResolverService;
using System.IO;


namespace Talnelio.Common.SPS2007Handler.Navigation
{
    /// <summary>
    /// Implements INavigationMigrator. The only instance state is the list behind ErrorUrl, which
    /// reflects this instance's latest CreateTopNavigationBar call; all other work runs in static
    /// helpers and needs no setup order.
    /// </summary>
    public class NavigationMigrator : INavigationMigrator
    {
        /// <summary>
        /// Backing field for ErrorUrl. It stays null until CreateTopNavigationBar reaches a top
        /// navigation element whose id matches TopNavigationNodeId.
        /// </summary>
        List<string> errorUrl;
        internal const int FirstNodeId = 1000;
        /// <summary>
        /// Written as the id of the quick launch export root and passed to GetNodeById on import,
        /// so CreateQuickLaunch only imports XML whose root carries this same value.
        /// </summary>
        internal const int QuickLaunchNodeId = 1025;
        internal const int NoNodeId = 0;
        internal const int AltNodeId = 1026;
        /// <summary>
        /// Plays the same role for the top bar: export roots carry it, import fetches the deploy
        /// target with it, and an imported node whose parent id equals it becomes a top-level node.
        /// </summary>
        internal const int TopNavigationNodeId = 1002;

        /// <summary>
        /// Reads the quick launch navigation from the supplied SPWeb and saves it as xml
        /// </summary>
        /// <param name="web"></param>
        /// <returns></returns>
        public string ReadQuickLaunch(SPWeb web)
        {
            // The XML is built in memory. A root element with the quick launch id wraps one
            // ChildNodes element, and WriteNavigationNodes and WriteNavigationNode call each
            // other, so every node element holds its own ChildNodes element, which is empty for
            // leaves.
            StringBuilder quickLaunchXml = new StringBuilder();

            // Disposing the writer at the end of the using block flushes everything into the
            // StringBuilder, which is why the text is only read after the block.
            using (XmlWriter writer = XmlWriter.Create(quickLaunchXml))
            {
                writer.WriteStartElement(TalnelioConstants.NavigationRootNodeName);
                // CreateQuickLaunch looks for exactly this id on a node element before it starts
                // importing, so the value here and there must stay the same.
                writer.WriteAttributeString(TalnelioConstants.NavigationNodeIdAttribute, QuickLaunchNodeId.ToString());

                WriteNavigationNodes(web.Navigation.QuickLaunch, writer);

                writer.WriteEndElement();
            }

            // The text logged is the same text returned; it is the input CreateQuickLaunch reads
            // back.
            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.QuickLaunchNavXml, quickLaunchXml.ToString());

            return quickLaunchXml.ToString();
        }

        /// <summary>
        /// Iterates through the supplied SPNavigationNodeCollection and writes each child node to the xml in recursive fashion
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="writer"></param>
        static void WriteNavigationNodes(SPNavigationNodeCollection nodes, XmlWriter writer)
        {
            // Each call opens one ChildNodes element and closes it at the end, even for an empty
            // collection. The importers skip forward to the first ChildNodes element, so the shape
            // must stay root, ChildNodes, then node elements.
            writer.WriteStartElement(TalnelioConstants.NavigationChildNodes);

            // Starts at 0 and, after each written node, takes that node's Id, so the value passed
            // on is the Id of the previously written sibling at this level. For written siblings
            // with Ids 2001, 2002 and 2003, the values are 0, 2001 and 2002.
            int currentParentNode = 0;
            foreach (SPNavigationNode childNode in nodes)
            {
                // A node titled with the farModel constant is dropped together with its whole
                // subtree, because WriteNavigationNode, the only place that recurses into
                // children, is never called for it.
                if (!(childNode.Title.Equals(TalnelioConstants.farModel)))
                {
                    // A node whose parent carries the farModel title is skipped only when the farm
                    // build major version is 15; on any other version it is written like any other
                    // node.
                    if (childNode.Parent != null && childNode.Parent.Title.Equals(TalnelioConstants.farModel))
                    {
                        if (SPFarm.Local.BuildVersion.Major == 15)
                        {
                            continue;
                        }
                    }

                    WriteNavigationNode(childNode, currentParentNode, writer);
                    // Skipped nodes don't update this value, so the next written sibling records
                    // the last node that was actually written.
                    currentParentNode = childNode.Id;
                }
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes child nodes to the xml in recursive fashion
        /// </summary>
        /// <param name="child"></param>
        /// <param name="currentParentNode"></param>
        /// <param name="writer"></param>
        static void WriteNavigationNode(SPNavigationNode child, int currentParentNode, XmlWriter writer)
        {
            // Writes one node element in this order: Id, ParentId, Title and Url always; then node
            // type and audience only when the property bag holds them; then IsExternal, IsVisible
            // and the previous-sibling value; and last the children, before the end tag.
            writer.WriteStartElement(TalnelioConstants.NavigationRootNodeName);

            writer.WriteAttributeString(TalnelioConstants.NavigationNodeIdAttribute, child.Id.ToString());
            writer.WriteAttributeString(TalnelioConstants.ParentNodeAttribute, child.ParentId.ToString());
            writer.WriteAttributeString(TalnelioConstants.TitleAttribute, child.Title);
            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationWriteTitle, child.Title);
            writer.WriteAttributeString(TalnelioConstants.UrlAttribute, child.Url);
            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationReadUrlLog, child.Url);

            // Optional properties are written with ToString of the stored value. When a property
            // is absent, its attribute is left out entirely, so the import side finds it missing.
            if (child.Properties.ContainsKey(TalnelioConstants.NavigationAttributeNodeType))
            {
                writer.WriteAttributeString(TalnelioConstants.NavigationAttributeNodeType, child.Properties[TalnelioConstants.NavigationAttributeNodeType].ToString());
                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationWriteNodeType, child.Properties[TalnelioConstants.NavigationAttributeNodeType]);
            }
            if (child.Properties.ContainsKey(TalnelioConstants.NavigationAttributeAudience))
            {
                writer.WriteAttributeString(TalnelioConstants.NavigationAttributeAudience, child.Properties[TalnelioConstants.NavigationAttributeAudience].ToString());
                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationWriteAudience, child.Properties[TalnelioConstants.NavigationAttributeAudience]);
            }
            // Booleans are written with bool.ToString, giving True or False, and the import reads
            // them with XmlUtils.GetAttribute<bool>.
            writer.WriteAttributeString(TalnelioConstants.NavigationAttributeIsExternal, child.IsExternal.ToString());
            writer.WriteAttributeString(TalnelioConstants.NavigationAttributeIsVisible, child.IsVisible.ToString());
            writer.WriteAttributeString(TalnelioConstants.NavigationAttributeCurrentParentNode, currentParentNode.ToString());

            // Recursing here puts the child's ChildNodes element inside this node element, before
            // the end tag written next.
            WriteNavigationNodes(child.Children, writer);
            writer.WriteEndElement();
        }

        public void CreateQuickLaunch(SPWeb web, string quickLaunch, NavigationMigratorSettings settings)
        {
            // Null or empty XML means nothing was exported, and the target quick launch is left as
            // it is.
            if (string.IsNullOrEmpty(quickLaunch))
            {
                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NoQuickLaunchToCreate);
                return;
            }

            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.QuickLaunchFormat, web.Title, quickLaunch);

            // The target is this web's quick launch root, fetched by the fixed id. Every imported
            // node whose parent is the root is added under it.
            SPNavigationNode navigationToDeploy = web.Navigation.GetNodeById(QuickLaunchNodeId);
            using (StringReader sr = new StringReader(quickLaunch))
            using (XmlReader reader = XmlReader.Create(sr))
            {
                // Only a node element whose id attribute equals QuickLaunchNodeId starts the
                // import. ReadNavigationNodes then reads forward on the same reader to the end of
                // the document, so this outer loop has nothing left to read afterwards.
                while (reader.Read())
                {
                    if (reader.IsStartElement(TalnelioConstants.NavigationRootNodeName))
                    {
                        if (XmlUtils.GetAttribute<int>(reader, TalnelioConstants.NavigationNodeIdAttribute) == QuickLaunchNodeId) // we need to make sure we are using quick launch node
                        {
                            ReadNavigationNodes(web, navigationToDeploy, reader);
                        }
                    }
                }
            }

            // Logged after the reader is disposed, whether or not a matching root element was
            // found.
            LogHelper.LogMessage(TalnelioConstants.DebugQuickLaunchNavigationCreatedComplete, web.Title);
        }

        /// <summary>
        /// Collects the quick launch titles from the supplied xml, removes quick launch nodes that are not listed
        /// and re-orders the quick launch of the site accordingly
        /// </summary>
        public bool Fix2013NodeOrders(string siteUrl, string quickLaunch)
        {
            // Returns true or throws. The only path that sets false also rethrows, so a caller
            // never gets false back.
            bool isOrdered = false;

            XmlDocument doc = new XmlDocument();
            // With no resolver set, the document loads without fetching any external resources it
            // may reference.
            doc.XmlResolver = null;
            doc.LoadXml(quickLaunch);
            List<string> titleList = new List<string>();

            // The XPath matches ChildNode elements at every depth, so nested titles join the list
            // too, in document order and with duplicates kept.
            XmlNodeList quickLaunchNodes = doc.SelectNodes("//ChildNode");

            foreach (XmlElement node in quickLaunchNodes)
            {
                if (node.HasAttribute(TalnelioConstants.TitleAttribute))
                {
                    titleList.Add(node.Attributes[TalnelioConstants.TitleAttribute].Value);
                }
            }

            try
            {
                // Pruning runs before ordering, and both get the same title array. An exception
                // from either is logged under a fixed name and thrown again, so the caller sees
                // the failure.
                HandleQuickLaunch(siteUrl, titleList.ToArray());
                DataUtils.GetIOC<IUtilities>().OrderQuickLaunch(titleList.ToArray(), siteUrl);
                isOrdered = true;
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("ReOrderQuickLaunchNavigationNode", ex);
                isOrdered = false;
                throw ex;
            }

            return isOrdered;
        }

        /// <summary>
        /// Removes, with elevated privileges, the children of quick launch nodes whose titles are not listed,
        /// and the home node when it is not listed.
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="quickLaunchArray"></param>
        private static void HandleQuickLaunch(string siteUrl, string[] quickLaunchArray)
        {
            // The site and web are opened inside the elevated delegate and disposed there. The
            // deletions are made through these objects, not through any SPWeb the caller holds.
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite site = new SPSite(siteUrl))
                using (SPWeb web = site.OpenWeb())
                {
                    try
                    {
                        SPNavigationNodeCollection nodes = web.Navigation.QuickLaunch;
                        // Walking from the last index down means a deletion never shifts the index
                        // of a node not yet visited.
                        for (int i = (nodes.Count - 1); i >= 0; i--)
                        {
                            // Array.IndexOf compares titles exactly and case-sensitively. For an
                            // unlisted node every child is deleted, but the node itself is deleted
                            // only when its title is exactly Home. Other unlisted top-level nodes
                            // stay as headings without children.
                            if (Array.IndexOf(quickLaunchArray, nodes[i].Title) == -1)
                            {
                                if (nodes[i].Children.Count > 0)
                                {
                                    for (int n = (nodes[i].Children.Count - 1); n >= 0; n--)
                                    {
                                        nodes[i].Children[n].Delete();
                                    }
                                }

                                if (nodes[i].Title.Equals("Home"))
                                {
                                    nodes[i].Delete();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures are logged at low level and rethrown out of the delegate.
                        LogHelper.LogLevelMessage(LogLevel.Low, TalnelioConstants.ErrorDeletingQuickLaunchNodes, ex);
                        throw ex;
                    }
                }
            });
        }

        /// <summary>
        /// Delete the child navigation nodes of the supplied node from target Site. 
        /// </summary>
        /// <param name="node">Navigation Node</param>
        private static void DeleteCurrentTopNavigationCollectionNode(SPNavigationNode node)
        {
            // Always takes the first child and loops until the collection reports zero children.
            // Each pass must therefore shrink Count, and the parent is saved after every removal.
            while (node.Children.Count > 0)
            {
                SPNavigationNode child = node.Children[0];
                child.Delete();
                node.Children.Delete(child);
                node.Update();
            }
        }

        private static void ReadNavigationNodes(SPWeb web, SPNavigationNode navigationToDeploy, XmlReader reader)
        {
            // The farm version is read once. Major versions 14 and 15 select different handling
            // for some titles and for where second-level nodes are attached.
            Version farmVersion = SPFarm.Local.BuildVersion;
            Boolean nextDepthFounded = false;
            // Skips ahead to the first ChildNodes element after the quick launch root. Without one
            // there is nothing to import, and the method returns after logging.
            while (reader.Read())
            {
                if (reader.IsStartElement(TalnelioConstants.NavigationChildNodes))
                {
                    nextDepthFounded = true;
                    if (nextDepthFounded) break;
                }
            }
            if (nextDepthFounded == false)
            {
                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationNextDepthIsNotFound);
                return;            
            }

            // Maps each exported node Id to the Id of the node created for it. A parent element is
            // read before its children, so if the parent was created, its new Id is already in the
            // map when they arrive.
            Dictionary<int, int> idMapping = new Dictionary<int, int>();

            // Reads every remaining node element at any depth, one after another, until the end of
            // the document. Nesting is rebuilt only from the ParentNode attribute, not from the
            // element structure.
            while (reader.Read())
            {
                if (!reader.IsStartElement(TalnelioConstants.NavigationRootNodeName))
                {
                    continue;
                }

                bool match = false;

                string title = XmlUtils.GetAttribute<string>(reader, TalnelioConstants.TitleAttribute);

                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationTitle, title);

                try
                {
                    bool titleResolved = true;

                    // Titles go through the resolver only when they start with the http or https
                    // prefix constants. Any other title is used as is and counts as resolved.
                    if (!string.IsNullOrEmpty(title))
                    {
                        if (title.StartsWith(TalnelioConstants.HttpUrlBeginning, StringComparison.OrdinalIgnoreCase) || title.StartsWith(TalnelioConstants.HttpsUrlBeginning, StringComparison.OrdinalIgnoreCase))
                        {
                            title = GetRegisteredUrl(title, out titleResolved);
                        }
                    }

                    if (!titleResolved)
                    {
                        // An unresolved title is reported together with the web URL, but it is
                        // still used as the node title.
                        ReportWriter.AddToStack(title, web.Url);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationErrorRegisteringTitle, ex.Message);
                    throw;
                }

                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationRegisteredUrl, title);

                // This is the exported parent Id, before any mapping. It decides below whether an
                // existing top-level node may be reused.
                int originalParentId = XmlUtils.GetAttribute<int>(reader, TalnelioConstants.ParentNodeAttribute);

                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationOldParent, originalParentId);

                // On a farm with major version 14, a title equal to either sites heading constant
                // (ignoring case) is never matched against existing top-level nodes. It goes
                // straight on to the creation code.
                bool isSitesHeadingOn2010 = (title.Equals(TalnelioConstants.QuickLaunchSitesNode, StringComparison.OrdinalIgnoreCase) || title.Equals(TalnelioConstants.QuickLaunchSitesNodeAlt, StringComparison.OrdinalIgnoreCase))
                    && farmVersion != null && farmVersion.Major == 14;

                // Existing nodes are reused only for nodes whose exported parent is the quick
                // launch root itself, comparing the unmapped parent Id with the target's Id.
                if (!isSitesHeadingOn2010 && originalParentId == navigationToDeploy.Id)
                {
                    // On version 14 the legacy title constant is first renamed to the 2010 title,
                    // so it can match the node already on the target and keeps that name if a new
                    // node is created.
                    if (title.Equals(TalnelioConstants.QuickLaunchLegacyTitle, StringComparison.OrdinalIgnoreCase) && farmVersion != null && farmVersion.Major == 14)
                    {
                        title = TalnelioConstants.QuickLaunch2010Title;
                    }

                    // A case-insensitive title match moves the existing node to the end instead of
                    // creating a duplicate, so top-level order follows the XML. The matched node
                    // is not put in idMapping. Its exported children therefore fall to the else
                    // branch below, where the last top-level node (this moved node) becomes their
                    // parent, except on version 15.
                    foreach (SPNavigationNode existingNode in navigationToDeploy.Children)
                    {
                        if (title.Equals(existingNode.Title, StringComparison.OrdinalIgnoreCase))
                        {
                            existingNode.MoveToLast(navigationToDeploy.Children);
                            match = true;
                            break;
                        }
                    }
                }

                SPNavigationNode node = null;

                if (match)
                {
                    continue;
                }

                // Read only for nodes that will be created; it becomes the idMapping key once the
                // node exists.
                int navigationId = XmlUtils.GetAttribute<int>(reader, TalnelioConstants.NavigationNodeIdAttribute);

                bool isExternal = XmlUtils.GetAttribute<bool>(reader, TalnelioConstants.NavigationAttributeIsExternal);

                string url = XmlUtils.GetAttribute<string>(reader, TalnelioConstants.UrlAttribute);

                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationBaseUrl, url);

                try
                {
                    bool urlResolved;
                    // Unlike titles, every URL goes through the resolver. When it is unresolved,
                    // it is reported and the original text is used.
                    url = GetRegisteredUrl(url, out urlResolved);

                    if (!urlResolved)
                    {
                        ReportWriter.AddToStack(url, web.Url);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationErrorRegisteringUrl, ex.Message);
                    throw;
                }

                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationResolvedUrl, url);

                int mappedParentId;
                // A parent created earlier in this import is replaced by its new Id. Example:
                // exported node 2001 under the root is created with Id 2050, so its child,
                // exported with ParentNode 2001, now carries 2050 and is handled by the else
                // branch.
                if (idMapping.TryGetValue(originalParentId, out mappedParentId))
                {
                    originalParentId = mappedParentId;
                }

                try
                {
                    // Nodes whose parent, after mapping, is the root are added at the end of the
                    // root's children.
                    if (originalParentId == navigationToDeploy.Id)
                    {
                        LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationAddingNodeWithUrl, title, url);

                        // Internal URLs are cut to their path: for an absolute URL, AbsolutePath
                        // drops scheme, host and query, so a page URL with a query x=1 becomes
                        // just its path. A relative URL keeps its text. Either form then goes
                        // through Utils.UrlDecode. External URLs are kept whole.
                        if (!isExternal)
                        {
                            Uri uri = new Uri(url, UriKind.RelativeOrAbsolute);
                            url = uri.IsAbsoluteUri ? uri.AbsolutePath : uri.ToString();
                            url = Utils.UrlDecode(url);
                        }
                        node = new SPNavigationNode(title, url, isExternal);
                        // AddAsLast returns the node as stored in the collection; that returned
                        // instance is the one whose Properties and Id are used from here on.
                        node = navigationToDeploy.Children.AddAsLast(node);

                        try
                        {
                            // A failure reading or setting the node type is logged and ignored, so
                            // the node is kept. The audience step below has no such guard, and a
                            // failure there goes to the outer catch.
                            string nodeType = XmlUtils.GetAttribute<string>(reader, TalnelioConstants.NavigationAttributeNodeType);
                            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationReadNodeType, nodeType);
                            // Setting an existing key or adding a missing one leaves exactly one
                            // entry for the key either way.
                            if (node.Properties.Contains(TalnelioConstants.NavigationAttributeNodeType))
                            {
                                node.Properties[TalnelioConstants.NavigationAttributeNodeType] = nodeType;
                            }
                            else
                            {
                                node.Properties.Add(TalnelioConstants.NavigationAttributeNodeType, nodeType);
                            }
                            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationAddingNodeTypeData, nodeType, node.Title);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationNoAttributeValue, ex);
                        }

                        string audience = XmlUtils.GetAttribute<string>(reader, TalnelioConstants.NavigationAttributeAudience);
                        LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationOrigAudienceData, audience, title);
                        if (node.Properties.Contains(TalnelioConstants.NavigationAttributeAudience))
                        {
                            node.Properties[TalnelioConstants.NavigationAttributeAudience] = audience;
                        }
                        else
                        {
                            node.Properties.Add(TalnelioConstants.NavigationAttributeAudience, audience);
                        }
                        LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationAddingAudienceData, audience, node.Title);

                        // Persists the properties set above on the new node.
                        node.Update();
                    }
                    else
                    {
                        // Any other parent Id is not looked up. The node goes under the current
                        // last top-level node, so it lands one level down even if its exported
                        // parent was deeper. It is dropped when the root has no children yet.
                        SPNavigationNode lastNode = null;
                        if (navigationToDeploy.Children.Count > 0)
                        {
                            lastNode = navigationToDeploy.Children[navigationToDeploy.Children.Count - 1];
                        }

                        if (lastNode != null)
                        {
                            bool movedExisting = false;
                            // A child of the last node whose URL matches, ignoring case, is moved
                            // to the end of that node's children instead of being created again.
                            foreach (SPNavigationNode existingNode in lastNode.Children)
                            {
                                if (url.Equals(existingNode.Url, StringComparison.OrdinalIgnoreCase))
                                {
                                    existingNode.MoveToLast(lastNode.Children);
                                    movedExisting = true;
                                    break;
                                }
                            }

                            // A case-sensitive title match against the top-level nodes also blocks
                            // creation, so no nested node is created with the title of an existing
                            // top-level node.
                            bool titleExists = false;
                            foreach (SPNavigationNode existingNode in navigationToDeploy.Children)
                            {
                                if (existingNode.Title.Equals(title))
                                {
                                    titleExists = true;
                                    break;
                                }
                            }

                            // A new node is created only when neither the URL move nor the title
                            // check found anything.
                            if (!(movedExisting || titleExists))
                            {
                                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationAddingNodeWithUrl, title, url);

                                if (!isExternal)
                                {
                                    Uri uri = new Uri(url, UriKind.RelativeOrAbsolute);
                                    url = uri.IsAbsoluteUri ? uri.AbsolutePath : uri.ToString();
                                    url = Utils.UrlDecode(url);
                                }
                                node = new SPNavigationNode(title, url, isExternal);

                                // On major version 15 the node is added at the top level instead
                                // of under the last node, so nested quick launch nodes come out
                                // flat there.
                                if (farmVersion != null && farmVersion.Major == 15)
                                {
                                    node = navigationToDeploy.Children.AddAsLast(node);
                                }
                                else
                                {
                                    node = lastNode.Children.AddAsLast(node);
                                }

                                try
                                {
                                    string nodeType = XmlUtils.GetAttribute<string>(reader, TalnelioConstants.NavigationAttributeNodeType);
                                    LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationReadNodeType, nodeType);
                                    if (node.Properties.Contains(TalnelioConstants.NavigationAttributeNodeType))
                                    {
                                        node.Properties[TalnelioConstants.NavigationAttributeNodeType] = nodeType;
                                    }
                                    else
                                    {
                                        node.Properties.Add(TalnelioConstants.NavigationAttributeNodeType, nodeType);
                                    }
                                    LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationAddingNodeTypeData, nodeType, node.Title);
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationNoAttributeValue, ex);
                                }

                                string audience = XmlUtils.GetAttribute<string>(reader, TalnelioConstants.NavigationAttributeAudience);
                                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationOrigAudienceData, audience, title);
                                if (node.Properties.Contains(TalnelioConstants.NavigationAttributeAudience))
                                {
                                    node.Properties[TalnelioConstants.NavigationAttributeAudience] = audience;
                                }
                                else
                                {
                                    node.Properties.Add(TalnelioConstants.NavigationAttributeAudience, audience);
                                }
                                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationAddingAudienceData, audience, node.Title);

                                node.Update();
                            }

                            // The last node is saved whether or not anything was added under it.
                            lastNode.Update();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Creation errors are logged, not rethrown, so one bad node does not stop the
                    // rest. When node is set, the node exists and is still mapped below; when it
                    // is null, nothing is mapped. A message containing the
                    // AddChildrenOfNodeIsNotAllowed constant gets its own log entry with the URL.
                    if (node != null)
                    {
                        if (ex.Message.Contains(TalnelioConstants.AddChildrenOfNodeIsNotAllowed))
                        {
                            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationErrorAddingNodeAsChild, node.Title, url, ex.Message, ex);
                        }
                        else
                        {
                            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationErrorCreatingNavNode, node.Title, ex);
                        }
                    }
                    else
                    {
                        LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationProblemAddingNode, title, ex);
                    }
                }

                // The root is saved after every node element, whether the node was created, moved
                // or skipped.
                navigationToDeploy.Update();

                if (node == null)
                {
                    continue;
                }

                // Assigning by indexer means a repeated exported Id keeps the mapping of the
                // newest node created.
                idMapping[navigationId] = node.Id;
            }
        }

        /// <summary>
        /// Overload that drops the success flag. It returns the resolved URL, or the input
        /// unchanged when nothing resolves.
        /// </summary>
        public static string GetRegisteredUrl(string sourceUrl)
        {
            bool resolved;
            return GetRegisteredUrl(sourceUrl, out resolved);
        }

        public static string GetRegisteredUrl(string sourceUrl, out bool isResolved)
        {
            // Starts as resolved, then takes the result of the main TryResolveUrl call on either
            // branch. The query value's resolution never changes it.
            isResolved = true;

            string resolvedHttpUrl;
            bool httpResolved;
            string originalUrl = sourceUrl;

            // The split path runs only for input that contains javascript (checked
            // case-sensitively) and starts with the http or https prefix constant. Everything else
            // is resolved whole.
            if (sourceUrl.Contains("javascript") && (sourceUrl.StartsWith(TalnelioConstants.HttpUrlBeginning, StringComparison.OrdinalIgnoreCase) || sourceUrl.StartsWith(TalnelioConstants.HttpsUrlBeginning, StringComparison.OrdinalIgnoreCase)))
            {
                string urlToResolve = null;
                string resolvedQueryUrl = null;
                var resolveUrl = false;
                if (sourceUrl.Contains(TalnelioConstants.QuestionMark))
                {
                    // The Uri constructor sits outside any try here, so text it cannot parse as an
                    // absolute URI throws out of the method.
                    Uri uri = new Uri(sourceUrl);
                    if (!string.IsNullOrEmpty(uri.Query))
                    {
                        // uri.Query includes the leading question mark and is in escaped form. If
                        // that exact text appears after position 0, the source is cut before it;
                        // otherwise IndexOf gives -1 and the source stays whole.
                        var queryString = sourceUrl.IndexOf(uri.Query);
                        if (queryString > 0 && queryString < sourceUrl.Length)
                        {
                            sourceUrl = sourceUrl.Substring(0, queryString);
                        }

                        if (uri.Query.Contains(TalnelioConstants.NavigationObjectId))
                        {
                            try
                            {
                                // The value taken is everything after the first equals sign of the
                                // query. For a query ?id=abc, IndexOf gives 3, the substring
                                // starts at 4, and the value is abc.
                                var indexx = uri.Query.IndexOf('=') + 1;
                                if (indexx != -1)
                                {
                                    urlToResolve = uri.Query.Substring(indexx, uri.Query.Length - indexx);

                                    if (!string.IsNullOrEmpty(urlToResolve))
                                    {
                                        try
                                        {
                                            // A resolver failure for the query value is logged and
                                            // rethrown, but the enclosing catch logs it again and
                                            // swallows it, so resolution of the main URL still
                                            // goes ahead.
                                            resolveUrl = TryResolveUrl(urlToResolve, out resolvedQueryUrl);
                                        }
                                        catch (Exception ex)
                                        {
                                            LogHelper.LogMessage(TalnelioConstants.ErrorNotRegisteredQueryUrl, sourceUrl, ex);
                                            throw;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                LogHelper.LogMessage(TalnelioConstants.ErrorQueryParameterNotRegistered, uri.Query, ex);
                            }
                        }
                    }
                }

                // Everything from the split marker on, marker included, is held aside in tempUrl,
                // and only the part before it is sent to the resolver.
                var index = sourceUrl.IndexOf(TalnelioConstants.UrlSplitMarker);

                string tempUrl = index >= 0 ? sourceUrl.Substring(index) : string.Empty;

                if (index >= 0) sourceUrl = sourceUrl.Substring(0, index);

                try
                {
                    // isResolved reports only this call. A failure here is logged and rethrown.
                    isResolved = httpResolved = TryResolveUrl(sourceUrl, out resolvedHttpUrl);
                }
                catch (Exception ex)
                {
                    LogHelper.LogMessage(TalnelioConstants.ErrorNotRegisteredUrl, sourceUrl, ex);
                    throw;
                }

                // Only on success is the held-aside tail rejoined with the separator constant. The
                // object id constant and the resolved query value follow only when that also
                // resolved; otherwise the query cut off earlier is not added back.
                if (!string.IsNullOrEmpty(resolvedHttpUrl) && httpResolved)
                {
                    if (!string.IsNullOrEmpty(tempUrl))
                        resolvedHttpUrl = resolvedHttpUrl + TalnelioConstants.UrlSeparator + tempUrl;

                    if (resolveUrl)
                    {
                        resolvedHttpUrl = resolvedHttpUrl + TalnelioConstants.NavigationObjectId + resolvedQueryUrl;
                    }
                }
            }
            else
            {
                try
                {
                    isResolved = httpResolved = TryResolveUrl(sourceUrl, out resolvedHttpUrl);
                }
                catch (Exception ex)
                {
                    LogHelper.LogMessage(TalnelioConstants.ErrorNotRegisteredUrl, sourceUrl, ex);
                    throw;
                }
            }

            // When nothing resolves, the return value is the original input, including any page
            // path and query.
            if (!string.IsNullOrEmpty(resolvedHttpUrl) && httpResolved)
            {
                return resolvedHttpUrl;
            }

            return originalUrl;
        }

        /// <summary>
        /// Resolves the supplied url through the link resolver service.
        /// </summary>
        public static bool TryResolveUrl(string sourceUrl, out string targetUrl)
        {
            // Preset to the input, so targetUrl holds the unchanged source on every false return.
            targetUrl = sourceUrl;
            string[] registeredItems;

            try
            {
                registeredItems = GetRegisteredItems(sourceUrl);

                // A null or empty answer means the source is not registered, which gives false.
                if (registeredItems == null || registeredItems.Length == 0)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Only an exception whose message equals the service-unavailable constant
                // (ignoring case) is rethrown. It passes up through GetRegisteredUrl and the node
                // readers, which rethrow too, and ends the whole import. Any other failure is
                // logged and reported as unresolved.
                if (ex.Message.Equals(TalnelioConstants.LinkResolverServiceUnavailable, StringComparison.OrdinalIgnoreCase))
                {
                    Log.WriteLine(LogLevel.Low, ex.Message);
                    throw;
                }

                Log.WriteLine(LogLevel.Normal, TalnelioConstants.FailedToResolveUrl, sourceUrl, ex);
                return false;
            }

            // Only the first registered item is used, after URL-decoding.
            targetUrl = Utils.UrlDecode(registeredItems[0]);
            return true;
        }

        private static string[] GetRegisteredItems(string sourceUrl)
        {
            try
            {
                // Every lookup sends the source as SourceItemId with the SharePoint ECM type
                // constant. Errors are logged with the source and rethrown, and TryResolveUrl
                // decides which ones stop the run.
                return LinkResolverServiceClient.GetRegisteredItem(new GetUrlRequest() { SourceItemId = sourceUrl, EcmType = TalnelioConstants.EcmTypeSharePoint }, true);
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage(TalnelioConstants.ErrorGettingRegisteredItem, sourceUrl, ex);
                throw;
            }
        }

        #region Top Navigation handling

        /// <summary>
        /// List of URLs that could not be resolved while creating the top navigation bar
        /// </summary>
        public List<string> ErrorUrl { get => errorUrl; set => errorUrl = value; }

        /// <summary>
        /// Deployes Top Navigation Bar
        /// </summary>
        /// <param name="web">Site or Subsite where Navigation to be deployed</param>
        /// <param name="topNavigationBarXml">navigation bar string</param>
        /// <param name="settings">Migration Setting</param>
        public void CreateTopNavigationBar(SPWeb web, string topNavigationBarXml, NavigationMigratorSettings settings, bool onTopNavigationBar, bool inheritParentNavigationBar, bool isParentDeploySourceNull)
        {
            // The XML is logged before the empty check, so an empty export still shows in the log.
            // Null or empty input ends the call and leaves ErrorUrl unchanged.
            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.TopNavigationBarXml, topNavigationBarXml);

            if (string.IsNullOrEmpty(topNavigationBarXml))
            {
                return;
            }

            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.IsParentDeploySourceNullSetting, isParentDeploySourceNull);
            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.OnTopNavigationBarSetting, onTopNavigationBar);
            // When both flags are set and the web is a subsite with a parent,
            // RemoteDeployerService adds the web to the parent's top bar. Only
            // FileNotFoundException is caught and logged; any other exception stops the import.
            if (isParentDeploySourceNull && onTopNavigationBar)
            {
                if (!web.IsRootWeb)
                {
                    if (web.ParentWeb != null)
                    {
                        try
                        {
                            RemoteDeployerService.AddToParentTopNavigationBar(web);
                        }
                        catch (FileNotFoundException ex)
                        {
                            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationNoAttributeValue, ex);
                        }                        
                    }
                }
            }

            // This check comes after the parent step, so a subsite that inherits its parent's bar
            // is still added to the parent but gets no nodes of its own.
            if (inheritParentNavigationBar && !web.IsRootWeb)
            {
                return;
            }

            // Imported top-level nodes go under the node fetched with TopNavigationNodeId.
            SPNavigationNode navigationToDeployTo = web.Navigation.GetNodeById(TopNavigationNodeId);

            // Existing nodes are cleared only for meeting workspace webs with OverrideExisting
            // set, and only when the top navigation element has a ChildNodes element. In every
            // other case imported nodes are appended after the nodes already there.
            if (SPMeeting.IsMeetingWorkspaceWeb(web))
            {
                using (StringReader sr = new StringReader(topNavigationBarXml))
                using (XmlReader reader = XmlReader.Create(sr))
                {
                    while (reader.Read())
                    {
                        if (reader.IsStartElement(TalnelioConstants.NavigationRootNodeName))
                        {
                            if (XmlUtils.GetAttribute<int>(reader, TalnelioConstants.NavigationNodeIdAttribute) == TopNavigationNodeId)
                            {
                                if (settings.OverrideExisting)
                                {
                                    bool nextDepthFounded = false;
                                    while (reader.Read())
                                    {
                                        if (reader.IsStartElement(TalnelioConstants.NavigationChildNodes))
                                        {
                                            nextDepthFounded = true;
                                            if (nextDepthFounded) break;
                                        }
                                    }

                                    if (nextDepthFounded)
                                    {
                                        DeleteCurrentTopNavigationCollectionNode(navigationToDeployTo);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // XmlReader only moves forward, so a new reader starts from the top instead of reusing
            // the clearing pass. CreateNavigationNodes reads to the end, so ErrorUrl is set from
            // one matching element and replaces any earlier list.
            using (StringReader sr = new StringReader(topNavigationBarXml))
            using (XmlReader reader = XmlReader.Create(sr))
            {
                while (reader.Read())
                {
                    if (reader.IsStartElement(TalnelioConstants.NavigationRootNodeName))
                    {
                        if (XmlUtils.GetAttribute<int>(reader, TalnelioConstants.NavigationNodeIdAttribute) == TopNavigationNodeId)
                        {
                            ErrorUrl = CreateNavigationNodes(navigationToDeployTo, reader, web.Url);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the top navigation nodes read from the xml under the supplied node and returns the urls that could not be resolved.
        /// </summary>
        /// <param name="parentNavigationNode"></param>
        /// <param name="reader"></param>
        /// <returns></returns>
        static List<String> CreateNavigationNodes(SPNavigationNode parentNavigationNode, XmlReader reader, string webURL)
        {
            // Reads the format written by WriteTopNavigationNodes and
            // WriteNavigationNodeCollection, which uses NavigationIdAttribute and
            // NavigationParentIdAttribute rather than the quick launch attributes. Returns the
            // internal URLs that did not resolve; the list is empty when there is no ChildNodes
            // element.
            bool nextDepthFounded = false;
            List<string> errorURLs = new List<string>();
            while (reader.Read())
            {
                if (reader.IsStartElement(TalnelioConstants.NavigationChildNodes))
                {
                    nextDepthFounded = true;
                    if (nextDepthFounded) break;
                }
            }
            if (nextDepthFounded == false)
            {
                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.TopNavigationNextDepthIsNotFound);
                return errorURLs;
            }

            // Maps exported Ids to created Ids, as in the quick launch import. Exported nodes
            // without a known id carry -1, so they share one key, and each new one replaces the
            // previous mapping for it.
            Dictionary<int, int> idMapping = new Dictionary<int, int>();

            // Every remaining node element is handled in document order at any depth, and
            // placement comes only from the mapped parent id.
            while (reader.Read())
            {
                if (!reader.IsStartElement(TalnelioConstants.NavigationRootNodeName))
                {
                    continue;
                }

                // The id attribute name differs from the quick launch format, so quick launch XML
                // fed here would read its ids through a different attribute.
                int nodeId = XmlUtils.GetAttribute<int>(reader, TalnelioConstants.NavigationIdAttribute);

                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationTaxonomyNodeId, nodeId);

                string title = XmlUtils.GetAttribute<string>(reader, TalnelioConstants.TitleAttribute);

                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationTitle, title);

                try
                {
                    bool titleResolved;
                    // Every title goes through the resolver here, not only those that look like
                    // URLs. An unresolved title is reported but kept.
                    title = GetRegisteredUrl(title, out titleResolved);
                     
                    if (!titleResolved)
                    {                        
                        ReportWriter.AddToStack(title, webURL);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.TopNavigationErrorRegisteringTitle, ex.Message);   
                    throw;
                }

                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationRegisteredUrl, title);

                // Read before the URL check because it decides whether an unresolved URL skips the
                // node.
                bool isExternal = XmlUtils.GetAttribute<bool>(reader, TalnelioConstants.NavigationAttributeIsExternal);

                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationTitleIsExternal, title, isExternal.ToString());

                string url = XmlUtils.GetAttribute<string>(reader, TalnelioConstants.UrlAttribute);

                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationBaseUrl, url);

                string nodeType = XmlUtils.GetAttribute<string>(reader, TalnelioConstants.NavigationAttributeNodeType);

                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationReadNodeType, nodeType);

                string targetUrl;
                try
                {
                    bool resolved = true;
                    // An empty URL is not sent to the resolver; it becomes an empty target and
                    // counts as resolved.
                    targetUrl = string.IsNullOrEmpty(url) ? "" : GetRegisteredUrl(url, out resolved);

                    if (!resolved)
                    {
                        ReportWriter.AddToStack(url, webURL);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationErrorRegisteringUrl, ex.Message);
                    throw;
                }

                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationResolvedUrl, targetUrl);

                // Getting back the same text (ignoring case) counts as unregistered, even when the
                // registered target is identical. An internal node is then recorded in the
                // returned list and not created, while an external node is created with its URL as
                // is. An empty internal URL lands here too, since empty equals empty.
                if (targetUrl.Equals(url, StringComparison.OrdinalIgnoreCase))
                {
                    if (isExternal == false)
                    {
                        errorURLs.Add(targetUrl);
                        continue;
                    }
                }

                url = targetUrl;

                SPNavigationNode node = null;

                try
                {
                    LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationAddingNodeWithUrl, title, url);

                    int parentId = XmlUtils.GetAttribute<int>(reader, TalnelioConstants.NavigationParentIdAttribute);

                    LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationParentId, parentId);

                    int mappedParentId;
                    // A parent created earlier in this import is replaced by its new Id. Example:
                    // exported top node 2003 with parent 1002 is created and gets Id 2100, so its
                    // child, exported with parent 2003, now looks for 2100.
                    if (idMapping.TryGetValue(parentId, out mappedParentId))
                    {
                        parentId = mappedParentId;
                    }

                    // A parent id equal to the top navigation constant puts the node at the top
                    // level under parentNavigationNode.
                    if (parentId == TopNavigationNodeId)
                    {
                        if (!isExternal)
                        {
                            Uri uri = new Uri(url, UriKind.RelativeOrAbsolute);
                            url = uri.IsAbsoluteUri ? uri.AbsolutePath : uri.ToString();
                            url = Utils.UrlDecode(url);
                        }
                        node = new SPNavigationNode(title, url, isExternal);
                        // The stored instance returned by AddAsLast is kept, so its Id can be
                        // mapped after creation.
                        node = parentNavigationNode.Children.AddAsLast(node);

                        try
                        {
                            if (node.Properties.Contains(TalnelioConstants.NavigationAttributeNodeType))
                            {
                                node.Properties[TalnelioConstants.NavigationAttributeNodeType] = nodeType;
                            }
                            else
                            {
                                node.Properties.Add(TalnelioConstants.NavigationAttributeNodeType, nodeType);
                            }
                            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationAddingNodeTypeData, nodeType, node.Title);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationNoAttributeValue, ex);
                        }

                        string audience = XmlUtils.GetAttribute<string>(reader, TalnelioConstants.NavigationAttributeAudience);
                        LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationOrigAudienceData, audience, title);
                        if (node.Properties.Contains(TalnelioConstants.NavigationAttributeAudience))
                        {
                            node.Properties[TalnelioConstants.NavigationAttributeAudience] = audience;
                        }
                        else
                        {
                            node.Properties.Add(TalnelioConstants.NavigationAttributeAudience, audience);
                        }
                        LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationAddingAudienceData, audience, node.Title);

                        node.Update();
                    }
                    else
                    {
                        // Otherwise only the direct children of parentNavigationNode are searched
                        // for the mapped id, so nodes are rebuilt at most two levels deep. A
                        // deeper node finds no match and is not created, and the same can happen
                        // to one whose parent was skipped.
                        foreach (SPNavigationNode parentNode in parentNavigationNode.Children)
                        {
                            if (parentId == parentNode.Id)
                            {
                                if (!isExternal)
                                {
                                    Uri uri = new Uri(url, UriKind.RelativeOrAbsolute);
                                    url = uri.IsAbsoluteUri ? uri.AbsolutePath : uri.ToString();
                                    url = Utils.UrlDecode(url);
                                }
                                node = new SPNavigationNode(title, url, isExternal);
                                node = parentNode.Children.AddAsLast(node);

                                try
                                {
                                    if (node.Properties.Contains(TalnelioConstants.NavigationAttributeNodeType))
                                    {
                                        node.Properties[TalnelioConstants.NavigationAttributeNodeType] = nodeType;
                                    }
                                    else
                                    {
                                        node.Properties.Add(TalnelioConstants.NavigationAttributeNodeType, nodeType);
                                    }
                                    LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationAddingNodeTypeData, nodeType, node.Title);
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationNoAttributeValue, ex);
                                }

                                string audience = XmlUtils.GetAttribute<string>(reader, TalnelioConstants.NavigationAttributeAudience);
                                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationOrigAudienceData, audience, title);
                                if (node.Properties.Contains(TalnelioConstants.NavigationAttributeAudience))
                                {
                                    node.Properties[TalnelioConstants.NavigationAttributeAudience] = audience;
                                }
                                else
                                {
                                    node.Properties.Add(TalnelioConstants.NavigationAttributeAudience, audience);
                                }
                                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationAddingAudienceData, audience, node.Title);

                                // Both the new child and its parent are saved before the search
                                // moves on.
                                node.Update();
                                parentNode.Update();
                            }
                        }
                    }

                    if (node != null)
                    {
                        LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationInsertedNode, node.Title, node.Url);
                    }
                    else
                    {
                        // This continue inside the try skips the Update and the mapping below, so
                        // nothing more is done for a node that found no parent.
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    // Errors while creating a node are logged, not rethrown. If the node was
                    // already added, it is still saved and mapped below.
                    if (node != null)
                    {
                        LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationErrorCreatingNavNode, node.Title, ex);
                    }
                    else
                    {
                        LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationProblemAddingNode, title, ex);
                    }
                }

                // Saves the top-level parent after each created node or failure.
                parentNavigationNode.Update();

                if (node == null)
                {
                    continue;
                }

                // Later nodes whose exported parent is this node will look for this new Id.
                idMapping[nodeId] = node.Id; 
            }

            return errorURLs;
        }

        /// <summary>
        /// Adds the supplied node, which has audience data, to the supplied collection.
        /// </summary>
        public static void AudienceIncludedGlobalNode(SPNavigationNode node, NavigationNodeCollections nodeCollection)
        {
            // Reads the audience property without checking that it exists, so callers must check
            // first; ReadTopNavigationNode only calls this for nodes with non-empty audience text.
            // The node type defaults to empty text when absent. The entry is added flat, with the
            // node's own Id and ParentId and no children.
            string nodeType = string.Empty;
            string title = node.Title;
            int id = node.Id;

            if (node.Properties.ContainsKey(TalnelioConstants.NavigationAttributeNodeType))
            {
                nodeType = node.Properties[TalnelioConstants.NavigationAttributeNodeType].ToString();
            }

            int parentId = node.ParentId;
            string url = node.Url;
            string audience = node.Properties[TalnelioConstants.NavigationAttributeAudience].ToString();

            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationOrigAudienceData, audience, title);

            NavigationNode navigationNode = new NavigationNode(title, url, nodeType, id, parentId, audience);
            nodeCollection.Add(navigationNode);
        }

        /// <summary>
        /// Reads the supplied top navigation bar nodes and saves them as xml
        /// </summary>
        public string ReadTopNavigationBar(SPNavigationNodeCollection nodes)
        {
            // Builds the same root-and-ChildNodes shape as the quick launch export, but from the
            // given collection and with the top navigation id on the root.
            StringBuilder topNavigationXml = new StringBuilder();

            using (XmlWriter writer = XmlWriter.Create(topNavigationXml))
            {
                writer.WriteStartElement(TalnelioConstants.NavigationRootNodeName);
                writer.WriteAttributeString(TalnelioConstants.NavigationNodeIdAttribute, TopNavigationNodeId.ToString());

                // With an empty collection no ChildNodes element is written, and the root is
                // closed when the writer is disposed, so the result is a root element with only
                // its id attribute.
                if (nodes.Count > 0)
                {
                    WriteTopNavigationNodes(nodes, writer);
                    writer.WriteEndElement();
                }
            }

            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.TopNavigationNavXml, topNavigationXml.ToString());
            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.TopNavigationBarReadComplete);

            return topNavigationXml.ToString();
        }

        static void WriteTopNavigationNodes(SPNavigationNodeCollection nodes, XmlWriter writer)
        {
            // Writes node elements keyed by NavigationIdAttribute and NavigationParentIdAttribute,
            // which CreateNavigationNodes reads. A node whose title equals the skipped-title
            // constant (ignoring case) is only logged and left out, together with its subtree.
            writer.WriteStartElement(TalnelioConstants.NavigationChildNodes);

            foreach (SPNavigationNode node in nodes)
            {
                if (node.Title.Equals(TalnelioConstants.TopNavigationSkippedTitle, StringComparison.OrdinalIgnoreCase))
                {
                    LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationSkippingNode, node.Title);
                }
                else
                {
                    writer.WriteStartElement(TalnelioConstants.NavigationRootNodeName);

                    // This is the source node's own Id, which CreateNavigationNodes uses as the
                    // idMapping key for its children.
                    writer.WriteAttributeString(TalnelioConstants.NavigationIdAttribute, node.Id.ToString());
                    LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationWriteNodeId, node.Id);
                    writer.WriteAttributeString(TalnelioConstants.TitleAttribute, node.Title);
                    LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationWriteTitle, node.Title);
                    writer.WriteAttributeString(TalnelioConstants.UrlAttribute, node.Url);
                    LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationReadUrlLog, node.Url);

                    if (node.Properties.ContainsKey(TalnelioConstants.NavigationAttributeNodeType))
                    {
                        writer.WriteAttributeString(TalnelioConstants.NavigationAttributeNodeType, node.Properties[TalnelioConstants.NavigationAttributeNodeType].ToString());
                        LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationWriteNodeType, node.Properties[TalnelioConstants.NavigationAttributeNodeType]);
                    }

                    writer.WriteAttributeString(TalnelioConstants.NavigationParentIdAttribute, node.ParentId.ToString());
                    LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationWriteParentId, node.ParentId);

                    // Audience is written only when present, so nodes without it carry no audience
                    // attribute and read back through GetAttribute as missing.
                    if (node.Properties.ContainsKey(TalnelioConstants.NavigationAttributeAudience))
                    {
                        writer.WriteAttributeString(TalnelioConstants.NavigationAttributeAudience, node.Properties[TalnelioConstants.NavigationAttributeAudience].ToString());
                        LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationWriteAudience, node.Properties[TalnelioConstants.NavigationAttributeAudience]);
                    }

                    writer.WriteAttributeString(TalnelioConstants.NavigationAttributeIsExternal, node.IsExternal.ToString());
                    LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationWriteIsExternal, node.IsExternal);
                    writer.WriteAttributeString(TalnelioConstants.NavigationAttributeIsVisible, node.IsVisible.ToString());
                    LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationWriteIsVisible, node.IsVisible);

                    // Children are written recursively inside the node element, so any depth is
                    // exported, although the import places at most two levels.
                    WriteTopNavigationNodes(node.Children, writer);

                    writer.WriteEndElement();
                }
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the top navigation of the supplied web, including audience targeted nodes, and saves it as xml
        /// </summary>
        public string ReadTopNavigationNode(SPWeb web, bool includeSubSiteNavigation, bool includePageNavigation)
        {
            // An HTTP context is set up for the web before reading and cleared in the finally
            // block, so it is removed even when reading throws.
            NavigationNodeCollections navigationNodes = null;
            string topNavigationXml;

            try
            {
                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.ReadingTopNavigation, web.Title);

                SharePointHelper.InitializeHttpContext(web);

                // Provider-built nodes come first. For a publishing web, or a site or web with a
                // publishing feature, audience-targeted nodes from the web's own top bar are
                // appended after them.
                navigationNodes = GetTopNavigationNodes(web, includeSubSiteNavigation, includePageNavigation);

                if (RemoteDeployerService.IsPublishingWeb(web) || SharePointHelper.HasPublishingInfrastructureFeature(web.Site) || SharePointHelper.HasPublishingFeature(web))
                {
                    // Only top-level nodes and their direct children are checked. A node is added
                    // when its audience property exists and its text is not empty.
                    foreach (SPNavigationNode topNode in web.Navigation.TopNavigationBar)
                    {
                        if (topNode.Properties.ContainsKey(TalnelioConstants.NavigationAttributeAudience))
                        {
                            if (!string.IsNullOrEmpty(topNode.Properties[TalnelioConstants.NavigationAttributeAudience].ToString()))
                            {
                                AudienceIncludedGlobalNode(topNode, navigationNodes);
                            }
                        }

                        if (topNode.Children.Count > 0)
                        {
                            foreach (SPNavigationNode childNode in topNode.Children)
                            {
                                if (childNode.Properties.ContainsKey(TalnelioConstants.NavigationAttributeAudience))
                                {
                                    if (!string.IsNullOrEmpty(childNode.Properties[TalnelioConstants.NavigationAttributeAudience].ToString()))
                                    {
                                        AudienceIncludedGlobalNode(childNode, navigationNodes);
                                    }
                                }
                            }
                        }
                    }
                }

                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.ReadingTopNavigationComplete, web.Title);

                // Serialization happens inside the try, so a failure there also clears the HTTP
                // context before the exception leaves the method.
                topNavigationXml = GetNavigationNodesXml(navigationNodes);
            }
            finally
            {
                SharePointHelper.ClearHttpContext();
            }

            return topNavigationXml;
        }

        /// <summary>
        /// Same shape and empty behaviour as ReadTopNavigationBar, but written from NavigationNode
        /// objects. Every node element gets the type, parent id and audience attributes, whatever
        /// their values.
        /// </summary>
        static string GetNavigationNodesXml(ICollection<NavigationNode> nodes)
        {
            StringBuilder topNavigationXml = new StringBuilder();

            using (XmlWriter writer = XmlWriter.Create(topNavigationXml))
            {
                writer.WriteStartElement(TalnelioConstants.NavigationRootNodeName);
                writer.WriteAttributeString(TalnelioConstants.NavigationNodeIdAttribute, TopNavigationNodeId.ToString());

                if (nodes.Count > 0)
                {
                    WriteNavigationNodeCollection(nodes, writer);
                    writer.WriteEndElement();
                }
            }

            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.TopNavigationNavXml, topNavigationXml.ToString());
            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.TopNavigationBarReadComplete);

            return topNavigationXml.ToString();
        }

        /// <summary>
        /// Recurses through ChildNodes. Nodes from GetTopNavigationNodes go at most two levels
        /// deep, and audience entries are added without children.
        /// </summary>
        static void WriteNavigationNodeCollection(IEnumerable<NavigationNode> nodes, XmlWriter writer)
        {
            writer.WriteStartElement(TalnelioConstants.NavigationChildNodes);

            foreach (NavigationNode node in nodes)
            {
                writer.WriteStartElement(TalnelioConstants.NavigationRootNodeName);

                writer.WriteAttributeString(TalnelioConstants.NavigationIdAttribute, node.Id.ToString());
                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationWriteNodeId, node.Id);
                writer.WriteAttributeString(TalnelioConstants.TitleAttribute, node.Title);
                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationWriteTitle, node.Title);
                writer.WriteAttributeString(TalnelioConstants.UrlAttribute, node.Url);
                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationReadUrlLog, node.Url);
                writer.WriteAttributeString(TalnelioConstants.NavigationAttributeNodeType, node.NodeType);
                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationWriteNodeType, node.NodeType);
                writer.WriteAttributeString(TalnelioConstants.NavigationParentIdAttribute, node.ParentNodeId.ToString());
                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationWriteParentNodeId, node.ParentNodeId);
                writer.WriteAttributeString(TalnelioConstants.NavigationAttributeAudience, node.Audience);
                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationWriteAudience, node.Audience);

                WriteNavigationNodeCollection(node.ChildNodes, writer);

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the web's top navigation through PortalSiteMapProvider.WebSiteMapProvider rather
        /// than SPWeb.Navigation. Every early return gives the empty collection: no provider, a
        /// subsite that inherits navigation, an empty server-relative URL, a failed or non-Area
        /// lookup, or a web node without children.
        /// </summary>
        static NavigationNodeCollections GetTopNavigationNodes(SPWeb web, bool includeSubSites, bool includePages)
        {
            NavigationNodeCollections navigationNodes = new NavigationNodeCollections();
            PortalSiteMapProvider provider = PortalSiteMapProvider.WebSiteMapProvider;

            if (provider == null)
            {
                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.PortalSiteMapProviderNotFound, web.Title);
                return navigationNodes;
            }

            // The provider is configured before any node is read. Each of the two flags chooses
            // option 0 when true and option 2 when false, for subsites and for pages.
            provider.NavigationType = (PortalNavigationType)2;
            provider.FlattenHeadings = false;
            provider.IncludeAuthoredLinks = true;

            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.IncludeSubSitesSetting, includeSubSites);
            if (includeSubSites)
            {
                provider.IncludeSubSites = (PortalSiteMapProvider.IncludeOption)0;
            }
            else
            {
                provider.IncludeSubSites = (PortalSiteMapProvider.IncludeOption)2;
            }

            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.IncludePagesSetting, includePages);
            if (includePages)
            {
                provider.IncludePages = (PortalSiteMapProvider.IncludeOption)0;
            }
            else
            {
                provider.IncludePages = (PortalSiteMapProvider.IncludeOption)2;
            }

            // InheritNavigation is read from the provider's current node only when that node is a
            // PortalWebSiteMapNode. Otherwise, or on error, it stays false and the web's own nodes
            // are read.
            bool inheritNavigation = false;
            try
            {
                if (provider.CurrentNode is PortalWebSiteMapNode)
                {
                    inheritNavigation = (provider.CurrentNode as PortalWebSiteMapNode).InheritNavigation;
                }
                else
                {
                    LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.CurrentNodeNotPortalWebSiteMapNode);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.ErrorReadingInheritNavigation, ex);
            }

            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.InheritNavigationSetting, inheritNavigation, web.Title);
            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.WebIsRootWebLog, web.Title, web.IsRootWeb);

            // Root webs are read even when the inherit flag is set.
            if (inheritNavigation && !web.IsRootWeb)
            {
                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.WebInheritsNavigation, web.Title);
                return navigationNodes;
            }

            if (string.IsNullOrEmpty(web.ServerRelativeUrl))
            {
                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.WebServerRelativeUrlEmpty, web.Title);
                return navigationNodes;
            }

            PortalSiteMapNode webNode;
            try
            {
                // The cast throws if the provider returns another node type; that lands in the
                // catch and returns the empty collection.
                webNode = (PortalSiteMapNode)provider.FindSiteMapNode(web.ServerRelativeUrl);
            }
            catch (Exception ex)
            {
                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.ErrorFindingSiteMapNode, web.Title, ex);
                return navigationNodes;
            }

            if (webNode == null || webNode.Type != NodeTypes.Area)
            {
                if (webNode == null)
                {
                    LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.SiteMapNodeNotFound);
                }
                else
                {
                    LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.SiteMapNodeNotArea, webNode.Title);
                }
                return navigationNodes;
            }

            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.SiteMapNodeChildren, webNode.Title, webNode.HasChildNodes);

            if (!webNode.HasChildNodes)
            {
                return navigationNodes;
            }

            SiteMapNodeCollection childNodes = webNode.ChildNodes;

            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.SiteMapChildNodesCount, childNodes.Count);

            if (childNodes.Count > 0)
            {
                // Decided once for all children; it controls whether Area and Page entries are
                // kept.
                bool isPublishingWeb = RemoteDeployerService.IsPublishingWeb(web);

                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.IsPublishingWebLog, isPublishingWeb);

                foreach (SiteMapNode siteMapNode in childNodes)
                {
                    LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.ReadingSiteMapNode, web.Title, siteMapNode.Title);
                    LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationBaseUrl, siteMapNode.Url);

                    // Every child must be a PortalSiteMapNode. This cast is outside the try, so
                    // any other type throws out of this method and out of ReadTopNavigationNode.
                    NodeTypes nodeType = ((PortalSiteMapNode)siteMapNode).Type;
                    string nodeTypeName = nodeType.ToString();

                    LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.SiteMapNodeType, nodeTypeName);

                    NavigationNode navigationNode = null;

                    try
                    {
                        // Area, Page and None entries are compared by enum name, ignoring case.
                        // They become single nodes with Id -1 and parent TopNavigationNodeId, and
                        // their children are not read. They are kept only on a publishing web or
                        // when the type is None, and continue skips the shared Add below, so each
                        // is added at most once.
                        if (nodeTypeName.Equals(NodeTypes.Area.ToString(), StringComparison.OrdinalIgnoreCase)
                            || nodeTypeName.Equals(NodeTypes.Page.ToString(), StringComparison.OrdinalIgnoreCase)
                            || nodeTypeName.Equals(NodeTypes.None.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            if (isPublishingWeb || nodeTypeName.Equals(NodeTypes.None.ToString(), StringComparison.OrdinalIgnoreCase))
                            {
                                navigationNode = new NavigationNode(siteMapNode.Title, siteMapNode.Url, nodeTypeName, -1, TopNavigationNodeId);
                                navigationNodes.Add(navigationNode);
                            }
                            else
                            {
                                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.SkippingNonPublishingNode);
                                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.SkippedNode, siteMapNode.Title, nodeTypeName);
                            }
                            continue;
                        }

                        // Other types take their navigation NodeId. If the cast fails, the Id
                        // stays -1 and the node is still exported.
                        int nodeId = -1;
                        try
                        {
                            nodeId = ((SPNavigationSiteMapNode)siteMapNode).NodeId;
                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.ErrorReadingNodeId, siteMapNode.Title, ex);
                        }

                        navigationNode = new NavigationNode(siteMapNode.Title, siteMapNode.Url, nodeTypeName, nodeId, TopNavigationNodeId);

                        if (siteMapNode.ChildNodes.Count > 0)
                        {
                            foreach (SiteMapNode childSiteMapNode in siteMapNode.ChildNodes)
                            {
                                // A child keeps its own NodeId only when its type is not Area,
                                // Page or None; otherwise it stays -1.
                                int childNodeId = -1;
                                try
                                {
                                    string childNodeType = ((PortalSiteMapNode)childSiteMapNode).Type.ToString();

                                    if (!childNodeType.Equals(NodeTypes.Area.ToString(), StringComparison.OrdinalIgnoreCase)
                                        && !childNodeType.Equals(NodeTypes.Page.ToString(), StringComparison.OrdinalIgnoreCase)
                                        && !childNodeType.Equals(NodeTypes.None.ToString(), StringComparison.OrdinalIgnoreCase))
                                    {
                                        childNodeId = ((SPNavigationSiteMapNode)childSiteMapNode).NodeId;
                                    }

                                    // The parent id is read from the child's ParentNode as a
                                    // navigation node, the same kind of value the top node's
                                    // exported Id comes from, so CreateNavigationNodes can map the
                                    // two. A child whose casts fail is logged and skipped.
                                    int parentNodeId = ((SPNavigationSiteMapNode)childSiteMapNode.ParentNode).NodeId;
                                    NavigationNode childNavigationNode = new NavigationNode(childSiteMapNode.Title, childSiteMapNode.Url, childNodeType, childNodeId, parentNodeId);
                                    navigationNode.AddChildNode(childNavigationNode);
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.ErrorReadingChildNode, siteMapNode.Title, ex);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.ErrorReadingTopNavigationNode, ex);
                    }

                    // Reached for every node that is not Area, Page or None, even if reading its
                    // children failed part way, so the node is kept with whatever children were
                    // read.
                    navigationNodes.Add(navigationNode);

                    LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.TopNavigationNodeAdded, siteMapNode.Title);
                }
            }

            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.TopNavigationNodeCount, navigationNodes.Count);

            return navigationNodes;
        }

        /// <summary>
        /// Check whether the web has no parent web or is listed in the parent's top navigation bar.
        /// </summary>
        /// <param name="web">Current SPWeb</param>
        /// <returns>Global navigation bool.</returns>
        public bool OnTopNavigationBar(SPWeb web)
        {
            //If the current site is a root, and has no parent...
            if (web.ParentWeb == null)
            {
                // A web without a parent counts as present.
                return true;
            }
            else
            {
                try
                {
                    // The form compared depends on the root folder's welcome page. With none set,
                    // the slash constant is appended; with one set, the bare server-relative URL
                    // is used. A web at /sites/a/b with no welcome page is compared as /sites/a/b
                    // plus the slash constant.
                    string siteUrl = string.IsNullOrEmpty(web.RootFolder.WelcomePage) ? web.ServerRelativeUrl + TalnelioConstants.UrlSlash : web.ServerRelativeUrl;

                    // Fetch parent top navigation collection.
                    SPNavigationNodeCollection topNavigationCollection = web.ParentWeb.Navigation.TopNavigationBar;
                    if (topNavigationCollection == null)
                    {
                        return false;
                    }
                    else
                    {
                        // Only the parent's top-level nodes are compared, ignoring case, first
                        // with the server-relative form and then, in a second pass, with the
                        // absolute web URL. Children of those nodes are not searched.
                        foreach (SPNavigationNode node in topNavigationCollection)
                        {
                            // Verify the current site exists in the parent's collection.
                            if (node.Url.Equals(siteUrl, StringComparison.OrdinalIgnoreCase))
                            {
                                return true;
                            }
                        }

                        // Does the current site's parent have the url site in it's top node navigation bar.
                        foreach (SPNavigationNode topNode in topNavigationCollection)
                        {
                            if (topNode.Url.Equals(web.Url, StringComparison.OrdinalIgnoreCase))
                            {
                                return true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any error is logged, and the method falls through to false.
                    LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationFailedToCheckOnTopNavBarInParent, ex);
                }
            }
            return false;
        }

        #endregion

        #region Quicklaunch Nav Handling
        /// <summary>
        /// Check whether the web has no parent web or is listed under the sites heading of the parent's quick launch.
        /// </summary>
        /// <param name="web">Current SPWeb</param>
        /// <returns>Global navigation bool.</returns>
        public bool OnQuickLaunchNav(SPWeb web)
        {
            //If the current site is a root, and has no parent...
            if (web.ParentWeb == null)
            {
                return true;
            }
            else
            {
                try
                {
                    // Here a welcome page is appended after the separator constant, whereas
                    // OnTopNavigationBar uses the bare URL in that case.
                    string siteUrl = string.IsNullOrEmpty(web.RootFolder.WelcomePage) ? web.ServerRelativeUrl + TalnelioConstants.UrlSlash : web.ServerRelativeUrl + TalnelioConstants.UrlSeparator + web.RootFolder.WelcomePage;

                    SPNavigationNodeCollection topNavigationCollection = web.ParentWeb.Navigation.QuickLaunch;
                    SPNavigationNode sitesNodeCollection = null;

                    // The sites heading is the first node of the parent's quick launch whose title
                    // equals the sites constant exactly (case-sensitive) and whose URL contains
                    // the break-point constant. Without such a heading, the web counts as absent.
                    foreach (SPNavigationNode node in topNavigationCollection)
                    {
                        if (node.Title.Equals(TalnelioConstants.QuickLaunchSitesNode) && node.Url.Contains(TalnelioConstants.UrlSlashBreakPoint))
                        {
                            sitesNodeCollection = node;
                            break;
                        }
                    }

                    if (sitesNodeCollection == null)
                    {
                        return false;
                    }

                    // Only the heading's direct children are compared, ignoring case: first with
                    // the computed form, then with the absolute web URL.
                    foreach (SPNavigationNode node in sitesNodeCollection.Children)
                    {
                        // Verify the current site exists in the parent's collection.
                        if (node.Url.Equals(siteUrl, StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }

                    foreach (SPNavigationNode topNode in sitesNodeCollection.Children)
                    {
                        if (topNode.Url.Equals(web.Url, StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationFailedToCheckOnGlobalNavInParent, ex);
                }
            }
            return false;
        }
        #endregion
        //This is a SPWebLevel-Excluded-GlobalNav
        public Hashtable GetExcludedGlobalNavURLsWithGuid(SPWeb web)
        {
            // Turns the semicolon-separated GUID list in the web property into a table keyed by
            // server-relative URL, with the GUID text as stored as the value. An absent or empty
            // property gives an empty table.
            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.GettingExcludedGlobalNavUrls, web.Title);
            Hashtable excludedWebsUrlsWithGuid = new Hashtable();
            string excludedWebGuids;

            if (web.AllProperties.ContainsKey(TalnelioConstants.ExcludedGlobalNavUrls) == false)
            {
                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationWebPropertyDoesNotContainProperty, web.Title);
                return excludedWebsUrlsWithGuid;
            }
            excludedWebGuids = (string)web.AllProperties[TalnelioConstants.ExcludedGlobalNavUrls];

            if (!string.IsNullOrEmpty(excludedWebGuids))
            {
                string[] excludedWebGuidsArray = excludedWebGuids.Split(StringSplits.SemiColon);

                // Every split element is read and empty ones are skipped, so "a;b;" and "a;b" (as
                // ExcludeHiddenGlobalNavigationNode writes it) both read a and b.
                for (int i = 0; i < excludedWebGuidsArray.Length; i++)
                {
                    string exlcudedGuid = null;
                    
                    exlcudedGuid = excludedWebGuidsArray[i];

                    if (string.IsNullOrEmpty(exlcudedGuid))
                    {
                        LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationExcludedGuidIsEmpty);
                    }
                    else
                    {
                        // Parsing happens outside the try, so text that is not a valid GUID throws
                        // out of the method.
                        Guid excludedGuid = new Guid(exlcudedGuid);

                        try
                        {
                            // Each GUID is tried first as a subweb of this web. If that lookup or
                            // the table insert throws, it is tried as an item of the navigation
                            // taxonomy node store list, whose URL is built from the web URL, the
                            // separator constant and the item URL. If both fail, the entry is
                            // logged and left out.
                            SPWeb excludedWeb = web.Webs[excludedGuid];
                            excludedWebsUrlsWithGuid.Add(excludedWeb.ServerRelativeUrl, exlcudedGuid);
                            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationUrlsWithGuid, excludedWeb.ServerRelativeUrl, exlcudedGuid);
                            continue;
                        }
                        catch
                        {
                            try
                            {
                                SPListItem excludedListItem = web.Lists[TalnelioConstants.SystemNavigationTaxonomyNodeStore].Items[excludedGuid];
                                string url;

                                url = web.ServerRelativeUrl + TalnelioConstants.UrlSeparator + excludedListItem.Url;

                                excludedWebsUrlsWithGuid.Add(url, exlcudedGuid);
                                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationListItemUrlsWithGuid, url, exlcudedGuid);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationErrorExcludedSite, exlcudedGuid, ex);
                            }
                        }
                    }
                }
            }

            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.GettingExcludedGlobalNavUrlsComplete, web.Title);

            return excludedWebsUrlsWithGuid;
        }

        public void ExcludeHiddenGlobalNavigationNode(SPWeb web, Hashtable excludedGlobalNavURLsWithGuid)
        {
            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.ExcludingHiddenGlobalNavUrls, web.Title);

            // A missing property is created empty; one that exists with an empty value is left
            // alone. Either way the ToString read inside the loop finds a value.
            if (string.IsNullOrEmpty((string)web.AllProperties[TalnelioConstants.ExcludedGlobalNavUrls]))
            {
                if (web.AllProperties.ContainsKey(TalnelioConstants.ExcludedGlobalNavUrls) == false)
                {
                    web.AllProperties.Add(TalnelioConstants.ExcludedGlobalNavUrls, "");
                }
            }

            foreach (DictionaryEntry url in excludedGlobalNavURLsWithGuid)
            {
                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.CurrentKey, url.Key.ToString());

                // Each table value, upper-cased and wrapped in the curly bracket constants, is
                // resolved; the table keys are only logged. When resolution fails,
                // GetRegisteredUrl returns the wrapped text, so the original GUID is stored in
                // upper case.
                string temp = TalnelioConstants.OpenCurlyBracket + url.Value.ToString().ToUpper() + TalnelioConstants.CloseCurlyBracket;

                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationExtractGuid, temp);

                string key = GetRegisteredUrl(temp);

                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationRegisteredGuid, key);

                // Trimming bracket characters from both ends leaves the bare GUID text to store.
                key = key.Trim(StringSplits.BracketsCurly);

                string existedValue = web.AllProperties[TalnelioConstants.ExcludedGlobalNavUrls].ToString();
                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationExistingNavigationExcludedUrls, existedValue);

                // Values are appended after the semicolon constant, or stored alone when the
                // property is empty, so the stored list never starts with a separator.
                if (!string.IsNullOrEmpty(existedValue))
                {
                    web.AllProperties[TalnelioConstants.ExcludedGlobalNavUrls] = existedValue + TalnelioConstants.SemiColon + key;
                }
                else
                {
                    web.AllProperties[TalnelioConstants.ExcludedGlobalNavUrls] = key;
                }

                // Saved after each entry, so entries written before a failure, such as a resolver
                // outage thrown from GetRegisteredUrl, stay stored.
                web.Update();
            }
            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationExludingHiddenGobalNavUrlsDone, web.Title);
        }


        public Hashtable GetExcludedCurrentNavURLsWithGuid(SPWeb web)
        {
            // Same process as GetExcludedGlobalNavURLsWithGuid, applied to the current navigation
            // property. An absent or empty value gives an empty table, each GUID maps to a subweb
            // URL or a taxonomy store item URL, and invalid GUID text throws.
            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.GettingExcludedCurrentNavUrls, web.Title);
            Hashtable excludedWebsUrlsWithGuid = new Hashtable();
            string excludedWebGuids;

            if (web.AllProperties.ContainsKey(TalnelioConstants.ExcludedCurentNavUrls) == false)
            {
                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationWebPropertyDoesNotContainCurrentNavProperty, web.Title);
                return excludedWebsUrlsWithGuid;
            }
            excludedWebGuids = (string)web.AllProperties[TalnelioConstants.ExcludedCurentNavUrls];

            if (!string.IsNullOrEmpty(excludedWebGuids))
            {
                string[] excludedWebGuidsArray = excludedWebGuids.Split(StringSplits.SemiColon);

                // As with the global list, every split element is read and empty ones are skipped.
                for (int i = 0; i < excludedWebGuidsArray.Length; i++)
                {
                    string exlcudedGuid = null;

                    exlcudedGuid = excludedWebGuidsArray[i];

                    if (string.IsNullOrEmpty(exlcudedGuid))
                    {
                        LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationExcludedGuidIsEmpty);
                    }
                    else
                    {
                        // Parsed outside the try, so invalid GUID text ends the method with an
                        // exception.
                        Guid excludedGuid = new Guid(exlcudedGuid);

                        try
                        {
                            // Subweb first, then the taxonomy node store list item, as in the
                            // global navigation version; entries that match neither are logged and
                            // left out.
                            SPWeb excludedWeb = web.Webs[excludedGuid];
                            excludedWebsUrlsWithGuid.Add(excludedWeb.ServerRelativeUrl, exlcudedGuid);
                            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationUrlsWithGuid, excludedWeb.ServerRelativeUrl, exlcudedGuid);
                            continue;
                        }
                        catch
                        {
                            try
                            {
                                SPListItem excludedListItem = web.Lists[TalnelioConstants.SystemNavigationTaxonomyNodeStore].Items[excludedGuid];
                                string url;

                                url = web.ServerRelativeUrl + TalnelioConstants.UrlSeparator + excludedListItem.Url;

                                excludedWebsUrlsWithGuid.Add(url, exlcudedGuid);
                                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationListItemUrlsWithGuid, url, exlcudedGuid);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationErrorExcludedSite, exlcudedGuid, ex);
                            }
                        }
                    }
                }
            }

            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.GettingExcludedCurrentNavUrlsComplete, web.Title);

            return excludedWebsUrlsWithGuid;
        }

        public void ExcludeHiddenCurrentNavigationNode(SPWeb web, Hashtable excludedCurrentNavURLsWithGuid)
        {
            // Mirrors ExcludeHiddenGlobalNavigationNode for the current navigation property:
            // creates it empty if missing, then for each entry resolves the wrapped upper-case
            // GUID, trims the brackets, appends it, and saves the web.
            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.ExcludingHiddenCurrentNavUrls, web.Title);

            if (string.IsNullOrEmpty((string)web.AllProperties[TalnelioConstants.ExcludedCurentNavUrls]))
            {
                if (web.AllProperties.ContainsKey(TalnelioConstants.ExcludedCurentNavUrls) == false)
                {
                    web.AllProperties.Add(TalnelioConstants.ExcludedCurentNavUrls, "");
                }
            }

            foreach (DictionaryEntry url in excludedCurrentNavURLsWithGuid)
            {
                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.CurrentKey, url.Key.ToString());

                // Only the value is used; the URL key is logged and then ignored.
                string temp = TalnelioConstants.OpenCurlyBracket + url.Value.ToString().ToUpper() + TalnelioConstants.CloseCurlyBracket;

                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationExtractGuid, temp);

                string key = GetRegisteredUrl(temp);

                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationRegisteredGuid, key);

                // The result is stored without brackets, in the same form the reader methods parse
                // with new Guid.
                key = key.Trim(StringSplits.BracketsCurly);

                string existedValue = web.AllProperties[TalnelioConstants.ExcludedCurentNavUrls].ToString();
                LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationExistingCurrentNavigationExcludedUrls, existedValue);

                if (!string.IsNullOrEmpty(existedValue))
                {
                    web.AllProperties[TalnelioConstants.ExcludedCurentNavUrls] = existedValue + TalnelioConstants.SemiColon + key;
                }
                else
                {
                    web.AllProperties[TalnelioConstants.ExcludedCurentNavUrls] = key;
                }

                // Saved per entry, so earlier entries survive a later failure.
                web.Update();
            }
            LogHelper.LogLevelMessage(LogLevel.High, TalnelioConstants.NavigationExludingHiddenCurrentNavUrlsDone, web.Title);
        }
    }
}
