namespace Talnelio.Common.EcmConfluenceExporter.APIService
{
    /// <summary>
    /// A session with a Confluence server.
    /// </summary>
    public interface IConfluenceService
    {
        bool Login();
        bool Logout();
    }
}
