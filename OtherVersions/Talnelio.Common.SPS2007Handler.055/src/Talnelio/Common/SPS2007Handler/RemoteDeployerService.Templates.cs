/*
 * Exposes WCF operations, each public one marked to allow impersonation, that let a remote caller
 * read SharePoint setup data from this server. The data is principals matched against a site's
 * users, and XML files under the web server extensions folder: content type definitions, language
 * template files, feature definitions and list schemas. Most file reads start from
 * GetWebServerExtensionLocation, append a folder name, then load or compress the file and return
 * the bytes from CompressorHelper. Failures are logged and rethrown as
 * FaultException<ExceptionDetail> so the client receives the message. XML that will not load is
 * retried through XmlUtils.GetFixedXml and, at the full logging level, copied aside by BackUpFile.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.ServiceModel;
using System.Text;
using System.Xml;
using Microsoft.SharePoint;


namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// A service that helps deployment of files from the source environment to the destination. (uses in SPS2007)
    /// </summary>
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Resolves the first entry of principalKeys against the site's users and returns one entry
        /// for every match. When nothing matches and addToUserInfoList is true, it asks SharePoint
        /// to add the principal to the site.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public RSPrincipalInfo[] ResolvePrincipals(string siteUrl, string[] principalKeys, string pType, bool addToUserInfoList)
        {
            List<RSPrincipalInfo> principals = null;

            string principalKey = string.Empty;
            bool groupFound = false;

            SPWeb web = null;
            try
            {
                // The key passes through SharePointUtils.ResolveUrlMapping before any comparison,
                // so matching uses the mapped value. An empty principalKeys array throws here and
                // surfaces as a fault.
                principalKey = SharePointUtils.ResolveUrlMapping(principalKeys[0]);

                principals = new List<RSPrincipalInfo>(2);
                // The opened web is released in the finally block on every path, including the
                // fault path.
                web = SharePointUtils.OpenWeb(siteUrl);
                // The loop does not stop at the first hit, so several users whose names compare
                // equal are all added.
                foreach (SPUser user in web.SiteUsers)
                {
                    // By default the whole login name is compared with the key.
                    string nameToCompare = user.LoginName;
                    try
                    {
                        // For keys with this prefix, a login name containing '|' after its first
                        // character is compared by the part after the first '|'. For example,
                        // "x|y" compares as "y". A user whose suffix differs is skipped at once,
                        // while a login with no '|' keeps its full name.
                        if (principalKey.StartsWith(@"\Dynamic_"))
                        {
                            int position = user.LoginName.IndexOf('|');
                            if (position > 0)
                            {
                                LogHelper.WriteInfoLog("Verifying if {0} is NT Group", user.LoginName);
                                string array = user.LoginName.Substring(position + 1);
                                LogHelper.WriteInfoLog("LoginName is {0}", array);

                                if (string.Compare(array, principalKey, true, CultureInfo.InvariantCulture) != 0)
                                    continue;
                                nameToCompare = array;
                            }
                        }
                    }
                    catch (Exception ex)
                    {

                        // An exception in this check is only logged. The user still goes through
                        // the ordinary comparison with whatever nameToCompare holds at that point.
                        LogHelper.WriteInfoLog("Verification of NT Group for {0} failed. {1}", user.LoginName, ex);
                    }

                    if (string.Compare(nameToCompare, principalKey, true, CultureInfo.InvariantCulture) == 0)
                    {
                        RSPrincipalInfo info = new RSPrincipalInfo()
                        {
                            IsResolved = true,
                            UserInfoId = user.ID,
                            AccountName = user.LoginName
                        };

                        groupFound = true;
                        principals.Add(info);
                    }
                }
                if (!groupFound)
                {
                    LogHelper.WriteInfoLog("ResolvePrincipals: The {0} was not found on site {1}", principalKey, siteUrl);

                    // EnsureUser can look the principal up outside the site and add it. The user
                    // is then read back from SiteUsers by login name to get its site ID. If either
                    // call throws, the outer catch turns it into a fault.
                    if (!groupFound && addToUserInfoList)
                    {
                        LogHelper.WriteInfoLog("ResolvePrincipals: Looking in Active Directory for  {0} on site {1}", principalKey, siteUrl);
                        SPUser gr = web.EnsureUser(principalKey);
                        gr = web.SiteUsers[gr.LoginName];
                        var _sponsorGroup = new RSPrincipalInfo()
                        {
                            IsResolved = true,
                            UserInfoId = gr.ID,
                            AccountName = gr.LoginName
                        };
                        principals.Add(_sponsorGroup);
                    }                    
                }
                // With no match and addToUserInfoList false, this returns an empty array, not
                // null.
                return principals.ToArray();
            }
            catch (Exception e)
            {
                LogHelper.WriteInfoLog("ResolvePrincipals '{0}' siteUrl {1} failed. {2}", principalKey, siteUrl, e);
                // Callers receive the original message inside a typed fault rather than a generic
                // service error.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);

            }
        }


        /// <summary>
        /// The loop body returns on its first pass, so it acts as a single check. The result is
        /// null when the extensions folder or CONTENTTYPES.XML is missing; otherwise it is the
        /// compressed file.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetGlobalTemplateContentTypes()
        {
            string folder = GetWebServerExtensionLocation();

            while (Directory.Exists(folder))
            {
                string path = Path.Combine(folder, "CONTENTTYPES.XML");

                if (File.Exists(path))
                    return CompressorHelper.CompressFile(path);

                return null;
            }

            return null;
        }
        /// <summary>
        /// Same pattern as GetGlobalTemplateContentTypes, for CONTENTTYPESFIELDS.XML.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetGlobalTemplateContentTypesFields()
        {
            string folder = GetWebServerExtensionLocation();

            while (Directory.Exists(folder))
            {
                string path = Path.Combine(folder, "CONTENTTYPESFIELDS.XML");

                if (File.Exists(path))
                    return CompressorHelper.CompressFile(path);

                return null;
            }

            return null;
        }
        /// <summary>
        /// Lists the *.XML files in the language folder for lcid and returns bare file names,
        /// without directories. It returns null when that folder does not exist and an empty array
        /// when it has no XML files.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string[] GetTemplateFileList(uint lcid)
        {
            int idx;
            FileInfo fi;
            string folder = GetTemplateFolder(lcid);

            while (Directory.Exists(folder))
            {
                string[] files = Directory.GetFiles(folder, "*.XML");
                List<string> resultFiles = new List<string>(files.Length);

                for (idx = 0; idx < files.Length; idx++)
                {
                    fi = new FileInfo(files[idx]);
                    // FileInfo.Name drops the directory, so callers pass these names back to
                    // GetTemplateFile together with the same lcid.
                    resultFiles.Add(fi.Name);
                }

                return resultFiles.ToArray();
            }

            return null;
        }
        /// <summary>
        /// Returns null when IsAllowedLogFile rejects fileName. Otherwise it compresses the named
        /// file from the language folder for lcid.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetTemplateFile(uint lcid, string fileName)
        {
            if (!IsAllowedLogFile(fileName))
                return null;

            return CompressorHelper.CompressFile(Path.Combine(GetTemplateFolder(lcid), fileName));
        }
        /// <summary>
        /// The folder name is built by plain concatenation with no separators. With templateName
        /// "STS" and setupPath null it becomes "SPSETUPTEMPLATESPTEMPLATESTSFEATURE" under the
        /// extensions root. The method returns true when that folder does not exist.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool IsSpecialTemplate(string templateName, string setupPath)
        {
            string rootFolder = GetWebServerExtensionLocation();

            if (setupPath == null)
                setupPath = "SPTEMPLATE" + templateName;

            string setupFolder = "SPSETUPTEMPLATE" + setupPath + "FEATURE";
            string path = Path.Combine(rootFolder, setupFolder);

            if (!Directory.Exists(path))
                return true;

            return false;
        }
        /// <summary>
        /// Loads FEATURE.XML from a template feature folder and returns its compressed XML. The
        /// loop runs once and leaves by break or by an exception.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetTemplateData(string templatePrefix, string setupPath)
        {
            string rootFolder, folderToCheck, folderPath, filePath;
            XmlDocument doc;

            try
            {
                rootFolder = GetWebServerExtensionLocation();

                while (true)
                {
                    // With setupPath null or equal to templatePrefix, the folder is "SPTEMPLATE" +
                    // templatePrefix + "FEATURE". For example, "STS" gives "SPTEMPLATESTSFEATURE".
                    // Any other setupPath gives "SPSETUPTEMPLATE" + setupPath + "FEATURE".
                    if (templatePrefix != setupPath)
                    {
                        if (setupPath == null)
                            folderToCheck = Path.Combine(rootFolder, "SPTEMPLATE" + templatePrefix + "FEATURE");
                        else
                            folderToCheck = Path.Combine(rootFolder, "SPSETUPTEMPLATE" + setupPath + "FEATURE");
                    }
                    else
                        folderToCheck = Path.Combine(rootFolder, "SPTEMPLATE" + templatePrefix + "FEATURE");

                    if (!Directory.Exists(folderToCheck))
                    {
                        // The existing template folders are written to the log before failing,
                        // which helps show which name was expected.
                        this.LogWebServerFiles();
                        throw new FormattedException("Cannot find folder: {0}", folderToCheck);
                    }

                    folderPath = folderToCheck + "\\";
                    filePath = folderPath + "FEATURE.XML";

                    if (!File.Exists(filePath))
                        throw new FormattedException("Cannot find file: {0}", filePath);

                    doc = new XmlDocument();

                    try
                    {
                        doc.Load(filePath);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteInfoLog("Cannot load {0}. {1}", filePath, ex);
                        LogHelper.WriteInfoLog("Attempting to fix the Loading issue of {0}");

                        try
                        {
                            // A document that the standard loader rejects gets a second attempt
                            // through XmlUtils.GetFixedXml.
                            doc = XmlUtils.GetFixedXml(filePath);
                        }
                        catch (Exception ex1)
                        {
                            LogHelper.WriteInfoLog("Cannot load {0}. {1}", filePath, ex1);
                            BackUpFile(filePath);
                            // After the backup the same exception is rethrown, and the outer catch
                            // converts it into a fault.
                            throw;
                        }
                    }
                    break;
                }

                // The result is the reserialized OuterXml, so a document repaired by GetFixedXml
                // is returned in its repaired form.
                return CompressorHelper.CompressString(doc.OuterXml);
            }
            catch (Exception e)
            {
                LogHelper.WriteInfoLog("GetTemplateData '{0}' | '{1}' failed. {2}", templatePrefix ?? "OBJECT_IS_NULL", setupPath ?? "OBJECT_IS_NULL", e);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
        }
        /// <summary>
        /// Unlike GetTemplateData, setupPath is used directly as the feature directory. The file
        /// read is setupPath + "\FEATURE.XML", and templatePrefix appears only in the failure log.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetFeatureTemplateData(string templatePrefix, string setupPath)
        {
            try
            {
                string folderToCheck = setupPath + "\\FEATURE.XML";

                while (true)
                {
                    string filePath = folderToCheck;

                    if (!File.Exists(filePath))
                        throw new FormattedException("Cannot find file: {0}", filePath);

                    XmlDocument doc = new XmlDocument();

                    try
                    {
                        doc.Load(filePath);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteInfoLog("Cannot load {0}. {1}", filePath, ex);
                        LogHelper.WriteInfoLog("Attempting to fix the Loading issue of {0}");

                        try
                        {
                            doc = XmlUtils.GetFixedXml(filePath);
                        }
                        catch (Exception ex1)
                        {
                            LogHelper.WriteInfoLog("Cannot load {0}. {1}", filePath, ex1);
                            BackUpFile(filePath);
                            throw;
                        }
                    }

                    // The loop body always returns or throws, so it runs once.
                    return CompressorHelper.CompressString(doc.OuterXml);
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteInfoLog("GetTemplateData '{0}' | '{1}' failed. {2}", templatePrefix ?? "OBJECT_IS_NULL", setupPath ?? "OBJECT_IS_NULL", e);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
        }
        /// <summary>
        /// Returns a list's compressed Schema.XML, or null when the folder is missing or the XML
        /// cannot load. The out value result is always null.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetTemplateListSchema(string templatePrefix, string setupPath, string listDir, string derivedListName, out string result)
        {
            string rootFolder, folderPath;

            byte[] zippedData = null;

            result = null;
            try
            {
                rootFolder = GetWebServerExtensionLocation();

                while (true)
                {
                    folderPath = rootFolder;

                    // With both listDir and derivedListName null, the folder is the root +
                    // "SPSETUPTEMPLATE" + setupPath. For example, listDir "DOCLIB", templatePrefix
                    // "STS" and setupPath null give root + "SPTEMPLATESTS\DOCLIB". A
                    // derivedListName is appended as a further subfolder.
                    if (listDir == null && derivedListName == null)
                        folderPath += "SPSETUPTEMPLATE" + setupPath;
                    else
                        if (templatePrefix != setupPath && setupPath != null)
                        folderPath += "SPSETUPTEMPLATE" + setupPath + "\\" + listDir;
                    else
                        folderPath += "SPTEMPLATE" + templatePrefix + "\\" + listDir;

                    if (derivedListName != null)
                        folderPath += "\\" + derivedListName;

                    // A missing folder is treated as a list from an absent site definition. It is
                    // logged and yields null instead of a fault.
                    if (!Directory.Exists(folderPath))
                    {
                        LogHelper.WriteInfoLog("List - " + derivedListName + " - was used an unexisting Site Definition - " + folderPath);
                        zippedData = null;
                        break;
                    }
                    const string fileName = "Schema.XML";
                    string filePath = folderPath + "\\" + fileName;

                    // A folder that exists without Schema.XML is an error and becomes a fault.
                    if (!File.Exists(filePath))
                        throw new FileNotFoundException("List - " + derivedListName + " - has not " + fileName + " file: " + filePath);

                    XmlDocument doc = new XmlDocument();

                    try
                    {
                        doc.Load(filePath);
                    }
                    catch (Exception ex)
                    {
                        // Unlike the feature readers, there is no GetFixedXml retry here. An
                        // unloadable schema is backed up and null is returned.
                        LogHelper.WriteInfoLog("Cannot load {0}. {1}", filePath, ex);
                        BackUpFile(filePath);
                        zippedData = null;
                        break;
                    }
                    zippedData = CompressorHelper.CompressString(doc.OuterXml);
                    break;
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteInfoLog("GetTemplateData '{0}' | '{1}' | '{2}' | '{3}' failed. {4}", templatePrefix ?? "OBJECT_IS_NULL", setupPath ?? "OBJECT_IS_NULL", listDir ?? "OBJECT_IS_NULL", derivedListName ?? "OBJECT_IS_NULL", e);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            return zippedData;
        }
        /// <summary>
        /// Returns the compressed BASE.XML from the language folder for lcid. It fails with a fault
        /// when the extensions folder path is empty or the file is missing.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetTemplateBaseXml(uint lcid)
        {
            try
            {
                string filePath;
                string folderPath = GetWebServerExtensionLocation();

                if (string.IsNullOrEmpty(folderPath))
                    throw new FormattedException("Could not find web server extensions folder");

                while (true)
                {
                    filePath = Path.Combine(GetTemplateFolder(lcid), "BASE.XML");

                    if (!File.Exists(filePath))
                        throw new ArgumentException("Cannot find SHAREPOINT\\TEMPLATE\\LANGUAGES\\1031), file BASE.XML", "lcid");

                    XmlDocument doc = new XmlDocument();

                    // A load error here has no repair attempt and goes straight to the fault path.
                    doc.Load(filePath);
                    return CompressorHelper.CompressString(doc.OuterXml);
                }

            }
            catch (Exception e)
            {
                LogHelper.WriteInfoLog("GetTemplateBaseXml({0}) failed. {1}", lcid, e);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
        }
        #region private methods
        /// <summary>
        /// For example, lcid 1033 gives Path.Combine(root, "TEMPLATE\LANGUAGES\1033").
        /// </summary>
        private string GetTemplateFolder(uint lcid)
        {
            string serverExtPath = GetWebServerExtensionLocation();
            string langPath = string.Format("TEMPLATE\\LANGUAGES\\{0}", lcid);

            return Path.Combine(serverExtPath, langPath);
        }
        private void LogWebServerFiles()
        {
            string folder = GetWebServerExtensionLocation();

            // Listing the folders is skipped unless logging is at LogLevel.All.
            if (Log.LoggingLevel != LogLevel.All)
                return;

            try
            {
                // Only entries matching "SPTEMPLATE*" are listed. Errors are caught so that a
                // failed listing never replaces the exception the caller is about to throw.
                string[] directories = Utils.ListDir(folder + "\\", "SPTEMPLATE*");
                StringBuilder dirs = new StringBuilder();

                for (int idx = 0; idx < directories.Length; idx++)
                {
                    string folderName = directories[idx];
                    dirs.Append(folderName + "\r\n\t");
                }

                LogHelper.WriteInfoLog("Existing folders are : {0}.", dirs.ToString());
            }
            catch (Exception e)
            {
                LogHelper.WriteInfoLog("GetWebServerExtensionLocation: getting directory failed. {0}.", e);
            }
        }
        /// <summary>
        /// At LogLevel.All, copies a file that failed to load into the log directory for later
        /// inspection.
        /// </summary>
        private static void BackUpFile(string filePath)
        {
            if (Log.LoggingLevel != LogLevel.All)
                return;

            try
            {
                // A new GUID names each copy, so repeated failures of the same file never
                // overwrite one another. Trailing slashes are trimmed from Log.DefaultDir before
                // the path is joined.
                string fileName = string.Format(@"{0}\{1}.xml", Log.DefaultDir.TrimEnd(StringSplits.Slashes), Guid.NewGuid());

                LogHelper.WriteInfoLog("Copy file {0} to {1} for analyzing", fileName, filePath);
                File.Copy(filePath, fileName);
            }
            catch (Exception e)
            {
                // Copy failures are only logged, so the backup never changes the outcome of the
                // caller.
                LogHelper.WriteInfoLog("LogFailedXmlFile: copying file failed. {0}.", e);
            }
        }

        /// <summary>
        /// Returns the paths from Directory.GetFiles for remoteDirectory. An empty searchPattern
        /// defaults to "*.*", and an empty remoteDirectory becomes a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string[] GetRemoteDirectoryFiles(string remoteDirectory, string searchPattern)
        {
            try
            {
                if (string.IsNullOrEmpty(remoteDirectory))
                {
                    throw new ArgumentNullException(@"remoteDirectory");
                }

                if (string.IsNullOrEmpty(searchPattern))
                {
                    searchPattern = @"*.*";
                }

                return Directory.GetFiles(remoteDirectory, searchPattern);
            }
            catch(Exception ex)
            {
                LogHelper.WriteInfoLog("GetRemoteDirectoryFiles '{0}' failed. {1}", remoteDirectory ?? "OBJECT_IS_NULL", ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Returns the subdirectory paths of remoteDirectory. A null or empty path, or a failed
        /// listing, is reported as a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string[] GetRemoteDirectoryDirectories(string remoteDirectory)
        {
            try
            {
                if (string.IsNullOrEmpty(remoteDirectory))
                {
                    throw new ArgumentNullException(@"remoteDirectory");
                }

                return Directory.GetDirectories(remoteDirectory);
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("GetRemoteDirectoryDirectories '{0}' failed. {1}", remoteDirectory ?? "OBJECT_IS_NULL", ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Directory.Exists returns false for a missing folder, so only an empty argument or an
        /// unexpected error produces a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool GetRemoteDirectoryExists(string remoteDirectory)
        {
            try
            {
                if (string.IsNullOrEmpty(remoteDirectory))
                {
                    throw new ArgumentNullException(@"remoteDirectory");
                }

                return Directory.Exists(remoteDirectory);
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("GetRemoteDirectoryExists '{0}' failed. {1}", remoteDirectory ?? "OBJECT_IS_NULL", ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }
        #endregion
    }
}
