/*
 * A list item that stands for a folder and can carry a list of metadata defaults; its constructors
 * pass their arguments straight to ListItem.
 */
using System;
using System.Collections.Generic;
using Talnelio.Common.SPS2007Handler;

namespace Talnelio.Common.SPS2003Handler
{
	[Serializable]
	public class Folder : ListItem
	{
		public Folder() : base() { }
        public Folder(string name, string url, string id)
			: base(name, url, id)
		{
		}
		public Folder(string name, string url, string id, SPList list)
			: base(name, url, id, list)
		{
		}
		public Folder(string name, string url, string id, SPList list, PropertyCollection props)
			: base(name, url, id, list, props)
		{
		}

        /// <summary>
        /// Null until assigned.
        /// </summary>
        public List<MetaDataDefaults> MetaDataDefaults { get; set; }
	}
}
