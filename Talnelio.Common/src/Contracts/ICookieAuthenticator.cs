/*
 * Contract for getting authenticated cookies, either for one URI and cookie name or for a set of
 * URI/name pairs with problems logged to a report, and for clearing, loading and saving the held
 * container.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Talnelio.Common.ExecutionReport;

namespace Talnelio.Common.Contracts
{
    public interface ICookieAuthenticator
    {
        CookieContainer Container { get; }

        string CacheLocation { get; set; }

        bool UseCache { get; set; }

        Func<bool> Prompt { get; set; }

        void ClearCookies();

        CookieContainer GetAuthenticatedCookieContainer(IExecutionReport report, IEnumerable<KeyValuePair<Uri, string>> pairs);

        CookieCollection GetAuthenticatedCookies(Uri uri, string cookieName);

        void LoadCookies();

        void SaveCookies();
    }
}
