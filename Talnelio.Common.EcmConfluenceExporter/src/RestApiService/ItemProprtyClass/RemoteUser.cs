namespace Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2
{
    /// <summary>
    /// A user as the older calls name it; the same record as RemoteConfluenceUser.
    /// </summary>
    public class RemoteUser : RemoteConfluenceUser
    {
    }
}
