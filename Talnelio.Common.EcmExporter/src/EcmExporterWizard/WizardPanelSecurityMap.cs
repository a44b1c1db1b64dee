/*
 * Drives a wizard panel where the user pairs source security entities and roles, read from the
 * exporter, with target ones read from a site, and turns those pairs into a SecurityMapping.
 * Source items are built on a worker run and drawn on the UI thread, while the Load button fetches
 * target users and groups from a service and installs a fixed set of target roles. Each side keeps
 * a cached list of ListViewItem objects whose Tag holds the entity, and filter methods rebuild the
 * visible lists from those caches, hiding sources that are already mapped. Mappings live in two
 * dictionaries keyed by source item. They can be made by hand, suggested for users or reloaded
 * from XML files in a fixed folder, and the SecurityMapping property reads them back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Talnelio.Common.EcmExporterWizard;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.EcmExporter.Mapping;
using Talnelio.Common.Security.EntityMappings;
using Talnelio.Common.Security.GroupMappings;
using Talnelio.Common.ServiceClientManager;
using Talnelio.Common.Windows.Wizard;
using Talnelio.Common.EcmExporter.MessageBoxes;
using Talnelio.O365ActiveDirectory.ServiceAndDataContract;
using SecurityEntity = Talnelio.Common.Security.SecurityEntity;
using User = Talnelio.Common.Security.User;
using Group = Talnelio.Common.Security.Group;
using EcmSecurityEntity = Talnelio.Common.EcmExporter.SecurityEntity;
using EcmUser = Talnelio.Common.EcmExporter.User;
using EcmGroup = Talnelio.Common.EcmExporter.Group;
using ServiceSecurityEntity = Talnelio.O365ActiveDirectory.ServiceAndDataContract.SecurityEntity;
using System.Drawing;
using Talnelio.Common.Threading;
using Role = Talnelio.Common.EcmExporter.Role;

namespace Talnelio.Common.EcmExporterWizard
{
    public partial class WizardPanelSecurityMap : WizardPanel
    {
        private const string CustomMappingsStoreFolder = @"C:\ProgramData\Talnelio\Global Configuration";

        #region Fields

        private readonly string siteUrlFilePath;
        readonly IEcmXmlStoreExporter exporter;
        readonly WizardManager manager;
        /// <summary>
        /// Set to true only after UpdatePanelImages finishes without an exception.
        /// OnUpdatePanelsFinished reads it to decide whether to raise SecuritiesLoaded and then
        /// resets it, so one successful load raises the event once.
        /// </summary>
        bool IsSecuritiesLoadQueued = false;

        /// <summary>
        /// Cache of every target item built by the last load; UpdateTargetList copies the visible
        /// subset into _targetList. It is replaced wholesale on each load, so existing mappings
        /// point at the new instances only after ReadMappingsFromXMLStore rebinds them.
        /// </summary>
        private List<ListViewItem> _targetImages = new List<ListViewItem>();
        /// <summary>
        /// Cache of source user and group items from the exporter. UpdatePanelImages rebuilds it
        /// only while it is null or empty, so the exporter is read once per successful fill.
        /// </summary>
        private IList<ListViewItem> _sourceImages = new List<ListViewItem>();
        /// <summary>
        /// Entity mappings keyed by the source ListViewItem taken from _sourceImages, with the
        /// chosen target item as value. A source can be a key only once, so UpdateSourceList hides
        /// mapped sources and they cannot be selected and added twice; targets are not hidden, so
        /// one target can receive several sources.
        /// </summary>
        private IDictionary<ListViewItem, ListViewItem> _mappedItems = new Dictionary<ListViewItem, ListViewItem>();
        /// <summary>
        /// Target roles; after any load this holds the fixed ten items built by
        /// CreateTargetRoleImages.
        /// </summary>
        private IList<ListViewItem> _targetRoleImages = new List<ListViewItem>();
        private IList<ListViewItem> _sourceRoleImages = new List<ListViewItem>();
        /// <summary>
        /// Role mappings keyed by source role item, kept in step with _roleMappedList by
        /// UpdateRoleViews in the same way as _mappedItems.
        /// </summary>
        private IDictionary<ListViewItem, ListViewItem> roleMapItems = new Dictionary<ListViewItem, ListViewItem>();

        #endregion Fields

        #region Events

        /// <summary>
        /// Raised with this panel as its only argument, from OnUpdatePanelsFinished, after a
        /// background load that succeeded.
        /// </summary>
        public event WizardPanelPropertyMap.SourceAndTargetPropertyLoadedEventHandler SecuritiesLoaded;

        #endregion Events

        #region Properties
        /// <summary>
        /// Builds a fresh SecurityMapping from the current dictionaries on every read, so an object
        /// returned earlier does not follow later edits made in the panel.
        /// </summary>
        public SecurityMapping SecurityMapping
        {
            get
            {
                var mapping = new SecurityMapping();

                foreach (var item in _mappedItems)
                {
                    // A Tag that is not a MappingSecurityEntity gives null here, and the pair is
                    // then left out of every list.
                    var source = item.Key.Tag as MappingSecurityEntity;
                    var target = item.Value.Tag as MappingSecurityEntity;
                    
                    if (source != null && target != null)
                    {
                        var pair = new MappingPair()
                                       {
                                           Source = source.Name,
                                       };

                        if (target.IsGroup)
                        {
                            pair.Target = target.Name;
                        }
                        else
                        {
                            // A user target is written as its display name, "@", its login name,
                            // "@", its Sid and a closing parenthesis, so a target "Ann Lee" with
                            // login "alee" and Sid "S-1" becomes "Ann Lee@alee@S-1)". The loader
                            // matches targets by substring on item text, so this shape has to stay
                            // a substring of the list text built for users.
                            pair.Target = target.DisplayName + "@" + target.Name + "@" + target.Sid + ")";
                        }

                        // Every pair with both entities goes into EntityMapping whatever their
                        // kinds; the checks below only add extra copies. Group-to-group also lands
                        // in GroupMapping, user-to-user also in ValueMapping, and user-to-group or
                        // group-to-user stay in EntityMapping alone.
                        mapping.EntityMapping.Pair.Add(pair);

                        if (source.IsGroup)
                        {
                            if (target.IsGroup)
                            {
                                mapping.GroupMapping.Pair.Add(pair);
                            }
                        }

                        if (!source.IsGroup)
                        {
                            if (target.IsGroup)
                            {
                                continue; // we don't allow this
                            }

                            mapping.ValueMapping.Pair.Add(pair);
                        }
                    }
                }

                // Role pairs are saved by the visible item text on each side, not by role Id, so
                // ReadMappingsFromXMLStore must match them back by exact text.
                foreach (var item in roleMapItems)
                {

                    mapping.RoleMapping.Pair.Add(new MappingPair()
                                                     {
                                                         Source = item.Key.Text,
                                                         Target = item.Value.Text
                                                     });
                }


                return mapping;

            }
        }
        #endregion Properties

        /// <summary>
        /// Initializes a new instance of the <see cref="Talnelio.Common.EcmExporterWizard.WizardPanelSecurityMap" /> class.
        /// </summary>
        /// <param name="exporter">The exporter.</param>
        /// <param name="manager">The manager.</param>
        public WizardPanelSecurityMap(IEcmXmlStoreExporter exporter, WizardManager manager)
        {
            // Designer setup has to run first so the list views exist before image lists are
            // attached to them.
            InitializeComponent();
            this.exporter = exporter;
            this.manager = manager;
            // One image list serves all four lists. Images are added in order and take indexes 0,
            // 1 and 2, which items elsewhere pass as their image index: 0 for users, 1 for groups,
            // 2 for roles. Fuchsia pixels in each bitmap become transparent.
            ImageList imageList = new ImageList()
            {
                ColorDepth = ColorDepth.Depth16Bit
            };
            imageList.Images.Add(EmbeddedResourcesManager.GetBitmap(typeof(WizardPanelSecurityMap), "Images.group.gif"), Color.Fuchsia);
            imageList.Images.Add(EmbeddedResourcesManager.GetBitmap(typeof(WizardPanelSecurityMap), "Images.user.gif"), Color.Fuchsia);
            imageList.Images.Add(EmbeddedResourcesManager.GetBitmap(typeof(WizardPanelSecurityMap), "Images.suggestion.gif"), Color.Fuchsia);
            _targetList.SmallImageList = imageList;
            _sourceList.SmallImageList = imageList;
            _roleListTarget.SmallImageList = imageList;
            _roleListSource.SmallImageList = imageList;
            btnImport.Enabled = true;
        }

        /// <summary>
        /// Shows targetUrl in the URL box and starts a worker that runs UpdatePanelImages; target
        /// entities are not fetched here, only when the user presses Load.
        /// </summary>
        public void UpdatePanels(string targetUrl)
        {
            textBoxTargetUrl.Text = targetUrl;
            // ThreadHelper gets a parameterless handler and an empty argument array, which fits
            // the LoadImagesHandler delegate.
            var worker = new ThreadHelper(new LoadImagesHandler(UpdatePanelImages), new object[0]);
            worker.Start();
            worker.Finished += OnUpdatePanelsFinished;
        }

        /// <summary>
        /// Runs when the worker finishes. Checking the queued flag keeps a failed load from
        /// announcing SecuritiesLoaded.
        /// </summary>
        private void OnUpdatePanelsFinished(object sender)
        {
            if (!this.IsSecuritiesLoadQueued)
            {
                return;
            }

            if (this.SecuritiesLoaded != null)
            {
                this.SecuritiesLoaded(this);
            }
            this.IsSecuritiesLoadQueued = false;
        }

        /// <summary>
        /// Updates the source images.
        /// </summary>
        private void UpdatePanelImages()
        {
            // Each source cache is rebuilt only while it is null or empty, so repeated
            // UpdatePanels calls reuse the first successful read of the exporter.
            try
            {
                IList<ListViewItem> source = _sourceImages;
                if (source == null || _sourceImages.Count == 0)
                {
                    _sourceImages = CreateSourceImages();
                }
                if (_sourceRoleImages == null || _sourceRoleImages.Count == 0)
                {
                    _sourceRoleImages = CreateSourceRoleImages();
                }
                // The list views must be filled on the UI thread, so RefreshLists is marshalled
                // through Invoke when this code runs on the worker thread.
                if (base.InvokeRequired)
                {
                    base.Invoke(new DoAfterSourceLoaded(RefreshLists));
                }
            }
            catch (Exception exception1)
            {
                // On failure the error is logged and shown on the UI thread. The method then
                // returns before setting the queued flag, so SecuritiesLoaded is not raised for
                // this run.
                Log.WriteLine(LogLevel.Normal, this, "Error. Message={0}", new object[1]
        {
          exception1
        });
                if (base.InvokeRequired)
                    base.Invoke(new ParameterizedThreadStart(this.UpdatePropertyImagesExceptionHandler), new object[] { exception1 });
                else
                    this.UpdatePropertyImagesExceptionHandler(exception1);
                return;
            }
            this.IsSecuritiesLoadQueued = true;
        }

        /// <summary>
        /// Takes object so it fits ParameterizedThreadStart for Invoke; the argument is expected to
        /// be the caught Exception.
        /// </summary>
        private void UpdatePropertyImagesExceptionHandler(object exception)
        {
            Exception ex = exception as Exception;
            MessageBoxManager.Instance.Show(base.FindForm(), "Couldn't load security entries from SharePoint. Error Message={0}", new object[1]
      {
        ex.Message
      });
        }

        /// <summary>
        /// The panel never blocks the wizard; an empty set of mappings counts as valid.
        /// </summary>
        public override bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// Nothing is loaded when the panel starts; loading runs through UpdatePanels and the Load
        /// button.
        /// </summary>
        public override void Start()
        {
        }

        /// <summary>
        /// Order matters: both source lists are filled before ReadMappingsFromXMLStore, which calls
        /// UpdateViews and UpdateRoleViews to hide the sources that saved pairs map.
        /// </summary>
        private void RefreshLists()
        {
            try
            {
                UpdateSourceList();
                UpdateSourceRoleList();
                ReadMappingsFromXMLStore();
            }
            catch (Exception ex)
            {
                Log.DebugWrite("ERROR", ex, "Error loading security");
                MessageBox.Show(ex.Message, "Error loading security", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Restores saved mappings from two XML files in a fixed folder on drive C. A dictionary is
        /// replaced only when its file exists, and a pair is kept only when both its source and its
        /// target are found in the current caches, so pairs for items not yet loaded are dropped
        /// without notice.
        /// </summary>
        private void ReadMappingsFromXMLStore()
        {
            try
            {
                var folder = Path.Combine("C:\\", "Mappings");
                var entitiesFilePath = Path.Combine(folder, "EntitiesMapping.xml");
                var rolesFilePath = Path.Combine(folder, "RolesMapping.xml");

                // read roles
                if (File.Exists(rolesFilePath))
                {
                    // Role pairs are matched by exact, case-sensitive item text on both sides.
                    RoleMapping roleMapping = RoleMapping.ReadFromFile(rolesFilePath);
                    roleMapItems.Clear();
                    foreach (var pair in roleMapping.Pair)
                    {
                        var rolePair = pair;
                        ListViewItem sourceItem = _sourceRoleImages.FirstOrDefault(i => i.Text.Equals(rolePair.Source));
                        ListViewItem targetItem = _targetRoleImages.FirstOrDefault(i => i.Text.Equals(rolePair.Target));
                        if (sourceItem != null && targetItem != null)
                        {
                            // A second pair with the same source makes Dictionary.Add throw. The
                            // catch below then ends the whole read, so later role pairs and the
                            // entity file are not processed.
                            roleMapItems.Add(sourceItem, targetItem);
                        }
                    }
                    UpdateRoleViews();
                }

                // read entities
                if (File.Exists(entitiesFilePath))
                {
                    EntityMapping entityMapping = EntityMapping.ReadFromFile(entitiesFilePath);
                    _mappedItems.Clear();
                    foreach (var pair in entityMapping.Pair)
                    {
                        var entityPair = pair;
                        // The source is found by entity Name, which is the login name for users
                        // and the display name for groups. A saved source alee matches the user
                        // whose item text is Ann Lee@alee@S-1). The Cast expects every source Tag
                        // to be a MappingSecurityEntity, which CreateSourceImages sets on each
                        // item.
                        MappingSecurityEntity sourceEntity = _sourceImages.Select(i => i.Tag)
                                                                          .Cast<MappingSecurityEntity>()
                                                                          .ToList()
                                                                          .FirstOrDefault(entity => entity.Name == entityPair.Source);
                        // Maps the entity back to its item by reference. When no entity matched,
                        // sourceEntity is null; every item built by CreateSourceImages has a Tag,
                        // so sourceItem stays null and the pair is skipped.
                        ListViewItem sourceItem = _sourceImages.FirstOrDefault(i => i.Tag == sourceEntity);
                        // The target is found by substring, not equality, so the value written by
                        // SecurityMapping (name@login@sid) matches the user target text that
                        // contains it. The first target whose text
                        // contains the saved value wins, so a short saved value can bind to an
                        // unintended entry.
                        ListViewItem targetItem = _targetImages.FirstOrDefault(i => i.Text.Contains(entityPair.Target));
                        if (sourceItem != null && targetItem != null)
                        {
                            _mappedItems.Add(sourceItem, targetItem);
                        }
                    }

                    // Redraws the mapping rows and, through UpdateSourceList, hides the sources
                    // just mapped.
                    UpdateViews();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Updates the source roles list.
        /// </summary>
        private void UpdateSourceRoleList()
        {
            // The placeholder text counts as no filter, so a box showing its hint does not hide
            // every item.
            string filter = tbRoleSourceFilter.Text;
            if (filter.Equals(tbRoleSourceFilter.PlaceHolderText))
            {
                filter = string.Empty;
            }
            filter = filter.ToLowerInvariant();
            _roleListSource.Items.Clear();

            // Each role starts visible, is hidden once mapped, and otherwise must contain the
            // lowercase filter. With filter read, a role whose text is Full Read shows and Edit
            // does not.
            foreach (var item in _sourceRoleImages)
            {
                // Every item must carry a SecurityRole; the as-cast gives null for any other Tag
                // and the next line would then throw. CreateSourceRoleImages sets one on each
                // item.
                SecurityRole role = item.Tag as SecurityRole;
                role.IsVisible = true;
                if (roleMapItems.ContainsKey(item))
                {
                    role.IsVisible = false;
                }
                if (!string.IsNullOrEmpty(filter))
                {
                    if (role.IsVisible)
                    {
                        role.IsVisible = item.Text.ToLowerInvariant().Contains(filter);
                    }
                }
                if (role.IsVisible)
                    _roleListSource.Items.Add(item);
            }

            // A column width of -1 makes the ListView size the column to its longest item.
            if (_roleListSource.Columns.Count > 0)
                _roleListSource.Columns[0].Width = -1;
        }

        /// <summary>
        /// Builds one role item per exporter role when the exporter implements ISecurityExporter
        /// and returns an empty list otherwise. Null Id, Name or Description become empty strings,
        /// and items keep the exporter's order and use image 2.
        /// </summary>
        private IList<ListViewItem> CreateSourceRoleImages()
        {
            var result = new List<ListViewItem>();
            var securityExporter = exporter as ISecurityExporter;
            if (securityExporter == null)
            {
                return result;
            }

            foreach (Role role in securityExporter.GetAllRoles())
            {
                string id = role.Id ?? string.Empty;
                string name = role.Name ?? string.Empty;
                string description = role.Description ?? string.Empty;

                var securityRole = new SecurityRole
                {
                    Id = id,
                    Name = name,
                    Description = description
                };
                var item = new ListViewItem(securityRole.FullName, 2)
                {
                    Tag = securityRole
                };
                result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Turns the exporter's users and groups into items. Entities of any other type are
        /// skipped, and an exporter that is not an ISecurityExporter yields an empty list.
        /// </summary>
        private IList<ListViewItem> CreateSourceImages()
        {
            var result = new List<ListViewItem>();
            var securityExporter = exporter as ISecurityExporter;
            if (securityExporter == null)
            {
                return result;
            }

            foreach (EcmSecurityEntity securityEntity in securityExporter.GetAllSecurityEntities())
            {
                EcmUser user = securityEntity as EcmUser;
                if (user != null)
                {
                    string email = user.Email ?? string.Empty;
                    string sid = user.Id ?? string.Empty;
                    string loginName = user.LoginName ?? string.Empty;
                    string fullName = user.FullName ?? string.Empty;
                    // A user with no full name is shown under the login name: FullName null, login
                    // alee and Sid S-1 give the text alee@alee@S-1).
                    if (string.IsNullOrEmpty(fullName))
                    {
                        fullName = loginName;
                    }
                    bool isGroup = false;

                    var userEntity = new MappingSecurityEntity
                    {
                        DisplayName = fullName,
                        Email = email,
                        IsGroup = isGroup,
                        Name = loginName,
                        Sid = sid,
                        IsVisible = true
                    };
                    // The user text uses the same name@login@sid) shape as targets and saved
                    // mappings, which the substring match in ReadMappingsFromXMLStore depends on.
                    var userItem = new ListViewItem(userEntity.DisplayName + "@" + userEntity.Name + "@" + userEntity.Sid + ")", 0)
                    {
                        Tag = userEntity
                    };
                    result.Add(userItem);
                    continue;
                }

                EcmGroup group = securityEntity as EcmGroup;
                if (group == null)
                {
                    continue;
                }

                string groupEmail = "";
                string groupSid = group.Id ?? string.Empty;
                // A group's Name and DisplayName both come from the source DisplayName, so saved
                // mappings name a source group by its display name.
                string groupName = group.DisplayName ?? string.Empty;
                string groupDisplayName = group.DisplayName ?? string.Empty;

                var groupEntity = new MappingSecurityEntity
                {
                    DisplayName = groupDisplayName,
                    Email = groupEmail,
                    IsGroup = true,
                    Name = groupName,
                    Sid = groupSid,
                    IsVisible = true
                };
                var groupItem = new ListViewItem(groupEntity.FullName, 1)
                {
                    Tag = groupEntity
                };
                result.Add(groupItem);
            }

            // Items are sorted by text with the default string comparer, so users and groups are
            // interleaved in one alphabetical list.
            return result.OrderBy(item => item.Text).ToList();
        }

        /// <summary>
        /// Updates the source list.
        /// </summary>
        private void UpdateSourceList()
        {
            // Visibility is decided in three steps: the Users or Groups checkbox for the entity's
            // kind, then hiding any source already in _mappedItems, then a lowercase substring
            // test against the filter. Each step can only turn visibility off, and the result is
            // stored on the entity's IsVisible.
            string filter = tbSourceFilter.Text;
            if (filter.Equals(tbSourceFilter.PlaceHolderText))
            {
                filter = string.Empty;
            }
            filter = filter.ToLowerInvariant();
            _sourceList.Items.Clear();

            foreach (var item in _sourceImages)
            {
                MappingSecurityEntity mse = item.Tag as MappingSecurityEntity;
                if (mse.IsGroup)
                {
                    mse.IsVisible = cbSourceGroups.Checked;
                }
                else
                {
                    mse.IsVisible = cbSourceUsers.Checked;
                }

                // Hiding mapped sources keeps _buttonSetAsMapping_Click from adding a source that
                // is already a key.
                if (_mappedItems.ContainsKey(item))
                {
                    mse.IsVisible = false;
                }
                if (!string.IsNullOrEmpty(filter))
                {
                    if (mse.IsVisible)
                    {
                        mse.IsVisible = item.Text.ToLowerInvariant().Contains(filter);
                    }
                }
                if (mse.IsVisible)
                    _sourceList.Items.Add(item);
            }

            if (_sourceList.Columns.Count > 0)
                _sourceList.Columns[0].Width = -1;
        }

        #region Controls Events 

        /// <summary>
        /// Toggling Users or Groups redraws the source list from the cache without reading the
        /// exporter again.
        /// </summary>
        private void cbSource_CheckedChanged(object sender, EventArgs e)
        {
            UpdateSourceList();
        }

        /// <summary>
        /// While the box shows its placeholder the refresh is skipped; UpdateSourceList would treat
        /// that text as empty anyway.
        /// </summary>
        private void tbSourceFilter_TextChanged(object sender, EventArgs e)
        {
            if (string.Equals(tbSourceFilter.Text, tbSourceFilter.PlaceHolderText))
            {
                return;
            }
            UpdateSourceList();
        }

        /// <summary>
        /// Handles the Click event of the _loadMappings control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void _loadMappings_Click(object sender, EventArgs e)
        {
            // Loads targets from an XML file named by the URL box instead of from the service,
            // then follows the same refresh order as LoadTargetSecurity. Any exception is only
            // logged.
            try
            {
                _targetImages = GetListItemsFromSP();
                _targetRoleImages = CreateTargetRoleImages();
                UpdateTargetList();
                UpdateTargetRoleList();
                ReadMappingsFromXMLStore();
            }
            catch (Exception ex)
            {
                Log.DebugWrite("ERROR", ex, "Member: _loadMappings_Click");
            }
        }

        /// <summary>
        /// The Load button fetches target users, groups and roles for the URL in the box.
        /// </summary>
        private void btnImport_Click(object sender, EventArgs e)
        {
            LoadTargetSecurity();
        }

        private void LoadTargetSecurity()
        {
            try
            {
                // Surrounding whitespace is trimmed before validation, so a pasted URL with a
                // trailing space still passes.
                string siteUrl = textBoxTargetUrl.Text.Trim();
                if (!IsValidUrl(siteUrl))
                {
                    // An invalid URL empties both target caches so a later redraw shows no stale
                    // targets; the visible lists are not rebuilt here.
                    _targetImages.Clear();
                    _targetRoleImages.Clear();
                    MessageBox.Show(@"Please enter a valid site URL.", @"Invalid URL", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }

                // A synthetic Everyone group with an empty Sid always comes first in the target
                // cache, ahead of the service results, so it can be mapped even when the site
                // returns nothing.
                var everyone = new MappingSecurityEntity
                {
                    DisplayName = "Everyone",
                    Email = null,
                    IsGroup = true,
                    Name = "Everyone",
                    Sid = "",
                    IsVisible = true
                };
                var everyoneItem = new ListViewItem(everyone.DisplayName, 1)
                {
                    Tag = everyone
                };
                _targetImages = new List<ListViewItem> { everyoneItem };
                _targetImages.AddRange(CreateTargetImagesFromSP(siteUrl));

                // Site groups come from a second service call and are appended after the entities
                // with their own IsGroup and IsVisible values; UpdateTargetList recomputes
                // IsVisible anyway.
                List<SpSecurityEntity> siteGroups = O365ADServiceClient.ReadFromService<List<SpSecurityEntity>>((service) => service.GetSiteGroups(siteUrl), true);
                List<ListViewItem> groupItems = siteGroups.Select(securityEntity => new ListViewItem(securityEntity.FullName, 1)
                                                                    {
                                                                        Tag = new MappingSecurityEntity()
                                                                        {
                                                                            Sid = securityEntity.Sid,
                                                                            Name = securityEntity.Name,
                                                                            DisplayName = securityEntity.DisplayName,
                                                                            Email = securityEntity.Email,
                                                                            IsGroup = securityEntity.IsGroup,
                                                                            IsVisible = securityEntity.IsVisible
                                                                        }
                                                                    }).ToList();
                _targetImages.AddRange(groupItems);

                // Target roles are reset, both target lists are redrawn, and saved mappings are
                // read again so they bind to the new target item instances.
                _targetRoleImages = CreateTargetRoleImages();
                UpdateTargetList();
                UpdateTargetRoleList();
                ReadMappingsFromXMLStore();
            }
            catch (Exception ex)
            {
                // Any failure, including a service error, is only logged, and the method returns
                // without redrawing the lists.
                Log.DebugWrite("ERROR", ex, "Member: _loadMappings_Click");
            }
        }

        public bool IsValidUrl(string url)
        {
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                if (uri.Scheme == Uri.UriSchemeHttp)
                {
                    return true;
                }
                else
                {
                    return uri.Scheme == Uri.UriSchemeHttps;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Updates the target roles list.
        /// </summary>
        private void UpdateTargetRoleList()
        {
            // Unlike the source role list, this one keeps mapped target roles visible, so one
            // target role can receive several source roles.
            string filter = tbRoleTargetFilter.Text;
            if (filter.Equals(tbRoleTargetFilter.PlaceHolderText))
            {
                filter = string.Empty;
            }
            filter = filter.ToLowerInvariant();
            _roleListTarget.Items.Clear();

            foreach (var item in _targetRoleImages)
            {
                SecurityRole role = item.Tag as SecurityRole;
                role.IsVisible = true;
                if (!string.IsNullOrEmpty(filter))
                {
                    if (role.IsVisible)
                    {
                        role.IsVisible = item.Text.ToLowerInvariant().Contains(filter);
                    }
                }
                if (role.IsVisible)
                    _roleListTarget.Items.Add(item);
            }

            if (_roleListTarget.Columns.Count > 0)
                _roleListTarget.Columns[0].Width = -1;
        }

        /// <summary>
        /// Returns a new fixed list of ten target roles on each call. Each item uses image 2 and
        /// carries a SecurityRole whose Name equals the item text, so role pairs saved by text
        /// match these items exactly.
        /// </summary>
        private IList<ListViewItem> CreateTargetRoleImages()
        {
            return new List<ListViewItem>
            {
                new ListViewItem("Full Control", 2)
                {
                    Tag = new SecurityRole { Description = "Has full control.", Id = "1073741829", Name = "Full Control" }
                },
                new ListViewItem("Design", 2)
                {
                    Tag = new SecurityRole { Description = "Can view, add, update, delete, approve, and customize.", Id = "1073741828", Name = "Design" }
                },
                new ListViewItem("Edit", 2)
                {
                    Tag = new SecurityRole { Description = "Can add, edit and delete lists; can view, add, update and delete list items and documents.", Id = "1073741830", Name = "Edit" }
                },
                new ListViewItem("Contribute", 2)
                {
                    Tag = new SecurityRole { Description = "Can view, add, update, and delete list items and documents.", Id = "1073741827", Name = "Contribute" }
                },
                new ListViewItem("Read", 2)
                {
                    Tag = new SecurityRole { Description = "Can view pages and list items and download documents.", Id = "1073741826", Name = "Read" }
                },
                new ListViewItem("Limited Access", 2)
                {
                    Tag = new SecurityRole { Description = "Can view specific lists, document libraries, list items, folders, or documents when given permissions.", Id = "1073741825", Name = "Limited Access" }
                },
                new ListViewItem("View Only", 2)
                {
                    Tag = new SecurityRole { Description = "Can view pages, list items, and documents.", Id = "1073741924", Name = "View Only" }
                },
                new ListViewItem("Approve", 2)
                {
                    Tag = new SecurityRole { Description = "", Id = "1073741925", Name = "Approve" }
                },
                new ListViewItem("Manage Hierarchy", 2)
                {
                    Tag = new SecurityRole { Description = "", Id = "1073741926", Name = "Manage Hierarchy" }
                },
                new ListViewItem("Restricted Read", 2)
                {
                    Tag = new SecurityRole { Description = "Can view pages and documents, but cannot view historical versions or user permissions.", Id = "1073741927", Name = "Restricted Read" }
                }
            };
        }

        /// <summary>
        /// Reads targets from an XML file at the path in the URL box. Each User element becomes an
        /// item, with missing attributes read as empty strings and a missing IsGroup read as false.
        /// </summary>
        private List<ListViewItem> GetListItemsFromSP()
        {
            var resultsList = new List<ListViewItem>();
            string filePath = textBoxTargetUrl.Text;
            if (!File.Exists(filePath))
            {
                MessageBox.Show(@"Couldn't save settings.", @"Error Saving settings", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return resultsList;
            }

            XmlDocument xmlDocument = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities that the file
            // refers to.
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(filePath);

            foreach (XmlNode securityElement in xmlDocument.GetElementsByTagName("User"))
            {
                string logOnName = securityElement.Attributes["LogOnName"] == null ? string.Empty : securityElement.Attributes["LogOnName"].Value;
                string sid = securityElement.Attributes["Sid"] == null ? string.Empty : securityElement.Attributes["Sid"].Value;
                string name = securityElement.Attributes["Name"] == null ? string.Empty : securityElement.Attributes["Name"].Value;
                string fullName = securityElement.Attributes["FullName"] == null ? string.Empty : securityElement.Attributes["FullName"].Value;
                string isGroupString = securityElement.Attributes["IsGroup"] == null ? "false" : securityElement.Attributes["IsGroup"].Value;
                // bool.Parse accepts only true or false, ignoring case and surrounding whitespace.
                // Any other IsGroup value throws FormatException out of this method to the
                // caller's catch.
                bool isGroup = bool.Parse(isGroupString);


                int img = isGroup ? 1 : 0;

                // LogOnName is stored as Email; Name becomes the login part of the user text and
                // is the name SecurityMapping writes for a group target.
                MappingSecurityEntity entity = new MappingSecurityEntity
                {
                    DisplayName = fullName,
                    Email = logOnName,
                    IsGroup = isGroup,
                    Name = name,
                    Sid = sid,
                    IsVisible = true
                };

                ListViewItem securityEntity;
                if (!isGroup)
                {
                    securityEntity = new ListViewItem(entity.DisplayName + "@" + entity.Name + "@" + entity.Sid + ")", img)
                    {
                        Tag = entity
                    };
                }
                else
                {
                    securityEntity = new ListViewItem(entity.FullName, img)
                    {
                        Tag = entity
                    };
                }

                resultsList.Add(securityEntity);
            }

            return resultsList;
        }

        /// <summary>
        /// Fetches the site's entities from the service and builds items like the other loaders:
        /// groups use FullName and image 1, users use the name@login@sid) text and image 0.
        /// </summary>
        private List<ListViewItem> CreateTargetImagesFromSP(string siteUrl)
        {
            IEnumerable<ServiceSecurityEntity> securityEntities = O365ADServiceClient.ReadFromService<IEnumerable<ServiceSecurityEntity>>((service) => service.GetEntities(siteUrl), true);

            return securityEntities.Select(securityEntity => new MappingSecurityEntity()
                                                                 {
                                                                     DisplayName = securityEntity.DisplayName,
                                                                     Email = securityEntity.Email,
                                                                     IsGroup = securityEntity.IsGroup,
                                                                     Name = securityEntity.Name,
                                                                     Sid = securityEntity.Sid,
                                                                     IsVisible = true
                                                                 })
                                   .Select(entity => new ListViewItem(entity.IsGroup
                                                                          ? entity.FullName
                                                                          : entity.DisplayName + "@" + entity.Name + "@" + entity.Sid + ")",
                                                                      entity.IsGroup ? 1 : 0)
                                                         {
                                                             Tag = entity
                                                         })
                                   .ToList();
        }

        /// <summary>
        /// Only redraws the target list from the cache; nothing is fetched.
        /// </summary>
        private void _targetRefresh_Click(object sender, EventArgs e)
        {
            UpdateTargetList();
        }

        /// <summary>
        /// Updates the target list.
        /// </summary>
        private void UpdateTargetList()
        {
            // Applies the Users and Groups checkboxes and the lowercase text filter, but never
            // hides mapped targets.
            string filter = tbTargetFilter.Text;
            if (filter.Equals(tbTargetFilter.PlaceHolderText))
            {
                filter = string.Empty;
            }
            filter = filter.ToLowerInvariant();
            _targetList.Items.Clear();

            foreach (var item in _targetImages)
            {
                MappingSecurityEntity mse = item.Tag as MappingSecurityEntity;
                if (mse.IsGroup)
                {
                    mse.IsVisible = cbTargetGroups.Checked;
                }
                else
                {
                    mse.IsVisible = cbTargetUsers.Checked;
                }

                if (!string.IsNullOrEmpty(filter))
                {
                    if (mse.IsVisible)
                    {
                        mse.IsVisible = item.Text.ToLowerInvariant().Contains(filter);
                    }
                }
                if (mse.IsVisible)
                    _targetList.Items.Add(item);
            }

            if (_targetList.Columns.Count > 0)
                _targetList.Columns[0].Width = -1;
        }

        private void tbTargetFilter_TextChanged(object sender, EventArgs e)
        {
            if (string.Equals(tbTargetFilter.Text, tbTargetFilter.PlaceHolderText))
            {
                return;
            }
            UpdateTargetList();
        }

        private void cbTarget_CheckedChanged(object sender, EventArgs e)
        {
            UpdateTargetList();
        }

        /// <summary>
        /// Handles the Click event of the _buttonSetAsMapping control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void _buttonSetAsMapping_Click(object sender, EventArgs e)
        {
            // If a selection has vanished since the button was enabled, the click only disables
            // the button.
            if (_sourceList.SelectedItems.Count == 0 || _targetList.SelectedItems.Count == 0)
            {
                _buttonSetAsMapping.Enabled = false;
                return;
            }

            // The target list is single-select, so its first selected item is the target for every
            // selected source; three selected sources produce three pairs sharing one target.
            ListViewItem targetItem = _targetList.SelectedItems[0];
            foreach (ListViewItem sourceItem in _sourceList.SelectedItems)
            {
                _mappedItems.Add(sourceItem, targetItem);
            }

            UpdateViews();
        }

        /// <summary>
        /// Updates the views.
        /// </summary>
        private void UpdateViews()
        {
            // Rebuilds the mapping rows from _mappedItems. Each row keeps its dictionary entry in
            // Tag so that Remove can find the source key.
            ListView.ListViewItemCollection itemsMapped = _mappedItemsList.Items;

            itemsMapped.Clear();

            foreach (var kvp in _mappedItems)
            {
                string kvpKeyTextLower = kvp.Key.Text.ToLowerInvariant();
                string kvpValueTextLower = kvp.Value.Text.ToLowerInvariant();

                // A row is shown when the lowercased filter occurs on either side; filter lee
                // keeps a pair whose target is Ann Lee@alee@S-1).
                if (!String.IsNullOrEmpty(tbMappedFilter.Text) && !tbMappedFilter.Text.Equals(tbMappedFilter.PlaceHolderText))
                {
                    string filter = tbMappedFilter.Text.ToLowerInvariant();
                    if (!kvpKeyTextLower.Contains(filter) && !kvpValueTextLower.Contains(filter))
                    {
                        continue;
                    }
                }
                ListViewItem item = new ListViewItem(kvp.Key.Text) { Tag = kvp };
                item.SubItems.Add(kvp.Value.Text);

                _mappedItemsList.Items.Add(item);
            }

            UpdateSourceList();

            // The rows were just recreated with nothing selected, so this leaves Remove disabled
            // until the user selects a row.
            _buttonLogClear.Enabled = _mappedItemsList.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Handles the Click event of the _buttonLogClear control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void _buttonLogClear_Click(object sender, EventArgs e)
        {
            // Every row built by UpdateViews carries its pair in Tag, so the unboxed key is the
            // source item. Removing that key brings the source back into _sourceList on the next
            // UpdateSourceList.
            foreach (ListViewItem item in this._mappedItemsList.SelectedItems)
            {
                KeyValuePair<ListViewItem, ListViewItem>? nullable = item.Tag as KeyValuePair<ListViewItem, ListViewItem>?;
                if (_mappedItems.ContainsKey(nullable.HasValue ? nullable.Value.Key : null))
                    _mappedItems.Remove(nullable.HasValue ? nullable.Value.Key : null);
            }
            UpdateViews();
        }

        /// <summary>
        /// Handles the Click event of the _buttonSuggestMapping control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void _buttonSuggestMapping_Click(object sender, EventArgs e)
        {
            // Suggest replaces all entity mappings, including ones made by hand, with the new
            // suggestions.
            _mappedItems.Clear();

            var allTargetEntities = new Dictionary<SecurityEntity, ListViewItem>();
            var entitySuggestor = new EntityMappingSuggestor();

            var groupSuggestor = new GroupMappingSuggestor();

            // Target users go to the entity suggestor and target groups to the group suggestor.
            // allTargetEntities remembers which item each converted entity came from, and indexer
            // assignment replaces an equal key rather than throwing.
            foreach (var targetItem in _targetImages)
            {
                var targetEntity = targetItem.Tag as MappingSecurityEntity;
                if (targetEntity != null)
                {
                    if (!targetEntity.IsGroup)
                    {
                        var user = new User(targetEntity.Name,
                                            targetEntity.DisplayName,
                                            targetEntity.Sid,
                                            targetEntity.Email);

                        allTargetEntities[user] = targetItem;
                        entitySuggestor.AddEntity(user);
                    }
                    else
                    {
                        var group = new Group(targetEntity.Name, targetEntity.DisplayName, "", targetEntity.Sid);

                        allTargetEntities[group] = targetItem;
                        groupSuggestor.AddEntity(group, null);
                    }
                }

            }

            // Only source users can gain a mapping in this loop: for each, GetExactMatch narrows
            // the suggestor's candidates, and the winner's item is looked up in allTargetEntities.
            foreach (var sourceItem in _sourceImages)
            {
                var sourceEntity = sourceItem.Tag as MappingSecurityEntity;

                if (sourceEntity != null)
                {
                    if (!sourceEntity.IsGroup)
                    {
                        var user = new User(sourceEntity.Name,
                                            sourceEntity.DisplayName,
                                            sourceEntity.Sid,
                                            sourceEntity.Email);

                        var suggestions = entitySuggestor.GetSuggestions(user);

                        if (suggestions != null)
                        {
                            if (suggestions.Any())
                            {
                                SecurityEntity exactMatch = GetExactMatch(user, suggestions);
                                if (exactMatch != null)
                                {
                                    // The lookup expects the suggested entity to be one added
                                    // above; if it is not a key, the indexer throws
                                    // KeyNotFoundException. Each source item is visited once after
                                    // the Clear, so Add never meets a duplicate key.
                                    _mappedItems.Add(sourceItem, allTargetEntities[exactMatch]);
                                }

                            }
                        }
                    }
                    else
                    {
                        var group = new Group(sourceEntity.Name, sourceEntity.DisplayName, "", sourceEntity.Sid);
                        groupSuggestor.GetSuggestions(group);
                    }
                }
            }

            // Redraws the source list and the mapping rows so newly mapped sources disappear from
            // the source side.
            UpdateSourceList();
            UpdateViews();
        }

        /// <summary>
        /// Keeps only the part after the first separator from StringSplits.Slashes and adds a
        /// leading backslash; a name with no separator gets the backslash as it is. A
        /// nine-character name with a separator at index 3 yields a backslash plus its last five
        /// characters.
        /// </summary>
        private static string NormalizeUserName(string name)
        {
            int slashIndex = name.IndexOfAny(StringSplits.Slashes);
            if (slashIndex < 0)
                return @"\" + name;
            else
                return @"\" + name.Substring(slashIndex + 1);
        }

        /// <summary>
        /// Returns null for a null entity or for null or empty suggestions. Otherwise it returns
        /// the first suggestion whose runtime type UserGroupMatch accepts against the entity's
        /// type; names are not compared, so with user suggestions the suggestor's first entry wins.
        /// </summary>
        private SecurityEntity GetExactMatch(SecurityEntity entity, IEnumerable<SecurityEntity> suggestions)
        {
            if (entity == null || suggestions == null || !suggestions.Any())
            {
                return null;
            }

            Type foundsourceType = entity.GetType();
            SecurityEntity match = null;

            if (!string.IsNullOrEmpty(entity.Name))
            {
                NormalizeUserName(entity.Name);
            }

            //handle different types                    
            foreach (SecurityEntity elem in suggestions)
            {
                Type targetType = elem.GetType();
                if (UserGroupMatch(foundsourceType, targetType))
                {
                    return elem;
                }
            }

            if (match == null)
            {
                match = suggestions.FirstOrDefault(elem => UserGroupMatch(foundsourceType, elem.GetType()));
            }

            return match;
        }

        /// <summary>
        /// Two types match when they share a base type or one derives from the other; two User
        /// instances match through their common base type.
        /// </summary>
        private static bool UserGroupMatch(Type sourceType, Type targetType)
        {
            if (sourceType.BaseType == targetType.BaseType)
            {
                return true;
            }
            if (targetType.IsSubclassOf(sourceType))
            {
                return true;
            }
            return sourceType.IsSubclassOf(targetType);
        }

        /// <summary>
        /// A change to empty or to the placeholder text, or any change while no pairs exist, leaves
        /// the rows as they are; otherwise the rows are redrawn with the new filter.
        /// </summary>
        private void tbMappedFilter_TextChanged(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(tbMappedFilter.Text) || tbMappedFilter.Text.Equals(tbMappedFilter.PlaceHolderText))
            {
                return;
            }
            if (_mappedItems.Count == 0)
            {
                return;
            }
            UpdateViews();
        }

        /// <summary>
        /// Wired to both the source and the target list, so Map is enabled only while each side has
        /// a selection.
        /// </summary>
        private void SecurityLists_SelectedIndexChanged(object sender, EventArgs e)
        {
            _buttonSetAsMapping.Enabled = _sourceList.SelectedItems.Count > 0 && _targetList.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Remove follows the selection in the mapping list.
        /// </summary>
        private void _mappedItemsList_SelectedIndexChanged(object sender, EventArgs e)
        {
            _buttonLogClear.Enabled = _mappedItemsList.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Redraws the target roles except while the box shows its placeholder.
        /// </summary>
        private void tbRoleTargetFilter_TextChanged(object sender, EventArgs e)
        {
            if (string.Equals(tbRoleTargetFilter.Text, tbRoleTargetFilter.PlaceHolderText))
            {
                return;
            }
            UpdateTargetRoleList();
        }

        /// <summary>
        /// Skips the redraw while the box shows its placeholder, as the entity filters do.
        /// </summary>
        private void tbRoleSourceFilter_TextChanged(object sender, EventArgs e)
        {
            if (tbRoleSourceFilter.Text.Equals(tbRoleSourceFilter.PlaceHolderText))
            {
                return;
            }
            UpdateSourceRoleList();
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the _roleListSource control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void RoleListSource_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Wired to both role lists, so Map is enabled only while a source role and a target
            // role are both selected.
            _buttonRoleMap.Enabled = _roleListSource.SelectedItems.Count > 0 && _roleListTarget.SelectedItems.Count > 0;
        }

        private void _buttonRoleMap_Click(object sender, EventArgs e)
        {
            // Each selected source role is paired with the single selected target role.
            // UpdateRoleViews then hides the mapped source roles, which keeps later Adds from
            // meeting a duplicate key.
            if (_roleListSource.SelectedItems.Count == 0 || _roleListTarget.SelectedItems.Count == 0)
            {
                _buttonRoleMap.Enabled = false;
                return;
            }

            ListViewItem targetItem = _roleListTarget.SelectedItems[0];
            foreach (ListViewItem sourceItem in _roleListSource.SelectedItems)
            {
                roleMapItems.Add(sourceItem, targetItem);
            }

            UpdateRoleViews();
        }

        /// <summary>
        /// Updates the role mapping views.
        /// </summary>
        private void UpdateRoleViews()
        {
            // Does for roles what UpdateViews does for entities: filtered rows carry their pair in
            // Tag, the source role list is redrawn to hide mapped roles, and Remove ends disabled
            // because no new row is selected.
            ListView.ListViewItemCollection itemsMapped = _roleMappedList.Items;

            itemsMapped.Clear();

            foreach (var kvp in roleMapItems)
            {
                string kvpKeyTextLower = kvp.Key.Text.ToLowerInvariant();
                string kvpValueTextLower = kvp.Value.Text.ToLowerInvariant();

                if (!String.IsNullOrEmpty(tbRoleMappedFilter.Text) && !tbRoleMappedFilter.Text.Equals(tbRoleMappedFilter.PlaceHolderText))
                {
                    string filter = tbRoleMappedFilter.Text.ToLowerInvariant();
                    if (!kvpKeyTextLower.Contains(filter) && !kvpValueTextLower.Contains(filter))
                    {
                        continue;
                    }
                }
                ListViewItem item = new ListViewItem(kvp.Key.Text) { Tag = kvp };
                item.SubItems.Add(kvp.Value.Text);

                _roleMappedList.Items.Add(item);
            }

            UpdateSourceRoleList();

            _buttonRoleClear.Enabled = _roleMappedList.SelectedItems.Count > 0;
        }

        private void _buttonRoleClear_Click(object sender, EventArgs e)
        {
            // Removes the source role key of each selected row, so that role shows again in the
            // source role list.
            foreach (ListViewItem item in this._roleMappedList.SelectedItems)
            {
                KeyValuePair<ListViewItem, ListViewItem>? nullable = item.Tag as KeyValuePair<ListViewItem, ListViewItem>?;
                if (roleMapItems.ContainsKey(nullable.HasValue ? nullable.Value.Key : null))
                    roleMapItems.Remove(nullable.HasValue ? nullable.Value.Key : null);
            }
            UpdateRoleViews();
        }

        private void _roleMappedList_SelectedIndexChanged(object sender, EventArgs e)
        {
            _buttonRoleClear.Enabled = _roleMappedList.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Unlike the entity mapping filter, an empty text here does redraw, which shows every role
        /// pair again.
        /// </summary>
        private void tbRoleMappedFilter_TextChanged(object sender, EventArgs e)
        {
            if (tbRoleMappedFilter.Text.Equals(tbRoleMappedFilter.PlaceHolderText))
            {
                return;
            }
            UpdateRoleViews();
        }

        #endregion Controls Events 

        /// <summary>
        /// Parameterless delegate given to ThreadHelper to run UpdatePanelImages.
        /// </summary>
        private delegate void LoadImagesHandler();

        /// <summary>
        /// Parameterless delegate used to marshal RefreshLists onto the UI thread.
        /// </summary>
        private delegate void DoAfterSourceLoaded();
    }
}
