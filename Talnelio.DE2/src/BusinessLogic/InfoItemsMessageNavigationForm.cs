/*
 * Shows a tool window that lists info items with a message per item, and lets the user jump to an
 * item, copy the list to the clipboard or export it as XML or CSV. The caller's item-to-message
 * map fills the list. The form subscribes to each item's modification event and to its parent's
 * child-removed event, and keeps the rows in step with those events. Two dictionaries map rows to
 * items and items to rows. A user close only hides the window, so the same instance can be shown
 * again with Restore or refilled with Update; the form also closes when the store's project
 * closes.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Threading;
using System.Data;
using System.IO;
using System.Xml;
using System.Text;
using Talnelio.Common;
using Talnelio.Common.CSV;
using Talnelio.Common.Branding;
using Talnelio.DE2.BusinessLogic.MessageBoxes;

namespace Talnelio.DE2.BusinessLogic
{
	public class InfoItemsMessageNavigationForm : Form
	{
		private ColumnHeader columnHeaderMessage;
		private Button buttonGoTo;
		private Button buttonClose;
		private Label label1;
		private ListView listViewItems;
		private ColumnHeader columnHeaderName;
		private ColumnHeader columnHeaderUrl;
		private Button buttonClipboard;
		private Button btnExport;
		private SaveFileDialog saveFileDialog1;
		private Label labelItemsCount;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private readonly Container components = null;

		/// <summary>
		/// Holds the dictionary passed by the caller, not a copy, so RemoveItem and Clear remove
		/// entries from the caller's map itself.
		/// </summary>
		private IDictionary<InfoItem, string> _itemToMessage;
		private InfoStore _infoStore;
		private InfoProject _infoProject;
		private InfoStoreVisualManager _manager;
		/// <summary>
		/// {0} is replaced by the row count, e.g. 3 rows give "Showing 3 items";
		/// InitializeComponent also uses the raw pattern as the label's initial text.
		/// </summary>
		private const string ITEMS_COUNT_PATTERN = "Showing {0} items";

		public InfoItemsMessageNavigationForm(IDictionary<InfoItem, string> itemToMessage
				, InfoStore infoStore, string title, string message) : this(itemToMessage, infoStore, title, message, null)
		{ }

		/// <summary>
		/// These two maps are inverses of each other: AddItem and RemoveItem always update both
		/// together. NavigateToItem uses the row-to-item direction, and updates and removals use
		/// the item-to-row direction.
		/// </summary>
		private Dictionary<ListViewItem, InfoItem> _lviToItem = new Dictionary<ListViewItem, InfoItem>();
		private Dictionary<InfoItem, ListViewItem> _itemToLvi = new Dictionary<InfoItem, ListViewItem>();

		/// <summary>
		/// Controls must exist before the saved location is restored and the labels are set.
		/// SmallImageList is assigned before Fill so that each row's icon index refers to this
		/// store's image list.
		/// </summary>
		public InfoItemsMessageNavigationForm(IDictionary<InfoItem, string> itemToMessage
			, InfoStore infoStore, string title, string message, Form owner )
		{
			InitializeComponent();
			Options.RestoreFormLocation(this, Options.OptionInfoItemsNavigationLocation);
			this.Owner = owner;

			// A null or all-whitespace title falls back to "Items"; a blank message leaves the
			// label empty.
			Text = (title == null || title.Trim().Length == 0) ? "Items" : title;
			label1.Text = (message == null || message.Trim().Length == 0) ? "" : message;

			if (itemToMessage == null ) throw new NullReferenceException( "itemToMessage" );
			if (infoStore == null) throw new NullReferenceException("infoStore");
			
			_itemToMessage = itemToMessage;
			_infoStore = infoStore;
			_infoProject = _infoStore.InfoProject;
			// Each icon index from GetSelectedImageListIcon is a position in this manager's
			// ImageList, so the manager and the list's images must belong to the same store.
			_manager = _infoStore.CreateVisualManager();
			listViewItems.SmallImageList = _manager.ImageList;
			Fill();

			Closing +=new CancelEventHandler(InfoItemsMessageNavigationForm_Closing);
			_infoProject.Closing += new EventHandler(OnInfoProjectClosing);
		}
		
		#region Form Event Handlers

		/// <summary>
		/// Closing is cancelled and the form only hidden, so Close() keeps the instance alive for
		/// Restore(), unless the owner is closing or the application is exiting; the window
		/// location is saved on every close.
		/// </summary>
		private void InfoItemsMessageNavigationForm_Closing(object sender, CancelEventArgs e)
		{
			Options.OptionInfoItemsNavigationLocation = new WindowLocation(WindowState, this.Bounds);
			FormClosingEventArgs fe = e as FormClosingEventArgs;
			// If the arguments are not FormClosingEventArgs, fe is null and the form is hidden, as
			// for a user close.
			if (fe != null && fe.CloseReason != CloseReason.UserClosing && fe.CloseReason != CloseReason.None) return;
			this.Hide();
			e.Cancel = true;
		}

		/// <summary>
		/// Runs only when a close is not cancelled. Clear unsubscribes from the items, removes
		/// every row, and then the form detaches from the project.
		/// </summary>
		private void InfoItemsMessageNavigationForm_Closed(object sender, EventArgs e)
		{
			Clear();
			if (_infoStore != null)
			{
				_infoStore = null;
			}
			if (_infoProject != null)
			{
				_infoProject.Closing -= new EventHandler(OnInfoProjectClosing);
				_infoProject = null;
			}			
		}

		private void listViewItems_DoubleClick(object sender, EventArgs e)
		{
			NavigateToItem();
		}

		private void listViewItems_KeyPress(object sender, KeyPressEventArgs e)
		{
			// '\r' is the character KeyPress reports for the Enter key.
			if( '\r' == e.KeyChar )
			{
				NavigateToItem();
			}
		}

		private void buttonGoTo_Click(object sender, EventArgs e)
		{
			NavigateToItem();
		}

		/// <summary>
		/// The form detaches from the item and parent events before closing. Because a user close
		/// only hides the window, its rows stay visible afterwards but no longer follow item
		/// changes until Update refills the list.
		/// </summary>
		private void buttonClose_Click(object sender, EventArgs e)
		{
			foreach(InfoItem item in _itemToMessage.Keys)
			{
				CompositeInfoItem parent = item.Parent;
				item.InfoItemModified -= new EventHandler<InfoItemModifiedEventArgs>(item_InfoItemModified);
				if( parent != null) parent.ChildRemoved -= new EventHandler<InfoItemModifiedEventArgs>(parent_ChildRemoved);				
			}
			Close();
		}

		private void listViewItems_SelectedIndexChanged(object sender, EventArgs e)
		{
			buttonGoTo.Enabled = ( listViewItems.SelectedItems.Count > 0 );
		}
		
		#endregion

		#region Registered Events Handlers

		private void item_InfoItemModified( object sender, InfoItemModifiedEventArgs e )
		{
			if( listViewItems.InvokeRequired )
			{
				// BeginInvoke queues the update on the UI thread without waiting, because
				// modification events may be raised on another thread.
				BeginInvoke(new UpdateListViewItemsDelegate(UpdateListViewItems), new object[]{e});
			}
			else UpdateListViewItems(e);
		}
		
		private void parent_ChildRemoved( object sender, InfoItemModifiedEventArgs e )
		{
			// The parent's event fires for any child removed from that parent, but RemoveItem does
			// nothing for items that are not listed.
			RemoveItem(e.Item);
		}

		#endregion

		private void buttonClipboard_Click(object sender, EventArgs e)
		{
			// Builds one tab-separated line per item in the order href, message, display name. The
			// "href" property is used if present; otherwise, or if the property lookup throws, the
			// item's Url is used.
			StringBuilder sb = new StringBuilder();
			foreach(InfoItem item in _itemToMessage.Keys)
			{
				string message = _itemToMessage[item];
				try
				{
					string href = item.Properties["href"] as string;
					if (string.IsNullOrEmpty(href)) href = item.Url;
					sb.AppendFormat("{0}\t{1}\t{2}\r\n", href, message, item.DisplayName);
				}
				catch
				{
					sb.AppendFormat("{0}\t{1}\t{2}\r\n",item.Url, message, item.DisplayName);
				}
			}
			Clipboard.SetDataObject(sb.ToString());
		}

		private void btnExport_Click(object sender, EventArgs e)
		{
			try
			{
				// The file's extension, not the filter the user picks, decides the format in
				// SaveInfoToFile.
				saveFileDialog1.Filter = "XML Files (*.xml)|*.xml|Comma Separated Files (*.csv)|*.csv";
				saveFileDialog1.OverwritePrompt = true;
				if (saveFileDialog1.ShowDialog() != DialogResult.OK)
				{
					return;
				}
				string fileName = saveFileDialog1.FileName;
				string extension = Path.GetExtension(fileName);
				saveFileDialog1.Dispose();
				SaveInfoToFile(fileName, extension);
			}
			catch (Exception ex)
			{
				Log.WriteLine(LogLevel.Error, this, "Failed exporting item messages to file", ex);
			}
		}

		private void SaveInfoToFile(string fileName, string extension)
		{
			// The comparison ignores case: "out.XML" is written as XML, while ".csv", ".txt" or no
			// extension at all is written as CSV.
			if (string.Compare(extension, ".xml", true) == 0)
			{
				SaveInfoToXmlFile(fileName);
			}
			else
			{
				SaveInfoToCSVFile(fileName);
			}
		}

		/// <summary>
		/// The CSV columns are DisplayName, Message, Href, which is not the clipboard's order. The
		/// href falls back to Url in the same way as the clipboard copy.
		/// </summary>
		private void SaveInfoToCSVFile(string fileName)
		{
			using (DataTable dataTable = new DataTable("Information"))
			{
				dataTable.Columns.Add("DisplayName");
				dataTable.Columns.Add("Message");
				dataTable.Columns.Add("Href");
				foreach (InfoItem item in _itemToMessage.Keys)
				{

					string message = _itemToMessage[item];
					string href = "";
					try
					{
						href = item.Properties["href"] as string;
						if (string.IsNullOrEmpty(href)) href = item.Url;
					}
					catch{ href = item.Url; }
					dataTable.Rows.Add(new object[]{item.DisplayName, message, href});
				}
				using (TextWriter tw = new StreamWriter(fileName))
					CsvWriter.WriteToStream(tw, dataTable, true, true);
			}
		}

		private void SaveInfoToXmlFile(string fileName)
		{
			// Writes indented UTF-8 as <Information> containing one <Item DisplayName=...
			// Message=... Href=.../> element per entry.
			using (XmlTextWriter xml = new XmlTextWriter(fileName, Encoding.UTF8))
			{
				xml.Formatting = Formatting.Indented;
				xml.WriteStartDocument();
				xml.WriteStartElement("Information");
				foreach (InfoItem item in _itemToMessage.Keys)
				{
					xml.WriteStartElement("Item");
					string message = _itemToMessage[item];
					xml.WriteAttributeString("DisplayName", item.DisplayName);
					xml.WriteAttributeString("Message", message);
					string href;
					try
					{
						href = item.Properties["href"] as string;
						if (string.IsNullOrEmpty(href)) href = item.Url;
					}
					catch
					{href = item.Url;}
					xml.WriteAttributeString("Href", href);
					xml.WriteEndElement();
				}
				xml.WriteEndElement();
				xml.WriteEndDocument();
			}
		}

		private void OnInfoProjectClosing(object sender, EventArgs e)
		{
			Close();
		}
		
		/// <summary>
		/// Shows the instance again after a user close has hidden it.
		/// </summary>
		public void Restore()
		{
			base.Show();
		}

		/// <summary>
		/// When set, this is called with a modified item. The map it returns is taken as the full
		/// current set of messages for that item and its descendants.
		/// </summary>
		public System.Func<InfoItem,IDictionary<InfoItem,string>> RefreshMessages { get; set; }

		private delegate void UpdateDelegate(IDictionary<InfoItem, string> itemToMessage, InfoStore infoStore, string title, string message);

		/// <summary>
		/// Replaces the form's whole content and can be called from any thread. The old project is
		/// unsubscribed and the old manager disposed before the new store's are attached. Clear
		/// runs while _itemToMessage still points to the old map, so the old items are detached
		/// from their events.
		/// </summary>
		public void Update(IDictionary<InfoItem, string> itemToMessage
			, InfoStore infoStore, string title, string message)
		{
			if (itemToMessage == null) { throw new NullReferenceException("itemToMessage"); }
			if (infoStore == null) { throw new NullReferenceException("infoStore"); }
			if (this.InvokeRequired)
			{
				BeginInvoke(new UpdateDelegate(Update), new object[] { itemToMessage, infoStore, title, message });
				return;
			}
			Text = (title == null || title.Trim().Length == 0) ? "Items" : title;
			label1.Text = (message == null || message.Trim().Length == 0) ? "" : message;
			_infoProject.Closing -= new EventHandler(OnInfoProjectClosing);

			_infoStore = infoStore;
			_infoProject = _infoStore.InfoProject;
			if (_manager != null)
			{
				_manager.Dispose();
				_manager = null;
			}
			_manager = _infoStore.CreateVisualManager();
			listViewItems.SmallImageList = _manager.ImageList;
			
			Clear();
			_itemToMessage = itemToMessage;
			Fill();
			_infoProject.Closing += new EventHandler(OnInfoProjectClosing);
			buttonGoTo.Enabled = (listViewItems.SelectedItems.Count > 0);
		}

		private void ClearListView()
		{
			if (listViewItems.InvokeRequired)
			{
				listViewItems.BeginInvoke(new ThreadStart(ClearListView));
			}
			else
			{
				listViewItems.Items.Clear();
			}
		}

		/// <summary>
		/// The keys are copied into a list first, because RemoveItem removes entries from
		/// _itemToLvi, and that would invalidate an enumerator running over it.
		/// </summary>
		private void Clear()
		{
			List<InfoItem> itemsToRemove = new List<InfoItem>(_itemToLvi.Keys.Count);
			foreach (InfoItem item in _itemToLvi.Keys)
			{
				itemsToRemove.Add(item);
			}

			foreach (InfoItem item in itemsToRemove)
			{
				RemoveItem(item);
			}
			ClearListView();
			_itemToLvi.Clear();
			_itemToMessage.Clear();
			_lviToItem.Clear();
		}

		/// <summary>
		/// Rebuilds every row from _itemToMessage after resetting both maps, then refreshes the Go
		/// To button and the count label.
		/// </summary>
		private void Fill()
		{
			ClearListView();
			_lviToItem.Clear();
			_itemToLvi.Clear();
			foreach (InfoItem item in _itemToMessage.Keys)
			{
				AddItem(item, _itemToMessage[item]);
			}
			buttonGoTo.Enabled = (listViewItems.SelectedItems.Count > 0);
			labelItemsCount.Text = string.Format(ITEMS_COUNT_PATTERN, listViewItems.Items.Count);
		}

		private delegate void AddItemToListViewDelegate(ListViewItem lvi, InfoItem item, string message);

		private void AddItemToListView(ListViewItem lvi, InfoItem item, string message)
		{
			if (listViewItems.InvokeRequired)
			{
				BeginInvoke(new AddItemToListViewDelegate(AddItemToListView), new object[] { lvi, item, message });
			}
			else
			{
				// The sub-items follow the column order Name, Url, Message; the name is the item's
				// own text.
				lvi.SubItems.Add(item.Url);
				lvi.SubItems.Add(message);
				listViewItems.Items.Add(lvi);
			}
		}

		/// <summary>
		/// Dictionary.Add throws if the item or row is already mapped, so an item can be added only
		/// once. Each child of a shared parent adds another ChildRemoved handler to that parent.
		/// </summary>
		private void AddItem(InfoItem item, string message)
		{
			item.InfoItemModified += new EventHandler<InfoItemModifiedEventArgs>(item_InfoItemModified);

			CompositeInfoItem parent = item.Parent;			
			if(parent != null)
			{
				parent.ChildRemoved += new EventHandler<InfoItemModifiedEventArgs>(parent_ChildRemoved);
			}
			
			int imageIndex = _manager.GetSelectedImageListIcon(item);

			ListViewItem lvi = new ListViewItem(item.DisplayName, imageIndex);
			AddItemToListView(lvi, item, message);

			_lviToItem.Add (lvi, item);
			_itemToLvi.Add(item, lvi);
		}

		private void NavigateToItem()
		{
			if (listViewItems.SelectedItems.Count == 0)
			{
				return;
			}
			// MultiSelect is false, so the first selected row is the only one.
			ListViewItem lvi = listViewItems.SelectedItems[0];
			if (lvi == null)
			{
				return;
			}
			InfoItem infoItem;
			if (_lviToItem.TryGetValue(lvi, out infoItem) == false)
			{
				return;
			}
			// The item's own store supplies the visual manager, looked up through its project's
			// container, not the form's _manager. If SelectInfoItem throws, the "ItemNotExist"
			// message box is shown.
			InfoStoreVisualManager manager = infoItem.InfoStore.InfoProject.VisualContainer.GetVisualManager(infoItem.InfoStore);
			try
			{
				manager.SelectInfoItem(infoItem);
			}
			catch
			{
				MessageBoxManager.Instance.Show(this, "ItemNotExist");
			}

		}

		private delegate void UpdateListViewItemsDelegate(InfoItemModifiedEventArgs e);

		/// <summary>
		/// Example: modified item P has children A and B listed, and RefreshMessages(P) returns
		/// {A:"x", C:"y"}. P and B are removed, A's row is rebuilt with "x", and C is added as a
		/// new row.
		/// </summary>
		private void UpdateListViewItems(InfoItemModifiedEventArgs e)
		{
			if (RefreshMessages != null)
			{
				IDictionary<InfoItem, string> newMessages = RefreshMessages( e.Item);
				List<InfoItem> items = new List<InfoItem>();
				foreach(var oi in _itemToMessage.Keys)
				{
					if(newMessages.ContainsKey(oi) == false)
					{
						// Reference equality: only the same item instance, or one of its
						// descendants, is dropped.
						if ( ((object)oi == (object)e.Item) || e.Item.IsAncestorOf( oi ) )
						{
							items.Add(oi);
						}
					}
				}
				// BeginUpdate and EndUpdate suppress repainting while rows are removed and added
				// as a batch.
				listViewItems.BeginUpdate();
				foreach (InfoItem item in items)
				{
					RemoveItem(item);
				}
				foreach (InfoItem infoItem in newMessages.Keys)
				{
					_itemToMessage[infoItem] = newMessages[infoItem];
					if (_itemToLvi.ContainsKey(infoItem) == false)
					{
						AddItem(infoItem, newMessages[infoItem]);
					}
					else
					{
						ListViewItem lvi = _itemToLvi[infoItem];
						// The row is rebuilt as name, then Url and message, so that a renamed or
						// moved item shows its current values.
						lvi.SubItems.Clear();
						lvi.Text = infoItem.DisplayName;
						lvi.SubItems.AddRange(new string[]{ infoItem.Url, _itemToMessage[infoItem] });
					}
				}
				listViewItems.EndUpdate();
			}
			else
			{
				ListViewItem lvi;
				// Without RefreshMessages only the name and Url change; the stored message is
				// reused.
				if(_itemToLvi.TryGetValue(e.Item, out lvi) == true)
				{
					lvi.SubItems.Clear();
					lvi.Text = e.Item.DisplayName;
					lvi.SubItems.AddRange(new string[]{ e.Item.Url, _itemToMessage[e.Item] });
				}
			}
			labelItemsCount.Text = string.Format(ITEMS_COUNT_PATTERN, listViewItems.Items.Count);

		}


		private delegate void RemoveItemFromListViewDelegate(ListViewItem lvi);
		private void RemoveItemFromListView(ListViewItem lvi)
		{
			if (listViewItems.InvokeRequired)
			{
				BeginInvoke(new RemoveItemFromListViewDelegate(RemoveItemFromListView), new object[] { lvi });
			}
			else
			{
				listViewItems.Items.Remove(lvi);
			}
		}

		/// <summary>
		/// Does nothing for items that are not listed. Otherwise the item is dropped from all three
		/// maps and its modification handler is detached.
		/// </summary>
		private void RemoveItem(InfoItem item)
		{
			ListViewItem lvi;
			if( _itemToLvi.TryGetValue(item, out lvi) == false)
			{
				return;
			}
			RemoveItemFromListView(lvi);
			_lviToItem.Remove(lvi);
			_itemToLvi.Remove(item);
			_itemToMessage.Remove(item);
			item.InfoItemModified -= new EventHandler<InfoItemModifiedEventArgs>(item_InfoItemModified);
		}

		protected override void Dispose(bool disposing)
		{
			// Detaches from every remaining item, its parent and the project, and disposes the
			// manager that owns the icon list.
			if (disposing)
			{
				if (_itemToMessage != null && _itemToMessage.Count > 0)
				{
					foreach (InfoItem item in _itemToMessage.Keys)
					{
						CompositeInfoItem parent = item.Parent;
						item.InfoItemModified -= new EventHandler<InfoItemModifiedEventArgs>(item_InfoItemModified);
						if (parent != null) parent.ChildRemoved -= new EventHandler<InfoItemModifiedEventArgs>(parent_ChildRemoved);
					}
				}
				if (_infoProject != null)
				{
					_infoProject.Closing -= new EventHandler(OnInfoProjectClosing);
					_infoProject = null;
				}
				if (_manager != null)
				{
					_manager.Dispose();
					_manager = null;
				}
				if (components != null)
				{
					components.Dispose();
				}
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
			ComponentResourceManager resources = new ComponentResourceManager(typeof(InfoItemsMessageNavigationForm));
			this.listViewItems = new System.Windows.Forms.ListView();
			this.columnHeaderName = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderUrl = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderMessage = new System.Windows.Forms.ColumnHeader();
			this.buttonGoTo = new System.Windows.Forms.Button();
			this.buttonClose = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.buttonClipboard = new System.Windows.Forms.Button();
			this.btnExport = new System.Windows.Forms.Button();
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this.labelItemsCount = new System.Windows.Forms.Label();
			this.SuspendLayout();
			//
			// listViewItems
			//
			this.listViewItems.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.listViewItems.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							this.columnHeaderName,
																							this.columnHeaderUrl,
																							this.columnHeaderMessage});
			this.listViewItems.FullRowSelect = true;
			this.listViewItems.HideSelection = false;
			this.listViewItems.Location = new System.Drawing.Point(8, 56);
			this.listViewItems.MultiSelect = false;
			this.listViewItems.Name = "listViewItems";
			this.listViewItems.Size = new System.Drawing.Size(443, 202);
			this.listViewItems.TabIndex = 0;
			this.listViewItems.UseCompatibleStateImageBehavior = false;
			this.listViewItems.View = System.Windows.Forms.View.Details;
			this.listViewItems.SelectedIndexChanged += new System.EventHandler(this.listViewItems_SelectedIndexChanged);
			this.listViewItems.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.listViewItems_KeyPress);
			this.listViewItems.DoubleClick += new System.EventHandler(this.listViewItems_DoubleClick);
			//
			// columnHeaderName
			//
			this.columnHeaderName.Text = "Name";
			this.columnHeaderName.Width = 121;

			this.columnHeaderUrl.Text = "Url";
			this.columnHeaderUrl.Width = 180;

			this.columnHeaderMessage.Text = "Message";
			this.columnHeaderMessage.Width = 217;

			//
			// buttonGoTo
			//
			this.buttonGoTo.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.buttonGoTo.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonGoTo.Location = new System.Drawing.Point(10, 266);
			this.buttonGoTo.Name = "buttonGoTo";
			this.buttonGoTo.Size = new System.Drawing.Size(75, 23);
			this.buttonGoTo.TabIndex = 31;
			this.buttonGoTo.Text = "Go To";
			this.buttonGoTo.Click += new System.EventHandler(this.buttonGoTo_Click);
			//
			// buttonClose
			//
			this.buttonClose.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonClose.Location = new System.Drawing.Point(375, 266);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size(75, 23);
			this.buttonClose.TabIndex = 32;
			this.buttonClose.Text = "Close";
			this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
			//
			// label1
			//
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(443, 48);
			this.label1.TabIndex = 33;
			//
			// buttonClipboard
			//
			this.buttonClipboard.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.buttonClipboard.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonClipboard.Location = new System.Drawing.Point(91, 266);
			this.buttonClipboard.Name = "buttonClipboard";
			this.buttonClipboard.Size = new System.Drawing.Size(96, 23);
			this.buttonClipboard.TabIndex = 34;
			this.buttonClipboard.Text = "Copy to clipboard";
			this.buttonClipboard.Click += new System.EventHandler(this.buttonClipboard_Click);
			//
			// btnExport
			//
			this.btnExport.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.btnExport.Location = new System.Drawing.Point(193, 266);
			this.btnExport.Name = "btnExport";
			this.btnExport.Size = new System.Drawing.Size(75, 23);
			this.btnExport.TabIndex = 35;
			this.btnExport.Text = "E&xport";
			this.btnExport.UseVisualStyleBackColor = true;
			this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
			//
			// labelItemsCount
			//
			this.labelItemsCount.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.labelItemsCount.AutoSize = true;
			this.labelItemsCount.Location = new System.Drawing.Point(274, 271);
			this.labelItemsCount.Name = "labelItemsCount";
			this.labelItemsCount.Size = new System.Drawing.Size(92, 13);
			this.labelItemsCount.TabIndex = 36;
			this.labelItemsCount.Text = ITEMS_COUNT_PATTERN;
			//
			// InfoItemsMessageNavigationForm
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonClose;
			this.ClientSize = new System.Drawing.Size( 459, 296 );
			this.Controls.Add(this.labelItemsCount);
			this.Controls.Add(this.btnExport);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.buttonClipboard);
			this.Controls.Add(this.buttonGoTo);
			this.Controls.Add(this.buttonClose);
			this.Controls.Add(this.listViewItems);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Icon = Branding.WindowsIcon;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(475, 330);
			this.Name = "InfoItemsMessageNavigationForm";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "InfoItemsMessageNavigationForm";
			this.TopMost = true;
			this.Closed += new System.EventHandler(this.InfoItemsMessageNavigationForm_Closed);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion								
	}
}
