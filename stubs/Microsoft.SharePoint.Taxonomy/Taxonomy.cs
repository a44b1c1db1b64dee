// Stand-in for SharePoint Server's managed metadata (Microsoft.SharePoint.Taxonomy): the farm's term
// stores with their groups, term sets and terms kept in memory, and taxonomy fields whose values are
// "label|term guid" pairs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Taxonomy
{
    /// <summary>A named collection whose indexer throws for a missing name, as SharePoint's does.</summary>
    public class TaxonomyItemCollection<T> : IEnumerable<T> where T : TaxonomyItem
    {
        private readonly List<T> _items = new List<T>();

        public int Count { get { return _items.Count; } }
        public T this[int index] { get { return _items[index]; } }

        public T this[string name]
        {
            get
            {
                T item = _items.FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
                if (item == null)
                    throw new ArgumentOutOfRangeException("name", "No item named " + name + ".");
                return item;
            }
        }

        public T this[Guid id]
        {
            get
            {
                T item = _items.FirstOrDefault(i => i.Id == id);
                if (item == null)
                    throw new ArgumentOutOfRangeException("id", "No item with the id " + id + ".");
                return item;
            }
        }

        internal T Add(T item)
        {
            _items.Add(item);
            return item;
        }

        public IEnumerator<T> GetEnumerator() { return _items.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public abstract class TaxonomyItem
    {
        protected TaxonomyItem(string name, Guid id)
        {
            Name = name;
            Id = id;
        }

        public Guid Id { get; private set; }
        public string Name { get; set; }
    }

    public class TermStoreCollection : TaxonomyItemCollection<TermStore>
    {
        /// <summary>Connects a term store to the farm.</summary>
        public new TermStore Add(TermStore termStore) { return base.Add(termStore); }
    }

    /// <summary>The managed metadata of the farm the site is in.</summary>
    public partial class TaxonomySession
    {
        private static readonly TermStoreCollection FarmTermStores = new TermStoreCollection();

        public TaxonomySession(SPSite site)
        {
            Site = site;
        }

        public SPSite Site { get; private set; }
        public TermStoreCollection TermStores { get { return FarmTermStores; } }
    }

    public partial class TermStore : TaxonomyItem
    {
        public TermStore(string name) : base(name, Guid.NewGuid()) { }

        public bool IsOnline { get; set; } = true;
        public int DefaultLanguage { get; set; } = 1033;
        public TaxonomyItemCollection<Group> Groups { get; } = new TaxonomyItemCollection<Group>();

        public Group CreateGroup(string name) { return Groups.Add(new Group(name, this)); }
        public void CommitAll() { }
    }

    public class Group : TaxonomyItem
    {
        internal Group(string name, TermStore termStore) : base(name, Guid.NewGuid()) { TermStore = termStore; }

        public TermStore TermStore { get; private set; }
        public TaxonomyItemCollection<TermSet> TermSets { get; } = new TaxonomyItemCollection<TermSet>();

        public TermSet CreateTermSet(string name) { return CreateTermSet(name, Guid.NewGuid()); }
        public TermSet CreateTermSet(string name, Guid newTermSetId) { return TermSets.Add(new TermSet(name, newTermSetId, this)); }
    }

    public partial class TermSet : TaxonomyItem
    {
        internal TermSet(string name, Guid id, Group group) : base(name, id) { Group = group; }

        public Group Group { get; private set; }
        public TaxonomyItemCollection<Term> Terms { get; } = new TaxonomyItemCollection<Term>();

        public Term CreateTerm(string name, int lcid) { return CreateTerm(name, lcid, Guid.NewGuid()); }
        public Term CreateTerm(string name, int lcid, Guid newTermId) { return Terms.Add(new Term(name, lcid, newTermId, this)); }
    }

    public class Label
    {
        public string Value { get; set; }
        public int Language { get; set; }
        public bool IsDefaultForLanguage { get; set; }
    }

    public partial class Term : TaxonomyItem
    {
        internal Term(string name, int lcid, Guid id, TermSet termSet) : base(name, id)
        {
            TermSet = termSet;
            Labels.Add(new Label { Value = name, Language = lcid, IsDefaultForLanguage = true });
        }

        public TermSet TermSet { get; private set; }
        public List<Label> Labels { get; } = new List<Label>();
    }

    /// <summary>A managed metadata column; its values (and default value) are "label|term guid" text.</summary>
    public partial class TaxonomyField : SPField
    {
        public const char TaxonomyGuidLabelDelimiter = '|';

        public TaxonomyField(SPFieldCollection fields, string fieldName) : base(fields, "TaxonomyFieldType", fieldName) { }

        public Guid SspId { get; set; }
        public Guid TermSetId { get; set; }
        public bool UserCreated { get; set; } = true;

        public override object GetFieldValue(string value)
        {
            return string.IsNullOrEmpty(value) ? null : new TaxonomyFieldValue(value);
        }
    }

    /// <summary>One term chosen in a taxonomy field.</summary>
    public class TaxonomyFieldValue
    {
        public TaxonomyFieldValue(SPField parentField) { WssId = -1; }

        public TaxonomyFieldValue(string fieldValue)
        {
            WssId = -1;
            int sep = fieldValue.IndexOf(";#", StringComparison.Ordinal);
            int id;
            if (sep >= 0 && int.TryParse(fieldValue.Substring(0, sep), out id))
            {
                WssId = id;
                fieldValue = fieldValue.Substring(sep + 2);
            }
            PopulateFromLabelGuidPair(fieldValue);
        }

        public string Label { get; set; }
        public string TermGuid { get; set; }
        public int WssId { get; set; }

        /// <summary>The value as it is stored: "wssId;#label|guid".</summary>
        public string ValidatedString { get { return WssId + ";#" + Label + TaxonomyField.TaxonomyGuidLabelDelimiter + TermGuid; } }

        /// <summary>Reads "label|guid" text; text without a delimiter is taken as a label only, no text leaves the value empty.</summary>
        public void PopulateFromLabelGuidPair(string text)
        {
            if (string.IsNullOrEmpty(text))
                return;
            int sep = text.LastIndexOf(TaxonomyField.TaxonomyGuidLabelDelimiter);
            Label = sep < 0 ? text : text.Substring(0, sep);
            TermGuid = sep < 0 ? string.Empty : text.Substring(sep + 1);
        }

        public override string ToString() { return Label + TaxonomyField.TaxonomyGuidLabelDelimiter + TermGuid; }
    }
}
