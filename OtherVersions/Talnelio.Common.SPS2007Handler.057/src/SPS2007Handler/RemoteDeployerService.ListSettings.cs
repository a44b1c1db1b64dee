/*
 * Applies list settings and field changes to SharePoint lists from XML fragments passed in as
 * strings. ApplyListSettings reads the settings fragment and passes each matching element to
 * ApplyListAttribute. ApplyListAttribute copies known attributes onto list properties, using a
 * lazily built name-to-index table. WriteFieldChanges writes three result sections, one each for
 * additions, updates and deletions. Each section runs WriteFieldElements, which hands every field
 * element to CommitFieldXml and writes the result into the same output writer. EnsureFieldInWeb
 * walks up the web hierarchy to reuse an existing site column for one special field name during an
 * add.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Microsoft.SharePoint;
using Talnelio.Common;
using Talnelio.Common.LinkResolver.SDC;
using Talnelio.Common.SPS2007RH.SDC;


namespace Talnelio.Common.SPS2007Handler
{
	public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
	{
        /// <summary>
        /// Nothing is parsed or saved when the attribute string is null or empty; only the entry
        /// debug message is logged.
        /// </summary>
        private void ApplyListSettings(SPWeb web, SPList list, string attributes, XmlTextWriter writer)
        {
            LogHelper.LogAtLevel(LogLevel.Debug, StringTable.zm(37442), new object[] { list.RootFolder.ServerRelativeUrl });
            if (string.IsNullOrEmpty(attributes))
            {
                return;
            }
            // Works on a list instance re-read from this web by ID, so the property changes and
            // the later Update act on that instance rather than on the object the caller passed
            // in.
            list = web.Lists.GetList(list.ID, false);
            bool changed = false;
            using (StringReader stringReader = new StringReader(attributes))
            {
                using (XmlTextReader xmlTextReader = new XmlTextReader(stringReader))
                {
                    // With the resolver cleared, no external DTDs or entities are fetched while
                    // the fragment is parsed.
                    xmlTextReader.XmlResolver = null;
                    xmlTextReader.WhitespaceHandling = WhitespaceHandling.Significant;
                    while (xmlTextReader.Read())
                    {
                        // Only elements with this one name that actually carry attributes are
                        // applied, and there may be several of them; elements with other names are
                        // read past and ignored.
                        if (xmlTextReader.NodeType == XmlNodeType.Element &&
                            xmlTextReader.Name == StringTable.zm(54290) && xmlTextReader.HasAttributes)
                        {
                            changed |= ApplyListAttribute(xmlTextReader, list);
                        }
                    }
                }
            }
            // The list is saved once, after all matching elements are processed, and only if at
            // least one attribute was applied; a fragment with no recognised attributes causes no
            // Update.
            if (changed)
            {
                list.Update();
            }
            LogHelper.LogAtLevel(LogLevel.Debug, "Standard fields workaround complete", new object[0]);
        }

        /// <summary>
        /// Walks the current element's attributes and sets the mapped SPList property for each one;
        /// returns true if any property was assigned. Parse errors from Convert.ToBoolean or
        /// Enum.Parse are not caught here and propagate to ApplyListSettings before list.Update
        /// runs. The reader is left on an attribute, and the caller's next Read moves on to the
        /// node after the element.
        /// </summary>
        private bool ApplyListAttribute(XmlReader reader, SPList list)
		{
			int intAttrNum;
            bool changed = false;
            while (reader.MoveToNextAttribute())
            {
                string attribute = reader.Value;
                string name = reader.Name;
                if (name == null)
                {
                    continue;
                }
                // The name-to-index table is built on first use and kept in a field, so later
                // calls reuse it. Lookups use the default comparer, so attribute names must match
                // exactly, including case.
                if (propertyIndexes == null)
                {
                    propertyIndexes = new Dictionary<string, int>(15)
                    {
                        { StringTable.zm(12749), 0 },
                        { StringTable.zm(24830), 1 },
                        { StringTable.zm(37252), 2 },
                        { StringTable.zm(37258), 3 },
                        { StringTable.zm(37348), 4 },
                        { StringTable.zm(37328), 5 },
                        { StringTable.zm(37326), 6 },
                        { StringTable.zm(37181), 7 },
                        { StringTable.zm(27549), 8 },
                        { StringTable.zm(6980), 9 },
                        { StringTable.zm(37164), 10 },
                        { StringTable.zm(37140), 11 },
                        { StringTable.zm(51031), 12 },
                        { StringTable.zm(37147), 13 },
                        { StringTable.zm(37128), 14 },
                        { StringTable.zm(7019), 15 }
                    };
                }
                // Attribute names that are not in the table are skipped silently.
                if (!propertyIndexes.TryGetValue(name, out intAttrNum))
                {
                    continue;
                }
                switch (intAttrNum)
                {
                    case 0:
                        list.Title = attribute;
                        changed = true;
                        break;
                    case 1:
                        list.Description = attribute;
                        changed = true;
                        break;
                    case 2:
                        list.Direction = attribute;
                        changed = true;
                        break;
                    // This setting only exists on issue lists; for any other list type the
                    // attribute is ignored and does not count as a change.
                    case 3:
                        if (list is SPIssueList)
                        {
                            ((SPIssueList)list).EnableAssignedToEmail = Convert.ToBoolean(attribute);
                            changed = true;
                        }
                        break;
                    // Convert.ToBoolean accepts "true" or "false" in any letter case; any other
                    // text throws a FormatException. For example, AllowMultiResponses="TRUE" sets
                    // the property to true.
                    case 4:
                        list.AllowMultiResponses = Convert.ToBoolean(attribute);
                        changed = true;
                        break;
                    case 5:
                        list.EnableAttachments = Convert.ToBoolean(attribute);
                        changed = true;
                        break;
                    case 6:
                        list.EnableModeration = Convert.ToBoolean(attribute);
                        changed = true;
                        break;
                    case 7:
                        list.EnableVersioning = Convert.ToBoolean(attribute);
                        changed = true;
                        break;
                    case 8:
                        list.Hidden = Convert.ToBoolean(attribute);
                        changed = true;
                        break;
                    case 9:
                        list.MultipleDataList = Convert.ToBoolean(attribute);
                        changed = true;
                        break;
                    case 10:
                        list.Ordered = Convert.ToBoolean(attribute);
                        changed = true;
                        break;
                    case 11:
                        list.ShowUser = Convert.ToBoolean(attribute);
                        changed = true;
                        break;
                    case 12:
                        list.ForceCheckout = Convert.ToBoolean(attribute);
                        changed = true;
                        break;
                    case 13:
                        list.EnableMinorVersions = Convert.ToBoolean(attribute);
                        changed = true;
                        break;
                    case 14:
                        list.OnQuickLaunch = Convert.ToBoolean(attribute);
                        changed = true;
                        break;
                    // Parsed ignoring case, so "major" and "Major" give the same
                    // DraftVisibilityType value; a name that is not in the enum throws an
                    // ArgumentException.
                    case 15:
                        list.DraftVersionVisibility = (DraftVisibilityType)Enum.Parse(typeof(DraftVisibilityType), attribute, true);
                        changed = true;
                        break;
                }
            }
			return changed;
		}

        /// <summary>
        /// Writes the three container elements in a fixed order: add, then update, then delete.
        /// Each container is written even when its input string is empty, so the output always has
        /// the same three sections. The field collection is changed while each section is
        /// processed, so an update or delete sees fields created by the add section.
        /// </summary>
        private static void WriteFieldChanges(
            SPList list,
            SPFieldCollection fields, 
            SPViewCollection views, 
            string add, 
            string update, 
            string delete, 
            XmlWriter writer
            )
        {
            LogHelper.LogAtLevel(LogLevel.Debug, StringTable.zm(37242), new object[] { list.RootFolder.ServerRelativeUrl });
            writer.WriteStartElement(StringTable.zm(37046));
            if (!string.IsNullOrEmpty(add))
            {
                LogHelper.LogInfo(StringTable.zm(37052), new object[] { add });
                WriteFieldElements(list, fields, views, add, CommitType.Add, writer);
                LogHelper.LogInfo(StringTable.zm(37020), new object[0]);
            }
            writer.WriteEndElement();
            writer.WriteStartElement(StringTable.zm(37113));
            if (!string.IsNullOrEmpty(update))
            {
                LogHelper.LogInfo("Processing field update list...", new object[] { update });
                WriteFieldElements(list, fields, views, update, CommitType.Update, writer);
                LogHelper.LogInfo("Processing field update list done", new object[0]);
            }
            writer.WriteEndElement();
            writer.WriteStartElement(StringTable.zm(36885));
            if (!string.IsNullOrEmpty(delete))
            {
                LogHelper.LogInfo("Processing field delete list...", new object[] { delete });
                WriteFieldElements(list, fields, views, delete, CommitType.Delete, writer);
                LogHelper.LogInfo("Processing field delete list done", new object[0]);
            }
            writer.WriteEndElement();
            LogHelper.LogAtLevel(LogLevel.Debug, "Standard columns addition workaround complete", new object[0]);
        }

        /// <summary>
        /// Copies each field wrapper element with its id attribute into the output, then commits
        /// the single child element inside it. Nothing is written when the input string is empty or
        /// the writer is null.
        /// </summary>
        private static void WriteFieldElements(
            SPList list,
            SPFieldCollection fields,
            SPViewCollection views,
            string attributesStr,
            CommitType updateType,
            XmlWriter writer)
		{
            string viewId = null;
            if (string.IsNullOrEmpty(attributesStr))
				return;
            if (writer != null)
            {
                using (StringReader stringReader = new StringReader(attributesStr))
                {
                    using (XmlTextReader xmlTextReader = new XmlTextReader(stringReader))
                    {
                        xmlTextReader.XmlResolver = null;
                        xmlTextReader.WhitespaceHandling = WhitespaceHandling.Significant;
                        while (xmlTextReader.Read())
                        {
                            if (xmlTextReader.NodeType == XmlNodeType.Element
                                && xmlTextReader.Name == StringTable.zm(38828)
                                )
                            {
                                // Wrapper elements without an id attribute are skipped entirely,
                                // so no output element is written for them.
                                string fieldId = xmlTextReader.GetAttribute(StringTable.zm(31153));
                                if (fieldId == null)
                                {
                                    continue;
                                }
                                writer.WriteStartElement(StringTable.zm(38828));
                                writer.WriteAttributeString(StringTable.zm(31153), fieldId);
                                // The view attribute decides the later view handling: when it is
                                // absent (null), no view is changed; when it is empty, the list's
                                // default view is used; otherwise it must be a view GUID.
                                viewId = xmlTextReader.GetAttribute(StringTable.zm(38805));
                                // Moves the reader past the wrapper's start tag onto its first
                                // child, which CommitFieldXml expects to be the field element. If
                                // the child has another name, CommitFieldXml returns at once and
                                // the output wrapper stays empty.
                                xmlTextReader.ReadStartElement();
                                CommitFieldXml(list, fields, views, xmlTextReader, updateType, writer, viewId);
                                writer.WriteEndElement();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks for a site column with this internal name, starting at the given web and climbing
        /// through parent webs. If it is found, the column is added to the list and true is
        /// returned. If no web up to the root has it, or any step throws, false is returned. Each
        /// web opened here is disposed in the finally block before its level returns.
        /// </summary>
        private static bool EnsureFieldInWeb(string webUrl, SPList list, string fieldName)
        {
            SPWeb web = null;
            try
            {
                web = SharePointUtils.OpenWebByUrl(webUrl);
                if (web == null)
                {
                    throw new InvalidOperationException(string.Format(StringTable.zm(59141), webUrl));
                }
                // Returns true once the web reports the field, even if GetFieldByInternalName then
                // returns null and nothing is added to the list.
                if (web.Fields.ContainsField(fieldName))
                {
                    SPField field = web.Fields.GetFieldByInternalName(fieldName);
                    if (field != null)
                    {
                        list.Fields.Add(field);
                    }
                    LogHelper.LogInfo(StringTable.zm(38811), new object[] { fieldName, webUrl });
                    return true;
                }
                // The parent URL is read before the finally block disposes this web, so each
                // recursion level disposes only the web it opened.
                if (web.ParentWeb != null)
                {
                    // A parent-level failure is logged inside the recursive call, whose result is
                    // returned.
                    return EnsureFieldInWeb(web.ParentWeb.Url, list, fieldName);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.zm(38895), new object[] { fieldName, webUrl, ex });
                return false;
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
            return false;
        }

        /// <summary>
        /// Commits one field element as an add, update or delete and writes either a result element
        /// or an error element to the writer. Exceptions from each branch are caught and written as
        /// XML, so one failing field does not stop the fields after it.
        /// </summary>
        private static void CommitFieldXml(
            SPList list,
            SPFieldCollection fields,
            SPViewCollection views,
            XmlReader reader,
            CommitType updateType,
            XmlWriter writer,
            string viewId)
        {
            bool found = false;
            if (reader.NodeType != XmlNodeType.Element)
                return;
            if (reader.Name != StringTable.zm(57496))
                return;
            LogHelper.LogInfo(StringTable.zm(38707), new object[] { updateType });
            // Both identifying attributes are read before ReadOuterXml, which moves the reader
            // past the element.
            string internalName = reader.GetAttribute(StringTable.zm(27289));
            string fieldId = reader.GetAttribute(StringTable.zm(31153));
            string attributes = reader.ReadOuterXml();
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.LoadXml(attributes);
            XmlNode xmlNode = document.DocumentElement;
            // Rewrites attribute values that equal one of two fixed strings, compared ignoring
            // case, before the XML is used. The comparison is on values, so the same substitution
            // happens whatever the attribute is called.
            foreach (XmlAttribute attribute in xmlNode.Attributes)
            {
                if (string.Compare(attribute.Value, StringTable.zm(23751), true) == 0)
                {
                    attribute.Value = StringTable.zm(63515);
                }
                else if (string.Compare(attribute.Value, StringTable.zm(38672), true) == 0)
                {
                    attribute.Value = StringTable.zm(63505);
                }
            }
            attributes = xmlNode.OuterXml;

            switch (updateType)
            {
                case CommitType.Add:
                    try
                    {
                        bool saved = false;
                        string fieldName = XmlUtils.GetNodeAttrStr(xmlNode, StringTable.zm(27289));
                        string title = XmlUtils.GetNodeAttrStr(xmlNode, StringTable.zm(27273));
                        string createdName;
                        // When the internal name and the display title differ, the title attribute
                        // is set to the internal name before creating the field. The real title is
                        // then put back afterwards through the saved flag. For example, name "A"
                        // and title "B" creates the field from XML whose title is "A", then sets
                        // its Title to "B" and updates it.
                        if (string.Compare(fieldName, title, false) != 0)
                        {
                            XmlAttribute titleAttribute = xmlNode.Attributes[StringTable.zm(27273)];
                            if (titleAttribute != null)
                            {
                                titleAttribute.Value = fieldName;
                                saved = true;
                            }
                            attributes = xmlNode.OuterXml;
                        }
                        attributes = NormalizeXml(attributes);
                        LogHelper.LogInfo("!!!!!!!!Creating column!!!!!!!!!!", new object[] { attributes });
                        // Discussion board fields are added with
                        // SPAddFieldOptions.AddToAllContentTypes, so they reach the list's content
                        // types and not only the list.
                        if (list.BaseTemplate == SPListTemplateType.DiscussionBoard)
                        {
                            createdName = fields.AddFieldAsXml(attributes, false,
                                                        SPAddFieldOptions.AddToAllContentTypes);
                        }
                        else if (fieldName.Equals(StringTable.zm(21209)))
                        {
                            // For this one field name, an existing site column from this web or an
                            // ancestor is reused first. The field is built from the XML only when
                            // no web in the chain has it.
                            bool workaround = EnsureFieldInWeb(list.ParentWeb.Url, list, fieldName);
                            createdName = fieldName;
                            if (!workaround)
                            {
                                createdName = fields.AddFieldAsXml(attributes);
                            }
                        }
                        else
                        {
                            createdName = fields.AddFieldAsXml(attributes);
                        }
                        if (saved)
                        {
                            SPField spField = fields.GetFieldByInternalName(createdName);
                            spField.Title = title;
                            spField.Update();
                        }
                        LogHelper.LogInfo("!!!!!!!!Column created!!!!!!!!!!", new object[] { attributes });
                        // The returned schema is re-read from the collection by the name that was
                        // actually created, so it reflects what SharePoint stored rather than the
                        // input XML.
                        writer.WriteRaw(WrapInResultElement(fields.GetFieldByInternalName(createdName).SchemaXml));
                        if (viewId != null)
                        {
							if (views != null)
							{
								// new Guid throws a FormatException for a malformed view id; the
								// catch below reports it, but the field created above stays in
								// place.
								SPView view = string.IsNullOrEmpty(viewId) ? list.DefaultView : list.Views[new Guid(viewId)];
								if (view != null)
								{
									LogHelper.LogInfo(StringTable.zm(38726), new object[] { view.Title });
									view.ViewFields.Add(createdName);
									view.Update();
									LogHelper.LogInfo(StringTable.zm(38575), new object[] { view.Title });
								}
							}
                        }
                    }
                    catch (Exception ex)
                    {
                        writer.WriteRaw(ExceptionToXml(ex));
                    }
                    return;
                case CommitType.Delete:
                        try
                        {
                            // Deletion prefers the GUID from the field element and falls back to
                            // its internal name only when no id attribute is present.
                            if (fieldId != null)
                            {
                                LogHelper.LogInfo(StringTable.zm(38537), new object[] { fieldId });
                                SPField fieldByIdentifier = fields[new Guid(fieldId)];
                                fields.Delete(fieldByIdentifier.InternalName);
                                LogHelper.LogInfo("Field {0} deleted", new object[] { fieldId });
                            }
                            else
                            {
                                LogHelper.LogInfo(StringTable.zm(38537), new object[] { internalName });
                                fields.Delete(internalName);
                                LogHelper.LogInfo("Field {0} deleted", new object[] { internalName });
                            }
                            // A successful delete writes an empty result element.
                            writer.WriteRaw(WrapInResultElement(""));
                        }
                        catch (Exception ex)
                        {
                            writer.WriteRaw(ExceptionToXml(ex));
                        }
                    return;
                case CommitType.Update:
                    try
                    {
                        // Updates by GUID replace the schema directly, without the exportability
                        // check that the name-based branch applies below.
                        if (fieldId != null)
                        {
                            LogHelper.LogInfo("Update field by GUID: {0}", new object[] { fieldId });
                            SPField key = fields[new Guid(fieldId)];
                            LogHelper.LogInfo(StringTable.zm(38489), new object[] { fieldId });
                            key.SchemaXml = attributes;
                            LogHelper.LogInfo("Field {0} updated", new object[] { fieldId });
                            writer.WriteRaw(WrapInResultElement(fields[new Guid(fieldId)].SchemaXml));
                            found = true;
                        }
                        else
                        {
                            LogHelper.LogInfo("Update field by name: {0}", new object[] { internalName });
                            // Linear search using an invariant, case-insensitive comparison, so
                            // "mycolumn" matches a field named "MyColumn". Only the first match is
                            // updated.
                            int count = fields.Count;
                            for (int index = 0; index < count; index++)
                            {
                                SPField field = fields[index];
                                CompareInfo compareInfo = CultureInfo.InvariantCulture.CompareInfo;
                                bool isMatched = compareInfo.Compare(field.InternalName, internalName, CompareOptions.IgnoreCase) == 0;
                                LogHelper.LogInfo(StringTable.zm(38516), new object[] { field.InternalName });
                                if (isMatched)
                                {
                                    LogHelper.LogInfo(StringTable.zm(38489), new object[] { internalName });
                                    // Fields that fail the exportability check keep their schema,
                                    // yet they are still counted as found and their current schema
                                    // is written as the result.
                                    if (IsExportableField(field))
                                    {
                                        field.SchemaXml = attributes;
                                    }
                                    else
                                    {
                                        LogHelper.LogInfo(StringTable.zm(38309), new object[] { field.InternalName });
                                    }
                                    LogHelper.LogInfo("Field {0} updated", new object[] { internalName });
                                    writer.WriteRaw(WrapInResultElement(fields.GetFieldByInternalName(internalName).SchemaXml));
                                    found = true;
                                    break;
                                }
                            }
                        }
                        // Only the name-based search can reach this; the GUID branch either sets
                        // found or throws. A missing field produces a SOAP field-not-found error
                        // element instead of a result.
                        if (!found)
                        {
                            LogHelper.LogInfo("Skipping field {0}", new object[] { internalName });
                            writer.WriteRaw(ErrorCodeAndStringToXml(SoapErrors.ComposeSoapError(SoapErrors.SoapErrorsEnum.SoapFieldNotFound)));
                        }
                    }
                    catch (Exception ex)
                    {
                        writer.WriteRaw(ExceptionToXml(ex));
                    }
                    break;
                // Any other commit type writes nothing to the output.
                default:
                    return;
            }
        }
    }
}
