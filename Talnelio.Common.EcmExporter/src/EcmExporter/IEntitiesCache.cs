using System.Collections.Generic;

namespace Talnelio.Common.EcmExporter
{
    /// <summary>
    /// Database cache for security entities is responsible for storing and exposing security entities.
    /// Used to store and getting Security entities from the environments
    /// </summary>
    public interface IEntitiesCache
    {
        /// <summary>
        /// One call per membership pair, so a group with many members takes many calls.
        /// </summary>
        void AddGroupMembers(string groupId, string memberId);
        /// <summary>
        /// groupEntity is passed along with groupId so the result can be tied to the group record.
        /// </summary>
        List<SecurityEntity> GetGroupMembersFromDB(string groupId, SecurityEntity groupEntity);
        void BackupUserCacheDB();
        void AddSecurityEntity(SecurityEntity entity, bool isGroup);
        SecurityEntity GetSecurityEntity(string id);
    }
}
