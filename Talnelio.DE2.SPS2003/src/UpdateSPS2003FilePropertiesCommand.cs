/*
 * Records a file-properties change as a commit command that does no work when executed. The file
 * is passed to the constructor or reloaded through SetProperties. GetProperties saves only the
 * file's id, and SetProperties reads that id back to fetch the SPS2003File from the item
 * container. GetParameters reports the store type, store location and item URL.
 */
using System;
using System.Collections;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.DataAccess;

namespace Talnelio.DE2.SPS2003
{
    public class UpdateSPS2003FilePropertiesCommand : CommitItemCommand
    {
        private SPS2003File _file;

        /// <summary>
        /// Leaves _file null until SetProperties fills it.
        /// </summary>
        public UpdateSPS2003FilePropertiesCommand()
        {
        }

        public UpdateSPS2003FilePropertiesCommand(SPS2003File file)
            : base(file)
        {
            if (file == null)
            {
                // This check runs after the base constructor has already received file.
                throw new NullReferenceException("file");
            }

            _file = file;
            // Takes the commit item from the inherited _infoItem field instead of from file.
            _commitInfoItem = _infoItem;
        }

        public override bool CanExecuteAsync
        {
            get { return true; }
        }

        public override string Description
        {
            get { return "Modifying file properties"; }
        }

        public override CommitCommandType CommandType
        {
            get
            {
                return CommitCommandType.ModifyFileProperties;
            }
        }

        /// <summary>
        /// Does nothing and reports success.
        /// </summary>
        protected override bool ConcreteExecute()
        {
            return true;
        }

        public override ArrayList GetProperties()
        {
            // The file id is the only saved state. For example, Id 42 becomes the list {42}.
            return new ArrayList(new[] { _file.Id });
        }
        
        public override void SetProperties(ArrayList properties, IItemContainer db)
        {
            // Reads the first entry back as an int: 42 is converted to "42" and then parsed to 42.
            int id = Int32.Parse(properties[0].ToString());
            _file = (SPS2003File)db.GetInfoItemByDbId(id, typeof(SPS2003File));
            _infoItem = _file;
            // Sets all three item fields so they refer to the same reloaded file.
            _commitInfoItem = _file;
        }

        public override ArrayList GetParameters()
        {
            var result = new ArrayList();

            // Without an item the list is empty. Otherwise it holds three entries: store type
            // name, store location, URL.
            if (_infoItem != null)
            {
                result.Add(FirstItem.InfoStore.GetType().ToString());
                result.Add(FirstItem.InfoStore.Location.ToString());
                result.Add(_infoItem.Url);
            }

            return result;
        }

        public SPS2003File File
        {
            get { return _file; }
        }
    }
}
