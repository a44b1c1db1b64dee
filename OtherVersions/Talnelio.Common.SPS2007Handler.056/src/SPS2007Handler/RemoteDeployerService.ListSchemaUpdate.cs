/*
 * Applies list settings and field schema changes to a SharePoint list, both driven by XML strings.
 * ApplyListSettings scans the settings XML for SVC_CFG elements, and ApplyListAttribute maps each
 * known attribute onto a list property; the list is saved once at the end if anything was set.
 * WriteFieldChanges always writes three wrapper elements, in a fixed order: adds, then updates,
 * then deletes. Each wrapper is filled by WriteFieldDefinition, which echoes every FieldRef and
 * passes its inner Field element to ProcessFieldElement. ProcessFieldElement performs the change
 * and writes the resulting schema or error XML into the output instead of throwing.
 * EnsureFieldInWebTree lets an add reuse an existing site column found in the web or one of its
 * parents.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.Office.DocumentManagement.DocumentSets;
using Talnelio.Common;
using System.Xml.XPath;
using System.Linq;
using Talnelio.Common.XmlDataFile;
using Talnelio.Common.SPS2007Handler;
using System.ServiceModel;
using Talnelio.Common.CDInterop;
using Talnelio.Common.Migration;
using System.Xml.Xsl;

namespace Talnelio.Common.SPS2007Handler
{
	/// <summary>
	///  Service issues the commands for deploying ( WCF service)
	/// </summary>
	public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy , IDisposable
	{
        private void ApplyListSettings(SPWeb web, SPList list, string xmlContent, XmlTextWriter writer)
		{
			bool changed = false;
            // The root folder URL is logged before the content check, so the entry is written even
            // when there are no settings.
            LogHelper.LogWithLevel(LogLevel.Verbose, "발견된 설정용 Query (${{HTTP_HOST}} 지원됨) : {0}", new object[] { list.RootFolder.ServerRelativeUrl });
			// Null or empty settings return here, before the list is re-fetched or saved.
			if (string.IsNullOrEmpty(xmlContent))
			{
				return;
			}

            // Property changes are made on this instance, fetched again by ID from the given web,
            // and it is the one that gets Update.
            list = web.Lists.GetList(list.ID, false);
            using (StringReader strRdr = new StringReader(xmlContent))
            using (XmlTextReader rdr = new XmlTextReader(strRdr))
            {
                rdr.WhitespaceHandling = WhitespaceHandling.Significant;
                // Null resolver: external entities and DTDs in the settings XML are not fetched.
                rdr.XmlResolver = null;

                while (rdr.Read())
                {
                    // Only SVC_CFG elements that carry attributes are applied; every other element
                    // and all text content are skipped. Several SVC_CFG elements may appear, and
                    // they are applied in document order.
                    if (rdr.NodeType == XmlNodeType.Element && rdr.Name == "SVC_CFG" && rdr.HasAttributes)
                    {
                        // The OR-assignment keeps the flag true once any element has set a
                        // property, so a later element that sets nothing does not clear it.
                        changed |= ApplyListAttribute(rdr, list);
                    }
                }
            }

			// A single Update saves every property set above; if no recognized attribute was seen,
			// nothing is written back. An exception from a conversion propagates out before this
			// point, so no Update happens then.
			if (changed)
			{
				list.Update();
			}
			LogHelper.LogWithLevel(LogLevel.Verbose, "QuerySettings 정상 종료", new object[0]);
		}

		/// <summary>
		/// Walks the attributes of the reader's current element and returns true once any
		/// recognized attribute has been assigned to the list. Names not in the table are skipped.
		/// The reader is left on the last attribute, and the caller's next Read moves on from
		/// there.
		/// </summary>
		private bool ApplyListAttribute(XmlReader srcRdr, SPList list)
		{
			bool err = false;
			string attrVal;
			string attrStr;
			int action;

			while (srcRdr.MoveToNextAttribute())
			{
				attrVal = srcRdr.Value;
				attrStr = srcRdr.Name;
				if (attrStr == null)
				{
					continue;
				}

				// The name-to-case table is a shared field, built on first use and reused on later
				// calls.
				if (null == attributeCodes)
				{
					attributeCodes = new Dictionary<string, int>(15){       
                    { "Title", 0 },	
				    { "Description",	1 }, 
                    { "Direction", 2 }, 
				    { "EnableAssignedToEmail", 3 }, 
                    { "AllowMultiResponses", 4 }, 
                    { "EnableAttachments",5 }, 
                    { "EnableModeration",6 }, 
				    { "EnableVersioning",7 }, 
                    { "Hidden",8 }, 
                    { "MultipleDataList",9 }, 
                    { "Ordered",10 },
				    { "ShowUser", 11 }, 
                    { "ForceCheckout", 12 }, 
				    { "EnableMinorVersions", 13 }, 
				    { "OnQuickLaunch", 14 }, 
				    { "DraftVersionVisibility", 15 } 
				    };
				}

				// The lookup uses the dictionary's default ordinal, case-sensitive comparer, so
				// "title" is ignored while "Title" is applied.
				if (attributeCodes.TryGetValue(attrStr, out action) == false)
				{
					continue;
				}

				switch (action)
				{
					case 0:
						list.Title = attrVal; err = true; continue;
					case 1:
						list.Description = attrVal; err = true; continue;
					case 2:
						list.Direction = attrVal; err = true; continue;
					case 3:
						// This property exists only on issue lists; for any other list type the
						// attribute is skipped and the change flag is left as it was.
						if ((list is SPIssueList))
						{
							((SPIssueList)list).EnableAssignedToEmail = Convert.ToBoolean(attrVal);
							err = true;
							continue;
						}
						else
						{
							continue;
						}
					case 4:
						// Convert.ToBoolean accepts "True" or "False" in any letter case; any
						// other text throws FormatException, which ends the whole settings pass.
						list.AllowMultiResponses = Convert.ToBoolean(attrVal); err = true; continue;
					case 5:
						list.EnableAttachments = Convert.ToBoolean(attrVal); err = true; continue;
					case 6:
						list.EnableModeration = Convert.ToBoolean(attrVal); err = true; continue;
					case 7:
						list.EnableVersioning = Convert.ToBoolean(attrVal); err = true; continue;
					case 8:
						list.Hidden = Convert.ToBoolean(attrVal); err = true; continue;
					case 9:
						list.MultipleDataList = Convert.ToBoolean(attrVal); err = true; continue;
					case 10:
						list.Ordered = Convert.ToBoolean(attrVal); err = true; continue;
					case 11:
						list.ShowUser = Convert.ToBoolean(attrVal); err = true; continue;
					case 12:
						list.ForceCheckout = Convert.ToBoolean(attrVal); err = true; continue;
					case 13:
						list.EnableMinorVersions = Convert.ToBoolean(attrVal); err = true; continue;
					case 14:
						list.OnQuickLaunch = Convert.ToBoolean(attrVal); err = true; continue;
					case 15:
						// The value is parsed ignoring case, so "approver" sets Approver; an
						// unknown name throws ArgumentException.
						list.DraftVersionVisibility = (DraftVisibilityType)Enum.Parse(typeof(DraftVisibilityType), attrVal, true);
						err = true; continue;
				}
			}

			return err;
		}

		/// <summary>
		/// Each wrapper element is written even when its XML is empty, so the output always holds
		/// Lookup, PostLookup and PostLookupDelete in that order, and adds run before updates and
		/// deletes. The Verbose log call receives the list URL as its argument.
		/// </summary>
		private static void WriteFieldChanges(SPList list, SPFieldCollection fieldsCollection,
            SPViewCollection viewsCollection, string guidToAdd, string guidToUpdate, string guidToDelete, XmlWriter writer)
		{
			const LogLevel log = LogLevel.Verbose;
			LogHelper.LogWithLevel(log, "발견된 해귤(Resolve)이 필요한 Lookup필드(필드 만들기 작업) 수 : {0}", new object[] { list.RootFolder.ServerRelativeUrl });
            writer.WriteStartElement("Lookup");
            if (!string.IsNullOrEmpty(guidToAdd))
            {
                LogHelper.LogInfo("guidToAdd - {0}", new object[] { guidToAdd });
                WriteFieldDefinition(list, fieldsCollection, viewsCollection, guidToAdd, CommitType.Add, writer);
                LogHelper.LogInfo("필드 만들기 작업 끝.", new object[0]);
            }
			writer.WriteEndElement();

            writer.WriteStartElement("PostLookup");
            if (!string.IsNullOrEmpty(guidToUpdate))
			{
				LogHelper.LogInfo("guidToUpdate - {0}", new object[] { guidToUpdate });
                WriteFieldDefinition(list, fieldsCollection, viewsCollection, guidToUpdate, CommitType.Update, writer);
				LogHelper.LogInfo("필드 만들기(update 타입)작업 끝.", new object[0]);
			}
            writer.WriteEndElement();

            writer.WriteStartElement("PostLookupDelete");
            if (!string.IsNullOrEmpty(guidToDelete))
            {
                LogHelper.LogInfo("guidToDelete - {0}", new object[] { guidToDelete });
                WriteFieldDefinition(list, fieldsCollection, viewsCollection, guidToDelete, CommitType.Delete, writer);
                LogHelper.LogInfo("필드 만들기(delete 타입) 작업 끝.", new object[0]);
            }
            writer.WriteEndElement();

			LogHelper.LogWithLevel(log, "SetListInfoFields 정상 종료", new object[0]);

		}

        /// <summary>
        /// Does nothing when the XML is empty or no writer is given. For each FieldRef element that
        /// has an ID, it writes a FieldRef with the same ID and nests inside it whatever
        /// ProcessFieldElement writes. A FieldRef without an ID is skipped and leaves no trace in
        /// the output.
        /// </summary>
        private static void WriteFieldDefinition(SPList list, SPFieldCollection fieldsCollection,
               SPViewCollection viewsCollection, string strXml, CommitType action, XmlWriter writer)
        {
            string parentViewXmlId = null;

            if (!string.IsNullOrEmpty(strXml))
            {
                if (writer != null)
                {
                    using (StringReader stringReader = new StringReader(strXml))
                    using (XmlTextReader xmlReader = new XmlTextReader(stringReader))
                    {
                        xmlReader.WhitespaceHandling = WhitespaceHandling.Significant;
                        xmlReader.XmlResolver = null;
                        while (xmlReader.Read())
                        {
                            if (xmlReader.NodeType == XmlNodeType.Element)
                            {
                                if (xmlReader.Name == "FieldRef")
                                {
                                    string refGuid = xmlReader.GetAttribute("ID");
                                    if (refGuid == null)
                                    {
                                        continue;
                                    }

                                    writer.WriteStartElement("FieldRef");
                                    writer.WriteAttributeString("ID", refGuid);
                                    // ViewID is null when absent, and an add then touches no view;
                                    // an empty ViewID selects the default view.
                                    parentViewXmlId = xmlReader.GetAttribute("ViewID");
                                    // Moves the reader past the FieldRef start tag, so
                                    // ProcessFieldElement should see the Field element next. If it
                                    // does not, the FieldRef is written out empty.
                                    xmlReader.ReadStartElement();
                                    ProcessFieldElement(list, fieldsCollection, viewsCollection, xmlReader, action, writer, parentViewXmlId);
                                    writer.WriteEndElement();
                                }
                            }
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Searches the given web and then its parent webs for a site column with this internal
		/// name, and adds the first match to the list. Returns false when opening a web or
		/// adding the field throws, or when no web in the chain has the column.
		/// </summary>
		private static bool EnsureFieldInWebTree(string webUrl, SPList list, string fieldName)
		{
			SPWeb sPWeb = null;
			try
			{
				// A null web is turned into an exception that the catch below logs, returning
				// false.
				sPWeb = SharePointHelper.OpenWeb(webUrl);
				if (sPWeb == null)
				{
					throw new InvalidOperationException(string.Format("Resource not found {0}", webUrl));
				}
				if (sPWeb.Fields.ContainsField(fieldName))
				{
					SPField byInternalName = sPWeb.Fields.GetFieldByInternalName(fieldName);
					if (byInternalName != null)
					{
						// If the column cannot be fetched by internal name, nothing is added but
						// the method still returns true.
						list.Fields.Add(byInternalName);
					}
					LogHelper.LogInfo("Intranet field resource {0} from web {1} found !", new object[] { fieldName, webUrl });
					return true;
				}
				if (sPWeb.ParentWeb != null)
				{
					// Each level of the recursion opens its own web and disposes it in its own
					// finally, so only one level's web remains held per frame.
					return EnsureFieldInWebTree(sPWeb.ParentWeb.Url, list, fieldName);
				}
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo("Intranet field {0} to parse from webId {1} find exeception {2}", new object[] { fieldName, webUrl, ex });
				return false;
			}
			finally
			{
				// Runs on every path, including success, recursion and exception.
				SharePointHelper.DisposeWebAndSite(sPWeb);
			}
			return false;
		}

        private static void ProcessFieldElement(SPList list, SPFieldCollection fieldsCollection,
                SPViewCollection viewsCollection, XmlReader reader, CommitType action, XmlWriter writer, string viewSpecificId)
        {
            bool found = false;
            // Returns without reading when the reader is not on a Field element, leaving the
            // caller's FieldRef output empty.
            if (reader.NodeType != XmlNodeType.Element || reader.Name != "Field")
            {
                return;
            }
            LogHelper.LogInfo("발견된 작업 (0:KBAdd, 2:KBDelete, 3:?) : {0}", new object[] { action });
            String fieldInternalName = reader.GetAttribute("Name");
            String guidFieldId = reader.GetAttribute("ID");
            // ReadOuterXml also advances the reader past the Field element, so the caller's Read
            // loop continues after it.
            string fieldXml = reader.ReadOuterXml();
            XmlDocument fieldDoc = new XmlDocument();
            fieldDoc.XmlResolver = null;
            fieldDoc.LoadXml(fieldXml);
            XmlNode fieldNode = fieldDoc.DocumentElement;
            foreach (XmlAttribute attribute in fieldNode.Attributes)
            {
                // Only an attribute whose entire value equals the token, ignoring case, is
                // replaced: "$SharedField:" becomes "$Resource:", while "$SharedField:x" stays as
                // it is.
                if (string.Compare(attribute.Value, "$SharedField:", true) == 0)
                {
                    attribute.Value = "$Resource:";
                }
                else if (string.Compare(attribute.Value, "$SharedResource:", true) == 0)
                {
                    attribute.Value = "$Resources:";
                }
            }
            fieldXml = fieldNode.OuterXml;

            switch (action)
            {
                case CommitType.Add:
                    try
                    {
                        bool restoreTitle = false;
                        string name = XmlUtils.GetNodeAttrStr(fieldNode, "Name");
                        string displayName = XmlUtils.GetNodeAttrStr(fieldNode, "DisplayName");
                        // Display name and internal name can differ, for example Name="ProjCode"
                        // with DisplayName="Project Code". The XML is then added with
                        // DisplayName="ProjCode", and the title is set back to "Project Code"
                        // after creation. Without a DisplayName attribute no restore happens.
                        if (string.Compare(name, displayName, false) != 0)
                        {
                            XmlAttribute displayNameAttr = fieldNode.Attributes["DisplayName"];
                            if (displayNameAttr != null)
                            {
                                displayNameAttr.Value = name;
                                restoreTitle = true;
                            }
                            fieldXml = fieldNode.OuterXml;
                        }
                        fieldXml = NormalizeXml(fieldXml);
                        LogHelper.LogInfo("KBAction::KBAdd 대상 항목 임시 대체, so called 교묘한 action 유입 {0}", new object[] { fieldXml });

                        string addedName;
                        // Discussion boards add the field to all content types and do not add it
                        // to the default view.
                        if (list.BaseTemplate == SPListTemplateType.DiscussionBoard)
                        {
                            addedName = fieldsCollection.AddFieldAsXml(fieldXml, false, SPAddFieldOptions.AddToAllContentTypes);
                        }
                        else if (name.Equals("SharedField"))
                        {
                            // Only a field named exactly "SharedField" is first looked for as an
                            // existing column up the web tree. The field is created from the XML
                            // only when that search fails.
                            bool foundInWeb = EnsureFieldInWebTree(list.ParentWeb.Url, list, name);
                            addedName = name;
                            if (!foundInWeb)
                            {
                                addedName = fieldsCollection.AddFieldAsXml(fieldXml);
                            }
                        }
                        else
                        {
                            addedName = fieldsCollection.AddFieldAsXml(fieldXml);
                        }

                        if (restoreTitle)
                        {
                            // The new field is looked up by the internal name that the add
                            // returned, so its Title can be restored.
                            SPField addedField = fieldsCollection.GetFieldByInternalName(addedName);
                            addedField.Title = displayName;
                            addedField.Update();
                        }
                        LogHelper.LogInfo("Add a new field from source XML : {0}", new object[] { fieldXml });
                        // Write out the results 
                        writer.WriteRaw(WrapInStatusElement(fieldsCollection.GetFieldByInternalName(addedName).SchemaXml));

                        if (viewSpecificId != null)
                        {
                            if (null != viewsCollection)
                            {
                                SPView view = null;
                                if (string.IsNullOrEmpty(viewSpecificId))
                                {
                                    view = list.DefaultView;
                                }
                                else
                                {
                                    // A ViewID that is not a valid GUID throws here after the
                                    // field has already been added, and the catch writes the error
                                    // as exception XML.
                                    view = list.Views[new Guid(viewSpecificId)];
                                }

                                if (null != view)
                                {
                                    LogHelper.LogInfo("Processing SPView ....! {0} ", new object[] { view.Title });
                                    // The field is appended to that view's field list, and the
                                    // view must be saved before the change takes effect.
                                    view.ViewFields.Add(addedName);
                                    view.Update();
                                    LogHelper.LogInfo("SPView ... reSaved! {0} ", new object[] { view.Title });
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        writer.WriteRaw(BuildExceptionXml(ex));
                    }
                    break;
                case CommitType.Delete:
                    try
                    {
                        // When both ID and Name are given, the ID wins; deleting by GUID first
                        // resolves the field to get the internal name that Delete needs.
                        if (null != guidFieldId)
                        {
                            LogHelper.LogInfo("Try remove a new field with id: {0}", new object[] { guidFieldId });
                            SPField field = fieldsCollection[new Guid(guidFieldId)];
                            fieldsCollection.Delete(field.InternalName);
                            LogHelper.LogInfo("Removed a new field with id: {0}", new object[] { guidFieldId });
                        }
                        else
                        {
                            LogHelper.LogInfo("Try remove a new field with id: {0}", new object[] { fieldInternalName });
                            fieldsCollection.Delete(fieldInternalName);
                            LogHelper.LogInfo("Removed a new field with id: {0}", new object[] { fieldInternalName });
                        }
                        // A successful delete writes an empty status so that each FieldRef still
                        // gets a result element.
                        writer.WriteRaw(WrapInStatusElement(""));
                    }
                    catch (Exception ex)
                    {
                        writer.WriteRaw(BuildExceptionXml(ex));
                    }
                    break;
                case CommitType.Update:
                    try
                    {
                        // Without an ID, the first field whose internal name matches
                        // case-insensitively under the invariant culture is taken, for example
                        // "title" matches "Title".
                        if (null == guidFieldId)
                        {
                            LogHelper.LogInfo("Update a new field with name: {0}", new object[] { fieldInternalName });
                            int num = fieldsCollection.Count;
                            for (int refFieldIndex = 0; refFieldIndex < num; refFieldIndex++)
                            {
                                SPField refField = fieldsCollection[refFieldIndex];
                                bool flag = CultureInfo.InvariantCulture.CompareInfo.Compare(refField.InternalName, fieldInternalName, CompareOptions.IgnoreCase) == 0;
                                LogHelper.LogInfo("Snippeting updating a new field with name: {0}", new object[] { refField.InternalName });
                                if (flag)
                                {
                                    LogHelper.LogInfo("Tracking field named:  {0}", new object[] { fieldInternalName });
                                    // A field that IsFieldIncluded rejects keeps its schema, but
                                    // its current schema is still written and it still counts as
                                    // found.
                                    if (IsFieldIncluded(refField))
                                    {
                                        refField.SchemaXml = fieldXml;
                                    }
                                    else
                                    {
                                        LogHelper.LogInfo("Cannot Update Guid to List{0}", new object[] { refField.InternalName });
                                    }
                                    LogHelper.LogInfo("Tracking to updated field named: {0}", new object[] { fieldInternalName });
                                    writer.WriteRaw(WrapInStatusElement(fieldsCollection.GetFieldByInternalName(fieldInternalName).SchemaXml));
                                    found = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            LogHelper.LogInfo("Try to update the field with id: {0}", new object[] { guidFieldId });
                            // With an ID, the schema is replaced directly without the
                            // IsFieldIncluded check; an unknown GUID ends up in the catch below.
                            SPField field = fieldsCollection[new Guid(guidFieldId)];
                            LogHelper.LogInfo("Tracking field named:  {0}", new object[] { guidFieldId });
                            field.SchemaXml = fieldXml;
                            LogHelper.LogInfo("Tracking to updated field named: {0}", new object[] { guidFieldId });
                            writer.WriteRaw(WrapInStatusElement(fieldsCollection[new Guid(guidFieldId)].SchemaXml));
                            found = true;
                        }

                        // Reached only when the name search finds no field, so the output gets a
                        // field-not-found error code rather than a schema.
                        if (!found)
                        {
                            LogHelper.LogInfo("Resource field {0} has been not found", new object[] { fieldInternalName });
                            writer.WriteRaw(BuildErrorCodeXml(SoapErrors.Parse(SoapErrors.SoapErrorsEnum.SoapFieldNotFound)));
                        }
                    }
                    catch (Exception ex)
                    {
                        writer.WriteRaw(BuildExceptionXml(ex));
                    }
                    break;
            }
        }
    }
}
