/*
 * Models a role as a permission that holds other permissions, so a role grants whatever it matches
 * itself plus whatever any contained permission or nested role grants. Its mask is not stored but
 * is recomputed from the contained collection on every read. Changes to the permission set, name,
 * display name, description and deletion flag raise the Modified event, but only when the value
 * actually changes. GetXml writes a role to a single element, and BuildSecurityRoleFromXml
 * rebuilds a role from those attributes, without its contained permissions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Talnelio.Common.Security
{
    [Serializable]
    public class SecurityRole : SecurityPermission
    {
        /// <summary>
        /// Backing delegate for Modified; it is null when nobody subscribes, and ClearEvents resets
        /// it to null.
        /// </summary>
        private EventHandler<SecurityPermissionEventArgs> SecurityRoleModifiedEvent;
        #region Private Variables

        /// <summary>
        /// Set only through the constructor here; BuiltIn exposes it read-only.
        /// </summary>
        protected bool _builtIn;
        private bool _isDeleted;
        /// <summary>
        /// Starts as an empty collection, so HasPermission and Value work on roles built with the
        /// parameterless or name-only constructors.
        /// </summary>
        private SecurityPermissionCollection _permissions = new SecurityPermissionCollection();
        #endregion

        #region Constructors

        public SecurityRole()
        {
        }

        public SecurityRole(string name)
            :
            this(name, null, false, null)
        {
        }

        public SecurityRole(string name, string description, IEnumerable<SecurityPermission> permissions)
            :
            this(name, description, false, permissions)
        {
        }

        public SecurityRole(string name, string description, bool builtIn)
            :
            this(name, description, builtIn, null)
        {
        }

        /// <summary>
        /// A non-null sequence is copied into a new collection through the Permissions setter, so
        /// the circular check runs; no handler can be attached yet, so the Modified raised there
        /// reaches nobody.
        /// </summary>
        public SecurityRole(string name, string description, bool builtIn, IEnumerable<SecurityPermission> permissions)
            :
            base(name, description)
        {
            if (permissions != null)
            {
                Permissions = new SecurityPermissionCollection(permissions);
            }
            _builtIn = builtIn;
        }
        #endregion

        public event EventHandler<SecurityPermissionEventArgs> Modified
        {
            add { SecurityRoleModifiedEvent += value; }
            remove { SecurityRoleModifiedEvent -= value; }
        }

        /// <summary>
        /// The sender is passed through as given, while the event args always carry this role.
        /// </summary>
        protected void RaiseSecurityRoleModified(object sender)
        {
            if (SecurityRoleModifiedEvent != null)
            {
                SecurityRoleModifiedEvent(sender, new SecurityPermissionEventArgs(this));
            }
        }

        #region Public Properties
        public SecurityPermissionCollection Permissions
        {
            get { return _permissions; }
            // Every entry is checked before anything is assigned, so on failure the old collection
            // stays in place and no event is raised.
            set
            {
                // check for circular references
                foreach (var permission in value)
                {
                    if (permission.HasPermission(this))
                    {
                        throw new ArgumentException("The role '" + permission.Name, "value");
                    }
                }
                _permissions = value;

                RaiseSecurityRoleModified(this);
            }
        }

        /// <summary>
        /// Recurses through nested roles: if role A holds role B and B holds P, then
        /// A.HasPermission(P) fails the base check and asks B, which returns true.
        /// </summary>
        public override bool HasPermission(SecurityPermission permission)
        {
            // if the role is an exact match then full stop
            if (base.HasPermission(permission))
            {
                return true;
            }

            // have to go through each of the subroles and see if any of them has the permission
            foreach (var perm in _permissions)
            {
                if (perm.HasPermission(permission))
                {
                    return true;
                }
            }
            return false;
        }

        public bool BuiltIn
        {
            get { return _builtIn; }
        }

        /// <summary>
        /// -1 means the role has no unique id; SecurityRoleCollection never matches roles by an id
        /// of -1.
        /// </summary>
        public virtual int UniqueID
        {
            get { return -1; }
        }

        public string DisplayName
        {
            get
            {
                return base.DisplayName;
            }
            set
            {
                // string.Compare is case-sensitive and treats two nulls as equal, so assigning the
                // same value, or null over null, raises nothing.
                if (string.Compare(_displayName, value) != 0)
                {
                    _displayName = value;
                    RaiseSecurityRoleModified(this);
                }
            }
        }

        public string Description
        {
            get
            {
                return base.Description;
            }
            set
            {
                if (string.Compare(_description, value) != 0)
                {
                    _description = value;
                    RaiseSecurityRoleModified(this);
                }
            }
        }

        public string Name
        {
            get { return base.Name; }
            set
            {
                // A change in case alone counts as a change here and raises Modified.
                if (_name.CompareTo(value) != 0)
                {
                    _name = value;
                    RaiseSecurityRoleModified(this);
                }
            }
        }

        public override ulong[] Value
        {
            get
            {
                // Derived only from the contained permissions, so a role with an empty collection
                // has whatever mask an empty collection reports.
                return _permissions.GetPermissionsMask();
            }
        }

        /// <summary>
        /// A single shared instance, so any change made to it through its setters is seen by every
        /// caller that uses it.
        /// </summary>
        public static readonly SecurityRole NoRole = new SecurityRole("NoRole", "Has No Permissions", false);
        #endregion

        public bool IsDeleted
        {
            get { return _isDeleted; }
            // This only sets a flag and raises Modified; nothing is removed from any collection
            // here.
            set
            {
                if (value == _isDeleted)
                {
                    return;
                }
                _isDeleted = value;
                RaiseSecurityRoleModified(this);
            }
        }

        protected void ClearEvents()
        {
            // Drops every subscriber at once.
            SecurityRoleModifiedEvent = null;
        }

        #region Xml Functionality
        /// <summary>
        /// Produces one empty element with five attributes; BuiltIn is written as "True" or
        /// "False", and Mask holds only the first word of Value.
        /// </summary>
        public string GetXml()
        {
            var sb = new System.Text.StringBuilder();

            using (var w = new StringWriter(sb, System.Globalization.CultureInfo.InvariantCulture))
            {
                using (var writer = new XmlTextWriter(w))
                {
                    writer.WriteStartElement("SecurityRole");
                    writer.WriteAttributeString("Name", Name);
                    writer.WriteAttributeString("DisplayName", DisplayName);
                    writer.WriteAttributeString("Description", Description);
                    writer.WriteAttributeString("BuiltIn", BuiltIn.ToString());
                    writer.WriteAttributeString("Mask", Value[0].ToString());

                    writer.WriteEndElement();
                }
            }
            return sb.ToString();
        }


        public static SecurityRole BuildSecurityRoleFromXml(string xml)
        {
            var doc = new XmlDocument();
            // LoadXml throws XmlException on malformed input before any role is built.
            doc.LoadXml(xml);
            return BuildSecurityRoleFromXmlNode(doc.DocumentElement);
        }

        /// <summary>
        /// Missing attributes fall back to empty strings or false, and Mask is not read, so the
        /// rebuilt role has no contained permissions; an empty display name falls back to the name.
        /// </summary>
        private static SecurityRole BuildSecurityRoleFromXmlNode(XmlNode node)
        {
            var name = XmlUtils.GetNodeAttrStr(node, "Name", string.Empty);
            var description = XmlUtils.GetNodeAttrStr(node, "Description", string.Empty);
            var builtIn = XmlUtils.GetNodeAttrBool(node, "BuiltIn", false);
            var displayName = XmlUtils.GetNodeAttrStr(node, "DisplayName", string.Empty);
            return new SecurityRole(name, description, builtIn)
            {
                DisplayName = string.IsNullOrEmpty(displayName) ? name : displayName
            };
        }
        #endregion
    }
}
