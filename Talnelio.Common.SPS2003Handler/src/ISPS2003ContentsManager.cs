using System;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// Contents manager for areas and listings. It is IDisposable, so callers should dispose it.
    /// </summary>
    public interface ISPS2003ContentsManager : ISPSContentsManager, System.IDisposable
    {
        /// <summary>
        /// Creates a new BPC area underneath the given parent area 
        /// </summary>
        /// <param name="parentArea">The parent area.  If the area to be created is a top-level area, ParentArea should be null</param>
        /// <param name="areaName">The new name for the area.  The first character must be a letter, and the value may contain only alphanumeric or underscore characters</param>
        /// <param name="description">An optional description for the new area</param>
        /// <param name="author">Optional author for the new area</param>
        /// <param name="areaTemplate">Optional template that the new area will inherit</param>
        /// <returns>The newly created BPC area</returns>
        Area CreateArea(Area parentArea, string areaName, string description, string author, SPWebTemplate areaTemplate);

        /// <summary>
        /// Deletes an existing area
        /// </summary>
        /// <param name="area">The area that should be deleted</param>
        bool DeleteArea(Area area);

        /// <summary>
        /// Adds a listing to a BPC area.
        /// </summary>
        /// <param name="listing">
        /// The <see cref="ListItem"/> that describes the new listing.
        /// The <see cref="ListItem.Location"/> field parameter is used to specify the BPC area Url.<br />
        /// The <see cref="ListItem.ListCreationInfo"/> object should carry the listing creation template name.<br />
        /// and description (custom fields).<br />
        /// The actual list name (<see cref="ListItem.Title"/>) is a GUID.
        /// </param>
        /// <returns>Reference to created list object.</returns>
        /// <seealso cref="ItemBinGet.GetListingTemplateList"/>
        ListItem CreateAreaListing(Item listing);

        /// <summary>
        /// Deletes an existing BPC listing.
        /// </summary>
        void DeleteAreaListing(Item listing);

        /// <summary>
        /// Updates a BPC listing description fields.
        /// </summary>
        Item UpdateAreaListing(Item listing);

        /// <summary>
        /// Retreives a BPC listing from source area (Web).
        /// </summary>
        /// <param name="listingGuid">Internal BPC listing Guid. (list Title)</param>
        Item GetAreaListing(Site area, Guid listingGuid);

        /// <summary>
        /// Retreives all BPC listings from a source bpc object list (IM_Listings).
        /// </summary>
        /// <param name="list">A BPC object list. (IM_Listings)</param>
        ItemCollection GetAreaListings(SPList list);

        /// <summary>
        /// Retreives all BPC sub-areas under a given parent area (Web).
        /// </summary>
        AreaCollection GetSubAreas(Area parentArea);
        /// <summary>
        /// The lite flag picks a lighter retrieval than the overload above. What it leaves out
        /// depends on the implementation.
        /// </summary>
        AreaCollection GetSubAreas(Area parentArea, bool lite);
        /// <summary>
        /// Gets the BPC area url from its Guid
        /// </summary>
        string GetAreaUrl(string serverName, Guid guid);

        /// <summary>
        /// Renames an existing area, the new name may not be the same as the original
        /// </summary>
        /// <param name="area">The area that should be renamed</param>
        /// <param name="newName">The new name for the area</param>
        bool RenameArea(Area area, string newName);

        /// <summary>
        /// Updates the area's Title and Description properties on the client and in ContentDB
        /// </summary>
        /// <param name="area">The BPC area to change</param>
        /// <param name="title">The new Title</param>
        /// <param name="description">The new Description</param>
        bool UpdateAreaProperties(Area area, string title, string description);
    }
}
