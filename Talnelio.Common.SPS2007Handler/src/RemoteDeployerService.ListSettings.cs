/*
 * Applies committed list settings and column changes, read from XML strings, to a SharePoint list
 * and records a result for each column into an XML writer. ApplyListSettings scans the settings
 * XML for matching elements and hands each element's attributes to ApplyListAttribute; it calls
 * Update on the list at most once, at the end. WriteListXml emits an add, an update and a remove
 * wrapper element in that order and passes each non-empty input to CommitFieldChanges.
 * CommitFieldChanges finds each column element and gives its inner field element to
 * CommitFieldElement, which adds, deletes or rewrites the field and writes its schema or error
 * XML. When adding a ContentType field, CommitFieldElement first tries EnsureFieldInWeb, which
 * searches the list's web and then its parent webs.
 */
using System;
using System.DirectoryServices;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using Talnelio.Common;
using Newtonsoft.Json;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Publishing;

using System.Web.ApplicationServices;

using CalneNia;
using HtmlAgilityPack;


using System.ServiceModel;

namespace Talnelio.Common.SPS2007Handler
{
	public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
	{
		#region IRemoteDeployer Members

		private void ApplyListSettings(SPWeb _srcWeb, SPList _srcList, string _commitList, XmlTextWriter _commitResult)
		{
			// A null or empty _commitList logs this line and nothing else: the list is not
			// re-read, changed or saved.
			LogHelper.LogLevelMessage(LogLevel.Normal, "Commiting {0} list config", new object[] { _srcList.RootFolder.ServerRelativeUrl });
			if (!String.IsNullOrEmpty(_commitList))
			{
				// The list is re-read by its ID from _srcWeb, and every property below is set and
				// saved on this fresh object rather than on the object passed in.
				_srcList = _srcWeb.Lists.GetList(_srcList.ID, false);
				bool needUpdate = false;
				using (StringReader sr = new StringReader(_commitList))
				{
					using (XmlTextReader xtr = new XmlTextReader(sr))
					{
						xtr.WhitespaceHandling = WhitespaceHandling.Significant;
						// With no resolver set, external resources referenced by the settings XML
						// are not fetched.
						xtr.XmlResolver = null;
						while (xtr.Read())
						{
							if (xtr.NodeType == XmlNodeType.Element)
							{
								if (xtr.Name == CommitEntryXmlMembers.ELEM_COMMIT_LIST_TO_X_N_Y)
								{
									if (xtr.HasAttributes)
									{
										// The |= keeps needUpdate true once any matching element
										// has set a property, so several matching elements are
										// merged onto the same list object and saved together.
										needUpdate |= ApplyListAttribute(xtr, _srcList);
									} // if ()
								} // if (...)
							} // if (...)
						} // while()
					} // using
				} // using
				// The save happens only if at least one recognized attribute was applied; input
				// that holds only unknown attributes never triggers an Update call.
				if (needUpdate)
					_srcList.Update();
				LogHelper.LogLevelMessage(LogLevel.Normal, "Finished Commiting config", new object[0]);
			}
		}

        /// <summary>
        /// set commited attributes to list
        /// </summary>
        /// <param name="_tr">attributet reader</param>
        /// <param name="_list">source list</param>
        /// <returns>true if success</returns>
        private bool ApplyListAttribute(XmlReader _tr, SPList _list)
        {
            string type;
            string value;
            bool retVal = false;

            // Visits every attribute of the reader's current element and ignores names the switch
            // does not know. Convert.ToBoolean accepts "True" or "False" in any case and throws
            // FormatException on other text such as "1". That exception leaves ApplyListSettings
            // before Update, so properties already set on the list object are not saved.
            while (_tr.MoveToNextAttribute())
            {
                value = _tr.Value;
                type = _tr.Name;
                switch (type)
                {
                    case CommitEntryXmlMembers.TYPE_TITLE:
                        _list.Title = value;
                        retVal = true;
                        break;
                    case CommitEntryXmlMembers.TYPE_DESCRIPTION:
                        _list.Description = value;
                        retVal = true;
                        break;
                    case CommitEntryXmlMembers.TYPE_DIRECTION:
                        _list.Direction = value;
                        retVal = true;
                        break;
                    case CommitEntryXmlMembers.TYPE_ENABLE_ASSIGNED_TO_EMAIL:
						// On any list that is not an SPIssueList, this attribute is skipped and
						// retVal keeps its previous value.
						if (_list is SPIssueList)
						{
							((SPIssueList)_list).EnableAssignedToEmail = Convert.ToBoolean(value);
							retVal = true;
						}
                        break;
                    case CommitEntryXmlMembers.TYPE_ALLOW_MULTI_RESPONSES:
                        _list.AllowMultiResponses = Convert.ToBoolean(value);
                        retVal = true;
                        break;
                    case CommitEntryXmlMembers.TYPE_ON_QUICK_LAUNCH:
                        _list.OnQuickLaunch = Convert.ToBoolean(value);
                        retVal = true;
                        break;
                    case CommitEntryXmlMembers.TYPE_MULTIPLE_DATA_LIST:
                        _list.MultipleDataList = Convert.ToBoolean(value);
                        retVal = true;
                        break;
                    case CommitEntryXmlMembers.TYPE_ENABLE_MINOR_VERSIONS:
                        _list.EnableMinorVersions = Convert.ToBoolean(value);
                        retVal = true;
                        break;
					case CommitEntryXmlMembers.TYPE_MODERATION:
						_list.EnableModeration = Convert.ToBoolean(value);
						retVal = true;
						break;
                    case CommitEntryXmlMembers.TYPE_ATTACHMENTS:
                        _list.EnableAttachments = Convert.ToBoolean(value);
                        retVal = true;
                        break;
                    case CommitEntryXmlMembers.TYPE_SHOW_USER:
                        _list.ShowUser = Convert.ToBoolean(value);
                        retVal = true;
                        break;
                    case CommitEntryXmlMembers.TYPE_FORCE_CHECKOUT:
                        _list.ForceCheckout = Convert.ToBoolean(value);
                        retVal = true;
                        break;
                    case CommitEntryXmlMembers.TYPE_ORDERED:
                        _list.Ordered = Convert.ToBoolean(value);
                        retVal = true;
                        break;
                    case CommitEntryXmlMembers.TYPE_DRAFT_VERSION_VISUBILITY:
						// Enum.Parse is case-insensitive here, so any casing of a
						// DraftVisibilityType member name is accepted; an unknown name throws
						// ArgumentException.
						_list.DraftVersionVisibility = (DraftVisibilityType)Enum.Parse(typeof(DraftVisibilityType), value, true);
                        retVal = true;
                        break;
                    case CommitEntryXmlMembers.TYPE_HIDDEN:
                        _list.Hidden = Convert.ToBoolean(value);
                        retVal = true;
                        break;
                    case CommitEntryXmlMembers.TYPE_VERSIONING:
                        _list.EnableVersioning = Convert.ToBoolean(value);
                        retVal = true;
                        break;
                } // switch()	
            } // while ()
            // True when at least one recognized attribute was assigned; the caller uses this to
            // decide whether to call Update.
            return retVal;
        }

        /// <summary>
        /// commit list columns that where modified
        /// </summary>
        /// <param name="_srcList">source list</param>
        /// <param name="_srcWebFields">source trrget field collection</param>
        /// <param name="_srcAllViews">list of views</param>
        /// <param name="_internalName">field internal name</param>
        /// <param name="_updateName">update field internal name</param>
        /// <param name="_removeName">remove field internal name</param>
        /// <param name="_commitResult">xml writer</param>
        private static void WriteListXml(
			SPList _srcList,
			 SPFieldCollection _srcWebFields,
			 SPViewCollection _srcAllViews,
			 string _internalName,
			 string _updateName,
			 string _removeName,
			 XmlWriter _commitResult
			)
		{
			LogHelper.LogLevelMessage(
				LogLevel.Normal,
				"Commiting {0} list columns",
				new object[] { _srcList.RootFolder.ServerRelativeUrl }
			);
			// All three wrapper elements are always written, even when the matching string is null
			// or empty, so each skipped category leaves an empty element in the output.
			_commitResult.WriteStartElement(CommitEntryXmlMembers.ELEM_ADD_COLUMN_N_Y);

            if (!String.IsNullOrEmpty(_internalName))
            {
                LogHelper.LogMessage("Columns Add requested ({0})", new object[] { _internalName });

                
                    // The same field and view collections serve all three passes, and additions
                    // are applied before updates and removals.
                    CommitFieldChanges(_srcList, _srcWebFields, _srcAllViews, _internalName, CommitType.Add, _commitResult);
                    
                // commit modified fields
                LogHelper.LogMessage("Columns Add previous finished", new object[0]);

            } // if (_commitAddList ...
			// Each wrapper is closed before the next one opens, so the output of every
			// CommitFieldChanges call lands inside the wrapper for its CommitType.
			_commitResult.WriteEndElement();
			_commitResult.WriteStartElement(CommitEntryXmlMembers.ELEM_UPDATE_COLUMN_N_Y);

			if (!String.IsNullOrEmpty(_updateName))
			{
				LogHelper.LogMessage("Columns Update requested ({0})", new object[] { _updateName });
                
                    CommitFieldChanges(_srcList, _srcWebFields, _srcAllViews, _updateName, CommitType.Update, _commitResult);
                
                // commit modified fields
                LogHelper.LogMessage("Columns Update previous finished", new object[0]);
			} // if (_commitUpdateList ...
			_commitResult.WriteEndElement();
			_commitResult.WriteStartElement(CommitEntryXmlMembers.ELEM_REMOVE_COLUMN_N_Y);

			if (!String.IsNullOrEmpty(_removeName))
			{
				LogHelper.LogMessage("Columns Remove requested ({0})", new object[] { _removeName });
            
                CommitFieldChanges(_srcList, _srcWebFields, _srcAllViews, _removeName, CommitType.Delete, _commitResult);
			
                LogHelper.LogMessage("Columns Remove previous finished", new object[0]);
			} // if (_commitRemovedList ...
			_commitResult.WriteEndElement();
			LogHelper.LogLevelMessage(LogLevel.Normal, "Finished Commiting list columns", new object[0]);
		}

		/// <summary>
		/// commit field changes
		/// </summary>
		/// <param name="_srcWeb">webs</param>
		/// <param name="_srcWebFields">src field collection</param>
		/// <param name="_srcAllViews">all views</param>
		/// <param name="_fullXml">full Xml</param>
		/// <param name="_type">type</param>
		/// <param name="_writer">writesr</param>
		private static void CommitFieldChanges(
			SPList _srcWeb,
            SPFieldCollection _srcWebFields, 
			SPViewCollection _srcAllViews,
			string _fullXml, 
			CommitType _type,
			XmlWriter _writer
			)
		{
			// An empty input or a null writer returns without writing anything, leaving the
			// caller's wrapper element empty.
			if (String.IsNullOrEmpty(_fullXml))
			{
				return;
			} // if(..)
			if (_writer == null)
			{
				return;
			} // if(...)

            using (StringReader sr = new StringReader(_fullXml))
            {
                using (XmlTextReader xtr = new XmlTextReader(sr))
                {
                    xtr.WhitespaceHandling = WhitespaceHandling.Significant;
                    xtr.XmlResolver = null;
                    while (xtr.Read())
                    {
                        switch (xtr.NodeType)
                        {
                            case XmlNodeType.Element:
                                if (xtr.Name == CommitEntryXmlMembers.ELEM_COLUMN)
                                {
                                    // A column without an object-id attribute writes no output
                                    // element; the break leaves only the switch, and reading
                                    // continues with the next node.
                                    string objId = xtr.GetAttribute(XmlAttributeHelper.AttributeObjectId);
                                    if (objId == null)
                                    {
                                        break;
                                    }
                                    _writer.WriteStartElement(CommitEntryXmlMembers.ELEM_COLUMN);
                                    _writer.WriteAttributeString(XmlAttributeHelper.AttributeObjectId, objId);
                                    // objectIdValue must be read here, before ReadStartElement
                                    // moves the reader past this element's attributes;
                                    // CommitFieldElement later uses it to pick a view.
                                    string objectIdValue = xtr.GetAttribute(CommitEntryXmlMembers.OBJECT_ID);
                                    // ReadStartElement consumes the column start tag, so the
                                    // reader then sits on the column's first child, and
                                    // CommitFieldElement acts only if that child is a field
                                    // element. CommitFieldElement consumes the field with
                                    // ReadOuterXml, and the outer Read loop resumes after it.
                                    xtr.ReadStartElement();
                                    CommitFieldElement(_srcWeb, _srcWebFields, _srcAllViews,
                                                        xtr,
                                                        _type, _writer,
                                                        objectIdValue);
                                    // The output column element is closed even when
                                    // CommitFieldElement wrote nothing into it.
                                    _writer.WriteEndElement();
                                }
                                break;
                        } // switch()
                    } // while()
                } // using
            } // using
		} // CommitFieldChanges()

		/// <summary>
		/// check if web field exist
		/// </summary>
		/// <param name="_siteUrl">site URL</param>
		/// <param name="_srcList">src list </param>
		/// <param name="_intName">internl name</param>
		/// <returns>true if success</returns>
		private static bool EnsureFieldInWeb(string _siteUrl, SPList _srcList, string _intName)
		{
			// Opens the web at _siteUrl. If that web holds a field with this internal name, the
			// field is added to _srcList and true is returned; otherwise the search moves to the
			// parent web. The result is false when the top web is reached without a match or when
			// any exception is thrown.
			SPWeb web = null;
			try
			{
				web = SharePointHelper.OpenWeb(_siteUrl);
				if (web == null)
				{
					// This exception is thrown inside the try block, so the catch below turns it
					// into a logged false.
					throw new InvalidOperationException(String.Format("Couldn't get {0} web!!", _siteUrl)); 
				} // if (..)

				if (web.Fields.ContainsField(_intName))
				{
					SPField field = web.Fields.GetFieldByInternalName(_intName);
					if (field != null)
					{
						// If this Add throws, the catch returns false, and the caller then creates
						// the field from its XML instead.
						_srcList.Fields.Add(field);
					}  // if 
					LogHelper.LogMessage("Found field in web!! ({0}) for adding to List from {1} site", new object[] { _intName, _siteUrl });
					return true;
				} // if
				else if (web.ParentWeb != null)
				{
					// Walks up the parent webs until one holds the field; the recursive result is
					// returned.
					return EnsureFieldInWeb(web.ParentWeb.Url, _srcList, _intName);
				}  // else if 
			}
			catch (Exception e)
			{
				LogHelper.LogMessage("Couldn't find {0} field in web!! ({1}). Exeption: {2}", new object[] { _intName, _siteUrl, e });
				return false;
			}
			finally
			{
				// Each level of the recursion disposes the web it opened, after the recursive call
				// for the parent web has returned.
				SharePointHelper.DisposeWebAndSite(web);
			}
			return false;
		}

        /// <summary>
        /// Change field properties
        /// </summary>
        /// <param name="_sourceList">src web</param>
		/// <param name="_listFields">fields</param>
		/// <param name="_allViews">views</param>
		/// <param name="_reader">attribute reader</param>
        /// <param name="_commitType">type</param>
		/// <param name="_writer">xml writer</param>
        /// <param name="_objectId">id or null</param>
        private static void CommitFieldElement(
			SPList _sourceList, 
			SPFieldCollection _listFields,
			SPViewCollection _allViews, 
			XmlReader _reader, 
			CommitType _commitType,
			XmlWriter _writer, 
			string _objectId)
        {
			bool finished = false;
			// The reader must be on a field element; anything else returns without writing,
			// leaving the column element empty.
			if (_reader.NodeType != XmlNodeType.Element || _reader.Name != CommitEntryXmlMembers.ELEM_FIELD)
			{
				return;
			} // if (..)

			LogHelper.LogMessage("Commiting field changes [Type : {0}]", new object[] { _commitType });
			
			// The internal name and id are read before ReadOuterXml, because that call moves the
			// reader past the whole field element.
			string intName = _reader.GetAttribute(XmlAttributeHelper.AttributeInternalName);
			string id = _reader.GetAttribute(XmlAttributeHelper.AttributeObjectId);
			string xml = _reader.ReadOuterXml();
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(xml);
			XmlNode fieldNode = doc.DocumentElement;
			foreach (XmlAttribute attr in fieldNode.Attributes)
			{
				// Every attribute of the field is checked, not one named attribute: a value equal
				// to either of these two GUID strings, in any case, is replaced with "Text" or
				// "Note".
				if (string.Compare(attr.Value, "{A6D3194E-DF12-47ed-BB46-5642C628DADC}", true) == 0)
				{
					attr.Value = "Text";
				} // if(...)
				else if (string.Compare(attr.Value, "{F71076EC-A0A1-41b5-B61A-5E0A97B4A85D}", true) == 0)
				{
					attr.Value = "Note";
				} // else if
			} // foreach()

            xml = fieldNode.OuterXml;

			switch (_commitType)
			{
				case CommitType.Add:
					{
						string fieldName;
						try
						{
							bool internalFieldExist = false;
							string webInternalFieldName = XmlUtils.GetNodeAttrStr(fieldNode, XmlAttributeHelper.AttributeInternalName);
							string guid = XmlUtils.GetNodeAttrStr(fieldNode, "StaticName");
							// When StaticName differs from the internal name, the field is added
							// with its StaticName set to the internal name, and the old StaticName
							// becomes the Title afterwards. Example: Name="Price" and
							// StaticName="Cost" give a field whose StaticName is "Price" and whose
							// Title is "Cost".
							if (String.Compare(webInternalFieldName, guid, false) != 0)
							{
								XmlAttribute xmlA = fieldNode.Attributes["StaticName"];
								if (xmlA != null)
								{
									xmlA.Value = webInternalFieldName;
									internalFieldExist = true;
								} // if (..)
								xml = fieldNode.OuterXml;
							}

							xml = NormalizeXml(xml);
							LogHelper.LogMessage("XML: {0}", new object[] { xml });
							if (_sourceList.BaseTemplate == SPListTemplateType.DiscussionBoard)
							{
								// For discussion boards, the field is not added to the default
								// view and is added to all of the list's content types.
								fieldName = _listFields.AddFieldAsXml(xml, false, SPAddFieldOptions.AddToAllContentTypes);
							} // if (...)
							else
							{
								if (webInternalFieldName.Equals("ContentType"))
								{
									// EnsureFieldInWeb returns false when no web up the chain has
									// the field or an error occurs; the XML path runs then.
									bool fieldExist = EnsureFieldInWeb(_sourceList.ParentWeb.Url, _sourceList, webInternalFieldName);
									// When a web up the chain held the field, the copy added to
									// the list keeps the same internal name, so no XML add is
									// needed.
									fieldName = webInternalFieldName;
									if (!fieldExist)
									{
										fieldName = _listFields.AddFieldAsXml(xml);
									} // if (!..)
								}
								else
								{
									// AddFieldAsXml returns the internal name SharePoint gave the
									// new field, and that name, not the one in the XML, is used
									// for every later lookup.
									fieldName = _listFields.AddFieldAsXml(xml);
								} // else
							}
							if (internalFieldExist)
							{
								// renaming
								SPField far = _listFields.GetFieldByInternalName(fieldName);
								far.Title = guid;
								far.Update();
							} // if (...)
							LogHelper.LogMessage("Source field xml==> {0}", new object[] { xml });
							// The schema written out is read back from the list, so it reflects
							// the names SharePoint assigned rather than the submitted XML.
							_writer.WriteRaw(WrapInResultElement(_listFields.GetFieldByInternalName(fieldName).SchemaXml));
							// update view field if not null
							if (_objectId != null)
							{
								if (_allViews != null)
								{
									SPView view;
									if (string.IsNullOrEmpty(_objectId))
									{
										view = _sourceList.DefaultView;
									} // if (..)
									else
									{
										view = _sourceList.Views[new Guid(_objectId)];
									} // else
									if (view != null)
									{
										LogHelper.LogMessage("Adding field to {0} internal fields",
															new object[] { view.Title });
										view.ViewFields.Add(fieldName);
										view.Update();
										LogHelper.LogMessage("Updated  {0} internal fields", new object[] { view.Title });
									} // if (...)
								} // if (...)
							} // if (...)
						}
						catch (Exception ex)
						{
							// A failure after the schema has been written adds exception XML after
							// it, so one column's output can hold both.
							_writer.WriteRaw(BuildExceptionXml(ex));
						} // catch (...)
					}
					break;
				case CommitType.Delete:
					try
					{
						// When an id is present, the field is found by GUID and deleted by its
						// internal name; otherwise the internal name attribute is used directly.
						if (id != null)
						{
							LogHelper.LogMessage("Removing {0} field", new object[] { id });
							SPField far = _listFields[new Guid(id)];
							_listFields.Delete(far.InternalName);
							LogHelper.LogMessage("Removed {0} field - Finished", new object[] { id });
						} // if (...) 
						else
						{
							LogHelper.LogMessage("Removing {0} field", new object[] { intName });
							_listFields.Delete(intName);
							LogHelper.LogMessage("Removed {0} field - Finished", new object[] { intName });
						} // else
						// A successful delete writes an empty result wrapper, since there is no
						// schema left to report.
						_writer.WriteRaw(WrapInResultElement(""));
					}
					catch (Exception ex)
					{
						_writer.WriteRaw(BuildExceptionXml(ex));
					} // catch (..)
					break;
				case CommitType.Update:
					try
					{
						if (id == null)
						{
							LogHelper.LogMessage("Searching Internal Name for {0} field", new object[] { intName });
							int count = _listFields.Count;
							// Without an id, the fields are scanned in collection order and the
							// first internal name that matches case-insensitively under the
							// invariant culture is used; for example, "title" matches a field
							// named "Title".
							for (int i = 0; i < count; ++i)
							{
								SPField fd = _listFields[i];
								var comp = System.Globalization.CultureInfo.InvariantCulture.CompareInfo;
								bool match = comp.Compare(fd.InternalName, intName, System.Globalization.CompareOptions.IgnoreCase) == 0;
								LogHelper.LogMessage("Found Internal Name - {0}", new object[] { fd.InternalName });
								if (match)
								{
									LogHelper.LogMessage("Modifiing {0} field", new object[] { intName });
									// A field rejected by ShouldIncludeField keeps its schema, but
									// its current schema is still written and the field counts as
									// finished.
									if (ShouldIncludeField(fd))
									{
										fd.SchemaXml = xml;
									}  // if
									else
									{
										LogHelper.LogMessage("Unable to Modify {0}!!!", new object[] { fd.InternalName });
									} // else
									LogHelper.LogMessage("Updated {0} field - Finished", new object[] { intName });
									_writer.WriteRaw(WrapInResultElement(_listFields.GetFieldByInternalName(intName).SchemaXml));

									finished = true;
									break;
								} // if (...)
							} // for()
						}  // if
						else
						{
							LogHelper.LogMessage("Modifiing {0} field", new object[] { id });

							// A field looked up by GUID has its schema replaced without the
							// ShouldIncludeField check, and the result is read again from the
							// collection.
							SPField fd = _listFields[new Guid(id)];
							LogHelper.LogMessage("Modifiing {0} field", new object[] { id });
							fd.SchemaXml = xml;
							LogHelper.LogMessage("Updated {0} field - Finished", new object[] { id });
							_writer.WriteRaw(WrapInResultElement(_listFields[new Guid(id)].SchemaXml));

							finished = true;
						} // else
						// finished is still false only when the name scan found no match, so a
						// field-not-found error code is written instead of a schema.
						if (!finished)
						{
							LogHelper.LogMessage("Unable to Modifiy {0} returning errorXml", new object[] { intName });
							_writer.WriteRaw(BuildErrorCodeXml(SoapErrors.CreateErrorCodeAndString(SoapErrors.SoapErrorsEnum.SoapFieldNotFound)));
						}  // if
					}
					catch (Exception ex)
					{
						// Failures in either update path, such as an id that is not a GUID or a
						// schema that SharePoint rejects, are written as exception XML rather than
						// thrown.
						_writer.WriteRaw(BuildExceptionXml(ex));
					} // catch (...)
					break;
			} // switch(_commitType)
		} // CommitFieldElement()
		#endregion
	} // class RemoteDeployerService
} // namespace
