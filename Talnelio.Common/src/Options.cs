/*
 * Exposes the application's settings as static properties, and almost all of them read and write a
 * field of the shared OptionsFile.Instance object, so every caller in the process sees one set of
 * values. Most accessors pass values straight through. A few add fallbacks on read, for version
 * counts, timeouts, upload time, date strings and network usage, and others convert between stored
 * text and richer types, such as rule-set XML, character maps and an enum name. Property setters
 * change OptionsFile.Instance without saving it; of the members here, only the message-box and
 * last-file-location helpers call Save. Some auto-properties and one private field keep run-time
 * state outside OptionsFile, and DumpOptions logs the Option-prefixed values through reflection.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.Services;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Data;
using Microsoft.Win32;
using Unity;

using System.Windows.Forms;
using Talnelio.Common.Commands;
using System.Diagnostics;
using System.Globalization;
using Talnelio.Common.Security;
using Talnelio.Common.Interop.WinApi;
using System.Web;

using System.Data.SqlTypes;
using System.Xml.XPath;

namespace Talnelio.Common
{
	/// <summary>
	/// Holds no instance state. Every wrapped accessor goes through OptionsFile.Instance at the
	/// moment of the call instead of caching it, so what each property returns is whatever that
	/// object holds at that time.
	/// </summary>
	public static class Options
	{
        #region Reset UI Elements
        /// <summary>
        /// Turns the getting-started wizard back on and forgets every remembered message-box
        /// answer. Unlike the other helpers in this region it has no try/catch, so an exception
        /// from Clear or Save reaches the caller.
        /// </summary>
        public static void ResetMessageBoxResults()
        {
            // The wizard flag changes before the null check, but Save only runs inside it. When
            // MessageBoxesResults is null, the flag is changed in memory and is not saved by this
            // method.
            ShowGettingStartedWizard = true;
            if (OptionsFile.Instance.MessageBoxesResults != null)
            {
                OptionsFile.Instance.MessageBoxesResults.Clear();
                OptionsFile.Instance.Save();
            }
        }

        /// <summary>
        /// Looks up the answer remembered for messageKey. DialogResult.None doubles as "nothing
        /// stored": it comes back when the collection is null, when the key is absent and when the
        /// lookup throws. Callers cannot tell these cases apart from a stored None.
        /// </summary>
        public static DialogResult GetMessageBoxResult(string messageKey)
        {
            try
            {
                if (OptionsFile.Instance.MessageBoxesResults != null && OptionsFile.Instance.MessageBoxesResults.TryGetValue(messageKey,out var res))
                {
                    return res;
                }
                else
                {
                    return DialogResult.None;
                }
            }
            catch
            {
                return DialogResult.None;
            }
        }

        /// <summary>
        /// Stores or overwrites the answer for messageKey and saves at once, so the choice is kept
        /// across runs without a separate save.
        /// </summary>
        public static void SetMessageBoxResult(string messageKey, DialogResult value)
        {
            try
            {
                // Creates the collection on first use, so a fresh options object with no
                // remembered answers can still take one.
                if (OptionsFile.Instance.MessageBoxesResults == null)
                {
                    OptionsFile.Instance.MessageBoxesResults = new OptionsMessageBoxResults();
                }
                OptionsFile.Instance.MessageBoxesResults[messageKey] = value;
                // An exception from the indexer or from Save is swallowed. If only Save fails, the
                // value stays in memory and the caller gets no sign that it was not written out.
                OptionsFile.Instance.Save();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Clears every remembered folder and saves. A null collection means there is nothing to
        /// clear, and then nothing is saved. Failures are swallowed.
        /// </summary>
        public static void ResetLastFileLocations()
        {
            try
            {
                if (OptionsFile.Instance.LastFileLocations != null)
                {
                    OptionsFile.Instance.LastFileLocations.Clear();
                    OptionsFile.Instance.Save();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the folder remembered for formName, keyed by the same string SetLastFileLocation
        /// was given. String.Empty comes back when the collection is null, the key is missing or
        /// the lookup throws.
        /// </summary>
        public static string GetLastFileLocation(string formName)
        {
            try
            {
                if (OptionsFile.Instance.LastFileLocations != null
                    && OptionsFile.Instance.LastFileLocations.TryGetValue(formName, out var res))
                {
                    return res;
                }
                else
                {
                    return string.Empty;
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Remembers only the directory part of fileName, keyed by formName, and saves immediately.
        /// An exception from Path.GetDirectoryName, the indexer or Save is swallowed, so the caller
        /// is not told that the location was not kept.
        /// </summary>
        public static void SetLastFileLocation(string formName, string fileName)
        {
            try
            {
                if (OptionsFile.Instance.LastFileLocations == null)
                {
                    OptionsFile.Instance.LastFileLocations = new LastFileLocations();
                }
                // For example, "C:\Data\plan.xml" is stored as "C:\Data", and a bare name such as
                // "plan.xml" is stored as an empty string.
                OptionsFile.Instance.LastFileLocations[formName] = Path.GetDirectoryName(fileName);
                OptionsFile.Instance.Save();
            }
            catch
            {
            }
        }

        /// <summary>
        /// The stored flag has the opposite sense of this property. Both directions negate, so
        /// setting true stores Analyze as false, and reading then gives true again. Code that reads
        /// OptionsFile.Instance.Analyze directly must apply the same inversion.
        /// </summary>
        public static bool OptionAnalyze
        {
            get { return !OptionsFile.Instance.Analyze; }
            set { OptionsFile.Instance.Analyze = !value; }
        }

        public static bool OptionAnalyzerPluginEnabled
        {
            get { return OptionsFile.Instance.AnalyzerPluginEnabled; }
            set { OptionsFile.Instance.AnalyzerPluginEnabled = value; }
        }

        /// <summary>
        /// Only a stored path string. Nothing here loads the assembly or checks that the file
        /// exists.
        /// </summary>
        public static string OptionAnalyzerPluginAssemblyPath
        {
            get { return OptionsFile.Instance.AnalyzerPluginAssemblyPath; }
            set { OptionsFile.Instance.AnalyzerPluginAssemblyPath = value; }
        }

        public static string OptionLogFileName
        {
            get { return OptionsFile.Instance.LogFileName; }
            set { OptionsFile.Instance.LogFileName = value; }
        }

        /// <summary>
        /// Both logging setters call RefreshLoggingLevel after storing, so Log and CommandManager
        /// pick up the change at once. Writing the OptionsFile fields directly would skip that
        /// step.
        /// </summary>
        public static bool OptionLogLevelStackTrace
        {
            get { return OptionsFile.Instance.LogLevelStackTrace; }
            set { OptionsFile.Instance.LogLevelStackTrace = value; RefreshLoggingLevel(); }
        }

        public static LogLevel OptionLogLevel
        {
            get { return OptionsFile.Instance.LogLevel; }
            set { OptionsFile.Instance.LogLevel = value; RefreshLoggingLevel(); }
        }

        /// <summary>
        /// Stored as given. No lower or upper bound is applied here, so 0 or a negative count
        /// passes through unchanged.
        /// </summary>
        public static int OptionDaysToKeepLogs
        {
            get { return OptionsFile.Instance.DaysToKeepLogs; }
            set { OptionsFile.Instance.DaysToKeepLogs = value; }
        }

        /// <summary>
        /// Copies the stored level and the stack-trace flag into Log, then derives both
        /// CommandManager switches from the level. Until this runs, through a direct call or one of
        /// the two setters above, Log and CommandManager keep whatever values they held before.
        /// </summary>
        public static void RefreshLoggingLevel()
        {
            // The level is read once into a local, so all of the assignments below work from the
            // same value.
            var loggingLevel = OptionLogLevel;
            Log.LoggingLevel = loggingLevel;
            Log.LoggingStackTrace = OptionLogLevelStackTrace;
            // The comparisons follow the numeric order of LogLevel. Command logging is on at
            // Normal or above, and verbose command logging is on only at Debug or above.
            CommandManager.IsLogging = loggingLevel >= LogLevel.Normal;
            CommandManager.VerboseLogging = loggingLevel >= LogLevel.Debug;
        }

        public static bool OptionTreeMultipleItems
        {
            get { return OptionsFile.Instance.TreeMultipleItems; }
            set { OptionsFile.Instance.TreeMultipleItems = value; }
        }

        /// <summary>
        /// Both length limits are stored as given, with no range check. A 0 or negative limit
        /// passes through unchanged.
        /// </summary>
        public static int OptionMaxFileOrFolderNameLength
        {
            get { return OptionsFile.Instance.MaxFileOrFolderNameLength; }
            set { OptionsFile.Instance.MaxFileOrFolderNameLength = value; }
        }

        public static int OptionsMaxCustomListItemLength
        {
            get { return OptionsFile.Instance.OptionsMaxCustomListItemLength; }
            set { OptionsFile.Instance.OptionsMaxCustomListItemLength = value; }
        }

        /// <summary>
        /// Persisted like the Option-prefixed settings, but its name does not start with Option, so
        /// DumpOptions leaves it out.
        /// </summary>
        public static bool IsProblematicOnly
        {
            get { return OptionsFile.Instance.IsProblematicOnly; }
            set { OptionsFile.Instance.IsProblematicOnly = value; }
        }

        public static bool OptionTreeKeywordReuse
        {
            get { return OptionsFile.Instance.TreeKeywordReuse; }
            set { OptionsFile.Instance.TreeKeywordReuse = value; }
        }

        /// <summary>
        /// Unlike its neighbours, this count lives in a private static field and not in
        /// OptionsFile. It lasts only for the running process and starts at 0.
        /// </summary>
        public static int UniquePermissionFileFolderCount
        {
            get { return __UniquePermissionFileFolderCount; }
            set { __UniquePermissionFileFolderCount = value; }
        }
        private static int __UniquePermissionFileFolderCount;

        public static string OptionGetSelectedTargetSharePoint
        {
            get { return OptionsFile.Instance.GetSelectedTargetSharePoint; }
            set { OptionsFile.Instance.GetSelectedTargetSharePoint = value; }
        }

        /// <summary>
        /// Maps a 1-based slot number to one of four stored recent-file entries. Any other index,
        /// such as 0 or 5, returns null instead of throwing.
        /// </summary>
        public static string GetOptionRecentFiles(int index)
        {
            switch (index)
            {
                case 1:
                    return OptionsFile.Instance.RecentFile1;

                case 2:
                    return OptionsFile.Instance.RecentFile2;

                case 3:
                    return OptionsFile.Instance.RecentFile3;

                case 4:
                    return OptionsFile.Instance.RecentFile4;
            }
            return null;
        }

        /// <summary>
        /// Writes slot 1 to 4, and any other index is ignored without an error. Only one slot
        /// changes per call, so moving older entries down a slot is up to the caller.
        /// </summary>
        public static void SetOptionRecentFile(int index, string value)
        {
            switch (index)
            {
                case 1:
                    OptionsFile.Instance.RecentFile1 = value;
                    break;

                case 2:
                    OptionsFile.Instance.RecentFile2 = value;
                    break;

                case 3:
                    OptionsFile.Instance.RecentFile3 = value;
                    break;

                case 4:
                    OptionsFile.Instance.RecentFile4 = value;
                    break;
            }
        }

        /// <summary>
        /// The new-project stores and folder are plain strings, stored without validation or path
        /// normalisation.
        /// </summary>
        public static string OptionNewProjectSourceStores
        {
            get { return OptionsFile.Instance.NewProjectSourceStores; }
            set { OptionsFile.Instance.NewProjectSourceStores = value; }
        }

        public static bool OptionDeploySourceMMField
        {
            get { return OptionsFile.Instance.DeploySourceMMField; }
            set { OptionsFile.Instance.DeploySourceMMField = value; }
        }

        public static string OptionNewProjectTargetStores
        {
            get { return OptionsFile.Instance.NewProjectTargetStores; }
            set { OptionsFile.Instance.NewProjectTargetStores = value; }
        }

        public static string OptionNewProjectFolder
        {
            get { return OptionsFile.Instance.NewProjectFolder; }
            set { OptionsFile.Instance.NewProjectFolder = value; }
        }

        public static bool OptionAddSiteNameToGroups
        {
            get { return OptionsFile.Instance.AddSiteNameToGroups; }
            set { OptionsFile.Instance.AddSiteNameToGroups = value; }
        }

        public static string OptionFolderHierarchyPropertyName
        {
            get { return OptionsFile.Instance.FolderHierarchyPropertyName; }
            set { OptionsFile.Instance.FolderHierarchyPropertyName = value; }
        }

        /// <summary>
        /// The four notification flags are independent booleans. Nothing here ties them to
        /// OptionNotificationEmailId being set.
        /// </summary>
        public static bool OptionSendScheduleCommitAddedEmailNotification
        {
            get { return OptionsFile.Instance.SendScheduleCommitAddedEmailNotification; }
            set { OptionsFile.Instance.SendScheduleCommitAddedEmailNotification = value; }
        }

        public static bool OptionSendScheduleCommitStartedEmailNotification
        {
            get { return OptionsFile.Instance.SendScheduleCommitStartedEmailNotification; }
            set { OptionsFile.Instance.SendScheduleCommitStartedEmailNotification = value; }
        }

        public static bool OptionSendScheduleCommitFinishedEmailNotification
        {
            get { return OptionsFile.Instance.SendScheduleCommitFinishedEmailNotification; }
            set { OptionsFile.Instance.SendScheduleCommitFinishedEmailNotification = value; }
        }

        public static bool OptionSendCommitReportEmailNotification
        {
            get { return OptionsFile.Instance.SendCommitReportEmailNotification; }
            set { OptionsFile.Instance.SendCommitReportEmailNotification = value; }
        }

        public static string OptionNotificationEmailId
        {
            get { return OptionsFile.Instance.NotificationEmailId; }
            set { OptionsFile.Instance.NotificationEmailId = value; }
        }

        public static bool OptionUseSSL
        {
            get { return OptionsFile.Instance.UseSSL; }
            set { OptionsFile.Instance.UseSSL = value; }
        }

        /// <summary>
        /// The username is included in DumpOptions output. The password below is left out because
        /// its name contains "Password".
        /// </summary>
        public static string OptionMailAuthUsername
        {
            get { return OptionsFile.Instance.MailAuthUsername; }
            set { OptionsFile.Instance.MailAuthUsername = value; }
        }

        public static string OptionMailAuthPassword
        {
            get { return OptionsFile.Instance.MailAuthPassword; }
            set { OptionsFile.Instance.MailAuthPassword = value; }
        }

        /// <summary>
        /// Not prefixed with Option, so DumpOptions skips it. ResetMessageBoxResults sets it back
        /// to true.
        /// </summary>
        public static bool ShowGettingStartedWizard
        {
            get { return OptionsFile.Instance.ShowGettingStartedWizard; }
            set { OptionsFile.Instance.ShowGettingStartedWizard = value; }
        }

        /// <summary>
        /// The server-address, account and workspace strings in this group are pass-throughs, with
        /// no validation in either direction.
        /// </summary>
        public static string OptionSPS2003_SourceServerAddress
        {
            get { return OptionsFile.Instance.SPS2003_SourceServerAddress; }
            set { OptionsFile.Instance.SPS2003_SourceServerAddress = value; }
        }

        public static string OptionSPS2003_TargetServerAddress
        {
            get { return OptionsFile.Instance.SPS2003_TargetServerAddress; }
            set { OptionsFile.Instance.SPS2003_TargetServerAddress = value; }
        }

        public static string OptionSPS2003_SourceUsername
        {
            get { return OptionsFile.Instance.SPS2003_SourceUsername; }
            set { OptionsFile.Instance.SPS2003_SourceUsername = value; }
        }

        public static string OptionSPS2003_TargetUsername
        {
            get { return OptionsFile.Instance.SPS2003_TargetUsername; }
            set { OptionsFile.Instance.SPS2003_TargetUsername = value; }
        }

        public static string OptionSPS2001_DefaultWorkSpace
        {
            get { return OptionsFile.Instance.SPS2001_DefaultWorkSpace; }
            set { OptionsFile.Instance.SPS2001_DefaultWorkSpace = value; }
        }

        public static string OptionSPS2001_RelativePath
        {
            get { return OptionsFile.Instance.SPS2001_RelativePath; }
            set { OptionsFile.Instance.SPS2001_RelativePath = value; }
        }

        public static string OptionSPS2001_Destination
        {
            get { return OptionsFile.Instance.SPS2001_Destination; }
            set { OptionsFile.Instance.SPS2001_Destination = value; }
        }

        public static string OptionSPS2001_Username
        {
            get { return OptionsFile.Instance.SPS2001_Username; }
            set { OptionsFile.Instance.SPS2001_Username = value; }
        }

        /// <summary>
        /// Public integer codes. Nothing in this class checks stored values against them, so
        /// OptionDeployVersions accepts any int.
        /// </summary>
        public const int OptionDeployVersionsAllVersions = -1;
        public const int OptionDeployVersionsNumVersions = 0;
        public const int OptionDeployVersionBasedOnModifiedDate = 1;
        public const int OptionDeployVersionMajorAndMinorVersion = 7;

        /// <summary>
        /// The OptionNetworkUsage getter accepts exactly these three values. It checks the literals
        /// 1, 3 and 5 and not these names, so changing a constant here would not change that check.
        /// </summary>
        public const int OptionSPSNetworkUsageMinimum = 1;
        public const int OptionSPSNetworkUsageMedium = 3;
        public const int OptionSPSNetworkUsageMaximum = 5;

        /// <summary>
        /// Codes 0 to 2. No property in this class stores or checks them.
        /// </summary>
        public const int OptionSaveAfterReadDontSave = 0;
        public const int OptionSaveAfterReadPromptUser = 1;
        public const int OptionSaveAfterReadAlwaysSave = 2;

        public static int OptionDeployVersions
        {
            get { return OptionsFile.Instance.DeployVersions; }
            set { OptionsFile.Instance.DeployVersions = value; }
        }

        public static bool OptionDeployCorruptFileVersions
        {
            get { return OptionsFile.Instance.DeployCorruptFileVersions; }
            set { OptionsFile.Instance.DeployCorruptFileVersions = value; }
        }

        public static string OptionFindAndReplaceMappingFilePath
        {
            get { return OptionsFile.Instance.FindAndReplaceFilePath; }
            set { OptionsFile.Instance.FindAndReplaceFilePath = value; }
        }

        /// <summary>
        /// Backed by DeployFlatStructureExceptFirstLevelCompoundDocuments. The stored name differs
        /// from the property name, which matters when searching for it.
        /// </summary>
        public static bool OptionFlatteningStructureExceptFirstLevelCompoundDocument
        {
            get { return OptionsFile.Instance.DeployFlatStructureExceptFirstLevelCompoundDocuments; }
            set { OptionsFile.Instance.DeployFlatStructureExceptFirstLevelCompoundDocuments = value; }
        }

        public static string OptionDeployFlatFilterSourceProperty
        {
            get { return OptionsFile.Instance.DeployFlatFilterSourceProperty; }
            set { OptionsFile.Instance.DeployFlatFilterSourceProperty = value; }
        }

        public static string OptionDeployFlatFilterSourcePropertyValue
        {
            get { return OptionsFile.Instance.DeployFlatFilterSourcePropertyValue; }
            set { OptionsFile.Instance.DeployFlatFilterSourcePropertyValue = value; }
        }

        /// <summary>
        /// Never reports less than 1. A stored 0 or a negative value such as -2 reads as 1, while 4
        /// reads as 4.
        /// </summary>
        public static int OptionDeployNumVersions
        {
            get
            {
                int version = OptionsFile.Instance.DeployNumVersions;
                // The setter stores the raw value. Assigning 0 and reading back gives 1, while the
                // options still hold 0.
                if (version <= 0)
                    return 1;
                return version;
            }
            set { OptionsFile.Instance.DeployNumVersions = value; }
        }

        public static string OptionDeployNumMajorAndMinorVersions
        {
            get { return OptionsFile.Instance.DeployNumMajorAndMinorVersions; }
            set { OptionsFile.Instance.DeployNumMajorAndMinorVersions = value; }
        }

        /// <summary>
        /// When nothing is stored, the getter returns the current local time formatted with the
        /// current culture, and it does not store that time. Each read of an empty setting
        /// therefore gives a new value, and its text format depends on the machine's culture
        /// settings.
        /// </summary>
        public static string OptionDeployVersionModifiedDateTime1
        {
            get
            {
                string version = OptionsFile.Instance.DeployVersionModifiedDateTime1;
                if (String.IsNullOrEmpty(version) == true)
                    return DateTime.Now.ToString();
                return version;
            }
            set { OptionsFile.Instance.DeployVersionModifiedDateTime1 = value; }
        }

        /// <summary>
        /// Same fallback as the first date: an empty stored value reads as the current time and
        /// stays empty in the options.
        /// </summary>
        public static string OptionDeployVersionModifiedDateTime2
        {
            get
            {
                string version = OptionsFile.Instance.DeployVersionModifiedDateTime2;
                if (String.IsNullOrEmpty(version) == true)
                    return DateTime.Now.ToString();
                return version;
            }
            set { OptionsFile.Instance.DeployVersionModifiedDateTime2 = value; }
        }

        public static string OptionDeployVersionModifiedCondition
        {
            get { return OptionsFile.Instance.DeployVersionModifiedCondition; }
            set { OptionsFile.Instance.DeployVersionModifiedCondition = value; }
        }

        public static bool OptionDeployApprovedVersionsOnly
        {
            get { return OptionsFile.Instance.DeployApprovedVersionsOnly; }
            set { OptionsFile.Instance.DeployApprovedVersionsOnly = value; }
        }

        /// <summary>
        /// Backed by GetSelectedListItemsNameAndId. The three list properties here pass whole lists
        /// through without any checks.
        /// </summary>
        public static List<string> OptionSelectedNodeIDName
        {
            get { return OptionsFile.Instance.GetSelectedListItemsNameAndId; }
            set { OptionsFile.Instance.GetSelectedListItemsNameAndId = value; }
        }

        public static List<string> OptionSource
        {
            get { return OptionsFile.Instance.GetSource; }
            set { OptionsFile.Instance.GetSource = value; }
        }

        public static List<string> OptionTarget
        {
            get { return OptionsFile.Instance.GetTarget; }
            set { OptionsFile.Instance.GetTarget = value; }
        }

        /// <summary>
        /// A public const, so assemblies compiled against it carry the value inside them and do not
        /// pick up a change until they are rebuilt.
        /// </summary>
        public const string WiseUpdateUrl = "http://update.deployer.example/Deployer/2.4";
        /// <summary>
        /// A static field initializer, so it is computed once, when the Options type is first used,
        /// from the executable folder at that moment. An exception from Utils.GetExeFilePath here
        /// would make every later use of Options fail with a TypeInitializationException. As a
        /// public non-readonly field, it can also be reassigned at run time.
        /// </summary>
        public static string WiseUpdateExe = Utils.GetExeFilePath().TrimEnd(StringSplits.BackSlash) + @"\MigrationWiz\wisestg.exe";

        /// <summary>
        /// The fallback that OptionTimeOut returns when the stored timeout is a non-zero value
        /// below 2000.
        /// </summary>
        private const int TIMEOUT = 200000;

        /// <summary>
        /// Process-only flags kept as auto-properties outside OptionsFile. They start false each
        /// run and are never written to the options file.
        /// </summary>
        public static bool IsSecurityOnlyMigration { get; set; }
        public static bool OptionDeployAsDeltaMigration { get; set; }
        public static bool OptionAutoMigration { get; set; }

        #endregion

        #region Not Save Options
        /// <summary>
        /// Not Saved options
        /// </summary>

        public static int OptionDeployVersionsTemp { get; set; }
        /// <summary>
        /// Like the rest of this region, these auto-properties live only in static memory. They
        /// share names with persisted deploy settings, but nothing in this class copies values
        /// between the two sets.
        /// </summary>
        public static bool OptionDeployApprovedVersionsOnlyTemp { get; set; }
        public static bool OptionDeployMinorAsMajorVersionsTemp { get; set; }
        public static string OptionDeployVersionModifiedDateTime1Temp { get; set; }
        public static string OptionDeployVersionModifiedDateTime2Temp { get; set; }
        public static string OptionDeployNumMajorAndMinorVersionsTemp { get; set; }
        public static int OptionDeployNumVersionsTemp { get; set; }
        public static string OptionDeployVersionModifiedConditionTemp { get; set; }
        public static bool OptionDeploySecurityTemp { get; set; }
        public static HandleExistingItem OptionHandleExistingItemTemp { get; set; }
        public static HandleSecurity OptionHandleSecurityTemp { get; set; }
        public static bool OptionIncrementalSkipNewItemsTemp { get; set; }
        public static bool OptionIncrementalSkipSecurityForExistingItemsTemp { get; set; }
        public static bool OptionDeployUseExistingContainersTemp { get; set; }
        /// <summary>
        /// These run-time paths and the flag below are also kept outside OptionsFile, so they are
        /// not persisted. The string ones start as null.
        /// </summary>
        public static string SpecificationFilePathForDeltaSchedule { get; set; }
        public static string MigrationPlanFile { get; set; }
        public static bool OptionLrsResolveOpenOfficeDocumentsToOpenInBrowser { get; set; }
        #endregion

        #region Migration Options
        /// <summary>
        /// Auto-properties too: they start false on each run and never reach the options file.
        /// </summary>
        public static bool OptionVerificationOnAutoMigration { get; set; }
        public static bool OptionPakageReMigration { get; set; }
        #endregion

        #region Deploy Options V1
        public static bool OptionDeployMinorAsMajorVersions
        {
            get { return OptionsFile.Instance.DeployMinorAsMajorVersions; }
            set { OptionsFile.Instance.DeployMinorAsMajorVersions = value; }
        }

        /// <summary>
        /// Persisted, but DumpOptions skips it because its name does not start with Option.
        /// </summary>
        public static bool IsReExport
        {
            get { return OptionsFile.Instance.IsReExport; }
            set { OptionsFile.Instance.IsReExport = value; }
        }

        public static bool OptionDeployLastMinorAsMajorVersions
        {
            get { return OptionsFile.Instance.OptionDeployLastMinorAsMajorVersions; }
            set { OptionsFile.Instance.OptionDeployLastMinorAsMajorVersions = value; }
        }

        public static bool OptionHideEmptyProperties
        {
            get { return OptionsFile.Instance.HideEmptyProperties; }
            set { OptionsFile.Instance.HideEmptyProperties = value; }
        }

        public static bool OptionDeployUseExistingContainers
        {
            get { return OptionsFile.Instance.DeployUseExistingContainers; }
            set { OptionsFile.Instance.DeployUseExistingContainers = value; }
        }

        /// <summary>
        /// Reads and writes ChangeListToSupportVersions. The stored name has no "Major" in it,
        /// which matters when searching the options file.
        /// </summary>
        public static bool OptionChangeListToSupportMajorVersions
        {
            get { return OptionsFile.Instance.ChangeListToSupportVersions; }
            set { OptionsFile.Instance.ChangeListToSupportVersions = value; }
        }
        /// <summary>
        /// The list-change flags in this group are separate booleans. Setting one does not change
        /// another.
        /// </summary>
        public static bool OptionChangeListToSupportMinorVersions
        {
            get { return OptionsFile.Instance.ChangeListToSupportMinorVersions; }
            set { OptionsFile.Instance.ChangeListToSupportMinorVersions = value; }
        }
        public static bool OptionChangeListToSupportAttachements
        {
            get { return OptionsFile.Instance.ChangeListToSupportAttachements; }
            set { OptionsFile.Instance.ChangeListToSupportAttachements = value; }
        }
        public static bool OptionChangeListToRequireContentApproval
        {
            get { return OptionsFile.Instance.ChangeListToRequireContentApproval; }
            set { OptionsFile.Instance.ChangeListToRequireContentApproval = value; }
        }
        public static bool OptionChangeListToAllowMultiResponse
        {
            get { return OptionsFile.Instance.ChangeListToAllowMultiResponse; }
            set { OptionsFile.Instance.ChangeListToAllowMultiResponse = value; }
        }

        public static HandleExistingItem OptionHandleExistingItem
        {
            get { return OptionsFile.Instance.HandleExistingItem; }
            set { OptionsFile.Instance.HandleExistingItem = value; }
        }

        public static HandleSecurity OptionHandleSecurity
        {
            get { return OptionsFile.Instance.HandleSecurity; }
            set { OptionsFile.Instance.HandleSecurity = value; }
        }

        public static bool OptionIncrementalSkipNewItems
        {
            get { return OptionsFile.Instance.IncrementalSkipNewItems; }
            set { OptionsFile.Instance.IncrementalSkipNewItems = value; }
        }

        public static bool OptionIncrementalSkipSecurityForExistingItems
        {
            get { return OptionsFile.Instance.IncrementalSkipSecurityForExistingItems; }
            set { OptionsFile.Instance.IncrementalSkipSecurityForExistingItems = value; }
        }

        /// <summary>
        /// Stored apart from OptionDeployShowMappingDialogs further down, even though both use the
        /// ShowMappingDialogs type. Changing one leaves the other as it was.
        /// </summary>
        public static ShowMappingDialogs OptionSecurityShowMappingDialogs
        {
            get { return OptionsFile.Instance.SecurityShowMappingDialogs; }
            set { OptionsFile.Instance.SecurityShowMappingDialogs = value; }
        }

        /// <summary>
        /// Stored apart from OptionDeploySecurityDelta and OptionDeploySecurityTemp. Each of the
        /// three is read and written on its own.
        /// </summary>
        public static bool OptionDeploySecurity
        {
            get { return OptionsFile.Instance.DeploySecurity; }
            set { OptionsFile.Instance.DeploySecurity = value; }
        }

        public static bool OptionAbortCommitWhenErrorOccurs
        {
            get { return OptionsFile.Instance.AbortCommitWhenErrorOccurs; }
            set { OptionsFile.Instance.AbortCommitWhenErrorOccurs = value; }
        }

        public static bool OptionEnableMetaDataWarning
        {
            get { return OptionsFile.Instance.EnableMetaDataWarning; }
            set { OptionsFile.Instance.EnableMetaDataWarning = value; }
        }

        public static bool OptionAutoMapUnmappedGroups
        {
            get { return OptionsFile.Instance.AutoMapUnmappedGroups; }
            set { OptionsFile.Instance.AutoMapUnmappedGroups = value; }
        }

        public static bool OptionShowWarningUnmappedRoles
        {
            get { return OptionsFile.Instance.ShowWarningUnmappedRoles; }
            set { OptionsFile.Instance.ShowWarningUnmappedRoles = value; }
        }
        #endregion

        #region Deploy Options V2
        // Migration Delta
        // 新的 delta Deploy 选项
        // deploy versions tab
        public static int OptionDeployVersionsDelta
        {
            // Each Delta property mirrors a V1 deploy setting but has its own field. Changing one
            // set leaves the other unchanged.
            get { return OptionsFile.Instance.OptionDeployVersionsDelta; }
            set { OptionsFile.Instance.OptionDeployVersionsDelta = value; }
        }

        public static bool OptionDeployApprovedVersionsOnlyDelta
        {
            get { return OptionsFile.Instance.OptionDeployApprovedVersionsOnlyDelta; }
            set { OptionsFile.Instance.OptionDeployApprovedVersionsOnlyDelta = value; }
        }

        public static bool OptionDeployMinorAsMajorVersionsDelta
        {
            get { return OptionsFile.Instance.OptionDeployMinorAsMajorVersionsDelta; }
            set { OptionsFile.Instance.OptionDeployMinorAsMajorVersionsDelta = value; }
        }

        /// <summary>
        /// Same fallback as the V1 date: an empty stored value reads as the current local time,
        /// which is not written back.
        /// </summary>
        public static string OptionDeployVersionModifiedDateTime1Delta
        {
            get
            {
                string version = OptionsFile.Instance.OptionDeployVersionModifiedDateTime1Delta;
                if (String.IsNullOrEmpty(version) == true)
                    return DateTime.Now.ToString();
                return version;
            }
            set { OptionsFile.Instance.OptionDeployVersionModifiedDateTime1Delta = value; }
        }

        public static string OptionDeployVersionModifiedDateTime2Delta
        {
            get
            {
                string version = OptionsFile.Instance.OptionDeployVersionModifiedDateTime2Delta;
                if (String.IsNullOrEmpty(version) == true)
                    return DateTime.Now.ToString();
                return version;
            }
            set { OptionsFile.Instance.OptionDeployVersionModifiedDateTime2Delta = value; }
        }

        public static string OptionDeployNumMajorAndMinorVersionsDelta
        {
            get { return OptionsFile.Instance.OptionDeployNumMajorAndMinorVersionsDelta; }
            set { OptionsFile.Instance.OptionDeployNumMajorAndMinorVersionsDelta = value; }
        }

        /// <summary>
        /// Same floor of 1 as OptionDeployNumVersions. A stored 0 or -5 reads as 1, and the raw
        /// value stays stored.
        /// </summary>
        public static int OptionDeployNumVersionsDelta
        {
            get
            {
                int version = OptionsFile.Instance.OptionDeployNumVersionsDelta;
                if (version <= 0)
                    return 1;
                return version;
            }
            set { OptionsFile.Instance.OptionDeployNumVersionsDelta = value; }
        }

        public static string OptionDeployVersionModifiedConditionDelta
        {
            get { return OptionsFile.Instance.OptionDeployVersionModifiedConditionDelta; }
            set { OptionsFile.Instance.OptionDeployVersionModifiedConditionDelta = value; }
        }

        // deploy data tab
        public static bool OptionDeploySecurityDelta
        {
            get { return OptionsFile.Instance.OptionDeploySecurityDelta; }
            set { OptionsFile.Instance.OptionDeploySecurityDelta = value; }
        }

        public static HandleExistingItem OptionHandleExistingItemDelta
        {
            get { return OptionsFile.Instance.OptionHandleExistingItemDelta; }
            set { OptionsFile.Instance.OptionHandleExistingItemDelta = value; }
        }

        /// <summary>
        /// Stored in HandleSecurityDelta, without the Option prefix that most of the other delta
        /// fields carry.
        /// </summary>
        public static HandleSecurity OptionHandleSecurityDelta
        {
            get { return OptionsFile.Instance.HandleSecurityDelta; }
            set { OptionsFile.Instance.HandleSecurityDelta = value; }
        }

        public static bool OptionIncrementalSkipNewItemsDelta
        {
            get { return OptionsFile.Instance.IncrementalSkipNewItemsDelta; }
            set { OptionsFile.Instance.IncrementalSkipNewItemsDelta = value; }
        }

        public static bool OptionIncrementalSkipSecurityForExistingItemsDelta
        {
            get { return OptionsFile.Instance.IncrementalSkipSecurityForExistingItemsDelta; }
            set { OptionsFile.Instance.IncrementalSkipSecurityForExistingItemsDelta = value; }
        }

        // mapping tab

        public static bool OptionUseGlobalMappingDelta
        {
            get { return OptionsFile.Instance.UseGlobalMappingDelta; }
            set { OptionsFile.Instance.UseGlobalMappingDelta = value; }
        }

        /// <summary>
        /// The global-mapping flags and the mapping path are independent stored values. Nothing
        /// here checks that the path is set when a flag is on.
        /// </summary>
        public static bool OptionUseNormalGlobalMappingDeploy
        {
            get { return OptionsFile.Instance.UseNormalGlobalMappingDeploy; }
            set { OptionsFile.Instance.UseNormalGlobalMappingDeploy = value; }
        }

        public static string OptionGlobalMappingPath
        {
            get { return OptionsFile.Instance.GlobalMappingPath; }
            set { OptionsFile.Instance.GlobalMappingPath = value; }
        }

        public static bool OptionIgnoreMigrationDBDuringDeployment
        {
            get { return OptionsFile.Instance.IgnoreMigrationDBDuringDeployment; }
            set { OptionsFile.Instance.IgnoreMigrationDBDuringDeployment = value; }
        }
        #endregion

        public static bool OptionReadHiddenList
        {
            get { return OptionsFile.Instance.ReadHiddenList; }
            set { OptionsFile.Instance.ReadHiddenList = value; }
        }

        /// <summary>
        /// The pause and resume values are kept as strings, so no time format is checked here.
        /// </summary>
        public static string OptionExporterOptionPause
        {
            get { return OptionsFile.Instance.ExporterOptionPause; }
            set { OptionsFile.Instance.ExporterOptionPause = value; }
        }

        public static string OptionExporterOptionResume
        {
            get { return OptionsFile.Instance.ExporterOptionResume; }
            set { OptionsFile.Instance.ExporterOptionResume = value; }
        }

        public static bool OptionExportOptionUseAutoPauseAndResume
        {
            get { return OptionsFile.Instance.ExportOptionUseAutoPauseAndResume; }
            set { OptionsFile.Instance.ExportOptionUseAutoPauseAndResume = value; }
        }

        /// <summary>
        /// Only 1, 3 and 5 are accepted. Any other stored value, such as 0 or 4, is replaced by 3
        /// and written back through the setter, so this getter changes OptionsFile.Instance the
        /// first time it meets such a value. That write-back is not saved here.
        /// </summary>
        public static int OptionNetworkUsage
        {
            get
            {
                int nValue = OptionsFile.Instance.NetworkUsage;
                // 5 is the highest level. Together with 1 and 3 it matches the three
                // OptionSPSNetworkUsage constants.
                int nLimit = 5;
                if (nValue != 1 && nValue != 3 && nValue != nLimit)
                {
                    nValue = 3;
                    // Assigning through the property keeps the stored value the same as the value
                    // returned, so later reads skip this branch.
                    OptionNetworkUsage = nValue;
                }
                return nValue;
            }
            set { OptionsFile.Instance.NetworkUsage = value; }
        }

        public static HandleViews OptionHandleViews
        {
            get { return OptionsFile.Instance.HandleViews; }
            set { OptionsFile.Instance.HandleViews = value; }
        }

        /// <summary>
        /// Stored as the enum's name. Enum.Parse is case-sensitive here and throws for null, empty
        /// or unknown text, and that exception reaches the caller. The setter writes
        /// value.ToString(), which Parse reads back, including for a numeric value that has no
        /// name.
        /// </summary>
        public static HandleInfoPathTemplates OptionInfoPathTemplateDeployLevel
        {
            get { return (HandleInfoPathTemplates)Enum.Parse(typeof(HandleInfoPathTemplates), OptionsFile.Instance.InfoPathTemplateDeployLevel); }
            set { OptionsFile.Instance.InfoPathTemplateDeployLevel = value.ToString(); }
        }

        /// <summary>
        /// Stored values of 0 and of 2000 or more are returned unchanged. Every other value,
        /// including negatives and 1 to 1999, reads as TIMEOUT. For example, 1500 reads as 200000,
        /// 0 reads as 0 and 30000 reads as 30000. The replacement is not written back.
        /// </summary>
        public static int OptionTimeOut
        {
            get
            {
                int timeout = OptionsFile.Instance.TimeOut;
                if (timeout == 0 || timeout >= 2000)
                    return timeout;
                return TIMEOUT;
            }
            set { OptionsFile.Instance.TimeOut = value; }
        }

        #region Read & Mapping Options
        public static bool OptionReadTrustedDomainUsers
        {
            get { return OptionsFile.Instance.ReadTrustedDomainUsers; }
            set { OptionsFile.Instance.ReadTrustedDomainUsers = value; }
        }

        public static string OptionDNSToNetBiosMapping
        {
            get { return OptionsFile.Instance.DNSToNetBiosMapping; }
            set { OptionsFile.Instance.DNSToNetBiosMapping = value; }
        }

        /// <summary>
        /// Backed by the stored field OptionUseServiceToGetUserandGroup, whose name differs from
        /// this property's name.
        /// </summary>
        public static ReadADSecurityEnum OptionReadFromAD
        {
            get { return OptionsFile.Instance.OptionUseServiceToGetUserandGroup; }
            set { OptionsFile.Instance.OptionUseServiceToGetUserandGroup = value; }
        }

        /// <summary>
        /// This flag and the two subsite flags below are separate booleans. Nothing here keeps them
        /// mutually exclusive.
        /// </summary>
        public static bool OptionReadSubSites
        {
            get { return OptionsFile.Instance.ReadSubSites; }
            set { OptionsFile.Instance.ReadSubSites = value; }
        }

        public static bool OptionReadImmediateSubsite
        {
            get { return OptionsFile.Instance.ReadImmediateSubsite; }
            set { OptionsFile.Instance.ReadImmediateSubsite = value; }
        }
        public static bool OptionReadAllSubsite
        {
            get { return OptionsFile.Instance.ReadAllSubSite; }
            set { OptionsFile.Instance.ReadAllSubSite = value; }
        }

        public static string OptionsListFilterText
        {
            get { return OptionsFile.Instance.OptionsListFilterText; }
            set { OptionsFile.Instance.OptionsListFilterText = value; }
        }

        /// <summary>
        /// Both counters are persisted in the options object, but DumpOptions skips them because
        /// their names lack the Option prefix.
        /// </summary>
        public static int PropertiesCreatedCount
        {
            get { return OptionsFile.Instance.PropertiesCreatedCount; }
            set { OptionsFile.Instance.PropertiesCreatedCount = value; }
        }

        public static int PropertiesUpdatedCount
        {
            get { return OptionsFile.Instance.PropertiesUpdatedCount; }
            set { OptionsFile.Instance.PropertiesUpdatedCount = value; }
        }

        /// <summary>
        /// The three folder-reading flags are stored separately. Setting one does not clear the
        /// others.
        /// </summary>
        public static bool OptionReadAllFolders
        {
            get { return OptionsFile.Instance.ReadAllFolders; }
            set { OptionsFile.Instance.ReadAllFolders = value; }
        }

        public static bool OptionReadImmediateChildFolders
        {
            get { return OptionsFile.Instance.ReadImmediateChildFolders; }
            set { OptionsFile.Instance.ReadImmediateChildFolders = value; }
        }

        public static bool OptionReadNoFolders
        {
            get { return OptionsFile.Instance.ReadNoFolders; }
            set { OptionsFile.Instance.ReadNoFolders = value; }
        }

        public static bool OptionReadAllVersions
        {
            get { return OptionsFile.Instance.ReadAllVersions; }
            set { OptionsFile.Instance.ReadAllVersions = value; }
        }

        public static ReadLists OptionReadLists
        {
            get { return OptionsFile.Instance.ReadLists; }
            set { OptionsFile.Instance.ReadLists = value; }
        }

        /// <summary>
        /// Reports true only when reading AD users and groups is switched on and the
        /// directory-service mode is not None. The setter stores only the
        /// raw flag, so the value read back can differ from the value just set.
        /// </summary>
        public static bool OptionReadADUsersAndGroup
        {
            get
            {
                return OptionsFile.Instance.ReadADUsersAndGroups && OptionReadFromAD != ReadADSecurityEnum.None;
            }
            set { OptionsFile.Instance.ReadADUsersAndGroups = value; }
        }

        /// <summary>
        /// Parses the rule-set selection XML stored in the options file into a map from type to path.
        /// XmlResolver is cleared before loading so that no external resources are fetched. LoadXml
        /// throws on empty or malformed text, and that exception reaches the caller. When no
        /// SelectedRulesSet elements are found, an empty dictionary is returned rather than null.
        /// </summary>
        public static Dictionary<string, string> OptionSelectedRuleSets
        {
            get
            {
                Dictionary<string, string> dict = null;
                string strXml = OptionsFile.Instance.SelectedRuleSets;
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(strXml);
                // The path is relative to the document node, so it matches only SelectedRulesSet
                // elements under a RuleEngine root's SelectedRulesSets child. For example,
                // <RuleEngine><SelectedRulesSets><SelectedRulesSet type="A"
                // path="p.xml"/></SelectedRulesSets></RuleEngine> yields one entry, mapping A to
                // p.xml.
                var nodeSelect = xmlDoc.SelectNodes(@"RuleEngine/SelectedRulesSets/SelectedRulesSet");
                if (nodeSelect != null)
                    if (nodeSelect.Count > 0)
                    {
                        // The dictionary is sized for every matched node, but it can end up
                        // holding fewer entries when types repeat.
                        dict = new Dictionary<string, string>(nodeSelect.Count);
                        foreach (XmlNode node in nodeSelect)
                        {
                            if ((node is XmlElement))
                            {
                                XmlElement element = (XmlElement)node;
                                // A missing path attribute gives an empty string, because
                                // GetAttribute returns an empty string and not null.
                                string val = element.GetAttribute("path");
                                // An element without a type attribute gets an empty-string key.
                                // When types repeat, the later element wins.
                                string key = element.GetAttribute("type");
                                try
                                {
                                    dict[key] = val;
                                    if (key == "[DefaultRuleSet]")
                                    {
                                        dict["[DefaultRuleSet]"] = val;
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                        return dict;
                    }
                return new Dictionary<string, string>(0);
            }
            // Rewrites the SelectedRulesSet list in the stored XML. When the stored document has no
            // RuleEngine root, the assignment is ignored and nothing is stored. Loading
            // empty or malformed stored text throws.
            set
            {
                XmlElement elRuleSet = null;
                string strXml = OptionsFile.Instance.SelectedRuleSets;
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(strXml);
                var fnode = xmlDoc.SelectSingleNode("/RuleEngine");
                if (fnode == null)
                {
                    return;
                }
                XmlNode xmlSelectedRuleSetsDocTemp = fnode;
                // The lookup is relative to the root element, so it finds the SelectedRulesSets
                // element inside the root. The new list is placed as that child, either
                // replacing the existing one or appended.
                var oldSelectedRuleSets = xmlSelectedRuleSetsDocTemp.SelectSingleNode("SelectedRulesSets");
                XmlElement newSelectedRuleSets = xmlDoc.CreateElement("SelectedRulesSets");
                // Each entry of value becomes one SelectedRulesSet element, in the dictionary's
                // enumeration order.
                foreach (var item in value)
                {
                    elRuleSet = xmlDoc.CreateElement("SelectedRulesSet");
                    elRuleSet.SetAttribute("type", item.Key);
                    string strPath = item.Value;
                    // Paths under the application folder are stored relative to it, and the prefix
                    // test ignores case. For example, with an application folder "C:\App", the
                    // path "C:\App\Rules\a.xml" is stored as "@DEPLOYER@\Rules\a.xml".
                    if (strPath.StartsWith(Utils.GetExeFilePath(), true, System.Globalization.CultureInfo.CurrentCulture))
                    {
                        strPath = "@DEPLOYER@" + strPath.Substring(Utils.GetExeFilePath().Length);
                    }
                    elRuleSet.SetAttribute("path", strPath);
                    newSelectedRuleSets.AppendChild(elRuleSet);
                }
                // Replacing the old element keeps a single SelectedRulesSets child. Any other
                // children of the root stay as they were.
                if ((oldSelectedRuleSets != null))
                {
                    xmlSelectedRuleSetsDocTemp.ReplaceChild(newSelectedRuleSets, oldSelectedRuleSets);
                }
                else
                {
                    xmlSelectedRuleSetsDocTemp.AppendChild(newSelectedRuleSets);
                }
                // The whole document is written back as text, replacing the stored string. Nothing
                // is saved to disk here.
                OptionsFile.Instance.SelectedRuleSets = xmlDoc.InnerXml;
            }
        }

        /// <summary>
        /// Stored as LastSelectedRule. It is not Option-prefixed, so DumpOptions leaves it out.
        /// </summary>
        public static string LastSelectedRuleSet
        {
            get { return OptionsFile.Instance.LastSelectedRule; }
            set { OptionsFile.Instance.LastSelectedRule = value; }
        }

        public static int OptionADCacheExpiryTime
        {
            get { return OptionsFile.Instance.ADCacheExpiryTime; }
            set { OptionsFile.Instance.ADCacheExpiryTime = value; }
        }

        public static string OptionPreviouslyReadDomainInfo
        {
            get { return OptionsFile.Instance.PreviouslyReadDomainInfo; }
            set { OptionsFile.Instance.PreviouslyReadDomainInfo = value; }
        }

        /// <summary>
        /// The flags in this group are read and written separately. None of these setters adjusts
        /// another flag.
        /// </summary>
        public static bool OptionImportADUsersAndGroups
        {
            get { return OptionsFile.Instance.ImportADUsersAndGroups; }
            set { OptionsFile.Instance.ImportADUsersAndGroups = value; }
        }

        public static bool OptionDoNotReadUsersAndGroups
        {
            get { return OptionsFile.Instance.DoNotReadUsersAndGroups; }
            set { OptionsFile.Instance.DoNotReadUsersAndGroups = value; }
        }

        /// <summary>
        /// A stored location string only. Nothing here checks that the file exists.
        /// </summary>
        public static string OptionUsersAndGroupsXMLFileLocation
        {
            get { return OptionsFile.Instance.UsersAndGroupsXMLFileLocation; }
            set { OptionsFile.Instance.UsersAndGroupsXMLFileLocation = value; }
        }

        public static bool OptionDoNotReadDisabledUsers
        {
            get { return OptionsFile.Instance.DoNotReadDisabledUsers; }
            set { OptionsFile.Instance.DoNotReadDisabledUsers = value; }
        }

        public static bool OptionReadHierarchyOnly
        {
            get { return OptionsFile.Instance.ReadHierarchyOnly; }
            set { OptionsFile.Instance.ReadHierarchyOnly = value; }
        }

        public static bool OptionReadWebParts
        {
            get { return OptionsFile.Instance.ReadWebParts; }
            set { OptionsFile.Instance.ReadWebParts = value; }
        }

        public static bool OptionReadNavigation
        {
            get { return OptionsFile.Instance.ReadNavigation; }
            set { OptionsFile.Instance.ReadNavigation = value; }
        }

        public static RuleEngineInteractionLevel OptionRuleEngineInteractionLevel
        {
            get { return OptionsFile.Instance.RuleEngineInteractionLevel; }
            set { OptionsFile.Instance.RuleEngineInteractionLevel = value; }
        }

        public static bool AutoFixOccurences
        {
            get { return true; }
            set { OptionsFile.Instance.AutoFixOccurences = value; }
        }

        public static bool OptionDoNotDeployBlockedExtension
        {
            get { return OptionsFile.Instance.DoNotDeployBlockedExtension; }
            set { OptionsFile.Instance.DoNotDeployBlockedExtension = value; }
        }

        /// <summary>
        /// Stored as DeployBlockedExtensionWithAlternativeExtension. This property name is spelled
        /// differently from the stored field's name.
        /// </summary>
        public static bool DeployBlockedExtensionWithAlternativeExetension
        {
            get { return OptionsFile.Instance.DeployBlockedExtensionWithAlternativeExtension; }
            set { OptionsFile.Instance.DeployBlockedExtensionWithAlternativeExtension = value; }
        }

        /// <summary>
        /// Kept as a plain string, so no check is made for a leading dot or for invalid characters.
        /// </summary>
        public static string BlockedExtensionAlternativeExtension
        {
            get { return OptionsFile.Instance.BlockedExtensionAlternativeExtension; }
            set { OptionsFile.Instance.BlockedExtensionAlternativeExtension = value; }
        }

        public static bool OptionAutoFixHyperLinkProtocol
        {
            get { return OptionsFile.Instance.AutoFixHyperLinkProtocol; }
            set { OptionsFile.Instance.AutoFixHyperLinkProtocol = value; }
        }

        public static string OptionAutoFixHyperLinkDefaultProtocol
        {
            get { return OptionsFile.Instance.AutoFixHyperLinkDefaultProtocol; }
            set { OptionsFile.Instance.AutoFixHyperLinkDefaultProtocol = value; }
        }

        public static bool OptionAutoFixHyperLinkURLs
        {
            get { return OptionsFile.Instance.AutoFixHyperLinkURLs; }
            set { OptionsFile.Instance.AutoFixHyperLinkURLs = value; }
        }

        public static bool OptionAutoTruncateLongFolders
        {
            get { return OptionsFile.Instance.AutoTruncateLongFolders; }
            set { OptionsFile.Instance.AutoTruncateLongFolders = value; }
        }

        public static bool OptionAutoTruncateLongFiles
        {
            get { return OptionsFile.Instance.AutoTruncateLongFiles; }
            set { OptionsFile.Instance.AutoTruncateLongFiles = value; }
        }
        // Added to allow the user to turn on and off auto fixing choice from lookup
        public static LookupToChoice OptionAutoFixLookup
        {
            get { return OptionsFile.Instance.OptionAutoFixLookup; }
            set { OptionsFile.Instance.OptionAutoFixLookup = value; }
        }

        public static bool OptionAutoFixDateTimeValues
        {
            get { return OptionsFile.Instance.AutoFixDateTimeValues; }
            set { OptionsFile.Instance.AutoFixDateTimeValues = value; }
        }
        // Added to allow the user to turn on and off auto fixing choice of integer from string
        public static bool OptionAutoFixIntegerValues
        {
            get { return OptionsFile.Instance.AutoFixIntegerValues; }
            set { OptionsFile.Instance.AutoFixIntegerValues = value; }
        }

        public static bool OptionHyperLinkToNoteType
        {
            get { return OptionsFile.Instance.HyperLinkToNoteType; }
            set { OptionsFile.Instance.HyperLinkToNoteType = value; }
        }

        public static bool OptionAlwaysAddUnmappedValuesAsLegalValues
        {
            get { return OptionsFile.Instance.OptionAlwaysAddUnmappedValuesAsLegalValues; }
            set { OptionsFile.Instance.OptionAlwaysAddUnmappedValuesAsLegalValues = value; }
        }

        /// <summary>
        /// An empty stored string and any deserialization failure both produce a fresh empty map,
        /// so a corrupt value looks to callers the same as no value at all.
        /// </summary>
        public static InvalidCharsMap OptionInvalidCharsMapping
        {
            get
            {
                try
                {
                    if (String.IsNullOrEmpty(OptionsFile.Instance.IllegalToLegalChars) == true)
                    {
                        return new InvalidCharsMap();
                    }
                    // Each read deserializes the stored XML again. Changes made to a returned map
                    // reach the options only when that map is assigned back through the setter.
                    return Utils.DeserializeFromXml<InvalidCharsMap>(OptionsFile.Instance.IllegalToLegalChars);
                }
                catch (Exception exception)
                {
                    return new InvalidCharsMap();
                }
            }
            // Serializes first and registers the object with the container second. If
            // serialization throws, nothing is registered and the exception reaches the caller.
            set
            {
                OptionsFile.Instance.IllegalToLegalChars = Utils.SerializeToXml(value);
                IoC.Container.Current.RegisterInstance<IInvalidCharsMap>(value);
            }
        }

        /// <summary>
        /// Same empty-or-broken fallback and the same fresh deserialization on each read as
        /// OptionInvalidCharsMapping, but built from the ReplaceReserveName string.
        /// </summary>
        public static InvalidCharsMap OptionReserveNameMapping
        {
            get
            {
                try
                {
                    if (String.IsNullOrEmpty(OptionsFile.Instance.ReplaceReserveName) == true)
                    {
                        return new InvalidCharsMap();
                    }
                    return Utils.DeserializeFromXml<InvalidCharsMap>(OptionsFile.Instance.ReplaceReserveName);
                }
                catch (Exception exception)
                {
                    return new InvalidCharsMap();
                }
            }
            // Like the other map setter, it stores the XML text first and then registers the
            // instance under IInvalidCharsMap.
            set
            {
                OptionsFile.Instance.ReplaceReserveName = Utils.SerializeToXml(value);
                IoC.Container.Current.RegisterInstance<IInvalidCharsMap>(value);
            }
        }
        #endregion

        #region Other Options
        /// <summary>
        /// Kept only in memory and not in OptionsFile. It starts as null.
        /// </summary>
        public static string ItemRootUrl { get; set; }

        public static bool OptionHideInternalProperties
        {
            get { return OptionsFile.Instance.HideInternalProperties; }
            set { OptionsFile.Instance.HideInternalProperties = value; }
        }

        public static string OptionPropertiesType
        {
            get { return OptionsFile.Instance.PropertiesType; }
            set { OptionsFile.Instance.PropertiesType = value; }
        }
        public static string OptionFSLastRequestedFolder
        {
            get { return OptionsFile.Instance.FSLastRequestedFolder; }
            set { OptionsFile.Instance.FSLastRequestedFolder = value; }
        }
        #endregion

        #region Migration Api Options
        /// <summary>
        /// Explicitly initialized to false and kept only in memory.
        /// </summary>
        public static bool OptionMigrationApi_IsUsing { get; set; } = false;

        public static string OptionMigrationApi_AzureAccountName
        {
            get { return OptionsFile.Instance.MigrationApi_AzureAccountName; }
            set { OptionsFile.Instance.MigrationApi_AzureAccountName = value; }
        }

        public static bool OptionMigrationApi_RememberAzureAccountKey
        {
            get { return OptionsFile.Instance.MigrationApi_RememberAzureAccountKey; }
            set { OptionsFile.Instance.MigrationApi_RememberAzureAccountKey = value; }
        }

        /// <summary>
        /// DumpOptions skips this property because its name ends with "AccountKey". The account
        /// name and storage type around it are logged.
        /// </summary>
        public static string OptionMigrationApi_AzureAccountKey
        {
            get { return OptionsFile.Instance.MigrationApi_AzureAccountKey; }
            set { OptionsFile.Instance.MigrationApi_AzureAccountKey = value; }
        }

        public static string OptionMigrationApi_AzureStorageType
        {
            get { return OptionsFile.Instance.OptionMigrationApi_AzureStorageType; }
            set { OptionsFile.Instance.OptionMigrationApi_AzureStorageType = value; }
        }

        public static bool OptionMigrationApi_PackageEncryption
        {
            get { return OptionsFile.Instance.OptionMigrationApi_PackageEncryption; }
            set { OptionsFile.Instance.OptionMigrationApi_PackageEncryption = value; }
        }

        /// <summary>
        /// In memory only, starting false on each run.
        /// </summary>
        public static bool OptionSupportDotOnFolderForOnline { get; set; } = false;

        public static bool OptionIsTargetOnPremiseAsOnline
        {
            get { return OptionsFile.Instance.IsTargetOnPremiseAsOnline; }
            set { OptionsFile.Instance.IsTargetOnPremiseAsOnline = value; }
        }

        public static bool OptionIsSourceOnPremiseAsOnline
        {
            get { return OptionsFile.Instance.IsSourceOnPremiseAsOnline; }
            set { OptionsFile.Instance.IsSourceOnPremiseAsOnline = value; }
        }

        /// <summary>
        /// Only 0 is replaced: it reads as 300, while any other stored value, negatives included,
        /// comes back unchanged. The default is not written back.
        /// </summary>
        public static int OptionMaximumUploadTime
        {
            get
            {
                var timeout = OptionsFile.Instance.MaximumUploadTime;
                if (timeout != 0)
                    return timeout;
                return 300;
            }
            set { OptionsFile.Instance.MaximumUploadTime = value; }
        }
        #endregion

        #region Update Options
        public static string OptionWiseUpdateExeLocation
        {
            get { return OptionsFile.Instance.WiseUpdateExeLocation; }
            set { OptionsFile.Instance.WiseUpdateExeLocation = value; }
        }

        public static string OptionWiseUpdateServerUrl
        {
            get { return OptionsFile.Instance.WiseUpdateServerUrl; }
            set { OptionsFile.Instance.WiseUpdateServerUrl = value; }
        }

        /// <summary>
        /// Stored as an int with no range check. No value is matched against named codes here.
        /// </summary>
        public static int OptionWiseUpdateAuto
        {
            get { return OptionsFile.Instance.WiseUpdateAuto; }
            set { OptionsFile.Instance.WiseUpdateAuto = value; }
        }

        public static DateTime OptionWiseUpdateAutoLastCheck
        {
            get { return OptionsFile.Instance.WiseUpdateAutoLastCheck; }
            set { OptionsFile.Instance.WiseUpdateAutoLastCheck = value; }
        }
        #endregion

        #region UI States
        /// <summary>
        /// Marked obsolete, so code that uses it compiles with a warning. InitializeLocations still
        /// assigns it.
        /// </summary>
        [Obsolete("Will be removed soon.")]
        public static string OptionLastMainFormBounds
        {
            get { return OptionsFile.Instance.LastMainFormBounds; }
            set { OptionsFile.Instance.LastMainFormBounds = value; }
        }

        /// <summary>
        /// Null means there is no saved placement. RestoreFormLocation then centres the form on its
        /// parent.
        /// </summary>
        public static WindowLocation OptionFindItemFormLocation
        {
            get { return OptionsFile.Instance.FindItemFormLocation; }
            set { OptionsFile.Instance.FindItemFormLocation = value; }
        }

        public static WindowLocation OptionOptionsFormLocation
        {
            get { return OptionsFile.Instance.OptionsFormLocation; }
            set { OptionsFile.Instance.OptionsFormLocation = value; }
        }

        public static WindowLocation OptionSendProjectLogsLocation
        {
            get { return OptionsFile.Instance.SendProjectLogsFormLocation; }
            set { OptionsFile.Instance.SendProjectLogsFormLocation = value; }
        }

        public static WindowLocation OptionInfoItemsNavigationLocation
        {
            get { return OptionsFile.Instance.InfoItemsNavigationFormLocation; }
            set { OptionsFile.Instance.InfoItemsNavigationFormLocation = value; }
        }

        public static WindowLocation OptionRuleSetEditorLocation
        {
            get { return OptionsFile.Instance.RuleSetEditorFormLocation; }
            set { OptionsFile.Instance.RuleSetEditorFormLocation = value; }
        }
        #endregion

        #region Splitter States
        /// <summary>
        /// Splitter positions are stored as plain ints. InitializeLocations resets each one to 200,
        /// and RestoreSplitterLocation applies a position to a Splitter.
        /// </summary>
        public static int OptionSourceXmlSplitterPosition
        {
            get { return OptionsFile.Instance.SourceXmlSplitterPosition; }
            set
            {
                OptionsFile.Instance.SourceXmlSplitterPosition = value;
            }
        }

        public static int OptionSourceFsSplitterPosition
        {
            get { return OptionsFile.Instance.SourceFsSplitterPosition; }
            set {
                OptionsFile.Instance.SourceFsSplitterPosition = value;
            }
        }

        public static int OptionSourceSpsSplitterPosition
        {
            get { return OptionsFile.Instance.SourceSpsSplitterPosition; }
            set {
                OptionsFile.Instance.SourceSpsSplitterPosition = value;
            }
        }

        public static int OptionTargetXmlSplitterPosition
        {
            get { return OptionsFile.Instance.TargetXmlSplitterPosition; }
            set {
                OptionsFile.Instance.TargetXmlSplitterPosition = value;
            }
        }

        public static int OptionTargetFsSplitterPosition
        {
            get { return OptionsFile.Instance.TargetFsSplitterPosition; }
            set {
                OptionsFile.Instance.TargetFsSplitterPosition = value;
            }
        }

        public static int OptionTargetSpsSplitterPosition
        {
            get { return OptionsFile.Instance.TargetSpsSplitterPosition; }
            set {
                OptionsFile.Instance.TargetSpsSplitterPosition = value;
            }
        }

        /// <summary>
        /// Picks one of three ways to restore a form. With no saved location, the form opens
        /// centred on its parent.
        /// </summary>
        public static void RestoreFormLocation(System.Windows.Forms.Form form, WindowLocation windowLocation)
        {
            if (windowLocation is null)
            {
                form.StartPosition = FormStartPosition.CenterParent;
            }
            else if (windowLocation.State != FormWindowState.Normal)
            {
                // A saved maximized or minimized state sets only WindowState, and the saved Bounds
                // are not applied in this branch.
                form.WindowState = windowLocation.State;
            }
            else
            {
                // A Normal state applies the saved Bounds, setting position and size together.
                form.Bounds = windowLocation.Bounds;
            }
        }

        /// <summary>
        /// Applies the stored position as given, with no checks in this method.
        /// </summary>
        public static void RestoreSplitterLocation(System.Windows.Forms.Splitter sp, int splitterPosition)
        {
            sp.SplitPosition = splitterPosition;
        }

        /// <summary>
        /// Returns every stored window placement and splitter position to its starting value. It
        /// writes a fixed bounds string for the main form, null for each dialog so the dialog will
        /// be centred, and 200 for all six splitters. It does not save.
        /// </summary>
        public static void InitializeLocations()
        {
            OptionLastMainFormBounds = @"0;0;1000;700";
            OptionFindItemFormLocation = null;
            OptionOptionsFormLocation = null;
            OptionSendProjectLogsLocation = null;
            OptionInfoItemsNavigationLocation = null;
            OptionRuleSetEditorLocation = null;

            OptionSourceXmlSplitterPosition = 200;
            OptionSourceFsSplitterPosition = 200;
            OptionSourceSpsSplitterPosition = 200;

            OptionTargetXmlSplitterPosition = 200;
            OptionTargetFsSplitterPosition = 200;
            OptionTargetSpsSplitterPosition = 200;
        }
        #endregion

        #region Office365 Options
        public static decimal OptionO365HttpTimeouts_RequestTimeout
        {
            get { return OptionsFile.Instance.O365HttpTimeouts_RequestTimeout; }
            set { OptionsFile.Instance.O365HttpTimeouts_RequestTimeout = value; }
        }
        #endregion

        /// <summary>
        /// Separate from OptionSecurityShowMappingDialogs, although both are of the
        /// ShowMappingDialogs type.
        /// </summary>
        public static ShowMappingDialogs OptionDeployShowMappingDialogs
        {
            get { return OptionsFile.Instance.DeployShowMappingDialogs; }
            set { OptionsFile.Instance.DeployShowMappingDialogs = value; }
        }

        public static bool OptionDeployShowBoolMappingDialog
        {
            get { return OptionsFile.Instance.DeployShowBoolMappingDialog; }
            set { OptionsFile.Instance.DeployShowBoolMappingDialog = value; }
        }

        public static bool OptionDeployShowApprovalStatusMappingDialogs
        {
            get { return OptionsFile.Instance.DeployShowApprovalStatusMappingDialog; }
            set { OptionsFile.Instance.DeployShowApprovalStatusMappingDialog = value; }
        }

        public static PropertyMappingDialogs OptionPropertyMappingDialogs
        {
            get { return OptionsFile.Instance.PropertyMappingDialogs; }
            set { OptionsFile.Instance.PropertyMappingDialogs = value; }
        }

        public static bool OptionShowOnlyRelevantValues
        {
            get { return OptionsFile.Instance.ShowOnlyRelevantValues; }
            set { OptionsFile.Instance.ShowOnlyRelevantValues = value; }
        }

        public static bool OptionAutoSplitList
        {
            get { return OptionsFile.Instance.AutoSplitList; }
            set { OptionsFile.Instance.AutoSplitList = value; }
        }

        /// <summary>
        /// Stored with no range check. Nothing here ties it to OptionAutoSplitList being on.
        /// </summary>
        public static int OptionAutoSplitListValue
        {
            get { return OptionsFile.Instance.AutoSplitListValue; }
            set { OptionsFile.Instance.AutoSplitListValue = value; }
        }

        /// <summary>
        /// Retry settings are stored as given. Unlike OptionTimeOut, zero or negative values are
        /// not adjusted on read.
        /// </summary>
        public static int OptionRetrySecond
        {
            get { return OptionsFile.Instance.OptionRetrySecond; }
            set { OptionsFile.Instance.OptionRetrySecond = value; }
        }

        public static int OptionRetryTimes
        {
            get { return OptionsFile.Instance.OptionRetryTimes; }
            set { OptionsFile.Instance.OptionRetryTimes = value; }
        }

        /// <summary>
        /// The pause and resume times are strings, and no time format is checked here.
        /// </summary>
        public static string OptionPauseTime
        {
            get { return OptionsFile.Instance.OptionPauseTime; }
            set { OptionsFile.Instance.OptionPauseTime = value; }
        }

        public static string OptionResumeTime
        {
            get { return OptionsFile.Instance.OptionResumeTime; }
            set { OptionsFile.Instance.OptionResumeTime = value; }
        }

        /// <summary>
        /// Stored as OptionUseAutoPause. The next property is stored as OptionUseAutoRetry. Both
        /// stored names differ from the property names.
        /// </summary>
        public static bool OptionUseAutoPauseAndResume
        {
            get { return OptionsFile.Instance.OptionUseAutoPause; }
            set { OptionsFile.Instance.OptionUseAutoPause = value; }
        }

        public static bool OptionUseRetryOption
        {
            get { return OptionsFile.Instance.OptionUseAutoRetry; }
            set { OptionsFile.Instance.OptionUseAutoRetry = value; }
        }

        public static bool OptionShowPropertyMappingReport
        {
            get { return OptionsFile.Instance.ShowPropertyMappingReport; }
            set { OptionsFile.Instance.ShowPropertyMappingReport = value; }
        }

        public static bool OptionPropertyMapping_AddMissing
        {
            get { return OptionsFile.Instance.PropertyMapping_AddMissing; }
            set { OptionsFile.Instance.PropertyMapping_AddMissing = value; }
        }

        public static bool OptionPropertyMapping_Overwrite
        {
            get { return OptionsFile.Instance.PropertyMapping_Overwrite; }
            set { OptionsFile.Instance.PropertyMapping_Overwrite = value; }
        }

        public static bool OptionDeployWebParts
        {
            get { return OptionsFile.Instance.OptionDeployWebParts; }
            set { OptionsFile.Instance.OptionDeployWebParts = value; }
        }

        /// <summary>
        /// The find settings are stored as separate flag and value pairs. Nothing here clears a
        /// value when its flag is turned off.
        /// </summary>
        public static string OptionFindFindWhat
        {
            get { return OptionsFile.Instance.OptionFindFindWhat; }
            set { OptionsFile.Instance.OptionFindFindWhat = value; }
        }

        public static string OptionFindLookin
        {
            get { return OptionsFile.Instance.OptionFindLookin; }
            set { OptionsFile.Instance.OptionFindLookin = value; }
        }

        public static bool OptionFindoptionsMatchcase
        {
            get { return OptionsFile.Instance.OptionFindoptionsMatchcase; }
            set { OptionsFile.Instance.OptionFindoptionsMatchcase = value; }
        }

        public static bool OptionFindoptionsMatchwholeword
        {
            get { return OptionsFile.Instance.OptionFindoptionsMatchwholeword; }
            set { OptionsFile.Instance.OptionFindoptionsMatchwholeword = value; }
        }

        public static bool OptionFindoptionsUse
        {
            get { return OptionsFile.Instance.OptionFindoptionsUse; }
            set { OptionsFile.Instance.OptionFindoptionsUse = value; }
        }

        public static string OptionFindoptionsUseValue
        {
            get { return OptionsFile.Instance.OptionFindoptionsUseValue; }
            set { OptionsFile.Instance.OptionFindoptionsUseValue = value; }
        }

        public static bool OptionFindfiltersItemstypes
        {
            get { return OptionsFile.Instance.OptionFindfiltersItemstypes; }
            set { OptionsFile.Instance.OptionFindfiltersItemstypes = value; }
        }

        public static string OptionFindfiltersItemstypesValue
        {
            get { return OptionsFile.Instance.OptionFindfiltersItemstypesValue; }
            set { OptionsFile.Instance.OptionFindfiltersItemstypesValue = value; }
        }

        public static bool OptionFindfiltersPropertyname
        {
            get { return OptionsFile.Instance.OptionFindfiltersPropertyname; }
            set { OptionsFile.Instance.OptionFindfiltersPropertyname = value; }
        }

        public static string OptionFindfiltersPropertynameValue
        {
            get { return OptionsFile.Instance.OptionFindfiltersPropertynameValue; }
            set { OptionsFile.Instance.OptionFindfiltersPropertynameValue = value; }
        }

        public static bool OptionFindfiltersPropertytype
        {
            get { return OptionsFile.Instance.OptionFindfiltersPropertytype; }
            set { OptionsFile.Instance.OptionFindfiltersPropertytype = value; }
        }

        public static string OptionFindfiltersPropertytypeValue
        {
            get { return OptionsFile.Instance.OptionFindfiltersPropertytypeValue; }
            set { OptionsFile.Instance.OptionFindfiltersPropertytypeValue = value; }
        }

        /// <summary>
        /// Stored with no range check, so 0 or a negative interval passes through unchanged.
        /// </summary>
        public static int OptionAutoSaveInterval
        {
            get { return OptionsFile.Instance.AutoSaveInterval; }
            set { OptionsFile.Instance.AutoSaveInterval = value; }
        }

        public static string OptionExporter_ServerAddress
        {
            get { return OptionsFile.Instance.Exporter_ServerAddress; }
            set { OptionsFile.Instance.Exporter_ServerAddress = value; }
        }

        public static bool OptionAutoSave
        {
            get { return OptionsFile.Instance.AutoSave; }
            set { OptionsFile.Instance.AutoSave = value; }
        }

        public static bool OptionNoDatabaseUpdate
        {
            get { return OptionsFile.Instance.NoDatabaseUpdate; }
            set { OptionsFile.Instance.NoDatabaseUpdate = value; }
        }

        /// <summary>
        /// This size and the other decimal settings below are stored as given, with no bounds
        /// applied in this class.
        /// </summary>
        public static decimal OptionMaxWCFLogSize
        {
            get { return OptionsFile.Instance.MaxWCFLogSize; }
            set { OptionsFile.Instance.MaxWCFLogSize = value; }
        }

        public static string OptionFileSizeNotificationMode
        {
            get { return OptionsFile.Instance.FileSizeNotificationMode; }
            set { OptionsFile.Instance.FileSizeNotificationMode = value; }
        }

        public static string OptionSourcePropertiesInCommitReport
        {
            get { return OptionsFile.Instance.SourcePropertiesInCommitReport; }
            set { OptionsFile.Instance.SourcePropertiesInCommitReport = value; }
        }

        public static string OptionTargetPropertyInCommitReport
        {
            get { return OptionsFile.Instance.TargetPropertyInCommitReport; }
            set { OptionsFile.Instance.TargetPropertyInCommitReport = value; }
        }

        public static string OptionSourceFieldToCheckForDuplicates
        {
            get { return OptionsFile.Instance.SourceFieldToCheckForDuplicates; }
            set { OptionsFile.Instance.SourceFieldToCheckForDuplicates = value; }
        }

        public static string OptionTargetFieldToCheckForDuplicates
        {
            get { return OptionsFile.Instance.TargetFieldToCheckForDuplicates; }
            set { OptionsFile.Instance.TargetFieldToCheckForDuplicates = value; }
        }

        public static string OptionEntityMappingSuggestors
        {
            get { return OptionsFile.Instance.EntityMappingSuggestors; }
            set { OptionsFile.Instance.EntityMappingSuggestors = value; }
        }

        public static string OptionGroupMappingSuggestors
        {
            get { return OptionsFile.Instance.GroupMappingSuggestors; }
            set { OptionsFile.Instance.GroupMappingSuggestors = value; }
        }

        public static bool OptionRetrieveExistingListOnCreate
        {
            get { return OptionsFile.Instance.RetrieveExistingListOnCreate; }
            set { OptionsFile.Instance.RetrieveExistingListOnCreate = value; }
        }

        public static string OptionCustomXmlTemplate
        {
            get { return OptionsFile.Instance.CustomXmlTemplate; }
            set { OptionsFile.Instance.CustomXmlTemplate = value; }
        }

        public static bool OptionAbortProblematicItemsAttachments
        {
            get { return OptionsFile.Instance.OptionAbortProblematicItemsAttachments; }
            set { OptionsFile.Instance.OptionAbortProblematicItemsAttachments = value; }
        }

        public static bool OptionDoNotUploadFilesWithoutCheckIn
        {
            get { return OptionsFile.Instance.DoNotUploadFilesWithoutCheckIn; }
            set { OptionsFile.Instance.DoNotUploadFilesWithoutCheckIn = value; }
        }

        public static string OptionLanguageFilter
        {
            get { return OptionsFile.Instance.LanguageFilter; }
            set { OptionsFile.Instance.LanguageFilter = value; }
        }

        public static bool OptionUpdateSiteQuickLaunch
        {
            get { return OptionsFile.Instance.UpdateSiteQuickLaunch; }
            set { OptionsFile.Instance.UpdateSiteQuickLaunch = value; }
        }

        public static bool OptionUpdateSiteTopNavigation
        {
            get { return OptionsFile.Instance.UpdateSiteTopNavigation; }
            set { OptionsFile.Instance.UpdateSiteTopNavigation = value; }
        }

        public static bool OptionDeleteAutoCreatedProperties
        {
            get { return OptionsFile.Instance.DeleteAutoCreatedProperties; }
            set { OptionsFile.Instance.DeleteAutoCreatedProperties = value; }
        }

        public static bool OptionLoadFolderMetaData
        {
            get { return OptionsFile.Instance.LoadFolderMetaData; }
            set { OptionsFile.Instance.LoadFolderMetaData = value; }
        }

        public static bool OptionReadSecurity
        {
            get { return OptionsFile.Instance.ReadSecurity; }
            set { OptionsFile.Instance.ReadSecurity = value; }
        }

        public static bool OptionPreserveApprovalStatus
        {
            get { return OptionsFile.Instance.PreserveApprovalStatus; }
            set { OptionsFile.Instance.PreserveApprovalStatus = value; }
        }

        public static bool OptionOverrideReadSPSRestrictions
        {
            get { return OptionsFile.Instance.OverrideReadSPSRestrictions; }
            set { OptionsFile.Instance.OverrideReadSPSRestrictions = value; }
        }

        public static bool OptionReadSPS2003PortalAreasAsWSS
        {
            get { return OptionsFile.Instance.ReadSPS2003PortalAreasAsWSS; }
            set { OptionsFile.Instance.ReadSPS2003PortalAreasAsWSS = value; }
        }

        /// <summary>
        /// Counts and positions are kept as strings here. This class does no parsing or range
        /// checking on them.
        /// </summary>
        public static string OptionMaxItemCountInLists
        {
            get { return OptionsFile.Instance.MaxItemCountInLists; }
            set { OptionsFile.Instance.MaxItemCountInLists = value; }
        }

        public static string OptionListItemCollectionPositionNext
        {
            get { return OptionsFile.Instance.ListItemCollectionPositionNext; }
            set { OptionsFile.Instance.ListItemCollectionPositionNext = value; }
        }

        public static string OptionListItemsOrderByFieldName
        {
            get { return OptionsFile.Instance.ListItemsOrderByFieldName; }
            set { OptionsFile.Instance.ListItemsOrderByFieldName = value; }
        }

        public static string OptionNumberOfListItemsToRead
        {
            get { return OptionsFile.Instance.NumberOfListItemsToRead; }
            set { OptionsFile.Instance.NumberOfListItemsToRead = value; }
        }

        /// <summary>
        /// Kept as a string, so no numeric port range is enforced here.
        /// </summary>
        public static string OptionSqlServerPort
        {
            get { return OptionsFile.Instance.SqlServerPort; }
            set { OptionsFile.Instance.SqlServerPort = value; }
        }

        public static bool OptionForceUsingRemoteService
        {
            get { return OptionsFile.Instance.ForceUsingRemoteService; }
            set { OptionsFile.Instance.ForceUsingRemoteService = value; }
        }

        public static bool OptionUseSpnEndpointIdentity
        {
            get { return OptionsFile.Instance.UseSpnEndpointIdentity; }
            set { OptionsFile.Instance.UseSpnEndpointIdentity = value; }
        }

        public static bool OptionUseRemoteDeployerProxyCache
        {
            get { return OptionsFile.Instance.UseRemoteDeployerProxyCache; }
            set { OptionsFile.Instance.UseRemoteDeployerProxyCache = value; }
        }

        public static bool OptionUseIECookieBasedAuthentication
        {
            get { return OptionsFile.Instance.UseIECookieBasedAuthentication; }
            set { OptionsFile.Instance.UseIECookieBasedAuthentication = value; }
        }

        /// <summary>
        /// Backed by AzureAuthentication, whose name lacks the "Use" and "Option" parts of this
        /// property name.
        /// </summary>
        public static bool OptionUseAzureAuthentication
        {
            get { return OptionsFile.Instance.AzureAuthentication; }
            set { OptionsFile.Instance.AzureAuthentication = value; }
        }


        public static string OptionSecurityDeploymentLogic
        {
            get { return OptionsFile.Instance.SecurityDeploymentLogic; }
            set { OptionsFile.Instance.SecurityDeploymentLogic = value; }
        }

        public static bool OptionPrioritizeGroups
        {
            get { return OptionsFile.Instance.PrioritizeGroups; }
            set { OptionsFile.Instance.PrioritizeGroups = value; }
        }

        public static bool OptionFixInvalidACLEntries
        {
            get { return OptionsFile.Instance.FixInvalidACLEntries; }
            set { OptionsFile.Instance.FixInvalidACLEntries = value; }
        }

        public static bool OptionBreakSecurityInheritanceForEmptyACLS
        {
            get { return OptionsFile.Instance.BreakSecurityInheritanceForEmptyACLS; }
            set { OptionsFile.Instance.BreakSecurityInheritanceForEmptyACLS = value; }
        }

        public static bool OptionUseUniquePermissionForRootItem
        {
            get { return OptionsFile.Instance.UseUniquePermissionForRootItem; }
            set { OptionsFile.Instance.UseUniquePermissionForRootItem = value; }
        }

        public static bool OptionIgnoreInvalidUserTypeValues
        {
            get { return OptionsFile.Instance.IgnoreInvalidUserTypeValues; }
            set { OptionsFile.Instance.IgnoreInvalidUserTypeValues = value; }
        }

        public static bool OptionFlatGroupMembers
        {
            get { return OptionsFile.Instance.FlatGroupMembers; }
            set { OptionsFile.Instance.FlatGroupMembers = value; }
        }

        /// <summary>
        /// These timeouts are stored as decimals with no fallback, unlike OptionTimeOut, so a
        /// stored 0 reads back as 0.
        /// </summary>
        public static decimal OptionXmlHttpTimeouts_ResolveTimeout
        {
            get { return OptionsFile.Instance.XmlHttpTimeouts_ResolveTimeout; }
            set { OptionsFile.Instance.XmlHttpTimeouts_ResolveTimeout = value; }
        }

        public static decimal OptionXmlHttpTimeouts_ConnectTimeout
        {
            get { return OptionsFile.Instance.XmlHttpTimeouts_ConnectTimeout; }
            set { OptionsFile.Instance.XmlHttpTimeouts_ConnectTimeout = value; }
        }

        public static decimal OptionXmlHttpTimeouts_SendTimeout
        {
            get { return OptionsFile.Instance.XmlHttpTimeouts_SendTimeout; }
            set { OptionsFile.Instance.XmlHttpTimeouts_SendTimeout = value; }
        }

        public static decimal OptionXmlHttpTimeouts_ReceiveTimeout
        {
            get { return OptionsFile.Instance.XmlHttpTimeouts_ReceiveTimeout; }
            set { OptionsFile.Instance.XmlHttpTimeouts_ReceiveTimeout = value; }
        }

        public static decimal OptionCreateRootSiteTimeout
        {
            get { return OptionsFile.Instance.CreateRootSiteTimeout; }
            set { OptionsFile.Instance.CreateRootSiteTimeout = value; }
        }

        public static bool OptionUseLinkResolverService
        {
            get { return OptionsFile.Instance.UseLinkResolverService; }
            set { OptionsFile.Instance.UseLinkResolverService = value; }
        }

        public static decimal OptionURLRegistrationTimeOut
        {
            get { return OptionsFile.Instance.URLRegistrationTimeOut; }
            set { OptionsFile.Instance.URLRegistrationTimeOut = value; }
        }

        public static decimal OptionReadingADBaseTimeOutInSeconds
        {
            get { return OptionsFile.Instance.ReadingADBaseTimeOutInSeconds; }
            set { OptionsFile.Instance.ReadingADBaseTimeOutInSeconds = value; }
        }

        public static bool OptionDisregardDisabledUsers
        {
            get { return OptionsFile.Instance.DisregardDisabledUsers; }
            set { OptionsFile.Instance.DisregardDisabledUsers = value; }
        }

        public static decimal OptionADEntitiesChunkSize
        {
            get { return OptionsFile.Instance.ADEntitiesChunkSize; }
            set { OptionsFile.Instance.ADEntitiesChunkSize = value; }
        }

        public static decimal OptionMaximumADReadingThreads
        {
            get { return OptionsFile.Instance.MaximumADReadingThreads; }
            set { OptionsFile.Instance.MaximumADReadingThreads = value; }
        }

        public static decimal OptionADQueryPageSize
        {
            get { return OptionsFile.Instance.ADQueryPageSize; }
            set { OptionsFile.Instance.ADQueryPageSize = value; }
        }

        public static decimal OptionCacheCompletionWaitTime
        {
            get { return OptionsFile.Instance.CacheCompletionWaitTime; }
            set { OptionsFile.Instance.CacheCompletionWaitTime = value; }
        }

        public static string OptionRemovePropertiesPrefix
        {
            get { return OptionsFile.Instance.RemovePropertiesPrefix; }
            set { OptionsFile.Instance.RemovePropertiesPrefix = value; }
        }

        public static bool OptionOptimizeSecurity
        {
            get { return OptionsFile.Instance.OptimizeSecurity; }
            set { OptionsFile.Instance.OptimizeSecurity = value; }
        }

        public static bool OptionSecurityAutoMapping
        {
            get { return OptionsFile.Instance.SecurityAutoMapping; }
            set { OptionsFile.Instance.SecurityAutoMapping = value; }
        }

        /// <summary>
        /// The user name is included in DumpOptions output. OptionFbaPassword is left out because
        /// its name contains "Password".
        /// </summary>
        public static string OptionFbaUserName
        {
            get { return OptionsFile.Instance.FbaUserName; }
            set { OptionsFile.Instance.FbaUserName = value; }
        }

        public static string OptionFbaPassword
        {
            get { return OptionsFile.Instance.FbaPassword; }
            set { OptionsFile.Instance.FbaPassword = value; }
        }

        public static bool OptionEvaluationLicenceCheckbox
        {
            get { return OptionsFile.Instance.OptionEvaluationLicenceCheckbox; }
            set { OptionsFile.Instance.OptionEvaluationLicenceCheckbox = value; }
        }


        /// <summary>
        /// Kept only in memory and not in OptionsFile. It starts as null.
        /// </summary>
        public static string TargetInfostore { get; set; }

        /// <summary>
        /// Logs each public static property whose name starts with "Option" as a "Name: value"
        /// line, all in one Normal-level entry. Reading goes through the getters, so their
        /// fallbacks and side effects run: an invalid network usage is written back as 3, and empty
        /// date settings print the current time.
        /// </summary>
        public static void DumpOptions()
        {
            try
            {
                // GetProperties with no binding flags returns public properties only, including
                // static ones, so the private field and the constants do not appear.
                var pi = typeof(Options).GetProperties();
                var sb = new StringBuilder();
                foreach (var p in pi)
                {
                    // The prefix test is case-sensitive. IsReExport and ShowGettingStartedWizard
                    // are left out, while OptionsMaxCustomListItemLength and OptionsListFilterText
                    // pass.
                    if (!p.Name.StartsWith("Option"))
                        continue;
                    // The "Password" match ignores case anywhere in the name. The "AccountKey"
                    // test is ordinal and applies only at the end of the name.
                    if (p.Name.IndexOf("Password", StringComparison.OrdinalIgnoreCase) >= 0 || p.Name.EndsWith("AccountKey", StringComparison.Ordinal))
                        continue;
                    // Each property is read inside its own try, so a throwing getter, such as
                    // OptionSelectedRuleSets with empty stored XML, only drops its own line.
                    try
                    {
                        // A null value prints as <NULL>. Other values use ToString, so lists and
                        // dictionaries print as their type names and not their contents.
                        object val = p.GetValue(null, null) ?? "<NULL>";
                        sb.AppendFormat("{0}: {1}\r\n", p.Name, val);
                    }
                    catch
                    {
                    }
                }
                Log.WriteLine(LogLevel.Normal, sb.ToString());
            }
            catch (Exception ex)
            {
                // Reached only when something outside the per-property try fails. That failure is
                // logged at Low level with its message only.
                Log.WriteLine(LogLevel.Low, "Exception occured while dumping options:" + ex.Message);
            }
        }
    }
}
