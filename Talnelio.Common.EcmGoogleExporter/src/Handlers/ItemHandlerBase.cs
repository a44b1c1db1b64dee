/*
 * Base for the per-service handlers, where T is the raw entry type a service returns. Subclasses
 * supply GetGoogleItems to fetch entries and CreateItem to turn each entry into exporter items,
 * and GetItems chains the two. Connect, Close, GetFolders, CreateFolder and DownloadItem have
 * do-nothing defaults for subclasses to override. SetItemPropertyValue is the shared way to write
 * a property value. PropertySets exposes a read-only view of the list that subclasses fill.
 */
using System;
using System.Collections.Generic;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.ExecutionReport;
using Google.Apis.Calendar.v3.Data;

namespace Talnelio.Common.EcmGoogleExporter.Handlers
{
    internal abstract class ItemHandlerBase<T> : IItemHandler<T>
    {
        #region Members

        protected readonly IExecutionReport ExecutionReport;
        protected string Username;
        protected bool IsConnected;
        protected string LastConnectionError;

        #endregion

        public abstract IEnumerable<Item> CreateItem(Folder parent, T entry);
        protected abstract IEnumerable<T> GetGoogleItems(Folder parent);
        public abstract IList<AclRule> GetCalendarAcl(Item item);
        public abstract IList<Google.Apis.Drive.v2.Data.Permission> GetDocumentAcl(Item item);
        #region Constructors

        protected ItemHandlerBase(IExecutionReport executionReport)
        {
            ExecutionReport = executionReport;
        }

        #endregion

        #region ItemHandler methods

        public virtual bool Connect(string username, string password)
        {
            return true;
        }

        public virtual void Close()
        {
        }

        /// <summary>
        /// Lazy: entries are fetched and converted only as the caller enumerates. One entry may
        /// give several items, and a null result from CreateItem skips that entry.
        /// </summary>
        public IEnumerable<Item> GetItems(Folder parent)
        {
            foreach (T entry in GetGoogleItems(parent))
            {
                IEnumerable<Item> items = CreateItem(parent, entry);
                if (items != null)
                {
                    foreach (Item item in items)
                    {
                        yield return item;
                    }
                }
            }
        }

        public virtual IEnumerable<Folder> GetFolders(Folder parent)
        {
            yield break;
        }

        public virtual Folder CreateFolder(Folder parent, T entry)
        {
            return null;
        }

        public virtual void DownloadItem(Document document, string filename)
        {
        }

        #endregion

        #region Item Building methods

        /// <summary>
        /// Null values and DateTime.MinValue are treated as unset and add nothing to the item.
        /// </summary>
        protected void SetItemPropertyValue(Item item, Property property, object value)
        {
            try
            {
                if (value == null) return;
                if (value is DateTime && (DateTime)value == DateTime.MinValue) return;
                item.AddPropertyValue(property, value);
            }
            catch (Exception ex)
            {
                // The failure is logged with the exception and added to the execution report, but
                // not rethrown, so building the rest of the item goes on.
                Log.WriteLine(LogLevel.Error, "GoogleExporter", "An error occurred at item {0} when setting property {1} to {2}", item.Href, property.Title, value ?? "(null)", ex);
                ExecutionReport.AddEntry(ExecutionReportEntryType.Error, "An error occurred at item {0} when setting property {1} to {2}. See logs for details.", item.Href, property.Title, value ?? "(null)");
            }
        }

        #endregion
        /// <summary>
        /// Filled by subclasses; PropertySets wraps it read-only, so callers cannot change it.
        /// </summary>
        protected readonly List<PropertySet> AllPropertySets = new List<PropertySet>();

        public IEnumerable<PropertySet> PropertySets
        {
            get
            {
                return AllPropertySets.AsReadOnly();
            }
        }
       
    }
}
