namespace Talnelio.Common.Security
{
    public class ADUser : User, IADSecurityEntity
    {
        bool isOnlineEntity;

        public ADUser() : this(null, null, null, null)
        {
        }

        public ADUser(string displayName, string name, string sid)
            : this(displayName, name, sid, null)
        {
        }

        public ADUser(string displayName, string name, string sid, string email)
            : this(displayName, name, sid, email, false)
        {
        }

        public ADUser(string displayName, string name, string sid, string email, bool onlineEntity)
            : base(name, displayName, sid, email)
        {
            this.isOnlineEntity = onlineEntity;
        }

        #region IADSecurityEntity Members

        /// <summary>
        /// Sid shares storage with Uid, so setting either one changes both.
        /// </summary>
        public virtual string Sid
        {
            get { return Uid; }
            set { Uid = value; }
        }

        public bool IsGroup
        {
            get { return false; }
        }

        public bool IsOnlineEntity
        {
            get { return isOnlineEntity; }
            set { isOnlineEntity = value; }
        }

        #endregion
    }
}
