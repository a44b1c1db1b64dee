/*
 * Tracks permission mapping changes and tears the handler down. The handlers for the security
 * object's permission mapping events record each mapping and each mapping entry in two
 * dictionaries as Added, Modified or Removed. Successive events are folded into one net state, and
 * changes raised while the store is loading are ignored. Dispose releases the database boundary,
 * detaches every store and security event handler, clears the caches and disposes the value
 * mappings data set, and a flag turns later calls into no-ops. The remaining helpers copy
 * collections and coerce loosely typed values to bool and int.
 */
namespace Talnelio.DE2.DataAccess
{
    using System;
    using Talnelio.Common;
    using Talnelio.Common.Commands;
    using Talnelio.Common.Db;
    using Talnelio.DE2.BusinessLogic;
    using Talnelio.DE2.BusinessLogic.Security;
    using Talnelio.DE2.Common;
    using System.Collections;
    using System.Collections.Generic;

    public abstract partial class InfoStoreDbHandler : IDisposable
    {
        /// <summary>
        /// Static, so a single lock object is shared by every handler instance in the process.
        /// </summary>
        static readonly object _lockDeleteTable = new object();

        #region Permission Mappings

        /// <summary>
        /// Folds a mapping removal into its tracked state. An untracked mapping becomes Removed. A
        /// mapping still tracked as Added is dropped, so add-then-remove leaves no record. Modified
        /// or Removed become Removed.
        /// </summary>
        private void OnPermissionMappingRemoved(object sender, PermissionMappingEventArgs e)
        {
            if (_infoStore.IsLoading == true)
                return;

            ModificationType result;
            if (!_modifiedPermissionMappings.TryGetValue(e.Mapping, out result))
            {
                _modifiedPermissionMappings[e.Mapping] = ModificationType.Removed;
                return;
            }

            if (result == ModificationType.Added)
                _modifiedPermissionMappings.Remove(e.Mapping);
            else if (result == ModificationType.Modified || result == ModificationType.Removed)
                _modifiedPermissionMappings[e.Mapping] = ModificationType.Removed;
        }

        /// <summary>
        /// Records an entry added to a mapping. Entries of a mapping tracked as Added are not
        /// tracked on their own, and adding to a mapping tracked as Removed throws. An entry
        /// removed earlier and added again becomes Modified, an untracked entry becomes Added, and
        /// an entry already Added or Modified throws.
        /// </summary>
        private void OnPermissionMappingEntryAdded(object sender, PermissionMappingEntryEventArgs e)
        {
            if (_infoStore.IsLoading == true)
                return;

            ModificationType result;
            if (_modifiedPermissionMappings.TryGetValue(e.Mapping, out result))
            {
                if (result == ModificationType.Added)
                    return;
                else if (result == ModificationType.Removed)
                    throw new DEUnexpectedException();
            }

            if (_modifiedPermissionMappingEntry.TryGetValue(e.Entry, out result))
            {
                if (result == ModificationType.Removed)
                    _modifiedPermissionMappingEntry[e.Entry] = ModificationType.Modified;
                else
                    throw new DEUnexpectedException();
            }
            else
            {
                _modifiedPermissionMappingEntry.Add(e.Entry, ModificationType.Added);
            }
        }

        /// <summary>
        /// Records an entry removed from a mapping, but nothing is recorded for entries of a
        /// mapping tracked as Added or Removed.
        /// </summary>
        private void OnPermissionMappingEntryRemoved(object sender, PermissionMappingEntryEventArgs e)
        {
            if (_infoStore.IsLoading == true)
                return;

            ModificationType result;
            if (_modifiedPermissionMappings.TryGetValue(e.Mapping, out result))
            {
                if (result == ModificationType.Added)
                    return;
                else if (result == ModificationType.Removed)
                    return;
            }
            // Uses the same folding as for mappings. Untracked becomes Removed, Added is dropped
            // so that add-then-remove leaves nothing, and Modified or Removed become Removed.
            if (!_modifiedPermissionMappingEntry.TryGetValue(e.Entry, out result))
            {
                _modifiedPermissionMappingEntry.Add(e.Entry, ModificationType.Removed);
            }
            else
            {
                if (result == ModificationType.Added)
                    _modifiedPermissionMappingEntry.Remove(e.Entry);
                else if (result == ModificationType.Modified || result == ModificationType.Removed)
                    _modifiedPermissionMappingEntry[e.Entry] = ModificationType.Removed;
            }
        }
        #endregion


        /// <summary>
        /// Runs the managed cleanup and tells the runtime to skip any finalizer for this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // _disposed is set only at the end of the managed branch, so a call with disposing
            // false neither cleans up nor marks the handler disposed.
            if (_disposed == true)
                return;

            if (disposing)
            {
                DbBoundary.Dispose();

                // Each -= must name the same method that was attached. Otherwise the store keeps a
                // reference to this handler and goes on calling it after disposal.
                _infoStore.InfoItemAdded -= OnItemAdded;
                _infoStore.InfoItemModified -= OnItemModified;
                _infoStore.InfoItemRemoved -= OnItemRemoved;
                _infoStore.PropertySetAdded -= OnPropertySetAdded;
                _infoStore.PropertySetModified -= OnPropertySetModified;
                _infoStore.PropertySetRemoved -= OnPropertySetRemoved;
                _infoStore.PropertyAdded -= OnPropertyAdded;
                _infoStore.PropertyModified -= OnPropertyModified;
                _infoStore.PropertyRemoved -= OnPropertyRemoved;
                _infoStore.CommandExecuted -= OnCommandExectued;
                _infoStore.CommandRemoved -= OnCommandRemoved;
                _infoStore.DeploymentDeleteCommand -= OnDeploymentDeleteCommandRemoved;
                _infoStore.CommandModified -= OnCommandModified;
                _infoStore.MapperAdded -= OnMapperAdded;
                _infoStore.MapperModified -= OnMapperModified;
                _infoStore.MapperRemoved -= OnMapperRemoved;

                _infoStore.StoreDisconnected -= OnStoreDisconnected;

                // ClearCache runs before the security check, so this cache is cleared even when
                // the store has no security object. The security cache and the security handlers
                // are dealt with only when one exists.
                ClearCache();
                InfoStoreSecurity security = _infoStore.InfoStoreSecurity;
                if (security != null)
                {
                    ClearSecurityCache();

                    security.EntityAdded -= OnEntityAdded;
                    security.EntityRemoved -= OnEntityRemoved;
                    security.EntityModified -= OnEntityModified;

                    security.AccessControlListAdded -= OnAccessControlListAdded;
                    security.AccessControlListModified -= OnAccessControlListModified;
                    security.AccessControlListRemoved -= OnAccessControlListRemoved;

                    // Both the entry added and entry removed events are detached from the single
                    // OnAccessControlListEntryModified handler.
                    security.AccessControlListEntryAdded -= OnAccessControlListEntryModified;
                    security.AccessControlListEntryRemoved -= OnAccessControlListEntryModified;

                    security.SecurityPermissionAdded -= OnSecurityPermissionAdded;
                    security.SecurityPermissionModified -= OnSecurityPermissionModified;
                    security.SecurityPermissionRemoved -= OnSecurityPermissionRemoved;

                    security.SecurityRoleAdded -= OnSecurityRoleAdded;
                    security.SecurityRoleModified -= OnSecurityRoleModified;
                    security.SecurityRoleRemoved -= OnSecurityRoleRemoved;

                    security.ItemEntitiesAdded -= OnItemEntitiesAdded;
                    security.ItemEntitiesModified -= OnItemEntitiesModified;
                    security.ItemEntitiesRemoved -= OnItemEntitiesRemoved;

                    security.ItemSecurityRoleAdded -= OnItemSecurityRoleAdded;
                    security.ItemSecurityRoleModified -= OnItemSecurityRoleModified;
                    security.ItemSecurityRoleRemoved -= OnItemSecurityRoleRemoved;

                    security.SecurityEntityMappingAdded -= OnSecurityEntityMappingAdded;
                    security.SecurityEntityMappingModified -= OnSecurityEntityMappingModified;
                    security.SecurityEntityMappingRemoved -= OnSecurityEntityMappingRemoved;
                    security.SecurityEntityPairAdded -= OnSecurityEntityPairAdded;
                    security.SecurityEntityPairRemoved -= OnSecurityEntityPairRemoved;

                    security.PermissionMappingAdded -= OnPermissionMappingAdded;
                    security.PermissionMappingModified -= OnPermissionMappingModified;
                    security.PermissionMappingRemoved -= OnPermissionMappingRemoved;
                    security.PermissionMappingEntryAdded -= OnPermissionMappingEntryAdded;
                    security.PermissionMappingEntryRemoved -= OnPermissionMappingEntryRemoved;
                }

                if (_valueMappingsDataSet != null)
                {
                    _valueMappingsDataSet.Dispose();
                }

                // Set last, so an exception in any step above leaves the handler unmarked, and a
                // later call repeats the cleanup.
                _disposed = true;
            }
        }

        #region DbOperation

        public IProgressStatusIndicator ProgressStatusIndicator
        {
            get { return _progressStatusIndicator; }
        }

        #endregion

        #region Utils

        /// <summary>
        /// Returns an ArrayList snapshot of the collection. Any exception from the copy is
        /// discarded and the copy is tried again, so the method returns only once one attempt
        /// completes.
        /// </summary>
        private static ArrayList CloneCollection(ICollection coll)
        {
            ArrayList values = null;
            while (values == null)
            {
                try
                {
                    values = new ArrayList(coll);
                }
                catch { }
            }
            return values;
        }

        /// <summary>
        /// Accepts "true" or "false" in any letter case with surrounding whitespace. Any other text
        /// is true unless it trims to "0": "False" and " 0 " give false, while "1" and "yes" give
        /// true. A null argument throws NullReferenceException.
        /// </summary>
        protected bool ConvertToBool(object obj)
        {
            bool result = false;
            if (!bool.TryParse(obj.ToString(), out result))
                return obj.ToString().Trim() != "0";
            else
                return result;
        }

        /// <summary>
        /// Parses the text form as a 32-bit integer. Text such as "1.5" throws FormatException,
        /// values beyond the Int32 range throw OverflowException, and null throws
        /// NullReferenceException.
        /// </summary>
        protected int ConvertToInt(object obj)
        {
            return int.Parse(obj.ToString());
        }
        #endregion
    }
}
