// Stand-in for Serilog.Settings.AppSettings: ReadFrom.AppSettings() applies the
// "serilog:minimum-level" key of the program's appSettings (Verbose, Debug, Information, Warning,
// Error or Fatal); other keys are not read.
using System;
using System.Configuration;
using Serilog.Configuration;
using Serilog.Events;

namespace Serilog
{
    public static class AppSettingsLoggerConfigurationExtensions
    {
        public static LoggerConfiguration AppSettings(this LoggerSettingsConfiguration settingConfiguration)
        {
            if (settingConfiguration == null) throw new ArgumentNullException(nameof(settingConfiguration));
            return settingConfiguration.Settings(new AppSettingsSettings());
        }

        class AppSettingsSettings : ILoggerSettings
        {
            public void Configure(LoggerConfiguration loggerConfiguration)
            {
                string level = ConfigurationManager.AppSettings["serilog:minimum-level"];
                LogEventLevel minimumLevel;
                if (!string.IsNullOrEmpty(level) && Enum.TryParse(level, true, out minimumLevel))
                    loggerConfiguration.MinimumLevel.Is(minimumLevel);
            }
        }
    }
}
