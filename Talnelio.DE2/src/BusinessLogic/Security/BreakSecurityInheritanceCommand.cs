/*
 * Switches one info item to unique permissions by breaking security inheritance, as a commit
 * command of the security-inheritance kind. It can be written out to a property list and rebuilt
 * from it against an item container, carrying a package Guid along with the item.
 */
using System;
using System.Collections;
using Talnelio.Common;
using Talnelio.DE2.DataAccess;

namespace Talnelio.DE2.BusinessLogic.Security
{
    public class BreakSecurityInheritanceCommand : CommitItemCommand, ISPOMigrationPackageSecurityCommand
    {
        #region constructors

        public BreakSecurityInheritanceCommand()
        {
        }
        
        /// <summary>
        /// CommitInfoItem is pointed at _infoItem, so the commit targets the item given here.
        /// </summary>
        public BreakSecurityInheritanceCommand(InfoItem item) : base(item)
        {
            CommitInfoItem = _infoItem;
        }
        #endregion

        /// <summary>
        /// Requires the store to allow security updates, expose a security object, and report that
        /// inheritance can be changed for this item.
        /// </summary>
        protected override bool ConcreteEnabled
        {
            get
            {
                return FirstItem != null &&
                       FirstItem.InfoStore.CanUpdateSecurity &&
                       FirstItem.InfoStore.InfoStoreSecurity != null &&
                       FirstItem.InfoStore.InfoStoreSecurity.CanChangeInheritance(FirstItem);
            }
        }

        public override string Description
        {
            get
            {
                return "Use unique permissions";
            }
        }

        public override CommitCommandType CommandType
        {
            get
            {
                return CommitCommandType.SecurityInheritance;
            }
        }

        /// <summary>
        /// BreakInheritance runs between StartManagingSecurity and EndManagingSecurity. The finally
        /// block ends the managing session on success and on failure, and any exception is turned
        /// into a false result.
        /// </summary>
        protected override bool ConcreteExecute()
        {
            try
            {
                FirstItem.InfoStore.StartManagingSecurity();
                FirstItem.InfoStore.InfoStoreSecurity.BreakInheritance(FirstItem);
                return true;
            } catch
            {
                return false;
            } finally
            {
                FirstItem.InfoStore.EndManagingSecurity();
            }
        }

        /// <summary>
        /// Order matters: item id, assembly full name, type full name, then package Guid;
        /// SetProperties reads the same indexes back.
        /// </summary>
        public override ArrayList GetProperties()
        {
            return new ArrayList
            {
                FirstItem.Id,
                FirstItem.GetType().Assembly.FullName,
                FirstItem.GetType().FullName,
                PackageId
            };
        }
        public override void SetProperties(ArrayList properties, IItemContainer db)
        {
            var itemdbid = Int32.Parse(properties[0].ToString());
            var itemAssemblyName = properties[1].ToString();
            var entityFullName = properties[2].ToString();

            // The item type is found by name inside the named assembly before the item is loaded
            // by its database id.
            Type entityType = db.GetItemAssembly(itemAssemblyName).GetType(entityFullName);
            var entity = (InfoItem) db.GetInfoItemByDbId(itemdbid, entityType);

            _infoItem = entity;
            this.CommitInfoItem= _infoItem;
            PackageId = new Guid(properties[3].ToString());
        }

        public override ArrayList GetParameters()
        {
            var parameters = new ArrayList();
            if (FirstItem != null)
            {
                parameters.Add(FirstItem.InfoStore.GetType().ToString());
                parameters.Add(FirstItem.InfoStore.Location.ToString());
                parameters.Add(_infoItem.Url);
            }

            return parameters;
        }

        public InfoItem Item
        {
            get { return FirstItem; }
        }

        public Guid PackageId
        {
            get;
            set;
        }
    }
}
