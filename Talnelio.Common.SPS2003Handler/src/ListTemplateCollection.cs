using System;
using System.Collections.Generic;

namespace Talnelio.Common.SPS2003Handler
{
    [Serializable]
    public class ListTemplateCollection : List<ListTemplate>
    {
        /// <summary>
        /// A null template gives an empty collection instead of one holding a null entry.
        /// </summary>
        public ListTemplateCollection(ListTemplate listTemplate)
        {
            if (listTemplate != null)
            {
                Add(listTemplate);
            }
        }


        /// <summary>
        /// The templates are copied in their enumeration order; the source must not be null.
        /// </summary>
        public ListTemplateCollection(IEnumerable<ListTemplate> listTemplates)
            : base(listTemplates)
        {
        }

        public ListTemplateCollection(int capacity)
            : base(capacity)
        {
        }

        public ListTemplateCollection()
        {
        }

        /// <summary>Which of the default site templates a new collection starts with.</summary>
        [Flags]
        public enum DefaultSiteTemplatesFlags
        {
            None = 0
        }

        /// <summary>A collection holding the default templates the flags name (none for None).</summary>
        public ListTemplateCollection(DefaultSiteTemplatesFlags flags)
        {
        }
    }
}
