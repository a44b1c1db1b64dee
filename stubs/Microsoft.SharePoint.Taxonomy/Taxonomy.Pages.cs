// Stand-in for the parts of SharePoint Server's managed metadata that the SIS solution's pages and
// user controls call: terms below terms, descriptions, finding a term in a store, the settings of a
// taxonomy column, and the hidden taxonomy list (which the stand-in does not keep).
using System;
using System.Linq;

namespace Microsoft.SharePoint.Taxonomy
{
    public partial class TaxonomySession
    {
        /// <summary>Brings the site's hidden list of used terms up to date with the term store; the
        /// stand-in keeps values with their label and term id only (WssId -1), so there is nothing to update.</summary>
        public static void SyncHiddenList(SPSite site) { }
    }

    public partial class TermStore
    {
        /// <summary>The term with the given id in any group of the store; null when there is none.</summary>
        public Term GetTerm(Guid termId)
        {
            return Groups.SelectMany(g => g.TermSets).SelectMany(s => s.Terms).Select(t => t.Find(termId)).FirstOrDefault(t => t != null);
        }
    }

    public partial class TermSet
    {
        public string Description { get; set; } = string.Empty;
    }

    public partial class Term
    {
        private string _description = string.Empty;

        /// <summary>The terms below this one.</summary>
        public TaxonomyItemCollection<Term> Terms { get; } = new TaxonomyItemCollection<Term>();
        public int TermsCount { get { return Terms.Count; } }

        public Term CreateTerm(string name, int lcid) { return Terms.Add(new Term(name, lcid, Guid.NewGuid(), TermSet)); }

        public string GetDescription() { return _description; }
        public void SetDescription(string description, int lcid) { _description = description ?? string.Empty; }

        /// <summary>This term or the term below it with the given id.</summary>
        internal Term Find(Guid termId)
        {
            return Id == termId ? this : Terms.Select(t => t.Find(termId)).FirstOrDefault(t => t != null);
        }
    }

    public partial class TaxonomyField
    {
        /// <summary>The term below which the column's terms are offered (Guid.Empty: the whole term set).</summary>
        public Guid AnchorId { get; set; }
        public bool AllowMultipleValues { get; set; }
        public bool CreateValuesInEditForm { get; set; }
        public bool Open { get; set; }
        public string TargetTemplate { get; set; }
    }
}
