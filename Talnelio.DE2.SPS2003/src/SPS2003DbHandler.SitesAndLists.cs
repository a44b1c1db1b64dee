/*
 * Rebuilds the in-memory tree of sites and lists from database rows. LoadSite turns one
 * sites-table row into a site object, applies its serialized extra data and registers it by id,
 * then recurses into its subsite rows and calls LoadList for each list row whose area id matches.
 * LoadList decodes a list row and its extra data the same way, creates the list through
 * SPS2003List.CreateList, registers it and hands each matching folder row to LoadFolder. The
 * sites, lists and folders tables are each queried on first need and cached in data set fields
 * that every recursive call shares, while _idToSite and _idToList collect the loaded items by id.
 * A failing subsite, list or folder is written to the failed-items execution report and the log,
 * loading continues, and a stop signal on the thread's command ends the child loops early.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Web;
using System.Linq;
using System.Text;
using System.Xml;
using Microsoft.Win32;

using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.Db;
using Talnelio.Common.Db.SqlOM;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.Common.SPS2007Handler.RssSettings;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.Common;
using Talnelio.DE2.DataAccess;
using Talnelio.DE2.FileSystem;
using Talnelio.DE2.SPS2003.MetaData;
using System.Linq.Expressions;

namespace Talnelio.DE2.SPS2003
{
	public partial class SPS2003DbHandler : InfoStoreDbHandler, IItemContainer
	{
		#region Methods

		/// <summary>
		/// Builds one site from siteRow and then, depth first, its whole subtree of subsites, lists
		/// and folders. numFilesDone is passed by reference through every nested LoadSite, LoadList
		/// and LoadFolder call, so one running count survives the recursion; numTotalFiles is only
		/// handed down. parent is dereferenced when the row has no root site uid and, for an area
		/// row, is cast to SPS2003Area.
		/// </summary>
		private SPS2003Site LoadSite(DataRow siteRow, SPS2003Site parent, SPS2003VirtualServer server, int numTotalFiles, ref int numFilesDone)
		{
			SPS2003Site site;
			// int.Parse and new Guid throw on a malformed or DBNull id or uid. That exception
			// leaves LoadSite, and for a subsite the caller's per-subsite catch below records it
			// with the row's URL.
			int siteId = int.Parse(siteRow[_siteIdColumn.ColumnName].ToString());
			string siteUrl = siteRow[_siteUrlColumn.ColumnName].ToString();
			string siteName = siteRow[_siteNameColumn.ColumnName].ToString();
			string title = siteRow[_siteTitleColumn.ColumnName].ToString();
			string description = siteRow[_siteDescriptionColumn.ColumnName].ToString();
			Guid siteUid = new Guid(siteRow[_siteUidColumn.ColumnName].ToString());
			string deploySourceId = siteRow[_siteDeploySourceColumn.ColumnName].ToString();
			bool isPortalSite = ConvertToBool(siteRow[_siteIsPortalSiteColumn.ColumnName]);
			string templateName = siteRow[_siteTemplateColumn.ColumnName].ToString();
			// templateId starts out as the site uid and only reaches the SPS2003GlobalSiteTemplate
			// constructor; the numeric templateId2 from extra data is what becomes
			// site.TemplateId.
			Guid templateId = siteUid;
			// A DBNull language column gives -1 as the locale id. That value is then passed
			// unchanged to GetLanguageById and GetSiteTemplateByName.
			int localeId = (siteRow[_siteLanguageIdColumn.ColumnName] == DBNull.Value) ? -1 : int.Parse(siteRow[_siteLanguageIdColumn.ColumnName].ToString());
			string ownerId = siteRow[_siteOwnerColumn.ColumnName].ToString();
			List<SecurityRole> _globalSiteTemplates = null;
			Guid webId = Guid.Empty;
			SPS2003SiteTemplate siteTemplate;
			SPS2003Language siteLanguage;
			string associateOwnerGroup = null;
			string associateMemberGroup = null;
			string associateVisitorGroup = null;
			string createdAssociateGroups = null;
			string associateGroups = null;
			string deploySource = null;
			string extraTemplateName = null;
			string bCMCType = string.Empty;
			bool inheritNavigation = false;
			bool inheritCurrentNavigations = false;
			bool onQuickLaunch = false;
			bool onTopNavigationBar = false;
			bool highGlobal = false;
			bool highCurrent = false;
			bool globalIncludeSubSites = false;
			bool globalIncludePages = false;
			bool currentIncludeSubsites = false;
			bool currentIncludePages = false;
			ushort timeZone = 0;
			string QuickLaunch = string.Empty;
			string TopNav = string.Empty;
			Hashtable globalExcludedUrls = new Hashtable();
			Hashtable currentExcludedUrls = new Hashtable();
			int configurationId = 0;
			int extraLocaleId = 0;
			bool isSpsPortalArea = false;
			string welcomePageUrl = "";
			bool isPublishingActivated = false;
			bool isPublishingInfrastructureActivated = false;
			int templateId2 = 0;
			Dictionary<string, string> propertyBag = null;
			// Starts as an empty instance, so its values are used when the extra data column is
			// missing or DBNull.
			SPS2003SiteExtraData extraData = new SPS2003SiteExtraData();
			// Any exception while decoding or copying extra data is swallowed by the empty catch
			// below, and the defaults declared above stay in effect.
			try
			{
				if (_siteExtraDataColumn != null
				&& siteRow[_siteExtraDataColumn.ColumnName] != DBNull.Value)
				{
					try
					{
						// The column holds UTF-8 bytes of XML. An SPS2003 store deserializes them
						// as SPS2003SiteExtraData; any other store type first renames the type
						// name in the text so the same bytes deserialize as SPS2007SiteExtraData,
						// which the type check below relies on.
						string xmlString = System.Text.Encoding.UTF8.GetString((byte[])siteRow[_siteExtraDataColumn.ColumnName]);
						if (base._infoStore.InfoStoreType == InfoStoreType.SPS2003)
						{
							extraData = Utils.DeserializeFromXml<SPS2003SiteExtraData>(xmlString);
						}
						else
						{
							// string.Replace changes every occurrence of the text, not only the
							// root element name.
							xmlString = xmlString.Replace("SPS2003SiteExtraData", "SPS2007SiteExtraData");
							extraData = Utils.DeserializeFromXml<SPS2007SiteExtraData>(xmlString);
						}
					}
					catch
					{
						// If XML parsing fails, the same bytes are read as binary serialized data.
						// The "as" casts give null when the payload is of another type.
						Log.WriteLine(LogLevel.Warning, LogName, "Failed deserializing extradata of Site from Xml");

						// backward compatibility.
						byte[] boxForDeserializing = siteRow[_siteExtraDataColumn.ColumnName] as byte[];
						if (base._infoStore.InfoStoreType == InfoStoreType.SPS2003)
						{
							extraData = Utils.DeserializeBinary(boxForDeserializing) as SPS2003SiteExtraData;
						}
						else
						{
							extraData = Utils.DeserializeBinary(boxForDeserializing) as SPS2007SiteExtraData;
						}
					}

					// A null result here skips every copy, so all locals keep their defaults.
					if (extraData != null)
					{
						templateId2 = extraData.TemplateID;
						extraLocaleId = extraData.LocaleID;
						configurationId = extraData.ConfigurationId;

						// Associate groups, navigation flags, excluded URLs, property bag, quick
						// launch and top navigation exist only on SPS2007SiteExtraData. For the
						// base type, only the source store type is taken from this branch.
						if (extraData is SPS2007SiteExtraData)
						{
							associateOwnerGroup = ((SPS2007SiteExtraData)extraData).AssociateOwnerGroup;
							associateMemberGroup = ((SPS2007SiteExtraData)extraData).AssociateMemberGroup;
							associateVisitorGroup = ((SPS2007SiteExtraData)extraData).AssociateVisitorGroup;
							createdAssociateGroups = ((SPS2007SiteExtraData)extraData).CreatedAssociateGroups;
							associateGroups = ((SPS2007SiteExtraData)extraData).AssociateGroups;
							deploySource = (extraData as SPS2007SiteExtraData).SourceInfoStoreType;
							inheritNavigation = ((SPS2007SiteExtraData)extraData).InheritNavigation;
							inheritCurrentNavigations = ((SPS2007SiteExtraData)extraData).InheritCurrentNavigation;
							onQuickLaunch = ((SPS2007SiteExtraData)extraData).OnQuickLaunch;
							onTopNavigationBar = ((SPS2007SiteExtraData)extraData).OnTopNavigationBar;
							highGlobal = ((SPS2007SiteExtraData)extraData).IncludeSubSiteNavigation;
							highCurrent = ((SPS2007SiteExtraData)extraData).IncludePageNavigation;
							globalIncludeSubSites = ((SPS2007SiteExtraData)extraData).GlobalIncludeSubSites;
							globalIncludePages = ((SPS2007SiteExtraData)extraData).GlobalIncludePages;
							currentIncludeSubsites = ((SPS2007SiteExtraData)extraData).CurrentIncludeSubsites;
							currentIncludePages = ((SPS2007SiteExtraData)extraData).CurrentIncludePages;
							globalExcludedUrls = ((SPS2007SiteExtraData)extraData).ExcludedUrlsWithGuid;
							currentExcludedUrls = ((SPS2007SiteExtraData)extraData).ExcludedCurrentNavUrlsWithGuid;
							propertyBag = ((SPS2007SiteExtraData)extraData).PropertyBag;
							QuickLaunch = ((SPS2007SiteExtraData)extraData).QuickLaunch;
							TopNav = ((SPS2007SiteExtraData)extraData).TopNavigationBar;
						}
						else
						{
							deploySource = extraData.SourceInfoStoreType;
						}

						bCMCType = extraData.SourceSiteCustomMetaData;
						isSpsPortalArea = extraData.IsSPS2003PortalArea;
						welcomePageUrl = extraData.WelcomePageUrl;
						timeZone = extraData.TimeZone;
						extraTemplateName = extraData.TemplateName;
						isPublishingActivated = extraData.IsPublishingActivated;
						isPublishingInfrastructureActivated = extraData.IsPublishingInfrastructureActivated;
						// Roles are kept for AddItemSecurityRole only when the list is non-empty,
						// while SetRolesContext below runs for any non-null list.
						if (extraData.Roles != null && extraData.Roles.Count > 0)
						{
							_globalSiteTemplates = extraData.Roles;
						}
						webId = extraData.WebId;
					}
				}
			}
			catch { }

			// Language and template are looked up from the row's locale id, which may be -1;
			// extraLocaleId from extra data is used later only for site.Locale.
			siteLanguage = ((SPS2003InfoStore)_infoStore).GetLanguageById(localeId);
			siteTemplate = ((SPS2003InfoStore)_infoStore).GetSiteTemplateByName(templateName, isPortalSite, localeId);

			// The type column holds a short class name that picks the concrete site class. For
			// example, "SPS2003Wss" builds an SPS2003Wss under parent, and any unlisted value
			// throws DEUnexpectedException.
			string siteEtypeValue = siteRow[_siteTypeColumn.ColumnName].ToString();
			if (siteEtypeValue == typeof(SPS2003HomeArea).Name)
			{
				// Home areas and areas get the template assigned after construction, root and
				// ordinary WSS sites take it as a constructor argument, and global site templates
				// receive no siteTemplate at all.
				site = new SPS2003HomeArea(siteName, title, (SPS2003InfoStore)_infoStore, siteUrl, siteUid, null, null, server, siteLanguage);
				site.Template = siteTemplate;
			}
			else if (siteEtypeValue == typeof(SPS2003RootWss).Name)
			{
				site = new SPS2003RootWss((SPS2003InfoStore)_infoStore, server, siteUrl, siteName, title, description, siteUid, siteLanguage, siteTemplate);
			}
			else if (siteEtypeValue == typeof(SPS2003Area).Name)
			{
				// The cast throws InvalidCastException unless parent is an SPS2003Area (or null).
				site = new SPS2003Area((SPS2003Area)parent, siteLanguage, siteUrl, siteName, title, siteUid);
				site.Template = siteTemplate;
			}
			else if (siteEtypeValue == typeof(SPS2003Wss).Name)
			{
				site = new SPS2003Wss((SPS2003InfoStore)_infoStore, parent, siteUrl, siteName, title, description, siteUid, siteLanguage, siteTemplate);
			}
			else if (siteEtypeValue == typeof(SPS2003GlobalSiteTemplate).Name)
			{
				site = new SPS2003GlobalSiteTemplate(
					(SPS2003InfoStore)_infoStore,
					((SPS2003InfoStore)_infoStore).SiteTemplateRepository,
					siteUrl,
					siteName,
					title,
					description,
					siteUid,
					templateId,
					templateId2,
					configurationId,
					localeId);
			}
			else
			{
				throw new DEUnexpectedException();
			}

			// The roles read from extra data get the new site as their context before they are
			// attached to the site's security below.
			if (extraData.Roles != null)
			{
				extraData.SetRolesContext(site);
			}

			if (extraData.WelcomePageWebParts != null && extraData.WelcomePageWebParts.Count > 0)
			{
				site.AddWelcomePageWebParts(extraData.WelcomePageWebParts);
			}

			if (_globalSiteTemplates != null)
			{
				_infoStore.InfoStoreSecurity.AddItemSecurityRole(site, _globalSiteTemplates);
			}

			site.SourceSiteCustomMetaData = bCMCType;
			site.IsSPS2003PortalArea = isSpsPortalArea;
			site.WelcomePageUrl = welcomePageUrl;
			site.IsPublishingActivated = isPublishingActivated;
			site.IsPublishingInfrastructureActivated = isPublishingInfrastructureActivated;
			if (propertyBag != null && propertyBag.Count > 0)
			{
				site.PropertyBag = propertyBag;
			}

			// The id must be set before registration and before the selects below, which find
			// child sites and lists by this id.
			site.Id = siteId;
			// Registers the site under its database id so later lookups by id find it, including
			// while its own children are being loaded.
			_idToSite.Add(siteId, site);
			site.TemplateId = templateId2;
			site.TimeZone = timeZone;
			site.InheritNavigation = inheritNavigation;
			site.OnTopNavigationBar = onTopNavigationBar;
			site.OnQuickLaunch = onQuickLaunch;
			site.InheritCurrentNavigation = inheritCurrentNavigations;
			// Locale comes from extraLocaleId, which stays 0 when there is no extra data;
			// siteLanguage from the row's column was used only for construction.
			site.Locale = ((SPS2003InfoStore)_infoStore).GetLanguageById(extraLocaleId);
			site.QuickLaunch = QuickLaunch;
			site.TopNavigationBar = TopNav;
			site.IncludePageNavigation = highCurrent;
			site.IncludeSubSiteNavigation = highGlobal;
			site.GlobalIncludeSubSites = globalIncludeSubSites;
			site.GlobalIncludePages = globalIncludePages;
			site.CurrentIncludeSubsites = currentIncludeSubsites;
			site.CurrentIncludePages = currentIncludePages;
			site.ExcludedUrlsWithGuid = globalExcludedUrls;
			site.ExcludedCurrentNavUrlsWithGuid = currentExcludedUrls;
			// WebID and TemplateName are overwritten only when extra data supplied a non-empty
			// value, so the values set by the constructor survive otherwise.
			if (webId != Guid.Empty)
			{
				site.WebID = webId;
			}
			if (!string.IsNullOrEmpty(extraTemplateName))
			{
				site.TemplateName = extraTemplateName;
			}

			site.SiteDbName = siteRow[_siteDbNameColumn.ColumnName].ToString();

			// A non-zero deleted flag marks the site as deleted, but the site is still built and
			// registered and its children are still loaded.
			if (int.Parse(siteRow[_siteIsDeletedColumn.ColumnName].ToString()) != 0)
			{
				base.MarkItemAsDeleted(site);
			}

			// Without its own root site uid, the site takes RootSiteId from the root of its
			// parent's chain, which requires a non-null parent.
			if (siteRow[_siteRootSiteUidColumn.ColumnName] != System.DBNull.Value)
			{
				site.RootSiteId = new Guid(siteRow[_siteRootSiteUidColumn.ColumnName].ToString());
			}
			else
			{
				site.RootSiteId = parent.GetRootSite().RootSiteId;
			}

			LoadItemSecurityEntityAdditionalData(site);

			// The owner is resolved by name through InfoStoreSecurity and cast to SPUser. An empty
			// owner column leaves Owner unset.
			if (!String.IsNullOrEmpty(ownerId))
			{
				site.Owner = (SPUser)_infoStore.InfoStoreSecurity.GetItemSecurityEntityByName(site, ownerId);
			}

			// The associate group strings stay null unless the extra data was
			// SPS2007SiteExtraData. For stores other than SPS2003, the navigation flags are also
			// assigned through the SPS2003Wss-typed properties.
			if (site is SPS2003Wss)
			{

				((SPS2003Wss)site).AssociateMemberGroup = associateMemberGroup;
				((SPS2003Wss)site).AssociateOwnerGroup = associateOwnerGroup;
				((SPS2003Wss)site).AssociateVisitorGroup = associateVisitorGroup;
				((SPS2003Wss)site).CreatedAssociateGroups = createdAssociateGroups;
				((SPS2003Wss)site).AssociateGroups = associateGroups;
				if (site.InfoStore.InfoStoreType != InfoStoreType.SPS2003)
				{
					((SPS2003Wss)site).InheritNavigation = inheritNavigation;
					((SPS2003Wss)site).OnQuickLaunch = onQuickLaunch;
					((SPS2003Wss)site).OnTopNavigationBar = onTopNavigationBar;
				}
			}

			// A deploy source needs both a non-null source id column and a source store type from
			// extra data. The Source-location store of that type is indexed by deploySourceId, and
			// a null result leaves DeploySource unset.
			if (siteRow[_siteDeploySourceColumn.ColumnName] != DBNull.Value)
			{
				if (!String.IsNullOrEmpty(deploySource))
				{
					InfoItem infoItem = _infoStore.InfoProject.GetInfoStoreByType(deploySource, InfoStoreLocation.Source)[deploySourceId];
					if (infoItem != null)
					{
						site.DeploySource = infoItem;
					}
				}
			}

			// The command running on this thread, or null. It is read once and used for stop
			// checks and progress in the subsite loop below.
			Command command = CommandManager.ThreadCommand;
			// A WSS whose template name matched no known template falls back to a custom template
			// looked up on its root site. That root is cast to SPS2003RootWss.
			if (siteTemplate == null && (site is SPS2003Wss) && templateName.Length > 0)
			{
				site.Template = ((SPS2003RootWss)site.GetRootSite()).GetCustomSiteTemplate(templateName);
			}

			try
			{
				// Only root WSS sites load their own site templates here. A failure is reported
				// and logged but does not stop the site from loading.
				if (site is SPS2003RootWss)
				{
					LoadSiteTemplates(site.Id, site as SPS2003RootWss);
				}
			}
			catch (Exception e)
			{
				_failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading site templates for '{0}' ({1})", parent.DisplayName, parent.Url);
				Log.WriteLine(LogLevel.Failure, LogName, "ConcreteLoad: Failed loading site templates for '{0}' ({1}) from DB", parent.DisplayName, parent.Url, e);
			}

			// Site columns and content types are loaded only for WSS sites, and only when
			// _sitesColumnsTable is set.
			if (site is SPS2003Wss)
			{
				if (_sitesColumnsTable != null)
				{
					string expression = String.Format("SiteID = {0}", site.Id);
					// DataTable.Select returns an empty array when nothing matches, so a site
					// without column rows still gets an empty set with Id -1.
					DataRow[] fieldRows = _dsSitesToSiteColumns.Tables[0].Select(expression);
					if (fieldRows != null)
					{
						InfoItemPropertySet set = new InfoItemPropertySet(site.Url, "site columns", null);
						set.Id = -1;
						foreach (DataRow row in fieldRows)
						{
							InfoItemProperty infoProperty = base.LoadProperty(row, null);

							// Name, URL, version and open-command URL properties are skipped, so
							// these built-in properties never enter the site column set.
							if (
								infoProperty.Name == InfoItemProperty.NamePropertyName ||
								infoProperty.Name == InfoItemProperty.UrlPropertyName ||
								infoProperty.Name == InfoItemProperty.VersionPropertyName ||
								infoProperty.Name == InfoItemProperty.UrlForOpenCommandPropertyName
								)
							{
								continue;
							}

							set.Add(infoProperty);
						}
						((SPS2003Wss)site).SiteColumns = set;
					}

					LoadItemContentTypes(site);
				}
			}

			// The whole sites table is read once on first need and cached in _sitesDataSet. Every
			// recursive call then filters it in memory by parent site id.
			if (_sitesDataSet == null)
			{
				_sitesDataSet = QueryDataSet(string.Format("SELECT * FROM {0}", _sitesTable.TableName));
			}
			DataTable allSitesTable = _sitesDataSet.Tables[0];
			// For example, when site.Id is 7 the filter is "<parent id column> = 7", which gives
			// only the direct children of this site.
			DataRow[] siteRows = allSitesTable.Select(_siteParentSiteIdColumn.ColumnName + " = " + site.Id.ToString());
			for (int index = 0; index < siteRows.Length; ++index)
			{
				DataRow nextSubSiteRow = siteRows[index];
				
				// A stop signal ends the subsite loop and skips the remaining subsites. The list
				// loop below checks the signal again on its own.
				if (command != null && command.RequiresProgressStatusIndicator && command.CurrentSubIndicator.StopSignaled)
				{
					break;
				}
				
				// Each subsite is loaded in its own try, so one bad row is reported with its URL
				// and the rest continue. The recursive call's return value is not used.
				try
				{
					this.LoadSite(nextSubSiteRow, site, server, numTotalFiles, ref numFilesDone);

					if (command != null && command.RequiresProgressStatusIndicator && command.CurrentSubIndicator.StopSignaled)
					{
						command.CurrentSubIndicator.Update((double)(_numDone++) / (double)(_numTotal), "Loading site " + site.Url);
					}
				}
				catch (Exception exp)
				{
					string url = Utils.GetStringOrNullRepresentation(nextSubSiteRow[_siteUrlColumn.ColumnName]);
					this._failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading subsite {0}", url);
					Log.WriteLine(LogLevel.Failure, LogName, "LoadSite: Failed loading subsite {0}", url, exp);
				}
			}

			// On first need, the list select is taken from the DbBoundary command cache under a
			// name suffixed with the store title, or created and cached if absent. The reader is
			// then turned into a table in _listsDataSet, which all later calls share.
			if (_listsDataSet == null)
			{
				_listsDataSet = new DataSet();

				// Get query
				string selectListsTableCommandName = "SelectAllFromListsTableCommand" + this._infoStore.Title;
				IDbCommand selectListsTableCmd = base.DbBoundary.TryGetDataCommand(selectListsTableCommandName);
				if (selectListsTableCmd == null)
				{
					string selectAllFromListsTableSql = string.Format("SELECT * FROM {0}", _listsTable);
					selectListsTableCmd = base.DbBoundary.CreateDataCommand(selectAllFromListsTableSql);
					base.DbBoundary.AddCommandToCache(selectListsTableCommandName, selectListsTableCmd);
				}

				// Execute query
				using (IDataReader reader = selectListsTableCmd.ExecuteReader())
				{
					DataTable listTable = base.DbBoundary.ConvertReaderToDataTable(reader, _listsTable.TableName);
					reader.Close();
					base.DbBoundary.AddDataTableToDataSet(listTable, _listsDataSet);
				}
			}

			// Lists are matched on the area id column using siteId from the row, the same value
			// assigned to site.Id.
			DataRow[] listsRowsOfThisSite = _listsDataSet.Tables[0].Select(_listAreaIdColumn.ColumnName + " = " + siteId.ToString());
			foreach (DataRow listRow in listsRowsOfThisSite)
			{
				if (command != null && command.RequiresProgressStatusIndicator && command.CurrentSubIndicator.StopSignaled)
				{
					break;
				}

				// A failing list is reported with its URL and the site's name and URL, and the
				// remaining lists still load.
				try
				{
					LoadList(site, listRow, ref numFilesDone);
				}
				catch (Exception e)
				{
					string url = Utils.GetStringOrNullRepresentation(listRow[_listUrlColumn.ColumnName]);
					_failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading list '{0}' from site '{1}' ({2})", url, site.DisplayName, site.Url);
					Log.WriteLine(LogLevel.Failure, LogName, "LoadSite: Failed loading list '{0}' from site '{1}' ({2})", url, site.DisplayName, site.Url, e);
				}

			}

			return site;
		}
		/// <summary>
		/// For SPS2003 properties, copies SPID into ParentID and Group into the new extra data. Any
		/// other property type gets the base extra data only.
		/// </summary>
		protected override InfoItemPropertyExtraData CreatePropertyExtraData(InfoItemProperty property)
		{
			InfoItemPropertyExtraData propertyExtraData = new InfoItemPropertyExtraData(property);

			if (property is SPS2003InfoItemProperty)
			{
				propertyExtraData.ParentID = ((SPS2003InfoItemProperty)property).SPID;
				propertyExtraData.Group = ((SPS2003InfoItemProperty)property).Group;
			}

			return propertyExtraData;
		}

		/// <summary>
		/// Stores parentId as the property's SPID, the value CreatePropertyExtraData later reads
		/// back as ParentID. Throws DEUnexpectedException for any property that is not an
		/// SPS2003InfoItemProperty.
		/// </summary>
		protected override void SetPropertyParentId(InfoItemProperty property, string parentId)
		{
			if (!(property is SPS2003InfoItemProperty))
			{
				throw new DEUnexpectedException("property should be SPS2003InfoItemProperty");
			}

			((SPS2003InfoItemProperty)property).SPID = parentId;
		}

		/// <summary>
		/// Stores group on the property, the value CreatePropertyExtraData copies back into the
		/// extra data. Throws DEUnexpectedException for any other property type.
		/// </summary>
		protected override void SetPropertyGroup(InfoItemProperty property, string group)
		{
			if (!(property is SPS2003InfoItemProperty))
			{
				throw new DEUnexpectedException("property should be SPS2003InfoItemProperty");
			}

			((SPS2003InfoItemProperty)property).Group = group;
		}

		/// <summary>
		/// Builds one list under site from listRow, registers it in _idToList, then loads its
		/// top-level folders, passing numFilesDone by reference into LoadFolder. An unrecognised
		/// list type throws through TalnelioException.CreateAndLog.
		/// </summary>
		private SPS2003BaseList LoadList(SPS2003Site site, DataRow listRow, ref int numFilesDone)
		{
			SPS2003BaseList list;

			// Parsed first, so a non-numeric children property set id throws before anything else
			// is built.
			int childrenPropertySetId = int.Parse(listRow[_listChildrenPropertySetColumn.ColumnName].ToString());

			bool canBeDeleted = true;
			string relativePath = "";
			string managerXml = "";
			bool allowMultiResponses = false;
			bool isCatalog = false;
			bool isUnique = false;
			bool rootSiteOnly = false;
			bool isHidden = false;
			// multipleDataList is the only flag that defaults to true, and it keeps that value
			// when there is no extra data.
			bool multipleDataList = true;
			bool supportFolders = false;
			bool canSupportsFolders = false;
			bool enableMinorVersion = false;
			Guid ListFeatureId = Guid.Empty;
			bool enableQuickLaunch = false;
			bool requireCheckOut = false;
			bool supportContentType = false;
			FeatureScopeEnum featureScope = default(FeatureScopeEnum);
			SPHandlerViewCollection views = null;
			// Without extra data, the defaults keep existing views and existing InfoPath template
			// handling.
			ListHandleViews handleViews = ListHandleViews.KeepListViews;
			string sourceXml = null;
			string relatedPropMapping = string.Empty;
			Guid oldListGuid = Guid.Empty;
			Guid rootFolderId = Guid.Empty;
			List<InfoPathTemplate> templates = null;
			Talnelio.Common.SPS2003Handler.InfoPathTemplateHandling templatesHandling = InfoPathTemplateHandling.KeepTemplateHandling;
			List<string> contenttypeOrder = null;
			List<string> contentTypes = null;
			DraftVisibilityType draftVisibilityType = DraftVisibilityType.Reader;
			SPRssSettings rssSettings = null;
			List<MetaDataDefaults> metaDataDefaults = null;
			Command command = null;

			int langaugeCode = 0;

			// The inner block tries XML and then binary. If anything in it throws, the outer catch
			// re-reads the column as raw XML and takes only canBeDeleted.
			try
			{
				if (_siteExtraDataColumn != null
				&& listRow[_listExtraDataColumn.ColumnName] != DBNull.Value)
				{
					SPS2003ListExtraData listExtraData;
					try
					{
						// The first attempt reads the column as UTF-8 XML for
						// SPS2003ListExtraData.
						listExtraData = Utils.DeserializeFromXml<SPS2003ListExtraData>(System.Text.Encoding.UTF8.GetString((byte[])listRow[_listExtraDataColumn.ColumnName]));
					}
					catch
					{
						Log.WriteLine(LogLevel.Warning, LogName, "Failed deserializing extradata of list from Xml");

						// backward compatibility.
						object boxForDeserializing = listRow[_listExtraDataColumn.ColumnName];
						// The binary fallback gives null for a payload of another type, in which
						// case every local keeps its default.
						listExtraData = Utils.DeserializeBinary(boxForDeserializing as byte[]) as SPS2003ListExtraData;
					}
					if (listExtraData != null)
					{
						canBeDeleted = listExtraData.CanBeDeleted;
						relativePath = listExtraData.RelativePath;
						managerXml = listExtraData.ManagerXml;
						allowMultiResponses = listExtraData.AllowMultiResponses;
						isCatalog = listExtraData.IsCatalog;
						isUnique = listExtraData.IsUnique;
						rootSiteOnly = listExtraData.RootSiteOnly;
						isHidden = listExtraData.IsHidden;
						multipleDataList = listExtraData.MultipleDataList;
						supportFolders = listExtraData.SupportFolders;
						canSupportsFolders = listExtraData.CanSupportFolders;
						enableMinorVersion = listExtraData.EnableMinorVersion;
						ListFeatureId = listExtraData.FeatureId;
						enableQuickLaunch = listExtraData.EnableQuickLaunch;
						requireCheckOut = listExtraData.RequireCheckOut;
						supportContentType = listExtraData.SupportContentType;
						views = listExtraData.Views;
						handleViews = listExtraData.HandleViews;
						langaugeCode = listExtraData.Language;
						featureScope = listExtraData.FeatureScope;
						sourceXml = listExtraData.SourceXml;
						relatedPropMapping = listExtraData.RelatedProeprtyMapping;
						oldListGuid = listExtraData.OldGuid;
						templates = listExtraData.Templates;
						templatesHandling = listExtraData.TemplatesHandling;
						contenttypeOrder = listExtraData.ContentTypeOrder;
						contentTypes = listExtraData.ContentTypesId;
						draftVisibilityType = listExtraData.DraftVersionVisibility;
						rssSettings = listExtraData.RssSettings;
						metaDataDefaults = listExtraData.MetaDataDefault;
						rootFolderId = listExtraData.RootFolderId;
					}
				}
			}
			catch (Exception expc)
			{
				// backward compatibility.
				if (_listExtraDataColumn != null
				&& listRow[_listExtraDataColumn.ColumnName] != DBNull.Value)
				{
					try
					{
						object boxForDeserializing = listRow[_listExtraDataColumn.ColumnName];
						string xmlString = System.Text.Encoding.UTF8.GetString((byte[])boxForDeserializing);
						XmlDocument doc = new XmlDocument();
						doc.LoadXml(xmlString);
						// Selecting "listExtraData" from the document node matches only a root
						// element of that name. For example, <listExtraData canBeDeleted="false"/>
						// sets canBeDeleted to false, while a missing attribute throws and the
						// original exception is logged.
						XmlNodeList nodelist = doc.SelectNodes("listExtraData");
						if (nodelist != null && nodelist.Count > 0)
						{
							canBeDeleted = bool.Parse(nodelist[0].Attributes["canBeDeleted"].Value);
						}
					}
					catch
					{
						Log.WriteLine(LogLevel.Failure, LogName, "LoadList: Failed loading extra data for list in '{0}' ({1}) from DB", site.DisplayName, site.Url, expc);
					}
				}
			}

			// The type column holds a short class name, and all five accepted names go through
			// SPS2003List.CreateList.
			string listEtypeValue = listRow[_listTypeColumn.ColumnName].ToString();
			int listServerTemplate;
			if (listEtypeValue == typeof(SPS2003DocumentLibrary).Name ||
				listEtypeValue == typeof(SPS2003ImageLibrary).Name ||
				listEtypeValue == typeof(SPS2003List).Name ||
				listEtypeValue == typeof(SPS2003AreaListing).Name ||
				listEtypeValue == typeof(SPS2003ListTemplate).Name)
			{
				// The creation parameters come partly from row columns and partly from the extra
				// data locals. childrenPropertySet is looked up in _idToPropertySet by id, and
				// propertySet is left null.
				ListCreationParamsStruct listCreationParams = new ListCreationParamsStruct();
				listCreationParams.allowMultipleResponses = allowMultiResponses;
				listCreationParams.automaticallyCreated = base.ConvertToBool(listRow[_listIsAutoCreatedColumn.ColumnName]);
				listCreationParams.baseType = base.ConvertToInt(listRow[_listBaseTypeColumn.ColumnName]);
				listCreationParams.canListBeDeleted = canBeDeleted;
				listCreationParams.childrenPropertySet = _idToPropertySet[childrenPropertySetId];
				listCreationParams.contentApproval = base.ConvertToBool(listRow[_listContentApprovalColumn.ColumnName]);
				listCreationParams.description = listRow[_listDescriptionColumn.ColumnName].ToString();
				listCreationParams.enableMinorVersion = enableMinorVersion;
				listCreationParams.enableQuickLaunch = enableQuickLaunch;
				listCreationParams.featureId = ListFeatureId;
				listCreationParams.guid = new Guid(listRow[_listGuidColumn.ColumnName].ToString());
				listCreationParams.infoStore = site.InfoStore;
				listCreationParams.name = listRow[_listNameColumn.ColumnName].ToString();
				listCreationParams.parent = site;
				listCreationParams.requireCheckout = requireCheckOut;
				listCreationParams.serverTemplate = base.ConvertToInt(listRow[_listServerTemplateColumn.ColumnName]);
				listCreationParams.supportContentType = supportContentType;
				listCreationParams.propertySet = null;
				listCreationParams.supportsAttachments = base.ConvertToBool(listRow[_listAllowAttachementsColumn.ColumnName]);
				listCreationParams.supportFolders = supportFolders;
				listCreationParams.supportsVersions = base.ConvertToBool(listRow[_listSupportVersioningColumn.ColumnName]);
				listCreationParams.url = listRow[_listUrlColumn.ColumnName].ToString();
				listCreationParams.language = langaugeCode;
				listCreationParams.draftVersionVisibility = (int)draftVisibilityType;
				listCreationParams.title = listRow[_listTitleColumn.ColumnName].ToString();
				// The server template passed to CreateList is normally the row's value. Area
				// listings get -2 instead, and list templates get -3 plus their folder creation
				// flag and display name.
				listServerTemplate = listCreationParams.serverTemplate;
				if (listEtypeValue == typeof(SPS2003AreaListing).Name)
				{
					listServerTemplate = -2;
				}
				else if (listEtypeValue == typeof(SPS2003ListTemplate).Name)
				{
					listServerTemplate = -3;
					listCreationParams.allowFolderCreation = canSupportsFolders;
					listCreationParams.displayName = listRow[_listDisplayNameColumn.ColumnName].ToString();
				}
				listCreationParams.RootFolderId = rootFolderId;
				list = SPS2003List.CreateList(
					listCreationParams,
					listCreationParams.baseType,
					listServerTemplate);
				list.ContentTypesId = contentTypes;
				// These casts assume CreateList returned an SPS2003ListTemplate for this type
				// name, and throw InvalidCastException otherwise.
				if (listEtypeValue == typeof(SPS2003ListTemplate).Name)
				{
					((SPS2003ListTemplate)list).RelativePath = relativePath;
					((SPS2003ListTemplate)list).IsUnique = isUnique;
					((SPS2003ListTemplate)list).RootSiteOnly = rootSiteOnly;
					((SPS2003ListTemplate)list).IsHidden = isHidden;
					((SPS2003ListTemplate)list).IsCatalog = isCatalog;
				}
			}
			else
			{
				// unexpected list type
				throw TalnelioException.CreateAndLog(this, null, "Failed loading list");
			}

			// The id is set before content types are loaded, before registration in _idToList, and
			// before folders are selected by this id.
			int currentListId = int.Parse(listRow[_listIdColumn.ColumnName].ToString());
			((InfoItem)list).Id = currentListId;
			LoadItemContentTypes(list);
			list.ManagerXml = managerXml;
			list.MultipleDataList = multipleDataList;
			list.FeatureScope = featureScope;

			_idToList.Add(currentListId, list);

			// As with sites, a deleted list is only marked deleted, and its folders are still
			// loaded.
			if (int.Parse(listRow[_listIsDeletedColumn.ColumnName].ToString()) != 0)
			{
				base.MarkItemAsDeleted(list);
			}

			// Read here for the stop checks and progress updates of the folder loop.
			command = CommandManager.ThreadCommand;

			// The folders table is read once on first need through a cached command named after
			// the store title, then shared by every list.
			if (_foldersDataSet == null)
			{
				// Get folders query
				this._foldersDataSet = new DataSet();
				string selectFoldersTableCommandName = "SelectAllFromFoldersTableCommand" + this._infoStore.Title;
				IDbCommand selectFoldersTableCmd = base.DbBoundary.TryGetDataCommand(selectFoldersTableCommandName);
				if (selectFoldersTableCmd == null)
				{
					string selectAllFromFoldersTableSql = string.Format("SELECT * FROM {0}", _foldersTable);
					selectFoldersTableCmd = base.DbBoundary.CreateDataCommand(selectAllFromFoldersTableSql);
					base.DbBoundary.AddCommandToCache(selectFoldersTableCommandName, selectFoldersTableCmd);
				}

				// Execute folders query
				using (IDataReader reader = selectFoldersTableCmd.ExecuteReader())
				{
					DataTable table = base.DbBoundary.ConvertReaderToDataTable(reader);
					reader.Close();
					base.DbBoundary.AddDataTableToDataSet(table, _foldersDataSet);
				}
			}

			// searching folders of the current list
			foreach (DataRow nextFolderRow in _foldersDataSet.Tables[0].Select(_folderRootIdColumn.ColumnName + " = " + currentListId.ToString()))
			{
				// Folder rows whose root id equals this list's id are loaded as top-level folders
				// with a null parent folder. A stop signal ends the loop.
				if (command != null && command.RequiresProgressStatusIndicator)
				{
					if (command.CurrentSubIndicator.StopSignaled)
					{
						break;
					}
				}
				if (command != null && command.RequiresProgressStatusIndicator)
				{
					// Progress uses the shared _numDone before its increment. For example, with
					// _numDone 30 and _numTotal 120 it reports 0.25, and _numDone then becomes 31.
					command.CurrentSubIndicator.Update((double)(_numDone++) / (double)_numTotal, command.CurrentSubIndicator.Status);
				}

				// A failing folder is reported with its URL, and the remaining folders still load.
				try
				{
					DataRow row = nextFolderRow;
					LoadFolder(list, null, row, ref numFilesDone);
				}
				catch (Exception e)
				{
					string url = Utils.GetStringOrNullRepresentation(nextFolderRow[_folderUrlColumn.ColumnName]);
					_failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading folder: {0}", url);
					Log.WriteLine(LogLevel.Failure, LogName, "LoadList: Failed to load folder {0}", url, e);
				}
			}

			// Views are replaced only when extra data has some, while HandleViewsOption is always
			// assigned.
			if (views != null && views.Count > 0)
			{
				list.Views = views;
			}
			list.HandleViewsOption = handleViews;
			// InfoPath templates and their handling option are set only when at least one template
			// was stored.
			if (templates != null && templates.Count > 0)
			{
				list.AddTemplates(templates);
				list.TemplatesHandlingOption = templatesHandling;
			}

			// sourceXml is deserialized into the type returned by GetGeneratorType. A null type
			// leaves SourceXml unset, and the "as" cast gives null for anything that is not a
			// CalneNia.SourceXmlGenerator.
			if (!string.IsNullOrEmpty(sourceXml))
			{
				Type type = GetGeneratorType(sourceXml);
				if (type != null)
				{
					((InfoItem)list).SourceXml = Utils.DeserializeFromXml(sourceXml, type) as CalneNia.SourceXmlGenerator;
				}
			}
			if (!string.IsNullOrEmpty(relatedPropMapping))
			{
				list.RelatedPropertyMapping = relatedPropMapping;
			}
			// OldGuid is always assigned, and it is Guid.Empty when there was no extra data.
			list.OldGuid = oldListGuid;
			if (contenttypeOrder != null && contenttypeOrder.Count > 0)
			{
				list.AddContentTypeOrder(contenttypeOrder);
			}
			if (rssSettings != null)
			{
				list.RssSettings = rssSettings;
			}
			if (metaDataDefaults != null && metaDataDefaults.Count > 0)
			{
				list.MetaDataDefaults = metaDataDefaults;
			}

			return list;
		}

		#endregion Methods
	}
}
