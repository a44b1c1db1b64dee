using System;

namespace Talnelio.Common.SPS2003Handler.Security
{
    /// <summary>
    /// Permission tied to an SPRights, PortalRight or SPBasePermissions mask; all constructors
    /// funnel into the ulong overload, which also records visibility and dependencies.
    /// </summary>
    [Serializable]
    public class SPPermission : Talnelio.Common.Security.SecurityPermission
    {
        /// <summary>
        /// Fixed at construction; there is no setter.
        /// </summary>
        private readonly PermissionVisibility _visible;

        /// <summary>
        /// Initializes a new instance of the <see cref="SPPermission"/> class
        /// </summary>
        public SPPermission()
            : base(null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SPPermission"/> class with the specified <paramref name="name"/>, 
        /// <paramref name="displayName"/> and <paramref name="permissionMask"/>.
        /// </summary>
        /// <param name="name">The internal name of the permission</param>
        /// <param name="displayName">The display name of the permission</param>
        /// <param name="permissionMask">The rights mask that determine what the permission represents</param>
        /// <param name="description">The description of the permission</param>
        public SPPermission(string name, string displayName, PortalRight permissionMask, string description)
            : this(name, displayName, (long)permissionMask, description, true)
        { }
        /// <summary>
        /// Initializes a new instance of the <see cref="SPPermission"/> class with the specified <paramref name="name"/>, 
        /// <paramref name="displayName"/> and <paramref name="permissionMask"/>.
        /// </summary>
        /// <param name="name">The internal name of the permission</param>
        /// <param name="displayName">The display name of the permission</param>
        /// <param name="permissionMask">The rights mask that determine what the permission represents</param>
        /// <param name="description">The description of the permission</param>
        public SPPermission(string name, string displayName, SPRights permissionMask, string description)
            : this(name, displayName, (long)permissionMask, description, true)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="SPPermission"/> class with the specified <paramref name="name"/>, <paramref name="displayName"/>,
        /// <paramref name="permissionMask"/> and <paramref name="dependencies"/> for WSS 2003.
        /// </summary>
        /// <param name="name">The internal name of the permission</param>
        /// <param name="displayName">The display name of the permission</param>
        /// <param name="permissionMask"></param>
        /// <param name="description">The description of the permission</param>
        /// <param name="readOnly">Indicating the read only of this instance of <see cref="SPPermission"/> </param>
        /// <param name="dependencies">A list of dependencies permissions of this permission</param>
        public SPPermission(string name, string displayName, long permissionMask, string description, bool readOnly, params SPPermission[] dependencies)
            : this(name, displayName, (SPRights)permissionMask, description, readOnly, dependencies)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="SPPermission"/> class with the specified <paramref name="name"/>, <paramref name="displayName"/>,
        /// <paramref name="permissionMask"/> and <paramref name="dependencies"/>.
        /// </summary>
        /// <param name="name">The internal name of the permission</param>
        /// <param name="displayName">The display name of the permission</param>
        /// <param name="permissionMask"></param>
        /// <param name="description">The description of the permission</param>
        /// <param name="readOnly">Indicating the read only of this instance of <see cref="SPPermission"/> </param>
        /// <param name="dependencies">A list of dependencies permissions of this permission</param>
        public SPPermission(string name, string displayName, SPRights permissionMask, string description, bool readOnly, params SPPermission[] dependencies)
            : this(name, displayName, permissionMask, description, readOnly, PermissionVisibility.Site, dependencies)
        {
        }

        /// <summary>
        /// Same as the SPRights overload: visibility defaults to Site.
        /// </summary>
        public SPPermission(string name, string displayName, PortalRight permissionMask, string description, bool readOnly, params SPPermission[] dependencies)
            : this(name, displayName, permissionMask, description, readOnly, PermissionVisibility.Site, dependencies)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="SPPermission"/> class with the specified <paramref name="name"/>, <paramref name="displayName"/>,
        /// <paramref name="permissionMask"/> and <paramref name="dependencies"/>.
        /// </summary>
        /// <param name="name">The internal name of the permission</param>
        /// <param name="displayName">The display name of the permission</param>
        /// <param name="permissionMask"></param>
        /// <param name="description">The description of the permission</param>
        /// <param name="readOnly">Indicating the read only of this instance of <see cref="SPPermission"/> </param>
        /// <param name="visible">Detemines the visibility of the permission.</param>
        /// <param name="dependencies">A list of dependencies permissions of this permission</param>
        public SPPermission(string name, string displayName, SPRights permissionMask, string description, bool readOnly, PermissionVisibility visible, params SPPermission[] dependencies)
            : this(name, displayName, (ulong)permissionMask, description, readOnly, visible, dependencies)
        {
        }

        /// <summary>
        /// The PortalRight mask is widened to ulong before reaching the base constructor.
        /// </summary>
        public SPPermission(string name, string displayName, PortalRight permissionMask, string description, bool readOnly, PermissionVisibility visible, params SPPermission[] dependencies)
            : this(name, displayName, (ulong)permissionMask, description, readOnly, visible, dependencies)
        {
        }

        /// <summary>
        /// Short form: read-only, Site visibility and no dependencies.
        /// </summary>
        public SPPermission(string name, string displayName, SPBasePermissions permissionMask, string description)
            : this(name, displayName, permissionMask, description, true)
        {
        }

        /// <summary>
        /// Visibility defaults to Site when not given.
        /// </summary>
        public SPPermission(string name, string displayName, SPBasePermissions permissionMask, string description, bool readOnly, params SPPermission[] dependencies)
            : this(name, displayName, permissionMask, description, readOnly, PermissionVisibility.Site, dependencies)
        {
        }

        /// <summary>
        /// The SPBasePermissions mask is passed through as ulong without change.
        /// </summary>
        public SPPermission(string name, string displayName, SPBasePermissions permissionMask, string description, bool readOnly, PermissionVisibility visible, params SPPermission[] dependencies)
            : this(name, displayName, (ulong)permissionMask, description, readOnly, visible, dependencies)
        {
        }

        public SPPermission(string name, string displayName, ulong permissionMask, string description, bool readOnly, PermissionVisibility visible, params SPPermission[] dependencies)
            : base(name, displayName, permissionMask, description, readOnly)
        {
            _visible = visible;
            // Dependencies stay as whatever the base class holds when none are passed; an empty
            // params array is treated like null.
            if (dependencies != null && dependencies.Length > 0)
            {
                _dependencies = new Common.Security.SecurityPermissionCollection(dependencies);
            }
        }

        /// <summary>
        /// Gets a value indicating the visibilty of this <see cref="SPPermission"/>
        /// </summary>
        public PermissionVisibility Visible
        {
            get { return _visible; }
        }
    }
}
