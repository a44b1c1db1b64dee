/*
 * Opens a filter dialog for a single selected composite and stores the dialog's result in the
 * manager's store. When the composite has no filter yet, a new one is seeded with the property
 * sets of the composite and of every composite descendant. After OK, an empty filter is removed
 * unless the parent has a filter of its own; otherwise the edited filter is set, so a filtered
 * parent keeps an empty child filter.
 */
namespace Talnelio.DE2.BusinessLogic
{
    #region

    using System.Collections.Generic;
    using System.Windows.Forms;
    using Talnelio.DE2.GUI;

    #endregion

    /// <summary>
    /// The start command of the filter of a composite.
    /// </summary>
    public class StartFilterCommand : InfoStoreVisualManagerCommandBase
    {
        #region Constructors

        public StartFilterCommand() {}

        public StartFilterCommand(InfoStoreVisualManager manager, InfoItem activeItem) : base(manager, activeItem) {}

        #endregion

        #region Properties

        protected override bool ConcreteEnabled
        {
            get
            {
                if (!base.ConcreteEnabled)
                {
                    return false;
                }
                // ConcreteExecute casts FirstItem to CompositeInfoItem, and this check is what
                // keeps that cast from failing.
                return InfoStore.IsReady && (FirstItem is CompositeInfoItem) && !FirstItem.IsBroken;
            }
        }

        /// <summary>
        /// Execution reads only FirstItem, so a multiple selection would lose every other item.
        /// </summary>
        public override bool SupportsMultipleItems
        {
            get
            {
                return false;
            }
        }

        public override string Description
        {
            get
            {
                return "Filter " + InfoStore.Title;
            }
        }

        #endregion

        #region Methods

        protected override bool ConcreteExecute()
        {
            var composite = (CompositeInfoItem) FirstItem;
            InfoStoreFilter filter = _manager.InfoStore.GetFilter(composite);
            if (filter == null)
            {
                // The set removes property sets shared by several descendants, so each one is
                // offered once.
                var propertySets = new HashSet<InfoItemPropertySet>();
                foreach (var propertySet in composite.ChildrenPropertySets)
                {
                    propertySets.Add(propertySet);
                }
                foreach (var descendant in composite.AllCompositeDescendants)
                {
                    foreach (var propertySet in descendant.ChildrenPropertySets)
                    {
                        propertySets.Add(propertySet);
                    }
                }
                filter = new InfoStoreFilter(propertySets);
            }
            using (var form = new InfoStoreFilterForm(filter))
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    // Example: an empty filter on a root composite (Parent null) is removed. The
                    // same empty filter under a parent that has a filter goes through SetFilter
                    // instead.
                    if (form.Filter.IsEmpty &&
                        (composite.Parent == null || _manager.InfoStore.GetFilter(composite.Parent) == null))
                    {
                        _manager.InfoStore.RemoveFilter(composite);
                    }
                    else
                    {
                        _manager.InfoStore.SetFilter(composite, form.Filter);
                    }
                }
            }

            // Returns true even when the dialog is cancelled and nothing changes.
            return true;
        }

        #endregion
    }
}
