using System;
using System.Collections.Specialized;

namespace Talnelio.DE2.BusinessLogic.Security
{
    public struct ManageSecurityEntitiesDlgButtons
    {
        /// <summary>
        /// There is no create command argument because create commands come from
        /// entityTypeToCommand, one for each entity type.
        /// </summary>
        public ManageSecurityEntitiesDlgButtons(ListDictionary entityTypeToCommand, string createButtonName, string deleteButtonName,
            string modifyButtonName, Type deleteButtonCommand, Type modifyButtonCommand)
        {
            // The dictionary is stored as passed, not copied; changing it later changes the
            // dropdown types and create commands.
            EntityTypeToCommand = entityTypeToCommand;

            CreateButtonName = createButtonName;
            DeleteButtonName = deleteButtonName;
            ModifyButtonName = modifyButtonName;

            // A null command Type leaves the matching button without a command.
            DeleteButtonCommand = deleteButtonCommand;
            ModifyButtonCommand = modifyButtonCommand;

        }

        /// <summary>
        /// This map is how we lookup the correct create command based on the selected type in the dropdown.
        /// The format should be that the key is the create button command type, and the value is a type collection,
        /// which represents the entity type that we will use to create. This entity type should also be valid for the
        /// delete and modify operations. The entity types are the types that will show up in the type dropdown.
        /// </summary>
        public readonly ListDictionary EntityTypeToCommand;

        public readonly string CreateButtonName;
        public readonly string DeleteButtonName;
        public readonly string ModifyButtonName;

        public readonly Type DeleteButtonCommand;
        public readonly Type ModifyButtonCommand;
    }
}
