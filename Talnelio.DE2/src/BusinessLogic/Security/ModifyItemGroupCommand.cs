/*
 * Captures a group's new name, description, email, member list and owner at construction. On
 * execution it writes any changed values onto the group object and hands the group, members and
 * owner to the item's store security for update. The shorter constructors fill the missing values
 * from the group's current state and the store's recorded owner.
 */
using System;
using System.Collections;
using Talnelio.Common.Security;

namespace Talnelio.DE2.BusinessLogic.Security
{
    public class ModifyItemGroupCommand : CommitItemSecurityEntityCommand
    {
        private readonly string _name;
        private readonly string _description;
        private readonly string _email;
        private readonly SecurityEntityCollection _members;
        private readonly SecurityEntity _groupOwner;

        /// <summary>
        /// Only for DLLEXPORT
        /// </summary>
        public ModifyItemGroupCommand()
        { }

        /// <summary>
        /// Copies the group's current members into a new collection and reads its current name,
        /// description, email (empty for groups that are not IADSecurityEntity) and owner.
        /// </summary>
        public ModifyItemGroupCommand(InfoItem item, Group group)
            : this(item, group, new SecurityEntityCollection(group.Members), group.Name, group.Description,
                (group is IADSecurityEntity) ? ((IADSecurityEntity)group).Email : "", item.InfoStore.InfoStoreSecurity.GetGroupOwner(group))
        {}

        /// <summary>
        /// Uses the caller's member list as given, without copying it.
        /// </summary>
        public ModifyItemGroupCommand(InfoItem item, Group group, SecurityEntityCollection members)
            : this(item, group, members, group.Name, group.Description,
                (group is IADSecurityEntity) ? ((IADSecurityEntity)group).Email : "", item.InfoStore.InfoStoreSecurity.GetGroupOwner(group))
        { }

        /// <summary>
        /// Values are stored as passed. members and groupOwner are not checked and reach
        /// UpdateItemGroup unchanged.
        /// </summary>
        public ModifyItemGroupCommand(InfoItem item, Group group, SecurityEntityCollection members, string name, string description, string email, SecurityEntity groupOwner)
            : base(item)
        {
            if (group == null) throw new NullReferenceException("group");

            _entity = group;
            _name = name;
            _description = description;
            _email = email;
            _members = members;
            _groupOwner = groupOwner;
        }

        protected override bool ConcreteExecute()
        {
            var group = (Group)_entity;
            // Each property is assigned only when it differs. The new name feeds both Name and
            // DisplayName, so renaming "Team" to "Staff" sets both to "Staff".
            if (group.Name != _name) group.Name = _name;

            if (group.DisplayName != _name) group.DisplayName = _name;

            if (group.Description != _description) group.Description = _description;

            // Email is written only for IADSecurityEntity groups. For other groups _email still
            // appears in the parameters.
            if (group is IADSecurityEntity)
            {
                if (((IADSecurityEntity)group).Email != _email) ((IADSecurityEntity)_entity).Email = _email;
            }

            FirstItem.InfoStore.InfoStoreSecurity.UpdateItemGroup(FirstItem, group, _members, _groupOwner);
            return true;
        }

        public override ArrayList GetParameters()
        {
            var parameters = new ArrayList();
            if (FirstItem != null)
            {
                parameters.Add(FirstItem.InfoStore.GetType().ToString());
                parameters.Add(FirstItem.InfoStore.Location.ToString());
                parameters.Add(FirstItem.Name);
            }
            parameters.Add(_name);
            parameters.Add(_description);
            parameters.Add(_email);
            
            if (_members != null)
            {
                // Each member is listed as name plus Uid, e.g. "Sales" with Uid 7 gives "Sales
                // (7)". A null member list adds nothing.
                foreach (SecurityEntity entity in _members)
                {
                    parameters.Add(entity.Name + " (" + entity.Uid + ")");
                }
            }
            return parameters;
        }

        public override CommitCommandType CommandType
        {
            get { return CommitCommandType.SecurityPreUpload; }
        }

        public override string Description
        {
            get { return "Updating group"; }
        }
    }
}
