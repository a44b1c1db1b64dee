/*
 * Rebuilds a Content Query web part on the target page from its source definition. It first tries
 * to activate the publishing infrastructure feature on the site collection, and logs any failure
 * without stopping. It then copies every source property except ListTitle and applies the common
 * fixes. Location and ListName are remapped through FixerRegistry, and the resolved location is
 * used to open the web holding the list and check that ListTitle names one of its fields. Finally
 * the XSL link is chosen and several string properties are resolved as query URLs, with each
 * unresolved value reported on the target part.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using Microsoft.SharePoint;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
	public class ContentByQueryWebPartFixer : BaseWebPartFixer
	{
		public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
		{
			if (sourceWebPart.WebPartXml != null)
			{
				LogHelper.LogInfo(string.Format("Content Query web part '{0}' source: ", targetWebPart.Title) + sourceWebPart.WebPartXml.InnerXml);
			}
			LogHelper.LogInfo("Fixing Content Query web part");

			try
			{
				// The cast assumes context is a PageContext; any exception from the feature step
				// is logged so the remaining fixes still run.
				SPWeb rootWeb = ((PageContext)context).Web.Site.RootWeb;
				LogHelper.LogInfo("Checking the publishing infrastructure feature on '{0}'", rootWeb.Url);
				bool featureActive;
				if (SharePointUtils.TryActivateSiteFeature(rootWeb.Site, Constants.PublishingInfraStructureFeatureId, out featureActive))
				{
					if (!featureActive)
					{
						LogHelper.LogInfo("The publishing infrastructure feature is not active");
					}
				}
				else
				{
					LogHelper.LogInfo("Could not activate the publishing infrastructure feature");
				}
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo("Could not activate the publishing infrastructure feature", ex);
			}

			// ListTitle is left out here and set later only if the resolved list really has a
			// field of that name.
			List<string> propsToSkip = new List<string> { "ListTitle" };
			CopyAllProperties(sourceWebPart, targetWebPart, propsToSkip);
			FixCommonProperties(context, sourceWebPart, targetWebPart);

			string resolvedLoc = string.Empty;
			string loc = string.Empty;

			if (sourceWebPart.Fields.Contains("Location"))
			{
				loc = sourceWebPart.GetPropertyValue("Location");
				if (!string.IsNullOrEmpty(loc))
				{
					bool resolved = FixerRegistry.ResolveWebPartSourceQueryUrl(loc, string.Empty, out resolvedLoc);
					LogHelper.LogInfo("WebPart Location resolution: res[{0}], resolved:{1}", resolvedLoc, resolved);
					if (!resolved || string.Compare(resolvedLoc, loc, true, CultureInfo.InvariantCulture) == 0)
					{
						if (!loc.EndsWith("/"))
						{
							LogHelper.LogInfo("Location url has no trailing '/', retrying with it");
							loc = loc + "/";
							resolved = FixerRegistry.ResolveWebPartSourceQueryUrl(loc, string.Empty, out resolvedLoc);
							LogHelper.LogInfo("WebPart Location resolution: res[{0}], url:'{1}', resolved:{2}", loc, resolvedLoc, resolved);
						}
						else
						{
							LogHelper.LogInfo("Location url has a trailing '/', retrying without it");
							loc = loc.TrimEnd('/');
							resolved = FixerRegistry.ResolveWebPartSourceQueryUrl(loc, string.Empty, out resolvedLoc);
							LogHelper.LogInfo("WebPart Location resolution: res[{0}], url:'{1}', resolved:{2}", loc, resolvedLoc, resolved);
						}
					}
					// A value already in the ConstantsNet2.sSitebased form is stored as is;
					// otherwise it is opened as an absolute URL and converted to that form.
					if (resolvedLoc.StartsWith(ConstantsNet2.sSitebased))
					{
						BaseWebPartFixer.SetWebPartProperty("Location", resolvedLoc, targetWebPart);
					}
					else
					{
						Uri uri = new Uri(resolvedLoc);
						string relativeUrl = string.Empty;
						SPWeb destWeb = null;
						try
						{
							List<string> lstLoc = new List<string>(10);
							destWeb = SharePointUtils.OpenWebByUrl(resolvedLoc);
							// Walks up to the site collection root, collecting each web's name;
							// the parent is opened before the child is disposed. Example: web 'b'
							// under 'a' under the root gives [b, a], reversed to '/a/b', so
							// sSitebased + '/a/b'; the root itself gives just sSitebased.
							while (!destWeb.IsRootWeb)
							{
								lstLoc.Add(destWeb.Name);
								SPWeb tmpWeb = SharePointUtils.OpenWebByUrl(destWeb.ParentWeb.Url);
								SharePointUtils.DisposeWebAndSite(destWeb);
								destWeb = tmpWeb;
							}
							if (lstLoc.Count > 0)
							{
								lstLoc.Reverse();
								string dest = "";
								foreach (string name in lstLoc)
								{
									dest += "/" + name;
								}

								relativeUrl = ConstantsNet2.sSitebased + HttpUtility.UrlDecode(dest);
							}
							else
							{
								relativeUrl = ConstantsNet2.sSitebased;
							}
							LogHelper.LogInfo("HarcodedLocation resolution: res[{0}].", relativeUrl);

						}
						finally
						{
							if (destWeb != null)
							{
								SharePointUtils.DisposeWebAndSite(destWeb);
							}
						}

						BaseWebPartFixer.SetWebPartProperty("Location", relativeUrl, targetWebPart);
					}
					// resolved holds the last attempt, so a successful retry does not report
					// Location.
					if (!resolved)
					{
						BaseWebPartFixer.ReportNonResolvedProperty(context, targetWebPart, "Location");
					}
				}
			}
			string libGUID = string.Empty;

			if (sourceWebPart.Fields.Contains("ListName"))
			{
				string libId = sourceWebPart.GetPropertyValue("ListName");
				LogHelper.LogInfo("Location = {0}", libId);
				if (!string.IsNullOrEmpty(libId))
				{
					string listKey;
					// listKey is what gets looked up; isListId only decides whether braces are
					// trimmed from the result.
					bool isListId = FixerRegistry.TryParseListId(libId, out listKey);
					bool listResolved;
					// With a Location value, the key is combined with it so the list is resolved
					// relative to that web.
					if (string.IsNullOrEmpty(loc))
					{
						listResolved = FixerRegistry.ResolveList(listKey, string.Empty, out libGUID);
					}
					else
					{
						listResolved = FixerRegistry.ResolveList(listKey + StringTable.zm(21273) + loc, string.Empty, out libGUID);
					}
					LogHelper.LogInfo("ResolveList = {0}", libGUID, listResolved);

					if (isListId)
					{
						libGUID = libGUID.Trim(StringSplits.BracketsCurly);
					}
					BaseWebPartFixer.SetWebPartProperty("ListName", libGUID, targetWebPart);
					if (!listResolved)
					{
						BaseWebPartFixer.ReportNonResolvedProperty(context, targetWebPart, "ListName");
					}
					// Set to 1 whenever a non-empty ListName existed, resolved or not.
					BaseWebPartFixer.SetWebPartProperty("ListNameProvided", "1", targetWebPart);
				}
			}
			// Runs only when ListName resolved to a non-empty value; libGUID is parsed as a Guid
			// and the list is looked up in the web at resolvedLoc, and any failure there,
			// including a malformed GUID, is only logged and leaves ListTitle unset.
			if (!string.IsNullOrEmpty(libGUID))
			{
				SPWeb web = null;
				try
				{
					web = SharePointUtils.OpenWebByUrl(resolvedLoc);
					string targetName = sourceWebPart.GetPropertyValue("ListTitle");
					SPList DestList = web.Lists[new Guid(libGUID)];
					if (DestList != null && DestList.Fields.ContainsField(targetName))
					{
						BaseWebPartFixer.SetWebPartProperty("ListTitle", targetName, targetWebPart);
					}
				}
				catch (Exception ex)
				{
					LogHelper.LogInfo("Exception during ContentByQueryWebPartFixer.FixWebPart(): {0} ", ex);
				}
				finally
				{
					if (web != null)
					{
						web.Dispose();
					}
				}
			}
			// The choice depends only on whether the source had an Xsl field, not on its value.
			if (sourceWebPart.Fields.Contains("Xsl"))
			{
				BaseWebPartFixer.SetWebPartProperty("XslLink", "/Style Library/XSL Style Sheets/CQWP.xsl", targetWebPart);
			}
			else
			{
				BaseWebPartFixer.SetWebPartProperty("XslLink", "_layouts/DesignTemplates/CQWP.xsl", targetWebPart);
			}
			SetWebPartStrProperty("DataProviderJSONProperties", sourceWebPart, targetWebPart, context);
			SetWebPartStrProperty("DataProviderJSONParameters", sourceWebPart, targetWebPart, context);
			SetWebPartStrProperty("FilterValue1", sourceWebPart, targetWebPart, context);
			SetWebPartStrProperty("SortBy", sourceWebPart, targetWebPart, context);
			SetWebPartStrProperty("VisibleWebPartIds", sourceWebPart, targetWebPart, context);
		}

		/// <summary>
		/// Missing or empty source values leave the target untouched; otherwise the result is
		/// written even when resolution fails, and the failure is reported.
		/// </summary>
		private static void SetWebPartStrProperty(string propName, TzSPWebPart sourceWebPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart, IContext context)
		{
			if (!sourceWebPart.Fields.Contains(propName))
			{
				return;
			}
			string val = sourceWebPart.GetPropertyValue(propName);
			if (string.IsNullOrEmpty(val))
			{
				return;
			}

			string result;
			bool resolved = FixerRegistry.ResolveWebPartSourceQueryUrl(val, string.Empty, out result);
			BaseWebPartFixer.SetWebPartProperty(propName, result, targetWebPart);
			if (!resolved)
			{
				BaseWebPartFixer.ReportNonResolvedProperty(context, targetWebPart, propName);
				return;
			}
			LogHelper.LogInfo("WebPart '{2}' resolution: url:'{0}', res[{1}]", val, result, propName);
		}

		public override bool RequiresHttpContext
		{
			get
			{
				return true;
			}
		}
	}
}
