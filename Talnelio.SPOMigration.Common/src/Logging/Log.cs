using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;


namespace Talnelio.SPOMigration.Common.Logging
{
    /// <summary>
    /// This class is a helper class and acts as a wrapper around Enterprise Library's
    /// Logging Application block.
    /// </summary>
    public class Log
    {
        #region Private Variables
        /// <summary>
        /// Created lazily on the first write and kept for the lifetime of the process;
        /// EnsureLogWriter takes no lock, so concurrent first calls may each build a writer.
        /// </summary>
        private static LogWriter logWriter;
        #endregion

        #region Private Methods
        private static void EnsureLogWriter()
        {
            if (logWriter != null)
                return;

            // The file name is relative, so the configuration is looked up from the process's
            // current directory.
            IConfigurationSource configurationSource = new FileConfigurationSource("logging.config");
            var loggingSettings = LoggingSettings.GetLoggingSettings(configurationSource);
            var traceListeners = loggingSettings.TraceListeners;

                // DirectoryPath returns an empty string when the shared folders could not be
                // created; log files then go next to the executing assembly instead.
                var logDirectory = DirectoryPath;
                if (!string.IsNullOrEmpty(logDirectory))
                {
                    if (!Directory.Exists(logDirectory))
                    {
                        Directory.CreateDirectory(logDirectory);
                    }
                }
                else
                    logDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);//-V3008

                // Only XML, flat-file and rolling flat-file listeners have their configured file
                // name rebased onto the log directory; other listener types keep their settings. A
                // file name of "trace.log" becomes the log directory combined with "trace.log".
                foreach (TraceListenerData listener in traceListeners)
                {
                    var xmlListener = listener as XmlTraceListenerData;
                    var flatFileListener = listener as FlatFileTraceListenerData;
                    var rollingFlatFileListener = listener as RollingFlatFileTraceListenerData;
                    if (xmlListener != null)
                        xmlListener.FileName = Path.Combine(logDirectory, xmlListener.FileName);
                    else if (flatFileListener != null)
                        flatFileListener.FileName = Path.Combine(logDirectory, flatFileListener.FileName);
                    else if (rollingFlatFileListener != null)
                        rollingFlatFileListener.FileName = Path.Combine(logDirectory, rollingFlatFileListener.FileName);
                }
            var logWriterFactory = new LogWriterFactory(configurationSource);
            logWriter = logWriterFactory.Create();
        }

        /// <summary>
        /// Gets the logger directory path for the file based log targets.
        /// </summary>
        /// <value>
        /// The logger directory path.
        /// </value>
        private static string DirectoryPath
        {
            get
            {
                try
                {
                    // The folder chain built below is CommonApplicationData, then TalneLio, then
                    // Logs, then Entlib_logger.
                    var path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    if (string.IsNullOrEmpty(path))
                        return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);//-V3008

                    var dirPath = Path.Combine(path, "TalneLio");
                    if (!Directory.Exists(dirPath))
                        Directory.CreateDirectory(dirPath);

                    var loggerDir = Path.Combine(dirPath, "Logs");
                    if (!Directory.Exists(loggerDir))
                        Directory.CreateDirectory(loggerDir);

                    var loggerPath = Path.Combine(loggerDir, "Entlib_logger");
                    if (!Directory.Exists(loggerPath))
                        Directory.CreateDirectory(loggerPath);

                    return loggerPath;
                }
                catch (Exception)
                {
                }
                // Reached when any folder lookup or creation failed, for example through lack of
                // permission; callers treat the empty string as a signal to fall back.
                return string.Empty;
            }
        }

        #endregion

        #region LogError(s)
        /// <summary>
        /// Logs the error.
        /// </summary>
        /// <param name="exception">The objException.</param>
        public static void LogError(Exception exception)
        {
            LogError(exception, string.Empty);
        }
        /// <summary>
        /// Logs Error message format.
        /// </summary>
        /// <param name="objException">The objException.</param>
        /// <param name="messageFormat">The message Format.</param>
        /// <param name="args">The arguments.</param>
        public static void LogError(Exception objException, string messageFormat, params object[] args)
        {
            // messageFormat and args must satisfy string.Format; a null format or a placeholder
            // index beyond args throws before anything is logged.
            LogError(objException, string.Format(messageFormat, args));
        }
        /// <summary>
        /// Logs Error message format.
        /// </summary>
        /// <param name="objException">The objException.</param>
        /// <param name="additionalInfo">The additional info.</param>
        public static void LogError(Exception objException, string additionalInfo)
        {
            // Null becomes empty so that the AdditionalInformation element is always written with
            // some value.
            if (string.IsNullOrEmpty(additionalInfo))
                additionalInfo = string.Empty;

            // objException must not be null; its members are read when the message is built.
            string sMessage = BuildExceptionMessage(objException, additionalInfo);
            // The outer exception is logged first, then each inner exception as its own entry,
            // from outermost to innermost, each repeating additionalInfo. A chain of three
            // exceptions yields three entries.
            LogData(LogLevel.Error, sMessage);
            var innerException = objException.InnerException;
            while (innerException != null)
            {
                sMessage = BuildExceptionMessage(innerException, additionalInfo);
                LogData(LogLevel.Error, sMessage);
                innerException = innerException.InnerException;
            }
        }

        #endregion LogError(s)

        #region LogData(s)

        /// <summary>
        /// Log data with specific log level and formatted message
        /// </summary>
        /// <param name="logLevel">LogLevel of the message to be logged</param>
        /// <param name="messageFormat">Message format</param>
        /// <param name="args">The args.</param>
        public static void LogData(LogLevel logLevel, string messageFormat, params object[] args)
        {
            LogData(logLevel, string.Format(messageFormat, args));
        }

        /// <summary>
        /// Log data with specific log level and message
        /// </summary>
        /// <param name="logLevel">LogLevel of the message to be logged</param>
        /// <param name="message">Message to be logged</param>
        public static void LogData(LogLevel logLevel, string message)
        {
            EnsureLogWriter();//-V1048
            var logEntry = new LogEntry
            {
                Message = message,
                Severity = (TraceEventType)logLevel,
                TimeStamp = DateTime.Now
            };
            logWriter.Write(logEntry);
        }
        #endregion

        #region LogError(s) With Log Level
        /// <summary>
        /// Logs specific log level and formatted message.
        /// </summary>
        /// <param name="logLevel">LogLevel of the message to be logged</param>
        /// <param name="objException">The objException.</param>
        /// <param name="messageFormat">The message Format.</param>
        /// <param name="args">The arguments.</param>
        public static void LogData(LogLevel logLevel, Exception objException, string messageFormat, params object[] args)
        {
            LogData(logLevel, objException, string.Format(messageFormat, args));
        }

        /// <summary>
        /// Logs specific log level and message.
        /// </summary>
        /// <param name="logLevel">LogLevel of the message to be logged</param>
        /// <param name="objException">The objException.</param>
        /// <param name="additionalInfo">The additional info.</param>
        public static void LogData(LogLevel logLevel, Exception objException, string additionalInfo)
        {
            // Same handling as LogError, but every entry in the chain uses the caller's level
            // instead of Error.
            if (string.IsNullOrEmpty(additionalInfo))
                additionalInfo = string.Empty;

            string sMessage = BuildExceptionMessage(objException, additionalInfo);
            LogData(logLevel, sMessage);
            var innerException = objException.InnerException;
            while (innerException != null)
            {
                sMessage = BuildExceptionMessage(innerException, additionalInfo);
                LogData(logLevel, sMessage);
                innerException = innerException.InnerException;
            }
        }

        private static string BuildExceptionMessage(Exception exception, string additionalInfo)
        {
            StringBuilder sbMessage = new StringBuilder();
            // Fragment conformance allows several sibling elements without a single root element;
            // each element is indented with a tab.
            var xSettings = new XmlWriterSettings { Indent = true, IndentChars = "\t", ConformanceLevel = ConformanceLevel.Fragment };
            using (StringWriter sWriter = new StringWriter(sbMessage))
            {
                using (var xWriter = XmlWriter.Create(sWriter, xSettings))
                {
                    xWriter.WriteElementString("Exception", string.Format("Exception [{0}] handled", exception.GetType().AssemblyQualifiedName));
                    xWriter.WriteElementString("Message", exception.Message);
                    xWriter.WriteElementString("ErrorInSource", exception.Source);
                    xWriter.WriteElementString("StackTrace", exception.StackTrace);
                    xWriter.WriteElementString("AdditionalInformation", additionalInfo);
                    // Flushed before the builder is read below, so all written elements are
                    // included in the returned text.
                    xWriter.Flush();
                    xWriter.Close();
                }
                sWriter.Flush();
                sWriter.Close();
            }
            return sbMessage.ToString();
        }
        #endregion LogError(s) With Log Level
    }
}
