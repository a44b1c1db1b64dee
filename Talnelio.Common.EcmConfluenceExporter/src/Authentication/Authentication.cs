namespace Talnelio.Common.EcmConfluenceExporter.Authentication
{
    /// <summary>
    /// Server address and credentials as typed in the connection step.
    /// </summary>
    public class Authentication : IAuthentication
    {
        public Authentication(string userName, string password, string baseUrl)
        {
            UserName = userName;
            Password = password;
            BaseUrl = baseUrl;
        }

        public string BaseUrl { get; }
        public string UserName { get; }
        public string Password { get; }
    }
}
