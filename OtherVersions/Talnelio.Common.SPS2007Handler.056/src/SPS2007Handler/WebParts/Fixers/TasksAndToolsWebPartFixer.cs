/*
 * Migrates a tasks-and-tools web part whose TaskViewDeepLink and ListGuid together identify a task
 * list. It joins them into one URL and tries to resolve it. If that fails, it retries with a
 * Lists/{Category} segment inserted before the last path part. The resolved link is made absolute
 * against the page's site, turned into a deep-link URL, and split to give the new ListGuid;
 * LinkDestination is then resolved against it. Any exception ends the method silently, and a
 * context that is not a PageContext ends it before anything is written.
 */
namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public class TasksAndToolsWebPartFixer : BaseWebPartFixer
    {
        public override void FixWebPart(IContext context, Talnelio.Common.SPS2003Handler.TzSPWebPart sourceWebPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
        {
            string propValue;
            string str2;
            this.CopyAllProperties(sourceWebPart, targetWebPart);
            this.FixCommonProperties(context, sourceWebPart, targetWebPart);
            // Both fields must exist; if either is missing, the copied properties are left
            // unchanged.
            System.Boolean flag = sourceWebPart.Fields.Contains("TaskViewDeepLink");
            if (!flag)
            {
                return;
            }
            System.Boolean flag2 = sourceWebPart.Fields.Contains("ListGuid");
            if (!flag2)
            {
                return;
            }
            System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
            propValue = sourceWebPart.GetPropertyValue("TaskViewDeepLink");
            str2 = sourceWebPart.GetPropertyValue("ListGuid");
            // An exception at any step below ends the method without a report, and properties
            // already written by then stay written.
            try
            {
                // Trailing slashes are trimmed from the deep link before string-table entry 10127
                // and the list GUID are appended.
                var uri = propValue.TrimEnd(Talnelio.Common.StringSplits.Slash) + StringTable.GetString(10127) + str2;
                string lnkTemplate;
                if (!FixerFactory.TryResolveUrl(uri, StringTable.GetString(75182), out lnkTemplate))
                {
                    // Inserts the segment before the last '/', so a/b/c becomes
                    // a/b/Lists/{Category}/c for the second attempt.
                    var fixedUri = uri.Insert(uri.LastIndexOf('/'), @"/Lists/{Category}");
                    if (!FixerFactory.TryResolveUrl(fixedUri, StringTable.GetString(75182), out lnkTemplate))
                    {
                        // Both source properties are reported only when neither form of the URL
                        // resolves.
                        BaseWebPartFixer.ReportNonResolvedProperty(context, targetWebPart, "TaskViewDeepLink");
                        BaseWebPartFixer.ReportNonResolvedProperty(context, targetWebPart, "ListGuid");
                        list.Add(fixedUri);
                    }
                }
                var page = context as PageContext;
                if (page == null)
                {
                    return;
                }
                // SPSite.MakeFullUrl turns the resolved server-relative link into an absolute URL
                // on the current site collection.
                lnkTemplate = page.Web.Site.MakeFullUrl(lnkTemplate);
                System.String conDlgPath = FixerFactory.GetDeepLinkUrl(lnkTemplate);
                // The text after the last '/' of the absolute link becomes the new ListGuid, so
                // a/b/c yields c.
                var id = lnkTemplate.Substring(lnkTemplate.LastIndexOf('/') + 1);
                BaseWebPartFixer.SetWebPartProperty("TaskViewDeepLink", conDlgPath, targetWebPart);
                BaseWebPartFixer.SetWebPartProperty("ListGuid", id, targetWebPart);
                if (sourceWebPart.Fields.Contains("LinkDestination"))
                {
                    string templateID;
                    var linkDest = sourceWebPart.GetPropertyValue("LinkDestination");
                    if (!string.IsNullOrEmpty(linkDest))
                    {
                        // The destination is resolved from the new absolute link and id together
                        // with the old LinkDestination value, and the output is written even on
                        // failure.
                        bool isSuccessfullyResolvedDest = FixerFactory.TryResolveLinkDestination(lnkTemplate, id, linkDest, out templateID);
                        BaseWebPartFixer.SetWebPartProperty("LinkDestination", templateID, targetWebPart);
                        if (!isSuccessfullyResolvedDest)
                        {
                            BaseWebPartFixer.ReportNonResolvedProperty(context, targetWebPart, "LinkDestination");
                            if (!list.Contains(lnkTemplate))
                            {
                                list.Add(lnkTemplate);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }
    }
}
