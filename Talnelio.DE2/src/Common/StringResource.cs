/*
 * Registers the English text for each message key with the shared StringResourceManager.
 * Initialize must run before any text is looked up, and a flag makes later calls do nothing.
 */
using Talnelio.Common;

namespace Talnelio.DE2.Common
{
    public static class StringResource
    {
        /// <summary>
        /// INVALID_SOURCE_FILENAME and FileNotFound take the numeric values of ErrInvalidName and
        /// ErrItemNotFound, so they resolve to the same texts. ErrNoError is never given a text.
        /// </summary>
        public enum Strings
	    {
            ErrNoError = 0,
            ErrItemNotFound,
             ErrItemAlreadyExists,
             ErrInvalidType,
             ErrCannotRenameItem,
             ErrCannotDeleteItem,
             ErrModificationsNotSupported,
             ErrInfoStoreVisualManagerCannotChangeStore,
             ErrInvalidName,
             ErrInvalidPathLength,
             WarnDelete,
             WarnDeleteMultiple,
             WarnSaveBeforeAction,
             INVALID_SOURCE_FILENAME = ErrInvalidName,
             FileNotFound = ErrItemNotFound,
        }

        private static bool _initialized; 

        /// <summary>
        /// Initialize string resourcess 
        /// <para>Call this static function before using this class</para>
        /// </summary>
        public static void Initialize()
        {
            // The flag is set only after every Add has run, so if an Add throws partway through, a
            // later call starts again from the first key.
            if (_initialized) return;

            // errors
            Add(Strings.ErrItemAlreadyExists, "Item already exists {0}");
            Add(Strings.ErrItemNotFound, "Item was not found");
            Add(Strings.ErrModificationsNotSupported, "Modifications to this object are not supported");
            Add(Strings.ErrInvalidType, "Invalid type");
            Add(Strings.ErrInfoStoreVisualManagerCannotChangeStore, "Cannot change store");
            Add(Strings.ErrInvalidName, "Invalid name");
            Add(Strings.ErrCannotDeleteItem, "Item cannot be deleted");
             Add(Strings.ErrCannotRenameItem, "Item cannot be renamed");
             Add(Strings.ErrInvalidPathLength, "The path you have entered is too long");
            // Warnings
            Add(Strings.WarnDelete, "Delete item {0}?");
            Add(Strings.WarnDeleteMultiple, "Delete selected items?");
            Add(Strings.WarnSaveBeforeAction, "Project must be saved before performing this action.\nSave now?");

            _initialized = true;
        }

        private static void Add(Strings key, string value)
        {
            // The enum value itself is the key, so an alias and the name it copies share one
            // entry.
            StringResourceManager.Instance.AddString(key, value);
        }
    }
}
