/*
 * Lets the user pair source folders from the exporter service with a target item, and collects
 * each pair in SourceTargetMapping and listView1. Both trees load lazily. Every new node gets a
 * placeholder child that is swapped for real children on expand. The source tree fetches them on a
 * ThreadHelper worker and the target tree fetches them from the service client. Paired
 * dictionaries map nodes to Folder or SpItem objects and back, and _listOfSelectedNodes holds a
 * painted multi-selection that the check and expand handlers treat as a group. UpdateRootFolders
 * clears both trees and the mapping before loading root folders, and the Analyze button sizes the
 * selected folders on a BackgroundWorker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Mapping;
using Talnelio.O365ActiveDirectory.ServiceAndDataContract;

namespace Talnelio.Common.EcmExporterWizard
{
    /// <summary>
    /// IsValid returns true in every state and Start has an empty body. All work is driven by the
    /// controls' event handlers and by UpdateRootFolders.
    /// </summary>
    public class WizardPanelSourceTargetMap : Talnelio.Common.Windows.Wizard.WizardPanel
    {

        #region Constants

        /// <summary>
        /// Text of the placeholder child added under every new node in both trees, so the node
        /// shows an expand glyph before its children are loaded. A node whose only child has this
        /// text counts as not yet loaded. The recursive walks skip nodes with this text, so a real
        /// item with the same name would be treated as a placeholder.
        /// </summary>
        protected const string DummyNodeName = "{C1361263-0D86-49c0-9246-7E8415FD13BE}";

        #endregion

        #region Members

        public delegate void RootFoldersLoadedEventHandler(object sender);
        /// <summary>
        /// Raised by RootFoldersThreadHelper_Finished only when a load has set
        /// _runRootFoldersCallback. It fires at most once per set, since the handler clears the
        /// flag afterwards.
        /// </summary>
        public event RootFoldersLoadedEventHandler RootFoldersLoaded;

        System.Windows.Forms.Label labelSpUrl;
        Talnelio.Common.Windows.TalnelioTreeView treeViewSourceFolders;
        System.Windows.Forms.CheckBox checkBoxExportSubFolders;
        System.ComponentModel.IContainer components;

        System.Windows.Forms.TreeNode lastClickedNodeRightButton;
        /// <summary>
        /// Anchor of a Shift range selection. BeforeSelect updates it on every selection made
        /// without Shift, and AfterSelect reads it as the first end of the range.
        /// </summary>
        System.Windows.Forms.TreeNode lastClickedNode;
        System.Windows.Forms.Label labelSelectedFoldersCount;
        System.Windows.Forms.ContextMenuStrip contextMenuStrip;
        System.Windows.Forms.ToolStripMenuItem toolStripMenuItemRefresh;
        System.Windows.Forms.Button buttonAnalyze;
        System.Windows.Forms.ProgressBar progressBarAnalyze;
        System.Windows.Forms.SplitContainer splitContainer;
        System.Windows.Forms.SplitContainer splitContainerV;
        System.Windows.Forms.ListView listView1;
        System.Windows.Forms.Button buttonAdd;
        System.Windows.Forms.Button buttonRemove;
        System.Windows.Forms.TreeView treeViewDidestinationFolders;
        PHTextBox textBoxDestination;
        System.Windows.Forms.Button buttonGetFolders;
        System.Windows.Forms.ColumnHeader columnSource;
        System.Windows.Forms.ColumnHeader columnTarget;
        System.Windows.Forms.Timer AnalyzeTimer;
        /// <summary>
        /// Folders chosen in an earlier pass, assigned through PreviouslySelectedFolders.
        /// AddTreeNode checks nodes whose folder appears here, and SelectedFolders adds any of them
        /// that has a node even if that node is not found checked.
        /// </summary>
        List<Folder> _previouslyFolders;
        readonly IEcmXmlStoreExporter _exporterService;
        readonly Talnelio.Common.Windows.Wizard.WizardManager _manager;

        /// <summary>
        /// Set around programmatic changes to a source node's Checked so that
        /// treeViewSourceFolders_AfterCheck returns at once. Without it, loading or propagating
        /// checks would run the selection and previous-folder logic for every node touched.
        /// </summary>
        bool _isBeingLoaded;

        /// <summary>
        /// Set after a folder or target level has been added, including an empty level. Cleared by
        /// ClearFolders, and by RootFoldersThreadHelper_Finished after it raises RootFoldersLoaded.
        /// </summary>
        bool _runRootFoldersCallback;

        /// <summary>
        /// Item of the checked node in the destination tree, or null when nothing there is checked.
        /// buttonAdd_Click refuses to add a pair while it is null.
        /// </summary>
        Talnelio.O365ActiveDirectory.ServiceAndDataContract.SpItem _currentTargetSite;
        /// <summary>
        /// Set by TryGetSite on the helper thread. TreeHelperThread_Finished queries the site only
        /// when it is true.
        /// </summary>
        bool _tryGetSiteCompleted;
        /// <summary>
        /// Null until ClearMapping assigns a list. buttonAdd_Click and buttonRemove_Click use it
        /// directly, so UpdateRootFolders or ClearMapping has to run before pairs are added or
        /// removed.
        /// </summary>
        List<SourceTargetPair> _sourceTargetMapping;
        /// <summary>
        /// Painted multi-selection of source nodes, kept apart from the TreeView's own
        /// SelectedNode, which holds only one node. Its count is shown in labelSelectedFoldersCount
        /// after each change.
        /// </summary>
        private System.Collections.ArrayList _listOfSelectedNodes = new System.Collections.ArrayList();
        /// <summary>
        /// Previously selected folders keyed by Href, so AddTreeNode can recognise a freshly loaded
        /// Folder instance that stands for an earlier one. When Hrefs repeat, the last folder wins.
        /// </summary>
        readonly Dictionary<string, Folder> _previouslySelectedFoldersZip = new Dictionary<string, Folder>();
        /// <summary>
        /// Each source node added gets an entry here and in _exportNodesFolder at the same time, so
        /// a folder finds its node and a node finds its folder. Placeholder nodes are in neither
        /// map.
        /// </summary>
        readonly Dictionary<Folder, System.Windows.Forms.TreeNode> _exportFolderNodes = new Dictionary<Folder, System.Windows.Forms.TreeNode>();
        readonly Dictionary<System.Windows.Forms.TreeNode, Folder> _exportNodesFolder = new Dictionary<System.Windows.Forms.TreeNode, Folder>();
        /// <summary>
        /// Destination counterparts of the two source maps, filled together by AddSPNode.
        /// </summary>
        readonly Dictionary<Talnelio.O365ActiveDirectory.ServiceAndDataContract.SpItem, System.Windows.Forms.TreeNode> _targetFolderNodes = new Dictionary<Talnelio.O365ActiveDirectory.ServiceAndDataContract.SpItem, System.Windows.Forms.TreeNode>();
        readonly Dictionary<System.Windows.Forms.TreeNode, Talnelio.O365ActiveDirectory.ServiceAndDataContract.SpItem> _targetNodesFolder = new Dictionary<System.Windows.Forms.TreeNode, Talnelio.O365ActiveDirectory.ServiceAndDataContract.SpItem>();
        /// <summary>
        /// Maps each row added by buttonAdd_Click to its pair, so buttonRemove_Click can remove the
        /// matching pair from SourceTargetMapping.
        /// </summary>
        readonly Dictionary<ListViewItem, SourceTargetPair> _listViewItems = new Dictionary<ListViewItem, SourceTargetPair>();

        /// <summary>
        /// Set by treeViewSourceFolders_MouseDown when a Ctrl-click hits the node that is already
        /// selected. The next treeViewSourceFolders_BeforeSelect cancels that selection and clears
        /// the flag.
        /// </summary>
        private bool _folderTreeViewControl;
        private bool isAutoPopulate = true;

        /// <summary>
        /// Re-entrancy guard for listView1_SizeChanged while it sets column widths.
        /// </summary>
        bool _isColumnWidthChanging = false;

        #endregion

        #region Constructor

        /// <summary>
        /// The source tree uses the exporter's icon list and the destination tree uses the list
        /// from InitImageList. That list has to be built first, because IconsImageList is null
        /// until then. getImageIndex returns 0 to 3, one index per image that InitImageList adds.
        /// </summary>
        public WizardPanelSourceTargetMap(IEcmXmlStoreExporter exporter, Talnelio.Common.Windows.Wizard.WizardManager manager)
        {
            InitializeComponent();
            _exporterService = exporter;
            _manager = manager;
            treeViewSourceFolders.ImageList = _exporterService.IconsImageList;
            InitImageList();
            treeViewDidestinationFolders.ImageList = IconsImageList;
            // Hidden at start, so IsBusy reports false until ProgStart runs.
            progressBarAnalyze.Visible = false;
        }

        public override bool IsValid()
        {

            return true;
        }

        #endregion

        #region Methods

        public override void Start()
        {
           
        }

        /// <summary>
        /// Resets the source tree, its node maps and the painted selection. It also clears
        /// _runRootFoldersCallback, so a Finished callback from an earlier load raises
        /// RootFoldersLoaded only after a new load sets the flag again.
        /// </summary>
        public void ClearFolders()
        {
            _listOfSelectedNodes.Clear();
            treeViewSourceFolders.Nodes.Clear();
            _exportNodesFolder.Clear();
            _exportFolderNodes.Clear();
            _runRootFoldersCallback = false;
        }

        /// <summary>
        /// Drops the chosen target together with the destination nodes and both target maps.
        /// </summary>
        public void ClearTargetFolders()
        {
            _currentTargetSite = null;
            treeViewDidestinationFolders.Nodes.Clear();
            _targetFolderNodes.Clear();
            _targetNodesFolder.Clear();
        }

        /// <summary>
        /// Assigns a new list rather than clearing the old one, so a list obtained earlier through
        /// SourceTargetMapping keeps its pairs.
        /// </summary>
        public void ClearMapping()
        {

            listView1.Items.Clear();
            _listViewItems.Clear();
            SourceTargetMapping = new List<SourceTargetPair>();

        }

        /// <summary>
        /// Clears source, destination and mapping, then runs AddFoldersToTreeView on a
        /// ThreadHelper. It passes a null folder, meaning root folders, and false for the check
        /// argument. When the helper finishes, RootFoldersThreadHelper_Finished raises
        /// RootFoldersLoaded if the load reached the tree.
        /// </summary>
        public void UpdateRootFolders()
        {
            ClearFolders();
            ClearTargetFolders();
            ClearMapping();
            Talnelio.Common.Threading.ThreadHelper rootFoldersThreadHelper = new Talnelio.Common.Threading.ThreadHelper(new Action<Folder, bool>(AddFoldersToTreeView), null, false);
            rootFoldersThreadHelper.Start();
            rootFoldersThreadHelper.Finished += RootFoldersThreadHelper_Finished;
        }

        /// <summary>
        /// Fires RootFoldersLoaded only if AddFoldersToTree or AddTargetFolders marked a completed
        /// load, then clears the flag so the event is not repeated.
        /// </summary>
        void RootFoldersThreadHelper_Finished(object sender)
        {
            if (_runRootFoldersCallback)
            {
                if (RootFoldersLoaded != null)
                    RootFoldersLoaded(this);
                _runRootFoldersCallback = false;
            }
        }

        /// <summary>
        /// Loads the root folders, or the sub folders of the specified folder,
        /// and adds them to the source tree.
        /// </summary>
        /// <param name="parentFolder">the folder whose sub folders are loaded, or null for the root folders</param>
        private void AddFoldersToTreeView(Folder parentFolder, bool check)
        {
            Folder[] innerFolders;
            try
            {
                // A null parent selects GetRootFolders; otherwise GetSubFoldersLite loads only the
                // children of that folder.
                innerFolders = parentFolder == null ? _exporterService.GetRootFolders() : _exporterService.GetSubFoldersLite(parentFolder);
            }
            catch (Exception ex)
            {
                // On failure the error is logged and shown on the UI thread, invoking when called
                // from a worker, and nothing is added to the tree.
                Log.WriteLine(LogLevel.Low, this, Resources.ErrorAddFolders, ex);
                if (!InvokeRequired)
                    AddFolderException(ex);
                else
                    Invoke(new Action<object>(AddFolderException), ex);
                return;
            }
            // Children of a folder marked Recursive inherit Recursive and ExportItems, so a folder
            // checked together with its sub folders also covers sub folders that load later. For
            // example, if A was checked with sub folders on, A's children arriving here are
            // flagged and then checked by AddFoldersToTree.
            foreach (Folder innerFolder in innerFolders)
            {
                if (innerFolder.Parent != null && innerFolder.Parent.Recursive)
                {
                    innerFolder.Recursive = true;
                    innerFolder.ExportItems = true;
                }
            }
            // Tree nodes may only be touched on the UI thread, so the results are passed there
            // through Invoke.
            Invoke(new Action<Folder[], Folder>(AddFoldersToTree), innerFolders, parentFolder);
        }

        /// <summary>
        /// Takes object because it is invoked through Action&lt;object&gt;. After the message it
        /// marks the Folders, Filters, DestinationFolder and Progress steps with false, sets
        /// FoldersToExport to null and asks the manager to proceed. The casts require _manager to
        /// be an ExporterWizard.
        /// </summary>
        private void AddFolderException(object ex)
        {
            Exception exception = ex as Exception;

            Talnelio.Common.EcmExporter.MessageBoxes.MessageBoxManager.Instance.Show(FindForm(), Resources.MessageUnableprocessrequest, new object[] { exception.Message });
            ((ExporterWizard)_manager).UpdateStepsState(ExportWizardSteps.Folders, false);
            ((ExporterWizard)_manager).UpdateStepsState(ExportWizardSteps.Filters, false);
            ((ExporterWizard)_manager).UpdateStepsState(ExportWizardSteps.DestinationFolder, false);
            ((ExporterWizard)_manager).UpdateStepsState(ExportWizardSteps.Progress, false);
            ((ExporterWizard)_manager).Parameters.FoldersToExport = null;
            _manager.ProceedToNextStep();
        }

        /// <summary>
        /// Re-invokes itself on the UI thread when called from elsewhere. An empty result shows a
        /// message only for a sub folder, since an empty root list has no folder name to show. In
        /// both cases the load is marked as done.
        /// </summary>
        private void AddFoldersToTree(Folder[] folders, Folder parentFolder)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<Folder[], Folder>(AddFoldersToTree), folders, parentFolder);
                return;
            }

            if (folders.Length == 0)
            {
                if (parentFolder != null)
                    MessageBox.Show(string.Format(Resources.InfoEmptyFolderFormat, parentFolder.Name), Resources.InfoEmptyFolderCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                _runRootFoldersCallback = true;
                return;
            }

            // Read from the first folder only, since all folders in one call come from a single
            // GetRootFolders or GetSubFoldersLite result and share a parent.
            bool parentRecursive = folders[0].Parent != null && folders[0].Parent.Recursive;
            int treeHeight = 0;
            int nodeHeight = 0;
            for (int i = 0; i < folders.Length; i++)
            {
                TreeNode node = AddTreeNode(folders[i]);
                // Sums icon heights while the total stays within 188 pixels. With 17-pixel icons,
                // eleven nodes give 187 and the twelfth would reach 204, so it is not counted.
                // Because 187 is above 186 and these are root folders, the tree is then sized to
                // 476 by 190.
                if (node != null && treeViewSourceFolders.ImageList != null && treeViewSourceFolders.ImageList.Images.Count > 0)
                {
                    nodeHeight = treeViewSourceFolders.ImageList.Images[node.ImageIndex].Height;
                    if (treeHeight + nodeHeight <= 188)
                        treeHeight += nodeHeight;
                }
                // Nodes whose folder exports items, or whose parent is recursive, are checked with
                // _isBeingLoaded set, so treeViewSourceFolders_AfterCheck ignores these checks.
                if (node != null && (folders[i].ExportItems || parentRecursive))
                {
                    _isBeingLoaded = true;
                    node.Checked = true;
                    _isBeingLoaded = false;
                }
            }

            if (folders[0].Parent == null && treeHeight > 186)
            {
                treeHeight += 3;
                treeViewSourceFolders.Size = new Size(476, treeHeight);
            }

            TreeNode parentNode;
            // The parent is expanded once its children exist. Its placeholder was already removed,
            // so the BeforeExpand this raises does not start another load.
            if (parentFolder != null && _exportFolderNodes.TryGetValue(parentFolder, out parentNode))
                parentNode.Expand();

            _runRootFoldersCallback = true;
        }

        /// <summary>
        /// Returns the node already mapped to the folder, or null when the folder's parent has no
        /// node yet, in which case the caller skips it. New nodes get a placeholder child, and the
        /// parent loses its placeholder when its first real child arrives.
        /// </summary>
        private TreeNode AddTreeNode(Folder folder)
        {
            if (_exportFolderNodes.ContainsKey(folder))
            {
                TreeNode existingNode;
                if (_exportFolderNodes.TryGetValue(folder, out existingNode))
                    return existingNode;
                return null;
            }

            int imageIndex = _exporterService.GetImageListIconIndex(folder);
            TreeNode tNode = new TreeNode(folder.Name, imageIndex, imageIndex);
            Folder parentFolder = folder.Parent;

            if (parentFolder != null)
            {
                TreeNode parent;
                if (!_exportFolderNodes.TryGetValue(folder.Parent, out parent))
                    return null;
                if (parent.Nodes.Count > 0 && parent.Nodes[0].Text == DummyNodeName)
                    parent.Nodes.RemoveAt(0);
                tNode.Nodes.Add(new TreeNode(DummyNodeName));
                parent.Nodes.Add(tNode);
                _exportFolderNodes.Add(folder, tNode);
                _exportNodesFolder.Add(tNode, folder);
            }
            else
            {
                tNode.Nodes.Add(new TreeNode(DummyNodeName));
                treeViewSourceFolders.Nodes.Add(tNode);
                _exportFolderNodes.Add(folder, tNode);
                _exportNodesFolder.Add(tNode, folder);
            }

            // A folder found directly in the previous selection is checked and returned.
            if (_previouslyFolders != null && _previouslyFolders.Contains(folder))
            {
                _isBeingLoaded = true;
                tNode.Checked = true;
                _isBeingLoaded = false;
                return tNode;
            }

            // Otherwise a match by Href means this is a new instance of an earlier folder. The old
            // instance is swapped for the new one in _previouslyFolders and in the index, so later
            // Contains and key lookups see the object tied to this node. The node is then checked.
            if (_previouslySelectedFoldersZip != null && _previouslySelectedFoldersZip.ContainsKey(folder.Href))
            {
                Folder previousFolder = _previouslySelectedFoldersZip[folder.Href];
                if (_previouslyFolders != null)
                {
                    _previouslyFolders.Remove(previousFolder);
                    _previouslyFolders.Add(folder);
                }
                _previouslySelectedFoldersZip[folder.Href] = folder;
                _isBeingLoaded = true;
                tNode.Checked = true;
                _isBeingLoaded = false;
            }
            return tNode;
        }

        /// <summary>
        /// Disposing clears both node maps and disposes the designer components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _exportNodesFolder.Clear();
                if (components != null)
                {
                    components.Dispose();
                }
                _exportFolderNodes.Clear();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// True while an analysis runs: ProgStart shows the progress bar and ProgStop hides it.
        /// </summary>
        public bool IsBusy
        {
            get { return progressBarAnalyze.Visible; }
        }

        /// <summary>
        /// Recomputed on every read. It walks the whole source tree for checked nodes and maps them
        /// to folders; placeholders have no entry and drop out. It then adds previously selected
        /// folders that have a node and are not already listed. Each read returns a new array.
        /// </summary>
        public Folder[] SelectedFolders
        {
            get
            {
                List<Folder> ret = new List<Folder>();

                TreeNode[] selectedNodes = GetCheckedNodes(null);
                for (int i = 0; i < selectedNodes.Length; i++)
                {
                    if (_exportNodesFolder.ContainsKey(selectedNodes[i]))
                    {
                        ret.Add(_exportNodesFolder[selectedNodes[i]]);
                    }
                }
                if (_previouslyFolders != null)
                {
                    foreach (Folder f in _previouslyFolders)
                    {
                        if (!ret.Contains(f) && _exportFolderNodes.ContainsKey(f))
                        {
                            ret.Add(f);
                        }
                    }
                }

                return ret.ToArray();
            }
        }
        /// <summary>
        /// Depth-first, parent before children; a null node starts from every root of the source
        /// tree. Placeholder children are visited too and are filtered out by the caller.
        /// </summary>
        TreeNode[] GetCheckedNodes(TreeNode node)
        {
            List<TreeNode> ret = new List<TreeNode>();
            TreeNode cNode = node;

            if (cNode != null)
            {
                if (node.Checked == true)
                    ret.Add(node);
                foreach (TreeNode childNode in node.Nodes)
                {
                    ret.AddRange(GetCheckedNodes(childNode));
                }
            }
            else
            {
                foreach (TreeNode childNode in treeViewSourceFolders.Nodes)
                {
                    ret.AddRange(GetCheckedNodes(childNode));
                }
            }
            return ret.ToArray();
        }

        /// <summary>
        /// The source and destination trees sit side by side in splitContainerV, which fills the
        /// upper panel of the horizontal splitContainer above listView1. Both column headers carry
        /// Tag "100", which listView1_SizeChanged reads as equal width weights.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            labelSpUrl = new System.Windows.Forms.Label();
            treeViewSourceFolders = new Talnelio.Common.Windows.TalnelioTreeView();
            checkBoxExportSubFolders = new System.Windows.Forms.CheckBox();
            labelSelectedFoldersCount = new System.Windows.Forms.Label();
            listView1 = new System.Windows.Forms.ListView();
            columnSource = new System.Windows.Forms.ColumnHeader();
            columnTarget = new System.Windows.Forms.ColumnHeader();
            buttonAdd = new System.Windows.Forms.Button();
            buttonRemove = new System.Windows.Forms.Button();
            treeViewDidestinationFolders = new System.Windows.Forms.TreeView();
            textBoxDestination = new PHTextBox(@"https:\\talnelio.sharepoint.com");
            buttonGetFolders = new System.Windows.Forms.Button();
            contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(components);
            toolStripMenuItemRefresh = new System.Windows.Forms.ToolStripMenuItem();
            buttonAnalyze = new System.Windows.Forms.Button();
            progressBarAnalyze = new System.Windows.Forms.ProgressBar();
            AnalyzeTimer = new System.Windows.Forms.Timer(components);
            splitContainer = new System.Windows.Forms.SplitContainer();
            splitContainerV = new System.Windows.Forms.SplitContainer();
            splitContainer.Panel1.SuspendLayout();
            splitContainer.Panel2.SuspendLayout();
            splitContainer.SuspendLayout();
            splitContainerV.Panel1.SuspendLayout();
            splitContainerV.Panel2.SuspendLayout();
            splitContainerV.SuspendLayout();
            SuspendLayout();
            labelSpUrl.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            labelSpUrl.AutoSize = true;
            labelSpUrl.Location = new System.Drawing.Point(484, 461);
            labelSpUrl.Name = "labelSpUrl";
            labelSpUrl.Size = new System.Drawing.Size(140, 13);
            labelSpUrl.TabIndex = 4;
            labelSpUrl.Text = Resources.TextBoxSource + ":";
            treeViewSourceFolders.CheckBoxes = true;
            treeViewSourceFolders.Dock = System.Windows.Forms.DockStyle.Fill;
            treeViewSourceFolders.Location = new System.Drawing.Point(0, 0);
            treeViewSourceFolders.Name = "treeViewSourceFolders";
            treeViewSourceFolders.ShowLines = false;
            treeViewSourceFolders.Size = new System.Drawing.Size(301, 301);
            treeViewSourceFolders.Sorted = true;
            treeViewSourceFolders.TabIndex = 1;
            treeViewSourceFolders.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(treeViewSourceFolders_AfterCheck);
            treeViewSourceFolders.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(treeViewSourceFolders_BeforeSelect);
            treeViewSourceFolders.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(treeViewSourceFolders_AfterSelect);
            treeViewSourceFolders.MouseDown += new System.Windows.Forms.MouseEventHandler(treeViewSourceFolders_MouseDown);
            treeViewSourceFolders.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(treeViewSourceFolders_AfterCollapse);
            treeViewSourceFolders.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(treeViewSourceFolders_BeforeExpand);
            treeViewSourceFolders.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(button_NodeMouseClick);
            checkBoxExportSubFolders.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            checkBoxExportSubFolders.Checked = true;
            checkBoxExportSubFolders.CheckState = System.Windows.Forms.CheckState.Checked;
            checkBoxExportSubFolders.FlatStyle = System.Windows.Forms.FlatStyle.System;
            checkBoxExportSubFolders.Location = new System.Drawing.Point(8, 461);
            checkBoxExportSubFolders.Name = "checkBoxExportSubFolders";
            checkBoxExportSubFolders.Size = new System.Drawing.Size(171, 16);
            checkBoxExportSubFolders.TabIndex = 3;
            checkBoxExportSubFolders.Text = Resources.CheckBoxCheckChilden;
            labelSelectedFoldersCount.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            labelSelectedFoldersCount.AutoSize = true;
            labelSelectedFoldersCount.Location = new System.Drawing.Point(629, 493);
            labelSelectedFoldersCount.Name = "labelSelectedFoldersCount";
            labelSelectedFoldersCount.Size = new System.Drawing.Size(0, 13);
            labelSelectedFoldersCount.TabIndex = 5;
            listView1.Columns.AddRange(new ColumnHeader[] { columnSource, columnTarget });
            listView1.FullRowSelect = true;
            listView1.HideSelection = false;
            listView1.Items.AddRange(new ListViewItem[] { new ListViewItem(new string[] { Resources.SFolder, Resources.TFolder }, -1), new ListViewItem(new string[] { string.Empty, string.Empty }, -1) });
            listView1.Location = new System.Drawing.Point(28, 28);
            listView1.Name = "listView1";
            listView1.Size = new System.Drawing.Size(588, 73);
            listView1.TabIndex = 0;
            listView1.UseCompatibleStateImageBehavior = false;
            listView1.View = System.Windows.Forms.View.Details;
            listView1.Dock = DockStyle.Fill;
            listView1.SizeChanged += new System.EventHandler(listView1_SizeChanged);

            columnSource.Tag = "100";
            columnSource.Text = Resources.SFolder;
            columnSource.Width = 290;
            columnTarget.Tag = "100";
            columnTarget.Text = Resources.TFolder;
            columnTarget.Width = 300;
            buttonAdd.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            buttonAdd.Location = new System.Drawing.Point(640, 32);
            buttonAdd.Name = "buttonAdd";
            buttonAdd.Size = new System.Drawing.Size(65, 25);
            buttonAdd.TabIndex = 9;
            buttonAdd.Text = Resources.ButtonAdd;
            buttonAdd.UseVisualStyleBackColor = true;
            buttonAdd.Click += new System.EventHandler(buttonAdd_Click);
            buttonRemove.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            buttonRemove.Location = new System.Drawing.Point(640, 320);
            buttonRemove.Name = "buttonRemove";
            buttonRemove.Size = new System.Drawing.Size(65, 23);
            buttonRemove.TabIndex = 10;
            buttonRemove.Text = Resources.ButtonRemove;
            buttonRemove.UseVisualStyleBackColor = true;
            buttonRemove.Click += new System.EventHandler(buttonRemove_Click);
            treeViewDidestinationFolders.CheckBoxes = true;
            treeViewDidestinationFolders.Dock = System.Windows.Forms.DockStyle.Fill;
            treeViewDidestinationFolders.ItemHeight = 18;
            treeViewDidestinationFolders.Location = new System.Drawing.Point(0, 0);
            treeViewDidestinationFolders.Name = "treeViewDidestinationFolders";
            treeViewDidestinationFolders.Size = new System.Drawing.Size(320, 301);
            treeViewDidestinationFolders.TabIndex = 1;
            treeViewDidestinationFolders.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(treeViewDidestinationFolders_BeforeExpand);
            treeViewDidestinationFolders.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(treeViewDidestinationFolders_AfterCheck);
            textBoxDestination.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            textBoxDestination.Location = new System.Drawing.Point(300, 7);
            textBoxDestination.Name = "textBoxDestination";
            textBoxDestination.PlaceHolderText = @"https:\\talnelio.sharepoint.com";
            textBoxDestination.Size = new System.Drawing.Size(335, 20);
            textBoxDestination.TabIndex = 11;
            textBoxDestination.Text = @"https:\\talnelio.sharepoint.com";
            textBoxDestination.ForeColor = Color.Gray;
            buttonGetFolders.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            buttonGetFolders.Location = new System.Drawing.Point(640, 4);
            buttonGetFolders.Name = "buttonGetFolders";
            buttonGetFolders.Size = new System.Drawing.Size(65, 25);
            buttonGetFolders.TabIndex = 12;
            buttonGetFolders.Text = Resources.ButtonGetFoldersCaption;
            buttonGetFolders.UseVisualStyleBackColor = true;
            buttonGetFolders.Click += new System.EventHandler(buttonGetFolders_Click);
            contextMenuStrip.Name = "contextMenuStrip";
            contextMenuStrip.Size = new System.Drawing.Size(61, 4);
            toolStripMenuItemRefresh.Name = "toolStripMenuItemRefresh";
            toolStripMenuItemRefresh.Size = new System.Drawing.Size(32, 19);
            buttonAnalyze.Enabled = false;
            buttonAnalyze.Location = new System.Drawing.Point(7, 8);
            buttonAnalyze.Name = "buttonAnalyze";
            buttonAnalyze.Size = new System.Drawing.Size(65, 23);
            buttonAnalyze.TabIndex = 6;
            buttonAnalyze.Text = Resources.ButtonAnalyzeCaption;
            buttonAnalyze.UseVisualStyleBackColor = true;
            buttonAnalyze.Click += new System.EventHandler(buttonAnalyze_Click);
            progressBarAnalyze.Location = new System.Drawing.Point(7, 2);
            progressBarAnalyze.Name = "progressBarAnalyze";
            progressBarAnalyze.Size = new System.Drawing.Size(181, 6);
            progressBarAnalyze.TabIndex = 1;
            progressBarAnalyze.TabStop = false;
            splitContainer.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
                        | System.Windows.Forms.AnchorStyles.Left
                        | System.Windows.Forms.AnchorStyles.Right;
            splitContainer.Location = new System.Drawing.Point(8, 33);
            splitContainer.Name = "splitContainer";
            splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            splitContainer.Panel1.Controls.Add(splitContainerV);
            splitContainer.Panel2.Controls.Add(listView1);
            splitContainer.Size = new System.Drawing.Size(625, 425);
            splitContainer.SplitterDistance = 301;
            splitContainer.TabIndex = 8;
            splitContainerV.Dock = System.Windows.Forms.DockStyle.Fill;
            splitContainerV.Location = new System.Drawing.Point(0, 0);
            splitContainerV.Name = "splitContainerV";
            splitContainerV.Panel1.Controls.Add(treeViewSourceFolders);
            splitContainerV.Panel2.Controls.Add(treeViewDidestinationFolders);
            splitContainerV.Size = new System.Drawing.Size(625, 301);
            splitContainerV.SplitterDistance = 301;
            splitContainerV.TabIndex = 2;
            base.ClientSize = new System.Drawing.Size(714, 483);
            ContextMenuStrip = contextMenuStrip;
            Controls.Add(buttonGetFolders);
            Controls.Add(textBoxDestination);
            Controls.Add(buttonRemove);
            Controls.Add(buttonAdd);
            Controls.Add(checkBoxExportSubFolders);
            Controls.Add(splitContainer);
            Controls.Add(progressBarAnalyze);
            Controls.Add(buttonAnalyze);
            Controls.Add(labelSelectedFoldersCount);
            Controls.Add(labelSpUrl);
            Location = new System.Drawing.Point(8, 32);
            Name = "WizardPanelSourceTargetMap";
            splitContainer.Panel1.ResumeLayout(false);
            splitContainer.Panel2.ResumeLayout(false);
            splitContainer.ResumeLayout(false);
            splitContainerV.Panel1.ResumeLayout(false);
            splitContainerV.Panel2.ResumeLayout(false);
            splitContainerV.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();

        }

        #region Fields

        /// <summary>
        /// A Ctrl-click on the node that is already selected deselects it. SelectedNode is cleared
        /// and the flag makes the following BeforeSelect cancel. The node and its direct children
        /// leave the painted selection, and its whole subtree is unpainted. Any other click only
        /// clears the flag.
        /// </summary>
        void treeViewSourceFolders_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Compares with equality, so only Ctrl alone counts; Ctrl with Shift does not.
            bool isCtrlDown = Control.ModifierKeys == Keys.Control;
            TreeNode tn = null;
            if (isCtrlDown)
                tn = treeViewSourceFolders.HitTest(e.Location).Node;

            if (tn != null && tn == treeViewSourceFolders.SelectedNode)
            {
                treeViewSourceFolders.SelectedNode = null;
                _folderTreeViewControl = true;
                foreach (TreeNode n in tn.Nodes)
                {
                    _listOfSelectedNodes.Remove(n);
                }
                _listOfSelectedNodes.Remove(tn);
                RemovePaintFromNodes(tn);
                labelSelectedFoldersCount.Text = _listOfSelectedNodes.Count.ToString();
            }
            else
            {
                _folderTreeViewControl = false;
            }

        }

        /// <summary>
        /// Setting it rebuilds the Href index from the new list, and null leaves the index empty.
        /// The getter returns the same list object, which RemoveUnchecked, AddTreeNode and
        /// AfterCheck modify in place.
        /// </summary>
        public System.Collections.Generic.List<Folder> PreviouslySelectedFolders
        {
            get { return _previouslyFolders; }
            set {
                _previouslyFolders = value;
                _previouslySelectedFoldersZip.Clear();
                if (_previouslyFolders != null)
                    foreach (var item in _previouslyFolders)
                    {
                        _previouslySelectedFoldersZip[item.Href] = item;
                    }
            }
        }

        #region Webs Mapping
        /// <summary>
        /// Pairs added through this panel; the private setter is used by ClearMapping.
        /// </summary>
        public List<SourceTargetPair> SourceTargetMapping
        {
            get { return _sourceTargetMapping; }
            private set { _sourceTargetMapping = value; }
        }

        #endregion

        /// <summary>
        /// Recursive check an all childed Nodes
        /// </summary>
        /// <param name="n"></param>
        /// <param name="isExpand"></param>
        protected void checkExpansion(TreeNode n, bool isExpand)
        {
            foreach (TreeNode node in n.Nodes)
            {
                if (isExpand == true)
                {
                    if (_listOfSelectedNodes.Contains(node) == false)
                    {
                        if (node.Text != DummyNodeName)
                        {
                            // With isExpand true, a child is painted and added only while its
                            // parent n is selected or already expanded. During BeforeExpand n is
                            // not yet expanded, so first-level children join only if n is
                            // selected. The call recurses into every child either way. With
                            // isExpand false it removes and unpaints descendants instead.
                            if (n.IsSelected == true || n.IsExpanded != false)
                            {
                                PaintSelectedNodes(node);
                                _listOfSelectedNodes.Add(node);
                            }
                        }
                    }
                }
                else
                {
                    if (_listOfSelectedNodes.Contains(node))
                    {
                        _listOfSelectedNodes.Remove(node);
                        RemovePaintFromNodes(node);
                    }


                }
                checkExpansion(node, isExpand);
            }
        }

        #endregion

        #region Analyze
        /// <summary>
        /// Needs at least one checked or previously selected folder. It shows the progress bar,
        /// disables the button and runs AnalyzeFolders_DoWork on a BackgroundWorker. Exceptions
        /// here are only logged.
        /// </summary>
        void buttonAnalyze_Click(object sender, System.EventArgs e)
        {
            try
            {

                if (progressBarAnalyze.Visible)
                {
                    DialogResult dr = MessageBox.Show(Resources.InfoProcessRuning, _manager.Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

                if (SelectedFolders.Length == 0)
                {
                    MessageBox.Show(Resources.NoFoldersFound, _manager.Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                ProgStart();

                BackgroundWorker backgroundWorker = new BackgroundWorker();
                backgroundWorker.DoWork += AnalyzeFolders_DoWork;
                buttonAnalyze.Enabled = false;
                backgroundWorker.RunWorkerCompleted += AnalyzeFolders_RunWorkerCompleted;
                // SelectedFolders is evaluated here on the UI thread and passed as the argument,
                // so the worker never reads tree nodes.
                backgroundWorker.RunWorkerAsync(SelectedFolders);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Debug, this, Resources.ErrorAnalyzeFolders, ex);

            }


        }

        /// <summary>
        /// Runs on a BackgroundWorker with the folders selected on the UI thread. A SizeWithVersion
        /// of -1 or below leaves the result as an empty message. The estimated item count appears
        /// only when it is not zero.
        /// </summary>
        private void AnalyzeFolders_DoWork(object sender, DoWorkEventArgs e)
        {
            Folder[] folders = (Folder[])e.Argument;
            string resultMsg = string.Empty;
            if (folders.Length < 1)
            {
                return;
            }

            AnalysisReport analyzeProgressReport = new AnalysisReport();
            // FolderCount is set from the number of folders passed in. GetFoldersize gets the same
            // report for each folder, so the totals accumulate in one object.
            analyzeProgressReport.FolderCount = folders.Length;

            foreach (Folder folder in folders)
            {
                _exporterService.GetFoldersize(folder, analyzeProgressReport);
            }

            if (analyzeProgressReport.SizeWithVersion > -1L)
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendLine(Resources.ResultMessageHeader);
                sb.AppendLine();

                sb.AppendFormat(Resources.ResultMessageTotalsVersionSizeFormat, FileUtil.GetFileSizeStr(analyzeProgressReport.SizeWithVersion));

                sb.AppendFormat(Resources.ResultMessageVersionsSizeFormat, FileUtil.GetFileSizeStr(analyzeProgressReport.SizeWithOutVersion));

                sb.AppendFormat(Resources.ResultMessageFolderCountFormat, analyzeProgressReport.FolderCount);

                sb.AppendFormat(Resources.ResultMessageVersionsCountFormat, analyzeProgressReport.ItemCountWithVersion);

                sb.AppendFormat(Resources.ResultMessageItemCountFormat, analyzeProgressReport.ItemCountWithoutVersion);

                if (analyzeProgressReport.DataItemCount != 0d)
                    sb.AppendFormat(Resources.ResultMessageEstimatedExportItemCountFormat, analyzeProgressReport.DataItemCount);

                resultMsg = sb.ToString();
            }

            // An empty string when SizeWithVersion is negative; the completion handler shows this
            // text as it is.
            e.Result = resultMsg;
        }

        /// <summary>
        /// Stops the progress display and re-enables the button before any message box. e.Result is
        /// read only when e.Error is null, because reading Result after a failure rethrows the
        /// worker's exception.
        /// </summary>
        private void AnalyzeFolders_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ProgStop();
            buttonAnalyze.Enabled = true;
            if (e.Cancelled)
            {
                MessageBox.Show(Resources.ErrorAnalyze, _manager.Title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (e.Error == null)
            {

                MessageBox.Show(e.Result.ToString(), _manager.Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            Log.DebugWrite(Resources.ErrorMsgExceptionEvent, e.Error, Resources.MessageAnalyzeComplete);
            MessageBox.Show(Resources.MessageAnalyzeComplete, _manager.Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Decides what happens before the tree changes its own selection. A pending Ctrl-click
        /// deselect from MouseDown cancels it. A Ctrl-click on a node already in the painted
        /// selection also cancels it, dropping that node and repainting the rest. Otherwise the
        /// node is recorded, and becomes the Shift anchor only when Shift is not held.
        /// </summary>
        protected void treeViewSourceFolders_BeforeSelect(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
        {

            bool isCtrlDown = Control.ModifierKeys == Keys.Control;
            bool isShiftDown = Control.ModifierKeys == Keys.Shift;

            if (_folderTreeViewControl)
            {
                e.Cancel = true;
                _folderTreeViewControl = false;
                return;
            }

            if (isCtrlDown && _listOfSelectedNodes.Contains(e.Node))
            {
                e.Cancel = true;

                foreach (TreeNode node in _listOfSelectedNodes)
                {
                    this.RemovePaintFromNodes(node);
                }

                _listOfSelectedNodes.Remove(e.Node);
                labelSelectedFoldersCount.Text = _listOfSelectedNodes.Count.ToString();

                foreach (TreeNode node in _listOfSelectedNodes)
                {
                    PaintSelectedNodes(node);
                }
                return;
            }

            lastClickedNodeRightButton = e.Node;
            if (!isShiftDown)
                lastClickedNode = e.Node;
        }

        /// <summary>
        /// Rebuilds the painted selection after the native selection changes. Ctrl toggles the node
        /// in or out, Shift replaces the selection with a range from lastClickedNode to the node,
        /// and a plain click makes the node the only selected one. The count label is updated in
        /// every case.
        /// </summary>
        void treeViewSourceFolders_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {

            bool isCtrlDown = Control.ModifierKeys == Keys.Control;
            bool isShiftDown = Control.ModifierKeys == Keys.Shift;

            if (isCtrlDown)
            {
                if (_listOfSelectedNodes.Contains(e.Node))
                    _listOfSelectedNodes.Remove(e.Node);
                else
                    _listOfSelectedNodes.Add(e.Node);

                foreach (TreeNode node in _listOfSelectedNodes)
                {
                    PaintSelectedNodes(node);
                }
            }
            else if (isShiftDown)
            {
                System.Collections.Queue nodesToSelect = new System.Collections.Queue();
                foreach (TreeNode node in _listOfSelectedNodes)
                {
                    RemovePaintFromNodes(node);
                }
                _listOfSelectedNodes.Clear();

                TreeNode firstNode = lastClickedNode;
                TreeNode lastNode = e.Node;
                // Tests ancestry in both directions and swaps the ends so that firstNode is the
                // ancestor. With no anchor yet, IsParent(null, node) returns true because the walk
                // up reaches a null parent, so only the clicked node is selected.
                bool isParent = IsParent(firstNode, lastNode);
                if (!isParent)
                {
                    isParent = IsParent(lastNode, firstNode);
                    if (isParent)
                    {
                        TreeNode swapNode = firstNode;
                        firstNode = lastNode;
                        lastNode = swapNode;
                    }
                }

                if (isParent)
                {
                    TreeNode node = lastNode;
                    if (firstNode != null)
                    {
                        // Walks from the descendant up to and including firstNode. For anchor A
                        // and a click on C under A/B, this queues C, B and A.
                        for (; node != firstNode.Parent; node = node.Parent)
                        {
                            if (!_listOfSelectedNodes.Contains(node))
                                nodesToSelect.Enqueue(node);
                        }
                    }
                    else if (!_listOfSelectedNodes.Contains(node))
                    {
                        nodesToSelect.Enqueue(node);
                    }
                }
                else if ((firstNode.Parent == null && lastNode.Parent == null) || (firstNode.Parent != null && firstNode.Parent.Nodes.Contains(lastNode)))
                {
                    int firstIndex = firstNode.Index;
                    int lastIndex = lastNode.Index;
                    if (lastIndex < firstIndex)
                    {
                        TreeNode swapNode = firstNode;
                        firstNode = lastNode;
                        lastNode = swapNode;
                        firstIndex = firstNode.Index;
                        lastIndex = lastNode.Index;
                    }

                    TreeNode node = firstNode;
                    while (firstIndex <= lastIndex)
                    {
                        if (!_listOfSelectedNodes.Contains(node))
                            nodesToSelect.Enqueue(node);
                        node = node.NextNode;
                        firstIndex++;
                    }
                }
                else
                {
                    // Nodes in unrelated branches select only the two ends.
                    if (!_listOfSelectedNodes.Contains(firstNode))
                        nodesToSelect.Enqueue(firstNode);
                    if (!_listOfSelectedNodes.Contains(lastNode))
                        nodesToSelect.Enqueue(lastNode);
                }

                _listOfSelectedNodes.AddRange(nodesToSelect);
                foreach (TreeNode node in _listOfSelectedNodes)
                {
                    PaintSelectedNodes(node);
                }
            }
            else
            {
                if (_listOfSelectedNodes != null && _listOfSelectedNodes.Count > 0)
                {
                    foreach (TreeNode tn in _listOfSelectedNodes)
                    {
                        RemovePaintFromNodes(tn);
                    }
                    _listOfSelectedNodes.Clear();
                }
                _listOfSelectedNodes.Add(e.Node);
                foreach (TreeNode node in _listOfSelectedNodes)
                {
                    PaintSelectedNodes(node);
                }
            }

            labelSelectedFoldersCount.Text = _listOfSelectedNodes.Count.ToString();
        }

        /// <summary>
        /// Walks every loaded descendant, skipping placeholders, and drops each one's folder from
        /// the previous selection. Both the instance tied to the node and the one stored under its
        /// Href are removed, so none of them is re-checked on reload or returned by
        /// SelectedFolders.
        /// </summary>
        private void RemoveUnchecked(TreeNode node)
        {
            Folder f = null;
            _exportNodesFolder.TryGetValue(node, out f);
            foreach (TreeNode n in node.Nodes)
            {
                if (n.Text == DummyNodeName) continue;
                if (_exportNodesFolder.TryGetValue(n, out f))
                    if (_previouslySelectedFoldersZip.ContainsKey(f.Href))
                    {
                        _previouslyFolders.Remove(f);
                        _previouslyFolders.Remove(_previouslySelectedFoldersZip[f.Href]);
                        _previouslySelectedFoldersZip.Remove(f.Href);
                    }
                RemoveUnchecked(n);
            }
        }

        /// <summary>
        /// Ignores changes made under _isBeingLoaded. On a user check or uncheck, the clicked node
        /// becomes the whole selection unless it is already part of it, or unless Shift is held
        /// while checking. The new state is then applied to every selected node and its flags
        /// through chekandSetRecursive.
        /// </summary>
        void treeViewSourceFolders_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            if (_isBeingLoaded)
                return;

            bool isShiftDown = Control.ModifierKeys == Keys.Shift;
            // Programmatic changes to Checked arrive with TreeViewAction.Unknown, so only mouse or
            // keyboard changes reach this block. The node.Checked assignments below raise this
            // handler again with Unknown, which skips the block and leaves _listOfSelectedNodes
            // unchanged during the loop.
            if (e.Action != TreeViewAction.Unknown)
            {
                if (e.Node.Checked)
                {
                    if (isShiftDown == false)
                    {
                        if (_listOfSelectedNodes.Contains(e.Node) == false)
                        {
                            foreach (TreeNode node in _listOfSelectedNodes)
                            {
                                this.RemovePaintFromNodes(node);
                            }
                            treeViewSourceFolders.SelectedNode = e.Node;
                            _listOfSelectedNodes.Clear();
                            _listOfSelectedNodes.Add(e.Node);
                        }
                    }

                    foreach (TreeNode node in _listOfSelectedNodes)
                    {
                        node.Checked = true;
                        chekandSetRecursive(node, node.Checked);


                    }
                    isAutoPopulate = false;
                }
                else
                {
                    if (_listOfSelectedNodes.Contains(e.Node) == false)
                    {

                        treeViewSourceFolders.SelectedNode = e.Node;
                        foreach (TreeNode node in _listOfSelectedNodes)
                        {
                            this.RemovePaintFromNodes(node);
                        }
                        _listOfSelectedNodes.Clear();
                        _listOfSelectedNodes.Add(e.Node);

                    }

                    foreach (TreeNode node in _listOfSelectedNodes)
                    {
                        node.Checked = false;
                        chekandSetRecursive(node, node.Checked);
                    }
                    isAutoPopulate = true;
                }
            }

            Folder uncheckedFolder;
            // Runs for any uncheck not made under _isBeingLoaded, programmatic ones included. A
            // folder from the previous selection is removed along with its Href twin, and when
            // checkBoxExportSubFolders is checked its loaded descendants are removed too.
            if (e.Node.Checked == false && _previouslyFolders != null && _exportNodesFolder.TryGetValue(e.Node, out uncheckedFolder) && _previouslySelectedFoldersZip.ContainsKey(uncheckedFolder.Href))
            {
                _previouslyFolders.Remove(uncheckedFolder);
                _previouslyFolders.Remove(_previouslySelectedFoldersZip[uncheckedFolder.Href]);
                _previouslySelectedFoldersZip.Remove(uncheckedFolder.Href);
                if (checkBoxExportSubFolders.Checked)
                    RemoveUnchecked(e.Node);
            }
        }

        #endregion

        #region Progress bar Control
        /// <summary>
        /// Marquee style animates on its own, and the one-second timer also steps Value through
        /// timerAnalyze_Tick while IsBusy reports true.
        /// </summary>
        void ProgStart()
        {
            progressBarAnalyze.Visible = true;
            progressBarAnalyze.Style = ProgressBarStyle.Marquee;
            AnalyzeTimer.Enabled = true;
            AnalyzeTimer.Start();
            AnalyzeTimer.Interval = 1000;
            progressBarAnalyze.Maximum = 100;
            progressBarAnalyze.MarqueeAnimationSpeed = 50;
            AnalyzeTimer.Tick += new System.EventHandler(timerAnalyze_Tick);
        }

        /// <summary>
        /// Hiding the bar makes IsBusy false again.
        /// </summary>
        void ProgStop()
        {
            progressBarAnalyze.Visible = false;
            AnalyzeTimer.Stop();
            progressBarAnalyze.Value = 100;
            AnalyzeTimer.Enabled = false;
        }

        /// <summary>
        /// Wraps at Maximum: from 100 the value drops to 0 and is then incremented to 1.
        /// </summary>
        void timerAnalyze_Tick(object sender, System.EventArgs e)
        {
            if (progressBarAnalyze.Value == progressBarAnalyze.Maximum)
                progressBarAnalyze.Value = 0;
            progressBarAnalyze.Value++;
        }

        #endregion

        #region  Check Valid Url
        /// <summary>
        /// Rejects text that IsValidUrl refuses, then runs TryGetSite with the URL and a temporary
        /// file name on a ThreadHelper. TreeHelperThread_Finished does the site lookup once the
        /// helper finishes.
        /// </summary>
        void buttonGetFolders_Click(object sender, System.EventArgs e)
        {
            string tempFileName, targetUrl;
            if (IsValidUrl(textBoxDestination.Text) == false)
            {
                MessageBox.Show(Resources.ErrorSearchSite, _manager.Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            targetUrl = textBoxDestination.Text;
            tempFileName = System.IO.Path.GetTempFileName();

            Talnelio.Common.Threading.ThreadHelper treeHelperThread = new Talnelio.Common.Threading.ThreadHelper(new Action<string, string>(TryGetSite), targetUrl, tempFileName);
            treeHelperThread.Finished += TreeHelperThread_Finished;
            treeHelperThread.Start();
        }

        /// <summary>
        /// Once TryGetSite has run, fetches the site for the URL in the text box through the
        /// service client. It then empties the destination tree on the UI thread and adds the site
        /// as its root node. A null site leaves the tree empty, and any exception is logged with
        /// the URL.
        /// </summary>
        void TreeHelperThread_Finished(object sender)
        {
            if (_tryGetSiteCompleted)
            {
                try
                {

                    Talnelio.O365ActiveDirectory.ServiceAndDataContract.SpSite spSite = Talnelio.Common.ServiceClientManager.O365ADServiceClient.ReadFromService(r => r.GetSite(textBoxDestination.Text), true);

                    Invoke(new MethodInvoker(() => GetTargetFolders_DoWork()));
                    
                    if (spSite != null)
                        Invoke(new Action<Talnelio.O365ActiveDirectory.ServiceAndDataContract.SpSite>((site) => AddSPNode(site)), spSite);

                }
                catch (Exception x)
                {
                    Log.WriteLine(LogLevel.Low, this, Resources.ErrorSearchSite, textBoxDestination.Text, x);
                }
            }
        }

        /// <summary>
        /// Sets only the completion flag that TreeHelperThread_Finished checks.
        /// </summary>
        private void TryGetSite(string targetUrl, string tempFileName)
        {
            _tryGetSiteCompleted = true;
        }

        /// <summary>
        /// After any click on a source node, enables Analyze only when all of these hold: at least
        /// one folder is selected, the exporter reports a database connection, and
        /// IsAnalyzableFolder leaves IsFolderAnalyzable true. Exceptions are logged and leave the
        /// button as it was.
        /// </summary>
        public void button_NodeMouseClick(object sender, System.Windows.Forms.TreeNodeMouseClickEventArgs e)
        {
            try
            {
                if (SelectedFolders == null)
                {
                    buttonAnalyze.Enabled = false;
                    return;
                }

                if (SelectedFolders.Length >= 1 && _exporterService.IsDBConnected)
                {
                    _exporterService.IsAnalyzableFolder(SelectedFolders);
                    buttonAnalyze.Enabled = _exporterService.IsFolderAnalyzable;
                }
                else
                {
                    buttonAnalyze.Enabled = false;
                }

            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Debug, this, Resources.ExceptionThrown, ex);

            }
        }
        #endregion

        #region Check Valid Url
        public bool IsValidUrl(string url)
        {
            Uri uriResult;
            bool result = Uri.TryCreate(url, UriKind.Absolute, out uriResult);
            return result && uriResult != null && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Loads a destination node's children on first expand. The placeholder is removed before
        /// the service call, so a later expand finds real children or none and does not load again.
        /// If the node has no mapped item, woi stays null and GetChilds is called with null.
        /// </summary>
        protected void treeViewDidestinationFolders_BeforeExpand(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
        {
            if (e.Node.Nodes.Count == 1 && e.Node.Nodes[0].Text == DummyNodeName)
            {
                SpItem woi;
                _targetNodesFolder.TryGetValue(e.Node, out woi);
                e.Node.Nodes[0].Remove();
                List<SpItem> spItems = Talnelio.Common.ServiceClientManager.O365ADServiceClient.ReadFromService(r => r.GetChilds(woi), true);

                // The handler already runs on the UI thread, where Invoke executes the delegate
                // directly before returning.
                Invoke(new Action<List<SpItem>, SpItem>(AddTargetFolders), spItems, woi);

            }
        }

        /// <summary>
        /// Links each child to the expanded item through Parent, so AddSPNode can find its parent
        /// node, then expands that node. An empty level shows a message when there is a parent
        /// item. Either way the load counts as done for RootFoldersLoaded.
        /// </summary>
        private void AddTargetFolders(List<SpItem> nextLevel, SpItem node)
        {

            int count = nextLevel.Count;

            if (count == 0)
            {
                if (node != null)
                    MessageBox.Show(string.Format(Resources.InfoEmptyFolderFormat, node.Name), Resources.InfoEmptyFolderCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                _runRootFoldersCallback = true;
                return;
            }

            foreach (SpItem e in nextLevel)
            {

                e.Parent = node;
                AddSPNode(e);

            }

            System.Windows.Forms.TreeNode n;
            if (node != null && _targetFolderNodes.TryGetValue(node, out n))
                n.Expand();

            _runRootFoldersCallback = true;
        }

        /// <summary>
        /// Returns the existing node when the item is already a key; otherwise builds a node with a
        /// placeholder child. The while loop runs at most once because of the break. An item with a
        /// parent is attached under the parent's node, or, if that node is missing, is not added
        /// and null is returned. Items without a parent become roots.
        /// </summary>
        public System.Windows.Forms.TreeNode AddSPNode(SpItem spItem)
        {

            if (_targetFolderNodes.ContainsKey(spItem) == false)
            {
                int imgIndx = getImageIndex(spItem);
                System.Windows.Forms.TreeNode tNode = new System.Windows.Forms.TreeNode(spItem.Name, imgIndx, imgIndx);
                SpItem parentItem = spItem.Parent;

                while (parentItem != null)
                {
                    if (_targetFolderNodes.TryGetValue(spItem.Parent, out System.Windows.Forms.TreeNode parent) == false)
                        return null;
                    if (parent.Nodes.Count > 0)
                    {
                        if (parent.Nodes[0].Text == DummyNodeName)
                            parent.Nodes.RemoveAt(0);
                    }
                    tNode.Nodes.Add(new System.Windows.Forms.TreeNode(DummyNodeName));
                    parent.Nodes.Add(tNode);
                    _targetFolderNodes.Add(spItem, tNode);
                    _targetNodesFolder.Add(tNode, spItem);
                    break;
                }
                if (parentItem == null)
                {
                    tNode.Nodes.Add(new System.Windows.Forms.TreeNode(DummyNodeName));
                    treeViewDidestinationFolders.Nodes.Add(tNode);
                    _targetFolderNodes.Add(spItem, tNode);
                    _targetNodesFolder.Add(tNode, spItem);
                }
                return tNode;
            }
            else
            {
                if (_targetFolderNodes.TryGetValue(spItem, out System.Windows.Forms.TreeNode value))
                    return value;
                return null;
            }


        }

        /// <summary>
        /// Four-image list for the destination tree, built by InitImageList.
        /// </summary>
        public ImageList IconsImageList { get; private set; }

        /// <summary>
        /// Checks SpSite first and maps a site to 0. For an SpList, library types (document,
        /// picture, data sources, generic) map to 1 and other lists to 2. Any other item maps to 3.
        /// </summary>
        private int getImageIndex(SpItem apiItems)
        {

            SpSite spSite = apiItems as SpSite;
            if (spSite != null)
                return 0;

            SpList spList = apiItems as SpList;
            if (spList != null)
            {

                var type = (apiItems as SpList).ItemType;
                switch (type)
                {
                    case SpListType.DocumentLibrary:
                    case SpListType.PictureLibrary:
                    case SpListType.DataSources:
                    case SpListType.GenericLibrary:
                        return 1;

                    default:
                        return 2;

                }
            }

            return 3;
        }
        #endregion

        /// <summary>
        /// Keeps at most one checked node in the first destination root's subtree. The handler
        /// detaches itself while unchecking the others, since each uncheck would otherwise raise it
        /// again. It then stores the node's item as the target, or null when the node was
        /// unchecked.
        /// </summary>
        void treeViewDidestinationFolders_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            treeViewDidestinationFolders.AfterCheck -= treeViewDidestinationFolders_AfterCheck;
            checkParentAndChilds(e.Node.TreeView.Nodes[0], e.Node);
            if (e.Node.Checked)
                _targetNodesFolder.TryGetValue(e.Node, out _currentTargetSite);
            else
                _currentTargetSite = null;
            treeViewDidestinationFolders.AfterCheck += treeViewDidestinationFolders_AfterCheck;
        }

        /// <summary>
        /// Sets column widths in proportion to their Tag weights. With both Tags "100" the total is
        /// 200 and each column gets 0.5 of the client width, so a 588-pixel list gives two
        /// 294-pixel columns.
        /// </summary>
        private void listView1_SizeChanged(object sender, System.EventArgs e)
        {
            if (_isColumnWidthChanging == true)
            {
                _isColumnWidthChanging = false;
                return;
            }
            _isColumnWidthChanging = true;
            ListView listView = sender as ListView;
            if (listView != null)
            {
                float totalColumnWidth = 0;
                for (int i = 0; i < listView.Columns.Count; i++)
                {
                    totalColumnWidth += Convert.ToInt32(listView.Columns[i].Tag);
                }
                for (int i = 0; i < listView.Columns.Count; i++)
                {
                    float colPercentage = Convert.ToInt32(listView.Columns[i].Tag) / totalColumnWidth;
                    listView.Columns[i].Width = (int)(colPercentage * listView.ClientRectangle.Width);
                }
            }
            _isColumnWidthChanging = false;
        }

        /// <summary>
        /// Needs selected folders and a target. It adds a row with the folder names joined by ';'
        /// and the target's "Name;Url", records the pair, then unchecks everything in both trees.
        /// Unchecking the destination node raises its AfterCheck, which sets _currentTargetSite to
        /// null, so the next pair needs a new target check. Errors are only logged.
        /// </summary>
        private void buttonAdd_Click(object sender, System.EventArgs e)
        {


            try
            {
                if (SelectedFolders == null || SelectedFolders.Length == 0)
                {
                    MessageBox.Show(Resources.NoFoldersSelected);
                    return;
                }
                if (_currentTargetSite == null)
                {
                    MessageBox.Show(Resources.NoDestinationSelected);
                    return;
                }
                string folders = string.Join(@";", SelectedFolders.Select(f => f.Name).ToArray());

                ListViewItem listViewItem = new ListViewItem(new string[] { folders, _currentTargetSite.Name + ";" + _currentTargetSite.Url });
                listView1.Items.Add(listViewItem);
                SourceTargetPair st = new SourceTargetPair(SelectedFolders, _currentTargetSite);
                _listViewItems.Add(listViewItem, st);
                SourceTargetMapping.Add(st);

                checkParentAndChilds(treeViewDidestinationFolders.Nodes[0], null);
                if (treeViewSourceFolders.Nodes.Count > 0)
                {
                    foreach (TreeNode node in treeViewSourceFolders.Nodes)
                    {
                        checkParentAndChilds(node, null);
                    }
                }
            }
            catch (Exception x)
            {
                Log.WriteLine(LogLevel.Low, this, x.Message, x);
            }
        }

        /// <summary>
        /// Unchecks residueNode and all its descendants except destinyNode; a null destinyNode
        /// unchecks everything. It descends only into children that have children of their own.
        /// </summary>
        private void checkParentAndChilds(TreeNode residueNode, TreeNode destinyNode)
        {
            if (residueNode == null)
                return;

            if (residueNode != destinyNode)
            {
                residueNode.Checked = false;
            }

            foreach (TreeNode node in residueNode.Nodes)
            {
                if (node != destinyNode)
                    node.Checked = false;
                if (node.Nodes.Count > 0)
                    checkParentAndChilds(node, destinyNode);
            }
        }

        #region AppsettingService

        /// <summary>
        /// Removes all nodes from the destination tree. Called on the UI thread from
        /// TreeHelperThread_Finished before the site node is added.
        /// </summary>
        private void GetTargetFolders_DoWork()
        {
            treeViewDidestinationFolders.Nodes.Clear();
        }
        #endregion

        /// <summary>
        /// Removes every selected row together with the pair it stands for, found through
        /// _listViewItems.
        /// </summary>
        private void buttonRemove_Click(object sender, System.EventArgs e)
        {
            foreach (ListViewItem listViewItem in listView1.SelectedItems)
            {
                SourceTargetMapping.Remove(_listViewItems[listViewItem]);
                listView1.Items.Remove(listViewItem);
            }
        }

        /// <summary>
        /// Adds four embedded bitmaps in a fixed order, giving indices 0 to 3, with Fuchsia as the
        /// transparent color.
        /// </summary>
        private void InitImageList()
        {
            Bitmap bmp;
            IconsImageList = new ImageList();
            IconsImageList.ColorDepth = ColorDepth.Depth16Bit;
            bmp = EmbeddedResourcesManager.GetBitmap(typeof(WizardPanelSourceTargetMap), @"Global.NoContent.gif");
            IconsImageList.Images.Add(bmp, System.Drawing.Color.Fuchsia);
            bmp = EmbeddedResourcesManager.GetBitmap(typeof(WizardPanelSourceTargetMap), @"Global.Site.gif");
            IconsImageList.Images.Add(bmp, System.Drawing.Color.Fuchsia);
            bmp = EmbeddedResourcesManager.GetBitmap(typeof(WizardPanelSourceTargetMap), @"Global.User.gif");
            IconsImageList.Images.Add(bmp, System.Drawing.Color.Fuchsia);
            bmp = EmbeddedResourcesManager.GetBitmap(typeof(WizardPanelSourceTargetMap), @"Global.Group.gif");
            IconsImageList.Images.Add(bmp, System.Drawing.Color.Fuchsia);
        }

        #region Utility Functions

        /// <summary>
        /// True when both are the same node or parentNode is an ancestor of childNode. A null
        /// parentNode also gives true, because the walk up ends on a null parent that equals it.
        /// AfterSelect relies on this when there is no anchor.
        /// </summary>
        protected bool IsParent(TreeNode parentNode, TreeNode childNode)
        {
            bool returnResult = false;
            TreeNode oParent = parentNode;
            TreeNode oChild = childNode;

            if (oParent == oChild)
            {
                return true;
            }

            TreeNode oCurrentNode = childNode;

            while (returnResult == false && oCurrentNode != null)
            {
                oCurrentNode = oCurrentNode.Parent;
                returnResult = oCurrentNode == parentNode;
            }

            if (returnResult == false)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Paints only this node, not its children.
        /// </summary>
        protected void PaintSelectedNodes(TreeNode tn)
        {
            tn.BackColor = SystemColors.Highlight;
            tn.ForeColor = SystemColors.HighlightText;
        }

        /// <summary>
        /// Resets the node and its whole subtree to the source tree's colors.
        /// </summary>
        protected void RemovePaintFromNodes(TreeNode tn)
        {
            tn.BackColor = treeViewSourceFolders.BackColor;
            tn.ForeColor = treeViewSourceFolders.ForeColor;
            foreach (TreeNode node in tn.Nodes)
            {
                RemovePaintFromNodes(node);
            }
        }

        /// <summary>
        /// Collapsing removes descendants from the painted selection. BuildNodes does nothing here
        /// unless the placeholder is still the only child.
        /// </summary>
        private void treeViewSourceFolders_AfterCollapse(object sender, TreeViewEventArgs e)
        {
            checkExpansion(e.Node, false);
            BuildNodes(e.Node);
            labelSelectedFoldersCount.Text = _listOfSelectedNodes.Count.ToString();
        }

        /// <summary>
        /// Paints descendants into the selection when the node is selected, then starts loading
        /// children if they are not loaded yet.
        /// </summary>
        private void treeViewSourceFolders_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {

            checkExpansion(e.Node, true);
            BuildNodes(e.Node);
            labelSelectedFoldersCount.Text = _listOfSelectedNodes.Count.ToString();
        }

        /// <summary>
        /// The placeholder is removed on the UI thread before the worker starts, so a second expand
        /// before results arrive does not start another load. The node's check state is passed
        /// along. A node with no folder entry passes null, which loads root folders.
        /// </summary>
        private void BuildNodes(TreeNode n)
        {
            if (n.Nodes.Count == 1 && n.Nodes[0].Text == DummyNodeName)
            {
                Folder myNodeFolder;
                this._exportNodesFolder.TryGetValue(n, out myNodeFolder);
                n.Nodes[0].Remove();

                new Talnelio.Common.Threading.ThreadHelper(new Action<Folder, bool>(AddFoldersToTreeView), myNodeFolder, n.Checked).Start();
            }
        }

        /// <summary>
        /// Placeholders are skipped. Unchecking clears Recursive up the chain of recursive
        /// ancestors, so they no longer cover this folder. ExportItems follows the new state, and
        /// when checkBoxExportSubFolders is unchecked only this node changes. Otherwise Recursive
        /// follows too, and every loaded child gets both flags and its check set under
        /// _isBeingLoaded before the recursion.
        /// </summary>
        private void chekandSetRecursive(TreeNode residueNode, bool checkedState)
        {
            if (residueNode.Text == DummyNodeName) return;
            Folder n;
            this._exportNodesFolder.TryGetValue(residueNode, out n);

            if (!checkedState)
            {
                for (Folder parent = n.Parent; parent != null && parent.Recursive; parent = parent.Parent)
                {
                    parent.Recursive = false;
                }
            }
            n.ExportItems = checkedState;

            if (!checkBoxExportSubFolders.Checked) return;
            n.Recursive = checkedState;

            foreach (TreeNode node in residueNode.Nodes)
            {
                if (node.Text == DummyNodeName) continue;

                if (_exportNodesFolder.TryGetValue(node, out n))
                {
                    n.Recursive = checkedState;
                    n.ExportItems = checkedState;
                }

                _isBeingLoaded = true;
                node.Checked = checkedState;
                _isBeingLoaded = false;
                chekandSetRecursive(node, checkedState);
            }
        }
        #endregion

        #endregion

    }
}
