/*
 * Exposes WCF service operations that read and change SharePoint lists, list items, file versions,
 * role definitions, site users and site groups on a web opened from a URL. Operations that open a
 * web do so through SharePointUtils.OpenWebByUrl, log failures through LogHelper, rethrow them to
 * the client as FaultException<ExceptionDetail>, and dispose the web and its site in a finally
 * block. Results go back as XML strings, built either by editing an XmlDocument or by an
 * XmlTextWriter writing into a StringBuilder. Term store work and managed metadata columns are
 * handed to the IUtilities instance resolved through DataUtils.GetIOC.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Text;
using System.Web;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Taxonomy;
using Talnelio.Common.Integration;
using Talnelio.Common.Interop.Utils;
using Talnelio.Common.JsonSchema2;
using Talnelio.Common.JsonSchema2.Extensions;
using Talnelio.Common.LinkResolver.SDC;
using Talnelio.Common.SourceXml2.Extensions;
using Talnelio.Common.Threading;
using Talnelio.Common.WSSException;
using Talnelio.SharePoint.Versioning;

namespace Talnelio.Common.SPS2007Handler
{
	public partial class RemoteDeployerService
	{
		/// <summary>
		/// Returns the list schema XML with extra values the client cannot get by querying the
		/// list. Catalog lists come back raw. For other lists, each column carrying a ColName
		/// attribute is matched to its SPField, and that field's values are added to the column
		/// node. The root then gets OnQuickLaunch and, for document libraries only,
		/// DraftVersionVisibility.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public String Lists_GetList(String siteUrl, String strListName)
		{
			SPWeb web = null;
			XmlDocument xd = new XmlDocument();
			SPList list;
			try
			{
				try
				{
					web = SharePointUtils.OpenWebByUrl(siteUrl);
					list = GetListLogged(web, strListName, true, false);
				}
				catch (FaultException)
				{
					// Faults raised while opening the web or finding the list pass through as they
					// are, instead of being wrapped a second time by the general handler below.
					throw;
				}
				catch (Exception ex)
				{
					LogHelper.LogInfo(StringTable.zm(58587), new object[] { siteUrl, strListName, ex });
					throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
				}

				try
				{
					if (list.BaseTemplate == SPListTemplateType.ListTemplateCatalog ||
						list.BaseTemplate == SPListTemplateType.WebPartCatalog ||
						list.BaseTemplate == SPListTemplateType.WebTemplateCatalog ||
						list.BaseTemplate == SPListTemplateType.MasterPageCatalog)
					{
						// Template, web part, site template and master page catalogs skip column
						// translation and the extra root attributes.
						return list.SchemaXml;
					}
					xd.LoadXml(list.SchemaXml);
					// xml 'ColName' attribute translation to Guid
					foreach (XmlNode colNode in xd.DocumentElement.SelectNodes(ListUtils.XPATH_COLUMN_TAG))
					{
						XmlAttribute attrColName = colNode.Attributes[ListUtils.ATTR_NAME_COLNAME];
						if (attrColName != null)
						{
							SPField field;
							// try to locate by internal name - the default assumption
							try
							{
								// The internal name is tried first. If it throws, the column's
								// ColGuid attribute is used as a fallback key.
								field = list.Fields.GetFieldByInternalName(attrColName.Value);
							}
							catch (Exception exFieldByIntName)
							{
								//try to locate by guid
								try
								{
									// A missing ColGuid attribute, a malformed Guid or an unknown
									// field all land in the bare catch below.
									Guid colGuid = new Guid(colNode.Attributes[ListUtils.ATTR_NAME_COLGUID].Value);
									field = list.Fields[colGuid];
								}
								catch
								{
									// fail - throw an exception
									LogHelper.LogInfo(FaultUtils.str_GetField_Error, new object[] { attrColName.Value, strListName, siteUrl, exFieldByIntName });
									// The fault carries the internal-name lookup error, not the
									// Guid error, so the client sees why the primary lookup
									// failed.
									throw new FaultException<ExceptionDetail>(new ExceptionDetail(exFieldByIntName),
										exFieldByIntName.Message);
								}
							}

							// merge some values to some fields - to let the deployer hold some properties found in attributes - available only by query on the list
							if (field != null)
							{
								// [Rule:] Date time FRIENDLY to STANDARD translation
								if (field.Type == SPFieldType.DateTime)
								{
									if (field is SPFieldDateTime)
									{
										// was added a new rule to all type field dateTime with attribute DisplayFormat, 
										// because of there was no way to identify specific fields like document date by query on the list.
										try
										{
											XmlAttribute attr = xd.CreateAttribute(NSPropertyValueXml.ATTR_DISPLAY_FORMAT);
											// Writes the DisplayFormat enum name as text. If
											// reading it fails, the failure is only logged and the
											// column keeps going without the attribute.
											attr.Value = ((SPFieldDateTime) field).DisplayFormat.ToString();
											colNode.Attributes.Append(attr);
										}
										catch (Exception ex)
										{
											LogHelper.LogInfo(FaultUtils.str_Get_Field_Prop_error, new object[] { field.InternalName, ex });
										}
									}
								}

								if (field.Type == SPFieldType.User)
								{
									// user: SelectionMode					     
									if (colNode.Attributes[SPFieldXml.ATTR_SELECTION_MODE] == null)
									{
										// SelectionMode and SelectionGroup are added only when the
										// schema lacks them, so values already in SchemaXml are
										// kept.
										XmlAttribute attrSelMode = xd.CreateAttribute(SPFieldXml.ATTR_SELECTION_MODE);
										attrSelMode.Value = ((SPFieldUser) field).SelectionMode.ToString();
										colNode.Attributes.Append(attrSelMode);
									}

									// user: SelectionGroup
									if (colNode.Attributes[SPFieldXml.ATTR_SELECTION_GROUP] == null)
									{
										XmlAttribute attrSelGrp = xd.CreateAttribute(SPFieldXml.ATTR_SELECTION_GROUP);
										attrSelGrp.Value = ((SPFieldUser) field).SelectionGroup.ToString();
										colNode.Attributes.Append(attrSelGrp);
									}
								}
								// MMS
								if (string.Compare(field.TypeAsString, SPFieldXml.SCHEMA_ELEMENT_NAME_T_M1, true) == 0 ||
									string.Compare(field.TypeAsString, SPFieldXml.SCHEMA_ELEMENT_NAME_T_M2, true) == 0)
								{
									DataUtils
										.GetIOC<IUtilities>().UpdateManagedMetadataField(colNode, field);
								}
							}
						}
					}
					// take the list 'OnQuickLaunch' AND 'DraftVersionVisibility'
					XmlElement root = xd.SelectSingleNode("List") as XmlElement;
					// Written with bool.ToString, so the value is "True" or "False".
					root.SetAttribute("OnQuickLaunch", list.OnQuickLaunch.ToString());

					// The numeric enum value is written, not its name, so the client reads a
					// number.
					if ((list.BaseType == SPBaseType.DocumentLibrary))
						root.SetAttribute("DraftVersionVisibility", ((int) list.DraftVersionVisibility).ToString());

					return xd.OuterXml;
				}
				catch (FaultException)
				{
					throw;
				}
				catch (Exception ex)
				{
					LogHelper.LogInfo("[Lists_GetList] >for site url:'{0}', List name: '{1}'.({2})", new object[] { siteUrl, strListName, ex });
					// Once the list is known, any non-fault error in enrichment falls back to the
					// unmodified schema instead of failing the call.
					return list.SchemaXml;
				}
			}
			finally
			{
				// Runs on every exit, including the early catalog return and the fallback above.
				SharePointUtils.DisposeWebAndSite(web);
				xd = null;
			}
		}

		 [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public List<String> UpdateTermStore(string listUrl, List<string> terms, string listName, string propName)
		{
			// Delegates directly. No web is opened here and errors are not wrapped into faults.
			return DataUtils.GetIOC<IUtilities>().UpdateTermStore(listUrl, terms, listName, propName);
		}

		 [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public List<string> GetTermsOfTermSet(string siteUrl, string sspId, string termSetId, string anchorId)
		{
			return DataUtils.GetIOC<IUtilities>().GetTermsOfTermSet(siteUrl, sspId, termSetId, anchorId);
		}

		/// <summary>
		/// strListName must be a list Guid, since new Guid throws on anything else and that error
		/// becomes a fault. listVersion acts as an optimistic concurrency check. The response root
		/// holds the field changes, then whatever ApplyListSettings writes, then the attributes of
		/// the reread list.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public String UpdateList(String siteUrl, String strListName, String strListPropXml, String strNewFieldsXml, String strUpdateFieldsXml, String strDeleteFieldsXml, String listVersion)
		{
			SPWeb web = null;

			try
			{
				web = SharePointUtils.OpenWebByUrl(siteUrl);
				SPList list = web.Lists.GetList(new Guid(strListName), false);

				if (!String.IsNullOrEmpty(listVersion))
				{
					// Non-numeric or negative text throws here. For example, "-1" raises an
					// OverflowException, which reaches the client as a fault.
					uint origListVersion = Convert.ToUInt32(listVersion);
					if (list.Version != origListVersion)
					{
						throw new ArgumentException(ListUtils.LIST_VERSION_MISMATCH);
					}
				}

				StringBuilder sb = new StringBuilder();
				using (StringWriter sw = new StringWriter(sb))
				{
					using (XmlTextWriter wr = new XmlTextWriter(sw))
					{
						#region Create generic XML section...

						wr.WriteStartElement(ROOT_ELEMENT_NAME);

						// source Fields
						WriteFieldChanges(list, list.Fields, list.Views, strNewFieldsXml, strUpdateFieldsXml, strDeleteFieldsXml, wr);

						// Sharepoint.ListProperties
						ThreadHelper th = new ThreadHelper(new ListUpdateCallback(ApplyListSettings), new object[] { web, list, strListPropXml, wr });
						// ApplyListSettings also writes to wr, so this sequence lets the settings
						// work finish and report its error before this thread writes further
						// elements.
						th.Start();
						th.WaitForThread();
						th.ThrowException();

						// Fetched again so that SchemaXml reflects the changes just applied rather
						// than the state held by the earlier list object.
						list = web.Lists.GetList(new Guid(strListName), false);
						// original list
						wr.WriteStartElement(StringTable.zm(60188));
						// Copies the root attributes of the current list schema onto the element
						// just opened.
						RemoteServiceXmlUtils.CopyXmlElementAttributes2Writer(wr, list.SchemaXml);
						wr.WriteEndElement();

						wr.WriteEndElement();

						#endregion Create generic XML section...
					}
				}

				return sb.ToString();
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo("[UpdateList] > for site url:'{0}', list name: '{1}'.(error: {2})", new object[] { siteUrl, strListName, ex });
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			finally
			{
				SharePointUtils.DisposeWebAndSite(web);
			}
		}

		/// <summary>
		/// Parses strXmlData and reads the ListDocument child of its root. The op attribute on that
		/// child picks create, update or delete. The operation's XML result is placed under a rows
		/// element inside the response root. With no ListDocument, an empty string is returned. An
		/// unrecognised op leaves the rows element holding only its fixed child.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public String UpdateListItems(String siteUrl, String strListName, String strXmlData)
		{
			XmlNode xmlNodeXml = null;
			SPList list;
			XmlDocument xd;
			XmlNode listNode;
			XmlNode rowsNode;
			XmlNode tmpXmlNode;
			string strOp;

			LogHelper.LogInfo("[UpdateListItems] >Start for site url:'{0}', list name: '{1}'.", new object[] { siteUrl, strListName });

			SPWeb web = null;
			string strRet;

			try
			{
				strRet = string.Empty;

				#region 01 Open target list within target web

				web = SharePointUtils.OpenWebByUrl(siteUrl);
				list = web.Lists.GetList(new Guid(strListName), true);

				#endregion 01 Open target list within target web

				xd = new XmlDocument();
				xd.LoadXml(strXmlData);
				// The root element's own name is not checked; only its ListDocument child matters.
				listNode = xd.DocumentElement.SelectSingleNode("ListDocument");
				LogHelper.LogInfo(StringTable.zm(60064), new object[] { xd.DocumentElement.OuterXml });

				#region 02 inject target list with xml data by content

				if (listNode != null)
				{
					xmlNodeXml = xd.CreateElement(ROOT_ELEMENT_NAME);
					rowsNode = xd.CreateElement(StringTable.zm(60063));
					xmlNodeXml.AppendChild(rowsNode);
					tmpXmlNode = xd.CreateElement(StringTable.zm(60056));
					tmpXmlNode.InnerText = StringTable.zm(60046);
					rowsNode.AppendChild(tmpXmlNode);
					LogHelper.LogInfo(StringTable.zm(60124), new object[0]);

					// A ListDocument without the op attribute throws here, and the error becomes a
					// fault.
					strOp = listNode.Attributes[SharepointListTransWiz.ConstNames.ATTR_OP].Value;
					LogHelper.LogInfo("Processing Op: {0}", new object[] { strOp });

					if (strOp == StringTable.zm(60051))
					{
						LogHelper.LogInfo(StringTable.zm(59943), new object[0]);
						strRet = CreateFolderOrItem(list, listNode);
						LogHelper.LogInfo(StringTable.zm(59908), new object[0]);
					}
					else if (strOp == StringTable.zm(59990))
					{
						LogHelper.LogInfo(StringTable.zm(59999), new object[0]);
						strRet = UpdateListItemFromXml(list, listNode);
						LogHelper.LogInfo(StringTable.zm(59838), new object[0]);
					}
					else if (strOp == StringTable.zm(59780))
					{
						LogHelper.LogInfo(StringTable.zm(59789), new object[0]);
						strRet = DeleteItemOrFolder(list, listNode);
						LogHelper.LogInfo(StringTable.zm(59884), new object[0]);
					}

					if (string.IsNullOrEmpty(strRet) == false)
					{
						// xd is reused on purpose. rowsNode was created by xd, so the new document
						// element shares its owner document and can be appended without
						// ImportNode. AppendChild moves that element out of the reloaded document.
						xd.LoadXml(strRet);
						rowsNode.AppendChild(xd.DocumentElement);
					}
				}

				#endregion 02 inject target list with xml data by content

				// xmlNodeXml is never attached to xd, so only the response tree is serialised, not
				// the parsed request.
				return xmlNodeXml != null ? xmlNodeXml.OuterXml : string.Empty;
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo("[UpdateListItems] > for site url:'{0}', list name: '{1}'.(error: {2})", new object[] { siteUrl, strListName, ex });
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			finally
			{
				SharePointUtils.DisposeWebAndSite(web);
			}
		}

		/// <summary>
		/// Finds the file by URL and returns an XML block describing its parent list followed by
		/// the file data from WriteFileXml. A missing file or parent list is thrown as a
		/// NullReferenceException on purpose, so it reaches the client as a fault like any other
		/// error.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public String GetVersions(String siteUrl, String fileName)
		{
			LogHelper.LogInfo("[GetVersions] >Start for file: '{0}'.", new object[] { fileName });
			SPWeb web = null;

			try
			{
				web = SharePointUtils.OpenWebByUrl(siteUrl);
				SPFile file = GetFileFromUrl(web, fileName);
				if (file == null)
				{
					LogHelper.LogInfo("[GetVersions] >File:{0} was not found without sub-site content check (GET OUT).", new object[] { fileName });
					throw new NullReferenceException(string.Format("The file ('{0}') returned from the target is null, it is improssible to produce its properties in XML data.", fileName));
				}

				var sb = new StringBuilder();
				using (var sw = new StringWriter(sb))
				{
					using (var writer = new XmlTextWriter(sw))
					{
						writer.WriteStartElement("VersionsCurr");

						SPList list = file.Item.ParentList;
						if (list == null)
						{
							LogHelper.LogInfo("[GetVersions] >File LIST was not found  (GET OUT).", new object[0]);
							throw new NullReferenceException("Parent list of file was not found, it is improssible to produce its properties in XML data.");
						}

						writer.WriteStartElement("ListDocument");

						#region write xml with single op on list level

						// The list Guid is written in TzunxUtils.KeyStorageFormat and upper-cased.
						// The same form is used for the Created URL below.
						writer.WriteAttributeString("Id", list.ID.ToString(TzunxUtils.KeyStorageFormat).ToUpper());
						writer.WriteEndElement();

						writer.WriteStartElement("List");
						writer.WriteAttributeString("HasVersions", list.EnableVersioning ? "Yes" : "No");
						writer.WriteEndElement();

						writer.WriteStartElement("Created");
						// The URL is built from "Lists/" plus the upper-cased list id, not from
						// the list's own folder.
						writer.WriteAttributeString("Url", BuildFileUrl(web, "Lists/" + list.ID.ToString(TzunxUtils.KeyStorageFormat).ToUpper()));
						writer.WriteEndElement();

						WriteFileXml(file, writer, web);
						// Closes VersionsCurr. The writer must be complete before sb is read after
						// the using blocks.
						writer.WriteEndElement();

						#endregion write xml with single op on list level
					}
				}

				String res = sb.ToString();
				return res;
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo("[GetVersions] > for site url:'{0}', file: '{1}'.(error: {2}),(see last inner error).", new object[] { siteUrl, fileName, ex });
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			finally
			{
				SharePointUtils.DisposeWebAndSite(web);
			}
		}


		#region Deployment step #4

		/// <summary>
		/// The int to ulong cast sign-extends. For example, -1 becomes 0xFFFFFFFFFFFFFFFF, setting
		/// every bit, while 0x10 stays 16.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void UpdateRoleInfo(string siteUrl, string strOldRoleName, string strRoleName, string strDescription,  int permissionMask)
		{
			UpdateRoleDefInfo(siteUrl,  strOldRoleName,  strRoleName,  strDescription, (ulong)permissionMask);
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void UpdateRoleDefInfo(string siteUrl, string strOldRoleName, string strRoleName, string strDescription, ulong permissionMask)
		{
			SPWeb web = null;
			try
			{
				web = SharePointUtils.OpenWebByUrl(siteUrl);

                // The definition is found by its old name. If no definition has that name, this
                // line or the next fails and the error becomes a fault.
                SPRoleDefinition roleDefinition = web.RoleDefinitions[strOldRoleName];

				roleDefinition.Name = strRoleName;
				roleDefinition.Description = strDescription;
                // The mask replaces the whole permission set; it is not merged with the current
                // one.
                roleDefinition.BasePermissions = (SPBasePermissions)permissionMask;

				// None of the three changes is stored until Update is called.
				roleDefinition.Update();
				return;
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo("[UpdateRoleInfo] > for site url:'{0}', Roll: '{1}'.(error: {2})", new object[] { siteUrl, strOldRoleName, ex });
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			finally
			{
				SharePointUtils.DisposeWebAndSite(web);
			}
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void UpdateUserInfo(String siteUrl, String strUserLoginName, String strUserName, String strUserEmail, String strUserNotes)
		{
			SPWeb web = null;

			try
			{
				web = SharePointUtils.OpenWebByUrl(siteUrl);

				// The user is looked up in SiteUsers by login name. Name, Email and Notes are all
				// overwritten before the single Update.
				SPUser user = web.SiteUsers[strUserLoginName];
				user.Name = strUserName;
				user.Email = strUserEmail;
				user.Notes = strUserNotes;

				user.Update();
				return;
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo("[UpdateUserInfo] > for site url:'{0}', User: '{1}'.(error: {2})", new object[] { siteUrl, strUserLoginName, ex });
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			finally
			{
				SharePointUtils.DisposeWebAndSite(web);
			}
		}

		/// <summary>
		/// strGroupName is only checked and logged. The group actually removed is the one whose
		/// numeric ID is given in groupUid. An empty siteUrl or group name is rejected before any
		/// web is opened.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void RemoveGroup(string siteUrl, string strGroupName, string groupUid)
		{
      int gid;
			SPWeb web = null;

			try
			{
				if (string.IsNullOrEmpty(siteUrl))
				{
					throw new ArgumentOutOfRangeException("siteUrl");
				}

				if (string.IsNullOrEmpty(strGroupName))
				{
					throw new ArgumentOutOfRangeException("strGroupName");
				}

				LogHelper.LogInfo("[System] starting to remove the '{0}' group from the '{1}' site", new object[] { strGroupName, siteUrl });

				web = SharePointUtils.OpenWebByUrl(siteUrl);

				// find group id
				gid = Convert.ToInt32(groupUid);
				// remove SPGroup
				web.SiteGroups.RemoveByID(gid);

				LogHelper.LogInfo(StringTable.zm(61218), new object[0]);
				return;
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo("[RemoveGroup] > for site url:'{0}', GROUP: '{1}'.(error: {2})", new object[] { siteUrl, strGroupName, ex });
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			finally
			{
				// Runs even when argument validation failed. In that case web is still null.
				SharePointUtils.DisposeWebAndSite(web);
			}
		}

		#endregion Deployment step #4
	}
}
