/*
 * Static helpers for a management tool that finds, launches and shows Deployer processes, with
 * lookups from info store types and names to database table names, display strings and status
 * colors. A Deployer for a project is found locally by probing named mutexes built from the
 * project file's name and creation time. A remote Deployer is found over WMI by parsing each
 * process's MOF text. GetOrCreateDeployerProcess returns either a running process or an unstarted
 * one, and ShowDeployer tells them apart by an empty StartInfo.FileName: it focuses the running
 * one and starts the other. The shared infoStoreNameToTable dictionary stays empty until
 * FillInfoStoreNameToTable has run once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Management;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using Talnelio.Common;
using Talnelio.Common.Interop.WinApi;
using Talnelio.Common.License;
using Talnelio.Common.Branding;


namespace DPMT.Common.Utilities
{
    /// <summary> 
    /// The static class that contains utilities methods.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Keys are lower-case info store names, so callers must lower-case before looking up. The
        /// dictionary holds nothing until FillInfoStoreNameToTable is called.
        /// </summary>
        public static Dictionary<string, string> infoStoreNameToTable = new Dictionary<string, string>();
        public static string DeployerInfoStoresTable = "Version";

        /// <summary>
        /// GetDbPassword and GetSQLCEDbPassword both return this constant after passing it through
        /// CryptHelper.FiveBit2DecKey.
        /// </summary>
        private const string DbPassword = "DB_PASSWORD_PLACEHOLDER";
        
        /// <summary>
        /// Set by FillInfoStoreNameToTable so later calls return at once instead of rewriting the
        /// dictionary.
        /// </summary>
        private static bool _initialized;

        public static InfoStoreLocation GetInfoStoreLocation(string location)
        {
            // The match is exact and case-sensitive, so "source", null or any other text gives
            // Unknown.
            if (location == "Source")
            {
                return InfoStoreLocation.Source;
            }
            if (location == "Target")
            {
                return InfoStoreLocation.Target;
            }
            return InfoStoreLocation.Unknown;
        }

        /// <summary>
        /// Gets the matching Info store type.
        /// </summary>
        public static InfoStoreType GetMatchingInfoStoreType(Type type)
        {
            // Any exception below leaves the result at Unknown, so callers get Unknown rather than
            // an error for unexpected types.
            InfoStoreType retType = InfoStoreType.Unknown;
            try
            {
                // Drops the last nine characters, the length of "InfoStore", without checking that
                // suffix is really there. For example "SPS2003InfoStore" becomes "SPS2003". A name
                // shorter than nine characters throws and ends as Unknown.
                string typeStr = type.Name.Substring(0, type.Name.Length - "InfoStore".Length);  
                // The test finds "Xml" anywhere in the name, but the next line always removes the
                // final three characters. For example "ExchangeXml" becomes "Exchange".
                if (typeStr.IndexOf("Xml") != -1)
                {
                    typeStr = typeStr.Substring(0, typeStr.Length - 3);
                }
                // Parsing ignores case. A name that is not an enum member throws and is turned
                // into Unknown by the catch.
                retType = (InfoStoreType)Enum.Parse(typeof(InfoStoreType), typeStr, true);
            }
            catch (Exception)
            {

            }
            return retType;
        }

        public static InfoStoreType GetMatchingInfoStoreType(string type)
        {
            // Same steps as the Type overload but with no suffix stripping. For example "sps2007"
            // gives SPS2007 and "DocumentumXml" gives Documentum. A null string throws inside the
            // try and gives Unknown.
            InfoStoreType retType = InfoStoreType.Unknown;
            try
            {
                string typeStr = type;
                if (typeStr.IndexOf("Xml") != -1)
                {
                    typeStr = typeStr.Substring(0, typeStr.Length - 3);
                }
                // Enum.Parse also accepts a numeric string and returns that value even if no
                // member has it.
                retType = (InfoStoreType)Enum.Parse(typeof(InfoStoreType), typeStr, true);
            }
            catch (Exception)
            {

            }
            return retType;
        }


        /// <summary>
        /// Asks the user to pick a file to import or export.
        /// </summary>
        /// <param name="commandType">Import or Export.</param>
        /// <returns>A path to a file. Empty string if no file was selected.</returns>
        public static string GetFileToSaveAsOrLoadFromFromUser(ExportImportOperation commandType)
        {
            // Unknown is neither an export nor an import, so it returns before any dialog is
            // built.
            if (commandType == ExportImportOperation.Unknown)
            {
                return string.Empty;
            }
            FileDialog fileDialog = null;
            string title = commandType.ToString();
            // Removes the six-letter "Export" or "Import" prefix and then splits compound words.
            // For example ExportRoleDefinitions becomes "RoleDefinitions" and then "Role
            // Definitions", and ImportUserMappings becomes "User Mappings".
            title = title.Substring(6);
            title = title.Replace("Definitions", " Definitions");
            title = title.Replace("Mappings", " Mappings");
            // An export needs a path to write, so it gets a save dialog. An import reads an
            // existing file, so it gets an open dialog.
            if (IsExportOperation(commandType))
            {
                fileDialog = new SaveFileDialog();
                fileDialog.Title = string.Format("Export {0} To File", title);
            }
            else if (IsImportOperation(commandType))
            {
                fileDialog = new OpenFileDialog();
                fileDialog.Title = string.Format("Import {0} From File", title);
            }
            // Null only when the operation is in neither list, and then the method returns an
            // empty string.
            if (fileDialog != null)
            {
                fileDialog.RestoreDirectory = true;
                fileDialog.Filter = "XML Files (*.xml)|*.xml";
                // ShowDialog is modal and, as a WinForms file dialog, must run on an STA thread.
                DialogResult dialogResult = fileDialog.ShowDialog();
                // The file name is read before Dispose so it is still available after the dialog
                // is released.
                string fileName = fileDialog.FileName;
                fileDialog.Dispose();
                // Cancel or closing the dialog falls through to the empty-string result.
                if (dialogResult == DialogResult.OK)
                {
                    return fileName;
                }
            }
            return string.Empty;
        }


        /// <summary>
        /// Creates a new instance of a Deployer process that is when run will open the Deployer project at the file path given.
        /// </summary>
        /// <param name="commandLineParams">The Deployer commands to run.</param>
        /// <param name="deployerExecutablePath">The deployer executable path.</param>
        /// <returns>A new instance of the Deployer process.</returns>
        public static Process CreateDeployerInstance(string commandLineParams, string deployerExecutablePath)
        {
            // The process is only configured, not started. ShowDeployer later starts it because
            // its StartInfo.FileName is not empty.
            Process process = new Process();
            process.StartInfo.FileName = deployerExecutablePath;
            process.StartInfo.Arguments = commandLineParams;
            return process;
        }
        
        /// <summary>
        /// Gets the Deployer process that has a main window that is a project with the given file path.
        /// </summary>
        /// <param name="projectPath">
        /// Path to the project.
        /// </param>
        /// <returns>
        /// The deployer process.
        /// </returns>
        public static Process GetDeployerProcess(string projectPath)
        {
            // A project counts as open only if a named mutex for the project exists and a second
            // mutex, named after the project plus a Deployer's process id, also exists. Trying to
            // create each mutex and seeing it was not new is how existence is tested.
            FileInfo projFileInfo = new FileInfo(projectPath);
            Process resultProcess = null;

            string projectFileName = projFileInfo.Name;
            // Only the file name is used, lower-cased, with the creation time appended in its
            // default string form. Two files named Alpha.proj in different folders are told apart
            // only by creation time, and the name also depends on the current culture's date
            // format.
            string projectMutexName = projectFileName.ToLower().Replace(":", "_").Replace("\\", "_") + "**" + projFileInfo.CreationTimeUtc;

            Mutex projectMutex = null;
            Mutex projectProcessMutex = null;
            try
            {
                bool newMutex = false;
                // If this call creates the mutex, no other handle to it exists, so no Deployer has
                // this project and the method returns null.
                projectMutex = new Mutex(true, projectMutexName, out newMutex);
                if (!newMutex) // we didn't created a new mutex, thus its already exists...
                {
                    // Process.GetProcesses only sees the local machine; remote checks go through
                    // DoesDeployerProcessExist.
                    Process[] processes = Process.GetProcesses();
                    List<Process> deployerProcesses = new List<Process>();

                    foreach (Process process in processes)
                    {
                        // Also matches the process name used when the Deployer runs under the
                        // Visual Studio hosting process.
                        if (process.ProcessName == "Deployer" || process.ProcessName == "Deployer.vshost")
                        {
                            deployerProcesses.Add(process);
                        }
                    }
                    for (int i = 0; i < deployerProcesses.Count; i++)
                    {
                        // For example, a Deployer with id 4242 is probed with
                        // "alpha.proj**<creation time>**4242".
                        string processMutexName = projectMutexName + "**" + deployerProcesses[i].Id;
                        // Closes the previous probe's handle so at most one per-process mutex is
                        // open at a time.
                        if (projectProcessMutex != null) projectProcessMutex.Close();
                        projectProcessMutex = new Mutex(true, processMutexName, out newMutex);
                        if (!newMutex)
                        {
                            resultProcess = deployerProcesses[i];
                            // The first Deployer whose per-process mutex already exists is
                            // returned, and the rest are not probed.
                            break;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure, such as reading the name of a process that exits during the scan,
                // is logged with the branded product name and yields null; the finally block still
                // runs.
                Talnelio.Common.Log.WriteLine(exc, "Failed getting " + Talnelio.Common.Branding.Branding.ProductName + " process for '{0}'", projectPath);
                return null;
            }
            finally
            {
                // Closing both handles means a mutex created only by this probe does not outlive
                // the call, so probing leaves nothing behind that a later probe could mistake for
                // an open project.
                if (projectMutex != null)
                {
                    projectMutex.Close();
                }
                if (projectProcessMutex != null)
                {
                    projectProcessMutex.Close();
                }
            }

            return resultProcess;
        }
        private static string GetProjectPathFromCommandLine(string commandLine)
        {
            // Null or empty command lines give an empty string, like any line that does not look
            // like a Deployer launch.
            if (string.IsNullOrEmpty(commandLine))
            {
                return string.Empty;
            }
            // Splitting on a quote-space-quote pair or on " /" separates the executable from the
            // first argument. For example "C:\App\Deployer.exe" "C:\Work\Alpha.proj" splits into
            // "C:\App\Deployer.exe (with its leading quote) and C:\Work\Alpha.proj" (with its
            // trailing quote).
            string[] commandLineParts = commandLine.Split(new string[] { "\" \"", " /" }, StringSplitOptions.RemoveEmptyEntries);
            if (commandLineParts.Length > 1 && commandLineParts[0].IndexOf("Deployer") != -1)
            {
                // The first part must contain "Deployer" (case-sensitive). The trailing quote and
                // any trailing backslashes are trimmed, so the example gives C:\Work\Alpha.proj.
                return commandLineParts[1].TrimEnd(new char[] { '\\', '"' });
            }
            return string.Empty;
        }

        public static bool DoesDeployerProcessExist(
            string projectName,
            string machineName,
            string userName,
            string password)
        {
            // Uses the caller's own domain and treats the credentials as domain credentials.
            string myDomain = Environment.UserDomainName;
            return DoesDeployerProcessExist(projectName, machineName, userName, password, true, myDomain);
        }

        public static bool DoesDeployerProcessExist(
            string projectName,
            string machineName,
            string userName,
            string password,
            bool useAsDomainCredentials,
            string myDomain)
        {
            ManagementScope managementScope;

            ConnectionOptions connectionOptions = new ConnectionOptions();
            connectionOptions.Impersonation = ImpersonationLevel.Impersonate;
            connectionOptions.EnablePrivileges = true;

            // The machine name is compared case-insensitively. The local branch sets no
            // credentials, as WMI rejects explicit credentials on local connections.
            if (machineName.ToUpper() == Environment.MachineName.ToUpper())
            {
                managementScope = new ManagementScope(@"\ROOT\CIMV2", connectionOptions);
            }
            else
            {
                if (useAsDomainCredentials)
                {
                    connectionOptions.Username = myDomain + @"\" + userName;
                }
                else
                {
                    connectionOptions.Username = machineName + @"\" + userName;
                }
                connectionOptions.Password = password;

                managementScope = new ManagementScope(@"\\" + machineName + @"\ROOT\CIMV2", connectionOptions);
            }
            // Connection errors such as bad credentials or an unreachable host are not caught here
            // and reach the caller.
            managementScope.Connect();
            ObjectQuery query = new ObjectQuery("SELECT * FROM Win32_Process");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
            searcher.Scope = managementScope;
            string[] separators = { "\n", "\t" };
            foreach (ManagementObject mo in searcher.Get())
            {
                // Each process is read from its MOF text rather than through property accessors,
                // so everything below depends on that text layout.
                string processInfoText = mo.GetText(TextFormat.Mof);
                string[] processInfo = processInfoText.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                string processCommandLineParams = string.Empty;
                string processName = string.Empty;
                for (int i = 0; i < processInfo.Length; i++)
                {
                    // Only lines with an '=' are parsed. The value is the part between the first
                    // and second '=', so anything after a second '=' is lost.
                    if (processInfo[i].Split('=').Length > 1)
                    {
                        string[] processInfoParts = processInfo[i].Split('=');
                        // Quotes are removed and the trailing ';' becomes a space, which the later
                        // Trim calls drop.
                        processInfoParts[1] = processInfoParts[1].Replace("\"", "");
                        processInfoParts[1] = processInfoParts[1].Replace(';', ' ');
                        switch (processInfoParts[0].Trim().ToLower())
                        {
                            case "caption":
                                processName = processInfoParts[1].Trim();
                                break;
                            case "commandline":
                                // Uses the Caption value read earlier in the same object's text.
                                // It skips the process name plus three characters to reach the
                                // arguments, and if that goes past the end the arguments are taken
                                // as empty.
                                int index = processInfoParts[1].LastIndexOf(processName) + processName.Length + 3;
                                if (index < processInfoParts[1].Length)
                                {
                                    processCommandLineParams = processInfoParts[1].Substring(index).Trim();
                                }
                                else
                                {
                                    processCommandLineParams = string.Empty;
                                }
                                // Only one trailing backslash is removed before the comparison.
                                if (processCommandLineParams.EndsWith("\\"))
                                {
                                    processCommandLineParams = processCommandLineParams.Substring(0, processCommandLineParams.Length - 1);
                                }
                                break;
                        }
                    }
                }
                // Both tests are exact and case-sensitive. The first process with caption
                // "Deployer.exe" whose arguments equal projectName returns true.
                if (processName == "Deployer.exe")
                {
                    if (processCommandLineParams == projectName)
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Checks if a deployer process with the given project open exists, and if so returns it.
        /// Otherwise creates a deployer process that opens the given project.
        /// </summary>
        /// <param name="projectName">Name of the project.</param>
        /// <param name="projectFullPath">Full path to the project.</param>
        /// <param name="deployerExecutablePath">The deployer executable path.</param>
        /// <returns>
        /// A deployer process that has the given project open.
        /// </returns>
        public static Process GetOrCreateDeployerProcess(string projectName, string projectFullPath, string deployerExecutablePath)
        {
            // A running Deployer is reused. Otherwise an unstarted one is configured with the path
            // in quotes so paths with spaces stay one argument.
            Process deployerProcess = GetDeployerProcess(projectFullPath);
            if (deployerProcess == null)
            {
                deployerProcess = CreateDeployerInstance("\"" + projectFullPath + "\"", deployerExecutablePath);
            }
            return deployerProcess;
        }


        public static bool IsLegalSolutionName(string newName)
        {
            // Null or empty names are rejected before the file-name checks run.
            if (string.IsNullOrEmpty(newName))
            {
                return false;
            }
            return IsLegalFileName(newName);
        }

        private static bool IsLegalFileName(string newName)
        {
            // Both checks must pass: FileUtil.IsValidFilename, and none of the characters listed
            // in NameContainsIllegalChars.
            return FileUtil.IsValidFilename(newName) && !NameContainsIllegalChars(newName);
        }

        /// <summary>
        /// Determines whether [contains illegal chars] [the specified new name].
        /// </summary>
        /// <param name="newName">New name.</param>
        /// <returns>
        /// 	<c>true</c> if [contains illegal chars] [the specified new name]; otherwise, <c>false</c>.
        /// </returns>
        private static bool NameContainsIllegalChars(string newName)
        {
            // Replaces each of \ / : * ? " < > | with '_'; any replacement makes the result differ
            // from the input. For example "a:b" becomes "a_b", so it returns true.
            string changedName = newName;
            foreach (char c in @"\/:*?""<>|")
            {
                changedName = changedName.Replace(c, '_');
            }
            return !(String.Compare(changedName, newName, true) == 0);
        }




        public static void FillInfoStoreNameToTable()
        {
            // Only the first call fills the dictionary; repeat calls leave existing entries as
            // they are.
            if (_initialized)
            {
                return;
            }
            // The flag is set before the entries are written.
            _initialized = true;
            infoStoreNameToTable["documentum"] = "XmlRoot";
            infoStoreNameToTable["eroom"] = "XmlRoot";
            infoStoreNameToTable["exchange"] = "XmlRoot";
            infoStoreNameToTable["livelink"] = "XmlRoot";
            infoStoreNameToTable["lotusnotes"] = "XmlRoot";
            infoStoreNameToTable["sps2001"] = "XmlRoot";
            infoStoreNameToTable["filesystem"] = "FileSystemRoot";
            infoStoreNameToTable["sourcesps2003"] = "SourceSPS2003VirtualServer";
            infoStoreNameToTable["targetsps2003"] = "TargetSPS2003VirtualServer";
            // SPS2007 and SPS2010 share the SPS2003 virtual server tables on both source and
            // target sides.
            infoStoreNameToTable["sourcesps2007"] = "SourceSPS2003VirtualServer";
            infoStoreNameToTable["targetsps2007"] = "TargetSPS2003VirtualServer";
            infoStoreNameToTable["sourcesps2010"] = "SourceSPS2003VirtualServer";
            infoStoreNameToTable["targetsps2010"] = "TargetSPS2003VirtualServer";
        }

        public static string GetShortestString(List<string> strings)
        {
            // An empty list throws on this index, and a null list throws as well. Ties keep the
            // earlier string; for example ["abc", "de", "fg"] gives "de".
            string retString = strings[0];
            for (int i = 1; i < strings.Count; i++)
            {
                if (strings[i].Length < retString.Length)
                {
                    retString = strings[i];
                }
            }
            return retString;
        }


        /// <summary>
        /// Determines whether the specified operation is an export operation or not.
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <returns>
        /// 	<c>true</c> if the specified operation is an export operation; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsExportOperation(ExportImportOperation operation)
        {
            // ExportValueMappings has no import counterpart in the enum, so IsImportOperation has
            // one fewer case.
            return operation == ExportImportOperation.ExportRoleDefinitions || operation == ExportImportOperation.ExportUserMappings || operation == ExportImportOperation.ExportUsers || operation == ExportImportOperation.ExportValueMappings || operation == ExportImportOperation.ExportEntityMappings;
        }

        /// <summary>
        /// Determines whether the specified operation is an import operation or not.
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <returns>
        /// 	<c>true</c> if the specified operation is an import operation; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsImportOperation(ExportImportOperation operation)
        {
            return operation == ExportImportOperation.ImportRoleDefinitions || operation == ExportImportOperation.ImportUserMappings || operation == ExportImportOperation.ImportUsers || operation == ExportImportOperation.ImportEntityMappings;
        }
        
        public static void ShowDeployer(Process deployerProcess)
        {
            // An empty FileName marks a process that was found running, not one built by
            // CreateDeployerInstance, so its window is shown instead of starting a new process.
            if (deployerProcess.StartInfo.FileName == string.Empty)
            {
                IntPtr handleToDeployerMainWindow = deployerProcess.MainWindowHandle;
                // A zero MainWindowHandle, for example when the process has no visible window,
                // makes this call fail, and nothing further happens.
                bool success = User32Dll.SetForegroundWindow(handleToDeployerMainWindow);
                if (success)
                {
                    // The window is maximised only if it actually came to the foreground.
                    User32Dll.SendMessage(deployerProcess.MainWindowHandle, (IntPtr)(int)WindowsMessages.WM_SYSCOMMAND, (IntPtr)WinAPI.SC_MAXIMIZE, IntPtr.Zero);
                }
            }
            else
            {
                // Starts the Deployer that CreateDeployerInstance configured with the quoted
                // project path.
                deployerProcess.Start();
            }
        }

        public static string GetDbPassword()
        {
            // Returns the same value as GetSQLCEDbPassword.
            return CryptHelper.FiveBit2DecKey(DbPassword);
        }

            
        /// <summary>
        /// Gets the display name for a deployer status.
        /// </summary>
        /// <param name="status">The status.</param>
        /// <returns>The display text for a deployer status.</returns>
        public static string GetDisplayStatus(DeployerStatus status)
        {
            // Statuses with no case below, such as GettingStartedWizardRunning, display as an
            // empty string.
            string displayString = string.Empty;
            switch (status)
            {
                case DeployerStatus.AddingFileSystemRoot:
                    displayString = "Adding File System Root";
                    break;
                case DeployerStatus.ConnectingToSPS:
                    displayString = "Connecting To SPS";
                    break;
                case DeployerStatus.DoneCommitting:
                    displayString = "Done Committing - waiting for user";
                    break;
                case DeployerStatus.Closing:
                case DeployerStatus.Committing:
                case DeployerStatus.Exporting:
                case DeployerStatus.Idle:
                case DeployerStatus.Opening:
                case DeployerStatus.Saving:
                    // These six enum names are already readable, so they are shown as they are.
                    displayString = status.ToString();
                    break;
                case DeployerStatus.LoadingTDX:
                    displayString = "Loading TDX";
                    break;
                case DeployerStatus.NonResponsive:
                    displayString = "Non Responsive";
                    break;
                case DeployerStatus.NotRunning:
                    displayString = "Not Running";
                    break;
                case DeployerStatus.ConnectionWizardRunning:
                    displayString = "Connection Wizard Running";
                    break;
                case DeployerStatus.DeploymentWizardRunning:
                    displayString = "Deploy Wizard Running";
                    break;
                case DeployerStatus.ConnectionFinished:
                    displayString = "Connection finished - waiting for user";
                    break;
            }
            return displayString;
        }

        /// <summary>
        /// Gets the display name of a property of Project in the Management Console.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        /// <returns>The display name.</returns>
        public static string GetPropertyDisplayName(string propertyName)
        {
            // Matching is exact and case-sensitive. Unknown property names are returned unchanged.
            string displayName = propertyName;
            switch (propertyName)
            {
                case "SelectedForCommitCommands":
                    displayName = "# Commands Selected For Commit";
                    break;
                case "SourceInfoStores":
                    displayName = "Source Info Stores";
                    break;
                case "TargetInfoStores":
                    displayName = "Target Info Stores";
                    break;
                case "ProjectFullPath":
                    displayName = "Project URL";
                    break;
                case "ProjName":
                    displayName = "Project Name";
                    break;
                case "Comments":
                    displayName = "Project Comments";
                    break;
                case "PendingCommands":
                    displayName = "# Pending Commands";
                    break;
                case "FailedCommands":
                    displayName = "# Failed Commands";
                    break;
                case "CommittedCommands":
                    displayName = "# Committed Commands";
                    break;
                case "LastTimeSaved":
                    displayName = "Last Time Project Was Saved";
                    break;
                case "CommitTaskTime":
                    displayName = "Commit Task Scheduled To";
                    break;
                case "CommitStartTime":
                    displayName = "Last Commit Started At";
                    break;
                case "DisplayStatus":
                    displayName = "Status";
                    break;
            }
            return displayName;
        }

        /// <summary>
        /// Gets the estimate left time string (in Days, Hours, Minutes and Seconds).
        /// </summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="percentCompleted">The percent completed.</param>
        /// <returns>The estimated string.</returns>
        public static string GetEstimateTimeString(DateTime startTime, double percentCompleted)
        {
            // Parts that are zero are left out. Milliseconds are dropped, and a time under one
            // second, or a negative one, gives an empty string.
            TimeSpan timeLeft = EstimateTimeLeft(startTime, percentCompleted);
            string result = "";
            if (timeLeft.Days > 0)
            {
                // Every part after this one adds its own leading space, so the text starts with a
                // space when Days is zero. For example 1 day, 0 hours, 5 minutes and 3 seconds
                // gives "1 Days 5 Minutes 3 Seconds", and 2 hours alone gives " 2 Hours".
                result += timeLeft.Days + " Days";
            }
            if (timeLeft.Hours > 0)
            {
                result += " " + timeLeft.Hours + " Hours";
            }
            if (timeLeft.Minutes > 0)
            {
                result += " " + timeLeft.Minutes + " Minutes";
            }
            if (timeLeft.Seconds > 0)
            {
                result += " " + timeLeft.Seconds + " Seconds";
            }
            return result;
        }

        /// <summary>
        /// Estimates the time left.
        /// </summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="percentCompleted">The percent completed.</param>
        /// <returns>Estimation of the left time.</returns>
        private static TimeSpan EstimateTimeLeft(DateTime startTime, double percentCompleted)
        {
            // Zero progress cannot be extrapolated, so it returns zero instead of dividing by
            // zero.
            if (percentCompleted == 0)
            {
                return TimeSpan.FromSeconds(0);
            }
            DateTime currTime = DateTime.Now;
            double timePassed = (currTime - startTime).TotalMilliseconds;
            // percentCompleted is treated as a fraction. For example, with 10 minutes passed and
            // 0.25 done, the total is 40 minutes and 30 are left. Values above 1 give a negative
            // time.
            double totalEstimatedTime = timePassed / percentCompleted;
            double estimatedLeftTime = totalEstimatedTime - timePassed;
            // A tiny positive fraction can overflow the division to infinity, which TimeSpan
            // cannot hold, so it is reported as zero.
            if (double.IsInfinity(estimatedLeftTime))
            {
                return TimeSpan.FromSeconds(0);
            }
            return TimeSpan.FromMilliseconds(estimatedLeftTime);
        }

        /// <summary>
        /// Counts how many deployer processes are running.
        /// </summary>
        /// <returns>The number of deployer processes running on the current machine</returns>
        public static int NumberOfDeployerProcessesRunning()
        {
            // Unlike GetDeployerProcess, only processes named exactly "Deployer" are counted, not
            // the hosting-process name.
            int count = 0;
            Process[] processes = Process.GetProcesses();
            lock (processes)
            {
                for (int i = 0; i < processes.Length; i++)
                {
                    // Reading ProcessName can throw, for example for a process that has just
                    // exited, and such a process is skipped instead of ending the count.
                    try
                    {
                        if (processes[i].ProcessName == "Deployer")
                        {
                            count++;
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Estimates the maximum number Of deployer processes allowed for this machine.
        /// </summary>
        /// <returns>The maximum no. of the deployer processes allowed for current machine.</returns>
        public static int MaximumNumberOfDeployerProcessesAllowedForMachine()
        {
            // Allows two Deployers per logical processor; for example 4 logical processors allow
            // 8.
            int noOfProcessors = Environment.ProcessorCount;
            return 2 * noOfProcessors;
        }

        /// <summary>
        /// Gets the type of the permissions table name as it appears in the DB.
        /// </summary>
        /// <param name="typeOfSourceInfoStore">The type of source info store.</param>
        /// <returns>The table name as it appears in the DB.</returns>
        public static string GetPermissionsTableName(InfoStoreType typeOfSourceInfoStore)
        {
            switch (typeOfSourceInfoStore)
            {
                // All SharePoint versions share the SPS2003 permission table.
                case InfoStoreType.SPS2003: case InfoStoreType.SPS2007: case InfoStoreType.SPS2010:
                    return "SourceSPS2003Permission";
                case InfoStoreType.FileSystem:
                    return "FileSystemPermission";
                case InfoStoreType.Documentum: case InfoStoreType.eRoom: case InfoStoreType.Exchange: case InfoStoreType.LiveLink:
                case InfoStoreType.LotusNotes: case InfoStoreType.SPS2001: 
                    return "XmlPermission";
                case InfoStoreType.HyperWave:
                    return "HyperWavePermission";
            }
            // Kinds with no case here, such as DocuShare, HummingbirdDM or Unknown, give an empty
            // string.
            return string.Empty;
        }

        public static string GetSQLCEDbPassword()
        {
            // Returns the same value as GetDbPassword.
            return CryptHelper.FiveBit2DecKey(DbPassword);
        }

        /// <summary>
        /// Return AD InfoStore table's name.  This is where the users/groups are that we use to do mapping on in UsersPage.
        /// </summary>
        /// <param name="infoStoreName">Name of the info store.</param>
        public static string GetADEntitiesTable(string infoStoreName)
        {
            // Matching is on exact, case-sensitive info store type names. Any other name,
            // including SPS2010InfoStore, falls to "XmlEntities".
            switch (infoStoreName)
            {
                case "SourceSPS2003InfoStore":
                case "SPS2003InfoStore":
                case "SPS2007InfoStore":
                    return "SourceTrustedDomainsUsers";
                case "TargetSPS2003InfoStore":
                    return "TargetTrustedDomainsUsers";
                case "FileSystemInfoStore":
                    return "FileSystemTrustedDomainsUsers";
                default:
                    return "XmlEntities";
            }
        }

        public static string GetSPSEntitiesTable(string infoStoreName)
        {
            // Only the SharePoint names listed have an entities table; every other name gives an
            // empty string.
            switch (infoStoreName)
            {
                case "SourceSPS2003InfoStore":
                case "SPS2003InfoStore":
                case "SPS2007InfoStore":
                    return "SourceSPS2003Entities";
                case "TargetSPS2003InfoStore":
                    return "TargetSPS2003Entities";
                default:
                    return string.Empty;
            }
        }


        /// <summary>
        /// Gets the color matching deployer status.
        /// </summary>
        /// <param name="status">The status.</param>
        /// <returns>A color that matches the value of the deployer status.</returns>
        public static Color GetColorMatchingStatus(DeployerStatus status)
        {
            // Statuses without a case, such as the wizard statuses and ConnectionFinished, get
            // White, the same as NotRunning.
            switch (status)
            {
                case DeployerStatus.AddingFileSystemRoot:
                case DeployerStatus.ConnectingToSPS:
                case DeployerStatus.Opening:
                case DeployerStatus.Saving:
                    return Color.LightSkyBlue;
                case DeployerStatus.Committing:
                    return Color.Red;
                case DeployerStatus.Idle:
                    return Color.LightGreen;
                case DeployerStatus.Exporting:
                case DeployerStatus.LoadingTDX:
                    return Color.Yellow;
                case DeployerStatus.Closing:
                    return Color.Gray;
                case DeployerStatus.DoneCommitting:
                    return Color.Crimson;
                case DeployerStatus.NonResponsive:
                    return Color.Black;
                case DeployerStatus.NotRunning:
                    return Color.White;
                default:
                    return Color.White;
            }
        }

        /// <summary>
        /// Holds the Win32 SC_MAXIMIZE command value (0xF030) that ShowDeployer sends with
        /// WM_SYSCOMMAND to maximize the Deployer window.
        /// </summary>
        public class WinAPI
        {
            public const int SC_MAXIMIZE = 61488;
        }
    }
}
