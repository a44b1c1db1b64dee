/*
 * Opens a configuration file at a fixed path under the machine-wide common application data
 * folder, not the running program's own config file, and returns its appSettings section.
 */
using System;
using System.Configuration;
using System.IO;

namespace Talnelio.Common.CloudLicensingHelper
{
    public class AppSettingHelper
    {
        public static AppSettingsSection AppSettingsSection()
        {
            string filepath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Talnelio", "Deployer2007", "Deployer2007.exe.Config");
            ExeConfigurationFileMap configMap = new ExeConfigurationFileMap { ExeConfigFilename = filepath };
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(configMap, ConfigurationUserLevel.None);

            // The as-cast yields null instead of throwing when the section is missing or not an
            // AppSettingsSection.
            return config.GetSection("appSettings") as AppSettingsSection;
        }
    }
}
