/*
 * Link block of paged REST responses. The JsonProperty maps the "base" field, since base is a C#
 * keyword.
 */
using Newtonsoft.Json;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models
{
    public class _Links
    {
        [JsonProperty(
            PropertyName = "base"
            )]

        public string _base;

        public string context;

        public string self;

        public string next;

        public string prev;

        public string webui;

        public string download;

    }
}
