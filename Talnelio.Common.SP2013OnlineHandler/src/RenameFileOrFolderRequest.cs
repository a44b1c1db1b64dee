using System;
using System.Collections.Generic;
using Talnelio.Common.SPS2007Handler;

namespace Talnelio.Common.SP2013OnlineHandler
{
    /// <summary>
    /// Use this class to store specifics about rename request
    /// </summary>
   public class RenameFileOrFolderRequest
    {
       /// <summary>
       /// Relevant only for get by url  (GetObjectProperties)
       /// </summary>
        public TSPFileSystemObjectType TypeFileOrFolder { get; set; }
       /// <summary>
       /// In environments prior 2013, use relative url,  otherwise, use your server relative url (alt: use GetByID)
       /// </summary>
        public string ItemUrl { get; set; }
       /// <summary>
       /// Use the server relative url
       /// </summary>
        public string NewItemUrl { get; set; }
       /// <summary>
       /// Server relative url
       /// </summary>
        public string WebUrl { get; set; }
       /// <summary>
       /// ListId, for when you can use GetByID
       /// </summary>
        public Guid ListId { get; set; }

       /// <summary>
       /// Item Id, for when you can use GetByID
       /// </summary>
        public int ItemId { get; set; }
        /// <summary>
        /// Field values to set on the renamed item, keyed by field name.
        /// </summary>
        public Dictionary<string, object> Properties { get; set; }
    }
}
