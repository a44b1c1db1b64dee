/*
 * Converts DateTime values between UTC and a SharePoint web's time zone by having the server
 * format the value as ISO 8601 for that web, then parsing the returned text. Each conversion costs
 * one ExecuteQuery round trip; the string overloads obtain a context for the URL and delegate.
 */
using System;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Utilities;
using Talnelio.Common;

namespace Talnelio.SP2013Online.Utils
{
    public class O365DateTimeUtil
    {
        public static DateTime ConvertFromUTCToLocal(ClientContext context, DateTime dtVal)
        {
            // SpecifyKind relabels the Kind without shifting the clock value, whatever Kind the
            // input had.
            var val = DateTime.SpecifyKind(dtVal, DateTimeKind.Utc);
            var result = Microsoft.SharePoint.Client.Utilities.Utility.FormatDateTime(context, context.Web, val, DateTimeFormat.ISO8601);
            // result.Value is populated only after this round trip, so it must run before the
            // result is read.
            context.ExecuteQuery();
            return Convert.ToDateTime(result.Value.TrimEnd(StringSplits.ZuluTime));
        }

        public static DateTime ConvertFromLocalToUTC(ClientContext context, DateTime dtVal)
        {
            var val = DateTime.SpecifyKind(dtVal, DateTimeKind.Local);
            var result = Microsoft.SharePoint.Client.Utilities.Utility.FormatDateTime(context, context.Web, val, DateTimeFormat.ISO8601);
            context.ExecuteQuery();
            val = DateTime.SpecifyKind(Convert.ToDateTime(result.Value.TrimEnd(StringSplits.ZuluTime)), DateTimeKind.Utc);
            return val;
        }

        public static DateTime ConvertFromLocalToUTC(string webUrl, DateTime dtVal)
        {
            return ConvertFromLocalToUTC(Admin.GetAuthenticatedClientContext(webUrl), dtVal);
        }

        public static DateTime ConvertFromUTCToLocal(string webUrl,DateTime dtVal)
        {
            return ConvertFromUTCToLocal(Admin.GetAuthenticatedClientContext(webUrl),dtVal);
        }
    }
}
