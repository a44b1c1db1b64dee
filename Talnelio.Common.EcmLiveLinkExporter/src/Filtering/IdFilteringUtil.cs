/*
 * Turns filter specs on the liveLinkId property into a list of item IDs. A record then passes when
 * its ID field is in the list, or, in exclusive mode, only when it is not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Property = Talnelio.Common.EcmExporter.Property;
using Talnelio.Common.EcmExporter;
using com.opentext.api;

namespace Talnelio.Common.EcmLiveLinkExporter.Filtering
{
    internal class IdFilteringUtil : IFilteringUtil
    {
        private bool _exclusive;
        private readonly List<int> _filterValues = new List<int>();

        private IdFilteringUtil()
        {
        }

        public bool ShouldExportItem(com.opentext.api.LLValue element)
        {
            int itemId = element.toInteger("ID");
            return ShouldExportItem(itemId);
        }

        public bool ShouldExportItem(int itemId)
        {
            if (_exclusive)
            {
                return !_filterValues.Contains(itemId);
            }

            return _filterValues.Contains(itemId);
        }

        public static IdFilteringUtil Create(IEnumerable<PropertyValuePair> filters)
        {
            if (filters == null)
            {
                return null;
            }

            IdFilteringUtil result = new IdFilteringUtil();

            foreach (PropertyValuePair item in filters)
            {
                if (item.Property.Id != "liveLinkId")
                {
                    continue;
                }

                FilterValue value = (FilterValue)item.Value;

                // Specs with any operator other than In or NotIn are skipped.
                if (value.Condition == ConditionOperator.In || value.Condition == ConditionOperator.NotIn)
                {
                    if (value.Condition == ConditionOperator.NotIn)
                    {
                        // A single NotIn spec makes the whole list exclusive, and IDs from all
                        // specs share one list. For example, In {5} plus NotIn {7} gives exclusive
                        // {5, 7}, so records 5 and 7 are both rejected.
                        result._exclusive = true;
                    }

                    foreach (var filterId in value.ProcessesValues)
                    {
                        int itemId;
                        // Values whose text does not parse as an int are dropped without notice.
                        if (int.TryParse(filterId.ToString(), out itemId))
                        {
                            result._filterValues.Add(itemId);
                        }
                    }
                }
            }

            // When no usable IDs were collected this returns null, so the collection adds no ID
            // filter and IDs do not restrict the export.
            if (result._filterValues.Count == 0)
            {
                return null;
            }

            return result;
        }
    }
}
