/*
 * Holds a page layout read from JSON with Newtonsoft: a name, its column entries, and whether a
 * header and footer are present.
 */
using Newtonsoft.Json;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    public class ConfluencePageLayout
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("columns")]
        public string[] Columns { get; set; }
        [JsonProperty("header")]
        public bool Header { get; set; }

        [JsonProperty("footer")]
        public bool Footer { get; set; }
    }
}
