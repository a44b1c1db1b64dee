/*
 * Copies server address and credentials once at construction and exposes them read-only through
 * IAuthentication, so the service object itself can be passed where credentials are expected. Host
 * name and version numbers are public settable properties left for others to fill. Login and
 * Logout are for subclasses.
 */
using System;
using Talnelio.Common.EcmConfluenceExporter.Authentication;

namespace Talnelio.Common.EcmConfluenceExporter.APIService
{
    public abstract class ConfluenceServiceBase : IConfluenceService, IConfluenceVersion, IAuthentication
    {
        private readonly string _baseUrl;
        private readonly string _password;
        private readonly string _userName;

        protected ConfluenceServiceBase(IAuthentication authentication)
        {
            _baseUrl = authentication.BaseUrl.TrimEnd('/');
            _userName = authentication.UserName;
            _password = authentication.Password;
        }

        public string BaseUrl => _baseUrl;

        /// <summary>
        /// These stay null or 0 until something assigns them; the constructor never sets them.
        /// </summary>
        public string HostName { get; set; }
        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }
        public int PatchLevel { get; set; }
        public string Password => _password;
        public string UserName => _userName;
        public abstract bool Login();
        public abstract bool Logout();
    }
}
