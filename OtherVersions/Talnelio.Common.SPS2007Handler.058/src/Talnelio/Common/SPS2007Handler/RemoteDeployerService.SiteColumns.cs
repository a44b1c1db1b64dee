/*
 * Serves the site-column side of the remote deployer. It opens SharePoint webs from a URL, reads
 * their fields and content types out as data objects, compares incoming column definitions with
 * fields already on the web and its parents, and creates the remaining ones from their schema XML.
 * GetSiteColumnsToAdd filters and renames the incoming columns and records each rename in the
 * shared renamedSiteCollections list, which GetRenamedColumnsInfo returns afterwards, so it is
 * meant to be called first. CreateSiteColumns then adds the filtered columns and returns the
 * fields as SharePoint stored them. Most failures are logged and rethrown as a FaultException for
 * the service caller, while GetSiteColumns answers with an empty array instead.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Talnelio.Common;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.Common.SPS2007Handler.WebParts;
using WebPart = System.Web.UI.WebControls.WebParts.WebPart;

namespace Talnelio.Common.SPS2007Handler
{
	public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
	{
		/// <summary>
		/// Runs the post-fill step for each web part that has a created instance in the map. The
		/// mapping's Fixer id builds a fixer, which adjusts the instance's properties using the
		/// page context. Web parts are skipped when they have no instance, no fixer id, or an id
		/// that yields no fixer.
		/// </summary>
		private static void ApplyWebPartFixes(IEnumerable<TzSPWebPart> webParts,
											  PageContext context,
											  SPFile file,
											  Dictionary<TzSPWebPart, WebPart> instances)
		{
			// A null or empty map means no instance was created, so nothing is fixed.
			if (instances != null && instances.Count > 0)
			{
				foreach (TzSPWebPart webPart in webParts)
				{
					WebPart instance; 
					if (instances.TryGetValue(webPart, out instance))
					{
						string id = webPart.Mapping.Fixer;

						if (!string.IsNullOrEmpty(id))
						{
							// Errors are caught per web part, so a failing fixer is logged with
							// the page URL and the loop goes on with the rest.
							try
							{
							    "Post filling webpart : {0} ({1})".LogInfo(instance.Title, id);

								IFullWebPartFixer fixer = id.CreateFullWebPartFixer();

								if (fixer != null)
								    fixer.PostFixWebPartProperties(context, webPart, instance);
							}
							catch (Exception ex)
							{
								Log.WriteLine(LogLevel.Error,
											  "Post fill of webpart {0} at {1} with fixer {2} raised exception: {3}",
											  "WebParts",
											  instance.Title,
											  file.Url,
											  id,
											  ex);
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Returns true once the web opens, even if the page does not exist and nothing is removed.
		/// It returns false only when an exception is raised and logged.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public bool RemoveExistingWebParts(string siteUrl, string pageUrl)
		{
			"Removing all web parts on: {0}".LogInfo(pageUrl);

			try
			{
				using (SPWeb web = siteUrl.OpenWebByUrl())
				{
					SPFile file = web.GetFile(pageUrl);

					if (file != null && file.Exists)
					{
						using (SPLimitedWebPartManager mgr = web.GetLimitedWebPartManager(pageUrl, PersonalizationScope.Shared))
						{
							try
							{
								mgr.RemoveDataFormWebParts();
								web.Update();
							}
							finally
							{
								// The manager's own Web is disposed in finally so it is released
								// even if removal fails; the using block then disposes the manager
								// itself.
								mgr.Web.Dispose();
							}
						}
					}
				}

				return true;
			}
			catch (Exception exc)
			{
			   "Failed removing all web parts on: {0} - {1}".LogInfo(pageUrl, exc);
			}

			return false;
		}
		/// <summary>
		/// Builds a fixer only to read its flag. An empty id, or an id that yields no fixer, counts
		/// as not needing HTTP context.
		/// </summary>
		private static bool NeedsHttpContext(string fixerId)
		{
			if (!string.IsNullOrEmpty(fixerId))
			{
				IFullWebPartFixer fixer = fixerId.CreateFullWebPartFixer();

				if (fixer != null)
					return fixer.RequiresHttpContext;
			}

			return false;
		}
		/// <summary>
		/// Same pattern as NeedsHttpContext, but it reads whether the fixer needs browser
		/// information.
		/// </summary>
		private static bool NeedsBrowserInfo(string fixerId)
		{
			if (!string.IsNullOrEmpty(fixerId))
			{
				IFullWebPartFixer fixer = fixerId.CreateFullWebPartFixer();

				if (fixer != null)
					return fixer.RequiresBrowserInformation;
			}

			return false;
		}
		/// <summary>
		/// return all columns in given url type  SPFieldData   
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public SPFieldData[] GetSiteColumns(string siteUrl)
		{
			// Declared outside try so the finally block can reach the web that was opened.
			SPWeb web = null;

			try
			{
				if (string.IsNullOrEmpty(siteUrl))
					throw new ArgumentOutOfRangeException("siteUrl");

				web = siteUrl.OpenWebByUrl();

				if (web == null)
					throw new NullReferenceException(string.Format("Site not found: {0}", siteUrl));

				// AvailableFields covers the fields of this web and of the webs above it, not only
				// those defined here.
				return DataUtils.CreateSPFieldDatasFromSPFields(web.AvailableFields).ToArray();
			}
			catch (Exception exc)
			{
				"Failed getting site columns: {0} - {1}".LogInfo(siteUrl,
																 exc);

				// Unlike the other operations, a failure here is answered with an empty array
				// instead of a fault, so an error looks like a site with no columns.
				return Collection.EmptyArray<SPFieldData>.Instance;
			}
			finally
            {
                web.DisposeWeb();
            }
		}
		/// <summary>
		/// Returns a new array of the renames recorded by the latest GetSiteColumnsToAdd call, or
		/// an empty array while the list is null.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public RenamedSiteCol[] GetRenamedColumnsInfo()
        {
            if (renamedSiteCollections != null)
                return renamedSiteCollections.ToArray();

            return new RenamedSiteCol[0];
        }
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)] 
		public SPFieldData[] GetSiteColumnsToAdd(string siteUrl,
												 SPFieldData[] siteColumns)
		{
			SPWeb web = null;

			try
			{
				if (string.IsNullOrEmpty(siteUrl))
					throw new ArgumentOutOfRangeException("siteUrl");

				web = siteUrl.OpenWebByUrl();

				if (web == null)
					throw new NullReferenceException(string.Format("Site not found: {0}",
																   siteUrl));

				List<SPFieldData> da = new List<SPFieldData>(0);

				// The rename list is rebuilt on each call, so renames from earlier calls are
				// dropped.
				renamedSiteCollections = new List<RenamedSiteCol>();

				for (int i = 0; i < siteColumns.Length; i++)
				{
					SPFieldData fieDat = siteColumns[i];

					RenamedSiteCol rs = new RenamedSiteCol();

					// Walks from the target web up through ParentWeb until the root's null parent
					// ends the loop, checking each level for a field with the incoming internal
					// name.
					SPWeb mps = web;

					bool flag = false;

					do
					{
						if (mps.Fields.ContainsField(fieDat.InternalName))
						{
							SPField field;

							// GetFieldByInternalName throws when no field has that internal name;
							// GetField then looks the name up as a title or internal name.
							try
							{
							    field = mps.Fields.GetFieldByInternalName(fieDat.InternalName);
							}
							catch
							{
								field = mps.Fields.GetField(fieDat.InternalName);
							}

							XmlDocument xmel = new XmlDocument();
							// Without a resolver the schema XML cannot load external DTDs or
							// entities.
							xmel.XmlResolver = null;
                            xmel.LoadXml(fieDat.SchemaXml);
							// A field with the same type and same title counts as already present.
							// Flag is set and break leaves the parent walk, so the column is
							// neither renamed nor returned. The schema must carry a Type
							// attribute, or the lookup throws and the whole call faults.
							if (field.TypeAsString.Equals(xmel.DocumentElement.Attributes["Type"].Value))
							{
								if (field.Title.Equals(fieDat.Title))
								{
									flag = true;

									if (flag)
										break;
								}
							}

							// A column already renamed from this internal name with the same type
							// also sets flag. This break only leaves the foreach, so the rename
							// below still runs and the walk continues.
							foreach (RenamedSiteCol rsola in renamedSiteCollections)
							{
								if (rsola.OldName.Equals(fieDat.InternalName))
								{
									if (field.TypeAsString.Equals(rsola.DataType))
									{
										flag = true;

										if (flag)
										    break;
									}
								}
							}

							rs.OldName = fieDat.InternalName;

							// On a title clash, a number is appended until the name is not among
							// the new names recorded so far. The suffix accumulates: 'Status'
							// becomes 'Status1', and if that is taken, 'Status12'.
							if (field.Title.Equals(fieDat.Title))
							{
								int x = 0;

								do
								{
									x++;

									fieDat.Title = string.Concat(fieDat.Title, x.ToString());
								}
								while (IsNewNameTaken(fieDat.Title));
							}

							rs.NewName = fieDat.Title;

							rs.DataType = fieDat.TypeAsString;

							renamedSiteCollections.Add(rs);

							// The schema's DisplayName, plus StaticName and Name where present,
							// take the new title, and the internal name follows it, so the column
							// will be created under the new name.
							xmel.DocumentElement.Attributes["DisplayName"].Value = fieDat.Title;
							
							if (xmel.DocumentElement.Attributes["StaticName"] != null)
								xmel.DocumentElement.Attributes["StaticName"].Value = fieDat.Title;

							if (xmel.DocumentElement.Attributes["Name"] != null)
								xmel.DocumentElement.Attributes["Name"].Value = fieDat.Title;

							fieDat.InternalName = fieDat.Title;

							fieDat.SchemaXml = xmel.InnerXml;
						}

						mps = mps.ParentWeb;
					}
					while (mps != null);

					// Only columns whose walk never set flag are kept in the returned array.
					if (!flag)
						da.Add(fieDat);
				}

				siteColumns = da.ToArray();
			}
			catch (Exception exc)
			{
				"Failed getting site columns: {0} - {1}".LogInfo(siteUrl,
																 exc);

				throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
			}
			finally
            {
                web.DisposeWeb();
            }

			return siteColumns;
		}
		/// <summary>
		/// Scans the renames recorded so far in this call; string.Equals makes the match exact and
		/// case-sensitive.
		/// </summary>
		private bool IsNewNameTaken(string name)
		{
			foreach (RenamedSiteCol renamed in renamedSiteCollections)
			{
				if (renamed.NewName.Equals(name))
					return true;
			}

			return false;
		}
		/// <summary>
		/// Checks the given web, then recurses through each parent. It returns true only where a
		/// field with this internal name also has a title exactly equal to it. Any exception is
		/// logged and ends in false.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public bool CheckFieldNameExistsInCurrentAndParentSite(SPWeb web,
															   string fieldName)
		{
			bool flag = default(bool);
			try
			{
				if (web.Fields.ContainsField(fieldName))
				{
					if (web.Fields.GetFieldByInternalName(fieldName).Title.Equals(fieldName))
					{
						LogHelper.LogWithLevel(LogLevel.Verbose,
											   "Field : '{0}' at site: {1} was found",
											   fieldName,
											   web.Url);

						flag =  true;

						return flag;
					}
				}

				web = web.ParentWeb;

				if (web != null)
				{
					return CheckFieldNameExistsInCurrentAndParentSite(web,
																	  fieldName);
				}
			}
			catch (Exception exc)
			{
				if (web != null)
				{
					"Failed checking field exists: {0} ({1}) - {2}".LogInfo(fieldName,
																			web.Url,
																			exc);
				}
				else
				{
					"Failed checking field exists: {0} - {1}".LogInfo(fieldName,
																	  exc);
				}
			}

			return false;
		}
		/// <summary>
		/// plugin site columns
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public SPFieldData[] CreateSiteColumns(string siteUrl,
											   SPFieldData[] siteColumnsToAdd)
		{
			SPFieldData[] siteColumns = null;
			SPWeb web = null;
			List<SPFieldData> ra;

			try
			{
				using (SPSite site = new SPSite(siteUrl))
				{
					using (SPWeb cel = web = site.OpenWeb())
					{
						if (web == null)
							throw new NullReferenceException(string.Format("Site not found: {0}",
																		   siteUrl));

						ra = new List<SPFieldData>(siteColumnsToAdd.Length);

						for (int i = 0; i < siteColumnsToAdd.Length; i++)
						{
							SPFieldData colu = siteColumnsToAdd[i];

							string fieldId = string.Empty;

							"Processing column: {0} - {1}".LogInfo(colu.Title,
																   siteUrl);

							try
							{
								// External data columns are skipped and never appear in the
								// result.
								if (!colu.TypeAsString.Equals("ExternalDataColumn"))
								{
									// Columns whose name exists with a matching title on this web
									// or a parent are skipped, so the result holds only columns
									// created here.
									if (!CheckFieldNameExistsInCurrentAndParentSite(web, colu.InternalName))
									{
										XmlDocument xnor = new XmlDocument();
										xnor.XmlResolver = null;
										xnor.LoadXml(colu.SchemaXml);

										if (xnor.DocumentElement != null)
										{
											// The ID is removed so SharePoint assigns a new one
											// when the field is added.
											xnor.DocumentElement.RemoveAttribute("ID");

											try
											{
												// When the internal name is already available,
												// suffixes are tried from 1 until InternalName plus
												// the number is free. For example, with 'Region' and
												// 'Region1' taken, the loop stops at j = 2 and the
												// clone's DisplayName becomes 'Region2'. Only
												// DisplayName changes in the clone.
												if (web.AvailableFields.ContainsField(colu.InternalName))
												{
													int j = 0;

													bool flag = true;

													string cloneSchemaFieldAsXmlString = string.Empty;

													while (flag)
													{
														j++;

														string wloc = colu.InternalName + j.ToString();

														if (!web.AvailableFields.ContainsField(wloc))
															flag = false;

														cloneSchemaFieldAsXmlString = ContentTypeUtils.ReplaceXmlAttributeValue(xnor.InnerXml,
																															   "DisplayName",
																															   wloc);
													}

													// AddFieldAsXml returns the internal name SharePoint
													// gave the field, which is used for the lookup
													// below.
													fieldId = web.Fields.AddFieldAsXml(cloneSchemaFieldAsXmlString);
													colu.SchemaXml = cloneSchemaFieldAsXmlString;
												}
												else
												{
													fieldId = web.Fields.AddFieldAsXml(xnor.InnerXml);
												}
											}
											catch (Exception)
											{
												try
												{
													"Failed creating column: {0} ({1} - Hidden: {2} - Sealed: {3} - ReadOnly {4}) at site: {5} - Trying fallback method".LogInfo(colu.Title,
																																											    colu.TypeAsString,
																																											    colu.Hidden,
																																											    colu.Sealed,
																																											    colu.ReadOnlyField,
																																											    siteUrl);

													// The retry drops MaxLength from the original
													// schema, not from the renamed clone. If it fails
													// too, fieldId stays empty and the column is left
													// out of the result.
													xnor.DocumentElement.RemoveAttribute("MaxLength");

													fieldId = web.Fields.AddFieldAsXml(xnor.InnerXml);

													"Column created with fallback method: {0}".LogInfo(colu.Title);
												}
												catch (Exception exc1)
												{
													"Failed creating column even with fallback method: {0} ({1} - Hidden: {2} - Sealed: {3} - ReadOnly: {4} at site: {5} - {6})".LogInfo(colu.Title,
																																													      colu.TypeAsString,
																																													      colu.Hidden,
																																													      colu.Sealed,
																																													      colu.ReadOnlyField,
																																													      siteUrl,
																																													      exc1);
												}
											}
										}

										if (!fieldId.Equals(string.Empty))
										{
										    SPField fieldByInternalName = web.Fields.GetFieldByInternalName(fieldId);
											try
											{
												// The caller's data object takes the created field's
												// internal name before its other values are copied
												// onto the field.
												colu.InternalName = fieldByInternalName.InternalName;

												DataUtils.UpdateSPFieldFromSPFieldData(fieldByInternalName,
																						   colu);

												fieldByInternalName.Update();
											}
											catch (Exception exc)
											{
												"Failed updating fields: {0} - {1}".LogInfo(fieldId,
																							exc);
											}

											// Sealed is written in a separate update on a freshly
											// fetched field, but only when it still differs from
											// the requested value.
											if (fieldByInternalName.Sealed != colu.Sealed)
											{
												fieldByInternalName = web.Fields.GetFieldByInternalName(fieldId);
												try
												{
													fieldByInternalName.Sealed = colu.Sealed;
													fieldByInternalName.Update();
												}
												catch (Exception exc)
												{
													"Failed updating fields: {0} - {1}".LogInfo(fieldId,
																								exc);
												}
											}

											"Field added successfully: {0}".LogInfo(fieldByInternalName.Type);

											// The result entry is rebuilt from the stored field,
											// so it carries the values SharePoint actually kept.
											ra.Add(DataUtils.CreateSPFieldDataFromSPField(fieldByInternalName));

											"Column refreshed after creating: {0}".LogInfo(colu.Title);
										}
									}
								}
							}
							catch (Exception exc)
							{
								"Failed creating column: {0} ({1} - Hidden: {2} - Sealed: {3} - ReadOnly: {4}) at site: {5} - {6}".LogInfo(colu.Title,
																																		   colu.TypeAsString,
																																		   colu.Hidden,
																																		   colu.Sealed,
																																		   colu.ReadOnlyField,
																																		   siteUrl,
																																		   exc);
							}
						}

						siteColumns = ra.ToArray();
					}
				}
			}
			catch (Exception exc)
			{
				"Failed creating site columns: {0} - {1}".LogInfo(siteUrl,
																  exc);

				throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
			}
			finally
            {
                web.DisposeWeb();

				ra = null;
            }

			return siteColumns;
		}
		/// <summary>
		/// Returns all content types available at the web, including those inherited from parent
		/// webs, as data objects. Any failure, including an empty URL, is logged and rethrown as a
		/// fault.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public GetContentTypesResponse GetSiteContentTypes(GetSiteContentTypesRequest request)
		{
			GetContentTypesResponse response = null;
			SPWeb web = null;

			try
			{
				if (string.IsNullOrEmpty(request.Url))
					throw new ArgumentOutOfRangeException("request.Url");

				web = request.Url.OpenWebByUrl();

				if (web == null)
					throw new InvalidOperationException(string.Format("Failed opening web: {0}", request.Url));

				"Getting content type collection @ '{0}'".LogInfo(request.Url);

				response = new GetContentTypesResponse() { ContentTypes = web.AvailableContentTypes.CreateSPContentTypeDatasFromSPContentTypes() };

				"Got content type collection @ '{0}'".LogInfo(request.Url);

				return response;
			}
			catch (Exception exc)
			{
				"Failed getting content type collection @ '{0}' - {1}".LogInfo(request.Url,
																			   exc);

				throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
			}
			finally
            {
                web.DisposeWeb();

				response = null;
            }
		}
	}
}
