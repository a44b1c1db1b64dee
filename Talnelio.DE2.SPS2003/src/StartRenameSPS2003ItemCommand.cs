/*
 * Renames a single SPS2003 item, either through inline editing in the tree or, when a new name was
 * supplied, by running RenameSPS2003ItemCommand directly. The command cannot run at the same time
 * as delete or deploy commands. It requires a ready store with a known location and a first item
 * that can be renamed. The new name is passed on in the command's parameters after the base
 * parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Talnelio.Common.Branding;
using Talnelio.Common.Commands;
using Talnelio.Common.MessageBoxes;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;

namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// This command rename an SPS2003 item
    /// </summary>
    public class StartRenameSPS2003ItemCommand : InfoStoreVisualManagerCommandBase
    {
        #region private members

        /// <summary>
        /// Null when the command was built without a name. ConcreteExecute then starts inline
        /// editing instead of renaming.
        /// </summary>
        private readonly string _newName;

        #endregion

        #region constructors

        public StartRenameSPS2003ItemCommand()
        {
        }

        public StartRenameSPS2003ItemCommand(InfoStoreVisualManager manager, InfoItem infoItem)
            : base(manager, infoItem)
        {
        }

        public StartRenameSPS2003ItemCommand(InfoStoreVisualManager manager, InfoItem infoItem, string newName)
            : base(manager, infoItem)
        {
            _newName = newName;
        }

        #endregion

        #region public properties

        public override bool SupportsMultipleItems
        {
            get
            {
                return false;
            }
        }

        public override string Description
        {
            get
            {
                return "Rename item";
            }
        }


        protected override IList<Type> CommandsThatCannotExecuteSimultaniously
        {
            get
            {

                // A new list is built on each read, containing the delete and deploy command
                // types.
                return new List<Type>(new Type[] { typeof(DeleteItemCommand), typeof(DeployToSPSCommand) });
            }
        }
        protected override bool ConcreteEnabled
        {
            get
            {
                if (!base.ConcreteEnabled)
                {
                    return false;
                }

                return InfoStore.IsReady &&
                    InfoStore.Location != InfoStoreLocation.Unknown &&
                    FirstItem != null &&
                    FirstItem.CanBeRenamed;
            }
        }
        #endregion

        #region public methods

        public override ArrayList GetParameters()
        {
            ArrayList result = new ArrayList();

            result.AddRange(base.GetParameters());
            // The name is added even when it is null, so the parameter list has the same length in
            // both cases.
            result.Add(_newName);

            return result;
        }

        #endregion

        #region protected methods

        protected override bool ConcreteExecute()
        {
            if (_newName == null)
            {
                // With no name, the rename is handed to the manager's inline editor, and the
                // command counts as done.
                _manager.BeginRenameItem(FirstItem);
                return true;
            }

            // check blocked extensions; do not allow to add a name end with discussion board
            if (this.SelectedItems[0].InfoStore.IsOnPremiseAsOnline
                && this.SelectedItems[0].Parent.Properties["BaseType"] != null
                && this.SelectedItems[0].Parent.Properties["BaseType"].ToString() == "Discussion Board"
                && Talnelio.Common.Utils.IsExtensionPresenceOnGivenBlockedExtensionsForGivenName(Talnelio.Common.FileUtil.GetBlockedExtensionsFromFile("BlockedExtensions.xml").ToArray(), _newName.ToString().Trim()))
            {
                MessageBoxManager.Instance.Show(base.InfoStoreVisualManager.VisualContainer.CurrentForm,
                            "Discussion Board List Item do not support \"Subject\" with blocked extension at the end.",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Exclamation);
                // A blocked name shows a message and returns false without renaming.
                return false;
            }
            else
            {
                RenameSPS2003ItemCommand renameCommand = new RenameSPS2003ItemCommand(_infoItem, _newName);
                // The rename runs synchronously, and its result becomes this command's result.
                return renameCommand.Execute();
            }
        }

        #endregion
    }
}
