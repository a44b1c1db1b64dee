/*
 * Chooses a query builder for each ECM type and turns lists of item URLs into SQL text for WHERE
 * clauses. It also points the local database at a per-machine folder. CheckDbFileAndGetConnString
 * rewrites the path in a connection string to DbFolder, seeding the file from a "_Tmpl" copy
 * beside the assembly. The two generic condition builders first pass their input through
 * GetItemUrls, which doubles single quotes and adds variants of each URL (no trailing slash, no
 * query string, a RootFolder or ID form), so a lookup matches however the link was stored. The
 * objId/nodeId builder does its own expansion with host prefixes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Web;
using Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder;
using Talnelio.LinkResolver.Common;
using Talnelio.LinkResolver.Common.Logging;

namespace Talnelio.Common.LinkResolver.DBHandlers
{
    public static class DBHandlerUtils
    {
        /// <summary>
        /// Table names grouped by the code path that creates them; each array is one shared static
        /// instance read by every caller.
        /// </summary>
        public static string[] IncrementalMigrationTableList = {
                                                                  "IncrementalItemInfo", //LocalIncrementalSynchroniser
                                                                  "ListInfo"             //LoadJsonListToDB
                                                              };

        public static string[] NewDeploymentLogicTableList = {
                                                                 "DeploymentListItemInfo" //Called in InsertDeploymentListItemToDB to CheckAndCreate table for the first time
                                                             };
        public static string[] DashboardDetailsTableList = {
                                                               "RecentProjects", //Called in Batch migrator from Add/UpdateRecentProject -> AddRecentProject
                                                               "CommitDetails" //Called in CommitToDashboard
                                                           };

        /// <summary>
        /// Each name has the shape IX_&lt;column&gt;_&lt;table&gt;, the same three parts
        /// CheckAndCreateIndices gets by splitting on '_' to build its CREATE INDEX statement, so a
        /// new entry needs exactly two underscores.
        /// </summary>
        public static string[] AdditionalIndexList = 
        {
            "IX_TargetParentGuid_DeploymentListItemInfo",
            "IX_TargetParentUrl_DeploymentListItemInfo",
            "IX_TargetUrl_DeploymentListItemInfo",
            "IX_SourceItemId_UrlMap",
            "IX_TargetParentId_UrlMap",
            "IX_TargetUrl_UrlMap" //Introduced 30/May/2013 epic DR-235
        };

        /// <summary>
        /// Maps an EcmType to a builder through a fixed if-chain: LL and LLWithNames share
        /// LiveLinkQueryBuilder, and every SP2007, SP2010, SP2013 and WSS3 variant goes to
        /// SharePointQueryBuilder with the type passed through. Generic is rejected with
        /// ArgumentException and any unlisted value falls to QueryBuilderBase, so the result is
        /// never null.
        /// </summary>
        public static IQueryBuilder GetQueryBuilder(EcmType ecmType)
        {
            IQueryBuilder queryBuilder = null;
            if (ecmType == EcmType.LN)
            {
                queryBuilder = new LotusNotesQueryBuilder(ecmType);
            }
            else if (ecmType == EcmType.LL)
            {
                queryBuilder = new LiveLinkQueryBuilder();
            }
            else if (ecmType == EcmType.CS)
            {
                queryBuilder = new ContentServerQueryBuilder();
            }
            else if (ecmType == EcmType.SP2007 || ecmType == EcmType.SP2007Sftp || ecmType == EcmType.SP2010 || ecmType == EcmType.SP2010Sftp || ecmType == EcmType.SP2013 || ecmType == EcmType.WSS3)
            {
                queryBuilder = new SharePointQueryBuilder(ecmType);
            }
            else if (ecmType == EcmType.ROOMS)
            {
                queryBuilder = new ERoomQueryBuilder();
            }
            else if (ecmType == EcmType.LLWithNames)
            {
                queryBuilder = new LiveLinkQueryBuilder();
            }
            else if (ecmType == EcmType.AquaLogic)
            {
                queryBuilder = new AquaLogicQueryBuilder(ecmType);
            }
            else if (ecmType == EcmType.IncrementalMigration)
            {
                queryBuilder = new IncrementalMigrationQueryBuilder();
            }
            else if (ecmType == EcmType.DashboardOperations)
            {
                queryBuilder = new DashboardOperationsQueryBuilder();
            }
            else if (ecmType == EcmType.Generic)
            {
                throw new ArgumentException(string.Format("Unknown EcmType '{0}'", ecmType));
            }
            else
            {
                queryBuilder = new QueryBuilderBase(ecmType);
            }
            return queryBuilder;
        }

        /// <summary>
        /// Recomputes the folder on every read: CommonApplicationData plus two fixed subfolders,
        /// each created if missing. It falls back to the executing assembly's directory when the
        /// special folder path is empty, and returns an empty string if any step throws, for
        /// example when the folders cannot be created.
        /// </summary>
        private static string DbFolder
        {
            get
            {
                try
                {
                    string folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    if (string.IsNullOrEmpty(folder))
                    {
                        return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    }
                    string talnelioFolder = Path.Combine(folder, "Talnelio");
                    if (!Directory.Exists(talnelioFolder))
                    {
                        Directory.CreateDirectory(talnelioFolder);
                    }
                    string redirectorFolder = Path.Combine(talnelioFolder, "Talnelio Link Resolver");
                    if (!Directory.Exists(redirectorFolder))
                    {
                        Directory.CreateDirectory(redirectorFolder);
                    }
                    return redirectorFolder;
                }
                catch { }
                // An empty result makes CheckDbFileAndGetConnString return the connection string
                // unchanged.
                return string.Empty;
            }
        }

        /// <summary>
        /// Only the text between the first '=' and the next ';' (or the end) is taken as the path,
        /// so the data source key must come first. Example: "Data Source=..\db\A.sdb;Version=3"
        /// gives path "..\db\A.sdb", file name "A.sdb" and template "A.sdb_Tmpl" beside the
        /// assembly, and returns "Data Source=&lt;DbFolder&gt;\A.sdb;Version=3".
        /// </summary>
        public static string CheckDbFileAndGetConnString(string connectionString)
        {
            if (string.IsNullOrEmpty(DbFolder))
            {
                return connectionString;
            }
            int indexOfEquals = connectionString.IndexOf('=') + 1;
            int indexOfSemicolon = connectionString.IndexOf(';', indexOfEquals);

            int lengthOfChunk = indexOfSemicolon == -1 ? connectionString.Length - indexOfEquals : indexOfSemicolon - indexOfEquals;

            string relativePathOfDb = connectionString.Substring(indexOfEquals, lengthOfChunk);// ..\db\XYZ.sdb

            int indexOfBackslash = relativePathOfDb.LastIndexOf(@"\", StringComparison.Ordinal);

            // Only a backslash counts as a separator, so a path with forward slashes, or one whose
            // only backslash is its first character, is used whole as the file name.
            string nameOfDbFile = indexOfBackslash > 0 ? relativePathOfDb.Substring(indexOfBackslash + 1, relativePathOfDb.Length - indexOfBackslash - 1) : relativePathOfDb;

            var newPathOfDbFile = Path.Combine(DbFolder, nameOfDbFile);

            var pathOfTemplateDbFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase), string.Format(nameOfDbFile, @"\") + "_Tmpl");
            // GetDirectoryName leaves the CodeBase URI scheme at the front as a six-character
            // "file:\" prefix; cutting it gives a local path that File.Exists and File.Copy
            // accept.
            pathOfTemplateDbFile = pathOfTemplateDbFile.Substring(6);
            if (!File.Exists(string.Format(pathOfTemplateDbFile)))
            {
                // A missing template is fatal even when the target database already exists,
                // because this check runs before the copy test.
                throw new FileNotFoundException("Database file could not be found. Try reinstalling Talnelio Url Redirector.");
            }

            // An existing database is never overwritten; the template is copied only when no file
            // is present.
            if (!File.Exists(newPathOfDbFile))
            {
                File.Copy(pathOfTemplateDbFile, newPathOfDbFile);
            }

            // Replace swaps every occurrence of the original path text, not just the one after
            // '='.
            return connectionString.Replace(relativePathOfDb, newPathOfDbFile);
        }

        /// <summary>
        /// Runs lazily and in input order, skipping null or empty entries. For each URL it yields
        /// the URL with quotes doubled, then a form without trailing slashes if it ends in '/'.
        /// When the URL parses and has a query, it also yields the RootFolder value, or the part
        /// before the query plus ?ID=, or just the part before the query. Duplicates are not
        /// removed.
        /// </summary>
        private static IEnumerable<string> GetItemUrls(IEnumerable<string> sourceUrls)
        {
            foreach (var temp in sourceUrls)
            {
                string tempUrl = temp;
                if (!string.IsNullOrEmpty(tempUrl))
                {
                    //Fixed DR-723
                    if (tempUrl.Contains("_layouts/15/start.aspx#/"))
                        tempUrl = tempUrl.Replace("_layouts/15/start.aspx#/", "");

                    //Nov 16, 2011: Replace single quotes for SQLite compatability
                    if (tempUrl.Contains("'"))
                    {
                        // Quotes are doubled before any other variant is made, so every later form
                        // comes from the escaped text.
                        tempUrl = tempUrl.Replace("'", "''");
                        yield return tempUrl;
                    }
                    else
                    {
                        yield return tempUrl;
                    }

                    //link without trailing / should also be used
                    if (tempUrl.EndsWith("/"))
                    {
                        string urlWithoutTrailingSlash = tempUrl.TrimEnd(new char[] {'/'});
                        yield return urlWithoutTrailingSlash;
                    }

                    Uri url;
                    try
                    {
                        url = new Uri(tempUrl, UriKind.RelativeOrAbsolute);
                    }
                    catch (UriFormatException)
                    {
                        // A URL that cannot be parsed has already yielded its escaped and
                        // slash-trimmed forms, but gets no query-based variants.
                        continue;
                    }

                    bool isRelativeUri = false;
                    if (!url.IsAbsoluteUri)
                    {
                        //some relative Uri message is not displayed for LN...
                        isRelativeUri = true;
                        tempUrl = "http://dummy/" + tempUrl.TrimStart(new char[] {'/'});
                        try
                        {
                            url = new Uri(tempUrl, UriKind.RelativeOrAbsolute);
                        }
                        catch (UriFormatException)
                        {
                            isRelativeUri = false;
                        }
                    }
                    if (url.IsAbsoluteUri && !string.IsNullOrEmpty(url.Query))
                    {
                        //7 August, 18: if file name contains space, if fails to match
                        int indexOfQueryString = tempUrl.IndexOf(UrlDecode(url.Query));

                        //conversion failed
                        if (indexOfQueryString == -1)
                        {
                            // Falls back to the raw query text when its decoded form is not found,
                            // as when the stored URL still carries percent escapes.
                            indexOfQueryString = tempUrl.IndexOf(url.Query);
                        }
                        // A non-empty part must come before the query, so a URL that is only a
                        // query string adds nothing more.
                        if (indexOfQueryString > 0 && indexOfQueryString < tempUrl.Length)
                        {
                            //main url may not be correct... lets try with ECM specific queyrstring params
                            var mainUrl = tempUrl.Substring(0, indexOfQueryString);

                            //name values key = queryparam, object = queryparam value
                            NameValueCollection parsedQueryString = HttpUtility.ParseQueryString(url.Query);

                            if (!string.IsNullOrEmpty(parsedQueryString["RootFolder"]))
                            {
                                //SP with RootFolder param
                                yield return parsedQueryString["RootFolder"].Replace("'", "''");
                            }
                            else if (!string.IsNullOrEmpty(parsedQueryString["ID"]))
                            { 
                                //AL with ID param
                                mainUrl = string.Format("{0}?ID={1}", mainUrl, parsedQueryString["ID"].Replace("'", "''"));
                                if (isRelativeUri)
                                {
                                    // Removing the placeholder leaves the leading '/' that was
                                    // trimmed earlier, so "page.aspx?ID=7" comes back as
                                    // "/page.aspx?ID=7".
                                    yield return mainUrl.Replace("http://dummy", "");
                                }
                                else
                                {
                                    yield return mainUrl;
                                }
                            }
                            else
                            {
                                if (isRelativeUri)
                                {
                                    yield return mainUrl.Replace("http://dummy", "");
                                }
                                else
                                {
                                    yield return mainUrl;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a quoted, parenthesised list for SQL IN from the expanded URLs. Inputs "a" and
        /// "b/" give "('a','b/','b')". The parameter is rebound to an expanded copy, so the
        /// caller's collection is left as it was.
        /// </summary>
        public static string BuildUrlsForWhereInQuery(ICollection<string> urlList)
        {
            urlList = new List<string>(GetItemUrls(urlList));

            var stringBuilder = new StringBuilder(@"('");
            foreach (var url in urlList)
            {
                stringBuilder.Append(url);
                stringBuilder.Append("','");
            }
            string conditionString = stringBuilder.ToString();
            // Dropping two characters removes the final ",'" before the closing parenthesis; if
            // expansion yields no URLs, the result is just ")".
            conditionString = conditionString.Substring(0, conditionString.Length - 2) + ")";
            return conditionString;
        }

        public static string BuildDeleteUrlForWhereForDeploymentTable(string tableName, string columnname, ICollection<string> urlList)
        {
            string queryString = string.Format("DELETE FROM {0} WHERE ", tableName);
            urlList = new List<string>(GetItemUrls(urlList));

            var stringBuilder = new StringBuilder(@"");
            foreach (var url in urlList)
            {
                stringBuilder.Append(string.Format("{0} LIKE '{1}%' OR ", columnname, url));
            }

            string conditionString = stringBuilder.ToString();
            // Cutting three characters removes the last "OR " and keeps one trailing space; if
            // expansion yields no URLs, the text is empty and Substring throws
            // ArgumentOutOfRangeException.
            conditionString = queryString + conditionString.Substring(0, conditionString.Length - 3);
            return conditionString;
        }

        public static string BuildUrlsForWhereInQueryForLL(ICollection<string> urlList, bool resolveHostName)
        {
            var stringBuilder = new StringBuilder(@"('");
            foreach (var url in urlList)
            {
                string temp = url;
                // The main URL is escaped and appended before parsing, so it is in the list even
                // when it is not a valid URI.
                if (temp.Contains("'"))
                    temp = temp.Replace("'", "''");

                //Append the main Url 
                stringBuilder.Append(temp + "','");

                try
                {
                    //Append the ##DataId of LL objextId or nodeId
                    Uri uri = new Uri(temp, UriKind.RelativeOrAbsolute);
                    if (uri.IsAbsoluteUri && !string.IsNullOrEmpty(uri.Query))
                    {
                        ArrayList values = new ArrayList();
                        // With resolveHostName, an IP literal is reverse-resolved to its short
                        // name (the text before the first dot), and a host name is
                        // forward-resolved to one prefix per address. Without it, the host text is
                        // used as is.
                        if (!string.IsNullOrEmpty(uri.DnsSafeHost))
                        {
                            string hostName = uri.DnsSafeHost;
                            try
                            {
                                if (resolveHostName)
                                {
                                    IPAddress ipAddress;
                                    if (IPAddress.TryParse(hostName, out ipAddress))
                                    {
                                        hostName = Dns.GetHostEntry(hostName).HostName;
                                        if (hostName.Contains("."))
                                            hostName = hostName.Substring(0, hostName.IndexOf('.'));
                                        values.Add(hostName + "##");
                                    }
                                    else
                                    {
                                        foreach (IPAddress ipAddr in Dns.GetHostEntry(hostName).AddressList)
                                        {
                                            values.Add(ipAddr + "##");
                                        }
                                    }
                                }
                                else
                                {
                                    values.Add(hostName + "##");
                                }
                            }
                            catch (Exception ex)
                            {
                                // A lookup failure is logged and leaves values empty, so the keys
                                // are still added without a host.
                                Log.LogError(ex, string.Format("Unable to resolve host - '{0}'", hostName));
                            }
                        }
                        // The empty prefix makes the loop below run once, giving bare "id" or
                        // "id##version" keys.
                        if (values.Count == 0)
                            values.Add(string.Empty);

                        foreach (string host in values)
                        {
                            NameValueCollection qscoll = HttpUtility.ParseQueryString(uri.Query);
                            // objId takes priority over nodeId; a URL with neither adds nothing
                            // beyond itself.
                            string objectid = qscoll["objId"] ?? qscoll["nodeId"];
                            if (objectid != null)
                            {
                                // Only the part before the first comma is kept, so "12,3" becomes
                                // "12".
                                int index = objectid.IndexOf(',');
                                if (index != -1)
                                    objectid = objectid.Substring(0, index);

                                string versionnum = qscoll["verNum"];
                                if (versionnum == null)
                                {
                                    stringBuilder.Append((host + objectid).Replace("'", "''") + "','");
                                }
                                else
                                {
                                    stringBuilder.Append((host + objectid + "##" + versionnum).Replace("'", "''") + "','");
                                }
                            }
                        }
                    }
                }
                catch (UriFormatException)
                {
                    //IGNORE invalid url
                }
            }
            string conditionString = stringBuilder.ToString();
            // Trimmed as in BuildUrlsForWhereInQuery; an empty input gives ")".
            conditionString = conditionString.Substring(0, conditionString.Length - 2) + ")";
            return conditionString;
        }

        /// <summary>
        /// Example: "a+b%20c" is rewritten to "a%2Bb%20c" and decodes to "a+b c", keeping the plus.
        /// </summary>
        public static string UrlDecode(this string url)
        {
            url = url.Replace("+", System.Uri.HexEscape('+')); //HttpUtility.UrlDecode(url) replaces all '+' to space, treat '+' differently
            return HttpUtility.UrlDecode(url);
        }

        public static string HtmlDecode(this string url)
        {
            return HttpUtility.HtmlDecode(url);
        }
    }
}
