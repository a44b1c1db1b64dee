/*
 * Rebuilds a content-by-query web part on the target from a source part's saved properties. It
 * first tries to turn on the publishing feature on the site collection, copies every property
 * except ShowWithOnlyThisCT, and then re-resolves the XSLT location, the list and several
 * link-bearing properties through FixerFactory. The resolved XSLT web URL is written as a fixed
 * root prefix plus the names of the web's ancestors, and the same URL is later reopened to check
 * the list's fields. Any value that fails to resolve is still written, and is then reported as
 * unresolved.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using Microsoft.SharePoint;
using Talnelio.Common.SPS2001Handler;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public class ContentByQueryWebPartFixer : BaseWebPartFixer
    {
        #region BaseWebPartFixer Members

        /// <summary>
        /// Always true: the fix casts the context to PageContext to reach the current web, so it
        /// needs a live request.
        /// </summary>
        public override bool RequiresHttpContext
        {
            get { return true; }
        }

        public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            XmlElement ttsXmlElement = sourceWebPart.WebPartXml;
            if (ttsXmlElement != null)
                LogHelper.LogInfo(string.Format("ContentByQueryWebPartFixer: Web part {0} created manually - copy by value", targetWebPart.Title) + sourceWebPart.WebPartXml.InnerXml);

            LogHelper.LogInfo("ContentByQueryWebPartFixer: Web part created appropriately");

            String sNewWeb = String.Empty;

            // Activating the publishing feature is best effort: a failed activation or an
            // exception is only logged, and the fix goes on.
            try
            {
                SPWeb rootWeb = ((PageContext)context).Web.Site.RootWeb;
                LogHelper.LogInfo("ContentByQueryWebPartFixer: rootWeb.Url = {0}", rootWeb.Url);

                bool bResult;
                if (SharePointHelper.TryActivateSiteFeature(rootWeb.Site, Constants.PublishingInfraStructureFeatureId, out bResult))
                {
                    if (!bResult)
                        LogHelper.LogInfo("Publishing infrastructure is not activated");
                }
                else
                {
                    LogHelper.LogInfo("Publishing infrastructure is not activated");
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Publishing infrastructure is not activated", ex);
            }

            // ShowWithOnlyThisCT is left out of the copy and set below only if the list has the field
            List<String> moreCommonProps = new List<String>() { "ShowWithOnlyThisCT" };
            // Runs before the fixes below, so the resolved values written later overwrite the raw
            // copies.
            CopyAllProperties(sourceWebPart, targetWebPart, moreCommonProps);

            FixCommonProperties(context, sourceWebPart, targetWebPart);

            string webUrlToTest = string.Empty;
            string xsltUrl = string.Empty;
            // webUrlToTest and xsltUrl stay empty when the source has no XSLTProperty, which
            // changes how ListName is resolved further down.
            if (sourceWebPart.Fields.Contains("XSLTProperty"))
            {
                xsltUrl = sourceWebPart.GetPropertyValue("XSLTProperty");

                if (!String.IsNullOrEmpty(xsltUrl))
                {
                    bool bTest = FixerFactory.ResolveLink(xsltUrl, StringTable.GetString(75182), out webUrlToTest);
                    LogHelper.LogInfo("loadLocationInfo results: {0} {1}", webUrlToTest, bTest);

                    // If resolution failed or gave back the input unchanged (ignoring case), the
                    // slash is toggled and the link is resolved once more: "x" is retried as "x/",
                    // and "x/" as "x".
                    if (!bTest || string.Compare(webUrlToTest, xsltUrl, true, CultureInfo.InvariantCulture) == 0)
                    {
                        if (!xsltUrl.EndsWith("/"))
                        {
                            LogHelper.LogInfo("so not ends with /");
                            xsltUrl = xsltUrl + "/";
                            bTest = FixerFactory.ResolveLink(xsltUrl, StringTable.GetString(75182), out webUrlToTest);
                            LogHelper.LogInfo("loadLocationInfo results: {0} {1} {2}", xsltUrl, webUrlToTest, bTest);
                        }
                        else
                        {
                            LogHelper.LogInfo("really ends with /");
                            xsltUrl = xsltUrl.TrimEnd('/');
                            bTest = FixerFactory.ResolveLink(xsltUrl, StringTable.GetString(75182), out webUrlToTest);
                            LogHelper.LogInfo("loadLocationInfo results: {0} {1} {2}", xsltUrl, webUrlToTest, bTest);
                        }
                    }

                    // A result that already starts with the root prefix is stored as it is; any
                    // other result is opened as a web and rewritten relative to the site root.
                    if (webUrlToTest.StartsWith("http://root"))
                    {
                        BaseWebPartFixer.SetWebPartProperty("XSLTProperty", webUrlToTest, targetWebPart);
                    }
                    else
                    {
                        var uri = new Uri(webUrlToTest);
                        SPWeb foundWeb = null;
                        try
                        {
                            var webUrlList = new List<string>(10);
                            foundWeb = SharePointHelper.OpenWeb(webUrlToTest);
                            // This walks up from the resolved web to the site root, collecting
                            // each web's name. The opened web and its site are left for the
                            // finally block.
                            SPWeb currentWeb = foundWeb;
                            // For a resolved web at /a/b under the root, the loop collects "b" and
                            // then "a"; after the reverse the path is "/a/b", which is URL-decoded
                            // and appended to the root prefix. If the resolved web is the root
                            // itself, the list stays empty and the prefix alone is stored.
                            while (!currentWeb.IsRootWeb)
                            {
                                webUrlList.Add(currentWeb.Name);
                                currentWeb = currentWeb.ParentWeb;
                            }
                            if (webUrlList.Count == 0)
                            {
                                sNewWeb = "http://root";
                            }
                            else
                            {
                                webUrlList.Reverse();
                                String sWebUrlToTest = "";
                                foreach (String sl in webUrlList)
                                    sWebUrlToTest = sWebUrlToTest + "/" + sl;
                                sNewWeb = "http://root" + HttpUtility.UrlDecode(sWebUrlToTest);

                            }
                            LogHelper.LogInfo("sNewWeb XSLT = {0}", sNewWeb);
                        }
                        finally
                        {
                            if (foundWeb != null)
                                SharePointHelper.DisposeWebAndSite(foundWeb);
                        }

                        BaseWebPartFixer.SetWebPartProperty("XSLTProperty", sNewWeb, targetWebPart);
                    }

                    // bTest holds the result of the last resolution attempt, so a retry that
                    // succeeded suppresses the report.
                    if (!bTest)
                        BaseWebPartFixer.ReportNonResolvedProperty(context, targetWebPart, "XSLTProperty");
                }
            }

            string sListGUID = string.Empty;

            if (sourceWebPart.Fields.Contains("ListName"))
            {
                string sourceWebPartProperty = sourceWebPart.GetPropertyValue("ListName");
                LogHelper.LogInfo("sourceListName = {0}", sourceWebPartProperty);
                if (!String.IsNullOrEmpty(sourceWebPartProperty))
                {
                    string listReference;
                    // The out value is what gets resolved, and the returned flag tells whether the
                    // source named the list by id.
                    bool bIsListId = FixerFactory.NormalizeListReference(sourceWebPartProperty, out listReference);

                    bool bResult;
                    // When an XSLT location was given, it is appended to the list reference so the
                    // list is looked up relative to that location.
                    if (string.IsNullOrEmpty(xsltUrl))
                        bResult = FixerFactory.ResolveListLink(listReference, StringTable.GetString(75182), out sListGUID);
                    else
                        bResult = FixerFactory.ResolveListLink(listReference + "/" + xsltUrl, StringTable.GetString(75182), out sListGUID);

                    LogHelper.LogInfo("sourceWeb = {0} {1}", sListGUID, bResult);

                    // Only for id references are the characters in StringSplits.BracketsCurly
                    // trimmed from both ends of the result.
                    if (bIsListId)
                        sListGUID = sListGUID.Trim(StringSplits.BracketsCurly);

                    // The value is written even when resolution failed; the failure is reported
                    // right after.
                    BaseWebPartFixer.SetWebPartProperty("ListName", sListGUID, targetWebPart);
                    if (!bResult)
                        BaseWebPartFixer.ReportNonResolvedProperty(context, targetWebPart, "ListName");

                    // The id type is forced whenever a list value was set, which is why the copy
                    // of SelectedListIDType at the end is skipped in that case.
                    BaseWebPartFixer.SetWebPartProperty("SelectedListIDType", "GUID", targetWebPart);
                }
            }

            // ShowWithOnlyThisCT is copied only if the list, opened in the web at webUrlToTest,
            // has a field matching the source value. A value that is not a GUID makes the Guid
            // constructor throw; that and any lookup error are only logged, and the property stays
            // unset.
            if (!String.IsNullOrEmpty(sListGUID))
            {
                SPWeb web = SharePointHelper.OpenWeb(webUrlToTest);
                try
                {
                    String newList = sourceWebPart.GetPropertyValue("ShowWithOnlyThisCT");
                    SPList _listGUID = web.Lists[new Guid(sListGUID)];

                    if (_listGUID != null)
                    {
                        if (_listGUID.Fields.ContainsField(newList))
                        {
                            BaseWebPartFixer.SetWebPartProperty("ShowWithOnlyThisCT", newList, targetWebPart);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogInfo("Пробный фикс для ShowWithOnlyThisCT: {0}", ex);
                }
                finally
                {
                    // The web opened here is disposed in every case, including after an exception.
                    if (web != null)
                        web.Dispose();

                }
            }

            if (sourceWebPart.Fields.Contains("JSLink"))
            {
                BaseWebPartFixer.SetWebPartProperty("JSLink", sourceWebPart.GetPropertyValue("JSLink"), targetWebPart);
            }
            // These are copied after the list fix; for each name that exists in the source, the
            // resolved link replaces whatever the earlier copy wrote.
            CopyRelatedProperties("ChromeTitle", sourceWebPart, targetWebPart, context);
            CopyRelatedProperties(StringTable.GetString(73305), sourceWebPart, targetWebPart, context);
            if (String.IsNullOrEmpty(sListGUID))
                CopyRelatedProperties("SelectedListIDType", sourceWebPart, targetWebPart, context);
            CopyRelatedProperties("ListId", sourceWebPart, targetWebPart, context);
            CopyRelatedProperties(StringTable.GetString(73627), sourceWebPart, targetWebPart, context);
        }

        /// <summary>
        /// Resolves the link held in the given property and sets the result on the target web part.
        /// </summary>
        /// <param name="xmlFieldName"></param>
        /// <param name="sourceWebPart"></param>
        /// <param name="targetWebPart"></param>
        /// <param name="context"></param>
        private static void CopyRelatedProperties(string xmlFieldName, TzSPWebPart sourceWebPart, WebPart targetWebPart, IContext context)
        {
            // A property that is absent or empty in the source is skipped, so the target keeps the
            // value from the earlier copy.
            if (!sourceWebPart.Fields.Contains(xmlFieldName))
                return;
            var xmlValue = sourceWebPart.GetPropertyValue(xmlFieldName);
            if (string.IsNullOrEmpty(xmlValue))
                return;
            string sWebTest;
            var bResult = FixerFactory.ResolveLink(xmlValue, StringTable.GetString(75182), out sWebTest);
            // The resolved value is set even when resolution fails; that case is reported, and
            // only successful resolutions are logged.
            BaseWebPartFixer.SetWebPartProperty(xmlFieldName, sWebTest, targetWebPart);
            if (!bResult)
                BaseWebPartFixer.ReportNonResolvedProperty(context, targetWebPart, xmlFieldName);
            else
                LogHelper.LogInfo("CopyRelatedProperties: {0} {1} {2}", xmlValue, sWebTest, xmlFieldName);
        }

        #endregion
    }
}
