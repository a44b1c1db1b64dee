/*
 * Picks one document by web, list, number and address, and supplies system values: author, editor,
 * dates, moderation state, update type and content type.
 */
using System;
using System.Collections.Generic;

namespace Talnelio.O365.SandboxedContracts
{
    public class SBUpdateSystemPropsRequest
    {
        public Guid WebID { get; set; }
        public Guid ListID { get; set; }
        public int DocID { get; set; }
        public string DocUrl { get; set; }

        public string AuthorID { get; set; }
        public string EditorID { get; set; }
        /// <summary>
        /// Both dates are sent as long numbers rather than DateTime values.
        /// </summary>
        public long DateCreated { get; set; }
        public long DateModified { get; set; }
        public int ModerationStatus { get; set; }
        public string UpdateType { get; set; } 
        /// <summary>
        /// Taxonomy and business-data values both arrive as string-to-string dictionaries.
        /// </summary>
        public Dictionary<string, string> TaxonomyFieldsWithValue { get; set; }
		public Dictionary<string, string> BusinessDataFieldsWithValue { get; set; }
        public string ContentType { get; set; }
    }
}
