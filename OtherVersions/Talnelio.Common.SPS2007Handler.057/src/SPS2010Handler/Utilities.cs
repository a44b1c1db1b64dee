/*
 * Handles the heavier parts of the SharePoint handler: it loads list schemas through reflection,
 * turns list validation errors into messages, rewrites assembly names, and works with managed
 * metadata. The taxonomy methods write a field's default value and its full list of terms into
 * field XML, add missing terms to a term set, list a term set's terms, map a term id to its
 * site-level lookup id, and write term values onto items through SetTaxonomyItemValue. Term values
 * are built as label + separator + term id throughout, so lists from different methods can be
 * compared directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Taxonomy;
using Talnelio.Common.Interop.WinApi;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler;

namespace Talnelio.Common.SPS2010Handler
{
    public partial class Utilities : IUtilities
    {
        /// <summary>
        /// Loads a list template's schema XML from a feature through reflection: it gets a helper
        /// type from the assembly that defines SPFeatureDefinition, reads a non-public instance
        /// property for the feature's root directory, and invokes a member with the schema path,
        /// the feature and the culture.
        /// </summary>
        public XmlDocument RetrieveFeatureListTemplateSchemaXml(Guid featureId, string listName, uint lcid)
        {
            // An unknown featureId is not checked here; it shows up as an exception when GetType
            // is called on the result.
            SPFeatureDefinition featureDefinition = SPFarm.Local.FeatureDefinitions[featureId];
            try
            {
                System.Type utilityType = featureDefinition.GetType().Assembly.GetType(StringTable.zm(30658));
                string rootDirectory = (string)featureDefinition.GetType().GetProperty(StringTable.zm(30511), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(featureDefinition, null);
                string schemaPath = string.Format(StringTable.zm(30481), rootDirectory, listName);
                // The culture is created with useUserOverride false, so user locale overrides on
                // the machine do not change the schema loading.
                return utilityType.InvokeMember(StringTable.zm(30581), (System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.InvokeMethod), null, featureDefinition, new object[3] { schemaPath, featureDefinition, new System.Globalization.CultureInfo((int) lcid, false) }) as XmlDocument;
            }
            catch (System.Reflection.TargetInvocationException invocationException)
            {
                // Unwraps the reflection wrapper so that callers see the exception thrown by the
                // invoked member.
                throw invocationException.InnerException;
            }
        }

        /// <summary>
        /// Returns true and builds validationMessage when the exception is an
        /// SPListDataValidationException; any other exception returns false with an empty message.
        /// </summary>
        public bool HandleListDataValidationException(Exception errException, out string validationMessage)
        {
            SPListDataValidationException validationException = null;
            SPListDataValidationException.SPFailure itemFailure = null;
            validationMessage = string.Empty;
            try
            {
                if (errException is SPListDataValidationException)
                {
                    validationException = errException as SPListDataValidationException;
                    itemFailure = validationException.ItemFailure;
                    if (itemFailure != null)
                    {
                        LogHelper.LogInfo(StringTable.zm(30573), new object[3] { itemFailure.ValidationType.ToString(), itemFailure.Name, itemFailure.Message });
                        // The item-level failure starts the message; each field failure is then
                        // appended after it.
                        validationMessage = string.Format(StringTable.zm(30370), itemFailure.Message);
                    }
                    if (validationException.FieldFailures != null)
                    {
                        foreach (SPListDataValidationException.SPFailure fieldFailure in validationException.FieldFailures)
                        {
                            LogHelper.LogInfo(StringTable.zm(30450), new object[3] { fieldFailure.ValidationType.ToString(), fieldFailure.Name, fieldFailure.Message });
                            validationMessage = validationMessage + string.Format(StringTable.zm(30262), fieldFailure.Name, fieldFailure.Message);
                        }
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.zm(30211), new object[1] { ex });
            }
            // Also reached when logging or formatting throws; the message may then be partly
            // built.
            return false;
        }

        /// <summary>
        /// Builds a new list on each read, so callers may change it without affecting other
        /// callers.
        /// </summary>
        public List<Guid> SpecialFieldsToBeModified
        {
            get
            {
                return new List<Guid> {Microsoft.SharePoint.SPBuiltInFieldId.ContentType};
            }
        }
        
        /// <summary>
        /// Returns the assembly name unchanged when its simple name starts with a fixed prefix.
        /// Otherwise it swaps in a fixed version string, or appends a suffix when the name has no
        /// version.
        /// </summary>
        public string GetCurrentQualifiedAssemblyName(string assemblyName)
        {
            AssemblyName parsedName = new AssemblyName(assemblyName);
            if (parsedName.Name.StartsWith(StringTable.zm(30302), StringComparison.InvariantCultureIgnoreCase))
            {
                return assemblyName;
            }
            if (parsedName.Version != null)
            {
                if (parsedName.Version.ToString() != StringTable.zm(30196))
                {
                    // Plain text replacement, so any other text equal to the old version string is
                    // replaced too.
                    assemblyName = assemblyName.Replace(parsedName.Version.ToString(), StringTable.zm(30196));
                }
            }
            else
            {
                assemblyName += StringTable.zm(30281);
            }
            return assemblyName;
        }

        /// <summary>
        /// True only for the Events list template.
        /// </summary>
        public bool HandleDefaultViewConflict(int listTemplateType)
        {
            return (listTemplateType == (int) SPListTemplateType.Events);
        }

        /// <summary>
        /// Fills a field's XML node from a TaxonomyField: its default value, a multi-value flag
        /// attribute, and one choice element per term in the field's term set, or an error element
        /// when no terms or term stores are found.
        /// </summary>
        public void UpdateManagedMetadataField(XmlNode fieldNode, object field)
        {
            TaxonomyField taxonomyField = field as TaxonomyField;
            if (taxonomyField == null)
            {
                return;
            }
            try
            {
                if (!string.IsNullOrEmpty(taxonomyField.DefaultValue))
                {
                    XmlNode defaultNode = Enumerable.Cast<XmlNode>(fieldNode.ChildNodes).FirstOrDefault(node => (string.Compare(node.Name, StringTable.zm(30203)) == 0));
                    if (defaultNode == null)
                    {
                        defaultNode = fieldNode.OwnerDocument.CreateElement(StringTable.zm(30203));
                        fieldNode.AppendChild(defaultNode);

                    }

                    // Split into at most two parts and the last is kept, so "label|id" with
                    // separator "|" gives "id", and a value with no separator is kept whole.
                    string[] defaultParts = taxonomyField.DefaultValue.Split(StringSplits.LookupSplitter, 2,
                        StringSplitOptions.RemoveEmptyEntries);
                    defaultNode.InnerText = defaultParts[defaultParts.Length - 1];
                }

            }
            catch
            {
                // ignored
            }

            // Runs outside the try, so an attribute missing from fieldNode throws to the caller.
            fieldNode.Attributes[StringTable.zm(30179)].Value =
                (taxonomyField.AllowMultipleValues
                    ? StringTable.zm(30167)
                    : StringTable.zm(30190));
            SPSite site = taxonomyField.ParentList.ParentWeb.Site;
            Guid sspId = taxonomyField.SspId;
            Guid termSetId = taxonomyField.TermSetId;
            XmlNode choicesNode = null;
            string message = null;
            Guid anchorId = taxonomyField.AnchorId;
            TaxonomySession session = new TaxonomySession(site);
            if (session.TermStores != null && session.TermStores.Count > 0)
            {
                TermSet termSet =
                session.TermStores[sspId].GetTermSet(termSetId);
                choicesNode = null;
                // Looked up even when anchorId is empty, but used only in the descendant test
                // below, which runs only for a non-empty anchor.
                var anchorTerm = termSet.GetTerm(anchorId);
                foreach (Term term in termSet.GetAllTerms())
                {
                    if ((anchorId != System.Guid.Empty)
                        && !term.GetIsDescendantOf(anchorTerm))
                    {
                        continue;
                    }

                    // Created lazily, so a term set with no matching terms produces no choices
                    // element and takes the error path below.
                    if (choicesNode == null)
                    {
                        choicesNode = fieldNode.OwnerDocument.CreateElement(StringTable.zm(30171));
                    }

                    // IsPathRendered chooses between the full term path and the plain term name as
                    // the label.
                    string termLabel = ((taxonomyField.IsPathRendered)
                                                ? term.GetPath()
                                                : term.Name);
                    string choiceValue =
                    (termLabel + Microsoft.SharePoint.Taxonomy.TaxonomyField.TaxonomyGuidLabelDelimiter) +
                    term.Id.ToString();
                    XmlElement choiceElement =
                        choicesNode.OwnerDocument.CreateElement(StringTable.zm(30147));
                    choiceElement.InnerText = choiceValue;
                    choicesNode.AppendChild(choiceElement);
                }
                if (choicesNode != null)
                {
                    fieldNode.AppendChild(choicesNode);
                }
                else
                {
                    message = string.Format(StringTable.zm(30156), taxonomyField.Title,
                        taxonomyField.ParentList.Title, site.Url);
                    LogHelper.LogInfo(message, new object[0]);
                }
            }
            else
            {
                message = string.Format(StringTable.zm(29872), taxonomyField.Title, taxonomyField.ParentList.Title,
                    site.Url);
                LogHelper.LogInfo(message, new object[0]);
            }
            // Both failure branches set message, so an errors element is appended only in those
            // two cases.
            if (!string.IsNullOrEmpty(message))
            {
                XmlElement errorsElement = fieldNode.OwnerDocument.CreateElement(StringTable.zm(29786));
                XmlElement errorElement = errorsElement.OwnerDocument.CreateElement(StringTable.zm(29760));
                errorElement.InnerText = message;
                errorsElement.AppendChild(errorElement);
                fieldNode.AppendChild(errorsElement);
            }
        }

        /// <summary>
        /// Adds the requested terms that are missing to the term set behind a taxonomy field and
        /// returns every term (existing and new) as name + separator + id.
        /// </summary>
        public List<string> UpdateTermStore(string listUrl, List<string> terms, string listName, string propName)
        {
            List<string> termValues = new List<string>();
            SPWeb web = null;
            try
            {
                LogHelper.LogInfo(StringTable.zm(31667), new object[] {propName});
                // Keeps the URL up to and including its last slash, so "/sites/a/Lists" opens
                // "/sites/a/".
                web = SharePointUtils.OpenWebByUrl(listUrl.Substring(0, (listUrl.LastIndexOf('/') + 1)));
                TaxonomyField taxonomyField = web.Lists[listName].Fields.GetField(propName) as TaxonomyField;
                // With no terms requested, nothing is read and an empty list is returned.
                if ((taxonomyField != null) && (terms.Count > 0))
                {
                    TermStore termStore =
                    new TaxonomySession(web.Site, false).TermStores[taxonomyField.SspId];
                    TermSet termSet =
                    termStore.GetTermSet(taxonomyField.TermSetId);
                    Term anchorTerm = null;
                    // An empty AnchorId leaves anchorTerm null, and then every term in the set is
                    // listed.
                    if (taxonomyField.AnchorId != System.Guid.Empty)
                    {
                        anchorTerm = termSet.GetTerm(taxonomyField.AnchorId);
                    }

                    foreach (Term term in termSet.GetAllTerms())
                    {
                        if (anchorTerm != null)
                        {
                            if (!term.GetIsDescendantOf(anchorTerm))
                            {
                                continue;
                            }
                        }
                        termValues.Add(term.Name + StringTable.zm(29571) + term.Id.ToString());
                    }
                    foreach (string termPath in terms)
                    {
                        // The requested string is compared with the full name + separator + id
                        // form, so only an entry given in that form counts as existing.
                        if (termValues.Contains(termPath))
                        {
                            continue;
                        }
                        try
                        {
                            Term createdTerm = TermCreator.CreateTermFromPath(termSet, anchorTerm, termPath);
                            // Commits after each new term, so terms created before a later failure
                            // stay in the store.
                            termStore.CommitAll();
                            termValues.Add(createdTerm.Name + StringTable.zm(29571) + createdTerm.Id.ToString());
                        }
                        catch (Exception ex)
                        {
                            // A term that cannot be created is logged and skipped; the loop goes
                            // on with the next one.
                            LogHelper.LogInfo(StringTable.zm(31620), new object[] {termPath, propName, ex});
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.zm(31707), new object[] {propName, ex});
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
            return termValues;
        }

        /// <summary>
        /// Lists the terms of a term set, optionally only those under an anchor term, as name +
        /// delimiter + id.
        /// </summary>
        public List<string> GetTermsOfTermSet(string siteUrl, string sspId, string termSetId, string anchorId)
        {
            List<string> termValues = new List<string>();
            try
            {
                TermStore termStore;
                TaxonomySession session = new TaxonomySession(SharePointUtils.OpenSite(siteUrl));
                TermStoreCollection termStores = session.TermStores;
                if (termStores != null && session.TermStores.Count > 0)
                {
                    termStore = session.TermStores[new Guid(sspId)];
                    TermSet termSet;
                    // An empty term set id selects a set by name from the store's system group
                    // instead of by id.
                    if (new Guid(termSetId) == System.Guid.Empty)
                    {
                        termSet = termStore.SystemGroup.TermSets[StringTable.zm(31532)];
                    }
                    else
                    {
                        termSet = termStore.GetTermSet(new Guid(termSetId));
                    }
                    // Every id argument goes through new Guid, so a badly formed string throws and
                    // is caught below, returning what was collected so far.
                    Term anchorTerm = termSet.GetTerm(new Guid(anchorId));
                    foreach (Term term in termSet.GetAllTerms())
                    {
                        if ((new Guid(anchorId) != System.Guid.Empty) && !term.GetIsDescendantOf(anchorTerm))
                        {
                            continue;
                        }
                        string termValue = (term.Name + Microsoft.SharePoint.Taxonomy.TaxonomyField.TaxonomyGuidLabelDelimiter) + term.Id.ToString();
                        termValues.Add(termValue);
                    }
                }
                else
                {
                    LogHelper.LogInfo(string.Format(StringTable.zm(31507), new object[] { siteUrl, termSetId, sspId, anchorId }), new object[0]);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.zm(31433), new object[] { siteUrl, ex });
            }
            return termValues;
        }

        /// <summary>
        /// Looks up a term's lookup id in a list named by a root web property; returns -1 when that
        /// property is missing or the query finds anything other than exactly one item.
        /// </summary>
        public int GetWssIdByTermId(object spItem, Guid termId)
        {
            int wssId = -1;
            SPWeb rootWeb = (spItem as SPListItem).ParentList.ParentWeb.Site.RootWeb;
            if (rootWeb.Properties.ContainsKey(StringTable.zm(31272)))
            {
                Guid taxonomyListId = new Guid(rootWeb.Properties[StringTable.zm(31272)]);
                SPList taxonomyList = rootWeb.Lists[taxonomyListId];
                SPQuery query = new SPQuery {Query = string.Format(StringTable.zm(31237), termId)};
                SPListItemCollection items = taxonomyList.GetItems(query);
                if (items.Count == 1)
                {
                    // The id field value is parsed as an int, so a non-numeric value throws to the
                    // caller.
                    wssId = int.Parse(items[0][StringTable.zm(31153)].ToString());
                }
            }
            return wssId;
        }

        /// <summary>
        /// Writes each taxonomy field's values onto the item through SetTaxonomyItemValue; keys
        /// that are not TaxonomyField are skipped, and a non-list-item argument does nothing.
        /// </summary>
        public void SetTaxonomyFieldValue(object spItem, Dictionary<object, List<string>> taxonomyFields)
        {
            SPListItem listItem = spItem as SPListItem;
            if (listItem == null)
            {
                return;
            }
            foreach (KeyValuePair<object, List<string>> taxonomyFieldEntry in taxonomyFields)
            {
                TaxonomyField taxonomyField = taxonomyFieldEntry.Key as TaxonomyField;
                if (taxonomyField == null)
                {
                    continue;
                }
                SetTaxonomyItemValue(listItem, taxonomyField, taxonomyField.Title, taxonomyFieldEntry.Value);
            }
        }
    }
}
