/*
 * A folder item: it passes everything to SpoItem and adds no members, so it differs from files and
 * list items only by its type.
 */
using System.Collections.Generic;

namespace Talnelio.SPOMigrationPackage.Models
{
    public class SpoFolder : SpoItem
    {
        public SpoFolder(string name, string id, string url, string parentFolderId, string contentTypeId, IDictionary<string, object> properties, string version, string moderationStatus) : base(name, id, url, parentFolderId, contentTypeId, properties, version, moderationStatus)
        {
        }
    }
}
