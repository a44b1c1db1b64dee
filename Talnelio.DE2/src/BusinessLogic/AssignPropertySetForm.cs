using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Talnelio.DE2.BusinessLogic
{
	/// <summary>
	/// Asks for the composite (list, folder) of a store that a property set is to be assigned to.
	/// </summary>
	public class AssignPropertySetForm : Form
	{
		private readonly ListBox _composites = new ListBox();
		private readonly List<CompositeInfoItem> _items;

		public AssignPropertySetForm(InfoStore infoStore, InfoItemPropertySet propertySet)
		{
			// Composites that already hold the set are not offered.
			_items = infoStore.Roots
				.SelectMany(root => new[] { root }.Concat(root.AllCompositeDescendants))
				.Where(c => !c.ChildrenPropertySets.Contains(propertySet))
				.ToList();

			Text = "Assign '" + propertySet.Name + "'";
			ClientSize = new Size(400, 320);
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;

			_composites.SetBounds(12, 12, 376, 260);
			_composites.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			foreach (CompositeInfoItem item in _items)
				_composites.Items.Add(item.Url);

			var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Enabled = false, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			ok.SetBounds(232, 284, 75, 23);
			var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			cancel.SetBounds(313, 284, 75, 23);
			_composites.SelectedIndexChanged += (sender, e) => ok.Enabled = _composites.SelectedIndex >= 0;

			Controls.AddRange(new Control[] { _composites, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
		}

		/// <summary>
		/// The composite chosen, or null.
		/// </summary>
		public InfoItem TargetComposite
		{
			get { return _composites.SelectedIndex >= 0 ? _items[_composites.SelectedIndex] : null; }
		}
	}

	/// <summary>
	/// Lists the composites of a store that use a property set.
	/// </summary>
	public class CompositesUsingPropertySetForm : Form
	{
		public CompositesUsingPropertySetForm(InfoStore infoStore, InfoItemPropertySet propertySet, InfoStoreVisualManager manager)
		{
			Text = "Items using '" + propertySet.Name + "'";
			ClientSize = new Size(500, 300);
			StartPosition = FormStartPosition.CenterParent;

			var list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
			list.Columns.Add("Name", 180);
			list.Columns.Add("Url", 300);
			foreach (CompositeInfoItem composite in infoStore.Roots.SelectMany(root => new[] { root }.Concat(root.AllCompositeDescendants)))
			{
				if (composite.ChildrenPropertySets.Contains(propertySet))
					list.Items.Add(new ListViewItem(new[] { composite.DisplayName, composite.Url }));
			}
			Controls.Add(list);
		}
	}
}
