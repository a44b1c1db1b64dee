/*
 * Serves a remote caller with data read from a SharePoint server: it resolves a login against a
 * site's users, and returns compressed content-type, template, list-schema and base XML files
 * found under the web server extension folder. It also lists locale template files and probes
 * directories and files by path. Paths are built from GetWebServerExtensionLocation plus fixed
 * StringTable fragments, and the template-data and list-schema readers check the final path with
 * IsUnderExtensionFolder before loading. Operations wrapped in try/catch log the failure and
 * rethrow it as FaultException<ExceptionDetail>, so the error reaches the client as a service
 * fault. The content-type getters, GetTemplateFileList and GetTemplateFile return null when a
 * folder or file is missing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.ServiceModel;
using System.Text;
using System.Xml;
using Microsoft.SharePoint;
using Talnelio.Common;


namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        #region
        /// <summary>
        /// Turns principalKeys[0] into an account name with ResolveLookupPath, then scans every
        /// site user and returns each one whose login matches it case-insensitively under the
        /// invariant culture. Several matching users all end up in the result. An empty
        /// principalKeys array throws inside the try, so the caller gets a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public RSPrincipalInfo[] ResolvePrincipals(string siteUrl, string[] principalKeys, string pType, bool addToUserInfoList)
        {
            List<RSPrincipalInfo> clientUsers = null;
            SPWeb oWebsite = null;
            string accName = string.Empty;

            try
            {
                accName = SharePointUtils.ResolveLookupPath(principalKeys[0]);
                bool newUser = false;
                clientUsers = new List<RSPrincipalInfo>(2);
                oWebsite = SharePointUtils.OpenWebByUrl(siteUrl);
                foreach (SPUser client in oWebsite.SiteUsers)
                {
                    string loginToCompare = client.LoginName;
                    try
                    {
                        // For account names with this StringTable prefix, a login containing '|'
                        // after its first character is compared by the text after the bar. A
                        // non-matching suffix skips the user at once. For a login of the form "k|"
                        // + accName, the suffix equals accName, so it becomes loginToCompare and
                        // passes the check below.
                        if (accName.StartsWith(StringTable.zm(54380)))
                        {
                            // A bar at index 0, or no bar at all, leaves loginToCompare as the
                            // full login.
                            int slash = client.LoginName.IndexOf('|');
                            if (slash > 0)
                            {
                                LogHelper.LogInfo(StringTable.zm(54357), client.LoginName);
                                string name = client.LoginName.Substring(slash + 1);
                                LogHelper.LogInfo(StringTable.zm(54349), name);
                                if (String.Compare(name, accName, true, CultureInfo.InvariantCulture) != 0)
                                {
                                    continue;
                                }
                                loginToCompare = name;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure here is only logged; loginToCompare still holds the full
                        // login, so the user is still compared below.
                        LogHelper.LogInfo(StringTable.zm(56224), client.LoginName, ex);
                    }
                    if (String.Compare(loginToCompare, accName, true, CultureInfo.InvariantCulture) == 0)
                    {
                        var redirect = new RSPrincipalInfo
                                           {
                                               IsResolved = true,
                                               UserInfoId = client.ID,
                                               AccountName = client.LoginName
                                           };
                        // Set when at least one user matched; it decides whether the account is
                        // logged as not found and whether it may be added.
                        newUser = true;
                        clientUsers.Add(redirect);
                    }
                }

                if (!newUser)
                {
                    LogHelper.LogInfo(StringTable.zm(56199), accName, siteUrl);
                }
                // EnsureUser adds the account to the web when it is not yet a member. The user is
                // then fetched again from SiteUsers by login, so the returned ID and login come
                // from the site users collection.
                if (!newUser && addToUserInfoList)
                {
                    LogHelper.LogInfo(StringTable.zm(56267), accName, siteUrl);
                    SPUser user = oWebsite.EnsureUser(accName);
                    user = oWebsite.SiteUsers[user.LoginName];
                    var resolved = new RSPrincipalInfo
                                       {
                                           IsResolved = true,
                                           UserInfoId = user.ID,
                                           AccountName = user.LoginName
                                       };
                    clientUsers.Add(resolved);
                }
                // Returns an empty array when nothing matched and addToUserInfoList is false.
                return clientUsers.ToArray();
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.zm(56078), accName, siteUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                // Runs on success and on failure, so the web opened above is released on both
                // paths.
                SharePointUtils.DisposeWebAndSite(oWebsite);
            }
        }

        /// <summary>
        /// Returns the compressed bytes of one fixed file under the extension folder, or null when
        /// the folder or the file is missing.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetGlobalTemplateContentTypes()
        {
            string extensionFoler = GetWebServerExtensionLocation();

            if (Directory.Exists(extensionFoler))
            {
                string contentTypes = Path.Combine(extensionFoler, StringTable.zm(56156));

                if (File.Exists(contentTypes))
                {
                    return CompressorHelper.CompressFile(contentTypes);
                }
            }

            return null;
        }

        /// <summary>
        /// Same as GetGlobalTemplateContentTypes but for a different fixed file name under the
        /// extension folder.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetGlobalTemplateContentTypesFields()
        {
            string extensionFoler = GetWebServerExtensionLocation();

            if (Directory.Exists(extensionFoler))
            {
                string contentTypes = Path.Combine(extensionFoler, StringTable.zm(55961));

                if (File.Exists(contentTypes))
                {
                    return CompressorHelper.CompressFile(contentTypes);
                }
            }

            return null;
        }

        /// <summary>
        /// Lists the names of files matching a fixed pattern in the locale folder for lcid. The
        /// names have no directory part. It returns null when the folder is missing and an empty
        /// array when it holds no matching file.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string[] GetTemplateFileList(uint lcid)
        {
            int i;
            FileInfo fileInfo;
            string folder = GetLocaleFolder(lcid);

            if (Directory.Exists(folder))
            {
                string[] files = Directory.GetFiles(folder, StringTable.zm(56027));
                var fileList = new List<string>(files.Length);

                // The counter is raised at the end of the body, so this visits each index once, as
                // a plain for loop would.
                for (i = 0; i < files.Length;)
                {
                    fileInfo = new FileInfo(files[i]);
                    fileList.Add(fileInfo.Name);
                    i++;
                }

                return fileList.ToArray();
            }

            return null;
        }

        /// <summary>
        /// Reads the file fileName from the locale folder for lcid and returns it compressed, but
        /// only when IsAllowedLogFile accepts the name; otherwise it returns null.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetTemplateFile(uint lcid, string fileName)
        {
            if (IsAllowedLogFile(fileName))
            {
                return CompressorHelper.CompressFile(Path.Combine(GetLocaleFolder(lcid), fileName));
            }
            return null;
        }

        /// <summary>
        /// Returns true when the template folder built from setupPath does not exist under the
        /// extension folder, and false when it does.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool IsSpecialTemplate(string templateName, string setupPath)
        {
            string extensionFoler = GetWebServerExtensionLocation();

            // ?? binds looser than +, so a null setupPath becomes the fixed prefix followed by
            // templateName; for templateName "T" that is zm(56014) + "T".
            string setupPath2 = setupPath ?? StringTable.zm(56014) + templateName;

            string folderName = setupPath2;
            folderName = StringTable.zm(55871) + folderName + StringTable.zm(55845);

            if (!Directory.Exists(Path.Combine(extensionFoler, folderName)))
            {
                return true;
            }

            return false;

        }

        /// <summary>
        /// Locates the template's setup folder, loads the XML file inside it and returns its
        /// OuterXml compressed. A missing folder or file, a path outside the extension folder, or
        /// XML that cannot be loaded even after repair surfaces as a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetTemplateData(string templatePrefix, string setupPath)
        {
            string fullSetupPath, fullSetupPath2;
            try
            {
                string extensionFoler = GetWebServerExtensionLocation();
                // setupPath is used only when it is non-null and differs from templatePrefix. When
                // the two are equal or setupPath is null, the folder comes from templatePrefix
                // under a different fixed prefix.
                if (templatePrefix != setupPath && setupPath != null)
                {
                    fullSetupPath = Path.Combine(extensionFoler, StringTable.zm(55871) + setupPath + StringTable.zm(55845));
                }
                else
                {
                    fullSetupPath = Path.Combine(extensionFoler, StringTable.zm(55840) + templatePrefix + StringTable.zm(55845));
                }

                if (!Directory.Exists(fullSetupPath))
                {
                    // The folder listing is written to the log at debug level only; it does not
                    // stop the exception that follows.
                    LogExtensionContents();

                    throw new DeploymentException(StringTable.zm(55832), new object[] { fullSetupPath });

                }

                fullSetupPath2 = fullSetupPath + StringTable.zm(55904);

                // GetFullPath resolves any ".." segments, so a setupPath that leads out of the
                // extension folder fails here before any file is touched.
                if (!IsUnderExtensionFolder(fullSetupPath2))
                {
                    throw new UnauthorizedAccessException();
                }

                if (!File.Exists(fullSetupPath2))
                {
                    throw new DeploymentException(StringTable.zm(55894), new object[] { fullSetupPath2 });

                }

                var templateData = new XmlDocument();
                try
                {
                    // When a direct load fails, XmlUtils.GetFixedXml is tried on the same file. If
                    // that fails too, the file is backed up and the repair error is rethrown into
                    // the outer catch, which turns it into a fault.
                    templateData.Load(fullSetupPath2);
                }
                catch (Exception ex)
                {

                    LogHelper.LogInfo(StringTable.zm(55724), fullSetupPath2, ex);

                    try
                    {
                        LogHelper.LogInfo(StringTable.zm(55796));

                        templateData = XmlUtils.GetFixedXml(fullSetupPath2);

                    }
                    catch (Exception ex2)
                    {

                        LogHelper.LogInfo(StringTable.zm(55724), fullSetupPath2, ex2);
                        BackupFile(fullSetupPath2);

                        throw;

                    }
                }

                return CompressorHelper.CompressString(templateData.OuterXml);
            }
            catch (Exception ex)
            {

                // Null arguments are replaced by a fixed placeholder so the log call gets a value
                // for each argument.
                LogHelper.LogInfo(StringTable.zm(55779), templatePrefix ?? StringTable.zm(22506), setupPath ?? StringTable.zm(22506), ex);

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);

            }
        }

        /// <summary>
        /// Works like GetTemplateData, but setupPath is taken as the folder path itself and is not
        /// combined with the extension folder. The path must therefore already resolve under that
        /// folder, or the method throws UnauthorizedAccessException, which the catch below turns
        /// into a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetFeatureTemplateData(string templatePrefix, string setupPath)
        {
            try
            {
                // A null setupPath concatenates as empty, leaving a relative path that GetFullPath
                // resolves against the current directory.
                string fullSetupPath2 = setupPath + StringTable.zm(55904);

                if (!IsUnderExtensionFolder(fullSetupPath2))
                {
                    throw new UnauthorizedAccessException();
                }

                if (!File.Exists(fullSetupPath2))
                {
                    throw new DeploymentException(StringTable.zm(55610), new object[] { fullSetupPath2 });
                }

                var templateData = new XmlDocument();
                try
                {
                    templateData.Load(fullSetupPath2);
                }
                catch (Exception ex)
                {

                    LogHelper.LogInfo(StringTable.zm(55724), fullSetupPath2, ex);
                    LogHelper.LogInfo(StringTable.zm(55796));

                    try
                    {
                        templateData = XmlUtils.GetFixedXml(fullSetupPath2);
                    }
                    catch (Exception ex2)
                    {

                        LogHelper.LogInfo(StringTable.zm(55724), fullSetupPath2, ex2);
                        BackupFile(fullSetupPath2);

                        throw;
                    }
                }

                return CompressorHelper.CompressString(templateData.OuterXml);
            }
            catch (Exception ex)
            {

                LogHelper.LogInfo(StringTable.zm(55672), templatePrefix ?? StringTable.zm(22506), setupPath ?? StringTable.zm(22506), ex);

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Builds the folder of a list (or derived list) schema, loads the schema file there and
        /// returns it compressed. Unlike the other template readers, a missing folder or unloadable
        /// XML yields null rather than a fault. A missing file, or a path outside the extension
        /// folder, still raises one.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetTemplateListSchema(string templatePrefix, string setupPath, string listDir, string derivedListName, out string result)
        {
            string fullSetupPath, fullSetupPath2;
            byte[] TemplateListSchema = null;
            result = null;
            try
            {
                string extensionFoler = GetWebServerExtensionLocation();
                fullSetupPath = extensionFoler;
                // With both listDir and derivedListName null, the path is the extension folder +
                // zm(55463) + setupPath. Otherwise, with listDir "L", setupPath "S" and
                // templatePrefix "P", the second branch gives zm(55463) + "S" + zm(30660) + "L".
                // When setupPath is null or equals "P", the third branch gives zm(55468) + "P" +
                // zm(30660) + "L". A null listDir in those branches concatenates as empty.
                if (listDir == null && derivedListName == null)
                {
                    fullSetupPath += StringTable.zm(55463) + setupPath;
                }
                else if (templatePrefix != setupPath && setupPath != null)
                {
                    fullSetupPath += StringTable.zm(55463) + setupPath + StringTable.zm(30660) + listDir;
                }
                else
                {
                    fullSetupPath += StringTable.zm(55468) + templatePrefix + StringTable.zm(30660) + listDir;
                }
                // A derived list name adds one more folder level after whichever branch ran.
                if (derivedListName != null)
                    fullSetupPath += StringTable.zm(30660) + derivedListName;

                if (!Directory.Exists(fullSetupPath))
                {
                    // A missing folder counts as "no schema" and returns null to the caller, not a
                    // fault.
                    LogHelper.LogInfo(StringTable.zm(55427) + derivedListName + StringTable.zm(55549) + fullSetupPath);
                    return null;
                }

                fullSetupPath2 = fullSetupPath + StringTable.zm(55515);

                if (!IsUnderExtensionFolder(fullSetupPath2))
                {
                    throw new UnauthorizedAccessException();
                }

                if (!File.Exists(fullSetupPath2))
                {
                    throw new FileNotFoundException(StringTable.zm(55427) + derivedListName + StringTable.zm(55503) + fullSetupPath2);
                }

                var templateData = new XmlDocument();
                try
                {
                    templateData.Load(fullSetupPath2);
                }
                catch (Exception ex)
                {

                    LogHelper.LogInfo(StringTable.zm(55724), fullSetupPath2, ex);
                    // No repair is attempted here: the file is backed up (at debug level) and null
                    // is returned.
                    BackupFile(fullSetupPath2);

                    return null;
                }

                TemplateListSchema = CompressorHelper.CompressString(templateData.OuterXml);
            }
            catch (Exception ex)
            {

                LogHelper.LogInfo(StringTable.zm(55330), templatePrefix ?? StringTable.zm(22506),
                    setupPath ?? StringTable.zm(22506),
                    listDir ?? StringTable.zm(22506),
                    derivedListName ?? StringTable.zm(22506), ex);

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);

            }

            return TemplateListSchema;
        }

        /// <summary>
        /// Reads one fixed file under the extension folder and returns it compressed. lcid does not
        /// affect the path; it appears only in the failure log. An empty extension location, a
        /// missing file, or a load error all reach the client as a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetTemplateBaseXml(uint lcid)
        {
            try
            {
                string extensionFoler = GetWebServerExtensionLocation();

                if (string.IsNullOrEmpty(extensionFoler))
                {
                    throw new DeploymentException(StringTable.zm(57267));
                }

                string fullSetupPath2 = Path.Combine(
                    extensionFoler,
                    StringTable.zm(57246));

                if (!File.Exists(fullSetupPath2))
                {
                    throw new ArgumentException(StringTable.zm(57224), StringTable.zm(57301));
                }

                var doc = new XmlDocument();
                doc.Load(fullSetupPath2);

                return CompressorHelper.CompressString(doc.OuterXml);

            }
            catch (Exception ex)
            {

                LogHelper.LogInfo(StringTable.zm(57296), lcid, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);

            }
        }
        #endregion

        /// <summary>
        /// Formats lcid into the StringTable folder pattern and joins the result to the extension
        /// folder. For lcid 1033, the 1033 is placed into zm(57122).
        /// </summary>
        private string GetLocaleFolder(uint lcid)
        {
            string extensionFoler = this.GetWebServerExtensionLocation();
            string formlib = string.Format(StringTable.zm(57122), lcid);

            return Path.Combine(extensionFoler, formlib);
        }

        #region HELPER ObjectMethods

        /// <summary>
        /// Accepts a path only when its full form starts with the extension folder, compared
        /// case-insensitively; an empty extension location falls back to the current directory. The
        /// trailing separator keeps a sibling out: with root "C:\ext\", the path "C:\ext2\a.xml"
        /// does not start with it and is rejected.
        /// </summary>
        private bool IsUnderExtensionFolder(string path)
        {
            string baseFolder = GetWebServerExtensionLocation();
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? Directory.GetCurrentDirectory() : baseFolder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                root += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// At debug log level, writes the entries of a fixed subfolder of the extension folder to
        /// the log, each followed by a separator. Any error is logged and swallowed, so the
        /// caller's own exception is the one that surfaces.
        /// </summary>
        private void LogExtensionContents()
        {
            int i;
            string dir;
            string extensionFoler = GetWebServerExtensionLocation();

            if (Log.LoggingLevel == LogLevel.Debug)
            {
                try
                {
                    string[] files = Utils.ListDir(extensionFoler + StringTable.zm(57105), StringTable.zm(57095));
                    var sb = new StringBuilder();
                    for (i = 0; i < files.Length;)
                    {
                        dir = files[i];
                        sb.Append(dir + StringTable.zm(57089));
                        i++;
                    }

                    LogHelper.LogInfo(StringTable.zm(57102), sb.ToString());
                }
                catch (Exception ex)
                {
                    LogHelper.LogInfo(StringTable.zm(57190), ex);
                }
            }
        }

        /// <summary>
        /// At debug log level, copies the file at url into the log directory under a new GUID-based
        /// name, so repeated backups do not collide. Errors are logged and swallowed so they do not
        /// replace the caller's exception.
        /// </summary>
        private static void BackupFile(string url)
        {
            if (Log.LoggingLevel == LogLevel.Debug)
            {
                try
                {
                    // Trailing slashes are trimmed so that adding the separator fragment does not
                    // double it.
                    string directory = Log.DefaultDir.TrimEnd(StringSplits.Slashes);
                    string path;
                    Guid guid = Guid.NewGuid();
                    path = directory + StringTable.zm(30660) + guid + StringTable.zm(57157);

                    LogHelper.LogInfo(StringTable.zm(57152), path, url);
                    File.Copy(url, path);

                }
                catch (Exception ex)
                {
                    LogHelper.LogInfo(StringTable.zm(56983), ex);
                }
            }
        }


        #region

        /// <summary>
        /// Returns the paths of files directly in remoteDirectory; subfolders are not searched. A
        /// null or empty directory raises ArgumentNullException, which the catch turns into a
        /// fault, and an empty pattern is replaced by a fixed default.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string[] GetRemoteDirectoryFiles(string remoteDirectory, string searchPattern)
        {
            try
            {

                if (string.IsNullOrEmpty(remoteDirectory))
                    throw new ArgumentNullException(StringTable.zm(57077));

                if (string.IsNullOrEmpty(searchPattern))
                    searchPattern = StringTable.zm(57061);

                return Directory.GetFiles(remoteDirectory, searchPattern);

            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.zm(57057), remoteDirectory ?? StringTable.zm(22506), ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Returns the immediate subdirectories of remoteDirectory. A null or empty argument, or
        /// any listing error, reaches the client as a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string[] GetRemoteDirectoryDirectories(string remoteDirectory)
        {
            try
            {

                if (string.IsNullOrEmpty(remoteDirectory))
                    throw new ArgumentNullException(StringTable.zm(57077));

                return Directory.GetDirectories(remoteDirectory);

            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.zm(56886), remoteDirectory ?? StringTable.zm(22506), ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Only a null or empty argument produces a fault here, since Directory.Exists reports
        /// false for paths it cannot reach rather than throwing.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool GetRemoteDirectoryExists(string remoteDirectory)
        {
            try
            {

                if (string.IsNullOrEmpty(remoteDirectory))
                    throw new ArgumentNullException(StringTable.zm(57077));

                return Directory.Exists(remoteDirectory);

            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.zm(56837), remoteDirectory ?? StringTable.zm(22506), ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Same as GetRemoteDirectoryExists but for a file: File.Exists returns false for an
        /// unreachable or invalid path, so only a null or empty name produces a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool GetRemoteFileExists(string remoteFileName)
        {
            try
            {

                if (string.IsNullOrEmpty(remoteFileName))
                    throw new ArgumentNullException(StringTable.zm(56926));

                return File.Exists(remoteFileName);

            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.zm(56911), remoteFileName ?? StringTable.zm(22506), ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        #endregion

        #endregion
    }
}
