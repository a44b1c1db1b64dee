using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Talnelio.Common.Security;
using Talnelio.Common;

namespace Talnelio.DE2.BusinessLogic.Security
{
    /// <summary>
    /// Provides visual and behavioral specific functionality to infostore security.
    /// </summary>
    public abstract class InfoStoreSecurityVisualManager : IDisposable
    {
        protected InfoStoreSecurity _infoStoreSecurity;
        protected ImageList _securityEntityImageList;
        protected int _userIconIndex;
        protected int _groupIconIndex;
        protected int _roleIconIndex;

        private bool _disposed = false;

        protected InfoStoreSecurityVisualManager(InfoStoreSecurity infoStoreSecurity)
        {
            _infoStoreSecurity = infoStoreSecurity;
            // Builds the image list in the constructor so the icon index fields are set before any
            // virtual icon lookup runs.
            InitializeSecurityEntityImageList();
        }

        /// <summary>
        /// Determines if security entities on the infostore have the deny operation, as reported by the infostore security.
        /// </summary>
        public bool HasDenyPermissionOption()
        {
            return _infoStoreSecurity.SupportsDeny;
        }

        /// <summary>
        /// Indicates whether the specified permission mask is visible for the specified item. Default implmentation shows all permissions.
        /// Can be derived by concrete infostore.
        /// </summary>
        /// <returns>true if permission is visible, false if not</returns>
        public virtual bool IsPermissionVisible(InfoItem item, SecurityPermission permission)
        {
            return true;
        }

        /// <summary>
        /// Indicates whether the specified item's permissions can be modified. Default implmentation disables modifications.
        /// Can be derived by concrete infostore.
        /// </summary>
        /// <returns>true if the permissions can be modified, false if not</returns>
        public virtual bool EnableAclVisualModifications(InfoItem item)
        {
            return false;
        }

        /// <summary>
        /// Shows a select security entity form
        /// </summary>
        public virtual SecurityEntityCollection ShowSelectSecurityEntityDialog(InfoItem item)
        {
            using (SelectSecurityEntitiesForm form = new SelectSecurityEntitiesForm(_infoStoreSecurity, item))
            {
                // Cancel or any result other than OK returns null, not an empty collection;
                // callers must check for null.
                if (form.ShowDialog() != DialogResult.OK)
                {
                    return null;
                }

                // The selection is read before the using block disposes the form.
                return form.SelectedEntities;
            }
        }

        /// <summary>
        /// Returns the manage security entities dialog buttons commands for specific infostore.
        /// </summary>
        public virtual ManageSecurityEntitiesDlgButtons GetManageSecurityEntitiesDlgButtonCommands(InfoItem item)
        {
            // The empty ListDictionary means no create commands and so no entity types in the
            // dropdown; null command types leave delete and update without a command. The
            // ampersand marks the keyboard mnemonic letter.
            return new ManageSecurityEntitiesDlgButtons(new ListDictionary(), "&Create", "&Delete", "&Update", null, null);
        }

        /// <summary>
        /// Returns the manage acl dialog buttons commands for specific infostore.
        /// </summary>
        public virtual ManageAclDlgButtons GetManageAclDlgBottonCommands(InfoItem item)
        {
            // Null command types leave add, remove and update without a command by default; the
            // ampersand marks the mnemonic letter.
            return new ManageAclDlgButtons("&Add", "&Remove", "&Update", null, null, null);
        }

        /// <summary>
        /// Gets the security entity display name for the specified type
        /// </summary>
        public virtual string GetEntityTypeDisplayName(Type type)
        {
            // Null means no display name is defined for the type by default.
            return null;
        }

        /// <summary>
        /// Gets the display name for entities in the security entity ui form for a specific infostore.
        /// </summary>
        public virtual string GetGroupMappingEntityDisplayName(SecurityEntity entity)
        {
            return entity.ToString();
        }

        /// <summary>
        /// Gets the display name for entities in the security entity ui form for a specific infostore.
        /// </summary>
        public virtual string GetEntityMappingEntityDisplayName(SecurityEntity entity)
        {
            return entity.ToString();
        }

        protected void InitializeSecurityEntityImageList()
        {
            _securityEntityImageList = new ImageList();
            // Fuchsia pixels in each bitmap become transparent when added below.
            _securityEntityImageList.ColorDepth = ColorDepth.Depth16Bit;

            Bitmap bitmap = EmbeddedResourcesManager.GetBitmap(typeof(InfoStoreSecurity), "user");
            _securityEntityImageList.Images.Add(bitmap, Color.Fuchsia);
            // Each index is taken right after its own Add, so the order of user, group and role
            // here decides the indexes: 0, 1 and 2 in a fresh list.
            _userIconIndex = _securityEntityImageList.Images.Count - 1;

            bitmap = EmbeddedResourcesManager.GetBitmap(typeof(InfoStoreSecurity), "group");
            _securityEntityImageList.Images.Add(bitmap, Color.Fuchsia);
            _groupIconIndex = _securityEntityImageList.Images.Count - 1;

            bitmap = EmbeddedResourcesManager.GetBitmap(typeof(InfoStoreSecurity), "role");
            _securityEntityImageList.Images.Add(bitmap, Color.Fuchsia);
            _roleIconIndex = _securityEntityImageList.Images.Count - 1;
        }

        /// <summary>
        /// Gets the image list index of the specified entity. In most cases the icon index is best determined by type, so this default implementation is typically
        /// what one would need. Derive if you need more specific behavior
        /// </summary>
        public virtual int GetImageListIconIndex(SecurityEntity entity)
        {
            // Anything that is not a Group, roles included, gets the user icon; the role icon
            // index is never chosen here.
            return ((entity is Group) ? _groupIconIndex : _userIconIndex);
        }

        /// <summary>
        /// Gets the image list icon.
        /// </summary>
        public ImageList GetSecurityEntityImageList()
        {
            // Returns null after Dispose, since disposing clears the field.
            return _securityEntityImageList;
        }

        /// <summary>
        /// Gets the display name of a security role. Returns role's display name by default. Derive for specific behavior
        /// </summary>
        public virtual string GetSecurityRoleDisplayName(SecurityRole role)
        {
            return role.DisplayName;
        }

        /// <summary>
        /// Returns whether the security entity should be displayed in entities form. Returns true by default.
        /// </summary>
        public virtual bool IsEntityDisplayedInAccessControlForm(SecurityEntity entity)
        {
            return true;
        }

        public string GetInheritanceMessage(InfoItem item)
        {
            string msg = "Inherit permissions from parent";

            // Only when the item both inherits and has its own ACL does the message mention
            // additional permissions; every other case gets the plain inherit text.
            if (item.HasACL && item.InheritSecurity)
            {
                msg = "Inherits permissions from parent, and has additional permissions";
            }

            return msg;
        }

        // disposable
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // The managed image list is released only on an explicit Dispose; the _disposed
                // flag makes repeated calls do nothing.
                if (disposing && _securityEntityImageList != null)
                {
                    _securityEntityImageList.Dispose();
                    _securityEntityImageList = null;
                }

                _disposed = true;
            }
        }

        // disposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
