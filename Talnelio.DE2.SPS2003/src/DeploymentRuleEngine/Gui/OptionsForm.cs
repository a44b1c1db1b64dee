/*
 * Shows a dialog where the user edits a list of rule-set folder locations and picks at most one
 * deployment rule set per store type. The constructor fills the locations text box from
 * RuleEngineOptions, then scans each location for rule-set files and lists them in a check list
 * grouped by store type. Checking an item unchecks the rest of its group and writes the selection
 * straight into Options. The selection found at opening is captured so Cancel can put it back. OK
 * and Update rescan the text box locations, keep current checks and warn about previously selected
 * rule sets that are no longer chosen; OK also saves the locations and the selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.RuleEngine;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.MessageBoxes;
using MessageBoxResult = Talnelio.Common.MessageBoxes.MessageBoxResult;

namespace Talnelio.DE2.SPS2003.DeploymentRuleEngine.Gui
{
    public class OptionsForm : Form
    {
        /// <summary>
        /// Supplies the InfoStore whose project folder is the base for relative locations and for
        /// resolving saved rule-set paths.
        /// </summary>
        private readonly InfoStoreVisualManager _manager;
        /// <summary>
        /// Full file path to loaded rule set for the current scan. It is cleared at the start of
        /// each scan and lets a scan skip a file already reached through another location line.
        /// </summary>
        private readonly Dictionary<string, DeploymentRulesSet> _loadedRulesSetsByPath = new Dictionary<string, DeploymentRulesSet>();
        /// <summary>
        /// Locations that SaveSettings writes back. It is filled from the saved options at load and
        /// replaced from the text box by SetRuleSetsPaths.
        /// </summary>
        private readonly List<string> _ruleSetPaths = new List<string>();
        /// <summary>
        /// Gate for UpdateRulesSets. It is set only by SetRuleSetsPaths, and every caller passes
        /// true, so once set it stays true.
        /// </summary>
        private bool _ruleSetsPathsModified;
        /// <summary>
        /// Puts back the selection captured at construction. ItemChecked overwrites Options on
        /// every check change, so this closure is the only copy of the original value for Cancel
        /// and for the removed-rule-set warning.
        /// </summary>
        private readonly Action _restoreSelectedRuleSets;
        private IContainer components;
        private Button buttonOK;
        private Button buttonCancel;
        private TextBox textBoxRulesSetLocations;
        private Label label1;
        private ImageList imageList1;
        private Button buttonAddLocation;
        private Label label2;
        private FolderBrowserDialog folderBrowserDialog;
        private Label labelLocations;
        private Label label3;
        private Label label4;
        private Label label5;
        private ListView listViewRulesSets;
        private ColumnHeader columnHeaderTitle;
        private Button btnUpdate;

        public OptionsForm(InfoStoreVisualManager manager)
        {
            // Must run first, because LoadLocations and LoadRulesSets read and write the
            // designer-created controls.
            InitializeComponent();
            _manager = manager;
            // The snapshot is taken before any list item exists, so it is the selection as it was
            // saved before the dialog opened.
            var savedSelectedRuleSets = Options.OptionSelectedRuleSets;
            _restoreSelectedRuleSets = () => Options.OptionSelectedRuleSets = savedSelectedRuleSets;
            LoadLocations();
            // LoadRulesSets scans the text box lines, so it has to follow LoadLocations.
            LoadRulesSets();
        }

        private void LoadLocations()
        {
            var locations = RuleEngineOptions.RulesSetsLocations;

            // The same locations go to both the visible text box and _ruleSetPaths, so an OK
            // without edits saves them unchanged.
            textBoxRulesSetLocations.Lines = locations.ToArray();
            _ruleSetPaths.AddRange(locations);
        }

        /// <summary>
        /// Скан папок с правилами
        /// </summary>
        public void LoadRulesSets()
        {
            // The saved selection, as store type to stored path. It is used to check each found
            // file whose resolved path matches the saved one for its type.
            var selectedRulesSetsPaths = RuleSetConverter.ConvertToInfoStoreDictionary(Options.OptionSelectedRuleSets);
            var groupsByStoreType = new Dictionary<InfoStoreType, ListViewGroup>();
            // Relative locations resolve against the open project's folder, or against the
            // executable's path when no project is loaded.
            var projectDir = _manager.InfoStore.InfoProject == null ? Talnelio.Common.Utils.GetExeFilePath() : _manager.InfoStore.InfoProject.ProjectFolder;
            // Bad paths are keyed by the location line, with a reason text as the value. Such
            // lines are skipped below and listed to the user afterwards.
            var badPaths = Utils.FindBadPaths(projectDir, this.textBoxRulesSetLocations.Lines);

            // The list is rebuilt from scratch so that repeated scans don't duplicate items or
            // groups.
            listViewRulesSets.Items.Clear();
            listViewRulesSets.Groups.Clear();
            _loadedRulesSetsByPath.Clear();

            foreach( var ruleSetLocation in this.textBoxRulesSetLocations.Lines )
            {
                // A failure on one location is logged, and the loop goes on with the next line.
                try
                {
                    if( string.IsNullOrEmpty( ruleSetLocation ) || badPaths.ContainsKey( ruleSetLocation ) )
                        continue;

                    var ruleSetDir = Utils.GetRuleSetDirectory( ruleSetLocation, projectDir );

                    if( !ruleSetDir.Exists )
                        continue;

                    // Only files directly in the folder with the rule-set extension are read;
                    // subfolders are not scanned.
                    foreach( var file in ruleSetDir.EnumerateFiles( "*." + DeploymentRulesSet.RulesSetFileExtension, SearchOption.TopDirectoryOnly) )
                    {
                        // The empty catch drops any file that fails to load, without a log entry.
                        try
                        {
                            // Keeps a file that is reachable through two location lines, such as a
                            // relative and an absolute form of one folder, from appearing twice.
                            if( this._loadedRulesSetsByPath.ContainsKey( file.FullName ) )
                                continue;

                            // The `as` cast yields null when the file holds some other RulesSet
                            // type, and such a file is skipped.
                            var ruleSet = RulesSet.LoadFromFile( file.FullName, typeof(DeploymentRulesSet), DeploymentRulesSet.DefaultKnownTypes ) as DeploymentRulesSet;

                            if( ruleSet == null )
                                continue;

                            // The item shows "DisplayName (full path)". Its Tag keeps the full
                            // path, which later checks and saves use as the identity.
                            var tabPage = new ListViewItem( string.Format( "{0} ({1})", ruleSet.DisplayName, file.FullName ) );

                            tabPage.Tag = file.FullName;

                            // Case-insensitive match after resolving the saved path. For example,
                            // a saved path resolving to C:\Rules\A.rs checks the file
                            // c:\rules\a.rs.
                            if( selectedRulesSetsPaths.ContainsKey( ruleSet.StoreType ) && String.Compare( DeploymentRulesSet.ResolvePath( selectedRulesSetsPaths[ ruleSet.StoreType ], this._manager.InfoStore.InfoProject), file.FullName, true ) == 0 )
                            {
                                tabPage.Checked = true;
                            }

                            ListViewGroup group;

                            // One group per store type, with the InfoStoreType in its Tag.
                            // Selection code casts the group Tag back, so every listed item is
                            // given a group.
                            if( !groupsByStoreType.TryGetValue( ruleSet.StoreType, out group ) )
                            {
                                group = new ListViewGroup( ruleSet.StoreType.ToString() );
                                group.Tag = ruleSet.StoreType;
                                listViewRulesSets.Groups.Add( group );
                                groupsByStoreType.Add( ruleSet.StoreType, group );
                            }

                            tabPage.Group = group;
                            listViewRulesSets.Items.Add( tabPage );
                            _loadedRulesSetsByPath.Add( file.FullName, ruleSet );
                        }
                        catch
                        {
                        }
                    }
                }
                catch( Exception e )
                {
                    Log.WriteLine( LogLevel.Error, this, "Failed handling rules-set location: {0}", ruleSetLocation, e );
                }
            }

            // Lists at most ten bad paths. With 12 of them, entries 0–9 are written, entry 10
            // appends "...", and entry 11 ends the loop.
            if( badPaths.Keys.Count > 0 )
            {
                StringBuilder badPathsStr = new StringBuilder( "The following paths were not considered when loading rule sets:\n" );
                int pathCount = 0;
                foreach( var bp in badPaths )
                {
                    if( pathCount < 10 )
                        badPathsStr.AppendFormat( "  '{0}' - {1}\n", bp.Key, bp.Value );
                    else if( pathCount == 10 )
                        badPathsStr.Append( "..." );
                    else
                        break;
                    pathCount++;
                }

                // The message goes through MessageBoxManager under a fixed key, and it is shown
                // only when the manager's saved result for that key isn't None.
                if( System.Windows.Forms.DialogResult.None != MessageBoxManager.Instance.GetSavedResult( "RuleEngine.PathsToRemove" ) )
                    MessageBoxManager.Instance.Show( this, "RuleEngine.PathsToRemove", badPathsStr.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error );
            }
        }

        /// <summary>
        /// Update all loaded rule sets
        /// </summary>
        public void UpdateRulesSets()
        {
            // Does nothing until SetRuleSetsPaths has run.
            if(!this._ruleSetsPathsModified)
                return;

            var groupsByStoreType = new Dictionary<InfoStoreType, ListViewGroup>();
            // Checked full paths are captured before the list is cleared, so checks survive the
            // rescan. Checked files that are no longer found simply drop out.
            var checkedPaths = new List<String>();
            foreach (ListViewItem item in this.listViewRulesSets.CheckedItems)
            {
                checkedPaths.Add(item.Tag.ToString());
            }

            this.listViewRulesSets.Items.Clear();
            this.listViewRulesSets.Groups.Clear();
            this._loadedRulesSetsByPath.Clear();

            var projectDir = _manager.InfoStore.InfoProject == null ? Talnelio.Common.Utils.GetExeFilePath() : _manager.InfoStore.InfoProject.ProjectFolder;
            var badPaths = Utils.FindBadPaths( projectDir, this.textBoxRulesSetLocations.Lines );

            // Unlike LoadRulesSets, this scan also logs every bad location with its reason.
            if(badPaths.Count > 0)
            {
                // The capacity is only a size estimate of 256 characters per entry.
                StringBuilder badPathsStr = new StringBuilder( badPaths.Count * 256 );
                foreach(var bp in badPaths)
                {
                    badPathsStr.AppendLine( bp.Key + ": " + bp.Value );
                }
                Log.WriteLine( LogLevel.Error, this, "Some locations are invalid:\r\n" + badPathsStr );
            }

            foreach( var ruleSetLocation in this.textBoxRulesSetLocations.Lines )
            {
                try
                {
                    if(string.IsNullOrEmpty(ruleSetLocation) || badPaths.ContainsKey(ruleSetLocation))
                        continue;

                    var ruleSetDir = Utils.GetRuleSetDirectory( ruleSetLocation, projectDir );

                    if(!ruleSetDir.Exists)
                        continue;

                    foreach(var file in ruleSetDir.EnumerateFiles("*." + DeploymentRulesSet.RulesSetFileExtension, SearchOption.TopDirectoryOnly))
                    {
                        try
                        {
                            if(this._loadedRulesSetsByPath.ContainsKey( file.FullName ))
                                continue;

                            var ruleSet = RulesSet.LoadFromFile( file.FullName, typeof( DeploymentRulesSet ), DeploymentRulesSet.DefaultKnownTypes ) as DeploymentRulesSet;
                            if(ruleSet == null)
                                continue;

                            var tabPage = new ListViewItem( string.Format( "{0} ({1})", ruleSet.DisplayName, file.FullName ) );

                            tabPage.Tag = file.FullName;

                            // Checks are restored from the previous list state, not from Options
                            // as in LoadRulesSets.
                            if(checkedPaths.Contains(file.FullName))
                            {
                                tabPage.Checked = true;
                            }

                            ListViewGroup group;

                            if(!groupsByStoreType.TryGetValue( ruleSet.StoreType, out group ))
                            {
                                group = new ListViewGroup( ruleSet.StoreType.ToString() );
                                group.Tag = ruleSet.StoreType;
                                this.listViewRulesSets.Groups.Add( group );
                                groupsByStoreType.Add( ruleSet.StoreType, group );
                            }

                            tabPage.Group = group;
                            this.listViewRulesSets.Items.Add( tabPage );
                            this._loadedRulesSetsByPath.Add( file.FullName, ruleSet );
                        }
                        catch
                        {
                        }
                    }
                }
                catch( Exception e )
                {
                    Log.WriteLine( LogLevel.Error, this, "Failed handling rules-set location: {0}", ruleSetLocation, e );
                }
            }


            if( badPaths.Keys.Count > 0 )
            {
                StringBuilder badPathsStr = new StringBuilder( "The following paths were not considered when loading rule sets:\n" );
                int pathCount = 0;
                foreach( var bp in badPaths )
                {
                    if( pathCount < 10)
                        badPathsStr.AppendFormat( "  '{0}' - {1}\n", bp.Key, bp.Value );
                    else if(pathCount == 10)
                        badPathsStr.Append( "..." );
                    else
                        break;
                    pathCount++;
                }

                if( System.Windows.Forms.DialogResult.None != MessageBoxManager.Instance.GetSavedResult( "RuleEngine.PathsToRemove" ) )
                    MessageBoxManager.Instance.Show( this, "RuleEngine.PathsToRemove", badPathsStr.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error );
            }
        }

        /// <summary>
        /// Repeats the folder dialog only after a permission failure; cancelling the dialog or
        /// adding a folder ends the loop.
        /// </summary>
        private void buttonAddLocation_Click(object sender, EventArgs e)
        {
            var addAgain = true;

            while (addAgain)
            {
                if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                {
                    var dirInfo = new DirectoryInfo(folderBrowserDialog.SelectedPath);

                    // check if location already added
                    foreach (var location in textBoxRulesSetLocations.Lines)
                    {
                        try
                        {
                            if (string.IsNullOrEmpty(location))
                                continue;

                            // Any exception while resolving a line, including one with no project
                            // loaded, is swallowed by the empty catch, and that line is left out
                            // of the duplicate check.
                            var locInfo = Utils.GetRuleSetDirectory(location, _manager.InfoStore.InfoProject.ProjectFolder);

                            // The comparison ignores case and a trailing separator, so "C:\Rules\"
                            // matches "c:\rules".
                            if (string.Compare(dirInfo.FullName.TrimEnd(Path.DirectorySeparatorChar), locInfo.FullName.TrimEnd(Path.DirectorySeparatorChar), true) == 0)
                            {
                                // A folder already listed ends the handler without a message, and
                                // the text is left as it was.
                                return;
                            }
                        }
                        catch { }
                    }

                    // validate user permissions
                    try
                    {
                        // Listing the folder probes read access. An UnauthorizedAccessException
                        // shows a message and reopens the dialog.
                        dirInfo.GetFileSystemInfos();
                    }
                    catch (UnauthorizedAccessException)
                    {
                        MessageBoxManager.Instance.Show(this, "RuleEngine.NoPermissions");
                        addAgain = true;
                        continue;
                    }

                    // The path is appended after a newline. If the box was empty this leaves a
                    // blank first line, which ClearEmptyLinesFromLocations removes on OK or
                    // Update.
                    textBoxRulesSetLocations.Text += Environment.NewLine + dirInfo.FullName;
                    addAgain = false;
                }
                else addAgain = false;
            }
        }

        /// <summary>
        /// Returns the raw text box lines, which may include blank lines before they are cleaned.
        /// </summary>
        public string[] RulesSetFolders
        {
            get { return textBoxRulesSetLocations.Lines; }
        }

        private void OptionsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancel puts back the opening selection, undoing the live writes done by ItemChecked.
            if (DialogResult == DialogResult.Cancel)
            {
                _restoreSelectedRuleSets();
                return;
            }

            // Rescans from the text box and refreshes _ruleSetPaths before SaveSettings writes
            // them.
            SetRuleSetsPaths(true);

            this.SaveSettings();
        }

        private void SaveSettings()
        {
            RuleEngineOptions.RulesSetsLocations = this._ruleSetPaths;

            var selectedPathes = new Dictionary<InfoStoreType, string>();

            foreach (ListViewItem item in this.listViewRulesSets.CheckedItems)
            {
                // One path per store type; if two items in a group were checked, the later one
                // wins.
                selectedPathes[ (InfoStoreType)item.Group.Tag ] = item.Tag.ToString();
            }

            // Options is first set back to the opening selection, so the warning compares the new
            // choice against that, and only then is the new choice written.
            _restoreSelectedRuleSets();
            this.NotifyUserAboutObseleteRuleSets(selectedPathes);
            Options.OptionSelectedRuleSets = RuleSetConverter.ConvertToStringDictionary(selectedPathes);
        }

        /// <summary>
        /// Builds the list of previously selected paths that aren't the current choice for their
        /// store type. OracleWCI entries are skipped. A previous path resolving to C:\R\a.rs stays
        /// quiet only when the current path for that type is exactly the same string, since the
        /// comparison here is case-sensitive.
        /// </summary>
        private void NotifyUserAboutObseleteRuleSets(Dictionary<InfoStoreType, string> currentlySelectedRulesSets)
        {
            var obseleteRulesSets = new List<string>();
            foreach (var previouslySelectedRulesSet in RuleSetConverter.ConvertToInfoStoreDictionary(Options.OptionSelectedRuleSets))
            {
                var path = DeploymentRulesSet.ResolvePath(previouslySelectedRulesSet.Value, this._manager.InfoStore.InfoProject);
                var storeType = previouslySelectedRulesSet.Key;

                if (storeType == InfoStoreType.OracleWCI)
                    continue;

                // With a null current selection nothing is collected, so no warning is shown.
                if (currentlySelectedRulesSets != null)
                {
                    if (currentlySelectedRulesSets.ContainsKey(storeType) && currentlySelectedRulesSets[storeType] == path)
                        continue;
                    obseleteRulesSets.Add(path);
                }
            }

            if (obseleteRulesSets.Count > 0)
            {
                var str = new StringBuilder("The following (previously selected) rule sets were removed:");
                foreach (var rulesSet in obseleteRulesSets)
                {
                    str.AppendFormat("\n {0}", rulesSet);
                }

                MessageBoxManager.Instance.Show(this, str.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// ItemCheck fires before the change takes effect. When an item becomes checked, its
        /// checked siblings in the same group are unchecked, which keeps the choice to one per
        /// store type.
        /// </summary>
        private void listViewRulesSets_ItemCheck(object sender, ItemCheckEventArgs ice)
        {
            if (ice.NewValue == CheckState.Unchecked)
                return;

            var checkedItem = this.listViewRulesSets.Items[ice.Index];
            if(checkedItem.Group == null)
                return;

            foreach(ListViewItem item in checkedItem.Group.Items)
            {
                // Index -1 marks an item not currently in the ListView, which is skipped.
                if (item == checkedItem || item.Index == -1)
                    continue;

                if (item.Checked)
                {
                    item.Checked = false;
                }
            }
        }

        /// <summary>
        /// ItemChecked fires after the change. It rebuilds the whole selection and writes it to
        /// Options at once, so Options follows the list while the dialog is open.
        /// </summary>
        private void listViewRulesSets_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            var selectedPathes = new Dictionary<InfoStoreType, string>();

            foreach (ListViewItem item in this.listViewRulesSets.CheckedItems)
            {
                selectedPathes[(InfoStoreType)item.Group.Tag] = item.Tag.ToString();
            }

            Options.OptionSelectedRuleSets = RuleSetConverter.ConvertToStringDictionary(selectedPathes);
        }

        /// <summary>
        /// Rescans the edited locations and warns about removed selections. It restores the opening
        /// selection before warning and does not write the new selection here.
        /// </summary>
        private void btnUpdate_Click(object sender, EventArgs e)
        {
            this.SetRuleSetsPaths(true);

            var selectedPathes = new Dictionary<InfoStoreType, string>();

            foreach (ListViewItem item in this.listViewRulesSets.CheckedItems)
            {
                selectedPathes[(InfoStoreType)item.Group.Tag] = item.Tag.ToString();
            }

            _restoreSelectedRuleSets();
            this.NotifyUserAboutObseleteRuleSets(selectedPathes);
        }

        /// <summary>
        /// The order matters: blank lines are removed first so _ruleSetPaths receives only real
        /// locations, then the flag is set so UpdateRulesSets actually rescans.
        /// </summary>
        private void SetRuleSetsPaths(bool pathsModified)
        {
            this.ClearEmptyLinesFromLocations();

            this._ruleSetPaths.Clear();
            this._ruleSetPaths.AddRange(textBoxRulesSetLocations.Lines);

            this._ruleSetsPathsModified = pathsModified;

            this.UpdateRulesSets();
        }

        private void ClearEmptyLinesFromLocations()
        {
            // Drops empty lines, for example one left by the Add button, from the box so they are
            // neither saved nor scanned.
            var lines = textBoxRulesSetLocations.Lines.Where(path => !string.IsNullOrEmpty(path)).ToArray();
            textBoxRulesSetLocations.Lines = lines;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Releases the designer component container, which holds the image list.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionsForm));
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.textBoxRulesSetLocations = new System.Windows.Forms.TextBox();
            this.buttonAddLocation = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.label1 = new System.Windows.Forms.Label();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.labelLocations = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.listViewRulesSets = new System.Windows.Forms.ListView();
            this.columnHeaderTitle = new System.Windows.Forms.ColumnHeader();
            this.btnUpdate = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(243, 409);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 5;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(324, 409);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 6;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // textBoxRulesSetLocations
            // 
            this.textBoxRulesSetLocations.AcceptsReturn = true;
            this.textBoxRulesSetLocations.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxRulesSetLocations.Location = new System.Drawing.Point(63, 52);
            this.textBoxRulesSetLocations.Multiline = true;
            this.textBoxRulesSetLocations.Name = "textBoxRulesSetLocations";
            this.textBoxRulesSetLocations.Size = new System.Drawing.Size(336, 73);
            this.textBoxRulesSetLocations.TabIndex = 3;
            // 
            // buttonAddLocation
            // 
            this.buttonAddLocation.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonAddLocation.Location = new System.Drawing.Point(324, 131);
            this.buttonAddLocation.Name = "buttonAddLocation";
            this.buttonAddLocation.Size = new System.Drawing.Size(75, 23);
            this.buttonAddLocation.TabIndex = 4;
            this.buttonAddLocation.Text = "Add";
            this.buttonAddLocation.UseVisualStyleBackColor = true;
            this.buttonAddLocation.Click += new System.EventHandler(this.buttonAddLocation_Click);
            // 
            // label2
            // 
            this.label2.ImageKey = "Locations.bmp";
            this.label2.ImageList = this.imageList1;
            this.label2.Location = new System.Drawing.Point(22, 36);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(32, 32);
            this.label2.TabIndex = 1;
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Fuchsia;
            this.imageList1.Images.SetKeyName(0, "Locations.bmp");
            this.imageList1.Images.SetKeyName(1, "Systems.bmp");
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(60, 36);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(300, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "To select multiple locations, type each location on its own line.";
            // 
            // folderBrowserDialog
            // 
            this.folderBrowserDialog.ShowNewFolderButton = false;
            // 
            // labelLocations
            // 
            this.labelLocations.AutoSize = true;
            this.labelLocations.Location = new System.Drawing.Point(12, 9);
            this.labelLocations.Name = "labelLocations";
            this.labelLocations.Size = new System.Drawing.Size(53, 13);
            this.labelLocations.TabIndex = 0;
            this.labelLocations.Text = "Locations";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 164);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(98, 13);
            this.label3.TabIndex = 7;
            this.label3.Text = "Selected Rule Sets";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(60, 191);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(186, 13);
            this.label4.TabIndex = 9;
            this.label4.Text = "Select rule set to use for each system:";
            // 
            // label5
            // 
            this.label5.ImageKey = "Systems.bmp";
            this.label5.ImageList = this.imageList1;
            this.label5.Location = new System.Drawing.Point(22, 191);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(32, 32);
            this.label5.TabIndex = 8;
            // 
            // listViewRulesSets
            // 
            this.listViewRulesSets.CheckBoxes = true;
            this.listViewRulesSets.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderTitle});
            this.listViewRulesSets.Location = new System.Drawing.Point(63, 207);
            this.listViewRulesSets.Name = "listViewRulesSets";
            this.listViewRulesSets.Size = new System.Drawing.Size(336, 196);
            this.listViewRulesSets.TabIndex = 10;
            this.listViewRulesSets.UseCompatibleStateImageBehavior = false;
            this.listViewRulesSets.View = System.Windows.Forms.View.Details;
            this.listViewRulesSets.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.listViewRulesSets_ItemCheck);
            this.listViewRulesSets.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.listViewRulesSets_ItemChecked);
            // 
            // columnHeaderTitle
            // 
            this.columnHeaderTitle.Text = "Title";
            this.columnHeaderTitle.Width = 296;
            // 
            // btnUpdate
            // 
            this.btnUpdate.Location = new System.Drawing.Point(243, 131);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new System.Drawing.Size(75, 23);
            this.btnUpdate.TabIndex = 11;
            this.btnUpdate.Text = "Update";
            this.btnUpdate.UseVisualStyleBackColor = true;
            this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
            // 
            // OptionsForm
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(411, 444);
            this.Controls.Add(this.btnUpdate);
            this.Controls.Add(this.listViewRulesSets);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.buttonAddLocation);
            this.Controls.Add(this.labelLocations);
            this.Controls.Add(this.textBoxRulesSetLocations);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OptionsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Options";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OptionsForm_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
