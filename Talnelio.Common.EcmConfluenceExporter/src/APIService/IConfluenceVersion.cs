/*
 * A read-only view of the host name and three-part version number.
 */
namespace Talnelio.Common.EcmConfluenceExporter.APIService
{
    public interface IConfluenceVersion
    {
        string HostName { get; }
        int MajorVersion { get; }
        int MinorVersion { get; }
        int PatchLevel { get; }
    }
}
