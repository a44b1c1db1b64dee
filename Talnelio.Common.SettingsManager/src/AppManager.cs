/*
 * Finds which companion executable sits beside the running assembly, then reads and rewrites
 * settings in configuration files for a settings form. CheckForProgram must run first, because it
 * fills the shared static applicationExePath and isDeployer. UpdateAppSetting, GetDelayTime and
 * GetLoggingLevel open the configuration named by ApplicationExePath. The address, port and
 * timeout methods instead open the file at
 * ConfigurationUtils.ServiceComponentConfigurationdestinationFilePath and work on its service
 * model client endpoints and net.tcp bindings. Caught failures are shown in message boxes owned by
 * the caller's form, after which the method returns a default value. The remaining helpers convert
 * between milliseconds and minute/second parts and check a server address the user typed.
 */
using System;
using System.Windows.Forms;
using System.Configuration;
using Talnelio.Common.MessageBoxes;
using System.Reflection;
using System.IO;
using System.ServiceModel.Configuration;

namespace Talnelio.Common.SettingsManager
{
    /// <summary>
    /// Every member is static, so the executable path and deployer flag found by CheckForProgram
    /// are shared by the whole process and seen by every later call.
    /// </summary>
    internal class AppManager
    {
        /// <summary>
        /// Candidate executable file names, each looked up in the directory of the executing
        /// assembly. The order in which CheckForProgram tries them decides which one wins when
        /// several are present.
        /// </summary>
        private const string remoteHandlerExeName = "RemoteHandlerServiceHost.exe";
        private const string remoteHandler2010ExeName = "RemoteHandler2010ServiceHost.exe";
        private const string remoteHandler2013ExeName = "RemoteHandler2013ServiceHost.exe";
        private const string remoteHandler2016ExeName = "RemoteHandler2016ServiceHost.exe";
        private const string remoteHandler2019ExeName = "RemoteHandler2019ServiceHost.exe";
        private const string deployerExeName = "Deployer.exe";
        private const string exporterExeName = "TalnelioExporter.exe";

        /// <summary>
        /// Null until CheckForProgram runs. After it runs, this holds the full path of the matched
        /// executable, or an empty string when no candidate exists or the argument is not
        /// recognised.
        /// </summary>
        private static string applicationExePath;
        /// <summary>
        /// True only after CheckForProgram matches Deployer.exe, or matches TalnelioExporter.exe
        /// when no argument is given. A failed search leaves the previous value in place.
        /// </summary>
        private static bool isDeployer = false;

        public static bool IsDeployer
        {
            get { return isDeployer; }
        }

        public static string ApplicationExePath
        {
            get { return AppManager.applicationExePath; }
        }

        /// <summary>
        /// Builds the candidate path by joining the directory of the executing assembly with
        /// fileName. It assigns exePath before the existence test, so the out value holds the
        /// candidate path even when false is returned. This is why every fallback branch in
        /// CheckForProgram clears the path explicitly.
        /// </summary>
        private static bool IsAppConfigOf(string fileName, out string exePath)
        {
            exePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), fileName);
            if (!File.Exists(exePath))
                return false;
            else
                return true;
        }

        /// <summary>
        /// Matches argProgram with a case-sensitive Equals, so "deployer" in lower case is treated
        /// as unknown. Any non-empty value other than "Deployer" or "RemoteService" clears the path
        /// and leaves isDeployer unchanged.
        /// </summary>
        public static void CheckForProgram(string argProgram)
        {
            if (!(string.IsNullOrEmpty(argProgram)))
            {
                if (argProgram.Equals("Deployer"))
                {
                    if (IsAppConfigOf(deployerExeName, out applicationExePath))
                    {
                        isDeployer = true;
                    }
                    else
                    {
                        // Deployer.exe was not found: the path is cleared, but isDeployer keeps
                        // whatever value it had before.
                        applicationExePath = string.Empty;
                    }
                }
                else if (argProgram.Equals("RemoteService"))
                {
                    // With "RemoteService" only the service host executables are tried, oldest
                    // first; Deployer and TalnelioExporter are not searched. IsDeployer is set to
                    // false on a match but left as it was when nothing is found.
                    if (IsAppConfigOf(remoteHandlerExeName, out applicationExePath))
                    {
                        isDeployer = false;
                    }
                    else if (IsAppConfigOf(remoteHandler2010ExeName, out applicationExePath))
                    {
                        isDeployer = false;
                    }
                    else if (IsAppConfigOf(remoteHandler2013ExeName, out applicationExePath))
                    {
                        isDeployer = false;
                    }
                    else if (IsAppConfigOf(remoteHandler2016ExeName, out applicationExePath))
                    {
                        isDeployer = false;
                    }
                    else if (IsAppConfigOf(remoteHandler2019ExeName, out applicationExePath))
                    {
                        isDeployer = false;
                    }
                    else
                    {
                        applicationExePath = string.Empty;
                    }
                }
                else
                {
                    // An unrecognised argument clears the path without probing any file.
                    applicationExePath = string.Empty;
                }
            }
            else
            {
                // With no program argument, the first existing file in this order wins:
                // RemoteHandlerServiceHost, RemoteHandler2010, Deployer, 2013, 2016, 2019, then
                // TalnelioExporter. Both Deployer.exe and TalnelioExporter.exe set IsDeployer to
                // true.
                if (IsAppConfigOf(remoteHandlerExeName, out applicationExePath))
                {
                    isDeployer = false;
                }
                else if (IsAppConfigOf(remoteHandler2010ExeName, out applicationExePath))
                {
                    isDeployer = false;
                }
                else if (IsAppConfigOf(deployerExeName, out applicationExePath))
                {
                    isDeployer = true;
                }
                else if (IsAppConfigOf(remoteHandler2013ExeName, out applicationExePath))
                {
                    isDeployer = false;
                }
                else if (IsAppConfigOf(remoteHandler2016ExeName, out applicationExePath))
                {
                    isDeployer = false;
                }
                else if (IsAppConfigOf(remoteHandler2019ExeName, out applicationExePath))
                {
                    isDeployer = false;
                }
                else if (IsAppConfigOf(exporterExeName, out applicationExePath))
                {
                    isDeployer = true;
                }
                else
                {
                    // No candidate exists, so the path is emptied. The configuration readers that
                    // depend on ApplicationExePath then get an empty path.
                    applicationExePath = string.Empty;
                }
            }
        }


        /// <summary>
        /// Returns the port of the client endpoint whose contract equals contractName. The loop
        /// does not stop at the first match, so when several endpoints match, the last one that
        /// parses wins. For example, an endpoint address with port 8080 yields 8080. The result
        /// stays 0 when nothing matches or when an error is caught.
        /// </summary>
        public static int ReadPortConfiguration(string contractName, string serverAddress, Form ownerForm, ref bool addressChanged)
        {
            int port = 0;

            try
            {
                // The outer try catches errors raised while opening the file. The inner try
                // catches only ConfigurationErrorsException, so the ApplicationException thrown
                // for a missing section passes through it to the outer handler.
                Configuration configuration = ConfigurationUtils.GetConfigurationFromFile(ConfigurationUtils.ServiceComponentConfigurationdestinationFilePath);
                try
                {
                    ServiceModelSectionGroup group = ServiceModelSectionGroup.GetSectionGroup(configuration);
                    if (group == null)
                        throw new ApplicationException("Configuration file is not in the correct format: Could not find ServiceModel section");

                    ClientSection section = group.Client;
                    if (section == null)
                        throw new ApplicationException("Configuration file is not in the correct format: Could not find Client section");

                    foreach (ChannelEndpointElement endpoint in section.Endpoints)
                    {
                            if (endpoint.Contract == contractName)
                            {
                                try
                                {
                                    serverAddress = ReplaceCommaWithDot(serverAddress);
                                    UriBuilder builder = new UriBuilder(endpoint.Address);
                                    port = builder.Port;
                                }
                                catch (Exception exp)
                                {
                                    // A parse failure on one endpoint is reported and the loop
                                    // goes on with the remaining endpoints.
                                    MessageBoxManager.Instance.Show(ownerForm, "Failed Changing Service Address " + exp.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                            }
                    }
                }
                catch (ConfigurationErrorsException exp)
                {
                    MessageBoxManager.Instance.Show(ownerForm, "Failed saving configuration file: " + exp.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (ConfigurationErrorsException exp)
            {
                MessageBoxManager.Instance.Show(ownerForm, "Failed opening configuration file: " + exp.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (ApplicationException exp)
            {
                MessageBoxManager.Instance.Show(ownerForm, exp.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Still 0 if no endpoint matched or every match failed.
            return port;
        }


        /// <summary>
        /// Change Address details
        /// </summary>
        public static void UpdateAddressConfiguration(string contractName, string serverAddress, Form ownerForm, ref bool addressChanged, string portNumber)
        {
            // For each endpoint with a matching contract, the method normalises the host, applies
            // the optional port and rewrites the address when anything differs. The file is saved
            // once after the loop, whether or not anything changed. addressChanged is only ever
            // set to true on a rewrite or to false on a caught per-endpoint error, so otherwise it
            // keeps the caller's value.
            try
            {
                Configuration configuration = ConfigurationUtils.GetConfigurationFromFile(ConfigurationUtils.ServiceComponentConfigurationdestinationFilePath);
                try
                {
                    ServiceModelSectionGroup group = ServiceModelSectionGroup.GetSectionGroup(configuration);
                    if (group == null)
                        throw new ApplicationException("Configuration file is not in the correct format: Could not find ServiceModel section");

                    ClientSection section = group.Client;
                    if (section == null)
                        throw new ApplicationException("Configuration file is not in the correct format: Could not find Client section");

                    foreach (ChannelEndpointElement endpoint in section.Endpoints)
                    {
                            if (endpoint.Contract == contractName)
                            {
                                try
                                {
                                    // Commas become dots so that an entry such as 10,0,0,5 is
                                    // compared and stored as 10.0.0.5.
                                    serverAddress = ReplaceCommaWithDot(serverAddress);
                                    UriBuilder builder = new UriBuilder(endpoint.Address);
                                    // An empty portNumber keeps the existing port. Text that is
                                    // not a number makes Convert.ToInt32 throw, and a port above
                                    // 65535 makes the UriBuilder setter throw. Both are caught
                                    // below.
                                    if (!string.IsNullOrEmpty(portNumber))
                                        builder.Port = Convert.ToInt32(portNumber);
                                    // The port test compares the requested port with the port
                                    // currently stored in the endpoint address, so an endpoint is
                                    // only rewritten when host or port actually differ.
                                    if (string.Compare(builder.Host, serverAddress, true) != 0 || !builder.Port.Equals(new UriBuilder(endpoint.Address).Port))
                                    {
                                        // The host comparison ignores case, so SERVER against
                                        // server alone causes no rewrite. The new Uri is rebuilt
                                        // from the builder, so scheme and path are kept and only
                                        // host and port change.
                                        addressChanged = true;
                                        builder.Host = serverAddress;                                        
                                        endpoint.Address = builder.Uri;
                                    }
                                }
                                catch (Exception exp)
                                {
                                    // addressChanged is reset to false here even if an earlier
                                    // matching endpoint was already rewritten in this loop, and
                                    // the loop continues.
                                    MessageBoxManager.Instance.Show(ownerForm, "Failed Changing Service Address " + exp.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    addressChanged = false;
                                }
                            }
                    }
                    // Save sits inside the inner try, so a write failure is reported as a saving
                    // error rather than an opening error.
                    configuration.Save();
                }
                catch (ConfigurationErrorsException exp)
                {
                    MessageBoxManager.Instance.Show(ownerForm, "Failed saving configuration file: " + exp.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (ConfigurationErrorsException exp)
            {
                MessageBoxManager.Instance.Show(ownerForm, "Failed opening configuration file: " + exp.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (ApplicationException exp)
            {
                MessageBoxManager.Instance.Show(ownerForm, exp.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Change Timeout details
        /// </summary>
        public static void UpdateTimeoutConfiguration(TimeSpan receiveTimeout, TimeSpan sentTimeout, Form ownerForm, string tcpBindingName, ref bool timeoutChanged)
        {            
            // Finds the first net.tcp binding named tcpBindingName and updates its receive and
            // send timeouts where they differ. Either difference sets timeoutChanged to true, and
            // the method never sets it back to false. The file is saved even when no binding
            // matched. Any error in the loop or the save is caught by the generic handler and
            // shown as a timeout error.
            try
            {
                Configuration configuration = ConfigurationUtils.GetConfigurationFromFile(ConfigurationUtils.ServiceComponentConfigurationdestinationFilePath);
                try
                {
                    ServiceModelSectionGroup group = ServiceModelSectionGroup.GetSectionGroup(configuration);
                    if (group == null)
                        throw new ApplicationException("Configuration file is not in the correct format: Could not find ServiceModel section");

                    BindingsSection section = group.Bindings;
                    if (section == null)
                        throw new ApplicationException("Configuration file is not in the correct format: Could not find Binding section");

                    try
                    {
                        foreach (NetTcpBindingElement binding in section.NetTcpBinding.ConfiguredBindings)
                        {
                            if (binding.Name == tcpBindingName)
                            {
                                if (binding.ReceiveTimeout != receiveTimeout)
                                {
                                    binding.ReceiveTimeout = receiveTimeout;
                                    timeoutChanged = true;
                                }
                                if (binding.SendTimeout != sentTimeout)
                                {
                                    binding.SendTimeout = sentTimeout;
                                    timeoutChanged = true;
                                }
                                // Binding names are matched on the first hit only, so a second
                                // binding with the same name is never touched.
                                break;
                            }
                        }
                        configuration.Save();
                    }
                    catch (Exception exp)
                    {
                        MessageBoxManager.Instance.Show(ownerForm, "Failed Getting Timeout Details " + exp.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                catch (ConfigurationErrorsException exp)
                {
                    MessageBoxManager.Instance.Show(ownerForm, "Failed getting configuration file: " + exp.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (ApplicationException exp)
            {
                MessageBoxManager.Instance.Show(ownerForm, exp.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }           
        }

        /// <summary>
        /// Edits a key in the appSettings of the configuration at ApplicationExePath, so
        /// CheckForProgram must have found an executable first. The comparison ignores case, so
        /// changing "ABC" to "abc" is not written and appSettingChanged stays as it was. A lookup
        /// failure for the key is caught by the generic handler. The file is saved whether or not
        /// the value changed.
        /// </summary>
        public static void UpdateAppSetting(string delayValue, string delayName, Form ownerForm, ref bool appSettingChanged)
        {            
            try
            {
                Configuration configuration = ConfigurationUtils.GetConfigurationFromFile(AppManager.ApplicationExePath);
                try
                {
                    AppSettingsSection section = configuration.AppSettings;
                    if (section == null)
                        throw new ApplicationException("Configuration file is not in the correct format: Could not find AppSettingsSection");

                    try
                    {
                        if (string.Compare(section.Settings[delayName].Value, delayValue, true) != 0)
                        {
                            appSettingChanged = true;
                            section.Settings[delayName].Value = delayValue;
                        }
                        configuration.Save();
                    }
                    catch (Exception exp)
                    {
                        MessageBoxManager.Instance.Show(ownerForm, "Failed Getting Delay Details " + exp.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                catch (ConfigurationErrorsException exp)
                {
                    MessageBoxManager.Instance.Show(ownerForm, "Failed getting configuration file: " + exp.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (ApplicationException exp)
            {
                MessageBoxManager.Instance.Show(ownerForm, exp.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }


        /// <summary>
        /// Returns the host part of the first endpoint whose contract matches. The break runs only
        /// after a successful parse, so a matching endpoint that fails to parse is reported and the
        /// next match is tried. Returns an empty string when nothing matches or an error is caught.
        /// </summary>
        public static string GetAddressConfiguration(string contractName, Form ownerForm)
        {
            string serverAddress = string.Empty;
            
            try
            {
                Configuration configuration = ConfigurationUtils.GetConfigurationFromFile(ConfigurationUtils.ServiceComponentConfigurationdestinationFilePath);
                try
                {
                    ServiceModelSectionGroup group = ServiceModelSectionGroup.GetSectionGroup(configuration);
                    if (group == null)
                        throw new ApplicationException("Configuration file is not in the correct format: Could not find ServiceModel section");

                    ClientSection section = group.Client;
                    if (section == null)
                        throw new ApplicationException("Configuration file is not in the correct format: Could not find Client section");

                    foreach (ChannelEndpointElement endpoint in section.Endpoints)
                    {
                            if (endpoint.Contract == contractName)
                            {
                                try
                                {
                                    UriBuilder builder = new UriBuilder(endpoint.Address);
                                    serverAddress = builder.Host;
                                    break;
                                }
                                catch (Exception exp)
                                {
                                    MessageBoxManager.Instance.Show(ownerForm, "Failed Getting Service Address " + exp.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                            }
                    }
                }
                catch (ConfigurationErrorsException exp)
                {
                    MessageBoxManager.Instance.Show(ownerForm, "Failed getting configuration file: " + exp.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (ConfigurationErrorsException exp)
            {
                MessageBoxManager.Instance.Show(ownerForm, "Failed opening configuration file: " + exp.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (ApplicationException exp)
            {
                MessageBoxManager.Instance.Show(ownerForm, exp.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return serverAddress;
        }

        /// <summary>
        /// Get Timeout details
        /// </summary>
        public static TimeSpan[] GetTimeoutConfiguration(string tcpBindingName, Form ownerForm)
        {
            
            // Index 0 holds the receive timeout and index 1 the send timeout. Both stay
            // TimeSpan.Zero when no binding named tcpBindingName exists or an error is caught.
            TimeSpan[] timeSpan = new TimeSpan[2];

            try
            {
                Configuration configuration = ConfigurationUtils.GetConfigurationFromFile(ConfigurationUtils.ServiceComponentConfigurationdestinationFilePath);
                try
                {
                    ServiceModelSectionGroup group = ServiceModelSectionGroup.GetSectionGroup(configuration);
                    if (group == null)
                        throw new ApplicationException("Configuration file is not in the correct format: Could not find ServiceModel section");

                    BindingsSection section = group.Bindings;
                    if (section == null)
                        throw new ApplicationException("Configuration file is not in the correct format: Could not find Binding section");

                    try
                    {
                        foreach (NetTcpBindingElement binding in section.NetTcpBinding.ConfiguredBindings)
                        {
                            if (binding.Name == tcpBindingName)
                            {
                                timeSpan[0] = binding.ReceiveTimeout;
                                timeSpan[1] = binding.SendTimeout;
                                break;
                            }
                        }
                    }
                    catch (Exception exp)
                    {
                        MessageBoxManager.Instance.Show(ownerForm, "Failed Getting Timeout Details " + exp.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                catch (ConfigurationErrorsException exp)
                {
                    MessageBoxManager.Instance.Show(ownerForm, "Failed getting configuration file: " + exp.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (ApplicationException exp)
            {
                MessageBoxManager.Instance.Show(ownerForm, exp.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return timeSpan;
        }

        
        /// <summary>
        /// Reads an integer appSetting from the configuration at ApplicationExePath. If the key
        /// lookup throws before TryParse runs, the value stays -1. If TryParse itself fails, it
        /// sets its out value to 0, so a stored value of "abc" returns 0, not -1. For example,
        /// "250" returns 250.
        /// </summary>
        public static int GetDelayTime(string delayString, Form ownerForm)
        {
            int delayValue = -1; //Default Delay time is -1           

            try
            {
                Configuration configuration = ConfigurationUtils.GetConfigurationFromFile(AppManager.ApplicationExePath);
                try
                {
                    AppSettingsSection section = configuration.AppSettings;
                    if (section == null)
                        throw new ApplicationException("Configuration file is not in the correct format: Could not find AppSettingsSection");

                    try
                    {
                        if (int.TryParse(section.Settings[delayString].Value, out delayValue))
                        {
                            return delayValue;
                        }
                    }
                    catch (Exception exp)
                    {
                        MessageBoxManager.Instance.Show(ownerForm, "Failed Getting Delay Details " + exp.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                catch (ConfigurationErrorsException exp)
                {
                    MessageBoxManager.Instance.Show(ownerForm, "Failed getting configuration file: " + exp.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (ApplicationException exp)
            {
                MessageBoxManager.Instance.Show(ownerForm, exp.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return delayValue;
        }

        /// <summary>
        /// Parses the LoggingLevel appSetting into LogLevel, ignoring case. Enum.Parse also accepts
        /// a numeric string, which is cast even if no named member has that value. Any caught
        /// failure falls through to LogLevel.Normal.
        /// </summary>
        public static LogLevel GetLoggingLevel(Form ownerForm)
        {
            try
            {
                Configuration configuration = ConfigurationUtils.GetConfigurationFromFile(AppManager.ApplicationExePath);
                try
                {
                    AppSettingsSection section = configuration.AppSettings;
                    if (section == null)
                        throw new ApplicationException("Configuration file is not in the correct format: Could not find AppSettingsSection");

                    try
                    {
                        return (LogLevel)Enum.Parse(typeof(LogLevel), section.Settings["LoggingLevel"].Value, true);
                    }
                    catch (Exception exp)
                    {
                        MessageBoxManager.Instance.Show(ownerForm, "Failed Getting Delay Details " + exp.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                catch (ConfigurationErrorsException exp)
                {
                    MessageBoxManager.Instance.Show(ownerForm, "Failed getting configuration file: " + exp.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (ApplicationException exp)
            {
                MessageBoxManager.Instance.Show(ownerForm, exp.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return LogLevel.Normal;
        }
        
        /// <summary>
        /// Splits a millisecond count into parts. For example, 125500 gives millisecond 500, second
        /// 125 % 60 = 5 and minute 2. Minutes are not wrapped into hours. A negative input gives
        /// negative parts, because the C# remainder keeps the sign of the dividend.
        /// </summary>
        public static void ConvertToMinuteSecondFormat(int value, out int minute, out int second, out int millisecond)
        {
            millisecond = value % 1000;
            second = (value / 1000) % 60;
            minute = value / 60000;
        }

        /// <summary>
        /// Inverse of ConvertToMinuteSecondFormat. For example, 2, 5 and 500 give (2*60 + 5)*1000 +
        /// 500 = 125500.
        /// </summary>
        public static decimal ConvertToMillisecond(decimal minute, decimal second, decimal millisecond)
        {
            return (((minute * 60) + second) * 1000) + millisecond;
        }

        /// <summary>
        /// Returns true, after showing an error, when either address is null or empty. A return of
        /// true therefore means the input must be rejected.
        /// </summary>
        public static bool IsAddressNullOrEmpty(string licensingAddress, string linkresolverAddress, Form ownerForm)
        {
            if (string.IsNullOrEmpty(licensingAddress) || string.IsNullOrEmpty(linkresolverAddress))
            {
                MessageBoxManager.Instance.Show(ownerForm, "Please enter new service address", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only the space character is tested, so tabs pass. Returns true, after showing an error,
        /// when the address must be rejected.
        /// </summary>
        public static bool CheckWhiteSpace(string newAddress, Form ownerForm)
        {
            if (newAddress.Contains(" "))
            {
                MessageBoxManager.Instance.Show(ownerForm, "The new server address name '" + newAddress + "' contains white space. The name may not contain white space.", MessageBoxButtons.OK, MessageBoxIcon.Error);               
                return true;
            }
            return false;
        }

        /// <summary>
        /// Commas are first turned into dots. The result is then tested with Double.TryParse under
        /// the current culture, so a plain number such as 12 is rejected with a message and returns
        /// true.
        /// </summary>
        public static bool CheckAddressForNumber(string serviceAddress, Form ownerForm)
        {
            serviceAddress = ReplaceCommaWithDot(serviceAddress);
            double result;
            if (Double.TryParse(serviceAddress, out result))
            {                
                MessageBoxManager.Instance.Show(ownerForm, "The new server address name '" + serviceAddress + "' is a number. The name may not be a number.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Opposite polarity to the other checks: this returns true when
        /// Validation.IsValidMachineName accepts the address after comma replacement, and false,
        /// after showing an error, when it does not.
        /// </summary>
        public static bool AddressIsValidMachineName(string address, Form ownerForm)
        {
            address = ReplaceCommaWithDot(address);
            if (!Validation.IsValidMachineName(address))
            {
                MessageBoxManager.Instance.Show(ownerForm, "The new server address name '" + address + "' contains characters which are not allowed. Characters which are not allowed include '`!@#$^&*()=+[]{}\\|;:' \",<>/ and ? ", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces every comma with a dot. For example, 10,0,0,5 becomes 10.0.0.5. An address
        /// without commas is returned unchanged.
        /// </summary>
        public static string ReplaceCommaWithDot(string address)
        {
            if(address.Contains (","))
                address = address.Replace(',', '.');
            return address;
        }
    }
}
