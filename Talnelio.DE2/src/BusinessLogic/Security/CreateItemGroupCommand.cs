/*
 * Records a request to create a security group at an item's location and, when executed, asks that
 * item's store security provider to create it. The result is kept in the inherited _entity field.
 * The constructor copies the group details into read-only fields and sets CommitInfoItem from the
 * item held by the base command. GetParameters flattens the same details into a list of
 * descriptive values.
 */
using System;
using System.Collections;
using Talnelio.Common.Security;

namespace Talnelio.DE2.BusinessLogic.Security
{
    /// <summary>
    /// This command is used when new group is created for given item location (SP site/Livelink enterprise workspace)
    /// </summary>
    public class CreateItemGroupCommand : CommitItemSecurityEntityCommand
    {
        readonly string _name;
        readonly string _description;
        readonly string _email;
        readonly SecurityEntityCollection _groupMembers;
        readonly Type _groupType;
        readonly SecurityEntity _groupOwner;

        public CreateItemGroupCommand()
        {
        }

        public CreateItemGroupCommand(InfoItem item, string name, string description, string email, SecurityEntityCollection groupMembers, Type groupType, SecurityEntity groupOwner) : base(item)
        {
            // Name is the only argument checked, and a null name throws before any field is
            // assigned.
            if (name == null)
                throw new NullReferenceException("name");

            _name = name;
            _description = description;
            _email = email;
            _groupMembers = groupMembers;
            _groupType = groupType;
            _groupOwner = groupOwner;

            // Points CommitInfoItem at the item stored by the base constructor.
            CommitInfoItem = _infoItem;
        }

        protected override bool ConcreteExecute()
        {
            // The provider takes email before description and owner before type, which differs
            // from the constructor's order.
            _entity = FirstItem.InfoStore.InfoStoreSecurity.CreateItemGroup(FirstItem, _name, _email, _description, _groupMembers, _groupOwner, _groupType);
            return true;
        }

        public override string Description
        {
            get { return "Creating new group"; }
        }

        public override CommitCommandType CommandType
        {
            get { return CommitCommandType.SecurityEntity; }
        }

        public override ArrayList GetParameters()
        {
            var parameters = new ArrayList();
            // Store type, location and item name are added only when there is a first item, so the
            // list length varies. For example, with no item, two members and a group type, the
            // list has 3 + 2 + 1 = 6 entries.
            if (FirstItem != null)
            {
                parameters.Add(FirstItem.InfoStore.GetType().ToString());
                parameters.Add(FirstItem.InfoStore.Location.ToString());
                parameters.Add(FirstItem.Name);
            }
            parameters.Add(_name);
            parameters.Add(_description);
            parameters.Add(_email);
            // Each member is listed as "Name (Uid)", and a null collection adds nothing. The owner
            // is never listed.
            if (_groupMembers != null)
            {
                foreach (SecurityEntity member in _groupMembers)
                {
                    parameters.Add(member.Name + " (" + member.Uid + ")");
                }
            }
            if (_groupType != null)
                parameters.Add(_groupType.ToString());

            return parameters;
        }
    }
}
