/*
 * Copies the web parts of a source page onto a target page as a commit command. `GetProperties`
 * writes six values: target id and type, source id and type, the source store's type name, and the
 * committed web parts text. `SetProperties` reads them back in that order, resolving the target
 * through the given container and the source through the project's source-store database handler.
 * `ConcreteExecute` works on the latest version of both pages. Assigning a new `CommittedWebParts`
 * value notifies the target's store.
 */
using System;
using System.Collections;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.DataAccess;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.DE2.SPS2003
{
    public class AddWebPartsCommand : CommitItemCommand
    {
        /// <summary>
        /// Persisted as the sixth property. It starts empty in the main constructor and goes
        /// through `CommittedWebParts` when changed from outside.
        /// </summary>
        private string _committedWebParts;
        private InfoItem _sourceFile;

        /// <summary>
        /// Leaves every field null; `SetProperties` is what fills them when a stored command is
        /// rebuilt.
        /// </summary>
        public AddWebPartsCommand()
        {
        }

        public AddWebPartsCommand(InfoItem file, InfoItem sourceFile)
            : base(file)
        {
            if (sourceFile == null)
            {
                throw new NullReferenceException("sourceFile");
            }
            // The target item is also the item being committed, so both base fields point at it.
            _commitInfoItem = _infoItem;
            _sourceFile = sourceFile;
            _committedWebParts = string.Empty;
        }
        public override string Description => "Add Webparts to page";

        /// <summary>
        /// The order here is the contract with `SetProperties`, which reads index 0 to 5 by
        /// position; reordering either side breaks restoring.
        /// </summary>
        public override ArrayList GetProperties()
        {
            ArrayList props = new ArrayList(6);
            props.Add(base.FirstItem.Id);
            props.Add(base.FirstItem.GetType().ToString());
            props.Add(_sourceFile.Id);
            props.Add(_sourceFile.GetType().ToString());
            props.Add(_sourceFile.InfoStore.GetType().Name);
            props.Add(_committedWebParts);
            return props;
        }

        public override void SetProperties(ArrayList properties, IItemContainer db)
        {
            int infoItemId = int.Parse(properties[0].ToString());
            // The type name is resolved in this command's own assembly. `Assembly.GetType` returns
            // null for a name it cannot find there.
            Type infoItemType = base.GetType().Assembly.GetType(properties[1].ToString());
            SPS2003File infoItem = (SPS2003File)db.GetInfoItemByDbId(infoItemId, infoItemType);
            _infoItem = infoItem;
            _commitInfoItem = infoItem;

            int sourceId = int.Parse(properties[2].ToString());
            Type sourceType = base.GetType().Assembly.GetType(properties[3].ToString());
            string sourceStoreName = properties[4].ToString();
            // The source store is found by the stored type name among the project's stores at the
            // Source location, not through the container passed in.
            InfoStore sourceStore = infoItem.InfoStore.InfoProject.GetInfoStoreByType(sourceStoreName, InfoStoreLocation.Source);

            // If the store or its handler is missing, the method returns early. `_sourceFile` and
            // `_committedWebParts` then keep whatever they held before.
            if (sourceStore == null)
            {
                return;
            }
            InfoStoreDbHandler store;
            infoItem.InfoStore.InfoProject.StoresDbHandlers.TryGetValue(sourceStore, out store);
            if (store == null)
            {
                return;
            }
            // The source item is looked up through the source store's own database handler,
            // because its id belongs to that store.
            _sourceFile = (SPS2003File)store.GetInfoItemByDbId(sourceId, sourceType);
            _committedWebParts = properties[5].ToString();

        }

        public override CommitCommandType CommandType => CommitCommandType.AddWebPartsToFile;

        public override ArrayList GetParameters()
        {
            ArrayList parameters = new ArrayList(4);
            if (_infoItem != null)
            {
                parameters.Add(this.FirstItem.InfoStore.GetType().ToString());
                parameters.Add(this.FirstItem.InfoStore.Location.ToString());
                // Null if _sourceFile was never restored by SetProperties.
                parameters.Add(_sourceFile?.Url);
                parameters.Add(this.FirstItem.Url);
            }
            return parameters;
        }

        protected override bool ConcreteExecute()
        {
            SPS2003File file = base.FirstItem.LastVersion as SPS2003File;
            TzSPWebPartCollection wps = ((SPS2003File)_sourceFile.LastVersion).TzSPWebPartCollection;
            // A null or empty collection copies nothing, and the command still reports success.
            if (wps != null && wps.Count > 0)
            {
                Log.WriteLine(LogLevel.Warning, this, "Deploying '{0}' WebParts from source page '{1}' to target page '{2}'", wps.Count, _sourceFile.Url, file.Url);
                //we have the same webparts in both tzsowsservice and webpartshandler classes which are different, so copy just values
                foreach (TzSPWebPart webPart in wps)
                {
                    file.TzSPWebPartCollection.Add((TzSPWebPart)webPart.Clone());
                }
            }
            return true;
        }
        public InfoItem SourceFile => this._sourceFile;

        public string CommittedWebParts
        {
            get
            {
                return this._committedWebParts;
            }
            set
            {
                // The comparison ignores case, so changing "Zone1" to "zone1" counts as no change
                // and sends no notification.
                if (String.Compare(value, this._committedWebParts, true) == 0)
                {
                    return;
                }
                this._committedWebParts = value;

                // The store is told only after the new value is stored, so it sees the updated
                // text.
                base.FirstItem.InfoStore.ModifyCommandExecuted(this);
            }
        }
    }
}
