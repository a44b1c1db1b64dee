namespace Talnelio.Common.EcmExporter
{
    /// <summary>Titles, descriptions and messages of the exporter wizard's mapping steps.</summary>
    internal static class ExporterResources
    {
        internal const string Error = " Error";
        internal const string MessageDot = ".";
        internal const string MessageSelectAtleastOneItemToExport = "Select at least one item to export.";
        internal const string Permissions = "Permissions";
        internal const string PermissionsDescription = "Map the source users, groups and roles to the target's.";
        internal const string WizardStepPropertyMap_Title = "Property Mapping";
        internal const string WizardStepPropertyMap_Description = "Map the source properties to the target list's columns.";
        internal const string WizardStepPropertyMap_DescriptionExtra = "Map the source properties to the columns of ";
        internal const string WizardStepSourceTargetMap_Title = "Source and Target";
        internal const string WizardStepSourceTargetMap_Description = "Pair the source folders with the target lists and folders.";
        internal const string WizardStepSource_Message = "Pair at least one source folder with a target.";
    }

    /// <summary>Texts of the running-applications step.</summary>
    internal static class Strings
    {
        internal const string WizardRunningAppsTitle = "Running Applications";
        internal const string WizardRunningAppsErrorMessage = " Exporter";
        internal const string MessageBoxEcmExportError = "ecmexporter.running_applications";
        internal const string WizardRunningAppsConnectionSucceeded = "Connection succeeded";
        internal const string WizardRunningAppsConnectionError = "Connection failed";
    }

    /// <summary>
    /// Messages of the destination panel, by their numbered keys; the numbers are not decoded, so each key is the
    /// number as text. UnknowErrorAnrDestinationFolder has a plain name.
    /// </summary>
    internal static class WizardResources
    {
        internal const string N000169 = "000169";
        internal const string N000185 = "000185";
        internal const string N000186 = "000186";
        internal const string N000187 = "000187";
        internal const string N000188 = "000188";
        internal const string UnknowErrorAnrDestinationFolder = "Unknown error on the destination folder: {0}";
    }

    /// <summary>The saved connection (Options' server, user and password) under the name the connection step uses.</summary>
    internal static class ConnectionSettings
    {
        internal static string ServerAddress { get { return Options.Default.ServerAddress; } set { Options.Default.ServerAddress = value; } }
        internal static string UserName { get { return Options.Default.UserName; } set { Options.Default.UserName = value; } }
        internal static string Password { get { return Options.Default.Password; } set { Options.Default.Password = value; } }
        internal static bool RememberPassword { get { return Options.Default.RememberPassword; } set { Options.Default.RememberPassword = value; } }
        internal static void Save() { Options.Default.Save(); }
    }

    /// <summary>The saved destination folder (Options') under the name the saving step uses.</summary>
    internal static class ExporterSettings
    {
        internal static string DestinationFolder { get { return Options.Default.DestinationFolder; } set { Options.Default.DestinationFolder = value; } }
        internal static void Save() { Options.Default.Save(); }
    }
}

namespace Talnelio.Common.EcmExporterWizard
{
    /// <summary>Texts of the source and target panel.</summary>
    internal static class Resources
    {
        internal const string ButtonAdd = "Add";
        internal const string ButtonRemove = "Remove";
        internal const string ButtonGetFoldersCaption = "Get Folders";
        internal const string ButtonAnalyzeCaption = "Analyze";
        internal const string CheckBoxCheckChilden = "Export sub folders";
        internal const string TextBoxSource = "Source";
        internal const string SFolder = "Source folder";
        internal const string TFolder = "Target";
        internal const string ErrorAddFolders = "Failed adding the folders";
        internal const string ErrorAnalyze = "The analysis failed.";
        internal const string ErrorAnalyzeFolders = "Failed analyzing the folders";
        internal const string ErrorMsgExceptionEvent = "Analysis ended: {0} {1}";
        internal const string ErrorSearchSite = "The site could not be found.";
        internal const string ExceptionThrown = "Exception thrown";
        internal const string InfoEmptyFolderCaption = "Empty folder";
        internal const string InfoEmptyFolderFormat = "The folder {0} has no sub folders.";
        internal const string InfoProcessRuning = "An analysis is running; wait for it to end.";
        internal const string MessageAnalyzeComplete = "The analysis is complete.";
        internal const string MessageUnableprocessrequest = "ecmexporter.unable_to_process_request";
        internal const string NoDestinationSelected = "Select a target.";
        internal const string NoFoldersFound = "No folders were found.";
        internal const string NoFoldersSelected = "Select at least one source folder.";
        internal const string ResultMessageHeader = "Analysis results:";
        internal const string ResultMessageTotalsVersionSizeFormat = "Size with versions: {0}\r\n";
        internal const string ResultMessageVersionsSizeFormat = "Size without versions: {0}\r\n";
        internal const string ResultMessageFolderCountFormat = "Folders: {0}\r\n";
        internal const string ResultMessageVersionsCountFormat = "Items with versions: {0}\r\n";
        internal const string ResultMessageItemCountFormat = "Items without versions: {0}\r\n";
        internal const string ResultMessageEstimatedExportItemCountFormat = "Estimated items to export: {0}\r\n";
    }

    /// <summary>Log texts of the folders panel.</summary>
    internal static class Localization
    {
        internal const string ShowReport = "Failed showing the analysis report";
        internal const string selectFolder = "Failed selecting the folder";
        internal const string ExportFailed = "The export failed.";
    }
}
