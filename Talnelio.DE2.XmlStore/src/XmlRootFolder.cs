using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.XmlStore
{
	/// <summary>
	/// XML data root folder represents a complete XML file
	/// </summary>
	public class XmlRootFolder : XmlFolder, IRootCompositeInfoItem, IInfoItemExportingDetails
	{
		private string _connectionString;
		private string _username;
		private string _password;
		/// <summary>
		/// Defaults to a full download; false means an incremental download.
		/// </summary>
		private bool _fullDownload = true;
		private string _customOptionsData;
		private string _exportSpecData;

		/// <summary>
		/// Initializes a new instance of the <see cref="XmlRootFolder"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="infoStore">The info store.</param>
		/// <param name="url">The URL.</param>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="fullDownload">if set to <c>true</c> [full download].</param>
		public XmlRootFolder(string name, XmlInfoStore infoStore, string url, string connectionString, string username, string password, bool fullDownload)
			: this(name, infoStore, url, connectionString, username, password, fullDownload, null, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="XmlRootFolder"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="infoStore">The info store.</param>
		/// <param name="url">The URL.</param>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="fullDownload">if set to <c>true</c> [full download].</param>
		/// <param name="customOptionsData">The custom options data.</param>
		/// <param name="exportSpecData">The export spec data.</param>
		public XmlRootFolder(string name, XmlInfoStore infoStore, string url, string connectionString, string username, string password, bool fullDownload, string customOptionsData, string exportSpecData)
			: this(name, infoStore, url, connectionString, username, password, fullDownload, customOptionsData, exportSpecData, infoStore.DefaultCompositePropertySet)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="XmlRootFolder"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="infoStore">The info store.</param>
		/// <param name="url">The URL.</param>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="fullDownload">if set to <c>true</c> [full download].</param>
		/// <param name="customOptionsData">The custom options data.</param>
		/// <param name="exportSpecData">The export spec data.</param>
		/// <param name="propertySet">The property set.</param>
		public XmlRootFolder(string name, XmlInfoStore infoStore, string url, string connectionString, string username, string password
			, bool fullDownload, string customOptionsData, string exportSpecData, InfoItemPropertySet propertySet)
			: base(infoStore, null, name, url, null, propertySet)
		{
			// The name is set explicitly because CalcNameByUrl is disabled for roots and would
			// otherwise not supply it.
			this.SetName(name);
			_connectionString = connectionString;
			_username = username;
			_password = password;
			_fullDownload = fullDownload;
			_customOptionsData = customOptionsData;
			_exportSpecData = exportSpecData;
		}
		
		protected override void CalcUrlByName()
		{
			// don't calculate the Url based on the name,
			// because we have in mind the NSF file names.
		}

		protected override void CalcNameByUrl()
		{
			// don't calculate the name by the URL,
			// we have a good name.
		}

		/// <summary>
		/// Gets or sets the connection string.
		/// </summary>
		/// <value>The connection string.</value>
		public string ConnectionString
		{
			get
			{
				return _connectionString;
			}
			set
			{
				// Each setter below raises "ExtraData" only on a real change, so assigning the
				// same value never marks the root as modified.
				if (value == _connectionString)
				{
					return;
				}

				_connectionString = value;
				RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "ExtraData"));
			}
		}

		/// <summary>
		/// Gets or sets the user name.
		/// </summary>
		/// <value>The user name.</value>
		public string Username
		{
			get
			{
				return _username;
			}
			set
			{
				if (value == _username)
				{
					return;
				}

				_username = value;
				RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "ExtraData"));
			}
		}

		/// <summary>
		/// Gets or sets the password.
		/// </summary>
		/// <value>The password.</value>
		public string Password
		{
			get
			{
				return _password;
			}
			set
			{
				if (value == _password)
				{
					return;
				}

				_password = value;
				RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "ExtraData"));
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the whole child structure should be downloaded.
		/// Default value is true, but if set to false, the download will be an incremental download.
		/// </summary>
		/// <value><c>true</c> if [full download]; otherwise, <c>false</c>.</value>
		public bool FullDownload
		{
			get
			{
				return _fullDownload;
			}
			set
			{
				if (value == _fullDownload)
				{
					return;
				}

				_fullDownload = value;
				RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "ExtraData"));
			}
		}

		/// <summary>
		/// Gets or sets the custom options data.
		/// </summary>
		/// <value>The custom options data.</value>
		public string CustomOptionsData
		{
			get
			{
				return _customOptionsData;
			}
			set
			{
				if (value == _customOptionsData)
				{
					return;
				}

				_customOptionsData = value;
				RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "ExtraData"));
			}
		}

		/// <summary>
		/// Gets or sets the export spec data.
		/// </summary>
		/// <value>The export spec data.</value>
		public string ExportSpecData
		{
			get
			{
				return _exportSpecData;
			}
			set
			{
				if (value == _exportSpecData)
				{
					return;
				}

				_exportSpecData = value;
				RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "ExtraData"));
			}
		}
	}
}
