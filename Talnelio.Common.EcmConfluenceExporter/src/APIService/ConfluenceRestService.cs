/*
 * Holds a settable timeout and URL, with no behavior of its own.
 */
namespace Talnelio.Common.EcmConfluenceExporter.APIService
{
    public class ConfluenceRestService
    {
        public int Timeout { get; set; }
        public string Url { get; set; }
    }
}
