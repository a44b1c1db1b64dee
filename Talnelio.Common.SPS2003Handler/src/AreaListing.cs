/*
 * Describes the fixed "Area Listings" list of a site, whose URL is built from the parent site's
 * URL.
 */
namespace Talnelio.Common.SPS2003Handler
{
	public class AreaListing : SPList
	{
		#region Constructor

		public AreaListing(): base()
		{
		}

		public AreaListing(Site parentSite, PropertyCollection propertySet)
			: base("Area Listings", BuildAreaListingUrl(parentSite.Url), parentSite, Constants.AreaListingTypeId, false, false)
		{
			AllowDeletion = false;
			ServerTemplate = 2147483390;
			Properties = propertySet;
		}

		#endregion //Constructor

		public static string BuildAreaListingUrl(string areaUrl)
		{
			// Null gives null; trailing StringSplits.Slash characters are trimmed before the
			// layouts path is appended.
			return (null == areaUrl) ? null : areaUrl.TrimEnd(StringSplits.Slash) + "/_layouts/1033/lstman.aspx";
		}
	}
}
