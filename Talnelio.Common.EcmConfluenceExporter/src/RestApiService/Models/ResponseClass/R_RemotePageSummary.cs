/*
 * JSON shape of a page summary: its id, permissions, title and ancestor ids.
 */
namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
    public class R_RemotePageSummary
    {
        public long id { get; set; }
        public int permissions { get; set; }
        public string title { get; set; }
        public Parents[] ancestors { get; set; }

    }
}
