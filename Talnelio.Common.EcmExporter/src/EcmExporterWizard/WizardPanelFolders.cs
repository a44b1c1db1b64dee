/*
 * Shows the exporter's folder hierarchy as a check-box tree, loads each level on a background
 * thread, and records which folders the user wants exported. UpdateRootFolders starts
 * PopulateTreeView through ThreadHelper; that fetches folders from the exporter and passes them to
 * InvExpanderForTreeView on the UI thread, which builds nodes through AddNode. Each new node gets
 * a "<dummy>" child so it shows an expand glyph, and LoadSubFolders swaps that placeholder for a
 * real fetch the first time the node expands. The fnToNode, nodeToFn and hrefToFolder maps tie
 * folders to nodes, and the parents list holds the highlighted multi-selection that check and
 * uncheck clicks act on. Checking sets Folder.ExportItems, and Recursive too when "Include
 * subfolders" is ticked, while inCheckEvent keeps treeView_AfterCheck out of programmatic changes.
 * Two reports run on BackgroundWorker: a size analysis of the selected folders and a GlobalAcl
 * report for exporters that implement ISecurityExporter.
 */
namespace Talnelio.Common.EcmExporterWizard
{
    #region

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;
    using System.Xml;

    using Talnelio.Common.EcmExporter;
    using Talnelio.Common.EcmExporter.Interfaces;
    using Talnelio.Common.EcmExporter.MessageBoxes;
    using Talnelio.Common.Threading;
    using Talnelio.Common.Windows;
    using Talnelio.Common.Windows.Wizard;

    #endregion

    /// <summary>
    /// Wizard panel that lets the user select the folders to export.
    /// </summary>
    public class WizardPanelFolders : WizardPanel
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WizardPanelFolders"/> class.
        /// </summary>
        /// <param name="exporter">
        /// The exporter.
        /// </param>
        /// <param name="manager">
        /// The manager.
        /// </param>
        public WizardPanelFolders(IEcmXmlStoreExporter exporter, WizardManager manager)
            : base()
        {
            // The designer controls must exist before the lines below touch treeView,
            // progressBarDownload and createGlobalAclReportButton.
            this.InitializeComponent();

            // The exporter is the source of folders, icons and reports, and the manager is cast to
            // ExporterWizard wherever wizard parameters or step states are needed.
            this.myExporter = exporter;
            this.myManager = manager;

            // Going back in the wizard resets the expansion bookkeeping (filterList and the tree
            // progress bar) through WizardManagerBackButtonPressedHandler.
            this.myManager.BackButtonPressed += new EventHandler<WizardNavigationEventArgs>(this.WizardManagerBackButtonPressedHandler);

            // Node icons are indexes into the exporter's image list; AddNode gets them from
            // GetImageListIconIndex, and InvExpanderForTreeView reads their heights to size the
            // tree.
            this.treeView.ImageList = this.myExporter.IconsImageList;

            // The visibility of progressBarDownload is the busy flag read by IsBusy and by the
            // Analyze click handler, so it starts hidden until a report worker runs.
            this.progressBarDownload.Visible = false;

            // The GlobalAcl report is offered only when the exporter implements ISecurityExporter;
            // the click handler and the worker check the same condition again.
            this.createGlobalAclReportButton.Enabled = this.myExporter is ISecurityExporter;

            // filterList maps a node's text to whether its expansion has finished. Because it is
            // keyed by text, two folders with the same name share one entry.
            this.filterList = new Dictionary<string, bool>();
        }

        #endregion

        #region Fields

        /// <summary>
        /// The dummy node name.
        /// </summary>
        protected const string DummyNodeName = "{C1361263-0D86-49c0-9246-7E8415FD13BE}";

        /// <summary>
        /// The status label status.
        /// </summary>
        private LabelStatus statusLabelStatus;

        /// <summary>
        /// The parents.
        /// </summary>
        private readonly ArrayList parents = new ArrayList();

        /// <summary>
        /// The current label.
        /// </summary>
        private string currentLabel = string.Empty;

        /// <summary>
        /// The href to folder.
        /// </summary>
        private readonly Dictionary<string, Folder> hrefToFolder = new Dictionary<string, Folder>();

        /// <summary>
        /// The FN to node.
        /// </summary>
        private readonly Dictionary<Folder, TreeNode> fnToNode = new Dictionary<Folder, TreeNode>();

        /// <summary>
        /// The node to FN.
        /// </summary>
        private readonly Dictionary<TreeNode, Folder> nodeToFn = new Dictionary<TreeNode, Folder>();

        /// <summary>
        /// The expanding filter list.
        /// </summary>
        private Dictionary<string, bool> filterList;

        /// <summary>
        /// Whether the next selection is cancelled.
        /// </summary>
        private bool blnNoDeselect;

        /// <summary>
        /// The one root.
        /// </summary>
        private bool oneRoot = true;

        /// <summary>
        /// The found folders.
        /// </summary>
        private Folder[] foundFolders;

        /// <summary>
        /// The fn action.
        /// </summary>
        private RootFoldersLoadedEventHandler myRootFoldersLoading;

        /// <summary>
        /// The first node.
        /// </summary>
        private TreeNode firstNode;

        /// <summary>
        /// The second node.
        /// </summary>
        private TreeNode secondNode;

        /// <summary>
        /// The is expanding.
        /// </summary>
        private bool isExpanding;

        /// <summary>
        /// The in check.
        /// </summary>
        private bool inCheckEvent;

        /// <summary>
        /// The previously selected folders.
        /// </summary>
        private List<Folder> previouslySelectedFolders;

        /// <summary>
        /// The my exporter.
        /// </summary>
        private readonly IEcmXmlStoreExporter myExporter;

        /// <summary>
        /// The my manager.
        /// </summary>
        private readonly WizardManager myManager;

        /// <summary>
        /// The load completed.
        /// </summary>
        private bool loadCompleted;

        /// <summary>
        /// treeView_AfterCheck resets this label's text after every check change.
        /// </summary>
        private Label lblSelectedFolder;

        /// <summary>
        /// The tree is Sorted, so node Index values and NextNode follow text order, not the order
        /// the exporter returned; the Shift range selection in treeView_AfterSelect walks that
        /// sorted order.
        /// </summary>
        private TalnelioTreeView treeView;

        /// <summary>
        /// Ticked by default. When ticked, checking a node cascades Recursive and ExportItems to
        /// its loaded children, and unchecking also clears the children's previous-selection
        /// entries.
        /// </summary>
        private CheckBox cbInSubfolders;

        private IContainer components;

        private Label lblSelectedFoldersCaption;

        private ContextMenuStrip contextMenuStrip;

        private ToolStripMenuItem toolStripMenuItem;

        private Button exportReportButton;

        private Button createGlobalAclReportButton;

        /// <summary>
        /// Shows parents.Count, refreshed after each selection, expansion and collapse change.
        /// </summary>
        private Label lblSelectedCount;

        private ToolStripStatusLabel statusIconLabel;

        /// <summary>
        /// Indexed by the integer value of LabelStatus in StatusIconLabelPaint, so its image order
        /// must match that enum.
        /// </summary>
        private ImageList statusImageList;

        private StatusStrip statusStrip;

        private ToolStripStatusLabel statusTextLabel;

        private ToolStripProgressBar statusProgressBar;

        /// <summary>
        /// Shown only while a report worker runs; SetBackGroundProgress and
        /// RemoveBackGroundProgress toggle it.
        /// </summary>
        private ProgressBar progressBarDownload;

        /// <summary>
        /// Visible while filterList holds an expansion that is not yet marked finished.
        /// </summary>
        private ProgressBar progressBarTreeView;

        private Label SearchLabel;

        /// <summary>
        /// A Windows Forms timer, so progressTimer1_Tick runs on the UI thread and may touch the
        /// progress bar directly.
        /// </summary>
        private System.Windows.Forms.Timer progressTimer1;

        #endregion

        #region Events

        /// <summary>
        /// Occurs when [root folders loaded].
        /// </summary>
        public event RootFoldersLoadedEventHandler RootFoldersLoaded
        {
            // Adds a handler without a lock: it combines the current delegate with the new one,
            // and CompareExchange stores the result only if the field still holds the value that
            // was read.
            add
            {
                var previousEventHandler = this.myRootFoldersLoading;
                RootFoldersLoadedEventHandler loadedEventHandler;
                do
                {
                    loadedEventHandler = previousEventHandler;
                    // If another thread changed the field in between, CompareExchange returns the
                    // newer delegate, the loop retries with it, and no concurrent subscription is
                    // lost.
                    previousEventHandler = Interlocked.CompareExchange(ref this.myRootFoldersLoading, (RootFoldersLoadedEventHandler)Delegate.Combine(loadedEventHandler, value), loadedEventHandler);
                }
                while (previousEventHandler != loadedEventHandler);
            }

            // Mirrors add, using Delegate.Remove with the same compare-and-retry loop, so
            // concurrent removals and additions both take effect.
            remove
            {
                var previousEventHandler = this.myRootFoldersLoading;
                RootFoldersLoadedEventHandler loadedEventHandler;
                do
                {
                    loadedEventHandler = previousEventHandler;
                    previousEventHandler = Interlocked.CompareExchange(ref this.myRootFoldersLoading, (RootFoldersLoadedEventHandler)Delegate.Remove(loadedEventHandler, value), loadedEventHandler);
                }
                while (previousEventHandler != loadedEventHandler);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether this instance is busy.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is busy; otherwise, <c>false</c>.
        /// </value>
        public bool IsBusy
        {
            get
            {
                // True from SetBackGroundProgress until RemoveBackGroundProgress, which covers
                // both the analysis and the GlobalAcl report workers.
                return this.progressBarDownload.Visible;
            }
        }

        /// <summary>
        /// Gets or sets MyProperty.
        /// </summary>
        /// <value>
        /// The my property.
        /// </value>
        public int MyProperty { get; set; }

        /// <summary>
        /// Gets or sets the selected folders.
        /// </summary>
        /// <value>
        /// The selected folders.
        /// </value>
        public Folder[] SelectedFolders
        {
            get
            {
                // An array stored through the setter (InvExpanderForTreeView does this in partial
                // migration) replaces the tree state entirely, so checks in the tree are ignored
                // from then on.
                if (this.foundFolders != null)
                {
                    return this.foundFolders;
                }

                var list = new List<Folder>();

                // Passing null walks every root, so the result covers all loaded checked nodes in
                // depth-first order.
                var nodes = this.FindAllSelectedNodes(null);
                for (var j = 0; j < nodes.Length; j++)
                {
                    // Checked nodes with no folder mapping, such as a "<dummy>" placeholder, are
                    // left out.
                    if (this.nodeToFn.ContainsKey(nodes[j]))
                    {
                        list.Add(this.nodeToFn[nodes[j]]);
                    }
                }

                // Folders from an earlier selection are added only if they already have a node.
                // For example, a folder saved from an earlier run whose parent has not been
                // expanded yet is not reported until it is loaded.
                if (this.previouslySelectedFolders != null)
                {
                    foreach (var folder in this.previouslySelectedFolders)
                    {
                        // The Contains check keeps a folder that is both checked and previously
                        // selected from appearing twice.
                        if (!list.Contains(folder) && this.fnToNode.ContainsKey(folder))
                        {
                            list.Add(folder);
                        }
                    }
                }

                return list.ToArray();
            }

            set
            {
                this.foundFolders = value;
            }
        }

        /// <summary>
        /// Gets or sets the previously selected folders.
        /// </summary>
        /// <value>
        /// The previously selected folders.
        /// </value>
        public List<Folder> PreviouslySelectedFolders
        {
            get
            {
                return this.previouslySelectedFolders;
            }

            set
            {
                this.previouslySelectedFolders = value;
                // The Href index is rebuilt from scratch. If two folders share an Href, the later
                // one wins. AddNode uses this index to recognise a newly loaded Folder object that
                // stands for the same Href.
                this.hrefToFolder.Clear();
                if (this.previouslySelectedFolders != null)
                {
                    foreach (var folder in this.previouslySelectedFolders)
                    {
                        this.hrefToFolder[folder.Href] = folder;
                    }
                }
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Determines whether the panel is valid.
        /// </summary>
        /// <returns>
        /// Always <c>true</c>.
        /// </returns>
        public override bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// The clear folders.
        /// </summary>
        public void ClearFolders()
        {
            // parents holds TreeNode references, so it has to be emptied together with the nodes
            // it points at.
            this.parents.Clear();
            this.treeView.Nodes.Clear();
            this.nodeToFn.Clear();
            this.fnToNode.Clear();
            // Clearing loadCompleted stops FnFinished from raising RootFoldersLoaded for an
            // earlier load. previouslySelectedFolders and hrefToFolder are kept, so AddNode
            // re-checks matching folders when they reload.
            this.loadCompleted = false;
        }

        /// <summary>
        /// Updates the root folders.
        /// </summary>
        public void UpdateRootFolders()
        {
            this.ClearFolders();
            // The null folder makes PopulateTreeView fetch the root folders; the second argument
            // is the isChecked parameter.
            var threadHelper = new ThreadHelper(new Fn(this.PopulateTreeView), new object[] { null, false });
            threadHelper.Start();
            // FnFinished raises RootFoldersLoaded only if InvExpanderForTreeView has set
            // loadCompleted by then.
            threadHelper.Finished += new ThreadHelper.FinishedEventHandler(this.FnFinished);
        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public override void Start()
        {
        }

        /// <summary>
        /// Handles a mouse click on a tree node.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        public void button_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            try
            {
                // Each read of SelectedFolders walks the whole tree unless an explicit array was
                // stored, and the lines below read it again.
                var folders = this.SelectedFolders;
                if (folders != null && this.SelectedFolders.Length >= 1)
                {
                    // Analysis needs a database connection. IsAnalyzableFolder is called for its
                    // effect on IsFolderAnalyzable, which is read on the next line.
                    if (this.myExporter.IsDBConnected)
                    {
                        this.myExporter.IsAnalyzableFolder(this.SelectedFolders);
                        this.exportReportButton.Enabled = this.myExporter.IsFolderAnalyzable;
                    }
                    else
                    {
                        this.exportReportButton.Enabled = false;
                    }

                    return;
                }

                // With no folder selected, Analyze stays disabled.
                this.exportReportButton.Enabled = false;
            }
            catch (Exception ex)
            {
                // Failures here are only logged, so a click never raises an error to the user.
                Log.WriteLine(LogLevel.Low, this, Localization.ShowReport, ex);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Releases the resources used by the panel.
        /// </summary>
        /// <param name="disposing">
        /// Whether managed resources are disposed.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clearing both maps drops the panel's references to the nodes and folders before
                // the base class disposes the controls.
                this.fnToNode.Clear();
                this.nodeToFn.Clear();
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Handles the back button of the wizard.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void WizardManagerBackButtonPressedHandler(object sender, WizardNavigationEventArgs e)
        {
            // isExpanding is cleared again before the handler returns, so it ends false. Hiding
            // the bar and label reflects that no expansion is pending any more.
            this.isExpanding = true;
            this.progressBarTreeView.Visible = false;
            this.SearchLabel.Visible = false;
            this.isExpanding = false;
            // A fresh filterList forgets expansions started before going back, so later expansions
            // decide the progress bar state from scratch.
            this.filterList = new Dictionary<string, bool>();
        }

        /// <summary>
        /// The add node.
        /// </summary>
        /// <param name="folder">
        /// The folder.
        /// </param>
        /// <returns>
        /// The <see cref="TreeNode"/>.
        /// </returns>
        private TreeNode AddNode(Folder folder)
        {
            // Each folder gets at most one node. A second call for the same folder returns the
            // existing node through the lookup at the end.
            if (!this.fnToNode.ContainsKey(folder))
            {
                var iconKey = this.myExporter.GetImageListIconIndex(folder);
                var node = new TreeNode(folder.Name, iconKey, iconKey);
                var parentNode = folder.Parent;

                // Folders with a parent are nested under the parent's node; folders without one
                // become tree roots.
                if (parentNode != null)
                {
                    // The parent must already have a node. If it does not, the method returns null
                    // without adding anything, and InvExpanderForTreeView skips null results.
                    if (!this.fnToNode.TryGetValue(folder.Parent, out var prevNode))
                    {
                        return null;
                    }

                    // Removes the parent's placeholder if it is still there, so the parent does
                    // not show a fake child next to the real ones. LoadSubFolders normally removes
                    // it before fetching.
                    if (prevNode.Nodes.Count > 0)
                    {
                        if (prevNode.Nodes[0].Text == "<dummy>")
                        {
                            prevNode.Nodes.RemoveAt(0);
                        }
                    }

                    // The placeholder gives the node an expand glyph before its children are
                    // known; LoadSubFolders replaces it with a real fetch.
                    node.Nodes.Add(new TreeNode("<dummy>"));

                    prevNode.Nodes.Add(node);
                    this.fnToNode.Add(folder, node);
                    this.nodeToFn.Add(node, folder);
                }
                else
                {
                    node.Nodes.Add(new TreeNode("<dummy>"));
                    this.treeView.Nodes.Add(node);
                    this.fnToNode.Add(folder, node);
                    this.nodeToFn.Add(node, folder);
                }

                // If this exact Folder object was selected before, its node is checked again.
                if (this.previouslySelectedFolders != null && this.previouslySelectedFolders.Contains(folder))
                {
                    // inCheckEvent makes treeView_AfterCheck return at once, so restoring a check
                    // neither cascades nor changes the highlighted selection.
                    this.inCheckEvent = true;
                    node.Checked = true;
                    this.inCheckEvent = false;
                }
                else if (this.hrefToFolder != null && this.hrefToFolder.ContainsKey(folder.Href))
                {
                    // The new instance replaces the old one in previouslySelectedFolders and in
                    // the index, so later lookups by reference, such as fnToNode.ContainsKey in
                    // SelectedFolders, find the loaded object.
                    var exprevfolder = this.hrefToFolder[folder.Href];
                    if (this.previouslySelectedFolders != null)
                    {
                        this.previouslySelectedFolders.Remove(exprevfolder);
                        this.previouslySelectedFolders.Add(folder);
                    }

                    this.hrefToFolder[folder.Href] = folder;

                    this.inCheckEvent = true;
                    node.Checked = true;
                    this.inCheckEvent = false;
                }

                return node;
            }

            // The folder already has a node, so that node is returned unchanged.
            if (this.fnToNode.TryGetValue(folder, out var value))
            {
                return value;
            }

            return null;
        }

        /// <summary>
        /// Finds all checked nodes below the given node, or in the whole tree.
        /// </summary>
        /// <param name="node">
        /// The node, or <c>null</c> for the whole tree.
        /// </param>
        /// <returns>
        /// The checked nodes.
        /// </returns>
        private TreeNode[] FindAllSelectedNodes(TreeNode node)
        {
            // Collects checked nodes depth-first, with a node before its children. Only nodes
            // already loaded into the tree are visited.
            var list = new List<TreeNode>();
            if (node != null)
            {
                if (node.Checked)
                {
                    list.Add(node);
                }

                foreach (TreeNode child in node.Nodes)
                {
                    list.AddRange(this.FindAllSelectedNodes(child));
                }
            }
            else
            {
                foreach (TreeNode root in this.treeView.Nodes)
                {
                    // Each root is searched recursively, so the order of the result follows the
                    // root order of the sorted tree.
                    list.AddRange(this.FindAllSelectedNodes(root));
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// The check boxes.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        /// <param name="isChecked">
        /// The is checked.
        /// </param>
        private void CheckBoxes(TreeNode e, bool isChecked)
        {
            // Placeholders have no folder, so there is nothing to update.
            if (e.Text == "<dummy>")
            {
                return;
            }

            // The method relies on the node being in nodeToFn; AddNode maps every node it creates.
            this.nodeToFn.TryGetValue(e, out var folders);
            // Unchecking clears Recursive on ancestors, stopping at the first one that is not
            // recursive. For example, with A and B recursive and C unchecked under B, both B and A
            // lose Recursive, because neither covers its whole subtree any more.
            if (!isChecked)
            {
                var i = folders.Parent;
                while (i != null && i.Recursive)
                {
                    i.Recursive = false;
                    i = i.Parent;
                }
            }

            // ExportItems always follows the new check state, whether or not subfolders are
            // included.
            folders.ExportItems = isChecked;

            // The cascade happens only when "Include subfolders" is ticked; otherwise only this
            // folder changes.
            if (this.cbInSubfolders.Checked)
            {
                folders.Recursive = isChecked;

                foreach (TreeNode node in e.Nodes)
                {
                    if (node.Text != "<dummy>")
                    {
                        // The folders variable is reused for each child's folder. Children without
                        // a mapping still get their check box set and are recursed into.
                        if (this.nodeToFn.TryGetValue(node, out folders))
                        {
                            folders.Recursive = isChecked;
                            folders.ExportItems = isChecked;
                        }

                        // inCheckEvent keeps treeView_AfterCheck from treating each child's change
                        // as a user click.
                        this.inCheckEvent = true;
                        node.Checked = isChecked;
                        this.inCheckEvent = false;

                        // The recursion reaches grandchildren, but only nodes already loaded;
                        // deeper levels pick up Recursive in PopulateTreeView when fetched.
                        this.CheckBoxes(node, isChecked);
                    }
                }
            }
        }

        /// <summary>
        /// The fn finished.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        private void FnFinished(object sender)
        {
            // Raises RootFoldersLoaded only after InvExpanderForTreeView has finished a load, then
            // resets the flag so one load raises the event once. When the fetch fails, the flag is
            // never set and no event is raised.
            if (this.loadCompleted)
            {
                if (this.myRootFoldersLoading != null)
                {
                    this.myRootFoldersLoading(this);
                }

                this.loadCompleted = false;
            }
        }

        /// <summary>
        /// The populate tree view.
        /// </summary>
        /// <param name="folder">
        /// The folder.
        /// </param>
        /// <param name="isChecked">
        /// The is checked.
        /// </param>
        private void PopulateTreeView(Folder folder, bool isChecked)
        {
            // Runs on a ThreadHelper thread, so the exporter calls happen here and every control
            // access goes through Invoke.
            Folder[] folders;
            try
            {
                Folder[] subFoldersLite;
                // A null folder means the root level; otherwise only the direct children of that
                // folder are fetched.
                if (folder == null)
                {
                    subFoldersLite = this.myExporter.GetRootFolders();
                }
                else
                {
                    subFoldersLite = this.myExporter.GetSubFoldersLite(folder);
                }

                folders = subFoldersLite;
            }
            catch (Exception ex)
            {
                // A failed fetch is logged and then shown on the UI thread; InvokeRequired decides
                // between calling InvParam directly and marshalling through Invoke.
                Log.WriteLine(LogLevel.Normal, this, Localization.selectFolder, ex);

                if (!this.InvokeRequired)
                {
                    this.InvParam(ex);
                }
                else
                {
                    this.Invoke(new ParameterizedThreadStart(this.InvParam), ex);
                }

                return;
            }

            // A child of a recursive parent inherits Recursive and ExportItems, so folders loaded
            // under an already selected subtree arrive selected.
            foreach (var subFolder in folders)
            {
                if (subFolder.Parent != null && subFolder.Parent.Recursive)
                {
                    subFolder.Recursive = true;
                    subFolder.ExportItems = true;
                }
            }

            // Invoke blocks this thread until the UI thread has added the nodes, so ThreadHelper's
            // Finished follows the tree update.
            this.Invoke(new FnExpanderForTreeView(this.InvExpanderForTreeView), folders, folder);
        }

        /// <summary>
        /// Shows a folder loading error and resets the wizard steps.
        /// </summary>
        /// <param name="objErrors">
        /// The obj errors.
        /// </param>
        private void InvParam(object objErrors)
        {
            // Only exceptions are handled. The dialog is shown first, then the later wizard steps
            // are disabled and FoldersToExport is cleared before ProceedToNextStep is called.
            if (objErrors is Exception error)
            {
                MessageBoxManager.Instance.Show(
                    this.FindForm(), 
                    Localization.ExportFailed, 
                    error.Message);

                ((ExporterWizard)this.myManager).UpdateStepsState(ExportWizardSteps.Folders, false);
                ((ExporterWizard)this.myManager).UpdateStepsState(ExportWizardSteps.Filters, false);
                ((ExporterWizard)this.myManager).UpdateStepsState(ExportWizardSteps.DestinationFolder, false);
                ((ExporterWizard)this.myManager).UpdateStepsState(ExportWizardSteps.Progress, false);

                ((ExporterWizard)this.myManager).Parameters.FoldersToExport = null;

                this.myManager.ProceedToNextStep();
            }
        }

        /// <summary>
        /// The inv expander for tree view.
        /// </summary>
        /// <param name="folders">
        /// The folders.
        /// </param>
        /// <param name="folder">
        /// The folder.
        /// </param>
        private void InvExpanderForTreeView(Folder[] folders, Folder folder)
        {
            // Reached through Invoke in the normal path; if it is called from another thread, it
            // marshals itself onto the UI thread and returns.
            if (this.InvokeRequired)
            {
                this.Invoke(new FnExpanderForTreeView(this.InvExpanderForTreeView), folders, folder);
                return;
            }

            var isPartialMigration = this.myExporter.IsPartialMigration;

            // In partial migration, each loaded batch becomes the stored SelectedFolders array,
            // the panel is disabled, and every folder in the batch is marked recursive and
            // exported. A later batch replaces the stored array.
            if (isPartialMigration)
            {
                this.SelectedFolders = folders;
                this.Enabled = false;

                foreach (var selectedFolder in folders)
                {
                    selectedFolder.ExportItems = true;
                    selectedFolder.Recursive = true;
                }
            }

            var size = folders.Length;
            // An empty root load just marks the load complete. An empty subfolder load marks that
            // expansion finished, hides the progress bar if nothing else is pending, and warns the
            // user.
            if (size == 0)
            {
                if (folder == null)
                {
                    this.loadCompleted = true;
                    return;
                }

                // The entry is keyed by folder name, which matches the node text that
                // treeView_BeforeExpand registered.
                this.filterList[folder.Name] = true;
                if (!this.filterList.Where(e => !e.Value).Any())
                {
                    this.progressBarTreeView.Visible = false;
                }

                MessageBox.Show($"The folder {folder.Name} does not contain objects that are supported for export.\r\n\r\nThe application will continue exporting the folder's content.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                this.loadCompleted = true;
                this.SearchLabel.Visible = false;
                return;
            }

            var fd = false;
            // Only the first folder's parent is checked, treating the batch as siblings. If that
            // parent is recursive, every node in the batch is checked below.
            if (folders[0].Parent != null && folders[0].Parent.Recursive)
            {
                fd = true;
            }

            // Sums icon heights while the total stays at or under 188. For example, with 16-pixel
            // icons 11 nodes give 176, and a 12th would reach 192, so the total stays 176.
            var height = 0;
            for (var fnLoop = 0; fnLoop < size; fnLoop++)
            {
                var folderNode = this.AddNode(folders[fnLoop]);
                if (folderNode != null && this.treeView.ImageList != null && this.treeView.ImageList.Images.Count > 0)
                {
                    // The icon index of the node's own ImageIndex selects which image's height is
                    // counted.
                    var heightn = this.treeView.ImageList.Images[folderNode.ImageIndex].Height;

                    if (height + heightn <= 188)
                    {
                        height += heightn;
                    }
                }

                // A node is checked if its folder is already marked for export or its parent is
                // recursive. inCheckEvent keeps that from cascading through treeView_AfterCheck.
                if (folderNode != null && (folders[fnLoop].ExportItems || fd))
                {
                    this.inCheckEvent = true;
                    folderNode.Checked = true;
                    this.inCheckEvent = false;
                }
            }

            // Resizes only for a root load whose summed height exceeds 186. With 16-pixel icons
            // the cap keeps it at 176, so there is no resize; with 47-pixel icons, 4 × 47 = 188
            // becomes 191 high and 476 wide.
            if (folders[0].Parent == null && height > 186)
            {
                height += 3;
                this.treeView.Size = new Size(476, height);
            }

            // Expands the node whose children were just loaded, because its placeholder was
            // removed before the fetch started.
            if (folder != null && this.fnToNode.TryGetValue(folder, out var expandedNode))
            {
                expandedNode.Expand();
            }

            // Lets FnFinished raise RootFoldersLoaded when ThreadHelper reports the end of the
            // load.
            this.loadCompleted = true;
        }

        /// <summary>
        /// Loads the sub folders of a node that still holds its placeholder.
        /// </summary>
        /// <param name="node">
        /// The node.
        /// </param>
        private void LoadSubFolders(TreeNode node)
        {
            // A node whose only child is the placeholder has not been fetched yet. Removing the
            // placeholder makes this test fail later, so each node is fetched at most once.
            if (node.Nodes.Count == 1 && node.Nodes[0].Text == "<dummy>")
            {
                this.nodeToFn.TryGetValue(node, out var folder);
                node.Nodes[0].Remove();
                // Each load runs on its own ThreadHelper thread. No Finished handler is attached
                // here, so subfolder loads do not raise RootFoldersLoaded.
                new ThreadHelper(new Fn(this.PopulateTreeView), new object[] { folder, node.Checked }).Start();
            }
        }

        /// <summary>
        /// Gets the alternating status image.
        /// </summary>
        /// <returns>
        /// The status image to show.
        /// </returns>
        private static LabelStatus GetBlinkStatus()
        {
            // Switches image on the half second: milliseconds 0 to 500 give Blinking, and 501 to
            // 999 give BlinkingAlternate. The icon changes only when it is repainted.
            var now = DateTime.Now;
            if (now.Millisecond <= 500)
            {
                return LabelStatus.Blinking;
            }

            return LabelStatus.BlinkingAlternate;
        }

        /// <summary>
        /// Updates the status strip.
        /// </summary>
        private void UpdateStatus()
        {
            // BeginInvoke queues the update on the UI thread without waiting for it.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new MethodInvoker(this.UpdateStatus));
                return;
            }

            string text;
            LabelStatus status;
            // isExpanding selects the busy text and icon; otherwise the text shows currentLabel,
            // the last node whose expansion began.
            if (this.isExpanding)
            {
                text = "Loading folders...";
                status = LabelStatus.Busy;
            }
            else
            {
                text = "Folder: " + this.currentLabel;
                status = LabelStatus.Idle;
            }

            // Only the icon area is invalidated, and only when the status changes, so
            // StatusIconLabelPaint redraws with the new image.
            if (status != this.statusLabelStatus)
            {
                this.statusLabelStatus = status;
                this.statusStrip.Invalidate(new Rectangle(0, 0, this.statusIconLabel.Width, this.statusStrip.Height));
            }

            this.statusProgressBar.Visible = true;
            // The width is 100 when the bar reports visible and 0 otherwise.
            this.statusProgressBar.Width = this.statusProgressBar.Visible ? 100 : 0;
            this.statusTextLabel.Text = text;
        }

        /// <summary>
        /// Paints the status icon.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void StatusIconLabelPaint(object sender, PaintEventArgs e)
        {
            try
            {
                // The handler draws only for the status icon label.
                if (sender == (object)this.statusIconLabel)
                {
                    var status = this.statusLabelStatus;
                    // Blinking is resolved by the clock into one of two images, and the enum value
                    // is used as the image index: Busy 0, Blinking 1, Idle 2, BlinkingAlternate 3.
                    if (status == LabelStatus.Blinking)
                    {
                        status = GetBlinkStatus();
                    }

                    var image = this.statusImageList.Images[(int)status];
                    // Drawn 2 pixels in from the label's left edge and 1 pixel from the top.
                    e.Graphics.DrawImage(image, this.statusIconLabel.Bounds.Left + 2, 1);
                }
            }
            catch (Exception ex)
            {
                // Painting errors are logged and not rethrown.
                Log.WriteLine(this, "Failed to paint the status icon", ex);
            }
        }

        /// <summary>
        /// The progress timer 1_ tick.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void progressTimer1_Tick(object sender, EventArgs e)
        {
            // Wraps at the maximum before stepping. With Maximum 100, a Value of 100 becomes 0 and
            // then 1, so the bar cycles through 1 to 100, one step per second.
            if (this.progressBarDownload.Value == this.progressBarDownload.Maximum)
            {
                this.progressBarDownload.Value = 0;
            }

            this.progressBarDownload.Value++;
        }
        
        /// <summary>
        /// The create global acl report button_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void createGlobalAclReportButton_Click(object sender, EventArgs e)
        {
            // The same check as the constructor's, so the report never runs for exporters without
            // ISecurityExporter.
            if (!(this.myExporter is ISecurityExporter))
            {
                return;
            }

            try
            {
                // Builds the default report folder under the common application data folder, in
                // Talnelio\GlobalAcl.
                var directoryPath = Path.Combine(
                        Path.Combine(
                                Environment.GetFolderPath(
                                    Environment.SpecialFolder.CommonApplicationData), 
                                "Talnelio"), 
                        "GlobalAcl");

                // Adds a subfolder per exporter by stripping "Dctm" and " (Document Exporter)"
                // from its Name; for example, "X (Document Exporter)" becomes "X".
                directoryPath = Path.Combine(
                        directoryPath, 
                        this.myExporter.Name.Replace("Dctm", "").Replace(" (Document Exporter)", ""));
                // The folder is created so the save dialog can open in it.
                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }

                // CreatePrompt asks before creating a new file and OverwritePrompt asks before
                // replacing an existing one; the filter limits the dialog to .tre files.
                var saveDialogueBox = new SaveFileDialog
                                          {
                                              FileName = "GlobalAcl", 
                                              DefaultExt = ".tre", 
                                              CreatePrompt = true, 
                                              OverwritePrompt = true, 
                                              Filter = "GlobalAcl reports (.tre)|*.tre", 
                                              RestoreDirectory = true, 
                                              Title = "Create GlobalAcl Report"
                                          };

                saveDialogueBox.InitialDirectory = directoryPath;
                if (saveDialogueBox.ShowDialog() == DialogResult.OK)
                {
                    string extractcsvReportFile = saveDialogueBox.FileName;
                    var glo = new BackgroundWorker();
                    // The progress bar is shown and the button disabled before the worker starts;
                    // GenGlobalAclWorkerRunWorkerCompleted restores both.
                    this.SetBackGroundProgress();
                    glo.DoWork += new DoWorkEventHandler(this.GenGlobalAclWorkerDoWork);
                    glo.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.GenGlobalAclWorkerRunWorkerCompleted);
                    this.createGlobalAclReportButton.Enabled = false;
                    // The chosen path is passed as the worker argument, which
                    // GenGlobalAclWorkerDoWork reads and returns as the result.
                    glo.RunWorkerAsync(extractcsvReportFile);
                }
            }
            catch (Exception ex)
            {
                // Only failures before the worker starts end up here; errors raised inside the
                // worker arrive in the completion handler.
                Log.DebugWrite(
                    "Workspace View", 
                    ex, 
                    "Failed to produce a report because of the following Error");
            }
        }

        /// <summary>
        /// The gen global acl worker run worker completed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void GenGlobalAclWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The progress bar and button are restored before the outcome is examined, so they
            // recover after success, cancellation or error.
            this.RemoveBackGroundProgress();
            this.createGlobalAclReportButton.Enabled = true;

            // Cancellation and error are checked before e.Result is read, because
            // RunWorkerCompletedEventArgs.Result throws in those cases.
            if (e.Cancelled)
            {
                MessageBox.Show("Failed to produce a report because the action was cancelled by the user", this.myManager.Title, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                return;
            }

            if (e.Error == null)
            {
                // The result is the file name that GenGlobalAclWorkerDoWork stored.
                var text = e.Result.ToString();

                MessageBox.Show("The report was created: " + text, this.myManager.Title, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                return;
            }

            // The error is logged with its details, but the dialog shows only a generic message.
            Log.DebugWrite("Workspace View", e.Error, "Failed to produce a report because of the following Error");

            MessageBox.Show(
                "Failed to produce a report because of the following Error", 
                this.myManager.Title, 
                MessageBoxButtons.OK, 
                MessageBoxIcon.Hand);
        }
        
        /// <summary>
        /// The gen global acl worker do work.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void GenGlobalAclWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the BackgroundWorker thread; an exporter without ISecurityExporter returns
            // without setting a result.
            if (!(this.myExporter is ISecurityExporter iSecurityExporter))
            {
                return;
            }

            var fileName = e.Argument.ToString();
            // The configuration is built first, so the exporter's ExportSpecData holds the current
            // wizard parameters when ExportGlobalAcl runs. A failure there is wrapped in an
            // ApplicationException and reaches the completion handler as e.Error.
            this.CreateXmlConfigFile(((ExporterWizard)this.myManager).Parameters, ((ExporterWizard)this.myManager).AutoDownloadItems);
            iSecurityExporter.ExportGlobalAcl(fileName);
            e.Result = fileName;
        }
        
        /// <summary>
        /// The export button click handler.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void ExportAnalysisReportButtonClickHandler(object sender, EventArgs e)
        {
            try
            {
                // A visible progress bar means a report worker is running, and this handler
                // refuses to start another one.
                if (this.progressBarDownload.Visible)
                {
                    MessageBox.Show("A report is already being produced.", this.myManager.Title, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }

                // An empty selection is refused before any worker is created.
                if (this.SelectedFolders.Length == 0)
                {
                    MessageBox.Show("Please select at least one folder from the tree view.", this.myManager.Title, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                    return;
                }

                this.SetBackGroundProgress();
                BackgroundWorker genExtractAnalysisWorker = new BackgroundWorker();
                genExtractAnalysisWorker.DoWork += new DoWorkEventHandler(this.GenExtractAnalysisWorkerDoWork);
                this.exportReportButton.Enabled = false;
                genExtractAnalysisWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.GenExtractAnalysisWorkerRunWorkerCompleted);
                // The selected folders are passed to the worker as an array, so the worker never
                // touches the tree.
                genExtractAnalysisWorker.RunWorkerAsync(this.SelectedFolders);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Low, this, "Failed to produce the analysis report", ex);
            }
        }

        /// <summary>
        /// The gen extract analysis worker do work.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void GenExtractAnalysisWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the BackgroundWorker thread and builds the report text from the exporter's
            // size figures.
            var folders = (Folder[])e.Argument;
            var result = string.Empty;

            // With no folders, the method returns before setting e.Result.
            if (folders.Length < 1)
            {
                return;
            }

            // FolderCount is taken from the array length, and GetFoldersize adds each folder's
            // figures into the same report object.
            var analysisReport = new AnalysisReport { FolderCount = folders.Length };

            // produce analysis report
            foreach (var folder in folders)
            {
                // calculate folder size
                this.myExporter.GetFoldersize(folder, analysisReport);
            }

            // The text is built only when SizeWithVersion is greater than -1; otherwise the result
            // stays an empty string.
            if (analysisReport.SizeWithVersion > -1)
            {
                var sbReport = new StringBuilder();

                sbReport.AppendLine("Analysis report");
                sbReport.AppendLine();

                // Both sizes are formatted by FileUtil.GetFileSizeStr; the counts that follow are
                // printed as plain numbers.
                sbReport.AppendFormat("Object data item size: {0}\r\n", FileUtil.GetFileSizeStr(analysisReport.SizeWithVersion));

                sbReport.AppendFormat("Data item size: {0}\r\n", FileUtil.GetFileSizeStr(analysisReport.SizeWithOutVersion));

                // report Folder count
                sbReport.AppendFormat("Selected folders: {0}\r\n", analysisReport.FolderCount);

                // report object count
                sbReport.AppendFormat("Meta-data records count: {0}\r\n", analysisReport.ItemCountWithVersion);

                // report Data item count
                sbReport.AppendFormat("Data Item Files count: {0}\r\n", analysisReport.ItemCountWithoutVersion);

                // The data items line appears only when that count is not zero.
                if (analysisReport.DataItemCount != 0)
                {
                    sbReport.AppendFormat("Data items count: {0}\r\n", analysisReport.DataItemCount);
                }

                result = sbReport.ToString();
            }

            // The completion handler shows this string in a message box, whether it is empty or
            // not.
            e.Result = result;
        }

        /// <summary>
        /// The gen extract analysis worker run worker completed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void GenExtractAnalysisWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Restores the progress bar and the Analyze button before the outcome is examined, as
            // the GlobalAcl completion handler does.
            this.RemoveBackGroundProgress();
            this.exportReportButton.Enabled = true;

            // Cancellation and error are checked before e.Result is read, because
            // RunWorkerCompletedEventArgs.Result throws in those cases.
            if (e.Cancelled)
            {
                MessageBox.Show("Failed to produce a report because the action was cancelled by the user.", this.myManager.Title, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            if (e.Error == null)
            {
                // Shows the report text built by GenExtractAnalysisWorkerDoWork.
                MessageBox.Show(e.Result.ToString(), this.myManager.Title, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            Log.DebugWrite("Workspace View", e.Error, "Failed to produce a report because of the following error.");
            MessageBox.Show("Failed to produce a report because of the following error.", this.myManager.Title, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// The set back ground progress.
        /// </summary>
        private void SetBackGroundProgress()
        {
            // Making the bar visible also makes IsBusy true and blocks a second Analyze run.
            this.progressBarDownload.Visible = true;
            this.progressTimer1.Tick += new EventHandler(this.progressTimer1_Tick);
            // The marquee animates on its own at 50 milliseconds per step, while the one-second
            // timer steps Value through progressTimer1_Tick.
            this.progressBarDownload.Style = ProgressBarStyle.Marquee;
            this.progressBarDownload.Maximum = 100;
            this.progressBarDownload.MarqueeAnimationSpeed = 50;
            this.progressTimer1.Interval = 1000;
            this.progressTimer1.Enabled = true;
            this.progressTimer1.Start();
        }

        /// <summary>
        /// The remove back ground progress.
        /// </summary>
        private void RemoveBackGroundProgress()
        {
            // Hiding the bar ends the busy state seen by IsBusy and the Analyze handler; the timer
            // is stopped so Value stops cycling.
            this.progressBarDownload.Visible = false;
            this.progressBarDownload.Value = 100;
            this.progressTimer1.Stop();
            this.progressTimer1.Enabled = false;
        }

        /// <summary>
        /// The create xml config file.
        /// </summary>
        /// <param name="exportParams">
        /// The export params.
        /// </param>
        /// <param name="autoDownloadItems">
        /// The auto download items.
        /// </param>
        private void CreateXmlConfigFile(ExportParams exportParams, bool autoDownloadItems)
        {
            try
            {
                // The temporary folder is used both as DataDir and as the base of CacheDir.
                var tempPath = System.IO.Path.GetTempPath();

                // Generate serialized XML
                var xmlDocument = new XmlDocument();
                var decleration = xmlDocument.CreateXmlDeclaration("1.0", "UTF-8", null);

                xmlDocument.AppendChild(decleration);

                // The meta element holds the connection settings as attributes and contains every
                // other element.
                var meta = xmlDocument.CreateElement("meta");

                meta.SetAttribute("username", exportParams.UserName);

                meta.SetAttribute("password", exportParams.Password);

                meta.SetAttribute("connection", exportParams.Connection);

                meta.SetAttribute("DownloadContentItems", autoDownloadItems ? "true" : "false");

                // isEncrypted is written as the literal "true".
                meta.SetAttribute("isEncrypted", "true");
                xmlDocument.AppendChild(meta);

                var dataDir = xmlDocument.CreateElement("DataDir");
                dataDir.InnerText = tempPath;
                meta.AppendChild(dataDir);

                var fineGrain = xmlDocument.CreateComment("Fine grain control offline options");
                meta.AppendChild(fineGrain);

                var locsSet = xmlDocument.CreateElement("LocationSets");
                meta.AppendChild(locsSet);

                var fineGrainlocsSet = xmlDocument.CreateComment("This sets of file extensions which are downloaded into a local staging area");
                meta.AppendChild(fineGrainlocsSet);

                var cacheDir = xmlDocument.CreateElement("CacheDir");
                // GetTempPath ends with a directory separator, so appending the text makes a
                // subfolder; for example, "C:\Temp\" becomes "C:\Temp\Cache\".
                cacheDir.InnerText = tempPath + @"Cache\";
                meta.AppendChild(cacheDir);

                var equs = xmlDocument.CreateElement("Locations");
                meta.AppendChild(equs);

                // One LocationSet is added with empty Location, FileExtension and Offline
                // elements.
                var locationSet = xmlDocument.CreateElement("LocationSet");
                var equ = xmlDocument.CreateElement("Location");
                locationSet.AppendChild(equ);
                var fileExt = xmlDocument.CreateElement("FileExtension");
                locationSet.AppendChild(fileExt);
                var offline = xmlDocument.CreateElement("Offline");
                locationSet.AppendChild(offline);
                meta.AppendChild(locationSet);

                var calc = xmlDocument.CreateElement("calc");
                var xmlDoc = new XmlDocument();
                // The custom options are fetched in their password-encrypted form, serialized to
                // XML and parsed again.
                var documentum = ((ICustomOptions)exportParams.CustomParams).GetPasswordEncryptedCustomOptions();

                xmlDoc.LoadXml(Talnelio.Common.Utils.SerializeToXml(documentum));

                // The last child of the parsed document is its root element, so calc receives the
                // options' child elements without their own root element.
                calc.InnerXml = xmlDoc.LastChild.InnerXml;
                meta.AppendChild(calc);

                using (var stringWriter = new StringWriter())
                using (var xmlTestWriter = XmlWriter.Create(stringWriter))
                {
                    // The document is written as text through an XmlWriter into a StringWriter.
                    xmlDocument.WriteTo(xmlTestWriter);

                    // Flush the buffer before reading the text
                    xmlTestWriter.Flush();

                    // The XML text is encoded as UTF-8 bytes and Base64-encoded into
                    // ExportSpecData, which the exporter reads during ExportGlobalAcl.
                    byte[] compressData = Encoding.UTF8.GetBytes(stringWriter.GetStringBuilder().ToString());
                    this.myExporter.ExportSpecData = Convert.ToBase64String(compressData);
                }
            }
            catch (Exception ex)
            {
                // Every failure is rethrown as an ApplicationException with the original exception
                // as its cause.
                throw new ApplicationException("Failure to create Exporter xml config file", ex);
            }
        }

        /// <summary>
        /// The tree view_ before expand.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void treeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // The first expansion of a given node text adds a pending entry and shows the tree
            // progress bar; later expansions of the same name add nothing.
            if (!this.filterList.Where(f => f.Key.Equals(e.Node.Text)).Any())
            {
                this.filterList.Add(e.Node.Text, false);
                this.progressBarTreeView.Visible = true;
            }

            // currentLabel supplies the folder name shown by UpdateStatus.
            this.currentLabel = e.Node.Text;
            // During BeforeExpand the node is not expanded yet, so its children join parents only
            // when it is the selected node.
            this.checkExpansion(e.Node, true);
            // Starts the background fetch if the node still holds its placeholder.
            this.LoadSubFolders(e.Node);
            // Updates the count label after checkExpansion has changed parents.
            this.lblSelectedCount.Text = this.parents.Count.ToString();
        }

        /// <summary>
        /// The tree view_ after expand.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void treeView_AfterExpand(object sender, TreeViewEventArgs e)
        {
            // Marks this node's expansion as finished, adding an entry if the node text was never
            // registered.
            this.filterList[e.Node.Text] = true;

            // The bar is hidden only when no entry is still marked pending.
            if (!this.filterList.Where(f => !f.Value).Any())
            {
                this.isExpanding = true;
                this.progressBarTreeView.Visible = false;
                this.SearchLabel.Visible = false;
                this.isExpanding = false;
            }
        }

        /// <summary>
        /// The tree view_ mouse down.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void treeView_MouseDown(object sender, MouseEventArgs e)
        {
            // The comparison with Keys.Control matches only Ctrl alone; Ctrl with Shift does not
            // count.
            var ctrlD = Control.ModifierKeys == Keys.Control;
            var node = this.treeView.HitTest(e.Location).Node;
            // Ctrl-clicking the node that is already selected deselects it. blnNoDeselect makes
            // the next BeforeSelect cancel, so the tree does not select the node again.
            if (node != null && node == this.treeView.SelectedNode && ctrlD)
            {
                this.treeView.SelectedNode = null;
                this.blnNoDeselect = true;
                foreach (TreeNode child in node.Nodes)
                {
                    // Only the node and its direct children are taken out of parents, but
                    // RemovePaintFromNodes clears the highlight on the whole subtree.
                    this.parents.Remove(child);
                }

                this.parents.Remove(node);
                this.RemovePaintFromNodes(node);
                this.lblSelectedCount.Text = this.parents.Count.ToString();
            }
            else
            {
                this.blnNoDeselect = false;
            }
        }

        /// <summary>
        /// The tree view_ after check.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void treeView_AfterCheck(object sender, TreeViewEventArgs e)
        {
            // Programmatic changes made under inCheckEvent, from AddNode, CheckBoxes and
            // InvExpanderForTreeView, are ignored completely.
            if (this.inCheckEvent)
            {
                return;
            }

            var shiftD = Control.ModifierKeys == Keys.Shift;
            // Changes made in code without inCheckEvent, such as the loops below, arrive with
            // Action Unknown and skip the selection logic but still run the previous-selection
            // cleanup below.
            if (e.Action != TreeViewAction.Unknown)
            {
                if (e.Node.Checked)
                {
                    // A plain check on a node outside the highlighted set makes that node the only
                    // member. With Shift held, the existing set is kept and the clicked node is
                    // not added.
                    if (!shiftD && !this.parents.Contains(e.Node))
                    {
                        foreach (TreeNode node in this.parents)
                        {
                            this.RemovePaintFromNodes(node);
                        }

                        this.treeView.SelectedNode = e.Node;
                        this.parents.Clear();
                        this.parents.Add(e.Node);
                    }

                    // Each member is checked and cascaded through CheckBoxes. Setting
                    // selectedNode.Checked here re-enters this handler with action Unknown, so that call
                    // skips the block above.
                    foreach (TreeNode selectedNode in this.parents)
                    {
                        selectedNode.Checked = true;
                        this.CheckBoxes(selectedNode, selectedNode.Checked);
                    }

                    this.oneRoot = false;
                }
                else
                {
                    // Unchecking a node outside the set makes it the only member, whether or not
                    // Shift is held; unchecking a member unchecks the whole set.
                    if (!this.parents.Contains(e.Node))
                    {
                        this.treeView.SelectedNode = e.Node;
                        foreach (TreeNode node in this.parents)
                        {
                            this.RemovePaintFromNodes(node);
                        }

                        this.parents.Clear();
                        this.parents.Add(e.Node);
                    }

                    foreach (TreeNode selectedNode in this.parents)
                    {
                        selectedNode.Checked = false;
                        this.CheckBoxes(selectedNode, selectedNode.Checked);
                    }

                    this.oneRoot = true;
                }
            }

            // On uncheck, the folder is removed from the previous selection under both its loaded
            // instance and the instance stored for its Href, but only when its Href is indexed.
            if (!e.Node.Checked && this.previouslySelectedFolders != null)
            {
                if (this.nodeToFn.TryGetValue(e.Node, out Folder tempfolder) && this.hrefToFolder.ContainsKey(tempfolder.Href))
                {
                    this.previouslySelectedFolders.Remove(tempfolder);
                    this.previouslySelectedFolders.Remove(this.hrefToFolder[tempfolder.Href]);
                    this.hrefToFolder.Remove(tempfolder.Href);

                    if (this.cbInSubfolders.Checked)
                    {
                        // Subfolder entries are cleared only when "Include subfolders" is ticked,
                        // matching the cascade in CheckBoxes.
                        this.UnCheckChildNodes(e.Node);
                    }
                }
            }

            this.lblSelectedFolder.Text = "Selected folders:";
        }

        /// <summary>
        /// The un check child nodes.
        /// </summary>
        /// <param name="node">
        /// The node.
        /// </param>
        private void UnCheckChildNodes(TreeNode node)
        {
            // Walks the loaded subtree depth-first, skipping placeholders. It removes
            // previous-selection entries without changing any check box, and relies on the caller
            // having checked that previouslySelectedFolders is not null.
            Folder tempfolder;
            foreach (TreeNode tnode in node.Nodes)
            {
                if (tnode.Text == "<dummy>")
                {
                    continue;
                }

                // Removal happens only for nodes whose folder's Href is indexed, matching the rule
                // in treeView_AfterCheck.
                if (this.nodeToFn.TryGetValue(tnode, out tempfolder) && this.hrefToFolder.ContainsKey(tempfolder.Href))
                {
                    this.previouslySelectedFolders.Remove(tempfolder);
                    this.previouslySelectedFolders.Remove(this.hrefToFolder[tempfolder.Href]);
                    this.hrefToFolder.Remove(tempfolder.Href);
                }
                
                // The recursion continues into children whether or not this node had an entry.
                this.UnCheckChildNodes(tnode);
            }
        }

        /// <summary>
        /// The check expansion.
        /// </summary>
        /// <param name="inside">
        /// The inside.
        /// </param>
        /// <param name="isExpand">
        /// The is expand.
        /// </param>
        protected void checkExpansion(TreeNode inside, bool isExpand)
        {
            // Recurses through every loaded descendant. When expanding, it adds non-placeholder
            // children of selected or expanded nodes to parents and highlights them; when
            // collapsing, it removes every member found below and clears its highlight.
            foreach (TreeNode frew in inside.Nodes)
            {
                if (isExpand)
                {
                    // Because this test is applied at each level, grandchildren are added only
                    // under children that are themselves selected or expanded.
                    if (!this.parents.Contains(frew) && frew.Text != "<dummy>" && (inside.IsSelected || inside.IsExpanded))
                    {
                        this.parents.Add(frew);
                        this.PaintSelectedNodes(frew);
                    }
                }
                else if (this.parents.Contains(frew))
                {
                    this.parents.Remove(frew);
                    this.RemovePaintFromNodes(frew);
                }

                this.checkExpansion(frew, isExpand);
            }
        }

        /// <summary>
        /// The paint selected nodes.
        /// </summary>
        /// <param name="tn">
        /// The tn.
        /// </param>
        protected void PaintSelectedNodes(TreeNode tn)
        {
            // Uses system highlight colours, so a node in parents looks selected independently of
            // the tree's single SelectedNode.
            tn.BackColor = SystemColors.Highlight;
            tn.ForeColor = SystemColors.HighlightText;
        }

        /// <summary>
        /// The remove paint from nodes.
        /// </summary>
        /// <param name="tn">
        /// The tn.
        /// </param>
        protected void RemovePaintFromNodes(TreeNode tn)
        {
            // Resets the node and all its descendants to the tree's colours, even descendants that
            // are still in parents.
            tn.BackColor = this.treeView.BackColor;
            tn.ForeColor = this.treeView.ForeColor;
            var enumerator = tn.Nodes.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    var node = (TreeNode)enumerator.Current;
                    this.RemovePaintFromNodes(node);
                }
            }
            finally
            {
                (enumerator as IDisposable)?.Dispose();
            }
        }

        /// <summary>
        /// The tree view_ after select.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void treeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Both comparisons match one modifier alone, so Ctrl with Shift falls through to the
            // plain single selection.
            var ctrlD = Control.ModifierKeys == Keys.Control;
            var shiftD = Control.ModifierKeys == Keys.Shift;

            // Ctrl on a node already in the set is cancelled in treeView_BeforeSelect, so in
            // practice this branch adds the clicked node; all members are then repainted.
            if (ctrlD)
            {
                if (this.parents.Contains(e.Node))
                {
                    this.parents.Remove(e.Node);
                }
                else
                {
                    this.parents.Add(e.Node);
                }

                foreach (TreeNode selectedNode in this.parents)
                {
                    this.PaintSelectedNodes(selectedNode);
                }
            }
            else if (shiftD)
            {
                // Shift selects a range from the anchor firstNode, which treeView_BeforeSelect
                // sets only on clicks without Shift, to the clicked node.
                var queue = new Queue();
                foreach (TreeNode selectedNode in this.parents)
                {
                    this.RemovePaintFromNodes(selectedNode);
                }

                this.parents.Clear();

                var upperNode = this.firstNode;
                var bottomNode = e.Node;
                // If either node is an ancestor of the other, upperNode ends up as the ancestor
                // and the path between them is selected.
                var isParentNode = this.IsParent(this.firstNode, e.Node);
                if (!isParentNode)
                {
                    isParentNode = this.IsParent(bottomNode, upperNode);
                    if (isParentNode)
                    {
                        var swapNode = upperNode;
                        upperNode = bottomNode;
                        bottomNode = swapNode;
                    }
                }

                if (isParentNode)
                {
                    var currentNode = bottomNode;
                    // With no anchor yet, IsParent(null, node) returns true once the walk reaches
                    // a root, whose Parent is null, so only the clicked node is queued.
                    if (upperNode != null)
                    {
                        // Climbs from the lower node up to and including the ancestor. For
                        // example, with anchor A and click A/B/C, the queue gets C, B, then A.
                        for (; currentNode != upperNode.Parent; currentNode = currentNode.Parent)
                        {
                            if (!this.parents.Contains(currentNode))
                            {
                                queue.Enqueue(currentNode);
                            }
                        }
                    }
                    else if (!this.parents.Contains(currentNode))
                    {
                        queue.Enqueue(currentNode);
                    }
                }
                else if ((upperNode.Parent == null && bottomNode.Parent == null)
                         || (upperNode.Parent != null && upperNode.Parent.Nodes.Contains(bottomNode)))
                {
                    var upperIndex = upperNode.Index;
                    var bottomIndex = bottomNode.Index;
                    // The nodes are swapped so the walk runs from the lower index to the higher
                    // one. For example, anchor index 4 and click index 1 select indexes 1 to 4.
                    if (bottomIndex < upperIndex)
                    {
                        var swapNode = upperNode;
                        upperNode = bottomNode;
                        bottomNode = swapNode;
                        upperIndex = upperNode.Index;
                        bottomIndex = bottomNode.Index;
                    }

                    var currentNode = upperNode;
                    while (upperIndex <= bottomIndex)
                    {
                        if (!this.parents.Contains(currentNode))
                        {
                            queue.Enqueue(currentNode);
                        }

                        try
                        {
                            currentNode = currentNode.NextNode;
                            upperIndex++;
                        }
                        catch
                        {
                            break;
                        }
                    }
                }
                else
                {
                    // Nodes in unrelated branches select just the two endpoints.
                    if (!this.parents.Contains(upperNode))
                    {
                        queue.Enqueue(upperNode);
                    }

                    if (!this.parents.Contains(bottomNode))
                    {
                        queue.Enqueue(bottomNode);
                    }
                }

                // The queued nodes are added in the order they were found and then highlighted.
                this.parents.AddRange(queue);
                foreach (TreeNode selectedNode in this.parents)
                {
                    this.PaintSelectedNodes(selectedNode);
                }
            }
            else
            {
                // A plain click replaces the whole highlighted set with the clicked node.
                if (this.parents != null && this.parents.Count > 0)
                {
                    foreach (TreeNode selectedNode in this.parents)
                    {
                        this.RemovePaintFromNodes(selectedNode);
                    }

                    this.parents.Clear();
                }

                this.parents.Add(e.Node);
                foreach (TreeNode selectedNode in this.parents)
                {
                    this.PaintSelectedNodes(selectedNode);
                }
            }

            this.lblSelectedCount.Text = this.parents.Count.ToString();
        }

        /// <summary>
        /// The tree view_ before select.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void treeView_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            var ctrlD = Control.ModifierKeys == Keys.Control;
            var shiftD = Control.ModifierKeys == Keys.Shift;

            // This one-shot flag from treeView_MouseDown cancels exactly one selection and then
            // clears itself.
            if (this.blnNoDeselect)
            {
                e.Cancel = true;
                this.blnNoDeselect = false;
                return;
            }

            // Ctrl on a member cancels the selection and removes the member from the set.
            // Everything is unpainted and the remaining members repainted, so the removed node
            // loses its highlight.
            if (ctrlD && this.parents.Contains(e.Node))
            {
                e.Cancel = true;
                foreach (TreeNode node in this.parents)
                {
                    this.RemovePaintFromNodes(node);
                }

                this.parents.Remove(e.Node);

                this.lblSelectedCount.Text = this.parents.Count.ToString();

                foreach (TreeNode node in this.parents)
                {
                    this.PaintSelectedNodes(node);
                }

                return;
            }

            this.secondNode = e.Node;
            // The anchor moves only on clicks without Shift, so consecutive Shift-clicks extend
            // from the same starting node.
            if (!shiftD)
            {
                this.firstNode = e.Node;
            }
        }

        /// <summary>
        /// The tree view_ after collapse.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void treeView_AfterCollapse(object sender, TreeViewEventArgs e)
        {
            // Collapsing removes highlighted descendants from parents. LoadSubFolders does nothing
            // here once the node's children have been loaded.
            this.checkExpansion(e.Node, false);
            this.LoadSubFolders(e.Node);
            this.lblSelectedCount.Text = this.parents.Count.ToString();
        }

        /// <summary>
        /// The is parent.
        /// </summary>
        /// <param name="parentNode">
        /// The parent node.
        /// </param>
        /// <param name="childNode">
        /// The child node.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        protected bool IsParent(TreeNode parentNode, TreeNode childNode)
        {
            // A node counts as its own parent, so a Shift-click on the anchor itself takes the
            // ancestor path and selects one node.
            if (parentNode == childNode)
            {
                return true;
            }

            bool found = false;
            TreeNode node = childNode;
            // Walks up from the child until the parent is found or the root is passed. For
            // example, IsParent(A, A/B/C) is true after two steps, and IsParent(null, X) is true
            // once the walk reaches null.
            while (!found && node != null)
            {
                node = node.Parent;
                found = node == parentNode;
            }

            return found;
        }

        /// <summary>
        /// Initializes the controls of the panel.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardPanelFolders));
            this.statusImageList = new System.Windows.Forms.ImageList(this.components);
            this.statusIconLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.statusProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.statusTextLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblSelectedFolder = new System.Windows.Forms.Label();
            this.treeView = new Talnelio.Common.Windows.TalnelioTreeView();
            this.cbInSubfolders = new System.Windows.Forms.CheckBox();
            this.lblSelectedFoldersCaption = new System.Windows.Forms.Label();
            this.lblSelectedCount = new System.Windows.Forms.Label();
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.progressBarDownload = new System.Windows.Forms.ProgressBar();
            this.progressTimer1 = new System.Windows.Forms.Timer(this.components);
            this.exportReportButton = new System.Windows.Forms.Button();
            this.createGlobalAclReportButton = new System.Windows.Forms.Button();
            this.progressBarTreeView = new System.Windows.Forms.ProgressBar();
            this.SearchLabel = new System.Windows.Forms.Label();
            this.statusStrip.SuspendLayout();
            this.SuspendLayout();

            // statusImageList
            // The four status icons' art is not in the sources: blank placeholders stand for it.
            for (int i = 0; i < 4; i++) this.statusImageList.Images.Add(new System.Drawing.Bitmap(16, 16));
            this.statusImageList.TransparentColor = System.Drawing.Color.Fuchsia;
            this.statusImageList.Images.SetKeyName(0, "");
            this.statusImageList.Images.SetKeyName(1, "");
            this.statusImageList.Images.SetKeyName(2, "");
            this.statusImageList.Images.SetKeyName(3, "");

            // statusIconLabel
            this.statusIconLabel.AutoSize = false;
            this.statusIconLabel.Margin = new System.Windows.Forms.Padding(0, 3, 0, 2);
            this.statusIconLabel.Name = "statusIconLabel";
            this.statusIconLabel.Size = new System.Drawing.Size(53, 18);
            this.statusIconLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.statusIconLabel.Paint += new System.Windows.Forms.PaintEventHandler(this.StatusIconLabelPaint);

            // statusStrip
            this.statusStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.statusProgressBar });
            this.statusStrip.Location = new System.Drawing.Point(0, 409);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(610, 22);
            this.statusStrip.TabIndex = 0;

            // statusProgressBar
            this.statusProgressBar.AutoSize = false;
            this.statusProgressBar.Name = "statusProgressBar";
            this.statusProgressBar.Size = new System.Drawing.Size(1000, 14);
            this.statusProgressBar.Step = 1;
            this.statusProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.statusProgressBar.Value = 100;
            this.statusProgressBar.Visible = false;

            // statusTextLabel
            this.statusTextLabel.AutoSize = false;
            this.statusTextLabel.Margin = new System.Windows.Forms.Padding(0, 3, 0, 2);
            this.statusTextLabel.Name = "statusTextLabel";
            this.statusTextLabel.Size = new System.Drawing.Size(307, 18);
            this.statusTextLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // lblSelectedFolder
            this.lblSelectedFolder.AutoSize = true;
            this.lblSelectedFolder.Location = new System.Drawing.Point(5, 13);
            this.lblSelectedFolder.Name = "lblSelectedFolder";
            this.lblSelectedFolder.Size = new System.Drawing.Size(176, 16);
            this.lblSelectedFolder.TabIndex = 0;
            this.lblSelectedFolder.Text = "Select the folders to export:";

            // treeView
            this.treeView.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.treeView.CheckBoxes = true;
            this.treeView.Location = new System.Drawing.Point(8, 32);
            this.treeView.Name = "treeView";
            this.treeView.ShowLines = false;
            this.treeView.Size = new System.Drawing.Size(590, 348);
            this.treeView.Sorted = true;
            this.treeView.TabIndex = 1;
            this.treeView.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterCheck);
            this.treeView.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterCollapse);
            this.treeView.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView_BeforeExpand);
            this.treeView.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterExpand);
            this.treeView.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView_BeforeSelect);
            this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterSelect);
            this.treeView.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.button_NodeMouseClick);
            this.treeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeView_MouseDown);

            // cbInSubfolders
            this.cbInSubfolders.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.cbInSubfolders.Checked = true;
            this.cbInSubfolders.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbInSubfolders.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cbInSubfolders.Location = new System.Drawing.Point(8, 385);
            this.cbInSubfolders.Name = "cbInSubfolders";
            this.cbInSubfolders.Size = new System.Drawing.Size(171, 16);
            this.cbInSubfolders.TabIndex = 3;
            this.cbInSubfolders.Text = "Include subfolders";

            // lblSelectedFoldersCaption
            this.lblSelectedFoldersCaption.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.lblSelectedFoldersCaption.AutoSize = true;
            this.lblSelectedFoldersCaption.Location = new System.Drawing.Point(364, 385);
            this.lblSelectedFoldersCaption.Name = "lblSelectedFoldersCaption";
            this.lblSelectedFoldersCaption.Size = new System.Drawing.Size(175, 16);
            this.lblSelectedFoldersCaption.TabIndex = 4;
            this.lblSelectedFoldersCaption.Text = "Selected folders:";

            // lblSelectedCount
            this.lblSelectedCount.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.lblSelectedCount.AutoSize = true;
            this.lblSelectedCount.Location = new System.Drawing.Point(509, 385);
            this.lblSelectedCount.Name = "lblSelectedCount";
            this.lblSelectedCount.Size = new System.Drawing.Size(0, 16);
            this.lblSelectedCount.TabIndex = 5;

            // contextMenuStrip
            this.contextMenuStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.Size = new System.Drawing.Size(61, 4);

            // toolStripMenuItem
            this.toolStripMenuItem.Name = "toolStripMenuItem";
            this.toolStripMenuItem.Size = new System.Drawing.Size(32, 19);

            // progressBarDownload
            this.progressBarDownload.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.progressBarDownload.Location = new System.Drawing.Point(416, 0);
            this.progressBarDownload.Name = "progressBarDownload";
            this.progressBarDownload.Size = new System.Drawing.Size(181, 6);
            this.progressBarDownload.TabIndex = 1;
            this.progressBarDownload.TabStop = false;

            // exportReportButton
            this.exportReportButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.exportReportButton.Enabled = false;
            this.exportReportButton.Location = new System.Drawing.Point(524, 8);
            this.exportReportButton.Name = "exportReportButton";
            this.exportReportButton.Size = new System.Drawing.Size(75, 23);
            this.exportReportButton.TabIndex = 6;
            this.exportReportButton.Text = "Analyze";
            this.exportReportButton.UseVisualStyleBackColor = true;
            this.exportReportButton.Click += new System.EventHandler(this.ExportAnalysisReportButtonClickHandler);

            // createGlobalAclReportButton
            this.createGlobalAclReportButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.createGlobalAclReportButton.AutoSize = true;
            this.createGlobalAclReportButton.Location = new System.Drawing.Point(392, 5);
            this.createGlobalAclReportButton.Name = "createGlobalAclReportButton";
            this.createGlobalAclReportButton.Size = new System.Drawing.Size(126, 26);
            this.createGlobalAclReportButton.TabIndex = 7;
            this.createGlobalAclReportButton.Text = "GlobalAcl Report";
            this.createGlobalAclReportButton.UseVisualStyleBackColor = true;
            this.createGlobalAclReportButton.Click += new System.EventHandler(this.createGlobalAclReportButton_Click);

            // progressBarTreeView
            this.progressBarTreeView.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.progressBarTreeView.Location = new System.Drawing.Point(9, 416);
            this.progressBarTreeView.MarqueeAnimationSpeed = 30;
            this.progressBarTreeView.Name = "progressBarTreeView";
            this.progressBarTreeView.Size = new System.Drawing.Size(589, 7);
            this.progressBarTreeView.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBarTreeView.TabIndex = 8;
            this.progressBarTreeView.Visible = false;

            // SearchLabel
            this.SearchLabel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.SearchLabel.AutoSize = true;
            this.SearchLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
            this.SearchLabel.Location = new System.Drawing.Point(237, 396);
            this.SearchLabel.Name = "SearchLabel";
            this.SearchLabel.Size = new System.Drawing.Size(64, 15);
            this.SearchLabel.TabIndex = 9;
            this.SearchLabel.Text = "Loading...";
            this.SearchLabel.Visible = false;

            // WizardPanelFolders
            this.ClientSize = new System.Drawing.Size(610, 431);
            this.ContextMenuStrip = this.contextMenuStrip;
            this.Controls.Add(this.SearchLabel);
            this.Controls.Add(this.progressBarTreeView);
            this.Controls.Add(this.progressBarDownload);
            this.Controls.Add(this.createGlobalAclReportButton);
            this.Controls.Add(this.exportReportButton);
            this.Controls.Add(this.lblSelectedCount);
            this.Controls.Add(this.lblSelectedFoldersCaption);
            this.Controls.Add(this.cbInSubfolders);
            this.Controls.Add(this.lblSelectedFolder);
            this.Controls.Add(this.treeView);
            this.Location = new System.Drawing.Point(8, 32);
            this.Name = "WizardPanelFolders";
            this.Text = "Folders";
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #region Delegates

        /// <summary>
        /// Delegate RootFoldersLoadedEventHandler
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        public delegate void RootFoldersLoadedEventHandler(object sender);

        /// <summary>
        /// The FN expander for tree view.
        /// </summary>
        /// <param name="folders">
        /// The folders.
        /// </param>
        /// <param name="folder">
        /// The folder.
        /// </param>
        private delegate void FnExpanderForTreeView(Folder[] folders, Folder folder);

        /// <summary>
        /// The fn.
        /// </summary>
        /// <param name="folder">
        /// The folder.
        /// </param>
        /// <param name="reverse">
        /// The reverse.
        /// </param>
        private delegate void Fn(Folder folder, bool reverse);

        #endregion

        #region Nested Types

        /// <summary>
        /// The status image shown in the status strip.
        /// </summary>
        private enum LabelStatus
        {
            /// <summary>
            /// The integer values double as indexes into statusImageList in StatusIconLabelPaint,
            /// so the order of the values must match the order of the images.
            /// </summary>
            Busy = 0,
            Blinking = 1,
            Idle = 2,
            BlinkingAlternate = 3,
        }

        #endregion
    }
}
