using System;
using Talnelio.Common;

namespace Talnelio.DE2.SPS2003
{
    [Serializable]
    public class SPS2003FileExtraData
    {
        public string SourceXml;

        public string ParentItemUrl;

        public string VersionComments;

        public string LinkedItemUrl;

        public string PageZones;

        public string ProgId;


        public bool IsMigrationAPIMigratedItem;
        public string InfoItemUniqueId;
        public int ExistingItemID;
        public bool DummyFileItem;
        /// <summary>
        /// adding the attachment info - as SPS2007 manage attachment in a different way
        /// </summary>
        public FileDetails[] Attachments;
        /// <summary>
        /// adding the page web parts
        /// </summary>
        public Talnelio.Common.SPS2003Handler.TzSPWebPart[] PageWebParts;


        public SPS2003FileExtraData() { }


        /// <summary>
        /// Expects a non-null file. Collections that are empty on the file stay null here instead
        /// of holding empty arrays.
        /// </summary>
        public SPS2003FileExtraData(SPS2003File file)
        {
            // Only the URLs of the parent and linked items are stored, not the items themselves.
            ParentItemUrl = file.ParentItem != null ? file.ParentItem.Url : null;
            VersionComments = file.VersionComments;
            LinkedItemUrl = file.LinkToItem != null ? file.LinkToItem.Url : null;


            if (file.Attachments.Length != 0)
            {
                //serializing the attachments to xml here fails, as FileDetails is not known statically,
                //so we pass the array directly
                Attachments = file.Attachments;
            }
            if (file.SourceXml != null)
                SourceXml = Utils.SerializeToXml(file.SourceXml);

            if (file.TzSPWebPartCollection.Count > 0)
            {
                PageWebParts = file.TzSPWebPartCollection.ToArray();
            }
            if (!string.IsNullOrEmpty(file.ProgId))
            {
                ProgId = file.ProgId;
            }
            if (!string.IsNullOrEmpty(file.PageZones))
            {
                PageZones = file.PageZones;
            }
            IsMigrationAPIMigratedItem = file.IsMigrationAPIMigratedItem;
            InfoItemUniqueId = file.InfoItemUniqueId;
            // DummyFileItem carries the file's ExecuteDeleteBeforeCommit flag.
            DummyFileItem = file.ExecuteDeleteBeforeCommit;
            ExistingItemID = file.ExistingItemID;  
        }
    }
}
