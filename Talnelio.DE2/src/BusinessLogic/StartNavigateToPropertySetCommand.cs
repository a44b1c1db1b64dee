using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.Common;
using Talnelio.DE2.GUI;

namespace Talnelio.DE2.BusinessLogic
{
    /// <summary>
    /// Represents a command to move to a specific InfoItem object on the target view container (on the right).
    /// </summary>
    public class StartNavigateToPropertySetCommand : InfoStoreVisualManagerCommandBase
    {
        #region ctor

        /// <summary>
        /// This constructor is here just for inherited classes
        /// </summary>
        public StartNavigateToPropertySetCommand()
            : base()
        {
        }

        public StartNavigateToPropertySetCommand(InfoStoreVisualManager manager, InfoItem infoItem)
            : base(manager, infoItem)
        {
        }

        #endregion

        #region Public overriden properties

        /// <summary>
        /// This command does not support multiple items.
        /// </summary>
        public override bool SupportsMultipleItems
        {
            get { return false; }
        }

        public override string Description
        {
            get { return "Navigate to property set"; }
        }
        #endregion

        #region Overriden protected properties

        /// <summary>
        /// Gets a value indicating whether this <see cref="Talnelio.DE2.BusinessLogic.StartNavigateToPropertySetCommand"/> is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        protected override bool ConcreteEnabled
        {
            get
            {
                // The item must belong to a ready project and have a visible property set; a
                // composite uses its first children property set.
                if (!base.ConcreteEnabled)
                    return false;

                InfoItem item = this.FirstItem;
                if ((item == null)
                    || (item.InfoStore == null)
                    || (item.InfoStore.InfoProject == null)
                    || (item.InfoStore.InfoProject.IsReady == false))
                    return false;

                InfoItemPropertySet set;
                if (item is CompositeInfoItem)
                {
                    if (((CompositeInfoItem)item).ChildrenPropertySets.Count > 0)
                        set = ((CompositeInfoItem)item).ChildrenPropertySets[0];
                    else
                        return false;
                }
                else
                    set = item.PropertySet;

                // Throws if a non-composite item has no PropertySet.
                return set.IsHidden == false;
            }
        }
        #endregion

        #region Overriden methods
        /// <summary>
        /// Oveerrides the <see cref="InfoItem"/>'s method to let it navigate to the container object.
        /// </summary>
        /// <returns><c>true</c> if executed successfully, <c>false</c> otherwise.</returns>
        protected override bool ConcreteExecute()
        {
            //Set the propertyset depending on if its a Composite item or not
            InfoItemPropertySet set = (this.FirstItem is CompositeInfoItem) ? ((CompositeInfoItem)this.FirstItem).ChildrenPropertySets[0] : this.FirstItem.PropertySet;
            // Runs the same lookup as ConcreteEnabled without its checks, so it relies on that
            // property having returned true.
            this._manager.InfoStore.InfoProject.VisualContainer.NavigateToPropertySet(set);
            return true;
        }
        #endregion
    }
}
