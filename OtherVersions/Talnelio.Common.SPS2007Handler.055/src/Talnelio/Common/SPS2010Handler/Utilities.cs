/*
 * Implements IUtilities for SharePoint 2010. It exposes independent helpers that read a feature's
 * list schema through reflection, turn list validation exceptions into text, write managed
 * metadata fields and their term sets into XML, create missing terms, set taxonomy values on
 * items, switch view flags on list view web parts, read and write publishing navigation flags, and
 * collect column default values. The class has no instance state; the three flag constants are its
 * only shared data. Methods that open a web through SharePointUtils.OpenWeb release it in a
 * finally block with DisposeWeb. Most methods log and swallow exceptions, returning an empty,
 * null, false or -1 result instead.
 */
using Microsoft.Office.DocumentManagement;
using Microsoft.Office.DocumentManagement.DocumentSets;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Publishing.Navigation;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.WebPartPages;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Security.Permissions;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using System.Security;

using Microsoft.SharePoint.Deployment;
using System.ComponentModel;
using Microsoft.SharePoint.Administration.Claims;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler;

namespace Talnelio.Common.SPS2010Handler
{
    /// <summary>
    /// Stateless implementation of IUtilities, so one instance can serve any number of calls.
    /// Members this implementation cannot perform throw NotSupportedException rather than doing
    /// nothing.
    /// </summary>
    public class Utilities : IUtilities
    {
        /// <summary>
        /// Raw SPViewFlags bit that ModifyViewFlags sets or clears on
        /// XsltListViewWebPart.ViewFlags. It is tested with a mask and an equality check, so it
        /// must stay a single bit, which 0x400000 is.
        /// </summary>
        private const SPViewFlags OrderedViewFlag = (SPViewFlags)0x400000;
        /// <summary>
        /// Raw SPViewFlags bit that FixRecurrenceOnCalenderView adds to every list web part of a
        /// view page. It is a single bit, so OR-ing it in twice leaves the flags unchanged.
        /// </summary>
        private const SPViewFlags RecurrenceRowsetViewFlag = (SPViewFlags)0x2000;
        /// <summary>
        /// Raw quick launch heading value that AddtoQuickLaunch passes to AddToQuickLaunch; it is
        /// used nowhere else in this class.
        /// </summary>
        private const SPQuickLaunchHeading LibrariesHeading = (SPQuickLaunchHeading)1026;

        #region IUtilities Members
        /// <summary>
        /// Retrieves the schema xml of a list template that is defined in a feature
        /// </summary>
        /// <param name="featureId"></param>
        /// <param name="listName"></param>
        /// <param name="lcid"></param>
        /// <returns></returns>
        public XmlDocument RetrieveFeatureListTemplateSchemaXml(Guid featureId, string listName, uint lcid)
        {
            // The definition is looked up in the local farm by id. All later steps use reflection
            // on it, and every member name involved comes from StringResolver, not from literals.
            SPFeatureDefinition featureDefinition = SPFarm.Local.FeatureDefinitions[featureId];
            try
            {
                // The helper type is loaded from the same assembly that defines
                // SPFeatureDefinition, because the member invoked below lives there rather than in
                // a public API.
                Type helperType = featureDefinition.GetType().Assembly.GetType(StringResolver.GetString(8867));
                // Reads a non-public instance property of the definition. If GetProperty finds
                // nothing, the GetValue call throws an exception that the catch below does not
                // handle, so it reaches the caller unchanged.
                string internalValue = (string)featureDefinition.GetType().GetProperty(StringResolver.GetString(8832), BindingFlags.Instance | BindingFlags.NonPublic).GetValue(featureDefinition, null);
                // The format string from StringResolver receives the internal value as {0} and
                // listName as {1}, giving the location of the list schema inside the feature.
                string schemaLocation = string.Format(StringResolver.GetString(8850), internalValue, listName);
                // The member receives the location, the definition and a culture built from lcid
                // with useUserOverride false, so the server user's regional settings cannot change
                // the culture. The as-cast returns null when the call returns anything other than
                // an XmlDocument.
                return helperType.InvokeMember(StringResolver.GetString(8950), BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod, null, featureDefinition, new object[] { schemaLocation, featureDefinition, new CultureInfo((int)lcid, false) }) as XmlDocument;
            }
            catch (TargetInvocationException ex)
            {
                // InvokeMember wraps any exception thrown inside the invoked member in a
                // TargetInvocationException. Rethrowing the inner exception gives callers the real
                // error type instead of the reflection wrapper.
                throw ex.InnerException;
            }
        }
        /// <summary>
        /// Handle List Data Validation Exception
        /// </summary>
        /// <param name="errException"></param>
        /// <param name="validationMessage"></param>
        /// <returns>true if validation exception was handled</returns>
        public bool HandleListDataValidationException(Exception errException, out string validationMessage)
        {
            // An out parameter must be assigned on every path, so the message stays empty whenever
            // the method returns false.
            validationMessage = string.Empty;
            try
            {
                // Only SPListDataValidationException counts as handled; any other exception type
                // skips straight to the false return.
                if (errException is SPListDataValidationException)
                {
                    SPListDataValidationException validationErrors = errException as SPListDataValidationException;
                    // The item-level failure, when present, comes first in the message, and the
                    // field failures are appended after it.
                    SPListDataValidationException.SPFailure item = validationErrors.ItemFailure;
                    if (item != null)
                    {
                        {
                            LogHelper.WriteInfoLog("Validated Item : name = {1} type = {0} message = {2}", new object[] { item.ValidationType.ToString(), item.Name, item.Message });
                            // The item message is followed by one space; for example an item
                            // message "Start must precede End" gives "Start must precede End ".
                            validationMessage = string.Format("{0} ", item.Message);
                        }
                    }
                    if (validationErrors.FieldFailures != null)
                    {
                        foreach (SPListDataValidationException.SPFailure field in validationErrors.FieldFailures)
                        {
                            LogHelper.WriteInfoLog("Validated Field : name = {1} type = {0} message = {2}", new object[] { field.ValidationType.ToString(), field.Name, field.Message });
                            // Each field failure is appended as "Name : Message " with a trailing
                            // space. For example, an item message "X" plus a Title failure
                            // "Required" gives "X Title : Required ".
                            validationMessage += string.Format("{0} : {1} ", field.Name, field.Message);
                        }
                    }
                    // True is returned for any validation exception, even one with neither an item
                    // failure nor field failures; in that case the message stays empty.
                    return true;
                }
            }
            catch (Exception ex)
            {
                // An error while reading the failures is only logged. The method then returns
                // false, but validationMessage keeps whatever text was built before the error.
                LogHelper.WriteInfoLog("Enter HandleListDataValidationException : {0}", new object[] { ex });
            }
            return false;

        }
        /// <summary>
        /// SpecialField To Be Modified
        /// </summary>
        public List<Guid> SpecialFieldsToBeModified { get { return new List<Guid> { SPBuiltInFieldId.ContentType }; } }
        /// <summary>
        /// Returns the fully qualified assembly name with the current versions added
        /// </summary>
        /// <param name="assemblyName"></param>
        /// <returns></returns>
        public string GetCurrentQualifiedAssemblyName(string assemblyName)
        {
            // AssemblyName parses the display name, so a malformed string throws here before any
            // check runs.
            var an = new AssemblyName(assemblyName);
            // Only assembly names starting with "Talnelio." are changed; others are returned as
            // they are.
            if (an.Name.StartsWith("Talnelio.", StringComparison.InvariantCultureIgnoreCase))
            {
                // Only assemblies whose simple name starts with "Talnelio." (compared without
                // case) are changed; any other name is returned exactly as passed in.
                if (an.Version == null)
                {
                    assemblyName += ", Version=14.0.0.0";
                }
                else if (an.Version.ToString() != "14.0.0.0")
                {
                    assemblyName = assemblyName.Replace(an.Version.ToString(), "14.0.0.0");
                }
            }
            return assemblyName;
        }
        /// <summary>
        /// Returns true when a default view conflict has to be handled for the list template type (calendar lists).
        /// </summary>
        /// <param name="listTemplateType"></param>
        /// <returns></returns>
        public bool HandleDefaultViewConflict(int listTemplateType)
        {
            // Only the Events (calendar) template type needs the conflict handled; every other
            // template type gets false.
            if (listTemplateType == (int)SPListTemplateType.Events)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Update Metadata Field placeholder in xml fieldNode
        /// </summary>
        /// <param name="fieldNode"></param>
        /// <param name="field"></param>
        public void UpdateManagedMetadataField(XmlNode fieldNode, object field)
        {
            // The field arrives as object; anything that is not a TaxonomyField leaves fieldNode
            // unchanged, because both blocks below test tmField.
            TaxonomyField tmField = field as TaxonomyField;
            
            if (tmField != null)
            {
                // Failures while writing the default value are swallowed by the empty catch, so
                // the term set export below still runs.
                try
                {
                    TaxonomyField tmField2 = tmField;

                    // A Default child element is written only when the field has a default value;
                    // otherwise any existing Default child is left as it is.
                    if (!string.IsNullOrEmpty(((SPField)tmField2).DefaultValue))
                    {
                        XmlNode defaultValue = null;
                        // The first child named exactly "Default" (case-sensitive) is reused, so
                        // running this twice on the same node does not add a second Default
                        // element.
                        foreach (XmlNode node in fieldNode.ChildNodes)
                        {
                            if (string.Compare(node.Name, "Default") == 0)
                            {
                                defaultValue = node;
                                break;
                            }
                        }
                        if (defaultValue == null)
                        {
                            defaultValue = fieldNode.OwnerDocument.CreateElement("Default");
                            fieldNode.AppendChild(defaultValue);
                        }

                        // The split yields at most two parts with empty entries removed, and the
                        // last part is kept. For A<splitter>B the text B is written;
                        // A<splitter>B<splitter>C writes B<splitter>C; a value with no splitter is
                        // written whole.
                        var lookupValues = ((SPField)tmField2).DefaultValue.Split(StringSplits.LookupSplitter, 2, StringSplitOptions.RemoveEmptyEntries);
                        defaultValue.InnerText = lookupValues[lookupValues.Length - 1];
                    }
                }
                catch
                {
                }

            }
            if (tmField != null)
            {
                // The SPSType attribute must already exist on fieldNode; this code only overwrites
                // its value with SINGLE or MULTIPLE according to AllowMultipleValues.
                if (tmField.AllowMultipleValues == false)
                    fieldNode.Attributes["SPSType"].Value = "SINGLE";
                else
                    fieldNode.Attributes["SPSType"].Value = "MULTIPLE";
                // The site comes from the field's parent list, so the field passed in must belong
                // to a list.
                SPSite site = ((SPField)tmField).ParentList.ParentWeb.Site;
                Guid guid = tmField.TermSetId;
                Guid sspId = tmField.SspId;
                Guid anchorId = tmField.AnchorId;
                string ex = null;
                // The session is created with true as its second argument, whereas UpdateTermStore
                // passes false.
                TaxonomySession tSession = new TaxonomySession(site, true);
                if (tSession.TermStores != null && tSession.TermStores.Count > 0)
                {
                    // The term store is chosen by the field's SspId and the term set by its
                    // TermSetId. The anchor is then looked up inside that set and may be null.
                    TermSet tSet = tSession.TermStores[sspId].GetTermSet(guid);
                    XmlElement termStore = null;
                    Term termAnchor = tSet.GetTerm(anchorId);
                    // The TermSet element lists every term of the set regardless of the anchor.
                    // The TermStore element built below lists only the terms that pass the anchor
                    // filter.
                    XmlElement termSet = fieldNode.OwnerDocument.CreateElement("TermSet");
                    try
                    {
                        foreach (Term terms in tSet.GetAllTerms())
                        {
                            XmlNode term = null;
                            // The term whose id equals the anchor's is written as AnchorTerm;
                            // every other term, and every term when there is no anchor, is written
                            // as Term.
                            if (termAnchor != null)
                            {
                                if (termAnchor.Id.Equals(terms.Id))
                                {
                                    term = termSet.OwnerDocument.CreateElement("AnchorTerm");
                                }
                                else
                                {
                                    term = termSet.OwnerDocument.CreateElement("Term");
                                }
                            }
                            else
                            {
                                term = termSet.OwnerDocument.CreateElement("Term");
                            }
                            // The text is the term path, the taxonomy delimiter and the term id.
                            // The ID attribute holds the depth: a path of "Europe;France;Paris"
                            // splits into three parts and gives ID "3".
                            term.InnerText = terms.GetPath() + TaxonomyField.TaxonomyGuidLabelDelimiter + terms.Id.ToString();
                            XmlAttribute attribute = term.OwnerDocument.CreateAttribute("ID");
                            attribute.Value = terms.GetPath().Split(';').Count().ToString();
                            term.Attributes.Append(attribute);
                            termSet.AppendChild(term);

                            // With an anchor configured, terms outside the anchor's subtree have
                            // already been added to TermSet above but are skipped here, so they
                            // never reach TermStore.
                            if (anchorId != Guid.Empty && terms.GetIsDescendantOf(termAnchor) == false)
                                continue;
                            // TermStore is created only when the first term passes the filter. If
                            // no term does, it stays null, and the not-found message below is
                            // logged and written.
                            if (termStore == null)
                            {
                                termStore = fieldNode.OwnerDocument.CreateElement("TermStore");
                            }

                            // IsPathRendered chooses between the full path "Europe;France;Paris"
                            // and the name "Paris". The delimiter and the term id are then
                            // appended to either form.
                            string termValue = tmField.IsPathRendered ? terms.GetPath() : terms.Name;
                            termValue = termValue + TaxonomyField.TaxonomyGuidLabelDelimiter + terms.Id.ToString();


                            XmlElement xmlTerm = termStore.OwnerDocument.CreateElement("Term");
                            xmlTerm.InnerText = termValue;
                            termStore.AppendChild(xmlTerm);
                        }
                    }
                    catch
                    {
                    }

                    // termSet is always non-null at this point, so the TermSet element is always
                    // appended, holding whatever terms were added before any error.
                    if (termSet != null)
                        fieldNode.AppendChild(termSet);

                    // Element order under fieldNode is TermSet, then TermStore when present, then
                    // AllowMultipleValues, Item and, if a message exists, Exception.
                    if (termStore != null)
                        fieldNode.AppendChild(termStore);
                    else
                    {
                        ex = string.Format("TermStore {0} in field {1} is not found", tmField.Title, tmField.ParentList.Title, site.Url);
                        LogHelper.WriteInfoLog(ex, new object[0]);
                    }

                    // The element named AllowMultipleValues receives the id of the term set's
                    // group, not a flag; Item receives the term set's name.
                    XmlElement type = fieldNode.OwnerDocument.CreateElement("AllowMultipleValues");
                    string val = tSet.Group.Id.ToString();
                    type.InnerText = val;
                    fieldNode.AppendChild(type);
                    XmlElement item = fieldNode.OwnerDocument.CreateElement("Item");
                    item.InnerText = tSet.Name;
                    fieldNode.AppendChild(item);
                }
                else
                {
                    // This branch runs when the session reports no term stores; no term elements
                    // are written, only the message below.
                    ex = string.Format("TermStore: {0} in field {1} is not found", tmField.Title, tmField.ParentList.Title, site.Url);
                    LogHelper.WriteInfoLog(ex, new object[0]);
                }

                // ex is set only in the two not-found branches. In those cases an Exception
                // element with an ErrorMessage child carrying the text is appended last.
                if (!string.IsNullOrEmpty(ex))
                {
                    XmlElement exception = fieldNode.OwnerDocument.CreateElement("Exception");
                    XmlElement errorMessage = exception.OwnerDocument.CreateElement("ErrorMessage");
                    errorMessage.InnerText = ex;
                    exception.AppendChild(errorMessage);
                    fieldNode.AppendChild(exception);
                }
            }
        }
        /// <summary>
        /// Add TermStore exists in Taxonomy session to Destination.
        /// </summary>
        /// <param name="listUrl"></param>
        /// <param name="terms"></param>
        /// <param name="listName"></param>
        /// <param name="propName"></param>
        public List<string> UpdateTermStore(string listUrl, List<string> terms, string listName, string propName)
        {
            SPWeb spWeb = null;
            TaxonomyField taxonomyField = null;
            TermSet termSet = null;
            Term anchorTerm = null;
            List<string> newTaxonomyTerms = new List<string>();
            try
            {
                LogHelper.WriteInfoLog("Enter UpdateTermStore for Property : {0}", new object[] { propName });
                spWeb = SharePointUtils.OpenWeb(listUrl.Substring(0, listUrl.LastIndexOf('/') + 1));
                // The field is looked up by propName in the named list. Any failure here, or later
                // outside the per-term loop, is caught below and returns the terms gathered so
                // far.
                taxonomyField = spWeb.Lists[listName].Fields.GetField(propName) as TaxonomyField;
                // When the field is not a taxonomy field, or no terms were requested, the term set
                // is never read and the list comes back empty.
                if (taxonomyField != null && terms.Count > 0)
                {
                    var txnSession = new TaxonomySession(spWeb.Site, false);
                    var termStore = txnSession.TermStores[taxonomyField.SspId];
                    termSet = termStore.GetTermSet(taxonomyField.TermSetId);
                    // An anchor is resolved only when the field has one; otherwise anchorTerm
                    // stays null and every term of the set is listed.
                    if (taxonomyField.AnchorId != Guid.Empty)
                    {
                        anchorTerm = termSet.GetTerm(taxonomyField.AnchorId);
                    }

                    foreach (var item in termSet.GetAllTerms())
                    {
                        if (anchorTerm != null)
                        {
                            if (!item.GetIsDescendantOf(anchorTerm))
                                continue;
                        }
                        // Existing terms are listed as "Name;Id". Incoming strings must use
                        // exactly this form to match in the case-sensitive Contains test below,
                        // for example "Paris;" followed by the id.
                        newTaxonomyTerms.Add(item.Name + ";" + item.Id);
                    }

                    foreach (var term in terms)
                    {
                        // Each incoming string missing from the list is created under the term set
                        // or anchor. CommitAll runs after each creation, so earlier successes are
                        // kept when a later term fails, and a failure is logged before the loop
                        // goes on.
                        if (!newTaxonomyTerms.Contains(term))
                        {
                            try
                            {
                                var result = TermCreator.CreateTermFromLabel(termSet, anchorTerm, term);
                                termStore.CommitAll();
                                // The created term is added to the list, so if the same string
                                // appears again in terms it matches the new entry and is not
                                // created a second time.
                                newTaxonomyTerms.Add(result.Name + ";" + result.Id);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteInfoLog("Failed Add New term {0} to  property : {1}", new object[] { term, propName, ex });
                            }
                        }
                    }
                }
                // Normal exit; the return after the finally block is reached only when an
                // exception was caught.
                return newTaxonomyTerms;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("Failed Checking UpdateTermStore for Property : {0}", new object[] { propName, ex });
            }
            finally
            {
                // The web opened above is released on every path, including the early return and
                // the exception path.
                SharePointUtils.DisposeWeb(spWeb);
            }
            return newTaxonomyTerms;
        }
        /// <summary>
        /// GetTaxonomyField Values For Deployer
        /// </summary>
        /// <param name="spItem"></param>
        /// <param name="spField"></param>
        /// <returns>object Values For Deployer</returns>
        public object GetTaxonomyFieldValuesForDeployer(object spItem, object spField)
        {
            SPListItem listItem = spItem as SPListItem;
            // The field is first cast to SPField and then to TaxonomyField; any other object
            // yields null, and the method returns null.
            TaxonomyField field = spField as SPField as TaxonomyField;
            if (field != null)
            {
                TaxonomyField field2 = field;
                // The validated string is split on the lookup splitter and only the odd-indexed
                // parts are kept. For example A<s>B<s>C<s>D gives the list [B, D], with capacity
                // set to half the part count.
                string text = ((SPField)field2).GetValidatedString(listItem[((SPField)field2).Id]);
                if (!string.IsNullOrEmpty(text))
                {
                    string[] strArray = text.Split(StringSplits.LookupSplitter, StringSplitOptions.None);
                    List<string> values = new List<string>(strArray.Length / 2);
                    for (int num = 1; num < strArray.Length; num += 2)
                    {
                        values.Add(strArray[num]);
                    }
                    // A non-taxonomy field, an empty value or no odd-indexed parts all give null,
                    // never an empty list.
                    if (values.Count > 0)
                        return values;
                }
            }
            return null;            
        }
        /// <summary>
        /// Get Terms Of TermSet
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="sspId"></param>
        /// <param name="termSetId"></param>
        /// <param name="anchorId"></param>
        /// <returns></returns>
        public List<string> GetTermsOfTermSet(string siteUrl, string sspId, string termSetId, string anchorId)
        {
            TermStore termStore = null;
            var TaxonomyTerms = new List<string>();
            try
            {
                // The site is opened from siteUrl. Errors anywhere below, including malformed GUID
                // strings, are caught and logged, and the terms collected so far are returned.
                var txnSession = new TaxonomySession(SharePointUtils.OpenSite(siteUrl));
                if (txnSession.TermStores != null && txnSession.TermStores.Count > 0)
                {
                    // sspId, termSetId and anchorId arrive as strings, and each is parsed with new
                    // Guid, which throws FormatException on malformed text.
                    termStore = txnSession.TermStores[new Guid(sspId)];
                    TermSet termSet;
                    Term anchorTerm;
                    // An all-empty termSetId selects the term set named "People" in the store's
                    // system group instead of looking up a set by id.
                    if (new Guid(termSetId).Equals(Guid.Empty))
                        termSet = termStore.SystemGroup.TermSets["People"];
                    else
                        termSet = termStore.GetTermSet(new Guid(termSetId));

                    // The anchor is looked up even when anchorId is the empty GUID; in that case
                    // the descendant filter below is skipped, so the lookup result is never used.
                    anchorTerm = termSet.GetTerm(new Guid(anchorId));

                    foreach (var term in termSet.GetAllTerms())
                    {
                        if (!new Guid(anchorId).Equals(Guid.Empty))
                        {
                            if (!term.GetIsDescendantOf(anchorTerm))
                                continue;
                        }
                        // Each entry has the form Name, taxonomy delimiter, Id, which differs from
                        // the "Name;Id" form that UpdateTermStore builds.
                        var strTerm = term.Name + TaxonomyField.TaxonomyGuidLabelDelimiter + term.Id;
                        TaxonomyTerms.Add(strTerm);
                    }
                }
                else
                {
                    // Without term stores nothing is collected; the parameters are logged and an
                    // empty list is returned.
                    LogHelper.WriteInfoLog(string.Format("Failed Checking GetTermsOfTermSet for : url = {0}, termSetId : {1}, sspId : {2}, anchorId : {3}", siteUrl, termSetId, sspId, anchorId), new object[0]);
                }
            }
            catch (Exception ex)
            {
                // The log text comes from StringResolver and receives the site URL and the
                // exception as arguments.
                LogHelper.WriteInfoLog(StringResolver.GetString(10214), new object[] { siteUrl, ex });
            }
            return TaxonomyTerms;
        }
        /// <summary>
        /// Get WSS Id By Term Id from the taxonomy hidden list
        /// </summary>
        /// <param name="spItem"></param>
        /// <param name="termId"></param>
        /// <returns>the WSS id of the term, -1 if it was not found</returns>
        public int GetWssIdByTermId(object spItem, Guid termId)
        {
            // -1 is returned whenever the mapping list is not configured or no single match
            // exists.
            int result = -1;
            // The lookup runs against the root web of the item's site collection. The item must be
            // an SPListItem; any other object fails on this line.
            var pubSpWeb = (spItem as SPListItem).ParentList.ParentWeb.Site.RootWeb;

            // The root web's property bag must hold the id of the list that maps term GUIDs to WSS
            // ids; without that key the result stays -1.
            if (pubSpWeb.Properties.ContainsKey("TaxonomyFieldToDictList"))
            {
                Guid id = new Guid(pubSpWeb.Properties["TaxonomyFieldToDictList"]);

                SPList refDict = pubSpWeb.Lists[id];
                // The CAML query matches the text column TaxonomyGuidForTaxonomyFieldName against
                // the term id in the default Guid text form.
                SPQuery query = new SPQuery
                {
                    Query = string.Format(@"<Where><Eq><FieldRef Name='TaxonomyGuidForTaxonomyFieldName' /><Value Type='Text'>{0}</Value></Eq></Where>", termId),
                };

                var dictResults = refDict.GetItems(query);
                // Exactly one matching row is required; zero or several matches leave the result
                // at -1.
                if (dictResults.Count == 1)
                    result = int.Parse(dictResults[0]["WssIdForTaxonomyFieldName"].ToString());
            }
            return result;
        }
        /// <summary>
        /// SetTaxonomy Field Value - exsiting MMD values in new item
        /// </summary>
        /// <param name="spItem"></param>
        /// <param name="taxonomyFields"></param>
        public void SetTaxonomyFieldValue(object spItem, Dictionary<object, List<string>> taxonomyFields)
        {
            // Anything that is not an SPListItem is ignored without error.
            SPListItem listItem = spItem as SPListItem;
            if (listItem != null)
            {
                foreach (var item in taxonomyFields)
                {
                    // Dictionary keys are plain objects; keys that are not TaxonomyField are
                    // skipped, and each remaining field gets its value list.
                    TaxonomyField field = item.Key as TaxonomyField;
                    if (field != null)
                        SetFieldValue(listItem, field, field.Title, item.Value);
                }
            }
        }

        /// <summary>
        /// Writes taxonomy values to one field. A single-value field uses the first value or else
        /// its default. A multi-value field gets every value, or else its parsed default; when
        /// neither exists it still writes an empty collection.
        /// </summary>
        void SetFieldValue(SPListItem listItem, TaxonomyField field, string fieldName, List<string> values)
        {
            bool isMultipleField = field.AllowMultipleValues;
            if (!isMultipleField)
            {
                // For a null list the null-conditional gives null, and null > 0 is false, so null
                // and empty lists both fall through to the default value.
                if (values?.Count > 0)
                {
                    // Only the first string is used, parsed by the TaxonomyFieldValue string
                    // constructor; any further values in the list are ignored.
                    var taxonomyValue = new TaxonomyFieldValue(values[0]);
                    LogHelper.WriteInfoLog("SetTaxonomyFieldValue exception value : {1} , field name : {0}", new object[] { fieldName, values[0] });
                    field.SetFieldValue(listItem, taxonomyValue);
                    return;
                }
                // The default is used only when no values were supplied. If the field has no
                // default either, the item is left unchanged.
                var singleField = field;
                if (!string.IsNullOrEmpty(singleField.DefaultValue))
                {
                    var defaultValue = new TaxonomyFieldValue(singleField.DefaultValue);
                    field.SetFieldValue(listItem, defaultValue);
                }
                return;
            }

            // field is multi value field
            //create empty collection of taxonomy values
            TaxonomyFieldValueCollection mtaxValues = new TaxonomyFieldValueCollection(field);
            //foreach value in pakage create taxonomy value
            foreach (var value in values ?? new List<string>())
            {
                // Each supplied string becomes one TaxonomyFieldValue; a null list is treated as
                // empty.
                LogHelper.WriteInfoLog("SetTaxonomyFieldValue exception value : {1} , field name : {0}", new object[] { fieldName, value });
                TaxonomyFieldValue taxonomyValue = new TaxonomyFieldValue(value);
                //add the value to the collection
                mtaxValues.Add(taxonomyValue);
            }
            // The default is consulted only when nothing was supplied. If there is no default
            // either, the empty collection is still written to the item by the final SetFieldValue
            // call.
            if (values == null || values.Count == 0)
            {
                var multiField = field;
                if (!string.IsNullOrEmpty(multiField.DefaultValue))
                {
                    // The default is split on the lookup splitter with empty parts removed.
                    string[] defaultValues = multiField.DefaultValue.Split(StringSplits.LookupSplitter, StringSplitOptions.RemoveEmptyEntries);
                    TaxonomyFieldValue defaultValue;
                    // Exactly two parts mean a single value, so the whole default text is parsed
                    // as one value.
                    if (defaultValues.Length == 2)
                    {
                        defaultValue = new TaxonomyFieldValue(multiField.DefaultValue);
                        mtaxValues.Add(defaultValue);
                    }
                    else
                    {
                        // With more parts, i advances twice per pass, once by ++i and once by i++,
                        // so parts [a, b, c, d] are rejoined as "a;#b" and "c;#d".
                        for (int i = 0; i < defaultValues.Length; i++)
                        {
                            defaultValue = new TaxonomyFieldValue(defaultValues[i] + ";#" + defaultValues[++i]);
                            mtaxValues.Add(defaultValue);
                        }
                    }
                }
            }
            //set the field to hold the collection of values
            field.SetFieldValue(listItem, mtaxValues);
        }

        /// <summary>
        /// Modify the ordered flag of the xslt list view web part of a view
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="listGuid"></param>
        /// <param name="viewUrl"></param>
        /// <param name="orderedView"></param>
        /// <returns></returns>
        public bool ModifyViewFlags(string siteUrl, Guid listGuid, string viewUrl, bool orderedView)
        {
            SPWeb rootWeb = null;
            string WebpartPageUrl = string.Empty;
            SPLimitedWebPartManager webpartpagemanager = null;
            try
            {
                // A null web gives false at once. Exceptions from opening or later steps are
                // logged and also return false.
                rootWeb = SharePointUtils.OpenWeb(siteUrl);
                if (rootWeb == null)
                    return false;

                SPList list = rootWeb.Lists[listGuid];
                if (list == null)
                    return false;
                
                WebpartPageUrl = string.Format("{0}/{1}", siteUrl, viewUrl);
                webpartpagemanager = rootWeb.GetLimitedWebPartManager(WebpartPageUrl, PersonalizationScope.Shared);
               
                // Only web parts whose title equals the list title, compared without case, and
                // that are XsltListViewWebPart are considered.
                foreach (Microsoft.SharePoint.WebPartPages.WebPart webpart in webpartpagemanager.WebParts)
                {
                    if (string.Compare(webpart.Title, list.Title, true) != 0)
                        continue;

                    
                    var spWebPart = webpart as XsltListViewWebPart;
                    if (spWebPart == null)
                        continue;

                    bool set = false;
                    // The flag is changed only when its state differs from the request. For
                    // example, flags 0x2000 with orderedView true become 0x402000, while flags
                    // already holding the bit are left alone.
                    if (orderedView && (spWebPart.ViewFlags & OrderedViewFlag) != OrderedViewFlag)
                    {
                        //set ordered flag for ordered view
                        spWebPart.ViewFlags = spWebPart.ViewFlags | OrderedViewFlag;
                        set = true;
                    }
                    if (!orderedView && (spWebPart.ViewFlags & OrderedViewFlag) == OrderedViewFlag)
                    {
                        //remove ordered flag for non ordered view
                        spWebPart.ViewFlags = spWebPart.ViewFlags & ~OrderedViewFlag;
                        set = true;
                    }
                    // The first part that changes is saved and the method returns true, so later
                    // matching parts are not touched. If every match already had the requested
                    // state, it returns false.
                    if (set)
                    {
                        webpartpagemanager.SaveChanges(webpart);
                        rootWeb.Update();
                        LogHelper.WriteInfoLog("Modified View in url : {0}", new object[] { WebpartPageUrl });
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("Failed Modifing ViewFlags for web : {0}", new object[] { WebpartPageUrl, ex });
                return false;
            }
            finally
            {
                // The web that the manager holds is disposed along with the manager; rootWeb is
                // released separately by DisposeWeb.
                if (webpartpagemanager != null)
                {
                    if (webpartpagemanager.Web != null)
                        webpartpagemanager.Web.Dispose();
                    webpartpagemanager.Dispose();
                }
                SharePointUtils.DisposeWeb(rootWeb);
            }
        }
        /// <summary>
        /// Get the publishing navigation flags of the web
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <returns></returns>
        public Dictionary<string, bool> GetNavigationFlags(string siteUrl)
        {
            PortalNavigation publishingNavigation = null;
            SPWeb webRoot = null;
            // The dictionary stays empty when the web has no publishing navigation or when any
            // step throws.
            var navigationFlags = new Dictionary<string, bool>(4);
            try
            {
                webRoot = SharePointUtils.OpenWeb(siteUrl);
                LogHelper.WriteLevelLog(LogLevel.Verbose, "GetNavigationFlags for web {0}", new object[] { webRoot.Title });
                // Navigation is read from the publishing wrapper around the opened web.
                publishingNavigation = PublishingWeb.GetPublishingWeb(webRoot).Navigation;
                if (publishingNavigation != null)
                {
                    LogHelper.WriteLevelLog(LogLevel.Verbose, "Before GetNavigationFlags GlobalIncludeSubSites : {0}, GlobalIncludePages : {1}" +
                        ", CurrentIncludeSubSites : {2}, CurrentIncludePages : {3}", new object[] { publishingNavigation.GlobalIncludeSubSites, publishingNavigation.GlobalIncludePages, publishingNavigation.CurrentIncludeSubSites, publishingNavigation.CurrentIncludePages });

                    // The four keys are the exact names of the PortalNavigation properties that
                    // UpdateNavigationFlags writes.
                    navigationFlags.Add("GlobalIncludeSubSites", publishingNavigation.GlobalIncludeSubSites);
                    navigationFlags.Add("GlobalIncludePages", publishingNavigation.GlobalIncludePages);
                    navigationFlags.Add("CurrentIncludeSubSites", publishingNavigation.CurrentIncludeSubSites);
                    navigationFlags.Add("CurrentIncludePages", publishingNavigation.CurrentIncludePages);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged only at verbose level, so a caller sees nothing but the
                // empty dictionary.
                LogHelper.WriteLevelLog(LogLevel.Verbose, "Failed Checking GetNavigationFlags for web : {0} error : {1}", new object[] { siteUrl, ex });
            }
            finally
            {
                SharePointUtils.DisposeWeb(webRoot);
            }
            return navigationFlags;
        }
        /// <summary>
        /// UpdateNavigationFlags
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="includeSubSiteNavigation"></param>
        /// <param name="includePageNavigation"></param>
        /// <param name="isGlobal"></param>
        public void UpdateNavigationFlags(string siteUrl, bool includeSubSiteNavigation, bool includePageNavigation, bool isGlobal)
        {
            PublishingWeb publishingWeb = null;
            PortalNavigation publishingNavigation = null;
            SPWeb webRoot = null;
            try
            {
                webRoot = SharePointUtils.OpenWeb(siteUrl);
                // isGlobal chooses which pair is changed: GlobalIncludeSubSites and
                // GlobalIncludePages, or CurrentIncludeSubSites and CurrentIncludePages.
                if (isGlobal)
                    LogHelper.WriteLevelLog(LogLevel.Verbose, "Updating GlobalNavigation for web {0}", new object[] { webRoot.Title });
                else
                    LogHelper.WriteLevelLog(LogLevel.Verbose, "Updating CurrentNavigation for web {0}", new object[] { webRoot.Title });
                LogHelper.WriteLevelLog(LogLevel.Verbose, "includeSubSiteNavigation : {0}, includePageNavigation : {1}", new object[] { includeSubSiteNavigation, includePageNavigation });

                publishingWeb = PublishingWeb.GetPublishingWeb(webRoot);
                publishingNavigation = publishingWeb.Navigation;
                if (publishingNavigation != null)
                {
                    if (isGlobal)
                    {
                        publishingNavigation.GlobalIncludeSubSites = includeSubSiteNavigation;
                        publishingNavigation.GlobalIncludePages = includePageNavigation;
                    }
                    else
                    {
                        publishingNavigation.CurrentIncludeSubSites = includeSubSiteNavigation;
                        publishingNavigation.CurrentIncludePages = includePageNavigation;
                    }
                    LogHelper.WriteLevelLog(LogLevel.Verbose, "CurrentIncludeSubSites : {0}, CurrentIncludePages : {1}", new object[] { publishingNavigation.CurrentIncludeSubSites, publishingNavigation.CurrentIncludePages });
                }
                // Update stores the changed navigation settings; the call runs even when
                // Navigation was null.
                publishingWeb.Update();
            }
            catch (Exception ex)
            {
                // Errors are logged at verbose level and swallowed, so a failed update gives the
                // caller no signal.
                LogHelper.WriteLevelLog(LogLevel.Verbose, "Failed Checking UpdateNavigationFlags for web : {0} error : {1}", new object[] { siteUrl, ex });
            }
            finally
            {
                SharePointUtils.DisposeWeb(webRoot);
            }
        }
        /// <summary>
        /// For source fields whose name holds an encoded space and that do not exist in the target list,
        /// looks up the target field by its static name and maps the source key to its internal name.
        /// </summary>
        /// <param name="sourceTargetFields">[InternalName, StaticName]</param>
        /// <returns>
        /// Returns the fields (InternalName, StaticName) that do not have the same InternalName and StaticName.
        /// Returns only fields that exist also in the target list.
        /// </returns>
        public Dictionary<string, string> FieldsWithDiffInternalAndStaticName(string siteUrl, Guid listGuid, Dictionary<string, string> sourceTargetFields)
        {
            // Every entry in the result maps a key of sourceTargetFields to the internal name of
            // an existing target field.
            Dictionary<string, string> fieldsToChange = new Dictionary<string, string>();

            SPWeb web = null;
            try
            {
                web = SharePointUtils.OpenWeb(siteUrl);

                SPList targetList = web.Lists[listGuid];

                // Only each entry's Value is examined; its Key is copied unchanged as the key of
                // the result.
                foreach (KeyValuePair<string, string> sourceTargetField in sourceTargetFields)
                {
                    string sourceField = sourceTargetField.Value;

                    // Only names holding the encoded space "_x0020_" are considered; all others
                    // are skipped.
                    if (!sourceField.Contains("_x0020_")) continue;

                    // A name that already exists in the target list needs no mapping and is left
                    // out.
                    if (!targetList.Fields.ContainsField(sourceField))
                    {
                        // The lookup uses the static name with real spaces. For a value
                        // "Due_x0020_Date", a target field whose static name is "Due Date" maps
                        // the entry's key to that field's InternalName.
                        SPField targetField = targetList.Fields.TryGetFieldByStaticName(sourceField.Replace("_x0020_", " "));
                        if (targetField != null)
                            fieldsToChange[sourceTargetField.Key] = targetField.InternalName;
                    }
                }
            }
            finally
            {
                // There is no catch, so exceptions reach the caller, but the web is released
                // first.
                SharePointUtils.DisposeWeb(web);
            }

            return fieldsToChange;
        }
        /// <summary>
        /// ListName From WebPart name
        /// </summary>
        /// <param name="srcWebPart"></param>
        /// <param name="targetWebPart"></param>
        /// <returns>targetWebPart listname</returns>
        public string ListNameFromWebPart(TzSPWebPart srcWebPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
        {
            // An exact match on the XsltListViewWebPart type name selects that class; any other
            // source type is read as a ListViewWebPart. The target must be of the matching class,
            // or the as-cast yields null and reading ListName throws.
            if (string.Compare(srcWebPart.Type, "Microsoft.SharePoint.WebPartPages.XsltListViewWebPart", StringComparison.InvariantCulture) == 0)
                return (targetWebPart as XsltListViewWebPart).ListName;
            return (targetWebPart as ListViewWebPart).ListName;
        }
        /// <summary>
        /// Target View Id -GUID
        /// </summary>
        /// <param name="srcWebPart"></param>
        /// <param name="targetWebPart"></param>
        /// <returns>sharepoint ViewGuid</returns>
        public string TargetViewId(TzSPWebPart srcWebPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
        {
            // Same selection as ListNameFromWebPart; the target must match the chosen class, or
            // the as-cast yields null and reading ViewGuid throws.
            if (string.Compare(srcWebPart.Type, "Microsoft.SharePoint.WebPartPages.XsltListViewWebPart", StringComparison.InvariantCulture) == 0)
                return (targetWebPart as XsltListViewWebPart).ViewGuid;
            return (targetWebPart as ListViewWebPart).ViewGuid;
        }
        /// <summary>
        /// Provision Quick Launch Nodes
        /// </summary>
        /// <param name="nodenames"></param>
        /// <param name="url"></param>
        public void OrderQuickLaunch(string[] nodenames, string url)
        {
            // This implementation does not order quick launch nodes; every call throws.
            throw new NotSupportedException();
        }

        public int GetWssIdByTermId(object rootWeb, Guid termId, string siteUrl)
        {
            // This overload is not supported here; the two-argument GetWssIdByTermId does the
            // lookup.
            throw new NotSupportedException();
        }
        /// <summary>
        /// Provision a document set after migration
        /// </summary>
        /// <param name="objList"></param>
        /// <param name="listItemId"></param>
        public void ProvisionDocumentSet(object objList, string listItemId)
        {
            LogHelper.WriteInfoLog("Started ProvisionDocumentSet for doc set : {0}", new object[] { listItemId });
            SPList list = null;

            try
            {
                // A cast of a non-SPList throws before list is assigned, so the catch logs the
                // variant without a list title.
                list = (SPList)objList;
                // Provisioning runs only when the list allows content types and one of them has an
                // id whose text contains "0x0120D520".
                if (list != null && list.AllowContentTypes && list.ContentTypes.Cast<SPContentType>().Any(item => item.Id.ToString().Contains("0x0120D520")))
                {
                    if (list.Folders != null && list.Folders.Count > 0)
                    {
                        // listItemId is parsed as an integer and the folder item with that id is
                        // provisioned as a document set. A bad id or a missing item is logged by
                        // the catch.
                        DocumentSet.GetDocumentSet(list.Folders.GetItemById(int.Parse(listItemId)).Folder).Provision();
                    }
                }
            }
            catch (Exception ex)
            {
                if (list != null)
                    LogHelper.WriteInfoLog("Failed ProvisionDocumentSet in list : {0}", new object[] { list.Title, ex });
                else
                    LogHelper.WriteInfoLog("Failed ProvisionDocumentSet in list : {0}", new object[] { ex });
            }

            // The end message is written whether provisioning succeeded, was skipped or failed.
            LogHelper.WriteInfoLog("Ended ProvisionDocumentSet for doc set : {0}", new object[] { listItemId });
        }
        /// <summary>
        /// return a List-Of-MetaDataDefaults objects that stores all the metadata fields of the list and there default value
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="listId"></param>
        /// <returns>MetaDataDefaults</returns>
        public List<MetaDataDefaults> GetListMetaDataDefaults(string siteUrl, Guid listId)
        {
            SPWeb rootWeb = null;
            var DefaultValues = new List<MetaDataDefaults>();
            try
            {
                rootWeb = SharePointUtils.OpenWeb(siteUrl);
                // This exception is swallowed by the empty catch below, so an unopenable web gives
                // an empty list.
                if (rootWeb == null)
                    throw new NullReferenceException(string.Format("Failed to open Web: {0}", siteUrl));
                
                SPList list = rootWeb.Lists[listId];

                if (list != null && list.RootFolder != null)
                {
                    // MetadataDefaults reads the column defaults stored for the list's folders.
                    // Here they are queried on the root folder only.
                    MetadataDefaults metaDefaultColumns = new MetadataDefaults(list);

                    foreach (SPField spfield in list.Fields)
                    {
                        // Hidden fields and fields in the "_Hidden" group are never reported.
                        if (spfield.Hidden == true || spfield.Group.Equals("_Hidden") == true)
                            continue;
                        //only field types that can hold a column default value are used
                        switch (spfield.Type)
                        {
                            case SPFieldType.Text:
                            case SPFieldType.Currency:
                            case SPFieldType.Choice:
                            case SPFieldType.Number:
                            case SPFieldType.MultiChoice:
                            case SPFieldType.DateTime:
                            case SPFieldType.Boolean:
                                break;
                            default:
                                // Field types outside the listed ones are kept only when
                                // TypeAsString is "Transcendence" or "TaxonomyFieldType". The
                                // continue inside the switch skips to the next field of the
                                // foreach.
                                if (spfield.TypeAsString.Equals("Transcendence") == false && spfield.TypeAsString.Equals("TaxonomyFieldType") == false)
                                    continue;
                                break;
                        }

                        // A null default means none is set on the root folder, and the field is
                        // left out of the result.
                        var fieldDefault = metaDefaultColumns.GetFieldDefault(list.RootFolder, spfield.InternalName);
                        if (fieldDefault != null)
                        {
                            MetaDataDefaults mdd = new MetaDataDefaults() { FieldName = spfield.InternalName, DefaultValue = fieldDefault };
                            DefaultValues.Add(mdd);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Any exception is swallowed above, so the caller gets the defaults gathered
                // before the failure; the web is released either way.
                SharePointUtils.DisposeWeb(rootWeb);
            }
            return DefaultValues;
        }

        /// <summary>
        /// Works like GetListMetaDataDefaults, but reads the column defaults set on the folder at
        /// folderUrl instead of on the list's root folder.
        /// </summary>
        public List<MetaDataDefaults> GetListFoldersDefaultValues(string siteUrl, Guid listId, string folderUrl)
        {
            SPWeb rootWeb = null;
            var DefaultValues = new List<MetaDataDefaults>();
            try
            {
                rootWeb = SharePointUtils.OpenWeb(siteUrl);
                if (rootWeb == null)
                    throw new NullReferenceException(string.Format("Failed to open Web: {0}", siteUrl));

                SPList list = rootWeb.Lists[listId];
                LogHelper.WriteInfoLog("List was not found!", new object[] { list.Title });
                if (list.RootFolder != null)
                {
                    MetadataDefaults metaDefaultColumns = new MetadataDefaults(list);
                    // The folder URL is resolved against the opened web, and its defaults are read
                    // for each qualifying field below.
                    SPFolder folder = rootWeb.GetFolder(folderUrl);
                    foreach (SPField spfield in list.Fields)
                    {
                        // The same field filter as GetListMetaDataDefaults applies: hidden and
                        // "_Hidden" fields are skipped, and only the listed types pass.
                        if (spfield.Hidden == true || spfield.Group.Equals("_Hidden") == true)
                            continue;
                        //only field types that can hold a column default value are used
                        switch (spfield.Type)
                        {
                            case SPFieldType.Text:
                            case SPFieldType.Currency:
                            case SPFieldType.Choice:
                            case SPFieldType.Number:
                            case SPFieldType.MultiChoice:
                            case SPFieldType.DateTime:
                            case SPFieldType.Boolean:
                                break;
                            default:
                                if (spfield.TypeAsString.Equals("Transcendence") == false && spfield.TypeAsString.Equals("TaxonomyFieldType") == false)
                                    continue;
                                break;
                        }

                        // Only defaults set for this folder are returned; a null result leaves the
                        // field out.
                        var fieldDefault = metaDefaultColumns.GetFieldDefault(folder, spfield.InternalName);
                        if (fieldDefault != null)
                        {
                            MetaDataDefaults mdd = new MetaDataDefaults() { FieldName = spfield.InternalName, DefaultValue = fieldDefault };
                            DefaultValues.Add(mdd);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                SharePointUtils.DisposeWeb(rootWeb);
            }

            return DefaultValues;
        }
        /// <summary>
        /// Check whether a feature definition is compatible, always true for this version
        /// </summary>
        /// <param name="featureDefinition"></param>
        /// <returns></returns>
        public bool FeatureIsCompatible(object featureDefinition)
        {
            // This implementation accepts every feature definition, whatever object is passed.
            return true;
        }

        public int GetSPMajorVersion()
        {
            // Fixed at 14, the same major version that GetCurrentQualifiedAssemblyName writes into
            // Talnelio assembly names.
            return 14;
        }
        /// <summary>
        /// Adding Navigation-nodes to the QuickLaunch
        /// </summary>
        /// <param name="spweb"></param>
        /// <param name="spnode"></param>
        public void AddtoQuickLaunch(object spweb, object spnode)
        {
            SPWeb web = spweb as SPWeb;
            SPNavigationNode node = spnode as SPNavigationNode;
            // The node is added to the quick launch of the parent web of spweb, not of spweb
            // itself, under LibrariesHeading.
            web.ParentWeb.Navigation.AddToQuickLaunch(node, LibrariesHeading);
        }
        /// <summary>
        /// Sets the recurrence flag on the list web parts of a calendar view
        /// </summary>
        /// <param name="currentView"></param>
        public void FixRecurrenceOnCalenderView(object currentView)
        {
            SPView spView = currentView as SPView;
            if (spView == null)
                return;

            // The manager is opened for the page at the view's URL in shared scope, so changes
            // apply to all users.
            SPLimitedWebPartManager webpartPageManager = spView.ParentList.ParentWeb.GetLimitedWebPartManager(spView.Url, PersonalizationScope.Shared);
            try
            {
                foreach (Microsoft.SharePoint.WebPartPages.WebPart webpart in webpartPageManager.WebParts)
                {
                    // Every IListWebPart on the page is updated, not only those bound to the
                    // view's list.
                    if (webpart is IListWebPart)
                    {
                        IListWebPart listViewWebPart = (IListWebPart)webpart;

                        // Parts that already carry the flag are skipped, so SaveChanges runs only
                        // for parts that change.
                        if ((listViewWebPart.ViewFlags & RecurrenceRowsetViewFlag) == RecurrenceRowsetViewFlag)
                            continue;

                        listViewWebPart.ViewFlags = listViewWebPart.ViewFlags | RecurrenceRowsetViewFlag;

                        webpartPageManager.SaveChanges(webpart);
                    }
                }
            }
            finally
            {
                // The manager is disposed even when saving a part throws; that exception still
                // reaches the caller.
                if (webpartPageManager != null)
                    ((IDisposable)webpartPageManager).Dispose();
                
            }
        }

        /// <summary>
        /// Parses the value into the business data field of the item and sets its related field
        /// </summary>
        /// <param name="spItem"></param>
        /// <param name="spField"></param>
        /// <param name="value"></param>
        public void SetBusinessDataValue(object spItem, object spField, string value)
        {
            try
            {
                SPListItem listItem = spItem as SPListItem;
                // Non-matching types give null here, and the null reference below is then caught
                // and logged like any other failure.
                SPBusinessDataField dataField = spField as SPBusinessDataField;

                // ParseAndSetValue fills the business data field, and the related field is then
                // set to the item's value of the field of the same title.
                dataField.ParseAndSetValue(listItem, value);
                listItem[dataField.RelatedField] = listItem[dataField.Title];
            }
            catch (Exception ex)
            {
                // Any failure is only logged, so the item may be left with the business data field
                // set but the related field not yet copied.
                LogHelper.WriteInfoLog("BusinessDataField Exception", new object[] { ex });
            }
        }
        #endregion
    }
}
