/*
 * A file item: keeps the source path and check-in comment beside the shared SpoItem data, and
 * derives FileValue from the source file.
 */
using System.Collections.Generic;

namespace Talnelio.SPOMigrationPackage.Models
{
    public class SpoFile : SpoItem
    {
        public SpoFile(string name, string id, string sourceFilePath, string url, string parentFolderId, string contentTypeId, IDictionary<string, object> properties, string version, string moderationStatus, string versionComment) : base(name, id, url, parentFolderId, contentTypeId, properties, version, moderationStatus)
        {
            FilePath = sourceFilePath;
            // Utils.CalculateMD5Hash runs once, here; with a private setter and no other
            // assignment, FileValue is never recomputed if the source changes.
            FileValue = Utils.CalculateMD5Hash(sourceFilePath);
            CheckinComment = versionComment;
        }

        public string CheckinComment { get; private set; }
        public string FilePath { get; private set; }
        public string FileValue { get; private set; }
    }
}
