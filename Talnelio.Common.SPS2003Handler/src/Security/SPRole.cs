/*
 * Represents a role as a Group whose Uid doubles as its SpsId, with a role type whose changes
 * raise the entity-modified event. BuildRoleFormXml builds a role from a role element and, when
 * user or group lists are passed, fills its membership by resolving each ID against the Site. Xml
 * writes the role's own attributes back out as a Group element with a numeric type. Clone produces
 * a copy with its own member collection.
 */
using System;
using System.Security;
using System.Text;
using System.Xml;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Security;

namespace Talnelio.Common.SPS2003Handler.Security
{
    [Serializable]
    public class SPRole : Group, ISPSecurityEntity, ICloneable
    {
        private SPRoleType _type;

        public SPRole()
            : base(null, null, null, null)
        {
        }

        /// <summary>
        /// The name is passed twice to the base constructor, and the ID is the last base argument.
        /// </summary>
        public SPRole(string id, string name, string description, SPRoleType type)
            : base(name, name, description, id)
        {
            _type = type;
        }

        [System.Xml.Serialization.XmlAttribute]
        public SPRoleType Type
        {
            get { return _type; }
            set { SetType(value); }
        }

        /// <summary>
        /// Setting the same type again does nothing and raises no event; only a real change
        /// notifies subscribers.
        /// </summary>
        private void SetType(SPRoleType type)
        {
            if (_type == type)
            {
                return;
            }
            _type = type;
            RaiseSecurityEntityModified(this, new SecurityEntityEventArgs(this));
        }

        #region Static Methods
        public static SPRole BuildRoleFormXml(XmlNode xmlNode, XmlNode roleUsersNode, XmlNode roleGroupsNode, Site site)
        {
            // A site is required only when there are member lists to resolve; a bare role element
            // can be built without one.
            if (roleUsersNode != null || roleGroupsNode != null)
            {
                if (site == null)
                {
                    throw new SPS2003HandlerException("Site object cannot be null while users or groups node was specified");
                }
            }

            var roleId = SPSUtils.GetNodeAttr(xmlNode, "ID");
            var roleName = SPSUtils.GetNodeAttr(xmlNode, "Name");
            var description = SPSUtils.GetNodeAttr(xmlNode, "Description");
            var type = SPSUtils.GetNodeAttr(xmlNode, "Type");
            SPRoleType roleType;
            // Type may be numeric, as Xml writes it, or an enum name matched case-insensitively;
            // an unknown name makes Enum.Parse throw, and a number is cast without checking that
            // it is defined.
            if (Utils.IsNumeric(type))
            {
                roleType = (SPRoleType)Convert.ToInt32(type);
            }
            else
            {
                roleType = (SPRoleType)Enum.Parse(typeof(SPRoleType), type, true);
            }
            var roleResult = new SPRole(roleId, roleName, description, roleType);

            if (roleUsersNode != null)
            {
                foreach (XmlNode userStatusNode in roleUsersNode.ChildNodes)
                {
                    var userId = SPSUtils.GetNodeAttr(userStatusNode, "ID");
                    SPSUtils.GetNodeAttr(userStatusNode, "Name");
                    // Users not found in the site are logged and skipped rather than failing the
                    // build.
                    var user = site.GetUserById(userId);
                    if (user != null)
                    {
                        roleResult.AddEntity(user);
                    }
                    else
                    {
                        Log.WriteLine("SPS2003Handler","User with ID '{0}' could not found in the site '{1}'", userId, site.Url);
                    }
                }
            }
            if (roleGroupsNode != null)
            {
                foreach (XmlNode groupStatusNode in roleGroupsNode.ChildNodes)
                {
                    var groupId = SPSUtils.GetNodeAttr(groupStatusNode, "ID");
                    // Group IDs are resolved the same way; a found group is added and the loop
                    // moves on, otherwise the miss is logged.
                    var group = site.GetGroupById(groupId);
                    if (group != null)
                    {
                        roleResult.AddEntity(group);
                        continue;
                    }
                    Log.WriteLine("SPS2003Handler","Cross-site Group with ID '{0}' could not found in the site '{1}'", groupId, site.Url);
                }
            }

            return roleResult;
        }
        #endregion

        public string Xml
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                using (System.IO.StringWriter sw = new System.IO.StringWriter(sb))
                using (XmlTextWriter writer = new XmlTextWriter(sw))
                {
                    // The element is named Group, and Type is written as an integer so that the
                    // numeric branch of BuildRoleFormXml can read it back.
                    writer.WriteStartElement("Group");
                    writer.WriteAttributeString("ID", this.SpsId);
                    writer.WriteAttributeString("Name", this.Name);
                    writer.WriteAttributeString("Description", this.Description);
                    writer.WriteAttributeString("Type", ((int)this.Type).ToString());
                    writer.WriteEndElement();
                    writer.Close();
                }

                return sb.ToString();
            }
        }


        /// <summary>
        /// SpsId is an alias for the base Uid; setting either one changes both.
        /// </summary>
        public string SpsId
        {
            get { return Uid; }
            set { Uid = value; }
        }



        /// <summary>
        /// Creates a new object that is a copy of the current instance.</summary>
        /// <returns>
        /// A new object that is a copy of this instance.</returns>
        public object Clone()
        {
            // MemberwiseClone copies references, so the copy is then given its own entity
            // collection built from this role's members, ClearEvents is run on it and its Id is
            // set to 0.
            var result = (SPRole)base.MemberwiseClone();
            result.ClearEvents();
            result._entities = new Talnelio.Common.Security.SecurityEntityCollection(this._entities);
            result.Id = 0;
            return result;
        }
    }
}
