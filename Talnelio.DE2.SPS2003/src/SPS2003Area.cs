/*
 * Represents an area node built on the site type, created either from explicit values or from an
 * Area object whose language is mapped to the store's language by LCID. Every constructor passes
 * its values on to the base site constructor. Both name and URL hooks are empty, child items are
 * limited to a fixed set of exact types, and the open-command URL is withheld while the area has
 * no GUID.
 */
using System;
using System.Collections.Generic;

using Talnelio.DE2.BusinessLogic;

using Talnelio.Common.SPS2003Handler;

namespace Talnelio.DE2.SPS2003
{
	public class SPS2003Area : SPS2003Site
	{
		public SPS2003Area( SPS2003Area parent, SPS2003Language language, string url, string name, string title, Guid guid ) : this( parent.InfoStore, parent, language, url, name, title, guid )
		{
		}

		/// <summary>
		/// The Area's Url is passed as both url and name, and its Name becomes the title; a null
		/// Area language stays null rather than being looked up.
		/// </summary>
		public SPS2003Area( SPS2003Area parent, Area area ) : 
			this
				(
					parent.InfoStore,
					parent,
					area.Language == null ? null : parent.InfoStore.GetLanguageById( area.Language.LCID ),
					area.Url,
					area.Url,
					area.Name,
					area.Guid
				)
		{
			// Runs after the whole constructor chain, so this metadata is set on a fully built
			// item.
			SourceSiteCustomMetaData = area.SourceSiteCustomMetaData;
		}

		/// <summary>
		/// Without a GUID the area gets Guid.Empty, which makes UrlForOpenCommand return null.
		/// </summary>
		public SPS2003Area( SPS2003Area parent, SPS2003Language language, string url, string name, string title ) : this( parent.InfoStore, parent, language, url, name, title, Guid.Empty )
		{
		}

		public SPS2003Area( SPS2003InfoStore infoStore, CompositeInfoItem parent, SPS2003Language language, string url, string name, string title, Guid guid )
			: this( infoStore, parent, language, url, name, title, null, guid )
		{
		}

		public SPS2003Area( SPS2003InfoStore infoStore, CompositeInfoItem parent, SPS2003Language language, string url, string name, string title, string description, Guid guid ) : this( infoStore, parent, language, url, name, title, description, guid, null )
		{
		}

		public SPS2003Area( SPS2003InfoStore infoStore, CompositeInfoItem parent, SPS2003Language language, string url, string name, string title, string description, Guid guid, Dictionary<string, string> propertyBag ) : base( infoStore, parent, language, url, name, title, description, guid, propertyBag )
		{
		}
	
		/// <summary>
		/// Both hooks are empty, so whatever the base class does in them never happens for areas.
		/// </summary>
		protected override void CalcUrlByName()
		{}

		protected override void CalcNameByUrl()
		{}

		/// <summary>
		/// The types are compared exactly, so classes derived from the listed types are rejected.
		/// </summary>
		protected override bool IsValidChildItemTypes( Type type )
		{
			return
			(
				type == typeof( SPS2003Area ) ||
				type == typeof( SPS2003DocumentLibrary ) ||
				type == typeof( SPS2003ImageLibrary ) ||
				type == typeof( SPS2003List ) ||
				type == typeof( SPS2003AreaListing )
			);
		}

		public override string UrlForOpenCommand
		{
			get
			{
				if ( this._guid == Guid.Empty )
				{
					return null;
				}
				
				return base.UrlForOpenCommand;
			}
		}
		
		/// <summary>
		/// True for SPS2003Area and for any class derived from it; false for null.
		/// </summary>
		public static bool IsOrParentOfType(Type type)
		{
			return type != null && (type == typeof(SPS2003Area) || type.IsSubclassOf(typeof(SPS2003Area)));
		}
	}
}
