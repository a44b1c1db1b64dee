/*
 * Moves SharePoint Online managed metadata through the client object model, exchanging terms as
 * "name|guid" strings. Keyword terms are written out as XML choices, missing source terms are
 * created in a list field's term set, and item keyword, title, editor and modified values are sent
 * through ValidateUpdateListItem. A taxonomy field can be built from a source property: source
 * term store, group, term set and term ids are translated through the SPSUtils mapping
 * dictionaries, and the term hierarchy is rebuilt parent-first. Most steps queue loads and then
 * call ExecuteQuery, so loaded properties can only be read after that call returns.
 */
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Talnelio.Common.SPS2003Handler;
using Talnelio.SP2013Online.Utils;
using Property = Talnelio.Common.SPS2003Handler.Property;
using ListItem = Microsoft.SharePoint.Client.ListItem;
using Field = Microsoft.SharePoint.Client.Field;

namespace Talnelio.Common.SP2013OnlineHandler
{
    /// <summary>
    /// Has no fields; each method works only through the ClientContext or TaxonomySession it is
    /// given or creates.
    /// </summary>
    public class TaxonomyHandler
    {
        /// <summary>
        /// Accepts either a plain name or "name|guid". With a '|', the text after the first '|'
        /// becomes the term id, so "Red|&lt;guid&gt;" creates "Red" with that id; otherwise a fresh
        /// Guid is used. The term goes under anchorTerm when one is given, else at the term set
        /// root, in the current culture's LCID. The creation is only queued, and the caller must
        /// commit and execute it.
        /// </summary>
        internal static Term CreateTerm(TermSet termSet, Term anchorTerm, string term)
        {
            Term nTerm;
            // Default id, which is replaced only when the input carries a guid part.
            Guid termGuid = Guid.NewGuid();
            int pos = term.IndexOf('|');
            if(pos > -1)
            {
                //Guid part exists, remove guid from term
                string guid = term.Substring(pos + 1, (term.Length - pos - 1));
                // Throws FormatException if the text after '|' is not a Guid; GetLatestTermSet
                // catches this per term.
                termGuid = new Guid(guid);
                nTerm = anchorTerm == null ? termSet.CreateTerm(term.Substring(0, pos), CultureInfo.CurrentCulture.LCID, termGuid) : anchorTerm.CreateTerm(term.Substring(0, pos), CultureInfo.CurrentCulture.LCID, termGuid);
            }
            else
            {
                nTerm = anchorTerm == null ? termSet.CreateTerm(term, CultureInfo.CurrentCulture.LCID, termGuid) : anchorTerm.CreateTerm(term, CultureInfo.CurrentCulture.LCID, termGuid);
            }
            return nTerm;
        }
        #region Public Methods

        // Adds a <CHOICES> element onto the given XmlNode with all of the
        // Enterprise Keyword choices
        public void GetEnterpriseKeywords(ClientContext clientContext, XmlNode xmlNode)
        {
            var session = TaxonomySession.GetTaxonomySession(clientContext);

            // The term set and its Terms collection are queued together and fetched in one round
            // trip.
            var keywordTermSet = session.GetDefaultKeywordsTermStore().KeywordsTermSet;
            clientContext.Load(keywordTermSet);
            clientContext.Load(keywordTermSet.Terms);
            clientContext.ExecuteQuery();

            XmlNode choices = null;
            foreach (var term in keywordTermSet.Terms)
            {
                // CHOICES is created only when there is at least one term, so an empty keyword set
                // leaves xmlNode unchanged.
                if (choices == null)
                {
                    choices = xmlNode.OwnerDocument.CreateElement("CHOICES");
                }
                XmlElement choice = choices.OwnerDocument.CreateElement("CHOICE");
                // Written in the same "Name|Id" form that CreateTerm parses.
                choice.InnerText = term.Name + "|" + term.Id;
                choices.AppendChild(choice);
            }
            if (choices != null)
            {
                xmlNode.AppendChild(choices);
            }

        }
        
        // For a given field on a given List, get the latest set of terms
        public List<string> GetLatestTermSet(ClientContext clientContext, string siteUrl, List spList, string propName, string[] terms)
        {
            List<string> resultTerms = new List<string>();
            Field field = spList.Fields.GetByInternalNameOrTitle(propName);

            if(null != field)
            { 
                // The cast proxy's SspId, TermSetId and AnchorId can be read only after the Load
                // and ExecuteQuery that follow.
                TaxonomyField taxField = clientContext.CastTo<TaxonomyField>(field);

                //Set termstore information if there are terms in the source property
                if (null != taxField && terms.Length != 0)
                {
                    clientContext.Load(taxField);
                    clientContext.ExecuteQuery();
                    TaxonomySession session = TaxonomySession.GetTaxonomySession(clientContext);
                    TermStore termStore = session.TermStores.GetById(taxField.SspId);
                    TermSet termSet = termStore.GetTermSet(taxField.TermSetId);
                    Term anchorTerm = null;

                    // An empty AnchorId means the field covers the whole term set; otherwise new
                    // terms are created beneath the anchor.
                    if (taxField.AnchorId != Guid.Empty)
                    {
                        anchorTerm = termSet.GetTerm(taxField.AnchorId);
                        clientContext.Load(anchorTerm);
                        clientContext.ExecuteQuery();
                    }

                    // The returned list starts as the term strings the target term set already
                    // holds; source terms are compared against these exact strings.
                    resultTerms = DERemoteUtilityInternal.GetTermsOfTermSet(siteUrl, taxField.SspId.ToString(), taxField.TermSetId.ToString(), taxField.AnchorId.ToString()).ToList();
                          
                    // Check which terms from the source do not exist as choices
                    foreach (string term in terms)
                    {
                        // Contains is an exact, case-sensitive match, so a source term must match
                        // an existing string's form to count as present.
                        if (!resultTerms.Contains(term))
                        {
                            // Terms with any of these characters are logged and skipped, so they
                            // never appear in the result.
                            if (term.IndexOfAny(new[] { '"', ';', '<', '>' }) > -1)
                            {
                                Logging.LogWriteLine("Failed to add term '{0}' to termstore for property '{1}', it contains invalid character. ", term, propName);
                            }
                            else
                            {
                                try
                                {
                                    //Check if guid part exists
                                    Term t = CreateTerm(termSet, anchorTerm, term);
                                    // Creation, CommitAll and the load of the new term all go to
                                    // the server in the single ExecuteQuery below.
                                    termStore.CommitAll();
                                    clientContext.Load(t);
                                    clientContext.ExecuteQuery();
                                    // The new term is appended in "Name|Id" form, not in its
                                    // source form.
                                    resultTerms.Add(t.Name + "|" + t.Id);
                                }
                                catch (System.Exception ex)
                                {
                                    // A failure affects only this term; the loop continues, so the
                                    // result holds the existing terms plus those created
                                    // successfully.
                                    Logging.LogWriteLine("Failed to add term '{0}' to termstore for property '{1}'", term, propName, ex);
                                }
                            }
                        }
                    }
                }
            }    
            // Empty when the field or cast is null or no source terms were given.
            return resultTerms;
        }

        /// <summary>
        /// Collects form values (editor, keywords, title), sends them in one ValidateUpdateListItem
        /// call and turns any per-field errors into a single exception.
        /// </summary>
        public void UpdateItemEnterpriseKeywords(ClientContext clientContext, List spList, string propName, string[] terms, ListItem listItem, string editorId, string title, DateTime modifiedDate)
        {
            var listItems = new List<ListItemFormUpdateValue>();
            try
            {
                // If the user cannot be resolved, the error is logged and the update continues
                // without an editor change.
                var newOwner = clientContext.Web.EnsureUser(editorId);
                clientContext.Load(newOwner);
                clientContext.ExecuteQuery();
                listItem["Editor"] = newOwner.Id;
                listItems.Add(new ListItemFormUpdateValue { FieldName = "Modified_x0020_By", FieldValue = newOwner.Id.ToString() });
            }
            catch (Exception ex)
            {
                Log.WriteLine("TaxnomyHandler", "The specified user cannot be resolved '{0}'", editorId, ex);
            }

            string siteTermSet = string.Empty;

            // The four cases depend on whether terms and title are empty; when both are empty,
            // only the editor value (if resolved) is sent.
            if (terms.Length != 0 && !string.IsNullOrEmpty(title))
            {
                foreach (string term in terms)
                {
                        // For {"Red|g1","Blue|g2"} this builds "Red|g1;#Blue|g2;#", and the Remove
                        // below trims it to "Red|g1;#Blue|g2".
                        siteTermSet += term + ";#";
                    
                }

                //remove last 2 characters from site term set
                siteTermSet = siteTermSet.Remove(siteTermSet.Length - 2);
                listItems.Add(new ListItemFormUpdateValue { FieldName = "TaxKeyword", FieldValue = siteTermSet});
                listItems.Add(new ListItemFormUpdateValue { FieldName = "Title", FieldValue = title });
            }
            else if (terms.Length != 0 && string.IsNullOrEmpty(title))
            {
                foreach (string term in terms)
                {
                    siteTermSet += term + ";#";
                }

                //remove last 2 characters from site term set
                siteTermSet = siteTermSet.Remove(siteTermSet.Length - 2);
                listItems.Add(new ListItemFormUpdateValue { FieldName = "TaxKeyword", FieldValue = siteTermSet });
            }
            else if (terms.Length == 0 && !string.IsNullOrEmpty(title))
            {
                listItems.Add(new ListItemFormUpdateValue { FieldName = "Title", FieldValue = title });
            }

            listItem["Modified"] = modifiedDate;

            //Update item
            var updateAction = new ClientActionInvokeMethod(listItem, "ValidateUpdateListItem", new object[] { listItems, true, string.Empty });
            clientContext.AddQuery(updateAction);
            var errors = new List<ListItemFormUpdateValue>();
            // After ExecuteQuery, the handler fills errors with one result per submitted field.
            clientContext.AddQueryIdAndResultObject(updateAction.Id, new ClientListResultHandler<ListItemFormUpdateValue>(errors));
            clientContext.ExecuteQuery();
            // Only entries flagged HasException count; their messages are joined as "FieldName:
            // ErrorMessage" into the thrown exception.
            var failedFields = errors.Where(e => e.HasException).ToList();
            if (failedFields.Count > 0)
            {
                throw new Exception(string.Join("; ", failedFields.Select(e => e.FieldName + ": " + e.ErrorMessage)));
            }
        }


        // Create a taxonomy list based on a property
        public bool CreateTaxonomyFieldInList(string siteUrl, Guid listGuid, Property prop)
        {

            using (var ctx = Admin.GetAuthenticatedClientContext(siteUrl))
            {

                var session = TaxonomySession.GetTaxonomySession(ctx);

                List list = ctx.Web.Lists.GetById(listGuid);
                // Escape keeps quotes and angle brackets in the names from breaking the attribute
                // XML.
                string fieldXml = string.Format(@"<Field Type='TaxonomyFieldType' Name='{0}' DisplayName='{1}'/>", System.Security.SecurityElement.Escape(prop.Name), System.Security.SecurityElement.Escape(prop.DisplayName));

                try
                {
                    var field = list.Fields.AddFieldAsXml(fieldXml, false, AddFieldOptions.DefaultValue);

                    ctx.Load(field);
                    ctx.ExecuteQuery();

                    var taxonomyField = ctx.CastTo<TaxonomyField>(field);
                    
                    string sspId = string.Empty;
                    Guid sspGuid = Guid.Empty;
                    Guid termSetGuid = Guid.Empty;                    
                    Guid anchorId = Guid.Empty;


                    //Store information about SSPs(term stores):SourceTermStore->TargetTermStore
                    if (SPSUtils.SourceToTargetTermStoreMapping.TryGetValue(prop.GetExtraData("SspId"), out sspId) && !string.IsNullOrEmpty(sspId))
                    {
                        sspGuid = new Guid(sspId);
                    }
                    else
                    {
                        throw new Exception("No target term store found in the mapping file. Unable to update term store.");
                    }

                    //Store information about groups:SourceGroup->TargetGroup
                    string termGroupId;
                    // The group and term set lookups may leave their ids null; the branch below
                    // decides which one is used.
                    SPSUtils.SourceToTargetTermGroupMapping.TryGetValue(prop.GetExtraData("TermGroupId"), out termGroupId);

                    //Store information about termsets:SourceTermSet->TargetTermSet
                    string sourceTermSetId;
                    SPSUtils.SourceToTargetTermSetMapping.TryGetValue(prop.GetExtraData("TermSetId"), out sourceTermSetId);

                    //Manage all the terms in the hierarchy.
                    string anchorName = string.Empty;
                    SPSUtils.SourceToTargetTermMapping.TryGetValue(prop.GetExtraData("MMAnchorTermId"),out anchorName);

                    CharCountComparer charCountComparer;
                    Dictionary<string, Term> mapping;
                    //Get/create termset in the new sharepoint env.
                    if (!string.IsNullOrEmpty(sourceTermSetId))//No new termsets need to be created.
                    {
                        termSetGuid = new Guid(sourceTermSetId);                        
                    }
                    else if(!string.IsNullOrEmpty(termGroupId))//a new termset must be created on a perticular/existing term group.
                    {
                        termSetGuid = CreateOrGetTermSet(session, new Guid(sspId), new Guid(termGroupId), prop.GetExtraData("TermSetName")).Id;
                    }
                    else
                    {
                        throw new Exception("No target group found in the mapping file. Unable to update term store. ");
                    }
                    string termSetHierarchy = prop.GetExtraData("TermSetHierarchy");
                    XmlDocument termEntriesXmlDocument = new XmlDocument();                    
                    // Expects a TERMS root whose children each hold one hierarchy path; any
                    // ANCHORTERM child is also read as a path here and is looked up again later.
                    termEntriesXmlDocument.LoadXml(termSetHierarchy);
                    mapping = new Dictionary<string, Term>();
                    XmlNode termEntriesNode = termEntriesXmlDocument.SelectSingleNode("TERMS");

                    List<string> terms = new List<string>();

                    //Create the terms for this termset. The terms are created depth-first starting with the root term.
                    foreach (XmlNode node in termEntriesNode.ChildNodes)
                    {
                        terms.Add(node.InnerText);
                    }

                    /// we need to sort the term strings in the list by the number of semi-colon's (';') in the string to start with the parent elements first
                    /// this is possible because the string returned from SourceGetTermSetString
                    /// includes the entire terms hierachy branch as a single string where each node is separated by the semicolon character ';'
                    /// e.g. "level1|term1;level2|term2;leaf|term3"

                    charCountComparer = new CharCountComparer(';');
                    // Sorting ascending by ';' count puts "a|1" (0) before "a|1;b|2" (1), so each
                    // parent is created before its children. Order among equal depths is
                    // unspecified, but such terms never depend on each other.
                    terms.Sort(charCountComparer);

                    foreach (string fullTerm in terms)
                    {

                        string parentTerm = string.Empty;
                        // For "level1|id1;level2|id2": parentTerm is "level1", strTermParts is
                        // "id2" and termName is "level2". With no ';', parentTerm stays empty.
                        var pos = fullTerm.LastIndexOf(';');
                        // The last '|' segment, which is the leaf's source id, is the key into
                        // SourceToTargetTermMapping.
                        var strTermParts = fullTerm.Split('|').Last();

                        string mappedTermGuid = String.Empty;
                        if (pos >= 0)
                        {
                            parentTerm = fullTerm.Substring(0, pos);
                            parentTerm = parentTerm.Substring(0, parentTerm.LastIndexOf('|'));
                        }

                        string termName = fullTerm.Split(';').Last().Split('|').First();

                        Term termParent = null;
                        // For a root path, parentTerm is "", which is never a key, so termParent
                        // stays null and the term goes at the term set root.
                        mapping.TryGetValue(parentTerm, out termParent);
                        //Create terms for termset
                        //Use the mapped target term if one exists, otherwise get or create the term under its parent.
                        Term anchorOrSubTerm = SPSUtils.SourceToTargetTermMapping.TryGetValue(strTermParts, out mappedTermGuid) ? session.GetTerm(new Guid(mappedTermGuid)) : GetOrCreateTerm(session, sspGuid, termSetGuid, termParent, termName);
                        
                        // The key is the path without its trailing "|id". For
                        // "level1|id1;level2|id2", this stores "level1|id1;level2", which is
                        // exactly the parentTerm that its child "level1|id1;level2|id2;level3|id3"
                        // computes. Dictionary.Add throws on a repeated path, which ends in false.
                        mapping.Add(fullTerm.Substring(0, fullTerm.LastIndexOf('|')), anchorOrSubTerm);

                    }
                    //Save termstore information on the new field

                    if (string.IsNullOrEmpty(anchorName))
                    {
                        XmlNode anchorTerm = termEntriesXmlDocument.SelectSingleNode("TERMS/ANCHORTERM");
                        if (anchorTerm != null)
                        {
                            anchorId = mapping[anchorTerm.InnerText.Substring(0, anchorTerm.InnerText.LastIndexOf('|'))].Id;
                        }
                    }
                    else
                    {
                        anchorId = new Guid(anchorName);
                    }                    
                    
                    AssignTermSetToTaxonomyField(ctx, taxonomyField, sspGuid, termSetGuid, anchorId, prop);

                    // Choices are read back from the target term set, so they reflect the terms as
                    // they now exist there.
                    prop.Choices = DERemoteUtilityInternal.GetTermsOfTermSet(siteUrl, sspId, termSetGuid.ToString(), anchorId.ToString()).ToArray();

                    return true;
                }

                catch (Exception ex)
                {
                    Log.WriteLine("TaxonomyHandler", "Error in handling taxonomy field", ex);
                    return false;
                }
            }
        }
        #endregion

        /// <summary>
        /// The property changes and Update are queued, then sent in one ExecuteQuery.
        /// </summary>
        private void AssignTermSetToTaxonomyField(ClientContext context, TaxonomyField field, Guid sspId, Guid termSetId, Guid anchorId, Property sourceProp)
        {
            field.SspId = sspId;
            field.TermSetId = termSetId;
            field.AnchorId = anchorId;
            field.AllowMultipleValues = sourceProp.AllowMultipleValues;
            field.Required = sourceProp.Required;

            field.Update();
            context.ExecuteQuery();
        }

        /// <summary>
        /// Loads the group's term sets and returns the first one whose name matches exactly,
        /// creating it with a new id and open for term creation if none exists. Any exception is
        /// swallowed and null is returned.
        /// </summary>
        private TermSet CreateOrGetTermSet(TaxonomySession session, Guid sspID, Guid groupId, string termSetName)
        {
            var group = session.TermStores.GetById(sspID).GetGroup(groupId);

            try
            {
                //Load all termsets already in TermGroup.
                session.Context.Load(group, x => x.TermSets);
                session.Context.ExecuteQuery();
                var termset = group.TermSets.FirstOrDefault(x => x.Name == termSetName);
                //Only create a new termset if it does not exist in the group.
                if (termset == null)
                {
                    termset = group.CreateTermSet(termSetName, Guid.NewGuid(), CultureInfo.CurrentCulture.LCID);
                    // Set before the load and ExecuteQuery, so it is sent together with the
                    // creation.
                    termset.IsOpenForTermCreation = true;
                    session.Context.Load(termset);
                    session.Context.ExecuteQuery();
                }
                return termset;
            }
            catch (Exception)
            {
            }
            return null;
        }


        /// <summary>
        /// Searches only the direct children of parentTerm, or the term set's root terms when
        /// parentTerm is null, for an exact name match, and creates the term there if it is absent.
        /// Any exception is swallowed and gives null.
        /// </summary>
        private Term GetOrCreateTerm(TaxonomySession sesion, Guid SspId, Guid termSetGuid, Term parentTerm, string termName)
        {
            var termset = sesion.TermStores.GetById(SspId).GetTermSet(termSetGuid);

            var terms = parentTerm == null ? termset.Terms : parentTerm.Terms;
            try
            {
                sesion.Context.Load(terms);
                sesion.Context.ExecuteQuery();
                var term = terms.FirstOrDefault(x=>x.Name == termName);
                
                if (term == null)
                {
                    // termName comes from splitting on '|', so it has no guid part and CreateTerm
                    // assigns a new id.
                    term = CreateTerm(termset, parentTerm, termName);

                    sesion.Context.Load(term);
                    sesion.Context.ExecuteQuery();
                }
                return term;
            }
            catch (Exception)
            {
                
            }
            return null;
        }
    }

    /// <summary>
    /// Orders strings by how many times a given character occurs, fewest first; equal counts
    /// compare as 0.
    /// </summary>
    public class CharCountComparer : IComparer<string>
    {
        private readonly char _charToCompare;
        public CharCountComparer(char chartoCompare)
        {
            _charToCompare = chartoCompare;
        }

        public int Compare(string x, string y)
        {
            // Counts are recomputed on every comparison, so each call scans both strings in full.
            return x.Count(s => s == _charToCompare)
                .CompareTo(y.Count(t => t == _charToCompare));
        }
    }
}
