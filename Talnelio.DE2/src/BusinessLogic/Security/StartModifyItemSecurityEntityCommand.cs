/*
 * Edits an existing group of an item through a dialog, between StartManagingSecurity and
 * EndManagingSecurity. Whether the command is enabled depends only on whether the store's security
 * says the entity can be modified. When the dialog returns OK and CompareGroupDetails reports a
 * difference, ModifyItemGroupCommand runs and the entity it returns replaces the one held in
 * SecurityEntity.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Security;

namespace Talnelio.DE2.BusinessLogic.Security
{
    public class StartModifyItemSecurityEntityCommand : InfoItemCommand, ISecurityEntityVisualCommand
    {
        #region Private Fields

        private SecurityEntity _entity;
        /// <summary>
        /// No constructor sets this, so it stays false unless ForAcl is assigned.
        /// </summary>
        private bool _forAcl;

        #endregion

        #region Constructors

        public StartModifyItemSecurityEntityCommand()
        {
        }

        public StartModifyItemSecurityEntityCommand(InfoItem item, SecurityEntity entity)
            : base(item)
        {
            _entity = entity;
        }

        #endregion

        #region Public Properties

        protected override bool ConcreteEnabled
        {
            get
            {
                return FirstItem.InfoStore.InfoStoreSecurity.CanBeModified(_entity);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The finally block makes EndManagingSecurity run even when the dialog or the modify
        /// command throws; the result comes from the group or user path.
        /// </summary>
        protected override bool ConcreteExecute()
        {
            try
            {
                FirstItem.InfoStore.StartManagingSecurity();
                bool ret;
                if (_entity is Group)
                {
                    ret = ConcreteExecuteModifyGroup();
                }
                else
                {
                    ret = ConcreteExecuteModifyUser();
                }
                return ret;
            }
            finally
            {
                FirstItem.InfoStore.EndManagingSecurity();
            }
        }

        protected bool ConcreteExecuteModifyGroup()
        {
            // The group being edited and its runtime type are passed to the form, unlike the
            // create command, which passes null.
            using (var form = new CreateEditGroupForm(Item, (Group)_entity, _entity.GetType()))
            {
                if (form.ShowDialog() != DialogResult.OK)
                {
                    return true;
                }

                // A result of 0 means the dialog's values match the group, so nothing is sent and
                // execution still reports success.
                if (
                    FirstItem.InfoStore.InfoStoreSecurity.CompareGroupDetails(
                        (Group)_entity,
                        form.GroupMembers,
                        form.GroupName,
                        form.GroupDescription,
                        form.GroupEmail,
                        form.GroupOwner) == 0)
                {
                    return true;
                }

                var command = new ModifyItemGroupCommand(
                    FirstItem,
                    (Group)_entity,
                    form.GroupMembers,
                    form.GroupName,
                    form.GroupDescription ?? "",
                    form.GroupEmail,
                    form.GroupOwner);

                command.Execute();
                // The entity returned by the command replaces the one given at construction, so
                // SecurityEntity and Description reflect the modified group.
                _entity = command.SecurityEntity;
            }
            return true;
        }

        protected static bool ConcreteExecuteModifyUser()
        {
            MessageBox.Show("not implemented yet...");
            return true;
        }

        /// <summary>
        /// The store type, location and item Url are added only when there is a first item,
        /// followed by "Name (Uid)" of the entity when one is set.
        /// </summary>
        public override System.Collections.ArrayList GetParameters()
        {
            var args = new System.Collections.ArrayList();
            if (FirstItem != null)
            {
                args.Add(FirstItem.InfoStore.GetType().ToString());
                args.Add(FirstItem.InfoStore.Location.ToString());
                args.Add(_infoItem.Url);
            }
            if (_entity != null)
            {
                args.Add(_entity.Name + " (" + _entity.Uid + ")");
            }
            return args;
        }

        #endregion

        #region ISecurityVisualCommand Members

        [Browsable(false)]
        public override string Description
        {
            // The label is chosen from the entity's runtime type, so any entity that is not a
            // Group reads "Modifying user".
            get { return "Modifying "+(this._entity is Group?"group":"user"); }
        }

        [Browsable(false)]
        public SecurityEntity SecurityEntity
        {
            get { return _entity; }
        }

        [Browsable(false)]
        public bool ForAcl
        {
            get { return _forAcl; }
            set { _forAcl = value; }
        }

        #endregion
    }
}
