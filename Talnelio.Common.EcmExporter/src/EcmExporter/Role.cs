using System;
using System.Collections.Generic;

namespace Talnelio.Common.EcmExporter
{
    #region Role

    /// <summary>
    /// A role is itself a permission whose mask is the bitwise OR of its member permissions' masks;
    /// for example, masks 0x1 and 0x4 give 0x5.
    /// </summary>
    public class Role : Permission
    {
        #region private variables

        private Permission[] myPermissions;
		
		#endregion

		#region Constructors

        /// <summary>
        /// Creates a new Role object.
        /// </summary>
        /// <param name="id">The Id for the Role.</param>
        /// <param name="name">The name of the Role.</param>
        /// <param name="description">The role's description.</param>
        /// <param name="permissions">The array of <see cref="Permission"/> objects which form this <see cref="Role"/>.</param>
        /// <exception cref="ArgumentNullException"><paramref name="permissions"/> is null.</exception>
        public Role(string id, string name, string description, params Permission[] permissions)
            : base(id, name, description, GetMaskFromPermissions(permissions))
        {
            #region Validation

            // This check runs after the base constructor, so GetMaskFromPermissions must tolerate
            // null and return 0 until this line throws.
            if (permissions == null)
                throw new ArgumentNullException(Res.Strings.Permissions);

            #endregion

            Permissions = permissions;
        }

        private static ulong GetMaskFromPermissions(IEnumerable<Permission> permissions)
        {
            #region Validation
            if (permissions == null)
                return 0;
            #endregion

            ulong mask = 0;

            // A null element in the array would throw here.
            foreach (Permission ringPermission in permissions)
                mask |= ringPermission.Mask;

            return mask;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the collection of <see cref="Permission"/> objects contained in this role.
        /// </summary>
        public Permission[] Permissions
        {
            get { return myPermissions; }
            private set { myPermissions = value; }
        }

		#endregion

		#region Public Methods

		/// <summary>
		/// Writes the Xml representation of this item to the passed writer.
		/// </summary>
		/// <param name="writer">The <see cref="System.Xml.XmlTextWriter"/>.</param>
		public override void WriteXml(System.Xml.XmlTextWriter writer)
		{
            writer.WriteStartElement(Res.Strings.RoleRef);
			writer.WriteAttributeString(Res.Strings.Id, Id);
			writer.WriteAttributeString(Res.Strings.Name, Name);
			writer.WriteAttributeString(Res.Strings.Description, Description);

            #region permissions

            writer.WriteStartElement(Res.Strings.Permissions);

            // Only permission ids are written as references; the permissions themselves are
            // written elsewhere.
            foreach (Permission permission in Permissions)
			{
				writer.WriteStartElement(Res.Strings.PermissionRef);
				writer.WriteAttributeString(Res.Strings.Id, permission.Id);
				writer.WriteEndElement();
			}

            writer.WriteEndElement();

			#endregion

			writer.WriteEndElement();
		}

		#endregion
    }

    #endregion
}
