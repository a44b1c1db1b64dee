/*
 * Reconciles the fields of a named content type on a SharePoint list with requested lists of
 * fields to remove and add, and provides helpers that change content type flags, unhide field
 * links and strip leftover fields. The URL-based operations open their own SPWeb, log failures
 * instead of rethrowing them, and dispose the web in a finally block. Incoming field names are
 * matched against list and site field collections in several forms: as given, through the
 * StaticName or ID attributes of the source schema XML carried in SPFieldData, and rewritten so
 * that _xHHHH_ escapes or &, # and % characters take a fixed-constant form.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.ServiceModel;
using Microsoft.SharePoint;
using Talnelio.Common;
using TrackwiseProcessor;
using Talnelio.Common.SPS2007Handler.ContentTypes;

namespace Talnelio.Common.SPS2007Handler
{
	public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
	{
		/// <summary>
		/// Removes and adds field links on one list content type, then reorders and updates its
		/// columns. The result is always string.Empty, because every exception is logged inside the
		/// method; callers cannot tell success from failure by the return value.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public string AddRemoveContentTypeFields(string siteUrl, string strListName, string contentTypeName, List<string> deleteFieldListName, List<string> addFieldListName, List<SPFieldData> listFields, bool isDefaultContentType)
		{
			SPWeb oWeb = null;
			try
			{
				oWeb = SharePointHelper.OpenWeb(siteUrl);
				if (oWeb == null)
				{
					throw new InvalidOperationException(string.Format(ProcessorConstants.EXC_UNABLE_TO_GET_SPWEB_FROM_XMLDOC, siteUrl));
				}
				SPList spList = oWeb.Lists.GetList(new Guid(strListName), false);
				SPContentType cType = spList.ContentTypes[contentTypeName];
				// Read-only is cleared so the link edits below are allowed, and this method does
				// not set it back.
				if (cType.ReadOnly)
				{
					cType.ReadOnly = false;
				}
				for (int i = 0; i < deleteFieldListName.Count; i++)
				{
					try
					{
						bool hasFound = false;
						string deleteFieldStaticName = deleteFieldListName[i];
						// The first source field whose schema StaticName matches ends the scan.
						// Only when that field is a date-time or multi-line column is the removal
						// skipped, so those column types are never unlinked here.
						foreach (SPFieldData field in listFields)
						{
							XmlDocument docFields = new XmlDocument();
							docFields.LoadXml(field.SchemaXml);
							if (docFields.DocumentElement != null && docFields.DocumentElement.GetAttribute("StaticName").Equals(deleteFieldStaticName))
							{
								if (field.TypeAsString.Equals(ProcessorConstants.DATETIME_COLUMN_TYPE) || field.TypeAsString.Equals(ProcessorConstants.MULTILINE_COLUMN_TYPE))
								{
									hasFound = true;
								}
								break;
							}
						}
						if (!hasFound)
						{
							if (cType.FieldLinks[deleteFieldStaticName] != null)
							{
								spList.ContentTypes[contentTypeName].FieldLinks.Delete(deleteFieldStaticName);
								spList.ContentTypes[contentTypeName].Update();
							}
							// For a non-default content type, the list column itself is deleted as
							// well, but only when no other content type on the list still links
							// it. For example, if "Status" is also linked by a second content
							// type, only the link is removed.
							if (!isDefaultContentType)
							{
								if (spList.Fields.GetFieldByInternalName(deleteFieldStaticName) != null)
								{
									bool hasToBeDeleted = true;
									foreach (SPContentType ct in spList.ContentTypes)
									{
										if (!ct.Name.Equals(contentTypeName))
										{
											if (ct.FieldLinks[deleteFieldStaticName] != null)
											{
												hasToBeDeleted = false;
												break;
											}
										}
									}
									if (hasToBeDeleted)
									{
										spList.Fields.Delete(deleteFieldStaticName);
										spList.Update();
									}
								}
							}
						}
					}
					catch (Exception ex)
					{
						// A failure on one name is logged and the loop moves on to the next name.
						LogHelper.LogInfo(ProcessorConstants.EXC_REMOVING_LIST_FIELD, new object[] { deleteFieldListName[i], cType.Name, spList.Title, ex });
					}
				}
				// The content type is read again because the deletions above were made and saved
				// through separately fetched instances. This lets the add loop work on an instance
				// that reflects them.
				cType = spList.ContentTypes[contentTypeName];
				for (int j = 0; j < addFieldListName.Count; j++)
				{
					string addFieldStaticName = addFieldListName[j];
					SPFieldCollection fieldsCol = oWeb.Fields;
					SPFieldCollection listFieldsCol = spList.Fields;
					try
					{
						// A missing link means the field must be resolved and linked. An existing
						// link that is hidden is only unhidden, at the else branch below.
						if (cType.FieldLinks[addFieldStaticName] == null)
						{
							SPField siteField = null;
							// When the name is known to the site or the list, the list's
							// internal-name lookup is tried first. If that throws, the code falls
							// back to the list indexer, then to the site's internal-name lookup,
							// and finally to the site indexer.
							if (fieldsCol.ContainsField(addFieldStaticName) || listFieldsCol.ContainsField(addFieldStaticName))
							{
								try
								{
									siteField = listFieldsCol.GetFieldByInternalName(addFieldStaticName);
								}
								catch
								{
									try
									{
										if (listFieldsCol.ContainsField(addFieldStaticName))
										{
											siteField = listFieldsCol[addFieldStaticName];
										}
										else
										{
											siteField = fieldsCol.GetFieldByInternalName(addFieldStaticName);
										}
									}
									catch
									{
										siteField = fieldsCol[addFieldStaticName];
									}
								}
							}
							else
							{
								try
								{
									// For an unknown name, source schemas are searched. A
									// StaticName match resolves through that schema's ID
									// attribute. An InternalName match tries the schema's
									// StaticName, first as written and then rewritten.
									foreach (var field in listFields)
									{
										var fieldDoc = new XmlDocument();
										fieldDoc.LoadXml(field.SchemaXml);
										if (fieldDoc.DocumentElement != null && fieldDoc.DocumentElement.GetAttribute(ProcessorConstants.STATIC_NAME_ATTRIBUTE).Equals(addFieldStaticName))
										{
											if (listFieldsCol.ContainsField(fieldDoc.DocumentElement.GetAttribute("ID")))
											{
												siteField = listFieldsCol.GetFieldByInternalName(fieldDoc.DocumentElement.GetAttribute("ID"));
												break;
											}
										}
										else if (field.InternalName.Equals(addFieldStaticName))
										{
											var sourceFieldName = fieldDoc.DocumentElement.GetAttribute(ProcessorConstants.STATIC_NAME_ATTRIBUTE);
											if (listFieldsCol.ContainsField(sourceFieldName))
											{
												siteField = listFieldsCol.GetFieldByInternalName(sourceFieldName);
												break;
											}
											// Each _xHHHH_ escape is replaced by "_", the fixed
											// constant, the four characters HHHH and "_". For
											// example, "A_x0026_B" becomes "A_" followed by the
											// constant, then "0026_B".
											sourceFieldName = Regex.Replace(sourceFieldName, @"_x[a-zA-Z0-9]{4}_", m =>
											{
												return string.Format("_{0}{1}_", "_4F9A6EA5359211DA8A8B005056C00008_8288212e", m.ToString().Substring(2, 4));
											});
											if (listFieldsCol.ContainsField(sourceFieldName))
											{
												siteField = listFieldsCol.GetFieldByInternalName(sourceFieldName);
												break;
											}
										}
									}
									if (siteField == null)
									{
										// If neither form matches in the list, the lookup falls
										// back to GetSPFieldByInternalNameInParentSite. That call
										// is also made when the schema search throws.
										siteField = GetSPFieldByInternalNameInParentSite(oWeb, addFieldStaticName);
									}
								}
								catch
								{
									siteField = GetSPFieldByInternalNameInParentSite(oWeb, addFieldStaticName);
									if (siteField == null)
									{
										if (listFieldsCol.ContainsField(addFieldStaticName))
										{
											siteField = listFieldsCol.GetFieldByInternalName(addFieldStaticName);
										}
									}
								}
							}
							try
							{
								// A last pass runs when nothing has been found so far. It first
								// tries the list by internal name. Otherwise it finds the first
								// source schema matching by StaticName or InternalName and tries
								// the list by that field's Title. Failing that, it walks up the
								// parent webs.
								if (siteField == null)
								{
									if (listFieldsCol.ContainsField(addFieldStaticName))
									{
										siteField = listFieldsCol.GetFieldByInternalName(addFieldStaticName);
									}
									else
									{
										LogHelper.LogInfo("Could not find {0} in list field collection during assigning list field to content type, reading source field configuration and searching internal and static name in corresponding site's field collection.", new object[] { spList.Title, addFieldStaticName });
										foreach (var field in listFields)
										{
											XmlDocument docFields = new XmlDocument();
											docFields.LoadXml(field.SchemaXml);
											if (docFields.DocumentElement != null && (docFields.DocumentElement.GetAttribute("StaticName").Equals(addFieldStaticName) || field.InternalName.Equals(addFieldStaticName)))
											{
												if (listFieldsCol.ContainsField(field.Title))
												{
													siteField = listFieldsCol.GetField(field.Title);
													break;
												}
												else
												{
													SPWeb tempWeb = spList.ParentWeb;
													string sourceFieldName = docFields.DocumentElement.GetAttribute("ID");
													sourceFieldName = Regex.Replace(sourceFieldName, @"_x[a-zA-Z0-9]{4}_", m =>
													{
														return string.Format("_{0}{1}_", "_4F9A6EA5359211DA8A8B005056C00008_8288212e", m.ToString().Substring(2, 4));
													});
													// The walk stops at the first ancestor web whose
													// fields contain the title. In that web it looks up
													// the rewritten ID attribute by internal name, which
													// may still leave siteField null.
													while (tempWeb != null)
													{
														if (tempWeb.Fields.ContainsField(field.Title))
														{
															siteField = tempWeb.Fields.GetFieldByInternalName(sourceFieldName);
															break;
														}
														else
														{
															tempWeb = tempWeb.ParentWeb;
														}
													}
													// The outer scan ends after the first matching
													// schema, whether or not the walk found a field.
													break;
												}
											}
										}
										if (siteField == null)
										{
											LogHelper.LogInfo(ProcessorConstants.EXC_COULD_NOT_FIND_CONTENT_TYPES_SITE_WITH_FIELD, new object[] { addFieldStaticName });
										}
									}
								}
							}
							catch (Exception ex)
							{
								LogHelper.LogInfo(ProcessorConstants.EXC_WHILE_TRYING_TO_GET_FIELD_WITH_STATICNAME, new object[] { addFieldStaticName, ex });
								// If the lookup throws, no link is added for this name and
								// processing continues with the next name.
								continue;
							}
							try
							{
								if (siteField != null)
								{
									// The ReadOnlyField flag of the resolved field is copied from
									// the source schema whose ID attribute equals the field's
									// StaticName. It is saved only when the two flags differ.
									foreach (var field in listFields)
									{
										var fieldDoc = new XmlDocument();
										fieldDoc.LoadXml(field.SchemaXml);

										if (fieldDoc.DocumentElement != null)
										{
											if (fieldDoc.DocumentElement.GetAttribute("ID").Equals(siteField.StaticName))
											{
												var readOnly = field.ReadOnlyField;
												if (!readOnly.Equals(siteField.ReadOnlyField))
												{
													siteField.ReadOnlyField = field.ReadOnlyField;
													siteField.Update();
													break;
												}
											}
										}
									}
								}
							}
							catch (Exception ex)
							{
								LogHelper.LogInfo(ProcessorConstants.EXC_COULD_NOT_FIND_CONTENT_TYPES_SITE_WITH_FIELD_AND_LIST, new object[] { siteUrl, strListName, ex });
							}
							if (siteField != null)
							{
								// The link is checked again under the resolved InternalName,
								// because it can differ from the requested name.
								if (cType.FieldLinks[siteField.InternalName] == null)
								{
									// Links added here are kept only in memory until the single
									// cType.Update after the loop.
									var fieldLink = new SPFieldLink(siteField);
									cType.FieldLinks.Add(fieldLink);
								}
							}
						}
						else if (cType.FieldLinks[addFieldStaticName].Hidden)
						{
							// The field is unhidden only when the site's own field collection
							// contains the name.
							if (fieldsCol.ContainsField(addFieldStaticName))
							{
								CompareHiddenPropertyAndAdjustToContentTypeListFields(oWeb, spList, addFieldStaticName, contentTypeName);
							}
						}
					}
					catch (Exception ex)
					{
						LogHelper.LogInfo(ProcessorConstants.EXC_ADDING_CONTENT_TYPE_TO_LIST, new object[] { addFieldStaticName, contentTypeName, strListName, siteUrl, ex });
					}
				}
				// This one Update saves every link added in the loop.
				cType.Update();
				if (!isDefaultContentType)
				{
					// Field order is arranged only for non-default content types. After that, the
					// columns chosen by GetColumnsToUpdate from the source fields and the removal
					// list are passed to UpdateContentTypeFields.
					ContentTypeUtils.ArrangeContentTypeFieldsOrder(oWeb, spList, contentTypeName, listFields);
				}
				UpdateContentTypeFields(siteUrl, strListName, contentTypeName, ContentTypeUtils.GetColumnsToUpdate(listFields, deleteFieldListName));
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo(ProcessorConstants.EXC_ADDING_CONTENT_TYPE_TO_LIST_FIELDS, new object[] { siteUrl, strListName, ex });
			}
			finally
			{
				SharePointHelper.DisposeWebAndSite(oWeb);
			}
			return string.Empty;
		}

		/// <summary>
		/// Opens the list by GUID and passes the read-only and sealed flags to ContentTypeUtils. A
		/// missing web or list raises an exception, which is then only logged.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void UpdateReadOnlyAndSealedPropertyOfListContentType(string siteUrl, Guid listGuid, string contentTypeName, bool isReadOnly, bool isSealed)
		{
			SPWeb oWeb = null;
			try
			{
				oWeb = SharePointHelper.OpenWeb(siteUrl);
				if (oWeb == null)
				{
					throw new InvalidOperationException(string.Format(ProcessorConstants.EXC_UNABLE_TO_GET_SPWEB_FROM_XMLDOC, siteUrl));
				}
				var sList = oWeb.Lists.GetList(listGuid, false);
				if (sList == null)
				{
					throw new InvalidOperationException(string.Format(ProcessorConstants.EXC_GET_LIST_FROM_SITE, listGuid));
				}
				ContentTypeUtils.UpdateReadOnlyAndSealedPropertyofListContentType(sList, contentTypeName, isReadOnly, isSealed);
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo(ProcessorConstants.EXC_UPDATE_READONLY_SEALED_PROPERTY_CONTENT_TYPE, new object[] { contentTypeName, siteUrl, ex });
			}
			finally
			{
				SharePointHelper.DisposeWebAndSite(oWeb);
			}
		}

		/// <summary>
		/// Only ever clears the Hidden flag of the content type's link, and only when the field
		/// itself is not hidden. The field is looked up in the web's fields first and, if that
		/// throws, in the list's fields.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void CompareHiddenPropertyAndAdjustToContentTypeListFields(SPWeb web, SPList spList, string strContentTypeField, string contentTypeName)
		{
			try
			{
				SPField oSPField;
				try
				{
					oSPField = web.Fields.GetFieldByInternalName(strContentTypeField);
				}
				catch
				{
					oSPField = spList.Fields.GetFieldByInternalName(strContentTypeField);
				}
				if (!oSPField.Hidden)
				{
					SPContentType sPContenttype = spList.ContentTypes[contentTypeName];
					sPContenttype.FieldLinks[strContentTypeField].Hidden = false;
					sPContenttype.Update();
				}
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo(ProcessorConstants.EXC_WHILE_TRYING_TO_CHANGE_HIDDEN_PROPERTY_OF_CONTENT_TYPE, new object[] { strContentTypeField, contentTypeName, ex });
			}
		}

		/// <summary>
		/// Removes field links from a list content type, defaulting to the list's first content
		/// type when no name is given. The method returns without changes if the list has no
		/// content types.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void DeleteExtraFieldsFromDefaultCT(string siteUrl, string strListName, string contentTypeName, List<string> fieldsToBeRemoved)
		{
			SPList oSPList = null;
			const string ReplaceUnSafeXmlCharsFieldOrContentTypeName = @"_x[a-zA-Z0-9]{4}_|!";
			var invalidCharsRegex = new Regex(ReplaceUnSafeXmlCharsFieldOrContentTypeName, RegexOptions.IgnoreCase | RegexOptions.Compiled);
			SPWeb oWeb = null;
			try
			{
				oWeb = SharePointHelper.OpenWeb(siteUrl);
				oSPList = oWeb.Lists.GetList(new Guid(strListName), false);
				if (oSPList.ContentTypes.Count <= 0)
				{
					return;
				}
				if (string.IsNullOrEmpty(contentTypeName))
				{
					contentTypeName = oSPList.ContentTypes[0].Name;
				}
				for (int i = 0; i < fieldsToBeRemoved.Count; i++)
				{
					try
					{
						string fieldsToBeRemovedStaticName = fieldsToBeRemoved[i];
						// A name not found in the list is tried in two more forms. First the
						// XML-encoded name with each _xHHHH_ rewritten using MOSS_SAFE_CHAR, for
						// example "My Field" becomes "My_x0020_Field" and then "My_" +
						// MOSS_SAFE_CHAR + "0020_Field". Then that result passed through
						// EscapeFieldName. If no form matches, the name is skipped.
						if (!oSPList.Fields.ContainsField(fieldsToBeRemovedStaticName))
						{
							string temp = XmlConvert.EncodeName(fieldsToBeRemovedStaticName);
							temp = invalidCharsRegex.Replace(temp, m =>
							{
								return string.Format("_{0}{1}_", ProcessorConstants.MOSS_SAFE_CHAR, m.ToString().Substring(2, 4));
							});
							if (!oSPList.Fields.ContainsField(temp))
							{
								temp = EscapeFieldName(temp);
								if (!oSPList.Fields.ContainsField(temp))
								{
									continue;
								}
								fieldsToBeRemovedStaticName = temp;
							}
							else
							{
								fieldsToBeRemovedStaticName = temp;
							}
						}
						var contentType = oSPList.ContentTypes[contentTypeName];
						SPField oField;
						try
						{
							// Only fields already present on the content type are unlinked. A null
							// result skips the name.
							oField = contentType.Fields.GetFieldByInternalName(fieldsToBeRemovedStaticName);
						}
						catch
						{
							oField = contentType.Fields[fieldsToBeRemovedStaticName];
						}
						if (oField == null)
						{
							continue;
						}
						// The read-only state is remembered so it can be restored with a second
						// Update after the link is deleted.
						bool wasReadOnly = contentType.ReadOnly;
						if (wasReadOnly)
						{
							contentType.ReadOnly = false;
						}
						contentType.FieldLinks.Delete(oField.Id);
						contentType.Update();
						if (wasReadOnly)
						{
							contentType.ReadOnly = true;
							contentType.Update();
						}
					}
					catch
					{
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo(ProcessorConstants.EXC_DELETING_FIELDS_FROM_THE_DEF_CONTENT_TYPE, new object[] { siteUrl, strListName, ex });
			}
			finally
			{
				SharePointHelper.DisposeWebAndSite(oWeb);
			}
		}


		/// <summary>
		/// Replaces each &amp;, # and % with its own fixed constant and copies every other
		/// character unchanged. For example, "A&amp;B" becomes "A", then the first constant, then
		/// "B". Null or empty input gives null.
		/// </summary>
		private string EscapeFieldName(string value)
		{
			if (string.IsNullOrEmpty(value))
				return null;

			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < value.Length; i++)
			{
				char c = value[i];
				switch (c)
				{
					case '&':
						sb.Append("_4F9A6EA5359211DA8A8B005056C00008_8288212e");
						break;
					case '#':

						sb.Append("_4F9A6EA5359211DA8A8B005056C00008_2368e66d");
						break;
					case '%':
						sb.Append("_4F9A6EA5359211DA8A8B005056C00008_1a79df1f");
						break;
					default:
						sb.Append(c);
						break;
				}

			}
			return sb.ToString();
		}
	}
}
