/*
 * Rebuilds the list link of a tasks-and-tools web part from its ItemData and ApplicationLink
 * values. The two are joined into a Lists path and resolved through FixerRegistry.TryParseXml,
 * with an AllItems variant as a fallback. The result is expanded to a full URL on the page's site
 * and split back into new ItemData XML and an ApplicationLink name, and ApplicationWeb is then
 * resolved against that URL. Any exception silently stops the remaining steps, and only a
 * PageContext lets the method get past the resolution step.
 */
namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    using System;
    using System.Web.UI.WebControls.WebParts;
    using Microsoft.SharePoint;
    using Talnelio.Common.SPS2003Handler;
    using Talnelio.Common.SharePointObjectResolver;
    using Talnelio.Common.SPS2007.WebParts;
    using Talnelio.Common.SPS2007.WebParts.SummaryLinks.SPTasksAndTools;

    public class TasksAndToolsWebPartFixer : BaseWebPartFixer
    {
        #region IWebPartFixer Members

        public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart);
            FixCommonProperties(context, sourceWebPart, targetWebPart);

            if (sourceWebPart.Fields.Contains("ItemData"))
            {
                if (sourceWebPart.Fields.Contains("ApplicationLink"))
                {
                    string context2 = sourceWebPart.GetPropertyValue("ItemData");
                    string ListTTP = sourceWebPart.GetPropertyValue("ApplicationLink");
                    try
                    {
                        // For example, ItemData "/sites/a" and ApplicationLink "Tasks" give
                        // "/sites/a/Lists/Tasks".
                        string RootWeb = context2.TrimEnd(StringSplits.Slash) + "/Lists/" + ListTTP;
                        string trimmedData;
                        if (FixerRegistry.TryParseXml(RootWeb, "PictureLibrary", out trimmedData) == false)
                        {
                            // The insert goes before the last slash, so "/sites/a/Lists/Tasks"
                            // becomes "/sites/a/Lists/AllItems/Tasks".
                            string AddNewLink = RootWeb.Insert(RootWeb.LastIndexOf('/'), "/AllItems");
                            if (FixerRegistry.TryParseXml(AddNewLink, "PictureLibrary", out trimmedData) == false)
                            {
                                // Both properties are reported, but processing continues with
                                // whatever the second call left in trimmedData.
                                ReportNonResolvedProperty(context, targetWebPart, "ItemData");
                                ReportNonResolvedProperty(context, targetWebPart, "ApplicationLink");
                            }
                        }

                        PageContext pageContext = context as PageContext;

                        // Returning here skips every write below, even when the path resolved.
                        if (pageContext == null)
                            return;

                        trimmedData = pageContext.Web.Site.MakeFullUrl(trimmedData);

                        string xmlData = FixerRegistry.ParseXmlData(trimmedData);
                        // The last path segment, for example "Tasks" from ".../Lists/Tasks",
                        // becomes the new ApplicationLink.
                        string adder = trimmedData.Substring(trimmedData.LastIndexOf('/') + 1);

                        SetWebPartProperty("ApplicationLink", adder, targetWebPart);
                        SetWebPartProperty("ItemData", xmlData, targetWebPart);

                        if (sourceWebPart.Fields.Contains("ApplicationWeb"))
                        {
                            string webId = sourceWebPart.GetPropertyValue("ApplicationWeb");
                            if (String.IsNullOrEmpty(webId) == false)
                            {
                                string targetId;
                                // TryResolveWeb receives the full URL and the list segment as well
                                // as the old web id, and the target is written even when it fails.
                                bool resolved = FixerRegistry.TryResolveWeb(trimmedData, adder, webId, out targetId);
                                SetWebPartProperty("ApplicationWeb", targetId, targetWebPart);
                                if (resolved == false)
                                    ReportNonResolvedProperty(context, targetWebPart, "ApplicationWeb");
                            }
                        }
                    }
                    catch { }
                }
            }
        }
        #endregion

    }
}
