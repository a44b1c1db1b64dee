/*
 * Makes an item take its parent's permissions through its store's security provider. The command
 * is enabled only when that provider exists and allows the change. Execution wraps the call
 * between StartManagingSecurity and EndManagingSecurity. GetProperties and SetProperties form a
 * pair: the first writes the id, assembly name and type name, and the second reads them back in
 * the same order to reload the item.
 */
using System.Collections;
using Talnelio.DE2.DataAccess;

namespace Talnelio.DE2.BusinessLogic.Security
{
    public class CreateSecurityInheritanceCommand : CommitItemCommand 
    {
        public CreateSecurityInheritanceCommand() { }

        public CreateSecurityInheritanceCommand(InfoItem item) : base(item) 
        {
            CommitInfoItem = _infoItem;
        }
        
        protected override bool ConcreteEnabled
        {
            // The && order makes the null checks on the item and the provider run before
            // CanChangeInheritance is called.
            get { return FirstItem != null && FirstItem.InfoStore.InfoStoreSecurity != null && FirstItem.InfoStore.InfoStoreSecurity.CanChangeInheritance(FirstItem); }
        }

        public override string Description
        {
            get { return "Use the same permissions as the parent"; }
        }

        public override CommitCommandType CommandType
        {
            get { return CommitCommandType.SecurityInheritance; }
        }

        protected override bool ConcreteExecute()
        {
            try 
            {
                // The finally block calls EndManagingSecurity even if this call or
                // CreateInheritance throws, and the catch turns the exception into a false result.
                FirstItem.InfoStore.StartManagingSecurity();

                FirstItem.InfoStore.InfoStoreSecurity.CreateInheritance(FirstItem);
                
                return true;
            }
            catch 
            {
                return false;
            }
            finally 
            {
                FirstItem.InfoStore.EndManagingSecurity();
            }
        }

        public override ArrayList GetProperties()
        {
            return new ArrayList { FirstItem.Id, FirstItem.GetType().Assembly.FullName, FirstItem.GetType().FullName };
        }

        public override void SetProperties(ArrayList properties, IItemContainer db)
        {
            // The indexes must match the order used by GetProperties, and int.Parse throws if the
            // id is not numeric.
            var id = int.Parse(properties[0].ToString());
            var assemblyFullName = properties[1].ToString();
            var typeFullName = properties[2].ToString();

            // The type is resolved from the named assembly and then used to load the item by its
            // database id.
            var itemType = db.GetItemAssembly(assemblyFullName).GetType(typeFullName);

            var item = (InfoItem)db.GetInfoItemByDbId(id, itemType);
            _infoItem = item;
            // Both fields are replaced, so the command now works on the reloaded item.
            CommitInfoItem = _infoItem;
        }

        public override ArrayList GetParameters()
        {
            var parameters = new ArrayList();
            // With no item, an empty list is returned.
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
            get { return this.FirstItem; }
        }
    }
}
