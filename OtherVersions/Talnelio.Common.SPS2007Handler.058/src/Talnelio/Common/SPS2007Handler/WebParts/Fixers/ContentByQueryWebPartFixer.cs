/*
 * Copies an SPS 2003 web part's properties onto a Content Query web part and rewrites the
 * properties that hold links or scopes. It first checks the publishing feature on the root web's
 * site, then copies every property except ListName and applies the common fixes. It then resolves
 * QueryTemplate into a server-relative web path and ListGuid into a list ID. The resolved
 * QueryTemplate URL is kept in a local that is later used to open the web holding the list, so the
 * ListName step depends on the QueryTemplate step. Unresolved values are still written to the
 * target and are also reported as non-resolved.
 */
namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Web;
	using System.Web.UI.WebControls.WebParts;
	using Microsoft.SharePoint;
	using Microsoft.SharePoint.Administration;
	using Microsoft.SharePoint.Publishing;
	using Talnelio.Common.SPS2007Handler.WebParts.Content;
	using Talnelio.Common.SPS2019Handler.API;
	using Talnelio.Common.SPS2003Handler;

	public class ContentByQueryWebPartFixer : BaseWebPartFixer
	{
		/// <summary>
		/// Fix common properties of the target web part based on the matching SPS 2003 source, as well as
		/// custom properties that require specific treatment.
		/// </summary>
		/// <param name="context">Fixer context.</param>
		/// <param name="sourceWebPart">The matching SPS 2003 web part.</param>
		/// <param name="targetWebPart">The custom web part.</param>
		public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
		{
			if (sourceWebPart.WebPartXml != null)
			{
				LogHelper.LogInfo(string.Format("sourceWebPart.WebPartXml = ", targetWebPart.Title) + sourceWebPart.WebPartXml.InnerXml);
			}

			LogHelper.LogInfo(ResourceStrings.zm(72812));

            try
            {
				// The feature check only logs its outcome, and any exception is caught and logged,
				// so property fixing always continues.
				var web = ((PageContext)context).Web.Site.RootWeb;
				LogHelper.LogInfo("rootWeb.Url = {0}", web.Url);
				
				if (DeployerHelpers.EnsureSiteFeature(web.Site, Constants.PublishingInfraStructureFeatureId, out bool featureEnabled))
				{
					if (!featureEnabled)
					{
						LogHelper.LogInfo("publishing featire not enabled");
					}
				}
				else
				{
					LogHelper.LogInfo("QueryFeatures error");
				}
			}
			catch(Exception ex)
            {
				LogHelper.LogInfo("QueryFeatures error", ex);
            }

			// ListName is left out of the bulk copy; it is set further down only if the resolved
			// list has a field with that name.
			var notCopY = new List<string>() { "ListName" };
			CopyAllProperties(sourceWebPart, targetWebPart, notCopY);

			FixCommonProperties(context, sourceWebPart, targetWebPart);

			string value = string.Empty;
			string newValue = string.Empty;
			if (sourceWebPart.Fields.Contains("QueryTemplate"))
			{
				newValue = sourceWebPart.GetPropertyValue("QueryTemplate");

				if (!string.IsNullOrEmpty(newValue))
				{
					// `value` keeps the resolved URL for the rest of the method, including opening
					// the web for the ListGuid lookup.
					bool changed = WebPartHelper.TryResolveDecodedLinkUrl(newValue, string.Empty, out value);

					LogHelper.LogInfo("QueryTemplate value is {0}, converted is {1}", value, changed);

					// When resolution fails or returns the same text ignoring case, it is retried
					// with the trailing slash toggled: "/sites/a/" becomes "/sites/a", and
					// "/sites/a/p.aspx" becomes "/sites/a/p.aspx/". newValue keeps the toggled
					// form and is reused when resolving ListGuid.
					if (!changed || String.Compare(value, newValue, true, CultureInfo.InvariantCulture) == 0)
					{
						if (newValue.EndsWith("/"))
						{
							LogHelper.LogInfo("Query property is dir, remove / from the end");

							newValue = newValue.TrimEnd('/');

							changed = WebPartHelper.TryResolveDecodedLinkUrl(newValue, string.Empty, out value);
						}
						else
						{
							LogHelper.LogInfo("QueryTemplate is page, nothing to do");

							newValue += "/";

							changed = WebPartHelper.TryResolveDecodedLinkUrl(newValue, string.Empty, out value);
						}

						LogHelper.LogInfo("QueryTemplate new value is {0}, converted is {1}", newValue, value, changed);
					}

					// A value starting with "/" is stored unchanged; any other value goes to the
					// Uri constructor, which throws unless it is an absolute URI.
					if (value.StartsWith("/"))
					{
						BaseWebPartFixer.SetWebPartProperty("QueryTemplate", value, targetWebPart);
					}
					else
					{
						var uri = new Uri(value);

						string webUrl;
						SPWeb web = null;
						try
						{
							var buffer = new List<string>(10);

							web = DeployerHelpers.OpenWebByUrl(value);

							// Walks up from the resolved web to the root, collecting each web
							// name, so the scope is stored as a server-relative path such as
							// "/a/b" rather than a full URL.
							// The parent webs belong to the opened web's site, so only the opened
							// web is disposed, in the finally block.
							SPWeb web2 = web;
							while (!web2.IsRootWeb)
							{
								buffer.Add(web2.Name);
								web2 = web2.ParentWeb;
							}

							// An empty buffer means the resolved web is itself the root web, so
							// the scope becomes "/".
							if (buffer.Count == 0)
							{
								webUrl = "/";
							}
							else
							{
								// The names were collected from the leaf upward, so they are
								// reversed; ["b","a"] becomes "/a/b", which is then URL-decoded.
								buffer.Reverse();

								string sNewVal = "";

								foreach (string s in buffer)
								{
									sNewVal += @"/" + s;
								}

								webUrl = HttpUtility.UrlDecode(sNewVal);

							}

							LogHelper.LogInfo("Construct new value {0}", webUrl);
						}
						finally
						{
							if (web != null)
							{
								DeployerHelpers.DisposeWeb(web);
							}
						}

						BaseWebPartFixer.SetWebPartProperty("QueryTemplate", webUrl, targetWebPart);
					}

					// `changed` reflects only the last resolve attempt, so the retry decides
					// whether the property is reported.
					if (!changed)
					{
						BaseWebPartFixer.ReportNonResolvedProperty(context, targetWebPart, "QueryTemplate");
					}
				}
			}

			string newListID = string.Empty;
			if (sourceWebPart.Fields.Contains("ListGuid"))
			{
				string listGuid = sourceWebPart.GetPropertyValue("ListGuid");
				LogHelper.LogInfo("ListGuid value is {0}", listGuid);

				if (!string.IsNullOrEmpty(listGuid))
				{
					string tokenValue;
					// If normalization reports true, curly braces are trimmed from both ends of
					// the resolved ID.
					bool normalized = WebPartHelper.NormalizeTokenName(listGuid, out tokenValue);

					bool changed;
					// Without a query template the token is resolved on its own; otherwise
					// newValue is appended after a separator taken from the resource strings.
					if (string.IsNullOrEmpty(newValue))
					{
						changed = WebPartHelper.TryResolveRawAssetUrl(tokenValue, string.Empty, out newListID);
					}
					else
					{
						changed = WebPartHelper.TryResolveRawAssetUrl(tokenValue + ResourceStrings.zm(7192) + newValue, string.Empty, out newListID);
					}

					LogHelper.LogInfo("listId new value is {0}, converted is {1}", newListID, changed);

					if (normalized)
					{
						newListID = newListID.Trim(Talnelio.Common.StringSplits.BracketsCurly);
					}

					BaseWebPartFixer.SetWebPartProperty("ListGuid", newListID, targetWebPart);

					if (!changed)
					{
						BaseWebPartFixer.ReportNonResolvedProperty(context, targetWebPart, "ListGuid");
					}

					// This flag is set whenever a non-empty ListGuid was processed, even when
					// resolution failed.
					BaseWebPartFixer.SetWebPartProperty("ListGuidDefined", "true", targetWebPart);
				}
			}

			// The web is opened at the resolved QueryTemplate URL. A malformed ID makes new Guid
			// throw, and that exception, like any other inside the try, is logged rather than
			// propagated.
			if (!string.IsNullOrEmpty(newListID))
			{
				using (SPWeb web = DeployerHelpers.OpenWebByUrl(value))
				{
					try
					{
						var webPartName = sourceWebPart.GetPropertyValue("ListName");
						var list = web.Lists[new Guid(newListID)];

						if (list != null)
						{
							if (list.Fields.ContainsField(webPartName))
							{
								BaseWebPartFixer.SetWebPartProperty("ListName", webPartName, targetWebPart);
							}
						}
					}
					catch (Exception ex)
					{
						LogHelper.LogInfo(ResourceStrings.zm(71731), ex);
					}
				}
			}

			// QueryOverride is always overwritten with one of two fixed queries, chosen only by
			// whether the source has the field.
			if (sourceWebPart.Fields.Contains("QueryOverride"))
            {
				BaseWebPartFixer.SetWebPartProperty("QueryOverride", "Type MATCHES [Web Site|^/]1000$", targetWebPart);
			}
            else
            {
				BaseWebPartFixer.SetWebPartProperty("QueryOverride", "Path STARTSWITH [X^/]", targetWebPart);
			}

			// Each call skips fields that are absent or empty in the source.
			FixLinkProperty("ParameterBindings", sourceWebPart, targetWebPart, context);
			FixLinkProperty("xsltQueryOpField", sourceWebPart, targetWebPart, context);
			FixLinkProperty("XmlDefinition", sourceWebPart, targetWebPart, context);
			FixLinkProperty("CommonViewFields", sourceWebPart, targetWebPart, context);
			FixLinkProperty("XsltQueryField", sourceWebPart, targetWebPart, context);
		}

		/// <summary>
		/// The resolved value is written even when conversion fails; in that case the property is
		/// reported instead of logged.
		/// </summary>
		private static void FixLinkProperty(string name, TzSPWebPart sourceWebPart, WebPart targetWebPart, IContext context)
		{
			if (!sourceWebPart.Fields.Contains(name))
				return;

			string value = sourceWebPart.GetPropertyValue(name);

			if (string.IsNullOrEmpty(value))
				return;

			string value2;

			bool converted = WebPartHelper.TryResolveDecodedLinkUrl(value, string.Empty, out value2);

			BaseWebPartFixer.SetWebPartProperty(name, value2, targetWebPart);

			if (converted)
			{
				LogHelper.LogInfo(ResourceStrings.zm(72094), value, value2, name);
			}
			else
			{
				BaseWebPartFixer.ReportNonResolvedProperty(context, targetWebPart, name);
			}
		}

		public override Boolean RequiresHttpContext
		{
			get { return true; }
		}
	}
}
