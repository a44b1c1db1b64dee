/*
 * Implements IUtilities for a SharePoint client object model connection, where only the managed
 * metadata (taxonomy) members do real work. GetTermSetInfo rewrites a taxonomy field's XML node
 * into a Choice or MultiChoice field and fills its choices from the field's term set.
 * GetWssIdByTermId looks up a term's row ID in the site collection's TaxonomyHiddenList. The
 * public SetTaxonomyFieldValue hands each field to the private overload, which assigns the values
 * on the list item but does not save it, and then merges what each call wrote into one dictionary.
 * The other members throw, return null or true, or do nothing, and no state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler;
using Talnelio.SP2013Online.Utils;
using Microsoft.SharePoint.Client;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI;
using System.Web;
using ListItem = Microsoft.SharePoint.Client.ListItem;
using Field = Microsoft.SharePoint.Client.Field;
using ListItemCollection = Microsoft.SharePoint.Client.ListItemCollection;

namespace Talnelio.Common.SP2013OnlineHandler
{
    /// <summary>
    /// Holds no fields, so each call stands on its own.
    /// </summary>
    public class Utilities : IUtilities
    {
        #region IUtilities Members
        public XmlDocument RetrieveFeatureListTemplateSchemaXml(Guid featureId, string listName, uint lcid)
        {
            // Always throws, whatever the arguments.
            throw new NotSupportedException();
        }

        public bool HandleListDataValidationException(Exception errException, out string validationMessage)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Builds a new list on every read, so a caller that changes the returned list does not
        /// affect later reads; the list holds only the content type field ID.
        /// </summary>
        public List<Guid> SpecialFieldsToBeModified
        {
            get
            {
                return new List<Guid>() { TSPBuiltInFieldId.ContentType };
            }
        }

        public void GetTermSetInfo(object field, string siteUrl, XmlNode xmlNode)
        {
            // The node must carry a Type attribute; otherwise the indexer yields null and reading
            // Value throws NullReferenceException. Any type other than TaxonomyFieldTypeMulti,
            // including a single-value taxonomy type, becomes Choice.
            if (xmlNode.Attributes["Type"].Value.Equals("TaxonomyFieldTypeMulti"))
            {
                xmlNode.Attributes["Type"].Value = "MultiChoice";
            }
            else
            {
                xmlNode.Attributes["Type"].Value = "Choice";
            }

            // A field that is not a client Field makes spField null, and reading SchemaXml then
            // throws.
            Field spField = field as Field;

            XmlDocument fieldXml = new XmlDocument();
            fieldXml.LoadXml(spField.SchemaXml);

            string termSetId = string.Empty;
            string anchor = string.Empty;
            string sspId = string.Empty;

            // Selects the Value whose sibling Name is TermSetId, as in
            // <Property><Name>TermSetId</Name><Value>…</Value></Property>; when the property is
            // missing, the ID stays an empty string.
            XmlNode termSetIdNode = fieldXml.SelectSingleNode("//Property/Value[../Name = 'TermSetId']");
            if (termSetIdNode != null)
            {
                termSetId = termSetIdNode.InnerText;
            }
            XmlNode anchorIdNode = fieldXml.SelectSingleNode("//Property/Value[../Name = 'AnchorId']");
            if (anchorIdNode != null)
            {
                anchor = anchorIdNode.InnerText;
            }
            XmlNode sspIdNode = fieldXml.SelectSingleNode("//Property/Value[../Name = 'SspId']");
            if (sspIdNode != null)
            {
                sspId = sspIdNode.InnerText;
            }

            // The three IDs are passed as strings, so any that are missing from the schema arrive
            // as empty strings.
            IEnumerable<string> terms = DERemoteUtilityInternal.GetTermsOfTermSet(siteUrl, sspId, termSetId, anchor);
            // The CHOICES element is only created once a first term arrives, so an empty term set
            // adds no empty CHOICES element.
            XmlNode CHOICES = null;
            foreach (string term in terms)
            {
                if (CHOICES == null)
                {
                    // Created from xmlNode's own document so that it can be appended to xmlNode; a
                    // node from another document could not be appended.
                    CHOICES = xmlNode.OwnerDocument.CreateElement("CHOICES");
                }
                XmlElement CHOICE = CHOICES.OwnerDocument.CreateElement("CHOICE");
                CHOICE.InnerText = term;
                CHOICES.AppendChild(CHOICE);
            }
            if (CHOICES != null)
            {
                xmlNode.AppendChild(CHOICES);
            }
        }

        /// <summary>
        /// spItem is not read; the lookup uses only the term ID and the site URL.
        /// </summary>
        public int GetWssIdByTermId(object spItem, Guid termId, string siteUrl)
        {
            int result = -1;
            // Opens its own authenticated context for siteUrl and reads the hidden list from the
            // site collection's root web, not from the item's web.
            ClientContext clientContext = Talnelio.SP2013Online.Utils.Admin.GetAuthenticatedClientContext(siteUrl);
            List tmp = clientContext.Site.RootWeb.Lists.GetByTitle("TaxonomyHiddenList");
            CamlQuery camlQuery = new CamlQuery();
            // The term GUID goes in through ToString, which gives the default hyphenated lowercase
            // form, and is matched against IdForTerm as text.
            camlQuery.ViewXml = @"<View>
                          <Query>
                            <Where>
                              <Eq>
                                <FieldRef Name='IdForTerm'/>
                                <Value Type='Text'>" + termId.ToString() + @"</Value>
                              </Eq>
                            </Where>
                          </Query>
                        </View>";

            ListItemCollection resultItemCollection = tmp.GetItems(camlQuery);
            clientContext.Load(resultItemCollection);
            // This is the single server round trip; Count and the items can only be read after it.
            clientContext.ExecuteQueryWithIncrementalRetry();
            // Only exactly one match yields an ID. With no match, or with two or more, the method
            // returns -1.
            if (resultItemCollection.Count == 1)
            {
                // The row's ID is read as an object, turned into a string and parsed back to an
                // int.
                result = int.Parse(resultItemCollection[0]["ID"].ToString());
            }

            return result;
        }

        /// <summary>
        /// Returns an empty dictionary if spItem is not a client ListItem. Keys that are not
        /// Property objects are skipped without any log entry.
        /// </summary>
        public Dictionary<string, string> SetTaxonomyFieldValue(object spItem, Dictionary<object, List<string>> taxonomyFields, string siteUrl, Dictionary<string, string> hiddenTextFieldInternalNames)
        {
            Dictionary<string, string> retDict = new Dictionary<string, string>();
            ListItem item = spItem as ListItem;
            if (item == null)
            {
                return retDict;
            }
            foreach (KeyValuePair<object, List<string>> pair in taxonomyFields)
            {
                try
                {
                    if (pair.Key is Property)
                    {
                        Property taxonomyField = pair.Key as Property;
                        // As long as the dictionary is empty, the next result replaces it; after
                        // that, results are merged. For example, if field A writes {hidA: x, A: x}
                        // and field B then writes {hidB: y, B: y}, the result holds all four keys,
                        // and a key that is already there keeps its first value.
                        if (retDict != null && retDict.Count > 0)
                        {
                            // A field name missing from hiddenTextFieldInternalNames throws
                            // KeyNotFoundException here, which the catch below logs, so that
                            // field is skipped and the loop moves on.
                            Dictionary<string, string> newItem = SetTaxonomyFieldValue(item, taxonomyField, taxonomyField.OrigName, pair.Value, hiddenTextFieldInternalNames[taxonomyField.OrigName]);
                            foreach (var newPair in newItem)
                            {
                                if (!retDict.ContainsKey(newPair.Key))
                                {
                                    retDict.Add(newPair.Key, newPair.Value);
                                }
                            }
                        }
                        else
                        {
                            // Replaces the empty dictionary; a field that writes nothing leaves it
                            // empty, so the next field replaces it again.
                            retDict = SetTaxonomyFieldValue(item, taxonomyField, taxonomyField.OrigName, pair.Value, hiddenTextFieldInternalNames[taxonomyField.OrigName]);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one field is logged and the loop goes on with the next field,
                    // so the values already assigned on the item stay.
                    Log.WriteLine("SPRemoteHandler", "Could not set managed metadata field value: {0}", ex.ToString());
                }
            }
            return retDict;
        }

        /// <summary>
        /// Writes the same string to the hidden text field and to the taxonomy field itself, then
        /// returns both names mapped to that string.
        /// </summary>
        private Dictionary<string, string> SetTaxonomyFieldValue(ListItem item, Property taxField, string propName, List<string> propValue, string hiddenTextFieldInternalName)
        {
            Dictionary<string, string> retDict = new Dictionary<string, string>();



            // Multi-value fields join all values. Any other type uses only the first value and
            // ignores the rest.
            if (taxField.Type.Equals(PropertyType.LookupMulti))
            {
                StringBuilder keyValue = new StringBuilder();
                foreach (string singleValue in propValue)
                {
                    keyValue.Append(singleValue);
                    // Each value gets ";#" after it. For ["a", "b"] the builder holds "a;#b;#".
                    keyValue.Append(@";#");
                }
                string key = keyValue.ToString();
                if (!string.IsNullOrEmpty(key))
                {
                    // TrimEnd strips every trailing ';' and '#' character, not just the last
                    // separator, so "a;#b;#" becomes "a;#b", and a value that itself ends in '#'
                    // also loses that character.
                    key = key.TrimEnd(';', '#');
                    // The log shows the untrimmed builder text, with its trailing separator, not
                    // the value that is written.
                    Log.WriteLine("SPRemoteHandler", "Trying to set managed metadata field '{0}' value '{1}' ", propName, keyValue.ToString());
                    item[hiddenTextFieldInternalName] = key;
                    item[taxField.OrigName] = key;
                    retDict[hiddenTextFieldInternalName] = key;
                    retDict[taxField.OrigName] = key;
                }

            }
            else
            {
                // A null or empty list writes nothing and returns an empty dictionary, which lets
                // the caller's next field replace it.
                if (propValue != null && propValue.Count > 0)
                {
                    Log.WriteLine("SPRemoteHandler", "Trying to set managed metadata field '{0}' value '{1}' ", propName, propValue[0]);
                    item[hiddenTextFieldInternalName] = propValue[0];
                    item[taxField.OrigName] = propValue[0];
                    retDict[hiddenTextFieldInternalName] = propValue[0];
                    retDict[taxField.OrigName] = propValue[0];
                }
            }
            return retDict;
        }

        public void OrderQuickLaunch(string[] nodenames, string url)
        {
            // Always throws.
            throw new System.NotImplementedException();
        }

        public string GetCurrentQualifiedAssemblyName(string fullyQualifiedAssemblyName)
        {
            throw new NotImplementedException();
        }

        public bool HandleDefaultViewConflict(int listTemplateType)
        {
            throw new System.NotImplementedException();
        }

        public void UpdateManagedMetadataField(XmlNode fieldNode, object field)
        {
            throw new NotImplementedException();
        }


        #region APIs related to managed metaData fields
        public List<string> GetTermsOfTermSet(string siteUrl, string sspId, string termSetId, string anchorId)
        {
            // Always throws. The working term lookup used by GetTermSetInfo is
            // DERemoteUtilityInternal.GetTermsOfTermSet.
            throw new NotImplementedException("GetTermsOfTermSet not implemented");
        }

        public List<string> UpdateTermStore(string listUrl, List<string> terms, string listName, string propName)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IUtilities Members


        public int GetWssIdByTermId(object rootWeb, Guid termId)
        {
            // This overload, which takes no site URL, throws; only the overload that takes siteUrl
            // does the lookup.
            throw new NotImplementedException();
        }

        public void SetTaxonomyFieldValue(object spItem, Dictionary<object, List<string>> taxonomyFields)
        {
            // This two-argument overload throws; only the overload that takes siteUrl and the
            // hidden field names sets values.
            throw new NotImplementedException();
        }
        #endregion

        #region IUtilities Members


        public bool ModifyViewFlags(string siteUrl, Guid listGuid, string viewUrl, bool orderedView)
        {
            // Always throws.
            throw new NotImplementedException();
        }

        #endregion

        #region IUtilities Members

        public Dictionary<string, bool> GetNavigationFlags(string siteUrl)
        {
            // Always throws.
            throw new NotImplementedException();
        }

        public void UpdateNavigationFlags(string siteUrl, bool includeSubSiteNavigation, bool includePageNavigation, bool isGlobal)
        {
            throw new NotImplementedException();
        }
        #endregion

        public Dictionary<string, string> FieldsWithDiffInternalAndStaticName(string siteUrl, Guid listGuid, Dictionary<string, string> sourceTargetFields)
        {
            // Always throws.
            throw new NotImplementedException();
        }

        public string ListNameFromWebPart(TzSPWebPart srcWebPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
        {
            throw new NotImplementedException();
        }

        public string TargetViewId(TzSPWebPart srcWebPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
        {
            throw new NotImplementedException();
        }


        public List<MetaDataDefaults> GetListFoldersDefaultValues(string siteUrl, Guid listId, string folderName)
        {
            // Returns null rather than an empty list.
            return null;
        }

        public List<MetaDataDefaults> GetListMetaDataDefaults(string siteUrl, Guid listId)
        {
            // Returns null for every list.
            return null;
        }
        #endregion

        #region IUtilities Members

        public bool SharepointIsWSSVersion
        {
            get
            {
                // Reading this property always throws, so callers cannot use it to choose a code
                // path for this connection.
                throw new NotSupportedException("Check for Wss Version is invalid for SPRemote.");
            }
        }

        #endregion

        #region IUtilities Members

        public object GetTaxonomyFieldValuesForDeployer(object spItem, object spField)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IUtilities Members


        /// <summary>
        /// Returns true for every input, including null.
        /// </summary>
        public bool FeatureIsCompatible(object featureDefinition)
        {
            // no 12/14 specific featrures to cause compatibillity issues for now
            return true;
        }

        #endregion

        #region IUtilities Members


        public int GetSPMajorVersion()
        {
            throw new NotImplementedException();
        }
        #endregion


        #region IUtilities Members


        /// <summary>
        /// Does nothing.
        /// </summary>
        public void ProvisionDocumentSet(object objList, string listItemId)
        {
        }

        #endregion

        #region IUtilities Members

        /// <summary>
        /// Does nothing.
        /// </summary>
        public void AddtoQuickLaunch(object spweb, object spnode)
        {
        }
        #endregion


        #region IUtilities Members


        /// <summary>
        /// Does nothing.
        /// </summary>
        public void FixRecurrenceOnCalenderView(object currentView)
        {
        }

        #endregion

        #region IUtilities Members


        /// <summary>
        /// Does nothing, and value is not written anywhere.
        /// </summary>
        public void SetBusinessDataValue(object spItem, object spField, string value)
        {
        }


        #endregion
    }
}
