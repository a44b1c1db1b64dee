/*
 * Finds the service settings description file under CommonApplicationData, creates it from
 * built-in text if it is missing, and opens configuration files by path. The directory property
 * builds the folder path and creates the folder. The file path property builds the full file path
 * and passes it to CopyConfigOnLocationIfNotExist, which writes the text from GetServiceConfig
 * only when no file is there. So the first read of the file path on a machine creates the default
 * file, and later reads return the same path without changing its content.
 * GetConfigurationFromFile stands apart: it chooses how to open a file from its extension.
 */
#region

using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

#endregion

namespace Talnelio.Common
{
    /// <summary>
    /// Locates the service settings description file under the common application data folder and
    /// creates it from built-in text when it is missing.
    /// </summary>
    public class ConfigurationUtils
    {

        /// <summary>
        /// This instance field is not used anywhere in this class.
        /// </summary>
        private Int32 rc;
        /// <summary>
        /// Reading this property creates the folder on disk when it is absent, so even a plain read
        /// has a side effect.
        /// </summary>
        public static string ServiceComponentConfigurationdestinationDirectory
        {
            // The path is rebuilt from Environment and Branding on every read, and nothing is
            // cached. For example, with the company name "<company>" it yields
            // <CommonApplicationData>\<company>\Components\Configurations.
            get
            {
                // The folder is the company name followed by Components\Configurations, under
                // CommonApplicationData.
                string folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Branding.Branding.CompanyName + @"\Components\Configurations");
                // CreateDirectory also creates missing parent folders, so on a fresh machine the
                // company folder and both subfolders appear in one call. It does nothing if
                // another caller created the folder in the meantime. A failure such as missing
                // write rights throws out of the getter.
                if (!Directory.Exists(folderPath))
                    Directory.CreateDirectory(folderPath);
                // The path has no trailing separator, and Path.Combine adds one when a file name
                // is joined to it.
                return folderPath;

            }
        }

        /// <summary>
        /// Reading this property also writes the default description file if it does not exist yet.
        /// Callers therefore always get a path to a file that is present.
        /// </summary>
        public static string ServiceComponentConfigurationdestinationFilePath
        {
            // The folder is created only indirectly. CopyConfigOnLocationIfNotExist checks the
            // file first and reads the directory property only when the file is missing.
            get
            {
                // This must stay the same file as the directory property plus
                // Service.Configuration.xml; the two paths are built separately.
                string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Branding.Branding.CompanyName + @"\Components\Configurations\Service.Configuration.xml");
                // Runs on every read, so each read costs a File.Exists check. When the file is
                // missing, it is written before the path is returned. An IO failure propagates out
                // of the getter, so the caller gets an exception instead of a path to an absent
                // file.
                CopyConfigOnLocationIfNotExist(filePath);
                return filePath;
            }
        }

        /// <summary>
        /// if XML file given doesn't exists the someone had deleted is accidentally so look of it on the default path in resources 
        /// and save it on the given location
        /// </summary>
        public static void CopyConfigOnLocationIfNotExist(string filePath)
        {


            // An existing file is never overwritten, so edits made on disk survive later reads of
            // the path property.
            if (File.Exists(filePath))
                return;
            // Each mention of the directory property creates the folder if needed; this check is
            // always true after the first access.
            if (!Directory.Exists(ServiceComponentConfigurationdestinationDirectory))
                Directory.CreateDirectory(ServiceComponentConfigurationdestinationDirectory);
            // WriteAllText saves as UTF-16, matching the encoding the text declares.
            File.WriteAllText(filePath, GetServiceConfig(), System.Text.Encoding.Unicode);

        }

        /// <summary>
        /// returns configuration object from given file path. use for diffrent kind of configuration file.
        /// .exe files are opened as exe configuration, .tzde and .config files are opened through a configuration file map.
        /// returns null for any other file.
        /// </summary>
        public static System.Configuration.Configuration GetConfigurationFromFile(string FilePath)
        {
            // Stays null for any extension other than those matched below.
            System.Configuration.Configuration configuration = null;
            // EndsWith here is culture-sensitive and case-sensitive, so names such as "APP.EXE"
            // fall through and return null.
            if (FilePath.EndsWith(".exe"))
            {
                // OpenExeConfiguration takes the executable path and opens <path>.config next to
                // it, not the given file itself.
                configuration = ConfigurationManager.OpenExeConfiguration(FilePath);
            }
            else if (FilePath.EndsWith(".tzde") || FilePath.EndsWith(".config"))
            {
                // Mapping the file directly lets a non-standard extension such as .tzde be read as
                // an exe configuration file.
                ExeConfigurationFileMap fitConfigurationFileMap = new ExeConfigurationFileMap { ExeConfigFilename = FilePath };
                // ConfigurationUserLevel.None opens only the machine-wide and given file, with no
                // roaming or per-user layer.
                configuration = ConfigurationManager.OpenMappedExeConfiguration(fitConfigurationFileMap, ConfigurationUserLevel.None);
            }
            // Callers must test for null, because only the three extensions are matched. For
            // example, "c:\app\tool.exe" goes through OpenExeConfiguration, "settings.tzde" is
            // opened through the file map, and "settings.xml" returns null. A null FilePath throws
            // at the first EndsWith call.
            return configuration;
        }



        /// <summary>
        /// generates default XML service config file
        /// </summary>
        private static String GetServiceConfig()
        {
            // Default content for the description file. Each setting element carries name,
            // viewname (the tab), category (the grid group), description and type. The value is
            // held in a child value element, not a default attribute. Several names appear more
            // than once under different viewname or category attributes. Some entries have no type
            // attribute.
            string result = @"<?xml version=""1.0"" encoding=""UTF-16""?>
<appSettings xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
  <setting name=""AD.AllAttributesFilter.Regex"" viewname=""Active Directory"" category=""Basic Configuration"" description=""Filter All Attributes with values with this regex"" type=""string"">
    <value>(^cn$)|(^member$)|(^objectClass$)</value>
  </setting>
  <setting name=""AD.AllAttributesFilter.Enable"" viewname=""Active Directory"" category=""Basic Configuration"" description=""Enable AllAttributesFilter"" type=""bool"">
    <value>false</value>
  </setting>
  <setting name=""AD.EnableUseGCBind"" viewname=""Active Directory"" category=""Advanced"" description=""This flag will add GC:// prefix on the LDAP paths to allow searches on more than one domain."" type=""bool"">
    <value>False</value>
  </setting>
  <setting name=""AD.EnableUseRightsDefined"" viewname=""Active Directory"" category=""Advanced"" description=""(*) This global flag value can be overwritten by the active job template (only applied if restriction is checked in the job template)"" type=""bool"">
    <value>False</value>
  </setting>
  <setting name=""AD.FetchMembersUsingMemberOf"" viewname=""Active Directory"" category=""Basic Configuration"" description=""Enables the flag in the SyncAD Mechanism to fetch with \o\AD_MEMBEROF instead of \o\AD_MEMBER"" type=""bool"">
    <value>true</value>
  </setting>
  <setting name=""AD.ConnectionPropertiesSortOption"" viewname=""Active Directory"" category=""Search Controls"" description=""AD Search Controls"" type=""integer"">
    <value>0</value>
  </setting>
  <setting name=""AD.ConnectionPropertiesSizeLimit"" viewname=""Active Directory"" category=""Search Controls"" description=""AD Search Controls"" type=""integer"">
    <value>0</value>
  </setting>
  <setting name=""AD.ConnectionPropertiesExtendedDN"" viewname=""Active Directory"" category=""Search Controls"" description=""AD Search Controls"" type=""integer"">
    <value>0</value>
  </setting>
  <setting name=""AD.ConnectionPropertiesTimeOut"" viewname=""Active Directory"" category=""Search Controls"" description=""AD Search Controls"" type=""integer"">
    <value>120</value>
  </setting>
  <setting name=""AD.ConnectionPropertiesReferralChasing"" viewname=""Active Directory"" category=""Search Controls"" description=""AD Search Controls"" type=""integer"">
    <value>1</value>
  </setting>
  <setting name=""AD.ConnectionPropertiesDerefAlias"" viewname=""Active Directory"" category=""Search Controls"" description=""AD Search Controls"" type=""integer"">
    <value>3</value>
  </setting>
  <setting name=""Connection.BackgroundScriptTimeoutSeconds"" viewname=""Basic Configuration"" category=""Sql Control"" description=""Represents the SQL timeout in seconds."" type=""integer"">
    <value>28800</value>
  </setting>
  <setting name=""Connection.IsEnabled"" viewname=""Database"" category=""Basic Configuration"" description=""If set to yes, will use database to store configuration"" type=""bool"">
    <value>false</value>
  </setting>
  <setting name=""Connection.AuditDirHasMax"" viewname=""Database"" category=""Basic Configuration"" description=""Max size of audit dir"" type=""integer"">
    <value>1000</value>
  </setting>
  <setting name=""AppLog.User.Current.Level"" viewname=""Database"" category=""Log"" description=""Set this flag on AppLog.[service].Current.Level."" type=""string"">
    <value>details</value>
  </setting>
  <setting name=""AppLog.User.Enable"" viewname=""Database"" category=""Log"" description=""Set this flag on AppLog. [Service].Enable."" type=""bool"">
    <value>false</value>
  </setting>
  <setting name=""AppLog.User.Current.Level"" viewname=""Email"" category=""Log"" description=""Set this flag on AppLog.[service].Current.Level."" type=""string"">
    <value>details</value>
  </setting>
  <setting name=""AppLog.User.Enable"" viewname=""Email"" category=""Log"" description=""Set this flag on AppLog. [Service].Enable."" type=""bool"">
    <value>false</value>
  </setting>
  <setting name=""AppLog.User.Current.Level"" viewname=""File"" category=""Log"" description=""Set this flag on AppLog.[service].Current.Level."" type=""string"">
    <value>details</value>
  </setting>
  <setting name=""AppLog.User.Enable"" viewname=""File"" category=""Log"" description=""Set this flag on AppLog. [Service].Enable."" type=""bool"">
    <value>false</value>
  </setting>
  <setting name=""AppLog.User.Current.Level"" viewname=""EventLogger"" category=""Log"" description=""Set this flag on AppLog.[service].Current.Level."" type=""string"">
    <value>details</value>
  </setting>
  <setting name=""AppLog.User.Enable"" viewname=""EventLogger"" category=""Log"" description=""Set this flag on AppLog. [Service].Enable."" type=""bool"">
    <value>false</value>
  </setting>
  <setting name=""AppLog.User.Current.Level"" viewname=""Service Manager"" category=""Log"" description=""Set this flag on AppLog.[service].Current.Level."" type=""string"">
    <value>details</value>
  </setting>
  <setting name=""AppLog.User.Enable"" viewname=""Service Manager"" category=""Log"" description=""Set this flag on AppLog. [Service].Enable."" type=""bool"">
    <value>false</value>
  </setting>
  <setting name=""AppLog.User.Current.Level"" viewname=""TransactionHandler"" category=""Log"" description=""Set this flag on AppLog.[service].Current.Level."" type=""string"">
    <value>details</value>
  </setting>
  <setting name=""AppLog.User.Enable"" viewname=""TransactionHandler"" category=""Log"" description=""Set this flag on AppLog. [Service].Enable."" type=""bool"">
    <value>false</value>
  </setting>
  <setting name=""AppLog.User.Current.Level"" viewname=""Poll Manager"" category=""Log"" description=""Set this flag on AppLog.[service].Current.Level."" type=""string"">
    <value>details</value>
  </setting>
  <setting name=""AppLog.User.Enable"" viewname=""Poll Manager"" category=""Log"" description=""Set this flag on AppLog. [Service].Enable."" type=""bool"">
    <value>false</value>
  </setting>
  <setting name=""ADConnection.LogonServer"" viewname=""Active Directory"" category=""Logging"" description=""Use the specified DC in searching and updating."" type=""string"">
    <value>local</value>
  </setting>
  <setting name=""Common.EventLogApplication"" viewname=""Basic Configuration"" category=""Event Log"" description=""Simulation Mode."" type=""string"">
    <value>Talnelio</value>
  </setting>
  <setting name=""EmailEngine"" viewname=""Email"" category=""Email"" description=""Email Engine to Configure:SmtpClient/Lotus"" type=""string"">
    <value>SmtpClient</value>
  </setting>
  <setting name=""EmailSmtpHost"" viewname=""Email"" category=""Email"" description=""Email Configuration: Smtp Host"" type=""string"">
    <value>localhost</value>
  </setting>
  <setting name=""EmailSmtpPort"" viewname=""Email"" category=""Email"" description=""Email Configuration: Email SMTP Port Override (leave empty to go by settings)"" type=""integer"">
    <value>0</value>
  </setting>
  <setting name=""EmailEnableSSL"" viewname=""Email"" category=""Email"" description=""Email Configuration: SMTP SSL (www.google.com:587 | smtp.live.com:25)"" type=""bool"">
    <value>False</value>
  </setting>
  <setting name=""MailSlotClient"" viewname=""Email"" category=""Email"" description=""Email Configuration: Email Target(smtp addresss:<email addresssees no spaces> | lotus mailslot name)."" type=""string"">
    <value></value>
  </setting>
  <setting name=""MailSlotURI"" viewname=""Email"" category=""Email"" description=""Email Configuration: (lotus mailslot path e.g 'mailslot://localhost/talnelio_mail')."" type=""string"">
    <value>mailslot://localhost/talnelio_mail</value>
  </setting>
  <setting name=""EmailSmtpHost"" viewname=""Email"" category=""Email Configuration"" description=""Email Configuration: Smtp Host"" type=""string"">
    <value>localhost</value>
  </setting>
  <setting name=""EmailSmtpPort"" viewname=""Email"" category=""Email Configuration"" description=""Email Configuration: Email Port / Lotus mailslot path e.g 'mailslot://localhost/talnelio_mail'"" type=""integer"">
    <value>0</value>
  </setting>
  <setting name=""EmailEnableSSL"" viewname=""Email"" category=""Email Configuration"" description=""Email Configuration: SMTP SSL (www.google.com:587 | smtp.live.com:25)"" type=""bool"">
    <value>false</value>
  </setting>
  <setting name=""Logger.EmailOperator.RecipientAddress"" viewname=""Email"" category=""Email Configuration"" description=""Email Configuration: Operator EmailA ddress."" type=""string"">
    <value></value>
  </setting>
  <setting name=""Logger.EmailOperator.SenderAddress"" viewname=""Email"" category=""Email Configuration"" description=""Email Configuration: Sending Email Address."" type=""string"">
    <value></value>
  </setting>
  <setting name=""EmailEngine"" viewname=""Email"" category=""Email Engines"" description=""Email Engine to Configure:SmtpClient/Lotus"" type=""string"">
    <value>SmtpClient</value>
  </setting>
  <setting name=""MailSlotClient"" viewname=""Email"" category=""Email Engines"" description=""Lotus mailslot name).."" type=""string"">
    <value></value>
  </setting>
  <setting name=""MailSlotURI"" viewname=""Email"" category=""Email Engines"" description=""Lotus mailslot path e.g 'mailslot://localhost/talnelio_mail').."" type=""string"">
    <value>mailslot://localhost/talnelio_mail</value>
  </setting>
  <setting name=""LogRecordSourceFile"" viewname=""File"" category=""Log File"" description=""Print the source code file from which the log call was made into the log file."" type=""bool"">
    <value>True</value>
  </setting>
  <setting name=""LogRecordLineNumber"" viewname=""File"" category=""Log File"" description=""Print the source code line number from which the log call was made into the log file."" type=""bool"">
    <value>True</value>
  </setting>
  <setting name=""SimulationMode"" viewname=""Basic Configuration"" category=""XML configuration"" description=""Use this flag to control Simulation Mode."" type=""bool"">
    <value>false</value>
  </setting>
  <setting name=""Configuration.IgnoreSimulationModeAndRunLive"" viewname=""Basic Configuration"" category=""XML configuration"" description=""Use this flag to actually run actions in Simulation Mode."" type=""bool"">
    <value>false</value>
  </setting>
  <setting name=""User.AD.DefaultUserPassword"" viewname=""Database"" category=""Configuration"" description=""The default installation loader will read this value from the ADService.exe.config and will set it to the attribute cn=default, under the o=\DefaultPassword. this means that whenever any mechanism regarding the pwd_ attributes will check for a null value under the related user: if null it will check the o=\DefaultPassword\cn=default and see if a password exsits under the cn.
if you do not like putting plain text passwords on this config file for the loader - comment this out and manually go to the GUI > AD Attributes > Pwd attributes and set this password centrally.
"" type=""string"">
    <value>CHANGE_ME</value>
  </setting>
  <setting name=""Configuration.ImpersonateToSystem"" viewname=""Basic Configuration"" category=""XML configuration"" description=""Impersonate and run as 'System' on Service level."" type=""bool"">
    <value>False</value>
  </setting>
  <setting name=""LogLevel"" viewname=""Basic Configuration"" category=""XML configuration"" description=""Basic settings for the DLog.(High,Default,Low,Verbose)"" type=""string"">
    <value>Low</value>
  </setting>
  <setting name=""LogToDB"" viewname=""Basic Configuration"" category=""XML configuration"" description=""Post logs to the DB."" type=""bool"">
    <value>true</value>
  </setting>
  <setting name=""LogToFile"" viewname=""Basic Configuration"" category=""XML configuration"" description=""Save logs to file. each new run will overwrite the last file."" type=""bool"">
    <value>true</value>
  </setting>
  <setting name=""LogToConsole"" viewname=""Basic Configuration"" category=""XML configuration"" description=""Post logs to the console output window. will flood and burden the service."" type=""bool"">
    <value>false</value>
  </setting>
  <setting name=""LogToEventLog"" viewname=""Basic Configuration"" category=""XML configuration"" description=""Print logs into the WINDOWS application event log. will flood and burden the service."" type=""bool"">
    <value>true</value>
  </setting>
  <setting name=""Service.Shared.DisplayName"" viewname=""Basic Configuration"" category=""XML configuration"" description=""Display name of the service that appears in Services list"" type=""string"">
    <value />
  </setting>
  <setting name=""ServiceManagerPollLength"" viewname=""Basic Configuration"" category=""XML configuration"" description=""Time in minutes to wait before each lookup for updated updates."" type=""integer"">
    <value>30</value>
  </setting>
  <setting name=""RuntimeCacheInRamMaxMegaBytes"" viewname=""Basic Configuration"" category=""XML configuration"" description=""(not functional)"" type=""integer"">
    <value>512</value>
  </setting>
  <setting name=""SchemaValidationFolder"" viewname=""Basic Configuration"" category=""XML configuration"" description=""(not functional)"" type=""string"">
    <value>SchemaValidation</value>
  </setting>
  <setting name=""Common.UpdateFolder"" viewname=""Basic Configuration"" category=""Update Management"" description=""The automatically managed update folder: use 'Update Management' to set your uploaded update directory. Use absolute paths."" type=""string"">
    <value />
  </setting>
  <setting name=""Update.IgnoreUpdateInstallerCertValidation"" viewname=""Basic Configuration"" category=""Update Management"" description=""This configuration is for live environment to allow updates without certificate validation."" type=""bool"">
    <value>False</value>
  </setting>
  <setting name=""QueryCount"" viewname=""Basic Configuration"" category=""Basic Configuration"" description=""Query Count"" type=""integer"">
    <value>0</value>
  </setting>
  <setting name=""QueryThresholdHigh"" viewname=""Basic Configuration"" category=""Basic Configuration"" description=""Query Count Threshold high"" type=""integer"">
    <value>0</value>
  </setting>
  <setting name=""QueryThresholdNormal"" viewname=""Basic Configuration"" category=""Basic Configuration"" description=""Query Count Threshold normal"" type=""integer"">
    <value>0</value>
  </setting>
  <setting name=""WorkerPoolMax"" viewname=""Basic Configuration"" category=""Thread config"" description=""Worker Pool Max"" type=""integer"">
    <value>25</value>
  </setting>
  <setting name=""WorkerPoolIdle"" viewname=""Basic Configuration"" category=""Thread config"" description=""Worker Pool Idle"" type=""integer"">
    <value>10</value>
  </setting>
  <setting name=""AD.AllAttributesFilter.Regex"" viewname=""Active Directory"" category=""Basic Configuration"" description=""""></setting>
  <setting name=""Connection.Provider"" viewname=""Database"" category=""Basic Configuration"" description=""Basic settings for database, Provider=what kind ofdb = connection string.(Provider as default = sql server 2005)."">
    <value>System.Data.SqlServerCe.3.5</value>
  </setting>
  <setting name=""Connection.Password"" viewname=""Database"" category=""Basic Configuration"" description="""">
    <value></value>
  </setting>
  <setting name=""Connection.ServerName"" viewname=""Database"" category=""Basic Configuration"" description="""">
    <value></value>
  </setting>
  <setting name=""Connection.User"" viewname=""Database"" category=""Basic Configuration"" description="""">
    <value></value>
  </setting>
  <setting name=""Connection.Database"" viewname=""Database"" category=""Basic Configuration"" description="""">
    <value>C:\ProgramData\Fendelor\Talnelio_Deployer\talnelio.sdf</value>
  </setting>
  <setting name=""AD.SecurityDescriptor.ProtectWellknownSIDs"" viewname=""Active Directory"" category=""Advanced"" description=""This is used to prevent from changing Well Known SIDs SD, For safty reasons it is possible to change it to true."" type=""bool"">
    <value>False</value>
  </setting>
  <setting name=""Connection.DefaultPath"" viewname=""Sql Control"" category=""Sql Control"" description=""Represents the location of the Evritra.Talnelio.Common.Database.dll."">
    <value>%Evritra_TALNELIO_DEPLOYMENT_FOLDER%</value>
  </setting>
</appSettings>";
            // The returned text is written verbatim by CopyConfigOnLocationIfNotExist, so any
            // change here affects only newly created files.
            return result;
        }

    }
}
