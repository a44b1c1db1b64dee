/*
 * Commit command that pairs a target SPS2003 site (FirstItem) with its source site for updating
 * lookup columns, and it always runs synchronously. GetProperties persists both sites as five
 * strings, and SetProperties rebuilds them in the same order. The source is looked up through the
 * project's source-side info store and its db handler. The URL and site properties read straight
 * from the held items, so the target and the source must be set before they are used.
 */
using System;
using System.Linq;
using System.Collections;
using Talnelio.Common;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003.Commands
{
    /// <summary>
    /// Update Lookup Site Columns Command
    /// Updates the lookup columns of a target site from its source site
    /// </summary>
    public class UpdateLookupSiteColumnsCommand : CommitItemCommand
    {
        #region private memebers
        /// <summary>
        /// Source of the lookup columns. It stays null after the parameterless constructor until
        /// SetProperties finds it.
        /// </summary>
        private InfoItem _sourceSite;
        #endregion
        #region constructors

        public UpdateLookupSiteColumnsCommand()
        {
        }

        public UpdateLookupSiteColumnsCommand(SPS2003Site targetSite, InfoItem sourceSite)
            : base(targetSite)
        {
            this._sourceSite = sourceSite;
            // Copies _infoItem into _commitInfoItem so both name the same target, as SetProperties
            // also does.
            this._commitInfoItem = _infoItem;
        }
        #endregion
        #region ICommand Properties

        public override bool CanExecuteAsync
        {
            get { return false; ; }
        }

        public override string Description
        {
            get { return "Updating Lookup Columns Property"; }
        }

        public override CommitCommandType CommandType
        {
            get { return CommitCommandType.LookupUpdate; }
        }

        #endregion // ICommand Properties

        #region private Properties

        public string SourceUrl
        {
            // Throws a NullReferenceException while _sourceSite is still null.
            get { return _sourceSite.Url; }
        }

        public string TargetUrl
        {
            get { return FirstItem.Url; }
        }
        public SPS2003Site TargetSite
        {
            get
            {
                return FirstItem as SPS2003Site;
            }
        }

        public SPS2003Site SourceSite
        {
            get
            {
                // Null for a source that is not an SPS2003Site.
                return _sourceSite as SPS2003Site;
            }
        }

        #endregion 

        #region ICommand Methods

        public override ArrayList GetParameters()
        {
            ArrayList parameters = new ArrayList();
            // The list stays empty until an item is attached; after that it holds store type,
            // store location and item URL.
            if (_infoItem != null)
            {
                parameters.Add(FirstItem.InfoStore.GetType().ToString());
                parameters.Add(FirstItem.InfoStore.Location.ToString());
                parameters.Add(_infoItem.Url);
            }
            return parameters;
        }

        public override ArrayList GetProperties()
        {
            // SetProperties reads this order back: target id and full type name, source id and
            // full type name, then the short name of the source InfoStore's type.
            ArrayList list = new ArrayList(5);
            list.Add(this.FirstItem.Id.ToString());
            list.Add(this.FirstItem.GetType().ToString());

            list.Add(this._sourceSite.Id.ToString());
            list.Add(this._sourceSite.GetType().ToString());
            list.Add(this._sourceSite.InfoStore.GetType().Name);

            return list;
        }

        public override void SetProperties(ArrayList properties, Talnelio.DE2.DataAccess.IItemContainer container)
        {
            int dbId = int.Parse(properties[0].ToString());
            Type type = this.GetType().Assembly.GetType(properties[1].ToString());
            // The cast throws an InvalidCastException when the item found is not an SPS2003Site.
            SPS2003Site item = (SPS2003Site)container.GetInfoItemByDbId(dbId, type);
            _infoItem = item;
            _commitInfoItem = _infoItem;

            int sourceItemID = int.Parse(properties[2].ToString());
            Type sourceItemType = this.GetType().Assembly.GetType(properties[3].ToString());
            string sourceItemInfoStoreName = properties[4].ToString();

            // If the source store or its db handler cannot be found, the method returns early and
            // _sourceSite keeps its prior value.
            InfoStore sourceInfoStore = item.InfoStore.InfoProject.GetInfoStoreByType(sourceItemInfoStoreName, InfoStoreLocation.Source);
            if (sourceInfoStore == null) return;

            Talnelio.DE2.DataAccess.InfoStoreDbHandler sourceInfoStoreDbHandler;
            item.InfoStore.InfoProject.StoresDbHandlers.TryGetValue(sourceInfoStore, out sourceInfoStoreDbHandler);
            if (sourceInfoStoreDbHandler == null) return;

            _sourceSite = (SPS2003Site)sourceInfoStoreDbHandler.GetInfoItemByDbId(sourceItemID, sourceItemType);
        }

        protected override bool ConcreteExecute()
        {
            return true;
        }

        #endregion // ICommand methodss
    }
}
