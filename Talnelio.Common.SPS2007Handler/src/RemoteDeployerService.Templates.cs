/*
 * Exposes WCF operations that let a remote deployer query a SharePoint server. One operation
 * resolves a login name against a site's users. Most others read template XML from the web server
 * extension folder (global content and field types, per-locale migration files, site onet.xml,
 * list schema.xml and TemplateBase.xml) and return it compressed. The last few answer plain file
 * system queries. Most failures are logged and rethrown as FaultException<ExceptionDetail> so the
 * client gets a SOAP fault, while several missing-file cases return null instead. The private
 * helpers build the locale folder path, log the PATCH tree and keep copies of unreadable XML at
 * debug level.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Publishing;
using System.IO;
using System.Xml;
using Microsoft.SharePoint.WebPartPages;
using System.Security.Principal;
using System.Runtime.InteropServices;
using Microsoft.SharePoint.Utilities;
using System.Reflection;
using System.Web.UI.WebControls.WebParts;
using System.ServiceModel;
using Talnelio.Common;
using System.Runtime.Remoting;
using HtmlAgilityPack;
using System.ServiceModel.Channels;
using System.Web;
using System.ServiceModel.Dispatcher;
using System.DirectoryServices.ActiveDirectory;
using System.ServiceModel.Description;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        #region IRemoteDeployer Members

        /// <summary>
        /// With ImpersonationOption.Allowed, WCF runs the operation as the caller only when the
        /// host turns on caller impersonation for all operations; otherwise the SharePoint and file
        /// calls run as the service identity.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public RSPrincipalInfo[] ResolvePrincipals(string siteUrl, string[] principalKeys, string pType, bool addToUserInfoList)
        {
            string useName;
            SPUser origUser, resolvedUser;
            List<RSPrincipalInfo> res;
            SPWeb srcWeb;

            // srcWeb starts as null so the finally block gets a defined value even when mapping
            // the key or opening the site throws.
            srcWeb = null;
            useName = string.Empty;

            try
            {
                // Only the first key is resolved. A null or empty principalKeys array throws here,
                // and the outer catch turns that into a fault.
                useName = SharePointHelper.ResolveMappedUrl(principalKeys[0]);

                res = new List<RSPrincipalInfo>(2);
                srcWeb = SharePointHelper.OpenWeb(siteUrl);

                {
                    bool good;

                    good = false;

                    // Every site user is checked, so more than one entry can be added when several
                    // login names match.
                    foreach (SPUser user in srcWeb.SiteUsers)
                    {
                        bool idMatch = false;

                        try
                        {
                            // When the mapped name carries the immutable-id prefix, only the text
                            // after the first '|' is compared. For example, a login "x|User1"
                            // matches a key whose text after its first '|' is "user1", because the
                            // compare ignores case. A login with a '|' that does not match is
                            // skipped by the continue.
                            if (useName.StartsWith(NetworkConstants.SPImmutableIdPrefix))
                            {
                                int pos;

                                // A login with no '|', or one starting with '|', skips the id
                                // check and falls through to the full login-name compare below.
                                pos = user.LoginName.IndexOf('|');

                                if (pos > 0)
                                {
                                    LogHelper.LogMessage("Check Id matching for '{0}'", user.LoginName);

                                    string aName;

                                    aName = user.LoginName.Substring(pos + 1);

                                    idMatch = String.Compare(aName, useName.Substring(useName.IndexOf('|') + 1), true, CultureInfo.InvariantCulture) == 0;

                                    LogHelper.LogMessage("Id matching failed for '{0}' !='{1}'", aName);

                                    if (!idMatch)
                                    {
                                        continue;
                                    }
                                }
                            }
                        }
                        catch (Exception ex2)
                        {
                            LogHelper.LogMessage("Exception in ResolvePrincipal section: User=['{0}'] Exception= ['{1}']", user.LoginName, ex2);
                        }

                        if (idMatch || String.Compare(user.LoginName, useName, true, CultureInfo.InvariantCulture) == 0)
                        {
                            RSPrincipalInfo principal;

                            principal = new RSPrincipalInfo
                            {
                                IsResolved = true,
                                UserInfoId = user.ID,
                                AccountName = user.LoginName,
                            };

                            good = true;

                            res.Add(principal);
                        }
                    }

                    if (!good)
                    {
                        LogHelper.LogMessage("Not found user ['{0}'] in site ['{1}'] !", useName, siteUrl);
                    }

                    // With no match and addToUserInfoList set, EnsureUser adds the account to the
                    // site. The entry is then read back from SiteUsers by its stored login name so
                    // the returned ID and AccountName are the site's own values.
                    if (!good && addToUserInfoList)
                    {
                        LogHelper.LogMessage("Skip  user ['{0}'] in site ['{1}'] !", useName, siteUrl);

                        origUser = srcWeb.EnsureUser(useName);

                        resolvedUser = srcWeb.SiteUsers[origUser.LoginName];

                        RSPrincipalInfo principal;

                        principal = new RSPrincipalInfo { IsResolved = true, UserInfoId = resolvedUser.ID, AccountName = resolvedUser.LoginName, };

                        res.Add(principal);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("Exception in ResolvePrincipal: User=['{0}'] Site=['{1}'] Exception= ['{2}']", useName, siteUrl, ex);
                throw (new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message));
            }
            finally
            {
                // Runs on success and on fault, so the web and site opened above are released
                // before the array or the fault leaves the method.
                SharePointHelper.DisposeWebAndSite(srcWeb);
            }

            return (res.ToArray());
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetGlobalTemplateContentTypes()
        {
            // Both global lookups return null rather than a fault when the extension folder or the
            // file is missing. Callers must treat null as "not available".
            string templateDir = GetWebServerExtensionLocation();

            if (!Directory.Exists(templateDir))
            {
                return (null);
            }

            // Reads the shared content type definitions from GLOBAL/Xml and returns the raw file
            // compressed, not parsed.
            string srcFile = Path.Combine(templateDir, "GLOBAL/Xml/ctypes.xml");

            if (File.Exists(srcFile))
            {
                return CompressorHelper.CompressFile(srcFile);
            }
            else
            {
                return (null);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetGlobalTemplateContentTypesFields()
        {
            string templateDir = GetWebServerExtensionLocation();

            if (!Directory.Exists(templateDir))
            {
                return (null);
            }

            // Same flow as GetGlobalTemplateContentTypes, but for the field type definitions file.
            string srcFile = Path.Combine(templateDir, @"GLOBAL/Xml/fldtypes.xml");

            if (File.Exists(srcFile))
            {
                return CompressorHelper.CompressFile(srcFile);
            }
            else
            {
                return (null);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string[] GetTemplateFileList(uint lcid)
        {
            // The folder is PATCH/MigrationNative/LCID_<lcid>. A missing folder returns null, and
            // a folder with no tm*.xml files returns an empty array.
            string tmpDir = GetLocaleTemplateFolder(lcid);

            if (!Directory.Exists(tmpDir))
            {
                return (null);
            }

            string[] files = Directory.GetFiles(tmpDir, "tm*.xml");
            
            List<string> res = new List<string>(files.Length);

            for (int i = 0; i < files.Length; i++)
            {
                FileInfo fi;

                // Only the bare file name is returned. GetTemplateFile joins it back onto the same
                // locale folder, so the two calls pair up by lcid.
                fi = new FileInfo(files[i]);

                res.Add(fi.Name);
            }
            return (res.ToArray());
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetTemplateFile(uint lcid, string fileName)
        {
            // A name rejected by IsValidLogFileName returns null without touching the disk.
            if (!IsValidLogFileName(fileName))
            {
                return (null);
            }

            return CompressorHelper.CompressFile(Path.Combine(GetLocaleTemplateFolder(lcid), fileName));
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool IsSpecialTemplate(string templateName, string setupPath)
        {
            string templateDir = GetWebServerExtensionLocation();

            // With no setupPath the folder name is "FEATURE_" plus the template name. For example,
            // templateName "STS" and setupPath null check PATCH/Templates/FEATURE_STS/HardCoded.
            string fixedName = setupPath;

            if (setupPath == null)
            {
                fixedName = "FEATURE_" + templateName;
            }

            string newSetupePath = @"PATCH/Templates/" + fixedName + "/HardCoded";

            // Returns true when the HardCoded folder does not exist and false when it does.
            if (!Directory.Exists(Path.Combine(templateDir, newSetupePath)))
            {
                return (true);
            }

            return (false);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetTemplateData(string templatePrefix, string setupPath)
        {
            try
            {
                string templateDir, dir, file;
                XmlDocument xmlDoc;

                templateDir = GetWebServerExtensionLocation();

                // setupPath is used only when it is non-null and differs from templatePrefix;
                // otherwise the prefix names the folder. For example, prefix "A" with setupPath
                // "B" reads PATCH/Templates/B/STS/onet.xml, and prefix "A" with setupPath null
                // reads PATCH/Templates/A/STS/onet.xml.
                if ((templatePrefix != setupPath) && (setupPath != null))
                {
                    dir = Path.Combine(templateDir, @"PATCH/Templates/" + setupPath + "/STS");
                }
                else
                {
                    dir = Path.Combine(templateDir, @"PATCH/Templates/" + templatePrefix + "/STS");
                }

                if (!Directory.Exists(dir))
                {
                    // The PATCH listing is written to the log before throwing, so the log shows
                    // which template folders do exist. It only does so at debug level.
                    LogDirectoryListing();
                    throw (new DeployerException("Source Directory NOT Exist {0}", new object[] { dir }));
                }

                file = dir + "/onet.xml";

                if (!File.Exists(file))
                {
                    throw (new DeployerException("Md File NOT Exist {0}", new object[] { file }));
                }

                xmlDoc = new XmlDocument();

                // A failed parse gets a second try through XmlUtils.GetFixedXml. Only when that
                // also fails is the file copied aside and the repair error rethrown, which the
                // outer catch turns into a fault.
                try
                {
                    xmlDoc.Load(file);
                }
                catch (Exception ex1)
                {
                    LogHelper.LogMessage("Exception Load File {0} with exception {1}", file, ex1);
                    LogHelper.LogMessage("Exception loading, fixes xml");

                    try
                    {
                        xmlDoc = XmlUtils.GetFixedXml(file);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogMessage("Exception Load File {0} with exception {1}", file, ex);

                        BackupFile(file);

                        throw;
                    }
                }

                // The result is the parsed document serialized again, so it is compressed text,
                // not the original file bytes.
                return (CompressorHelper.CompressString(xmlDoc.OuterXml));
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("Exception in GetTemplateData ({0},{1}) with exception {2}", templatePrefix ?? "", setupPath ?? "", ex);
                throw (new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message));
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetFeatureTemplateData(string templatePrefix, string setupPath)
        {
            try
            {
                XmlDocument xmlDoc;

                string file;

                // Unlike GetTemplateData, setupPath is used as the folder itself with no
                // extension-folder root. templatePrefix only appears in the log message.
                file = setupPath + "/onet.xml";

                if (!File.Exists(file))
                {
                    throw (new DeployerException("Not exist file {0}", new object[] { file }));
                }

                xmlDoc = new XmlDocument();

                try
                {
                    xmlDoc.Load(file);
                }
                catch (Exception ex1)
                {
                    LogHelper.LogMessage("Exception Load File {0} with exception {1}", file, ex1);
                    LogHelper.LogMessage("Exception loading, fixes xml");

                    try
                    {
                        // The same two-step load as GetTemplateData: first a normal parse, then
                        // the repair, then a backup copy and rethrow.
                        xmlDoc =XmlUtils.GetFixedXml(file);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogMessage("Exception Load File {0} with exception {1}", file, ex);

                        BackupFile(file);
                        throw;
                    }
                }


                return (CompressorHelper.CompressString(xmlDoc.OuterXml));
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("Exception in GetTemplateData ({0},{1}) with exception {2}", templatePrefix ?? "", setupPath ?? "", ex);
                throw (new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message));
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetTemplateListSchema(string templatePrefix, string setupPath, string listDir, string derivedListName, out string result)
        {
            // The out value is set to null before any work, and nothing later in the method
            // assigns it again.
            result = null;

            try
            {
                string templateDir, dir, file;

                templateDir = GetWebServerExtensionLocation();

                // With neither a list folder nor a derived list name, the schema is read straight
                // from PATCH\Templates\<setupPath>. Otherwise setupPath or templatePrefix is
                // chosen by the same rule as GetTemplateData, and listDir is appended.
                if ((listDir == null) && (derivedListName == null))
                {
                    dir = templateDir + @"\PATCH\Templates\" + setupPath;
                }
                else if ((templatePrefix != setupPath) && (setupPath != null))
                {
                    dir = templateDir + @"\PATCH\Templates\" + setupPath + '/' + listDir;
                }
                else
                {
                    dir = templateDir + @"\PATCH\Templates\" + templatePrefix + '/' + listDir;
                }

                // A derived list adds one more folder level. For example, prefix "A", setupPath
                // "B", listDir "Lists/Docs" and derived "X" give
                // ...\PATCH\Templates\B/Lists/Docs/X\schema.xml, with mixed separators that
                // Windows accepts.
                if (derivedListName != null)
                {
                    dir = dir + '/' + derivedListName;
                }

                // A missing folder is a normal outcome here: it is logged and returns null. A
                // folder without schema.xml is thrown and becomes a fault.
                if (!Directory.Exists(dir))
                {
                    LogHelper.LogMessage("Derived List '" + derivedListName + "' does not has a directory at : " + dir);
                    return null;
                }

                file = dir + @"\schema.xml";

                if (!File.Exists(file))
                {
                    throw (new FileNotFoundException("File Schema NOT that EXIST missing derived List=[" + derivedListName + "] File [" + file + "]"));
                }


                XmlDocument xmlDoc;

                xmlDoc = new XmlDocument();

                try
                {
                    xmlDoc.Load(file);
                }
                catch (Exception ex1)
                {
                    LogHelper.LogMessage("Exception Load File {0} with exception {1}", file, ex1);

                    BackupFile(file);

                    return null;
                }


                return (CompressorHelper.CompressString(xmlDoc.OuterXml));
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("Exception in GetTemplateListSchema ({0},{1},{2},{3})w exception{4}"
                    , templatePrefix ?? "", setupPath ?? "", listDir ?? "", derivedListName ?? "", ex);
                throw (new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message));
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetTemplateBaseXml(uint lcid)
        {
            try
            {
                string templateDir = GetWebServerExtensionLocation();
                // lcid does not pick the file: every locale reads the same PATCH\TemplateBase.xml.
                // lcid only appears in the ArgumentException and the log.
                if (string.IsNullOrEmpty(templateDir))
                {
                    throw new DeployerException("Webserver extension location cannot be found.");
                }

                string filepath = Path.Combine(templateDir, @"PATCH\TemplateBase.xml");

                if (!File.Exists(filepath))
                {
                    throw new ArgumentException("Web Application No Template base File", "lcid");
                }

                XmlDocument doc = new XmlDocument();

                // A parse error here is not repaired. It goes straight to the catch and becomes a
                // fault.
                doc.Load(filepath);

                return CompressorHelper.CompressString(doc.OuterXml);
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("Exception in GetTemplateBaseXml({0}) with {1}", lcid, ex);
                throw (new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message));
            }
        }

        #endregion

        #region Private functions

        private string GetLocaleTemplateFolder(uint lcid)
        {
            string template;
            string tmpFolder;

            template = GetWebServerExtensionLocation();

            // For example, lcid 1033 gives <extension folder>/PATCH/MigrationNative/LCID_1033.
            tmpFolder = string.Format(@"PATCH/MigrationNative/LCID_{0}", lcid);

            return Path.Combine(template, tmpFolder);
        }

        /// <summary>
        /// Writes the entries under PATCH to the log, one per line. It runs only at debug level.
        /// </summary>
        private void LogDirectoryListing()
        {
            int i;
            string dir;

            dir = GetWebServerExtensionLocation();

            try
            {
                if (Log.LoggingLevel == LogLevel.Debug)
                {
                    string[] dirs;
                    StringBuilder sb;

                    dirs = Utils.ListDir(dir + "/PATCH/", "*");

                    sb = new StringBuilder();

                    for (i = 0; i < dirs.Length; i++)
                    {
                        string newDir;

                        newDir = dirs[i];

                        sb.Append(newDir + "\r\n");
                    }

                    LogHelper.LogMessage("PatchTemplate Fix Tree Subfolders:{0}", sb.ToString());
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("DirFixTree Exception :{0}", ex);
            }
        }

        /// <summary>
        /// Copies an unreadable XML file into the log folder under a new GUID name, so the bad
        /// input can be examined later. Nothing is copied unless logging is at debug level.
        /// </summary>
        private static void BackupFile(string file)
        {
            if (Log.LoggingLevel == LogLevel.Debug)
            {
                try
                {
                    string newFile, curDir;

                    // Trailing slashes are trimmed first so adding "/" does not produce a doubled
                    // separator.
                    curDir = Log.DefaultDir.TrimEnd(StringSplits.Slashes);
                    newFile = curDir + "/" + Guid.NewGuid().ToString() + ".xml";

                    LogHelper.LogMessage(@"Copy Wrong XML File {0} to {1}", newFile, file);

                    File.Copy(file, newFile);
                }
                catch (Exception ex2)
                {
                    LogHelper.LogMessage("Exception in copy file {0}", ex2);
                }
            }
        }

        #endregion

        #region IRemoteDeployer Members


        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string[] GetRemoteDirectoryFiles(string remoteDirectory, string searchPattern)
        {
            string[] arrFilesAll = null;
            try
            {
                // A null or empty directory is thrown here and reaches the client as a fault, not
                // as an empty result.
                if (string.IsNullOrEmpty(remoteDirectory))
                {
                    throw new ArgumentNullException("Missing Remote Directory");
                }
                if (string.IsNullOrEmpty(searchPattern))
                {
                    // An empty pattern becomes "*", so every file is returned.
                    searchPattern = "*";
                }

                // Only the top folder is searched, and each entry is a full path built on
                // remoteDirectory.
                arrFilesAll = Directory.GetFiles(remoteDirectory, searchPattern);
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("Exception in GetRemoteDirectoryFiles ({0})with {1}", remoteDirectory ?? "", ex);
                throw (new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message));
            }
            return arrFilesAll;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string[] GetRemoteDirectoryDirectories(string remoteDirectory)
        {
            string[] arrFilesAll = null;
            try
            {
                if (string.IsNullOrEmpty(remoteDirectory))
                {
                    throw new ArgumentNullException("Missing Remote Directory");
                }
                // Returns only immediate subfolders, each as a full path.
                arrFilesAll = Directory.GetDirectories(remoteDirectory);
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("Exception in GetRemoteDirectoryDirectories ({0})with {1}", remoteDirectory ?? "", ex);
                throw (new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message));
            }
            return arrFilesAll;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool GetRemoteDirectoryExists(string remoteDirectory)
        {
            bool bDirExists = false;
            try
            {
                if (string.IsNullOrEmpty(remoteDirectory))
                {
                    throw new ArgumentNullException("Missing Remote Directory");
                }
                // Directory.Exists returns false, rather than throwing, for a folder that cannot
                // be reached or read, so false does not always mean the folder is absent.
                bDirExists = Directory.Exists(remoteDirectory);
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("Exception in GetRemoteDirectoryExists ({0})with {1}", remoteDirectory ?? "", ex);
                throw (new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message));
            }

            return bDirExists;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool GetRemoteFileExists(string remoteFileName)
        {
            bool bFileExists = false;
            try
            {
                if (string.IsNullOrEmpty(remoteFileName))
                {
                    // As with the folder checks, an empty name is a fault, while a missing or
                    // unreadable file just yields false from File.Exists.
                    throw new ArgumentNullException("Missing FileName");
                }
                bFileExists = File.Exists(remoteFileName);
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("Exception in GetRemoteFileExists ({0})with {1}", remoteFileName ?? "", ex);
                throw (new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message));
            }
            return bFileExists;
        }
        #endregion
    }
}
