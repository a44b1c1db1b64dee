using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Talnelio.Common.Windows
{
	/// <summary>
	/// A list view that can hold controls (check boxes, combo boxes, buttons) in its cells. Each
	/// control is laid over the bounds of its cell, and moved whenever the list is laid out anew.
	/// </summary>
	public class ListViewEx : ListView
	{
		private const int WM_PAINT = 0x000F;

		private class EmbeddedControl
		{
			public Control Control;
			public int Column;
			public int Row;
			public DockStyle Dock;
			public ListViewItem Item;
		}

		private readonly List<EmbeddedControl> _embeddedControls = new List<EmbeddedControl>();
		private bool _showControlOnlyWhenSelected;

		/// <summary>
		/// When set, an embedded control is shown only while its row is selected.
		/// </summary>
		public bool ShowControlOnlyWhenSelected
		{
			get { return _showControlOnlyWhenSelected; }
			set
			{
				_showControlOnlyWhenSelected = value;
				PlaceEmbeddedControls();
			}
		}

		/// <summary>
		/// Puts a control in the cell at the given column and row. With DockStyle.Fill the control
		/// takes the whole cell; otherwise it keeps its size and is centred in the cell.
		/// </summary>
		public void AddEmbeddedControl(Control c, int col, int row, DockStyle dock)
		{
			if (c == null)
				throw new ArgumentNullException("c");
			if (col >= Columns.Count || row >= Items.Count)
				throw new ArgumentOutOfRangeException();

			_embeddedControls.Add(new EmbeddedControl { Control = c, Column = col, Row = row, Dock = dock, Item = Items[row] });
			c.Click += EmbeddedControlClick;
			Controls.Add(c);
			PlaceEmbeddedControls();
		}

		public void AddEmbeddedControl(Control c, int col, int row)
		{
			AddEmbeddedControl(c, col, row, DockStyle.Fill);
		}

		public void RemoveEmbeddedControl(Control c)
		{
			EmbeddedControl ec = _embeddedControls.Find(e => e.Control == c);
			if (ec == null)
				return;
			c.Click -= EmbeddedControlClick;
			Controls.Remove(c);
			_embeddedControls.Remove(ec);
		}

		public void ClearEmbeddedControls()
		{
			foreach (EmbeddedControl ec in _embeddedControls.ToArray())
				RemoveEmbeddedControl(ec.Control);
		}

		/// <summary>
		/// The control in the cell at the given column and row, or null.
		/// </summary>
		public Control GetEmbeddedControl(int col, int row)
		{
			EmbeddedControl ec = _embeddedControls.Find(e => e.Column == col && e.Row == row);
			return ec == null ? null : ec.Control;
		}

		/// <summary>
		/// The row a control was put in, or null.
		/// </summary>
		public ListViewItem GetListViewItemByEmbeddedControl(Control c)
		{
			EmbeddedControl ec = _embeddedControls.Find(e => e.Control == c);
			return ec == null ? null : ec.Item;
		}

		private void EmbeddedControlClick(object sender, EventArgs e)
		{
			// A click on a control in a row selects that row.
			ListViewItem item = GetListViewItemByEmbeddedControl((Control)sender);
			if (item != null && !item.Selected)
			{
				SelectedItems.Clear();
				item.Selected = true;
			}
		}

		private void PlaceEmbeddedControls()
		{
			foreach (EmbeddedControl ec in _embeddedControls)
			{
				if (ec.Item.ListView != this || View != View.Details)
				{
					ec.Control.Visible = false;
					continue;
				}

				Rectangle bounds = GetCellBounds(ec.Item, ec.Column);
				if (ec.Dock == DockStyle.Fill)
				{
					ec.Control.Bounds = bounds;
				}
				else
				{
					ec.Control.Location = new Point(bounds.X + (bounds.Width - ec.Control.Width) / 2,
						bounds.Y + (bounds.Height - ec.Control.Height) / 2);
				}
				ec.Control.Visible = bounds.Height > 0 && (!_showControlOnlyWhenSelected || ec.Item.Selected);
			}
		}

		private Rectangle GetCellBounds(ListViewItem item, int column)
		{
			Rectangle row = item.Bounds;
			int x = row.X;
			for (int i = 0; i < column && i < Columns.Count; i++)
				x += Columns[i].Width;
			int width = column < Columns.Count ? Columns[column].Width : 0;
			return new Rectangle(x, row.Y, width, row.Height);
		}

		private delegate bool SetItemOverlayImageInvoker(ListViewItem item, int overlayIndex);
		private readonly Dictionary<ListViewItem, int> _overlays = new Dictionary<ListViewItem, int>();

		/// <summary>
		/// Sets the overlay image of an item: 0 removes it, 1 to 4 pick one. Returns false when
		/// the index is out of range or the item already has that overlay.
		/// </summary>
		public bool SetItemOverlayImage(ListViewItem item, int overlayIndex)
		{
			if (InvokeRequired)
				return (bool)Invoke(new SetItemOverlayImageInvoker(SetItemOverlayImage), item, overlayIndex);

			if (item == null || overlayIndex < 0 || overlayIndex > 4)
				return false;

			int current;
			if (_overlays.TryGetValue(item, out current) && current == overlayIndex)
				return false;
			if (!_overlays.ContainsKey(item) && overlayIndex == 0)
				return false;

			if (overlayIndex == 0)
				_overlays.Remove(item);
			else
				_overlays[item] = overlayIndex;
			if (item.ListView == this)
				Invalidate(item.Bounds);
			return true;
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			PlaceEmbeddedControls();
		}

		protected override void OnColumnWidthChanged(ColumnWidthChangedEventArgs e)
		{
			base.OnColumnWidthChanged(e);
			PlaceEmbeddedControls();
		}

		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			base.OnSelectedIndexChanged(e);
			PlaceEmbeddedControls();
		}

		protected override void WndProc(ref Message m)
		{
			if (m.Msg == WM_PAINT)
				PlaceEmbeddedControls();
			base.WndProc(ref m);
		}
	}
}
