/*
 * Runs as a Windows Installer custom action that probes the local machine registry for an
 * installed Hummingbird DM product and records the result as installer session properties.
 * ActionDMIntegration wraps CheckDMVersion and turns any exception into a failed action.
 * CheckDMVersion checks three keys in a fixed order (PowerDocs, then DOCSFusion, then DM
 * Extensions). The first key that carries a CurrentVersion value decides whether DM5VERSION,
 * DM6VERSION or POWERDOCS is set, and only one of them is set per run; DMNULL is set instead when
 * nothing usable is found. Each outcome is logged through LogInstallMessage to the console and the
 * Windows event log.
 */
using System;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Diagnostics;

namespace Talnelio.Common.EcmDM5Exporter
{
    public static class CustomActionDMIntegration
    {

        /// <summary>
        /// Used as the event log source name for every entry that LogInstallMessage writes.
        /// </summary>
        const String InstallerName = "Talnelio Hummingbird DM Exporter Tool Setup";

        [CustomAction]
        public static ActionResult ActionDMIntegration(Session session)
        {

            // An exception from the registry probing, such as a CurrentVersion value that is not a
            // string failing the cast, is caught here and reported as ActionResult.Failure instead
            // of propagating out.
            try
            {
                CheckDMVersion(session);
            }
            catch (Exception)
            {
                return ActionResult.Failure;
            }

            return ActionResult.Success;

        }

        public static void CheckDMVersion(Session session)
        {

            // All three keys are opened read-only under HKEY_LOCAL_MACHINE. OpenSubKey returns
            // null for a missing key, and the checks below rely on that.
            RegistryKey softPD = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Hummingbird\PowerDocs");
            RegistryKey softDM6 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Hummingbird\DOCSFusion");
            RegistryKey softDM5 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Hummingbird\Hummingbird DM Extensions");

            // True only when none of the three keys exists. A key that exists but lacks
            // CurrentVersion falls through to the final else, which also sets DMNULL.
            if (softDM6 == null & softDM5 == null & softPD == null)
            {
                session["DMNULL"] = "1";
                LogInstallMessage(EventLogEntryType.Information, "DM Server or client not found: Normal system");
                return;
            }

            // softPD.ToString() yields the full key path, such as
            // HKEY_LOCAL_MACHINE\SOFTWARE\Hummingbird\PowerDocs, which Registry.GetValue needs.
            // The "NOT" default marks a missing CurrentVersion so the next key is tried. PowerDocs
            // wins over the other two keys when more than one is present.
            if (softPD != null && (string)Registry.GetValue(softPD.ToString(), "CurrentVersion", "NOT") != "NOT")
            {

                String pdfulversion = softPD.GetValue("CurrentVersion").ToString();

                // Only the leading character is tested. "5.1.0" sets DM5VERSION, while "4.0" or
                // "10.2" matches neither prefix and falls through to POWERDOCS.
                if (pdfulversion.StartsWith("5"))
                {
                    LogInstallMessage(EventLogEntryType.Information, "DM PowerDocs version is 5");
                    session["DM5VERSION"] = "5";
                    return;
                }

                if (pdfulversion.StartsWith("6"))
                {
                    LogInstallMessage(EventLogEntryType.Information, "DM PowerDocs version is 6");
                    session["DM6VERSION"] = "6";
                    return;
                }

                // Any version that starts with neither 5 nor 6 is treated as PowerDocs.
                session["POWERDOCS"] = "4";
                LogInstallMessage(EventLogEntryType.Information, "DM Server is PowerDocs");
                return;

            }
            else if (softDM6 != null && (string)Registry.GetValue(softDM6.ToString(), "CurrentVersion", "NOT") != "NOT")
            {

                String dmfulversion = softDM6.GetValue("CurrentVersion").ToString();

                if (dmfulversion.StartsWith("5"))
                {
                    LogInstallMessage(EventLogEntryType.Information, "DM Server version is 5");
                    session["DM5VERSION"] = "5";
                    return;
                }

                if (dmfulversion.StartsWith("6"))
                {
                    LogInstallMessage(EventLogEntryType.Information, "DM Server version is 6");
                    session["DM6VERSION"] = "6";
                    return;
                }

                session["POWERDOCS"] = "4";
                LogInstallMessage(EventLogEntryType.Information, "DM Server is PowerDocs");
                return;

            }
            else if (softDM5 != null && (string)Registry.GetValue(softDM5.ToString(), "CurrentVersion", "NOT") != "NOT")
            {

                String dmcfulversion = softDM5.GetValue("CurrentVersion").ToString();

                if (dmcfulversion.StartsWith("5"))
                {
                    LogInstallMessage(EventLogEntryType.Information, "DM Client version is 5");
                    session["DM5VERSION"] = "5";
                    return;
                }

                if (dmcfulversion.StartsWith("6"))
                {
                    LogInstallMessage(EventLogEntryType.Information, "DM Client version is 6");
                    session["DM6VERSION"] = "6";
                    return;
                }

                session["POWERDOCS"] = "4";
                LogInstallMessage(EventLogEntryType.Information, "DM Client is PowerDocs");
                return;

            }
            else
            {
                // Reached when at least one key exists but none of the existing keys has a
                // CurrentVersion value.
                session["DMNULL"] = "1";
                LogInstallMessage(EventLogEntryType.Information, "Default installion for DM5 version");
            }

        }

        /// <summary>
        /// Formats with string.Format, so a literal brace in format must be escaped. The message
        /// goes to the console first so it stays visible even if the event log write fails.
        /// </summary>
        private static void LogInstallMessage(EventLogEntryType logLevel, string format, params object[] args)
        {
            string message = string.Format(format, args);
            Console.WriteLine(message);
            try
            {
                // Writing the entry can throw, for example when the source is not registered and
                // cannot be created. The exception is only printed, so a logging problem does not
                // fail the custom action.
                EventLog.WriteEntry(InstallerName, message, logLevel);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

    }
}
