using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Branding;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Interfaces;

namespace Talnelio.DE2
{
	/// <summary>
	/// The list threshold split: a source list holding more items than a target list should hold
	/// at once is deployed in parts of at most the threshold number of items, each part copied to
	/// the target through the target store (as Deploy To does). The form asks for the threshold and
	/// shows how the selection divides; the automatic split (after an export is loaded) divides
	/// the lists over the threshold unasked and copies their parts to the first root of the
	/// project's target store.
	/// </summary>
	public class SplitForTargetForm : Form, ISplitForTargetExecutor
	{
		private readonly NumericUpDown _thresholdBox = new NumericUpDown { Minimum = 1, Maximum = 1000000, Width = 100 };
		private readonly Label _summaryLabel = new Label { AutoSize = true };
		private InfoItemCollection _items = new InfoItemCollection();

		public SplitForTargetForm()
		{
			Text = "List threshold split";
			Icon = Branding.WindowsIcon;
			StartPosition = FormStartPosition.CenterParent;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;

			var layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };
			layout.Controls.Add(new Label { Text = "Items per part (list threshold):", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
			layout.Controls.Add(_thresholdBox, 1, 0);
			layout.Controls.Add(_summaryLabel, 0, 1);
			layout.SetColumnSpan(_summaryLabel, 2);
			_thresholdBox.ValueChanged += (sender, e) => UpdateSummary();

			var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			var okButton = new Button { Text = "Split", DialogResult = DialogResult.OK };
			buttons.Controls.Add(cancelButton);
			buttons.Controls.Add(okButton);
			layout.Controls.Add(buttons, 1, 2);
			AcceptButton = okButton;
			CancelButton = cancelButton;
			Controls.Add(layout);
		}

		/// <summary>
		/// Asks for the threshold, then copies the parts of the selected items to each target.
		/// False when the user cancels or nothing was copied.
		/// </summary>
		public bool Execute(InfoItemCollection items, InfoItemCollection targetItems, IProgressStatusIndicator progressStatusIndicator)
		{
			_items = items;
			_thresholdBox.Value = Math.Max(_thresholdBox.Minimum, Math.Min(_thresholdBox.Maximum, Options.OptionAutoSplitListValue));
			UpdateSummary();
			if (ShowDialog(MainForm.Instance) != DialogResult.OK)
			{
				return false;
			}
			return CopyParts(SplitIntoParts(items, (int)_thresholdBox.Value), targetItems, progressStatusIndicator);
		}

		/// <summary>
		/// Copies the parts of every list among the items that holds more than the threshold to the
		/// first root of the project's target store; lists within the threshold are left alone.
		/// </summary>
		public void Execute(InfoItemCollection items, int listThreshold)
		{
			var oversized = new InfoItemCollection(items.OfType<CompositeInfoItem>().Where(c => c.Children.Count > listThreshold).Cast<InfoItem>());
			if (oversized.Count == 0)
			{
				return;
			}

			var targetStore = oversized[0].InfoStore.InfoProject == null ? null
				: oversized[0].InfoStore.InfoProject.InfoStores.FirstOrDefault(s => s.IsTarget && s.FirstRoot != null);
			if (targetStore == null)
			{
				Log.WriteLine(LogLevel.Warning, "SplitForTarget", "{0} list(s) hold more than {1} items, but the project has no loaded target to split them into", oversized.Count, listThreshold);
				return;
			}
			CopyParts(SplitIntoParts(oversized, listThreshold), new InfoItemCollection((InfoItem)targetStore.FirstRoot), null);
		}

		/// <summary>
		/// Cuts the children of each list among the items into parts of at most the threshold
		/// number of items, in their order; an item that is no list is a part of its own.
		/// </summary>
		public static List<InfoItemCollection> SplitIntoParts(IEnumerable<InfoItem> items, int threshold)
		{
			if (threshold < 1)
			{
				throw new ArgumentOutOfRangeException("threshold", threshold, "The list threshold must be at least 1.");
			}

			var parts = new List<InfoItemCollection>();
			foreach (var item in items)
			{
				var composite = item as CompositeInfoItem;
				if (composite == null)
				{
					parts.Add(new InfoItemCollection(item));
					continue;
				}

				var children = composite.Children;
				for (int start = 0; start < children.Count; start += threshold)
				{
					parts.Add(new InfoItemCollection(children.Skip(start).Take(threshold)));
				}
			}
			return parts;
		}

		private static bool CopyParts(List<InfoItemCollection> parts, InfoItemCollection targetItems, IProgressStatusIndicator progress)
		{
			int total = parts.Count * targetItems.Count;
			int done = 0;
			foreach (InfoItem target in targetItems)
			{
				foreach (var part in parts)
				{
					if (progress != null)
					{
						if (progress.StopSignaled)
						{
							return done > 0;
						}
						progress.Update((double)done / total, string.Format("Deploying part {0} of {1} to '{2}'", done % parts.Count + 1, parts.Count, target.Name));
					}
					target.InfoStore.ConcreteCopyItemsToTarget(part, target);
					done++;
				}
			}
			if (progress != null)
			{
				progress.Update(1.0, string.Format("{0} part(s) deployed", done));
			}
			return done > 0;
		}

		private void UpdateSummary()
		{
			var parts = SplitIntoParts(_items, (int)_thresholdBox.Value);
			int itemCount = _items.Sum(i => i is CompositeInfoItem ? ((CompositeInfoItem)i).Children.Count : 1);
			_summaryLabel.Text = string.Format("{0} item(s) will be deployed in {1} part(s).", itemCount, parts.Count);
		}
	}
}
