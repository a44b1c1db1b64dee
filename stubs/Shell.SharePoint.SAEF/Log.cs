// Stand-in for Shell.SharePoint.SAEF's logging (Log, SAEFUtility): messages go to the farm's
// diagnostics log (the SharePoint stand-in keeps them in memory).
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Shell.SharePoint.SAEF
{
    public static class Log
    {
        /// <summary>The category SAEF logs under, with its default trace and event levels.</summary>
        public static SPDiagnosticsCategory BuildCategory(string categoryName)
        {
            return new SPDiagnosticsCategory(categoryName, TraceSeverity.Medium, EventSeverity.Information);
        }

        /// <summary>Writes a message for the operations team, naming the site collection it concerns.</summary>
        public static void LogToOperations(Uri logSiteCollection, string message, int eventId, EventSeverity severity, SPDiagnosticsCategory category)
        {
            category.EventSeverity = severity;
            string text = logSiteCollection == null ? message : string.Format("[{0}] {1}", logSiteCollection, message);
            SPDiagnosticsService.Local.WriteEvent((ushort)eventId, category, severity, text);
        }
    }

    public static class SAEFUtility
    {
        /// <summary>The SAEF administration site collection of the current request's web
        /// application (/sites/SISAdmin); null outside a request.</summary>
        public static Uri LogSiteCollection
        {
            get
            {
                if (SPContext.Current == null)
                    return null;
                Uri webApplicationUri = SPContext.Current.Site.WebApplication.GetResponseUri(SPUrlZone.Default);
                return new Uri(webApplicationUri, "/sites/SISAdmin");
            }
        }
    }
}
