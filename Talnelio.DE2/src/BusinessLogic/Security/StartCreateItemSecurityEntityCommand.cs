/*
 * Creates a new group for an item through a dialog. Execution runs between StartManagingSecurity
 * and EndManagingSecurity and picks the group or the user path from the entity type given at
 * construction. On OK the group path runs CreateItemGroupCommand and keeps the created entity in
 * SecurityEntity. A cancelled dialog leaves SecurityEntity unchanged and still counts as success.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Security;

namespace Talnelio.DE2.BusinessLogic.Security
{
    public class StartCreateItemSecurityEntityCommand : InfoItemCommand, ISecurityEntityVisualCommand
    {
        #region Private Fields

        private SecurityEntity _entity;
        private readonly Type _entityType;
        /// <summary>
        /// Set by the constructor or later through ForAcl; in this class it is only reported by
        /// GetParameters.
        /// </summary>
        private bool _forAcl;

        #endregion

        #region Constructors

        public StartCreateItemSecurityEntityCommand()
        {
        }

        /// <summary>
        /// Same as the three-argument constructor with forAcl set to false.
        /// </summary>
        public StartCreateItemSecurityEntityCommand(InfoItem item, Type entityType)
            : this(item, entityType, false)
        {
        }

        #endregion

        public StartCreateItemSecurityEntityCommand(InfoItem item, Type entityType, bool forAcl)
            : base(item)
        {
            _forAcl = forAcl;
            _entityType = entityType;
        }

        #region Public Propreties

        protected override bool ConcreteEnabled
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The finally block makes EndManagingSecurity run even when a dialog or the creation
        /// command throws, so every Start call is matched.
        /// </summary>
        protected override bool ConcreteExecute()
        {
            try
            {
                FirstItem.InfoStore.StartManagingSecurity();
                // The group path is also taken for types derived from Group.
                if (Utils.TypeIsOrDerivedFrom(_entityType, typeof(Group)))
                {
                    ConcreteExecuteCreateGroup();
                }
                else
                {
                    ConcreteExecuteCreateUser();
                }
                return true;
            }
            finally
            {
                FirstItem.InfoStore.EndManagingSecurity();
            }
        }
        protected bool ConcreteExecuteCreateGroup()
        {
            // null in place of an existing group, unlike StartModifyItemSecurityEntityCommand,
            // which passes the group being edited.
            using (var form = new CreateEditGroupForm(Item, null, _entityType))
            {
                if (form.ShowDialog() != DialogResult.OK)
                {
                    return true;
                }
                var command = new CreateItemGroupCommand(
                    FirstItem,
                    form.GroupName,
                    form.GroupDescription ?? "",
                    form.GroupEmail,
                    form.GroupMembers,
                    _entityType,
                    form.GroupOwner);
                command.Execute();
                _entity = command.SecurityEntity;
            }
            return true;
        }

        protected static bool ConcreteExecuteCreateUser()
        {
            MessageBox.Show("not implemented yet");
            return true;
        }

        /// <summary>
        /// The store type, store location and item Url are added only when there is a first item;
        /// ForAcl always follows, and the entity type name comes last when one was given.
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
            args.Add(_forAcl);
            if (_entityType != null)
            {
                args.Add(_entityType.ToString());
            }
            return args;
        }
        #endregion

        #region ISecurityVisualCommand Members

        [Browsable(false)]
        public override string Description
        {
            get { return "Creating new group"; }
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
