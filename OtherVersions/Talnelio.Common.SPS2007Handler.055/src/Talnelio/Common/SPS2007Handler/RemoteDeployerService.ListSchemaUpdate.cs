/*
 * Applies list-level settings and field changes, both described as XML, to a SharePoint list, and
 * writes a per-field outcome to an XML writer. For list settings, UpdateListFromXml reloads the
 * list and reads each List element in the order text, and ApplyListAttributes copies known
 * attributes onto the list. For fields, WriteCommitElements opens one result section per action,
 * and ApplyFieldCommit walks the Field elements of that action's fragment. ProcessFieldNode then
 * rewrites the inner field definition and adds, deletes or updates it in the shared field
 * collection. EnsureFieldInParentWebs lets an add reuse a site field found by walking up the web
 * hierarchy.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using Microsoft.SharePoint;
using Talnelio.Common;
namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Null or empty order text leaves the list untouched and skips the finishing log line.
        /// Update is called once, after the whole text has been read, and only if some List element
        /// set at least one recognized attribute.
        /// </summary>
        private void UpdateListFromXml(SPWeb webCurrent, SPList list, string order, XmlTextWriter result)
        {
                LogHelper.WriteLevelLog(LogLevel.Information, "Arranging list {0} fields ...", list.RootFolder.ServerRelativeUrl);
                if (!string.IsNullOrEmpty(order))
                {
                    // The list is fetched again by ID through webCurrent, so every change and the
                    // later Update apply to that instance rather than the one passed in.
                    list = webCurrent.Lists.GetList(list.ID, false);
                    bool update = false;
                    using (StringReader sr = new StringReader(order))
                    {
                        using (XmlTextReader reader = new XmlTextReader(sr))
                        {
                            // With no resolver the reader resolves no external entities or DTDs,
                            // and Significant whitespace handling keeps insignificant whitespace
                            // nodes out of the Read loop.
                            reader.XmlResolver = null;
                            reader.WhitespaceHandling = System.Xml.WhitespaceHandling.Significant;
                            while (reader.Read())
                            {
                                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                                {
                                    // Every List element that has attributes is applied. With
                                    // several such elements, a later value for the same attribute
                                    // overwrites an earlier one. The |= keeps update true once any
                                    // element has changed something.
                                    if (reader.Name == "List" && reader.HasAttributes)
                                    {
                                        update |= ApplyListAttributes(reader, list);
                                    }
                                }
                            }
                        }
                    }
                    if (update)
                    {
                        list.Update();
                    }

                    LogHelper.WriteLevelLog(LogLevel.Information, "Finished arranging list fields");
                }
        }

        /// <summary>
        /// Steps through the current element's attributes and leaves the reader on the last one,
        /// from where the caller's Read loop carries on. Returns true if any attribute name matched
        /// a handled case, and unknown names are ignored. Convert.ToBoolean accepts only "true" or
        /// "false" in any casing, so a value such as "1" throws FormatException. Nothing catches
        /// it, so properties already set on the in-memory list stay set but Update is never
        /// reached.
        /// </summary>
        private bool ApplyListAttributes(XmlReader reader, SPList list)
        {
            bool retVal = false;
            while (reader.MoveToNextAttribute())
            {
                string value = reader.Value;
                switch (reader.Name)
                {
                    case "Title":
                        list.Title = value;
                        retVal = true;
                        break;

                    case "Description":
                        list.Description = value;
                        retVal = true;
                        break;

                    case "Direction":
                        list.Direction = value;
                        retVal = true;
                        break;

                    case "EnableAssignedToEmail":
                        // On a list that isn't an issue list this attribute is skipped and doesn't
                        // set retVal, so a List element carrying only it causes no Update.
                        if (list is SPIssueList)
                        {
                            ((SPIssueList)list).EnableAssignedToEmail = Convert.ToBoolean(value);
                            retVal = true;
                        }
                        break;

                    case "QuickLaunch":
                        list.OnQuickLaunch = Convert.ToBoolean(value);
                        retVal = true;
                        break;

                    case "DraftsVisibility":
                        // Parsing ignores case, so "approver" and "Approver" both work. A name the
                        // enum doesn't have throws ArgumentException.
                        list.DraftVersionVisibility = (DraftVisibilityType)Enum.Parse(typeof(DraftVisibilityType), value, true);
                        retVal = true;
                        break;

                    case "MultiResponses":
                        list.AllowMultiResponses = Convert.ToBoolean(value);
                        retVal = true;
                        break;

                    case "Ordered":
                        list.Ordered = Convert.ToBoolean(value);
                        retVal = true;
                        break;

                    case "ModerationEnabled":
                        list.EnableModeration = Convert.ToBoolean(value);
                        retVal = true;
                        break;

                    case "EnableMinorVersions":
                        list.EnableMinorVersions = Convert.ToBoolean(value);
                        retVal = true;
                        break;

                    case "EnableAttachments":
                        list.EnableAttachments = Convert.ToBoolean(value);
                        retVal = true;
                        break;

                    case "ShowUser":
                        list.ShowUser = Convert.ToBoolean(value);
                        retVal = true;
                        break;

                    case "Versioning":
                        list.EnableVersioning = Convert.ToBoolean(value);
                        retVal = true;
                        break;

                    case "Hidden":
                        list.Hidden = Convert.ToBoolean(value);
                        retVal = true;
                        break;

                    case "ForceCheckout":
                        list.ForceCheckout = Convert.ToBoolean(value);
                        retVal = true;
                        break;

                    case "MultipleDataList":
                        list.MultipleDataList = Convert.ToBoolean(value);
                        retVal = true;
                        break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// The Fields, Update and Delete wrapper elements are always written in that order, even
        /// when their fragment is empty, so the response keeps a fixed shape. Added fields go in
        /// the section named Fields. Adds run first against the shared field collection, so an
        /// update fragment can target a field added in the same call, and deletes run last.
        /// </summary>
        private static void WriteCommitElements(SPList list, SPFieldCollection fields, SPViewCollection views, string sAdd, string sUpdate, string sDelete, XmlWriter result)
        {
            LogHelper.WriteLevelLog(LogLevel.Information, "Commiting list {0} fields ...", list.RootFolder.ServerRelativeUrl);
            
            result.WriteStartElement("Fields");
            if (!string.IsNullOrEmpty(sAdd))
            {
                LogHelper.WriteInfoLog("Before CommitListField", sAdd);
                ApplyFieldCommit(list, fields, views, sAdd, CommitType.Add, result);
                LogHelper.WriteInfoLog("After CommitListField");
            }
            result.WriteEndElement();

            result.WriteStartElement("Update");
            if (!string.IsNullOrEmpty(sUpdate))
            {
                LogHelper.WriteInfoLog("Before CommitListField", sUpdate);
                ApplyFieldCommit(list, fields, views, sUpdate, CommitType.Update, result);
                LogHelper.WriteInfoLog("After CommitListField");
            }
            result.WriteEndElement();

            result.WriteStartElement("Delete");
            if (!string.IsNullOrEmpty(sDelete))
            {
                LogHelper.WriteInfoLog("Before CommitListField", sDelete);
                ApplyFieldCommit(list, fields, views, sDelete, CommitType.Delete, result);
                LogHelper.WriteInfoLog("After CommitListField");
            }
            result.WriteEndElement();
            LogHelper.WriteLevelLog(LogLevel.Information, "Done Commiting list fields");
        }

        /// <summary>
        /// Does nothing when result is null, even if node has content. Each Field element with an
        /// ID attribute produces exactly one Field result element echoing that ID, and Field
        /// elements without ID produce no output.
        /// </summary>
        private static void ApplyFieldCommit(SPList list, SPFieldCollection fields, SPViewCollection views, string node, CommitType action, XmlWriter result)
        {
            string fieldID = null;
            if (string.IsNullOrEmpty(node))
            {
                return;
            }
            if (result != null)
            {
                using (StringReader sr = new StringReader(node))
                {
                    using (XmlTextReader reader = new XmlTextReader(sr))
                    {
                        reader.XmlResolver = null;
                        reader.WhitespaceHandling = System.Xml.WhitespaceHandling.Significant;

                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                if (reader.Name == "Field")
                                {
                                    string attribute = reader.GetAttribute("ID");
                                    if (attribute != null)
                                    {
                                        result.WriteStartElement("Field");
                                        result.WriteAttributeString("ID", attribute);
                                        // FieldRef must be read before ReadStartElement moves the
                                        // reader past the start tag. It reaches ProcessFieldNode
                                        // as viewID: null leaves views alone, an empty string
                                        // means the default view, and anything else must be a view
                                        // GUID.
                                        fieldID = reader.GetAttribute("FieldRef");
                                        // After this the reader sits on the first child node.
                                        // ProcessFieldNode acts only if that node is the expected
                                        // element, so otherwise the Field result element stays
                                        // empty.
                                        reader.ReadStartElement();
                                        ProcessFieldNode(list, fields, views, reader, action, result, fieldID);
                                        result.WriteEndElement();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the web at webUrl and looks for fieldName among its fields. On a hit it adds that
        /// site field to the list and returns true, and otherwise it recurses with the parent web's
        /// URL, returning false at the root. True is returned once ContainsField reports the name,
        /// even if the lookup by internal name yields null and nothing is added. Each level
        /// disposes its web in finally only after the deeper call returns, so the chain of opened
        /// webs stays open until the deepest call ends.
        /// </summary>
        private static bool EnsureFieldInParentWebs(string webUrl, SPList list, string fieldName)
        {
            SPWeb web = null;
            try
            {
                web = SharePointUtils.OpenWeb(webUrl);
                if (web == null)
                {
                    // This throw lands in the catch below, so a web that can't be opened is logged
                    // and gives false instead of an exception.
                    throw new InvalidOperationException(string.Format(StringResolver.GetString(43416), webUrl));
                }
                if (web.Fields.ContainsField(fieldName))
                {
                    SPField field = web.Fields.GetFieldByInternalName(fieldName);
                    if (field != null)
                    {
                        list.Fields.Add(field);
                    }
                    LogHelper.WriteInfoLog(StringResolver.GetString(63854), fieldName, webUrl);
                    return true;
                }
                if (web.ParentWeb != null)
                {
                    return EnsureFieldInParentWebs(web.ParentWeb.Url, list, fieldName);
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(63826), fieldName, webUrl, e);
                return false;
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
            }
            return false;
        }

        /// <summary>
        /// Reads the current element whole with ReadOuterXml, which also moves the reader past it,
        /// and loads it into a DOM so attribute values can be rewritten. It then dispatches on
        /// action. Failures inside each branch are caught and written to result as exception XML,
        /// so one bad field doesn't stop the remaining fields. Failures while reading or loading
        /// the XML happen before the try blocks and propagate to the caller.
        /// </summary>
        private static void ProcessFieldNode(SPList list, SPFieldCollection fields, SPViewCollection views, XmlReader reader, CommitType action, XmlWriter result, string viewID)
        {
            if (reader.NodeType != XmlNodeType.Element || reader.Name != StringResolver.GetString(43035))
            {
                return;
            }
            LogHelper.WriteInfoLog("Commiting list field  {0}", action);
            // nodeName and fieldID come from the element as submitted, before the value
            // substitution below.
            string nodeName = reader.GetAttribute("StaticName");
            string fieldID = reader.GetAttribute("ID");
            string content = reader.ReadOuterXml();

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(content);
            XmlNode node = doc.DocumentElement;
            // Only attribute values are compared, ignoring case and matching the whole value.
            // Attribute names are never changed.
            foreach (XmlAttribute attribute in node.Attributes)
            {
                if (string.Compare(attribute.Value, StringResolver.GetString(1099), true) == 0)
                {
                    attribute.Value = StringResolver.GetString(41118);
                }
                else if (string.Compare(attribute.Value, StringResolver.GetString(63971), true) == 0)
                {
                    attribute.Value = StringResolver.GetString(41108);
                }
            }
            content = node.OuterXml;

            switch (action)
            {
                case CommitType.Add:
                    try
                    {
                        // If StaticName and DisplayName differ (case-sensitive), DisplayName is
                        // set to the static name before the field is created, and the real title
                        // is restored afterwards. Example: StaticName "Cost" and DisplayName
                        // "Total Cost" give a field created as "Cost" and then retitled "Total
                        // Cost". A missing DisplayName attribute leaves the flag false, so no
                        // retitle happens.
                        bool fieldsMatch_notTheSame = false;
                        string att_staticname = XmlUtils.GetNodeAttrStr(node, "StaticName");
                        string att_displayName = XmlUtils.GetNodeAttrStr(node, "DisplayName");
                        if (string.Compare(att_staticname, att_displayName, false) != 0)
                        {
                            System.Xml.XmlAttribute att = node.Attributes["DisplayName"];
                            if(att != null)
                            {
                                att.Value = att_staticname;
                                fieldsMatch_notTheSame = true;
                            }
                            content = node.OuterXml;
                        }

                        content = NormalizeXmlNamespace(content);
                        LogHelper.WriteInfoLog(StringResolver.GetString(63981), content);
                        // str is the internal name that all later lookups use. Discussion boards
                        // use the overload that adds to all content types and not to the default
                        // view. Otherwise a StaticName of exactly "Person" first tries to reuse a
                        // site field from the web chain and uses the static name itself. Failing
                        // that, the default AddFieldAsXml creates the field.
                        string str = list.BaseTemplate == SPListTemplateType.DiscussionBoard ? fields.AddFieldAsXml(content, false, SPAddFieldOptions.AddToAllContentTypes)
                            : att_staticname.Equals("Person") && EnsureFieldInParentWebs(list.ParentWeb.Url, list, att_staticname) ? att_staticname : fields.AddFieldAsXml(content);
                        if (fieldsMatch_notTheSame)
                        {
                            SPField fld = fields.GetFieldByInternalName(str);
                            fld.Title=att_displayName;
                            fld.Update();
                        }

                        LogHelper.WriteInfoLog("Commited content : {0}", content);
                        // Writes the schema as stored by the collection, not the submitted
                        // content.
                        result.WriteRaw(WrapValueElement(fields.GetFieldByInternalName(str).SchemaXml));
                        // A non-GUID viewID throws FormatException, which the catch below records.
                        // The field is already added and its schema already written, so that Field
                        // result then holds both the value and the exception XML. The views
                        // argument is only null-checked, and the view itself is looked up through
                        // list.Views.
                        if (viewID != null)
                        {
                            if (views != null)
                            {
                                SPView theView;
                                if (String.IsNullOrEmpty(viewID))
                                {
                                    theView = list.DefaultView;
                                }
                                else
                                {
                                    theView = list.Views[new Guid(viewID)];                                    
                                }
                                if (theView != null)
                                {
                                    LogHelper.WriteInfoLog("added view for field-field added to view {0}", theView.Title);
                                    theView.ViewFields.Add(str);
                                    theView.Update();

                                    LogHelper.WriteInfoLog("DONE: added view for field-field added to view {0}", theView.Title);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        result.WriteRaw(ExceptionToXml(e));
                        break;
                    }
                    break;

                // Deletes by GUID when the inner element has an ID, and otherwise by its
                // StaticName. Success writes an empty value element, and a failed lookup or delete
                // is recorded through the catch.
                case CommitType.Delete:
                    try
                    {
                        if (fieldID != null)
                        {
                            LogHelper.WriteInfoLog("Deleted field with Id {0}", fieldID);
                            fields.Delete(fields[new Guid(fieldID)].InternalName);
                            LogHelper.WriteInfoLog("DONE: Deleted field with Id {0}", fieldID);
                        }
                        else
                        {
                            LogHelper.WriteInfoLog("Deleted field with Id {0}", nodeName);
                            fields.Delete(nodeName);
                            LogHelper.WriteInfoLog("DONE: Deleted field with Id {0}", nodeName);
                        }
                        result.WriteRaw(WrapValueElement(""));
                    }
                    catch (Exception e2)
                    {
                        result.WriteRaw(ExceptionToXml(e2));
                        break;
                    }
                    break;

                // Without an ID the update scans every field for an internal name equal to
                // StaticName, ignoring case under the invariant culture, so "title" matches
                // "Title", and the first match wins. A matched field counts as found even when
                // IsFieldExportable refuses the schema change, and its current schema is still
                // written. With an ID the field is replaced unconditionally, without that check.
                case CommitType.Update:
                    try
                    {
                        bool flag;
                        bool bCandUpdate      = false;

                        if (fieldID == null)
                        {
                            LogHelper.WriteInfoLog("Fields arranged by inernal name", nodeName);
                            int count = fields.Count;
                            int num5 = 0;
                            while (true)
                            {
                                if (num5 >= count)
                                {
                                    flag = false;
                                    break;
                                }
                                SPField field2 = fields[num5];
                                LogHelper.WriteInfoLog("checking field  internalName {0}", field2.InternalName);
                                if (System.Globalization.CultureInfo.InvariantCulture.CompareInfo.Compare(field2.InternalName, nodeName, CompareOptions.IgnoreCase) == 0)
                                {
                                    LogHelper.WriteInfoLog("field {0} Matched, creating node", nodeName);
                                    bCandUpdate = IsFieldExportable(field2);
                                    if (bCandUpdate)
                                        field2.SchemaXml = content;
                                    else
                                        LogHelper.WriteInfoLog("Not updating field {0} the field maintain it's original formating. so we can not update this field", field2.InternalName);

                                    LogHelper.WriteInfoLog("Force Update field {0}", nodeName);
                                    result.WriteRaw(WrapValueElement(fields.GetFieldByInternalName(nodeName).SchemaXml));
                                    flag = true;
                                    break;
                                }
                                num5++;
                            }
                        }
                        else
                        {
                            LogHelper.WriteInfoLog("Fields arranged by Id #{0}", fieldID);
                            SPField field3 = fields[new Guid(fieldID)];
                            LogHelper.WriteInfoLog("field {0} Matched, creating node", fieldID);
                            field3.SchemaXml = content;
                            LogHelper.WriteInfoLog("Force Update field {0}", fieldID);
                            result.WriteRaw(WrapValueElement(fields[new Guid(fieldID)].SchemaXml));
                            flag = true;
                        }
                        // flag is false only when the name scan ran out of fields, and that case
                        // writes a field-not-found error instead of a schema.
                        if (!flag)
                        {
                            LogHelper.WriteInfoLog("Failed to commit field {0} .... type mismatch or field not findable", nodeName);
                            result.WriteRaw(ErrorToXml(SoapErrors.GetErrorInfo(SoapErrors.SoapErrorsEnum.SoapFieldNotFound)));
                        }
                    }
                    catch (Exception e)
                    {
                        result.WriteRaw(ExceptionToXml(e));
                        break;
                    }
                    break;
            }
        }
    }

}
