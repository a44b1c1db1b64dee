/*
 * Copies SharePoint navigation from one web to another by turning the quick launch and the top
 * navigation bar into XML and rebuilding them from that XML on a target web. The read side walks
 * navigation node collections, or for ReadTopNavigationNode the publishing site map provider, and
 * writes one NavigationCollection element that holds nested NodeCollection and Node elements. The
 * write side streams that XML with an XmlReader and passes titles and URLs through
 * GetRegisteredUrl, which asks the link-resolution service through TryResolveUrl and
 * GetRegisteredItem. It then adds the nodes, keeping a map from source node ids to new ids so that
 * later children can find their parents. A second group of methods reads the excluded-navigation
 * GUID lists stored in web properties into URL-keyed tables and writes resolved values back. The
 * only instance state is ErrorUrl, which CreateTopNavigationBar fills.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Linq;
using System.Text;
using System;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Meetings;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Publishing.Navigation;
using Microsoft.SharePoint.Taxonomy;
using Talnelio.Common;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.Navigation;
using Talnelio.Common.SPS2010Handler;
using CalneNia.SPS2007;

namespace Talnelio.Common.SPS2007Handler.Navigation
{

	/// <summary>
	/// Implements INavigationMigrator. Every method except CreateTopNavigationBar either works only
	/// through its arguments or is static, so one instance can serve many webs; only ErrorUrl
	/// carries a result from one call to the next.
	/// </summary>
	public class NavigationMigrator : INavigationMigrator
	{
        /// <summary>
        /// Backing store for ErrorUrl. It stays null until CreateTopNavigationBar finds a top
        /// navigation collection in its XML and stores the list returned by ReadNodes.
        /// </summary>
        private List<string> _errorUrl;

        internal const int GlobalNavigationNodeId = 1000;
        /// <summary>
        /// Id of the quick launch root node. ReadQuickLaunch writes it as the collection id,
        /// CreateQuickLaunch accepts only a collection with this id and also uses it with
        /// GetNodeById to find the target root.
        /// </summary>
        internal const int QuickLaunchNodeId = 1025;
        internal const int NoParentNodeId = 0;
        internal const int TreeViewNodeId = 1026;
        /// <summary>
        /// Id of the top navigation bar root. Readers write it as the collection id, and ReadNodes
        /// treats a node whose ParentId equals it as a top-level entry.
        /// </summary>
        internal const int TopNavigationNodeId = 1002;

        /// <summary>
        /// Holds the source URLs that ReadNodes could not map to a registered target and so did not
        /// add. Each CreateTopNavigationBar run that reaches a matching collection replaces the
        /// list instead of appending to it.
        /// </summary>
        public List<string> ErrorUrl
        {
            get { return _errorUrl; }
            set { _errorUrl = value; }
        }

        #region ReadQuickLaunch
        /// <summary>
        /// get this web's QuickLaunch
        /// </summary>
        /// <param name="web">source web</param>
        /// <returns>this web's QuickLaunch</returns>
        public string ReadQuickLaunch(SPWeb web)
        {
            // The writer buffers its output, so sb is read only after the using block has disposed
            // the writer; reading it inside the block could return incomplete XML.
            var sb = new StringBuilder();

            using (var writer = XmlWriter.Create(sb))
            {
                // The root element's id attribute marks which navigation collection the XML holds;
                // CreateQuickLaunch skips any collection whose id is not 1025.
                writer.WriteStartElement(EntityTypeConstants.NavigationCollection);
                writer.WriteAttributeString(AttributeConstants.IdAttributeName, QuickLaunchNodeId.ToString());
                // Recurses through the whole quick launch tree, so the XML nesting of
                // NodeCollection and Node elements mirrors the node hierarchy.
                WriteNodeCollection(web.Navigation.QuickLaunch, writer);
                writer.WriteEndElement();
            }

            // Logged after the using block ends so the logged text is the complete document that
            // is returned.
            LogHelper.LogAtLevel(LogLevel.Debug, "QuickLaunch XML : {0}", sb.ToString());
            return sb.ToString();
        }
		
        #endregion

        #region WriteNodeCollection
        /// <summary>
        /// Writes one NodeCollection element for a sibling list and calls WriteNode for each kept
        /// node, which in turn calls back here for that node's children. parentId carries the id of
        /// the previously written sibling into each node's Target attribute: for siblings with ids
        /// 2001, 2002 and 2003 the Target values are 0, 2001 and 2002. An empty collection still
        /// yields an empty NodeCollection element.
        /// </summary>
        private static void WriteNodeCollection(SPNavigationNodeCollection nodes, XmlWriter writer)
        {
            writer.WriteStartElement(EntityTypeConstants.NodeCollection);
            var parentId = 0;

            foreach (SPNavigationNode node in nodes)
            {
                // The comparison is ordinal and case-sensitive, and because this method also
                // handles child lists, a node with this exact title is dropped with its whole
                // subtree at any depth.
                if (node.Title.Equals("Site Contents"))
                    continue;
                
                // On a farm whose build major version is 15, a node whose parent is titled "Site
                // Contents" is also left out.
                if ((node.Parent != null)
                    && node.Parent.Title.Equals("Site Contents")
                    && SPFarm.Local.BuildVersion.Major == 15)
                    continue;

                // A skipped node does not reach this point, so the next kept sibling takes its
                // Target from the last sibling that was actually written.
                WriteNode(node, parentId, writer);
                parentId = node.Id;
            }

            writer.WriteEndElement();
        }
	    #endregion

        #region WriteNode
        /// <summary>
        /// Writes one Node element. ParentId is the id SharePoint reports for the real parent,
        /// while Target is the preceding-sibling id chosen by WriteNodeCollection. NavType and
        /// Audience appear only when the node's Properties hold those keys, so the XML for a node
        /// can lack them. The children are written inside the element before it closes.
        /// </summary>
        private static void WriteNode(SPNavigationNode node, int parentId, XmlWriter writer)
        {
            writer.WriteStartElement(EntityTypeConstants.Node);
            writer.WriteAttributeString(AttributeConstants.IdAttributeName, node.Id.ToString());
            writer.WriteAttributeString(AttributeConstants.ParentIdAttributeName, node.ParentId.ToString());
            writer.WriteAttributeString(AttributeConstants.TitleAttributeName, node.Title);
            LogHelper.LogAtLevel(LogLevel.Debug, "Node Title : {0}", node.Title);
            writer.WriteAttributeString(AttributeConstants.UrlAttributeName, node.Url);
            LogHelper.LogAtLevel(LogLevel.Debug, "Node url : {0}", node.Url);

            if (node.Properties.ContainsKey(PropertyTypeConstants.NavType))
            {
                writer.WriteAttributeString(PropertyTypeConstants.NavType, node.Properties[PropertyTypeConstants.NavType].ToString());

                LogHelper.LogAtLevel(LogLevel.Debug, "Node Type : {0}", node.Properties[PropertyTypeConstants.NavType]);
            }

	        if (node.Properties.ContainsKey(PropertyTypeConstants.Audience))
            {
                writer.WriteAttributeString(PropertyTypeConstants.Audience, node.Properties[PropertyTypeConstants.Audience].ToString());

                LogHelper.LogAtLevel(LogLevel.Debug, "_TargetAudience : {0}", node.Properties[PropertyTypeConstants.Audience]);
            }

            // Booleans go out through bool.ToString, giving "True" or "False", which is the form
            // XmlUtils.GetAttribute<bool> is later asked to read back for the external flag.
            writer.WriteAttributeString(AttributeConstants.ExternalAttributeName, node.IsExternal.ToString());
            writer.WriteAttributeString(AttributeConstants.VisibleAttributeName, node.IsVisible.ToString());
            writer.WriteAttributeString(AttributeConstants.TargetAttributeName, parentId.ToString());

            // Must come before WriteEndElement so the child NodeCollection nests inside this Node
            // element; a leaf node gets an empty NodeCollection.
            WriteNodeCollection(node.Children, writer);
            writer.WriteEndElement();
        }
        #endregion

        #region CreateQuickLaunch

        /// <summary>
        /// create QuickLaunch
        /// </summary>
        /// <param name="web">target web</param>
        /// <param name="quickLaunch">source web's QuickLaunch</param>
        /// <param name="settings">MigratorSettings</param>
        public void CreateQuickLaunch(SPWeb web, string quickLaunch, NavigationMigratorSettings settings)
        {
            // Null or empty XML returns before the web is touched, so nothing on the target is
            // changed.
            if (string.IsNullOrEmpty(quickLaunch))
            {
                LogHelper.LogAtLevel(LogLevel.Debug, "QuickLaunch is null or empty");
                return;
            }
            LogHelper.LogAtLevel(LogLevel.Debug, "Create [{0}] QuickLaunch\r\n{1}", web.Title, quickLaunch);
            // Root of the target quick launch; ReadCollection adds new headings under it and
            // compares ParentId values with its Id.
            var node = web.Navigation.GetNodeById(QuickLaunchNodeId);

            // Scans every element for a NavigationCollection with the quick launch id.
            // ReadCollection keeps reading the same reader to the end of the document, so after it
            // returns the outer loop finds no more elements and at most one collection is applied.
            using (var sr = new StringReader(quickLaunch))
            using (var reader = XmlTextReader.Create(sr))
                while (reader.Read())
                    if (reader.IsStartElement(EntityTypeConstants.NavigationCollection))
                        if (XmlUtils.GetAttribute<int>(reader, AttributeConstants.IdAttributeName) ==
                            QuickLaunchNodeId)
                            ReadCollection(web, node, reader);

            LogHelper.LogInfo("Create [{0}] QuickLaunch End.", web.Title);
        }

		/// <summary>
		/// Keeps only the quick launch headings whose titles appear in the XML, then hands ordering
		/// to IUtilities.OrderQuickLaunch with the titles in document order. Titles of nested Node
		/// elements are collected too, so a heading whose title matches any source child also
		/// survives. It returns true when both steps finish; any exception is logged and thrown on
		/// to the caller.
		/// </summary>
		public bool Fix2013NodeOrders(string siteUrl, string quickLaunch)
		{
			bool ok = false;
			var doc = new XmlDocument();
			// With no resolver, LoadXml does not fetch external DTDs or entities while parsing the
			// supplied string.
			doc.XmlResolver = null;
			doc.LoadXml(quickLaunch);
			var titles = new List<string>();
			// The XPath names the element literally as "Node" and matches it at any depth, so
			// nested nodes contribute titles in document order.
			foreach (XmlElement node in doc.SelectNodes("//Node"))
			{
				if (node.HasAttribute(AttributeConstants.TitleAttributeName))
					titles.Add(node.Attributes[AttributeConstants.TitleAttributeName].Value);
			}

			try
			{
				ConfigureQLLinks(siteUrl, titles.ToArray());

                // The ordering service is obtained from the container at call time; the title
                // array passed to it carries the source order the target is reordered to.
                var cm = DataUtils.GetIOC<IUtilities>();
				cm.OrderQuickLaunch(titles.ToArray(), siteUrl);

				ok = true;
			}
			catch (Exception err)
			{
				LogHelper.LogInfo("Trying to fix Q.L. orders. The error is:{0}", err);
                ok = false;
                throw err;
			}
			return ok;
		}

	    /// <summary>
	    /// Runs with elevated privileges and opens its own SPSite from siteUrl so the deletions
	    /// happen under the elevated identity. Each top-level quick launch heading whose title is
	    /// not in titles loses all its children, and the heading itself is deleted unless it is
	    /// titled "Libraries", which is kept but emptied. Title matching uses Array.IndexOf, so it
	    /// is exact and case-sensitive.
	    /// </summary>
	    private static void ConfigureQLLinks(string siteUrl, string[] titles)
	    {
	        SPSecurity.RunWithElevatedPrivileges(delegate
	        {
	            // Created inside the delegate so it carries the elevated identity; the finally
	            // block disposes it together with the web.
	            var site = new SPSite(siteUrl);
	            SPWeb web = null;
	            try
	            {
	                web = site.OpenWeb();
	                var nodes = web.Navigation.QuickLaunch;

	                // Walks from the last index down so that deleting an entry does not shift the
	                // positions of the entries still to be visited; the inner loop over the
	                // children walks backward for the same reason.
	                for (var i = nodes.Count - 1; i >= 0; i--)
			        {
	                    if (Array.IndexOf(titles, nodes[i].Title) == -1)
	                    {
	                        for (var j = nodes[i].Children.Count - 1; j >= 0; j--) nodes[i].Children[j].Delete();
	                        if (!nodes[i].Title.Equals("Libraries")) nodes[i].Delete();
                        }
	                }
	            }
	            catch (Exception err)
	            {
	                LogHelper.LogAtLevel(LogLevel.Error, "Error {0} renaming/moving QuickLaunch.", err);
	                // Rethrowing lets the failure leave RunWithElevatedPrivileges and reach
	                // Fix2013NodeOrders, which logs it again and throws it on.
	                throw;
	            }
	            finally
	            {
	                if (web != null) web.Dispose();
	                site.Dispose();
	            }
	        });
	    }

		/// <summary>
		/// Always takes the child at index 0 until the collection is empty. Each child is deleted,
		/// removed from the parent's collection and the parent is saved before the count is checked
		/// again, so the loop ends only once Children.Count reaches zero.
		/// </summary>
		private static void DeleteTopNavBarNode(SPNavigationNode parent)
		{
			while (parent.Children.Count > 0)
			{
				var child = parent.Children[0];
				child.Delete();

				parent.Children.Delete(child);
				parent.Update();
			}
		}

        /// <summary>
        /// Create QuickLaunch
        /// </summary>
        /// <param name="web">target web</param>
        /// <param name="node">QuickLaunch root node</param>
        /// <param name="reader">xml reader</param>
        private static void ReadCollection(SPWeb web, SPNavigationNode node, XmlReader reader)
        {
            // ReadCollection treats every Node element as a flat stream, whatever its depth, and
            // uses ParentId to tell headings from children. A heading that matches an existing
            // target heading by title is moved to the end instead of being recreated, so
            // processing headings in source order also puts them in source order. Every other node
            // is resolved and added, either under the root or under the last root child. The farm
            // build version chooses between the behaviors for major versions 14 and 15.
            var portalVersion = SPFarm.Local.BuildVersion;

            var blnFound = false;
            // A do-while tests the current element before advancing, because the caller leaves the
            // reader on the NavigationCollection element and the NodeCollection may follow
            // directly.
            do
            {
                if (!reader.IsStartElement(EntityTypeConstants.NodeCollection)) continue;
                blnFound = true;
                break;
            } while (reader.Read());

            if (blnFound == false)
            {
                LogHelper.LogAtLevel(LogLevel.Debug, "QuickLaunch Start Element is not found");
                return;
            }

            // Maps a source Node id to the id of the node created for it on the target. Example: a
            // heading with source id 2003 created as 2010 makes a later child with ParentId 2003
            // carry 2010, which does not equal the root id and so sends that child to the child
            // branch.
            var loadedIds = new Dictionary<int, int>();
            while (reader.Read())
            {
                if (!reader.IsStartElement(EntityTypeConstants.Node)) continue;

                var tileAdded = false;
                string title = XmlUtils.GetAttribute<string>(reader, AttributeConstants.TitleAttributeName);
                LogHelper.LogAtLevel(LogLevel.Debug, "Node Title : {0}", title);

                try
                {
                    var blnresolved = true;
                    // Only titles starting with the QuickLaunchLca prefix are sent through link
                    // resolution; any other title is used as written.
                    if (!string.IsNullOrEmpty(title))
                    {
                        if (title.StartsWith(EntityTypeConstants.QuickLaunchLca, StringComparison.OrdinalIgnoreCase) || title.StartsWith(EntityTypeConstants.QuickLaunchLca, StringComparison.OrdinalIgnoreCase))
                            title = GetRegisteredUrl(title, out blnresolved);
                    }
                    // An unresolved title is recorded in DeployLog against the target web URL, and
                    // the original text remains the title.
                    if (!blnresolved)
                        DeployLog.LogIfNotEmpty(title, web.Url);
                }
                catch (Exception err)
                {
                    LogHelper.LogAtLevel(LogLevel.Debug, "An Error Occurred while Node Title Resolving: {0}", err.Message);
                    throw;
                }
                LogHelper.LogAtLevel(LogLevel.Debug, "Node Title after Resolved URL : {0}", title);

                var parentId = XmlUtils.GetAttribute<int>(reader, AttributeConstants.ParentIdAttributeName);
                LogHelper.LogAtLevel(LogLevel.Debug, "Node ParentId : {0}", parentId);

                // On a farm with build major version 14, headings with either of these two titles
                // are not matched against existing headings, so they go on to the creation path
                // instead of being moved.
                var skipExisting = (title.Equals("사이트 집합", StringComparison.OrdinalIgnoreCase) || title.Equals("전체사이트", StringComparison.OrdinalIgnoreCase))
                                   && portalVersion != null && portalVersion.Major == 14;

                if (!skipExisting && parentId == node.Id)
                {
                    // On version 14 this title is replaced by the target's name for the same
                    // heading before matching, so the existing heading is found and moved rather
                    // than duplicated.
                    if (title.Equals("사이트 콘텐츠 목록", StringComparison.OrdinalIgnoreCase) && portalVersion != null && portalVersion.Major == 14)
                        title = "사이트 콘텐츠";

                    // The title comparison ignores case. The matching heading is moved to the last
                    // position, which also makes it the last root child that the child branch
                    // attaches later entries to.
                    foreach (SPNavigationNode item in node.Children)
                    {
                        if (title.Equals(item.Title, StringComparison.OrdinalIgnoreCase))
                        {
                            item.MoveToLast(node.Children);
                            tileAdded = true;
                            break;
                        }
                    }
                }

                SPNavigationNode newNode = null;
                // A moved heading skips creation, the root update and the loadedIds entry. Its
                // source children therefore keep their source ParentId, do not equal the root id,
                // and are handled under the last root child, which is the heading that was just
                // moved.
                if (tileAdded) continue;

                var id = XmlUtils.GetAttribute<int>(reader, AttributeConstants.IdAttributeName);
                var blnexternal = XmlUtils.GetAttribute<bool>(reader, AttributeConstants.ExternalAttributeName);
                var url = XmlUtils.GetAttribute<string>(reader, AttributeConstants.UrlAttributeName);
                LogHelper.LogAtLevel(LogLevel.Debug, "Node Url : {0}", url);

                try
                {
                    bool urlResolved;
                    // Every URL is passed through resolution; when it is unresolved,
                    // GetRegisteredUrl hands back the input unchanged and the URL is logged for
                    // the target web.
                    url = GetRegisteredUrl(url, out urlResolved);
                    if (!urlResolved)
                        DeployLog.LogIfNotEmpty(url, web.Url);
                }
                catch (Exception err)
                {
                    LogHelper.LogAtLevel(LogLevel.Debug, "An Error Occurred while Node URL Resolving: {0}", err.Message);
                    throw;
                }
                LogHelper.LogAtLevel(LogLevel.Debug, "Node Url after Resolved URL : {0}", url);

                int newParentId;
                // Source parent ids that were recreated are swapped for their new target ids; ids
                // that were not recorded stay as they are.
                if (loadedIds.TryGetValue(parentId, out newParentId))
                    parentId = newParentId;

                try
                {
                    // A node whose (possibly translated) parent id is the quick launch root id
                    // becomes a new top-level heading.
                    if (parentId == node.Id)
                    {
                        LogHelper.LogAtLevel(LogLevel.Debug, "Adding node Title : {0}, Url : {1}", title, url);

                        if (!blnexternal)
                        {
                            var uri = new Uri(url, UriKind.RelativeOrAbsolute);
                            url = uri.IsAbsoluteUri ? uri.AbsolutePath : uri.ToString();
                            url = Utils.UrlDecode(url);
                        }

                        newNode = new SPNavigationNode(title, url, blnexternal);
                        // AddAsLast returns the node as stored in the collection, and that
                        // returned instance is used for the property writes and for the new Id
                        // recorded in loadedIds.
                        newNode = node.Children.AddAsLast(newNode);

                        // A failure while setting the nav type is logged and swallowed, so the
                        // node stays in place without that property.
                        try
                        {
                            var navType = XmlUtils.GetAttribute<string>(reader, PropertyTypeConstants.NavType);
                            LogHelper.LogAtLevel(LogLevel.Debug, "Node NavType : {0}", navType);
                            if (newNode.Properties.Contains(PropertyTypeConstants.NavType))
                                newNode.Properties[PropertyTypeConstants.NavType] = navType;
                            else newNode.Properties.Add(PropertyTypeConstants.NavType, navType);

                            LogHelper.LogAtLevel(LogLevel.Debug, "Node Properties Add NavType : {0}, title : {1}", navType, newNode.Title);
                        }
                        catch (Exception err)
                        {
                            LogHelper.LogAtLevel(LogLevel.Debug, "An error occurred while adding web: {0}", err);
                        }

                        // Unlike the nav type, a failure while setting the audience reaches the
                        // outer catch. By then newNode is set, so the node is still recorded in
                        // loadedIds after the catch.
                        var audiance = XmlUtils.GetAttribute<string>(reader, PropertyTypeConstants.Audience);
                        LogHelper.LogAtLevel(LogLevel.Debug, "Node Audience : {0}, title : {1}", audiance, title);
                        if (newNode.Properties.Contains(PropertyTypeConstants.Audience))
                            newNode.Properties[PropertyTypeConstants.Audience] = audiance;
                        else newNode.Properties.Add(PropertyTypeConstants.Audience, audiance);
                        LogHelper.LogAtLevel(LogLevel.Debug, "Node Properties Set Audience : {0}, title : {1}", audiance, newNode.Title);

                        // Persists the property changes made on the newly added node.
                        newNode.Update();
                    }
                    else
                    {
                        // In the child branch the target parent is always the current last child
                        // of the root, whatever id parentId holds. Correct placement therefore
                        // depends on children following their heading in the XML, which the
                        // recursive writers guarantee.
                        SPNavigationNode sourceNode = null;
                        if (node.Children.Count > 0)
                            sourceNode = node.Children[node.Children.Count - 1];

                        if (sourceNode != null)
                        {
                            var moved = false;

                            // A child of that heading with the same URL, compared without regard
                            // to case, is moved to the end of the heading's children, reproducing
                            // the source order of existing links.
                            foreach (SPNavigationNode item in sourceNode.Children)
                            {
                                if (url.Equals(item.Url, StringComparison.OrdinalIgnoreCase))
                                {
                                    item.MoveToLast(sourceNode.Children);
                                    moved = true;
                                    break;
                                }
                            }

                            // This comparison is exact and case-sensitive and looks at the root's
                            // children, not at sourceNode's children, so a link titled like any
                            // top-level heading is not added.
                            var exists = false;
                            foreach (SPNavigationNode item in node.Children)
                            {
                                if (item.Title.Equals(title))
                                {
                                    exists = true;
                                    break;
                                }
                            }

                            // A new node is created only when no existing child was moved and no
                            // heading has the same title.
                            if (!(moved || exists))
                            {
                                LogHelper.LogAtLevel(LogLevel.Debug, "Adding node Title : {0}, Url : {1}", title, url);

                                if (!blnexternal)
                                {
                                    var uri = new Uri(url, UriKind.RelativeOrAbsolute);
                                    url = uri.IsAbsoluteUri ? uri.AbsolutePath : uri.ToString();
                                    url = Utils.UrlDecode(url);
                                }

                                newNode = new SPNavigationNode(title, url, blnexternal);
                                // On a farm with build major version 15 the new entry becomes a
                                // top-level node instead of a child of the last heading,
                                // flattening that level; on other versions it goes under
                                // sourceNode.
                                if (portalVersion != null && portalVersion.Major == 15)
                                    newNode = node.Children.AddAsLast(newNode);
                                else
                                    newNode = sourceNode.Children.AddAsLast(newNode);

                                try
                                {
                                    var navType = XmlUtils.GetAttribute<string>(reader, PropertyTypeConstants.NavType);
                                    LogHelper.LogAtLevel(LogLevel.Debug, "Node NavType : {0}", navType);
                                    if (newNode.Properties.Contains(PropertyTypeConstants.NavType))
                                        newNode.Properties[PropertyTypeConstants.NavType] = navType;
                                    else newNode.Properties.Add(PropertyTypeConstants.NavType, navType);

                                    LogHelper.LogAtLevel(LogLevel.Debug, "Node Properties Add NavType : {0}, title : {1}", navType, newNode.Title);
                                }
                                catch (Exception err)
                                {
                                    LogHelper.LogAtLevel(LogLevel.Debug, "An error occurred while adding web: {0}", err);
                                }

                                var audiance = XmlUtils.GetAttribute<string>(reader, PropertyTypeConstants.Audience);
                                LogHelper.LogAtLevel(LogLevel.Debug, "Node Audience : {0}, title : {1}", audiance, title);
                                if (newNode.Properties.Contains(PropertyTypeConstants.Audience))
                                    newNode.Properties[PropertyTypeConstants.Audience] = audiance;
                                else newNode.Properties.Add(PropertyTypeConstants.Audience, audiance);
                                LogHelper.LogAtLevel(LogLevel.Debug, "Node Properties Set Audience : {0}, title : {1}", audiance, newNode.Title);

                                newNode.Update();
                            }

                            // Runs even when nothing was added, so a move made by MoveToLast above
                            // is saved too.
                            sourceNode.Update();
                        }
                    }
                }
                catch (Exception err)
                {
                    // Errors for one node are logged and swallowed so the remaining nodes are
                    // still processed; a message containing "already exists" is logged with the
                    // URL so duplicates can be told apart from other failures.
                    if (newNode != null)
                    {
                        if (err.Message.Contains("already exists"))
                            LogHelper.LogAtLevel(LogLevel.Debug, "Node [{0}] with url [{1}] could not be added: {2} {3}", newNode.Title, url, err.Message, err);
                        else
                            LogHelper.LogAtLevel(LogLevel.Debug, "Error updating node [{0}]: {1}", newNode.Title, err);
                    }
                    else
                    {
                        LogHelper.LogAtLevel(LogLevel.Debug, "Error creating node [{0}]: {1}", title, err);
                    }
                }

                // The root is saved after every node; the id mapping is recorded whenever a node
                // object exists, including when setting its properties failed.
                node.Update();
                if (newNode != null)
                    loadedIds[id] = newNode.Id;
            }
        }
        #endregion

        /// <summary>
        /// Convenience overload for callers that need only the text and not whether the lookup
        /// succeeded.
        /// </summary>
        public static string GetRegisteredUrl(string sourceUrl)
        {
            bool blnresolved;
            return GetRegisteredUrl(sourceUrl, out blnresolved);
        }


        /// <summary>
        /// Maps a source link to its registered target through the link-resolution service.
        /// isResolved is false only when the service lookup reports no match; when that happens the
        /// original source URL is returned instead of null.
        /// </summary>
        public static string GetRegisteredUrl(string sourceUrl, out bool isResolved)
        {
            // Starts as true, and only a TryResolveUrl result can set it to false.
            isResolved = true;
            string targetUrl;
            bool resolved;
            string originalUrl = sourceUrl;

            // Links to View Files pages that embed a full URL in id and start with the
            // QuickLaunchLca prefix are split: the page part and the embedded item URL are
            // resolved separately and then joined again.
            if (sourceUrl.Contains("View%20Files.aspx?id=http")
                && (sourceUrl.StartsWith(EntityTypeConstants.QuickLaunchLca, StringComparison.OrdinalIgnoreCase)
                    || sourceUrl.StartsWith(EntityTypeConstants.QuickLaunchLca, StringComparison.OrdinalIgnoreCase)))
            {
                string portalItem = null;
                string resolvedItem = null;
                var itemResolved = false;

                // For links that contain publishedlinks.aspx the query is not split off, and no
                // embedded item is resolved.
                if (!sourceUrl.Contains("publishedlinks.aspx"))
                {
                    var uri = new Uri(sourceUrl);
                    if (!string.IsNullOrEmpty(uri.Query))
                    {
                        // The query text is cut from sourceUrl only when it is found after the
                        // first character; if the raw string spells the query differently from
                        // uri.Query, IndexOf finds nothing and sourceUrl stays whole.
                        var idx = sourceUrl.IndexOf(uri.Query);

                        if (idx > 0 && idx < sourceUrl.Length)
                            sourceUrl = sourceUrl.Substring(0, idx);

                        if (uri.Query.Contains("?id="))
                        {
                            try
                            {
                                var split = uri.Query.IndexOf('=') + 1;
                                if (split != -1)
                                {
                                    portalItem = uri.Query.Substring(split, uri.Query.Length - split);
                                    if (!string.IsNullOrEmpty(portalItem))
                                    {
                                        try
                                        {
                                            // A lookup failure is logged, rethrown and then caught
                                            // by the outer catch, which only logs it; itemResolved
                                            // then stays false and the main URL is still resolved.
                                            itemResolved = TryResolveUrl(portalItem, out resolvedItem);
                                        }
                                        catch (Exception ex)
                                        {
                                            LogHelper.LogInfo("Error resolving portal item of Url {0}. {1}", sourceUrl, ex);
                                            throw;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                LogHelper.LogInfo("Error reading query {0}. {1}", uri.Query, ex);
                            }
                        }
                    }
                }

                // Whatever follows the first occurrence of QuickOrQueryString is kept in queryStr
                // and removed from the URL before it is looked up, so only the base part is
                // resolved.
                var index = sourceUrl.IndexOf(EntityTypeConstants.QuickOrQueryString);
                var queryStr = index >= 0 ? sourceUrl.Substring(index) : string.Empty;

                if (index >= 0) sourceUrl = sourceUrl.Substring(0, index);

                try
                {
                    // Both the flag and the local copy take the lookup result; the local resolved
                    // is used below to decide whether to rebuild and return the target.
                    isResolved = resolved = TryResolveUrl(sourceUrl, out targetUrl);
                }
                catch (Exception err)
                {
                    LogHelper.LogInfo("Error resolving target URL. Attempted Url {0} {1}", sourceUrl, err);
                    throw;
                }

                // Rebuilds the link from its parts: if the base resolves to T, queryStr is Q and
                // the item resolves to I, the result is T + "/" + Q + "?id=" + I. An item that was
                // not resolved is simply not appended.
                if (!string.IsNullOrEmpty(targetUrl) && resolved)
                {
                    if (!string.IsNullOrEmpty(queryStr))
                        targetUrl = targetUrl + "/" + queryStr;
                    if (itemResolved)
                        targetUrl = targetUrl + "?id=" + resolvedItem;
                }
            }
            else
            {
                try
                {
                    // Every link outside the View Files case is resolved as a whole, including its
                    // query.
                    isResolved = resolved = TryResolveUrl(sourceUrl, out targetUrl);
                }
                catch (Exception err)
                {
                    LogHelper.LogInfo("Error resolving target URL. Attempted Url {0} {1}", sourceUrl, err);
                    throw;
                }
            }

            // When the link is unresolved or the resolved value is empty, the original source URL
            // is returned.
            if (!string.IsNullOrEmpty(targetUrl) && resolved)
                return targetUrl;

            // originalUrl was saved before any trimming, so the fallback is the untouched input,
            // query included.
            return originalUrl;
        }

        #region CreateTopNavigationBar

        /// <summary>
        /// Create top navigation bar
        /// </summary>
        /// <param name="web">target web</param>
        /// <param name="topNavigationBarXml">source web's topNavigationBar</param>
        /// <param name="settings"></param>
        /// <param name="onTopNavigationBar"></param>
        /// <param name="inheritParentNavigationBar"></param>
        /// <param name="isParentDeploySourceNull"></param>
        public void CreateTopNavigationBar(SPWeb web, string topNavigationBarXml, NavigationMigratorSettings settings
            , bool onTopNavigationBar, bool inheritParentNavigationBar, bool isParentDeploySourceNull)
        {
            // Logged before the empty check, so even an empty call leaves a trace. The steps run
            // in order: optionally add this web to its parent's bar, stop for non-root webs that
            // inherit the parent bar, clear existing nodes on meeting workspaces when
            // OverrideExisting is set, then rebuild from the XML.
            LogHelper.LogAtLevel(LogLevel.Debug, "Create topNavigationBar\r\n{0}", topNavigationBarXml);
            if (string.IsNullOrEmpty(topNavigationBarXml)) return;
            LogHelper.LogAtLevel(LogLevel.Debug, "isParentDeploySourceNull : {0}", isParentDeploySourceNull);
            LogHelper.LogAtLevel(LogLevel.Debug, "onTopNavigationBar : {0}", onTopNavigationBar);
            // Runs only when the caller reports no parent deploy source and the web is meant to
            // appear on the top bar; a FileNotFoundException from the service is logged and does
            // not stop the rest of the method.
            if (isParentDeploySourceNull && onTopNavigationBar)
            {
                // A root web has no parent bar to join, so the call is made only for subwebs that
                // have a parent web.
                if (!(web.IsRootWeb))
                    if (web.ParentWeb != null)
                        try
                        {
                            RemoteDeployerService.AddToParentTopNavigationBar(web);
                        }
                        catch (FileNotFoundException ex)
                        {
                            LogHelper.LogAtLevel(LogLevel.Debug, "An error occurred while adding web: {0}", ex);
                        }
            }

            // A non-root web that inherits its parent's bar shows the parent's nodes, so nothing
            // is written to it.
            if (inheritParentNavigationBar)
                if (!web.IsRootWeb)
                    return;
            // Root of the target top navigation bar; ReadNodes adds top-level entries here and
            // looks among its children for parents.
            var node = web.Navigation.GetNodeById(TopNavigationNodeId);

            // Only meeting workspaces have their existing top-bar children cleared, and only when
            // the setting asks to override existing nodes and the matching collection contains a
            // NodeCollection element.
            if (SPMeeting.IsMeetingWorkspaceWeb(web))
            {
                using (var sr = new StringReader(topNavigationBarXml))
                using (var reader = XmlTextReader.Create(sr))
                    while (reader.Read())
                        if (reader.IsStartElement(EntityTypeConstants.NavigationCollection))
                            if (XmlUtils.GetAttribute<int>(reader, AttributeConstants.IdAttributeName) ==
                                TopNavigationNodeId)
                            {
                                if (settings.OverrideExisting)
                                {
                                    var found = false;
                                    do
                                    {
                                        if (!reader.IsStartElement(EntityTypeConstants.NodeCollection)) continue;
                                        found = true;
                                        break;
                                    } while (reader.Read());

                                    if (found)
                                    {
                                        DeleteTopNavBarNode(node);
                                        // Leaves the scan once the bar has been cleared, so
                                        // clearing happens at most once per call.
                                        break;
                                    }
                                }
                            }
            }

            // A fresh reader is needed because the first pass may have consumed the XML; this
            // second pass does the actual rebuild.
            using (var sr = new StringReader(topNavigationBarXml))
            using (var reader = XmlTextReader.Create(sr))
                while (reader.Read())
                    if (reader.IsStartElement(EntityTypeConstants.NavigationCollection))
                        if (XmlUtils.GetAttribute<int>(reader, AttributeConstants.IdAttributeName) ==
                            TopNavigationNodeId)
                            ErrorUrl = ReadNodes(node, reader, web.Url);
        }

        /// <summary>
        /// Rebuilds up to two levels of the top bar from a flat stream of Node elements. Every
        /// title and non-empty URL goes through link resolution. An internal node whose resolved
        /// URL still equals its source URL, compared without regard to case, is not created; its
        /// URL goes into the returned list instead. Example: url "/old/a.aspx" that is not
        /// registered comes back unchanged, so it is listed and skipped.
        /// </summary>
        private static List<string> ReadNodes(SPNavigationNode root, XmlReader reader, string baseUrl)
        {
            var found = false;
            var sourceLinkToRegister = new List<string>();

            // The reader advances before testing, so the NavigationCollection element the caller
            // stopped on is passed over on the way to its NodeCollection.
            while (reader.Read())
            {
                if (!reader.IsStartElement(EntityTypeConstants.NodeCollection)) continue;
                found = true;
                break;
            }

            if (!found)
            {
                LogHelper.LogAtLevel(LogLevel.Debug, "Unable to locate node collection element.");
                return sourceLinkToRegister;
            }

            // Maps source node ids to the ids of nodes created here so second-level entries can
            // find their new parent among the root's children.
            var loadedIds = new Dictionary<int, int>();

            while (reader.Read())
            {
                if (!reader.IsStartElement(EntityTypeConstants.Node)) continue;

                var id = XmlUtils.GetAttribute<int>(reader, AttributeConstants.IdAttributeName);
                LogHelper.LogAtLevel(LogLevel.Debug, "Node Id : {0}", id);

                var title = XmlUtils.GetAttribute<string>(reader, AttributeConstants.TitleAttributeName);
                LogHelper.LogAtLevel(LogLevel.Debug, "Node Title : {0}", title);

                try
                {
                    bool titleResolved;
                    // Every title, not only prefixed ones as in the quick launch, is offered to
                    // link resolution; an unresolved title keeps its text and is logged against
                    // baseUrl.
                    title = GetRegisteredUrl(title, out titleResolved);
                    if (!titleResolved)
                        DeployLog.LogIfNotEmpty(title, baseUrl);
                }
                catch (Exception ex)
                {
                    LogHelper.LogAtLevel(LogLevel.Debug, "An Error Occurred while resolving Node Title: {0}", ex.Message);
                    throw;
                }
                LogHelper.LogAtLevel(LogLevel.Debug, "Node Title after Resolved URL : {0}", title);

                var external = XmlUtils.GetAttribute<bool>(reader, AttributeConstants.ExternalAttributeName);
                LogHelper.LogAtLevel(LogLevel.Debug, "Node Title : {0}, External : {1}", title, external.ToString());
                var url = XmlUtils.GetAttribute<string>(reader, AttributeConstants.UrlAttributeName);
                LogHelper.LogAtLevel(LogLevel.Debug, "Node Url : {0}", url);
                var navType = XmlUtils.GetAttribute<string>(reader, PropertyTypeConstants.NavType);
                LogHelper.LogAtLevel(LogLevel.Debug, "Node NavType : {0}", navType);

                string resolvedUrl;
                try
                {
                    var urlResolved = true;
                    // An empty or null URL skips the lookup and becomes an empty string with
                    // urlResolved left true. A source "" therefore equals its result and is listed
                    // when internal, while a null source does not equal "" and goes on to
                    // creation.
                    resolvedUrl = string.IsNullOrEmpty(url) ? "" : GetRegisteredUrl(url, out urlResolved);

                    if (!urlResolved)
                        DeployLog.LogIfNotEmpty(url, baseUrl);
                }
                catch (Exception ex)
                {
                    LogHelper.LogAtLevel(LogLevel.Debug, "An Error Occurred while Node URL Resolving: {0}", ex.Message);
                    throw;
                }
                LogHelper.LogAtLevel(LogLevel.Debug, "Node Url after Resolved URL : {0}", resolvedUrl);

                // External links are never listed here, even when they do not resolve; they are
                // created with their original URL.
                if (resolvedUrl.Equals(url, StringComparison.OrdinalIgnoreCase) && !external)
                {
                    sourceLinkToRegister.Add(resolvedUrl);
                    continue;
                }

                url = resolvedUrl;
                SPNavigationNode newNode = null;
                try
                {
                    LogHelper.LogAtLevel(LogLevel.Debug, "Adding node Title : {0}, Url : {1}", title, url);

                    var parentId = XmlUtils.GetAttribute<int>(reader, AttributeConstants.ParentIdAttributeName);
                    LogHelper.LogAtLevel(LogLevel.Debug, "[v2]Node ParentId : {0}", parentId);

                    int newId;
                    // A source parent that was recreated is replaced by its new id, so the match
                    // against root.Children below uses target ids.
                    if (loadedIds.TryGetValue(parentId, out newId))
                        parentId = newId;

                    // Nodes whose parent is the top bar root become top-level entries added at the
                    // end of the root's children.
                    if (parentId == TopNavigationNodeId)
                    {
                        if (!external)
                        {
                            var uri = new Uri(url, UriKind.RelativeOrAbsolute);
                            url = uri.IsAbsoluteUri ? uri.AbsolutePath : uri.ToString();
                            url = Utils.UrlDecode(url);
                        }

                        newNode = new SPNavigationNode(title, url, external);
                        newNode = root.Children.AddAsLast(newNode);

                        try
                        {
                            if (newNode.Properties.Contains(PropertyTypeConstants.NavType))
                                newNode.Properties[PropertyTypeConstants.NavType] = navType;
                            else
                                newNode.Properties.Add(PropertyTypeConstants.NavType, navType);
                            LogHelper.LogAtLevel(LogLevel.Debug, "Node Properties Add NavType : {0}, title : {1}", navType, newNode.Title);
                        }
                        catch (Exception err)
                        {
                            LogHelper.LogAtLevel(LogLevel.Debug, "An error occurred while adding web: {0}", err);
                        }

                        var audience = XmlUtils.GetAttribute<string>(reader, PropertyTypeConstants.Audience);
                        LogHelper.LogAtLevel(LogLevel.Debug, "Node Audience : {0}, title : {1}", audience, title);
                        if (newNode.Properties.Contains(PropertyTypeConstants.Audience))
                            newNode.Properties[PropertyTypeConstants.Audience] = audience;
                        else
                            newNode.Properties.Add(PropertyTypeConstants.Audience, audience);
                        LogHelper.LogAtLevel(LogLevel.Debug, "Node Properties Set Audience : {0}, title : {1}", audience, newNode.Title);

                        newNode.Update();
                    }
                    else
                    {
                        // The parent is looked up only among the root's direct children by id. A
                        // node whose parent sits deeper finds no match, newNode stays null, and
                        // the continue below skips both the root update and the id mapping for it.
                        foreach (SPNavigationNode subnode in root.Children)
                        {
                            if (parentId != subnode.Id) continue;

                            if (!external)
                            {
                                var uri = new Uri(url, UriKind.RelativeOrAbsolute);
                                url = uri.IsAbsoluteUri ? uri.AbsolutePath : uri.ToString();
                                url = Utils.UrlDecode(url);
                            }

                            newNode = new SPNavigationNode(title, url, external);
                            newNode = subnode.Children.AddAsLast(newNode);

                            try
                            {
                                if (newNode.Properties.Contains(PropertyTypeConstants.NavType))
                                    newNode.Properties[PropertyTypeConstants.NavType] = navType;
                                else
                                    newNode.Properties.Add(PropertyTypeConstants.NavType, navType);
                                LogHelper.LogAtLevel(LogLevel.Debug, "Node Properties Add NavType : {0}, title : {1}", navType, newNode.Title);
                            }
                            catch (Exception err)
                            {
                                LogHelper.LogAtLevel(LogLevel.Debug, "An error occurred while adding web: {0}", err);
                            }

                            var audience = XmlUtils.GetAttribute<string>(reader, PropertyTypeConstants.Audience);
                            LogHelper.LogAtLevel(LogLevel.Debug, "Node Audience : {0}, title : {1}", audience, title);
                            if (newNode.Properties.Contains(PropertyTypeConstants.Audience))
                                newNode.Properties[PropertyTypeConstants.Audience] = audience;
                            else
                                newNode.Properties.Add(PropertyTypeConstants.Audience, audience);
                            LogHelper.LogAtLevel(LogLevel.Debug, "Node Properties Set Audience : {0}, title : {1}", audience, newNode.Title);

                            newNode.Update();
                            // Saves the parent as well so the new child's position under it is
                            // kept.
                            subnode.Update();
                        }
                    }

                    // This continue is inside the try, so the node that was not created also skips
                    // root.Update and the loadedIds entry after the catch.
                    if (newNode == null)
                        continue;

                    LogHelper.LogAtLevel(LogLevel.Debug, "NAVWORK Node Title : {0}, Url : {1}", newNode.Title, newNode.Url);
                }
                catch (Exception err)
                {
                    // Errors are logged and swallowed per node, and the root is still saved
                    // afterwards so earlier additions persist.
                    if (newNode != null)
                        LogHelper.LogAtLevel(LogLevel.Debug, "Error updating node [{0}]: {1}", newNode.Title, err);
                    else
                        LogHelper.LogAtLevel(LogLevel.Debug, "Error creating node [{0}]: {1}", title, err);
                }

                root.Update();

                // Recorded only for created nodes, so a later child of a skipped node keeps its
                // source ParentId and finds no parent.
                if (newNode != null)
                    loadedIds[id] = newNode.Id;
            }
			return sourceLinkToRegister;
        }

        /// <summary>
        /// Copies one navigation node, with its own id, parent id, URL, nav type and audience, into
        /// a NavigationNode and appends it flat to nodeCollection; its children are not copied. The
        /// nav type becomes an empty string when the property is missing, but the Audience property
        /// is read without a check, so callers must make sure it exists, as ReadTopNavigationNode
        /// does.
        /// </summary>
        public static void AudienceIncludedGlobalNode(SPNavigationNode node, NavigationNodeCollections nodeCollection)
        {
            string nodeType = string.Empty;
            var title = node.Title;
            var id = node.Id;
            if (node.Properties.ContainsKey(PropertyTypeConstants.NavType))
                nodeType = node.Properties[PropertyTypeConstants.NavType].ToString();

            var parentId = node.ParentId;
            var url = node.Url;
            var audiance = node.Properties[PropertyTypeConstants.Audience].ToString();
            LogHelper.LogAtLevel(LogLevel.Debug, "Node Audience : {0}, title : {1}", audiance, title);

            var newNode = new NavigationNode(title, url, nodeType, id, parentId, audiance);

            nodeCollection.Add(newNode);
        }

        #endregion CreateTopNavigationBar

        #region ReadTopNavigationBar
        /// <summary>
        /// Same XML shape as ReadQuickLaunch but with the top bar id and without Target attributes.
        /// When nodes is empty no NodeCollection is written, and ReadNodes then logs that it cannot
        /// find one and returns an empty list.
        /// </summary>
        public string ReadTopNavigationBar(SPNavigationNodeCollection nodes)
        {
            var sb = new StringBuilder();
            using (var writer = XmlWriter.Create(sb))
            {
                writer.WriteStartElement(EntityTypeConstants.NavigationCollection);
                writer.WriteAttributeString(AttributeConstants.IdAttributeName, TopNavigationNodeId.ToString());
                if (nodes.Count > 0)
                {
                    WriteNodes(nodes, writer);
                }
                writer.WriteEndElement();
            }

            LogHelper.LogAtLevel(LogLevel.Debug, "TopNavigationBar XML : {0}", sb.ToString());
            LogHelper.LogAtLevel(LogLevel.Debug, "Get TopNavigationBar End.");

            return sb.ToString();
        }

        /// <summary>
        /// Recursive writer for the top bar. Any node titled "Pages", compared without regard to
        /// case, is left out together with its subtree at every depth.
        /// </summary>
        private static void WriteNodes(SPNavigationNodeCollection nodes, XmlWriter writer)
        {
            writer.WriteStartElement(EntityTypeConstants.NodeCollection);

            foreach (SPNavigationNode node in nodes)
            {
                if (node.Title.Equals("Pages", StringComparison.OrdinalIgnoreCase))
                    LogHelper.LogAtLevel(LogLevel.Debug, "Node MenuName is Pages therefore skipped", node.Title);
                else
                {
                    writer.WriteStartElement(EntityTypeConstants.Node);
                    writer.WriteAttributeString(AttributeConstants.IdAttributeName, node.Id.ToString());
                    LogHelper.LogAtLevel(LogLevel.Debug, "Node Id : {0}", node.Id);
                    writer.WriteAttributeString(AttributeConstants.TitleAttributeName, node.Title);
                    LogHelper.LogAtLevel(LogLevel.Debug, "Node Title : {0}", node.Title);
                    writer.WriteAttributeString(AttributeConstants.UrlAttributeName, node.Url);
                    LogHelper.LogAtLevel(LogLevel.Debug, "Node url : {0}", node.Url);
                    if (node.Properties.ContainsKey(PropertyTypeConstants.NavType))
                    {
                        writer.WriteAttributeString(PropertyTypeConstants.NavType, node.Properties[PropertyTypeConstants.NavType].ToString());
                        LogHelper.LogAtLevel(LogLevel.Debug, "Node Type : {0}", node.Properties[PropertyTypeConstants.NavType]);
                    }
                    // This is SharePoint's own parent id for the node; ReadNodes maps it through
                    // loadedIds when rebuilding.
                    writer.WriteAttributeString(AttributeConstants.ParentIdAttributeName, node.ParentId.ToString());
                    LogHelper.LogAtLevel(LogLevel.Debug, "***Node ParentId before fix with quicklaunch implementation    {0}", node.ParentId);

                    if (node.Properties.ContainsKey(PropertyTypeConstants.Audience))
                    {
                        writer.WriteAttributeString(PropertyTypeConstants.Audience, node.Properties[PropertyTypeConstants.Audience].ToString());
                        LogHelper.LogAtLevel(LogLevel.Debug, "_TargetAudience : {0}", node.Properties[PropertyTypeConstants.Audience]);
                    }

                    writer.WriteAttributeString(AttributeConstants.ExternalAttributeName, node.IsExternal.ToString());
                    LogHelper.LogAtLevel(LogLevel.Debug, "node.IsExternal : {0}", node.IsExternal);
                    writer.WriteAttributeString(AttributeConstants.VisibleAttributeName, node.IsVisible.ToString());
                    LogHelper.LogAtLevel(LogLevel.Debug, "node.IsVisible : {0}", node.IsVisible);

                    WriteNodes(node.Children, writer);
                    writer.WriteEndElement();
                }
            }

            writer.WriteEndElement();
        }
        #endregion

        /// <summary>
        /// Builds the top bar XML from the publishing site map instead of the stored navigation
        /// nodes. An HTTP context is set up first for the provider and is always cleared in the
        /// finally block, even when an exception escapes to the caller. On publishing webs,
        /// audience-targeted nodes from the first two levels of the stored top bar are added as
        /// extra flat entries after the site map nodes.
        /// </summary>
        public string ReadTopNavigationNode(SPWeb web, bool includeSubSiteNavigation, bool includePageNavigation)
        {
            var nodeColl = new NavigationNodeCollections();
            string xml;

            try
            {
                LogHelper.LogAtLevel(LogLevel.Debug, "Retrieving TopNavigationNode for [{0}]", web.Title);
                SharePointUtils.EnsureHttpContext(web);

                // Replaces the empty collection created above; all the nodes gathered by the site
                // map come from this call.
                nodeColl = GetNodeCollection(web, includeSubSiteNavigation, includePageNavigation);

                if (RemoteDeployerService.IsPublishingWeb(web)
                    || SharePointUtils.HasPublishingInfrastructure(web.Site)
                    || SharePointUtils.HasPublishingFeature(web))
                {
                    foreach (SPNavigationNode navigationNode in web.Navigation.TopNavigationBar)
                    {
                        if (navigationNode.Properties.ContainsKey(PropertyTypeConstants.Audience))
                        {
                            // Only nodes with a non-empty audience value are copied, so the
                            // unchecked Audience read in AudienceIncludedGlobalNode always finds
                            // the key here.
                            if (!string.IsNullOrEmpty(navigationNode.Properties[PropertyTypeConstants.Audience].ToString()))
                                AudienceIncludedGlobalNode(navigationNode, nodeColl);
                        }

                        if (navigationNode.Children.Count > 0)
                        {
                            foreach (SPNavigationNode childNavigationNode in navigationNode.Children)
                            {
                                if (childNavigationNode.Properties.ContainsKey(PropertyTypeConstants.Audience))
                                {
                                    if (!string.IsNullOrEmpty(childNavigationNode.Properties[PropertyTypeConstants.Audience].ToString()))
                                        AudienceIncludedGlobalNode(childNavigationNode, nodeColl);
                                }
                            }
                        }
                    }
                }

                LogHelper.LogAtLevel(LogLevel.Debug, "Retrieved TopNavigationNode for [{0}]", web.Title);
                xml = GetXmlFromNodes(nodeColl);
            }
            finally
            {
                SharePointUtils.ClearHttpContext();
            }
            return xml;
        }

        /// <summary>
        /// Wraps the node tree in the same NavigationCollection element with id 1002 that
        /// ReadTopNavigationBar produces, so CreateTopNavigationBar can read either output.
        /// </summary>
        private static string GetXmlFromNodes(ICollection<NavigationNode> nodes)
        {

            var sb = new StringBuilder();

            using (var writer = XmlWriter.Create(sb))
            {
                writer.WriteStartElement(EntityTypeConstants.NavigationCollection);

                writer.WriteAttributeString(AttributeConstants.IdAttributeName, TopNavigationNodeId.ToString());

                if (nodes.Count > 0)
                {
                    WriteNodes(nodes, writer);
                }

                writer.WriteEndElement();
            }

            LogHelper.LogAtLevel(LogLevel.Debug, "TopNavigationBar XML : {0}", sb.ToString());
            LogHelper.LogAtLevel(LogLevel.Debug, "Get TopNavigationBar End.");

            return sb.ToString();
        }

        /// <summary>
        /// Writer for NavigationNode trees. NavType and Audience are always written, and no
        /// External or Visible attribute is emitted, so ReadNodes reads the external flag from an
        /// absent attribute for this XML.
        /// </summary>
        private static void WriteNodes(IEnumerable<NavigationNode> nodes, XmlWriter writer)
        {
            writer.WriteStartElement(EntityTypeConstants.NodeCollection);

            foreach (var node in nodes)
            {
                writer.WriteStartElement(EntityTypeConstants.Node);

                writer.WriteAttributeString(AttributeConstants.IdAttributeName, node.Id.ToString());
                LogHelper.LogAtLevel(LogLevel.Debug, "Node Id : {0}", node.Id);

                writer.WriteAttributeString(AttributeConstants.TitleAttributeName, node.Title);
                LogHelper.LogAtLevel(LogLevel.Debug, "Node Title : {0}", node.Title);

                writer.WriteAttributeString(AttributeConstants.UrlAttributeName, node.Url);
                LogHelper.LogAtLevel(LogLevel.Debug, "Node url : {0}", node.Url);

                writer.WriteAttributeString(PropertyTypeConstants.NavType, node.NodeType);
                LogHelper.LogAtLevel(LogLevel.Debug, "Node Type : {0}", node.NodeType);

                writer.WriteAttributeString(AttributeConstants.ParentIdAttributeName, node.ParentNodeId.ToString());
                LogHelper.LogAtLevel(LogLevel.Debug, "Node ParentId before fix with quicklaunch implementation {0}", node.ParentNodeId);

                writer.WriteAttributeString(PropertyTypeConstants.Audience, node.Audience);
                LogHelper.LogAtLevel(LogLevel.Debug, "_TargetAudience : {0}", node.Audience);

                WriteNodes(node.ChildNodes, writer);

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Configures the publishing WebSiteMapProvider and turns the children of the web's site
        /// map node into NavigationNode entries whose parent is the top bar root. The settings made
        /// here stay on the provider object after the call. Every early exit returns the empty
        /// collection: no provider, inherited navigation on a non-root web, no server-relative URL,
        /// a failed or non-Area lookup, or no children.
        /// </summary>
        private static NavigationNodeCollections GetNodeCollection(SPWeb web, bool includeSubSiteNavigation, bool includePageNavigation)
        {
            var nodes = new NavigationNodeCollections();
            var provider = PortalSiteMapProvider.WebSiteMapProvider;

            if (provider == null)
            {
                LogHelper.LogAtLevel(LogLevel.Debug, "PortalSiteMapProvider not found for [{0}]", web.Title);
                return nodes;
            }

            // Current navigation is read with headings kept as levels and with manually authored
            // links included.
            provider.NavigationType = PortalNavigationType.Current;
            provider.FlattenHeadings = false;
            provider.IncludeAuthoredLinks = true;

            LogHelper.LogAtLevel(LogLevel.Debug, "Include sub sites : {0}", includeSubSiteNavigation);
            // The two flags map to Always or Never; for example includeSubSiteNavigation false
            // means subsites do not appear among the children at all.
            provider.IncludeSubSites = includeSubSiteNavigation
                                           ? PortalSiteMapProvider.IncludeOption.Always
                                           : PortalSiteMapProvider.IncludeOption.Never;

            LogHelper.LogAtLevel(LogLevel.Debug, "Include pages : {0}", includePageNavigation);
            provider.IncludePages = includePageNavigation
                                        ? PortalSiteMapProvider.IncludeOption.Always
                                        : PortalSiteMapProvider.IncludeOption.Never;

            var inheritNavigation = false;
            try
            {
                // If the current node is not a web node or reading the flag fails, the web is
                // treated as not inheriting.
                if (provider.CurrentNode is PortalWebSiteMapNode)
                    inheritNavigation = ((PortalWebSiteMapNode)provider.CurrentNode).InheritNavigation;
                else
                    LogHelper.LogAtLevel(LogLevel.Debug, "Current node is not a web site map node");
            }
            catch (Exception ex)
            {
                LogHelper.LogAtLevel(LogLevel.Debug, "Unable to read navigation inheritance : {0}", ex);
            }

            LogHelper.LogAtLevel(LogLevel.Debug, "Inherit navigation : {0} for [{1}]", inheritNavigation, web.Title);
            LogHelper.LogAtLevel(LogLevel.Debug, "Web [{0}] IsRootWeb : {1}", web.Title, web.IsRootWeb);

            if (inheritNavigation && !web.IsRootWeb)
            {
                LogHelper.LogAtLevel(LogLevel.Debug, "Skipped TopNavigationNode for [{0}] - navigation is inherited", web.Title);
                return nodes;
            }

            if (string.IsNullOrEmpty(web.ServerRelativeUrl))
            {
                LogHelper.LogAtLevel(LogLevel.Debug, "Skipped TopNavigationNode for [{0}] - no server relative url", web.Title);
                return nodes;
            }

            PortalSiteMapNode webNode;
            try
            {
                // A lookup failure, including a failed cast, is logged and ends with the empty
                // collection.
                webNode = (PortalSiteMapNode)provider.FindSiteMapNode(web.ServerRelativeUrl);
            }
            catch (Exception ex)
            {
                LogHelper.LogAtLevel(LogLevel.Debug, "Unable to find site map node for [{0}] : {1}", web.Title, ex);
                return nodes;
            }

            // Only an Area node represents a web whose children are wanted; any other node type
            // ends the read.
            if (webNode == null || webNode.Type != NodeTypes.Area)
            {
                if (webNode == null)
                    LogHelper.LogAtLevel(LogLevel.Debug, "Site map node not found");
                else
                    LogHelper.LogAtLevel(LogLevel.Debug, "Site map node [{0}] is not an area", webNode.Title);
                return nodes;
            }

            LogHelper.LogAtLevel(LogLevel.Debug, "Site map node [{0}] has child nodes : {1}", webNode.Title, webNode.HasChildNodes);
            if (!webNode.HasChildNodes)
                return nodes;

            var childNodes = webNode.ChildNodes;
            LogHelper.LogAtLevel(LogLevel.Debug, "Child node count : {0}", childNodes.Count);

            if (childNodes.Count > 0)
            {
                var isPublishingWeb = RemoteDeployerService.IsPublishingWeb(web);
                LogHelper.LogAtLevel(LogLevel.Debug, "Is publishing web : {0}", isPublishingWeb);

                foreach (SiteMapNode childNode in childNodes)
                {
                    LogHelper.LogAtLevel(LogLevel.Debug, "[{0}] child node : {1}", web.Title, childNode.Title);
                    LogHelper.LogAtLevel(LogLevel.Debug, "Node Url : {0}", childNode.Url);
                    var nodeType = ((PortalSiteMapNode)childNode).Type.ToString();
                    LogHelper.LogAtLevel(LogLevel.Debug, "Node Type : {0}", nodeType);

                    NavigationNode navigationNode = null;
                    try
                    {
                        // Sites, pages and nodes of type None are stored as single entries with id
                        // -1 and no children. On a non-publishing web only type None is kept, so
                        // an Area child there is skipped while a None child is added.
                        if (nodeType.Equals(NodeTypes.Area.ToString(), StringComparison.OrdinalIgnoreCase)
                            || nodeType.Equals(NodeTypes.Page.ToString(), StringComparison.OrdinalIgnoreCase)
                            || nodeType.Equals(NodeTypes.None.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            if (!isPublishingWeb && !nodeType.Equals(NodeTypes.None.ToString(), StringComparison.OrdinalIgnoreCase))
                            {
                                LogHelper.LogAtLevel(LogLevel.Debug, "Node skipped");
                                LogHelper.LogAtLevel(LogLevel.Debug, "Node [{0}] of type {1} skipped", childNode.Title, nodeType);
                                continue;
                            }

                            navigationNode = new NavigationNode(childNode.Title, childNode.Url, nodeType, -1, TopNavigationNodeId);
                            nodes.Add(navigationNode);
                            continue;
                        }

                        // Other node types, such as authored links and headings, come from stored
                        // navigation; their stored NodeId is used when the cast works and stays -1
                        // otherwise.
                        var nodeId = -1;
                        try
                        {
                            nodeId = ((SPNavigationSiteMapNode)childNode).NodeId;
                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogAtLevel(LogLevel.Debug, "Unable to get NodeId for [{0}] : {1}", childNode.Title, ex);
                        }

                        navigationNode = new NavigationNode(childNode.Title, childNode.Url, nodeType, nodeId, TopNavigationNodeId);

                        if (childNode.ChildNodes.Count > 0)
                        {
                            foreach (SiteMapNode subNode in childNode.ChildNodes)
                            {
                                var subNodeId = -1;
                                try
                                {
                                    // A child gets a stored NodeId only when its type is not Area,
                                    // Page or None, and its parent id comes from the parent's
                                    // stored NodeId. A failed cast drops just that child.
                                    var subNodeType = ((PortalSiteMapNode)subNode).Type.ToString();
                                    if (!subNodeType.Equals(NodeTypes.Area.ToString(), StringComparison.OrdinalIgnoreCase)
                                        && !subNodeType.Equals(NodeTypes.Page.ToString(), StringComparison.OrdinalIgnoreCase)
                                        && !subNodeType.Equals(NodeTypes.None.ToString(), StringComparison.OrdinalIgnoreCase))
                                        subNodeId = ((SPNavigationSiteMapNode)subNode).NodeId;

                                    var parentNodeId = ((SPNavigationSiteMapNode)subNode.ParentNode).NodeId;
                                    var subNavigationNode = new NavigationNode(subNode.Title, subNode.Url, subNodeType, subNodeId, parentNodeId);
                                    navigationNode.AddChildNode(subNavigationNode);
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.LogAtLevel(LogLevel.Debug, "Unable to add child node for [{0}] : {1}", childNode.Title, ex);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogAtLevel(LogLevel.Debug, "Error reading node : {0}", ex);
                    }

                    // Reached only for node types other than Area, Page and None, because those
                    // were added and continued above.
                    nodes.Add(navigationNode);
                    LogHelper.LogAtLevel(LogLevel.Debug, "Node [{0}] added", childNode.Title);
                }
            }

            LogHelper.LogAtLevel(LogLevel.Debug, "Node count : {0}", nodes.Count);
            return nodes;
        }

        #region HiddenGlobalNode

        /// <summary>
        /// Returns true when the parent's top navigation bar has a node whose URL equals the web's
        /// server-relative URL, or "/default.aspx" appended to it when the root folder has no
        /// welcome page, or else the web's full Url. Both comparisons ignore case, and any
        /// exception gives false.
        /// </summary>
        public bool OnTopNavigationBar(SPWeb web)
        {
            // root web cannot be on the parent's navigation bar
            if (web.ParentWeb == null)
                return true;

            try
            {
                var strUrl = string.IsNullOrEmpty(web.RootFolder.WelcomePage)
                                ? web.ServerRelativeUrl + "/default.aspx"
                                : web.ServerRelativeUrl;

                var ctn = web.ParentWeb.Navigation.TopNavigationBar;

                if (ctn == null)
                    return false;

                foreach (SPNavigationNode node in ctn)
                    if (node.Url.Equals(strUrl, StringComparison.OrdinalIgnoreCase))
                        return true;

                foreach (SPNavigationNode node in ctn)
                    if (node.Url.Equals(web.Url, StringComparison.OrdinalIgnoreCase))
                        return true;
            }
            catch (Exception ex)
            {
                LogHelper.LogAtLevel(LogLevel.Debug, "Fail to get excluded global navigation url : [{0}]", ex);
            }

            return false;
        }

        /// <summary>
        /// Looks in the parent's quick launch for the heading with this fixed title whose URL
        /// contains "sitecollectionproperties" and checks whether one of its children links to this
        /// web. The page URL is the server-relative URL plus "/" plus the welcome page, or
        /// "/default.aspx" when there is none: "/sites/a/sub" with welcome page "Pages/home.aspx"
        /// gives "/sites/a/sub/Pages/home.aspx". When no heading matches, or on any exception, the
        /// result is false.
        /// </summary>
        public bool OnQuickLaunchNav(SPWeb web)
        {
            // root web cannot be on the parent's quicklaunch
            if (web.ParentWeb == null)
                return true;

            try
            {
                var strUrl = string.IsNullOrEmpty(web.RootFolder.WelcomePage)
                                ? web.ServerRelativeUrl + "/default.aspx"
                                : web.ServerRelativeUrl + "/" + web.RootFolder.WelcomePage;
                var quickLaunchNavigationNode = web.ParentWeb.Navigation.QuickLaunch;
                SPNavigationNode usageNode = null;
                foreach (SPNavigationNode node in quickLaunchNavigationNode)
                {
                    // Exact, case-sensitive title match; both the title and the URL marker must
                    // hold for a heading to be used.
                    if (node.Title.Equals("사이트 집합"))
                    {
                        if (node.Url.Contains("sitecollectionproperties"))
                        {
                            usageNode = node;
                            break;
                        }
                    }
                }

                if (usageNode == null)
                    return false;

                foreach (SPNavigationNode node in usageNode.Children)
                    if (node.Url.Equals(strUrl, StringComparison.OrdinalIgnoreCase))
                        return true;

                foreach (SPNavigationNode node in usageNode.Children)
                    if (node.Url.Equals(web.Url, StringComparison.OrdinalIgnoreCase))
                        return true;
            }
            catch (Exception ex)
            {
                LogHelper.LogAtLevel(LogLevel.Debug, "Fail to get excluded quicklaunch navigation url : [{0}]", ex);
            }

            return false;
        }

        /// <summary>
        /// Turns the ExcludeNavTax property, a semicolon-separated list of GUIDs, into a table
        /// keyed by server-relative URL with the GUID text as the value. Each GUID is tried first
        /// as a subweb and then as an item in the list named by ListTitle; GUIDs matching neither
        /// are logged and left out. A missing property or empty value returns an empty table.
        /// </summary>
        public Hashtable GetExcludedGlobalNavURLsWithGuid(SPWeb web)
        {

            LogHelper.LogAtLevel(LogLevel.Debug, "Getting excluded global navigation node values for [{0}]", web.Title);
           
            var urlGuids = new Hashtable();

            //get guids from exclude list
            if (!web.AllProperties.ContainsKey(PropertyTypeConstants.ExcludeNavTax))
            {
                LogHelper.LogAtLevel(LogLevel.Debug,
                              "Excluded global navigation node not found for [{0}]. Possibly not a publishing web",
                              web.Title);

                return urlGuids;
            }

            string exclude = (string) web.AllProperties[PropertyTypeConstants.ExcludeNavTax];

            if (!string.IsNullOrEmpty(exclude))
            {
                var values = exclude.Split(StringSplits.SemiColon);

                // Every segment is read and empty ones are skipped, so "g1;g2;" and "g1;g2" both
                // give g1 and g2.
                for (var j = 0; j < values.Length; j++)
                {
                    if (string.IsNullOrEmpty(values[j]))
                    {
                        LogHelper.LogAtLevel(LogLevel.Debug, "No value for excluded navigation node");
                        continue;
                    }

                    // A segment that is not a valid GUID makes this constructor throw, and that
                    // exception is not caught in this method.
                    var itemGuid = new Guid(values[j]);

                    try
                    {
                        // Any exception here, including a duplicate key from Hashtable.Add, falls
                        // through to the list-item lookup below.
                        var webToAdd = web.Webs[itemGuid];
                        urlGuids.Add(webToAdd.ServerRelativeUrl, values[j]);

                        LogHelper.LogAtLevel(LogLevel.Debug, "Excluded subweb URL [{0}] retrieved. Value was [{1}]",
                                      webToAdd.ServerRelativeUrl, values[j]);
                    }
                    catch
                    {
                        //web is not found lets see if its a list item
                        try
                        {
                            SPListItem liToAdd = web.Lists[PropertyTypeConstants.ListTitle].Items[itemGuid];
                            // The item's Url is relative to its web, so it is joined to the web's
                            // server-relative URL with a '/' to form the key.
                            string listItemUrl = web.ServerRelativeUrl + '/' + liToAdd.Url;

                            urlGuids.Add(listItemUrl, values[j]);

                            LogHelper.LogAtLevel(LogLevel.Debug, "Excluded list item URL [{0}] retrieved. Value was [{1}]",
                                          listItemUrl, values[j]);
                        }
                        catch (Exception err)
                        {
                            LogHelper.LogAtLevel(LogLevel.Debug,
                                          "Excluded list item GUID [{0}] not a valid list item. Error - [{1}]",
                                          values[j], err);
                        }
                    }
                }
            }

            LogHelper.LogAtLevel(LogLevel.Debug, "Getting excluded global navigation node values for [{0}] END", web.Title);
            return urlGuids;
        }

        /// <summary>
        /// Appends the resolved form of each GUID in the table to the ExcludeNavTax property. The
        /// GUID is upper-cased, wrapped in TaxStartBrckt and TaxEndBrckt, resolved (an unresolved
        /// value comes back as the wrapped text), stripped of the BracketsCurly characters at both
        /// ends and added after a ';'. Existing values are kept: a stored "A" plus one entry
        /// resolving to "{B}" gives "A;B". Hashtable enumeration order is not defined, so the
        /// appended order can vary.
        /// </summary>
        public void ExcludeHiddenGlobalNavigationNode(SPWeb web, Hashtable excludedGlobalNavURLsWithGuid)
        {
            LogHelper.LogAtLevel(LogLevel.Debug, "Excluding global navigation nodes for [{0}]", web.Title);

            // The property is created empty only when its value is empty and the key is missing,
            // so the ToString call inside the loop always finds the key.
            if (string.IsNullOrEmpty((string)web.AllProperties[PropertyTypeConstants.ExcludeNavTax]))
                if (!web.AllProperties.ContainsKey(PropertyTypeConstants.ExcludeNavTax))
                    web.AllProperties.Add(PropertyTypeConstants.ExcludeNavTax, "");
            var en2 = excludedGlobalNavURLsWithGuid.GetEnumerator();

            while (en2.MoveNext())
            {
                LogHelper.LogAtLevel(LogLevel.Debug, "Excluding navigation node for [{0}]", en2.Key.ToString());

                string removeNode;
                string siteURL;
                string assetValues;
                const char removeDelimiter = ';';

                removeNode = PropertyTypeConstants.TaxStartBrckt + en2.Value.ToString().ToUpper() + PropertyTypeConstants.TaxEndBrckt;
                LogHelper.LogAtLevel(LogLevel.Debug, "ExcludeNav Values UPPCASE : {0}", removeNode);

                siteURL = GetRegisteredUrl(removeNode);
                LogHelper.LogAtLevel(LogLevel.Debug, "ExcludeNav Values : URL : {0}", siteURL);

                siteURL = siteURL.Trim(StringSplits.BracketsCurly);
                assetValues = web.AllProperties[PropertyTypeConstants.ExcludeNavTax].ToString();
                LogHelper.LogAtLevel(LogLevel.Debug, "[3 excludeGlobalNav before]Values : {0}", assetValues);

                if (string.IsNullOrEmpty(assetValues))
                    web.AllProperties[PropertyTypeConstants.ExcludeNavTax] = siteURL;
                else
                    web.AllProperties[PropertyTypeConstants.ExcludeNavTax] = assetValues + removeDelimiter + siteURL;

                // The web is saved after each entry, so entries added before a failure stay
                // stored.
                web.Update();
            }

            LogHelper.LogAtLevel(LogLevel.Debug, "Excluded Values set for :  [{0}]", web.Title);
        }

        /// <summary>
        /// Same steps as GetExcludedGlobalNavURLsWithGuid but for the ExcludeCurrentNavTax
        /// property: GUIDs are resolved as subwebs first and then as items of the ListTitle list,
        /// an invalid GUID throws out of the method, and unmatched GUIDs are only logged.
        /// </summary>
        public Hashtable GetExcludedCurrentNavURLsWithGuid(SPWeb web)
        {
            LogHelper.LogAtLevel(LogLevel.Debug, "Getting excluded current navigation node values for [{0}]", web.Title);

            var urlGuids = new Hashtable();

            //get guids from exclude list
            if (!web.AllProperties.ContainsKey(PropertyTypeConstants.ExcludeCurrentNavTax))
            {
                LogHelper.LogAtLevel(LogLevel.Debug,
                              "Excluded current navigation node not found for [{0}]. Possibly not a publishing web",
                              web.Title);

                return urlGuids;
            }

            string exclude = (string)web.AllProperties[PropertyTypeConstants.ExcludeCurrentNavTax];

            if (!string.IsNullOrEmpty(exclude))
            {
                var values = exclude.Split(StringSplits.SemiColon);

                //split each into GUID, get subweb/list and add it to hashtable, URL as key, GUID as value
                for (var j = 0; j < values.Length; j++)
                {
                    if (string.IsNullOrEmpty(values[j]))
                    {
                        LogHelper.LogAtLevel(LogLevel.Debug, "No value for excluded navigation node");
                        continue;
                    }

                    var itemGuid = new Guid(values[j]);

                    try
                    {
                        var webToAdd = web.Webs[itemGuid];
                        urlGuids.Add(webToAdd.ServerRelativeUrl, values[j]);
                        
                        LogHelper.LogAtLevel(LogLevel.Debug, "Excluded subweb URL [{0}] retrieved. Value was [{1}]",
                                      webToAdd.ServerRelativeUrl, values[j]);
                    }
                    catch
                    {
                        //web is not found lets see if its a list item
                        try
                        {
                            SPListItem liToAdd = web.Lists[PropertyTypeConstants.ListTitle].Items[itemGuid];
                            string listItemUrl = web.ServerRelativeUrl + '/' + liToAdd.Url;

                            urlGuids.Add(listItemUrl, values[j]);

                            LogHelper.LogAtLevel(LogLevel.Debug, "Excluded list item URL [{0}] retrieved. Value was [{1}]",
                                          listItemUrl, values[j]);
                        }
                        catch (Exception err)
                        {
                            LogHelper.LogAtLevel(LogLevel.Debug,
                                          "Excluded list item GUID [{0}] not a valid list item. Error - [{1}]",
                                          values[j], err);
                        }
                    }
                }
            }

            LogHelper.LogAtLevel(LogLevel.Debug, "Getting excluded current navigation node values for [{0}] END", web.Title);
            return urlGuids;
        }

        /// <summary>
        /// Current-navigation counterpart of ExcludeHiddenGlobalNavigationNode: each GUID is
        /// upper-cased, wrapped, resolved, trimmed and appended with ';' to ExcludeCurrentNavTax,
        /// with the web saved after every entry.
        /// </summary>
        public void ExcludeHiddenCurrentNavigationNode(SPWeb web, Hashtable excludedCurrentNavURLsWithGuid)
        {
            LogHelper.LogAtLevel(LogLevel.Debug, "Excluding current navigation nodes for [{0}]", web.Title);

            if (string.IsNullOrEmpty((string)web.AllProperties[PropertyTypeConstants.ExcludeCurrentNavTax]))
                if (!web.AllProperties.ContainsKey(PropertyTypeConstants.ExcludeCurrentNavTax))
                    web.AllProperties.Add(PropertyTypeConstants.ExcludeCurrentNavTax, "");
            var en2 = excludedCurrentNavURLsWithGuid.GetEnumerator();

            while (en2.MoveNext())
            {
                LogHelper.LogAtLevel(LogLevel.Debug, "Excluding navigation node for [{0}]", en2.Key.ToString());
                
                string removeNode;
                string siteUrl;
                string assetValues;
                const char delimiter = ';';

                removeNode = PropertyTypeConstants.TaxStartBrckt + en2.Value.ToString().ToUpper() + PropertyTypeConstants.TaxEndBrckt;
                LogHelper.LogAtLevel(LogLevel.Debug, "ExcludeNav Values UPPCASE : {0}", removeNode);

                siteUrl = GetRegisteredUrl(removeNode);
                LogHelper.LogAtLevel(LogLevel.Debug, "ExcludeNav Values : URL : {0}", siteUrl);

                siteUrl = siteUrl.Trim(StringSplits.BracketsCurly);
                assetValues = web.AllProperties[PropertyTypeConstants.ExcludeCurrentNavTax].ToString();
                LogHelper.LogAtLevel(LogLevel.Debug, "ExcludeCurrentNav before Values : {0}", assetValues);

                if (string.IsNullOrEmpty(assetValues))
                    web.AllProperties[PropertyTypeConstants.ExcludeCurrentNavTax] = siteUrl;
                else
                    web.AllProperties[PropertyTypeConstants.ExcludeCurrentNavTax] = assetValues + delimiter + siteUrl;

                web.Update();
            }

            LogHelper.LogAtLevel(LogLevel.Debug, "Excluded Values set for :  [{0}]", web.Title);
        }

        #endregion HiddenGlobalNode

        #region TryResolveUrl
        /// <summary>
        /// targetUrl starts as the source so a false result leaves the caller holding the input. A
        /// null or empty service answer gives false, and a success yields the first returned
        /// element, decoded. An exception whose message equals NoLinkRegistered is logged as an
        /// error and rethrown; the GetRegisteredUrl, ReadCollection and ReadNodes callers rethrow
        /// it as well, so it ends the whole import. Any other exception is logged and gives false.
        /// </summary>
        public static bool TryResolveUrl(string sourceUrl, out string targetUrl)
        {
            targetUrl = sourceUrl;
            string[] targetItem;
            try
            {
                targetItem = GetRegisteredItem(sourceUrl);

                if (targetItem == null || targetItem.Length == 0)
                    return false;
            }
            catch (Exception ex)
            {
                if (ex.Message.Equals(Constants.LinkError.NoLinkRegistered, StringComparison.OrdinalIgnoreCase))
                {
                    Log.WriteLine(LogLevel.Error, ex.Message);
                    throw;
                }

                Log.WriteLine(LogLevel.Info,
                                 "An Error occurred while looking up the Link for the Source Url : {0} the Error is: {1}",
                                 sourceUrl, ex);
                return false;
            }

            // Only the first element of the returned array is used; any further elements are
            // ignored.
            targetUrl = Utils.UrlDecode(targetItem[0]);
            return true;
        }

        /// <summary>
        /// Sends one lookup request with the source URL as the item id and the ECM type "SPS2007".
        /// A failure is logged with the URL and rethrown so TryResolveUrl can decide from its
        /// message.
        /// </summary>
        private static string[] GetRegisteredItem(string sourceUrl)
        {
            try
            {
                string[] targetItem;

                targetItem = Talnelio.Common.LinkResolverServiceClient.GetRegisteredItem(
                        new Talnelio.Common.SPS2007LinkResolverService.GetUrlRequest
                            {
                                SourceItemId = sourceUrl,
                                EcmType = "SPS2007"
                       }, true);

                return targetItem;
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("Item not resolved. URL = {0}, exception = {1}", sourceUrl, e);
                throw;
            }
        }

        #endregion TryResolveUrl
    }
}
