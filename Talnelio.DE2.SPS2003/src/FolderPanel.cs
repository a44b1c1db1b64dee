/*
 * A panel that edits the name of one folder or library to deploy and shows the URL it is expected
 * to get. That URL is the parent URL plus a separator plus RelativePath, rebuilt whenever the
 * title, parent URL or target changes. Edits typed into the title box raise Modified on
 * validation, while the Title, ParentUrl and Target setters raise it directly. When the app
 * setting ShowTargetItemCountDuringDeployment is true, the constructor also starts a background
 * SharePoint query and later shows how many items already exist at the target.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Text;
using System.Windows.Forms;
using Microsoft.SharePoint.Client;
using Talnelio.DE2.BusinessLogic;
using Talnelio.SP2013Online.Utils;

namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// control to deploy one item, and get its options via one or more panels.
    /// </summary>
    public partial class FolderPanel : Panel
    {
        #region CTOR

        /// <summary>
        /// Initializes a new instance of the <see cref="FolderPanel"/> class.
        /// </summary>
        public FolderPanel()
        {
            // Leaves _target unset, so Target must be assigned before a title or parent change
            // rebuilds the expected URL.
            InitializeComponent();
        }

        /// <summary>
        /// Creates a panel for a specific source item.
        /// </summary>
        /// <param name="target"></param>
        public FolderPanel(CompositeInfoItem target)
            : this(target, target.Url)
        {
        }

        /// <summary>
        /// Creates a panel for this target item with an initial parent url.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="parentUrl"></param>
        public FolderPanel(CompositeInfoItem target, string parentUrl)
        {
            InitializeComponent();
            _target = target;
            _parentUrl = parentUrl;
            // Cached because UpdateExpectedURL trims and joins with this separator on every
            // change.
            _urlSeparator = _target.InfoStore.UrlSeparator;

            // Convert.ToBoolean treats a missing setting (null) as false and throws
            // FormatException for any text other than true or false in any letter case.
            if (Convert.ToBoolean(ConfigurationManager.AppSettings["ShowTargetItemCountDuringDeployment"]))
            {
                // Not awaited: the async void method returns at its first await and fills the
                // count label later.
                UpdateTargetInfoLabel();
            }
        }

        private string _oldUrl = string.Empty;
        /// <summary>
        /// _oldTitle holds the last title that raised Modified or was set through Title, so
        /// Validating can tell a real edit from no change.
        /// </summary>
        private string _oldTitle = string.Empty;

        #endregion

        #region UI

        private void textBoxTitle_TextChanged(object sender, EventArgs e)
        {
            UpdateExpectedURL();
        }

        private void textBoxTitle_Validating(object sender, CancelEventArgs e)
        {
            // The comparison ignores case, so changing only letter case, for example Docs to docs,
            // raises nothing and leaves _oldTitle as it was.
            if (string.Compare(_oldTitle, textBoxTitle.Text, true) != 0)
            {
                RaiseModified();
                _oldTitle = textBoxTitle.Text;
            }
        }

        #endregion

        #region implementation

        private void UpdateExpectedURL()
        {
            StringBuilder builder = new StringBuilder(200);
            // Without a parent URL, the target's own URL is the base.
            if (_parentUrl != null)
            {
                builder.Append(_parentUrl.TrimEnd(_urlSeparator) + _urlSeparator + this.RelativePath);
            }
            else
            {
                builder.Append(_target.Url.TrimEnd(_urlSeparator) + _urlSeparator + this.RelativePath);
            }
            _expectedUrl = builder.ToString();
            labelExpectedURL.Text = "Expected URL: " + _expectedUrl;
        }

        private async void UpdateTargetInfoLabel()
        {
            // Other source item types get no query, and the label keeps its empty text.
            if ((_target.SourceItem is SPS2003DocumentLibrary) || (_target.SourceItem is SPS2003Folder))
            {
                var children = await GetTargetInfoAsync();

                // The label wording follows the two queries in GetTargetInfoAsync: the list's
                // ItemCount for a library and the folder's ItemCount for a folder.
                string itemCountText = _target.SourceItem is SPS2003DocumentLibrary ? "ⓘ Total Existing Item Count Inside Library is :" : "ⓘ Immediate Existing Item Count Inside Folder is :";


                targetItemsCount.Text = string.Format("{0}  {1} ", itemCountText, children);
            }
        }

        public async System.Threading.Tasks.Task<int> GetTargetInfoAsync()
        {
            // Runs on the thread pool so the blocking ExecuteQuery calls do not freeze the UI;
            // only the plain count comes back to the caller.
            return await System.Threading.Tasks.Task.Run(() =>
            {
                int itemCount = 0;
                try
                {
                    // Authenticates against the root item's URL, and the library is then looked up
                    // in that web by a list title equal to the target's Name.
                    using (var ctx = Admin.GetAuthenticatedClientContext(_target.RootItem.Url))
                    {
                        if (_target.SourceItem is SPS2003DocumentLibrary)
                        {
                            string libraryName = _target.Name;
                            List library = ctx.Web.Lists.GetByTitle(libraryName);
                            // Only ItemCount is requested, so the single ExecuteQuery round trip
                            // fetches just that property.
                            ctx.Load(library, l => l.ItemCount);
                            ctx.ExecuteQuery();
                            itemCount = library.ItemCount;
                        }
                        else if (_target.SourceItem is SPS2003Folder)
                        {
                            // A folder is addressed by its server-relative path, derived from the
                            // target's absolute URL.
                            string serverRelativeFolderUrl = GetServerRelativeUrl(_target.Url);

                            Folder targetFolder = ctx.Web.GetFolderByServerRelativeUrl(serverRelativeFolderUrl);

                            ctx.Load(targetFolder, f => f.ItemCount);
                            ctx.ExecuteQuery();

                            itemCount = targetFolder.ItemCount;
                        }
                    }
                }
                catch (Exception)
                { 
                    
                }
                // Any failure, including authentication or a missing list or folder, was swallowed
                // above, so the label shows 0 just as it would for an empty target.
                return itemCount;
            });
        }

        static string GetServerRelativeUrl(string absoluteUrl)
        {
            var uri = new Uri(absoluteUrl);
            var root = new Uri(uri.GetLeftPart(UriPartial.Authority));
            var relative = root.MakeRelativeUri(uri).ToString();
            return "/" + relative;
        }

        /// <summary>
        /// The title goes through its setter, so it refreshes the expected URL and raises Modified
        /// unless the box is disabled or already holds that value. ItemURL is a plain field write
        /// with no refresh.
        /// </summary>
        public void Clear()
        {
            this.Title = string.Empty;
            this.ItemURL = string.Empty;
        }

        #endregion

        #region public
        private string _itemUrl = string.Empty;

        /// <summary>
        /// Gets or sets the item URL.
        /// </summary>
        public string ItemURL
        {
            get { return _itemUrl; }
            set { _itemUrl = value; }
        }

        /// <summary>
        /// Gets or sets the options.
        /// </summary>
        /// <value>The options.</value>
        public DeployItemsOptions Options
        {
            get { return _options; }
            set { _options = value; }
        }

        /// <summary>
        /// Gets or sets the item options.
        /// </summary>
        /// <value>The item options.</value>
        public CompositeDeploymentOptions ItemOptions
        {
            get { return _itemOptions; }
            set { _itemOptions = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [parent is deployed].
        /// </summary>
        /// <value><c>true</c> if [parent is deployed]; otherwise, <c>false</c>.</value>
        public bool ParentIsDeployed
        {
            get { return _parentIsDeployed; }
            set { _parentIsDeployed = value; }
        }

        /// <summary>
        /// Occurs when [modified].
        /// </summary>
        public event EventHandler Modified;
        /// <summary>
        /// The event is null when it has no subscribers, so it is checked before raising.
        /// </summary>
        private void RaiseModified()
        {
            if (Modified != null)
            {
                Modified(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets the relative path.
        /// </summary>
        /// <value>The relative path.</value>
        public string RelativePath
        {
            get {
                // With delta migration on, no child segment is added, and the expected URL is the
                // parent plus a separator.
                if (Talnelio.Common.Options.OptionDeployAsDeltaMigration)
                {
                    return string.Empty;
                }
                string name;
                // Title wins when ItemURL is empty or when a non-empty Title differs from it;
                // otherwise ItemURL is used. For example, ItemURL Reports with an empty title
                // gives Reports, while the title Q1.Reports gives Q1Reports after dot removal.
                if (string.IsNullOrEmpty(this.ItemURL) || (!string.IsNullOrEmpty(Title) && this.ItemURL != Title)) {
                    name = Title;
                }
                else
                {
                    name = this.ItemURL;
                }
                // Every dot is removed, not just a trailing one.
                name = name.Replace(".", string.Empty);
                if (_itemOptions != null) 
                {
                    // The dot-free name is URL-encoded and passed to GetLegalNameForItem as a
                    // folder name under the item's parent. Without item options there is no parent
                    // to check against, and the result is null.
                    return _target.InfoStore.GetLegalNameForItem(typeof(SPS2003Folder), _itemOptions.Item.Parent, Talnelio.Common.Utils.UrlEncode(name), false, null);
                }
                return null;
            }
        }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
            get { 
                // The value is trimmed on read, while the setter compares against the untrimmed
                // box text.
                return textBoxTitle.Text.Trim();
            }
            set
            {
                // Returns without effect when the value is unchanged or the box is disabled, so
                // neither case raises Modified.
                if (textBoxTitle.Text == value)
                {
                    return;
                }
                if (!textBoxTitle.Enabled)
                {
                    return;
                }

                // Setting Text already fires TextChanged and rebuilds the URL. _oldTitle is
                // updated here so that Validating does not raise Modified a second time for this
                // value.
                textBoxTitle.Text = value;
                _oldTitle = value;
                UpdateExpectedURL();
                RaiseModified();
            }
        }


        /// <summary>
        /// Gets or sets the parent URL.
        /// </summary>
        /// <value>The parent URL.</value>
        public string ParentUrl
        {
            get { return _parentUrl; }
            set
            {
                // The same text means no rebuild and no event.
                if (_parentUrl == value)
                {
                    return;
                }
                _parentUrl = value;
                UpdateExpectedURL();
                RaiseModified();
            }
        }

        /// <summary>
        /// Gets or sets the target.
        /// </summary>
        /// <value>The target.</value>
        public CompositeInfoItem Target
        {
            get { return _target; }
            set
            {
                if (_target == value)
                {
                    return;
                }
                _target = value;
                // The separator is refreshed before the rebuild because a new target may belong to
                // an info store with a different separator.
                _urlSeparator = _target.InfoStore.UrlSeparator;
                UpdateExpectedURL();
                RaiseModified();
            }
        }

        #endregion

        #region members
        /// <summary>
        /// Set by the second constructor or by Target, and read by UpdateExpectedURL, RelativePath
        /// and the item-count query.
        /// </summary>
        private CompositeInfoItem _target;
        private DeployItemsOptions _options;
        private CompositeDeploymentOptions _itemOptions;
        private string _parentUrl;
        private string _expectedUrl;
        private bool _parentIsDeployed;
        private char _urlSeparator;
        #endregion

    }
}
