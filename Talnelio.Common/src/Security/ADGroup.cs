/*
 * Represents a directory group as a Group that also carries an email address and an online flag.
 * The public constructors all funnel into the six-argument one, which hands name, display name,
 * description and sid to the base class. Sid is just another view of the inherited Uid.
 */
namespace Talnelio.Common.Security
{
    public class ADGroup : Group, IADSecurityEntity
    {
        bool isOnlineEntity;
        string email;

        /// <summary>
        /// Default instance: every text field is null and the group is not online.
        /// </summary>
        public ADGroup() : this(null, null, null, null, null)
        {
        }

        public ADGroup(string displayName, string name, string description, string sid)
            : this(displayName, name, description, sid, null)
        {
        }

        /// <summary>
        /// This overload passes name first,
        /// then displayName, to the full constructor.
        /// </summary>
        public ADGroup(string displayName, string name, string description, string sid, string email) : this(name, displayName, description, sid, email, false)
        {
        }

        public ADGroup(string name, string displayName, string description, string sid, string email, bool onlineEntity) : base(name, displayName, description, sid)
        {
            this.email = email;
            this.isOnlineEntity = onlineEntity;
        }

        #region IADSecurityEntity Members

        public virtual string Sid
        {
            get { return Uid; }
            set { Uid = value; }
        }

        public virtual string Email
        {
            get { return email; }
            set
            {
                // Skipping equal values means listeners get the modified event only on an actual
                // change, whereas setting IsOnlineEntity raises no event.
                if (email == value)
                {
                    return;
                }

                email = value;
                RaiseSecurityEntityModified(this, new SecurityEntityEventArgs(this));
            }
        }

        public bool IsGroup
        {
            get { return true; }
        }

        public bool IsOnlineEntity
        {
            get { return isOnlineEntity; }
            set { isOnlineEntity = value; }
        }

        #endregion
    }
}
