namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Log and error texts of the handler's content type, site column and web part work.
    /// </summary>
    internal static class Messages
    {
        internal const string Field_Not_Found_Exception = "Field Not Found Exception";
        internal const string Handler_Error_CannotModifyProperty = "Handler Error Cannot Modify Property";
        internal const string Handler_Error_CreateSiteColumns = "Handler Error Create Site Columns";
        internal const string Handler_Error_ExceptionOccured_AddSPFieldFromString = "Handler Error Exception Occured Add SPField From String";
        internal const string Handler_Error_GetSiteColumns = "Handler Error Get Site Columns";
        internal const string Handler_Error_GetSiteColumnsToAdd = "Handler Error Get Site Columns To Add";
        internal const string Handler_Error_GetSiteContentTypes = "Handler Error Get Site Content Types";
        internal const string Handler_Info_AddSPFieldFromString = "Handler Info Add SPField From String";
        internal const string Handler_WebObjectNull = "Handler Web Object Null";
        internal const string Info_Handler_GetSiteContentTypes = "Info Handler Get Site Content Types";
        internal const string Info_Handler_GetSiteContentTypes_DoneOK = "Info Handler Get Site Content Types Done OK";
        internal const string RemoteDeployer_CheckFieldNameExistsInCurrentAndParentSite_Index_was_out_of_range_while_checking_for_field____0____ = "Remote Deployer Check Field Name Exists In Current And Parent Site Index was out of range while checking for field {0}";
        internal const string RemoteDeployer_CheckFieldNameExistsInCurrentAndParentSite_Index_was_out_of_range_while_checking_for_field____0____on_site____1__ = "Remote Deployer Check Field Name Exists In Current And Parent Site Index was out of range while checking for field {0} on site {1}";
        internal const string RemoteDeployer_CreateSiteColumns_Column__0__added_on_retry = "Remote Deployer Create Site Columns Column {0} added on retry";
        internal const string RemoteDeployer_CreateSiteColumns_Column__0__created = "Remote Deployer Create Site Columns Column {0} created";
        internal const string RemoteDeployer_CreateSiteColumns_Creating_SiteColumn___0____on_SiteCollection___1__ = "Remote Deployer Create Site Columns Creating Site Column {0} on Site Collection {1}";
        internal const string RemoteDeployer_CreateSiteColumns_Retry_Removed_Attribute = "Remote Deployer Create Site Columns Retry Removed Attribute";
        internal const string RemoteDeployer_CreateWebPartMappingFixers_Creating_WebPart___0__with_fixer_ = "Remote Deployer Create Web Part Mapping Fixers Creating Web Part {0} with fixer";
        internal const string RemoteDeployer_CreateWebPartMappingFixers_Unable_to_fix_the_webpart_with_the_fixer_specified_ = "Remote Deployer Create Web Part Mapping Fixers Unable to fix the webpart with the fixer specified";
        internal const string RemoteDeployer_CreateWebPartMappingFixers_Webpart___0__couldn_t_be_created_on___1___page__Unknown_fixer____2___Connection_string_used__Exception_occured___3__ = "Remote Deployer Create Web Part Mapping Fixers Webpart {0} couldn t be created on {1} page Unknown fixer {2} Connection string used Exception occured {3}";
        internal const string RemoteDeployer_RemoveExistingWebParts_Removing_WebParts_from___0__ = "Remote Deployer Remove Existing Web Parts Removing Web Parts from {0}";
        internal const string RemoteDeployer_RemoveExistingWebParts__Could_not_remove_web_parts_from___0__ = "Remote Deployer Remove Existing Web Parts Could not remove web parts from {0}";
        internal const string Renamed_Filed_Column_Check = "Renamed Filed Column Check";
        internal const string Renamed_Here_Test = "Renamed Here Test";
    }
}
