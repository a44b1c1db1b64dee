/*
 * Serializes a web's quick launch and top navigation into nested Node and ChildNodes XML, and
 * rebuilds that navigation on a target web from the same XML. The Read methods walk
 * SPNavigationNode trees, or the publishing site map, and write ids, parent ids, titles, URLs,
 * SourceID and Audience values. The Create methods parse the XML with a forward-only XmlReader and
 * add nodes under the target's quick launch or top navigation root, using a dictionary from source
 * ids to new ids to place later entries. URLs pass through GetRegisteredUrl, which asks the link
 * resolver service for the registered target and falls back to the input. Further helpers test
 * whether a sub-site is linked from its parent's navigation and copy the excluded-node GUID lists
 * kept in web properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Meetings;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Publishing.Navigation;
using Talnelio.Common.SPS2007HandlerConfiguration;
using Talnelio.Common.SPS2007LinkResolverService;
using Utils = Talnelio.Common.Utils;
using System.ServiceModel;
using System.Linq;
using Talnelio.Common.XMLMigration.v2007xml;

namespace Talnelio.Common.SPS2007Handler.Navigation
{
    #region INavigationMigrator

    /// <summary>
    /// Holds no state apart from ErrorUrl. Every reader writes an outer Node whose ID is one of the
    /// constants below, and the matching creator only processes a Node carrying that same ID, so
    /// the two sides must use the same constant.
    /// </summary>
    public class NavigationMigrator : INavigationMigrator
    {
        /// <summary>
        /// Ids passed to SPNavigation.GetNodeById and written as the ID attribute of the outer
        /// Node. 1025 marks quick launch XML and 1002 marks top navigation XML; the creators
        /// compare parent ids against these values to find top-level entries.
        /// </summary>
        internal const int GlobalNodeId = 1000;
        internal const int QuickLaunchNodeId = 1025;
        internal const int RootNodeId = 0;
        internal const int SiteDirectoryNodeId = 1026;
        internal const int TopNavigationNodeId = 1002;

        /// <summary>
        /// Produces one outer Node with ID 1025 holding a ChildNodes tree of the web's quick
        /// launch. CreateQuickLaunch reads this shape back.
        /// </summary>
        public string ReadQuickLaunch(SPWeb web)
        {
            StringBuilder sb = new StringBuilder();
            // The writer is disposed in the finally block before sb is read, because the writer
            // buffers its output and only guarantees the StringBuilder is complete once it has
            // been flushed or disposed.
            XmlWriter navCategoryXmlWriter = XmlWriter.Create(sb);
            try
            {
                navCategoryXmlWriter.WriteStartElement(XTag.C_Node);
                navCategoryXmlWriter.WriteAttributeString(XAtt.ID, QuickLaunchNodeId.ToString());
                WriteQuickLaunchXmlElement(web.Navigation.QuickLaunch, navCategoryXmlWriter);
                navCategoryXmlWriter.WriteEndElement();
            }
            finally
            {
                if(navCategoryXmlWriter!=null) navCategoryXmlWriter.Dispose();
            }
            LogHelper.LogWithLevel(LogLevel.DEBUG, "ReadQuickLaunch({0})", new object[] { sb.ToString() });
            return sb.ToString();
        }

        /// <summary>
        /// Recursive with WriteQuickLaunchNodeXmlElement: each call writes one ChildNodes element,
        /// and each node it writes recurses into its own Children. A skipped node therefore drops
        /// its whole subtree.
        /// </summary>
        private static void WriteQuickLaunchXmlElement(SPNavigationNodeCollection nodes, XmlWriter navigationNodeXmlWriter)
        {
            navigationNodeXmlWriter.WriteStartElement(XTag.ChildNodes);
            // Holds the Id of the previously written sibling and is passed on as an attribute. For
            // siblings with ids 2001, 2002 and 2003 the values written are 0, 2001 and 2002. A
            // skipped node does not update it.
            int parentId = 0;
            foreach (SPNavigationNode sPNavigationNode in nodes)
            {
                // Exact, case-sensitive match, so a node titled "documents" is still written.
                if (sPNavigationNode.Title.Equals("Documents"))
                {
                    continue;
                }
                if (sPNavigationNode.Parent != null && sPNavigationNode.Parent.Title.Equals("Documents"))
                {
                    // Children of a node titled Documents are skipped only when the farm's build
                    // major version is 15; on other builds they are written.
                    if (SPFarm.Local.BuildVersion.Major == 15) continue;
                }
                WriteQuickLaunchNodeXmlElement(sPNavigationNode, parentId, navigationNodeXmlWriter);
                parentId = sPNavigationNode.Id;
            }
            navigationNodeXmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes one Node element with its own Id, its ParentId and its title and URL, followed by
        /// its children. The two attributes named through ResourceStrings hold IsVisible and the
        /// previous-sibling id passed in by the caller.
        /// </summary>
        private static void WriteQuickLaunchNodeXmlElement(SPNavigationNode node, int parentId, XmlWriter navigationNodeXmlWriter)
        {
            navigationNodeXmlWriter.WriteStartElement(XTag.C_Node);
            navigationNodeXmlWriter.WriteAttributeString(XAtt.ID, node.Id.ToString());
            navigationNodeXmlWriter.WriteAttributeString(XAtt.ParentID, node.ParentId.ToString());
            navigationNodeXmlWriter.WriteAttributeString(XAtt.Title, node.Title);
            LogHelper.LogWithLevel(LogLevel.DEBUG, "QuickLaunch Title={0} ", new object[] { node.Title });
            navigationNodeXmlWriter.WriteAttributeString(XAtt.URL, node.Url);
            LogHelper.LogWithLevel(LogLevel.DEBUG, "QuickLaunch URL={0} ", new object[] { node.Url });
            // SourceID and Audience are optional: they are written only when the node's property
            // bag has the key, and their values are written with ToString.
            if (node.Properties.ContainsKey(XAtt.SourceID)) 
            {
                navigationNodeXmlWriter.WriteAttributeString(XAtt.SourceID, node.Properties[XAtt.SourceID].ToString());
                LogHelper.LogWithLevel(LogLevel.DEBUG, "QuickLaunch SourceID={0} ", new object[] { node.Properties[XAtt.SourceID] });
            }
            if (node.Properties.ContainsKey(XAtt.Audience))
            {
                navigationNodeXmlWriter.WriteAttributeString(XAtt.Audience, node.Properties[XAtt.Audience].ToString());
                LogHelper.LogWithLevel(LogLevel.DEBUG, "QuickLaunch Audience={0} ", new object[] { node.Properties[XAtt.Audience] });
            }
            navigationNodeXmlWriter.WriteAttributeString(XAtt.IsExternal, node.IsExternal.ToString());
            navigationNodeXmlWriter.WriteAttributeString(ResourceStrings.zm(67728), node.IsVisible.ToString());
            navigationNodeXmlWriter.WriteAttributeString(ResourceStrings.zm(67745), parentId.ToString());
            // Recursing here nests the child list inside this Node element. MigrateQuickLaunch
            // ignores that nesting and relies on ParentID and on document order instead.
            WriteQuickLaunchXmlElement(node.Children, navigationNodeXmlWriter);
            navigationNodeXmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Rebuilds quick launch entries on web from XML produced by ReadQuickLaunch. An empty or
        /// null string is a no-op. Every Node start element with ID 1025 is passed to
        /// MigrateQuickLaunch. Because that method reads the same reader forward, the outer loop
        /// resumes wherever it stopped.
        /// </summary>
        public void CreateQuickLaunch(SPWeb web, string quickLaunch, NavigationMigratorSettings settings)
        {
            if (string.IsNullOrEmpty(quickLaunch))
            {
                LogHelper.LogWithLevel(LogLevel.DEBUG, "CreateQuickLaunch: Target node is null", new object[0]);
                return;
            }
            LogHelper.LogWithLevel(LogLevel.DEBUG, "Create Quick Lanch: Web={0}, QuickLaunchXml={1}", new object[] { web.Title, quickLaunch });
            // The target web's quick launch root. Its Id is compared with each entry's ParentID to
            // tell top-level entries from child entries.
            SPNavigationNode rootNode = web.Navigation.GetNodeById(QuickLaunchNodeId);
            using (StringReader stringReader = new StringReader(quickLaunch))
            {
                using (XmlReader xtrNav = XmlReader.Create(stringReader))
                {
                    while (xtrNav.Read())
                    {
                        if (xtrNav.IsStartElement(XTag.C_Node))
                        {
                            // GetAttribute reads from the current start element, so the ID is
                            // tested while the reader still sits on the Node.
                            if (XmlUtils.GetAttribute<int>(xtrNav, XAtt.ID) == QuickLaunchNodeId)
                            {
                                MigrateQuickLaunch(web, rootNode, xtrNav);
                            }
                        }
                    }
                }
            }
            // The completion message is logged at info level with the web title.
            LogHelper.LogInfo(ResourceStrings.zm(67662), new object[] { web.Title });
        }

        /// <summary>
        /// Some property values begin with an area like RESOURCE/445 all should end up being resolved and pointing to the registered location
        /// </summary>
        /// <param name="sourceUrl"></param>
        /// <returns></returns>
        public static string GetRegisteredUrl(string sourceUrl)
        {
            // Convenience overload for callers that only need the URL. The flag telling whether
            // the resolver returned a target is discarded, so an unresolved value comes back
            // unchanged and is not distinguished.
            bool isResolved;
            return GetRegisteredUrl(sourceUrl,out  isResolved);

        }


        /// <summary>
        /// Reorders the quick launch at siteUrl to follow the titles in the given XML. Titles come
        /// from every element named row that has a Title attribute, at any depth, in document
        /// order. QuickLaunchReorder prunes entries that are not listed, and then
        /// IUtilities.OrderQuickLaunch receives the same title array. Any exception is logged and
        /// rethrown, so callers get either true or an exception.
        /// </summary>
        public bool Fix2013NodeOrders(string siteUrl, string quickLaunch)
        {
            bool retVal = false;

            XmlDocument xdoc = new XmlDocument();
            // With no resolver set, LoadXml does not fetch external DTDs or entities referenced by
            // the input.
            xdoc.XmlResolver = null;
            xdoc.LoadXml(quickLaunch);

            List<string> titlesList = new List<string>();

            XmlNodeList nodesList = xdoc.SelectNodes("//row[@Title]");

            foreach (XmlElement node in nodesList)
            {
                if (node.HasAttribute("Title"))
                {
                    titlesList.Add(node.Attributes["Title"].Value);
                }
            }

            try
            {
                // Pruning runs before ordering, so the ordering call only sees nodes that survived
                // pruning.
                QuickLaunchReorder(siteUrl, titlesList.ToArray());

                DataUtils.GetIOC<IUtilities>().OrderQuickLaunch(titlesList.ToArray(), siteUrl);

                retVal = true;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("QuickLaunch 2013 order fix filed : {0}", new object[] { ex });
                retVal = false;
                throw ex;
            }

            return retVal;
        }
        /// <summary>
        /// Removes the children of every quick launch node whose title is not in the given titles, and removes such a node when it is the Recent node
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="titlesArr"></param>
        private static void QuickLaunchReorder(string siteUrl, string[] titlesArr)
        {
            // Runs elevated and opens its own SPSite and SPWeb from the URL, so the objects carry
            // the elevated identity and are disposed by the using blocks. For every top-level node
            // whose title is not in titlesArr (exact, case-sensitive match), all children are
            // deleted, and the node itself is deleted only if its title is Recent. For example,
            // with titles [Home, Lists] and nodes [Home, Recent, Libraries], Home is untouched,
            // Libraries loses its children, and Recent loses its children and is then removed.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite spSite = new SPSite(siteUrl))
                using (SPWeb spWeb = spSite.OpenWeb())
                {
                    try
                    {
                        SPNavigationNodeCollection QLnodes = spWeb.Navigation.QuickLaunch;
                        // The loop walks backward so that deleting a node does not shift the
                        // indexes of nodes not yet visited.
                        for (int i = QLnodes.Count-1; i >=0; i--)
                        {
                            if (Array.IndexOf<string>(titlesArr, QLnodes[i].Title) == -1)
                            {
                                int childIndex = QLnodes[i].Children.Count - 1;
                                if (QLnodes[i].Children.Count > 0)
                                {
                                    // Children are also deleted from the last index down, for the
                                    // same index-shifting reason.
                                    for (; childIndex >= 0; childIndex--)
                                    {
                                        QLnodes[i].Children[childIndex].Delete();
                                    }
                                }
                                if (QLnodes[i].Title.Equals("Recent"))
                                {
                                    QLnodes[i].Delete();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are logged and rethrown. RunWithElevatedPrivileges passes them on
                        // to Fix2013NodeOrders, which logs them again.
                        LogHelper.LogWithLevel(LogLevel.ERROR, ResourceStrings.zm(97207), new object[] { ex });
                        throw ex;
                    }
                }
            });
        }

        /// <summary>
        /// Always takes the child at index 0 and repeats until Count reaches zero. The loop ends
        /// only because each pass removes that child from the collection and updates the parent.
        /// </summary>
        private static void RemoveAllChildNodes(SPNavigationNode parentNode)
        {
            while (parentNode.Children.Count > 0)
            {
                SPNavigationNode childNode = parentNode.Children[0];
                childNode.Delete();
                parentNode.Children.Delete(childNode);
                parentNode.Update();
            }
        }

        /// <summary>
        /// Precondition: the reader is positioned on the outer Node with ID 1025. The method reads
        /// forward to the first ChildNodes element and then to the end of the document, handling
        /// every Node start element at any depth as one flat sequence. Structure is rebuilt from
        /// ParentID and from order: a top-level entry either reuses an existing root child with the
        /// same title, moved to the end, or is created at the end. A child entry is attached to
        /// whichever root child is last at that moment.
        /// </summary>
        private static void MigrateQuickLaunch(SPWeb web, SPNavigationNode rootNode, XmlReader xtrNav)
        {
            Version version = SPFarm.Local.BuildVersion;
            bool readSucceed = false;
            // If no ChildNodes element follows the outer Node, nothing is created and the reader
            // is left at the end of the input.
            while (!readSucceed  && xtrNav.Read())//Go to start element of navigation leaf
            {
                if (xtrNav.IsStartElement(XTag.ChildNodes))
                {
                    readSucceed = true;
                }
            }
            if (!readSucceed)
            {
                LogHelper.LogWithLevel(LogLevel.DEBUG, "Failed to Read NavCategoryXml. could not find ChildNodes", new object[0]);
                return;
            }


            // Maps a source node id to the id of the node created for it. It is filled only when a
            // node is created, not when an existing one is moved. After remapping, parentId is
            // only compared with rootNode.Id; child placement below does not look it up.
            Dictionary<int, int> newNodes = new Dictionary<int, int>();

            while (xtrNav.Read())
            {
                //Migrate Quick Launch: <Node ParentID="-1" ID="1025"><Node ParentID="1025" ID="1" Title="Home" URL="/Home Site/default.aspx" IsExternal="False" /> 
                if (!xtrNav.IsStartElement(XTag.C_Node))
                {
                    continue;
                }

                bool nodeMoved = false;
                string title = XmlUtils.GetAttribute<string>(xtrNav, XAtt.Title);
                LogHelper.LogWithLevel(LogLevel.DEBUG, "Create Quick Launch Node(Title={0})", new object[] { title });
                try
                {
                    bool isTitleResolved = true;
                    // Only titles that start with one of the two resource prefixes are resolved,
                    // which are the same prefixes GetRegisteredUrl checks. Other titles keep their
                    // text. An unresolved title is reported through LogHelper2 with the web URL. A
                    // resolver exception is rethrown and ends the whole migration.
                    if (!string.IsNullOrEmpty(title) &&
                        (title.StartsWith(ResourceStrings.zm(6639), StringComparison.OrdinalIgnoreCase) ||
                         title.StartsWith(ResourceStrings.zm(6615), StringComparison.OrdinalIgnoreCase)))
                    {
                        title = GetRegisteredUrl(title, out isTitleResolved);
                    }
                    if (!isTitleResolved)
                    {
                        LogHelper2.LogNonEmptyValue(title, web.Url);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogWithLevel(LogLevel.DEBUG, ResourceStrings.zm(68028), new object[] { ex.Message });
                    throw;
                }
                LogHelper.LogWithLevel(LogLevel.DEBUG, ResourceStrings.zm(67976), new object[] { title });

                int parentId = XmlUtils.GetAttribute<int>(xtrNav, XAtt.ParentID);
                LogHelper.LogWithLevel(LogLevel.DEBUG, ResourceStrings.zm(67926), new object[] { parentId });

                // On farm build major 14, entries titled Recent or Recommendations (any case)
                // never reuse an existing node, so they go on to the creation path.
                bool skipExistingSearch = (title.Equals("Recent", StringComparison.OrdinalIgnoreCase) ||
                                           title.Equals("Recommendations", StringComparison.OrdinalIgnoreCase)) &&
                                          version != null && version.Major == 14;
                if (!skipExistingSearch && parentId == rootNode.Id)
                {
                    // On build 14 one specific title is replaced by another resource string before
                    // the search, so it can match a root child stored under the replacement title.
                    if (title.Equals(ResourceStrings.zm(67879), StringComparison.OrdinalIgnoreCase) &&
                        version != null && version.Major == 14)
                    {
                        title = ResourceStrings.zm(67885);
                    }
                    // The first root child whose title matches, ignoring case, is moved to the
                    // end. Processing in document order therefore rebuilds the source order. The
                    // moved node also becomes the attachment point for the child entries that
                    // follow it.
                    foreach (SPNavigationNode navNode in rootNode.Children)
                    {
                        if (title.Equals(navNode.Title, StringComparison.OrdinalIgnoreCase))
                        {
                            navNode.MoveToLast(rootNode.Children);
                            nodeMoved = true;
                            break;
                        }
                    }
                }

                // A moved entry skips creation, rootNode.Update and the newNodes mapping.
                if (nodeMoved)
                {
                    continue;
                }

                SPNavigationNode nodeSPNav = null;
                int id = XmlUtils.GetAttribute<int>(xtrNav, XAtt.ID);
                bool isExternal = XmlUtils.GetAttribute<bool>(xtrNav, XAtt.IsExternal);

                // Get the Url and make sure that the publishing resource id's are correctly mapped.                    
                string url = XmlUtils.GetAttribute<string>(xtrNav, XAtt.URL);
                LogHelper.LogWithLevel(LogLevel.DEBUG, "Quick Launch Node Url={0}", new object[] { url });

                try
                {
                    bool isResolved;
                    // Every URL, not only prefixed ones, goes through the resolver. When it is not
                    // resolved the original URL is kept and reported. A resolver exception
                    // propagates and aborts the migration.
                    url = NavigationMigrator.GetRegisteredUrl(url, out isResolved);
                    if (!isResolved)
                    {
                        LogHelper2.LogNonEmptyValue(url, web.Url);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogWithLevel(LogLevel.DEBUG, "Failed to Get Registered Resource URL: Url={0}", new object[] { ex.Message });
                    throw;
                }
                LogHelper.LogWithLevel(LogLevel.DEBUG, "Registered Quick Launch Node URL={0}", new object[] { url });

                int newParentId;
                if (newNodes.TryGetValue(parentId, out newParentId))
                {
                    parentId = newParentId;
                }

                try
                {

                    // Top-level entries are those whose parent, after remapping, is the quick
                    // launch root.
                    if (parentId == rootNode.Id)
                    {
                        LogHelper.LogWithLevel(LogLevel.DEBUG, "Add Quick Launch Title={0}, Url{1}", new object[] { title, url });
                        if (!isExternal)
                        {
                            Uri uri = new Uri(url, UriKind.RelativeOrAbsolute);
                            url = uri.IsAbsoluteUri ? uri.AbsolutePath : uri.ToString();
                            url = Utils.UrlDecode(url);
                        }
                        nodeSPNav = new SPNavigationNode(title, url, isExternal);
                        // AddAsLast returns the node as stored in the collection, and that
                        // reference replaces the local one so the property writes and Update below
                        // act on the persisted node.
                        nodeSPNav = rootNode.Children.AddAsLast(nodeSPNav);


                        // A failure while setting SourceID is only logged. A failure while setting
                        // Audience is not caught here and falls to the per-entry catch below.
                        try
                        {
                            string sourceId = XmlUtils.GetAttribute<string>(xtrNav, XAtt.SourceID);
                            LogHelper.LogWithLevel(LogLevel.DEBUG, "SourceId={0}", new object[] { sourceId });
                            // The Contains check picks the indexer over Add, because adding a key
                            // the property bag already holds would throw.
                            if (nodeSPNav.Properties.Contains(XAtt.SourceID))
                            {
                                nodeSPNav.Properties[XAtt.SourceID] = sourceId;
                            }
                            else
                            {
                                nodeSPNav.Properties.Add(XAtt.SourceID, sourceId);
                            }
                            LogHelper.LogWithLevel(LogLevel.DEBUG, "Add Node sourceid ={0} title ={1}", new object[] { sourceId, nodeSPNav.Title });

                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogWithLevel(LogLevel.DEBUG, ResourceStrings.zm(51893), new object[] { ex });
                        }


                        string sourceType = XmlUtils.GetAttribute<string>(xtrNav, XAtt.Audience);
                        LogHelper.LogWithLevel(LogLevel.DEBUG, "Type={0},Title={1}", new object[] { sourceType, title });

                        if (nodeSPNav.Properties.Contains(XAtt.Audience))
                        {
                            nodeSPNav.Properties[XAtt.Audience] = sourceType;
                        }
                        else
                        {
                            nodeSPNav.Properties.Add(XAtt.Audience, sourceType);
                        }
                        LogHelper.LogWithLevel(LogLevel.DEBUG, "Add Node type ={0} title ={1}", new object[] { sourceType, nodeSPNav.Title });

                        // Update persists the property changes made after the node was added.
                        nodeSPNav.Update();
                    }
                    else
                    {
                        // A non-top-level entry is attached to the last current root child. This
                        // relies on each child entry following its parent in the XML, with the
                        // parent just created or moved to the end. For example, with XML order
                        // [Lists, Tasks(child), Calendar(child)], both children go under Lists.
                        SPNavigationNode parent = null;
                        if (rootNode.Children.Count > 0)
                        {
                            parent = rootNode.Children[rootNode.Children.Count - 1];
                        }

                        if (parent != null)
                        {
                            bool foundParentSearch = false;

                            // A child of the parent with the same URL, ignoring case, is moved to
                            // the end instead of being created again.
                            foreach (SPNavigationNode navNode in parent.Children)
                            {
                                if (url.Equals(navNode.Url, StringComparison.OrdinalIgnoreCase))
                                {
                                    navNode.MoveToLast(parent.Children);
                                    foundParentSearch = true;
                                    break;
                                }
                            }

                            bool foundParentTitle = false;
                            // Creation is also skipped when any root child has exactly this title
                            // (case-sensitive), so an entry that matches an existing top-level
                            // heading is not duplicated beneath it.
                            foreach (SPNavigationNode navNode in rootNode.Children)
                            {
                                if (navNode.Title.Equals(title))
                                {
                                    foundParentTitle = true;
                                    break;
                                }
                            }

                            if (!(foundParentSearch || foundParentTitle))
                            {
                                LogHelper.LogWithLevel(LogLevel.DEBUG, "Add Quick Launch Title={0}, Url{1}", new object[] { title, url });
                                if (!isExternal)
                                {
                                    Uri uri = new Uri(url, UriKind.RelativeOrAbsolute);
                                    url = uri.IsAbsoluteUri ? uri.AbsolutePath : uri.ToString();
                                    url = Utils.UrlDecode(url);
                                }
                                nodeSPNav = new SPNavigationNode(title, url,isExternal);
                                #region copied from above

                                // On build 15 the new node is added at root level instead of under
                                // the parent, which flattens the hierarchy there.
                                if (version != null && version.Major == 15)
                                {
                                    nodeSPNav = rootNode.Children.AddAsLast(nodeSPNav);
                                }
                                else
                                {
                                    nodeSPNav = parent.Children.AddAsLast(nodeSPNav);
                                }

                                try
                                {
                                    string sourceId = XmlUtils.GetAttribute<string>(xtrNav, XAtt.SourceID);
                                    LogHelper.LogWithLevel(LogLevel.DEBUG, "SourceId={0}", new object[] { sourceId });
                                    if (nodeSPNav.Properties.Contains(XAtt.SourceID))
                                    {
                                        nodeSPNav.Properties[XAtt.SourceID] = sourceId;
                                    }
                                    else
                                    {
                                        nodeSPNav.Properties.Add(XAtt.SourceID, sourceId);
                                    }
                                    LogHelper.LogWithLevel(LogLevel.DEBUG, "Add Node sourceid ={0} title ={1}", new object[] { sourceId, nodeSPNav.Title });

                                }
                                catch (Exception ex)
                                {
                                    LogHelper.LogWithLevel(LogLevel.DEBUG, ResourceStrings.zm(51893), new object[] { ex });
                                }


                                string type = XmlUtils.GetAttribute<string>(xtrNav, XAtt.Audience);
                                LogHelper.LogWithLevel(LogLevel.DEBUG, "Type={0},Title={1}", new object[] { type, title });

                                if (nodeSPNav.Properties.Contains(XAtt.Audience))
                                {
                                    nodeSPNav.Properties[XAtt.Audience] = type;
                                }
                                else
                                {
                                    nodeSPNav.Properties.Add(XAtt.Audience, type);
                                }
                                LogHelper.LogWithLevel(LogLevel.DEBUG, "Add Node type ={0} title ={1}", new object[] { type, nodeSPNav.Title });

                                nodeSPNav.Update();
                                #endregion
                            }

                            // parent.Update runs even when nothing was created or moved. When the
                            // root has no children, a child entry is dropped and nodeSPNav stays
                            // null.
                            parent.Update();
                        }
                    }

                }
                catch (Exception er)
                {
                    // A failure in one entry is logged and processing moves on to the next entry.
                    // The message text chooses between two log formats. nodeSPNav is set only
                    // after AddAsLast succeeds, so its title is logged only if the node was
                    // already added.
                    if (nodeSPNav != null)
                    {
                        if (er.Message.Contains("Object reference"))
                            LogHelper.LogWithLevel(LogLevel.DEBUG, "Failed to Create Quick Launch Node. nodeSPNav: {0}. Title: {1} Url:{2}. {3}", new object[] { nodeSPNav.Title, url, er.Message, er });
                        else
                            LogHelper.LogWithLevel(LogLevel.DEBUG, ResourceStrings.zm(68502), new object[] { nodeSPNav.Title, er });

                    }
                    else
                    {
                        LogHelper.LogWithLevel(LogLevel.DEBUG, "Error in parsing node Title={0} , er={1}", new object[] { title, er });

                    }
                }

                // The root is updated after every entry that was not moved. The id mapping is
                // stored only for created nodes, and the indexer overwrites any repeated source
                // id.
                rootNode.Update();
                if (nodeSPNav != null)
                {
                    newNodes[id] = nodeSPNav.Id;
                }
            }
            
        }

        /// <summary>
        /// Rebuilds the top navigation of web from ReadTopNavigationBar XML. An empty string
        /// returns at once. A web that has no parent deploy source, belongs on the bar, is not the
        /// root web and has a parent is first added to its parent's bar; a FileNotFoundException
        /// there is logged, and other exceptions propagate. A non-root web that inherits its
        /// parent's bar stops here, so none of its own nodes are created.
        /// </summary>
        public void CreateTopNavigationBar(SPWeb web, string topNavigationBarXml, NavigationMigratorSettings settings, bool onTopNavigationBar, bool inheritParentNavigationBar, bool isParentDeploySourceNull)
        {
            LogHelper.LogWithLevel(LogLevel.DEBUG, ResourceStrings.zm(66728), new object[] { topNavigationBarXml });
            if (string.IsNullOrEmpty(topNavigationBarXml))
            {
                return;
            }
            LogHelper.LogWithLevel(LogLevel.DEBUG, ResourceStrings.zm(66680), new object[] { isParentDeploySourceNull });
            LogHelper.LogWithLevel(LogLevel.DEBUG, ResourceStrings.zm(66611), new object[] { onTopNavigationBar });

            // The root web and webs with no parent are never added to a parent bar.
            if (isParentDeploySourceNull && onTopNavigationBar && !web.IsRootWeb && web.ParentWeb != null)
            {
                try
                {
                    RemoteDeployerService.AddToParentTopNavigationBar(web);
                }
                catch (FileNotFoundException ex)
                {
                    LogHelper.LogWithLevel(LogLevel.DEBUG, ResourceStrings.zm(51893), new object[] { ex });
                }
            }

            if (inheritParentNavigationBar && !web.IsRootWeb)
            {
                return;
            }

            // The target web's top navigation root. It is the parent for first-level entries, and
            // its direct children are searched for second-level parents.
            SPNavigationNode topNavigationNode = web.Navigation.GetNodeById(TopNavigationNodeId);

            // Meeting workspaces get a separate first pass, using its own reader because XmlReader
            // only moves forward. When settings.OverrideExisting is set and the XML has the 1002
            // Node followed by a ChildNodes element, the existing bar is emptied once before nodes
            // are recreated.
            if (SPMeeting.IsMeetingWorkspaceWeb(web))
            {
                using (StringReader stringReader = new StringReader(topNavigationBarXml))
                {
                    using (XmlReader xtrNav = XmlReader.Create(stringReader))
                    {
                        bool childNodesCleared = false;
                        // childNodesCleared stops the pass after the first clear. If ChildNodes is
                        // never found, the existing bar is kept.
                        while (!childNodesCleared && xtrNav.Read())
                        {
                            if (xtrNav.IsStartElement(XTag.C_Node) &&
                                XmlUtils.GetAttribute<int>(xtrNav, XAtt.ID) == TopNavigationNodeId &&
                                settings.OverrideExisting)
                            {
                                bool foundChildNodes = false;
                                while (!foundChildNodes && xtrNav.Read())
                                {
                                    if (xtrNav.IsStartElement(XTag.ChildNodes))
                                    {
                                        foundChildNodes = true;
                                    }
                                }
                                if (foundChildNodes)
                                {
                                    RemoveAllChildNodes(topNavigationNode);
                                    childNodesCleared = true;
                                }
                            }
                        }
                    }
                }
            }

            // Second pass over a fresh reader. Each Node with ID 1002 hands the reader to
            // CreateTopNavigationNodes.
            using (StringReader stringReader = new StringReader(topNavigationBarXml))
            {
                using (XmlReader xtrNav = XmlReader.Create(stringReader))
                {
                    while (xtrNav.Read())
                    {
                        if (xtrNav.IsStartElement(XTag.C_Node) &&
                            XmlUtils.GetAttribute<int>(xtrNav, XAtt.ID) == TopNavigationNodeId)
                        {
                            // ErrorUrl is replaced by the list from the last matching Node. When
                            // no Node with ID 1002 exists, it keeps its earlier value.
                            ErrorUrl = CreateTopNavigationNodes(topNavigationNode, xtrNav, web.Url);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads forward from the 1002 Node, treating every later Node start element as one entry,
        /// in the same way as MigrateQuickLaunch. Parents come from the Parent attribute that
        /// WriteTopNavigationBarXmlElement writes. Only two levels are built: under the root, or
        /// under one of the root's direct children. Returns the URLs that were skipped because they
        /// did not resolve.
        /// </summary>
        private static List<string> CreateTopNavigationNodes(SPNavigationNode topNavigationNode, XmlReader xtrNav, string webUrl)
        {
            bool readSucceed = false;
            List<string> errorUrls = new List<string>();
            while (!readSucceed && xtrNav.Read())
            {
                if (xtrNav.IsStartElement(XTag.ChildNodes))
                {
                    readSucceed = true;
                }
            }
            if (!readSucceed)
            {
                LogHelper.LogWithLevel(LogLevel.DEBUG, ResourceStrings.zm(66560), new object[0]);
                // Reached when the outer Node has no ChildNodes element, which
                // ReadTopNavigationBar produces for an empty bar. Nothing is created and the
                // returned list is empty.
                return errorUrls;
            }

            Dictionary<int, int> newNodes = new Dictionary<int, int>();

            while (xtrNav.Read())
            {
                if (!xtrNav.IsStartElement(XTag.C_Node))
                {
                    continue;
                }

                int id = XmlUtils.GetAttribute<int>(xtrNav, XAtt.ID);
                LogHelper.LogWithLevel(LogLevel.DEBUG, ResourceStrings.zm(67008), new object[] { id });

                string title = XmlUtils.GetAttribute<string>(xtrNav, XAtt.Title);
                LogHelper.LogWithLevel(LogLevel.DEBUG, "Create Quick Launch Node(Title={0})", new object[] { title });
                try
                {
                    bool isTitleResolved;
                    // Unlike the quick launch path, every title goes through the resolver. An
                    // unresolved title keeps its text and is reported.
                    title = GetRegisteredUrl(title, out isTitleResolved);
                    if (!isTitleResolved)
                    {
                        LogHelper2.LogNonEmptyValue(title, webUrl);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogWithLevel(LogLevel.DEBUG, ResourceStrings.zm(67000), new object[] { ex.Message });
                    throw;
                }
                LogHelper.LogWithLevel(LogLevel.DEBUG, ResourceStrings.zm(67976), new object[] { title });

                bool isExternal = XmlUtils.GetAttribute<bool>(xtrNav, XAtt.IsExternal);
                LogHelper.LogWithLevel(LogLevel.DEBUG, ResourceStrings.zm(66948), new object[] { title, isExternal.ToString() });

                string url = XmlUtils.GetAttribute<string>(xtrNav, XAtt.URL);
                LogHelper.LogWithLevel(LogLevel.DEBUG, "Quick Launch Node Url={0}", new object[] { url });

                string sourceId = XmlUtils.GetAttribute<string>(xtrNav, XAtt.SourceID);
                LogHelper.LogWithLevel(LogLevel.DEBUG, "SourceId={0}", new object[] { sourceId });

                string registeredUrl;
                try
                {
                    bool isResolved = true;
                    // An empty URL becomes an empty string without calling the resolver, and
                    // isResolved stays true.
                    registeredUrl = string.IsNullOrEmpty(url) ? "" : GetRegisteredUrl(url, out isResolved);
                    if (!isResolved)
                    {
                        LogHelper2.LogNonEmptyValue(url, webUrl);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogWithLevel(LogLevel.DEBUG, "Failed to Get Registered Resource URL: Url={0}", new object[] { ex.Message });
                    throw;
                }
                LogHelper.LogWithLevel(LogLevel.DEBUG, "Registered Quick Launch Node URL={0}", new object[] { registeredUrl });

                // An internal entry whose URL comes back unchanged, ignoring case, is not created
                // and is recorded instead. This includes an unresolved URL, which GetRegisteredUrl
                // returns as is, and an empty URL. For example, "/sites/old/page.aspx" with no
                // registered target goes into the list. External entries are created even when
                // unchanged.
                if (registeredUrl.Equals(url, StringComparison.OrdinalIgnoreCase) && !isExternal)
                {
                    errorUrls.Add(registeredUrl);
                    continue;
                }

                url = registeredUrl;
                SPNavigationNode nodeSPNav = null;
                try
                {
                    LogHelper.LogWithLevel(LogLevel.DEBUG, "Add Quick Launch Title={0}, Url{1}", new object[] { title, url });

                    int parentId = XmlUtils.GetAttribute<int>(xtrNav, XAtt.Parent);
                    LogHelper.LogWithLevel(LogLevel.DEBUG, ResourceStrings.zm(66896), new object[] { parentId });

                    int newParentId;
                    // Remapping lets an entry that names its source parent id find the parent
                    // created earlier in this run. For example, source parent 2005 created as 1040
                    // makes a child with Parent 2005 look for 1040.
                    if (newNodes.TryGetValue(parentId, out newParentId))
                    {
                        parentId = newParentId;
                    }

                    // First-level entries go directly under the top navigation root.
                    if (parentId == TopNavigationNodeId)
                    {
                        if (!isExternal)
                        {
                            Uri uri = new Uri(url, UriKind.RelativeOrAbsolute);
                            url = uri.IsAbsoluteUri ? uri.AbsolutePath : uri.ToString();
                            url = Utils.UrlDecode(url);
                        }
                        nodeSPNav = new SPNavigationNode(title, url, isExternal);
                        nodeSPNav = topNavigationNode.Children.AddAsLast(nodeSPNav);

                        try
                        {
                            if (nodeSPNav.Properties.Contains(XAtt.SourceID))
                            {
                                nodeSPNav.Properties[XAtt.SourceID] = sourceId;
                            }
                            else
                            {
                                nodeSPNav.Properties.Add(XAtt.SourceID, sourceId);
                            }
                            LogHelper.LogWithLevel(LogLevel.DEBUG, "Add Node sourceid ={0} title ={1}", new object[] { sourceId, nodeSPNav.Title });
                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogWithLevel(LogLevel.DEBUG, ResourceStrings.zm(51893), new object[] { ex });
                        }

                        string type = XmlUtils.GetAttribute<string>(xtrNav, XAtt.Audience);
                        LogHelper.LogWithLevel(LogLevel.DEBUG, "Type={0},Title={1}", new object[] { type, title });

                        if (nodeSPNav.Properties.Contains(XAtt.Audience))
                        {
                            nodeSPNav.Properties[XAtt.Audience] = type;
                        }
                        else
                        {
                            nodeSPNav.Properties.Add(XAtt.Audience, type);
                        }
                        LogHelper.LogWithLevel(LogLevel.DEBUG, "Add Node type ={0} title ={1}", new object[] { type, nodeSPNav.Title });

                        nodeSPNav.Update();
                    }
                    else
                    {
                        // Only direct children of the root are searched, so an entry whose parent
                        // is itself a second-level node finds no parent and is not created.
                        foreach (SPNavigationNode parentNode in topNavigationNode.Children)
                        {
                            if (parentId == parentNode.Id)
                            {
                                // The URL conversion to a server-relative, decoded path is the
                                // same as for first-level entries.
                                if (!isExternal)
                                {
                                    Uri uri = new Uri(url, UriKind.RelativeOrAbsolute);
                                    url = uri.IsAbsoluteUri ? uri.AbsolutePath : uri.ToString();
                                    url = Utils.UrlDecode(url);
                                }
                                nodeSPNav = new SPNavigationNode(title, url, isExternal);
                                nodeSPNav = parentNode.Children.AddAsLast(nodeSPNav);

                                try
                                {
                                    if (nodeSPNav.Properties.Contains(XAtt.SourceID))
                                    {
                                        nodeSPNav.Properties[XAtt.SourceID] = sourceId;
                                    }
                                    else
                                    {
                                        nodeSPNav.Properties.Add(XAtt.SourceID, sourceId);
                                    }
                                    LogHelper.LogWithLevel(LogLevel.DEBUG, "Add Node sourceid ={0} title ={1}", new object[] { sourceId, nodeSPNav.Title });
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.LogWithLevel(LogLevel.DEBUG, ResourceStrings.zm(51893), new object[] { ex });
                                }

                                string type = XmlUtils.GetAttribute<string>(xtrNav, XAtt.Audience);
                                LogHelper.LogWithLevel(LogLevel.DEBUG, "Type={0},Title={1}", new object[] { type, title });

                                if (nodeSPNav.Properties.Contains(XAtt.Audience))
                                {
                                    nodeSPNav.Properties[XAtt.Audience] = type;
                                }
                                else
                                {
                                    nodeSPNav.Properties.Add(XAtt.Audience, type);
                                }
                                LogHelper.LogWithLevel(LogLevel.DEBUG, "Add Node type ={0} title ={1}", new object[] { type, nodeSPNav.Title });

                                nodeSPNav.Update();
                                parentNode.Update();
                            }
                        }
                    }

                    if (nodeSPNav != null)
                    {
                        LogHelper.LogWithLevel(LogLevel.DEBUG, ResourceStrings.zm(66874), new object[] { nodeSPNav.Title, nodeSPNav.Url });
                    }
                    else
                    {
                        // No parent matched. The entry is skipped without the root Update and
                        // without an id mapping, so its own children cannot find it either.
                        continue;
                    }
                }
                catch (Exception er)
                {
                    // A failure in one entry is logged and the loop continues with the next entry.
                    if (nodeSPNav != null)
                    {
                        LogHelper.LogWithLevel(LogLevel.DEBUG, ResourceStrings.zm(68502), new object[] { nodeSPNav.Title, er });
                    }
                    else
                    {
                        LogHelper.LogWithLevel(LogLevel.DEBUG, "Error in parsing node Title={0} , er={1}", new object[] { title, er });
                    }
                }

                // As in MigrateQuickLaunch, only created nodes are recorded, so later entries can
                // resolve their Parent to the new id.
                topNavigationNode.Update();
                if (nodeSPNav != null)
                {
                    newNodes[id] = nodeSPNav.Id;
                }
            }
            return errorUrls;
        }

        /// <summary>
        /// Copies one SPNavigationNode into a NavigationNode and appends it to nodeCollection as a
        /// flat entry. SourceID is optional and becomes an empty string when absent. The Audience
        /// property is read without a check, so callers must pass only nodes that have it, as
        /// ReadTopNavigationNode does.
        /// </summary>
        public static void AudienceIncludedGlobalNode(SPNavigationNode node, NavigationNodeCollections nodeCollection)
        {
            string title = string.Empty;
            string url = string.Empty;
            string sourceId = string.Empty;
            string audience = string.Empty;
            int nodeId = 0;
            int parentNodeId = 0;
            NavigationNode nodeNav = null;

            title = node.Title;
            nodeId = node.Id;
            if (node.Properties.ContainsKey("SourceID"))
            {
                sourceId = node.Properties["SourceID"].ToString();
            }
            parentNodeId = node.ParentId;
            url = node.Url;
            audience = node.Properties["Audience"].ToString();
            LogHelper.LogWithLevel(LogLevel.DEBUG, "Save Global Navigation Node {0}", new object[] { audience, title });
            nodeNav = new NavigationNode(title, url, sourceId, nodeId, parentNodeId, audience);

            nodeCollection.Add(nodeNav);

        }

        /// <summary>
        /// Produces one outer Node with ID 1002. ChildNodes is written only when nodes is
        /// non-empty, so an empty bar yields a Node that CreateTopNavigationNodes reads as having
        /// nothing to create.
        /// </summary>
        public string ReadTopNavigationBar(SPNavigationNodeCollection nodes)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriter xtwNavigationBar = XmlWriter.Create(sb);
            try
            {
                xtwNavigationBar.WriteStartElement(XTag.C_Node);
                xtwNavigationBar.WriteAttributeString(XAtt.ID, TopNavigationNodeId.ToString());
                if (nodes.Count > 0)
                {
                    WriteTopNavigationBarXmlElement(nodes, xtwNavigationBar);
                }
                xtwNavigationBar.WriteEndElement();
            }
            finally
            {
                if(xtwNavigationBar!=null) xtwNavigationBar.Dispose();
            }
            LogHelper.LogWithLevel(LogLevel.DEBUG, "ReadTopNavigationBar({0})", new object[] { sb.ToString() });
            LogHelper.LogWithLevel(LogLevel.DEBUG, "ReadTopNavigationBarend", new object[0]);
            return sb.ToString();
        }

        /// <summary>
        /// Recursive like the quick launch writer, but it writes the parent as the Parent attribute
        /// and has no previous-sibling value. Any node titled Home, ignoring case, is skipped
        /// together with its subtree at every depth. A ChildNodes element is written even when a
        /// node has no children.
        /// </summary>
        private static void WriteTopNavigationBarXmlElement(SPNavigationNodeCollection nodes, XmlWriter navigationNodeXmlWriter)
        {
            navigationNodeXmlWriter.WriteStartElement(XTag.ChildNodes);
            foreach (SPNavigationNode node in nodes)
            {
                if (node.Title.Equals("Home", StringComparison.OrdinalIgnoreCase))
                {
                    LogHelper.LogWithLevel(LogLevel.DEBUG, "Top Nav Node title = {0}", new object[] { node.Title });
                    continue;
                }
                navigationNodeXmlWriter.WriteStartElement(XTag.C_Node);
                navigationNodeXmlWriter.WriteAttributeString(XAtt.ID, node.Id.ToString());
                LogHelper.LogWithLevel(LogLevel.DEBUG, ResourceStrings.zm(67182), new object[] { node.Id });
                navigationNodeXmlWriter.WriteAttributeString(XAtt.Title, node.Title);
                LogHelper.LogWithLevel(LogLevel.DEBUG, "Top Nav Title={0}", new object[] { node.Title });
                navigationNodeXmlWriter.WriteAttributeString(XAtt.URL, node.Url);
                LogHelper.LogWithLevel(LogLevel.DEBUG, "Top Nav Url={0}", new object[] { node.Url });
                if (node.Properties.ContainsKey("SourceID"))
                {
                    navigationNodeXmlWriter.WriteAttributeString(XAtt.SourceID, node.Properties["SourceID"].ToString());
                    LogHelper.LogWithLevel(LogLevel.DEBUG, ResourceStrings.zm(69377), new object[] { node.Properties["SourceID"] });
                }
                navigationNodeXmlWriter.WriteAttributeString(XAtt.Parent, node.ParentId.ToString());
                LogHelper.LogWithLevel(LogLevel.DEBUG, "Top Nav Parent={0}", new object[] { node.ParentId });
                if (node.Properties.ContainsKey("Audience"))
                {
                    navigationNodeXmlWriter.WriteAttributeString(XAtt.Audience, node.Properties["Audience"].ToString());
                    LogHelper.LogWithLevel(LogLevel.DEBUG, "Top Nav Audience={0}", new object[] { node.Properties["Audience"] });
                }
                navigationNodeXmlWriter.WriteAttributeString(XAtt.IsExternal, node.IsExternal.ToString());
                LogHelper.LogWithLevel(LogLevel.DEBUG, "Top Nav IsExternal={0}", new object[] { node.IsExternal });
                navigationNodeXmlWriter.WriteAttributeString(ResourceStrings.zm(67728), node.IsVisible.ToString());
                LogHelper.LogWithLevel(LogLevel.DEBUG, ResourceStrings.zm(67553), new object[] { node.IsVisible });
                WriteTopNavigationBarXmlElement(node.Children, navigationNodeXmlWriter);
                navigationNodeXmlWriter.WriteEndElement();
            }
            navigationNodeXmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Builds top navigation XML from the publishing site map via GetTopNavigationAccrossSite.
        /// For publishing webs it also appends every audience-targeted node of the web's top bar,
        /// plus audience-targeted direct children of those nodes, as flat entries. The output has
        /// the same 1002 Node shape as ReadTopNavigationBar, but entries carry a node type in
        /// SourceID.
        /// </summary>
        public string ReadTopNavigationNode(SPWeb web, bool includeSubSiteNavigation, bool includePageNavigation)
        {
            try
            {
                LogHelper.LogWithLevel(LogLevel.DEBUG, "ReadTopNavigationNode ({0})", new object[] { web.Title });

                NavigationNodeCollections nodeCollection;

                // The web is set as DeployerHelpers' current web for this read and cleared in the
                // finally block, which runs even when reading throws.
                DeployerHelpers.SetCurrentWeb(web);

                nodeCollection = GetTopNavigationAccrossSite(web, includeSubSiteNavigation, includePageNavigation); // Included Sub site and Page Node

                bool isPublishingWeb = RemoteDeployerService.IsPublishingWeb(web);
                // Any of the three checks is enough to include audience-targeted nodes.
                if (isPublishingWeb || DeployerHelpers.HasPublishingInfrastructure(web.Site) || DeployerHelpers.HasPublishingFeature(web))
                {
                    foreach (SPNavigationNode node in web.Navigation.TopNavigationBar)
                    {
                        if (node.Properties.ContainsKey("Audience"))
                        {
                            // Nodes with an empty or missing Audience are left out. This satisfies
                            // the precondition of AudienceIncludedGlobalNode.
                            if (!string.IsNullOrEmpty(node.Properties["Audience"].ToString()))
                            {
                                AudienceIncludedGlobalNode(node, nodeCollection);
                            }

                        }

                        // Only one level of children is examined; deeper descendants are not.
                        if (node.Children.Count > 0)
                        {
                            //reads childnodes
                            foreach (SPNavigationNode childNode in node.Children)
                            {
                                if (childNode.Properties.ContainsKey("Audience"))
                                {
                                    if (!string.IsNullOrEmpty(childNode.Properties["Audience"].ToString()))
                                    {
                                        AudienceIncludedGlobalNode(childNode, nodeCollection);
                                    }
                                }
                            }
                        }
                    }
                }

                LogHelper.LogWithLevel(LogLevel.DEBUG, "TopNavigationNode GenerateNavigationBarXML ({0})", new object[] { web.Title });
                return GenerateNavigationBarXML(nodeCollection);
            }
            finally
            {
                DeployerHelpers.ClearCurrentWebContext();
            }
        }

        /// <summary>
        /// Wraps the collected nodes in the outer 1002 Node. As in ReadTopNavigationBar, ChildNodes
        /// is written only when there is at least one node.
        /// </summary>
        private static string GenerateNavigationBarXML(ICollection<NavigationNode> nodeCollection)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriter xwGlobalNav = XmlWriter.Create(sb);
            try
            {
                xwGlobalNav.WriteStartElement(XTag.C_Node);
                xwGlobalNav.WriteAttributeString(XAtt.ID, TopNavigationNodeId.ToString());
                if (nodeCollection.Count > 0)
                {
                    SerializeToXML(nodeCollection, xwGlobalNav);
                }
                xwGlobalNav.WriteEndElement();
            }
            finally
            {
                // Disposing before sb is read makes sure the buffered XML has reached the
                // StringBuilder.
                if (xwGlobalNav != null) xwGlobalNav.Dispose();
            }
            LogHelper.LogWithLevel(LogLevel.DEBUG, "ReadTopNavigationXML({0})", new object[] { sb.ToString() });

            LogHelper.LogWithLevel(LogLevel.DEBUG, "ReadTopNavigationzXML", new object[0]);
            return sb.ToString();
        }

        /// <summary>
        /// Recurses through ChildNodes, writing a ChildNodes element at every level, even an empty
        /// one. Title, URL, SourceID, Parent and Audience are written for every node without
        /// presence checks.
        /// </summary>
        private static void SerializeToXML(IEnumerable<NavigationNode> nodeCollection, XmlWriter navigationNodeXmlWriter)
        {

            navigationNodeXmlWriter.WriteStartElement(XTag.ChildNodes);

            foreach (NavigationNode node in nodeCollection)
            {
                navigationNodeXmlWriter.WriteStartElement(XTag.C_Node);
                navigationNodeXmlWriter.WriteAttributeString(XAtt.ID, node.Id.ToString());
                LogHelper.LogWithLevel(LogLevel.DEBUG, "create id={0}", new object[] { node.Id });
                navigationNodeXmlWriter.WriteAttributeString(XAtt.Title, node.Title);
                LogHelper.LogWithLevel(LogLevel.DEBUG, "create node title={0}", new object[] { node.Title });
                navigationNodeXmlWriter.WriteAttributeString(XAtt.URL, node.Url);
                LogHelper.LogWithLevel(LogLevel.DEBUG, "node url={0}", new object[] { node.Url });

                //TypeName Property Added for Web Page Nodes in order to support MMS Stuff.
                navigationNodeXmlWriter.WriteAttributeString(XAtt.SourceID, node.NodeType);
                LogHelper.LogWithLevel(LogLevel.DEBUG, "node nodetype={0}", new object[] { node.NodeType });

                navigationNodeXmlWriter.WriteAttributeString(XAtt.Parent, node.ParentNodeId.ToString());
                LogHelper.LogWithLevel(LogLevel.DEBUG, "node parent={0}", new object[] { node.ParentNodeId });
                navigationNodeXmlWriter.WriteAttributeString(XAtt.Audience, node.Audience);
                LogHelper.LogWithLevel(LogLevel.DEBUG, "node audience={0}", new object[] { node.Audience });

                SerializeToXML(node.ChildNodes, navigationNodeXmlWriter);
                navigationNodeXmlWriter.WriteEndElement();
            }
            navigationNodeXmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Collects the navigation children of web from the publishing site map provider. An empty
        /// collection is returned when there is no provider, when the web inherits navigation and
        /// is not the root, when its server-relative URL is empty, when the lookup fails or returns
        /// a node that is missing or not an Area, or when the node has no children.
        /// </summary>
        private static NavigationNodeCollections GetTopNavigationAccrossSite(SPWeb web, bool includeSubSite, bool includedPage)
        {
            NavigationNodeCollections nodeCollection = new NavigationNodeCollections();
            PortalSiteMapProvider portalProvider = PortalSiteMapProvider.WebSiteMapProvider;

            if (portalProvider == null)
            {
                LogHelper.LogWithLevel(LogLevel.DEBUG, "Skipping top navigation migration for web because it's not a publishing site. {0}", new object[] { web.Title });
                return nodeCollection;
            }

            // The provider is configured before CurrentNode and FindSiteMapNode are read, so those
            // reads reflect these settings.
            portalProvider.NavigationType = PortalNavigationType.Current;

            portalProvider.FlattenHeadings = false;
            portalProvider.IncludeAuthoredLinks = true;
            LogHelper.LogWithLevel(LogLevel.DEBUG, "include Subsites {0}", new object[] { includeSubSite });
            // includeSubSite and includedPage choose between Never and PerWeb for sub-sites and
            // pages.
            if (!includeSubSite)
            {
                portalProvider.IncludeSubSites = PortalSiteMapProvider.IncludeOption.Never;
            }
            else
            {
                portalProvider.IncludeSubSites = PortalSiteMapProvider.IncludeOption.PerWeb;
            }
            LogHelper.LogWithLevel(LogLevel.DEBUG, ResourceStrings.zm(65745), new object[] { includedPage });

            if (includedPage)
            {
                portalProvider.IncludePages = PortalSiteMapProvider.IncludeOption.PerWeb;
            }
            else
            {
                portalProvider.IncludePages = PortalSiteMapProvider.IncludeOption.Never;
            }

            // Defaults to false when CurrentNode is not a PortalWebSiteMapNode or reading it
            // throws, so the web is then treated as having its own navigation.
            bool inheritedSetting = false;
            try
            {
                if (portalProvider.CurrentNode is PortalWebSiteMapNode)
                {
                    inheritedSetting = (portalProvider.CurrentNode as PortalWebSiteMapNode).InheritNavigation;
                }
                else
                {
                    LogHelper.LogWithLevel(LogLevel.DEBUG, "Current Node is not a publishing site map node.", new object[0]);

                }
            }
            catch (Exception er)
            {
                LogHelper.LogWithLevel(LogLevel.DEBUG, "Failed to get isInherited. This is fine, assume default value. Exception={0}", new object[] { er });
            }

            LogHelper.LogWithLevel(LogLevel.DEBUG, "Is Inherited={0}, WebTitle={1}", new object[] { inheritedSetting, web.Title });

            LogHelper.LogWithLevel(LogLevel.DEBUG, "Skipping Taxonomy correction for navigation Web Title={0} IsRootWeb={1}"
                      , new object[] { web.Title, web.IsRootWeb });
            // A non-root web that inherits navigation has no own hierarchy to read; the root web
            // is read even when the flag is set.
            if (inheritedSetting && !(web.IsRootWeb))
            {
                LogHelper.LogWithLevel(LogLevel.DEBUG, "Skipping Taxonomy navigations lookup for Site Title={0} because it uses a global navigation heirarchy", new object[] { web.Title });
                return nodeCollection;
            }

            if (string.IsNullOrEmpty(web.ServerRelativeUrl))
            {
                LogHelper.LogWithLevel(LogLevel.DEBUG, "Invalid web url for site to traverse  Title={0}", new object[] { web.Title });
                return nodeCollection;
            }

            PortalSiteMapNode portalWebSiteMapNode;
            try
            {
                portalWebSiteMapNode = (PortalSiteMapNode)portalProvider.FindSiteMapNode(web.ServerRelativeUrl);
            }
            catch (Exception er)
            {
                LogHelper.LogWithLevel(LogLevel.DEBUG, "Exception when calling FindSiteMapNode on Web={0}, Er={1}", new object[] { web.Title, er });
                return nodeCollection;
            }

            // Only an Area node is expanded. The else log writes the node's Title where it reports
            // the type.
            if (portalWebSiteMapNode == null || portalWebSiteMapNode.Type != NodeTypes.Area)
            {
                if (portalWebSiteMapNode == null)
                {
                    LogHelper.LogWithLevel(LogLevel.DEBUG, "Failed to get sitemap node", new object[0]);
                }
                else
                {
                    LogHelper.LogWithLevel(LogLevel.DEBUG, "Current Node Type is not area, Type={0}", new object[] { portalWebSiteMapNode.Title });
                }
                return nodeCollection;
            }

            LogHelper.LogWithLevel(LogLevel.DEBUG, "Top navigation node has children node={0}, childnodecount={1}",
                   new object[] { portalWebSiteMapNode.Title, portalWebSiteMapNode.HasChildNodes });
            if (!portalWebSiteMapNode.HasChildNodes)
            {
                return nodeCollection;
            }
            SiteMapNodeCollection masterCollection = portalWebSiteMapNode.ChildNodes;
            LogHelper.LogWithLevel(LogLevel.DEBUG, "ChildNodeCount={0}: enumerating Node Collection", new object[] { masterCollection.Count });
            if (masterCollection.Count > 0)
            {
                // Whether the web is a publishing web decides whether Area and Page children are
                // kept.
                bool isPointingToTaxonomy = RemoteDeployerService.IsPublishingWeb(web);
                LogHelper.LogWithLevel(LogLevel.DEBUG, "IsPointingToTaxonomy={0}", new object[] { isPointingToTaxonomy });
                foreach (PortalSiteMapNode childPortalSiteMapNode in masterCollection)
                {
                    LogHelper.LogWithLevel(LogLevel.DEBUG, "Web={0}, NodeTitle={1}", new object[] { web.Title, childPortalSiteMapNode.Title });
                    LogHelper.LogWithLevel(LogLevel.DEBUG, "Node Url={0}", new object[] { childPortalSiteMapNode.Url });
                    NodeTypes type = childPortalSiteMapNode.Type;
                    string sourceNavTypeStr = type.ToString();
                    LogHelper.LogWithLevel(LogLevel.DEBUG, "Node Type={0}", new object[] { sourceNavTypeStr });

                    NavigationNode nodeNav = null;
                    try
                    {
                        // Comparing ToString values with OrdinalIgnoreCase gives the same result
                        // here as comparing the enum values directly.
                        if (sourceNavTypeStr.Equals(NodeTypes.Area.ToString(), StringComparison.OrdinalIgnoreCase)
                           || sourceNavTypeStr.Equals(NodeTypes.Page.ToString(), StringComparison.OrdinalIgnoreCase)
                           || sourceNavTypeStr.Equals(NodeTypes.None.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            // Area, Page and None children become flat entries with id -1 and
                            // parent 1002, without children of their own. None is always kept.
                            // Area and Page are kept only for a publishing web and are otherwise
                            // only logged. The continue skips the Add at the end of the loop.
                            if (isPointingToTaxonomy || sourceNavTypeStr.Equals(NodeTypes.None.ToString(), StringComparison.OrdinalIgnoreCase))
                            {
                                //not publishing node, just use the title, url and type
                                nodeNav = new NavigationNode(childPortalSiteMapNode.Title, childPortalSiteMapNode.Url, sourceNavTypeStr, -1, TopNavigationNodeId);
                                nodeCollection.Add(nodeNav);
                            }
                            else
                            {
                                LogHelper.LogWithLevel(LogLevel.DEBUG, "Enter in Non Taxonomy if", new object[0]);
                                LogHelper.LogWithLevel(LogLevel.DEBUG, ResourceStrings.zm(66375), new object[] { childPortalSiteMapNode.Title, sourceNavTypeStr });
                            }
                            continue;
                        }
                        // Other node types keep their navigation NodeId as the source id. When the
                        // cast to SPNavigationSiteMapNode fails, the id stays -1 and the node is
                        // still added.
                        int sourceId = -1;
                        try
                        {
                            sourceId = ((SPNavigationSiteMapNode)childPortalSiteMapNode).NodeId;
                        }
                        catch (Exception er)
                        {
                            LogHelper.LogWithLevel(LogLevel.DEBUG, "Failed to get Node Id. Node={0}, Er={1}", new object[] { childPortalSiteMapNode.Title, er });
                        }
                        nodeNav = new NavigationNode(childPortalSiteMapNode.Title,
                                                     childPortalSiteMapNode.Url,
                                                     sourceNavTypeStr,
                                                     sourceId,
                                                     TopNavigationNodeId);

                        // Only one level of grandchildren is collected.
                        if (childPortalSiteMapNode.ChildNodes.Count > 0)
                        {
                            foreach (SiteMapNode childnode in childPortalSiteMapNode.ChildNodes)
                            {
                                int childSourceId = -1;

                                try
                                {
                                    NodeTypes childType = ((PortalSiteMapNode)childnode).Type;
                                    string childTypeStr = childType.ToString();
                                    // A grandchild keeps its own NodeId only when it is not an
                                    // Area, Page or None node; otherwise its id stays -1. Its
                                    // parent id always comes from the ParentNode cast.
                                    if (!(childTypeStr.Equals(NodeTypes.Area.ToString(), StringComparison.OrdinalIgnoreCase)
                                       || childTypeStr.Equals(NodeTypes.Page.ToString(), StringComparison.OrdinalIgnoreCase)
                                       || childTypeStr.Equals(NodeTypes.None.ToString(), StringComparison.OrdinalIgnoreCase)))
                                    {
                                        childSourceId = ((SPNavigationSiteMapNode)childnode).NodeId;
                                    }

                                    int parentSourceId = ((SPNavigationSiteMapNode)childnode.ParentNode).NodeId;
                                    NavigationNode childNav = new NavigationNode(childnode.Title,
                                                                        childnode.Url,
                                                                        childTypeStr,
                                                                        childSourceId,
                                                                        parentSourceId);

                                    nodeNav.AddChildNode(childNav);
                                }
                                catch (Exception innerEx)
                                {
                                    // A grandchild that fails a cast is logged and skipped, and
                                    // the remaining grandchildren are still processed.
                                    LogHelper.LogWithLevel(LogLevel.DEBUG, "Failed to get childNode ()Er={0}", new object[] { childPortalSiteMapNode.Title, innerEx });
                                }

                            }
                        }
                    }
                    catch (Exception er)
                    {
                        LogHelper.LogWithLevel(LogLevel.DEBUG, "Failed to get Type {0}", new object[] { er });
                    }

                    // Reached only for node types that are not Area, Page or None.
                    nodeCollection.Add(nodeNav);
                    LogHelper.LogWithLevel(LogLevel.DEBUG, "Added global node = {0}", new object[] { childPortalSiteMapNode.Title });
                }
            }
            LogHelper.LogWithLevel(LogLevel.DEBUG, "nodeCollection count={0}", new object[] { nodeCollection.Count });
            return nodeCollection;
        }


        /// <summary>
        /// Tells whether the parent web's top bar links to this web. A web with no parent returns
        /// true. A first-level node of the parent bar matches when its Url equals, ignoring case,
        /// either the server-relative URL of the web (with the default page appended when there is
        /// no welcome page) or the absolute web.Url. Any exception is logged and the method returns
        /// false.
        /// </summary>
        public bool OnTopNavigationBar(SPWeb web)
        {
            if (web.ParentWeb == null)
            {
                return true;//Always migrate the root site top navigation
            }

            string webURL;
            try
            {
                // With no welcome page the default page name is appended. Otherwise the bare
                // server-relative URL is compared, without the welcome page.
                if (string.IsNullOrEmpty(web.RootFolder.WelcomePage))
                {
                    webURL = web.ServerRelativeUrl + HttpUtility.Urls.DefaultWebPage;
                }
                else
                {
                    webURL = web.ServerRelativeUrl;
                }
                SPNavigationNodeCollection topNavigationBar = web.ParentWeb.Navigation.TopNavigationBar;
                if (topNavigationBar != null)
                {
                    foreach (SPNavigationNode sPNavigationNode in topNavigationBar)
                    {
                        if (sPNavigationNode.Url.Equals(webURL, StringComparison.OrdinalIgnoreCase))
                            return true;
                    }
                    foreach (SPNavigationNode sPNavigationNode in topNavigationBar)
                    {
                        if (sPNavigationNode.Url.Equals(web.Url, StringComparison.OrdinalIgnoreCase))
                            return true;
                    }
                }
            }
            catch (Exception er)
            {
                LogHelper.LogWithLevel(LogLevel.DEBUG, "Failed to Resolve OnTopNavigationBar, Using default true value. Err={0}", new object[] { er });

            }
            return false;
        }

        /// <summary>
        /// Tells whether this web is listed under the parent's quick launch node titled exactly
        /// Recent whose Url contains "_layouts/viewlsts.aspx?view=14". Only that node's direct
        /// children are compared, first with the server-relative URL plus the welcome or default
        /// page, then with web.Url, ignoring case. A web with no parent returns true, and no
        /// matching Recent node or an exception gives false.
        /// </summary>
        public bool OnQuickLaunchNav(SPWeb web)
        {
            if (web.ParentWeb == null)
            {
                return true;//Always migrate the root site top navigation
            }

            string webUrl;
            try
            {
                if (string.IsNullOrEmpty(web.RootFolder.WelcomePage))
                {
                    webUrl = web.ServerRelativeUrl + HttpUtility.Urls.DefaultWebPage;
                }
                else
                {
                    // Unlike OnTopNavigationBar, the welcome page is appended here as well, after
                    // a slash.
                    webUrl = web.ServerRelativeUrl + HttpUtility.Urls.ForwardSlash + web.RootFolder.WelcomePage;
                }
                SPNavigationNodeCollection topNavigationBar = web.ParentWeb.Navigation.QuickLaunch;
                SPNavigationNode spRecentNavigationNode = null;

                foreach (SPNavigationNode sPNavigationNode in topNavigationBar)
                {
                    if (sPNavigationNode.Title.Equals("Recent"))
                    {
                        if (sPNavigationNode.Url.Contains("_layouts/viewlsts.aspx?view=14"))
                        {
                            spRecentNavigationNode = sPNavigationNode;
                            break;
                        }
                    }
                }

                if (spRecentNavigationNode != null)
                {
                    foreach (SPNavigationNode sPNavigationNode in spRecentNavigationNode.Children)
                    {
                        if (sPNavigationNode.Url.Equals(webUrl, StringComparison.OrdinalIgnoreCase))
                            return true;
                    }
                    foreach (SPNavigationNode sPNavigationNode in spRecentNavigationNode.Children)
                    {
                        if (sPNavigationNode.Url.Equals(web.Url, StringComparison.OrdinalIgnoreCase))
                            return true;
                    }
                }
            }
            catch (Exception er)
            {
                LogHelper.LogWithLevel(LogLevel.DEBUG, "Failed to Resolve OnQuickLaunchNav, Using default true value. Err={0}", new object[] { er });

            }
            return false;
        }

        /// <summary>
        /// Turns the semicolon-separated GUID list in the web property __NavigationExcludedNodes
        /// into a Hashtable of URL to GUID text. Each GUID is first looked up as a sub-site, giving
        /// its server-relative URL, and then as an item of the Links list, giving the web URL plus
        /// "/" plus the item Url. GUIDs found in neither are logged and dropped. A missing property
        /// yields an empty table.
        /// </summary>
        public Hashtable GetExcludedGlobalNavURLsWithGuid(SPWeb web)
        {
            LogHelper.LogWithLevel(LogLevel.DEBUG, "GetExcludedGlobalNavURLsWithGuid {0}", new object[] { web.Title });
            Hashtable htHiddenFields = new Hashtable();

            if (!web.AllProperties.ContainsKey("__NavigationExcludedNodes"))
            {
                LogHelper.LogWithLevel(LogLevel.DEBUG, "GetExcludedGlobalNavURLsWithGuid {0} not found", new object[] { web.Title });

                return htHiddenFields;
            }

            string strExcludedNodes = (string)web.AllProperties["__NavigationExcludedNodes"];

            if (!string.IsNullOrEmpty(strExcludedNodes))
            {
                string[] strExcludedNodesSplit = strExcludedNodes.Split(StringSplits.SemiColon);

                // Every element is read and empty ones are skipped. For "a;b;" and "a;b" both
                // GUIDs are read.
                for (int i = 0; i < strExcludedNodesSplit.Length; i++)
                {
                    string strExcludedNode = strExcludedNodesSplit[i];

                    if (string.IsNullOrEmpty(strExcludedNode))
                    {
                        LogHelper.LogWithLevel(LogLevel.DEBUG, "not found empty excluded nodes", new object[0]);
                        continue;
                    }

                    // A malformed GUID makes the Guid constructor throw outside the try blocks, so
                    // the exception reaches the caller.
                    Guid gd = new Guid(strExcludedNode);

                    try
                    {
                        //Guid can be from a sub-site
                        SPWeb nodeWeb = web.Webs[gd];

                        // Hashtable.Add throws on a duplicate URL. Here that counts as a failed
                        // sub-site lookup and falls through to the Links lookup.
                        htHiddenFields.Add(nodeWeb.ServerRelativeUrl, strExcludedNode);
                        LogHelper.LogWithLevel(LogLevel.DEBUG, "GetExcludedGlobalNavURLsWithGuid {0} {1}", new object[] { nodeWeb.ServerRelativeUrl, strExcludedNode });

                        continue;
                    }
                    catch
                    {
                    }

                    try
                    {
                        //Guid can be from the web links list

                        SPListItem lnkItem = web.Lists["Links"].Items[gd];

                        string url = web.ServerRelativeUrl + HttpUtility.Urls.ForwardSlash + lnkItem.Url;

                        htHiddenFields.Add(url, strExcludedNode);
                        LogHelper.LogWithLevel(LogLevel.DEBUG, "GetExcludedGlobalNavURLsWithGuid {0} {1}", new object[] { url, strExcludedNode });
                        continue;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogWithLevel(LogLevel.DEBUG, "Exception code when not found in Excluded Global user custom action {0} {1}", new object[] { strExcludedNode, ex });
                    }
                }
            }

            LogHelper.LogWithLevel(LogLevel.DEBUG, "GetExcludedGlobalNavURLsWithGuid {0} end", new object[] { web.Title });



            return htHiddenFields;
        }
        /// <summary>
        /// Appends the GUIDs from a table built by GetExcludedGlobalNavURLsWithGuid to this web's
        /// __NavigationExcludedNodes property. Only the entry values are used; keys are only
        /// logged. Each GUID is upper-cased, wrapped between two resource strings, resolved through
        /// GetRegisteredUrl and stripped of curly brackets. When nothing is registered, the wrapped
        /// pattern itself, trimmed, is what gets appended.
        /// </summary>
        public void ExcludeHiddenGlobalNavigationNode(SPWeb web, Hashtable excludedGlobalNavURLsWithGuid)
        {
            LogHelper.LogWithLevel(LogLevel.DEBUG, "ExcludeHiddenGlobalNavigationNode {0}", new object[] { web.Title });

            // A missing key reads as null from AllProperties, so the property is created empty
            // before the loop reads it with ToString.
            if (string.IsNullOrEmpty((string)web.AllProperties["__NavigationExcludedNodes"]))
            {
                if (!web.AllProperties.ContainsKey("__NavigationExcludedNodes"))
                    web.AllProperties.Add("__NavigationExcludedNodes", "");
            }
            foreach (DictionaryEntry URLEntry in excludedGlobalNavURLsWithGuid)
            {
                LogHelper.LogWithLevel(LogLevel.DEBUG, "ExcludeHiddenGlobalNavigationNode_1 {0}", new object[] { URLEntry.Key.ToString() });

                string searchPattern = null;
                string propertyText = null;
                searchPattern = ResourceStrings.zm(63480) + URLEntry.Value.ToString().ToUpper() + ResourceStrings.zm(63486);
                LogHelper.LogWithLevel(LogLevel.DEBUG, "ExcludeHiddenGlobalNavigationNode_2 {0}", new object[] { searchPattern });

                propertyText = GetRegisteredUrl(searchPattern);
                LogHelper.LogWithLevel(LogLevel.DEBUG, "ExcludeHiddenGlobalNavigationNode_3 {0}", new object[] { propertyText });

                propertyText = propertyText.Trim(StringSplits.BracketsCurly);

                string allPropertyText = web.AllProperties["__NavigationExcludedNodes"].ToString();
                LogHelper.LogWithLevel(LogLevel.DEBUG, "ExcludeHiddenGlobalNavigationNode_5 {0}", new object[] { allPropertyText });

                // Joining with a semicolon turns an existing "a" into "a;b", and an empty value
                // becomes just "b", so no leading separator appears.
                if (string.IsNullOrEmpty(allPropertyText))
                {
                    web.AllProperties["__NavigationExcludedNodes"] = propertyText;
                }
                else
                {
                    web.AllProperties["__NavigationExcludedNodes"] = allPropertyText + StringSplits.SemiColonString + propertyText;
                }
                // web.Update runs once per entry, so earlier entries stay persisted if a later one
                // throws.
                web.Update();
            }

            LogHelper.LogWithLevel(LogLevel.DEBUG, "ExcludeHiddenGlobalNavigationNode {0} end", new object[] { web.Title });

        }
        /// <summary>
        /// Same lookup as GetExcludedGlobalNavURLsWithGuid, but reads the current navigation
        /// property __CurrentNavigationExcludedNodes. A malformed GUID likewise throws to the
        /// caller.
        /// </summary>
        public Hashtable GetExcludedCurrentNavURLsWithGuid(SPWeb web)
        {
            LogHelper.LogWithLevel(LogLevel.DEBUG, "GetExcludedCurrentNavURLsWithGuid_1 {0}", new object[] { web.Title });
            Hashtable htHiddenFields = new Hashtable();

            if (!web.AllProperties.ContainsKey("__CurrentNavigationExcludedNodes"))
            {
                LogHelper.LogWithLevel(LogLevel.DEBUG, "GetExcludedCurrentNavURLsWithGuid_2 {0} not found", new object[] { web.Title });

                return htHiddenFields;
            }

            string strExcludedNodes = (string)web.AllProperties["__CurrentNavigationExcludedNodes"];

            if (!string.IsNullOrEmpty(strExcludedNodes))
            {
                string[] strExcludedNodesSplit = strExcludedNodes.Split(StringSplits.SemiColon);

                // As above, every element is read and empty ones are skipped.
                for (int i = 0; i < strExcludedNodesSplit.Length; i++)
                {
                    string strExcludedNode = strExcludedNodesSplit[i];

                    if (string.IsNullOrEmpty(strExcludedNode))
                    {
                        LogHelper.LogWithLevel(LogLevel.DEBUG, "empty excluded nodes", new object[0]);
                        continue;
                    }

                    Guid gd = new Guid(strExcludedNode);

                    try
                    {
                        //Guid can be from a sub-site
                        SPWeb nodeWeb = web.Webs[gd];

                        htHiddenFields.Add(nodeWeb.ServerRelativeUrl, strExcludedNode);
                        LogHelper.LogWithLevel(LogLevel.DEBUG, "GetExcludedCurrentNavURLsWithGuid_3 Current Nav Excluded ServerRelativeUrl = {0}, strExcludedNode = {1}", new object[] { nodeWeb.ServerRelativeUrl, strExcludedNode });

                        continue;
                    }
                    catch
                    {
                    }

                    try
                    {
                        //Guid can be from the links list

                        SPListItem lnkItem = web.Lists["Links"].Items[gd];

                        string url = web.ServerRelativeUrl + HttpUtility.Urls.ForwardSlash + lnkItem.Url;

                        htHiddenFields.Add(url, strExcludedNode);
                        LogHelper.LogWithLevel(LogLevel.DEBUG, "GetExcludedCurrentNavURLsWithGuid_4 Current Nav Excluded url = {0}, strExcludedNode = {1}", new object[] { url, strExcludedNode });

                        continue;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogWithLevel(LogLevel.DEBUG, "Exception code when not found in Excluded Current user custom action = {0} {1}", new object[] { strExcludedNode, ex });
                    }
                }
            }

            LogHelper.LogWithLevel(LogLevel.DEBUG, "GetExcludedCurrentNavURLsWithGuid_5 = {0} ", new object[] { web.Title });
            return htHiddenFields;
        }
        /// <summary>
        /// Same append procedure as ExcludeHiddenGlobalNavigationNode, applied to
        /// __CurrentNavigationExcludedNodes with a table from GetExcludedCurrentNavURLsWithGuid.
        /// </summary>
        public void ExcludeHiddenCurrentNavigationNode(SPWeb web, Hashtable excludedCurrentNavURLsWithGuid)
        {
            LogHelper.LogWithLevel(LogLevel.DEBUG, "ExcludeHiddenCurrentNavigationNode_1 {0}", new object[] { web.Title });
            if (string.IsNullOrEmpty((string)web.AllProperties["__CurrentNavigationExcludedNodes"]))
            {
                if (!web.AllProperties.ContainsKey("__CurrentNavigationExcludedNodes"))
                    web.AllProperties.Add("__CurrentNavigationExcludedNodes", "");
            }
            foreach (DictionaryEntry URLEntry in excludedCurrentNavURLsWithGuid)
            {
                LogHelper.LogWithLevel(LogLevel.DEBUG, "ExcludeHiddenCurrentNavigationNode_2 {0}", new object[] { URLEntry.Key.ToString() });

                string searchPattern = null;
                string propertyText = null;
                searchPattern = ResourceStrings.zm(63480) + URLEntry.Value.ToString().ToUpper() + ResourceStrings.zm(63486);
                LogHelper.LogWithLevel(LogLevel.DEBUG, "ExcludeHiddenCurrentNavigationNode_3 {0}", new object[] { searchPattern });

                propertyText = GetRegisteredUrl(searchPattern);
                LogHelper.LogWithLevel(LogLevel.DEBUG, "ExcludeHiddenCurrentNavigationNode_4 {0}", new object[] { propertyText });

                propertyText = propertyText.Trim(StringSplits.BracketsCurly);

                string allPropertyText = web.AllProperties["__CurrentNavigationExcludedNodes"].ToString();
                LogHelper.LogWithLevel(LogLevel.DEBUG, "ExcludeHiddenCurrentNavigationNode_6 {0}", new object[] { allPropertyText });

                if (string.IsNullOrEmpty(allPropertyText))
                {
                    web.AllProperties["__CurrentNavigationExcludedNodes"] = propertyText;
                }
                else
                {
                    web.AllProperties["__CurrentNavigationExcludedNodes"] = allPropertyText + StringSplits.SemiColonString + propertyText;
                }
                web.Update();
            }
            LogHelper.LogWithLevel(LogLevel.DEBUG, "ExcludeHiddenCurrentNavigationNode_7 {0}", new object[] { web.Title });

        }

        /// <summary>
        /// Make sure the url is fully resolved to its final destination. The location of the node might have changed,
        /// </summary>
        public static bool TryResolveUrl(string sourceUrl,out string targetUrl)
        {
            // targetUrl starts as the input, so a false result hands the caller its own value
            // back. A null or empty resolver result, or any exception, gives false. The one
            // exception whose message is exactly "Cannot REST Query?", ignoring case, is logged
            // and rethrown. When several items come back, only the first is used, URL-decoded.
            string[] registeredItems;

            targetUrl = sourceUrl;
            try
            {
                registeredItems = GetRegisteredResourceUrl(sourceUrl);

                if (registeredItems == null || registeredItems.Length == 0)
                {
                    return false;
                }
            } 
            catch (Exception ex)
            {
                if (ex.Message.Equals ("Cannot REST Query?",StringComparison.OrdinalIgnoreCase))
                {
                    Log.WriteLine(LogLevel.ERROR, ex.Message);
                    throw;
                } 
                Log.WriteLine(LogLevel.INFO, "Unable to resolve to url {0},  error={1}", sourceUrl, ex);
                return false;
            }

            targetUrl = Utils.UrlDecode(registeredItems[0]);//returns a collection, we'll just take the first item.

            return true;

        }

        /// <summary>
        /// URLs that CreateTopNavigationNodes skipped in the last CreateTopNavigationBar call that
        /// found a 1002 Node. It is null until that first assignment.
        /// </summary>
        public List<string> ErrorUrl
        {
            get
            {
                return _ErrorUrl;
            }
            set
            {
                _ErrorUrl = value;
            }

        }

        /// <summary>
        /// Some property values begin with an area like RESOURCE/445 all should end up being resolved and pointing to the registered location
        /// </summary>
        public static string GetRegisteredUrl(string sourceUrl, out bool isResolved)
        {
            // Prefixed values, without "{Binding", are resolved in parts. A trailing
            // ExternalResourceUrl query on a default page is cut off and resolved separately. Text
            // from a resource marker onward is split off, only the leading part is resolved, and
            // the pieces are rejoined. Other values are resolved whole. isResolved reports only
            // the main part. An unresolved value returns the untouched original, including any
            // query.
            isResolved = true;
            string targetUrl;
            bool isValidTarget;
            string originalUrl = sourceUrl;

            //the parameter(s) are usually the source id.
            if (!sourceUrl.Contains("{Binding") &&
                (sourceUrl.StartsWith(ResourceStrings.zm(6639), StringComparison.OrdinalIgnoreCase) ||
                 sourceUrl.StartsWith(ResourceStrings.zm(6615), StringComparison.OrdinalIgnoreCase)))
            {
                string query = null;
                string resolvedQuery = null;
                bool isQueryResolved = false;

                //if it has a query string, then we remove it and use a temp value
                if (sourceUrl.Contains("/Pages/default.aspx?"))
                {
                    // new Uri throws for a value that is not an absolute URI. This call is outside
                    // any try, so that exception reaches the caller.
                    Uri srcUri = new Uri(sourceUrl);
                    if (!string.IsNullOrEmpty(srcUri.Query))
                    {
                        int queryIndex = sourceUrl.IndexOf(srcUri.Query);

                        // The URL is cut at the escaped query text. If that text does not occur
                        // literally in sourceUrl, IndexOf gives -1 and the URL stays whole.
                        if (queryIndex > 0 && queryIndex < sourceUrl.Length)
                            sourceUrl = sourceUrl.Substring(0, queryIndex);

                        if (srcUri.Query.Contains("?ExternalResourceUrl="))
                        {
                            try
                            {
                                // The value starts after the first equals sign. For Query
                                // "?ExternalResourceUrl=abc", '=' is at index 20, so the value is
                                // "abc", read from index 21.
                                int startPageStart = srcUri.Query.IndexOf('=') + 1;
                                if (startPageStart != -1)
                                {
                                    query = srcUri.Query.Substring(startPageStart, srcUri.Query.Length - startPageStart);
                                    if (!string.IsNullOrEmpty(query))
                                    {
                                        try
                                        {
                                            // A resolver exception is rethrown here and then
                                            // caught by the outer catch below. isQueryResolved
                                            // stays false and the query is left out of the result.
                                            isQueryResolved = TryResolveUrl(query, out resolvedQuery);
                                        }
                                        catch (Exception er)
                                        {
                                            LogHelper.LogInfo("Failed to fully resolve Url={0}, Err={1}", new object[] { sourceUrl, er });
                                            throw;
                                        }
                                    }
                                }
                            }
                            catch (Exception iner)
                            {
                                LogHelper.LogInfo("Failed to parse out Url query={0} Err={1}", new object[] { srcUri.Query, iner });
                            }
                        }
                    }
                }

                //Resolve first part of the URL.
                int beginning = sourceUrl.IndexOf(ResourceStrings.zm(66768));
                // The marker itself stays at the start of endingUrl. With the marker at index 10
                // of "xxxxxxxxxxMrest", the part resolved is "xxxxxxxxxx", endingUrl is "Mrest",
                // and a resolved target T becomes "T/Mrest".
                string endingUrl = beginning >= 0 ? sourceUrl.Substring(beginning) : string.Empty;
                if (beginning >= 0) sourceUrl = sourceUrl.Substring(0, beginning);

                try
                {
                    isResolved = isValidTarget = TryResolveUrl(sourceUrl, out targetUrl);
                }
                catch (Exception er)
                {
                    LogHelper.LogInfo("Failed to fully resolve Url={0}, Err={1}", new object[] { sourceUrl, er });
                    throw;
                }

                //This probably is not completely correct, but the expected behavior would be to
                //have a broken link than lose an ending.
                if (!string.IsNullOrEmpty(targetUrl) && isValidTarget)
                {
                    // The ending and the resolved query are rejoined only when the main part
                    // resolved. A resolved query is attached even when there was no ending.
                    if (!string.IsNullOrEmpty(endingUrl))
                        targetUrl = targetUrl + HttpUtility.Urls.ForwardSlash + endingUrl;
                    if (isQueryResolved)
                        targetUrl = targetUrl + "?ExternalResourceUrl=" + resolvedQuery;
                }
            }
            else
            {
                try
                {
                    isResolved = isValidTarget = TryResolveUrl(sourceUrl, out targetUrl);
                }
                catch (Exception er)
                {
                    LogHelper.LogInfo("Failed to fully resolve Url={0}, Err={1}", new object[] { sourceUrl, er });
                    throw;
                }
            }

            // Falls back to originalUrl rather than the shortened sourceUrl, so a failed
            // resolution loses no part of the input.
            return !string.IsNullOrEmpty(targetUrl) && isValidTarget ? targetUrl : originalUrl;

        }

        /// <summary>
        /// Asks the link resolver service for the registered locations of sourceUrl, passing an
        /// EcmType taken from ResourceStrings. Failures are logged with the source value and
        /// rethrown for TryResolveUrl to handle.
        /// </summary>
        private static string[] GetRegisteredResourceUrl(string sourceUrl)
        {
            try
            {
                return LinkResolverServiceClient.GetRegisteredItem(new GetUrlRequest() { SourceItemId = sourceUrl, EcmType = ResourceStrings.zm(96775) }, true);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Failed to get Registered resource url ={0} err ={1}", new object[] { sourceUrl, ex });
                throw;
            }
        }

        /// <summary>
        /// Backing field for ErrorUrl. It is written by CreateTopNavigationBar and by the property
        /// setter.
        /// </summary>
        private List<string> _ErrorUrl;
    }

    #endregion
}
