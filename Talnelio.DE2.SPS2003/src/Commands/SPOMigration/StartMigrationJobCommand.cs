/*
 * Commit command tied to one InfoItem and a migration package Guid. It runs synchronously and
 * never alongside an IDeployCommand. It is enabled only once its InfoStore is ready and an item is
 * attached. GetProperties and SetProperties round-trip the item id, the item type name and
 * PackageId, in that order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003.Commands.SPOMigration
{
    public class StartMigrationJobCommand : CommitItemCommand, ISPOMigrationPackageCommand
    {
        #region constructors

        public StartMigrationJobCommand()
        {

        }

        public StartMigrationJobCommand(InfoItem item): base(item)
        {
            // Sets the committed item to the same item that is passed to the base constructor.
            CommitInfoItem = item;
        }


        #endregion // constructors
        #region ICommand

        protected override IList<Type> CommandsThatCannotExecuteSimultaniously
        {
            // A new list is built on every read, and it holds only IDeployCommand.
            get { return new List<Type>(new[] { typeof(IDeployCommand) }); }
        }
        #endregion
        public override string Description
        {
            get { return "Start Migration Job"; }
        }

        public override CommitCommandType CommandType => CommitCommandType.StartMigrationJob;

        public override bool CanExecuteAsync => false;

        protected override bool ConcreteEnabled
        {
            get 
            {
                if (!InfoStore.IsReady || _infoItem == null)
                    return false;
                
                return true;
            }
        }

        public override ArrayList GetProperties()
        {
            return new ArrayList(2)
            {
                _infoItem.Id.ToString(), 
                _infoItem.GetType().ToString(),
                PackageId.ToString()
            };
        }

        public override void SetProperties(ArrayList properties, Talnelio.DE2.DataAccess.IItemContainer container)
        {
            var dbId = int.Parse(properties[0].ToString());
            // Uses the container overload that takes the type name string first and the db id
            // second.
            var item = container.GetInfoItemByDbId(properties[1].ToString(), dbId);
            _infoItem = (InfoItem)item;
            _commitInfoItem = _infoItem;
            // Throws a FormatException if the third entry is not a Guid string.
            PackageId = new Guid(properties[2].ToString());
        }

        public override ArrayList GetParameters()
        {
            var parameters = new ArrayList();
            if (_infoItem != null)
            {
                parameters.Add(FirstItem.InfoStore.GetType().ToString());
                parameters.Add(FirstItem.InfoStore.Location.ToString());
                parameters.Add(_infoItem.Url);
            }
            return parameters;
        }

        /// <summary>
        /// Identifies the migration package; it is persisted as the third entry of GetProperties.
        /// </summary>
        public Guid PackageId { get; set; }
        protected override bool ConcreteExecute()
        {
            return true;
        }


    }
}
