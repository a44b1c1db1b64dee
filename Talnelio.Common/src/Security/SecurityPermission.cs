/*
 * Defines a named permission identified by an array of unsigned bit values, along with an event
 * payload that carries one. All constructors funnel into the six-argument overload, and after
 * construction only the display name and Id can change. SecurityPermissionCollection keys each
 * permission by Value[0] and ORs those first elements into a combined mask, so two permissions
 * that share Value[0] cannot both be added.
 */
using System;
using System.Security.Permissions;
using System.Xml.Serialization;

namespace Talnelio.Common.Security
{
    public class SecurityPermissionEventArgs : EventArgs
    {
        public readonly SecurityPermission Permission;

        public SecurityPermissionEventArgs(SecurityPermission permission)
        {
            Permission = permission;
        }
    }

    [Serializable()]
    public class SecurityPermission
    {
        /// <summary>
        /// Shared read-only instance whose only value element is 0, so it adds no bits when ORed
        /// into a collection mask.
        /// </summary>
        public static readonly SecurityPermission NoPermissions = new SecurityPermission("NoPermissions", "No Permissions", 0, "", true);

        protected string _name;
        protected string _displayName;
        protected ulong[] _value;
        protected string _description;
        protected SecurityPermissionCollection _dependencies;
        protected bool _readonly;
        private Int32 _id;


        public SecurityPermission() { }

        /// <summary>
        /// Stores a one-element value array holding 0 and a null display name, so DisplayName falls
        /// back to the name.
        /// </summary>
        public SecurityPermission(string name, string description) : this(name, null, new ulong[1], description, false, null) { }

        public SecurityPermission(string name, string displayName, ulong value) : this(name, displayName, value, string.Empty, false) { }

        public SecurityPermission(string name, string displayName, ulong value, string description, bool readOnly) : this(name, displayName, new ulong[] { value }, description, readOnly, null) { }

        public SecurityPermission(string name, string displayName, ulong[] value, string description, bool readOnly) : this(name, displayName, value, description, readOnly, null) { }

        public SecurityPermission(string name, string displayName, ulong[] value, string description, bool readOnly, SecurityPermissionCollection dependencies)
        {
            // Only the name is validated: a whitespace-only name such as "  " fails the trimmed
            // check below, while a valid name is stored untrimmed.
            if (name == null) throw new ArgumentNullException("name");
            if (String.IsNullOrEmpty(name.Trim())) throw new ArgumentException("Empty string", "name");

            _name = name;
            _displayName = displayName;
            _value = value;
            _description = description;
            _readonly = readOnly;
            _dependencies = dependencies;
        }

        public virtual bool HasPermission(SecurityPermission permission)
        {
            // Compares references, so a separate instance with the same name and value yields
            // false unless a subclass overrides this.
            return (permission == this);
        }

        public string Name
        {
            get { return _name; }
        }

        public string DisplayName
        {
            get
            {
                string result = _displayName;
                // For example, a permission built with the two-argument constructor has a null
                // display name and reports its name here.
                if (result == null) result = _name;
                return (result);
            }
            set { _displayName = value; }
        }

        public virtual ulong[] Value
        {
            get { return _value; }
        }

        public string Description
        {
            get { return _description; }
        }
        
        public bool Readonly
        {
            get { return _readonly; }
        }

        public SecurityPermissionCollection Dependencies
        {
            get { return _dependencies; }
        }

        public Int32 Id
        {
            // No constructor assigns this, so it reads 0 until it is set.
            get { return _id; }
            set { _id = value; }
        }
    }
}
