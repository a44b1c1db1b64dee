using System;
using System.Collections;
using System.Collections.Generic;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.IoC;
using System.Linq;
using Talnelio.Common.Contracts;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.Common.License;
using Talnelio.Common.Security;

using System.Security;
using System.Security.Authentication;

namespace Talnelio.DE2.BusinessLogic
{
    /// <summary>
    /// This class is the base class for the info store source handlers.
    /// </summary>
    public abstract class InfoStoreSourceHandler
    {
		/// <summary>
		/// The current info store that is being handled
		/// </summary>
		protected InfoStore _infoStore;

        /// <summary>
        /// Stores the execution log system that will tell which commands were executed and
        /// which were not.
        /// </summary>
        protected IExecutionReport _executionReport = new ExecutionReport();
        #region Constructor

		/// <summary>
		/// Constructs a new source info store handler.
		/// </summary>
		/// <param name="infoStore">The info store that owns this handler</param>
		protected InfoStoreSourceHandler(InfoStore infoStore)
		{
            _infoStore = infoStore;
		}
        #endregion // Constructor
        #region Hierarchy handling

        /// <summary>
        /// This method gets called when the refresh process is completed.
        /// It gives the handlers a chance to clean up memory if they need.
        /// </summary>
        public virtual void AfterCommitCleanUp()
        {
        }

        #endregion // Hierarchy handling

        #region Retry Source read of item

        /// <summary>
        /// Retries to read the item from source
		/// </summary>
        /// <param name="composite"></param>
        public void RetryReadingItem(CompositeInfoItem composite)
		{
            // Every StartRefreshing is paired with the EndRefreshing in the finally block, even
            // when the re-read throws.
            _infoStore.StartRefreshing();

            Dictionary<string, List<PermissionMappingEntry>> entries;

            try
            {
                // A null composite is allowed. It skips cache clearing and command removal, but
                // the snapshot and re-read below still run with null.
                if (composite != null)
                {
                    _infoStore.InfoStoreSecurity.ClearDefaultSecurityGroupsCaching(composite);

                    // Executed-command records for the item's hierarchy are dropped so the re-read
                    // does not treat those items as already handled.
                    IEnumerable<Command> commands = _infoStore.GetItemHierarchyCommands(composite);

                    _infoStore.RemoveCommandExecuted(commands);
                }

                // get a copy of the current target security entries before they get wiped out
                var targetInfoStore = _infoStore.InfoProject.GetTargetInfoStore();
                // The snapshot must be taken before ConcreteRetryReadingItem, because the re-read
                // replaces the items and their target entries. It is keyed by item URL.
                entries = targetInfoStore.InfoStoreSecurity.GetAllPermissionMappingEntriesForItemAndSubitems(composite);

                // Handlers that do not override this throw NotSupportedException here.
                // EndRefreshing still runs.
                ConcreteRetryReadingItem(composite);

                if (composite != null)
                {
                    // The re-read creates new item objects, so the item is looked up again by URL.
                    // If the URL no longer resolves, nothing is restored.
                    composite = _infoStore[composite.Url] as CompositeInfoItem;

                    if (composite != null)
                    {
                        // now put all the entries back in. each time we use a new list because of lambda expression weirdness
                        IEnumerable<CompositeInfoItem> allCompositeDescendants = composite.AllCompositeDescendants;
                        // The composite itself goes first, followed by all its composite
                        // descendants.
                        List<CompositeInfoItem> items = new List<CompositeInfoItem>();
                        items.Add(composite);
                        items.AddRange(allCompositeDescendants);

                        for(int i = 0; i < items.Count; i++)
						{
						    CompositeInfoItem item = items[i];
						    // Entries are restored only for items that have permission definitions
						    // and do not inherit security.
						    if (_infoStore.InfoStoreSecurity.HasPermissionDefinitions(item) && !item.InheritSecurity)
                            {
                                if (item != null)
                                {
                                    List<PermissionMappingEntry> tmpEntries = new List<PermissionMappingEntry>();

                                    // An item whose URL was not in the snapshot gets an empty
                                    // list, so its target entries are replaced with none.
                                    if (entries.ContainsKey(item.Url))
                                    {
                                        tmpEntries = entries[item.Url];
                                    }

                                    // reattach according to the url, not the item which is different now
                                    targetInfoStore.InfoStoreSecurity.ReplaceItemPermissionMappingEntries(item, tmpEntries);
                                }
                                else
                                {
                                    // remove the stored target security entries as the target has probably left the
                                    // black list and does not exist, so remove the entries.
                                    targetInfoStore.InfoStoreSecurity.RemoveItemPermissionMappingEntries(item);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
			    _infoStore.EndRefreshing();
            }
		}

        /// <summary>
        /// A virtual method for child implementation.
        /// </summary>
        /// <param name="composite"></param>
        public virtual void ConcreteRetryReadingItem(CompositeInfoItem composite)
        {
            // The base class does not support re-reading. Handlers that offer retry must override
            // this.
            throw new NotSupportedException();
        }


        #endregion // Retry Source read of item

        #region Deploy

        /// <summary>
        /// Deploys source items to the target parent
        /// </summary>
        /// <param name="sourceItems">An array of items from the source </param>
        /// <param name="target">The parent item in the target to deploy to</param>
        /// <param name="deploymentOptions">The deployment options for the info store</param>
        public void Deploy(InfoItemCollection sourceItems, CompositeInfoItem target, object deploymentOptions)
        {
            if (target == null)
                throw new ArgumentNullException("target");

            // The target must belong to this handler's store, and no source may come from it. This
            // means a store never deploys into itself.
            if (target.InfoStore != _infoStore)
                throw new ArgumentException("Selected target is not part of the info store", "target");

            if (sourceItems == null)
                throw new ArgumentNullException("sourceItems");

            if (sourceItems.AsParallel().Any(item => item.InfoStore == _infoStore))
                throw new ArgumentException("One of the sources is part of this info store", "sourceItems");

            // no sense commiting 0 items
            if (sourceItems.Count > 0)
            {
                // Only the store of the first source item is marked as deploying. Sources from
                // other stores are not marked.
                _infoStore.StartDeploying();
                //TZADD to enable getting the SMART deploy calc
                sourceItems[0].InfoStore.StartDeploying();
                try
                {
                    ConcreteDeploy(sourceItems, target, deploymentOptions);
                }
                finally
                {
                    // Both stores are ended in the finally block, so a throwing ConcreteDeploy
                    // does not leave either one stuck in deploying state.
                    _infoStore.EndDeploying();
                    //TZADD to enable getting the SMART deploy calc
                    sourceItems[0].InfoStore.EndDeploying();
                }
            }
        }

		#region DeploySecurity

		/// <summary>
		/// Concrete implementation of the security deployment method. This must be overriden by all handlers.
		/// </summary>
		/// <returns></returns>
		protected virtual SecurityDeployReport ConcreteDeploySecurity(object deploymentOptions, bool reportMode)
		{
			// Handlers that deploy security must override this. Otherwise DeploySecurity throws
			// after StartDeploying, and EndDeploying still runs.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Deploys the security for the items that have already been deployed.
		/// </summary>
		public SecurityDeployReport DeploySecurity(object deploymentOptions, bool reportMode)
		{
			_infoStore.StartDeploying();
			try
			{
				return ConcreteDeploySecurity(deploymentOptions, reportMode);
			}

			finally
			{
				_infoStore.EndDeploying();
			}
		}

		#endregion DeploySecurity

		/// <summary>
        /// Concrete implementation of deployment from all the sources into the target parent
        /// </summary>
        /// <param name="sourceItems">An array of items from the source</param>
        /// <param name="target">The parent item in the target to deploy to</param>
        /// <param name="deploymentOptions">The deployment options for the info store</param>
        protected virtual void ConcreteDeploy(InfoItemCollection sourceItems, CompositeInfoItem target, object deploymentOptions)
        {
            
		}

        #endregion // Deploy
        #region Log cmd execution

        /// <summary>
        /// Generates a log about commit commands
        /// </summary>
        /// <param name="cmd">The command to record the log about</param>
        /// <param name="succeeded">Has the command succeeded</param>
        /// <param name="runTime">The amount of time that is took to run the command.</param>
        protected virtual void UpdateCommandLog(IPersistentCommand cmd, bool succeeded, double runTime, Hashtable itemToDeploySource)
        {
            // Only commit commands are logged. Every other persistent command is ignored.
            if (!(cmd is CommitCommand))
                return;

            string failed = succeeded ? "" : "FAILED ";
            // Fields are tab-separated: handler type, "FAILED " or empty, failure message,
            // "TIME:", run time.
            string logString = string.Format("{0}\t{1}\t{2}\tTIME:\t{3}", this.GetType(), failed, ((CommitCommand)cmd).FailureMessage, runTime);
            if (cmd is CommitItemCommand)
            {
                // get the item to be deployed
                InfoItem itemToDeploy = ((CommitItemCommand)cmd).CommitInfoItem;
                // get the item from the source that generated the item to be deployed
                string sourceUrl;
                // The Hashtable indexer returns null for a missing key. An item with no recorded
                // source logs an empty source URL.
                if(itemToDeploySource[itemToDeploy] != null)
                    sourceUrl = ((InfoItem)itemToDeploySource[itemToDeploy]).Url;
                else
                    sourceUrl = "";
                // A size of 0 is written as -1 in the log.
                logString += "\t" + itemToDeploy.Url + "\tSIZE:\t" + (itemToDeploy.Size == 0 ? "-1" : itemToDeploy.Size.ToString()) + "\t" + sourceUrl;
            }
            else if (cmd is CommitPropertyCommand)
            {
                // get the item to be deployed
                PropertyItem itemToDeploy = (PropertyItem)((CommitPropertyCommand)cmd).CommitInfoItem;
                logString += itemToDeploy.InfoItemProperty.DisplayName + "\t";
            }

            Log.WriteLine("Commands", logString);
        }

        #endregion

        /// <summary>
        /// Is the license expired? by default it returns false (not expired).
        /// Overridden in classes that supports licensing, such as SpHandler.
        /// </summary>
        public virtual bool LicenseExpired { get { return false; } }


        /// <summary>
        /// Removes the command from the project commands
        /// </summary>
        /// <param name="cmd">The command to remove</param>
        protected void RemoveCommand(InfoItemCommand cmd)
        {
            // Only persistent commands are tracked as executed. Other commands are left as they
            // are.
            if (cmd is IPersistentCommand)
            {
                _infoStore.RemoveCommandExecuted((IPersistentCommand)cmd);
            }
        }

        #region Properties

        /// <summary>
        /// Gets the info store that is being deployed
        /// </summary>
        public InfoStore InfoStore
        {
            get { return _infoStore; }
        }

        #endregion

        /// <summary>
        /// Resets the execution report logs
        /// </summary>
        public void ResetExecutionReport()
        {
            // A fresh report replaces the old one. Anything holding the previous instance keeps
            // its old contents.
            _executionReport = new ExecutionReport();
        }
    }

	/// <summary>
	/// Serializable snapshot of a permission mapping, holding names and ids rather than object
	/// references. The parameterless constructor is for serializers.
	/// </summary>
	[Serializable]
	public class PermissionMappingEntryExtraData
	{
		public PermissionMappingEntryExtraData() { }
		public PermissionMappingEntryExtraData(InfoStoreSecurity sourceSecurity, InfoStoreSecurity targetSecurity, PermissionMappingEntry entry)
		{
			// Only role-to-SharePoint-roles entries carry target roles and a target item.
			if (entry is RoleToSPRolesEntryBase)
			{
				HandleRoleToSPRolesEntry(targetSecurity, entry as RoleToSPRolesEntryBase);
			}

			// entry and entry.SourceRole must be non-null here.
			SourceRoleName = entry.SourceRole.Name;
			SourceItemUrl = entry.SourceItemUrl;
		}

		private void HandleRoleToSPRolesEntry(InfoStoreSecurity targetSecurity, RoleToSPRolesEntryBase roleToRoleEntry)
		{
			if (roleToRoleEntry.TargetRoles == null)
				return;

			InfoItem item = null;

			// The really bad thing is that if we have multiple roles and we need an item to stream xml to we would have to grab 
			// every role and its corresponding item and then grab ALL of the xml.  This isn't necessary since all of these entries we be from the same object
			// BUT how do you get an item from a role?  Ugh.

			foreach (SecurityRole role in roleToRoleEntry.TargetRoles)
			{
				// The first target role that resolves to an item decides TargetItemId. Later roles
				// are not checked.
				item = targetSecurity.GetItemFromSecurityRole(role);

				if (item != null)
				{
					break;
				}
			}
			// if item is null we generally want to continue because the exteral user is supplying it

			foreach (SecurityRole role in roleToRoleEntry.TargetRoles)
			{
				// All target role names are recorded, whether or not they resolved to an item.
				TargetRoleNames.Add(role.Name);
			}
            
			// When no role resolves to an item, "VirtualServer" is stored in place of an item id.
			TargetItemId = item != null ? item.Id.ToString() : "VirtualServer";
		}

		public List<string> TargetRoleNames = new List<string>();
		public string SourceRoleName = string.Empty;
		public string TargetItemId = string.Empty;
		public string TargetItemUrl = string.Empty;
		public string SourceItemUrl = string.Empty;
	}

	[Serializable]
	public class SecurityEntityExtraData
	{

		public SecurityEntityExtraData() { }
		/// <summary>
		/// entity must be non-null. Only its Uid is kept.
		/// </summary>
		public SecurityEntityExtraData(SecurityEntity entity) { Uid = entity.Uid; }

		public string Uid = string.Empty;
	}
}
