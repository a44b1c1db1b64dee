/*
 * Applies list-level settings and column changes to SharePoint lists, and reports column results
 * as XML. UpdateListSettings reads FromView elements from an XML string and passes their
 * attributes to ApplyListAttributes. ApplyListAttributes maps recognised names to SPList
 * properties through the lazily built fieldIdByName table, and the list is updated once if
 * anything changed. WriteFieldChanges writes three response elements in a fixed order, and for
 * each non-empty request WriteFieldDefinition walks its Field wrappers and passes the inner
 * element to CommitFieldXml, which adds, deletes or updates the column. CopyFieldFromParentWeb
 * helps the add path by copying an existing field from the list's web or one of its ancestors.
 */
namespace Talnelio.Common.SPS2007Handler
{
    using System;
    using System.Collections.Generic;
    using Microsoft.SharePoint;
    using System.IO;
    using System.Xml;
    using Talnelio.Common;

    using System.Globalization;
    using System.ServiceModel;

    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Sets list properties from every FromView element in eventOptions and saves the list at
        /// most once; xmlwriter is not written to.
        /// </summary>
        private void UpdateListSettings(SPWeb web, SPList vrtList, string eventOptions, XmlTextWriter xmlwriter) {

            bool didUpdate = false;

            LogHelper.LogWithLevel(LogLevel.Success, "Fixing View Event Options for List {0}", new object[] { vrtList.RootFolder.ServerRelativeUrl });
            // Null or empty options return after the start message is logged, so the closing
            // "Fixed" message is not logged and nothing is changed.
            if (string.IsNullOrEmpty(eventOptions)) {
                return;
            }
            // Re-reads the list by ID from this web's Lists collection, so the properties below
            // are set on, and saved through, that instance rather than the one passed in.
            vrtList = web.Lists.GetList(vrtList.ID, false);
            using (StringReader sr = new StringReader(eventOptions))
            {
                using (XmlTextReader xmlr = new XmlTextReader(sr))
                {
                    // With no resolver, no external DTD or entity referenced by the options text
                    // is fetched.
                    xmlr.XmlResolver = null;
                    xmlr.WhitespaceHandling = WhitespaceHandling.Significant;
                    while (xmlr.Read())
                    {
                        // An element qualifies only when it is named exactly FromView and carries
                        // at least one attribute; a bare FromView is skipped.
                        if (xmlr.NodeType == XmlNodeType.Element &&
                            xmlr.Name == "FromView" &&
                            xmlr.HasAttributes) {
                                // The results are ORed across elements: if the first FromView sets
                                // something and a second has only unknown names, didUpdate stays
                                // true and the single Update below still runs.
                                didUpdate |= ApplyListAttributes(xmlr, vrtList);
                        }
                    }
                }
            }
            if (didUpdate) { // only one update if did one
                vrtList.Update();
            }
            LogHelper.LogWithLevel(LogLevel.Success, "Fixed View Event Options", new object[0]);
        }

        /// <summary>
        /// Walks the attributes of the element the reader is on and returns true if at least one
        /// recognised attribute was assigned to the list. Any conversion exception propagates to
        /// the caller without being caught.
        /// </summary>
        private bool ApplyListAttributes(XmlReader xmlr, SPList vrtList) {
            int ai;
            string attrvalue;
            bool didUpdate = false;
            // MoveToNextAttribute leaves the reader on the last attribute, and the caller's next
            // Read continues from there to the following node.
            while (xmlr.MoveToNextAttribute()) {
                attrvalue = xmlr.Value;
                string attr = xmlr.Name;
                if (attr == null) continue;

                // Validate the attribute name and get the index
                if (fieldIdByName == null) {
                    // Built once and kept in fieldIdByName for all later calls; the ordinal
                    // comparer makes lookup case-sensitive, so "filterfield1" is ignored.
                    Dictionary<string, int> names = new Dictionary<string, int>(15, StringComparer.Ordinal);
                    names["__WebPartId__"] = 0;
                    names["__WebId__"] = 1;
                    names["__ListID__"] = 2;
                    names["__Source__"] = 3;
                    names["FilterField1"] = 4;
                    names["FilterValue1"] = 5;
                    names["FilterField2"] = 6;
                    names["FilterValue2"] = 7;
                    names["FilterField3"] = 8;
                    names["FilterValue3"] = 9;
                    names["FilterOp1"] = 10;
                    names["FilterDisplay1"] = 11;
                    names["FilterDisplay3"] = 12;
                    names["FilterOp3"] = 13;
                    names["FilterDisplay2"] = 14;
                    names["FilterOp2"] = 15;
                    fieldIdByName = names;
                }
                // Unrecognised names are skipped and do not count as an update.
                if (!fieldIdByName.TryGetValue(attr, out ai)) continue;

                // The attribute name selects a property only through its index: for example
                // "FilterField1" gives 4, which sets AllowMultiResponses.
                switch (ai) {
                    case 0:
                        vrtList.Title = attrvalue;
                        break;
                    case 1:
                        vrtList.Description = attrvalue;
                        break;
                    case 2:
                        vrtList.Direction = attrvalue;
                        break;
                    case 3:
                        // On a list that is not an SPIssueList, continue skips the didUpdate
                        // assignment, so this attribute alone does not trigger an Update.
                        if (!(vrtList is SPIssueList)) continue;
                        ((SPIssueList)vrtList).EnableAssignedToEmail = Convert.ToBoolean(attrvalue);
                        break;
                    case 4:
                        // Convert.ToBoolean accepts "true" or "false" in any case and throws
                        // FormatException for other text, which aborts the whole
                        // UpdateListSettings call before Update.
                        vrtList.AllowMultiResponses = Convert.ToBoolean(attrvalue);
                        break;
                    case 5:
                        vrtList.EnableAttachments = Convert.ToBoolean(attrvalue);
                        break;
                    case 6:
                        vrtList.EnableModeration = Convert.ToBoolean(attrvalue);
                        break;
                    case 7:
                        vrtList.EnableVersioning = Convert.ToBoolean(attrvalue);
                        break;
                    case 8:
                        vrtList.Hidden = Convert.ToBoolean(attrvalue);
                        break;
                    case 9:
                        vrtList.MultipleDataList = Convert.ToBoolean(attrvalue);
                        break;
                    case 10:
                        vrtList.Ordered = Convert.ToBoolean(attrvalue);
                        break;
                    case 11:
                        vrtList.ShowUser = Convert.ToBoolean(attrvalue);
                        break;
                    case 12:
                        vrtList.ForceCheckout = Convert.ToBoolean(attrvalue);
                        break;
                    case 13:
                        vrtList.EnableMinorVersions = Convert.ToBoolean(attrvalue);
                        break;
                    case 14:
                        vrtList.OnQuickLaunch = Convert.ToBoolean(attrvalue);
                        break;
                    case 15:
                        // The enum name is parsed ignoring case; a name that is not a
                        // DraftVisibilityType member throws ArgumentException.
                        vrtList.DraftVersionVisibility = (DraftVisibilityType)Enum.Parse(typeof(DraftVisibilityType), attrvalue, true);
                        break;
                    default:
                        continue;
                }
                // Reached only through a break, meaning a property was actually assigned.
                didUpdate = true;
            }
            return didUpdate;
        }
 
        /// <summary>
        /// Always writes AddFieldResponse, UpdateFieldResponse and DeleteFieldResponse in that
        /// order, each empty when its request string is null or empty, so the response shape does
        /// not depend on which operations were requested.
        /// </summary>
        private static void WriteFieldChanges(SPList inTargList, SPFieldCollection vrtFields, SPViewCollection vrtViews,
                                       string addFieldXml, string updFieldXml, string delFieldId,
                                       XmlWriter xmlw) {
            LogHelper.LogWithLevel(LogLevel.Success, "Running Commit List on {0}", new object[] { inTargList.RootFolder.ServerRelativeUrl });
            xmlw.WriteStartElement("AddFieldResponse");
            if (!String.IsNullOrEmpty(addFieldXml)) {
                LogHelper.LogInfo("Adding field with xml {0}", new object[] { addFieldXml });
                WriteFieldDefinition(inTargList, vrtFields, vrtViews, addFieldXml, CommitType.Add, xmlw);
                LogHelper.LogInfo("Added Field!", new object[0]);
            }
            xmlw.WriteEndElement();

            xmlw.WriteStartElement("UpdateFieldResponse");
            if (!String.IsNullOrEmpty(updFieldXml)) {
                LogHelper.LogInfo("Update field with xml {0}", new object[] { updFieldXml });
                WriteFieldDefinition(inTargList, vrtFields, vrtViews, updFieldXml, CommitType.Update, xmlw);
                LogHelper.LogInfo("Updated Field!", new object[0]);
            }
            xmlw.WriteEndElement();
            
            xmlw.WriteStartElement("DeleteFieldResponse");
            if (!String.IsNullOrEmpty(delFieldId)) {
                LogHelper.LogInfo("Delete field with id {0}", new object[] { delFieldId });
                WriteFieldDefinition(inTargList, vrtFields, vrtViews, delFieldId, CommitType.Delete, xmlw);
                LogHelper.LogInfo("Deleted!", new object[0]);
            }
            xmlw.WriteEndElement();

            LogHelper.LogWithLevel(LogLevel.Success, "Finished Commit List", new object[0]);
        }

        /// <summary>
        /// Scans the request for Field wrapper elements and commits the element inside each one.
        /// The result for each wrapper is written as a Field element that echoes the wrapper's
        /// ViewID.
        /// </summary>
        private static void WriteFieldDefinition(SPList inTargList, 
                                            SPFieldCollection vrtFields, 
                                            SPViewCollection vrtViews, 
                                            string addFieldXml, 
                                            CommitType commitType, 
                                            XmlWriter writer) {

            string guid = null;
            // Empty input or a missing writer returns without writing anything, not even a Field
            // element.
            if (String.IsNullOrEmpty(addFieldXml)) return;

            if (writer == null) return;

            using(StringReader sr = new StringReader(addFieldXml))
            {
                using(XmlTextReader xmlr = new XmlTextReader(sr))
                {
                    xmlr.XmlResolver = null;
                    xmlr.WhitespaceHandling = WhitespaceHandling.Significant;
                    while (xmlr.Read()) {
                        if (xmlr.NodeType != XmlNodeType.Element ||
                            xmlr.Name != "Field") {
                            continue;
                        }
                        string view = xmlr.GetAttribute("ViewID");
                        // A Field wrapper without a ViewID is skipped entirely and produces no
                        // output.
                        if(view == null) continue;
                        writer.WriteStartElement("Field");
                        writer.WriteAttributeString("ViewID", view);
                        // The wrapper's ID attribute reaches CommitFieldXml as viewName, where it
                        // chooses which view receives an added column.
                        guid = xmlr.GetAttribute("ID");
                        // Moves past the wrapper's start tag; because insignificant whitespace is
                        // not reported, the reader then sits on the first child element that
                        // CommitFieldXml inspects.
                        xmlr.ReadStartElement();
                        CommitFieldXml(inTargList, vrtFields, vrtViews, xmlr,
                                       commitType, writer, guid);
                        // Closed even when CommitFieldXml wrote nothing, leaving an empty Field
                        // element in the response.
                        writer.WriteEndElement();
                    }
                }
            }
        }

        /// <summary>
        /// Performs one add, delete or update for the element under the reader and writes the
        /// resulting field schema, or an error, as raw XML into xmlw. Exceptions are caught and
        /// serialised, so one failed field does not stop the caller's loop.
        /// </summary>
        private static void CommitFieldXml(SPList inTargList, SPFieldCollection vrtFields, SPViewCollection vrtViews,
                                                   XmlReader reader, CommitType commitType, XmlWriter xmlw, 
                                                   string viewName) {
            bool found = false;
            // If the reader is not on the expected element, nothing is written and the reader is
            // left unmoved.
            if (reader.NodeType != XmlNodeType.Element ||
                reader.Name != ResourceStrings.zm(44953)) {
                return;
            }
            LogHelper.LogInfo("Executing COMMIT action with commitType={0}", new object[] { commitType });
            string xmlSchemaFieldName = reader.GetAttribute("Name");
            // guid holds this element's ViewID attribute; the Delete and Update cases below use it
            // as the field's ID.
            string guid = reader.GetAttribute("ViewID");
            // ReadOuterXml also advances the reader past this element, so the caller's loop
            // resumes after it.
            string addFieldXml = reader.ReadOuterXml();
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(addFieldXml);
            XmlNode fieldNode = doc.DocumentElement;

            // Encoded symbol values are replaced with words.
            foreach (XmlAttribute attr in fieldNode.Attributes) {
                // Only a whole attribute value matching the text, ignoring case, is replaced: a
                // value of "_X0023_" becomes "Number", while a value with extra text around it is
                // left unchanged.
                if (String.Compare(attr.Value, "_x0023_", true) == 0) {
                    attr.Value = "Number";
                } else if (String.Compare(attr.Value, "_x0025_", true) == 0) {
                    attr.Value = "Percentage";
                }
            }
            // Re-serialised so the replacements above reach the XML sent to SharePoint.
            addFieldXml = fieldNode.OuterXml;

            switch (commitType) {
                
                case CommitType.Add:
                    try {
                        // Change the display name to the internal name, and restore it after the column is added.
                        bool didchangislt = false;
                        string intnm = XmlUtils.GetNodeAttrStr (fieldNode, "Name");
                        string dispnm = XmlUtils.GetNodeAttrStr(fieldNode, "DisplayName");
                        // The comparison is case-sensitive; if the names differ but there is no
                        // DisplayName attribute, the XML is re-serialised unchanged and no title
                        // restore happens later.
                        if(String.Compare(intnm, dispnm, false) != 0) {                        
                            XmlAttribute dispnmattr = fieldNode.Attributes["DisplayName"];
                            if (dispnmattr != null) {
                                dispnmattr.Value = intnm;
                                didchangislt = true;
                            }
                            addFieldXml = fieldNode.OuterXml;
                        }

                        addFieldXml = NormalizeXml(addFieldXml);

                        LogHelper.LogInfo("{0}", new object[] { addFieldXml });
                        string dispName;

                        // Discussion boards get the field without adding it to the default view,
                        // and it is added to all content types.
                        if (inTargList.BaseTemplate == SPListTemplateType.DiscussionBoard) {
                            dispName = vrtFields.AddFieldAsXml(addFieldXml, false, SPAddFieldOptions.AddToAllContentTypes);
                        } else if (intnm.Equals("tzTax2010Managed")){
                            // For this one internal name the field is first sought on the list's
                            // own web and then its ancestors; the XML definition is used only if
                            // no web has it.
                            bool foundFieldOnParentWeb = CopyFieldFromParentWeb(inTargList.ParentWeb.Url, inTargList, intnm);
                            dispName = intnm;
                            if(!foundFieldOnParentWeb) {
                                dispName = vrtFields.AddFieldAsXml(addFieldXml);
                            }
                        } else {
                            dispName = vrtFields.AddFieldAsXml(addFieldXml);
                        }
                        // Restores the original display name on the field found by the name
                        // AddFieldAsXml returned.
                        if (didchangislt) {
                            SPField tmpField = vrtFields.GetFieldByInternalName(dispName);
                            tmpField.Title = dispnm;
                            tmpField.Update();
                        }
                        LogHelper.LogInfo("The resulting column looks like: {0}", new object[] { addFieldXml });
                        // Writes the schema of the field as stored after the add, not the request
                        // XML.
                        xmlw.WriteRaw(
                            BuildResultXml(vrtFields.GetFieldByInternalName(dispName).SchemaXml));

                        // A null viewName skips view changes, an empty one uses the default view,
                        // and any other value must parse as a GUID; a malformed GUID throws
                        // FormatException and is reported by the catch below.
                        if (viewName != null && vrtViews != null) {
                            SPView tmpsp;
                            if(String.IsNullOrEmpty(viewName))
                                tmpsp = inTargList.DefaultView;
                            else
                                tmpsp = inTargList.Views[new Guid(viewName)];
                            if(tmpsp != null) {
                                LogHelper.LogInfo("Repairing view {0}", new object[] { tmpsp.Title });
                                tmpsp.ViewFields.Add(dispName);
                                tmpsp.Update();
                                LogHelper.LogInfo("Repair of view {0} complete", new object[] { tmpsp.Title });
                            }
                        }
                    } catch (Exception ex) {
                        // The field already added is not removed when a later step such as the
                        // view update fails; only the exception XML is written.
                        xmlw.WriteRaw(ExceptionToXml(ex));
                    }
                    return;

                case CommitType.Delete:
                    // Its Delete time -- delete the specific field ...
                    try {
                        // With an ID the field is located by GUID and deleted by its internal
                        // name; without one, the Name attribute is used directly.
                        if (guid != null) {
                            LogHelper.LogInfo("Deleting the column with ID={0}", new object[] { guid });
                            SPField delField = vrtFields[new Guid(guid)];
                            vrtFields.Delete(delField.InternalName);
                            LogHelper.LogInfo("Deleted the column with ID={0}", new object[] { guid });
                        } else {
                            LogHelper.LogInfo("Deleting the column with ID={0}", new object[] { xmlSchemaFieldName });
                            vrtFields.Delete(xmlSchemaFieldName);
                            LogHelper.LogInfo("Deleted the column with ID={0}", new object[] { xmlSchemaFieldName });
                        }
                        // A successful delete writes a result with an empty schema.
                        xmlw.WriteRaw(BuildResultXml(""));
                    } catch (Exception ex) {
                        xmlw.WriteRaw(ExceptionToXml(ex));
                    }
                    return;

                case CommitType.Update:
                    try {
                        // Without an ID the fields are scanned in order and the first whose
                        // internal name matches Name, ignoring case under the invariant culture,
                        // is used.
                        if (guid == null) {
                            LogHelper.LogInfo("Updating the column with name={0}", new object[] { xmlSchemaFieldName });
                            int fieldCount = vrtFields.Count;
                            for (int fieldOrdinal = 0; fieldOrdinal < fieldCount; fieldOrdinal++) {
                                SPField vrtField = vrtFields[fieldOrdinal];
                                LogHelper.LogInfo("Iterating...on field {0}", new object[] { vrtField.InternalName });

                                if (CultureInfo.InvariantCulture.CompareInfo.Compare(vrtField.InternalName, xmlSchemaFieldName, CompareOptions.IgnoreCase) == 0) {
                                    LogHelper.LogInfo("Found column {0}", new object[] { xmlSchemaFieldName });

                                    // A field that is not exportable keeps its schema, yet a
                                    // result is still written and found is set, so no not-found
                                    // error follows.
                                    if (IsFieldExportable(vrtField)) {
                                        vrtField.SchemaXml = addFieldXml;
                                    } else {
                                        LogHelper.LogInfo("Unable to update column {0} because it is read-only.", new object[] { vrtField.InternalName });
                                    }

                                    LogHelper.LogInfo("Added/Updated column with name={0}", new object[] { xmlSchemaFieldName });
                                    // The schema is read back under the name from the request,
                                    // which matched the field above only ignoring case.
                                    xmlw.WriteRaw(BuildResultXml(
                                                      vrtFields.GetFieldByInternalName(xmlSchemaFieldName).SchemaXml));
                                    found = true;
                                    break;
                                }
                            }
                        } else {
                            LogHelper.LogInfo("Updating the column with ID={0}", new object[] { guid });
                            // The GUID path assigns the schema without the exportable check used
                            // by the name path.
                            SPField vrtField = vrtFields[new Guid(guid)];
                            LogHelper.LogInfo("Found column {0}", new object[] { guid });
                            vrtField.SchemaXml = addFieldXml;
                            LogHelper.LogInfo("Added/Updated column with name={0}", new object[] { guid });
                            xmlw.WriteRaw(BuildResultXml(vrtFields[new Guid(guid)].SchemaXml));
                            found = true;
                        }

                        // Only the name path can reach here without a match; an unknown GUID
                        // throws instead and is reported by the catch.
                        if (!found) {
                            LogHelper.LogInfo("Successfully updated Field {0}", new object[] { xmlSchemaFieldName });
                            xmlw.WriteRaw(ErrorCodeAndStringToXml(SoapErrors.CreateErrorCodeAndString(SoapErrors.SoapErrorsEnum.SoapFieldNotFound)));
                        }
                    } catch (Exception ex) {
                        xmlw.WriteRaw(ExceptionToXml(ex));
                    }
                    break;

                default:
                    return;
            }
        }

        /// <summary>
        /// Looks for a field with the given internal name, starting at the web at parentsiteurl and
        /// moving up through parent webs. The first web that contains it has its field added to
        /// targlist, and the method returns true; it returns false when no ancestor has it or any
        /// step throws.
        /// </summary>
        private static bool CopyFieldFromParentWeb(string parentsiteurl, SPList targlist,
                                                       string dispname) {

            SPWeb parentweb = null;
            try {
                parentweb = DeployerHelpers.OpenWebByUrl(parentsiteurl);

                if(parentweb == null) {
                    // Thrown inside the try, so a missing web is logged by the catch and yields
                    // false rather than propagating.
                    throw new InvalidOperationException(String.Format("Unable to find site with url {0}", parentsiteurl));
                }
            
                if(parentweb.Fields.ContainsField(dispname)) {
                    SPField tmpFld = parentweb.Fields.GetFieldByInternalName(dispname);
                    if(tmpFld != null) {
                        // true is returned even when the lookup finds no field and nothing is
                        // added.
                        targlist.Fields.Add(tmpFld);
                    }
                    LogHelper.LogInfo("Added SPField {0} from site {1}", new object[] { dispname, parentsiteurl });
                    return true;
                }

                if(parentweb.ParentWeb != null) {
                    // Example: for a list in web B whose parent is A, B is checked first, then A,
                    // then A's parent, until a web has no parent.
                    return CopyFieldFromParentWeb(parentweb.ParentWeb.Url, targlist, dispname);
                }
                return false;
            } catch(Exception ex) {
                LogHelper.LogInfo("Couldn't add site col {0} to {1}: {2}", new object[] { dispname, parentsiteurl, ex });
                return false;
            } finally {
                // Each level disposes the web it opened only after the deeper recursive call has
                // returned, so every web along the chain stays open until the search finishes.
                DeployerHelpers.DisposeWeb(parentweb);
            }
        }
    }
}
