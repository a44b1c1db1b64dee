/*
 * Implements IUtilities on the SharePoint server object model, so callers can read and change
 * server-specific data through one interface. It reads a feature's list schema by reflection,
 * turns list validation exceptions into messages, and reads, creates and writes managed-metadata
 * terms and taxonomy values. It also toggles view flags on list web parts, reads and sets
 * publishing navigation flags, reorders Quick Launch nodes and reads column default values for
 * lists and folders. Most methods open an SPWeb from a URL through DeployerHelpers, work inside
 * try/finally, release the web with DeployerHelpers.DisposeWeb, and log failures through LogHelper
 * rather than throwing. The class has no instance fields, only two flag constants, so calls do not
 * affect one another through the instance.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Publishing.Navigation;
using System.Collections.Generic;
using System.Xml;

using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler;
using Microsoft.Office.DocumentManagement;
using System.Web;
namespace Talnelio.Common.SPS2010Handler
{
    /// <summary>
    /// Holds no instance fields besides the two constants below, so one instance can be shared by
    /// any number of callers.
    /// </summary>
    public class Utilities : IUtilities
    {
        /// <summary>
        /// Bit 22 (0x400000) of a web part's ViewFlags; ModifyViewFlags sets or clears it to match
        /// the requested ordered-view state.
        /// </summary>
        private const long OrderedViewFlag = 0x400000;
        /// <summary>
        /// Bit 13 (0x2000) of a list web part's ViewFlags; FixRecurrenceOnCalenderView ORs it in
        /// and leaves the other bits as they are.
        /// </summary>
        private const long RecurrenceViewFlag = 0x2000;

        #region IUtilities implementation
        /// <summary>
        /// Return the empty list temaplte schema
        /// Handle custom lists - which contain custom fields (which may coiincide with WSS site fields).
        /// Resolves the fields (template - global and local lcid).
        /// Handle FieldRef.
        /// </summary>
        /// <param name="featureId">Guid over the list instance</param>
        /// <param name="listName">Name of the list over the given instance</param>
        /// <returns></returns>
        public XmlDocument RetrieveFeatureListTemplateSchemaXml(Guid featureId, string listName, uint lcid)
        {
            // The farm-wide feature definition supplies both the assembly searched for the schema
            // loader type and the base directory that the schema path is built from.
            SPFeatureDefinition fd = SPFarm.Local.FeatureDefinitions[featureId];
            try
            {
                // Resolves a type by name from the assembly that defines SPFeatureDefinition, so a
                // type with no public entry point can be reached.
                Type fdType = fd.GetType().Assembly.GetType(ResourceStrings.zm(0x3843));
                // Reads a non-public instance property of the feature definition by reflection;
                // its value, converted to a string, becomes the base directory for the schema
                // path.
                string baseDir = Convert.ToString(fd.GetType().GetProperty(ResourceStrings.zm(0x3826), BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fd, null));
                // Combines the base directory and the list name through a format string into the
                // full path of the list's schema file.
                string fullpath = String.Format(ResourceStrings.zm(0x3810), baseDir, listName);
                // Invokes a member by name on the resolved type with the path, the feature
                // definition and a CultureInfo built from lcid with useUserOverride false, so
                // localized values follow that locale and not the user's settings. The as cast
                // yields null if the member returns anything other than an XmlDocument.
                return fdType.InvokeMember(ResourceStrings.zm(0x380C), BindingFlags.InvokeMethod | BindingFlags.Static | BindingFlags.Public | BindingFlags.Instance, null, fd, new object[] { fullpath, fd, new System.Globalization.CultureInfo((int)lcid, false) }) as XmlDocument;
            }
            catch (TargetInvocationException ex)
            {
                // Reflection wraps any exception thrown by the invoked member in
                // TargetInvocationException; throwing the inner one lets callers catch the real
                // exception type.
                throw ex.InnerException;
            }


        }
        /// <summary>
        /// Handles the SPException in Need namespaces
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public bool HandleListDataValidationException(Exception errException, out string validationMessage)
        {
            // The out parameter must be set on every path; it stays empty when the method returns
            // false, and also when a validation exception carries no failures.
            validationMessage = string.Empty;
            try
            {
                //We are handling the SPListDataValidationException only
                if (errException is SPListDataValidationException)
                {
                    SPListDataValidationException ex = errException as SPListDataValidationException;

                    // ItemFailure holds the failure raised for the item as a whole and may be null
                    // when only individual fields failed.
                    SPListDataValidationException.SPFailure itemFailure = ex.ItemFailure;

                    //The top level validation failure found on the SPListItem level
                    if (itemFailure != null)
                    {
                        LogHelper.LogInfo(ResourceStrings.zm(0x39E4), new object[] { itemFailure.ValidationType.ToString(), itemFailure.Name, itemFailure.Message });

                        // Assigns rather than appends, so the item-level message always comes
                        // first and the field messages are added after it.
                        validationMessage = String.Format(ResourceStrings.zm(0x39A3), itemFailure.Message);
                    }

                    //The additional field level failures
                    if (ex.FieldFailures != null)
                    {
                        // Each field failure is logged and appended in collection order, so all
                        // failures end up in one message string.
                        foreach (SPListDataValidationException.SPFailure fieldFailure in ex.FieldFailures)
                        {
                            LogHelper.LogInfo(ResourceStrings.zm(0x3973), new object[] { fieldFailure.ValidationType.ToString(), fieldFailure.Name, fieldFailure.Message });

                            validationMessage += String.Format(ResourceStrings.zm(0x394F), fieldFailure.Name, fieldFailure.Message);
                        }
                    }

                    // Returns true for every validation exception, even one with no item or field
                    // failures, in which case the message stays empty.
                    return true; //Indicates that the SPException was handled
                }
            }
            catch (Exception ex)
            {
                // A failure while formatting or logging is swallowed; the method then returns
                // false, and validationMessage may still hold the part built before the failure.
                LogHelper.LogInfo(ResourceStrings.zm(0x3902), new object[] { ex });
            }


            return false; //Indicates that the SPException was not handled
        }
        /// <summary>
        /// List of fields which should be copied through the deployer_special_fields_method
        /// </summary>
        public List<Guid> SpecialFieldsToBeModified
        {
            // Builds a new list on each read, so a caller can change the returned list without
            // affecting later reads.
            get
            {
                List<Guid> specialFields = new List<Guid>();
                // The list holds only the built-in content type field id.
                specialFields.Add(SPBuiltInFieldId.ContentType);

                return specialFields;
            }
        }
        /// <summary>
        /// Returns the current (OS-qualified) assemblyName with the current version.
        /// </summary>
        /// <param name="assemblyName">OS-qualified, but version outdated assembly name - first argument of Activator.CreateInstance(*string assemblyName, string typeName*).</param>
        /// <returns>OS-qualified, AND with last version.</returns>
        public string GetCurrentQualifiedAssemblyName(string assemblyName)
        {
            // Parsing into AssemblyName separates the simple name from the version; a string that
            // is not a valid assembly name makes the constructor throw to the caller.
            System.Reflection.AssemblyName mgName = new System.Reflection.AssemblyName(assemblyName);
            // Only assemblies whose simple name starts with the resource prefix (case-insensitive)
            // are rewritten; every other name is returned unchanged.
            if (mgName.Name.StartsWith(ResourceStrings.zm(0x3AD7), StringComparison.InvariantCultureIgnoreCase))
            {
                if (mgName.Version != null)
                { 
                    
                    assemblyName = assemblyName.Replace(mgName.Version.ToString(), ResourceStrings.zm(0x3A8D));
                }
                else
                {
                    // A name with no version part gets a version suffix appended instead.
                    assemblyName += ResourceStrings.zm(0x3AC8);
                }
                
            }
            return assemblyName;
        }
        /// <summary>
        /// Handles a situation where the default view, while is of hidden list, always cause a failure.
        /// </summary>
        /// <param name="listTemplateType"></param>
        /// <returns></returns>
        public bool HandleDefaultViewConflict(int listTemplateType)
        {
            // Only list template type 0x6A gets true; every other value returns false.
            if (listTemplateType == 0x6A)
                return true;
            return false;
        }
        /// <summary>
        /// Manipulate the (source read) managed metadata values as appropriate for the context of the (target) server.
        /// </summary>
        /// <param name="fieldNode"></param>
        /// <param name="field"></param>
        public void UpdateManagedMetadataField(XmlNode fieldNode, object field)
        {
            // Does nothing for null or for any object that is not a TaxonomyField.
            if(field as TaxonomyField != null)
            {
                var currentField = field as TaxonomyField;
                // The do/while(false) runs once; the continue further down jumps to the false
                // condition and leaves the loop, skipping the error element.
                do{
                    //Hanlde simple single-value managed-metadata
                    #region Hanlde simple single-value managed-metadata
                    try
                    {
                        // The split keeps at most two parts and the last one is taken. For
                        // example, a default of "A<sep>B<sep>C" splits into "A" and "B<sep>C", so
                        // "B<sep>C" is written; a default without a separator is written whole.
                        // Any exception in this block is ignored and the default is not written.
                        if(!string.IsNullOrEmpty(currentField.DefaultValue))
                        {
                            // Finds the first child with exactly that element name
                            // (case-sensitive); the element is created and appended only when it
                            // is missing, so repeated calls reuse it.
                            var valueNode = fieldNode.ChildNodes.Cast<XmlNode>().FirstOrDefault(o => string.Compare(o.Name, ResourceStrings.zm(0x3A7A)) == 0);
                            if(valueNode == null)
                            {
                                valueNode = fieldNode.OwnerDocument.CreateElement(ResourceStrings.zm(0x3A7A));
                                fieldNode.AppendChild(valueNode);
                            }
                            string[] defaultVal = currentField.DefaultValue.Split(StringSplits.LookupSplitter, 2, StringSplitOptions.RemoveEmptyEntries);
                            valueNode.InnerText = defaultVal[defaultVal.Length-1];
                        }
                    }
                    catch {}
                    #endregion
                    
                    //hanlde multi-valued (managed) metadata
                    if(currentField.AllowMultipleValues == true)
                    {
                        // The field node must already carry this attribute; it is set to one of
                        // two resource values depending on AllowMultipleValues.
                        fieldNode.Attributes[ResourceStrings.zm(0x3A62)].Value = (ResourceStrings.zm(0x3A6E));
                    }
                    else
                    {
                        fieldNode.Attributes[ResourceStrings.zm(0x3A62)].Value = ResourceStrings.zm(0x3A67);
                    }
                    string errString;
                    XmlElement errorNode;
                    XmlElement errorInfo;
                    // A second run-once block that scopes the taxonomy lookup; it sets errString
                    // only when no terms can be copied.
                    do
                    {
                        SPSite site;
                        Guid termStoreId;
                        Guid termSetId;
                        Guid termAnchor;
                        TaxonomySession session;
                        XmlNode termsNode;
                        XmlElement valuesNode;
                         // The field must be bound to a list, because the site comes from its
                         // ParentList.ParentWeb.
                         site = (currentField as Microsoft.SharePoint.SPField).ParentList.ParentWeb.Site;
                          termStoreId = (currentField as TaxonomyField).SspId;
                          termSetId = (currentField as TaxonomyField).TermSetId;
                          termAnchor = (currentField as TaxonomyField).AnchorId;
                          session = new TaxonomySession(site);
                          // errString is cleared first, so after this block it is non-null only on
                          // the two error branches below.
                          errString = null;
                    
                    
                        #region copy all terms of the anchro set
                    // When the site has no term stores, an error is recorded in place of the terms
                    // element.
                    if (session.TermStores != null && session.TermStores.Count > 0)
                    {
                        // The store is chosen by the field's SspId and the set by its TermSetId.
                        TermSet ts = session.TermStores[termStoreId].GetTermSet(termSetId);
                        termsNode = null;
                        var anchorTerm = ts.GetTerm(termAnchor);
                        foreach (var term2 in ts.GetAllTerms())
                        {
                            // With an AnchorId, only terms below the anchor term are copied; with
                            // Guid.Empty, every term in the set is copied.
                            if (termAnchor != Guid.Empty && term2.GetIsDescendantOf(anchorTerm) == false)
                            {
                                continue;
                            }
                            if(termsNode == null)
                            {
                                // The container is created lazily on the first matching term, so a
                                // set with no matches produces no terms element and leads to the
                                // error branch.
                                termsNode = fieldNode.OwnerDocument.CreateElement(ResourceStrings.zm(0x3A5A));
                            }
                            // The label is the full term path when the field renders paths,
                            // otherwise the term name, followed by TaxonomyGuidLabelDelimiter and
                            // the term id, for example "Sales" + delimiter + its Guid.
                            string value = ((currentField as TaxonomyField).IsPathRendered ? term2.GetPath() : term2.Name) + TaxonomyField.TaxonomyGuidLabelDelimiter + term2.Id.ToString();
                            //Terms
                            valuesNode = termsNode.OwnerDocument.CreateElement(ResourceStrings.zm(0x3A42));
                            valuesNode.InnerText = value;
                            termsNode.AppendChild(valuesNode);
                            
                        }
                        // termsNode is still null here when no term passed the filter.
                        if (termsNode != null) //no terms
                        {
                            fieldNode.AppendChild(termsNode);
                        }
                        else
                        {
                            // The error text names the field, its list and the site URL and is
                            // logged; the same text is also written into the XML below.
                            errString = String.Format(ResourceStrings.zm(0x3A45), currentField.Title, (currentField as SPField).ParentList.Title, site.Url);
                            LogHelper.LogInfo(errString, new object[0]);
                        }

                    }
                    else // the site doesn't have any Term stores and then the term metadata update process is failing!
                    {
                        errString = String.Format(ResourceStrings.zm(0x3BB1), currentField.Title, (currentField as SPField).ParentList.Title, site.Url);
                        LogHelper.LogInfo(errString, new object[0]);
                    }
                    #endregion copy all term of the anchor set
                    

                    }while(false);
                    // With no error, continue leaves the outer run-once loop, so no error element
                    // is added.
                    if(String.IsNullOrEmpty(errString))
                        continue;

                    // The error element with its info child is appended to the field node, so
                    // whoever reads this XML can see why terms are missing.
                    errorNode = fieldNode.OwnerDocument.CreateElement(ResourceStrings.zm(0x34DB));
                    errorInfo = errorNode.OwnerDocument.CreateElement(ResourceStrings.zm(0x34C1));
                    errorInfo.InnerText = errString;
                    errorNode.AppendChild(errorInfo);
                    fieldNode.AppendChild(errorNode);
                }while(false); //Cause the if statement to work once, and break back to the next-outer while.
                
            }    
        }
        /// <summary>
        /// Creates (if needed) the terms which contains terms of specified TS object.
        /// Terms that exists in the TS - will remain as is.
        /// </summary>
        /// <param name="listUrl">Web of the list, we will read name from it (internal name) and from there to the TS of the current field</param>
        /// <param name="terms">Non existing terms to create</param>
        public List<string> UpdateTermStore(string listUrl, List<string> terms, string listName, string propName)
        {
            // Always returned, even after a failure; it holds the existing terms plus any created
            // ones, each as name + separator + id.
            List<string> allTerms = new List<string>(); //default output
            SPWeb web = null;
            try
            {
                LogHelper.LogInfo(ResourceStrings.zm(0x34B2), new object[] { propName });
                
                web = DeployerHelpers.OpenWebByUrl(listUrl.Substring(0, listUrl.LastIndexOf('/')+1));
                //fetch current property
                TaxonomyField field = web.Lists[listName].Fields.GetField(propName) as TaxonomyField;
                // A field that is not a taxonomy field, or an empty terms list, leaves the method
                // with an empty result, even if the term set has terms.
                if(field != null && terms.Count > 0)
                {
                    // The second constructor argument false asks the session not to refresh its
                    // cache.
                    Microsoft.SharePoint.Taxonomy.TermStore termStore = 
                        (new TaxonomySession(web.Site, false)).TermStores[field.SspId];
                    
                    TermSet termSet = termStore.GetTermSet(field.TermSetId);
                    Term anchorTerm = null;
                    // The anchor is looked up only when the field has one; a null anchor disables
                    // the descendant filter below.
                    if(field.AnchorId != Guid.Empty)
                        anchorTerm = termSet.GetTerm(field.AnchorId);
                    
                    foreach(var currentTerm in termSet.GetAllTerms())
                    {
                        if(anchorTerm != null && currentTerm.GetIsDescendantOf(anchorTerm) == false)
                        {
                            continue;
                        }
                        // Existing terms are keyed as name + resource separator + id, so incoming
                        // terms are matched only when they use exactly this form (the comparison
                        // is case-sensitive).
                        allTerms.Add(currentTerm.Name + ResourceStrings.zm(0x3C82) + currentTerm.Id);
                    }
                    
                    foreach(var term in terms)
                    {
                        // Only terms not already in the list are created.
                        if(!allTerms.Contains(term))
                        {
                            try
                            {
                                //Will provision the term in his appropriate place
                                var addedTerm = TermFactory.CreateTermPath(termSet, anchorTerm, term);
                                // Committing after each term saves it on its own, so a failure
                                // affects only that term: it is logged and the loop goes on.
                                termStore.CommitAll();
                                // The created term is added in the same name + separator + id form
                                // as the existing ones.
                                allTerms.Add(addedTerm.Name + ResourceStrings.zm(0x3C82) + addedTerm.Id);
                            }
                            catch(Exception e)
                            {
                                LogHelper.LogInfo(ResourceStrings.zm(0x349D), new object[] { term, propName, e });
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                // Failures in opening the web or reading the field are logged, and whatever was
                // collected so far is returned.
                LogHelper.LogInfo(ResourceStrings.zm(0x345A), new object[] { propName, e });
            }
            finally
            {
                // Runs on every path; DisposeWeb is called with null when opening the web failed.
                DeployerHelpers.DisposeWeb(web);
            }
            return allTerms;
        }
        /// <summary>
        /// Read termset of the site, return users GUID string field 
        /// </summary>
        /// <param name="siteUrl">Site from which the term store is read</param>
        public List<string> GetTermsOfTermSet(string siteUrl, string sspId, string termSetId, string anchorId)
        {
            // Returned on every path; it is empty when the site has no term stores or when a
            // lookup throws.
            List<string> allTerms = new List<string>(); //default output
            try
            {

                //fetch current property
                TaxonomySession session = new TaxonomySession(DeployerHelpers.OpenSite(siteUrl));
                Microsoft.SharePoint.Taxonomy.TermStoreCollection termStores = session.TermStores;

                // Run-once loop, so the break below skips straight to the return.
                do //final cleanup,  break to the end of while
                {
                    // A null collection or a collection with no stores is logged with all four
                    // inputs, and the method returns the empty list.
                    if (termStores == null || session.TermStores.Count <= 0) //do not have taxonomy, or have termStores but no actual store
                    {
                        LogHelper.LogInfo(string.Format(ResourceStrings.zm(0x3412), siteUrl, termSetId, sspId, anchorId), new object[0]);
                        break;
                    }
                    
                    // Each id string is parsed with new Guid; a malformed id throws
                    // FormatException, which the catch below logs.
                    Microsoft.SharePoint.Taxonomy.TermStore termStore = session.TermStores[new Guid(sspId)];
                    TermSet termSet;
                    // An all-zero term set id selects a named term set from the store's system
                    // group instead of looking one up by id.
                    if (new Guid(termSetId) == Guid.Empty)
                    {
                        termSet = termStore.SystemGroup.TermSets[ResourceStrings.zm(0x3425)];
                    }
                    else
                        termSet = termStore.GetTermSet(new Guid(termSetId));

                    // The anchor term is fetched always, but the filter below applies only when
                    // anchorId is not the empty Guid.
                    Term anchorTerm = termSet.GetTerm(new Guid(anchorId));
                    foreach (var currentTerm in termSet.GetAllTerms())
                    {
                        if (new Guid(anchorId) != Guid.Empty && currentTerm.GetIsDescendantOf(anchorTerm) == false)
                        {
                            continue;
                        }
                        // Entries always use the term name, never the path, joined to the id by
                        // TaxonomyGuidLabelDelimiter.
                        string termWithGuid = currentTerm.Name + Microsoft.SharePoint.Taxonomy.TaxonomyField.TaxonomyGuidLabelDelimiter + currentTerm.Id;
                        allTerms.Add(termWithGuid);
                    }
                } while (false); //run once, break to the end of while
            }
            catch(Exception ex)
            {
                LogHelper.LogInfo(ResourceStrings.zm(0x3548), new object[] { siteUrl, ex });
            }

            return allTerms;
        }
        /// <summary>
        /// Query recurence item, in destination list for specific metadata value.
        /// </summary>
        /// <param name="spItem"></param>
        /// <param name="termId"></param>
        /// <returns></returns>
        public int GetWssIdByTermId(object spItem, Guid termId)
        {
            SPListItemCollection result = null;
            // -1 is returned when the root web lacks the property or when the query does not match
            // exactly one item.
            int itemId = -1;
            // spItem must be an SPListItem; the lookup always runs in the site collection's root
            // web, whatever web the item is in.
            SPWeb currentWeb = (spItem as SPListItem).ParentList.ParentWeb.Site.RootWeb;
            // The root web's property bag must hold the id of the list to query; without it, no
            // query runs.
            if (currentWeb.Properties.ContainsKey(ResourceStrings.zm(0x3529)))
            {
                Guid targetList = new Guid(currentWeb.Properties[ResourceStrings.zm(0x3529)]);
                
                    SPQuery query = new SPQuery();
                    // The CAML query text is a format string filled with the term id.
                    query.Query = string.Format(ResourceStrings.zm(0x351C), termId);
                    result = currentWeb.Lists[targetList].GetItems(query);
                // Zero or several matches both leave itemId at -1, so only a single match counts.
                if (result.Count == 1)
                {
                    // The id is read from a named field of the matching item and parsed as an int.
                    itemId = int.Parse(result[0][ResourceStrings.zm(0x36B0)].ToString());
                }
            }
            return itemId;
        }
        /// <summary>
        /// Sets the actual Taxonomy MultyChoice values of the field
        /// by searching the field list for the right term and setting it 
        /// as the value of the field.
        /// </summary>
        /// <param name="spItem">The list item on which the field's value should be set</param>
        /// <param name="taxonomyFields">Taxonomy fields with their corresponding values</param>
        public void SetTaxonomyFieldValue(object spItem, Dictionary<object, List<string>> taxonomyFields)
        {
            // Anything that is not an SPListItem makes the call a no-op.
            SPListItem item = spItem as SPListItem;
            if (item == null)
                return;
            foreach (var item1 in taxonomyFields)
            {
                // Dictionary keys that are not taxonomy fields are skipped; each remaining field's
                // Title is passed on for logging only.
                var field = item1.Key as TaxonomyField;
                if (field == null)
                    continue;
                SetTaxonomyFieldValue(item, field, field.Title, item1.Value);
            }
        }
        /// <summary>
        /// Perform the actual assignment of term set value in field instance
        /// </summary>
        /// <param name="item"></param>
        /// <param name="field"></param>
        /// <param name="fieldName"></param>
        /// <param name="fieldValues"></param>
        private void SetTaxonomyFieldValue(SPListItem item, TaxonomyField field, string fieldName, List<string> fieldValues)
        {
            // Multi-value fields get a collection; single-value fields get one TaxonomyFieldValue
            // in the else branch.
            if (field.AllowMultipleValues == true)
            {
                TaxonomyFieldValueCollection taxValues = new Microsoft.SharePoint.Taxonomy.TaxonomyFieldValueCollection(field);

                foreach (var value in fieldValues)
                {
                    LogHelper.LogInfo(ResourceStrings.zm(0x36B7), new object[] { fieldName, value });
                    // Each input string is parsed by the TaxonomyFieldValue constructor and added
                    // in input order.
                    TaxonomyFieldValue fieldValue = new TaxonomyFieldValue(value);
                    taxValues.Add(fieldValue);
                }
                // The field's default is used only when no values were supplied.
                if (fieldValues.Count == 0 && !string.IsNullOrEmpty(field.DefaultValue))
                {
                    // For example, a default that splits into exactly two parts is added whole as
                    // one value.
                    var defaultVal = field.DefaultValue.Split(StringSplits.LookupSplitter, StringSplitOptions.RemoveEmptyEntries);
                    
                    if(defaultVal.Length == 2){
                        var value = new TaxonomyFieldValue(field.DefaultValue);
                        taxValues.Add(value);
                    }
                    else
                    {
                        // Each pass reads two parts, because i is also incremented inside the
                        // body. For example, with parts [a,b,c,d] the values built are a +
                        // resource separator + b, then c + resource separator + d, and the loop
                        // stops at i = 4.
                        int i=0;
                        for(;i<defaultVal.Length;i++)
                        {
                            var value = new TaxonomyFieldValue(defaultVal[i++] + ResourceStrings.zm(0x368F) + defaultVal[i]);
                            taxValues.Add(value);
                        }
                    }
                }
                
                // The collection is written even when it stayed empty.
                field.SetFieldValue(item, taxValues);
            }
            else
            {
                // Only the first supplied value is used; any further values are ignored for a
                // single-value field.
                if (fieldValues != null && fieldValues.Count > 0)
                {
                    var value = new TaxonomyFieldValue(fieldValues[0]);
                    LogHelper.LogInfo(ResourceStrings.zm(0x36B7), new object[] { fieldName, fieldValues[0] });
                    field.SetFieldValue(item, value);
                    return;
                }
                // With no values and no default, the field is left untouched.
                if (!string.IsNullOrEmpty(field.DefaultValue))
                {
                    var value = new TaxonomyFieldValue(field.DefaultValue);
                    field.SetFieldValue(item, value);
                }
            }
        }
        /// <summary>
        /// Modify the XSLT ListView WebPart property of defaultview.
        /// </summary>
        public bool ModifyViewFlags(string siteUrl, Guid listGuid, string viewUrl, bool orderedView)
        {
            SPWeb web = null;
            string metaManagerId = String.Empty;
            SPLimitedWebPartManager metaManager = null;
            try
            {
                // Returns false without logging when the web cannot be opened.
                web = DeployerHelpers.OpenWebByUrl(siteUrl);
                if (web == null)
                    return false;
                SPList list = web.Lists[listGuid];
                if (list == null)
                    return false;
                // The page URL comes from siteUrl and viewUrl through a format string; it is also
                // used in the log messages.
                metaManagerId = string.Format(ResourceStrings.zm(0x3672), siteUrl, viewUrl);
                
                metaManager = web.GetLimitedWebPartManager(metaManagerId, System.Web.UI.WebControls.WebParts.PersonalizationScope.Shared);
                foreach (Microsoft.SharePoint.WebPartPages.WebPart currentWp in metaManager.WebParts)
                {
                    // Only web parts whose title equals the list title (case-insensitive) are
                    // considered.
                    if (String.Compare(currentWp.Title, list.Title, true) != 0)
                    {
                        continue;
                    }

                        XsltListViewWebPart xlWp = currentWp as XsltListViewWebPart;
                        if (xlWp != null)
                        {
                            bool propertyChanged = false;
                            // Sets the bit when an ordered view is requested and the bit is
                            // missing. For example, flags 0x1 become 0x400001.
                            if (orderedView && (((long)xlWp.ViewFlags) & OrderedViewFlag) != OrderedViewFlag)
                            {
                                //preserve ordered view
                                xlWp.ViewFlags = xlWp.ViewFlags | (SPViewFlags)OrderedViewFlag;
                                propertyChanged = true;
                            }
                            // Clears the bit when an ordered view is not requested and the bit is
                            // set. For example, flags 0x400001 become 0x1.
                            if (!orderedView && ((((long)xlWp.ViewFlags) & OrderedViewFlag) == OrderedViewFlag))
                            {
                                //preserve ordered view
                                xlWp.ViewFlags = xlWp.ViewFlags & (~(SPViewFlags)OrderedViewFlag);
                                propertyChanged = true;
                            }
                            // A web part already in the requested state is not saved, and the
                            // search moves on to the next matching web part.
                            if (!propertyChanged)
                                continue;
                            metaManager.SaveChanges(currentWp);

                            web.Update();
                            LogHelper.LogInfo(ResourceStrings.zm(0x367A), new object[] { metaManagerId });
                            // Stops at the first web part that was changed and saved; later
                            // matching web parts are not checked.
                            return true;
                        }
                    }                 
            }
            catch (Exception err)
            {
                // Failures are logged with the page URL, and the method returns false.
                LogHelper.LogInfo(ResourceStrings.zm(0x3638), new object[] { metaManagerId, err });
                
            }
            finally
            {
                // The manager's own web is disposed first, then the manager, then the web opened
                // here, so each of the three objects is released.
                if (metaManager != null)
                {
                    if (metaManager.Web != null)
                        metaManager.Web.Dispose();
                    (metaManager as IDisposable).Dispose();
                }
                DeployerHelpers.DisposeWeb(web);
            }
            // Reached when no matching XSLT list view web part needed a change.
            return false;
        }
        /// <summary>
        /// Retrieving pages navigation flags
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <returns>
        /// The navigation properties are returned in a similar structure as with the task UpdateNavigationFlags.
        /// Key/value of currentIncludePages, globalIncludePage currentIncludeSubs, globalIncludeSubs
        /// Values are true/false
        /// </returns>
        public Dictionary<string, bool> GetNavigationFlags(string siteUrl)
        {
            // Holds four entries when navigation is read, and stays empty after an error or when
            // navigation is null.
            Dictionary<string, bool> retValue = new Dictionary<string,bool>(4);
            SPWeb web = null;
            PortalNavigation portalNavigation = default(PortalNavigation);
            PublishingWeb publishingWeb = null;
            try
            {
                web = DeployerHelpers.OpenWebByUrl(siteUrl);
                // web.Title is read right away, so a null web throws here; the catch logs it and
                // the empty dictionary is returned.
                LogHelper.LogWithLevel(LogLevel.Enterprise, ResourceStrings.zm(0x37F5), new object[] { web.Title });
                publishingWeb = PublishingWeb.GetPublishingWeb(web);
                portalNavigation = publishingWeb.Navigation;
                if (portalNavigation != null)
                {
                    LogHelper.LogWithLevel(LogLevel.Enterprise, ResourceStrings.zm(0x37DC), new object[] { portalNavigation.GlobalIncludeSubSites,
                    portalNavigation.GlobalIncludePages, portalNavigation.CurrentIncludeSubSites,
                    portalNavigation.CurrentIncludePages });

                    // The keys are resource strings for the two global flags and the two current
                    // flags, in that order.
                    retValue.Add(ResourceStrings.zm(0x30F3), portalNavigation.GlobalIncludeSubSites);
                    retValue.Add(ResourceStrings.zm(0x371C), portalNavigation.GlobalIncludePages);
                    retValue.Add(ResourceStrings.zm(0x3725), portalNavigation.CurrentIncludeSubSites);
                    retValue.Add(ResourceStrings.zm(0x30E5), portalNavigation.CurrentIncludePages);
                }

            }
            catch (Exception ex)
            {
                LogHelper.LogWithLevel(LogLevel.Enterprise, ResourceStrings.zm(0x30D9), new object[] { siteUrl,
                ex
                });
            }
            finally
            {
                DeployerHelpers.DisposeWeb(web);
                // The publishing web is closed in addition to disposing the underlying web.
                if (publishingWeb != null)
                    publishingWeb.Close();
            }
            return retValue;
        }
        /// <summary>
        /// Modifying the navigation flags of a site (publisihng)
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="includeSubSiteNavigation"></param>
        /// <param name="includePageNavigation"></param>
        public void UpdateNavigationFlags(string siteUrl, bool includeSubSiteNavigation, bool includePageNavigation, bool isGlobal)
        {
            PublishingWeb publishingWeb = null;
            PortalNavigation nav = default(PortalNavigation);
            SPWeb web = null;
            try
            {
                web = DeployerHelpers.OpenWebByUrl(siteUrl);
                // isGlobal decides which pair of flags is changed, and it also chooses the log
                // message.
                if (isGlobal == true)
                    LogHelper.LogWithLevel(LogLevel.Enterprise, ResourceStrings.zm(0x3093), new object[] { web.Title });
                else
                    LogHelper.LogWithLevel(LogLevel.Enterprise, ResourceStrings.zm(0x3062), new object[] { web.Title });
                LogHelper.LogWithLevel(LogLevel.Enterprise, ResourceStrings.zm(0x3032), new object[] { includeSubSiteNavigation, includePageNavigation });
                publishingWeb = PublishingWeb.GetPublishingWeb(web);
                nav = publishingWeb.Navigation;
                if (nav != null)
                {
                    if (isGlobal == true)
                    {
                        nav.GlobalIncludeSubSites = includeSubSiteNavigation;
                        nav.GlobalIncludePages = includePageNavigation;
                    }
                    else
                    {
                        nav.CurrentIncludeSubSites = includeSubSiteNavigation;
                        nav.CurrentIncludePages = includePageNavigation;
                    }
                    // Logs the current-navigation pair even when only the global pair was changed.
                    LogHelper.LogWithLevel(LogLevel.Enterprise, ResourceStrings.zm(0x300D), new object[] { nav.CurrentIncludeSubSites, nav.CurrentIncludePages });
                }
                // Update saves the changed flags to the publishing web before it is closed.
                publishingWeb.Update();

                publishingWeb.Close();
            }
            catch (Exception ex)
            {
                // Errors are logged with the site URL and not rethrown, so the caller gets no sign
                // of failure.
                LogHelper.LogWithLevel(LogLevel.Enterprise, ResourceStrings.zm(0x31CF), new object[] { siteUrl,
                ex });
            }
            finally
            {
                DeployerHelpers.DisposeWeb(web);
            }
        }

        /// <summary>
        /// Returns the fields in the list which difference between their internal and static name.
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="listGuid"></param>
        /// <returns></returns>
        public Dictionary<string, string> FieldsWithDiffInternalAndStaticName(string siteUrl, Guid listGuid, Dictionary<string, string> sourceTargetFields)
        {
            SPWeb web = null;
            // Maps a source key to the internal name of the target field found by its static name;
            // fields that need no change are left out.
            Dictionary<string, string> retValue = new Dictionary<string, string>(0);
            try
            {
                web = DeployerHelpers.OpenWebByUrl(siteUrl);
                SPList list = web.Lists[listGuid];
                 foreach (KeyValuePair<string, string> kvp in sourceTargetFields)
                 {
                    // Only target names containing the resource marker are checked; all others are
                    // skipped.
                    if (!kvp.Value.Contains(ResourceStrings.zm(0x3184)))
                        continue;
                    // A name that already exists among the list's fields needs no mapping.
                    if (list.Fields.ContainsField(kvp.Value))
                        continue; //Found; nothing to do
                    // The marker is swapped for a second resource string and the field is looked
                    // up by static name; if it is found, its internal name is recorded under the
                    // source key.
                    var spField = list.Fields.TryGetFieldByStaticName(kvp.Value.Replace(ResourceStrings.zm(0x3184), ResourceStrings.zm(0x318A)));
                    if(spField != null)
                        retValue[kvp.Key] = spField.InternalName;
                 }
                // There is no catch, so an exception reaches the caller after the finally block
                // disposes the web.
                return retValue;
            }
            finally
            {
                DeployerHelpers.DisposeWeb(web);
            }
        }                                                                                            
       
        
        /// <summary>
        /// targetWebPart must be an XsltListViewWebPart when the source type equals the resource
        /// name (culture-invariant, case-sensitive), and a ListViewWebPart otherwise.
        /// </summary>
        public string ListNameFromWebPart(Talnelio.Common.SPS2003Handler.TzSPWebPart srcWebPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
        {         
            if (string.Compare(srcWebPart.Type, ResourceStrings.zm(0x3172), System.StringComparison.InvariantCulture) == 0)
            {
                return (targetWebPart as Microsoft.SharePoint.WebPartPages.XsltListViewWebPart).ListName;
            }           
                return (targetWebPart as Microsoft.SharePoint.WebPartPages.ListViewWebPart).ListName;    
        }
        /// <summary>
        /// Uses the same type dispatch as ListNameFromWebPart; the XSLT case reads ViewGuid through
        /// the BaseXsltListWebPart base type.
        /// </summary>
        public string TargetViewId(Talnelio.Common.SPS2003Handler.TzSPWebPart srcWebPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
        {
            if (string.Compare(srcWebPart.Type, ResourceStrings.zm(0x3172), System.StringComparison.InvariantCulture) == 0)
            {
                return ((Microsoft.SharePoint.WebPartPages.BaseXsltListWebPart)(targetWebPart as Microsoft.SharePoint.WebPartPages.XsltListViewWebPart)).ViewGuid;
            }
               
            return (targetWebPart as Microsoft.SharePoint.WebPartPages.ListViewWebPart).ViewGuid;
  
        }
        /// <summary>
        /// Order local QuickLaunch or QuickLaunch2 nodes.
        /// </summary>
        /// <param name="nodeNames">Nodes names to arrange.</param>
        public void OrderQuickLaunch(string[] nodeNames, string url)
        {
            //Order nodes
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                // The SPSite is created inside the elevated delegate so that it runs with the
                // elevated identity.
                using (SPSite siteElevated = new SPSite(url))
                {
                    using (SPWeb webElevated = siteElevated.OpenWeb())
                    {
                        try
                        {
                            SPNavigationNodeCollection quickLaunchColl = webElevated.Navigation.QuickLaunch;
                            // The node count is read once, before any move; moving nodes does not
                            // change it.
                            int c = quickLaunchColl.Count;
                            // n counts only the nodes actually placed, so a name that is not found
                            // does not use up a position.
                            int n = 0;
                            foreach (string nodeName in nodeNames)
                            {
                                SPNavigationNode node = null;
                                try
                                {
                                    // Takes the first node whose title matches exactly.
                                    node = quickLaunchColl.Cast<SPNavigationNode>().FirstOrDefault(o => o.Title == nodeName);
                                }
                                catch (Exception e)
                                {
                                    LogHelper.LogWithLevel(LogLevel.Error, ResourceStrings.zm(0x3294), new object[] { nodeName, e });
                                }
                                if (node == null)
                                {
                                    LogHelper.LogWithLevel(LogLevel.Error, ResourceStrings.zm(0x3265), new object[] { nodeName, null });
                                    continue;
                                }

                                // For example, with c = 5 and names [A,B,C]: A is moved first; B
                                // (n = 1) is placed after the node at index 0, which is now A; C
                                // (n = 2) is placed after index 1. A node with n >= c - 1 is moved
                                // last instead.
                                if (n == 0)
                                {
                                    node.MoveToFirst(quickLaunchColl);
                                }

                                if (n >= c - 1)
                                {
                                    node.MoveToLast(quickLaunchColl);
                                }
                                else
                                {
                                    if (n > 0 && n < c)
                                    {
                                        node.Move(quickLaunchColl, quickLaunchColl[n - 1]);
                                    }
                                }

                                n++;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors here go to the console, not to LogHelper.
                            Console.WriteLine(ResourceStrings.zm(0x3237) + ex.Message + ResourceStrings.zm(0x322B) + ex.StackTrace);
                        }
                    }
                }
            });
        }

        public List<MetaDataDefaults> GetListMetaDataDefaults(string siteUrl, Guid listId)
        {
            SPWeb web = null;
            // Returned on every path; it holds only the fields whose default value was found
            // before any failure.
            List<MetaDataDefaults> metaDataList = new List<MetaDataDefaults>();
            try
            {
                web = DeployerHelpers.OpenWebByUrl(siteUrl);
                // The exception is caught by the empty catch below, so an unknown site yields an
                // empty list.
                if (web == null)
                    throw new NullReferenceException(string.Format(ResourceStrings.zm(0x3144), siteUrl));
                var splist = web.Lists[listId];
                if (splist.RootFolder != null)
                {
                    // MetadataDefaults reads the column default values stored for the list's
                    // folders.
                    MetadataDefaults metaDefaultValues = new MetadataDefaults(splist);
                    foreach (SPField field in splist.Fields)
                    {
                        // Hidden fields and fields in one named group are skipped.
                        if ((field.Hidden) || field.Group.Equals(ResourceStrings.zm(0x3132)))
                            continue;

                        // Only fields of the listed base types, or of the two type names given as
                        // strings, are read; all others are skipped.
                        if (field.Type != SPFieldType.Text &&
                                field.Type != SPFieldType.Currency &&
                                field.Type != SPFieldType.Choice &&
                                field.Type != SPFieldType.Number &&
                                field.Type != SPFieldType.MultiChoice &&
                                field.Type != SPFieldType.DateTime &&
                                field.Type != SPFieldType.Boolean &&
                                !field.TypeAsString.Equals(ResourceStrings.zm(0x313A)) &&
                                !field.TypeAsString.Equals(ResourceStrings.zm(0x3128)))
                            continue;

                        // Reads the defaults set on the root folder; null means no default is set
                        // for that field.
                        string val = metaDefaultValues.GetFieldDefault(splist.RootFolder, field.InternalName);
                        if (val != null)
                        {
                            MetaDataDefaults metaData = new MetaDataDefaults();
                            metaData.FieldName = field.InternalName;
                            metaData.DefaultValue = val;
                            metaDataList.Add(metaData);
                        }
                   }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                DeployerHelpers.DisposeWeb(web);
            }
            return metaDataList;
        }

        public List<MetaDataDefaults> GetListFoldersDefaultValues(string siteUrl, Guid listId, string folderUrl)
        {
            SPWeb web = null;
            // Same filtering as GetListMetaDataDefaults, but the defaults are read from the folder
            // given by folderUrl instead of the root folder.
            List<MetaDataDefaults> metaDataList =  new List<MetaDataDefaults>();//call overriden function to read the folder defaults
            try
            {
                web = DeployerHelpers.OpenWebByUrl(siteUrl);
                if (web == null)
                    throw new NullReferenceException(string.Format(ResourceStrings.zm(0x3144), siteUrl));
                var splist = web.Lists[listId];
                LogHelper.LogInfo(ResourceStrings.zm(0x3103), new object[] { splist.Title });
                if (splist.RootFolder != null)
                {
                    MetadataDefaults metaDefaultValues = new MetadataDefaults(splist);
                    // The folder is resolved relative to the opened web.
                    SPFolder folder = web.GetFolder(folderUrl);//Get destination folder

                    //iterate through all list fields
                    foreach (SPField field in splist.Fields)
                    {
                        if ((field.Hidden) || field.Group.Equals(ResourceStrings.zm(0x3132)))
                            continue;
                        
                        if(field.Type != SPFieldType.Text && 
                                field.Type != SPFieldType.Currency && 
                                field.Type != SPFieldType.Choice && 
                                field.Type != SPFieldType.Number && 
                                field.Type != SPFieldType.MultiChoice && 
                                field.Type != SPFieldType.DateTime && 
                                field.Type != SPFieldType.Boolean && 
                                !field.TypeAsString.Equals(ResourceStrings.zm(0x313A)) && 
                                !field.TypeAsString.Equals(ResourceStrings.zm(0x3128)))
                            continue;
                        // Reads the default set on that folder; null means there is none.
                        string val = metaDefaultValues.GetFieldDefault(folder, field.InternalName); //get metadata value
                        if (val != null)
                        {
                            MetaDataDefaults metaData = new MetaDataDefaults();
                            metaData.FieldName = field.InternalName; //Add values to list
                            metaData.DefaultValue = val;
                            metaDataList.Add(metaData);
                        }
                       
                    }
                }

            }
            catch(Exception){

            }
            finally{
                DeployerHelpers.DisposeWeb(web);
            }
            return metaDataList;
        }

        public bool SharepointIsWSSVersion
        {
            get
            {
                // Always false for this handler.
                return false;
            }
        }

        /// <summary>
        /// BMs uses different values for the managed meata field - depends on the type of server.
        /// we need to create the metadata field values accordingly.
        /// </summary>
        /// <param name="spItem"></param>
        /// <param name="spField"></param>
        /// <returns></returns>
        public object GetTaxonomyFieldValuesForDeployer(object spItem, object spField)
        {
            var item = spItem as SPListItem;
            // The as casts give null for anything that is not a taxonomy field, and that leads to
            // the null return.
            var tfield = (spField as SPField) as TaxonomyField;
            do
            {//return null when something is wrong
                if(tfield == null)
                    break;
                // The item's value for the field is validated and split by the lookup splitter;
                // item must not be null.
                string[] inputTerm = tfield.GetValidatedString(item[tfield.Id]).Split(StringSplits.LookupSplitter, StringSplitOptions.None);

                //The number of items in the taxonomy
                List<string> fieldValues = new List<string>(inputTerm.Length / 2);
                // Takes every odd-indexed part. For example, parts [p0,p1,p2,p3] give [p1,p3].
                int termPlace = 1; //First item is the Name

                while(termPlace < inputTerm.Length)
                {
                    fieldValues.Add(inputTerm[termPlace]);

                    termPlace += 2;
                }
                // Returns null, not an empty list, when no parts were collected.
                if(fieldValues.Count > 0)
                    return fieldValues;
            }while(false);
            return null;
        }

        public bool FeatureIsCompatible(object featureDefinition)
        {
            SPFeatureDefinition fd = featureDefinition as SPFeatureDefinition;
            // Compatibility levels below 15 are rejected; featureDefinition must be an
            // SPFeatureDefinition.
            if (fd.CompatibilityLevel < 15)
            {
                return false;
            }
            return true;
        }

        public int GetSPMajorVersion()
        {
            // The same value 15 that FeatureIsCompatible uses as its threshold.
            return 15;
        }

        public void ProvisionDocumentSet(object objList, string listItemId)
        {
        }

        public void AddtoQuickLaunch(object spweb, object spnode)
        {
            SPWeb web = spweb as SPWeb;
            SPNavigationNode node = spnode as SPNavigationNode;

            // The node is added under the Sites heading of the parent web's Quick Launch, not the
            // Quick Launch of the web passed in.
            web.ParentWeb.Navigation.AddToQuickLaunch(node,  SPQuickLaunchHeading.Sites);
        }

        #endregion

        public void FixRecurrenceOnCalenderView(object currentView)
        {
            SPView view=null;
            view = currentView as SPView;
            // Anything that is not an SPView makes the call a no-op.
            if (view == null)
                return;            
            // Gets the shared-scope web part manager for the view's page; the finally block below
            // disposes it together with its web.
            SPLimitedWebPartManager spWebPartManager = view.ParentList.ParentWeb.GetLimitedWebPartManager(view.Url, System.Web.UI.WebControls.WebParts.PersonalizationScope.Shared);
            try
            {
                foreach (Microsoft.SharePoint.WebPartPages.WebPart wp in spWebPartManager.WebParts)
                {
                    // Only list web parts have ViewFlags, so all other web parts are skipped.
                    if (!(wp is IListWebPart))
                        continue;
                    IListWebPart iListWp = (IListWebPart)wp;

                    if ((((long)iListWp.ViewFlags) | RecurrenceViewFlag) != RecurrenceViewFlag)
                    {
                        // The OR keeps every other flag bit and adds the recurrence bit; each
                        // changed web part is saved on its own.
                        iListWp.ViewFlags = iListWp.ViewFlags | (SPViewFlags)RecurrenceViewFlag;
                        spWebPartManager.SaveChanges(wp);
                    }
                }
            }
            finally
            {
                // Runs even when the loop throws, so the manager's web and the manager are always
                // released.
                spWebPartManager.Web.Dispose();
                (spWebPartManager as IDisposable).Dispose();
            }         
        }
        public void SetBusinessDataValue(object spItem, object spField, string value)
        {
            try
            {
                SPListItem item = spItem as SPListItem;
                SPBusinessDataField field = spField as SPBusinessDataField;
                // The field must be a business data field; ParseAndSetValue parses the string into
                // the item's value for that field.
                field.ParseAndSetValue(item, value);
                // After parsing, the related field is set to the item's value of the same title.
                item[field.RelatedField] = item[field.Title];
            }
            catch (Exception ex)
            {
                // Any failure, including a field of the wrong type, is logged and not rethrown.
                LogHelper.LogInfo(ResourceStrings.zm(0x32EA), new object[] { ex });
            }
        }
    }
}
