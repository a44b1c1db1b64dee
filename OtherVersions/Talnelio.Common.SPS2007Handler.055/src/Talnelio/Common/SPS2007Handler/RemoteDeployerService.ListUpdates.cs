/*
 * Exposes SharePoint list, item, version, role, user and group operations as WCF service methods,
 * and exchanges data with the caller as XML strings. Most methods open an SPWeb from the site URL,
 * read or change lists, fields, items, files or security objects, and release the web in a finally
 * block. Any failure is logged and rethrown as a FaultException<ExceptionDetail> carrying the
 * original exception's message, so the client gets a fault rather than a partial result. Term
 * store work and managed metadata field handling are passed to an IUtilities implementation
 * obtained from DataUtils.GetIOC.
 */
namespace Talnelio.Common.SPS2007Handler
{
	using Microsoft.SharePoint;
	using Microsoft.SharePoint.Taxonomy;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.IO;
	using System.Linq;
	using System.Runtime.CompilerServices;
	using System.ServiceModel;
	using System.Text;
	using System.Xml;
	using Talnelio.Common;
	using Talnelio.Common.Threading;

	public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
	{
		[OperationBehavior(Impersonation=ImpersonationOption.Allowed)]
		public string GetListCollection(string siteUrl)
		{
			SPWeb web = null;
			try
			{
				// The web is assigned inside the try so that the finally block disposes it on both
				// the success and failure paths.
				web = global::SharePointUtils.OpenWeb(siteUrl);
				StringBuilder stringBuilder = new StringBuilder();
				using (StringWriter writer = new StringWriter(stringBuilder))
				{
					using (XmlTextWriter writer2 = new XmlTextWriter(writer))
					{
						writer2.WriteStartElement(global::StringResolver.GetString(44130));
						foreach (SPList list in web.Lists)
						{
							// WriteRaw copies each list's PropertiesXml unchanged and does not
							// escape or check it, so the output is well formed only if every
							// fragment is.
							writer2.WriteRaw(list.PropertiesXml);
						}
						writer2.WriteEndElement();
						// Closing the writer flushes its buffered output into stringBuilder before
						// the builder is read below.
						writer2.Close();
					}
				}
				return stringBuilder.ToString();
			}
			catch (Exception exception)
			{
				global::LogHelper.WriteInfoLog(global::StringResolver.GetString(44140), new object[] { siteUrl, exception });
				// The client receives a FaultException<ExceptionDetail> that wraps the original
				// exception and carries its message.
				FaultException<ExceptionDetail> ex = new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
				throw ex;
			}
			finally
			{
				global::SharePointUtils.DisposeWeb(web);
			}
		}

		/// <summary>
		/// Returns a list's SchemaXml with extra attributes added. Catalog lists are returned as
		/// they are. Any lookup failure becomes a fault, but other errors while enriching the
		/// schema are logged and the plain SchemaXml is returned instead.
		/// </summary>
		[OperationBehavior(Impersonation=ImpersonationOption.Allowed)]
		public string Lists_GetList(string siteUrl, string strListName)
		{
			SPWeb web = null;
			XmlDocument document = new XmlDocument();
			SPList list = null;
			try
			{
				try
				{
					web = global::SharePointUtils.OpenWeb(siteUrl);
					list = this.GetWebList(web, strListName, true, false);
				}
				catch (FaultException)
				{
					// Rethrowing FaultException here keeps a fault from GetWebList from being
					// wrapped a second time by the catch below.
					throw;
				}
				catch (Exception exception)
				{
					global::LogHelper.WriteInfoLog(global::StringResolver.GetString(44126), new object[] { siteUrl, strListName, exception });
					FaultException<ExceptionDetail> ex = new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
					throw ex;
				}
				// Lists based on the four catalog templates skip all field enrichment and return
				// their stored schema unchanged.
				if ((((list.BaseTemplate == SPListTemplateType.ListTemplateCatalog) || (list.BaseTemplate == SPListTemplateType.WebPartCatalog)) || (list.BaseTemplate == SPListTemplateType.WebTemplateCatalog)) || (list.BaseTemplate == SPListTemplateType.MasterPageCatalog))
				{
					return list.SchemaXml;
				}
				document.LoadXml(list.SchemaXml);
				foreach (XmlNode current in document.DocumentElement.SelectNodes(global::StringResolver.GetString(44175)))
				{
					// Nodes without this attribute are skipped and left as they are in the schema.
					XmlAttribute attribute = current.Attributes[global::StringResolver.GetString(12800)];
					if (attribute != null)
					{
						SPField field;
						try
						{
							// Looks the field up by internal name first; if that throws, it tries
							// again using the Guid stored in a second attribute of the same node.
							field = list.Fields.GetFieldByInternalName(attribute.Value);
						}
						catch (Exception exception2)
						{
							try
							{
								Guid fieldId = new Guid(current.Attributes[global::StringResolver.GetString(9326)].Value);
								field = list.Fields[fieldId];
							}
							catch
							{
								global::LogHelper.WriteInfoLog(global::StringResolver.GetString(44188), new object[] { attribute.Value, strListName, siteUrl, exception2 });
								// The fault carries the first exception, from the internal-name
								// lookup, and not the one from the Guid lookup.
								throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception2), exception2.Message);
							}
						}
						if (field != null)
						{
							// Both the field type and the runtime class are checked before the
							// cast; if setting the display format fails, the error is only logged
							// and the loop carries on.
							if ((field.Type == SPFieldType.DateTime) && (field is SPFieldDateTime))
							{
								try
								{
									XmlAttribute attribute2 = document.CreateAttribute(global::StringResolver.GetString(44241));
									attribute2.Value = ((SPFieldDateTime) field).DisplayFormat.ToString();
									current.Attributes.Append(attribute2);
								}
								catch (Exception exception3)
								{
									global::LogHelper.WriteInfoLog(global::StringResolver.GetString(44323), new object[] { field.InternalName, exception3 });
								}
							}
							if (field.Type == SPFieldType.User)
							{
								// Selection mode and selection group are each added only when the
								// schema node lacks them, so values already present are never
								// overwritten.
								if (current.Attributes[global::StringResolver.GetString(44309)] == null)
								{
									XmlAttribute node = document.CreateAttribute(global::StringResolver.GetString(44309));
									node.Value = ((SPFieldUser) field).SelectionMode.ToString();
									current.Attributes.Append(node);
								}
								if (current.Attributes[global::StringResolver.GetString(44387)] == null)
								{
									XmlAttribute attribute4 = document.CreateAttribute(global::StringResolver.GetString(44387));
									attribute4.Value = ((SPFieldUser) field).SelectionGroup.ToString();
									current.Attributes.Append(attribute4);
								}
							}
							else if ((string.Compare(field.TypeAsString, global::StringResolver.GetString(10348), true) == 0) || (string.Compare(field.TypeAsString, global::StringResolver.GetString(10362), true) == 0))
							{
								DataUtils.GetIOC<IUtilities>().UpdateManagedMetadataField(current, field);
							}
						}
					}
				}
				XmlElement documentElement = document.SelectSingleNode(global::StringResolver.GetString(44400)) as XmlElement;
				// OnQuickLaunch is always written to the selected element, while draft version
				// visibility is written as its integer value only for document libraries.
				documentElement.SetAttribute(global::StringResolver.GetString(44410), list.OnQuickLaunch.ToString());
				if (list.BaseType == SPBaseType.DocumentLibrary)
				{
					documentElement.SetAttribute(global::StringResolver.GetString(32206), ((int) list.DraftVersionVisibility).ToString());
				}
				return document.OuterXml;
			}
			catch (FaultException)
			{
				throw;
			}
			catch (Exception exception4)
			{
				global::LogHelper.WriteInfoLog(global::StringResolver.GetString(44366), new object[] { siteUrl, strListName, exception4 });
				// Fallback: the caller gets the unmodified schema instead of a fault.
				return list.SchemaXml;
			}
			finally
			{
				global::SharePointUtils.DisposeWeb(web);
				document = null;
			}
		}

		[OperationBehavior(Impersonation=ImpersonationOption.Allowed)]
		public List<string> UpdateTermStore(string listUrl, List<string> terms, string listName, string propName)
		{
			// Passes the call straight to the IUtilities implementation, with no web opened or
			// disposed here.
			return DataUtils.GetIOC<IUtilities>().UpdateTermStore(listUrl, terms, listName, propName);
		}

		[OperationBehavior(Impersonation=ImpersonationOption.Allowed)]
		public List<string> GetTermsOfTermSet(string siteUrl, string sspId, string termSetId, string anchorId)
		{
			return DataUtils.GetIOC<IUtilities>().GetTermsOfTermSet(siteUrl, sspId, termSetId, anchorId);
		}

		[OperationBehavior(Impersonation=ImpersonationOption.Allowed)]
		public string UpdateList(string siteUrl, string strListName, string strListPropXml, string strNewFieldsXml, string strUpdateFieldsXml, string strDeleteFieldsXml, string listVersion)
		{
			SPWeb web = null;
			try
			{
				web = global::SharePointUtils.OpenWeb(siteUrl);
				// strListName must be a list Guid in text form; a value that is not a Guid throws,
				// and the error reaches the caller as a fault.
				SPList list = web.Lists.GetList(new Guid(strListName), false);
				// Concurrency check: when listVersion is given, it is parsed as a uint and must
				// match the list's current Version. For example, "5" against version 6 throws. A
				// null or empty value skips the check.
				if (!string.IsNullOrEmpty(listVersion))
				{
					uint num = Convert.ToUInt32(listVersion);
					if (list.Version != num)
					{
						throw new ArgumentException(global::StringResolver.GetString(44475));
					}
				}
				StringBuilder builder = new StringBuilder();
				using (StringWriter writer = new StringWriter(builder))
				{
					using (XmlTextWriter writer2 = new XmlTextWriter(writer))
					{
						writer2.WriteStartElement(global::StringResolver.GetString(44439));
						// Commit elements are written from the list's fields and views as they
						// stand before the update below is applied.
						this.WriteCommitElements(list, list.Fields, list.Views, strNewFieldsXml, strUpdateFieldsXml, strDeleteFieldsXml, writer2);
						// UpdateListFromXml runs on a ThreadHelper thread with the web, list,
						// property XML and the shared writer. Start, WaitForThread and
						// ThrowException are called in that order, so the update finishes before
						// the writer is used again here.
						ThreadHelper helper = new ThreadHelper(new WriteListXmlHandler(this.UpdateListFromXml), new object[] { web, list, strListPropXml, writer2 });
						helper.Start();
						helper.WaitForThread();
						helper.ThrowException();
						// The list is fetched again after the update so that the schema attributes
						// written next show the changed state.
						list = web.Lists.GetList(new Guid(strListName), false);
						writer2.WriteStartElement(global::StringResolver.GetString(44447));
						RemoteServiceXmlUtils.CopyXmlElementAttributes2Writer(writer2, list.SchemaXml);
						writer2.WriteEndElement();
						// The first call closes the inner element and the second closes the root
						// opened at the start.
						writer2.WriteEndElement();
					}
				}
				return builder.ToString();
			}
			catch (Exception exception)
			{
				global::LogHelper.WriteInfoLog(global::StringResolver.GetString(44512), new object[] { siteUrl, strListName, exception });
				FaultException<ExceptionDetail> ex = new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
				throw ex;
			}
			finally
			{
				global::SharePointUtils.DisposeWeb(web);
			}
		}

		[OperationBehavior(Impersonation=ImpersonationOption.Allowed)]
		public string UpdateListItems(string siteUrl, string strListName, string strXmlData)
		{
			global::LogHelper.WriteInfoLog(global::StringResolver.GetString(44510), new object[] { siteUrl, strListName });
			SPWeb web = null;
			try
			{
				string str = string.Empty;
				XmlElement element = null;
				web = global::SharePointUtils.OpenWeb(siteUrl);
				// Unlike UpdateList, this lookup passes true as the second argument to GetList.
				SPList list = web.Lists.GetList(new Guid(strListName), true);
				XmlDocument document = new XmlDocument();
				document.LoadXml(strXmlData);
				XmlNode newChild = document.DocumentElement.SelectSingleNode(global::StringResolver.GetString(45583));
				global::LogHelper.WriteInfoLog(global::StringResolver.GetString(45571), new object[] { document.DocumentElement.OuterXml });
				// With no matching node the method returns an empty string and no result element
				// is built.
				if (newChild != null)
				{
					element = document.CreateElement(global::StringResolver.GetString(44439));
					XmlElement element2 = document.CreateElement(global::StringResolver.GetString(45590));
					element.AppendChild(element2);
					XmlElement element3 = document.CreateElement(global::StringResolver.GetString(45638));
					element3.InnerText = global::StringResolver.GetString(45749);
					element2.AppendChild(element3);
					global::LogHelper.WriteInfoLog(global::StringResolver.GetString(45595), new object[0]);
					// A missing attribute here causes a NullReferenceException, which is returned
					// to the caller as a fault.
					string str2 = newChild.Attributes[global::StringResolver.GetString(45599)].Value;
					global::LogHelper.WriteInfoLog(global::StringResolver.GetString(45640), new object[] { str2 });
					// The value is compared with three resolved strings to choose upsert, update
					// or delete. Any other value leaves str empty, so the result holds only the
					// fixed text element.
					if (str2 == global::StringResolver.GetString(45644))
					{
						global::LogHelper.WriteInfoLog(global::StringResolver.GetString(45754), new object[0]);
						str = this.UpsertListItem(list, newChild);
						global::LogHelper.WriteInfoLog(global::StringResolver.GetString(45799), new object[0]);
					}
					else if (str2 == global::StringResolver.GetString(45769))
					{
						global::LogHelper.WriteInfoLog(global::StringResolver.GetString(45778), new object[0]);
						str = this.UpdateListItem(list, newChild);
						global::LogHelper.WriteInfoLog(global::StringResolver.GetString(45873), new object[0]);
					}
					else if (str2 == global::StringResolver.GetString(45927))
					{
						global::LogHelper.WriteInfoLog(global::StringResolver.GetString(45920), new object[0]);
						str = this.DeleteListEntry(list, newChild);
						global::LogHelper.WriteInfoLog(global::StringResolver.GetString(45903), new object[0]);
					}
					if (!string.IsNullOrEmpty(str))
					{
						// Reloading replaces the document's content. The result elements stay
						// usable because they belong to this document but were never attached to
						// it, and AppendChild moves the new root under element2.
						document.LoadXml(str);
						XmlNode node3 = document.DocumentElement;
						element2.AppendChild(node3);
					}
				}
				return (element != null) ? element.OuterXml : string.Empty;
			}
			catch (Exception exception)
			{
				global::LogHelper.WriteInfoLog(global::StringResolver.GetString(46005), new object[] { siteUrl, strListName, exception });
				FaultException<ExceptionDetail> ex = new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
				throw ex;
			}
			finally
			{
				global::SharePointUtils.DisposeWeb(web);
			}
		}

		[OperationBehavior(Impersonation=ImpersonationOption.Allowed)]
		public string GetVersions(string siteUrl, string fileName)
		{
			global::LogHelper.WriteInfoLog(global::StringResolver.GetString(46061), new object[] { fileName });
			SPWeb web = null;
			try
			{
				web = global::SharePointUtils.OpenWeb(siteUrl);
				// A file that cannot be found is logged and raised as a NullReferenceException
				// with the file name formatted into the message, and the caller receives it as a
				// fault.
				SPFile file = this.GetFileByUrl(web, fileName);
				if (file == null)
				{
					global::LogHelper.WriteInfoLog(global::StringResolver.GetString(46043), new object[] { fileName });
					throw new NullReferenceException(string.Format(global::StringResolver.GetString(44695), fileName));
				}
				StringBuilder builder = new StringBuilder();
				using (StringWriter writer = new StringWriter(builder))
				{
					using (XmlTextWriter writer2 = new XmlTextWriter(writer))
					{
						writer2.WriteStartElement(global::StringResolver.GetString(45065));
						SPList parentList = file.Item.ParentList;
						if (parentList == null)
						{
							global::LogHelper.WriteInfoLog(global::StringResolver.GetString(45073), new object[0]);
							throw new NullReferenceException(global::StringResolver.GetString(45183));
						}
						writer2.WriteStartElement(global::StringResolver.GetString(45132));
						// The parent list ID is formatted with a resolved format string and then
						// upper-cased; the same text is used again when building the URL below.
						writer2.WriteAttributeString(global::StringResolver.GetString(45148), parentList.ID.ToString(global::StringResolver.GetString(5347)).ToUpper());
						writer2.WriteEndElement();
						writer2.WriteStartElement(global::StringResolver.GetString(45143));
						// The versioning flag is written as one of two resolved strings, chosen by
						// EnableVersioning.
						writer2.WriteAttributeString(global::StringResolver.GetString(45145), parentList.EnableVersioning ? global::StringResolver.GetString(45217) : global::StringResolver.GetString(16015));
						writer2.WriteEndElement();
						writer2.WriteStartElement(global::StringResolver.GetString(45231));
						string str2 = global::StringResolver.GetString(45238) + parentList.ID.ToString(global::StringResolver.GetString(5347)).ToUpper();
						// The relative path, a resolved prefix followed by the list ID, is made
						// absolute against the web by BuildAbsoluteUrl.
						writer2.WriteAttributeString(global::StringResolver.GetString(20401), this.BuildAbsoluteUrl(web, str2));
						writer2.WriteEndElement();
						// File details are written inside the root element, after the three list
						// elements.
						this.WriteFileInfo(file, writer2, web);
						writer2.WriteEndElement();
					}
				}
				return builder.ToString();
			}
			catch (Exception exception)
			{
				global::LogHelper.WriteInfoLog(global::StringResolver.GetString(45193), new object[] { siteUrl, fileName, exception });
				FaultException<ExceptionDetail> ex = new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
				throw ex;
			}
			finally
			{
				global::SharePointUtils.DisposeWeb(web);
			}
		}

		[OperationBehavior(Impersonation=ImpersonationOption.Allowed)]
		public void UpdateRoleInfo(string siteUrl, string strOldRoleName, string strRoleName, string strDescription, int permissionMask)
		{
			// The int mask is widened to ulong with sign extension, so a negative mask such as -1
			// becomes a value with all 64 bits set.
			this.UpdateRoleDefInfo(siteUrl, strOldRoleName, strRoleName, strDescription, (ulong) permissionMask);
		}

		[OperationBehavior(Impersonation=ImpersonationOption.Allowed)]
		public void UpdateRoleDefInfo(string siteUrl, string strOldRoleName, string strRoleName, string strDescription, ulong permissionMask)
		{
			SPWeb web = null;
			try
			{
				web = global::SharePointUtils.OpenWeb(siteUrl);
				// The definition is found by its old name; the new name, description and
				// permissions are applied, and Update then saves all three together.
				SPRoleDefinition definition = web.RoleDefinitions[strOldRoleName];
				definition.Name = strRoleName;
				definition.Description = strDescription;
				// Casting ulong to long keeps the bit pattern, so masks above long.MaxValue still
				// reach SPBasePermissions with every bit unchanged.
				definition.BasePermissions = (SPBasePermissions) ((long) permissionMask);
				definition.Update();
			}
			catch (Exception exception)
			{
				global::LogHelper.WriteInfoLog(global::StringResolver.GetString(45254), new object[] { siteUrl, strOldRoleName, exception });
				FaultException<ExceptionDetail> ex = new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
				throw ex;
			}
			finally
			{
				global::SharePointUtils.DisposeWeb(web);
			}
		}

		[OperationBehavior(Impersonation=ImpersonationOption.Allowed)]
		public void UpdateUserInfo(string siteUrl, string strUserLoginName, string strUserName, string strUserEmail, string strUserNotes)
		{
			SPWeb web = null;
			try
			{
				web = global::SharePointUtils.OpenWeb(siteUrl);
				// The user is looked up in the site users by login name; name, email and notes are
				// all overwritten, even when a given value is empty.
				SPUser user = web.SiteUsers[strUserLoginName];
				user.Name = strUserName;
				user.Email = strUserEmail;
				user.Notes = strUserNotes;
				user.Update();
			}
			catch (Exception exception)
			{
				global::LogHelper.WriteInfoLog(global::StringResolver.GetString(45323), new object[] { siteUrl, strUserLoginName, exception });
				FaultException<ExceptionDetail> ex = new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
				throw ex;
			}
			finally
			{
				global::SharePointUtils.DisposeWeb(web);
			}
		}

		[OperationBehavior(Impersonation=ImpersonationOption.Allowed)]
		public void RemoveGroup(string siteUrl, string strGroupName, string groupUid)
		{
			int uid;
			SPWeb web = null;
			try
			{
				if (string.IsNullOrEmpty(siteUrl))
				{
					// These checks are inside the try, so missing arguments also reach the caller
					// as faults after logging.
					throw new ArgumentOutOfRangeException(global::StringResolver.GetString(32107));
				}
				if (string.IsNullOrEmpty(strGroupName))
				{
					throw new ArgumentOutOfRangeException(global::StringResolver.GetString(45391));
				}
				global::LogHelper.WriteInfoLog(global::StringResolver.GetString(45394), new object[] { strGroupName, siteUrl });
				web = global::SharePointUtils.OpenWeb(siteUrl);
				// Removal is by numeric ID, not by name. A null groupUid converts to 0, and a
				// non-numeric one throws a FormatException that becomes a fault.
				uid = Convert.ToInt32(groupUid);
				web.SiteGroups.RemoveByID(uid);
				global::LogHelper.WriteInfoLog(global::StringResolver.GetString(45445), new object[0]);
			}
			catch (Exception exception)
			{
				global::LogHelper.WriteInfoLog(global::StringResolver.GetString(45469), new object[] { siteUrl, strGroupName, exception });
				FaultException<ExceptionDetail> ex = new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
				throw ex;
			}
			finally
			{
				global::SharePointUtils.DisposeWeb(web);
			}
		}
	}
}
