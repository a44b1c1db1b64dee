/*
 * Server address and credentials, copied once by ConfluenceServiceBase when constructed.
 */
namespace Talnelio.Common.EcmConfluenceExporter.Authentication
{
    public interface IAuthentication
    {
        string BaseUrl { get; }
        string UserName { get; }
        string Password { get; }
    }
}
