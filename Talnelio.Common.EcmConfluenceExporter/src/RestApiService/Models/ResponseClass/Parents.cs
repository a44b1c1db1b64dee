/*
 * JSON shape of an ancestor entry, holding only its nullable id.
 */
namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
    public class Parents
    {
        public long? id { get; set; }        
    }
}
