/*
 * Holds shared admin-site constants and helpers that build the log site address and join URL
 * parts.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Shell.SharePoint.SIS
{
    public class Globals
    {
            #region Constants

            /// <summary>
            /// The same path is written as a literal inside LogSiteCollection, so changing it here
            /// does not move the log site.
            /// </summary>
            public const string SIS_ADMIN_SITE_URL = "/sites/SISAdmin";
            public const string SIS_LOGGER_LIST_NAME = "LoggerList";
            public const string SIS_ADMIN_GROUP_NAME = "SIS Administrators";
            #endregion

    }
    #region SISUtility

    internal static class SISUtility
    {
        #region Internal properties

        /// <summary>
        /// The log site collection to log everything to.
        /// </summary>
        internal static Uri LogSiteCollection
        {
            get
            {
                // Outside a SharePoint request there is no context, so null is returned as the log
                // site.
                if (SPContext.Current == null)
                    return null;

                Uri currentWebUrl = new Uri(SPContext.Current.Site.RootWeb.Url);
                string adminUrl = currentWebUrl.AbsoluteUri.Substring(0, currentWebUrl.AbsoluteUri.Length - currentWebUrl.AbsolutePath.Length) +"/sites/SISAdmin";
                return new Uri(adminUrl);
            }
        }
        #endregion

        #region Internal methods

        internal static string CombineUrl(string firstPart, string secondPart)
        {
            // Only the first part is trimmed, and a slash is added when it is missing. "/sites/x "
            // and "page.aspx" give "/sites/x/page.aspx".
            string resultUrl = firstPart.Trim();

            if (!resultUrl.EndsWith("/"))
                resultUrl = resultUrl + "/";

            resultUrl = resultUrl + secondPart;

            return resultUrl;
        }
        #endregion

    }
    #endregion
}
