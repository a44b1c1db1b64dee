/*
 * Reads the whole content of an InfoStore through a subclass and re-reads chosen items later,
 * keeping the store's recorded commands and the target's permission mappings in step. ReadAll
 * wraps the subclass's ConcreteReadAll in StartReading/EndReading. RetryReadingItem wraps
 * ConcreteRetryReadingItem in StartRefreshing/EndRefreshing. After re-reading, it drops the
 * commands recorded for replaced items and carries permission mappings over to the target store.
 * The execution report is shared with the container for target stores and private to the reader
 * otherwise.
 */
using System;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Talnelio.Common;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Commands;
using Talnelio.Common.IoC;

namespace Talnelio.DE2.BusinessLogic
{
	/// <summary>
	/// Subclasses supply full reads and item re-reads; the base class handles store state and the
	/// follow-up work after a retry.
	/// </summary>
	public abstract class BaseReader : IReader, IDisposable
	{
		///////////////////////////////////////////////////////////////////////
		protected InfoStore _infoStore;

		protected const string ConversionErrorLogName = "ConversionErrors";
		protected const string AttachmentPropertyName = "Attachments";

        /// <summary>
        /// Short type name, unlike BaseCommitter, which logs under the full name.
        /// </summary>
        protected readonly string LogName;

		protected bool _disposed;

		protected abstract IRootCompositeInfoItem[] ConcreteReadAll();
		protected abstract void ConcreteRetryReadingItem(IEnumerable<CompositeInfoItem> composite);

        ///////////////////////////////////////////////////////////////////////
		protected BaseReader(InfoStore infoStore)
		{
			_infoStore = infoStore;

		    // A store whose title starts with "Target", in any letter case, writes to the report
		    // resolved from the container. That shared report is cleared here, so each new target
		    // reader starts from an empty report.
		    bool isTargetInfoStore = infoStore.Title.StartsWith("Target", StringComparison.OrdinalIgnoreCase);
            ExecutionReport = isTargetInfoStore
                ? Container.Current.Resolve<IExecutionReport>()
                : new ExecutionReport();

		    if (isTargetInfoStore)
		    {
		        ExecutionReport.ClearReport();
		    }

            this.LogName = this.GetType().Name;
        }

		#region Global Properties		
        /// <summary>
		/// InfoStore this reader reads from.
		/// </summary>
		public InfoStore InfoStore { get { return _infoStore; } }

		/// <summary>
		/// Report of the read operation
		/// </summary>
		public IExecutionReport ExecutionReport {get; set;}

		#endregion

		////////////////////////////////////////////////////////////////////////
		#region Methods

		/// <summary>
		/// Reads the files/txt/xml from the source.
		/// </summary>
		/// <returns>An InfoItem collection of all the read entities.</returns>
		public IRootCompositeInfoItem[] ReadAll()
		{
		    // The finally below ends reading on every path, including when ConcreteReadAll throws.
		    this.InfoStore.StartReading();
		    IRootCompositeInfoItem[] retval;
		    try
		    {
		        retval = this.ConcreteReadAll();
		        if ((CommandManager.ThreadCommand != null) &&
		            (CommandManager.ThreadCommand.RequiresProgressStatusIndicator) &&
		            CommandManager.ThreadCommand.CurrentSubIndicator.StopSignaled)
		        {
		            this.InfoStore.EndReading();
		        }
		    }
		    finally
		    {
		        this.InfoStore.EndReading();
		    }
		    return retval;
		}

	
		public void RetryReadingItem(List<CompositeInfoItem> compositeItems)
		{
            this.InfoStore.StartRefreshing();
            try
            {
            	// Fetched before re-reading; permission mappings for each retried item are taken
            	// from this target store.
            	InfoStore targetInfoStore = this.InfoStore.InfoProject.GetTargetInfoStore();
                this.ConcreteRetryReadingItem(compositeItems);

				foreach (CompositeInfoItem miItem in compositeItems)
				{
					// Captures the target's current mappings for the item and its subitems, keyed
					// by URL, before anything is replaced.
					Dictionary<string, List<Talnelio.DE2.BusinessLogic.Security.PermissionMappingEntry>> permMappingDict =
						targetInfoStore.InfoStoreSecurity.GetAllPermissionMappingEntriesForItemAndSubitems(miItem);
					
					if (miItem != null)
					{
						// Looks up by URL what the store held for this item before the retry.
						CompositeInfoItem previousMigrationItem = this.InfoStore[miItem.Url] as CompositeInfoItem;
						// Only a different object counts as replaced: its default security group
						// caching is cleared and every command recorded for its hierarchy is
						// removed.
						if (previousMigrationItem != null && previousMigrationItem != miItem)
						{
							this.InfoStore.InfoStoreSecurity.ClearDefaultSecurityGroupsCaching(miItem);

							var removedItem = this.InfoStore.GetItemHierarchyCommands(miItem);
							if (removedItem.Any())
							{
								InfoStore.RemoveCommandExecuted(removedItem);
							}
						}

						if (previousMigrationItem != null)
						{
						    // Covers the previous item and all its composite descendants.
						    IEnumerable<CompositeInfoItem> deepSubitems = previousMigrationItem.AllCompositeDescendants;

						    List<CompositeInfoItem> allSubitems = new List<CompositeInfoItem>();
						    allSubitems.Add(previousMigrationItem);
						    allSubitems.AddRange(deepSubitems);
                            for (int i = 0; i < allSubitems.Count; i++)
                            {
                                CompositeInfoItem subitem = allSubitems[i];
							    // Only items that break inheritance and have permission
							    // definitions get their target mappings replaced.
							    if (!subitem.InheritSecurity && this.InfoStore.InfoStoreSecurity.HasPermissionDefinitions(subitem))
							    {
								    List<Talnelio.DE2.BusinessLogic.Security.PermissionMappingEntry> permMapList;
								    // A URL with no captured mappings gets an empty list, which is
								    // also stored in the dictionary so a repeated URL reuses it.
								    if (!permMappingDict.TryGetValue(subitem.Url, out permMapList))
								    {
									    permMapList = new List<Talnelio.DE2.BusinessLogic.Security.PermissionMappingEntry>();
									    permMappingDict[subitem.Url] = permMapList;
								    }

								    targetInfoStore.InfoStoreSecurity.ReplaceItemPermissionMappingEntries(subitem, permMapList);
							    }
						    }
						}
					}
				}
            }
            finally
            {
                this.InfoStore.EndRefreshing();
            }
		}


		/// <summary>
		/// For target stores this also clears the shared container report.
		/// </summary>
		public void ResetExecutionReport()
		{
			this.ExecutionReport.ClearReport();
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Repeat calls return at once; the base holds nothing to release.
			if (_disposed)
			{
				return;
			}

			if (disposing)
			{
				// get rid of managed resources
			}

			// get rid of unmanaged resources

			_disposed = true;
		}
		#endregion
	}
}
