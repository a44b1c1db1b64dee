/*
 * Renames one item in its store and records the change as a commit. The constructor replaces the
 * requested name with the store's legal name for documents and for folders that are not lists,
 * when the new name differs ignoring case. `ConcreteExecute` saves the current display name and
 * renames every version, or only the last version for non-document files. For lists it also
 * renames the child property set. `GetProperties` and `SetProperties` persist id, type, new name
 * and old name by position.
 */
using System;
using Talnelio.DE2.BusinessLogic;
using System.Collections;
using Talnelio.DE2.DataAccess;

namespace Talnelio.DE2.SPS2003
{
    public class RenameSPS2003ItemCommand : CommitItemCommand
    {
        private string _newName;
        private string _oldName;

        public RenameSPS2003ItemCommand()
        {
        }

        public RenameSPS2003ItemCommand(InfoItem infoItem, string newName)
            : base(infoItem)
        {
            InfoItem ii = base.FirstItem;
            _newName = newName;
            // A change of case only, such as "Report.docx" to "report.DOCX", skips legalization
            // and keeps the name exactly as given.
            if (((ii is SPS2003File && ((SPS2003File)ii).IsDocument) ||
                 ii is SPS2003Folder && (ii is SPS2003BaseList == false)) &&
                String.Compare(ii.Name, newName, true) != 0)
            {
                _newName = InfoStore.GetLegalNameForItem(ii.GetType(), ii.Parent, newName, true, null);
            }
            CommitInfoItem = infoItem;
        }
        public override bool CanExecuteAsync => true;
     
        public override string Description => "Renaming item";
        
        public override CommitCommandType CommandType => CommitCommandType.RenameItem;

        protected override bool ConcreteEnabled
        {
            get
            {
                // Enabled only while the store is ready and an item is attached.
                return (this.InfoStore.IsReady && Item != null);
            }
        }

        protected override bool ConcreteExecute()
        {
            InfoItem infoItem = Item;
            // Captured before renaming so `GetProperties` can store the previous name.
            _oldName = infoItem.DisplayName;
            try
            {
                InfoStore infoStore = infoItem.InfoStore;
                // Non-document files have only their last version renamed.
                if (infoItem is SPS2003File && !((SPS2003File)infoItem).IsDocument)
                {
                    //a file but not a doc, meaning it is an asp file
                    infoStore.RenameItem(infoItem.LastVersion, _newName);
                }
                else
                {
                    foreach (InfoItem ii in infoItem.Versions)
                    {
                        // Each version is flagged for overwrite before it is renamed.
                        ii.UpdateOverWrite = true;
                        infoStore.RenameItem(ii, _newName);
                    }
                }
                // After the item itself is renamed, a list's child property set is renamed to the
                // list's `Url`.
                if (infoItem is SPS2003BaseList)
                {
                    (infoItem as SPS2003BaseList).ChildrenPropertySet.SetName(infoItem.Url);
                }
            }
            catch
            {
                // Any exception yields false; versions renamed before the failure stay renamed.
                return false;
            }
            return true;
        }

        /// <summary>
        /// The order must match `SetProperties`: id, type name, new name, old name.
        /// </summary>
        public override ArrayList GetProperties()
        {
            ArrayList props = new ArrayList(4);
            props.Add(_infoItem.Id.ToString());
            props.Add(_infoItem.GetType().ToString());
            props.Add(_newName);
            props.Add(_oldName);
            return props;
        }

        public override void SetProperties(ArrayList properties, IItemContainer container)
        {
            int infoItemId = int.Parse(properties[0].ToString());
            Type infoItemType = base.GetType().Assembly.GetType(properties[1].ToString());
            InfoItem infoItem = (InfoItem)container.GetInfoItemByDbId(infoItemId, infoItemType);
            _infoItem = infoItem;
            _commitInfoItem = _infoItem;
            // The null-conditional lets a stored null name come back as null instead of throwing.
            _newName = properties[2]?.ToString();
            _oldName = properties[3]?.ToString();
        }

        /// <summary>
        /// The new name is added even when no item is attached, so the list then holds one entry.
        /// </summary>
        public override ArrayList GetParameters()
        {
            ArrayList props = new ArrayList();
            if (_infoItem != null)
            {
                props.Add(this.FirstItem.InfoStore.GetType().ToString());
                props.Add(this.FirstItem.InfoStore.Location.ToString());
                props.Add(_infoItem.Url);
            }
            props.Add(_newName);
            return props;
        }

        public string NewName => this._newName;

        public string OldName
        {
            set
            {
                this._oldName = value;
            }

            get
            {
                return this._oldName;
            }
        }
    }
}
