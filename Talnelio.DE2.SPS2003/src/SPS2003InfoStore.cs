/*
 * Holds the data for a find-and-replace rename. FindAndReplace carries the search text, the
 * replacement and the matching options, and each FindReplaceDataItem pairs an InfoItem with its
 * proposed new name plus selection and display flags.
 */
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.Common;

namespace Talnelio.DE2.SPS2003
{
    public class FindReplaceDataItem
    {
        public FindReplaceDataItem(InfoItem item, string newName)
        {
            InfoItem = item;
            NewName = newName;
            Checked = false;
        }


        public bool IsVisible=true;

        public string OldName
        {
            // Read live from the item, so it shows the item's current name rather than a copy
            // taken at construction.
            get { return InfoItem.Name; }
        }

        public string NewName { get; private set; }

        public bool Checked { get; set; }

        public InfoItem InfoItem { get; private set; }
        public bool IsProblamatic { get; set; }
    }


	public class FindAndReplace
	{

		public string Find { get; set; }
		public string Replace { get; set; }
		public bool IsRegex { get; set; }
		public bool MatchCase { get; set; }
		public bool? IsDocument { get; set; }

		public FindAndReplace()
		{
		}
	}
}
