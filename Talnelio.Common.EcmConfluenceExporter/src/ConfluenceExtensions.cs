using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;
using Talnelio.Common.EcmConfluenceExporter.APIService;
using Talnelio.Common.EcmConfluenceExporter.RestApiService.RestApi;

namespace Talnelio.Common.EcmConfluenceExporter
{
    public static class ConfluenceExtensions
    {
        /// <summary>
        /// Whether the server's version has the REST API the exporter uses.
        /// </summary>
        public static bool IsRestSupported(this IConfluenceVersion version)
        {
            return version != null && ApiHelper.IsRestSupported(version.MajorVersion, version.MinorVersion);
        }

        /// <summary>
        /// The nodes of a selection; none when it found nothing (HtmlAgilityPack gives null then).
        /// </summary>
        public static IEnumerable<HtmlNode> EmptyIfNull(this HtmlNodeCollection nodes)
        {
            return (IEnumerable<HtmlNode>)nodes ?? Enumerable.Empty<HtmlNode>();
        }
    }
}
