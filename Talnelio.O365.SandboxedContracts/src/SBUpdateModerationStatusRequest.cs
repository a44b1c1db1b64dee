/*
 * Picks one document by web, list, number and address, and supplies the author, editor, dates,
 * moderation state and comment, a publish flag and taxonomy field values.
 */
using System;
using System.Collections.Generic;

namespace Talnelio.O365.SandboxedContracts
{
    public class SBUpdateModerationStatusRequest
    {
        public Guid WebID { get; set; }
        public Guid ListID { get; set; }
        public int DocID { get; set; }
        public string DocUrl { get; set; }

        public string AuthorID { get; set; }
        public string EditorID { get; set; }
        /// <summary>
        /// Both dates are sent as long numbers, not as DateTime values.
        /// </summary>
        public long DateCreated { get; set; }
        public long DateModified { get; set; }
        /// <summary>
        /// A plain int, not the SBModerationStatusType enum.
        /// </summary>
        public int ModerationStatus { get; set; }
        public string ModerationComments { get; set; }
        public string UpdateType { get; set; }

        public bool Publish { get; set; }
        public Dictionary<string, string> TaxonomyFieldsWithValue { get; set; }
    }
}
