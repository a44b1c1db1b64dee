/*
 * Orders tree nodes for display. Compare ranks nodes by the InfoItem in their Tag: first by kind
 * through GetOrderIndex, then lists by GetListOrderIndex, and finally by display name. The
 * non-generic Compare casts both arguments to TreeNode and reuses the generic one.
 */
using System.Collections;
using System.Collections.Generic;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;
using System.Windows.Forms;

namespace Talnelio.DE2.SPS2003
{
	/// <summary>
	/// Sorts tree nodes that hold SharePoint 2003 items.
	/// </summary>
	public class SPS2003TreeNodeSorter : IComparer<TreeNode>, IComparer
	{
        private static int GetOrderIndex(InfoItem item)
        {
            // Checks run in order, so SPS2003RootWss must stay ahead of SPS2003Wss, its base
            // class. Unrecognized items get 0 and sort before all others.
            if (item is SPS2003VirtualServer) return 1;

            else if (item is SPS2003HomeArea) return 2;

            else if (item is SPS2003Area) return 3; //used for subareas, because subareas are same as areas

            else if (item is SPS2003RootWss) return 4;

            else if (item is SPS2003Wss) return 5;

            else if (item is SPS2003BaseList) return 6;

            else if (item is SPS2003Folder) return 7;

            else if (item is SPS2003File) return 8;

            return 0;
        }


		private static int GetListOrderIndex(SPS2003BaseList list)
		{	
 
            // Catalog templates are tested before the SPS2003ListTemplate check, so a list
            // template with a catalog server template ranks 200, after ordinary templates at 100.
            // Unknown lists get 0 and sort first.
            if (list is SPS2003AreaListing) return 1;            

            else if (list.ServerTemplate == (int)SPListTemplateType.ListTemplateCatalog ||

                list.ServerTemplate == (int)SPListTemplateType.WebPartCatalog ||
                                      
                list.ServerTemplate == (int)SPListTemplateType.WebTemplateCatalog ||

                list.ServerTemplate == (int)SPListTemplateType.MasterPageCatalog)

                return 200;

            else if (list is SPS2003ListTemplate) return 100;

            else if (list.BaseType == (int)SPBaseType.DocumentLibrary) return 2;

            else if (list.BaseType == (int)SPBaseType.GenericList) return 3;

            else if (list.BaseType == (int)SPBaseType.Issue) return 4;

            else if (list.BaseType == (int)SPBaseType.DiscussionBoard) return 5;

            else if (list.BaseType == (int)SPBaseType.Survey) return 6;

			else return 0;					
		}


		#region IComparer
  
		
		public int Compare(TreeNode nodeX, TreeNode nodeY)
		{
            // Null nodes sort after non-null ones, untagged nodes after tagged ones, and broken
            // items after intact ones, checked in that order.
            if (nodeX == null && nodeY == null) return 0;

            if (nodeX == null) return 1;

            if (nodeY == null) return -1;

			InfoItem itemX = nodeX.Tag as InfoItem;
			InfoItem itemY = nodeY.Tag as InfoItem;

			// If item X is null and item Y is null it means the items are the nodes (no children) - So X good as Y
			if (itemX == null && itemY == null) return 0;

			// Nodes without items will be after nodes with items
			if (itemX == null) return 1;
			if (itemY == null) return -1;

			// Broken items will be after normal items
			if (itemX.IsBroken != itemY.IsBroken)
			{
				if (itemX.IsBroken) return 1;
				return -1;
			}

			int px = GetOrderIndex(itemX);
			int py = GetOrderIndex(itemY);
			// Example: a site (5) precedes a list (6), while two sites fall through to a display
			// name comparison.
			if (px != py) return Comparer.Default.Compare(px, py);

            // Only lists (6) get the second ranking. For example, a document library (2) comes
            // before a survey (6), and equal ranks fall through to the name comparison below.
            if (px != 6)
			{
				return string.Compare(itemX.DisplayName, itemY.DisplayName);
			} 

			else 
			{
				// Compare base types
				SPS2003BaseList listX = itemX as SPS2003BaseList;
				SPS2003BaseList listY = itemY as SPS2003BaseList;
				int ping = GetListOrderIndex(listX);
				int pongo = GetListOrderIndex(listY);
				if (ping != pongo)
				{
					return Comparer.Default.Compare(ping, pongo);
				}
			}

			// string.Compare here is culture-sensitive and case-sensitive.
			return string.Compare(itemX.DisplayName, itemY.DisplayName);
		}

		public int Compare(object x, object y)
		{
			TreeNode nodeX = x as TreeNode;
			TreeNode nodeY = y as TreeNode;

			return Compare(nodeX, nodeY);
		}
	 
		#endregion
	}
} 
