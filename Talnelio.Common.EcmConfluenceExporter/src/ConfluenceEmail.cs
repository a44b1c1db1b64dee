/*
 * Plain data holder for one page: its id, title and content, plus attachment entries that each
 * carry an id, title and content type; the constructor starts the attachment list empty rather
 * than null.
 */
using System.Collections.Generic;

namespace Talnelio.Common.EcmConfluenceExporter
{
    public class ConfluenceEmail
    {
        public int PageId { get; set; }
        public string PageTitle { get; set; }
        public string PageContent { get; set; }
        public List<ConfluenceEmailAttachment> Attachments { get; set; }

        public ConfluenceEmail()
        {
            Attachments = new List<ConfluenceEmailAttachment>();
        }
    }

    public class ConfluenceEmailAttachment
    {
        public int AttachmentId { get; set; }
        public string Title { get; set; }
        public string ContentType { get; set; }
    }
}
