/*
 * A list item that carries attachments on top of the shared SpoItem data. The list given to the
 * constructor is stored as it is, so Attachments and the caller share one object, and it must not
 * be null for AddAttachment or HasAttachments to work.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talnelio.SPOMigrationPackage.Models
{
    public class SpoDataItem : SpoItem
    {
        public SpoDataItem(string name, string id, string url, string parentFolderId, string contentTypeId, IDictionary<string, object> properties, List<SpoAttachment> attachmentContainer, string version, string moderationStatus) : base(name, id, url, parentFolderId, contentTypeId, properties, version, moderationStatus)
        {
            Attachments = attachmentContainer;
        }

        public List<SpoAttachment> Attachments { get; }

        public void AddAttachment(SpoAttachment attachment)
        {
            // Contains relies on SpoAttachment's Equals, so a duplicate is skipped only when that
            // equality says so.
            if (!Attachments.Contains(attachment))
                Attachments.Add(attachment);
        }

        public void AddAttachment(IEnumerable<SpoAttachment> attachments)
        {
            foreach (var att in attachments)
                AddAttachment(att);
        }

        public bool HasAttachments => Attachments.Count > 0;
    }
}
