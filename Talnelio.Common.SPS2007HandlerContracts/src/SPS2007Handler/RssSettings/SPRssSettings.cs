using System;
using System.Collections.Generic;

namespace Talnelio.Common.SPS2007Handler.RssSettings
{
	[Serializable]
	public class SPRssSettings : ICloneable
	{
		#region Implementation of ICloneable
        public object Clone()
        {
            // Clones only the value members of the target
            return MemberwiseClone();
        }
		#endregion

		// RSS General settings
		public bool EnableSyndication { get; set; }
		/// <summary>
		/// Stored as given, with no range check.
		/// </summary>
		public int LimitDescriptionLength { get; set; }

		// RSS channel settings
		public string ChannelTitle { get; set; }
		public string ChannelDescription { get; set; }
		public string ChannelImageUrl { get; set; }

		// Render documents type.
		public int DocumentAsEnclosure { get; set; }
		public int DocumentAsLink { get; set; }

		// Items
		public int ItemLimit { get; set; }
		public int DayLimit { get; set; }

		// Rss Render options
		public int DisplayRssIcon { get; set; }

		// Others
		public int DisplayOnQuickLaunch { get; set; }

		public List<string> ViewFieldColumns { get; set; }
	}
}
