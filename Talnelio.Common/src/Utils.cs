using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.DirectoryServices;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Net;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace Talnelio.Common
{
    public static class Utils
    {
        private const string GuidCharacters = "{01234567890-abcdef-ABCDEF}";

        private const string BaseYear = "1984";

        private const string INCREMENT = "ENCRYPTION_KEY_PLACEHOLDER";

        private static readonly byte[] PasswordSalt = new byte[13];

        private static readonly Regex _isGuid = new Regex("", RegexOptions.Compiled);

        private static byte[] _key = new byte[16];

        private static byte[] _iv = new byte[16];

        private static string sBrowser;

        private static Dictionary<DbType, Type> ConversionDictionary;

        public const int SPIDLength = 7;

        public static readonly char[] SPSGroupInvalidChars = new char[] { '"', '/', '\\', '[', ']', ':', '|', '<', '>', '+', '=', ';', ',', '?', '*', '\'', '@' };

        public static void AddOrUpdateAppSettings(string key, string value)
        {
            try
            {
                System.Configuration.Configuration configFile = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
                System.Configuration.KeyValueConfigurationCollection settings = configFile.AppSettings.Settings;
                if (settings[key] == null)
                {
                    settings.Add(key, value);
                }
                else
                {
                    settings[key].Value = value;
                }
                configFile.Save(System.Configuration.ConfigurationSaveMode.Modified);
                System.Configuration.ConfigurationManager.RefreshSection(configFile.AppSettings.SectionInformation.Name);
            }
            catch (System.Configuration.ConfigurationErrorsException)
            {
                System.Console.WriteLine("Error writing app settings");
            }
        }

        private static bool _isSplitReload;

        public static bool IsSplitReload
        {
            get { return _isSplitReload; }
            set { _isSplitReload = value; }
        }

        private static int _splitSelectedItemId;

        public static int SplitSelectedItemId
        {
            get { return _splitSelectedItemId; }
            set { _splitSelectedItemId = value; }
        }

        public static string AdminPortalUrl
        {
            get
            {
                var strAdminPortalUrl = System.Configuration.ConfigurationManager.AppSettings["VS:AdminPortalUrl"];
                return strAdminPortalUrl ?? "/_layouts/settings.aspx";
            }
            set
            {
                AddOrUpdateAppSettings("VS:AdminPortalUrl", value);
            }
        }

        public static bool AutoAddMissingProperties
        {
            get
            {
                bool boolValue;
                var success = bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["VS:AutoAddMissingProperties"], out boolValue);
                return boolValue;
            }
            set
            {
                AddOrUpdateAppSettings("VS:AutoAddMissingProperties", value.ToString());
            }
        }

        public static bool AutoCommit
        {
            get
            {
                bool boolValue;
                var success = bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["VS:AutoCommit"], out boolValue);
                return boolValue;
            }
            set
            {
                AddOrUpdateAppSettings("VS:AutoCommit", value.ToString());
            }
        }

        public static bool ConfirmSave
        {
            get
            {
                bool boolValue;
                var success = bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["VS:ConfirmSave"], out boolValue);
                return !success || boolValue;
            }
            set { AddOrUpdateAppSettings("VS:ConfirmSave", value.ToString()); }
        }

        public static bool DeployWithDefaultSettings
        {
            get
            {
                bool boolValue;
                var success = bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["VS:DeployWithDefaultSettings"], out boolValue);
                return boolValue;
            }
            set
            {
                AddOrUpdateAppSettings("VS:DeployWithDefaultSettings", value.ToString());
            }
        }

        /// <summary>
        /// Dumps the event logs of the local machine, written since the given date, to the log.
        /// </summary>
        /// <param name="beginDate">The begin date.</param>
        public static void DumpEventLogsToLog(DateTime beginDate)
        {
            DumpEventLogsToLog(beginDate, CredentialCache.DefaultNetworkCredentials);
        }

        /// <summary>
        /// Dumps the event logs of the local machine, written since the given date, to the log.
        /// </summary>
        /// <param name="beginDate">The begin date.</param>
        /// <param name="cred">The credentials to impersonate.</param>
        public static void DumpEventLogsToLog(DateTime beginDate, ICredentials cred)
        {
            DumpEventLogsToLog(Environment.MachineName, "EventLogName", beginDate, cred);
        }

        /// <summary>
        /// Dumps the entries of the event logs with the given display name to the log.
        /// </summary>
        /// <param name="computerName">Name of the computer.</param>
        /// <param name="nameFilter">The event log display name.</param>
        /// <param name="filter">A begin date, or the maximum number of entries.</param>
        /// <param name="cred">The credentials to impersonate.</param>
        public static void DumpEventLogsToLog(string computerName, string nameFilter, object filter, ICredentials cred)
        {
            try
            {
                using (var impersonation = new UserImpersonation())
                {
                    impersonation.ImpersonateUser(cred);
                    Log.SetSeparateLogFile("EventLogs", "EventLogs");

                    var eventLogs = EventLog.GetEventLogs(computerName);
                    for (var i = 0; i < eventLogs.Length; i++)
                    {
                        var eventLog = eventLogs[i];
                        if (string.Compare(eventLog.LogDisplayName, nameFilter) != 0) continue;

                        if (filter is DateTime)
                            DumpEventLogEntries((DateTime)filter, eventLog);
                        else if (filter is int)
                            DumpEventLogEntries((int)filter, eventLog);
                    }
                }
            }
            catch
            {
            }
        }

        private static void DumpEventLogEntries(DateTime beginDate, EventLog eventLog)
        {
            foreach (EventLogEntry entry in eventLog.Entries)
            {
                if (entry.TimeWritten >= beginDate)
                    Log.WriteLine("EventLogs", entry.Message);
            }
        }

        private static void DumpEventLogEntries(int maxEntries, EventLog eventLog)
        {
            var count = 0;
            foreach (EventLogEntry entry in eventLog.Entries)
            {
                if (count > maxEntries) return;

                Log.WriteLine("EventLogs", entry.Message);
                count++;
            }
        }

        /// <summary>
        /// Splits a login name (domain\user or user@domain) into its user name and domain parts.
        /// </summary>
        /// <param name="userLoginName">The user login name.</param>
        /// <param name="username">The user name.</param>
        /// <param name="domainOrComputer">The domain or computer name.</param>
        public static void ParseDomainAndUsername(string userLoginName, out string username, out string domainOrComputer)
        {
            username = string.Empty;
            domainOrComputer = string.Empty;
            if (userLoginName == null) return;

            var index = userLoginName.IndexOf('\\');
            if (index > 1)
            {
                domainOrComputer = userLoginName.Substring(0, index);
                username = userLoginName.Substring(index + 1);
                return;
            }

            index = userLoginName.IndexOf('@');
            if (index > 0)
            {
                username = userLoginName.Substring(0, index);
                domainOrComputer = userLoginName.Substring(index + 1);
                return;
            }

            username = userLoginName;
        }

        /// <summary>
        /// Analyzes available space on the drive containing the current executed assembly file.
        /// </summary>
        /// <returns>True if the drive has more than 100 MB free space, else returns False.</returns>
        public static bool AnalyzeDriveSpace()
        {
            return AnalyzeDriveSpace(System.Reflection.Assembly.GetExecutingAssembly().Location, 100);
        }

        /// <summary>
        /// Analyzes available space on the specified drive path.
        /// </summary>
        /// <param name="path">The drive path.</param>
        /// <param name="thresholdInMb">The threshold in Mb's for 'safe' storage on the current drive</param>
        /// <returns>True if the drive has more than the specified free space in MB's, else returns False.</returns>
        public static bool AnalyzeDriveSpace(string path, int thresholdInMb)
        {
            var info = new DriveInfo(path);
            Log.WriteLine(LogLevel.Normal, "Log", @"Drive '{0}' has {1:#,#} MB of free space on the drive.", info.Name, info.AvailableFreeSpace / 1024 / 1024);
            return thresholdInMb >= info.AvailableFreeSpace / 1024 / 1024 ? false : true;
        }

        /// <summary>
        /// Analyzes available space on the specified Talnelio Deployer project.
        /// </summary>
        /// <param name="projectFilePath">
        /// The Talnelio Deployer project path (warns in case that the drive space is lower than the disk size needed for
        /// its source applications binary data).
        /// </param>
        /// <returns>True if the drive has more source applications binary data size, else returns False.</returns>
        public static bool AnalyzeDriveSpace(string projectFilePath)
        {
            var info = new DriveInfo(projectFilePath);
            if (GetDirectorySize(System.IO.Path.GetDirectoryName(projectFilePath)) >= info.AvailableFreeSpace) 
            {
                Log.WriteLine(LogLevel.High, "Log", @"The drive '{0}' has {1:#,#} MB of its available free disk space used for storing the deployed source applications binary data.", info.Name, info.AvailableFreeSpace / 1024 / 1024);
                return false;    
            }
            return true;
        }

        private static long GetDirectorySize(string parentDirectory)
        {
            const string extensions = @"^.+(.ase|.aspx|.avi|.bac|.bak|.bmp|.cab|.cer|.cfg|.chm|.css|.dat|.dll|.doc|.dot|.dwg|.dwt|.dxf|.dws|.dwt|.exe|.gif|.htm|.html|.ini|.gf|.jpeg|.jpg|.js|.log|.mda|.mdb|.mdf|.mod|.mpp|.msi|.mso|.mst|.nsf|.old|.one|.pck|.ppt|.raw|.rdp|.sdb|.sst|.tbb|.tif|.tiff|.trf|.txt|.vmv|.vsd|.xml|.xbap|.xction|.xls|.xlt|.xlw|.zip)$";
            var filesPaths = Directory.GetFiles(parentDirectory, "*", SearchOption.AllDirectories).Where(f => Regex.IsMatch(f, extensions, RegexOptions.IgnoreCase));
            long folderSize = 0;
            foreach (var filePath in filesPaths)
            {
                var fileInfo = new FileInfo(filePath);
                folderSize += fileInfo.Length;
            }
            return folderSize;
        }

        /// <summary>
        /// Converts a registry string on both 32 and 64 bit OS types.
        /// </summary>
        /// <param name="key">The key.</param>
        public static string ConvertRegistryString(string key)
        {
            if (key.IndexOf(@"HKEY_LOCAL_MACHINE\SOFTWARE", StringComparison.InvariantCultureIgnoreCase) != 0) return key;

            string convertedKey = null;

            var item32Isier64 = false;
            try
            {
                bool.TryParse("", out item32Isier64);
            }
            catch { } //ignore

            if (item32Isier64)
                convertedKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node" + key.Substring(@"HKEY_LOCAL_MACHINE\SOFTWARE".Length);
            else
                return key;

            Log.WriteLine(LogLevel.Normal, "Log", "Converted 64bits registry key '{0}' to '{1}'.", key, convertedKey);
            return convertedKey;
        }

        /// <summary>
        /// Dumps the text to "Log.txt" file.
        /// </summary>
        /// <param name="text">The text.</param>
        public static void DumpTextToFile(string text)
        {
            DumpTextToFile(text, "Log.txt");
        }

        /// <summary>
        /// Dumps the text to file.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="fullFileName">The full file name.</param>
        public static void DumpTextToFile(string text, string fullFileName)
        {
            using (var output = File.CreateText(fullFileName))
                output.Write(text);
        }

        /// <summary>
        /// Writes the bytes to file.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="bytes">The bytes.</param>
        public static void WriteAllBytes(string path, byte[] bytes)
        {
            using (var f = File.Create(path))
            {
                f.Write(bytes, 0, bytes.Length);
                f.Flush();
            }
        }

        /// <summary>
        /// Writes all text to file.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="text">The text.</param>
        public static void WriteAllText(string path, string text)
        {
            using (var f = File.Create(path))
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                f.Write(bytes, 0, bytes.Length);
                f.Flush();
            }
        }

        /// <summary>
        /// Reads all the file's bytes and returns its bytes array
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>The file's bytes array</returns>
        public static byte[] ReadAllBytes(string path)
        {
            using (var f = File.OpenRead(path))
            {
                byte[] result;
                int bytesRead;
                using (var f2 = f)
                {
                    result = new byte[f2.Length];
                    bytesRead = f2.Read(result, 0, result.Length);
                }
                if (bytesRead != result.Length)
                {
                    throw new Exception("Failed to read from file: " + path);
                }
                return result;
            }
        }        
        
        /// <summary>
        /// Reads all the file text and returns its text
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>The file's text</returns>
        public static string ReadAllText(string path)
        {
            string returnValue;
            using (var rdr = new StreamReader(path))
            {
                returnValue = rdr.ReadToEnd();
            }

            return returnValue;
        }

        /// <summary>
        /// Shows the hash.
        /// </summary>
        /// <param name="hash">The hash.</param>
        public static string ShowHash(object hash)
        {
            var dictionary = hash as IDictionary;
            if (dictionary == null) return "Object passed is not a Dictionary";

            var result = new StringBuilder("\r\n{\r\n", dictionary.Count * 50);

            foreach (DictionaryEntry entry in dictionary)
            {
                result.Append("\t");
                result.AppendFormat("[{0}] {1}=>(", entry.Key.GetType().Name, entry.Key);

                if (entry.Value is IEnumerable == false)
                    result.AppendFormat("[{0}] => {1}", entry.Value.GetType().Name, entry.Value);
                else
                    foreach (var o in (IEnumerable)entry.Value)
                        result.AppendFormat("[{0}] => {1},", o.GetType().Name, o);

                result.Append(")\r\n");
            }

            result.Append("}");

            return result.ToString();
        }

        public static void DoIfNotNull(object obj, string method, object[] parameters)
        {
            if (obj != null) obj.GetType().GetMethod(method).Invoke(obj, parameters);
        }

        /// <summary>
        /// Converts the specified value to the type destinationType. Does not work with arrays!
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="destinationType">Type of the destination.</param>
        public static object Convert(object value, Type destinationType)
        {
            if (value == null || value as DBNull == DBNull.Value) return null;

            if (value as string != null && destinationType == typeof(string)) return value;

            if (value is string[] && destinationType == typeof(string[]))
            {
                var val = value as string[];

                if (val.Length > 0 && Regex.IsMatch(val[0], "^[0-9]*$") && val.Length > 1 && val[1].Contains("Merged"))
                {
                    var sb = new StringBuilder();
                    foreach (var str in val)
                    {
                        if (Regex.IsMatch(str, "^[0-9]*$")) continue;

                        sb.Append(str);
                        sb.Append(" ; ");
                    }

                    return new[] { sb.ToString().TrimEnd(StringSplits.SemiColon) };
                }

                return (string[])value;
            }

            var strValue = value.ToString().ToLower().Trim();

            if (destinationType == typeof(bool))
            {
                if (strValue == "0" || strValue == "1") return strValue != "0";
                if (strValue == "true" || strValue == "false") return strValue == "true";
                if (strValue == "yes" || strValue == "no") return strValue == "yes";
                if (strValue == "on" || strValue == "off") return strValue == "on";
                return null;
            }

            if (destinationType == typeof(int) || destinationType == typeof(uint) || destinationType == typeof(long) || destinationType == typeof(ulong))
            {
                if (strValue == "true" || strValue == "false")
                    value = strValue == "true" ? 1 : 0;
            }
            else if (destinationType == typeof(string) && value is Guid)
                value = strValue;
            else if (destinationType == typeof(string) && value.GetType().IsArray)
            {
                var sb = new StringBuilder();

                var arr = (Array)value;
                for (var i = 0; i < arr.Length; i++)
                {
                    if (sb.Length > 0)
                        sb.Append(" ; ");

                    if (arr.GetValue(i) != null)
                        sb.Append(arr.GetValue(i));
                }

                return sb.ToString();
            }
            else if (destinationType == typeof(Guid) && value is string && !string.IsNullOrEmpty(value.ToString()))
                return new Guid(value as string);
            else if (destinationType == typeof(DateTime) && value is string)
            {
                DateTime val;
                if (DateTime.TryParse(value as string, out val)) return val;
                return null;
            }

            if (!destinationType.IsArray)
            {
                object result = null;

                try
                {
                    if (value is string && string.IsNullOrEmpty((string)value))
                    {
                        if (destinationType == typeof(long)) return (long)0;
                        if (destinationType == typeof(double)) return 0.0;
                        if (destinationType == typeof(Guid)) return Guid.Empty;
                        return null;
                    }

                    if (value is string && destinationType.IsEnum)
                        result = Enum.Parse(destinationType, value.ToString());
                    else
                        result = System.Convert.ChangeType(value, destinationType, CultureInfo.InvariantCulture);
                }
                catch { }

                return result;
            }

            var elementType = destinationType.GetElementType();
            if (value.GetType().IsArray)
            {
                if (value.GetType().GetElementType() == elementType) return value;

                var sourceArray = (Array)value;
                var newArr = Array.CreateInstance(elementType, sourceArray.Length);

                for (int i = 0; i < sourceArray.Length; i++) newArr.SetValue(sourceArray.GetValue(i), i);
                return newArr;
            }

            if (value is string && destinationType == typeof(byte[])) return Encoding.UTF8.GetBytes((string)value);

            var singleItemArray = Array.CreateInstance(elementType, 1);
            singleItemArray.SetValue(System.Convert.ChangeType(value, elementType, CultureInfo.InvariantCulture), 0);

            return singleItemArray;
        }

        /// <summary>
        /// Converts the specified value to the type destinationType. Does not work with arrays!
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="dbDestinationType">Type of the destination.</param>
        public static object Convert(object value, DbType dbDestinationType)
        {
            var strongTypedValue = value as Common.Db.SqlOM.SqlParameterExp;
            if (strongTypedValue != null)
                return value;

            if (ConversionDictionary == null)
                ConversionDictionary = new Dictionary<DbType, Type>(24) { { DbType.AnsiString, typeof(string) }
                    , { DbType.AnsiStringFixedLength, typeof(string) }
                    , { DbType.Binary, typeof(byte[]) }
                    , { DbType.Boolean, typeof(bool) }
                    , { DbType.Currency, typeof(decimal) }
                    , { DbType.Date, typeof(DateTime) }
                    , { DbType.DateTime, typeof(DateTime) }
                    , { DbType.Decimal, typeof(decimal) }
                    , { DbType.Double, typeof(double) }
                    , { DbType.Guid, typeof(Guid) }
                    , { DbType.Int16, typeof(short) }
                    , { DbType.Int32, typeof(int) }
                    , { DbType.Int64, typeof(long) }
                    , { DbType.Object, typeof(object) }
                    , { DbType.SByte, typeof(byte) }
                    , { DbType.Single, typeof(float) }
                    , { DbType.String, typeof(string) }
                    , { DbType.StringFixedLength, typeof(string) }
                    , { DbType.Time, typeof(DateTime) }
                    , { DbType.UInt16, typeof(ushort) }
                    , { DbType.UInt32, typeof(uint) }
                    , { DbType.UInt64, typeof(ulong) }
                    , { DbType.VarNumeric, typeof(decimal) } };

            if (!ConversionDictionary.ContainsKey(dbDestinationType))
                throw new ArgumentException("The requested conversion is only possible by the implicit rules of the various frameworks");

            Type destinationType = ConversionDictionary[dbDestinationType];

            return Utils.Convert(value, destinationType);
        }

        /// <summary>
        /// Tries to convert a string value to a target property type's value.
        /// </summary>
        /// <param name="targetProp">The target property.</param>
        /// <param name="strValue">The source string value.</param>
        /// <param name="value">The result value.</param>
        /// <returns>True if the string has been converted successfully to the target property type</returns>
        public static bool TryConvertStringToPropertyTypeValue(PropertyInfo targetProp, string strValue, out object value)
        {
            value = null;
            var success = false;
            try
            {
                var typeConverter = TypeDescriptor.GetConverter(targetProp.PropertyType);
                if (CanConvert(typeConverter, typeof(string)))
                {
                    value = typeConverter.ConvertFromInvariantString(strValue);
                    success = true;
                }
                else if (targetProp.PropertyType == typeof(XmlElement))
                {
                    var xmlDocument = new XmlDocument();
                    var xmlAnyAttribute = Attribute.GetCustomAttribute(targetProp, typeof(XmlAnyElementAttribute));
                    var xmlElement = (xmlAnyAttribute != null) ? xmlDocument.CreateElement(((XmlAnyElementAttribute)xmlAnyAttribute).Name) : xmlDocument.CreateElement(targetProp.Name);
                    xmlElement.InnerText = strValue;
                    value = xmlElement;
                    success = true;
                }
            }
            // ReSharper disable once EmptyGeneralCatchClause
            catch { }

            return success;
        }

        /// <summary>
        /// Determines whether the specified type can convert to and from a string.
        /// </summary>
        /// <param name="typeConverter">The type converter.</param>
        /// <param name="type">The type.</param>
        private static bool CanConvert(TypeConverter typeConverter, Type type)
        {
            return (
                typeConverter != null &&
                typeConverter.CanConvertTo(type) &&
                typeConverter.CanConvertFrom(type) &&
                (!(typeConverter is System.ComponentModel.ReferenceConverter))
            );
        }

        /// <summary>
        /// Intersects the specified array list1 and array list2.
        /// Allows duplictes to be intersected.
        /// One s one b case  - 1,null
        /// Two s two b case  - 2,2,2,3,3,4  3,3,3,4,5,5  
        /// </summary>
        /// <param name="arrayList1">The array list1.</param>
        /// <param name="arrayList2">The array list2.</param>
        public static IList<T> Intersect<T>(IList<T> arrayList1, IList<T> arrayList2)
        {
            //Hackish way of handling the exceptions

            try
            {
                var resultList = new List<T>();

                if (arrayList1 != null && arrayList1.Count > 0 && arrayList2 != null && arrayList2.Count > 0)
                {
                    var tempRepeater = new Dictionary<T, T>();

                    for (var loop = 0; loop < arrayList1.Count; loop++)
                    {
                        tempRepeater[arrayList1[loop]] = arrayList1[loop];
                    }
                    for (var loop = 0; loop < arrayList2.Count; loop++)
                    {
                        T temp;
                        if (tempRepeater.TryGetValue(arrayList2[loop], out temp))  // if the key is in the dictionary we found a match
                        {
                            resultList.Add(temp);
                        }
                    }
                }

                return resultList;
            }
            catch
            {
                return new List<T>();
            }
        }

        /// <summary>
        /// Are the not null values equal. Can handle strings and string arrays.
        /// </summary>
        /// <param name="originalValue">The original value.</param>
        /// <param name="newValue">The value loaded from the backup.</param>
        public static bool IsValueEqual(object originalValue, object newValue)
        {
            if (originalValue == null && newValue == null) return true;

            if (originalValue == null || newValue == null) return false;

            if (originalValue is string[] && newValue is string[])
                return AreListsEqual((string[])originalValue, (string[])newValue);

            return originalValue.Equals(newValue);
        }

        /// <summary>
        /// Are the lists equal?
        /// </summary>
        /// <param name="arrayList1">The first collection.</param>
        /// <param name="arrayList2">The second collection.</param>
        public static bool AreListsEqual(IList arrayList1, IList arrayList2)
        {
            if (arrayList1 == null && arrayList2 == null) return true;

            if (arrayList1 == null || arrayList2 == null) return false;

            if (arrayList1.Count != arrayList2.Count) return false;

            for (var loop = 0; loop < arrayList1.Count; loop++)
            {
                if (!arrayList1[loop].Equals(arrayList2[loop])) return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the log level.
        /// </summary>
        public static LogLevel GetLogLevel()
        {
            try
            {
                var s = ConfigurationManager.AppSettings["LogLevel"];
                return string.IsNullOrEmpty(s)
                                        ? LogLevel.Debug
                                        : (LogLevel)Enum.Parse(typeof(LogLevel), s);
            }
            catch (Exception)
            {
                return LogLevel.Debug;
            }
        }

        /// <summary>
        /// Gets the file size string.
        /// </summary>
        /// <param name="size">The size.</param>
        public static string GetFileSizeString(long size)
        {
            if (size < 1) return "0 Byte";

            if (size < 1024) return "1 KB";

            if (size < 1024 * 1000) return (size / 1024).ToString() + " KB";

            if (size < 969 * 1000 * 1000) return string.Format("{0}.{1} MB", size / 1024 / 1000, (size / 1024 % 1000).ToString("000"));

            var d = size / 1024.0 / 1024.0 / 1024.0;
            return string.Format("{0}.{1} GB", (int)d, (int)(d * 10 % 10));
        }

        /// <summary>
        /// Determines whether the specified string is date.
        /// </summary>
        /// <param name="o">The an object to evaluate which type of its is it.</param>
        /// <param name="handleLookupValue">Whether values with less than three date parts are rejected.</param>
        public static bool IsDate(this object o, bool handleLookupValue = false)
        {
            if (o == null) return false;

            DateTime d;
            string dt = o.ToString();
            if (handleLookupValue)
            {
                if (dt.IndexOf('/') > -1)
                {
                    if (dt.Split(new char[] { '/' }).Length < 3) return false;
                }
                else if (dt.IndexOf('-') > -1)
                {
                    if (dt.Split(new char[] { '-' }).Length < 3) return false;
                }
                else if (dt.IndexOf('.') > -1)
                {
                    if (dt.Split(new char[] { '.' }).Length < 3) return false;
                }
            }

            return DateTime.TryParse(dt, out d);
        }

        /// <summary>
        /// Clones the ListDictionary object.
        /// </summary>
        /// <param name="listDictionary">The ListDictionary object.</param>
        public static ListDictionary CloneListDictionary(ListDictionary listDictionary)
        {
            var result = new ListDictionary();
            foreach (DictionaryEntry entry in listDictionary)
                result.Add(entry.Key, entry.Value);

            return result;
        }

        /// <summary>
        /// Determines whether the given string is valid GUID.
        /// </summary>
        /// <param name="candidate">The candidate.</param>
        public static bool IsGuid(string candidate)
        {
            return candidate != null && _isGuid.IsMatch(candidate);
        }

        /// <summary>
        /// Whether the string could be a GUID or a piece of one: hex digits and dashes, at most
        /// the 36 characters of a whole GUID.
        /// </summary>
        public static bool IsGuidOrPartOfGuid(string candidate)
        {
            if (string.IsNullOrEmpty(candidate) || candidate.Length > 36)
                return false;
            foreach (char c in candidate)
            {
                if (c != '-' && !Uri.IsHexDigit(c))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Determines whether word is installed or not.
        /// </summary>
        public static bool IsWordInstalled()
        {
            try
            {
                var key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"Word.Application");
                var result = key != null;
                if (key != null) key.Close();
                return result;
            }
            catch
            {
                return false;
            }
        }

        public static bool TypeIsOrDerivedFrom(Type type, Type baseType)
        {
            if ((type == null) || (baseType == null))
            {
                return false;
            }
            return type.IsSubclassOf(baseType);
        }

        /// <summary>
        /// Gets an object, and a series of objects, then return true if it's equals to any of the autre objects
        /// </summary>
        /// <param name="source">An object to be compared</param>
        /// <param name="args">A list of objects that the source should be compared to.</param>
        /// <returns>True if source equals to any of the list of objects  - otherwise false</returns>
        public static bool EqualsToAny(object source, params object[] args)
        {
            foreach (object arg in args)
            {
                if (object.Equals(source, arg))
                {
                    return true;
                }
            }
            return false;
        }

        #region Encrypt/Decrypt

        /// <summary>
        /// Encrypt String
        /// </summary>
        /// <param name="s">String to be encrypted</param>
        /// <returns>Encrypted string</returns>
        public static string Encrypt(string s)
        {
            if (s == null) return null;

            var result = new StringBuilder();

            for (var i = 0; i < s.Length; i++)
            {
                var increment = INCREMENT[i % INCREMENT.Length] - '0';
                char encryptedChar;
                encryptedChar = (char)(s[i] + increment);

                result.Append(encryptedChar);
            }

            return result.ToString();
        }

        /// <summary>
        /// Decrypt String
        /// </summary>
        /// <param name="s">String to be decrypted</param>
        /// <returns>Decrypted string</returns>
        public static string Decrypt(string s)
        {
            if (s == null) return null;

            var result = new StringBuilder();

            for (var i = 0; i < s.Length; i++)
            {
                var increment = INCREMENT[i % INCREMENT.Length] - '0';
                char decryptedChar;
                decryptedChar = (char)(s[i] - increment);

                result.Append(decryptedChar);
            }

            return result.ToString();
        }

        #endregion

        public static void InvokeMethod(object target, string methodName, object[] args)
        {
            target.GetType().InvokeMember(methodName, BindingFlags.InvokeMethod, null, target, args);
        }

        /// <summary>
        /// Calculates the time left by using the time from the start until now and calculating the total time.
        /// </summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="percentCompleted">The percent completed.</param>
        public static TimeSpan EstimateTimeLeft(DateTime startTime, double percentCompleted)
        {
            if (percentCompleted <= 0.0) return TimeSpan.FromSeconds(0);

            var span = DateTime.Now - startTime;
            var elapsed = span.TotalMilliseconds;
            var result = elapsed / percentCompleted - elapsed;

            return double.IsInfinity(result) ? TimeSpan.FromSeconds(0) : TimeSpan.FromMilliseconds(result);
        }

        /// <summary>
        /// Gets the estimate time til completion (in the right format).
        /// </summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="percentCompleted">The percent completed.</param>
        public static string GetEstimateTimeString(DateTime startTime, double percentCompleted)
        {
            var result = string.Empty;
            var estimatedTimeLeft = EstimateTimeLeft(startTime, percentCompleted);

            if (estimatedTimeLeft.Days > 0)
                result += estimatedTimeLeft.Days + " Day(s),";

            if (estimatedTimeLeft.Hours > 0)
                result += " " + estimatedTimeLeft.Hours + " Hour(s),";

            if (estimatedTimeLeft.Minutes > 0)
                result += " " + estimatedTimeLeft.Minutes + " Minute(s),";

            if (estimatedTimeLeft.Seconds > 0)
                result += " " + estimatedTimeLeft.Seconds + " Second(s)";

            return result;
        }

        /// <summary>
        /// Returns the file name of the executing application.
        /// </summary>
        public static string GetExeFileName()
        {
            return Path.GetFileName(Application.ExecutablePath);
        }

        /// <summary>
        /// Returns path of the executable of the executing application.
        /// </summary>
        public static string GetExeFilePath()
        {
            return Path.GetDirectoryName(Application.ExecutablePath);
        }

        /// <summary>
        /// The screens' texts by their hidden keys (R_...); the keys are not decoded, so each text is its key.
        /// </summary>
        public static class Language
        {
            public static readonly HiddenTexts rm = new HiddenTexts();

            public sealed class HiddenTexts
            {
                public string GetString(string key) { return key; }
            }
        }

        /// <summary>
        /// Returns path of the cache (when applicable: offline mode) of the AD source applications.
        /// </summary>
        public static string GetADCachePath()
        {
            var path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\" + Branding.Branding.CompanyName +  @"\ADCache";
            if (!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Normal, "Log", @"AD Cache path creation failed: {0}", ex);
                    return GetExeFilePath();
                }
            }
            return path;
        }

        /// <summary>
        /// Copys the folder content.
        /// </summary>
        /// <param name="sourceFolderPath">The source folder path.</param>
        /// <param name="targetFolderPath">The target folder path.</param>
        public static void CopyFolderContent(string sourceFolderPath, string targetFolderPath)
        {
            var sourceFolder = new DirectoryInfo(sourceFolderPath);
            var files = sourceFolder.GetFiles();

            foreach (var file in files)
                file.CopyTo(targetFolderPath + @"\" + file.Name);

            var folders = sourceFolder.GetDirectories();
            for (var loop = 0; loop < folders.Length; loop++)
            {
                var copiedFolder = Directory.CreateDirectory(targetFolderPath + @"\" + folders[loop].Name);
                CopyFolderContent(folders[loop].FullName, copiedFolder.FullName);
            }
        }

        /// <summary>
        /// Serializes the specified array and returns the string
        /// </summary>
        /// <param name="arr">Array to be serialized</param>
        /// <param name="separator">The separator.</param>
        public static string Serialize(string[] arr, string separator)
        {
            var result = new StringBuilder();

            foreach (var str in arr)
            {
                if (string.IsNullOrEmpty(str) == false)
                {
                    if (result.Length > 0)
                        result.Append(separator);
                    result.Append(str);
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Deserializes the specified string and returns an array
        /// </summary>
        /// <param name="str">The string to be deserialized.</param>
        /// <param name="separator">The separator.</param>
        public static string[] Deserialize(string str, string separator)
        {
            var result = new List<string>();

            int start = 0;
            var index = str.IndexOf(separator, start);

            while (index >= 0)
            {
                if (index > start)
                    result.Add(str.Substring(start, index - start));
                start = index + separator.Length;
                index = str.IndexOf(separator, start);
            }
            if (str.Length - start > 0)
                result.Add(str.Substring(start));

            return result.ToArray();
        }

        public static string StringArrayToSortedString(string[] arr, string separator)
        {
            var sortedArray = (string[])arr.Clone();
            Array.Sort(sortedArray); // cloning first to not change the original arrays

            var result = new StringBuilder();

            foreach (var str in sortedArray)
            {
                if (string.IsNullOrEmpty(str) == false)
                {
                    if (result.Length > 0)
                        result.Append(separator);
                    result.Append(str);
                }
            }

            return result.ToString();
        }

        public static int FindStringInCollection(ICollection col, string str, bool caseSensitive)
        {
            int index = 0;
            foreach (string s in col)
            {
                if (string.Compare(s, str, !caseSensitive) == 0)
                    return index;
                index++;
            }

            return -1;
        }

        /// <summary>
        /// Takes array type and returns its elements type if necessary
        /// </summary>
        /// <param name="type">Type to analyze</param>
        /// <returns>Element type or None</returns>
        public static Type GetElementType(Type type)
        {
            if (type.IsArray)
                return type.GetElementType();
            else
                return type;
        }

        /// <summary>
        /// Converts StringCollection to a string array
        /// </summary>
        /// <param name="sCollection">StringCollection object</param>
        /// <returns>String array</returns>
        public static string[] StringCollectionToStringArray(StringCollection sCollection)
        {
            if (sCollection == null) return null;

            var sArray = new string[sCollection.Count];
            sCollection.CopyTo(sArray, 0);

            return sArray;
        }

        /// <summary>
        /// Converts a string array to a StringCollection.
        /// </summary>
        /// <param name="sArray">String array</param>
        /// <returns>StringCollection object</returns>
        public static StringCollection StringArrayToStringCollection(string[] sArray)
        {
            if (sArray == null)
                return null;

            var sCollection = new StringCollection();
            sCollection.AddRange(sArray);

            return sCollection;
        }

        /// <summary>
        /// Generates hascode for file content
        /// </summary>
        /// <param name="fileName">File for what calculate hash</param>
        /// <returns>32-bit number</returns>
        public static uint GenerateFileContentHashCode(string fileName)
        {
            if (fileName == null)
                throw new ArgumentNullException("fileName");

            if (!File.Exists(fileName))
                throw new ArgumentException("Specified file does not exist", "fileName");

            var result = new byte[4];

            using (var file = File.OpenRead(fileName))
            {
                var buffer = new byte[65536];

                var count = file.Read(buffer, 0, buffer.Length);
                for (var i = 0; i < count; i++)
                {
                    result[i % 4] = (byte)((result[i % 4] + buffer[i]) % 256);
                }
            }

            return (uint)result[0] + (((uint)result[1]) << 8) + (((uint)result[2]) << 16) + (((uint)result[3]) << 24);
        }

        /// <summary>
        /// Deletes the dir.
        /// </summary>
        /// <param name="path">The path.</param>
        public static void DeleteDir(string path)
        {
            var directory = new DirectoryInfo(path);

            var Files = directory.GetFiles();
            for (var loop = 0; loop < Files.Length; loop++)
            {
                var file = Files[loop];
                if ((file.Attributes & FileAttributes.ReadOnly) != 0)
                    file.Attributes &= ~FileAttributes.ReadOnly;
            }

            var dirs = directory.GetDirectories();
            for (var loop = 0; loop < dirs.Length; loop++)
            {
                DeleteDir(dirs[loop].FullName);
            }

            directory.Delete(true);
        }

        /// <summary>
        /// Says if a string "startswith" a search pattern. * = anything
        /// </summary>
        /// <param name="str">The str.</param>
        /// <param name="pattern">The pattern.</param>
        public static bool StartsWith(string str, string pattern)
        {
            if (string.IsNullOrEmpty(pattern)) return false;

            var match = Regex.Match(str, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return match.Success && (match.Index == 0);
        }

        /// <summary>
        /// Lists files and directories on a given directory path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="fileSearchPattern">The file search pattern.</param>
        public static string[] ListDir(string path, string fileSearchPattern)
        {
            var result = new List<string>() { path };

            result.AddRange(Directory.GetFiles(path, fileSearchPattern));

            var paths = Directory.GetDirectories(path);
            for (var loop = 0; loop < paths.Length; loop++)
            {
                var subpath = paths[loop];
                result.AddRange(ListDir(subpath, fileSearchPattern));
            }

            return result.ToArray();
        }

        /// <summary>
        /// Gets an exception and checks if there is any TalnelioException in its StackTrace,
        /// and returns the deepest one.
        /// </summary>
        /// <param name="ex">The exception</param>
        /// <returns>The deepest TalnelioException, or null if it was not found</returns>
        public static TalnelioException GetExceptionStackDeepestTalnelioException(Exception ex)
        {
            TalnelioException result = null;

            while (ex != null)
            {
                var talnelioException = ex as TalnelioException;
                if (talnelioException != null)
                    result = (TalnelioException)ex;

                ex = ex.InnerException;
            }

            return result;
        }

        /// <summary>
        /// Gets an exception and returns an entire combined message of all exceptions in its stack (deep).
        /// </summary>
        /// <param name="ex">The exception.</param>
        /// <param name="delimiter">The delimiter between the messages.</param>
        /// <returns>The combined message</returns>
        public static string GetExceptionStackMessages(Exception ex, string delimiter)
        {
            var result = new StringBuilder();
            var isFirst = true;

            while (ex != null)
            {
                if (isFirst == false) result.Append(delimiter);
                isFirst = false;

                result.Append(ex.Message);
                ex = ex.InnerException;
            }
            return result.ToString();
        }

        /// <summary>
        /// Gets an exception and returns an entire combined message of all exceptions in its stack (deep).
        /// </summary>
        /// <param name="ex">The exception.</param>
        /// <returns>The combined message</returns>
        public static string GetExceptionStackMessages(Exception ex)
        {
            return GetExceptionStackMessages(ex, "::");
        }


        /// <summary>
        /// Removes invalid XML chars from a specified string (like \0, etc).
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>The original object, with removed invalid chars</returns>
        public static string RemoveInvalidXmlChars(string text)
        {
            var sb = new StringBuilder();
            char c;
            foreach (var t in text)
            {
                c = t;
                // Note: allow the \n, \r and \t characters, to avoid XmlDocument errors.
                if (c < 0x0020 && c != '\n' && c != '\r' && c != '\t') continue;

                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Gets the expansion of "th", "nd", "st" and etc.
        /// </summary>
        /// <param name="order">The order</param>
        /// <returns>The 2 letter string representing the number given in its expanded form.</returns>
        public static string GetNumericOrderText(int order)
        {
            string result = order.ToString();

            switch(order)
            {
                case 3: result += "rd"; break;
                case 2: result += "nd"; break;
                case 1: result += "st"; break;
                default:
                    if (order >= 1) result += "th";
                    break;
            }

            return result;
        }

        /// <summary>
        /// Gets the letter casing of a specified character.
        /// </summary>
        /// <param name="c">The character</param>
        /// <returns>0 if the letter is lower case, 1 if it's uppercase and -1 if it's neither of the previous two (like digit, etc)</returns>
        public static int LetterCasing(char c)
        {
            if (char.IsUpper(c)) return 1;
            if (char.IsLower(c)) return 0;
            return -1;
        }

        /// <summary>
        /// Determines whether the specified char is delimiter.
        /// </summary>
        /// <param name="c">The char.</param>
        /// <returns>
        /// 	<c>true</c> if the specified char is delimiter; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsDelimiter(char c)
        {
            return !(char.IsLetter(c) || char.IsDigit(c));
        }

        public static bool IsNumeric(string s)
        {
            return Regex.IsMatch(s, "^[0-9]+$");
        }

        /// <summary>
        /// Finds a word in a string (case insensitive search).
        /// </summary>
        /// <param name="word">The word.</param>
        /// <param name="str">The string.</param>
        /// <returns>-1 if the word was not found</returns>
        public static int FindWordInString(string word, string str)
        {
            var i = str.IndexOf(word);
            if (i != -1) return i;

            i = str.IndexOf(word, StringComparison.InvariantCultureIgnoreCase);

            while (true)
            {
                if (i == -1) return i;

                var end = i + word.Length - 1;

                // this is the first occurance - check if the previous char is word separator
                var isPrevLetter = i == 0 || LetterCasing(str[i]) != LetterCasing(str[i - 1]);
                var isNextLetter = false;

                if (end == str.Length - 1)
                {
                    isNextLetter = true;
                }
                // otherwise - check if the next char is word separator
                if ((end < str.Length - 1) && (LetterCasing(str[end]) != LetterCasing(str[end + 1])))
                {
                    isNextLetter = true;
                }

                // if it's word separator surrounded - this is the word! (otherwise - search again)
                if (isPrevLetter && isNextLetter) break;

                i = str.IndexOf(word, i + 1, StringComparison.InvariantCultureIgnoreCase);
            }

            return i;
        }

        /// <summary>
        /// Encrypt string with provided key and IV
        /// </summary>
        /// <param name="text">String to encrypt</param>
        /// <param name="key">Encryption key</param>
        /// <param name="iv">Encryption IV</param>
        /// <returns>Encrypted string in UTF8 encoding, combined to BASE64</returns>
        public static string EncryptString(string text, ref byte[] key, ref byte[] iv)
        {
            var encoding = new UTF8Encoding();
            System.Security.Cryptography.ICryptoTransform encryptor;

            // Create an AesCryptoServiceProvider object
            // with the specified key and IV.
            using (var AES = new System.Security.Cryptography.AesCryptoServiceProvider())
            {
                if (key == null || iv == null)
                {
                    AES.GenerateKey();
                    AES.GenerateIV();
                    key = AES.Key;
                    iv = AES.IV;
                }
                else
                {
                    AES.Key = key;
                    AES.IV = iv;
                }

                // Create a encryptor to perform the stream transform.
                encryptor = AES.CreateEncryptor(key, iv);
            }

            // Create the streams used for encryption.
            using (var ms = new System.IO.MemoryStream())
            {
                // Write all data to the stream.
                using (var cryptoStream = new System.Security.Cryptography.CryptoStream(ms, encryptor, System.Security.Cryptography.CryptoStreamMode.Write))
                {
                    var bytes = encoding.GetBytes(text);
                    cryptoStream.Write(bytes, 0, bytes.Length);
                    cryptoStream.FlushFinalBlock();

                    return System.Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        /// <summary>
        /// Decrypt string
        /// </summary>
        /// <param name="encryptedText">Encrypted string , combined to BASE64</param>
        /// <param name="key">Encryption key</param>
        /// <param name="iv">Encryption IV</param>
        /// <returns>UTF8 String</returns>
        public static string DecryptString(string encryptedText, byte[] key, byte[] iv)
        {
            // No cipher text (an unset value) is no text: Mono's decryptor refuses an empty final block.
            if (encryptedText == string.Empty)
                return string.Empty;
            // Create an AesCryptoServiceProvider object
            // with the specified key and IV.
            using (var AES = new System.Security.Cryptography.AesCryptoServiceProvider())
            {
                var decryptor = AES.CreateDecryptor(key, iv);


                var bytes = System.Convert.FromBase64String(encryptedText);

                // Create the streams used for decryption.
                using (var ms = new System.IO.MemoryStream(bytes))
                {
                    using (var cryptoStream = new System.Security.Cryptography.CryptoStream(ms, decryptor, System.Security.Cryptography.CryptoStreamMode.Read))
                    {
                        var textBytes = new byte[bytes.Length];
                        cryptoStream.Read(textBytes, 0, textBytes.Length);

                        return (new UTF8Encoding()).GetString(textBytes).TrimEnd('\0');
                    }
                }
            }
        }

        public static string EncryptString(string clearText)
        {
            var pdb = new System.Security.Cryptography.PasswordDeriveBytes(INCREMENT, PasswordSalt);
            var key = pdb.GetBytes(32);
            var iv = pdb.GetBytes(16);
            return EncryptString(clearText, ref key, ref iv);
        }

        /// <summary>
        /// Decrypt the strings that are decrypt capable
        /// </summary>
        /// <param name="cipherText">The cipher text.</param>
        public static string DecryptString(string cipherText)
        {
            try
            {
                System.Convert.FromBase64String(cipherText);
                var pdb = new System.Security.Cryptography.PasswordDeriveBytes(INCREMENT, PasswordSalt);
                var key = pdb.GetBytes(32);
                var iv = pdb.GetBytes(16);
                return DecryptString(cipherText, key, iv);
            }
            catch (FormatException)
            {
                return cipherText;
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                return cipherText;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Serializes object to the XML string.
        /// </summary>
        /// <param name="o">Object to serialize.</param>
        /// <returns>XML string.</returns>
        public static string SerializeToXml(object o)
        {
            var type = o != null ? o.GetType() : typeof(object);
            var serializer = GetXmlSerializer(type);

            using (var strw = new StringWriter())
            {
                serializer.Serialize(strw, o);
                return strw.ToString();
            }
        }

        private static readonly Dictionary<string, XmlSerializer> _xmlSerializers = new Dictionary<string, XmlSerializer>();

        private static XmlSerializer GetXmlSerializer(Type type)
        {
            var key = type.AssemblyQualifiedName;
            XmlSerializer result;
            if (_xmlSerializers.TryGetValue(key, out result)) 
                return result;

            result = new XmlSerializer(type);
            _xmlSerializers.Add(key, result);
            return result;
        }

        /// <summary>
        /// Deserializes object from the XML string.
        /// </summary>
        /// <param name="xml">XML string to deserialize.</param>
        /// <param name="objectType">Type of the object.</param>
        /// <returns>Object.</returns>
        /// <exception cref="System.NullReferenceException">Object xml can not be null</exception>
        public static object DeserializeFromXml(string xml, Type objectType)
        {
            if (xml == null)
                throw new NullReferenceException("Object xml can not be null");
            if (objectType == null)
                throw new NullReferenceException("Object type can not be null");

            var serializer = GetXmlSerializer(objectType);

            using (var sr = new StringReader(xml))
                return serializer.Deserialize(sr);
        }

        /// <summary>
        /// Deserializes object from the XML string. Ignores UTF-8 characters that exceed the
        /// XML version standard (avoids exceptions)
        /// </summary>
        /// <param name="xml">XML string to deserialize.</param>
        /// <param name="objectType">Type of the object.</param>
        /// <returns>Object.</returns>
        /// <exception cref="System.NullReferenceException">Object xml can not be null</exception>
        public static object DeserializeFromXmlCustom(string xml, Type objectType)
        {
            if (xml == null)
                throw new NullReferenceException("Object xml can not be null");
            if (objectType == null)
                throw new NullReferenceException("Object type can not be null");

            var serializer = GetXmlSerializer(objectType);

            var settings = new XmlReaderSettings { CheckCharacters = false };
            using (var reader = XmlReader.Create(new StringReader(xml), settings))
            {
                return serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Deserializes object from the XML string.
        /// </summary>
        /// <typeparam name="T">Type of the deserialized string.</typeparam>
        /// <param name="xml">XML string to deserialize.</param>
        /// <returns>Object.</returns>
        /// <exception cref="System.NullReferenceException">Object xml can not be null</exception>
        public static T DeserializeFromXml<T>(string xml)
        {
            if (xml == null)
                throw new NullReferenceException("Object xml can not be null");

            var serializer = GetXmlSerializer(typeof(T));
            using (var sr = new StringReader(xml))
                return (T)serializer.Deserialize(sr);
        }

        /// <summary>
        /// Serializes object using SOAP serialization.
        /// </summary>
        /// <param name="o">Object to serialize.</param>
        /// <returns>Serialization result.</returns>
        public static string SerializeSOAP(object o)
        {
            using (var ms = new System.IO.MemoryStream())
            {
                var fmr = new System.Runtime.Serialization.Formatters.Soap.SoapFormatter();

                fmr.Serialize(ms, o);

                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        /// <summary>
        /// Serializes binary.
        /// </summary>
        /// <param name="o">The object to serialize.</param>
        /// <returns>Serialization result.</returns>
        public static byte[] SerializeBinary(object o)
        {
            using (var ms = new System.IO.MemoryStream())
            {
                var fmr = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

                fmr.Serialize(ms, o);

                return ms.GetBuffer();
            }
        }

        /// <summary>
        /// Deserializes the binary.
        /// </summary>
        /// <param name="binData">The bin data.</param>
        public static object DeserializeBinary(byte[] binData)
        {
            using (var ms = new System.IO.MemoryStream(binData))
            {
                var fmr = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

                return fmr.Deserialize(ms);
            }
        }

        /// <summary>
        /// Deserializes the specified SOAP.
        /// </summary>
        /// <param name="xml">The SOAP to deserialize.</param>
        /// <returns>De-serialization result.</returns>
        public static object DeserializeSOAP(string xml)
        {
            using (var ms = new System.IO.MemoryStream(Encoding.UTF8.GetBytes(xml)))
            {
                var fmr = new System.Runtime.Serialization.Formatters.Soap.SoapFormatter();
                return fmr.Deserialize(ms);
            }
        }

        /// <summary>
        /// Decodes the URL.
        /// </summary>
        /// <param name="url">The URL to decode.</param>
        public static string UrlDecode(string url)
        {
            return HttpUtility.UrlDecode(url.Replace("+", Uri.HexEscape('+')));
        }

        /// <summary>
        /// Urls the encode.
        /// </summary>
        /// <param name="url">The URL to encode.</param>
        public static string UrlEncode(string url)
        {
            return HttpUtility.UrlEncode(url);
        }

        /// <summary>
        /// Encodes the url of the path.
        /// </summary>
        /// <param name="url">The URL.</param>
        public static string UrlPathEncode(string url)
        {
            return HttpUtility.UrlPathEncode(url).Replace("+", Uri.HexEscape('+'));
        }

        /// <summary>
        /// Saves the XML into file.
        /// </summary>
        /// <param name="xml">The XML to save.</param>
        /// <param name="filename">The filename.</param>
        public static void SaveXml(string xml, string filename)
        {
            var doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(xml);
            doc.Save(filename);
        }

        /// <summary>
        /// Saves the stream to file.
        /// </summary>
        /// <param name="fileStream">The file stream.</param>
        /// <param name="tempFile">The temp file.</param>
        public static bool SaveStreamToFile(Stream fileStream, string tempFile)
        {
            bool result;
            try
            {
                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }
                using (var streamWriter = new FileStream(tempFile, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite))
                {
                    using (var binaryWriter = new BinaryWriter(streamWriter))
                    {
                        var buffer = new byte[60*1024];
                        int bytesRead;
                        while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            binaryWriter.Write(buffer, 0, bytesRead);
                        }
                    }
                }
                result = true;
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Appends the stream to file.
        /// </summary>
        /// <param name="fileStream">The file stream.</param>
        /// <param name="tempFile">The temp file.</param>
        public static bool AppendStreamToFile(Stream fileStream, string tempFile)
        {
            bool result;
            try
            {
                using (var streamWriter = new FileStream(tempFile, System.IO.FileMode.Append))
                {
                    using (var binaryWriter = new BinaryWriter(streamWriter))
                    {
                        var buffer = new byte[60*1024];
                        int bytesRead;
                        while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            binaryWriter.Write(buffer, 0, bytesRead);
                        }
                    }
                }
                result = true;
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Serializes object to XML file.
        /// </summary>
        /// <param name="o">Object to serialize.</param>
        /// <param name="filename">File to save.</param>
        public static void SerializeToFileXml(object o, string filename)
        {
            SaveXml(SerializeToXml(o), filename);
        }

        /// <summary>
        /// Gets the DateTime Max Value worng value indication
        /// </summary>
        public static DateTime DateTimeTodayValueIndication { get { return new DateTime(9999, 12, 31, 23, 59, 59); } }

        /// <summary>
        /// Gets the unique name for item.
        /// </summary>
        /// <param name="existingItems">The existing items.</param>
        /// <param name="wantedName">Name of the wanted.</param>
        /// <param name="getNameMethod">The get name method.</param>
        public static string GetUniqueNameForItem(IEnumerable existingItems, string wantedName, MethodInfo getNameMethod)
        {
            return GetUniqueNameForItem(existingItems, wantedName, wantedName + " ({0})", getNameMethod);
        }

        /// <summary>
        /// Gets the unique name for item.
        /// </summary>
        /// <param name="existingItems">The existing items.</param>
        /// <param name="wantedName">Name of the wanted.</param>
        /// <param name="duplicateNamePattern">The duplicate name pattern.</param>
        /// <param name="getNameMethod">The get name method.</param>
        public static string GetUniqueNameForItem(IEnumerable existingItems, string wantedName, string duplicateNamePattern, MethodInfo getNameMethod)
        {
            var duplicateName = true;
            var i = 1;
            var result = wantedName;

            while (duplicateName)
            {
                duplicateName = false;

                foreach (var item in existingItems)
                {
                    if (((string)getNameMethod.Invoke(item, null)) == result)
                    {
                        duplicateName = true;
                        break;
                    }
                }
                if (duplicateName)
                {
                    result = string.Format(duplicateNamePattern, i);
                }

                i++;
            }
            return result;
        }

        /// <summary>
        /// Convert a file/directory wildcard string to a correct regular expression
        /// </summary>
        /// <param name="wildcard">The search wildcard string (e.g. *.doc, **)</param>
        /// <returns>A regular expression probably equivalent to the wildcard</returns>
        public static string ConvertWildcardStringToRegexString(string wildcard)
        {
            char c;
            var result = new StringBuilder(wildcard.Length * 2);
            var tokens = wildcard.Split(StringSplits.Wildcards);
            var tokenIndex = 0;
            for (var i = 0; i < wildcard.Length; )
            {
                var token = tokens[tokenIndex++];
                result.Append(Regex.Escape(token));
                i += token.Length;
                if (i >= wildcard.Length) break;
                c = wildcard[i++];
                if (c == '?')
                    result.Append(@".");
                else if (c == '*')
                    result.Append(@".*");
            }

            return result.ToString();
        }

        /// <summary>
        /// Gets the assembly names and versions of all the referenced ollowing assemblies:
        /// Talnelio Deployer Common,
        /// Talnelio Deployer WSRef,
        /// Talnelio Deployer SLKCore and  
        /// Sharepoint assemblies.
        /// </summary>
        public static IDictionary<string, string> GetAssemblyNamesAndVersions()
        {
            return GetAssemblyNamesAndVersions(null);
        }
        
        /// <summary>
        /// Gets the assembly names and versions of all the referenced ollowing assemblies:
        /// Talnelio Deployer Common,
        /// Talnelio Deployer WSRef,
        /// Talnelio Deployer SLKCore and  
        /// Sharepoint assemblies.
        /// </summary>
        /// <param name="dicAssemblyYear">An optional dictionary that will return the assembly year</param>
        public static IDictionary<string, string> GetAssemblyNamesAndVersions(Dictionary<string, string> dicAssemblyYear)
        {
            var result = new Dictionary<string, string>();
            var assembly = Assembly.GetEntryAssembly();
            
            var assemblies = new List<AssemblyName>(assembly.GetReferencedAssemblies());
            assemblies.Insert(0, assembly.GetName());
            
            var loadedAssemblies = new Dictionary<string, AssemblyName>();

            foreach (var an in assemblies)
                loadedAssemblies[an.FullName] = an;

            for (int i = 0; i < assemblies.Count; i++)
            {
                var an = assemblies[i];
                if ((an.Name == "SlkInterop")
                    || an.Name.StartsWith("Microsoft")
                    || an.Name.StartsWith("System")
                    || an.Name.StartsWith("mscorlib")
                    || an.Name.StartsWith("Vsto2005_Addin")
                    || an.Name.StartsWith("Microsoft.Vsto2005.Addin") || string.Compare(an.Name, "HtmlAgilityPack", false) == 0)
                    continue;

                string prev;
                result.TryGetValue(an.Name, out prev);

                Assembly referencedAssembly;
                try
                {
                    referencedAssembly = Assembly.Load(an);
                    result[an.Name] = GetAssemblyVersion(an, referencedAssembly);
                    if (dicAssemblyYear != null)
                        dicAssemblyYear[an.Name] = GetAssemblyYear(an);
                }
                catch (Exception)
                {
                    continue;
                }

                AssemblyName[] referenced = referencedAssembly.GetReferencedAssemblies();
                for (int j = 0; j < referenced.Length; j++)
                {
                    AssemblyName ref_an = referenced[j];
                    if (!loadedAssemblies.ContainsKey(ref_an.FullName))
                    {
                        assemblies.Add(ref_an);
                        loadedAssemblies[ref_an.FullName] = ref_an;
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Gets the version of a given assembly
        /// </summary>
        /// <param name="assemblyName">assembly name</param>
        /// <param name="assembly">assembly</param>
        public static string GetAssemblyVersion(AssemblyName assemblyName, Assembly assembly)
        {
            var attributes = assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyFileVersionAttribute), true);
            if (attributes.Length != 0 && attributes[0] is System.Reflection.AssemblyFileVersionAttribute)
                return ((System.Reflection.AssemblyFileVersionAttribute)attributes[0]).Version;

            return assemblyName.Version.ToString();
        }

        /// <summary>
        /// Logs all the referenced assemblies.
        /// </summary>
        public static void LogAllAssemblies()
        {
            var sb = new StringBuilder();

            var assemblyYear = new Dictionary<string, string>();
            var assemblyNamesAndVersions = GetAssemblyNamesAndVersions(assemblyYear);

            foreach (var an in assemblyNamesAndVersions)
            {
                try
                {
                    sb.AppendLine(string.Format("Name: {0} Version: {1}, Year: {2}", an.Key, an.Value, GetAssemblyYear(an.Value, assemblyYear[an.Key])));
                }
                catch(Exception e)
                {
                    Log.WriteLine(LogLevel.Low, "LogFull", "Name: {0} Version: {1}, Exception: {2}", an.Key, an.Value, e);
                }
            }

            Log.WriteLine(LogLevel.Low, "LogFull", sb.ToString().Trim());
        }
    
        private static string GetAssemblyYear(string version, string assemblyYear)
        {
            var monthDay = string.Empty;
            var hourMinute = string.Empty;

            var match = Regex.Match(version, @"(\d\d\d\d)\d\d\d\d-\d\d\d\d");
            if (match.Length > 0)
            {
                monthDay = match.Groups[1].Value;
                hourMinute = match.Groups[2].Value;
            }
            else
            {
                match = Regex.Match(version, @"(\d\d\d\d)\d\d\d\d");
                if (match.Length > 0)
                {
                    monthDay = match.Groups[1].Value;
                }
                else
                {
                    match = Regex.Match(version, @"^\d+\.\d+\.(\d+)");
                    if (match.Length > 0)
                    {
                        monthDay = match.Groups[1].Value;
                        hourMinute = match.Groups[2].Value;
                    }
                    else
                    {
                        match = Regex.Match(version, @"\d\d\d\d(\d\d\d\d)-");
                        if (match.Length > 0)
                            monthDay = match.Groups[1].Value;
                    }
                }
            }

            var sbYear = new StringBuilder();
            if (!string.IsNullOrEmpty(monthDay))
            {
                int yearInt = 2000;
                try
                {
                    yearInt = int.Parse(assemblyYear);
                    int month = 1;
                    int day = 1;
                    if (monthDay.Length == 4)
                    {
                        int.TryParse(monthDay.Substring(0, 2), out month);
                        int.TryParse(monthDay.Substring(2), out day);
                    }
                    sbYear.Append(new DateTime(yearInt, month, day).ToString("d.M.yyyy"));
                }
                catch
                {
                    sbYear.Append(new DateTime(yearInt, 1, 1).ToString("d.M.yyyy"));
                }
            }

            if (!string.IsNullOrEmpty(hourMinute))
            {
                int hour = 1, min = 1;
                try
                {
                    if (hourMinute.Length == 4)
                    {
                        int.TryParse(hourMinute.Substring(0, 2), out hour);
                        int.TryParse(hourMinute.Substring(2), out min);
                    }
                    sbYear.Append(" ");
                    sbYear.Append(new DateTime(2000, 1, 1, hour, min, 0).ToString("h:mm tt"));
                }
                catch
                {
                    sbYear.Append(" ");
                    sbYear.Append(new DateTime(2000, 1, 1).ToString("h:mm tt"));
                }
            }
            return sbYear.ToString();
        }

        /// <summary>
        /// Gets the FileDate (Writetime) of the assembly.
        /// </summary>
        /// <param name="assemblyName">The name of the assembly.</param>
        private static string GetAssemblyYear(AssemblyName assemblyName)
        {
            DateTime fileDate;
            string date;
            try
            {
                fileDate = System.IO.File.GetCreationTime(Assembly.Load(assemblyName).Location);
                date = fileDate.ToString("d.M.yyyy");
            }
            catch
            {
                return "(File not Found)";
            }
            return date;
        }
        #region TechEditor's functions

        public static string GetStringOrNullRepresentation(object o)
        {
            return GetStringOrNullRepresentation(o, "NULL");
        }

        /// <summary>
        /// This function gets a object and returns a string representation of it:
        /// if it is Null then it returns the nullRepresentation
        /// if it isn't then it returns o.ToString();
        /// </summary>
        /// <param name="o">The object we want to check</param>
        /// <param name="nullRepresentation">The string representation of a null value</param>
        /// <returns>Returns the values mentioned above.</returns>
        public static string GetStringOrNullRepresentation(object o, string nullRepresentation)
        {
            return (o != null) ? o.ToString() : nullRepresentation;
        }
            

        /// <summary>
        /// This function gets an array of objects and returns the first non empty object in it.
        /// if there isn't any it returns string.Empty when an empty string was found, otherwise null;
        /// </summary>
        /// <param name="objects">The objects we want to check</param>
        /// <returns>Returns the first non empty object in the array.</returns>
        public static object GetFirstNonEmptyObject(params object[] objects)
        {
            if (objects == null)
                return null;
            bool foundEmpty = false;
            for (int i = 0; i < objects.Length; i++)
            {
                object o = objects[i];
                if (o == null)
                    continue;
                if (o is string && String.IsNullOrEmpty((string)o))
                {
                    foundEmpty = true;
                    continue;
                }
                return o;
            }
            if (foundEmpty)
                return string.Empty;
            else
                return null;
        }

        /// <summary>
        /// This function gets an array of strings and returns a StringCollection that is contained of them.
        /// </summary>
        /// <param name="values">The strings we want to use to create the StringCollection</param>
        /// <returns>Returns the created StringCollection.</returns>
        public static StringCollection CreateStringCollection(string[] values)
        {
            StringCollection sc = new StringCollection();
            sc.AddRange(values);
            return sc;
        }

        /// <summary>
        /// This function gets an array of objects and returns the first non null object in it.
        /// if there isn't any it returns null;
        /// </summary>
        /// <param name="objects">The objects we want to check</param>
        /// <returns>Returns the first non null object in the array.</returns>
        public static object GetFirstNonNullObject(params object[] objects)
        {
            if (objects == null)
                return null;
            for (int i = 0; i < objects.Length; i++)
            {
                object o = objects[i];
                if (o != null)
                    return o;
            }
            return null;
        }

        /// <summary>
        /// This function is used instead of: s.SubString(0, maxLength)
        /// because if maxLength is larger than s.Length it will return the entire string s.
        /// (unlike SubString that will throw an exception in that case)
        /// </summary>
        /// <param name="s">The string</param>
        /// <param name="maxLength">The maximum length/size</param>
        /// <returns>Returns the shortened string if it is bigger than maxSize, otherwise returns the entire string /></returns>
        public static string Substring(string s, int maxLength)
        {
            return Substring(s, 0, maxLength);
        }

        /// <summary>
        /// This function is used instead of: s.SubString(startIndex, maxLength)
        /// because if startIndex + maxLength is larger than s.Length it will return the string from stratIndex until s.length (the end of the string).
        /// (unlike SubString that will throw an exception in that case)
        /// </summary>
        /// <param name="s">The string</param>
        /// <param name="startIndex">The start index</param>
        /// <param name="maxLength">The maximum length/size</param>
        /// <returns>Returns the shortened string.</returns>
        public static string Substring(string s, int startIndex, int maxLength)
        {
            if (s == null)
                return null;

            if (s.Length - startIndex <= maxLength)
                maxLength = s.Length - startIndex;

            return s.Substring(startIndex, maxLength);
        }

        /// <summary>
        /// Trims the word a only if exist on both end.
        /// </summary>
        /// <param name="givenString">The original string.</param>
        /// <param name="stringToTrim">The string to trim.</param>
        public static string TrimStringIfExistOnBothEnd(string givenString, string stringToTrim)
        {
            if ((givenString != null) && (stringToTrim != null) && (givenString.StartsWith(stringToTrim)) &&
                     (givenString.EndsWith(stringToTrim)))
            {
                if (givenString.Length > stringToTrim.Length * 2)
                {
                    givenString = givenString.Substring(stringToTrim.Length, givenString.Length - stringToTrim.Length);
                    givenString = givenString.Substring(0, givenString.Length - stringToTrim.Length);
                }
            }

            return givenString;
        }

        /// <summary>
        /// Copies a string to the Clipboard.
        /// </summary>
        /// <param name="s">The string to be copied.</param>
        public static void CopyToClipboard(string s)
        {
            try
            {
                Clipboard.SetDataObject(s);
            }
            catch { }
        }

        /// <summary>
        /// Writes a string to the file.
        /// </summary>
        /// <param name="s">The string to be written.</param>
        /// <param name="filename">Output file name</param>
        public static void WriteToFile(string s, string filename)
        {
            StreamWriter swr = null;

            try
            {
                swr = File.CreateText(filename);
                swr.Write(s);
            }
            catch { }
            finally
            {
                if (swr != null)
                    swr.Close();
            }
        }

        /// <summary>
        /// Writes a log message to a file that is safe to write to concurrently from multiple applications and threads.
        /// </summary>
        public static void WriteSafeLog(string message)
        {
            StreamWriter streamWriter = null;
            string path = null;
            try
            {
                path = Path.GetDirectoryName(Application.ExecutablePath);
            }
            catch
            {
            }

            if (path == null)
                return;

            lock (path)
            {
                try
                {
                    streamWriter = new StreamWriter(Path.Combine(path, "Log.txt"), true);
                    streamWriter.Write(DateTime.Now.ToString() + " " + message);
                    streamWriter.Flush();
                }
                catch
                {
                }
                finally
                {
                    if (streamWriter != null)
                        streamWriter.Close();
                }
            }
        }

        [System.Runtime.InteropServices.DllImport("shell32.dll", EntryPoint = "FindExecutableA", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern int FindExecutableToBuffer(string lpFile, string lpDirectory, StringBuilder lpResult);

        /// <summary>
        /// Function to get the default browser installed in the machine.
        /// </summary>
        /// <returns>Default browser in string format</returns>
        public static string GetDefaultBrowser()
        {
            if (sBrowser != null)
                return sBrowser;

            int result; 
            StringBuilder browser = new StringBuilder(256);

            string filename = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".html");

            try
            {
                using (StreamWriter sw = new StreamWriter(filename))
                {
                    sw.WriteLine("<html></html>");
                }

                result = FindExecutableToBuffer(filename, "", browser);
                File.Delete(filename);
            }
            catch
            {
                return null;
            }

            if (result <= 32)
                return null;

            sBrowser = browser.ToString().Trim();
            return sBrowser;
        }

        /// <summary>
        /// Opens the given file in the application that is associated to its extension
        /// </summary>
        /// <param name="filename">The name of the file to open</param>
        public static void ExecuteFile(string filename)
        {
            ExecuteFile(filename, null, false);
        }

        /// <summary>
        /// Opens the given file in the application that is associated to its extension, using the given arguments.
        /// </summary>
        /// <param name="filename">The name of the file to open</param>
        /// <param name="arguments">The arguments to use with the file</param>
        public static void ExecuteFile(string filename, string arguments)
        {
            ExecuteFile(filename, arguments, false);
        }

        /// <summary>
        /// Opens the given file in the application that is associated to its extension, using the given arguments.
        /// </summary>
        /// <param name="filename">The name of the file to open</param>
        /// <param name="withBrowser">Indicates whether using browser or not.</param>
        public static void ExecuteFile(string filename, bool withBrowser)
        {
            ExecuteFile(filename, null, withBrowser);
        }

        /// <summary>
        /// Opens the given file in the application that is associated to its extension, using the given arguments.
        /// </summary>
        /// <param name="filename">The name of the file to open</param>
        /// <param name="arguments">The arguments to use with the file</param>
        /// <param name="withBrowser">Indicates whether using browser or not.</param>
        static public void ExecuteFile(string filename, string arguments, bool withBrowser)
        {
            try
            {
                if (filename == null)
                    return;

                bool bMail = filename.StartsWith("mailto:", true, CultureInfo.InvariantCulture);
                bool bLocalFile = !bMail && !filename.StartsWith("http", true, CultureInfo.InvariantCulture);

                if (!bLocalFile || withBrowser)
                {
                    String browser, browserName;
                    BrowserType browserType = GetDefaultBrowserType(out browser, out browserName);

                    switch (browserType)
                    {
                        case BrowserType.NotRequiresEncoding:
                            System.Diagnostics.Process.Start(browser, QuoteArgument(filename));
                            return;
                        case BrowserType.RequiresEncoding:
                            if (bLocalFile && RequiresAddingFileString(browserName))
                                System.Diagnostics.Process.Start(browser, QuoteArgument("file://" + UrlPathEncode(filename)));
                            else
                                System.Diagnostics.Process.Start(browser, QuoteArgument(UrlPathEncode(filename)));
                            return;
                    }
                }

                if (arguments != null && arguments.TrimEnd().Length > 0)
                    System.Diagnostics.Process.Start(filename, arguments);
                else if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                    // Outside Windows Mono's shell start doesn't reach the system's opener: xdg-open gets the path of this
                    // machine, as MONO_IOMAP takes the program's \\tmp\x (the long-path layer's \\?\UNC\tmp\x): /tmp/x.
                    System.Diagnostics.Process.Start("xdg-open", QuoteArgument(bLocalFile ? Regex.Replace(filename, @"^\\\\(\?\\UNC\\)?", "/").Replace('\\', '/') : filename));
                else
                    System.Diagnostics.Process.Start(filename);
            }
            catch (Exception e)
            {
                if (e is System.ComponentModel.Win32Exception)
                {
                    var psi = new ProcessStartInfo { FileName = "explorer.exe", Arguments = "/select," + QuoteArgument(filename) };
                    System.Diagnostics.Process.Start(psi);
                }
            }
        }

        private static string QuoteArgument(string argument)
        {
            return "\"" + argument.Replace("\"", string.Empty) + "\"";
        }
       
        /// <summary>
        /// Determines whether the syntax of a string is an email address.
        /// </summary>
        /// <param name="emailAddress">A string to validate.</param>
        /// <returns>
        ///   <c>true</c> if the string is an email address, <c>false</c> otherwise.
        /// </returns>
        public static bool IsLegalEmailAddress(string emailAddress)
        {
            return Regex.IsMatch(emailAddress,
                 @"(@)(.+)$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Gets all exceptions from time span.
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        public static XmlNode GetAllExceptionsFromTimeSpan(DateTime start, DateTime end)
        {
            var resultXml = new XmlDocument();
            var rootNode = resultXml.CreateElement("Exceptions");

            var directoryInfo = new DirectoryInfo(Log.DefaultDir);
            var files = directoryInfo.GetFiles("Exceptions_*.xml");

            if (files.Length == 0)
                return rootNode;


            var xmlDoc = new XmlDocument { XmlResolver = null };
            for (var loop = 0; loop < files.Length; loop++)
            {
                var fileInfo = files[loop];
                if ((fileInfo.LastWriteTime < start) || (fileInfo.CreationTime > end)) continue;

                if (Log.QueuedMessagesCount > 0)
                    return rootNode;

                try
                {
                    xmlDoc.Load(fileInfo.FullName);
                }
                catch
                {
                    try
                    {
                        Thread.Sleep(1000);
                        xmlDoc.Load(fileInfo.FullName);
                    }
                    catch
                    {
                        return rootNode;
                    }
                }

                foreach (var xmlNode in xmlDoc.DocumentElement.ChildNodes)
                {
                    var node = (XmlNode)xmlNode;

                    if (node.Attributes != null)
                    {
                        DateTime logDateTime;
                        if (!DateTime.TryParse(node.Attributes["Time"].Value, out logDateTime)) continue;

                        if (logDateTime < start) continue;

                        if (logDateTime > end) break;

                        resultXml.LoadXml(node.OuterXml);
                        rootNode.AppendChild(resultXml.DocumentElement);
                    }
                }
            }

            return rootNode;
        }

        /// <summary>
        /// The explanations shown for error codes in the execution report: the root element of
        /// ErrorExplanations.xml beside the exe (Explanation elements with a Code attribute and a
        /// text child), or an empty root when the file is missing.
        /// </summary>
        internal static XmlNode GetErrorExplanations()
        {
            return LoadXmlRootBesideExe("ErrorExplanations.xml", "Explanations");
        }

        /// <summary>
        /// The message patterns that group errors under a code: the root element of
        /// ErrorPatterns.xml beside the exe (Pattern elements with an ExceptionType attribute and
        /// a text child), or an empty root when the file is missing.
        /// </summary>
        internal static XmlNode GetErrorPatterns()
        {
            return LoadXmlRootBesideExe("ErrorPatterns.xml", "Patterns");
        }

        private static XmlNode LoadXmlRootBesideExe(string fileName, string rootName)
        {
            var xmlDoc = new XmlDocument { XmlResolver = null };
            string path = Path.Combine(GetExeFilePath(), fileName);
            if (File.Exists(path))
            {
                xmlDoc.Load(path);
                return xmlDoc.DocumentElement;
            }
            return xmlDoc.CreateElement(rootName);
        }

        internal static XmlNode GetAllTimers()
        {

            var resultXml = new XmlDocument();
            var rootNode = resultXml.CreateElement("Times");

            var files = new DirectoryInfo(GetExeFilePath() + "\\logs").GetFiles("Times_*.xml");

            if (files.Length == 0)
                return rootNode;

            var xmlDoc = new XmlDocument { XmlResolver = null };
            for (var loop = 0; loop < files.Length; loop++)
            {
                var fileInfo = files[loop];

                xmlDoc.Load(fileInfo.FullName);

                foreach (XmlNode node in xmlDoc.DocumentElement.SelectSingleNode("Times").ChildNodes)
                {
                    resultXml.LoadXml(node.OuterXml);
                    rootNode.AppendChild(resultXml.DocumentElement);
                }
            }
            return rootNode;
        }

        /// <summary>
        /// Clears the HTML tags.
        /// </summary>
        /// <param name="sourceHtml">The source HTML.</param>
        public static string ClearHtmlTags(string sourceHtml)
        {
            if (string.IsNullOrEmpty(sourceHtml))
                return null;

            var newHtml = Regex.Replace(sourceHtml, @"<(.|\n)*?>", string.Empty, RegexOptions.IgnoreCase);
            newHtml = Regex.Replace(newHtml, @"&nbsp;", string.Empty, RegexOptions.IgnoreCase);
            newHtml = newHtml.Trim();

            if (string.CompareOrdinal(newHtml, "<br />") == 0)
                return string.Empty;

            return newHtml;
        }

        public static BrowserType GetDefaultBrowserType(out string browser, out string browserName)
        {
            browser = (GetDefaultBrowser() ?? string.Empty).Trim('\0');

            if (string.IsNullOrEmpty(browser))
            {
                browserName = null;
                return BrowserType.Others;
            }

            var startPos = browser.LastIndexOf('\\');

            browserName = browser.Substring(startPos + 1, browser.Length - startPos - 5);

            if (!browser.EndsWith(".exe", StringComparison.InvariantCultureIgnoreCase))
                return BrowserType.Others;

            if (browserName.Equals("iexplore", StringComparison.InvariantCultureIgnoreCase))
                return BrowserType.NotRequiresEncoding;

            if (browserName.Equals("chrome", StringComparison.InvariantCultureIgnoreCase) || browserName.Equals("safari", StringComparison.InvariantCultureIgnoreCase) ||
                browserName.Equals("firefox", StringComparison.InvariantCultureIgnoreCase) || browserName.Equals("opera", StringComparison.InvariantCultureIgnoreCase))
                return BrowserType.RequiresEncoding;

            return BrowserType.Others;
        }

        public static bool RequiresAddingFileString(string browserName)
        {
            if (browserName.Equals("chrome", StringComparison.CurrentCultureIgnoreCase) || browserName.Equals("safari", StringComparison.CurrentCultureIgnoreCase))
                return true;

            return false;
        }

        public enum BrowserType
        {
            Others,
            RequiresEncoding,
            NotRequiresEncoding
        }

        /// <summary>
        /// Gets the project structures.
        /// </summary>
       internal static XmlNode GetProjectStructures()
       {
            var resultXml = new XmlDocument();
            var rootNode = resultXml.CreateElement("Project");

            var files = new DirectoryInfo(Utils.GetExeFilePath() + "\\logs").GetFiles("ProjectSummary_*.xml");

            if (files.Length == 0)
                return rootNode;

            var xmlDoc = new XmlDocument { XmlResolver = null };
            for (var loop = 0; loop < files.Length; loop++)
            {
                var fileInfo = files[loop];

                xmlDoc.Load(fileInfo.FullName);

                foreach (XmlNode node in xmlDoc.DocumentElement.SelectSingleNode("Project").ChildNodes)
                {
                    resultXml.LoadXml(node.OuterXml);
                    rootNode.AppendChild(resultXml.DocumentElement);
                }
            }

            return rootNode;
        }

        /// <summary> 
        /// Moves a relative to MOSS Url to absolute.
        /// </summary>
        /// <param name="itemUrl">Url for the item.</param>
        /// <returns>The given url in absolute reference to SharePoint.</returns>
        public static string MakeRelativeUrl(string itemUrl)
        {
            if (itemUrl.IndexOf("://") == -1)
                return itemUrl;

            var uri = new Uri(itemUrl);
            return UrlDecode(uri.AbsolutePath);
        }

        /// <summary>
        /// Gets the optimun width of a combo box based on the strings shown in it.
        /// </summary>
        /// <param name="comboBox">The combo box.</param>
        public static int GetOptimunComboBoxWidth(ComboBox comboBox)
        {
            var result = comboBox.Width;
            if (comboBox.Items.Count <= 0) return result;
            using (var gr = comboBox.CreateGraphics())
            {
                var vertScrollBarWidth = 0;
                if (comboBox.Items.Count > comboBox.MaxDropDownItems)
                    vertScrollBarWidth = SystemInformation.VerticalScrollBarWidth;

                foreach (string s in comboBox.Items)
                {
                    var newWidth = (int)(gr.MeasureString(s, comboBox.Font).Width) + vertScrollBarWidth;

                    if (newWidth > result)
                        result = newWidth;
                }
            }

            return result;
        }

        /// <summary>
        /// Logs the installed dot NET frameworks.
        /// </summary>
        public static void LogInstalledDotNetFrameworks()
        {
            Log.WriteLine(LogLevel.Low, "LogFull", "Installed .NET Frameworks are: \n{0}", ListInstalledDotNetFrameworks());
        }

        /// <summary>
        /// Logs the installed dot NET frameworks.
        /// </summary>
        /// <param name="logName">Name of the log.</param>
        public static void LogInstalledDotNetFrameworks(string logName)
        {
            Log.WriteLine(LogLevel.Low, logName, "Installed .NET Frameworks are: \n{0}", ListInstalledDotNetFrameworks());
        }

        /// <summary>
        /// Lists the installed dot NET frameworks.
        /// </summary>
        /// <returns>InstalledDotNetFramework on the server</returns>
        public static string ListInstalledDotNetFrameworks()
        {
            var result = new StringBuilder();

            try
            {
                var installedVersions = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP", false);
                while (true)
                {
                    if (installedVersions == null)
                    {
                        result.Append("Information is not available.");
                        break;
                    }
                    EnumerateDotNetFrameworkSubKeys(installedVersions, "", result);
                    installedVersions.Close();
                    break;
                }
            }
            catch (Exception ex)
            {
                result.AppendFormat("Error while identifying framework versions. Ex: {0}", ex);
            }

            return result.ToString();
        }

        /// <summary>
        /// Enumerates the .NET Framework registry sub keys and appends their versions.
        /// </summary>
        /// <param name="parentFramework">The parent registry key.</param>
        /// <param name="parentName">Name of the parent.</param>
        /// <param name="result">The result.</param>
        private static void EnumerateDotNetFrameworkSubKeys(Microsoft.Win32.RegistryKey parentFramework, string parentName, StringBuilder result)
        {
            if (parentName != "")
                parentName = parentName + "/";

            var subKeyNames = parentFramework.GetSubKeyNames();
            for (var f = 0; f < subKeyNames.Length; f++)
            {
                var name = subKeyNames[f];
                var key2 = parentFramework.OpenSubKey(name, false);
                if (key2 == null) continue;

                var nameObj = key2.GetValue("Install");
                var versionObj = key2.GetValue("Version");
                if (versionObj != null)
                    result.AppendFormat("Name = {0}, Framework = {1}, Version = {2}{3}{4}\n",
                                        parentName,
                                        name,
                                        versionObj,
                                        nameObj != null ? ", Install = " + nameObj.ToString() : "",
                                        1.Equals(key2.GetValue("Install")) ? ", Installed" : "");

                EnumerateDotNetFrameworkSubKeys(key2, parentName + name, result);
                key2.Close();
            }
        }

        /// <summary>
        /// Enums the try parse.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value">The value.</param>
        /// <param name="output">The output.</param>
        public static bool EnumTryParse<T>(string value, ref T output)
        {
            try
            {
                if (value == null) return false;
                output = (T)Enum.Parse(typeof(T), value);
            }
            catch
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// This function Removes the unneeded name space attributes like " Name Space" that is specified by the permission set.
        /// </summary>
        /// <param name="strXml">The string XML</param>
        public static string RemoveUnneededNameSpace(string strXml)
        {
            if (String.IsNullOrEmpty(strXml))
                return String.Empty;

            var strDoc = new XmlDocument { XmlResolver = null };
            strDoc.LoadXml(strXml);

            if (!String.IsNullOrEmpty(strDoc.DocumentElement.NamespaceURI))
                strDoc.DocumentElement.RemoveAttribute("xmlns");

            strXml = strDoc.DocumentElement.OuterXml;
            strXml = strXml.Replace(" xmlns=\"\"", String.Empty);

            return strXml;
        }


        /// <summary>
        /// Determines whether the current operating system is x64 bit.
        /// </summary>
        public static bool Is64BitOperatingSystem()
        {
            bool bIsWow64 = false;
            return Environment.Is64BitOperatingSystem ||
                   (BinaryOperatorExists("kernel32", "IsWow64Process")) &&
                   (Talnelio.Common.Interop.WinApi.Kernel32Dll.IsWow64Process(Talnelio.Common.Interop.WinApi.Kernel32Dll.GetCurrentProcess(), ref bIsWow64) && bIsWow64);
        }

        private static bool BinaryOperatorExists(string assemblyName, string binaryOperatorName)
        {
            var hModule = Talnelio.Common.Interop.WinApi.Kernel32Dll.GetModuleHandle(assemblyName);
            if (hModule == IntPtr.Zero) return false;

            return Talnelio.Common.Interop.WinApi.Kernel32Dll.GetProcAddress(hModule, binaryOperatorName) != IntPtr.Zero;
        }

        /// <summary>
        /// Checks if the given url's site part exceeds the max length
        /// </summary>
        /// <param name="url">The URL to check</param>
        /// <param name="maxLength">The maximum accepted length</param>
        /// <returns>true if the URL is longer and not as expected</returns>
        public static bool CheckLongUrl(string url, int maxLength)
        {
            if (string.IsNullOrEmpty(url))
                return false;

            var pos = url.IndexOf("/sites/", StringComparison.OrdinalIgnoreCase);
            if (pos > -1)
                return url.Substring(pos).Length > maxLength;
            return url.Length > maxLength;
        }

        /// <summary>
        /// Gets the length of a given url, as calculated by CheckLongUrl function.
        /// </summary>
        /// <param name="url">The URL to check.</param>
        public static int GetLongUrlLength(string url)
        {
            if (string.IsNullOrEmpty(url))
                return 0;

            var pos = url.IndexOf("/sites/", StringComparison.OrdinalIgnoreCase);
            if (pos > -1)
                return url.Substring(pos).Length;
            return url.Length;
        }

        /// <summary>
        /// Checks if a name exceeds the SharePoint max file name length of 128 characters (default max length)
        /// </summary>
        /// <param name="name">The name to check</param>
        /// <param name="defaultMaxLength">The maximum accepted length</param>
        /// <returns>true if the name is longer and not as expected</returns>
        public static bool CheckLongName(string name, int defaultMaxLength)
        {
            var maxLength = defaultMaxLength;

            return !string.IsNullOrEmpty(name) && (name.Length > maxLength);
        }

        /// <summary>
        /// Replaces the euro characters with HTML encoded characters.
        /// </summary>
        /// <param name="content">The content.</param>
        public static string ReplaceEuroCharactersWithHtmlEncodedCharacters(string content)
        {
            return content.Replace("%25e9", "&#247;")
                .Replace("%25d3", "&#215;")
                .Replace("%25d0", "&#208;")
                .Replace("%25c9", "&#201;")
                .Replace("%25cd", "&#205;")
                .Replace("%25c5", "&#197;")
                .Replace("%25ce", "&#206;")
                .Replace("%25c4", "&#196;")
                .Replace("%25c7", "&#199;")
                .Replace("%25bb", "&#187;")
                .Replace("%25ad", "&#173;")
                .Replace("%25ba", "&#186;")
                .Replace("%25ae", "&#174;")
                .Replace("%25a9", "&#169;")
                .Replace("%25b9", "&#185;")
                .Replace("%25b2", "&#178;")
                .Replace("%25b3", "&#179;")
                .Replace("%25bf", "&#191;")
                .Replace("%25b1", "&#177;")
                .Replace("%25b5", "&#181;")
                .Replace("%25b7", "&#183;")
                .Replace("%25bc", "&#012;")
                .Replace("%25be", "&#190;")
                .Replace("%25a3", "&#163;")
                .Replace("%25af", "&#175;")
                .Replace("%25a6", "&#166;")
                .Replace("%25b8", "&#184;");
        }

        public static string ReplaceBlockedExtension(string[] blockedExtensions, string name, string replacingCharacters)
        {
            for (var loop = 0; loop < blockedExtensions.Length; loop++)
            {
                var extension = blockedExtensions[loop];
                var newExtension = (extension.StartsWith("."))?extension:"."+extension;
                if (!name.EndsWith(newExtension)) continue;

                name = name.Substring(0, name.Length - newExtension.Length) + replacingCharacters;
                break;
            }

            return name;
        }

        public static bool IsExtensionPresenceOnGivenBlockedExtensionsForGivenName(string[] blockedExtensions, string name)
        {
            for (var loop = 0; loop < blockedExtensions.Length; loop++)
            {
                var extension = blockedExtensions[loop];
                var newExtension = (extension.StartsWith(".")) ? extension : "." + extension;
                if (!name.EndsWith(newExtension)) continue;
                return true;
            }
            return false;
        }

        public static string GetSiteUrl(string url)
        {
            return url.Replace("/allitems.aspx", "/Forms/Allitems.aspx");
        }

        public static string GetDomainUrl(string url)
        {
            var uri = new Uri(url);
            return Regex.Replace(uri.GetLeftPart(UriPartial.Authority), @"(:\d+)", "");
        }

        #endregion


        /// <summary>
        /// Gets the Talnelio deployer site cookie.
        /// </summary>
        /// <param name="name">The name.</param>
        public static string GetTalnelioSiteCookie(string name)
        {
            var strUri = new Uri(name);
            name = strUri.Host;
            var queryLength = strUri.Query.Length;
            var path = queryLength <= 0 ? strUri.PathAndQuery : strUri.PathAndQuery.Replace(strUri.Query, string.Empty);
            name += path + strUri.Fragment;  //Add relative path after the host.
            name = name.Replace('/', '-');

            var siteCookiesPath = System.IO.Path.Combine(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), Branding.Branding.CompanyName), "SiteCookies");
            CreateDirectoryIsNoeExists(siteCookiesPath);
            return System.IO.Path.Combine(siteCookiesPath, name + ".txt");
        }

        private static void CreateDirectoryIsNoeExists(string siteCookiesPath)
        {
            if(Directory.Exists(siteCookiesPath) == false)
                Directory.CreateDirectory(siteCookiesPath);
        }

        /// <summary>
        /// Gets the valid name of the group.
        /// </summary>
        /// <param name="groupName">Name of the group.</param>
        public static string GetValidGroupName(string groupName)
        {
            var trimmedTitle = groupName.Trim();

            var mapping = IoC.Container.Current.Resolve<IInvalidCharsMap>();

            var result = new StringBuilder(trimmedTitle.Length);

            for (var i = 0; i < trimmedTitle.Length; i++)
            {
                var chr = trimmedTitle[i];

                if (chr < 32 || Array.IndexOf(SPSGroupInvalidChars, chr) >= 0)
                {
                    if (mapping != null)
                    {
                        result.Append(mapping.GetMapping(chr));
                        continue;
                    }
                    result.Append('_');
                    continue;
                }
                result.Append(chr);
            }

            return result.ToString();
        }

        public static DateTime CovertDateTimeToServerTimeZone(XmlNode timeZoneInfoId, DateTime dateTime)
        {
            if (timeZoneInfoId == null)
                return dateTime;

            var id = timeZoneInfoId.InnerXml;

            if (string.IsNullOrEmpty(id))
                return dateTime;

            try
            {
                return TimeZoneInfo.ConvertTime(dateTime, TimeZoneInfo.FindSystemTimeZoneById(id));
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Normal, "Error converting date time taking timezone into account. Exception:{0}", ex);
                return dateTime;
            }
        }
    }
}
