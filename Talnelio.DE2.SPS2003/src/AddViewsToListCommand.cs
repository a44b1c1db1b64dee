/*
 * Records a target list and a source item as one commit step, and its own execution changes
 * nothing and reports success. The list's view-handling option and views are read live from the
 * target list, not copied. GetProperties writes database ids and type names into a five-entry
 * ArrayList, and SetProperties rebuilds both items from it. It finds the source item through the
 * project's source store of the recorded type and that store's database handler. The command
 * reports that it cannot run asynchronously.
 */
namespace Talnelio.DE2.SPS2003
{
    using Talnelio.Common;
    using Talnelio.Common.SPS2003Handler;
    using Talnelio.DE2.BusinessLogic;
    using System;
    using System.Collections;

    public class AddViewsToListCommand : CommitItemCommand
    {
        private SPS2003BaseList _list;
        private InfoItem _sourceList;

        public AddViewsToListCommand()
        {
        }

        public AddViewsToListCommand(SPS2003BaseList list, InfoItem sourceList)
            : base(list)
        {
            // The list is stored both as the committed item and in the typed field, so
            // SetProperties has to assign both again when it restores the command.
            _commitInfoItem = list;
            _list = list;
            _sourceList = sourceList;
        }

        public override Talnelio.DE2.BusinessLogic.CommitCommandType CommandType
        {
            get
            {
                return Talnelio.DE2.BusinessLogic.CommitCommandType.AddViewsToList;
            }
        }

        public override string Description
        {
            get
            {
                return "Add views to the list";
            }
        }

        /// <summary>
        /// Returns true without touching the list; the work is carried only by the list, source and
        /// view data this command exposes.
        /// </summary>
        protected override bool ConcreteExecute()
        {
            return true;
        }

        public override bool CanExecuteAsync
        {
            get
            {
                return false;
            }
        }

        public Talnelio.Common.SPS2003Handler.ListHandleViews HandleViewsOption
        {
            get
            {
                return _list.HandleViewsOption;
            }
        }

        public Talnelio.Common.SPS2003Handler.SPHandlerViewCollection Views
        {
            get
            {
                return _list.Views;
            }
        }

        public Talnelio.DE2.SPS2003.SPS2003BaseList List
        {
            get
            {
                return _list;
            }
        }
        public Talnelio.DE2.BusinessLogic.InfoItem SourceList
        {
            get
            {
                return _sourceList;
            }
        }

        public override ArrayList GetProperties()
        {
            // Entry order is [0] target id, [1] target full type name, [2] source id, [3] source
            // full type name, [4] source store short type name; SetProperties reads by these
            // indexes, so the two must change together.
            ArrayList arrayList = new ArrayList(5);
            arrayList.Add(_commitInfoItem.Id);
            arrayList.Add(((object)_commitInfoItem).GetType().ToString());
            arrayList.Add(_sourceList.Id);
            arrayList.Add(((object)_sourceList).GetType().ToString());
            arrayList.Add(((object)_sourceList.InfoStore).GetType().Name);

            return arrayList;
        }

        public override void SetProperties(ArrayList properties, Talnelio.DE2.DataAccess.IItemContainer container)
        {
            int Id = int.Parse(properties[0].ToString());
            // Resolves the type in this command's assembly; Assembly.GetType returns null when the
            // name is not found there.
            Type type = GetType().Assembly.GetType(properties[1].ToString());
            _list = (SPS2003BaseList)container.GetInfoItemByDbId(Id, type);
            _commitInfoItem = _list;
            // Also setting _infoItem lets GetParameters produce entries for a restored command.
            _infoItem = _list;

            int SId = int.Parse(properties[2].ToString());
            string name = properties[4].ToString();

            // The source store is chosen by its short type name from entry 4 and the Source
            // location; returning early leaves _sourceList unchanged, which is null on a
            // default-constructed command.
            Talnelio.DE2.BusinessLogic.InfoStore infoStore = _list.InfoStore.InfoProject.GetInfoStoreByType(name, Talnelio.DE2.BusinessLogic.InfoStoreLocation.Source);

            if (infoStore == null)
            {
                return;
            }

            // The source type is resolved in the store's assembly, since the source item can come
            // from a different store implementation than the target.
            Type instype = ((object)infoStore).GetType().Assembly.GetType(properties[3].ToString());
            Talnelio.DE2.DataAccess.InfoStoreDbHandler dbhandler;
            // TryGetValue sets dbhandler to null when the store has no handler entry, which the
            // next check catches.
            _list.InfoStore.InfoProject.StoresDbHandlers.TryGetValue(infoStore, out dbhandler);

            if (dbhandler == null)
            {
                return;
            }

            // The as cast yields null instead of throwing when the loaded object is not an
            // InfoItem.
            _sourceList = dbhandler.GetInfoItemByDbId(SId, instype) as Talnelio.DE2.BusinessLogic.InfoItem;
        }

        public override System.Collections.ArrayList GetParameters()
        {
            ArrayList parametres = new ArrayList();

            // Returns an empty list when no item is set; otherwise three entries: store full type
            // name, store location, item URL.
            if (_infoItem != null)
            {
                parametres.Add(((object)FirstItem.InfoStore).GetType().ToString());
                parametres.Add(FirstItem.InfoStore.Location.ToString());
                parametres.Add(_infoItem.Url);
            }

            return parametres;
        }
    }
}
