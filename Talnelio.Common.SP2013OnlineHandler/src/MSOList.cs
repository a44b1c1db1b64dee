using System;
using Talnelio.Common.MSOHandler;
using PropertyCollection = Talnelio.Common.SPS2003Handler.PropertyCollection;

namespace Talnelio.Common.SP2013OnlineHandler
{
    ///<summary>
    /// This class describes an sps list in the sps's content
    ///</summary>
    [Serializable]
    public class MSOList
    {
        /// <summary>
        /// The list as the Deployer's list items (050's ListItem) hold it: its name, url, id, site,
        /// versioning settings and fields.
        /// </summary>
        public static implicit operator Talnelio.Common.SPS2003Handler.SPList(MSOList list)
        {
            if (list == null)
                return null;
            var site = new Talnelio.Common.SPS2003Handler.Site(Guid.Empty, null, list.ParentSiteUrl);
            var result = new Talnelio.Common.SPS2003Handler.SPList(list.Title ?? list.Name, list.Url, site, list.ID, list.EnableVersioning, list.EnableModeration);
            result.EnableMinorVersion = list.EnableMinorVersion;
            result.RequireCheckout = list.ForceCheckout;
            result.Description = list.Description ?? "";
            result.ServerTemplate = (int)list.ServerTemplate;
            result.Properties = list.Properties;
            return result;
        }

        public string Name { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public string ParentSiteUrl { get; set; }
        public Guid ID { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The server template identifies the kind of list, for example a document library or a
        /// meeting list.
        /// </summary>
        public SPListTemplateType ServerTemplate { get; set; }

        /// <summary>
        /// Gets/Sets the listProperties
        /// </summary>
        public PropertyCollection Properties { get; set; }
        /// <summary>
        /// The base type separates document libraries from generic lists.
        /// </summary>
        public SPBaseType BaseType { get; set; }
        /// <summary>
        /// Regional settings come from the list's site and are used for dates and numbers.
        /// </summary>
        public RegionalSettings RegionalSettings { get; set; }
        /// <summary>
        /// Flags is kept as a raw string and is not parsed here.
        /// </summary>
        public string Flags { get; set; }

        /// <summary>
        /// Indicates whether list require item to be checked out before it can be edited or deleted.
        /// </summary>
        /// <returns>True if list require item to be checked out before it can be edited or deleted; false if editing or deleting does not require the item to be checked out.</returns>
        public bool ForceCheckout { get; set; }

        /// <summary>
        /// Determines whether the minor version is enabled for this list.
        /// </summary>
        /// <value>true=enabled; false=not enabled.</value>
        public bool EnableMinorVersion { get; set; }

        /// <summary>
        /// Determines whether the content approval moderation status is enabled for this list.
        /// </summary>
        /// <value>true=enabled; false=not enabled.</value>
        public bool EnableModeration { get; set; }

        /// <summary>
        /// A value of true means a list has versioning enabled.
        /// </summary>
        public bool EnableVersioning { get; set; }

        /// <summary>
        /// Determines whether attachments are allowed to be added to the list.
        /// </summary>
        public bool EnableAttachments { get; set; }

        //version is applicable for document library only
        public string Version { get; set; }

    }
}
