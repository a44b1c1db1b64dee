/*
 * Holds a serializable list of SPWebTemplate objects that can start empty, from one template, from
 * a sequence or with a capacity. Two lookups return a template whose ID or Name matches, or null
 * when none does.
 */
namespace Talnelio.Common.SPS2003Handler
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization.Formatters.Binary;
    using Talnelio.Common;

    [Serializable]
    public class SPWebTemplateCollection : List<SPWebTemplate>
    {

        public SPWebTemplateCollection(SPWebTemplate webTemplate)
        {
            // A null argument leaves the collection empty instead of storing a null entry.
            if (webTemplate != null)
            {
                Add(webTemplate);
            }
        }

        public SPWebTemplateCollection(IEnumerable<SPWebTemplate> webTemplates) : base(webTemplates) {}

        public SPWebTemplateCollection(int capacity) : base(capacity){}

        public SPWebTemplateCollection(){}

        public SPWebTemplate GetWebTemplateById(int id)
        {
            // Yields null when no template carries this ID.
            return this.AsParallel().FirstOrDefault(template => template.ID == id);
        }


        public SPWebTemplate GetWebTemplateByName(string name)
        {
            // Delegates with ignoreCase false, so the name match is case-sensitive.
            return GetWebTemplateByName(name, false);
        }

        public SPWebTemplate GetWebTemplateByName(string name, bool ignoreCase)
        {
            // string.Compare treats two nulls as equal, so a null name matches a template whose
            // Name is null.
            return this.AsParallel().FirstOrDefault(template => (string.Compare(template.Name, name, ignoreCase) == 0));
        }

    }
}
