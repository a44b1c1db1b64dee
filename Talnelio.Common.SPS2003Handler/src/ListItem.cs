/*
 * Holds the data for one list item as plain state on top of Item. Every constructor forwards to an
 * Item base constructor, passing null for whichever list or property collection it is not given.
 * The permission collection is kept behind an explicit ISPSecurityElement implementation. The
 * boolean flags only store values and are not checked against each other anywhere in the class.
 */
using System;
using System.Xml.Serialization;
using Talnelio.Common.SPS2003Handler.Security;
using System.Collections.Generic;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.Common.SPS2003Handler
{
	[Serializable]
    [System.Diagnostics.DebuggerDisplay("Url = {Url}")]
	public class ListItem : Item, ISPSecurityElement
	{
		public ListItem SourceItem;

		#region Constructor

		public ListItem() { }
		/// <summary>
		/// This overload and the next three differ only in which of the SPList and
		/// PropertyCollection arguments they supply, with null standing in for the other.
		/// </summary>
		public ListItem(string name, string url, string id)
			: base(name, url, id, null, null)
		{
		}
		public ListItem(string name, string url, string id, SPList list)
			: base(name, url, id, list, null)
		{
		}
		public ListItem(string name, string url, string id, PropertyCollection properties)
			: base(name, url, id, null, properties)
		{
		}
		public ListItem(string name, string url, string id, SPList list, PropertyCollection properties)
			: base(name, url, id, list, properties)
		{
		}

		/// <summary>
		/// Uses the base overload that also takes a NetworkCredential.
		/// </summary>
		public ListItem(string name, string url, string id, SPList list, PropertyCollection properties, System.Net.NetworkCredential credential) : base(name, url, id, list, properties, credential){}
        /// <summary>
        /// versionComments goes to the base constructor between id and list.
        /// </summary>
        public ListItem(string name, string url, string id, string versionComments, SPList list, PropertyCollection properties, System.Net.NetworkCredential credential) : base(name, url, id, versionComments, list, properties, credential) { }
		#endregion Constructor

		#region ISPS2003SecurityElement

		/// <summary>
		/// No constructor assigns this field, so it stays null until a caller sets it through the
		/// interface.
		/// </summary>
		private SPPermissionCollection _permissions;

        public FileDetailsCollection Attachments;

		/// <summary>
		/// Permissions are reachable only through ISPSecurityElement.
		/// </summary>
		SPPermissionCollection ISPSecurityElement.Permissions
		{
			get { return _permissions; }
			set { _permissions = value; }
		}
		#endregion //ISPS2003SecurityElement

		#region Properties
		/// <summary>
		/// Each flag starts as false and changes only through its setter.
		/// </summary>
		private bool _isPage = false;
		public bool IsPage
		{
			get { return _isPage; }
			set { _isPage = value; }
		}
		/// <remarks>This is a last version of item</remarks>
		private bool _isLastVersion = false;
		public bool IsLastVersion
		{
			get { return _isLastVersion; }
			set { _isLastVersion = value; }
		}
        private bool _usingUniquePermissions = false;
        public bool UsingUniquePermissions
        {
            get { return _usingUniquePermissions; }
            set { _usingUniquePermissions = value; }
        }

        private bool _isWelcomePage = false;

        public bool IsWelcomePage
        {
            get { return _isWelcomePage; }
            set { _isWelcomePage = value; }
        }

        private bool _reCommitProperties = false;

        public bool ReCommitProperties
        {
            get { return _reCommitProperties; }
            set { _reCommitProperties = value; }
        }

        /// <summary>
        /// These public fields have no initializer, so they stay null or false until a caller
        /// assigns them.
        /// </summary>
        public List<InfoItem> _pagecomment;

        public string _parentUrl;

        public bool _ismodernpage;

        private bool _updateoverwrite = false;

        public bool Updateoverwrite
        {
            get { return _updateoverwrite; }
            set { _updateoverwrite = value; }
        }

		#endregion Properties
	}
}
