/*
 * Holds SPList wrappers in a list and adds lookups on them. A list can be found by URL (compared
 * ignoring case in the invariant culture), the first list with a given server template can be
 * found in list order, and lists whose URL contains any ignored substring can be removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// List wrapper collection.
    /// </summary>
    [Serializable]
    public class SPListCollection : List<SPList>
    {
        #region constructors

        /// <summary>
        /// A null list gives an empty collection.
        /// </summary>
        public SPListCollection(SPList list)
        {
            if (list != null)
                this.Add(list);
        }

        public SPListCollection(IEnumerable<SPList> lists)
            : base(lists) { }

        public SPListCollection(int capacity)
            : base(capacity) { }

        public SPListCollection() { }

        #endregion

        #region methods (public)

        public SPList GetListByUrl(string url)
        {
            // The query is not ordered, so when several lists share the URL, any one of them may
            // be returned. Null is returned when none match.
            return this.AsParallel().FirstOrDefault(list =>
            {
                return String.Compare(list.Url, url, true, System.Globalization.CultureInfo.InvariantCulture) == 0;

            }
            );
        }

        public SPList FirstByListTemplate(SPListTemplateType templateType)
        {
            // AsOrdered keeps list order, so the earliest list with the template wins.
            return this.AsParallel().AsOrdered().FirstOrDefault(list => list.ServerTemplate == (int)templateType);
        }

        public void RemoveIgnorable()
        {
            foreach (var ignore in Constants.ListsWeIgnore)
            {
                // The match is a case-sensitive substring test, and a list with a null Url makes
                // Contains throw.
                this.RemoveAll(l => l.Url.Contains(ignore));
            }
        }

        #endregion
    }
}
