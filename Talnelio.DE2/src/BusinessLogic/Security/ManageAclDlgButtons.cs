/*
 * Holds the captions and optional command types for the add, remove and modify buttons of an ACL
 * management dialog, all fixed at construction.
 */
using System;

namespace Talnelio.DE2.BusinessLogic.Security
{
    public struct ManageAclDlgButtons
    {
        public ManageAclDlgButtons(string addButtonName, string removeButtonName,
            string modifyButtonName, Type addButtonCommand, Type removeButtonCommand,
            Type modifyButtonCommand)
        {
            AddButtonName = addButtonName;
            RemoveButtonName = removeButtonName;
            ModifyButtonName = modifyButtonName;

            AddButtonCommand = addButtonCommand;
            RemoveButtonCommand = removeButtonCommand;
            ModifyButtonCommand = modifyButtonCommand;

        }

        public readonly string AddButtonName;
        public readonly string RemoveButtonName;
        public readonly string ModifyButtonName;

        /// <summary>
        /// These fields hold Type objects, not instances. The default GetManageAclDlgBottonCommands
        /// in InfoStoreSecurityVisualManager passes null for all three.
        /// </summary>
        public readonly Type AddButtonCommand;
        public readonly Type RemoveButtonCommand;
        public readonly Type ModifyButtonCommand;

    }
}
