/*
 * Represents a SharePoint user or domain group by wrapping an Active Directory security entity and
 * adding SharePoint-only data: the SharePoint ID, a note, a site-collection-admin flag, an
 * optional display name and an online flag. Name, LoginName, Sid and Uid are read and written
 * straight through to the wrapped entity. DisplayName and Email use a local value and fall back to
 * the entity's value when that is null. The static builders read a User XML element:
 * BuildSPUserFormXml resolves the entity through a shared AD cache and adds missing ones, while
 * BuildSPUserFormXmlRaw creates a fresh entity on each call. Xml and XmlBrief write the user back
 * as a User element.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Talnelio.Common.Security;

namespace Talnelio.Common.SPS2003Handler.Security
{
    public class SPUser : User, IADSecurityEntity, ISPSecurityEntity
    {
        #region Fields

        /// <summary>
        /// Backing field for IsOnlineEntity, set only by the seven-argument constructor and the
        /// IsOnlineEntity setter.
        /// </summary>
        bool _isOnlineEntiry = false;
        /// <summary>
        /// The wrapped AD user or group. The parameterless constructor leaves it null, and until
        /// AdEntity is set, Name, LoginName, Sid, Uid, IsGroup and the DisplayName and Email
        /// fallbacks throw NullReferenceException.
        /// </summary>
        private IADSecurityEntity _adEntity;
        private string _spsId;
        private string _note;
        private bool _isSiteCollectionAdmin;

        #endregion

        #region C'Tor

        /// <summary>
        /// Every shorter constructor chains down to the seven-argument one. Omitted values default
        /// to null, except the note, which becomes an empty string, and the two flags, which become
        /// false.
        /// </summary>
        public SPUser() : this(null, null, null) {}
        public SPUser(IADSecurityEntity adUserGroup) : this(adUserGroup, null) {}
        public SPUser(IADSecurityEntity adUserGroup, string spsId) : this(adUserGroup, spsId, null) {}
        public SPUser(IADSecurityEntity adUserGroup, string spsId, string email) : this(adUserGroup, spsId, email, "", false) {}
        public SPUser(IADSecurityEntity adUserGroup, string spsId, string email, string note, bool isSiteCollectionAdmin)
            : this(adUserGroup, spsId, null, email, note, isSiteCollectionAdmin) { }
        public SPUser(IADSecurityEntity adUserGroup, string spsId, string displayName, string email, string note, bool isSiteCollectionAdmin)
            : this(adUserGroup, spsId, displayName, email, note, isSiteCollectionAdmin, false) { }
        /// <summary>
        /// Only the email is passed to the User base and its other arguments are null, since Name
        /// and Uid are overridden to read from the AD entity.
        /// </summary>
        public SPUser(IADSecurityEntity adUserGroup, string spsId, string displayName, string email, string note,
            bool isSiteCollectionAdmin, bool onlineEntity) : base (null, null, null, email)
        {
            _spsId = spsId;
            _adEntity = adUserGroup;
            _note = note;
            // A null _displayName means DisplayName reads through to the AD entity.
            _displayName = displayName;
            _isSiteCollectionAdmin = isSiteCollectionAdmin;
            _isOnlineEntiry = onlineEntity;
        }

        #endregion


        #region SPUser specific Members

        
        /// <summary>
        /// SharePoint inner object ID
        /// </summary>
        public string SpsId
        {
            get { return _spsId; }
            set
            {
                // An equal value returns early, so assigning the same value fires no
                // SecurityEntityModified event. The Note, IsSiteCollectionAdmin, DisplayName,
                // Email and AdEntity setters follow the same pattern.
                if (_spsId == value)
                    return;
                _spsId = value;
                RaiseSecurityEntityModified(this, new SecurityEntityEventArgs(this));
            }
        }
        public string Note
        {
            get { return _note; }
            set
            {
                if (_note == value)
                    return;
                _note = value;
                RaiseSecurityEntityModified(this, new SecurityEntityEventArgs(this));
            }
        }
        public bool IsSiteCollectionAdmin
        {
            get { return _isSiteCollectionAdmin; }
            set
            {
                if (_isSiteCollectionAdmin == value)
                    return;
                _isSiteCollectionAdmin = value;
                RaiseSecurityEntityModified(this, new SecurityEntityEventArgs(this));
            }
        }
        public override string DisplayName
        {
            get
            {
                // A null local name falls back to the AD entity's DisplayName, and assigning null
                // later restores that fallback.
                if (_displayName == null)
                    return _adEntity.DisplayName;
                return _displayName;
            }
            set
            {
                if (_displayName != value)
                {
                    _displayName = value;
                    RaiseSecurityEntityModified(this, new SecurityEntityEventArgs(this));
                }
            }
        }
        #endregion

        #region ADSecurityEntity Members
        public override string Name
        {
            // Name and LoginName both read and write the AD entity's Name, and neither raises
            // SecurityEntityModified. If several SPUser objects wrap the same entity, a write here
            // changes it for all of them.
            get { return _adEntity.Name; }
            set { _adEntity.Name = value; }
        }
        public string LoginName
        {
            get { return _adEntity.Name; }
            set { _adEntity.Name = value; }
        }
        public override string Uid
        {
            // The base User identity is the AD SID, so Uid and Sid always return the same value.
            get { return _adEntity.Sid; }
            set { _adEntity.Sid = value;  }
        }
        public string Sid
        {
            get { return _adEntity.Sid; }
            set { _adEntity.Sid = value; }
        }
        public override string Email
        {
            get
            {
                // The local email wins, and the AD entity's email is returned only when it is
                // null. The setter compares against the local value alone, so assigning a value
                // equal to the fallback still stores it and raises the event.
                if (base.Email == null)
                    return _adEntity.Email;
                return base.Email;
            }
            set
            {
                if (base.Email == value)
                    return;
                base.Email = value;
                RaiseSecurityEntityModified(this, new SecurityEntityEventArgs(this));
            }
        }
        /// <summary>
        /// Security object.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public IADSecurityEntity AdEntity
        {
            get { return _adEntity; }
            set
            {
                // Interface operands compare by reference, so a different object with equal data
                // still counts as a change.
                if (_adEntity == value)
                    return;
                _adEntity = value;
                RaiseSecurityEntityModified(this, new SecurityEntityEventArgs(this));
            }
        }

        public bool IsGroup
        {
            get { return _adEntity.IsGroup; }
        }
        #endregion


        /// <summary>
        /// User's data from source XML's Node
        /// </summary>
        /// <param name="adUsersGroups">SPHandler's AD security entity cache.</param>
        public static SPUser BuildSPUserFormXml(string xml, ADSecurityEntityCollection adUsersGroups)
        {
            // LoadXml throws XmlException on malformed text. The root element is handed to the
            // XmlNode overload, which performs the null check on adUsersGroups.
            XmlDocument tempDoc = new XmlDocument();
            tempDoc.LoadXml(xml);
            return BuildSPUserFormXml(tempDoc.DocumentElement, adUsersGroups);
        }
        /// <summary>
        /// User's data from source XML's Node
        /// </summary>
        public static SPUser BuildSPUserFormXmlRaw(
            XmlNode xmlNode)
        {
         
            // Reads the same attributes as BuildSPUserFormXml but uses no cache. Each call builds
            // a new ADGroup or ADUser, and no existing entity is type-checked.
            string id = SPSUtils.GetNodeAttr(xmlNode, "ID");
            string sid = SPSUtils.GetNodeAttr(xmlNode, "Sid");
            string name = SPSUtils.GetNodeAttr(xmlNode, "Name");
            string loginName = SPSUtils.GetNodeAttr(xmlNode, "LoginName");
            string email = SPSUtils.GetNodeAttr(xmlNode, "Email");
            string notes = SPSUtils.GetNodeAttr(xmlNode, "Notes");
            bool isSiteAdmin = SPSUtils.GetNodeAttrBool(xmlNode, "IsSiteAdmin");
            bool isDomainGroup = SPSUtils.GetNodeAttrBool(xmlNode, "IsDomainGroup");

            // A missing SID falls back to LoginName, or to Name when LoginName is null. An empty
            // but non-null LoginName is still chosen and leaves the SID empty. Example: Sid empty,
            // LoginName null and Name "Readers" gives sid "Readers".
            if (string.IsNullOrEmpty(sid))
                sid = loginName ?? name;

            IADSecurityEntity securityEntity;
            // Only ADGroup receives the notes; ADUser is built without them, though the SPUser
            // still keeps them as Note.
            if (isDomainGroup)
                securityEntity = new ADGroup(name, loginName, notes, sid, email);
            else
                securityEntity = new ADUser(name, loginName, sid, email);

            // The display name stays null here, so DisplayName reads the new entity's value.
            return new SPUser(securityEntity, id, email, notes, isSiteAdmin);
        }
		
        /// <summary>
        /// Creates a SPUser representing the user and the real Active Directory object;
        /// Updates the AD security entities collection  - if needed.
        /// </summary>
        /// <param name="adUsersGroups">We update the adUsersGroups in case the needed Sid wasn't found</param>
        public static SPUser BuildSPUserFormXml(
            XmlNode xmlNode, ADSecurityEntityCollection adUsersGroups)
        {
            // Checked up front because BuildSPUserObject uses the cache without checking it.
            if (adUsersGroups == null)
                throw new ArgumentNullException("adUsersGroups");
            
            string id = SPSUtils.GetNodeAttr(xmlNode, "ID");
            string sid = SPSUtils.GetNodeAttr(xmlNode, "Sid");
            string name = SPSUtils.GetNodeAttr(xmlNode, "Name");
            string loginName = SPSUtils.GetNodeAttr(xmlNode, "LoginName");
            string email = SPSUtils.GetNodeAttr(xmlNode, "Email");
            string notes = SPSUtils.GetNodeAttr(xmlNode, "Notes");
            bool isSiteAdmin = SPSUtils.GetNodeAttrBool(xmlNode, "IsSiteAdmin");
            bool isDomainGroup = SPSUtils.GetNodeAttrBool(xmlNode, "IsDomainGroup");

            if (string.IsNullOrEmpty(sid))
                sid = loginName ?? name;

            
            return BuildSPUserObject(id, sid, name, loginName, email, notes, isSiteAdmin, isDomainGroup, adUsersGroups);
        }

        public static SPUser BuildSPUserObject(string id, string sid, string name, string loginName,
            string email, string notes, bool isSiteAdmin,
            bool isDomainGroup, ADSecurityEntityCollection adUsersGroups)
        {
            // Repeated here so that direct callers passing an empty SID get the same
            // LoginName-then-Name fallback as the XML builders.
            if (string.IsNullOrEmpty(sid))
                sid = loginName ?? name;

            // Looks the SID up in the shared cache, and a found entity is reused instead of
            // building a new one.
            IADSecurityEntity securityEntity = adUsersGroups.GetBySid(sid);
            // A type mismatch is fatal for groups, which throw, but is only logged for users.
            // Example: an ADGroup found for a non-group row is logged as a warning and then
            // wrapped anyway.
            if (isDomainGroup)
            {
                // Domain group is not found in adUsersGroups - Add this group
                if (securityEntity == null)
                {
                    securityEntity = new ADGroup(name, loginName, notes, sid, email);
                    // Adding the new entity lets later calls with the same SID find and reuse it,
                    // so the cache grows as users are read.
                    adUsersGroups.Add(securityEntity);
                }
                else if (!(securityEntity is ADGroup))
                    throw new SPS2003HandlerException(
                        "AdEntity with Name '{0}' - SID '{1}' should be a ADGroup type",
                        name, sid);
            }
            else
            {
                if (securityEntity == null)
                {
                    securityEntity = new ADUser(name, loginName, sid, email);
                    adUsersGroups.Add(securityEntity);
                }
                else if (!(securityEntity is ADUser))
                    Log.WriteLine("SPS2003Handler","Warning!!! AdEntity with Name '{0}' - SID '{1}' should be a ADUser type", name, sid);
            }
            return new SPUser(securityEntity, id, email, notes, isSiteAdmin);
        }

        public string Xml
        {
            get
            {
                // WriteStartDocument is never called, so the result is only a self-closing User
                // element with no XML declaration. Its attributes match the ones the builders
                // read.
                StringBuilder sb = new StringBuilder();
                using (StringWriter sw = new StringWriter(sb))
                {
                    using( XmlTextWriter xml = new XmlTextWriter(sw)) 
                    {
                        xml.WriteStartElement("User");
                            xml.WriteAttributeString("ID", SpsId);
                            xml.WriteAttributeString("Sid", Sid);
                            // The Name attribute carries DisplayName, not the AD Name, and reading
                            // it back passes that value to the new entity as its name.
                            xml.WriteAttributeString("Name", DisplayName);
                            xml.WriteAttributeString("LoginName", LoginName);
                            xml.WriteAttributeString("Email", Email);
                            xml.WriteAttributeString("Notes", Note);
                            // Invariant culture writes "True" or "False".
                            xml.WriteAttributeString("IsSiteAdmin", IsSiteCollectionAdmin.ToString(CultureInfo.InvariantCulture));
                            // Any entity that is not an ADUser is written as a domain group.
                            xml.WriteAttributeString("IsDomainGroup", AdEntity is ADUser ? bool.FalseString: bool.TrueString);
                        xml.WriteEndElement();
                        // Close flushes the writer into sb before the builder is read.
                        xml.Close();
                    }
                }
                return sb.ToString();
            }
        }
      
        /// <summary>
        /// Omits ID, Sid, IsSiteAdmin and IsDomainGroup and keeps only the descriptive attributes.
        /// </summary>
        public string XmlBrief
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                using (StringWriter sw = new StringWriter(sb))
                {
                    using (XmlTextWriter xml = new XmlTextWriter(sw))
                    {
                        xml.WriteStartElement("User");
                        xml.WriteAttributeString("Name", DisplayName);
                        xml.WriteAttributeString("LoginName", LoginName);
                        xml.WriteAttributeString("Email", Email);
                        xml.WriteAttributeString("Notes", Note);
                        xml.WriteEndElement();
                        xml.Close();
                    }
                }
                return sb.ToString();
            }
        }

        public bool IsOnlineEntity
        {
            get
            {
                return _isOnlineEntiry;
            }
            // Unlike the other setters, this one has no equality check and raises no
            // SecurityEntityModified event.
            set
            {
                _isOnlineEntiry = value;
            }
        }
    }
}
