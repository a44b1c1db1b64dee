/*
 * Exposes service operations that resolve SharePoint site users and read template XML and
 * file-system entries on the server that hosts the service. Template operations build paths under
 * the folder returned by GetWebServerExtensionLocation, load XML with the resolver switched off,
 * and return the content compressed by CompressorHelper. A missing folder or file yields null in
 * some operations and a fault in others. Most operations catch every exception, log it through
 * LogHelper and rethrow it to the client as a FaultException<ExceptionDetail>. When XML cannot be
 * loaded, ArchiveFileToLog and LogDirectoryContents leave copies and listings in the log, but only
 * at debug logging level.
 */
using Microsoft.SharePoint;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.ServiceModel;
using System.Text;
using System.Xml;
using Talnelio.Common;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer
    {
        #region Principals
        /// <summary>
        /// Uses only the first entry of principalKeys, mapped by ResolveMappedUrl, and compares it
        /// with the login of every user in SiteUsers. It returns one RSPrincipalInfo per user whose
        /// login matches case-insensitively. When nothing matches and addToUserInfoList is true,
        /// EnsureUser adds the account. Otherwise an empty array is returned. A null or empty
        /// principalKeys fails on the index and reaches the client as a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public RSPrincipalInfo[] ResolvePrincipals(string siteUrl, string[] principalKeys, string pType, bool addToUserInfoList)
        {
            List<RSPrincipalInfo> principals = null;
            SPWeb web = null;
            // Starts as empty so the catch block can log it even when the failure comes before the
            // key is mapped.
            string principalKey = string.Empty;
            try
            {
                principalKey = DeployerHelpers.ResolveMappedUrl(principalKeys[0]);
                // The capacity of 2 is only an initial size; several matching users each get their
                // own entry.
                principals = new List<RSPrincipalInfo>(2);
                web = DeployerHelpers.OpenWebByUrl(siteUrl);
                bool resolved = false;
                foreach (SPUser user in web.SiteUsers)
                {
                    try
                    {
                        // For claims-style keys, users whose login part after '|' differs are
                        // skipped early; logins without '|' (or starting with it) fall through to
                        // the full comparison below.
                        if (principalKey.StartsWith("i:"))
                        {
                            int index = user.LoginName.IndexOf('|');

                            if (index > 0)
                            {
                                LogHelper.LogInfo("Before LoginName: {0}", new object[] { user.LoginName });
                                string fixedLoginName = user.LoginName.Substring(index + 1);
                                LogHelper.LogInfo("After LoginName: {0}", new object[] { fixedLoginName });
                                // Example: key "i:0#.w|dom\jane" and login "i:0#.w|DOM\Jane" both
                                // reduce to "dom\jane" ignoring case, so the user is not skipped.
                                // If the key has no '|', IndexOf gives -1 and Substring(0)
                                // compares the whole key.
                                if (string.Compare(fixedLoginName, principalKey.Substring(principalKey.IndexOf('|') + 1), true, CultureInfo.InvariantCulture) != 0)
                                {
                                    // Passing this suffix test is not enough by itself; the user
                                    // must still match the full login name below.
                                    continue;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The failure is only logged, and the loop goes on to the full comparison
                        // for this same user.
                        LogHelper.LogInfo("Failed to update user login name: {0}", new object[] { user.LoginName, ex });
                    }

                    // Only an exact, case-insensitive match of the whole login name marks the key
                    // as resolved.
                    if (string.Compare(user.LoginName, principalKey, true, CultureInfo.InvariantCulture) == 0)
                    {
                        var principal = new RSPrincipalInfo
                        {
                            IsResolved = true,
                            UserInfoId = user.ID,
                            AccountName = user.LoginName
                        };
                        resolved = true;
                        principals.Add(principal);
                    }
                }

                if (!resolved)
                {
                    LogHelper.LogInfo("Failed to resolve user via web.SiteUsers {0} on site {1}", new object[] { principalKey, siteUrl });
                }

                if (!resolved && addToUserInfoList)
                {
                    LogHelper.LogInfo("Failed to resolve user via web.SiteUsers - trying elevated EnsureUser {0} on site {1}", new object[] { principalKey, siteUrl });
                    // EnsureUser adds the account to the site if needed. The user is then read
                    // back from SiteUsers by its login, and the returned ID and name come from
                    // that entry. Any failure here goes to the catch below and becomes a fault.
                    SPUser user = web.EnsureUser(principalKey);
                    user = web.SiteUsers[user.LoginName];
                    var principal = new RSPrincipalInfo
                    {
                        IsResolved = true,
                        UserInfoId = user.ID,
                        AccountName = user.LoginName
                    };
                    principals.Add(principal);
                }

                RSPrincipalInfo[] result = principals.ToArray();

                return result;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("ResolvePrincipals failed {0} on site {1} error {2}", new object[] { principalKey, siteUrl, ex });
                // ExceptionDetail carries the exception type, message and stack to the WCF client,
                // not a generic fault.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                // Runs on both the return and the fault path, so the SPWeb opened above is handed
                // to DisposeWeb. web is still null if the failure came before OpenWebByUrl.
                DeployerHelpers.DisposeWeb(web);
            }
        }
        #endregion


        /// <summary>
        /// Returns the global site template's ctypes.xml, compressed. Returns null when the
        /// extension folder or the file is missing.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetGlobalTemplateContentTypes()
        {
            var webServerExtensionLocation = GetWebServerExtensionLocation();

            if ((webServerExtensionLocation == null) || (Directory.Exists(webServerExtensionLocation) == false))
            {
                return null;
            }

            string file = Path.Combine(webServerExtensionLocation, "TEMPLATE\\SiteTemplates\\global\\XML\\ctypes.xml");

            if (File.Exists(file))
            {
                return CompressorHelper.CompressFile(file);
            }

            return null;
        }

        /// <summary>
        /// Same steps as GetGlobalTemplateContentTypes, but for fldtypes.xml in the same global XML
        /// folder.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetGlobalTemplateContentTypesFields()
        {
            var webServerExtensionLocation = GetWebServerExtensionLocation();

            if ((webServerExtensionLocation == null) || (Directory.Exists(webServerExtensionLocation) == false))
            {
                return null;
            }

            string file = Path.Combine(webServerExtensionLocation, "TEMPLATE\\SiteTemplates\\global\\XML\\fldtypes.xml");

            if (File.Exists(file))
            {
                return CompressorHelper.CompressFile(file);
            }

            return null;
        }

        /// <summary>
        /// Returns bare file names, without directory, of the .xml files in the locale folder for
        /// lcid. Returns null when that folder is missing, and an empty array when it holds no XML
        /// files.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string[] GetTemplateFileList(uint lcid)
        {
            var dir = GetLocaleDirectory(lcid);

            if ((dir == null) || (Directory.Exists(dir) == false))
            {
                return null;
            }

            // With a three-letter extension pattern, Directory.GetFiles also matches longer
            // extensions that begin with "xml".
            string[] files = Directory.GetFiles(dir, "*.xml");
            List<string> fileList = new List<string>(files.Length);
            int index = 0;
            while (index < files.Length)
            {
                // FileInfo.Name drops the directory part, giving names in the form GetTemplateFile
                // accepts.
                var fileInfo = new FileInfo(files[index]);
                fileList.Add(fileInfo.Name);
                index++;
            }

            return fileList.ToArray();
        }

        /// <summary>
        /// Returns one file from the locale folder, compressed, or null when IsValidLogFileName
        /// rejects the name. Unlike most operations here, exceptions are not caught and wrapped
        /// into a FaultException.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetTemplateFile(uint lcid, string fileName)
        {
            if (IsValidLogFileName(fileName) == false)
            {
                return null;
            }

            // The file's existence is not checked before it is handed to CompressFile.
            string fullpath = Path.Combine(GetLocaleDirectory(lcid), fileName);
            return CompressorHelper.CompressFile(fullpath);
        }

        /// <summary>
        /// Example: lcid 1033 gives "TEMPLATE\LOCALE\1033\XML" joined under the extension location.
        /// Path.Combine throws ArgumentNullException if that location is null.
        /// </summary>
        private string GetLocaleDirectory(uint lcid)
        {
            string webServerExtensionLocation = GetWebServerExtensionLocation();
            string localizationExtensionLocation = string.Format("TEMPLATE\\LOCALE\\{0}\\XML", lcid);
            return Path.Combine(webServerExtensionLocation, localizationExtensionLocation);
        }

        /// <summary>
        /// Returns true when the site template has no XML folder under the extension location, and
        /// false when it has one. Example: setupPath "STS" checks TEMPLATE\SiteTemplates\STS\XML\.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool IsSpecialTemplate(string templateName, string setupPath)
        {
            var webServerExtensionLocation = GetWebServerExtensionLocation();

            if (setupPath == null)
            {
                // Without a setupPath, the folder name is TmpSiteTemplates followed by
                // templateName.
                setupPath = TmpSiteTemplates + templateName;
            }

            var rootDir = setupPath;
            rootDir = @"TEMPLATE\SiteTemplates\" + rootDir + @"\XML\";

            if (Directory.Exists(Path.Combine(webServerExtensionLocation, rootDir)) == false)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the compressed onet.xml of a site template. A missing folder or file, or XML
        /// that cannot be loaded even after GetFixedXml, becomes a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetTemplateData(string templatePrefix, string setupPath)
        {
            XmlDocument template;
            byte[] templateData;

            try
            {
                var webServerExtensionLocation = GetWebServerExtensionLocation();

                string globalDir;
                // Example: prefix "MPS" with setupPath "STS" reads SiteTemplates\STS\XML\. Prefix
                // "STS" with setupPath "STS" or null uses globalPrefix + "STS" + "\XML\".
                if (templatePrefix != setupPath && setupPath != null)
                {
                    globalDir = Path.Combine(webServerExtensionLocation, @"TEMPLATE\SiteTemplates\" + setupPath + @"\XML\");
                }
                else
                {
                    globalDir = Path.Combine(webServerExtensionLocation, globalPrefix + templatePrefix + @"\XML\");
                }


                if (Directory.Exists(globalDir) == false)
                {
                    // At debug level, lists the XML files under TEMPLATE so the log shows what
                    // exists before the error is thrown.
                    LogDirectoryContents();
                    throw new FormattedException("Source does not exist: {0}", new object[] { globalDir });
                }

                string templateFile = globalDir + "\\onet.xml";

                if (File.Exists(templateFile) == false)
                {
                    throw new FormattedException("Template file does not exist {0}", new object[] { templateFile });
                }

                template = new XmlDocument();
                // A null resolver stops Load from fetching external DTDs or entities that the file
                // refers to.
                template.XmlResolver = null;

                try
                {
                    template.Load(templateFile);
                }
                catch (Exception loadException)
                {
                    LogHelper.LogInfo("Failed to Load xml [{0}] error {1}", new object[] { templateFile, loadException });
                    LogHelper.LogInfo("Trying XmlUtils.GetFixedXml", new object[0]);

                    try
                    {
                        // Second attempt: the document from GetFixedXml replaces the one that
                        // failed to load.
                        template = XmlUtils.GetFixedXml(templateFile);
                    }
                    catch (Exception fixException)
                    {
                        LogHelper.LogInfo("Failed to Load xml [{0}] error {1}", new object[] { templateFile, fixException });
                        // A copy of the file is kept in the log folder before the exception is
                        // rethrown to the outer catch, which wraps it as a fault.
                        ArchiveFileToLog(templateFile);
                        throw;
                    }
                }


                // OuterXml re-serialises the parsed document, so the client gets the loaded XML
                // rather than the raw file bytes.
                templateData = CompressorHelper.CompressString(template.OuterXml);
            }
            catch (Exception ex)
            {
                // The ?? UnknownString substitutions keep null arguments from leaving gaps in the
                // log message.
                LogHelper.LogInfo("GetTemplateData failed {0} {1} error {2}", new object[] { templatePrefix ?? UnknownString, setupPath ?? UnknownString, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }

            return templateData;
        }

        /// <summary>
        /// Treats setupPath as the full folder that holds onet.xml; templatePrefix is used only in
        /// the log message. Loading, fallback and fault handling follow GetTemplateData.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetFeatureTemplateData(string templatePrefix, string setupPath)
        {
            try
            {
                string templateFile = setupPath + @"\onet.xml";

                if (File.Exists(templateFile) == false)
                {
                    throw new FormattedException("Template file does not exist {0}", new object[] { templateFile });
                }

                XmlDocument template = new XmlDocument();
                template.XmlResolver = null;

                try
                {
                    template.Load(templateFile);
                }
                catch (Exception loadException)
                {
                    LogHelper.LogInfo("Failed to Load xml [{0}] error {1}", new object[] { templateFile, loadException });
                    LogHelper.LogInfo("Trying XmlUtils.GetFixedXml", new object[0]);

                    try
                    {
                        template = XmlUtils.GetFixedXml(templateFile);
                    }
                    catch (Exception fixException)
                    {
                        LogHelper.LogInfo("Failed to Load xml [{0}] error {1}", new object[] { templateFile, fixException });
                        ArchiveFileToLog(templateFile);
                        throw;
                    }
                }


                byte[] templateData = CompressorHelper.CompressString(template.OuterXml);
                return templateData;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("GetFeatureTemplateData failed {0} {1} error {2}", new object[] { templatePrefix ?? UnknownString, setupPath ?? UnknownString, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Returns a list's compressed schema.xml; result is always set to null. A missing list
        /// folder or unloadable XML returns null, while a missing schema.xml or other error becomes
        /// a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetTemplateListSchema(string templatePrefix, string setupPath, string listDir, string derivedListName, out string result)
        {
            byte[] templateData = null;

            try
            {
                result = null;

                var webServerExtensionLocation = GetWebServerExtensionLocation();

                string listPathBase = webServerExtensionLocation;

                // Example: listDir and derivedListName both null with setupPath "Lists\Announce"
                // gives \TEMPLATE\CORE\Lists\Announce. Prefix "MPS", setupPath "STS", listDir
                // "DocLib" gives \TEMPLATE\SiteTemplates\STS\XML\DocLib.
                if (listDir == null && derivedListName == null)
                {
                    listPathBase += @"\TEMPLATE\CORE\" + setupPath;
                }
                else
                {
                    if (templatePrefix != setupPath && setupPath != null)
                    {
                        listPathBase += @"\TEMPLATE\SiteTemplates\" + setupPath + @"\XML\" + listDir;
                    }
                    else
                    {
                        listPathBase += globalPrefix + templatePrefix + @"\XML\" + listDir;
                    }
                }

                // Appended after either branch above, so a derived list sits in an XML subfolder
                // of the chosen base.
                if (derivedListName != null)
                {
                    listPathBase += @"\XML\" + derivedListName;
                }

                // A missing folder is logged and returns null rather than a fault.
                if (Directory.Exists(listPathBase) == false)
                {
                    LogHelper.LogInfo("List [" + derivedListName + "] - Directory NOT Exists: " + listPathBase, new object[0]);
                    return null;
                }

                var schemaFile = listPathBase + "\\schema.xml";

                if (File.Exists(schemaFile) == false)
                {
                    throw new FileNotFoundException("List [" + derivedListName + "] - Schema file was Not Found: " + schemaFile);
                }

                var schema = new XmlDocument();
                schema.XmlResolver = null;

                try
                {
                    schema.Load(schemaFile);
                }
                catch (Exception loadException)
                {
                    LogHelper.LogInfo("Failed to Load xml [{0}] error {1}", new object[] { schemaFile, loadException });
                    ArchiveFileToLog(schemaFile);
                    return null;
                }

                templateData = CompressorHelper.CompressString(schema.OuterXml);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("GetTemplateListSchema failed {0} {1} dir {2} dname {3} error {4}", new object[] { templatePrefix ?? UnknownString, setupPath ?? UnknownString, listDir ?? UnknownString, derivedListName ?? UnknownString, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }

            return templateData;
        }

        /// <summary>
        /// Returns the compressed baseFile XML from the extension location; lcid appears only in
        /// the failure log. Load errors get no fallback and become faults.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetTemplateBaseXml(uint lcid)
        {
            try
            {
                var webServerExtensionLocation = GetWebServerExtensionLocation();

                if (string.IsNullOrEmpty(webServerExtensionLocation))
                {
                    throw new FormattedException("No WebServerExtension");
                }

                var baseXmlPath = Path.Combine(webServerExtensionLocation, baseFile);

                if (File.Exists(baseXmlPath) == false)
                {
                    // The second argument of ArgumentException is the parameter name, so the
                    // missing path is reported as ParamName.
                    throw new ArgumentException("File Not Found", baseXmlPath);
                }
                XmlDocument template = new XmlDocument();
                template.XmlResolver = null;
                template.Load(baseXmlPath);

                return CompressorHelper.CompressString(template.OuterXml);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("GetTemplateBaseXml failed {0} error {1}", new object[] { lcid, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// The location is fetched before the level check, so it is looked up even when nothing is
        /// listed.
        /// </summary>
        private void LogDirectoryContents()
        {
            var webServerExtensionLocation = GetWebServerExtensionLocation();

            if (Log.LoggingLevel != LogLevel.Debug)
            {
                return;
            }

            try
            {
                var files = Utils.ListDir(webServerExtensionLocation + @"\TEMPLATE", "*.xml");
                var list = new StringBuilder();
                for (var index = 0; index < files.Length; index++)
                {
                    list.Append(files[index] + Environment.NewLine);
                }
                LogHelper.LogInfo("List:\n{0}", new object[] { list.ToString() });
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Dir list failed", new object[] { ex });
            }
        }

        /// <summary>
        /// At debug level, copies a file into the log folder for inspection; at other levels it
        /// returns at once.
        /// </summary>
        private static void ArchiveFileToLog(string sourceFile)
        {
            if (Log.LoggingLevel != LogLevel.Debug)
            {
                return;
            }

            try
            {
                // Trailing slashes are trimmed so exactly one backslash separates folder and file
                // name.
                var logDir = Log.DefaultDir.TrimEnd(StringSplits.Slashes);
                string sharepointFileCopy;
                // A new GUID per copy keeps File.Copy, which does not overwrite, from colliding
                // with earlier copies.
                sharepointFileCopy = logDir + @"\" + Guid.NewGuid().ToString() + ".xml";
                // Logged before the copy, so the message appears even when the copy then fails.
                LogHelper.LogInfo("Saved file {0} of {1}", new object[] { sharepointFileCopy, sourceFile });
                File.Copy(sourceFile, sharepointFileCopy);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Save xml file failed", new object[] { ex });
            }
        }

        #region Files/Directory
        /// <summary>
        /// Returns the full paths of files matching searchPattern in remoteDirectory, without
        /// looking into subfolders. Null or empty input becomes a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string[] GetRemoteDirectoryFiles(string remoteDirectory, string searchPattern)
        {
            try
            {
                if (string.IsNullOrEmpty(remoteDirectory))
                {
                    // An empty string is reported as ArgumentNullException too, and then wrapped
                    // as a fault below.
                    throw new ArgumentNullException("remoteDirectory");
                }
                if (string.IsNullOrEmpty(searchPattern))
                {
                    // A null or empty pattern matches every file.
                    searchPattern = "*";
                }
                return Directory.GetFiles(remoteDirectory, searchPattern);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("GetRemoteDirectoryFiles failed {0} error {1}", new object[] { remoteDirectory ?? UnknownString, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Returns the full paths of the immediate subfolders of remoteDirectory.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string[] GetRemoteDirectoryDirectories(string remoteDirectory)
        {
            try
            {
                if (string.IsNullOrEmpty(remoteDirectory))
                {
                    throw new ArgumentNullException("remoteDirectory");
                }
                return Directory.GetDirectories(remoteDirectory);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("GetRemoteDirectoryDirectories failed {0} error {1}", new object[] { remoteDirectory ?? UnknownString, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Directory.Exists returns false, not an exception, for paths that are missing or cannot
        /// be accessed; only null or empty input becomes a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool GetRemoteDirectoryExists(string remoteDirectory)
        {
            try
            {
                if (string.IsNullOrEmpty(remoteDirectory))
                {
                    throw new ArgumentNullException("remoteDirectory");
                }
                return Directory.Exists(remoteDirectory);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("GetRemoteDirectoryExists failed {0} error {1}", new object[] { remoteDirectory ?? UnknownString, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Same as GetRemoteDirectoryExists, but tests for a file with File.Exists.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool GetRemoteFileExists(string remoteFileName)
        {
            try
            {
                if (string.IsNullOrEmpty(remoteFileName))
                {
                    throw new ArgumentNullException("remoteFileName");
                }
                return File.Exists(remoteFileName);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("GetRemoteFileExists failed {0} error {1}", new object[] { remoteFileName ?? UnknownString, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }
        #endregion
    }
}
