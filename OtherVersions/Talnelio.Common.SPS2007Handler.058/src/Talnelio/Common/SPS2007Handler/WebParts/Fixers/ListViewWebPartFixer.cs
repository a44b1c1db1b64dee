/*
 * Migrates a list view web part in two phases that share state through TempViewGuid. FixWebPart
 * copies the properties and translates WebId and AssociatedListIds. Once the associated list
 * resolves, preformMappingLogic points ViewGuid at an existing view of that list with a matching
 * base view ID and type, or it adds a temporary view. PostFixWebPartProperties then deletes that
 * temporary view, finds the web part's SPView through reflection, rewrites the field XML with
 * DoMapping and FixViewFields, copies it into the view's ViewData and saves the view. For the
 * temporary view to be removed, the same instance must handle both calls.
 */
using System;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.Publishing;
using Talnelio.Common.SPS2003Handler;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Xml;
using Microsoft.SharePoint.Publishing.WebControls;
using System.Reflection;
using System.Linq;
using CalneNia;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public class ListViewWebPartFixer : BaseWebPartFixer
    {

        /// <summary>
        /// These names are handed to CopyAllProperties. ViewGuid, one of them, is set separately by
        /// preformMappingLogic from a view that exists in the target list.
        /// </summary>
        private static readonly System.Collections.Generic.IList<string> AllAssociatedListIdsPropertyNames = new System.Collections.Generic.List<string>
            {                "ViewFragment",                "ViewGuid",                "ListGuid",                "SelectedList",                "ListViewXml"            };




        /// <summary>
        /// Holds the ID of the view that preformMappingLogic adds when no existing view matches.
        /// The default Guid.Empty means there is no temporary view for PostFixWebPartProperties to
        /// delete.
        /// </summary>
        public Guid TempViewGuid
        {
            get;
            set;
        }

        public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart, AllAssociatedListIdsPropertyNames);

            FixCommonProperties(context, sourceWebPart, targetWebPart);

            Guid webId = Guid.Empty;

            // If WebId is missing, empty or not a GUID, the Guid constructor throws, the exception
            // is swallowed, and webId stays Empty so the translation below is skipped.
            try
            {
                string webGuidOrEmpty = sourceWebPart.GetPropertyValue("WebId");

                webId = new Guid(webGuidOrEmpty);
            }
            catch
            {
            }

            if (webId != Guid.Empty)
            {
                // The default Guid format uppercased: hyphenated, 36 characters, with the letters
                // in capitals.
                string itemGuid = webId.ToString().ToUpper();

                 


                string newItemGuid;
                 bool translated = WebPartHelper.TryResolveRawUrl(itemGuid, "ListId", out newItemGuid);

                // The property is written whatever the outcome, and only then is a failed
                // translation reported.
                SetWebPartProperty("WebId", newItemGuid, targetWebPart);

                if (!translated)
                {
                    ReportNonResolvedProperty(context, targetWebPart, "WebId");
                }
            }


            string associatedListIds = sourceWebPart.GetPropertyValue("AssociatedListIds");
            if (!string.IsNullOrEmpty(associatedListIds))
            {
                string newId;
                // On success, newId must parse as a GUID, because the view mapping below looks up
                // the target list by it.
                bool translated = WebPartHelper.TryResolveRawAssetUrl(associatedListIds, "ListId", out newId);
                SetWebPartProperty("AssociatedListIds", newId, targetWebPart);

                if (!translated)
                {
                    ReportNonResolvedProperty(context, targetWebPart, "AssociatedListIds");
                }
                else
                {
                    string listId = string.Empty;
                    // ViewFragment wins over ListViewXml when both exist. That XML supplies the
                    // view type and base view ID used to pick a target view.
                    if (sourceWebPart.Fields.Contains("ViewFragment"))
                    {
                        listId = sourceWebPart.GetPropertyValue("ViewFragment");
                    }
                    else if (sourceWebPart.Fields.Contains("ListViewXml"))
                    {
                        listId = sourceWebPart.GetPropertyValue("ListViewXml");
                    }
                    if (!string.IsNullOrEmpty(listId))
                        preformMappingLogic(context, listId, new Guid(newId), targetWebPart,sourceWebPart.Assembly);
                }
            }
        }

        /// <summary>
        /// Does nothing unless the context is a PageContext. Any exception in these steps is caught
        /// at the end and logged with the web part title, so the page migration continues.
        /// </summary>
        public override void PostFixWebPartProperties(IContext context, TzSPWebPart srcWebPart, WebPart targetWebPart)
        {
            PageContext pageContext = context as PageContext;
            if (pageContext == null)
                return;

            try
            {


                IUtilities utils = DataUtils.GetIOC<IUtilities>();
                string listId = utils.ListNameFromWebPart(srcWebPart, targetWebPart);
                // The list ID comes from IUtilities. A value that is not a GUID throws here and
                // lands in the outer catch.
                var l = pageContext.Web.Lists[new Guid(listId)];

                if (TempViewGuid != Guid.Empty)
                {
                    // Removes the view that preformMappingLogic added for this web part when no
                    // existing view matched.
                    l.Views.Delete(TempViewGuid);
                }





                XmlDocument webpartDoc = new XmlDocument();

                // The choice between the two properties is made by an exact, case-sensitive
                // comparison of the source type, whereas FixWebPart chose by which field is
                // present.
                if (string.Compare(srcWebPart.Type, GetRes(12658), StringComparison.InvariantCulture) == 0)
                    webpartDoc.LoadXml(srcWebPart.GetPropertyValue("ListViewXml"));
                else
                    webpartDoc.LoadXml(srcWebPart.GetPropertyValue("ViewFragment"));

                var rootNode = webpartDoc.FirstChild;
                // An empty root means there is no field XML to transfer, so the view is left
                // untouched.
                if (string.IsNullOrEmpty(rootNode.InnerXml))
                    return;

                // Finds the view in three stages. The first is the non-public CurrentView
                // property. If reflection throws, the code runs EnsureViewInitialized and reads
                // the _spView field. If that also throws, it looks the view up in the list by the
                // ID from TargetViewId.
                SPView spView = null;
                try
                {
                    spView = targetWebPart.GetType().GetProperty("CurrentView", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(targetWebPart, null) as SPView;
                }
                catch
                {
                    try
                    {
                        var method = targetWebPart.GetType().GetMethod("EnsureViewInitialized", BindingFlags.Instance | BindingFlags.NonPublic);
                        method.Invoke(targetWebPart, new object[] { });
                        spView = targetWebPart.GetType().GetField("_spView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(targetWebPart) as SPView;
                    }
                    catch
                    {
                        spView = l.Views[new Guid(utils.TargetViewId(srcWebPart, targetWebPart))];
                    }


                }
                // The non-public EnsureListItemsData is invoked before the non-public ViewData
                // property is read below.
                spView.GetType().InvokeMember("EnsureListItemsData", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, spView, null);

                // translate the fields stuff


                var xmlNode = spView.GetType().GetProperty("ViewData", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(spView, null) as XmlNode;

                // Without a ViewData node there is nothing to overwrite. The temporary view has
                // already been deleted at this point.
                if (xmlNode == null)
                    return;


                var fieldsNode = rootNode.SelectSingleNode("Fields");
                // DoMapping renames or removes Field nodes inside rootNode in place, so the edits
                // appear in the XML copied to the view below.
                DoMapping(pageContext, l, fieldsNode);


                // FixViewFields has its own catch here, so a failure in it is logged separately
                // and the field mapping is still written and saved.
                try
                {
                    var viewFieldsNode = rootNode.SelectSingleNode("ViewFields");
                    FixViewFields(pageContext, l, webpartDoc, viewFieldsNode, spView);
                }
                catch (Exception exx)
                {


                     string s = GetRes(69792);
                    LogHelper.LogInfo(s, new object[] { targetWebPart.Title, exx });
                }

                // Replaces the view's ViewData contents with the edited inner XML of the source
                // root, and Update then persists the view.
                xmlNode.InnerXml = rootNode.InnerXml;
                spView.Update();
            }
            catch (Exception ex)
            {
                string s = GetRes(69756);
                LogHelper.LogInfo(s, new object[] { targetWebPart.Title, ex });
            }
        }

        /// <summary>
        /// Any failure, including unparsable XML or a non-numeric attribute, is caught and logged
        /// with the web part title, and ViewGuid keeps whatever value it had.
        /// </summary>
        private void preformMappingLogic(IContext o, string listIdStr, Guid scope, WebPart wp,string sourceAssembly)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(listIdStr);


                var rootNode = doc.FirstChild;

                // A missing type attribute defaults to Html. A missing base view ID attribute
                // becomes 0, and Convert.ToInt32 throws on a non-numeric value.
                var viewtyp = rootNode.Attributes[GetRes(14946)] != null
                    ? SPViewCollection.StringToSPViewType(rootNode.Attributes[GetRes(14946)].Value)
                    : SPViewCollection.SPViewType.Html;

                int baseViewId = rootNode.Attributes[GetRes(69681)] != null ? Convert.ToInt32(rootNode.Attributes[GetRes(69681)].Value) : 0;

                int? sourceVersion = null;
                if (rootNode.Attributes[GetRes(69692)] != null)
                    sourceVersion = Convert.ToInt32(rootNode.Attributes[GetRes(69692)].Value);

                PageContext pageContext = o as PageContext;
                if (pageContext == null)
                    return;


                var list = pageContext.Web.Lists[scope];

                IUtilities utils = DataUtils.GetIOC<IUtilities>();
                // With no positive base view ID, matching goes ahead only if IUtilities reports
                // that the list template's default-view conflict is handled. Otherwise ViewGuid is
                // not set here.
                if (baseViewId <= 0 && !utils.HandleDefaultViewConflict((int)(list.BaseTemplate)))
                    return;

                bool viewFound = false;

                // For example, sourceVersion 2003 with baseViewId 3 ignores the view type, while
                // baseViewId 1 still compares it. A source assembly containing the resource string
                // always ignores the type.
                bool ignoreViewType = sourceVersion == 2003 && baseViewId != 1;
                if (sourceAssembly.Contains(GetRes(69652)))
                    ignoreViewType = true;

                foreach (SPView spView in list.Views)
                {

                    if (spView.Hidden)
                        continue;

                    // BaseViewID is a string, so the number is compared as text: 1 matches "1".
                    if (spView.BaseViewID != baseViewId.ToString())
                        continue;

                    // Compares case-insensitively against the enum name, so SPViewType.Html
                    // matches a view type of "HTML".
                    if (!ignoreViewType && !string.Equals(spView.Type, viewtyp.ToString(), StringComparison.CurrentCultureIgnoreCase))
                            continue;

                    if (list.BaseTemplate == SPListTemplateType.DiscussionBoard)
                    {
                        // On discussion boards, only views whose content type ID starts with this
                        // fixed prefix qualify.
                        if (!spView.ContentTypeId.ToString().StartsWith("0x01020064"))
                            continue;

                    }

                    // The first qualifying view in the list's Views order wins, and its ID is
                    // stored in uppercase.
                    SetWebPartProperty("ViewGuid", spView.ID.ToString().ToUpper(), wp);
                    viewFound = true;
                    break;
                }


                if (viewFound)
                    return;

                // Adds a view such as "temp_Html" with no fields and no query, a row limit of 0,
                // no paging, not default and not personal.
                Microsoft.SharePoint.SPView targettempView = list.Views.Add("temp_" + viewtyp.ToString(), null, null, 0, false, false, viewtyp, false);

                SetWebPartProperty("ViewGuid", targettempView.ID.ToString().ToUpper(), wp);
                // Recorded so that PostFixWebPartProperties deletes this view later.
                TempViewGuid = targettempView.ID;
            }
            catch (Exception ex)
            {
                string s = GetRes(70119);
                LogHelper.LogInfo(s, new object[] { wp.Title, ex });
            }
        }

        /// <summary>
        /// Returns early for lists whose source generator stores its info as "file". A ViewFields
        /// node without the type attribute throws and is only logged, along with any other error.
        /// </summary>
        private static void FixViewFields(PageContext wb, SPList list, XmlDocument node, XmlNode viewFieldsNode, SPView TargetView)
        {
            try
            {


                SPS2003BaseListSourceXmlGenerator listBase = DeployerHelpers.GetListSourceXmlGenerator(wb.Web, list);

                if (listBase != null)
                {
                    if (string.Compare(listBase.SourceInfoStoreType, "file", StringComparison.InvariantCultureIgnoreCase) == 0)
                        return;
                }

                string viewType = viewFieldsNode.Attributes[GetRes(14946)].Value;
                if (!string.IsNullOrEmpty(viewType))
                {
                    if (string.Compare(viewType, GetRes(69896), true) == 0)
                    {
                        if (listBase == null)
                        {
                            LogHelper.LogInfo(GetRes(70385), new object[] { list.Title, wb.Web.Url });
                            return;
                        }

                        if (string.Compare(listBase.SourceInfoStoreType, GetRes(9112), true) == 0)
                        {
                            Version buildVersion = SPFarm.Local.BuildVersion;
                            // The extra attribute is appended only when the farm build's major
                            // version is 14.
                            if (buildVersion != null && buildVersion.Major == 14)
                            {
                                XmlAttribute attribute = node.CreateAttribute(GetRes(70301));
                                viewFieldsNode.Attributes.Append(attribute);
                                viewFieldsNode.Attributes[GetRes(70301)].Value = GetRes(46874);
                            }
                        }
                    }
                }

                // A null or empty type also returns here, because it never compares equal to the
                // resource string.
                if (string.Compare(viewType, GetRes(70280), true, System.Globalization.CultureInfo.InvariantCulture) != 0)
                    return;

                XmlAttribute typeAttribute = viewFieldsNode.OwnerDocument.CreateAttribute(GetRes(70257));
                typeAttribute.Value = GetRes(70270);
                viewFieldsNode.Attributes.Append(typeAttribute);

                string newViewXml;

                SPListTemplateType type = TargetView.ParentList.BaseTemplate;


                  // GenericList, Survey, Contacts and every unlisted template share the default
                  // snippet.
                  switch (type)
                    {
                        case SPListTemplateType.Announcements:
                            newViewXml = GetRes(70240);
                            break;
                        case SPListTemplateType.Events:
                            newViewXml = GetRes(70253);
                            break;
                        case SPListTemplateType.Tasks:
                            newViewXml = GetRes(70231);
                            break;
                        case SPListTemplateType.DiscussionBoard:
                            newViewXml = GetRes(70232);
                            break;
                        case SPListTemplateType.Links:
                            newViewXml = GetRes(70215);
                            break;
                        case SPListTemplateType.DocumentLibrary:
                            newViewXml = GetRes(70221);
                            break;
                        case SPListTemplateType.GenericList:
                        case SPListTemplateType.Survey:
                        case SPListTemplateType.Contacts:
                        default:
                            newViewXml = GetRes(70216);
                            break;
                    }
                    // Any list whose base type is DocumentLibrary, for example a picture library
                    // that fell to the default above, gets the document library snippet.
                    if (TargetView.ParentList.BaseType == SPBaseType.DocumentLibrary)
                        newViewXml = GetRes(70221);

                // The whole ViewFields content is replaced with the chosen snippet between the
                // fixed prefix and suffix strings.
                viewFieldsNode.InnerXml = GetRes(70202) + newViewXml + GetRes(69069);
               
 
            }
            catch (Exception ex) 
            {
                LogHelper.LogInfo(GetRes(68882), new object[] { list.Title, wb.Web.Url, ex });
            }
        }


        /// <summary>
        /// Renames each Field node whose mapping item records a changed source name, then drops any
        /// Field node whose resulting name is not a field of the list. With no source generator, it
        /// logs and leaves the nodes untouched.
        /// </summary>
        private static void DoMapping(PageContext wb, SPList list, XmlNode fieldsNode)
        {
            try
            {


                SPS2003BaseListSourceXmlGenerator lb = DeployerHelpers.GetListSourceXmlGenerator(wb.Web, list);



                if (lb == null)
                {

                    LogHelper.LogInfo(GetRes(70071), new object[] { list.Title, list.ID, wb.Web.Url });
                    return;
                } 


                XmlDocument doc = new XmlDocument();
                doc.LoadXml(lb.RelatedPropertyMapping);
			
			      // ToList takes a snapshot of the nodes, so removing a node inside the loop does
			      // not disturb the enumeration.
			      foreach (XmlNode node in fieldsNode.ChildNodes.Cast<XmlNode>().ToList())
                {
				// Looks up the mapping item whose Name attribute equals the node's Name. For
				// example, a field "Title2" with orgSourceName "Title2" and changedSourceName
				// "Title" is renamed to "Title".
				var corrXmlnode = doc.SelectSingleNode("mapping/items/item[@Name='"+ node.Attributes["Name"].Value +"']");
				if(corrXmlnode != null)
				{
				var attrOrgSrcName = corrXmlnode.Attributes["orgSourceName"];
				var attrChgSrcName = corrXmlnode.Attributes["changedSourceName"];
			
				if(attrOrgSrcName != null && attrChgSrcName!= null)
				{
					// The names are compared ignoring case, so names that differ only in case
					// cause no rename.
					if(string.Compare(attrOrgSrcName.Value, attrChgSrcName.Value,true) !=0)
						node.Attributes["Name"].Value = attrChgSrcName.Value;
					
				}
				}

                    // The check uses the name after any rename. In the example above, the node is
                    // removed if the list has no "Title" field.
                    if (!list.Fields.ContainsField(node.Attributes["Name"].Value))
                        node.ParentNode.RemoveChild(node);
                }
            }
            catch (Exception exx)
            {
                string s = GetRes(69988);
                LogHelper.LogInfo(s, new object[] { list.Title, wb.Web.Url, exx });
            }
        }
    }
}
