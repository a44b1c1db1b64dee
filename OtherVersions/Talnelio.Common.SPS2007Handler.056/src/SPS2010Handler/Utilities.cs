/*
 * Adapts SharePoint server APIs to the IUtilities interface for one product version. Its methods
 * read a list template's schema through reflection, turn validation exceptions into text, rewrite
 * SharePoint assembly names to version 15, write a managed-metadata field's settings into XML,
 * list and create taxonomy terms, and set taxonomy and business-data values on items. Others
 * toggle web part view flags, read or change publishing navigation, reorder the quick launch and
 * collect metadata default values. The methods share no state beyond three constants. Methods that
 * open webs through SharePointHelper dispose them in finally blocks, and many log and swallow
 * errors, returning an empty or default result.
 */
using Microsoft.Office.DocumentManagement;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Publishing.Navigation;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.WebPartPages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using Talnelio.Common.Logging;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler;

namespace Talnelio.Common.SPS2010Handler
{
    /// <summary>
    /// Holds no instance data, so one instance can serve any number of calls; version-dependent
    /// answers such as GetSPMajorVersion and FeatureIsCompatible are fixed here.
    /// </summary>
    public class Utilities :IUtilities
    {
        /// <summary>
        /// ModifyViewFlags ORs this bit into a list web part's ViewFlags or masks it out with its
        /// complement.
        /// </summary>
        private const SPViewFlags OrderedViewFlag = (SPViewFlags)0x400000;
        /// <summary>
        /// FixRecurrenceOnCalenderView ORs this bit into every list web part on a view page.
        /// </summary>
        private const SPViewFlags RecurrenceRowsetViewFlag = (SPViewFlags)0x2000;
        /// <summary>
        /// AddtoQuickLaunch passes this heading to AddToQuickLaunch.
        /// </summary>
        private const SPQuickLaunchHeading QuickLaunchHeadingId = (SPQuickLaunchHeading)1026;

        /// <summary>
        /// Loads a list template schema from a farm feature by building a relative path from the
        /// feature's TemplateFolder and listName. For example, folder "F" and listName "Tasks" give
        /// "ListTemplates/F/Tasks.xml". A non-public schema manager resolves that path for the
        /// given locale.
        /// </summary>
        public XmlDocument RetrieveFeatureListTemplateSchemaXml(Guid featureId, string listName, uint lcid)
        {
            var featureDef = SPFarm.Local.FeatureDefinitions[featureId];
            try
            {
                // The manager type is non-public, so it is found by name in the assembly that
                // defines the feature definition; Assembly.GetType returns null for an unknown
                // name, and the call below then throws a NullReferenceException that is not caught
                // here.
                var xmlManagerTypeName = featureDef.GetType().Assembly.GetType("Microsoft.SharePoint.FeatureDefinition_XmlSchemaManager");
                // TemplateFolder is also non-public, so it is read with NonPublic | Instance
                // binding.
                var folder = featureDef.GetType().GetProperty("TemplateFolder", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(featureDef, null);
                var schemaPath = "ListTemplates/"+folder+"/"+listName+".xml";
                // The culture is built from lcid with useUserOverride false, so local user
                // settings don't alter it; the 'as' cast yields null if the call returns anything
                // other than an XmlDocument.
                return xmlManagerTypeName.InvokeMember("RetrieveSchemaDocument", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod, null, featureDef, new object[] { schemaPath, featureDef, new System.Globalization.CultureInfo((int)lcid, false) }) as XmlDocument;
            }
            catch (TargetInvocationException ex)
            {
                // Reflection wraps the callee's error in TargetInvocationException; rethrowing
                // InnerException hands callers the real error, though its stack trace now starts
                // here.
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// Returns true only for SPListDataValidationException, with the item failure first and
        /// each field failure on its own line. Item message "X" plus field "Title" failing with
        /// "Required" gives "List item failure. Error message: X. \nField Name: Title. Error:
        /// Required". Any other exception returns false with an empty message.
        /// </summary>
        public bool HandleListDataValidationException(Exception errException, out string validationMessage)
        {
            // An out parameter must be set on every path, and an empty string is what
            // non-validation exceptions report.
            validationMessage = string.Empty;
            try
            {
                
                if (errException is SPListDataValidationException)
                {
                    var ex = errException as SPListDataValidationException;
                    SPListDataValidationException.SPFailure itemFailure = ex.ItemFailure;

                    // ItemFailure and FieldFailures are checked separately, so either may be
                    // missing while the other still adds text.
                    if (null != itemFailure)
                    {
                        LogHelper.LogInfo("Validation Exception Type: {0} Name: {1} Message: {2}",
                            new object[] { itemFailure.ValidationType.ToString(), itemFailure.Name, itemFailure.Message });
                        validationMessage = string.Format("List item failure. Error message: {0}. ", itemFailure.Message);
                    }
                    if (ex.FieldFailures != null)
                    {
                        foreach (SPListDataValidationException.SPFailure fi in ex.FieldFailures)
                        {
                            LogHelper.LogInfo("Validation Exception Type: {0} Name: {1} Message: {2}",
                                new object[] { fi.ValidationType.ToString(), fi.Name, fi.Message });
                            // Appended with +=, so with no item failure the text begins with a
                            // newline.
                            validationMessage += string.Format("\nField Name: {0}. Error: {1}", fi.Name, fi.Message);
                        }
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                // A failure while formatting is logged and the method returns false, with
                // validationMessage left as built so far.
                LogHelper.LogInfo("Error while handling list data validation exception: {0}", new object[] { ex });
            }
            return false;
        }

        /// <summary>
        /// A new list on each read, so a caller that changes it can't affect later callers; it
        /// holds only the content type field id.
        /// </summary>
        public List<Guid> SpecialFieldsToBeModified
        {
            get { return new List<Guid> { SPBuiltInFieldId.ContentType }; }
        }
        /// <summary>
        /// For SharePoint assemblies the 'Version' parameter is replaced with '15.0.0.0'.
        /// </summary>
        public string GetCurrentQualifiedAssemblyName(string assemblyName)
        {
            // Parsing the display name throws for a malformed assembly name, and that error
            // reaches the caller.
            var assemblyfullName = new AssemblyName(assemblyName);
            // The case-insensitive prefix test also matches names such as
            // Microsoft.SharePoint.Publishing; names without the prefix come back unchanged.
            if (assemblyfullName.Name.StartsWith("Microsoft.SharePoint", StringComparison.InvariantCultureIgnoreCase))
            {
                if (assemblyfullName.Version != null)
                {
                    if (assemblyfullName.Version.ToString() != "15.0.0.0")
                    {
                        assemblyName = assemblyName.Replace(assemblyfullName.Version.ToString(), "15.0.0.0");
                    }
                }
                else
                {
                    assemblyName += ", Version=15.0.0.0";
                }
            }
            return assemblyName;
        }
        public bool HandleDefaultViewConflict(int listTemplateType)
        {
            // Only the Events list template type reports a default view conflict; every other type
            // returns false.
            return (listTemplateType == (int)SPListTemplateType.Events);
        }

        /// <summary>
        /// Provide support for default value and term set info.
        /// </summary>
        public void UpdateManagedMetadataField(XmlNode fieldNode, object field)
        {
            // Any field that isn't a TaxonomyField leaves fieldNode untouched.
            var fld = field as TaxonomyField;
            if (fld == null)
            {
                return;
            }
            // If there's a deafult value, set it. 
            try
            {
                // Any error while writing the default is swallowed, so the term-set data below is
                // still added.
                if (!string.IsNullOrEmpty(fld.DefaultValue))
                {

                    // An existing child named exactly "Default" (case-sensitive) is reused rather
                    // than duplicated.
                    var valNode = fieldNode.ChildNodes.Cast<XmlNode>().FirstOrDefault(o => string.Compare(o.Name, "Default") == 0);

                    if (null == valNode)
                    {
                        valNode = fieldNode.OwnerDocument.CreateElement("Default");
                        fieldNode.AppendChild(valNode);
                    }
                    // The split stops at two parts and the last is kept, so the text after the
                    // first LookupSplitter is stored, or the whole value if there is no separator.
                    var def = fld.DefaultValue.Split(StringSplits.LookupSplitter, 2, StringSplitOptions.RemoveEmptyEntries);
                    valNode.InnerText = def[def.Length - 1];
                }
            }
            catch
            {
            }

            // fieldNode must already carry a Mult attribute; the indexer returns null otherwise
            // and the assignment throws outside any try.
            fieldNode.Attributes["Mult"].Value = fld.AllowMultipleValues ? "TRUE" : "FALSE";
            // msg is set only on the two failure paths and is written into the XML at the end of
            // the method.
            string msg = null;

            var ssid = fld.SspId;
            var site = fld.ParentList.ParentWeb.Site;
            var session = new TaxonomySession(site);
            var tsid = fld.TermSetId;
            var anchid = fld.AnchorId;
            if (session.TermStores != null && session.TermStores.Count > 0)
            {
                // The term store is picked by the field's SspId and the term set by its TermSetId.
                var tSet = session.TermStores[ssid].GetTermSet(tsid);
                var docSetTerm = null as XmlNode;
                // When this is null, every term below gets a plain TermPath element.
                var anchorTerm = tSet.GetTerm(anchid);

                // TermPathSet gets one element per term in the set, whether or not it lies under
                // the anchor.
                var root = fieldNode.OwnerDocument.CreateElement("TermPathSet");

                var termdocSetList = tSet.GetAllTerms();
                foreach (Term term in termdocSetList)
                {
                    var termPath = null as XmlNode;
                    if (anchorTerm != null)
                    {
                        if (anchorTerm.Id.Equals(term.Id))
                        {
                            // The anchor term itself is tagged AnchorTermPath so it can be told
                            // apart from the others.
                            termPath = root.OwnerDocument.CreateElement("AnchorTermPath");
                        }
                        else
                        {
                            termPath = root.OwnerDocument.CreateElement("TermPath");
                        }
                    }
                    else
                    {
                        termPath = root.OwnerDocument.CreateElement("TermPath");
                    }
                    // The text is the term's full path, the taxonomy label delimiter, then the
                    // term id.
                    termPath.InnerText = term.GetPath() + TaxonomyField.TaxonomyGuidLabelDelimiter + term.Id.ToString();

                    var keyValueAttr = termPath.OwnerDocument.CreateAttribute("TermKeyWord");
                    // TermKeyWord counts the ';'-separated segments of the term path, so a path
                    // "A;B;C" gives "3".
                    keyValueAttr.Value = term.GetPath().Split(';').Count().ToString();
                    termPath.Attributes.Append(keyValueAttr);

                    root.AppendChild(termPath);
                    // With no anchor every term qualifies; otherwise only descendants of the
                    // anchor are listed in DocSetTerms.
                    if (anchid == Guid.Empty || term.GetIsDescendantOf(anchorTerm))
                    {
                        if (docSetTerm == null)
                            docSetTerm = fieldNode.OwnerDocument.CreateElement("DocSetTerms");
                        // IsPathRendered decides whether DocSetTerm holds the full path or only
                        // the term's name.
                        var path = fld.IsPathRendered ? term.GetPath() : term.Name;
                        var docSetId = path + TaxonomyField.TaxonomyGuidLabelDelimiter + term.Id.ToString();
                        var docSetElement = docSetTerm.OwnerDocument.CreateElement("DocSetTerm");
                        docSetElement.InnerText = docSetId;
                        docSetTerm.AppendChild(docSetElement);
                    }
                }

                fieldNode.AppendChild(root);
                // DocSetTerms is appended only when at least one term qualified; otherwise the
                // zero-paths message is logged and stored.
                if (docSetTerm != null)
                {
                    fieldNode.AppendChild(docSetTerm);
                }
                else
                {
                    msg = string.Format("Error while collection taxonomy info of field: [{0}] under list: [{1}] of SiteCollection: [{2}] - found 0 Term Paths", fld.Title, fld.ParentList.Title, site.Url);

                    LogHelper.LogInfo(msg, new object[0]);
                }

                // GroupId and AttrName record the term set's group id and the term set's name.
                var GroupIdEle = fieldNode.OwnerDocument.CreateElement("GroupId");
                var groupGuidMetaData = tSet.Group.Id.ToString();
                GroupIdEle.InnerText = groupGuidMetaData;
                fieldNode.AppendChild(GroupIdEle);

                var attr = fieldNode.OwnerDocument.CreateElement("AttrName");
                attr.InnerText = tSet.Name;
                fieldNode.AppendChild(attr);
            }
            else
            {
                msg = string.Format("Error while collection taxonomy info of field: [{0}] under list: [{1}] of SiteCollection: [{2}] - found 0 Term Stores", fld.Title, fld.ParentList.Title, site.Url);
                LogHelper.LogInfo(msg, new object[0]);

            }
            // One message element holds whichever failure text was set, so the XML carries it
            // beside any partial data.
            if (!string.IsNullOrEmpty(msg))
            {
                var msgNode = fieldNode.OwnerDocument.CreateElement("TalnelioMessage");
                var msgNode2 = msgNode.OwnerDocument.CreateElement("Message");
                msgNode2.InnerText = msg;
                msgNode.AppendChild(msgNode2);
                fieldNode.AppendChild(msgNode);
            }
        }

        /// <summary>
        /// Lists the field's terms as "Name:Id" strings, limited to the anchor's subtree when one
        /// is set, then creates each requested term not already among them. The result is both sets
        /// together. Any error is logged, and the list built so far is returned.
        /// </summary>
        public List<string> UpdateTermStore(string listUrl, List<string> terms, string listName, string propName)
        {
            var retTerms = new List<string>();
            SPWeb spWeb = null;
            try
            {
                LogHelper.LogInfo("UpdateTermStore started for prop name [{0}]", new object[] { propName });


                // The web URL keeps listUrl up to and including its last '/', so a listUrl ending
                // in "/Lists/Docs" opens the web whose URL ends in "/Lists/".
                var web = listUrl.Substring(0, listUrl.LastIndexOf('/') + 1);
                spWeb = SharePointHelper.OpenWeb(web);
                var field = spWeb.Lists[listName].Fields.GetField(propName) as TaxonomyField;
                // A non-taxonomy field or an empty terms list returns an empty result without
                // touching the term store.
                if (field != null && terms.Count > 0)
                {
                    var session = new TaxonomySession(spWeb.Site, false);
                    var store = session.TermStores[field.SspId];
                    var termSet = store.GetTermSet(field.TermSetId);
                    var anchTerm = null as Term;
                    if (field.AnchorId != Guid.Empty)
                        anchTerm = termSet.GetTerm(field.AnchorId);

                    foreach (Term term in termSet.GetAllTerms())
                    {
                        if (anchTerm != null && !term.GetIsDescendantOf(anchTerm))
                        {
                            continue;
                        }
                        retTerms.Add(term.Name + ":" + term.Id);
                    }

                    foreach (var term in terms)
                    {
                        // The request must match a "Name:Id" entry exactly to count as existing;
                        // any other string is sent to TermCreator.
                        if (retTerms.Contains(term))
                        {
                            continue;
                        }
                        try
                        {
                            var termToAdd = TermCreator.CreateTermFromPath(termSet, anchTerm, term);
                            // Committing after each term saves it on its own, so one bad term is
                            // logged and the loop carries on with the rest.
                            store.CommitAll();
                            retTerms.Add(termToAdd.Name + ":" + termToAdd.Id);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogInfo("An error occured while trying to create term - ({0}) for prop: {1}, error: {2}", new object[] { term, propName, ex });
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("An error occured while trying to create term for prop: {0}, error: {1}", new object[] { propName, ex });
            }
            finally
            {
                // Disposal runs on every path, including early errors.
                SharePointHelper.DisposeWebAndSite(spWeb);
            }
            return retTerms;
        }

        /// <summary>
        /// Returns "Name" + delimiter + "Id" strings for a term set. An all-zero termSetId selects
        /// the system group's "Keywords" set. A non-empty anchorId keeps only the anchor's
        /// descendants. Malformed GUID strings throw FormatException, which is caught, logged, and
        /// gives back whatever was gathered.
        /// </summary>
        public List<string> GetTermsOfTermSet(string siteUrl, string sspId, string termSetId, string anchorId)
        {
            Term anchorTerm = null;
            TermStore store = null;
            var ret = new List<string>();
            try
            {

                var session = new TaxonomySession(SharePointHelper.OpenSite(siteUrl));
                var termStores = session.TermStores;
                // With no term stores, an empty list is returned after logging the ids that were
                // asked for.
                if (termStores == null || termStores.Count <= 0)
                {

                    LogHelper.LogInfo(string.Format("No Term Stores Found in siteUrl: {0} with tsid: {1} AND sspId: {2} and anchId: {3}", siteUrl, termSetId, sspId, anchorId), new object[0]);
                    return ret;
                }

                store = termStores[new Guid(sspId)];
                var termSet = null as TermSet;

                if (new Guid(termSetId) == Guid.Empty)
                {
                    termSet = store.SystemGroup.TermSets["Keywords"];
                }
                else
                {
                    termSet = store.GetTermSet(new Guid(termSetId));
                }

                // The anchor is looked up even when anchorId is empty, but it is only used when
                // anchorId is non-empty.
                anchorTerm = termSet.GetTerm(new Guid(anchorId));

                var termList = termSet.GetAllTerms();
                foreach (Term term in termList)
                {
                    if (new Guid(anchorId) != Guid.Empty)
                    {
                        if (!term.GetIsDescendantOf(anchorTerm))
                        {
                            continue;
                        }
                    }
                    var docSetId = term.Name + TaxonomyField.TaxonomyGuidLabelDelimiter + term.Id.ToString();
                    ret.Add(docSetId);
                }

            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("An Error occured while trying to GetTermsOfTermset siteUrl: [{0}] Error: {1}", new object[] { siteUrl, ex });
            }
            return ret;
        }

        /// <summary>
        /// Maps a term id to an integer WSSID through a mapping list whose id is stored in the root
        /// web's property bag. The result is -1 when the property is missing or when the query
        /// finds no match or several.
        /// </summary>
        public int GetWssIdByTermId(object spItem, Guid termId)
        {
            var retVal = -1;

            // spItem must be an SPListItem; otherwise the 'as' cast gives null and this line
            // throws.
            var rootWeb = (spItem as SPListItem).ParentList.ParentWeb.Site.RootWeb;

            if (!rootWeb.Properties.ContainsKey("TzSourceTermStoreMappingList")) { return retVal; }
            
            var mappingListId = new Guid(rootWeb.Properties["TzSourceTermStoreMappingList"]);

            var list = rootWeb.Lists[mappingListId];
            // The term id is compared against the list's sspId column as a Guid value.
            var termQuery = new SPQuery { Query = string.Format("<Where><Eq><FieldRef Name='sspId' /><Value Type='Guid'>{0}</Value></Eq></Where>", termId) };
            var mappingCollection = list.GetItems(termQuery);
            if (mappingCollection.Count == 1) //1 mapping found
            {
                // int.Parse throws if the WSSID column doesn't hold integer text, and nothing here
                // catches it.
                retVal = int.Parse(mappingCollection[0]["WSSID"].ToString());
            }

            return retVal;
        }

        /// <summary>
        /// A non-SPListItem is ignored, as are entries whose key isn't a TaxonomyField.
        /// </summary>
        public void SetTaxonomyFieldValue(object spItem, Dictionary<object, List<string>> taxonomyFields)
        {
            var listItem = spItem as SPListItem;
            if (listItem == null) { return; }

            foreach (var kv in taxonomyFields)
            {
                var taxonomyField = kv.Key as TaxonomyField;
                if (null != taxonomyField)
                {
                    SetTaxonomyFieldValue(listItem, taxonomyField, taxonomyField.Title, kv.Value);
                }
            }
        }

        /// <summary>
        /// Multi-value fields get every given term as a collection; when no terms are given, the
        /// default is added instead. Single-value fields get the first term, else the default, else
        /// nothing is set.
        /// </summary>
        private void SetTaxonomyFieldValue(SPListItem li, TaxonomyField fld, string debugFieldName, List<string> terms)
        {
            if (fld.AllowMultipleValues)
            {
                var col = new TaxonomyFieldValueCollection(fld);
                foreach (string term in terms)
                {
                    LogHelper.LogInfo("Setting taxonomy field {0}; value - [{1}]", new object[] { debugFieldName, term });
                    var tv = new TaxonomyFieldValue(term);
                    col.Add(tv);
                }
                // The default is used only when the caller supplied no terms.
                if ((terms.Count == 0) && !string.IsNullOrEmpty(fld.DefaultValue))
                {
                    var def = fld.DefaultValue.Split(StringSplits.LookupSplitter, StringSplitOptions.RemoveEmptyEntries);


                    // Exactly two parts means a single stored value, so the whole default string
                    // is used as it stands.
                    if (def.Length == 2)
                    {
                        var tv = new TaxonomyFieldValue(fld.DefaultValue);
                        col.Add(tv);
                    }
                    else
                    {
                        // More parts are read in pairs and each pair is joined with ";#", so parts
                        // [a, b, c, d] give "a;#b" and "c;#d".
                        var i = 0;
                        while (i < def.Length)
                        {
                            // The i++ inside the index and the one after it move two steps per
                            // pass, one pair per value.
                            var tv = new TaxonomyFieldValue(def[i++] + ";#" + def[i]);
                            col.Add(tv);
                            i++;
                        }
                    }
                }

                // The collection is written even when empty, and the method ends so the
                // single-value branch below doesn't run.
                fld.SetFieldValue(li, col);
                return;
            }

            if (terms != null && terms.Count > 0)
            {
                var tv = new TaxonomyFieldValue(terms[0]);
                LogHelper.LogInfo("Setting taxonomy field {0}; value - [{1}]", new object[] { debugFieldName, terms[0] });
                fld.SetFieldValue(li, tv);
                return;
            }

            if (!string.IsNullOrEmpty(fld.DefaultValue))
            {
                var tv = new TaxonomyFieldValue(fld.DefaultValue);
                fld.SetFieldValue(li, tv);
            }
        }

        /// <summary>
        /// Finds the web part on the view page whose title matches the list title (ignoring case)
        /// and sets or clears OrderedViewFlag to match orderedView. It returns true only when it
        /// saved a change. It returns false when the flag already matched, when nothing matched, or
        /// on error.
        /// </summary>
        public bool ModifyViewFlags(string siteUrl, Guid listGuid, string viewUrl, bool orderedView)
        {
            SPWeb web = null;
            SPLimitedWebPartManager limitedWebPartManager = null;
            string fullViewUrl = string.Empty;
            try
            {
                
                web = SharePointHelper.OpenWeb(siteUrl);
                if (web == null)
                {
                    return false;
                }
                var list = web.Lists[listGuid];
                if (list == null)
                {
                    return false;
                }
                // The URLs are joined without a separator, so viewUrl must supply any '/' between
                // them.
                fullViewUrl = string.Format("{0}{1}", siteUrl, viewUrl);

                limitedWebPartManager = web.GetLimitedWebPartManager(fullViewUrl, PersonalizationScope.Shared);

                foreach (Microsoft.SharePoint.WebPartPages.WebPart wp in limitedWebPartManager.WebParts)
                {
                    if (string.Compare(wp.Title, list.Title, true) == 0)
                    {
                        var baseXsltListWebPart = wp as XsltListViewWebPart;
                        if (baseXsltListWebPart != null)
                        {
                            var modify = false;

                            // The flag is changed only when its state differs, so a view that
                            // already matches is not saved again.
                            if (orderedView && ((baseXsltListWebPart.ViewFlags & OrderedViewFlag) == 0))
                            {
                                baseXsltListWebPart.ViewFlags = baseXsltListWebPart.ViewFlags | OrderedViewFlag;

                                modify = true;
                            }

                            else if ((!orderedView) && (((baseXsltListWebPart.ViewFlags & OrderedViewFlag) == OrderedViewFlag)))
                            {
                                baseXsltListWebPart.ViewFlags = baseXsltListWebPart.ViewFlags & ~OrderedViewFlag;

                                modify = true;
                            }

                            if (modify)
                            {
                                // The web part is saved through the manager before the web is
                                // updated.
                                limitedWebPartManager.SaveChanges(wp);
                                web.Update();

                                LogHelper.LogInfo("Modified Ordered ViewFlag of view {0}", new object[] { fullViewUrl });
                                // Stops at the first changed web part, so later parts with the
                                // same title are left alone.
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Error while modifying the View: [{0}] Error Description: {1}", new object[] { fullViewUrl, ex });
            }
            finally
            {
                // The manager's own Web is disposed separately from the web opened by
                // SharePointHelper.
                if (limitedWebPartManager != null)
                {
                    if (limitedWebPartManager.Web != null)
                    {
                        limitedWebPartManager.Web.Dispose();
                    }
                    limitedWebPartManager.Dispose();
                }

                SharePointHelper.DisposeWebAndSite(web);
            }
            return false;
        }

        /// <summary>
        /// Reads a publishing web's navigation settings into a dictionary.
        /// "IncludeSubSiteNavigation" and "GlobalIncludePages" come from global navigation, and
        /// "IncludeSubSites" and "IncludePages" from current navigation. The dictionary is empty
        /// when Navigation is null or an error occurs.
        /// </summary>
        public Dictionary<string, bool> GetNavigationFlags(string siteUrl)
        {
            // The capacity of 4 matches the four keys added below.
            var flagDic = new Dictionary<string, bool>(4);

            SPWeb web = null;
            PublishingWeb pubWeb = null;

            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);
                LogHelper.LogWithLevel(LogLevel.Debug, "Getting navigation flags for web: [{0}]", new object[] { web.Title });
                pubWeb = PublishingWeb.GetPublishingWeb(web);
                var pnav = pubWeb.Navigation;
                if (pnav != null)
                {
                    LogHelper.LogWithLevel(LogLevel.Debug, "Global Include SubSites: {0}, Pages: {1} -- Current Include SubSites: {2}, Pages: {3}", new object[] { pnav.GlobalIncludeSubSites, pnav.GlobalIncludePages, pnav.CurrentIncludeSubSites, pnav.CurrentIncludePages });
                    flagDic.Add("IncludeSubSiteNavigation", pnav.GlobalIncludeSubSites);
                    flagDic.Add("GlobalIncludePages", pnav.GlobalIncludePages);
                    flagDic.Add("IncludeSubSites", pnav.CurrentIncludeSubSites);
                    flagDic.Add("IncludePages", pnav.CurrentIncludePages);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogWithLevel(LogLevel.Debug, "There was an error getting Navigation Flags for site {0}.\r\nException: {1}", new object[] { siteUrl, ex });
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
                if (null != pubWeb)
                {
                    // The publishing web is closed after the underlying web has been disposed.
                    pubWeb.Close();
                }
            }
            return flagDic;
        }

        /// <summary>
        /// isGlobal chooses whether the two values go to the global or the current navigation
        /// settings; the change is stored by pubWeb.Update, and errors are logged at debug level
        /// only.
        /// </summary>
        public void UpdateNavigationFlags(string siteUrl, bool includeSubSiteNavigation, bool includePageNavigation,
                                          bool isGlobal)
        {
            SPWeb web = null;
            PublishingWeb pubWeb = null;
            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);

                if (isGlobal)
                {
                    LogHelper.LogWithLevel(LogLevel.Debug, "Setting GLOBAL Navigation for site {0}", new object[] { web.Title });
                }
                else
                {
                    LogHelper.LogWithLevel(LogLevel.Debug, "Setting Current Navigation for site {0}", new object[] { web.Title });
                }
                LogHelper.LogWithLevel(LogLevel.Debug, "includeSubSiteNavigation={0},includePageNavigation={1}",
                                       new object[] { includeSubSiteNavigation, includePageNavigation });

                pubWeb = PublishingWeb.GetPublishingWeb(web);
                var pnav = pubWeb.Navigation;
                if (pnav != null)
                {
                    if (isGlobal)
                    {
                        pnav.GlobalIncludeSubSites = includeSubSiteNavigation;
                        pnav.GlobalIncludePages = includePageNavigation;
                    }
                    else
                    {
                        pnav.CurrentIncludeSubSites = includeSubSiteNavigation;
                        pnav.CurrentIncludePages = includePageNavigation;
                    }

                    LogHelper.LogWithLevel(LogLevel.Debug, "pub web Current Include SubSites={0},Current Include Pages={1}",
                                           new object[] { pnav.CurrentIncludeSubSites, pnav.CurrentIncludePages });
                }
                pubWeb.Update();
                pubWeb.Close();
            }
            catch (Exception ex)
            {
                LogHelper.LogWithLevel(LogLevel.Debug, "Error in updating navigation flags for sitecollection = ({0}) Error: {1}",
                                       new object[] { siteUrl, ex });
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }


        /// <summary>
        /// This function is used in fixing the FieldRefs for any ModifiedViews. 
        /// It iterates over the Target StaticNames, translating them to Internal Names, if any.
        /// </summary>
        public Dictionary<string, string> FieldsWithDiffInternalAndStaticName(string siteUrl, Guid listGuid,
                                                                              Dictionary<string, string> sourceTargetFields)
        {
            SPWeb web = null;
            var retDic = new Dictionary<string, string>(0);
            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);
                var list = web.Lists[listGuid];
                foreach (var srcTrgFld in sourceTargetFields)
                {
                    var fld = srcTrgFld.Value;
                    if (fld.Contains("_x0020_"))
                    {
                        // A name the list already resolves needs no translation, so it is left out
                        // of the result.
                        if (list.Fields.ContainsField(fld))
                        {
                            continue;
                        }

                        var nFld = list.Fields.TryGetFieldByStaticName(fld.Replace("_x0020_", " "));
                        if (nFld != null)
                        {
                            retDic[srcTrgFld.Key] = nFld.InternalName;
                        }
                    }
                }
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
            return retDic;
        }

        public string ListNameFromWebPart(TzSPWebPart srcWebPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
        {
            // A source of type "XsltListViewWebPart" (case-sensitive) reads the target as an
            // XsltListViewWebPart, and any other type as a ListViewWebPart; a target of another
            // type casts to null and the ListName read then throws.
            return string.Compare(srcWebPart.Type, "XsltListViewWebPart", StringComparison.InvariantCulture) == 0
                       ? ((XsltListViewWebPart)(targetWebPart as XsltListViewWebPart)).ListName
                       : ((ListViewWebPart)(targetWebPart as ListViewWebPart)).ListName;
        }

        public string TargetViewId(TzSPWebPart srcWebPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
        {
            // Same dispatch as ListNameFromWebPart, returning the view guid instead.
            return string.Compare(srcWebPart.Type, "XsltListViewWebPart", StringComparison.InvariantCulture) == 0
                       ? ((XsltListViewWebPart)(targetWebPart as XsltListViewWebPart)).ViewGuid
                       : ((ListViewWebPart)(targetWebPart as ListViewWebPart)).ViewGuid;
        }

        public void OrderQuickLaunch(string[] nodeNames, string url)
        {
            // The site and web are opened inside the elevated delegate so they run under the
            // elevated identity; the using blocks dispose both.
            SPSecurity.RunWithElevatedPrivileges(delegate
            {
                using (SPSite site = new SPSite(url))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        try
                        {
                            SPNavigationNodeCollection nodeCollection = web.Navigation.QuickLaunch;
                            // nodeIn counts only the names found so far and gives each found
                            // node's target position.
                            int nodeIn = 0;
                            // The count is taken once before any move, and positions are checked
                            // against it.
                            int nodeCount = nodeCollection.Count;
                            for (int i = 0; i < nodeNames.Count(); i++)
                            {
                                var nodeName = nodeNames[i];
                                SPNavigationNode node = null;
                                try
                                {
                                    node = nodeCollection.Cast<SPNavigationNode>().FirstOrDefault(o => o.Title == nodeName);
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.LogWithLevel(LogLevel.Error, "Error will trying to find node: {0} In quick Launch. Error: {1}", new object[] { nodeName, ex });
                                }
                                if (node == null)
                                {
                                    LogHelper.LogWithLevel(LogLevel.Error, "Could not find node: {0} In quick Launch.", new object[] { nodeName, null });
                                    continue;
                                }
                                // Names are placed in the order given: the first found goes first,
                                // and each later one goes after the node now at position nodeIn -
                                // 1. With names [B, A], B moves first and A moves after index 0,
                                // which is B, giving [B, A, ...].
                                if (nodeIn == 0)
                                {
                                    node.MoveToFirst(nodeCollection);
                                }
                                // Once nodeIn reaches nodeCount - 1 the node is moved to the end;
                                // with a single node, the first node found is moved both first and
                                // last.
                                if (nodeIn >= nodeCount - 1)
                                {
                                    node.MoveToLast(nodeCollection);
                                }
                                else if (nodeIn > 0 && nodeIn < nodeCount)
                                {
                                    //move after..
                                    node.Move(nodeCollection, nodeCollection[nodeIn - 1]);
                                }
                                nodeIn++;
                            }

                        }
                        catch (Exception ex)
                        {
                            // Errors outside the per-node lookup are written to the console, not
                            // to LogHelper.
                            System.Console.WriteLine("Error " + ex.Message + " Stack: " + ex.StackTrace);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Collects metadata defaults set on the list's root folder for visible fields of the types
        /// listed below. Any error, including the NullReferenceException thrown for a web that
        /// can't be opened, is swallowed by the empty catch, and the list built so far is returned.
        /// </summary>
        public List<MetaDataDefaults> GetListMetaDataDefaults(string siteUrl, Guid listId)
        {
            SPWeb web = null;
            var retVal = new List<MetaDataDefaults>();
            
            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);
                if (web == null)
                {
                    throw new NullReferenceException(String.Format("Could not open web, siteUrl: {0}", siteUrl));

                }              

                var list = web.Lists[listId];
                if (list.RootFolder == null)
                {
                    return retVal;
                }

                var metaDataDefaults = new MetadataDefaults(list);

                foreach (SPField field in list.Fields)
                {
                    
                        // Hidden fields, and fields whose group is "_Hidden", are skipped.
                        if (field.Hidden) continue;
                        
                        if (!field.Group.Equals("_Hidden"))
                        {
                            // Built-in types are compared by enum value; URL and content type id
                            // fields are matched by their type name string.
                            if ((field.Type == SPFieldType.Text) || (field.Type == SPFieldType.Currency) ||
                                (field.Type == SPFieldType.Choice) || (field.Type == SPFieldType.Number) ||
                                (field.Type == SPFieldType.MultiChoice) || (field.Type == SPFieldType.DateTime) ||
                                (field.Type == SPFieldType.Boolean) ||
                                field.TypeAsString.Equals("URL") ||
                                field.TypeAsString.Equals("ContentTypeIdFieldType"))
                            {
                                var defaultValue = metaDataDefaults.GetFieldDefault(list.RootFolder,
                                                                                    field.InternalName);
                                // Fields with no default on the root folder add nothing.
                                if (defaultValue != null)
                                {
                                    var fldDefaultValue = new MetaDataDefaults
                                    {
                                        FieldName = field.InternalName,
                                        DefaultValue = defaultValue
                                    };

                                    retVal.Add(fldDefaultValue);
                                }
                            }
                        }
                    }
              
            }
            catch (Exception)
            {
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }

            return retVal;
        }

        /// <summary>
        /// Same filtering as GetListMetaDataDefaults, but reads defaults from the folder at
        /// folderUrl instead of the root folder. Errors likewise yield the partial list.
        /// </summary>
        public List<MetaDataDefaults> GetListFoldersDefaultValues(string siteUrl, Guid listId, string folderUrl)
        {
            SPWeb web = null;
            var retVal = new List<MetaDataDefaults>();
            try
            {

                web = SharePointHelper.OpenWeb(siteUrl);
                if (web == null)
                {
                    throw new NullReferenceException(String.Format("Could not open web, siteUrl: {0}", siteUrl));

                }
                var list = web.Lists[listId];

                LogHelper.LogInfo("In: GetListFoldersDefaultValues. Going to iterate folders of list {0}", new object[] { list.Title });

                if (list.RootFolder == null)
                {
                    return retVal;
                }

                var metaDataDefaults = new MetadataDefaults(list);
                // folderUrl is resolved against the opened web, not the list.
                var spFolder = web.GetFolder(folderUrl);
                foreach (SPField field in list.Fields)
                {
                    if (field.Hidden) continue;

                    if (!field.Group.Equals("_Hidden"))
                    {
                        if ((field.Type == SPFieldType.Text) || (field.Type == SPFieldType.Currency) ||
                            (field.Type == SPFieldType.Choice) || (field.Type == SPFieldType.Number) ||
                            (field.Type == SPFieldType.MultiChoice) || (field.Type == SPFieldType.DateTime) ||
                            (field.Type == SPFieldType.Boolean) ||
                            field.TypeAsString.Equals("URL") ||
                            field.TypeAsString.Equals("ContentTypeIdFieldType"))
                        {
                            var defaultValue = metaDataDefaults.GetFieldDefault(spFolder, field.InternalName);
                            if (defaultValue != null)
                            {
                                var fldDefaultValue = new MetaDataDefaults
                                {
                                    FieldName = field.InternalName,
                                    DefaultValue = defaultValue
                                };
                                retVal.Add(fldDefaultValue);
                            }
                        }
                    }
                }

            }
            catch (Exception)
            {
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }

            return retVal;
        }


        /// <summary>
        /// returns false for SP2010
        /// </summary>
        public bool SharepointIsWSSVersion
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Splits the field's validated value by LookupSplitter and returns the parts at odd
        /// positions. Parts [p0, p1, p2, p3] give [p1, p3]. It returns null when the field isn't a
        /// TaxonomyField or no odd-position part exists, for example when a split of an empty value
        /// yields a single part.
        /// </summary>
        public object GetTaxonomyFieldValuesForDeployer(object spItem, object spField)
        {
            // spItem must be an SPListItem; a null here makes the indexer below throw.
            var value = (spItem as SPListItem);
            // Both 'as' casts yield null for other types, which gives a null return below.
            var field = spField as SPField as TaxonomyField;
            if (field == null)
            {
                return null;
            }
            var parts = field.GetValidatedString(value[field.Id]).Split(StringSplits.LookupSplitter, StringSplitOptions.None);

            var terms = new List<string>(parts.Length / 2);

            var i = 1;
            do
            {
                // The check comes first, so fewer than two parts adds nothing.
                if (i >= parts.Length)
                {
                    break;
                }
                terms.Add(parts[i]);
                i = i + 2;
            } while (true);
            if (terms.Count > 0) { return terms; }
            return null;
        }

        public bool FeatureIsCompatible(object featureDefinition)
        {
            // Features at compatibility level 15 or higher are accepted; a non-feature argument
            // casts to null and throws here.
            if ((featureDefinition as SPFeatureDefinition).CompatibilityLevel >= 15)
            {
                return true;
            }
            return false;
        }
        public int GetSPMajorVersion()
        {
            // Matches the version 15 used by GetCurrentQualifiedAssemblyName and
            // FeatureIsCompatible.
            return 15;
        }

        public void ProvisionDocumentSet(object objList, string listItemId)
        {
        }

        public void AddtoQuickLaunch(object spweb, object spnode)
        {
            var web = spweb as SPWeb;
            var node = spnode as SPNavigationNode;
            // The node goes into the parent web's quick launch, so spweb must have a parent web.
            web.ParentWeb.Navigation.AddToQuickLaunch(node, QuickLaunchHeadingId);
        }

        /// <summary>
        /// Adds RecurrenceRowsetViewFlag to each list web part on the view's page and saves each
        /// one through the manager. Any input that isn't an SPView is ignored.
        /// </summary>
        public void FixRecurrenceOnCalenderView(object currentView)
        {
            var view = currentView as SPView;
            if (view == null) { return; }
            var wpm = view.ParentList.ParentWeb.GetLimitedWebPartManager(view.Url, PersonalizationScope.Shared);
            try
            {
                foreach (Microsoft.SharePoint.WebPartPages.WebPart wp in wpm.WebParts)
                {
                    // Web parts that aren't list web parts carry no ViewFlags and are skipped.
                    if (!(wp is IListWebPart)) continue;
                    var listWp = (IListWebPart)wp;

                    if ((listWp.ViewFlags | RecurrenceRowsetViewFlag) == RecurrenceRowsetViewFlag) continue;
                    listWp.ViewFlags |= RecurrenceRowsetViewFlag;
                    wpm.SaveChanges(wp);
                }
            }
            finally
            {
                // The manager's web and the manager are disposed even if a save throws.
                wpm.Web.Dispose();
                wpm.Dispose();
            }
        }

        /// <summary>
        /// spField must be an SPBusinessDataField and spItem an SPListItem; any error, including a
        /// failed cast, is logged and swallowed, and the item is not updated.
        /// </summary>
        public void SetBusinessDataValue(object spItem, object spField, string value)
        {
            try
            {
                var spf = spField as SPBusinessDataField;
                var li = spItem as SPListItem;
                spf.ParseAndSetValue(li, value);
                // After the business data value is parsed and set, the related field is assigned
                // the value read by title, so the two stay paired.
                li[spf.RelatedField] = li[spf.Title];
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("An error occured while trying to set business data field value. Error: {0}", new object[] { ex });

            }
        }
    }
}
