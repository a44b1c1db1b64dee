/*
 * Runs an `SPSReader` retry over a list of composite items as a command that may execute
 * asynchronously. The `SPS2003Converter` cache is cleared afterwards even when reading throws.
 * `Description` and `ReloadedItem` are derived from which items' stores are refreshing at the
 * moment they are read.
 */
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common.Commands;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
    public class RefreshSPS2003ItemCommand : Command
    {
        private readonly List<CompositeInfoItem> _compositeItems;
        private readonly SPSReader _reader;

        /// <summary>
        /// With this overload, _compositeItems is an empty list, so the command holds no items.
        /// </summary>
        public RefreshSPS2003ItemCommand(SPSReader reader) : this(reader, new List<CompositeInfoItem>()) { }

        public RefreshSPS2003ItemCommand(SPSReader reader, List<CompositeInfoItem> compositeItems)
        {
            if (reader == null)
            {
                throw new System.NullReferenceException("reader");
            }
            this._reader = reader;
            this._compositeItems = compositeItems;
        }

        public override string Description
        {
            get
            {
                // With no refreshing store, including an empty list, the description reads as
                // stopping.
                if (!this._compositeItems.Any(item => item.InfoStore.IsRefreshing))
                    return "Stopping loading item";
                else
                    return "Loading item";

            }
        }

        public override bool CanExecuteAsync => true;

        protected override bool ConcreteExecute()
        {
            // The finally block clears the converter cache; an exception from `RetryReadingItem`
            // still propagates to the caller.
            try
            {
                _reader.RetryReadingItem(this._compositeItems);
            }
            finally
            {
                SPS2003Converter.ClearCache();
            }
            return true;
        }

        public CompositeInfoItem ReloadedItem
        {
            get
            {
                // Returns null when no item's store is refreshing.
                return this._compositeItems.FirstOrDefault(item => item.InfoStore.IsRefreshing);

            }
        }

        public SPSReader Reader => this._reader;

    }
}
