/*
 * Holds one attachment as returned by the service, and GetAllAttachments caches a sequence of
 * these per page id. Size, version and ids are 64-bit, while the creation and modification times
 * may be null.
 */
namespace Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2
{
    using System;

    public class RemoteAttachment
    {
        public string comment { get; set; }

        public string contentType { get; set; }

        public DateTime? created { get; set; }

        public DateTime? modified { get; set; }

        public string creator { get; set; }

        public string fileName { get; set; }

        public string modifier { get; set; }

        public long fileSize { get; set; }

        public long version { get; set; }

        public long id { get; set; }

        public long pageId { get; set; }

        public string title { get; set; }

        public string url { get; set; }
    }
}
