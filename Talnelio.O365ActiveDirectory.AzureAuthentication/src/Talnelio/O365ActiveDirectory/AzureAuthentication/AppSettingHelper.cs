/*
 * Reads the appSettings section of TalnelioDeployer.Settings.config, kept under Talnelio\Logs in
 * the machine's common application data folder rather than the running program's own configuration
 * file. The file is opened as a mapped exe configuration. Each call, including each Key lookup,
 * opens the file again.
 */
using System;
using System.Configuration;

namespace Talnelio.O365ActiveDirectory.AzureAuthentication
{
    public class AppSettingHelper
    {
        public static AppSettingsSection AppSettingsSection()
        {
            try
            {
                string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Talnelio", "Logs", "TalnelioDeployer.Settings.config");
                ExeConfigurationFileMap configFile = new ExeConfigurationFileMap();
                configFile.ExeConfigFilename = path;

                System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(configFile, ConfigurationUserLevel.None);
                return config.GetSection("appSettings") as AppSettingsSection;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// One value of that section; null when the key is missing.
        /// </summary>
        public static string Key(string name)
        {
            // The Settings indexer gives null for an absent key, which is why the value is read
            // only after the null check.
            KeyValueConfigurationElement setting = AppSettingsSection().Settings[name];
            return setting == null ? null : setting.Value;
        }
    }
}
