/*
 * Moves a list view web part onto a target web part. FixWebPart copies its properties, remaps the
 * view schema id and the embedded list id through FixerFactory, and then picks or creates a view
 * on the resolved list. If no existing visible view fits, a new view is added and its id is kept
 * in TempViewGuid. PostFixWebPartProperties deletes that view when TempViewGuid is set, so it
 * depends on FixWebPart having run first on the same instance. It then reaches the target part's
 * view through non-public reflection, adjusts the source view XML against the target list, copies
 * it into the view schema and saves. Failures in the list and view steps are logged instead of
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Publishing.WebControls;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebPartPages;

using CalneNia;
using Talnelio.Common;
using Talnelio.Common.SPS2003Handler;
using System.Reflection;


namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    /// <summary>
    /// Implementing ListViewWebPart Fixers.
    /// </summary>
    public class ListViewWebPartFixer : BaseWebPartFixer
    {
        /// <summary>
        /// Five property keys handed to CopyAllProperties along with the source and target parts.
        /// Keys 69890 and 69918 are also the keys read as view XML below, and 71241 is the key the
        /// chosen view id is written to.
        /// </summary>
        private static readonly IList<string> spListRespectingKeys = new List<string>()
        {
            StringTable.GetString(69890),
            StringTable.GetString(71241),
            StringTable.GetString(75244),
            StringTable.GetString(75235),
            StringTable.GetString(69918)
        };

        /// <summary>
        /// Id of the view that HandlerListPriorHandle adds when no existing view matched. It stays
        /// Guid.Empty otherwise, and PostFixWebPartProperties deletes a view only when this is
        /// non-empty.
        /// </summary>
        private Guid tempViewGuid;

        public Guid TempViewGuid
        {
            get { return tempViewGuid; }
            set { tempViewGuid = value; }
        }

        #region Implementation of IWebPartFixer

        /// <summary>
        /// Steps run in this order: bulk copy, common fixes, view schema id remap, then embedded
        /// list remap with view selection.
        /// </summary>
        public override void FixWebPart(                              
                              IContext context,
                              global::Talnelio.Common.SPS2003Handler.TzSPWebPart sourceWebPart,
                              System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart, spListRespectingKeys);

            FixCommonProperties(context,sourceWebPart,targetWebPart);
            string randomGuid;
            Guid viewSchemaId = Guid.Empty;
            // Any failure while reading or parsing leaves viewSchemaId at Guid.Empty, which skips
            // the remap below.
            try
            {
                randomGuid = sourceWebPart.GetPropertyValue(StringTable.GetString(61511));
                viewSchemaId = new Guid(randomGuid);
            }
            catch { /* throws if string is not a valid guid*/}
            if (viewSchemaId != Guid.Empty)
            {
                // Brings the id to one upper-case text form before lookup, so source values that
                // differ only in case are looked up alike.
                randomGuid = viewSchemaId.ToString(StringTable.GetString(31410)).ToUpper();
                string newGuid;
                bool fixResult = FixerFactory.ResolveViewId(randomGuid, StringTable.GetString(75182), out newGuid);
                // The property is written even when resolution fails, using whatever newGuid came
                // back; the failure is also reported.
                BaseWebPartFixer.SetWebPartProperty(StringTable.GetString(61511), newGuid, targetWebPart);
                if (!fixResult)
                {
                    ReportNonResolvedProperty(context, targetWebPart, StringTable.GetString(61511));
                }
            }

            //
            // LIST - PRIOR HANDLE
            //
            string listEmbeded = sourceWebPart.GetPropertyValue(StringTable.GetString(73496));
            // An absent or empty embedded list id leaves the list property as copied and skips
            // view selection.
            if (!string.IsNullOrEmpty(listEmbeded))
            {
                string newListLookID;
                bool hasListLookupID = FixerFactory.ResolveListId(listEmbeded, StringTable.GetString(75182), out newListLookID);

                // As above, the list property is written whether or not the id resolved.
                BaseWebPartFixer.SetWebPartProperty(StringTable.GetString(73496), newListLookID, targetWebPart);
                if (hasListLookupID)
                {   // Apply the list prior handle operation
                    string viewXml = string.Empty;
                    // View XML comes from key 69890 when the source has that field, otherwise from
                    // 69918. If neither is present or the value is empty, no view is chosen.
                    if (sourceWebPart.Fields.Contains(StringTable.GetString(69890)))
                    {
                        viewXml = sourceWebPart.GetPropertyValue(StringTable.GetString(69890));
                    }
                    else if (sourceWebPart.Fields.Contains(StringTable.GetString(69918)))
                    {
                        viewXml = sourceWebPart.GetPropertyValue(StringTable.GetString(69918));
                    }
                    if (!string.IsNullOrEmpty(viewXml))
                    {
                        // Only reached after ResolveListId succeeded; the resolved text is parsed
                        // as the target list's Guid here.
                        HandlerListPriorHandle(
                                        context,
                                        viewXml,
                                        new Guid(newListLookID),
                                        targetWebPart,
                                        sourceWebPart.Assembly);
                    }
                }
                else
                {
                    ReportNonResolvedProperty(context, targetWebPart, StringTable.GetString(73496));
                }
            }
        }

        /// <summary>
        /// Reads the type, base view id and template attributes from the source view XML. It then
        /// takes the first non-hidden view on the target list that has the same BaseViewID, the
        /// same type unless any type is allowed, and for discussion boards a content type id with a
        /// fixed prefix. That view's id goes into property 71241; if none fits, a new view is added
        /// and recorded in TempViewGuid. Any exception is logged with the part's title.
        /// </summary>
        void HandlerListPriorHandle(
                            IContext ctx,
                            string viewXml,
                            Guid newListLookID,
                            System.Web.UI.WebControls.WebParts.WebPart targetWebPart,
                            string sourceImplPackage)
        {
            IUtilities utils = null;
            try
            {
                XmlDocument viewXmlDoc = new XmlDocument();
                viewXmlDoc.LoadXml(viewXml);
                // Attributes are read from the document's first node, so the view element has to
                // come first in the XML.
                XmlNode viewXmlNode = viewXmlDoc.FirstChild;
                SPViewCollection.SPViewType viewType;
                // A missing type attribute defaults to SPViewType.Html.
                if (viewXmlNode.Attributes[StringTable.GetString(15511)] != null)
                    viewType = SPViewCollection.StringToSPViewType(viewXmlNode.Attributes[StringTable.GetString(15511)].Value);
                else
                    viewType = SPViewCollection.SPViewType.Html;
                // BaseViewID defaults to 0 when absent. A non-numeric value throws
                // FormatException, which is caught and logged below.
                int viewBaseViewID = 0;
                if (viewXmlNode.Attributes[StringTable.GetString(71180)] != null)
                    viewBaseViewID = Convert.ToInt32(viewXmlNode.Attributes[StringTable.GetString(71180)].Value);
                int? custTemplate = null;
                if (viewXmlNode.Attributes[StringTable.GetString(71175)] != null)
                    custTemplate = Convert.ToInt32(viewXmlNode.Attributes[StringTable.GetString(71175)].Value);

                PageContext outContext = ctx as PageContext;
                // For contexts other than PageContext, the method ends without setting any view
                // id.
                if (outContext == null)
                    return;
                SPList spList = outContext.Web.Lists[newListLookID];
                utils = DataUtils.GetIOC<IUtilities>();
                // With no positive BaseViewID, IUtilities decides from the list's template whether
                // to continue; false leaves the view property as copied.
                if (viewBaseViewID <= 0 && !utils.HandleDefaultViewConflict((int)spList.BaseTemplate))
                    return;

                bool spViewFinded = false;
                // Example: custTemplate 2003 with BaseViewID 3 sets anyViewType true and skips the
                // type comparison. BaseViewID 1, or a missing template, keeps the type check. A
                // source assembly name containing entry 71279 also sets it to true.
                bool anyViewType = custTemplate == 2003 && viewBaseViewID != 1;
                if (sourceImplPackage.Contains(StringTable.GetString(71279)))
                    anyViewType = true;
                foreach (SPView spView in ((SPBaseCollection)spList.Views))
                {
                    if (spView.Hidden)
                        continue;
                    else if (!(spView.BaseViewID == viewBaseViewID.ToString()))
                        continue;
                    if (!anyViewType
                        && !(string.Equals(spView.Type, viewType.ToString(), StringComparison.CurrentCultureIgnoreCase)))
                        continue;

                    // For discussion boards, a view also needs a content type id starting with
                    // entry 71280.
                    if (spList.BaseTemplate == SPListTemplateType.DiscussionBoard)
                    {
                        if (!spView.ContentTypeId.ToString().StartsWith(StringTable.GetString(71280)))
                            continue;
                    }
                    // The id is formatted and upper-cased the same way as the schema id in
                    // FixWebPart.
                    BaseWebPartFixer.SetWebPartProperty(StringTable.GetString(71241), (spView.ID).ToString(StringTable.GetString(31410)).ToUpper(), targetWebPart);
                    spViewFinded = true;
                    break;
                }
                if (!spViewFinded)
                {
                    // The new view's name is entry 71234 followed by the type name (for example
                    // the prefix plus "Html"). It has no field list or query, row limit 0, and is
                    // not paged, not default and not personal.
                    SPView newspView = spList.Views.Add(
                        StringTable.GetString(71234) + viewType.ToString(), null, null, 0, false, false, viewType, false);
                    BaseWebPartFixer.SetWebPartProperty(StringTable.GetString(71241), (newspView.ID).ToString(StringTable.GetString(31410)).ToUpper(), targetWebPart);
                    // Recorded so that PostFixWebPartProperties can delete this view later.
                    TempViewGuid = newspView.ID;
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(
                                StringTable.GetString(71262),
                                new object[] { targetWebPart.Title, ex });
            }
        }

        /// <summary>
        /// Works on the source view-fields node. For each child it looks up a mapping node in the
        /// generator's RelatedPropertyMapping XML by the child's attribute 9187. If the mapping's
        /// 2244 attribute differs from its 2267 attribute, the child is renamed to the 2244 value.
        /// Then any child whose resulting name is not a field of the target list is removed.
        /// </summary>
        static void HandlerListGeneralAndUnknownToVisible(PageContext outContext, SPList spList, XmlNode viewXmlNode)
        {
            try
            {
                CalneNia.SPS2003BaseListSourceXmlGenerator xmlGenerator = SharePointHelper.GetBaseListGenerator(outContext.Web, spList);
                // Without a generator the node is logged and left unchanged.
                if (xmlGenerator == null)
                {
                    LogHelper.LogInfo(StringTable.GetString(71566), new object[] { spList.Title, spList.ID, outContext.Web.Url });
                    return;
                }
                 
                XmlDocument gnXmlDoc = new XmlDocument();
                gnXmlDoc.LoadXml(xmlGenerator.RelatedPropertyMapping);
                // The children are copied to a list first, so removing entries inside the loop
                // does not disturb the enumeration.
                foreach (XmlNode viewEntry in viewXmlNode.ChildNodes.Cast<XmlNode>().ToList())
                {
                    // An entry without attribute 9187 throws here; the catch below then stops
                    // processing the remaining entries.
                    XmlNode mapNode = gnXmlDoc.SelectSingleNode(StringTable.GetString(77219) + viewEntry.Attributes[StringTable.GetString(9187)].Value + StringTable.GetString(2081));
                    if (mapNode != null)
                    {
                        XmlAttribute mapAttr = mapNode.Attributes[StringTable.GetString(2267)];
                        XmlAttribute attr = mapNode.Attributes[StringTable.GetString(2244)];
                        if (mapAttr != null)
                        {
                            // The entry is renamed only when both attributes exist and differ
                            // ignoring case; a mapping pair of "A" and "a" leaves the name as it
                            // is.
                            if (attr!=null
                                && string.Compare(mapAttr.Value, attr.Value, true) != 0)
                            {
                                viewEntry.Attributes[StringTable.GetString(9187)].Value = attr.Value;
                            }
                        }
                    }
                    // The field check uses the name after any rename.
                    if (!spList.Fields.ContainsField(viewEntry.Attributes[StringTable.GetString(9187)].Value))
                        viewEntry.ParentNode.RemoveChild(viewEntry);
                }

            }
            catch (Exception ex)
            {
                // Entries already renamed or removed before an exception stay changed in the
                // caller's document.
                LogHelper.LogInfo(StringTable.GetString(71647), new object[] { spList.Title, outContext.Web.Url, ex });
            }
        }

        /// <summary>
        /// Receives the source query node. It returns early when a generator exists and its store
        /// type equals entry 6093. Style 71539 may add attribute 70904; style 70899 adds attribute
        /// 70860 and replaces the node's content with one field reference chosen by list template.
        /// </summary>
        static void HandlerViewXmlToVisible(PageContext outContext, SPList spList, XmlDocument sourceViewXmlDoc, XmlNode spWebPartViewFields, SPView spView)
        {
            SPListTemplateType spCurrentListTemplateType;

            try
            {
                CalneNia.SPS2003BaseListSourceXmlGenerator xmlGenerator = SharePointHelper.GetBaseListGenerator(outContext.Web, spList);
                if (xmlGenerator != null
                    && 0 == string.Compare(xmlGenerator.SourceInfoStoreType, StringTable.GetString(6093), StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }
                
                // A missing style attribute throws here, and the exception is caught and logged
                // below.
                string viewStyle = spWebPartViewFields.Attributes[StringTable.GetString(15511)].Value;
                if (!string.IsNullOrEmpty(viewStyle))
                {
                    if (string.Compare(viewStyle, StringTable.GetString(71539), true) == 0)
                    {
                        // A null generator only counts as an error on this branch; the early
                        // return above needs a non-null generator.
                        if (null == xmlGenerator)
                        {
                            LogHelper.LogInfo(StringTable.GetString(71500), new object[] { spList.Title, outContext.Web.Url });
                            return;
                        }                        
                        if (string.Compare(xmlGenerator.SourceInfoStoreType, StringTable.GetString(9699), true) == 0)
                        {
                            System.Version spFarmVersion = SPFarm.Local.BuildVersion;
                            // Applies only when the local farm's build has major version 14.
                            if (null != spFarmVersion && 14 == spFarmVersion.Major)
                            {
                                XmlAttribute newAttribute = sourceViewXmlDoc.CreateAttribute(StringTable.GetString(70904));
                                spWebPartViewFields.Attributes.Append(newAttribute);
                                spWebPartViewFields.Attributes[StringTable.GetString(70904)].Value = StringTable.GetString(45409);
                            }
                        }
                    }
                }

                // This check is independent of the one above; a null or different style skips it.
                if (string.Compare(viewStyle, StringTable.GetString(70899), true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                {
                    XmlAttribute newAttribute = spWebPartViewFields.OwnerDocument.CreateAttribute(StringTable.GetString(70860));
                    newAttribute.Value = StringTable.GetString(70853);
                    spWebPartViewFields.Attributes.Append(newAttribute);
                    spCurrentListTemplateType = spView.ParentList.BaseTemplate;

                    string viewFieldName;
                    // Picks the field name for the list's template; templates not listed here use
                    // entry 70707.
                    switch (spCurrentListTemplateType)
                    {
                        case SPListTemplateType.Announcements:
                            viewFieldName = StringTable.GetString(70875);
                            break;

                        case SPListTemplateType.Events:
                            viewFieldName = StringTable.GetString(70696);
                            break;

                        case SPListTemplateType.Tasks:
                            viewFieldName = StringTable.GetString(70702);
                            break;

                        case SPListTemplateType.DiscussionBoard:
                            viewFieldName = StringTable.GetString(70691);
                            break;

                        case SPListTemplateType.Links:
                            viewFieldName = StringTable.GetString(70718);
                            break;

                        case SPListTemplateType.DocumentLibrary:
                            viewFieldName = StringTable.GetString(70664);
                            break;

                        default:
                            viewFieldName = StringTable.GetString(70707);
                            break;
                    }

                    // A document library base type overrides the template choice, for example a
                    // custom library template that fell to the default case.
                    if (spView.ParentList.BaseType == SPBaseType.DocumentLibrary)
                        viewFieldName = StringTable.GetString(70664);

                    // Replaces the node's entire inner XML with a single built element.
                    spWebPartViewFields.InnerXml = StringTable.GetString(70657) + viewFieldName + StringTable.GetString(68488);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.GetString(68457), new object[] { spList.Title, outContext.Web.Url, ex });
            }
        }

        /// <summary>
        /// Runs after FixWebPart. It removes the temporary view, loads the source view XML, gets
        /// the target's SPView, adjusts its fields and query nodes, copies the XML into the view
        /// schema and calls Update. Any exception is logged with the part's title.
        /// </summary>
        public override void PostFixWebPartProperties(
            IContext context,
           global::Talnelio.Common.SPS2003Handler.TzSPWebPart srcWebPart,
           System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
        {
            string templateListId_;
            SPList spList;
            SPView view = null;
            object[] invokeArguments = null;

            PageContext outContext = context as PageContext;
            if (outContext == null)
                return;
            try
            {
                IUtilities utils = DataUtils.GetIOC<IUtilities>();
                // A list id that is not a valid Guid throws, and the outer catch logs it.
                templateListId_ = utils.ListNameFromWebPart(srcWebPart, targetWebPart);
                spList = outContext.Web.Lists[(new Guid(templateListId_))];
                // The view added by HandlerListPriorHandle is deleted before the part's own view
                // is edited.
                if (TempViewGuid != Guid.Empty)
                {
                    spList.Views.Delete(TempViewGuid);
                }

                XmlDocument viewSourceXmlDoc = new XmlDocument();
                // Source type 14281 (exact, case-sensitive match) reads key 69918; any other type
                // reads 69890. This choice is made by type, not by which field exists as in
                // FixWebPart.
                if (string.Compare(srcWebPart.Type, StringTable.GetString(14281), StringComparison.InvariantCulture) == 0)
                    viewSourceXmlDoc.LoadXml(srcWebPart.GetPropertyValue(StringTable.GetString(69918)));
                else
                    viewSourceXmlDoc.LoadXml(srcWebPart.GetPropertyValue(StringTable.GetString(69890)));
                XmlNode viewSourceNode = viewSourceXmlDoc.FirstChild;
                // An empty view element leaves the view schema as it is.
                if (string.IsNullOrEmpty(viewSourceNode.InnerXml))
                    return;

                // Three fallbacks find the view. First the non-public property 45538. If that
                // throws, invoke the non-public method 69996 and read the field 69991. If that
                // throws too, look the view up by IUtilities.TargetViewId. A property that returns
                // null does not throw, so the fallbacks are skipped.
                try
                {
                    view = targetWebPart.GetType().GetProperty(StringTable.GetString(45538), BindingFlags.Instance | BindingFlags.NonPublic).GetValue(targetWebPart, null) as SPView;
                }
                catch
                {
                    try
                    {
                        MethodInfo ensureViewMethod = targetWebPart.GetType().GetMethod(StringTable.GetString(69996), BindingFlags.Instance | BindingFlags.NonPublic);
                        invokeArguments = new object[0];
                        ensureViewMethod.Invoke(targetWebPart, invokeArguments);
                        view = targetWebPart.GetType().GetField(StringTable.GetString(69991), BindingFlags.Instance | BindingFlags.NonPublic).GetValue(targetWebPart) as SPView;
                    }
                    catch
                    {
                        view = spList.Views[new Guid(utils.TargetViewId(srcWebPart, targetWebPart))];
                    }
                }

                // Calls non-public method 70012 on the view before its schema node is read through
                // non-public property 69959.
                view.GetType().InvokeMember(StringTable.GetString(70012),
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod,
                    null, view, null);
                XmlNode schemaAsXmlNode = view.GetType().GetProperty(StringTable.GetString(69959),
                    BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view, null) as XmlNode;
                if (null == schemaAsXmlNode)
                    return;

                // The field node is edited in place inside viewSourceXmlDoc, so its changes are
                // carried into the copy below.
                XmlNode viewFields = viewSourceNode.SelectSingleNode(StringTable.GetString(69980));
                HandlerListGeneralAndUnknownToVisible(outContext, spList, viewFields);
                // Kept in its own try, so a failure while adjusting the query is logged and the
                // schema copy still happens.
                try
                {
                    XmlNode query = viewSourceNode.SelectSingleNode(StringTable.GetString(71357));
                    HandlerViewXmlToVisible(outContext, spList, viewSourceXmlDoc, query, view);
                }
                catch (Exception ex)
                {
                    LogHelper.LogInfo(StringTable.GetString(71323), new object[] { targetWebPart.Title, ex });
                }
                // Replaces the view schema's content with the adjusted source XML as a whole.
                schemaAsXmlNode.InnerXml = viewSourceNode.InnerXml;

                view.Update();
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(
                                StringTable.GetString(71367),
                                new object[] { targetWebPart.Title, ex });
            }
        }

        #endregion
    }
}
