using System;
using System.Linq;
using System.Collections.Generic;

namespace Talnelio.Common.SPS2003Handler
{
	[Serializable]
	public class DiscussionItem : ListItem
	{
        /// <summary>
        /// Parent item reference
        /// </summary>
        protected DiscussionItem _parentItem;

        /// <summary>
        /// Thread Guid of Item
        /// </summary>
        public Guid ThreadId = Guid.Empty;

        /// <summary>
        /// Ordering of Item
        /// </summary>
        public string Ordering = "";

        /// <summary>
        /// Maximum basic length of the Ordering element as known
        /// Helps filter children identified by index only; are they actually children or belong to other post
        /// </summary>
        public const int OrderingBasicLength = 14;

        /// <summary>
        /// List of Children items (if any)
        /// </summary>
        protected readonly List<DiscussionItem> _childItems = new List<DiscussionItem>();

        #region Constructor
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="name">Discussion Name</param>
        /// <param name="url">URL of Discussion</param>
        /// <param name="id">ID of the discussion in the discussion list</param>
        /// <param name="parent">Instance of the  parent SPList</param>
        /// <param name="props">PropertyCollection of Discussion fields</param>
        public DiscussionItem(string name, string url, string id, SPList parent, PropertyCollection props)
            : this(name, url, id, parent, props, null, null)
        {
        }

        /// <param name="subject">Subject of the discussion text</param>
        /// <param name="bodyText">Main text</param>
        public DiscussionItem(string name, string url, string id, SPList parent, PropertyCollection props, string subject, string bodyText)
            : base(name, url, id, parent, props)
        {
            // Copies the thread ID and ordering out of the properties, and overwrites the subject,
            // body and threading fields when replacements are given.
            foreach (Property prop in Properties)
            {
                // Set the ThreadID
                if (prop.Name == "ThreadID")
                {
                    // An empty or null ThreadID leaves ThreadId as Guid.Empty.
                    if (prop.Value != null && prop.Value != string.Empty)
                    {
                        try
                        {
                            // When the value is not a valid GUID, the property gets a new random
                            // GUID, but ThreadId itself stays Guid.Empty.
                            ThreadId = new Guid(prop.Value.ToString());
                        }
                        catch (Exception )
                        {
                            //invalid
                            prop.Value  = Guid.NewGuid();
                        }
                    }
                }

                // Set the ordering attribute
                if (prop.Name == "Ordering" && prop.Value != null)
                {
                    Ordering = prop.Value.ToString();
                }

                if (subject != null && prop.Name == "Subject")
                {
                    prop.Value = subject;
                }

                if (bodyText != null && prop.Name == "Body")
                {
                    prop.Value = bodyText;
                }

                if (subject != null && prop.Name == "Threading")
                {
                    prop.Value = subject;
                }

                if (subject != null && prop.Name == "ThreadingNoIndent")
                {
                    prop.Value = subject;
                }
            }
        }
        #endregion Constructor

		#region Properties
		public DiscussionItem ParentItem
		{
			set { _parentItem = value; }
			get { return _parentItem; }
		}

	    public IEnumerable<DiscussionItem> Children
	    {
            get { return _childItems; }
	    }
		#endregion Properties

        /// <summary>
        /// Appends child items to the existing list and sets this item as their parent
        /// </summary>
        /// <param name="items">a collection of child items</param>
        public void AddChildren(IEnumerable<DiscussionItem> items)
        {
            // Children are appended and never replaced, so calling this twice with the same items
            // duplicates them.
            _childItems.AddRange(items);
            foreach (var child in items)
            {
                child.ParentItem = this;
            }
        }

        public override object Clone()
        {
            var result = base.Clone() as DiscussionItem;
            if (result != null)
            {
                // Children are deep-cloned, but each clone keeps its old ParentItem and is not
                // repointed to the cloned parent.
                result._childItems.AddRange(_childItems.Select(c => c.Clone() as DiscussionItem));
            }
            return result;
        }

        #region Ordering Methods
		/// <summary>
		/// Gets the child/addition thread index for a given Discussion Item.
		/// Is used when this item is the parent of the new item
		/// </summary>
		/// <param name="sourceItem">The parent item</param>
		/// <returns>a string representing thread index of the child item.</returns>
		public static string GetChildAdditionToThreadIndex(Item sourceItem)
		{
			// The MOSS type is checked first, since it may also match the broader checks below.
			if (sourceItem is MOSSDiscussionItem)
			{
				return MOSSDiscussionItem.GetChildAdditionToThreadIndex(sourceItem);
			}

			if (sourceItem is DiscussionItem)
			{
				var childOrdering = "000005AA2C";
				var ordering = (sourceItem as DiscussionItem).Ordering;

				if (ordering.Length > (OrderingBasicLength - 4))
				{
					childOrdering = ordering.Substring(ordering.Length - (OrderingBasicLength - 4));
				}

				return childOrdering;
			}

			if (sourceItem is ListItem)
			{
				var childOrdering = "000005AA2C";
				var ordering = sourceItem as ListItem;
				if (!String.IsNullOrEmpty(ordering.Id))
				{
					if (ordering.Id.Length > (OrderingBasicLength - 4))
					{
						childOrdering = ordering.Id.Substring(ordering.Id.Length - (OrderingBasicLength - 4));
					}
				}

				return childOrdering;
			}
			// Only discussion and list items are handled; any other Item type throws here.
			throw new ArgumentException("sourceItem");
		}
		#endregion ordering methods
	}
}
