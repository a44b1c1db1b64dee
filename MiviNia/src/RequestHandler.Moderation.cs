namespace MiviNia
{
    using System;
    using System.Collections.Generic;
    using Microsoft.SharePoint;
    using Talnelio.O365.SandboxedContracts;

    public partial class RequestHandler
    {
        /// <summary>
        /// Applies a moderation request to one item: taxonomy values, the editor and modified date
        /// when given, publishes a draft file when asked, then sets the approval status and comment
        /// (Unknown leaves the status as it is) and saves without a new version.
        /// </summary>
        private void ModerateItem(SPListItem spItem, string docUrl, bool publish, SBModerationStatusType moderationStatus, string moderationComments, DateTime modifiedDate, SPUser editor, Dictionary<string, string> taxonomyFieldsWithValue)
        {
            if (taxonomyFieldsWithValue != null)
            {
                foreach (KeyValuePair<string, string> taxonomyField in taxonomyFieldsWithValue)
                    spItem[taxonomyField.Key] = taxonomyField.Value;
            }

            if (editor != null)
                spItem[SPBuiltInFieldId.Editor] = editor;
            if (modifiedDate != DateTime.MinValue)
                spItem[SPBuiltInFieldId.Modified] = modifiedDate;

            if (publish && spItem.File != null && spItem.File.Level == SPFileLevel.Draft)
                spItem.File.Publish(moderationComments);

            if (moderationStatus != SBModerationStatusType.Unknown && spItem.ModerationInformation != null)
            {
                spItem.ModerationInformation.Status = (SPModerationStatusType)(int)moderationStatus;
                spItem.ModerationInformation.Comment = moderationComments;
            }

            UpdateOverwriteVersion(spItem, true);
        }
    }
}
