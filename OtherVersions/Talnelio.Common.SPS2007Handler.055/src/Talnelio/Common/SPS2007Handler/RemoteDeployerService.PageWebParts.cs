/*
 * Serves remote callers with data read from SharePoint: a feature's list template definition, the
 * zone and prog id stored on a page file, and the exported XML of a page's shared web parts. Each
 * operation opens what it needs (farm feature definitions, or an SPWeb from a site URL) and
 * releases the web in a finally block. Failures are logged through LogHelper and then rethrown as
 * FaultException<ExceptionDetail> so the WCF caller sees them, except in the zone lookup, which
 * returns partial results. Web part export works one part at a time, so a part that fails is
 * reported in an out array instead of aborting the page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Text;
using System.Web.UI.WebControls.WebParts;
using System.Xml;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebPartPages;

using Talnelio.Common;
using Talnelio.Common.SPS2003Handler;

using WebPart = System.Web.UI.WebControls.WebParts.WebPart;


namespace Talnelio.Common.SPS2007Handler
{
	#region Service Contract Member Impl

	public partial class RemoteDeployerService : IRemoteDeployer
	{
		#region IRemoteDeployer Members

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public RSListTemplate GetFeatureListTemplate(Guid featureId, string listTemplateName, int serverTemplate, uint lcid)
		{
			try
			{
				// Any failure here, such as an unknown feature id, ends in the catch below and
				// reaches the caller as a fault.
				SPFeatureDefinition featureDef = SPFarm.Local.FeatureDefinitions[featureId];

				XmlNode node = null;
				// Element definitions are localized, so the lcid is cast to int to pick the
				// culture whose definitions are searched.
				foreach (SPElementDefinition elementDef in featureDef.GetElementDefinitions(System.Globalization.CultureInfo.GetCultureInfo((int)lcid))) {
					// then find the ListTemplate element
					if (String.Compare(elementDef.ElementType, "listtemplate", true) != 0)
						continue;

					// find the element definition for our specific ListTemplate by comparing the name and server template attr values
					string name = XmlUtils.GetNodeAttrStr(elementDef.XmlDefinition, "Name");
					// A missing ServerTemplate attribute yields -1, which matches only if the
					// caller also passes -1.
					int serverTemp = XmlUtils.GetNodeAttrInt(elementDef.XmlDefinition, "ServerTemplate", -1);

					// The name match ignores case and the server template must also match. The
					// first element that passes both checks wins.
					if (String.Compare(name, listTemplateName, true) != 0)
						continue;

					if (serverTemp != serverTemplate)
						continue;

					// found our element def, cache and break from the loop
					node = elementDef.XmlDefinition;
					break;
				}

				// The schema is fetched apart from the loop, so node is still null when no element
				// matched and is passed on as null.
				var utils = DataUtils.GetIOC<IUtilities>();
				XmlDocument featureListSchemaXml = utils.RetrieveFeatureListTemplateSchemaXml(featureId, listTemplateName, lcid);

				// return the feature list schema
				return ParseListTemplate(featureId, node, featureListSchemaXml.DocumentElement, lcid);
			}
			catch (Exception ex)
			{
				LogHelper.WriteInfoLog("Error requesting List Definition: {0}, STemplate: {1}, FID: {2}, Exception: {3}", new object[] { listTemplateName, serverTemplate, featureId, ex });
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		/// <param name="siteUrl">Site Collection to search</param>
		/// <param name="pageUrl">Page to search in</param>
		public string[] GetZoneInfoProgId(string siteUrl, string pageUrl)
		{
			// The array always has two slots, and a slot stays null when its property is absent or
			// an error occurs first.
			string[] retval = new string[2]; // [0] - zone id, [1] - progId
			SPWeb web = null;
			try
			{
				web = SharePointUtils.OpenWeb(siteUrl);
				SPFile file = web.GetFile(pageUrl);
				if (file.Properties["_zoneid"] != null)
				{
					retval[0] = file.Properties["_zoneid"].ToString();
				}

				if (file.Properties["_progid"] != null)
				{
					retval[1] = file.Properties["_progid"].ToString();
				}

				return retval;
			}
			catch (Exception)
			{
				// Errors are swallowed, so the caller may get a zone id with a null prog id if the
				// second read failed.
				return retval;
			}
			finally
			{
				// Runs even when OpenWeb threw, in which case web is still null.
				SharePointUtils.DisposeWeb(web);
			}
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public TzSPWebPartCollection GetPageWebPartCollection(string siteUrl, string pageUrl, out string[] errors, out TzWebPartInfo[] failedWebParts)
		{
			failedWebParts = null;
			errors = null;

			// History paths are rejected with a null result before any web is opened.
			if (WebPartUtilities.IsVtiHistoryPath(pageUrl))
			{
				LogHelper.WriteInfoLog("Invalid argument: pageUrl was empty! aborting request", new object[] { pageUrl });
				return null;
			}

			SPWeb web = null;
			TzSPWebPartCollection wpc = null;
			SPLimitedWebPartManager mgr = null;
			List<TzWebPartInfo> errorWebPartsList = null;
			SPLimitedWebPartCollection webParts = null;
			var errorsList = new List<string>();

			try
			{
				web = SharePointUtils.OpenWeb(siteUrl);

				SPFile webPartDB = web.GetFile(pageUrl);
				// Paired with ClearHttpContext in the finally block, which resets it on every exit
				// path.
				SharePointUtils.SetHttpContextWeb(web);

				// Shared scope exports the shared property values rather than any user's
				// personalization.
				mgr = webPartDB.GetLimitedWebPartManager(PersonalizationScope.Shared);

				webParts = mgr.WebParts;

				// A page with no parts returns null rather than an empty collection.
				if (webParts == null || webParts.Count == 0)
				{
					LogHelper.WriteInfoLog("Page [{0}] doesn't contain any webparts for export", new object[] { pageUrl });
					return null;
				}

				// The capacity counts every part, including those skipped below.
				wpc = new TzSPWebPartCollection(webParts.Count);

				foreach (WebPart webPart in webParts)
				{
					// Each part is disposed once it has been handled, whether it was skipped,
					// exported or failed.
					using (webPart)
					{
						if (webPart.IsClosed)
							continue;

						if (String.Compare(webPart.GetType().FullName, "Microsoft.SharePoint.WebPartPages.ErrorWebPart", true) == 0)
						{
							LogHelper.WriteInfoLog("Skipping ErrorWebPart [{0}] on [{1}]", new object[] { webPart.Title, pageUrl });
							continue;
						}

						if (WebPartUtilities.IsExcludedName(webPart.Title, mgr.GetZoneID(webPart)))
						{
							LogHelper.WriteInfoLog("Skipping Web Part [{0}] on [{1}], it is in non-allowed zone.", new object[] { webPart.Title, pageUrl });
							continue;
						}

						// since exporting web parts can throw exceptions and stall the import / export process, put it in a try catch.
						string title = webPart.Title; string typeName = webPart.GetType().FullName; string typeAsm = webPart.GetType().Assembly.ManifestModule.Name;
						try
						{
							LogHelper.WriteInfoLog("Trying to export web part [{0}], type: [{1}], type dll: [{2}], found on page: [{3}]", new object[] { title, typeName, typeAsm, pageUrl });

							StringBuilder xml = new StringBuilder();

							// ExportMode is forced to All so that every property is written. The
							// finally block restores the part's own setting even when the export
							// throws.
							WebPartExportMode oldMode = webPart.ExportMode;
							try
							{
								webPart.ExportMode = WebPartExportMode.All;

								using (StringWriter stringWriter = new StringWriter(xml))
								using (XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter))
									mgr.ExportWebPart(webPart, xmlWriter);
							}
							finally
							{
								webPart.ExportMode = oldMode;
							}

							TzSPWebPart tzsp = WebPartUtilities.CreateFromWebPart(webPart, mgr.GetZoneID(webPart), xml.ToString());

							LogHelper.WriteInfoLog("Successfully exported web part: [{0}], type: [{1}], type dll: [{2}], found on page: [{3}]", new object[] { title, typeName, typeAsm, pageUrl });

							wpc.Add(tzsp);
						}
						catch (Exception ex)
						{
							// The failure record holds the storage key, zone and zone index so the
							// part can be identified without its XML.
							Guid wpGuid = mgr.GetStorageKey(webPart);
							string partId = wpGuid.ToString();
							string zoneId = mgr.GetZoneID(webPart);
							int zoneIdx = webPart.ZoneIndex;


							TzWebPartInfo twpi = new TzWebPartInfo(partId, zoneId, zoneIdx.ToString(), webPart.UniqueID, title, typeName, typeAsm);
							// The list is created lazily, so it stays null when every export
							// succeeds.
							if (errorWebPartsList == null)
								errorWebPartsList = new List<TzWebPartInfo>(1);

							errorWebPartsList.Add(twpi);

							LogHelper.WriteInfoLog("Failed attempting export on web part: [{0}], type: [{1}], type dll: [{2}], found on page: [{3}]. Exception: {4}", new object[] { title, typeName, typeAsm, pageUrl, ex });
						}
					}
				}

				// failedWebParts is set only when at least one part failed and stays null
				// otherwise.
				errors = errorsList.ToArray();
				if (errorWebPartsList != null)
					failedWebParts = errorWebPartsList.ToArray();

				return wpc;
			}
			catch (Exception ex)
			{
				LogHelper.WriteInfoLog("Could not retrieve web part collection for page: {0}. Exception: {1}", new object[] { pageUrl, ex });
				// On this path the out parameters keep the null values set at entry.
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex));
			}
			finally
			{
				if (mgr != null)
				{
					// The manager's own Web is disposed separately from the web opened by OpenWeb,
					// which DisposeWeb releases next.
					mgr.Web.Dispose();
					mgr.Dispose();
				}

				SharePointUtils.DisposeWeb(web);
				SharePointUtils.ClearHttpContext();

				wpc = null;
				webParts = null;
			}
		}
		#endregion
	}
	#endregion
}
