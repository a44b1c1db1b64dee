/*
 * Base for commit commands that pair a security entity with an info item. It never runs
 * asynchronously and reports the security-entity commit kind. It saves and restores both objects
 * as triples of id, assembly name and type name.
 */
using System;
using System.Collections;
using Talnelio.Common;
using Talnelio.Common.Security;
using Talnelio.DE2.DataAccess;

namespace Talnelio.DE2.BusinessLogic.Security
{
    public abstract class CommitItemSecurityEntityCommand : CommitItemCommand
    {
        protected SecurityEntity _entity;
        #region constructor
        protected CommitItemSecurityEntityCommand()
        {
        }
        
        protected CommitItemSecurityEntityCommand(InfoItem owner) : base(owner)
        {
            CommitInfoItem = _infoItem;
        }
        #endregion
        
        public override bool CanExecuteAsync
        {
            get
            {
                return false;
            }
        }
        public override CommitCommandType CommandType
        {
            get
            {
                return CommitCommandType.SecurityEntity;
            }
        }

        /// <summary>
        /// Six values: indexes 0 to 2 describe the security entity and 3 to 5 the item, each as
        /// database id, assembly full name and type full name.
        /// </summary>
        public override ArrayList GetProperties()
        {
            return new ArrayList
            {
                _entity.Id,
                _entity.GetType().Assembly.FullName,
                _entity.GetType().FullName,
                FirstItem.Id,
                FirstItem.GetType().Assembly.FullName,
                FirstItem.GetType().FullName
            };
        }

        /// <summary>
        /// Reads the six values written by GetProperties; each id is parsed with Int32.Parse, so a
        /// non-numeric value throws FormatException.
        /// </summary>
        public override void SetProperties(ArrayList properties, IItemContainer db)
        {
            //security entity
            var entitydbid = Int32.Parse(properties[0].ToString());
            var entityAssemblyName = properties[1].ToString();
            var entityFullName = properties[2].ToString();

            Type entityType = db.GetItemAssembly(entityAssemblyName).GetType(entityFullName);

            this._entity = (SecurityEntity)db.GetSecurityItemByDbId(entitydbid, entityType);

            //security item
            var itemdbid = Int32.Parse(properties[3].ToString());
            var itemAssemblyName = properties[4].ToString();
            var itemFullName = properties[5].ToString();

            Type itemType = db.GetItemAssembly(itemAssemblyName).GetType(itemFullName);
            this._infoItem = (InfoItem)db.GetInfoItemByDbId(itemdbid, itemType);
            // CommitInfoItem must follow the restored item, as in the constructor, so the commit
            // targets it.
            this.CommitInfoItem = _infoItem;
        }

        public SecurityEntity SecurityEntity
        {
            get { return _entity; }
        }
    }
}
