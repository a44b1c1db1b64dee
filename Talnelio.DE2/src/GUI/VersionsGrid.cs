/*
 * A details-view grid listing every version of one item, newest first. The constructor adds a
 * right-aligned "Version" column and fills the grid by walking from the item's source through each
 * previous version. Each version's property set adds columns through the base grid, and the first
 * such call also adds a "Version Comments" column. Each version becomes one row: the version
 * number, property values placed by column index, a deployment URL in sub-item 2, an icon, and the
 * version comments appended last.
 */
using System;
using System.Windows.Forms;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.GUI
{
	public class VersionsGrid : InfoStoreGrid
	{
		/// <summary>
		/// Stays true until the first property set is added, so the "Version Comments" column is
		/// created only once.
		/// </summary>
		private bool _addVeriosnComments = true;
		bool _addUrl = true;

		public VersionsGrid(InfoStoreVisualManager manager, InfoItem item)
			: base(manager)
		{
			SmallImageList = _manager.ImageList;

			View = View.Details;
			FullRowSelect = true;
			HideSelection = false;

			// Column 0 is registered in the sort-order map so that it starts out sortable
			// ascending like the other columns.
			Columns.Add("Version", 40, HorizontalAlignment.Right);
			_columnToSortOrder.Add(Columns[0], SortOrder.Ascending);
			
			Fill(item);
		}

		protected override void AddPropertySet(InfoItemPropertySet propertySet, InfoItemProperty[] excludeProperties)
		{
			base.AddPropertySet(propertySet, excludeProperties);

			if (_addVeriosnComments)
			{
				_addVeriosnComments = false;
				Columns.Add("Version Comments", 120, HorizontalAlignment.Left);
				_columnToSortOrder.Add(Columns[Columns.Count - 1], SortOrder.Ascending);
			}
		}

		protected override bool CanAddColumn(InfoItemProperty property)
		{
			// Also admits the version property, in addition to the columns the base grid accepts.
			return (base.CanAddColumn(property) || property.Name == InfoItemProperty.VersionPropertyName);
		}

		protected override bool ShowNumOfVersions
		{
			get { return false; }
		}

		protected void Fill(InfoItem item)
		{
			// Starts at the item's source and follows PrevVersion until it is null, giving one row
			// per version, newest first.
			InfoItem next = item.SourceItem;
			while (next != null)
			{
				InfoItemProperty versinProperty = next.PropertySet[InfoItemProperty.VersionPropertyName];
				// The version property is passed as excluded, because the version number already
				// fills the first column of each row.
				AddPropertySet(next.PropertySet, (versinProperty == null) ? null : new InfoItemProperty[] { versinProperty });
				AddAndUpdateInfoItem(next);
				next = next.PrevVersion;
			}
		}

		protected void AddAndUpdateInfoItem(InfoItem item)
		{
			ListViewItem lvi = new ListViewItem();
			Items.Add(lvi);

			// Each row is registered in both maps, giving lookups from item to row and from row to
			// item.
			_itemToListItem.Add(item, lvi);
			_listItemToItem.Add(lvi, item);

			lvi.Text = (item.Version);

			InfoItem itemCopy = item;

			if (itemCopy.PropertySet != null)
			{
				foreach (InfoItemProperty property in itemCopy.PropertySet)
					this.AddPropertyValue(lvi, itemCopy, property);
			}

			if (itemCopy.InfoStore.Location == InfoStoreLocation.Target)                     
			{                                                                                
				// Sub-item 2 must already exist at this point; it is created by the padding in
				// AddPropertyValue, and if it is missing the indexer throws. A target store shows
				// where the item was deployed from, any other store shows its first deploy target,
				// and an empty string is shown when there is none.
				lvi.SubItems[2].Text = (itemCopy.DeploySource == null ? "" : itemCopy.DeploySource.Url);
			}                                                                                
			else                                                                             
				lvi.SubItems[2].Text = (itemCopy.DeployTargets == null || itemCopy.DeployTargets.Count == 0 ? "" : (itemCopy.DeployTargets[0] == null ? "" : itemCopy.DeployTargets[0].Url));

			lvi.ImageIndex = _manager.GetImageListIcon(item.SourceItem);
			// The comments go into a newly appended sub-item, so they land after every property
			// value already placed in the row.
			lvi.SubItems.Add(itemCopy.VersionComments);
		}

		private void AddPropertyValue(ListViewItem lvi, InfoItem item, InfoItemProperty prop)
		{
			// URL properties are never shown as property columns.
			if (prop.Name == InfoItemProperty.UrlPropertyName)
				return;
			if (prop.Name == InfoItemProperty.UrlForOpenCommandPropertyName)
				return;

			if (!this.CanAddColumn(prop))
				return;

			string propertyValue;

			//additional properties
			if (prop.Name == InfoItemProperty.VersionPropertyName)
			{
				propertyValue = item.Version;
			}
			else if (prop.Name == InfoItemProperty.NamePropertyName)
				propertyValue = item.DisplayName;
			else
				propertyValue = item.GetPropertyString(prop);

			int col;
			// Properties without a column index are skipped silently.
			if (!_propertyToColumnIndex.TryGetValue(prop, out col))
				return;

			// Pads the row with empty cells up to the target column. For example, with 2 sub-items
			// and col 4, three empty cells are added, giving 5 sub-items, and index 4 is filled.
			while (lvi.SubItems.Count <= col)
				lvi.SubItems.Add("");

			lvi.SubItems[col].Text = propertyValue;
		}
	}
}
