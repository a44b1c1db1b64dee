/*
 * Caches security entities by Id and member lists by group id in memory. Entities must be added
 * before AddGroupMembers names them, because members are looked up by id. BackupUserCacheDB clears
 * and nulls both maps, so any later call throws.
 */
using System.Collections.Generic;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmLiveLinkExporter
{
    public class EntitiesCache : IEntitiesCache
    {
        private Dictionary<string, SecurityEntity> _entities;

        private Dictionary<string, List<SecurityEntity>> _groupMembers;

        public EntitiesCache()
        {
            _entities = new Dictionary<string, SecurityEntity>();
            _groupMembers = new Dictionary<string, List<SecurityEntity>>();
        }

        /// <summary>
        /// When an Id is already present, the first entity added is kept.
        /// </summary>
        public void AddSecurityEntity(SecurityEntity entity, bool isGroup)
        {
            if (!_entities.ContainsKey(entity.Id))
                _entities.Add(entity.Id, entity);
        }

        public SecurityEntity GetSecurityEntity(string id)
        {
            SecurityEntity entity;
            if (_entities.TryGetValue(id, out entity))
                return entity;
            return null;
        }


        /// <summary>
        /// User ids not in the cache are dropped, and a user already in the list is not added
        /// again. A group with no known user never gets an entry, so a lookup for it returns null
        /// rather than an empty list.
        /// </summary>
        public void AddGroupMembers(string groupId, string userId)
        {

            List<SecurityEntity> members;
            if (_groupMembers.TryGetValue(groupId, out members))
            {
                SecurityEntity user = GetSecurityEntity(userId);
                if (user != null && !members.Contains(user))
                    members.Add(user);
            }
            else
            {
                members = new List<SecurityEntity>();
                SecurityEntity user = GetSecurityEntity(userId);
                if (user != null)
                {
                    members.Add(user);
                    _groupMembers.Add(groupId, members);
                }
            }
        }

        /// <summary>
        /// Returns the cached list itself, so changes to it change the cache; returns null for an
        /// unknown group id.
        /// </summary>
        public List<SecurityEntity> GetGroupMembersFromDB(string groupId, SecurityEntity groupEntity)
        {
            List<SecurityEntity> members;
            if (_groupMembers.TryGetValue(groupId, out members))
                return members;
            else
            {
                return null;
            }
        }

        public void BackupUserCacheDB()
        {
            if (_entities != null)
            {
                _entities.Clear();
                _entities = null;
            }
            if (_groupMembers != null)
            {
                _groupMembers.Clear();
                _groupMembers = null;
            }
        }
    }
}
