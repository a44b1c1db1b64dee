using System.Collections.Generic;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// Custom field types read from the server's field-type definitions: field type name to the
    /// type it is built on. Cleared when a contents manager resets its caches.
    /// </summary>
    public static class CustomFieldsReader
    {
        public static readonly Dictionary<string, string> FieldNameToParentType = new Dictionary<string, string>();
    }
}
