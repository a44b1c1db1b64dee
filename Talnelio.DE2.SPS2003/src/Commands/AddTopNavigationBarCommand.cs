/*
 * Carries a source site's top navigation bar XML to a target SPS2003 site as a commit command.
 * ConcreteExecute copies the source's TopNavigationBar string onto the target (FirstItem). When
 * the target is an SPS2003Wss, it also records three navigation flags, which the SharePoint Online
 * properties then expose. GetProperties writes five strings (target id and type, source id, source
 * type and source info store type name), and SetProperties reads them back in the same order to
 * rebuild both items from the project's stores. Every source-backed property reads through
 * SourceSite, so _sourceSite must hold an SPS2003Site before those properties or ConcreteExecute
 * are used.
 */
using System.Collections;
using System;
using System.Linq;
using Talnelio.Common;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003.Commands
{
    /// <summary>
    /// Add Top Navigation Bar command
    /// This command should be run before the UploadObjectCommands
    /// This command send the xml of TopNavigationBar from source site and convert it to HTML
    /// and then it is set on the target site
    /// </summary>
    public class AddTopNavigationBarCommand : CommitItemCommand
    {
        #region private memebers
        #region SharePoint 2003
        /// <summary>
        /// Site whose navigation is copied. It is set by the two-argument constructor or by
        /// SetProperties, and stays null after the parameterless constructor until SetProperties
        /// resolves it.
        /// </summary>
        private InfoItem _sourceSite;
        #endregion // SharePoint 2003
        #region SharePoint Online
        /// <summary>
        /// The three flags below are assigned only in ConcreteExecute, and only when FirstItem is
        /// an SPS2003Wss; otherwise they keep their default of false.
        /// </summary>
        private bool _onTopNavigationBar;
        private bool _inheritParentNavigationBar;
        private bool _isParentDeploySourceNull;
        #endregion // SharePoint Online
        #endregion // private memebers
        #region constructors

        public AddTopNavigationBarCommand()
        {
        }

        public AddTopNavigationBarCommand(SPS2003Site targetSite, InfoItem sourceSite)
            : base(targetSite)
        {
            this._sourceSite = sourceSite;
            // Mirrors _infoItem into _commitInfoItem, the same pairing SetProperties makes after
            // reloading the target.
            this._commitInfoItem = _infoItem;
        }

        #endregion

        #region ICommand Properties

        public override string Description
        {
            get { return "Updating Top Navigation Bar of a site"; }
        }

        #endregion

        #region SharePoint 2003
        #region private properties

        public SPS2003Site TargetSite
        {
            get
            {
                // Null when FirstItem is not an SPS2003Site, because of the as cast.
                return this.FirstItem as SPS2003Site;
            }
        }

        public SPS2003Site SourceSite
        {
            get
            {
                // The as cast yields null for a source that is not an SPS2003Site, and each
                // Source* property below then throws a NullReferenceException.
                return _sourceSite as SPS2003Site;
            }
        }

        public String SourceTopNavigationBar
        {
            get { return SourceSite.TopNavigationBar; }
        }

        public bool SourceIncludePageNavigation
        {
            get { return SourceSite.IncludePageNavigation; }
        }

        public bool SourceIncludeSubSiteNavigation
        {
            get { return SourceSite.IncludeSubSiteNavigation; }
        }

        public bool GlobalIncludePages
        {
            get { return SourceSite.GlobalIncludePages; }
        }

        public bool GlobalIncludeSubSites
        {
            get { return SourceSite.GlobalIncludeSubSites; }
        }

        public Hashtable ExcludedUrlsWithGuid
        {
            get
            {
                return SourceSite.ExcludedUrlsWithGuid;
            }
        }

        #endregion // private properties

        public override CommitCommandType CommandType
        {
            get { return CommitCommandType.AddQuickLaunch; }
        }

        #endregion // SharePoint 2003
        #region SharePoint Online
        /// <summary>
        /// Get the value that indicates if this site has to be placed on the Top Navigation Bar.
        /// </summary>
        public bool OnTopNavigationBar
        {
            get { return _onTopNavigationBar; }
        }

        /// <summary>
        /// Get the value that indicates if We have to inherit the parent Navigation bar.
        /// </summary>
        public bool InheritParentNavigationBar
        {
            get { return _inheritParentNavigationBar; }
        }

        /// <summary>
        /// Get the value that indicates if the parent has no deploy source.
        /// </summary>
        public bool IsParentDeploySourceNull
        {
            get { return _isParentDeploySourceNull; }
        }
        #endregion // SharePoint Online
        public override ArrayList GetParameters()
        {
            ArrayList parameters = new ArrayList();
            // With no item attached the list stays empty; otherwise it holds three entries in
            // order: store type name, store location, item URL.
            if (_infoItem != null)
            {
                parameters.Add(FirstItem.InfoStore.GetType().ToString());
                parameters.Add(FirstItem.InfoStore.Location.ToString());
                parameters.Add(_infoItem.Url);
            }
            return parameters;
        }

        #region ICommand methods
        protected override bool ConcreteExecute()
        {
            SPS2003Site sourceSite = SourceSite;

            Log.WriteLine(LogLevel.Debug, this, "The TopNavigation xml of source site is: '{0}'", sourceSite.TopNavigationBar);
            // A null or empty XML means there is nothing to copy, so returning false here leaves
            // the target untouched and skips the flag capture below.
            if (string.IsNullOrEmpty(sourceSite.TopNavigationBar))
            {
                Log.WriteLine(LogLevel.Debug, this, "The top navigation xml found to be null or empty. AddTopNavigationBarCommand will not be created for source site: '{0}'", sourceSite.Title);
                return false;
            }

            Log.WriteLine(this, "Creating AddTopNavigationCommand for source site: '{0}'\r\nShow SubSite flag while creating command: {1}\r\nShow Pages flag while creating command: {2}",
                sourceSite.Title, sourceSite.IncludeSubSiteNavigation, sourceSite.IncludePageNavigation);

            // Only logs each excluded URL with its Guid; ExcludedUrlsWithGuid is not copied to the
            // target in this method.
            IDictionaryEnumerator hidden_pages = sourceSite.ExcludedUrlsWithGuid.GetEnumerator();
            Log.WriteLine(LogLevel.Debug, this, "The hidden subsite and pages for site '{0}' are:", sourceSite.Title);
            while (hidden_pages.MoveNext())
            {
                Log.WriteLine(LogLevel.Debug, this, "The Url of hidden subsite or page is: '{0}'", hidden_pages.Key.ToString());
                Log.WriteLine(LogLevel.Debug, this, "The Guid of hidden subsite or page is: '{0}'", hidden_pages.Value.ToString());
            }

            TargetSite.TopNavigationBar = sourceSite.TopNavigationBar;

            if (this.FirstItem is SPS2003Wss)
            {
                this._onTopNavigationBar = ((SPS2003Wss)FirstItem).OnTopNavigationBar;
                this._inheritParentNavigationBar = ((SPS2003Wss)FirstItem).InheritNavigation;
                // True when the target has no parent, or when its parent has no DeploySource.
                this._isParentDeploySourceNull = FirstItem.Parent == null || (FirstItem.Parent as InfoItem).DeploySource == null;
            }
            Log.WriteLine(this, "Created TopNavigationCommand for source site: '{0}' ", (_sourceSite as SPS2003Site).Title);
            return true;
        }

        

        #endregion
        public override ArrayList GetProperties()
        {
            // This order is what SetProperties reads back: indexes 0 and 1 are the target id and
            // full type name, 2 and 3 the source id and full type name, and 4 the short type name
            // of the source's InfoStore.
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
            // Assembly.GetType finds only types defined in this command's assembly; a type name
            // from anywhere else gives null.
            Type type = this.GetType().Assembly.GetType(properties[1].ToString());
            SPS2003Site item = (SPS2003Site)container.GetInfoItemByDbId(dbId, type);
            _infoItem = item;
            _commitInfoItem = _infoItem;

            int sourceItemID = int.Parse(properties[2].ToString());
            Type sourceItemType = this.GetType().Assembly.GetType(properties[3].ToString());
            string sourceItemInfoStoreName = properties[4].ToString();

            // The source store is looked up by the saved type name at the Source location. If the
            // store or its db handler is missing, the method returns with the target set but
            // _sourceSite unchanged.
            InfoStore sourceInfoStore = item.InfoStore.InfoProject.GetInfoStoreByType(sourceItemInfoStoreName, InfoStoreLocation.Source);
            if (sourceInfoStore == null) return;

            Talnelio.DE2.DataAccess.InfoStoreDbHandler sourceInfoStoreDbHandler;
            item.InfoStore.InfoProject.StoresDbHandlers.TryGetValue(sourceInfoStore, out sourceInfoStoreDbHandler);
            if (sourceInfoStoreDbHandler == null) return;

            _sourceSite = (SPS2003Site)sourceInfoStoreDbHandler.GetInfoItemByDbId(sourceItemID, sourceItemType);
        }
    }
}
