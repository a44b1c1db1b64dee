/*
 * Builds a modal chooser in which the user ticks domains and membership providers to read, shown
 * as top-level nodes of a checkbox tree view whose tags are ADData, TrustedDomainInfo or
 * MembershipProvider objects. The constructor restores nodes from an earlier session and marks
 * which trusted domains the reader still has cached. Update List clears the tree and starts two
 * background workers, one for domains and one for providers; each completion handler fills the
 * tree on the UI thread and sets its own flag, and only when both flags are set are Update and
 * Delete enabled again. OK copies the checked top-level nodes into the public selection fields and
 * stores the whole tree, serialized, Base64-encoded and encrypted, in Options.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.MessageBoxes;
using Talnelio.Common.SPS2007Handler;

namespace Talnelio.DE2.SPS2003.Wizards
{
    public class DomainChooserForm : Form
    {
        /// <summary>
        /// Lets the domain worker's completion handler run LoadDomains on the UI thread through
        /// Invoke when it is not already there.
        /// </summary>
        private delegate void LoadDomainsDelegate(List<ADData> domains);
        /// <summary>
        /// Set only by the parameterized constructor; turns ADData objects into tree nodes in
        /// LoadDomains and when an ADData node is expanded.
        /// </summary>
        private readonly ADGuiManager _guiManager;
        /// <summary>
        /// Supplies cached-domain lookups, the trusted-domain list, membership providers, virtual
        /// servers and resolved domain names; the parameterless constructor leaves it null.
        /// </summary>
        private readonly SPSReader _reader;
        /// <summary>
        /// Written on the worker thread by GetDomains and read by LoadDomains once the domain
        /// worker completes, so it is only valid after that handoff.
        /// </summary>
        private List<ADData> _domains = new List<ADData>();
        
        /// <summary>
        /// Domains selected by user to be read. 
        /// </summary>
        public ADData[] DomainsToRead = Talnelio.Common.Collection.EmptyArray<ADData>.Instance;
        
        /// <summary>
        /// Membership providers selected by the user for reading. 
        /// </summary>
        public string[] MembershipProvidersToRead = Talnelio.Common.Collection.EmptyArray<string>.Instance;

        /// <summary>
        /// Receives the checked trusted domains on OK, loses entries when their nodes are deleted,
        /// and is cleared in place by DeleteAllDomainInfo, which also empties any outside reference
        /// to the same list.
        /// </summary>
        public List<TrustedDomainInfo> DomainList = new List<TrustedDomainInfo>(0);
        /// <summary>
        /// Domains passed in by the caller; their names decide which new nodes start checked, and
        /// the ones marked Custom are appended to the tree by LoadDomains.
        /// </summary>
        private readonly List<ADData> _existingDomains = new List<ADData>();
        /// <summary>
        /// Main domain: passed as the domain worker's argument, and nodes with this name start
        /// checked, compared case-insensitively in LoadDomains but exactly when ADData children are
        /// expanded.
        /// </summary>
        private readonly string _domainName = string.Empty;
        private delegate void SetScanningStatusDelegate();
        private const string SCANNING_MSG = "Scanning target Active Directory Domains and Membership Providers.\r\nThis might take several minutes. Please wait...";
        private const string COMPLETED_MSG = "Finished scanning target Active Directory Domains and Membership Providers.";
        /// <summary>
        /// Appended to node text for domains needing credentials; GetDomainCredentials strips it
        /// again once credentials are entered.
        /// </summary>
        private const string CREDENTIAL_REQUIRED_STR = " (Credentials Required)";
        /// <summary>
        /// Each worker's completion path sets its own flag; whichever finishes second sees both
        /// true and re-enables Update and Delete. buttonUpdate_Click resets both before starting
        /// the workers.
        /// </summary>
        private bool EnumDomainsCompleted = false;
        private bool EnumMembershipProvidersCompleted = false;
        /// <summary>
        /// Trusted domains from the last list-provider scan; DomainAlreadyAdded compares names
        /// against it case-insensitively.
        /// </summary>
        private List<TrustedDomain> _domainResponseList = new List<TrustedDomain>();

        /// <summary>
        /// Owns the context menu and image list, and is disposed in Dispose.
        /// </summary>
        private IContainer components;
        private Button buttonCancel;
        private Button buttonOK;
        private GroupBox groupBoxDomains;
        private TreeView treeViewDomains;
        private Button buttonRemoveCache;
        private BackgroundWorker backgroundWorkerEnumDomains;
        private BackgroundWorker backgroundWorkerEnumMembershipProviders;
        private ImageList imageList1;
        private GroupBox groupBoxStatus;
        private Panel panelStatus;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem addDomainToolStripMenuItem;
        private TextBox txtStatus;
        private Button buttonUpdate;
        private Button buttonAddDomain;
        private Button buttonDeleteDomain;

        /// <summary>
        /// Only builds the controls; every other field keeps its initializer value.
        /// </summary>
        public DomainChooserForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the form from the caller's state. previouslyReadDomains are top-level nodes from
        /// an earlier session; before they are added, the reader is asked which trusted domains
        /// among them are still cached, and each such node's text, colour and flags are brought in
        /// line with that answer.
        /// </summary>
        public DomainChooserForm(IEnumerable<ADData> existingDomains, string[] membershipProviders, string domainName, 
            SPSReader reader, TreeNode[] previouslyReadDomains)
            : this()
        {
            if (existingDomains != null)
            {
                _existingDomains.AddRange(existingDomains);
            }
            // Replaces the empty default with the caller's array, which may be null; later readers
            // of this field check for null.
            MembershipProvidersToRead = membershipProviders;
            _domainName = domainName;
            _guiManager = new ADGuiManager();
            _reader = reader;
            if (previouslyReadDomains != null)
            {
                // Only trusted-domain nodes take part in the cache lookup; ADData and provider
                // nodes are added without change.
                var domainsList = previouslyReadDomains.Where(x => x.Tag is TrustedDomainInfo)
                    .Select(x => (x.Tag as TrustedDomainInfo).DomainName).ToArray();
                if (domainsList.Length > 0)
                {
                    string[] cachedDomains = null;
                    // If the lookup throws, cachedDomains stays null and every node is added
                    // exactly as passed in.
                    try
                    {
                        cachedDomains = reader.GetCachedDomainsList(domainsList);
                    }
                    catch
                    {
                    }
                    if (cachedDomains != null)
                    {
                        foreach (var curNode in previouslyReadDomains)
                        {
                            if (curNode.Tag is TrustedDomainInfo)
                            {
                                var info = curNode.Tag as TrustedDomainInfo;
                                // Example: the reader reports {"A"}. Node "A" becomes red "A
                                // (Cached)" with IsCached true and RemoveCache false. Node "B"
                                // without CredentialRequired loses any " (Cached)" suffix and
                                // takes the tree's colour; a credential-required "B" keeps its
                                // text and flags.
                                if (cachedDomains.Contains(info.DomainName))
                                {
                                    curNode.ForeColor = Color.Red;
                                    curNode.Text = info.DomainName + " (Cached)";
                                    info.IsCached = true;
                                    info.RemoveCache = false;
                                }
                                if (!cachedDomains.Contains(info.DomainName) && !info.CredentialRequired)
                                {
                                    info.IsCached = false;
                                    curNode.ForeColor = treeViewDomains.ForeColor;
                                    curNode.Text = curNode.Text.Replace(" (Cached)", "");
                                }
                            }
                        }
                    }
                }
                // The restored nodes are added whether or not the cache lookup succeeded.
                treeViewDomains.Nodes.AddRange(previouslyReadDomains);                
            }
        }

        private void DomainChooserForm_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Only top-level nodes are examined, since GetCheckedItems does not descend into children.
        /// The button's DialogResult is OK, so the dialog closes after this handler.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            var checkedNodes = GetCheckedItems(treeViewDomains.Nodes);
            var domains = new List<ADData>();
            var membershipProviders = new List<string>();
            var trustedDomainsList = new List<TrustedDomainInfo>();
            foreach (var curCheckedNode in checkedNodes)
            {
                if (curCheckedNode.Tag is ADData)
                {
                    domains.Add(curCheckedNode.Tag as ADData);
                }
                else if (curCheckedNode.Tag is MembershipProvider)
                {
                    membershipProviders.Add(((MembershipProvider)curCheckedNode.Tag).Name);
                }
                else if (curCheckedNode.Tag is TrustedDomainInfo)
                {
                    trustedDomainsList.Add((TrustedDomainInfo)curCheckedNode.Tag);
                }
            }
            DomainsToRead = domains.ToArray();
            MembershipProvidersToRead = membershipProviders.ToArray();
            DomainList = trustedDomainsList;
            // Saves every top-level node, checked or not, so the next session can restore the
            // whole list.
            SaveUserSelection();
            // Clears a wait cursor that a scan may have left on.
            Application.UseWaitCursor = false;
        }

        /// <summary>
        /// Turns the top-level nodes into a binary blob, Base64-encodes it, encrypts that text and
        /// stores it as an option. Any failure is only logged, so OK still completes.
        /// </summary>
        private void SaveUserSelection()
        {
            try
            {
                List<TreeNode> nodes = treeViewDomains.Nodes.Cast<TreeNode>().ToList<TreeNode>();
                byte[] binaryData = Utils.SerializeBinary(nodes);
                string data = Convert.ToBase64String(binaryData);
                string encryptedData = Utils.Encrypt(data);
                Options.OptionPreviouslyReadDomainInfo = encryptedData;
            }
            catch (Exception exception)
            {
                Log.WriteLine((object)LogLevel.Error, "Failed saving selected domain information)", exception);
            }
        }

        /// <summary>
        /// The button's DialogResult is Cancel, so the public selection fields keep their current
        /// values.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Application.UseWaitCursor = false;
        }

        /// <summary>
        /// Works only on a selected node whose text contains " (Cached)". Trusted-domain nodes are
        /// only re-flagged here, while for ADData nodes the on-disk cache file is deleted.
        /// </summary>
        private void buttonRemoveCache_Click(object sender, EventArgs e)
        {

            if ((treeViewDomains.SelectedNode == null)
                || !treeViewDomains.SelectedNode.Text.Contains(" (Cached)"))
            {
                return;
            }
            TrustedDomainInfo domainInfo = treeViewDomains.SelectedNode.Tag as TrustedDomainInfo;
            if (domainInfo != null)
            {
                TreeNode node = treeViewDomains.SelectedNode;
                // Worked out before any change: credentials are still needed when the domain
                // requires them and the user name or password is empty.
                bool needsCredentials = (domainInfo.CredentialRequired && (string.IsNullOrEmpty(domainInfo.UserName) || string.IsNullOrEmpty(domainInfo.Password)));
                
                string msgString = "";
                // Colour is reset first; only the credentials case below sets it again.
                treeViewDomains.SelectedNode.ForeColor = treeViewDomains.ForeColor;
                if (domainInfo.IsCached)
                {
                    // Example: "CORP (Cached)" requiring credentials, none entered, becomes
                    // BlueViolet "CORP (Credentials Required)" with IsCached false; without that
                    // need the text becomes "CORP" in the default colour.
                    domainInfo.RemoveCache = true;
                    if (needsCredentials)
                    {
                        msgString = CREDENTIAL_REQUIRED_STR;
                        domainInfo.IsCached = false;
                        treeViewDomains.SelectedNode.ForeColor = Color.BlueViolet;
                    }
                }
                treeViewDomains.SelectedNode.Text = treeViewDomains.SelectedNode.Text.Replace(" (Cached)", msgString);
                // A ticked node that now needs credentials prompts at once; cancelling the prompt
                // unticks it.
                if ((node.Checked) && needsCredentials)
                {
                    if (!this.GetDomainCredentials(domainInfo, node))
                    {
                        node.Checked = false;
                    }
                }
                return;
            }
            // For ADData nodes only red (cached) ones are handled.
            ADData data = treeViewDomains.SelectedNode.Tag as ADData;
            if ((data == null) || (treeViewDomains.SelectedNode.ForeColor != Color.Red))
            {
                return;
            }
            try
            {
                // Example: name "corp" gives the file "ADCache_CORP" under the cache path. Any
                // exception is swallowed, leaving the node red and its text unchanged.
                string name = data["name"].ToUpper();
                string cacheFileName = Path.Combine(Utils.GetADCachePath(), "ADCache_" + name);
                if (File.Exists(cacheFileName))
                {
                    File.Delete(cacheFileName);
                }
                treeViewDomains.SelectedNode.ForeColor = treeViewDomains.ForeColor;
                treeViewDomains.SelectedNode.Text = treeViewDomains.SelectedNode.Text.Replace(" (Cached)", "");
            }
            catch { }
        }

        /// <summary>
        /// Lazily fills an ADData node on first expansion. Its first child's text "dummy" marks it
        /// as not loaded yet; that child is replaced by nodes for the real children.
        /// </summary>
        private void treeView1_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            if (!(e.Node.Tag is ADData))
            {
                return;
            }

            // After the marker is removed, later expansions skip loading.
            if (e.Node.Nodes[0].Text == "dummy")
            {
                Cursor = Cursors.WaitCursor;

                // remove dummy node
                e.Node.Nodes[0].Remove();

                List<ADData> children = (e.Node.Tag as ADData).Children;
                if (children != null)
                {
                    foreach (ADData child in children)
                    {
                        TreeNode node = _guiManager.GetNode(child);

                        // Nodes already top-level or already placed in any tree are not added
                        // again.
                        if (node != null && !treeViewDomains.Nodes.Contains(node) && node.TreeView == null)
                        {
                            e.Node.Nodes.Add(node);
                            // Starts checked when the child is an existing domain or exactly
                            // matches the main domain name.
                            node.Checked = AppearsInExistingDomains(child.Name) || child.Name == _domainName;
                        }
                    }
                }
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Runs before a check state changes. Only checking, not unchecking, an uncached trusted
        /// domain that requires credentials and lacks a user name or password opens the credentials
        /// prompt; cancelling the prompt cancels the check.
        /// </summary>
        private void treeViewDomains_BeforeCheck(object sender, TreeViewCancelEventArgs e)
        {
            TreeNode node = e.Node;
            if ((node.Tag is TrustedDomainInfo))
            {
                TrustedDomainInfo info = (TrustedDomainInfo)node.Tag;
                if (!node.Checked && info.CredentialRequired && !info.IsCached && ((string.IsNullOrEmpty(info.UserName) || (string.IsNullOrEmpty(info.Password)))))
                {
                    if (!this.GetDomainCredentials(info, node))
                    {
                        e.Cancel = true;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the credentials dialog seeded with the domain name. On OK copies the domain name,
        /// which the user may have changed, plus user name and password into domainInfo, strips the
        /// credentials suffix from the node and makes it black. Any other dialog result returns
        /// false and changes nothing. AddDomain calls it with a blank info object and a fresh node.
        /// </summary>
        private bool GetDomainCredentials(TrustedDomainInfo domainInfo, TreeNode node)
        {
            using (EnterDomainCredentialsForm form = new EnterDomainCredentialsForm(domainInfo.DomainName, _reader))
            {
                if (form.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
                domainInfo.DomainName = form.DomainName;
                domainInfo.UserName = form.UserName;
                domainInfo.Password = form.Password;
                node.Text = node.Text.Replace(CREDENTIAL_REQUIRED_STR, "").Trim();
                node.ForeColor = Color.Black;
                return true;
            }
        }

        /// <summary>
        /// Returns the checked nodes directly in the collection, without children; null gives an
        /// empty list.
        /// </summary>
        public List<TreeNode> GetCheckedItems(TreeNodeCollection nodes)
        {
            if (nodes == null)
            {
                return new List<TreeNode>(0);
            }
            return nodes.Cast<TreeNode>().Where<TreeNode>(ctn => ctn.Checked).ToList();
        }

        /// <summary>
        /// Runs on the UI thread after domain enumeration. Adds one top-level node per enumerated
        /// domain, then appends custom existing domains not yet shown. The wait cursor is cleared
        /// in finally even when a domain object is not found.
        /// </summary>
        private void LoadDomains(List<ADData> domains)
        {
            try
            {
                txtStatus.Text = COMPLETED_MSG;
                foreach (ADData domain in domains)
                {
                    TreeNode node = _guiManager.GetNode(domain);
                    if (node != null && !treeViewDomains.Nodes.Contains(node) && node.TreeView == null)
                    {
                        treeViewDomains.Nodes.Add(node);
                        // Checked when the domain was passed in as existing or equals the main
                        // domain, ignoring case.
                        node.Checked = AppearsInExistingDomains(domain.Name) || string.Compare(domain.Name, _domainName, true) == 0;
                        node.ImageKey = "Domain";
                    }
                }

                // Custom existing domains appear even if enumeration did not return them.
                foreach (ADData data in _existingDomains)
                {
                    if (data.Custom)
                    {
                        TreeNode node = _guiManager.GetNode(data);
                        if (node != null && !treeViewDomains.Nodes.Contains(node) && node.TreeView == null)
                        {
                            this.treeViewDomains.Nodes.Add(node);
                            node.Checked = AppearsInExistingDomains(data.Name) || string.Compare(data.Name, this._domainName, true) == 0;
                            node.ImageKey = "Domain";
                            node.SelectedImageKey = "Domain";
                        }
                    }
                }
            }
            catch (System.DirectoryServices.ActiveDirectory.ActiveDirectoryObjectNotFoundException)
            {
                MessageBoxManager.Instance.Show(this, string.Format("Failed to connect to domain '{0}'", this._domainName), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            finally
            {
                Application.UseWaitCursor = false;
            }
        }

        /// <summary>
        /// Called on the worker thread from DoWork; SetScanningStatus marshals its UI update
        /// itself. The result goes into _domains, not e.Result.
        /// </summary>
        public void GetDomains(string mainDomain)
        {
            Application.UseWaitCursor = true;
            SetScanningStatus();
            _domains = ADData.EnumerateDomains(mainDomain);
        }

        /// <summary>
        /// Exact, case-sensitive match against the names of the domains passed in.
        /// </summary>
        public bool AppearsInExistingDomains(string name)
        {
            return _existingDomains.Any(data => name == data.Name);
        }

        /// <summary>
        /// Runs on the worker thread. For the four migration info-store types the domains come from
        /// the reader's list provider and reach the completion handler through e.Result, with their
        /// list kept for duplicate checks; for any other type the main domain is enumerated
        /// instead.
        /// </summary>
        private void backgroundWorkerEnumDomains_DoWork(object sender, DoWorkEventArgs e)
        {
            if ((this._reader.InfoStore.InfoStoreType == InfoStoreType.SharePoint2007Migration) || 
                (this._reader.InfoStore.InfoStoreType == InfoStoreType.SharePoint2010Migration) || 
                (this._reader.InfoStore.InfoStoreType == InfoStoreType.SharePoint2013Migration) ||
                (this._reader.InfoStore.InfoStoreType == InfoStoreType.SharePoint2016Migration))
            {
                Application.UseWaitCursor = true;
                SetScanningStatus();
                try
                {
                    e.Result = _reader.DomainListProvider();
                    _domainResponseList = this._reader.DomainListProvider().DomainList.ToList();
                }
                catch (System.NullReferenceException)
                {
                    // A NullReferenceException is caught here, so e.Result stays unset and the
                    // completion handler also reports failure. The UI updates are marshalled, and
                    // this path itself marks enumeration as done and re-enables the buttons.
                    Talnelio.Common.Log.WriteLine(Talnelio.Common.LogLevel.Warning, this, "Could not retrive list of trusted domains using Remote Service.\r\n                          Please ensure that the domain controllers are operational, and that \r\n                          the user running the Remote service has permissions to read the domains");
                                        
                    if (txtStatus.InvokeRequired)
                        txtStatus.Invoke(new MethodInvoker(delegate { txtStatus.Text = "Failed scanning target Active Directory domains. Please review logs for more detail."; }));
                    if (buttonDeleteDomain.InvokeRequired)
                        buttonDeleteDomain.Invoke(new MethodInvoker(delegate { buttonDeleteDomain.Enabled = true; }));
                    if (buttonUpdate.InvokeRequired)
                        buttonUpdate.Invoke(new MethodInvoker(delegate { buttonUpdate.Enabled = true; }));
                    this.EnumDomainsCompleted = true;
                }

            }
            else
            {
                // The argument is the _domainName passed to RunWorkerAsync.
                GetDomains(e.Argument.ToString());
            }
        }

        /// <summary>
        /// Re-invokes itself on the UI thread when called from a worker, then shows the scanning
        /// message.
        /// </summary>
        private void SetScanningStatus()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new SetScanningStatusDelegate(this.SetScanningStatus));
                return;
            }
            txtStatus.Text = SCANNING_MSG;
        }

        /// <summary>
        /// Runs on the UI thread. For migration stores, each returned trusted domain becomes a
        /// top-level node, and the status shows the completed message, a failure line or the
        /// per-domain messages. Other store types either show the error or pass _domains to
        /// LoadDomains.
        /// </summary>
        private void backgroundWorkerEnumDomains_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if ((this._reader.InfoStore.InfoStoreType == InfoStoreType.SharePoint2007Migration) || 
                (this._reader.InfoStore.InfoStoreType == InfoStoreType.SharePoint2010Migration) ||
                (this._reader.InfoStore.InfoStoreType == InfoStoreType.SharePoint2013Migration) ||
                (this._reader.InfoStore.InfoStoreType == InfoStoreType.SharePoint2016Migration))
            {
                Application.UseWaitCursor = false;
                StringBuilder builder = new StringBuilder();
                builder.AppendLine(COMPLETED_MSG);
                if (e.Error != null)
                {
                    Log.WriteLine((object)LogLevel.Error, "Failed scanning target Active Directory domains", e.Error);
                }
                ReadDomainListResponse domainListProvider = e.Error == null ? e.Result as ReadDomainListResponse : null;
                if (domainListProvider == null)
                {
                    builder.AppendLine("Failed scanning target Active Directory domains. Please review logs for more detail.");
                    txtStatus.Text = builder.ToString();
                    // This early return leaves EnumDomainsCompleted and the buttons as they are.
                    return;
                }
                IEnumerable<TrustedDomain> domainsList = domainListProvider.DomainList;
                if (domainsList != null)
                {
                    foreach (TrustedDomain info in domainsList)
                    {
                        TreeNode node = new TreeNode() { Text = info.Name };
                        // Cached wins over credentials: a cached domain becomes red "X (Cached)";
                        // otherwise a password-protected one becomes BlueViolet "X (Credentials
                        // Required)".
                        if (info.IsCached)
                        {
                            node.Text = node.Text + " (Cached)";
                            node.ForeColor = Color.Red;
                        }
                        else if (info.PasswordRequiredForAccess)
                        {
                            node.Text = node.Text + CREDENTIAL_REQUIRED_STR;
                            node.ForeColor = Color.BlueViolet;
                        }
                        TrustedDomainInfo tag = new TrustedDomainInfo() { DomainName = info.Name, IsCached = info.IsCached, CredentialRequired = info.PasswordRequiredForAccess };
                        node.Tag = tag;
                        treeViewDomains.Nodes.Add(node);
                    }
                }
                // Any non-empty message a domain carries is added to the status text after the
                // completed line.
                foreach (TrustedDomain info2 in domainListProvider.DomainList)
                {
                    if (!string.IsNullOrEmpty(info2.Message))
                    {
                        builder.AppendLine(info2.Message);
                    }
                }
                txtStatus.Text = builder.ToString();
            }
            else if (e.Error != null)
            {
                Log.WriteLine((object)LogLevel.Error, "Failed scanning target Active Directory domains", e.Error);
                Application.UseWaitCursor = false;
                txtStatus.Text = "Failed scanning target Active Directory domains. Please review logs for more detail.";
            }
            else if (this.InvokeRequired)
            {
                Invoke(new LoadDomainsDelegate(LoadDomains), new object[] { _domains });
            }
            else
            {
                LoadDomains(this._domains);
            }
            // Whichever worker finishes second re-enables Update and Delete.
            EnumDomainsCompleted = true;
            if ((EnumDomainsCompleted) && (EnumMembershipProvidersCompleted))
            {
                buttonUpdate.Enabled = true;
                buttonDeleteDomain.Enabled = true;
            }
        }

        /// <summary>
        /// Both the context menu item and the Add Domain button lead to AddDomain.
        /// </summary>
        private void addDomainToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AddDomain();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            AddDomain();
        }

        /// <summary>
        /// Prompts for a domain and credentials, rejects duplicates, then adds an unchecked
        /// top-level trusted-domain node. CredentialRequired is false because credentials were
        /// entered with the domain.
        /// </summary>
        private void AddDomain()
        {
            TrustedDomainInfo item = new TrustedDomainInfo();
            TreeNode node = new TreeNode();
            if (!GetDomainCredentials(item,node))
            {
                return;
            }
            if (DomainAlreadyAdded(item))
            {
                // Shows the message identified by "DomainAlreadyAdded", passing the domain name.
                MessageBoxManager.Instance.Show(this, "DomainAlreadyAdded", item.DomainName);
                return;
            }
            item.IsCached = false;
            item.RemoveCache = false;
            item.CredentialRequired = false;
            node.Text = item.DomainName;
            node.Tag = item;
            treeViewDomains.Nodes.Add(node);
        }

        private void backgroundWorkerEnumMembershipProviders_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread; the providers reach the completion handler through
            // e.Result.
            e.Result = this._reader.GetMembershipProviders();
        }

        /// <summary>
        /// Sets its flag first so the early-return path can still re-enable the buttons once domain
        /// enumeration is done too. Adds only providers whose web application is among the reader's
        /// virtual servers.
        /// </summary>
        private void backgroundWorkerEnumMembershipProviders_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            EnumMembershipProvidersCompleted = true;
            if (e.Error != null)
            {
                Log.WriteLine((object)LogLevel.Error, "Failed reading membership providers", e.Error);
            }
            IEnumerable<MembershipProvider> enumerable = e.Error == null ? e.Result as IEnumerable<MembershipProvider> : null;
            if (enumerable == null)
            {
                if ((EnumDomainsCompleted) && (EnumMembershipProvidersCompleted))
                {
                    buttonUpdate.Enabled = true;
                    buttonDeleteDomain.Enabled = true;
                }
                return;
            }

            foreach (MembershipProvider provider in enumerable)
            {
                if (IsSelectedWebApp(provider.WebApplicationId))
                {
                    TreeNode item = new TreeNode();
                    // Example: provider "FBA" on web application "Portal" shows as "FBA (Portal)";
                    // it starts checked when "FBA" is in MembershipProvidersToRead.
                    item.Text = string.Format("{0} ({1})", provider.Name, provider.WebApplication);
                    item.Tag = provider;
                    item.ImageKey = "Provider";
                    item.SelectedImageKey = "Provider";

                    if (MembershipProvidersToRead != null && Array.IndexOf(MembershipProvidersToRead, provider.Name) >= 0)
                    {
                        item.Checked = true;
                    }
                    treeViewDomains.Nodes.Add(item);
                }
            }

            if ((EnumDomainsCompleted) && (EnumMembershipProvidersCompleted))
            {
                buttonUpdate.Enabled = true;
                buttonDeleteDomain.Enabled = true;
            }
        }

        /// <summary>
        /// True only when the reader has virtual servers and one of them has this id.
        /// </summary>
        private bool IsSelectedWebApp(Guid webAppId)
        {
            if (_reader.VirtualServers == null)
            {
                return false;
            }
            return _reader.VirtualServers.GetVirtualServeById(webAppId) != null;
        }

        /// <summary>
        /// Disables Update and Delete until both workers report back, clears the tree and
        /// selections, then starts the workers. The provider worker starts only when a reader
        /// exists. Exceptions from starting, such as a worker still busy, are ignored.
        /// </summary>
        private void buttonUpdate_Click(object sender, EventArgs e)
        {
            buttonUpdate.Enabled = false;
            buttonDeleteDomain.Enabled = false;
            EnumDomainsCompleted = false;
            EnumMembershipProvidersCompleted = false;
            DeleteAllDomainInfo();
            try
            {
                backgroundWorkerEnumDomains.RunWorkerAsync(_domainName);
                if (_reader != null)
                {
                    backgroundWorkerEnumMembershipProviders.RunWorkerAsync();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Array.Resize assigns new empty arrays to the fields, while arrays handed out earlier
        /// have their elements cleared to null.
        /// </summary>
        private void DeleteAllDomainInfo()
        {
            treeViewDomains.Nodes.Clear();
            if (DomainsToRead != null)
            {
                Array.Clear(DomainsToRead, 0, DomainsToRead.Length);
                Array.Resize<ADData>(ref DomainsToRead, 0);
            }
            if (MembershipProvidersToRead != null)
            {
                Array.Clear(MembershipProvidersToRead, 0, MembershipProvidersToRead.Length);
                Array.Resize<string>(ref MembershipProvidersToRead, 0);
            }
            if (DomainList != null)
            {
                DomainList.Clear();
            }
        }

        /// <summary>
        /// Resolves the new domain's name through the reader using its credentials. An empty result
        /// counts as a duplicate, so AddDomain rejects it. A match against the last scan ignores
        /// case; a match against an existing trusted-domain node, whose own name is also resolved,
        /// is exact. Provider and ADData nodes are skipped.
        /// </summary>
        private bool DomainAlreadyAdded(TrustedDomainInfo item)
        {
            if (treeViewDomains == null)
            {
                return false;
            }
            string itemValidDomainName = this._reader.GetValidNameForDomain(item.DomainName, item.UserName, item.Password);
            if (string.IsNullOrEmpty(itemValidDomainName))
            {
                return true;
            }
            if (_domainResponseList.Any(x => x.Name.ToUpper() == itemValidDomainName.ToUpper()))
            {
                return true;
            }
            bool retval = false;
            foreach (TreeNode node in treeViewDomains.Nodes)
            {
                if (!(node.Tag is MembershipProvider))
                {
                    TrustedDomainInfo machedItem = node.Tag as TrustedDomainInfo;
                    if (machedItem == null)
                    {
                        continue;
                    }
                    // One reader call per trusted-domain node; the loop does not stop at the first
                    // match.
                    string validName = this._reader.GetValidNameForDomain(machedItem.DomainName, machedItem.UserName, machedItem.Password);
                    if (itemValidDomainName == validName || itemValidDomainName == machedItem.DomainName)
                    {
                        retval = true;
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// After confirmation, removes every checked top-level node and drops its entry from the
        /// selection it belongs to. ADData entries are matched by reference and trusted domains are
        /// removed from DomainList.
        /// </summary>
        private void buttonDeleteDomain_Click(object sender, EventArgs e)
        {
            var selectedItems = GetCheckedItems(treeViewDomains.Nodes);
            if ((selectedItems == null) || (selectedItems.Count == 0))
            {
                return;
            }
            if ((selectedItems.Count > 0) && (MessageBoxManager.Instance.Show(this, "ConfirmDeleteDomains", new object[0]) == DialogResult.No))
            {
                return;
            }
            foreach (TreeNode nodeToDelete in selectedItems)
            {
                treeViewDomains.Nodes.Remove(nodeToDelete);
                if ((nodeToDelete.Tag is ADData) && ((DomainsToRead != null) && DomainsToRead.Any<ADData>()))
                {
                    List<ADData> list = DomainsToRead.ToList<ADData>();
                    // The index is valid in the list because the list was copied from this same
                    // array.
                    int domainIndex = Array.FindIndex<ADData>(DomainsToRead, x => x == nodeToDelete.Tag);
                    if (domainIndex >= 0)
                    {
                        list.RemoveAt(domainIndex);
                    }
                    DomainsToRead = list.ToArray();
                }
                else if ((nodeToDelete.Tag is MembershipProvider) && ((MembershipProvidersToRead != null) && MembershipProvidersToRead.Any<string>()))
                {
                    List<string> providers = MembershipProvidersToRead.ToList<string>();
                    // Providers match by name first, then by node text; for "FBA (Portal)" the
                    // name "FBA" is what usually matches.
                    int providerIndex = Array.FindIndex<string>(MembershipProvidersToRead, x => x == ((MembershipProvider)nodeToDelete.Tag).Name);
                    if (providerIndex < 0)
                    {
                        providerIndex = Array.FindIndex<string>(MembershipProvidersToRead, x => x == nodeToDelete.Text);
                    }
                    if (providerIndex >= 0)
                    {
                        providers.RemoveAt(providerIndex);
                    }
                    MembershipProvidersToRead = providers.ToArray();
                }
                else if ((nodeToDelete.Tag is TrustedDomainInfo) && (DomainList != null))
                {
                    DomainList.Remove((TrustedDomainInfo)nodeToDelete.Tag);
                }
            }
        }

        /// <summary>
        /// Disposes the container-owned components, then lets the base form dispose its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: OK and Cancel carry dialog results and there is no control box, so
        /// those buttons close the dialog. The tree has checkboxes, an Add Domain context menu and
        /// the image keys "Domain" and "Provider" used by nodes. Its check and expand events and
        /// both workers' events are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DomainChooserForm));
            this.buttonCancel = new Button();
            this.buttonOK = new Button();
            this.groupBoxDomains = new GroupBox();
            this.buttonDeleteDomain = new Button();
            this.buttonUpdate = new Button();
            this.buttonAddDomain = new Button();
            this.treeViewDomains = new TreeView();
            this.contextMenuStrip1 = new ContextMenuStrip(this.components);
            this.addDomainToolStripMenuItem = new ToolStripMenuItem();
            this.imageList1 = new ImageList(this.components);
            this.buttonRemoveCache = new Button();
            this.backgroundWorkerEnumDomains = new BackgroundWorker();
            this.backgroundWorkerEnumMembershipProviders = new BackgroundWorker();
            this.groupBoxStatus = new GroupBox();
            this.panelStatus = new Panel();
            this.txtStatus = new TextBox();
            this.groupBoxDomains.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.groupBoxStatus.SuspendLayout();
            this.panelStatus.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(318, 377);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(221, 377);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.TabIndex = 0;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            // 
            // groupBoxDomains
            // 
            this.groupBoxDomains.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.groupBoxDomains.Controls.Add(this.buttonDeleteDomain);
            this.groupBoxDomains.Controls.Add(this.buttonUpdate);
            this.groupBoxDomains.Controls.Add(this.buttonAddDomain);
            this.groupBoxDomains.Controls.Add(this.treeViewDomains);
            this.groupBoxDomains.Controls.Add(this.buttonRemoveCache);
            this.groupBoxDomains.Location = new Point(4, 8);
            this.groupBoxDomains.Name = "groupBoxDomains";
            this.groupBoxDomains.Size = new Size(389, 257);
            this.groupBoxDomains.TabIndex = 1;
            this.groupBoxDomains.TabStop = false;
            this.groupBoxDomains.Text = "Domains && Membership Providers";
            // 
            // buttonDeleteDomain
            // 
            this.buttonDeleteDomain.Location = new Point(281, 199);
            this.buttonDeleteDomain.Name = "buttonDeleteDomain";
            this.buttonDeleteDomain.Size = new Size(100, 23);
            this.buttonDeleteDomain.TabIndex = 6;
            this.buttonDeleteDomain.Text = "Delete Domain(s)";
            this.buttonDeleteDomain.UseVisualStyleBackColor = true;
            this.buttonDeleteDomain.Click += new EventHandler(this.buttonDeleteDomain_Click);
            // 
            // buttonUpdate
            // 
            this.buttonUpdate.Location = new Point(281, 19);
            this.buttonUpdate.Name = "buttonUpdate";
            this.buttonUpdate.Size = new Size(100, 23);
            this.buttonUpdate.TabIndex = 4;
            this.buttonUpdate.Text = "Update List";
            this.buttonUpdate.UseVisualStyleBackColor = true;
            this.buttonUpdate.Click += new EventHandler(this.buttonUpdate_Click);
            // 
            // buttonAddDomain
            // 
            this.buttonAddDomain.Location = new Point(281, 170);
            this.buttonAddDomain.Name = "buttonAddDomain";
            this.buttonAddDomain.Size = new Size(99, 23);
            this.buttonAddDomain.TabIndex = 3;
            this.buttonAddDomain.Text = "Add Domain";
            this.buttonAddDomain.UseVisualStyleBackColor = true;
            this.buttonAddDomain.Click += new EventHandler(this.button1_Click);
            // 
            // treeViewDomains
            // 
            this.treeViewDomains.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.treeViewDomains.CheckBoxes = true;
            this.treeViewDomains.ContextMenuStrip = this.contextMenuStrip1;
            this.treeViewDomains.ImageIndex = 0;
            this.treeViewDomains.ImageList = this.imageList1;
            this.treeViewDomains.Location = new Point(6, 18);
            this.treeViewDomains.Name = "treeViewDomains";
            this.treeViewDomains.SelectedImageIndex = 0;
            this.treeViewDomains.Size = new Size(269, 232);
            this.treeViewDomains.TabIndex = 0;
            this.treeViewDomains.BeforeCheck += new TreeViewCancelEventHandler(this.treeViewDomains_BeforeCheck);
            this.treeViewDomains.BeforeExpand += new TreeViewCancelEventHandler(this.treeView1_BeforeExpand);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new ToolStripItem[] { this.addDomainToolStripMenuItem });
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new Size(132, 26);
            // 
            // addDomainToolStripMenuItem
            // 
            this.addDomainToolStripMenuItem.Name = "addDomainToolStripMenuItem";
            this.addDomainToolStripMenuItem.Size = new Size(131, 22);
            this.addDomainToolStripMenuItem.Text = "Add Domain";
            this.addDomainToolStripMenuItem.Click += new EventHandler(this.addDomainToolStripMenuItem_Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = (ImageListStreamer)resources.GetObject("imageList1.ImageStream");
            this.imageList1.TransparentColor = Color.Magenta;
            this.imageList1.Images.SetKeyName(0, "Domain");
            this.imageList1.Images.SetKeyName(1, "Provider");
            // 
            // buttonRemoveCache
            // 
            this.buttonRemoveCache.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.buttonRemoveCache.Location = new Point(281, 227);
            this.buttonRemoveCache.Name = "buttonRemoveCache";
            this.buttonRemoveCache.Size = new Size(100, 23);
            this.buttonRemoveCache.TabIndex = 2;
            this.buttonRemoveCache.Text = "Remove Cache";
            this.buttonRemoveCache.UseVisualStyleBackColor = true;
            this.buttonRemoveCache.Click += new EventHandler(this.buttonRemoveCache_Click);
            // 
            // backgroundWorkerEnumDomains
            // 
            this.backgroundWorkerEnumDomains.DoWork += new DoWorkEventHandler(this.backgroundWorkerEnumDomains_DoWork);
            this.backgroundWorkerEnumDomains.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.backgroundWorkerEnumDomains_RunWorkerCompleted);
            // 
            // backgroundWorkerEnumMembershipProviders
            // 
            this.backgroundWorkerEnumMembershipProviders.DoWork += new DoWorkEventHandler(this.backgroundWorkerEnumMembershipProviders_DoWork);
            this.backgroundWorkerEnumMembershipProviders.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.backgroundWorkerEnumMembershipProviders_RunWorkerCompleted);
            // 
            // groupBoxStatus
            // 
            this.groupBoxStatus.Controls.Add(this.panelStatus);
            this.groupBoxStatus.Location = new Point(5, 266);
            this.groupBoxStatus.Name = "groupBoxStatus";
            this.groupBoxStatus.Size = new Size(389, 103);
            this.groupBoxStatus.TabIndex = 3;
            this.groupBoxStatus.TabStop = false;
            this.groupBoxStatus.Text = "Status";
            // 
            // panelStatus
            // 
            this.panelStatus.AutoScroll = true;
            this.panelStatus.Controls.Add(this.txtStatus);
            this.panelStatus.Location = new Point(5, 11);
            this.panelStatus.Name = "panelStatus";
            this.panelStatus.Size = new Size(378, 87);
            this.panelStatus.TabIndex = 0;
            // 
            // txtStatus
            // 
            this.txtStatus.BackColor = SystemColors.Control;
            this.txtStatus.BorderStyle = BorderStyle.None;
            this.txtStatus.ImeMode = ImeMode.Off;
            this.txtStatus.Location = new Point(3, 8);
            this.txtStatus.Multiline = true;
            this.txtStatus.Name = "txtStatus";
            this.txtStatus.ReadOnly = true;
            this.txtStatus.ScrollBars = ScrollBars.Vertical;
            this.txtStatus.Size = new Size(371, 73);
            this.txtStatus.TabIndex = 0;
            this.txtStatus.WordWrap = false;
            // 
            // DomainChooserForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(399, 408);
            this.ControlBox = false;
            this.Controls.Add(this.groupBoxDomains);
            this.Controls.Add(this.groupBoxStatus);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.Name = "DomainChooserForm";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.Text = "Choose Domains And Membership Providers for Reading";
            this.Load += new EventHandler(this.DomainChooserForm_Load);
            this.groupBoxDomains.ResumeLayout(false);
            this.contextMenuStrip1.ResumeLayout(false);
            this.groupBoxStatus.ResumeLayout(false);
            this.panelStatus.ResumeLayout(false);
            this.panelStatus.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
