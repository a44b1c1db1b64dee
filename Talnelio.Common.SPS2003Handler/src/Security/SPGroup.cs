using System;
using System.Collections.Generic;
using Talnelio.Common.Security;

namespace Talnelio.Common.SPS2003Handler.Security
{
    /// <summary>
    /// Cross-site (SharePoint) group: a group of site users with an owner, which is a site user or
    /// another cross-site group. Its SPS id is stored as the base Uid, as for SPRole.
    /// </summary>
    [Serializable]
    public class SPGroup : Group, ISPSecurityEntity
    {
        private ISPSecurityEntity _owner;
        private GroupType _type;

        public SPGroup()
            : base(null, null, null, null)
        {
        }

        public SPGroup(string name, string description, string spsId)
            : base(name, name, description, spsId)
        {
        }

        public SPGroup(string name, string description, string spsId, ISPSecurityEntity owner, IEnumerable<SecurityEntity> members)
            : base(name, name, description, spsId, members)
        {
            _owner = owner;
        }

        public string SpsId
        {
            get { return Uid; }
            set { Uid = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public ISPSecurityEntity Owner
        {
            get { return _owner; }
            set
            {
                if (ReferenceEquals(_owner, value))
                {
                    return;
                }
                _owner = value;
                RaiseSecurityEntityModified(this, new SecurityEntityEventArgs(this));
            }
        }

        /// <summary>
        /// The site association of the group (owners, members, visitors), Unknown for any other.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public GroupType Type
        {
            get { return _type; }
            set
            {
                if (_type == value)
                {
                    return;
                }
                _type = value;
                RaiseSecurityEntityModified(this, new SecurityEntityEventArgs(this));
            }
        }

        /// <summary>
        /// Builds a group from the values SharePoint reports for it: the owner (a site user when
        /// ownerIsUser, else one of the site's cross-site groups) and the members are looked up in
        /// the site by their SPS ids; ids the site does not know are logged and skipped.
        /// </summary>
        public static SPGroup BuildSPGroupFromParameter(string id, string name, string description, bool ownerIsUser,
            string ownerId, List<string> userIds, Site site)
        {
            var group = new SPGroup(name, description, id);
            if (!string.IsNullOrEmpty(ownerId))
            {
                group._owner = ownerIsUser ? (ISPSecurityEntity)site.GetUserById(ownerId) : site.GetGroupById(ownerId);
                if (group._owner == null)
                {
                    Log.WriteLine("SPS2003Handler", "Owner with ID '{0}' of group '{1}' could not found in the site '{2}'", ownerId, name, site.Url);
                }
            }
            if (userIds != null)
            {
                foreach (string userId in userIds)
                {
                    SPUser user = site.GetUserById(userId);
                    if (user != null)
                    {
                        group.AddEntity(user);
                    }
                    else
                    {
                        Log.WriteLine("SPS2003Handler", "User with ID '{0}' could not found in the site '{1}'", userId, site.Url);
                    }
                }
            }
            return group;
        }
    }
}
