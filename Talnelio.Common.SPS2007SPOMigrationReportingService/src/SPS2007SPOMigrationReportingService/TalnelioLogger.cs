/*
 * Provides one shared logger object for the data-store layer that forwards each Error, Information
 * and Warning call, with or without an exception, to the static Log.LogData at the matching level.
 * The instance is created on the first read of Instance and reused afterwards. The private
 * constructor prevents other code from creating more instances.
 */
using System;

namespace Talnelio.Common.SPS2007SPOMigrationReportingService
{
    public class TalnelioLogger : SPOMigration.DataStore.ITalnelioLogger
    {
        private static TalnelioLogger _instance;

        public static TalnelioLogger Instance
        {
            get
            {
                // The null check creates the logger only on the first access. Every later read
                // returns that same object.
                if (_instance == null)
                {
                   _instance = new TalnelioLogger();
                }
                return _instance;
            }
        }

        private TalnelioLogger()
        {
        }

        /// <summary>
        /// The message format and arguments pass through unchanged, so placeholders are filled in
        /// by Log.LogData rather than here.
        /// </summary>
        public void Error(string messageFormat, params object[] args)
        {
            Talnelio.SPOMigration.Common.Logging.Log.LogData(Talnelio.SPOMigration.Common.Logging.LogLevel.Error, messageFormat, args);
        }

        /// <summary>
        /// The exception overloads hand the exception to Log.LogData as its own argument, so it is
        /// not merged into the message arguments.
        /// </summary>
        public void Error(Exception ex, string messageFormat, params object[] args)
        {
            Talnelio.SPOMigration.Common.Logging.Log.LogData(Talnelio.SPOMigration.Common.Logging.LogLevel.Error, ex, messageFormat, args);
        }

        public void Information(string messageFormat, params object[] args)
        {
            Talnelio.SPOMigration.Common.Logging.Log.LogData(Talnelio.SPOMigration.Common.Logging.LogLevel.Information, messageFormat, args);
        }

        public void Information(Exception ex, string messageFormat, params object[] args)
        {
            Talnelio.SPOMigration.Common.Logging.Log.LogData(Talnelio.SPOMigration.Common.Logging.LogLevel.Information, ex, messageFormat, args);
        }

        public void Warning(string messageFormat, params object[] args)
        {
            Talnelio.SPOMigration.Common.Logging.Log.LogData(Talnelio.SPOMigration.Common.Logging.LogLevel.Warning, messageFormat, args);
        }

        public void Warning(Exception ex, string messageFormat, params object[] args)
        {
            Talnelio.SPOMigration.Common.Logging.Log.LogData(Talnelio.SPOMigration.Common.Logging.LogLevel.Warning, ex, messageFormat, args);
        }
    }
}
