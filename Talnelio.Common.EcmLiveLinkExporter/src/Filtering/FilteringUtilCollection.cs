/*
 * Combines the ID filter and the modification-date filter, both built from filter specs, into one
 * test per LiveLink record. The test runs either as all-must-accept or as any-may-accept.
 */
using System.Collections.Generic;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmLiveLinkExporter.Filtering
{
    internal class FilteringUtilCollection
    {
        private readonly List<IFilteringUtil> _filters;

        private FilteringUtilCollection()
        {
            _filters = new List<IFilteringUtil>(0);
        }

        /// <summary>
        /// Stops at the first filter that decides: with useORCondition the first acceptance returns
        /// true, otherwise the first rejection returns false.
        /// </summary>
        public bool All(com.opentext.api.LLValue element, bool useORCondition)
        {
            foreach (IFilteringUtil item in _filters)
            {
                if (useORCondition && item.ShouldExportItem(element))
                {
                    return true;
                }
                if (!useORCondition && !item.ShouldExportItem(element))
                {
                    return false;
                }
            }

            // Reaching this line under AND means every filter accepted. Under OR it means none
            // did, which passes only when there are no filters, so an empty collection accepts
            // every record.
            return !useORCondition || _filters.Count == 0;
        }

        public static FilteringUtilCollection Create(IEnumerable<PropertyValuePair> filters)
        {
            FilteringUtilCollection result = new FilteringUtilCollection();

            IdFilteringUtil idFilter = IdFilteringUtil.Create(filters);
            if (idFilter != null)
            {
                result._filters.Add(idFilter);
            }

            ModifiedFilteringUtil modifiedFilter = ModifiedFilteringUtil.Create(filters);
            if (modifiedFilter != null)
            {
                result._filters.Add(modifiedFilter);
            }

            return result;
        }
    }
}
