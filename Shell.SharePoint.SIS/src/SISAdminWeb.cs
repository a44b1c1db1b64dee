/*
 * This class wraps an SPWeb as the SIS admin site, which is identified only by the fixed
 * server-relative path /sites/SISAdmin. IsSISAdminWeb tests a web against that path, and
 * GetSISAdminWeb refuses to wrap any other web. The GetSISAdminWebUri overloads build the site's
 * absolute address from a web application's default-zone URL, either taken from the current
 * request or passed in.
 */
using System;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using Shell.SharePoint.SAEF;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.Office.Excel.WebUI;
using System.Data.SqlClient;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Utilities;
using System.Xml.XPath;

namespace Shell.SharePoint.SIS
{
    public class SISAdminWeb
    {
        public SPWeb Web { get; private set; }

        public SISAdminWeb(SPWeb web)
        {
            Web = web;
        }

        public SPList LoggerList
        {
            get
            {
                // TryGetList returns null when no list with this title exists, so callers must
                // handle null.
                return Web.Lists.TryGetList("LoggerList");
            }
        }

        public string LoggerListName
        {
            get
            {
                return "LoggerList";
            }
        }

        public static bool IsSISAdminWeb(SPWeb web)
        {
            // The match is exact apart from case, so "/Sites/sisadmin" matches but a subweb such
            // as "/sites/SISAdmin/x" does not.
            return web.ServerRelativeUrl.Equals("/sites/SISAdmin", StringComparison.InvariantCultureIgnoreCase);
        }

        public static SISAdminWeb GetSISAdminWeb(SPWeb web)
        {
            if (!IsSISAdminWeb(web))
                throw new Exception("Current web is not a SIS Admin site");
            return new SISAdminWeb(web);
        }

        public static Uri GetSISAdminWebUri()
        {
            if (SPContext.Current == null)
                throw new Exception("Empty SPContext during retrieval of current SISContext");
            // The current request's site decides which web application's admin URL is built.
            return GetSISAdminWebUri(SPContext.Current.Site.WebApplication);
        }

        public static Uri GetSISAdminWebUri(SPWebApplication webApplication)
        {
            if (webApplication == null)
                throw new ArgumentNullException("webApplication");
            string url = webApplication.GetResponseUri(SPUrlZone.Default).ToString();
            // CombineUrl joins the default-zone root and the fixed admin path so that exactly one
            // slash separates them.
            return new Uri(SPUrlUtility.CombineUrl(url, "/sites/SISAdmin"));
        }
    }
}
