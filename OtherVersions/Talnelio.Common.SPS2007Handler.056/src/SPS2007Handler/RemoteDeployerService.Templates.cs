/*
 * Part of a service class whose operations let a remote caller resolve SharePoint users on a site
 * and read template XML and other files from the server's disk. Most template paths are built
 * under the root that GetWebServerExtensionLocation returns, picking between a SPS2007SP1 setup
 * folder and an OFFICE_ prefixed folder from the caller's prefix and setup path. XML is loaded
 * into an XmlDocument, re-serialized through OuterXml and compressed, so callers get normalized
 * markup rather than the raw file bytes. Most operations log a failure and rethrow it as
 * FaultException<ExceptionDetail>, and two verbose-only helpers record folder contents or copy an
 * unreadable file into the log directory first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.ServiceModel;
using System.Xml;

using Microsoft.SharePoint;

using Talnelio.Common;


namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {


        /// <summary>
        /// Only principalKeys[0] is resolved; a null or empty array throws inside the try and
        /// reaches the caller as a fault. Every site user whose login matches is added, so the
        /// result can hold more than one entry, or none when nothing matches and addToUserInfoList
        /// is false.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public RSPrincipalInfo[] ResolvePrincipals(string siteUrl, string[] principalKeys, string pType, bool addToUserInfoList)
        {
            List<RSPrincipalInfo> rs = null;
            RSPrincipalInfo rsPI = null;
            string userPrincipalName = null;
            SPUser usr = null;
            string username = string.Empty;

            SPWeb web = null;

            try
            {
                // The resolved name, not the raw key, is what every comparison below and
                // EnsureUser use.
                username = SharePointHelper.ResolveAliasPath(principalKeys[0]);
                bool found = false;
                rs = new List<RSPrincipalInfo>(2);
                web = SharePointHelper.OpenWeb(siteUrl);
                foreach (SPUser s in web.SiteUsers)
                {
                    try
                    {
                        // Claims branch: when the name starts with "e0:" and a login has a '|'
                        // after its first character, only the text after the pipe is compared. For
                        // login "x|e0:abc" and name "E0:ABC", the suffix "e0:abc" matches
                        // case-insensitively and the user is added.
                        if (username.StartsWith("e0:"))
                        {
                            int i = s.LoginName.IndexOf('|');
                            if (i > 0)
                            {
                                LogHelper.LogInfo("Claims format: {0}", new object[] { s.LoginName });
                                userPrincipalName = s.LoginName.Substring(i + 1);
                                LogHelper.LogInfo("Got match: {0}", new object[] { userPrincipalName });
                                if (string.Compare(userPrincipalName, username, true, System.Globalization.CultureInfo.InvariantCulture) != 0)
                                    continue;
                                rsPI = new RSPrincipalInfo
                                {
                                    IsResolved = true,
                                    UserInfoId = s.ID,
                                    AccountName = s.LoginName
                                };
                                found = true;
                                rs.Add(rsPI);
                                // Skipping the plain comparison keeps a matched user from being
                                // added twice.
                                continue;
                            }
                        }
                    }
                    catch (Exception x)
                    {
                        // An error here is logged and swallowed, so the loop goes on to the plain
                        // comparison for this user.
                        LogHelper.LogInfo("Error comparing {0} : {1}", new object[] { s.LoginName, x });
                    }

                    // Plain case-insensitive comparison of the whole login name under the
                    // invariant culture.
                    if (string.Compare(s.LoginName, username, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                    {
                        rsPI = new RSPrincipalInfo
                        {
                            IsResolved = true,
                            UserInfoId = s.ID,
                            AccountName = s.LoginName
                        };
                        found = true;
                        rs.Add(rsPI);
                    }
                }
                if (!found)
                    LogHelper.LogInfo("can not ensure user :{0} - {1} ", new object[] { username, siteUrl });
                // Only when no site user matched and the caller asked for it is the user added to
                // the site, then read back from SiteUsers by its login name to get the stored ID
                // and account name.
                if (!found && addToUserInfoList)
                {
                    LogHelper.LogInfo("try - EnsureUser : {0} - {1} ", new object[] { username, siteUrl });
                    usr = web.EnsureUser(username);
                    usr = web.SiteUsers[usr.LoginName];
                    rsPI = new RSPrincipalInfo
                    {
                        IsResolved = true,
                        UserInfoId = usr.ID,
                        AccountName = usr.LoginName
                    };
                    rs.Add(rsPI);
                }
                return rs.ToArray();
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("ResolvePrincipals {0} - {1}  :: {2}", new object[] { username, siteUrl, ex });
                // The original exception message becomes the fault reason, with its details
                // attached for the client.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                // Runs on success and failure alike, including when OpenWeb threw and web is still
                // null.
                SharePointHelper.DisposeWebAndSite(web);
            }
        }


        /// <summary>
        /// Returns null when the root folder or the DOCTYPES.XML file is missing, otherwise the
        /// compressed file content.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetGlobalTemplateContentTypes()
        {
            string webServerExtensionLocation = GetWebServerExtensionLocation();
            if (!Directory.Exists(webServerExtensionLocation))
            {
                return null;
            }
            string text = Path.Combine(webServerExtensionLocation, "TEMPLATE\\XML\\DOCTYPES.XML");
            if (File.Exists(text))
            {
                return CompressorHelper.CompressFile(text);
            }
            return null;
        }

        /// <summary>
        /// Same lookup as GetGlobalTemplateContentTypes, but for the field type definitions file.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetGlobalTemplateContentTypesFields()
        {
            string webServerExtensionLocation = GetWebServerExtensionLocation();
            if (!Directory.Exists(webServerExtensionLocation))
            {
                return null;
            }
            string text = Path.Combine(webServerExtensionLocation, "TEMPLATE\\XML\\fldtypDefs.xml");
            if (File.Exists(text))
            {
                return CompressorHelper.CompressFile(text);
            }
            return null;
        }

        /// <summary>
        /// For lcid 1033 this gives &lt;root&gt;\GLOBAL\XML\WEB_1033.
        /// </summary>
        private string GetLcidFolder(uint lcid)
        {
            var text = string.Format("GLOBAL\\XML\\WEB_{0}", lcid);
            return Path.Combine(GetWebServerExtensionLocation(), text);
        }


        /// <summary>
        /// Returns bare file names without their folder, which callers can pass back to
        /// GetTemplateFile with the same lcid; null when the language folder does not exist.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string[] GetTemplateFileList(uint lcid)
        {
            FileInfo fileInfo = null;
            string text = GetLcidFolder(lcid);
            if (!Directory.Exists(text))
            {
                return null;
            }
            var files = Directory.GetFiles(text, "*.XML");
            var list = new List<string>(files.Length);
            for (int i = 0; i < files.Length; i++)
            {
                fileInfo = new FileInfo(files[i]);
                list.Add(fileInfo.Name);
            }
            return list.ToArray();
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetTemplateFile(uint lcid, string fileName)
        {
            // A name rejected by IsValidLogFileName yields null before any path is built from it.
            if (!IsValidLogFileName(fileName))
            {
                return null;
            }
            return CompressorHelper.CompressFile(Path.Combine(GetLcidFolder(lcid), fileName));
        }

        /// <summary>
        /// With setupPath null and templateName "X", the checked folder is
        /// &lt;root&gt;\SPS2007SP1\STSX\XML; the result is true when that folder is missing.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool IsSpecialTemplate(string templateName, string setupPath)
        {
            string webServerExtensionLocation = GetWebServerExtensionLocation();
            var text = setupPath;
            if (setupPath == null)
            {
                text = "STS" + templateName;
            }
            string text2 = text;
            text2 = "SPS2007SP1\\" + text2 + "\\XML";
            return !Directory.Exists(Path.Combine(webServerExtensionLocation, text2));
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetTemplateData(string templatePrefix, string setupPath)
        {
            try
            {
                string webServerExtensionLocation = GetWebServerExtensionLocation();
                string empty;
                string text;
                // A setup path that is non-null and differs from the prefix selects the SPS2007SP1
                // folder; otherwise the OFFICE_ folder named after the prefix is used.
                if (templatePrefix != setupPath && setupPath != null)
                {
                    empty = Path.Combine(webServerExtensionLocation, "SPS2007SP1\\" + setupPath + "\\XML");
                }
                else
                {
                    empty = Path.Combine(webServerExtensionLocation, "OFFICE_" + templatePrefix + "\\XML");
                }
                if (!Directory.Exists(empty))
                {
                    // The listing is written before throwing, so a verbose log shows which setup
                    // folders do exist.
                    LogFolderContents();
                    throw new DeployerException("Install dir <{0}> can not be found", new object[] { empty });
                }
                text = empty + "\\ONET.XML";

                if (!File.Exists(text))
                {
                    throw new DeployerException("Required XML file {0} does not exist", new object[] { text });
                }
                XmlDocument xmlDocument = new XmlDocument();
                // If ONET.XML fails to parse, XmlUtils.GetFixedXml gets a second attempt; if that
                // fails too, the file is copied for inspection and the second error is rethrown to
                // the outer catch.
                try
                {
                    xmlDocument.Load(text);
                }
                catch (Exception ex)
                {
                    LogHelper.LogInfo("XML load error {0} : {1} ", new object[] { text, ex });
                    LogHelper.LogInfo("Try fix XML", new object[0]);
                    try
                    {
                        xmlDocument = XmlUtils.GetFixedXml(text);
                    }
                    catch (Exception ex2)
                    {
                        LogHelper.LogInfo("XML load error {0} : {1} ", new object[] { text, ex2 });
                        CopyFileToLogDir(text);
                        throw;
                    }
                }
                // Compresses the re-serialized document, so formatting may differ from the file on
                // disk.
                return CompressorHelper.CompressString(xmlDocument.OuterXml);
            }
            catch (Exception ex3)
            {
                LogHelper.LogInfo("GetTemplateData {0} - {1}  :: {2}", new object[] { templatePrefix ?? "null", setupPath ?? "null", ex3 });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex3), ex3.Message);
            }
        }

        /// <summary>
        /// Unlike GetTemplateData, setupPath is used as the folder path itself, not joined to the
        /// root, and templatePrefix appears only in the log.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetFeatureTemplateData(string templatePrefix, string setupPath)
        {
            try
            {
                string text = setupPath + "\\ONET.XML";
                if (!File.Exists(text))
                {
                    throw new DeployerException("Required XML files do not exist", new object[] { text });
                }
                XmlDocument xmlDocument = new XmlDocument();
                try
                {
                    xmlDocument.Load(text);
                }
                catch (Exception ex)
                {
                    LogHelper.LogInfo("XML load error {0} : {1} ", new object[] { text, ex });
                    LogHelper.LogInfo("Try fix XML", new object[0]);
                    try
                    {
                        xmlDocument = XmlUtils.GetFixedXml(text);
                    }
                    catch (Exception ex2)
                    {
                        LogHelper.LogInfo("XML load error {0} : {1} ", new object[] { text, ex2 });
                        CopyFileToLogDir(text);
                        throw;
                    }
                }
                return CompressorHelper.CompressString(xmlDocument.OuterXml);
            }
            catch (Exception ex3)
            {
                LogHelper.LogInfo("GetFeatureTemplateData {0} - {1}  :: {2}", new object[] { templatePrefix ?? "null", setupPath ?? "null", ex3 });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex3), ex3.Message);
            }
        }


        /// <summary>
        /// result is set to null first and never changes. A missing directory or a schema that
        /// fails to parse returns null rather than a fault, while a directory without schema.xml
        /// throws and becomes a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetTemplateListSchema(string templatePrefix, string setupPath, string listDir, string derivedListName, out string result)
        {
            byte[] array = null;
            try
            {
                result = null;
                string text = GetWebServerExtensionLocation();
                // With no list folder and no derived name, the schema is looked for directly in
                // the setup folder.
                if (listDir == null && derivedListName == null)
                {
                    text = text + "\\SPS2007SP1\\" + setupPath;
                }
                else if (templatePrefix != setupPath && setupPath != null)
                {
                    text = text + "\\SPS2007SP1\\" + setupPath + "\\" + listDir;
                }
                else
                {
                    // Example: prefix "A", setup path "A", listDir "L", derivedListName "D"
                    // resolves to <root>\OFFICE_A\L\D\schema.xml.
                    text = text + "\\OFFICE_" + templatePrefix + "\\" + listDir;
                }
                if (derivedListName != null)
                {
                    text = text + "\\" + derivedListName;
                }
                if (!Directory.Exists(text))
                {
                    LogHelper.LogInfo("Schema of custom list " + derivedListName + " directory does not exist: " + text, new object[0]);
                    return null;
                }
                string text2 = text + "\\schema.xml";
                if (!File.Exists(text2))
                {
                    throw new FileNotFoundException("Schema of custom list " + derivedListName + "does not exist, Should be: " + text2);
                }
                XmlDocument xmlDocument = new XmlDocument();
                try
                {
                    // No repair attempt is made here, unlike in the ONET.XML readers.
                    xmlDocument.Load(text2);
                }
                catch (Exception ex)
                {
                    LogHelper.LogInfo("XML load error {0} : {1} ", new object[] { text2, ex });
                    CopyFileToLogDir(text2);
                    return null;
                }
                array = CompressorHelper.CompressString(xmlDocument.OuterXml);
            }
            catch (Exception ex2)
            {
                LogHelper.LogInfo("GetTemplateListSchema {0} - {1}  :: {2} :: {3} :: {4}", new object[] { templatePrefix ?? "null", setupPath ?? "null", listDir ?? "null", derivedListName ?? "null", ex2 });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex2), ex2.Message);
            }
            return array;
        }

        /// <summary>
        /// lcid is used only in the error log; every language reads the same SYSTEM.XML.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetTemplateBaseXml(uint lcid)
        {
            try
            {
                string webServerExtensionLocation = GetWebServerExtensionLocation();
                // An empty root is reported as an error here, whereas the other template readers
                // just get a false from the existence checks.
                if (string.IsNullOrEmpty(webServerExtensionLocation))
                {
                    throw new DeployerException("No default dir for SPS");
                }
                string text = Path.Combine(webServerExtensionLocation, "TEMPLATE\\XML\\GLOBAL\\SYSTEM.XML");
                if (!File.Exists(text))
                {
                    throw new ArgumentException("Install dir does not match", "eDir");
                }
                XmlDocument xmlDocument = new XmlDocument();
                // A parse failure has no repair fallback and goes straight to the fault below.
                xmlDocument.Load(text);
                return CompressorHelper.CompressString(xmlDocument.OuterXml);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("GetTemplateBaseXml {0} : {1}", new object[] { lcid, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Does nothing unless logging is verbose, and swallows its own errors so it cannot replace
        /// the exception its caller is about to throw.
        /// </summary>
        private void LogFolderContents()
        {
            string webServerExtensionLocation = GetWebServerExtensionLocation();
            if (Log.LoggingLevel == LogLevel.Verbose)
            {
                try
                {
                    string[] array = Utils.ListDir(webServerExtensionLocation + "\\SPS2007SP1\\", "*");
                    var stringBuilder = new StringBuilder();
                    for (int i = 0; i < array.Length; i++)
                    {
                        string text = array[i];
                        stringBuilder.Append(text + "\r\n");
                    }
                    LogHelper.LogInfo("INSTALLED TEMPLATES :: {0}", new object[] { stringBuilder.ToString() });
                }
                catch (Exception ex)
                {
                    LogHelper.LogInfo("Failed to read install directory :: {0} ", new object[] { ex });
                }
            }
        }

        /// <summary>
        /// Verbose-only as well, and any copy failure is logged and swallowed so the caller's
        /// original error still propagates.
        /// </summary>
        private static void CopyFileToLogDir(string path)
        {
            if (Log.LoggingLevel == LogLevel.Verbose)
            {
                try
                {
                    // A new GUID in each name keeps File.Copy from failing on an existing target;
                    // the "_onet.xml" suffix is also used when copying schema.xml.
                    var text = Log.DefaultDir.TrimEnd(StringSplits.Slashes) + "\\" + Guid.NewGuid() + "_onet.xml";
                    LogHelper.LogInfo("TDUP {0} -> {1}", new object[] { text, path });
                    File.Copy(path, text);
                }
                catch (Exception ex)
                {
                    LogHelper.LogInfo("COPY FAILED :: {0}", new object[] { ex });
                }
            }
        }

        /// <summary>
        /// Reads any directory path the caller gives, not just template folders; an empty path
        /// becomes a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string[] GetRemoteDirectoryFiles(string remoteDirectory, string searchPattern)
        {
            try
            {
                if (string.IsNullOrEmpty(remoteDirectory))
                {
                    throw new ArgumentNullException("SearchPatter");
                }
                if (string.IsNullOrEmpty(searchPattern))
                {
                    // An empty pattern falls back to "*.*", so every file is returned with its
                    // full path.
                    searchPattern = "*.*";
                }
                return Directory.GetFiles(remoteDirectory, searchPattern);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("GetRemoteDirectoryFiles failure for remoteDirectory : {0} :{1}", new object[] { remoteDirectory ?? "null", ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Returns the full paths of the immediate subdirectories; an empty path becomes a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string[] GetRemoteDirectoryDirectories(string remoteDirectory)
        {
            try
            {
                if (string.IsNullOrEmpty(remoteDirectory))
                {
                    throw new ArgumentNullException("SearchPatter");
                }
                return Directory.GetDirectories(remoteDirectory);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("GetRemoteDirectoryDirectories failure for remoteDirectory : {0} :{1}", new object[] { remoteDirectory ?? "null", ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// A null or empty path is turned into a fault rather than a false result.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool GetRemoteDirectoryExists(string remoteDirectory)
        {
            try
            {
                if (string.IsNullOrEmpty(remoteDirectory))
                {
                    throw new ArgumentNullException("SearchPatter");
                }
                return Directory.Exists(remoteDirectory);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("GetRemoteDirectoryExists failure for remoteDirectory : {0} :{1}", new object[] { remoteDirectory ?? "null", ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Verifying a file for a remote engine
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool GetRemoteFileExists(string remoteFileName)
        {
            try
            {
                // An empty name is reported to the caller as a fault, while a name that is given
                // but does not exist returns false.
                if (string.IsNullOrEmpty(remoteFileName))
                {
                    throw new ArgumentNullException("remoteFileName");
                }
                return File.Exists(remoteFileName);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("GRFE <{0}>:{1}", new object[] { remoteFileName ?? "null", ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

    }

}
