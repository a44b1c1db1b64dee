/*
 * Collects the inputs for creating a new site beneath a target item, and resolves the language,
 * site template and owner from the given ID, template name and login. The resolving setters read
 * InfoStore, so every field is filled first and the setters run last. LanguageID is set before
 * TemplateName, so the template lookup already uses the requested language.
 */
using System;

using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.Common.Security;

namespace Talnelio.DE2.SPS2003
{
	public struct CreateNewSiteConfiguration
	{
		public SPS2003InfoStore		InfoStore;
		public CompositeInfoItem	TargetItem;
		public string				Url;
		public string				Title;
		public string				Description;
		private int					_languageID;
		private SPS2003Language		_language;
		private string				_templateName;
		private SPS2003SiteTemplate _template;
		public bool					UseUniquePermissions;
		private string				_ownerLogin;
		private ADUser				_owner;

		/// <summary>
		/// The URL is built from the target: target Url A, separator "/" and title T give
		/// A/sites/T. The language is 0, and no template, no owner and no unique permissions are
		/// set.
		/// </summary>
		public CreateNewSiteConfiguration( CompositeInfoItem targetItem, string title ) : 
			this( targetItem, targetItem.Url + targetItem.InfoStore.UrlSeparator + "sites" + targetItem.InfoStore.UrlSeparator + title, title, "", 0, "", "", false )
		{
		}
		/// <summary>
		/// The target is found by URL in the store; an item that is not a CompositeInfoItem fails
		/// the cast.
		/// </summary>
		public CreateNewSiteConfiguration( InfoStore infoStore, string targetUrl, string url, string title, string description,
								int languageID, string templateName, string ownerLogin, bool useUniquePermissions )
			: this( (CompositeInfoItem)infoStore[targetUrl], url, title, description, languageID, templateName, ownerLogin, useUniquePermissions ) {}

		public CreateNewSiteConfiguration( CompositeInfoItem targetItem, string url, string title, string description,
											int languageID, string templateName, string ownerLogin, bool useUniquePermissions )
		{
			if ( targetItem == null )
			{
				throw new ArgumentNullException( "targetItem" );
			}

			InfoStore				= (SPS2003InfoStore)targetItem.InfoStore;
			TargetItem				= targetItem;
			Url						= url;
			Title					= title;
			Description				= description;
			UseUniquePermissions	= useUniquePermissions;

			// _languageID starts at -1, so the LanguageID setter still runs for ID 0, which the
			// short constructor passes.
			_languageID				= -1;
			_language				= null;

			// The empty template name and login act as start values; an argument equal to one of
			// them skips that lookup.
			_templateName			= "";
			_template				= null;

			_ownerLogin				= "";
			_owner					= null;

			LanguageID				= languageID;
			TemplateName			= templateName;			
			OwnerLogin				= ownerLogin;
		}

		public SPS2003Language Language
		{
			get
			{
				return this._language;
			}
		}
		public int LanguageID
		{
			get
			{
				return this._languageID;
			}

			// Changing the language also looks the current template name up again in the new
			// language.
			set 
			{
				if ( this._languageID == value )
				{
					return;
				}

				this._languageID = value;
				this._language = this.InfoStore.GetLanguageById( this._languageID );

				// During construction the template name is still at its start value here, so no
				// template lookup happens until TemplateName is assigned.
				if ( this._templateName != null && this._templateName.Length > 0 )
				{
					this._template = this.InfoStore.GetSiteTemplateByName( this._templateName, false, this._languageID );
				}
			}
		}

		public SPS2003SiteTemplate Template
		{
			get
			{
				return this._template;
			}
		}
		public string TemplateName
		{
			get
			{
				return this._templateName;
			}

			set
			{
				if ( this._templateName == value )
				{
					return;
				}

				this._templateName = value;

				// The lookup uses the current _languageID; a null name keeps the template found
				// earlier.
				if ( this._templateName != null )
				{
					this._template = this.InfoStore.GetSiteTemplateByName( this._templateName, false, this._languageID );
				}
			}
		}

		public ADUser Owner
		{
			get
			{
				return this._owner;
			}
		}
		public string OwnerLogin
		{
			get
			{
				return this._ownerLogin;
			}

			set
			{
				if ( this._ownerLogin == value )
				{
					return;
				}

				this._ownerLogin = value;

				if ( this._ownerLogin != null )
				{
					// The login is matched against user names ignoring case, and the first match
					// that is an ADUser wins; with no match the earlier owner stays.
					foreach ( User user in this.InfoStore.InfoStoreSecurity.Users )
					{
						if ( string.Compare( user.Name, this._ownerLogin, true ) == 0 && user is ADUser )
						{
							this._owner = (ADUser)user;
							return;
						}
					}
				}
			}
		}
	}
}
