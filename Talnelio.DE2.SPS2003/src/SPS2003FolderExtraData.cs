/*
 * Holds serializable extra data taken from an SPS2003Folder: its deploy source URL and the type
 * name of that source's info store, its serialized source XML, its metadata defaults, and its
 * migration flag and unique id. The parameterless constructor leaves every field at its default.
 */
using System;
using System.Collections.Generic;
using Talnelio.Common;
using Talnelio.Common.SPS2007Handler;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
    [Serializable]
    public class SPS2003FolderExtraData
    {
        public string SourceXml;
        public bool IsMigrationAPIMigratedItem;
        public string InfoItemUniqueId;
        public string DeploySourceUrl;
        public string DeploySourceInfoStore;
        public List<MetaDataDefaults> MetaDataDefault;
        
        public SPS2003FolderExtraData() { }


        /// <summary>
        /// A null folder leaves every field at its default.
        /// </summary>
        public SPS2003FolderExtraData(SPS2003Folder folder)
        {
            if (folder != null && folder.DeploySource != null)
            {
                DeploySourceUrl = folder.DeploySource.Url;
                // Only the short type name is stored, without the namespace.
                DeploySourceInfoStore=folder.DeploySource.InfoStore.GetType().Name;
            }
            if (folder != null && folder.SourceXml != null)
                SourceXml = Utils.SerializeToXml(folder.SourceXml);
            if (folder!=null && folder.MetaDataDefaults !=null)
            {
                // This assigns the folder's own list object, not a copy.
                MetaDataDefault = folder.MetaDataDefaults;
            }
            if (folder != null)
            {
                IsMigrationAPIMigratedItem = folder.IsMigrationAPIMigratedItem;
                InfoItemUniqueId = folder.InfoItemUniqueId;
            }
        }

    }
}
