/*
 * Writes log entries through an Enterprise Library LogWriter that is built lazily from
 * "Logging.config" on the first write. Before the writer is created, the file names of the XML,
 * flat-file and rolling flat-file trace listeners are rebased onto a logs folder under the common
 * application data directory. If that folder can't be made, they are rebased onto the executing
 * assembly's directory. Every public method ends up in LogData(LogLevel, string), which starts the
 * logger and writes one entry. Exceptions are written as tab-indented XML fragments, one entry for
 * the exception and one for each inner exception.
 */
using System.Reflection;
using System.Diagnostics;
using System;
using System.Text;
using Talnelio.LinkResolver.Common.Logging;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;

namespace Talnelio.LinkResolver.Common.Logging
{
    public class Log
    {
        /// <summary>
        /// Shared by all callers; stays null until the first LogData call, and InitLogger returns
        /// early once it is set.
        /// </summary>
        private static Microsoft.Practices.EnterpriseLibrary.Logging.LogWriter _logWriter = null;

        private static void InitLogger()
        {
            if (_logWriter != null)
            {
                return;
            }


            //Logger configuration have an issue that the Logging.config file.
            //is getting copied to the root location of the executing assemply.
            //in IIS this means that the logging.config is getting copied to the system32 
            //folder - where we don't ant to place files - this also means that in case multiple 
            //servers are working against same target we cannot differentiate between them.

            //Therefore the file names of the configured trace listeners are
            //rebased onto the logging folder programtically

            IConfigurationSource configurationSource = new FileConfigurationSource("Logging.config");
            LoggingSettings settings = LoggingSettings.GetLoggingSettings(configurationSource);

            string logFolder = LoggingFolder;

            if (!string.IsNullOrEmpty(logFolder) == true)
            {
                if (!Directory.Exists(logFolder))
                {
                    Directory.CreateDirectory(logFolder);
                }
            }
            else
            {
                // An empty LoggingFolder, whether from an exception or from a missing special
                // folder path, falls back to the directory of the executing assembly.
                logFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }

            // A relative name such as "trace.log" becomes "<logFolder>\trace.log"; Path.Combine
            // returns a rooted FileName unchanged, so absolute paths in the config are kept.
            foreach (TraceListenerData tlData in settings.TraceListeners)
            {
                XmlTraceListenerData listnerData = tlData as XmlTraceListenerData;
                FlatFileTraceListenerData flatFileData = tlData as FlatFileTraceListenerData;
                RollingFlatFileTraceListenerData rollingFFData = tlData as RollingFlatFileTraceListenerData;

                if (listnerData != null)
                {
                    listnerData.FileName = Path.Combine(logFolder, listnerData.FileName);
                }
                else if (flatFileData != null)
                {
                    flatFileData.FileName = Path.Combine(logFolder, flatFileData.FileName);
                }
                else if (rollingFFData != null)
                {
                    rollingFFData.FileName = Path.Combine(logFolder, rollingFFData.FileName);
                }
            }


            // The writer is built from the same configuration source whose listener settings were
            // just rebased, so these edits have to come before this call.
            _logWriter = new Microsoft.Practices.EnterpriseLibrary.Logging.LogWriterFactory(configurationSource).Create();
        }

        /// <summary>
        /// Builds CommonApplicationData\Talnelio\Talnelio Link Resolver\Logs and creates each level
        /// that is missing. Any exception along the way, for example from missing rights, is
        /// swallowed and gives an empty string.
        /// </summary>
        private static string LoggingFolder
        {
            get
            {
                try
                {
                    string pathTemplate = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                    if (string.IsNullOrEmpty(pathTemplate))
                    {
                        // An empty special-folder path falls back straight to the assembly
                        // directory instead of the empty string.
                        return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    }

                    string talnelioFolder,linkResolverFolder;

                    talnelioFolder=Path.Combine(pathTemplate, "Talnelio");
                    if (!Directory.Exists(talnelioFolder))
                    {
                        Directory.CreateDirectory(talnelioFolder);
                    }
                        
                    linkResolverFolder = Path.Combine(talnelioFolder, "Talnelio Link Resolver");
                    if (!Directory.Exists(linkResolverFolder))
                    {
                        Directory.CreateDirectory(linkResolverFolder);
                    }

                    string logsFolder = Path.Combine(linkResolverFolder, "Logs");
                    if( !Directory.Exists(logsFolder) )
                    {
                        Directory.CreateDirectory(logsFolder);
                    }

                    return logsFolder;
                }
                catch (Exception)
                {
                }

                return string.Empty;
            }

        }



        /// <summary>
        /// Log on error
        /// </summary>
        /// <param name="exception"></param>
        public static void LogError(Exception exception)
        {
            LogError(exception, string.Empty);
        }

        /// <summary>
        /// string.Format throws FormatException if messageFormat refers to more arguments than args
        /// holds.
        /// </summary>
        public static void LogError(Exception objException, string messageFormat, params object[] args)
        {
            LogError(objException, string.Format(messageFormat, args));
        }
        /// <summary>
        /// log a error to the log file
        /// </summary>
        /// <param name="objException"></param>
        public static void LogError(Exception objException, string additionalInfo)
        {
            // Null or empty additional info is written as "None", so the AdditionalInfo element
            // always has text.
            if (string.IsNullOrEmpty(additionalInfo))
            {
                additionalInfo = "None";
            }


            string message = GetMessage(objException, additionalInfo);
            Log.LogData(LogLevel.Error, message);

            //Loop through till are the inner exception are logged
            while (objException.InnerException != null)
            {

                message = GetMessage(objException.InnerException, additionalInfo);
                Log.LogData(LogLevel.Error, message);
                objException = objException.InnerException;
            }
        }

        /// <summary>
        /// Works like LogError(Exception, string), except that the outermost entry gets a fixed
        /// text prefix. The inner-exception entries don't get it.
        /// </summary>
        public static void LogError1(Exception objException, string additionalInfo)
        {
            if (String.IsNullOrEmpty(additionalInfo))
            {
                additionalInfo = "None";
            }


            string message = "Error occurred while executing the RegisterCommitDetails method !! " + GetMessage(objException, additionalInfo);
            Log.LogData(LogLevel.Error, message);

            //Loop through till are the inner exception are logged
            while (objException.InnerException != null)
            {

                message = GetMessage(objException.InnerException, additionalInfo);
                Log.LogData(LogLevel.Error, message);
                objException = objException.InnerException;
            }
        }

        /// <summary>
        /// Build an XML error message for the log file.
        /// </summary>
        /// <param name="objException"></param>
        /// <param name="additionalInfo"></param>
        private static string GetMessage(Exception objException, string additionalInfo)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // Fragment conformance lets the five sibling elements be written without a single root
            // element.
            System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings
            {
                Indent = true,
                IndentChars = "\t",
                ConformanceLevel = System.Xml.ConformanceLevel.Fragment
            };

            using (System.IO.StringWriter stringWriter = new System.IO.StringWriter(stringBuilder))
            {
                using (System.Xml.XmlWriter xmlWriter = XmlWriter.Create(stringWriter, settings))
                {

                    // The assembly-qualified type name makes the exception type unambiguous across
                    // assemblies.
                    xmlWriter.WriteElementString("Description", string.Format("An exception of type '{0}' was caught.", objException.GetType().AssemblyQualifiedName));
                    xmlWriter.WriteElementString("Message", objException.Message);
                    xmlWriter.WriteElementString("Source", objException.Source);
                    xmlWriter.WriteElementString("StackTrace", objException.StackTrace);

                    xmlWriter.WriteElementString("AdditionalInfo", additionalInfo);

                    xmlWriter.Flush();
                    xmlWriter.Close();

                    stringWriter.Flush();
                    stringWriter.Close();
                }
            }

            // The result is a sequence of elements such as <Description>, <Message>, <Source>,
            // <StackTrace> and <AdditionalInfo>, tab-indented, not a well-formed document.
            return stringBuilder.ToString();
        }


        /// <summary>
        /// Log Data - Overloaded function
        /// </summary>
        /// <param name="logLevel"></param>
        /// <param name="messageFormat"></param>
        /// <param name="args"></param>
        public static void LogData(LogLevel logLevel, string messageFormat, params object[] args)
        {
            LogData(logLevel, string.Format(messageFormat, args));
        }

        public static void LogData(LogLevel logLevel, string message)
        {
            // Makes sure _logWriter is created before the first write; later calls return at once.
            InitLogger();

            Microsoft.Practices.EnterpriseLibrary.Logging.LogEntry logEntry = new Microsoft.Practices.EnterpriseLibrary.Logging.LogEntry
            {
                Message = message,
                Severity = logLevel == LogLevel.Trace ? TraceEventType.Verbose : (TraceEventType)Enum.Parse(typeof(TraceEventType), logLevel.ToString()),
                TimeStamp = DateTime.Now
            };
            _logWriter.Write(logEntry);
        }

        /// <summary>
        /// Thin wrapper that writes at Information level with format arguments.
        /// </summary>
        public static void Information(string message, params object[] args)
        {
            LogData(LogLevel.Information, message, args);
        }

        /// <summary>
        /// Same as the formatted LogError overload, so inner exceptions are logged too.
        /// </summary>
        public static void Error(Exception ex, string message, params object[] args)
        {
            LogError(ex, message, args);
        }
    }
}
