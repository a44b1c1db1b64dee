/*
 * Migrates a list-view web part in two phases. FixWebPart copies the properties, remaps the view
 * and list references through registered link lookups and, when the list resolves, reads the
 * source list XML. FixListViewXml then points the web part at a matching visible view of the
 * target list, or adds a new view and records its id in TempViewGuid. PostFixWebPartProperties,
 * called later, deletes that recorded view, reaches the web part's view through reflection and
 * rewrites field names and the toolbar in the source XML. It then copies that XML into the view
 * and saves it. TempViewGuid is instance state, so the same fixer instance has to serve both calls
 * for the added view to be removed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Publishing;
using Talnelio.Common.Net3;
using Talnelio.Common.SPS2003Handler;
using CalneNia;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public class ListViewWebPartFixer : BaseWebPartFixer
    {
        /// <summary>
        /// Property names handed to CopyAllProperties; ViewGuid is then set explicitly below, and
        /// InfoXml or ListXml is read again to build the view.
        /// </summary>
        static readonly IList<String> ListViewProperties = new List<String>() 
			{ 
				"InfoXml", "ViewGuid", "ContextualInfo:Url", "ContextualInfo:ListId", "ListXml"
			};

        public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
        {
            // Copying and the common fixes run first, so the remapped ViewGuid and ListTitle
            // written afterwards take precedence over copied values.
            CopyAllProperties(sourceWebPart, targetWebPart, ListViewProperties);

            this.FixCommonProperties(context, sourceWebPart, targetWebPart);

            // first find the view id
            Guid viewId = Guid.Empty;
            // A missing or malformed ViewGuid makes the Guid constructor throw; the empty catch
            // leaves viewId at Guid.Empty, and the view remap is then skipped.
            try
            {
                string strView = sourceWebPart.GetPropertyValue("ViewGuid");
                viewId = new Guid(strView);
            }
            catch {}
            if (viewId != Guid.Empty)
            {
                // Builds the lookup key in braced upper-case form, e.g. "{0F3C…}" rather than
                // "0f3c…".
                string strViewId = viewId.ToString("B").ToUpper();
                string strTargetList;
                bool found = WebPartUtils.TryResolveRegisteredLink(strViewId, ResourceStrings.wd(91277), out strTargetList);
                // The out value is written whether or not the lookup succeeded; a miss is only
                // reported afterwards.
                BaseWebPartFixer.SetWebPartProperty("ViewGuid", strTargetList, targetWebPart);
                if (!found) ReportNonResolvedProperty(context, targetWebPart, "ViewGuid");
            }

            string listtitle = sourceWebPart.GetPropertyValue("ListTitle");
            if (!string.IsNullOrEmpty(listtitle))
            {
                string newlisttitle;
                // On success the resolved value is parsed as the target list's Guid when
                // FixListViewXml is called below.
                bool found = WebPartUtils.TryResolveItemLink(listtitle, ResourceStrings.wd(91277), out newlisttitle);
                BaseWebPartFixer.SetWebPartProperty("ListTitle", newlisttitle, targetWebPart);
                if (found)
                {
                    string sourceInfoXml;
                    // InfoXml is preferred over ListXml; when the source has neither, the string
                    // stays empty and no view matching is attempted.
                    if (sourceWebPart.Fields.Contains("InfoXml"))
                        sourceInfoXml = sourceWebPart.GetPropertyValue("InfoXml");
                    else if (sourceWebPart.Fields.Contains("ListXml"))
                        sourceInfoXml = sourceWebPart.GetPropertyValue("ListXml");
                    else sourceInfoXml = String.Empty;
                    if (!String.IsNullOrEmpty(sourceInfoXml))
                        FixListViewXml(context, sourceInfoXml, new Guid(newlisttitle), targetWebPart, sourceWebPart.Assembly);
                }
                else
                {
                    ReportNonResolvedProperty(context, targetWebPart, "ListTitle");
                }
            }
        }

        /// <summary>
        /// Id of the view added by FixListViewXml; Guid.Empty means none was added, and
        /// PostFixWebPartProperties deletes a view only when this is set.
        /// </summary>
        private Guid tempViewGuid;

        public Guid TempViewGuid
        {
            get { return tempViewGuid; }
            set { tempViewGuid = value; }
        }

        // this method sets the web part to a matching existing view, or creates
        // a temporary view that is removed on post fix.
        private void FixListViewXml(IContext context, string InfoXml, Guid listId, System.Web.UI.WebControls.WebParts.WebPart wp, string wpAssembly)
        {
            IUtilities sputils;

            try
            {
                XmlDocument xdoc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the XML are not
                // fetched while loading.
                xdoc.XmlResolver = null;
                xdoc.LoadXml(InfoXml);

                // All attributes below are read from the first child node of the parsed document.
                XmlNode nListInfoNode = xdoc.FirstChild;
                XmlAttribute attReplacedView = nListInfoNode.Attributes["Type"];

                // A missing Type attribute defaults the view type to Html.
                SPViewCollection.SPViewType viewType = (attReplacedView != null) ? SPViewCollection.StringToSPViewType(nListInfoNode.Attributes["Type"].Value) : SPViewCollection.SPViewType.Html;

                // First, get the ReplacedViewId.
                int replacedViewId = nListInfoNode.Attributes["ReplacedViewId"] == null?
                    0 : Convert.ToInt32(nListInfoNode.Attributes["ReplacedViewId"].Value);

                // Second, get the ListMinViewVersion.
                int? replacedListMinViewVersion = null;
                // Stays null when the attribute is absent, which keeps the version-conflict flag
                // below false.
                if (nListInfoNode.Attributes["ListMinViewVersion"] != null)
                    replacedListMinViewVersion = Convert.ToInt32(nListInfoNode.Attributes["ListMinViewVersion"].Value);

                PageContext pc = context as PageContext;
                // Outside a page context nothing is matched or added, so TempViewGuid keeps its
                // previous value.
                if (pc == null) return;
                // Get the list.
                SPList papaList = pc.Web.Lists[listId];

                // The utilities implementation comes from the IoC container and decides, per list
                // base template, whether a missing ReplacedViewId is still worth matching.
                sputils = DataUtils.GetIOC<IUtilities>();
                // If there is no ReplacedViewId and the default view conflict is not handled, we should return.
                if (replacedViewId <= 0 && !sputils.HandleDefaultViewConflict((int)papaList.BaseTemplate))
                    return;

                bool found = false;
                // Example: ListMinViewVersion 2003 with ReplacedViewId 3 sets the flag, so view
                // type is ignored when matching. With ReplacedViewId 1, or with no version
                // attribute, the type must match as well.
                bool replaceViewMinVerConflict = replacedListMinViewVersion == 2003 && replacedViewId != 1;

                // A source assembly string containing this marker forces type-agnostic matching
                // regardless of version.
                if (wpAssembly.Contains("<TaskVectors>"))
                    replaceViewMinVerConflict = true;

                // Traverse the view collection to match the GUID of the view.
                foreach (SPView view in papaList.Views)
                {
                    // BaseViewID is compared as text, so replacedViewId 0 matches only views whose
                    // BaseViewID is "0"; hidden views never match.
                    if (view.Hidden || (view.BaseViewID != replacedViewId.ToString()))
                        continue;
                    if (!replaceViewMinVerConflict)
                    {
                        // Type names are compared case-insensitively against the enum name, e.g.
                        // "HTML" matches Html.
                        if (!string.Equals(view.Type, viewType.ToString(), StringComparison.CurrentCultureIgnoreCase))
                            continue;
                    }

                    // Discussion boards additionally require the view's content type id to start
                    // with the fixed prefix.
                    if (papaList.BaseTemplate == SPListTemplateType.DiscussionBoard)
                    {
                        if (!view.ContentTypeId.ToString().StartsWith("0x0102005A9589E18EC5F244881ED8E469E94DC5"))
                            continue;
                    }
                    
                    // The first qualifying view wins, and the loop stops so only one view is
                    // assigned.
                    SetWebPartProperty("ViewGuid", view.ID.ToString("B").ToUpper(), wp);
                    found = true;
                    break;
                }

                if (found)
                    return;

                // With no match, a view named by a resource prefix plus the type name is added,
                // with null fields and query, row limit 0, unpaged, not default and not personal.
                SPView newView = papaList.Views.Add(ResourceStrings.wd(95039) + viewType.ToString(), null, null, 0, false, false, viewType, false);
                SetWebPartProperty("ViewGuid", newView.ID.ToString("B").ToUpper(), wp);
                // Recorded so that PostFixWebPartProperties can delete this view later.
                TempViewGuid = newView.ID;
            }
            catch (Exception ex)
            {
                // Any failure is logged with the web part title and swallowed, so FixWebPart
                // finishes normally. Such failures include parsing errors, an unknown list id or a
                // view-add error.
                LogHelper.LogMessage(StringResources.ErrorListViewWebPartFixer, new object[] { wp.Title, ex });
            }
        }

        /// <summary>
        /// Renames the field nodes under nNewFields using the target generator's property mapping,
        /// then drops fields the target list lacks. It edits the nodes in place, so the caller's
        /// document changes.
        /// </summary>
        private static void FixReplaceViewFields(PageContext pageContext, SPList targetList, XmlNode nNewFields)
        {
            try
            {
                SPS2003BaseListSourceXmlGenerator targetListXmlGen = SharePointHelper.GetListSourceGenerator(pageContext.Web, targetList);
                if (targetListXmlGen == null)
                {
                    LogHelper.LogMessage(StringResources.ErrorListViewWebPartFixerNullXmlGenerator,
                        new object[] { targetList.Title, targetList.ID, pageContext.Web.Url });
                    return;
                }

                XmlDocument xmlPatchMap = new XmlDocument();
                xmlPatchMap.LoadXml(targetListXmlGen.RelatedPropertyMapping);

                // Children are snapshotted first because removing nodes from the live ChildNodes
                // list while enumerating it would disturb the iteration.
                List<XmlNode> fields = new List<XmlNode>();
                foreach (XmlNode nField in nNewFields.ChildNodes)
                    fields.Add(nField);

                foreach (XmlNode nField in fields)
                {
                    // Match the new fields to the old.
                    XmlNode nPatchNode = xmlPatchMap.SelectSingleNode("PropertyMapping/Pair[@Source = '" + nField.Attributes["Name"].Value + "']");
                    // Example: a Pair with Source "Title" and Target "LinkTitle" renames the field
                    // to LinkTitle; when Source and Target differ only by case, the name is left
                    // alone.
                    if (nPatchNode != null)
                    {
                        XmlAttribute attOldType = nPatchNode.Attributes["Source"];
                        XmlAttribute attNewType = nPatchNode.Attributes["Target"];
                        if (attOldType != null && attNewType != null)
                        {
                            if (String.Compare(attOldType.Value, attNewType.Value, true) != 0)
                            {
                                nField.Attributes["Name"].Value = attNewType.Value;
                            }
                        }
                    }
                    // if the field doesn't exist in the target, remove it to avoid errors
                    if (!targetList.Fields.ContainsField(nField.Attributes["Name"].Value))
                    {
                        nField.ParentNode.RemoveChild(nField);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the caller continues to the toolbar fix.
                LogHelper.LogMessage(StringResources.ErrorListViewFixReplaceViewFields, new object[] { targetList.Title, pageContext.Web.Url, ex });
            }
        }

        /// <summary>
        /// Rewrites the toolbar node of the list definition in place, based on the generator's
        /// store type, the farm build and the temporary view's list template.
        /// </summary>
        private static void FixEvents(PageContext pageContext, SPList targetList, XmlDocument docDefinition, XmlNode nEventHandlers, SPView tempView)
        {
            SPListTemplateType sourceListTemplateType = SPListTemplateType.InvalidType;

            try
            {
                SPS2003BaseListSourceXmlGenerator targetListXmlGen = SharePointHelper.GetListSourceGenerator(pageContext.Web, targetList);
                // When the generator's store type equals this resource value, the toolbar is left
                // untouched.
                if (targetListXmlGen != null && string.Compare(targetListXmlGen.SourceInfoStoreType, ResourceStrings.wd(32531), StringComparison.InvariantCultureIgnoreCase) == 0)
                    return;

                // The Type attribute must be present; if it is missing, the null dereference is
                // caught and logged below.
                string wpToolType = nEventHandlers.Attributes["Type"].Value;
                if (!string.IsNullOrEmpty(wpToolType) && string.Compare(wpToolType, ResourceStrings.wd(95272), true) == 0)
                {
                    if (targetListXmlGen == null)
                    {
                        LogHelper.LogMessage(StringResources.ErrorListViewFixEventsNullXmlGenerator, new object[] { targetList.Title, pageContext.Web.Url });
                        return;
                    }

                    if (string.Compare(targetListXmlGen.SourceInfoStoreType, "document", true) == 0)
                    {
                        Version version = Microsoft.SharePoint.Administration.SPFarm.Local.BuildVersion;
                        // Only on a farm whose build major version is 14 does a document store
                        // type get the extra version attribute appended.
                        if (version != null && version.Major == 14)
                        {
                            XmlAttribute versionAttribute = docDefinition.CreateAttribute(ResourceStrings.wd(95653));
                            nEventHandlers.Attributes.Append(versionAttribute);
                            nEventHandlers.Attributes[ResourceStrings.wd(95653)].Value = ResourceStrings.wd(7581);
                        }
                    }
                }

                // Only "standard" toolbars, in any casing, are rebuilt; others return after the
                // optional version attribute.
                if (string.Compare(wpToolType, "standard", true, CultureInfo.InvariantCulture) != 0)
                    return;

                XmlAttribute addContentType = nEventHandlers.OwnerDocument.CreateAttribute("AddContentType");
                addContentType.Value = ResourceStrings.wd(95674);
                nEventHandlers.Attributes.Append(addContentType);

                string type;
                sourceListTemplateType = tempView.ParentList.BaseTemplate;
                // The template picks the toolbar type, e.g. Announcements gives "Announcements".
                // Any template not listed falls back to "Standard".
                switch (sourceListTemplateType)
                {
                    case SPListTemplateType.DocumentLibrary:
                        type = "Standard";
                        break;
                    case SPListTemplateType.Links:
                        type = ResourceStrings.wd(95587);
                        break;
                    case SPListTemplateType.Announcements:
                        type = "Announcements";
                        break;
                    case SPListTemplateType.Events:
                        type = ResourceStrings.wd(95637);
                        break;
                    case SPListTemplateType.Tasks:
                        type = ResourceStrings.wd(95635);
                        break;
                    case SPListTemplateType.DiscussionBoard:
                        type = ResourceStrings.wd(95640);
                        break;
                    case SPListTemplateType.GenericList:
                    case SPListTemplateType.Survey:
                    case SPListTemplateType.Contacts:
                    default:
                        type = "Standard";
                        break;
                }

                // Any list whose base type is a document library gets "Standard", overriding the
                // template choice above.
                if (tempView.ParentList.BaseType == SPBaseType.DocumentLibrary)
                {
                    type = "Standard";
                }

                // Replaces all child nodes with a single Toolbar element; attributes appended to
                // nEventHandlers itself remain.
                nEventHandlers.InnerXml = "<Toolbar Type=\"" + type + "\" />";
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage(StringResources.ErrorListViewWebPartFixerFixEvents,
                    new object[] { targetList.Title, pageContext.Web.Url, ex });
            }
        }

        /// <summary>
        /// This method should be called in the post fix.
        /// </summary>
        /// <param name="context">Context</param>
        /// <param name="srcWebPart">Target web part in the source format.</param>
        /// <param name="targetWebPart">Target web part.</param>
        public override void PostFixWebPartProperties(IContext context, TzSPWebPart srcWebPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
        {
            PageContext pageContext = context as PageContext;
            if (pageContext == null)
                return;

            try
            {
                IUtilities sputils = DataUtils.GetIOC<IUtilities>();
                string strListName = sputils.ListNameFromWebPart(srcWebPart, targetWebPart);
                SPList targetList = pageContext.Web.Lists[new Guid(strListName)];
                // Removes the view added during FixListViewXml before the web part's own view is
                // rebuilt; the recorded id is not cleared.
                if (TempViewGuid != Guid.Empty)
                    targetList.Views.Delete(TempViewGuid);

                XmlDocument docDefinition = new XmlDocument();
                docDefinition.XmlResolver = null;
                // Sources of the ListViewWebPart type carry their definition in ListXml, others in
                // InfoXml.
                if (string.Compare(srcWebPart.Type, typeof(Microsoft.SharePoint.WebPartPages.ListViewWebPart).FullName, StringComparison.InvariantCulture) == 0)
                    docDefinition.LoadXml(srcWebPart.GetPropertyValue("ListXml"));
                else
                    docDefinition.LoadXml(srcWebPart.GetPropertyValue("InfoXml"));

                XmlNode nListInfo = docDefinition.FirstChild;
                // An empty root element means there is nothing to copy into the view, so no view
                // is changed.
                if (!string.IsNullOrEmpty(nListInfo.InnerXml))
                {
                    SPView tempView;
                   
                    MethodInfo miEnsureViewFields = null;
                    // The view is obtained in three tiers: the non-public TempView property, then
                    // invoking EnsureViewFields and reading the m_spView field, then looking the
                    // view up by the id from the utilities.
                    try
                    {
                        // Try to get the temp view from the web part.
                        tempView = targetWebPart.GetType().GetProperty("TempView", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(targetWebPart, null) as SPView;
                    }
                    catch
                    {
                        try
                        {
                            miEnsureViewFields = targetWebPart.GetType().GetMethod("EnsureViewFields", BindingFlags.NonPublic | BindingFlags.Instance);
                            miEnsureViewFields.Invoke(targetWebPart, new object[0]);
                            tempView = targetWebPart.GetType().GetField("m_spView", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(targetWebPart) as SPView;
                        }
                        catch
                        {
                            tempView = targetList.Views[new Guid(sputils.TargetViewId(srcWebPart, targetWebPart))];
                        }
                    }

                    // Forces the view to load its field XML before the non-public Fields property
                    // is read and overwritten.
                    tempView.GetType().InvokeMember("EnsureViewFields", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod, null, tempView, null);
                    XmlNode nNewFieldsItem = tempView.GetType().GetProperty("Fields", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tempView, null) as XmlNode;
                    if (null != nNewFieldsItem)
                    {
                        XmlNode nODataFormSet = nListInfo.SelectSingleNode("ODataFormSet");
                        // Field nodes are fixed in docDefinition itself, so the renamed fields end
                        // up in the XML copied below.
                        FixReplaceViewFields(pageContext, targetList, nODataFormSet);

                        // Toolbar failures are logged separately so the view is still updated with
                        // the field fixes.
                        try
                        {
                            XmlNode nToolbar = nListInfo.SelectSingleNode("Toolbar");
                            FixEvents(pageContext, targetList, docDefinition, nToolbar, tempView);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogMessage("EventHandler error: {0}, Error:{1}", new object[] { targetWebPart.Title, ex });
                        }
                        
                        // The view's field XML is replaced by the whole inner XML of the source
                        // list info, including the rewritten fields and toolbar.
                        nNewFieldsItem.InnerXml = nListInfo.InnerXml;

                        tempView.Update();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other failure is logged with the web part title and swallowed, leaving the
                // view as it was.
                LogHelper.LogMessage("ListView web part cannot be created : {0}, Error:{1}", 
                            new object[] { targetWebPart.Title, ex });
            }
        }
    }
}
