/*
 * Reshapes the content types of a SharePoint list during migration: it adds and removes field
 * links and syncs read-only, sealed and hidden flags. Three of the public operations each open
 * their own SPWeb from a URL and find the list by GUID. They log failures instead of throwing, and
 * dispose the web in a finally block. AddRemoveContentTypeFields resolves each requested field
 * through a chain of fallbacks over the web, the list, the supplied schema data and parent sites.
 * When a link already exists but is hidden, it hands its own open web to
 * CompareHiddenPropertyAndAdjustToContentTypeListFields. DeleteExtraFieldsFromDefaultCT retries
 * names in encoded forms, with EncodeFieldName as its last attempt.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using System.ServiceModel;
using Microsoft.SharePoint;

namespace Talnelio.Common.SPS2007Handler
{
	public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
	{
		/// <summary>
		/// Removes field links from one list content type, then adds links, then reorders and
		/// reapplies them. The list comes from a GUID string and the content type from its name. An
		/// error for one field is logged and the loop continues. Any other error is also logged,
		/// and the result is always an empty string, so callers can't detect failure from the
		/// return value.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public string AddRemoveContentTypeFields(string siteUrl, string strListName, string contentTypeName, List<string> deleteFieldListName, List<string> addFieldListName, List<ContentTypes.SPFieldData> listFields, bool isDefaultContentType)
		{
			// Declared outside the try so the finally block can dispose whatever was opened,
			// including null if opening failed.
			SPWeb spweb = null;
			try
			{
				spweb = DeployerHelpers.OpenWebByUrl(siteUrl);
				if (spweb == null)
				{
					throw new InvalidOperationException(string.Format(RemoteDeployerResources.SPS2007MigrationCoreSPWebIsNull, siteUrl));
				}
				SPList list = spweb.Lists.GetList(new Guid(strListName), false);
				SPContentType contentType = list.ContentTypes[contentTypeName];
				// Cleared before any link is changed so the changes below are not refused for a
				// read-only content type.
				if (contentType.ReadOnly)
				{
					contentType.ReadOnly = false;
				}
				for (int i = 0; i < deleteFieldListName.Count; i++)
				{
					try
					{
						// flag marks a name to keep. It becomes true only when the first
						// listFields entry with a matching StaticName is Calculated or Lookup. For
						// example, "Status" described as Lookup is kept, while "Status" described
						// as Text, or absent from listFields, is removed.
						bool flag = false;
						string text = deleteFieldListName[i];
						using (List<ContentTypes.SPFieldData>.Enumerator enumerator = listFields.GetEnumerator())
						{
							while (enumerator.MoveNext())
							{
								ContentTypes.SPFieldData spfieldData = enumerator.Current;
								XmlDocument xmlDocument4 = new XmlDocument();
								// Malformed schema XML throws here, which sends the name to the
								// per-name catch, where it is logged and skipped.
								xmlDocument4.LoadXml(spfieldData.SchemaXml);
								if (xmlDocument4.DocumentElement != null)
								{
									if (xmlDocument4.DocumentElement.GetAttribute("StaticName").Equals(text))
									{
										if (!spfieldData.TypeAsString.Equals("Calculated") && !spfieldData.TypeAsString.Equals("Lookup"))
										{
											break;
										}
										flag = true;
										break;
									}
								}
							}
						}
						if (!flag)
						{
							if (contentType.FieldLinks[text] != null)
							{
								// Deleted through a fresh lookup of the content type and updated
								// at once, so each removal is saved before the next name is
								// handled.
								list.ContentTypes[contentTypeName].FieldLinks.Delete(text);
								list.ContentTypes[contentTypeName].Update();
							}
							// The list column itself is dropped only for a non-default content
							// type, and only when no other content type of the list still links
							// it, so shared columns survive.
							if (!isDefaultContentType)
							{
								if (list.Fields.GetFieldByInternalName(text) != null)
								{
									bool flag2 = true;
									foreach (object obj in list.ContentTypes)
									{
										SPContentType spcontentType = (SPContentType)obj;
										if (!spcontentType.Name.Equals(contentTypeName) && spcontentType.FieldLinks[text] != null)
										{
											flag2 = false;
											break;
										}
									}
									if (flag2)
									{
										list.Fields.Delete(text);
										list.Update();
									}
								}
							}
						}
					}
					catch (Exception arg)
					{
						LogHelper.LogInfo("SPS2007MigrationCore Exception occured while deleting deleteFieldList: {0} from contentTypeName: {1} and list: {2} .exception : {3}", new object[]
						{
							deleteFieldListName[i],
							contentType.Name,
							list.Title,
							arg
						});
					}
				}
				// Fetched again because the removals went through separate lookups and updates.
				// This instance collects every addition for the single Update after the loop.
				contentType = list.ContentTypes[contentTypeName];
				for (int j = 0; j < addFieldListName.Count; j++)
				{
					string text2 = addFieldListName[j];
					// fields holds the web's fields and fields2 the list's fields; both are
					// searched below.
					SPFieldCollection fields = spweb.Fields;
					SPFieldCollection fields2 = list.Fields;
					try
					{
						// Only names the content type doesn't link yet are resolved and added. An
						// existing link takes the else branch at the end.
						if (contentType.FieldLinks[text2] == null)
						{
							SPField spfield = null;
							// For a name known to the web or the list, the lookups run in this
							// order: list by internal name, then the list indexer or the web by
							// internal name, then the web indexer. Each step is used only if the
							// one before throws.
							if (fields.ContainsField(text2) || fields2.ContainsField(text2))
							{
								try
								{
									spfield = fields2.GetFieldByInternalName(text2);
								}
								catch
								{
									try
									{
										if (fields2.ContainsField(text2))
										{
											spfield = fields2[text2];
										}
										else
										{
											spfield = fields.GetFieldByInternalName(text2);
										}
									}
									catch
									{
										spfield = fields[text2];
									}
								}
							}
							else
							{
								try
								{
									// For a name unknown by that name, the supplied schema data is
									// searched. An entry whose StaticName matches is looked up in
									// the list by its DisplayName attribute, and the scan goes on
									// if the list lacks it. An entry whose InternalName matches is
									// tried by StaticName. It is then tried by StaticName with
									// each "_x005F_x005F_" rewritten by the cached evaluator.
									using (List<ContentTypes.SPFieldData>.Enumerator enumerator = listFields.GetEnumerator())
									{
										while (enumerator.MoveNext())
										{
											ContentTypes.SPFieldData spfieldData2 = enumerator.Current;
											XmlDocument xmlDocument6 = new XmlDocument();
											xmlDocument6.LoadXml(spfieldData2.SchemaXml);
											if (xmlDocument6.DocumentElement != null)
											{
												if (xmlDocument6.DocumentElement.GetAttribute("StaticName").Equals(text2))
												{
													if (!fields2.ContainsField(xmlDocument6.DocumentElement.GetAttribute("DisplayName")))
													{
														continue;
													}
													spfield = fields2.GetFieldByInternalName(xmlDocument6.DocumentElement.GetAttribute("DisplayName"));
													break;
												}
											}
											if (spfieldData2.InternalName.Equals(text2))
											{
												string staticName = xmlDocument6.DocumentElement.GetAttribute("StaticName");
												if (fields2.ContainsField(staticName))
												{
													spfield = fields2.GetFieldByInternalName(staticName);
													break;
												}
												string text3 = staticName;
												string pattern = "_x005F_x005F_";
												MatchEvaluator evaluator;
												// The evaluator delegate is built once and kept in
												// DelegateCache, so later calls reuse it.
												if ((evaluator = DelegateCache.LowerCaseEvaluatorC) == null)
												{
													evaluator = (DelegateCache.LowerCaseEvaluatorC = new MatchEvaluator(DelegateCache.Instance.ToLowerGroupC));
												}
												staticName = Regex.Replace(text3, pattern, evaluator);
												if (fields2.ContainsField(staticName))
												{
													spfield = fields2.GetFieldByInternalName(staticName);
													break;
												}
											}
										}
									}
									// The parent-site lookup is the fallback both when the scan
									// finds nothing and when it throws. The catch also tries the
									// list by the raw name.
									if (spfield == null)
									{
										spfield = GetSPFieldByInternalNameInParentSite(spweb, text2);
									}
								}
								catch
								{
									spfield = GetSPFieldByInternalNameInParentSite(spweb, text2);
									if (spfield == null && fields2.ContainsField(text2))
									{
										spfield = fields2.GetFieldByInternalName(text2);
									}
								}
							}
							try
							{
								// Last attempt: the list by the raw name first. Otherwise, the
								// first schema entry matching by StaticName or InternalName is
								// looked up in the list by its Title.
								if (spfield == null)
								{
									if (fields2.ContainsField(text2))
									{
										spfield = fields2.GetFieldByInternalName(text2);
									}
									else
									{
										LogHelper.LogInfo("SPS2003MigrationCore.AddRemoveContentTypeFields() {0} {1} field does not exist in fields  !", new object[]
										{
											list.Title,
											text2
										});
										using (List<ContentTypes.SPFieldData>.Enumerator enumerator = listFields.GetEnumerator())
										{
											while (enumerator.MoveNext())
											{
												ContentTypes.SPFieldData spfieldData3 = enumerator.Current;
												XmlDocument xmlDocument8 = new XmlDocument();
												xmlDocument8.LoadXml(spfieldData3.SchemaXml);
												if (xmlDocument8.DocumentElement != null)
												{
													if (!xmlDocument8.DocumentElement.GetAttribute("StaticName").Equals(text2) && !spfieldData3.InternalName.Equals(text2))
													{
														continue;
													}
													if (fields2.ContainsField(spfieldData3.Title))
													{
														spfield = fields2.GetField(spfieldData3.Title);
														break;
													}
													// The walk starts at the list's own web and climbs
													// ParentWeb until it reaches null. The first web
													// containing the Title is queried by DisplayName
													// after the UpperCaseEvaluatorA rewrite. Only the
													// first matching schema entry is tried, whatever the
													// outcome.
													SPWeb parentWeb = list.ParentWeb;
													string staticName2 = xmlDocument8.DocumentElement.GetAttribute("DisplayName");
													string text4 = "_x005F_x005F_";
													MatchEvaluator evaluator2;
													if ((evaluator2 = DelegateCache.UpperCaseEvaluatorA) == null)
													{
														evaluator2 = (DelegateCache.UpperCaseEvaluatorA = new MatchEvaluator(DelegateCache.Instance.ToUpperDashedA));
													}
													staticName2 = Regex.Replace(staticName2, text4, evaluator2);
													while (parentWeb != null)
													{
														if (parentWeb.Fields.ContainsField(spfieldData3.Title))
														{
															spfield = parentWeb.Fields.GetFieldByInternalName(staticName2);
															break;
														}
														parentWeb = parentWeb.ParentWeb;
													}
													break;
												}
											}
										}
										if (spfield == null)
										{
											LogHelper.LogInfo("SPS2003MigrationCore.AddRemoveContentTypeFields() All Resolution has failed so this field {0} will not be added to content types.", new object[]
											{
												text2
											});
										}
									}
								}
							}
							catch (Exception ex3)
							{
								LogHelper.LogInfo("SPS2007MigrationCore.AddRemoveContentTypeFields() Exception occured while resolving field {0} Exception : {1}", new object[]
								{
									text2,
									ex3
								});
								// A failed resolution skips the rest of this name, so no link is
								// added for it.
								continue;
							}
							try
							{
								// Copies ReadOnlyField from a schema entry whose DisplayName
								// equals the resolved field's StaticName. The field is updated,
								// and the scan stops, only when the two values differ. A failure
								// here is logged, and the link is still added.
								if (spfield != null)
								{
									using (List<ContentTypes.SPFieldData>.Enumerator enumerator = listFields.GetEnumerator())
									{
										while (enumerator.MoveNext())
										{
											ContentTypes.SPFieldData spfieldData4 = enumerator.Current;
											XmlDocument xmlDocument2 = new XmlDocument();
											xmlDocument2.LoadXml(spfieldData4.SchemaXml);
											if (xmlDocument2.DocumentElement != null)
											{
												if (xmlDocument2.DocumentElement.GetAttribute("DisplayName").Equals(spfield.StaticName))
												{
													bool readOnlyField2 = spfieldData4.ReadOnlyField;
													if (!readOnlyField2.Equals(spfield.ReadOnlyField))
													{
														spfield.ReadOnlyField = spfieldData4.ReadOnlyField;
														spfield.Update();
														break;
													}
												}
											}
										}
									}
								}
							}
							catch (Exception arg2)
							{
								LogHelper.LogInfo("SPS2007MigrationCore.AddRemoveContentTypeFields() Exception occured while updating ReadOnlyField Property of SPField web url :{0} list :{1} Exception : {2}", new object[]
								{
									siteUrl,
									strListName,
									arg2
								});
							}
							// Checked by the resolved InternalName, which can differ from the
							// requested name after the fallbacks, so no duplicate link is added.
							if (spfield != null && contentType.FieldLinks[spfield.InternalName] == null)
							{
								contentType.FieldLinks.Add(new SPFieldLink(spfield));
							}
						}
						else if (contentType.FieldLinks[text2].Hidden && fields.ContainsField(text2))
						{
							// An existing hidden link is unhidden when the underlying field itself
							// is visible.
							CompareHiddenPropertyAndAdjustToContentTypeListFields(spweb, list, text2, contentTypeName);
						}
					}
					catch (Exception ex)
					{
						LogHelper.LogInfo("SPS2007MigrationCore.AddRemoveContentTypeFields() Exception occured while adding or removing {0} from {1} on web url {2} list {3} Exception:{4}.", new object[]
						{
							text2,
							contentTypeName,
							strListName,
							siteUrl,
							ex
						});
					}
				}
				// One Update saves every link added in the loop. Reordering and reapplying run
				// afterwards so they see the new links. Reordering is skipped for the default
				// content type.
				contentType.Update();
				if (!isDefaultContentType)
				{
					ContentTypeUtils.ArrangeContentTypeFieldsOrder(spweb, list, contentTypeName, listFields);
				}
				ApplyFieldLinksToContentType(siteUrl, strListName, contentTypeName, ContentTypeUtils.GetColumnsToUpdate(listFields, deleteFieldListName));
			}
			catch (Exception ex2)
			{
				LogHelper.LogInfo("SPS2007MigrationCore.AddRemoveContentTypeFields() Exception occured while adding or removing content type fields on web url {0} list {1} Exception{2}.", new object[]
				{
					siteUrl,
					strListName,
					ex2
				});
			}
			finally
			{
				DeployerHelpers.DisposeWeb(spweb);
			}
			return string.Empty;
		}

		/// <summary>
		/// Opens the web, finds the list by GUID and passes the flags to ContentTypeUtils. A
		/// missing web or list throws inside the try, so it is logged and never reaches the caller.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void UpdateReadOnlyAndSealedPropertyOfListContentType(string siteUrl, Guid listGuid, string contentTypeName, bool isReadOnly, bool isSealed)
		{
			SPWeb spweb = null;
			try
			{
				spweb = DeployerHelpers.OpenWebByUrl(siteUrl);
				if (spweb == null)
				{
					throw new InvalidOperationException(string.Format(RemoteDeployerResources.SPS2007MigrationCoreSPWebIsNull, siteUrl));
				}
				SPList list = spweb.Lists.GetList(listGuid, false);
				if (list == null)
				{
					throw new InvalidOperationException(string.Format("SPS2007MigrationCore.UpdateReadOnlyAndSealedPropertyOfListContentType() list with {0} list guid is null.", listGuid));
				}
				ContentTypeUtils.UpdateReadOnlyAndSealedPropertyofListContentType(list, contentTypeName, isReadOnly, isSealed);
			}
			catch (Exception arg)
			{
				LogHelper.LogInfo("SPS2007MigrationCore.UpdateReadOnlyAndSealedPropertyOfListContentType() Exception occured while updating ReadOnly and sealed properties of content type : {0} on web url : {1} Exception : {2}", new object[]
				{
					contentTypeName,
					siteUrl,
					arg
				});
			}
			finally
			{
				DeployerHelpers.DisposeWeb(spweb);
			}
		}

		/// <summary>
		/// Unhides a content type's field link when the underlying field is not hidden. The field
		/// is looked up in the web's fields first, and in the list's fields if that throws. The
		/// caller owns the web, which is not disposed here. Any failure, such as a missing link, is
		/// logged.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void CompareHiddenPropertyAndAdjustToContentTypeListFields(SPWeb web, SPList spList, string strContentTypeField, string contentTypeName)
		{
			try
			{
				SPField fieldByInternalName;
				try
				{
					fieldByInternalName = web.Fields.GetFieldByInternalName(strContentTypeField);
				}
				catch
				{
					fieldByInternalName = spList.Fields.GetFieldByInternalName(strContentTypeField);
				}
				bool hidden = fieldByInternalName.Hidden;
				// The double negation reduces to hidden == false, so only a visible field causes
				// its link to be unhidden.
				if (!(!hidden.Equals(false)))
				{
					SPContentType contentType = spList.ContentTypes[contentTypeName];
					contentType.FieldLinks[strContentTypeField].Hidden = false;
					contentType.Update();
				}
			}
			catch (Exception arg)
			{
				LogHelper.LogInfo("SPS2007MigrationCore.CompareHiddenPropertyAndAdjustToContentTypeListFields() Exception occured while comparing field : {0} content type name :{1} Exception : {2}", new object[]
				{
					strContentTypeField,
					contentTypeName,
					arg
				});
			}
		}

		/// <summary>
		/// Removes field links from one content type of the list. It uses the list's first content
		/// type when the name is null or empty, and leaves a list without content types untouched.
		/// A failure for a single name is swallowed by the empty catch, and the loop moves on.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void DeleteExtraFieldsFromDefaultCT(string siteUrl, string strListName, string contentTypeName, List<string> fieldsToBeRemoved)
		{
			SPList list = null;
			// Matches "_x" followed by four hex digits in either case, the escape form that
			// XmlConvert.EncodeName produces.
			Regex regex = new Regex("_x[0-9A-F]{4}", RegexOptions.Compiled | RegexOptions.IgnoreCase);
			SPWeb spceWeb = null;
			try
			{
				spceWeb = DeployerHelpers.OpenWebByUrl(siteUrl);
				list = spceWeb.Lists.GetList(new Guid(strListName), false);
				if (list.ContentTypes.Count > 0)
				{
					if (string.IsNullOrEmpty(contentTypeName))
					{
						contentTypeName = list.ContentTypes[0].Name;
					}
					for (int i = 0; i < fieldsToBeRemoved.Count; i++)
					{
						try
						{
							string text = fieldsToBeRemoved[i];
							// A name not found as given is retried in the XmlConvert.EncodeName
							// form, with its escapes passed through the cached evaluator. Next it
							// is tried in the EncodeFieldName form of that result. For example,
							// "My Field" encodes to "My_x0020_Field". If no form is in the list,
							// the name is skipped.
							if (!list.Fields.ContainsField(text))
							{
								string text2 = XmlConvert.EncodeName(text);
								Regex regex2 = regex;
								string input = text2;
								MatchEvaluator evaluator;
								if ((evaluator = DelegateCache.LowerCaseEvaluatorD) == null)
								{
									evaluator = (DelegateCache.LowerCaseEvaluatorD = new MatchEvaluator(DelegateCache.Instance.ToLowerMatchA));
								}
								text2 = regex2.Replace(input, evaluator);
								if (!list.Fields.ContainsField(text2))
								{
									text2 = EncodeFieldName(text2);
									if (!list.Fields.ContainsField(text2))
									{
										continue;
									}
									text = text2;
								}
								else
								{
									text = text2;
								}
							}
							SPContentType spcontentType = list.ContentTypes[contentTypeName];
							SPField spfield;
							try
							{
								// Internal-name lookup comes first; if it throws, the collection
								// indexer is tried.
								spfield = spcontentType.Fields.GetFieldByInternalName(text);
							}
							catch
							{
								spfield = spcontentType.Fields[text];
							}
							if (spfield == null)
							{
								continue;
							}
							// The read-only state is remembered, cleared for the delete, and
							// restored with a second Update, so a locked content type stays locked
							// afterwards.
							bool readOnly = spcontentType.ReadOnly;
							if (readOnly)
							{
								spcontentType.ReadOnly = false;
							}
							spcontentType.FieldLinks.Delete(spfield.Id);
							spcontentType.Update();
							if (readOnly)
							{
								spcontentType.ReadOnly = true;
								spcontentType.Update();
							}
						}
						catch
						{
						}
					}
				}
			}
			catch (Exception arg)
			{
				LogHelper.LogInfo("SPS2007MigrationCore.DeleteExtraFieldsFromDefaultCT() Exception occured while deleting extra fields of list : {1} site url : {0} Exception: {2}", new object[]
				{
					siteUrl,
					strListName,
					arg
				});
			}
			finally
			{
				DeployerHelpers.DisposeWeb(spceWeb);
			}
		}

		/// <summary>
		/// Builds a name by replacing each character whose UrlEncodeUnicode form is "%20", "%27" or
		/// "%2e" with "_x0020_", "x0027" or "._x002E" respectively. All other characters are copied
		/// unchanged. Null or empty input returns null.
		/// </summary>
		private string EncodeFieldName(string name)
		{
			if (!string.IsNullOrEmpty(name))
			{
				StringBuilder stringBuilder = new StringBuilder();
				for (int i = 0; i < name.Length; i++)
				{
					char c = name[i];
					string a = HttpUtility.UrlEncodeUnicode(c.ToString());
					if (!(a == "%20"))
					{
						if (!(a == "%27"))
						{
							if (!(a == "%2e"))
							{
								stringBuilder.Append(c);
							}
							else
							{
								stringBuilder.Append("._x002E");
							}
						}
						else
						{
							stringBuilder.Append("x0027");
						}
					}
					else
					{
						stringBuilder.Append("_x0020_");
					}
				}
				return stringBuilder.ToString();
			}
			return null;
		}
	}
}
