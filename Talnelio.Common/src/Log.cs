using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Text;
using System.Threading;
using System.Web.Services.Protocols;
using HtmlAgilityPack;
using Talnelio.Common.Sys;

// ReSharper disable CheckNamespace
namespace Talnelio.Common
{
	/// <summary>
	/// <para>Static logger class for different logging needs</para>
	/// <para>Implements static methods to allow to write to any device using any type</para>
	/// </summary>
	public static class Log
	{
		private const LogLevel DefaultLoggingLevel = LogLevel.Normal;
		public const LogDevice DefaultLogDevice = LogDevice.Debug;
		public const bool DefaultLoggingStackTrace = false;
		private const string DefaultLogName = "Global";
		private const string ExceptionsLogName = "Log";


		private const int MaxLinesInLog = 10000;
		private const int ApproxAverageByteforLine = 160;
		private const long MaxFileSizeBytes = 5 * 1024 * 1024; // 5Mb
		private const string ExceptionsLogFileName = "ExceptionsLog";
		public const int LogFileNameMaxLength = 40;
		public const int LogFileMaxSuffixLength = 20;

		private const string pGenericEntry = "//body";
		private const string pHeadEntry = "//head";

		private static readonly object padlock = new object();
		private static readonly object queueLock = new object();
		private static List<LogArgs> messages;
		private static EventHandler<LogArgs> logEntryAdded;
		private static LogLevel loggingLevel = DefaultLoggingLevel;
		private static bool loggingStackTrace;
		private static readonly Dictionary<string, LogDevice> logMap;
		private static readonly Dictionary<string, string> logFileMap;
		private static string currentLogsDir;
		private static readonly Dictionary<string, int> currentRecords; // key - log name, value - lines count 
		private static readonly Dictionary<string, string> fileByLogName;
		private static DateTime lastRecordsSizeCalculationEvent;
		private static readonly object[] noArgsToWriteLine = new object[0];

		static Log()
		{
			messages = new List<LogArgs>();
			logMap = new Dictionary<string, LogDevice>();
			logFileMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			currentRecords = new Dictionary<string, int>();
			fileByLogName = new Dictionary<string, string>();
			lastRecordsSizeCalculationEvent = DateTime.Today;
			// These mappings are registered before InitializeLog runs. While currentLogsDir is
			// null, InitFileLogRecordsCounting returns without reading disk; InitializeLog repeats
			// the count for every entry in logFileMap.
			SetSeparateLogFile(DefaultLogName, DefaultLogName);
			SetSeparateLogFile(ExceptionsLogName, ExceptionsLogName);
			SetSeparateLogFile(ExceptionsLogFileName, ExceptionsLogFileName);
		}

		/// <summary>
		/// Incident raised when log entry is added
		/// </summary>
		public static event EventHandler<LogArgs> LogEntryAdded
		{
			// Lock-free subscribe: the handler is combined with a snapshot and swapped in only if
			// the field still holds that snapshot, otherwise the loop retries. Concurrent add and
			// remove calls therefore do not lose each other's handlers.
			add
			{
				EventHandler<LogArgs> handler2;
				EventHandler<LogArgs> comparand;
				var current = logEntryAdded;
				do
				{
					comparand = current;
					handler2 = comparand + value;
					current = Interlocked.CompareExchange(ref logEntryAdded, handler2, comparand);
				} while (current != comparand);
			}
			// Same compare-and-swap retry loop as add, using Delegate.Remove.
			remove
			{
				EventHandler<LogArgs> handler2;
				EventHandler<LogArgs> comparand;
				var current = logEntryAdded;
				do
				{
					comparand = current;
					handler2 = (EventHandler<LogArgs>)Delegate.Remove(comparand, value);
					current = Interlocked.CompareExchange(ref logEntryAdded, handler2, comparand);
				} while (current != comparand);
			}
		}

		public static void InitializeLog(string defaultDir)
		{
			// Normalises the path to exactly one trailing backslash so it can be joined with file
			// names by plain concatenation.
			defaultDir = defaultDir != null ? (defaultDir.TrimEnd(StringSplits.BackSlash) + @"\") : null;
			currentLogsDir = defaultDir;
			// The maps are cleared under padlock, but InitFileLogRecordsCounting below takes a
			// different lock (currentRecords) to refill them.
			lock (padlock)
			{
				logMap.Clear();
				messages.Clear();
				currentRecords.Clear();
				fileByLogName.Clear();
			}
			// Rebuilds the line counts and suffixes from the files already on disk, so restarting
			// the same day continues the existing file instead of overwriting it.
			InitFileLogRecordsCounting(ExceptionsLogFileName);
			foreach (var item in logFileMap)
				InitFileLogRecordsCounting(item.Value);
		}

		/// <summary>
		/// Initializes the calculation of records and log file suffix for a log file
		/// </summary>
		private static void InitFileLogRecordsCounting(string logFile)
		{
			if (DefaultDir == null)
				return;

			// log file creation time is considered as the day when the number of records is calculated
			if (File.Exists(currentLogsDir + logFile + DateTime.Today.ToString("yyyy-MM-dd") + ".xhtml"))
			{
				// Creates a unique file name with a running total if the main log file is too large
				int idx = 1;
				string prefix = string.Empty, suffix = "";
				string fullFileName = currentLogsDir + logFile + DateTime.Today.ToString("yyyy-MM-dd");
				while (File.Exists(fullFileName + suffix + ".xhtml"))
				{
					// prefix trails one step behind suffix, so when the loop ends it names the
					// last file that exists. For example, with Global2024-01-01.xhtml and _2 on
					// disk, prefix becomes "_2" and suffix becomes "_3".
					prefix = suffix;
					idx++;
					suffix = "_" + idx;
				}

				var fi = new FileInfo(fullFileName + prefix + ".xhtml");
				lock (currentRecords)
				{
					// Estimates the line count from file size: a 1,600,000-byte file gives
					// 1,600,000 / 160 = 10,000 lines, which already reaches MaxLinesInLog, so the
					// next write rolls over. The cast to int happens before the division, so a
					// file past about 2 GB wraps to a negative count.
					currentRecords[logFile] = (int)fi.Length / ApproxAverageByteforLine;
					// No entry is stored when only the unsuffixed file exists, so CalcLogFileName
					// keeps writing to the base file.
					if (!string.IsNullOrEmpty(prefix))
						fileByLogName[logFile] = prefix;
				}
			}
		}

		/// <summary>
		/// Sets separate file for specific log name
		/// </summary>
		/// <param name="logName"></param>
		/// <param name="fileName"></param>
		public static void SetSeparateLogFile(string logName, string fileName)
		{
			// Long names are cut to LogFileNameMaxLength (40) characters, so two names sharing the
			// same first 40 characters map to the same file.
			if (fileName.Length > LogFileNameMaxLength)
				fileName = fileName.Substring(0, LogFileNameMaxLength);

			lock (logFileMap)
			{
				logFileMap[logName] = fileName;
			}
			InitFileLogRecordsCounting(fileName);
		}

		/// <summary>
		/// Calculates the file name for log according to the log name
		/// </summary>
		private static string CalcLogFileName(string logName, bool forcePrefixChange)
		{
			string logFile;
			// An unmapped log name falls back to ExceptionsLogFileName, so its entries share that
			// file.
			if (!logFileMap.TryGetValue(logName, out logFile))
				logFile = ExceptionsLogFileName;

			// whenever changing the date, the statistics and prefixes are resetting
			if (DateTime.Today > lastRecordsSizeCalculationEvent)
			{
				// Only the suffixes are cleared when the day changes. The line counts in
				// currentRecords carry over, so the first file of a new day starts from the
				// previous day's count.
				fileByLogName.Clear();
				lastRecordsSizeCalculationEvent = DateTime.Today;
			}

			string suffix;
			// A log file seen for the first time counts as one line already written.
			if (!currentRecords.ContainsKey(logFile))
				currentRecords[logFile] = 1;
			else
			{
				var records = currentRecords[logFile];
				if (records >= MaxLinesInLog || forcePrefixChange)
				{
					// creates a unique file name with a running total if the main log file is too large
					if (!fileByLogName.TryGetValue(logFile, out suffix))
						suffix = "_2";
					else
					{
						// increases the index if the suffix already exists 
						var idx = int.Parse(suffix.Substring(1)) + 1;
						suffix = suffix.Substring(0, 1) + idx;
					}
					fileByLogName[logFile] = suffix;
					currentRecords[logFile] = 1;
				}
				else
					currentRecords[logFile] = ++records;
			}

			// Creates the directory whenever it is missing, so the first write after DefaultDir
			// changes still succeeds.
			if (!Directory.Exists(currentLogsDir))
				Directory.CreateDirectory(currentLogsDir);
			if (!fileByLogName.TryGetValue(logFile, out suffix))
				suffix = string.Empty;
			// The path is the directory, the mapped file name, the date as yyyy-MM-dd, the
			// rollover suffix, then ".xhtml". For example, "C:\Logs\" + "Global" + "2024-01-01" +
			// "" + ".xhtml".
			return currentLogsDir + logFile + DateTime.Today.ToString("yyyy-MM-dd") + suffix + ".xhtml";
		}

		/// <summary>
		/// Sets device for selected logger
		/// </summary>
		public static void SetDevice(string logName, LogDevice device)
		{
			SetDevice(logName, device, null);
		}

		/// <summary>
		/// Sets device for selected logger
		/// </summary>
		public static void SetDevice(string logName, LogDevice device, string deviceDesc)
		{
			// The name is used as a dictionary key, so null is rejected here.
			if (logName == null)
				throw new ArgumentNullException(@"logName");

			lock (logMap)
			{
				// Remove then Add makes the call an overwrite, so repeated calls for the same name
				// are allowed.
				if (logMap.ContainsKey(logName))
				{
					logMap.Remove(logName);
				}

				logMap.Add(logName, device);
			}
		}

		public static void WriteStatLine(string text, params object[] args)
		{
			if (!logFileMap.ContainsKey("Stat"))
			{
				SetSeparateLogFile("Stat", "Stat");
			}
			WriteLine(LogLevel.Debug, "Stat", text, args);
		}

		public static void WriteLineToLogFile(string logFile, string text, params object[] args)
		{
			if (!logFileMap.ContainsKey(logFile))
			{
				SetSeparateLogFile(logFile, logFile);
			}
			WriteLine(LogLevel.Debug, logFile, text, args);
		}

		public static void WriteLine(object logNameObj, Exception ex)
		{
			var logName = GetNameByObj(logNameObj);
			WriteLine(LogLevel.Normal, logName, ex.Message, ex);
		}

		public static void WriteLine(string logName, Exception ex)
		{
			WriteLine(LogLevel.Normal, logName, ex.Message, ex);
		}

		public static void WriteLine(object logNameObj, string text, params object[] args)
		{
			var logName = GetNameByObj(logNameObj);
			WriteLine(LogLevel.Normal, logName, text, args);
		}

		public static void WriteLine(string logName, string text, params object[] args)
		{
			WriteLine(LogLevel.Normal, logName, text, args);
		}


		private static string GetNameByObj(object logNameObj)
		{
			return logNameObj != null ? ((logNameObj is Type) ? ((Type)logNameObj).Name : logNameObj.GetType().Name) : string.Empty;
		}

		public static void WriteLine(LogLevel logLevel, object logNameObj, string text, params object[] args)
		{
			var logName = GetNameByObj(logNameObj);
			WriteLine(logLevel, logName, text, args);
		}

		/// <summary>
		///   Writes line according to log level settings. 
		/// </summary>
		public static void WriteLine(LogLevel logLevel, string logName, string text, params object[] args)
		{
			// Execution priority:
			// 1. check configured log level
			// 2. check log level settings (this and global)
			// 3. if device was not specified, use File
			// 4. write to device

			if (loggingLevel == LogLevel.None)
				return;
			// A message is kept when its level is at or below the configured level.
			if (loggingLevel < logLevel)
				return;

			var time = HighResClock.Now;

			LogDevice dev;
			// For a log name with no device, the first call only sets DefaultDir when it is null,
			// and does not register the name. Later calls register it as File. Either way this
			// message goes to a file.
			if (!logMap.TryGetValue(logName, out dev))
			{
				if (DefaultDir == null)
					DefaultDir = Utils.GetExeFilePath() + @"\Logs\";
				else
					SetDevice(logName, LogDevice.File);
				dev = LogDevice.File;
			}

			var msg = new LogArgs
			{
				TimeStamp = time,
				Device = dev,
				Text = text,
				Args = args,
				Level = logLevel,
				Source = logName
			};

			try
			{
				StackTrace t;
				// The loop appends the name of every frame, including this method's own frame,
				// with no separator between them.
				if (LoggingStackTrace && (t = new StackTrace()) != null)
				{
					StringBuilder sb = new StringBuilder();
					for (int i = 0; i < t.FrameCount; i++)
					{
						MethodBase m = t.GetFrame(i).GetMethod();
						sb.Append(m.Name + "()");
					}
					msg.StackPath = sb.ToString();
				}
				else
					msg.StackPath = "";
			}
			catch
			{
				msg.StackPath = "";
			}
			msg.ThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId.ToString();

			// Subscribers run inside the queue lock and on the caller's thread. A slow or throwing
			// handler blocks other writers, and an exception from it reaches the caller after the
			// message has been queued.
			lock (queueLock)
			{
				messages.Add(msg);
				if (logEntryAdded != null)
					logEntryAdded(null, msg);
			}
		}

		internal static int QueuedMessagesCount
		{
			get
			{
				// Read without taking the lock, so the value is only a snapshot.
				return messages.Count;
			}
		}

		// Function that outputs the contents of the queue.
		internal static void ProcessQueue(object x)
		{
			Dictionary<LogArgs, bool> processedItems = new Dictionary<LogArgs, bool>();
			try
			{
				List<LogArgs> currMessages;

				// Lock the queue and then copy its contents to a local list.
				lock (queueLock)
				{
					currMessages = messages;
					messages = new List<LogArgs>();
				}

				try
				{
					// loop through categorized log files
					foreach (IList<LogArgs> itemList in SplitLogMesagesByDeviceAndLogName(currMessages).ValuesCollections)
					{
						// start new log file
						string fileName = string.Empty;
						string logPath = string.Empty;
						string exceptionsLogPath = string.Empty;
						string fileNameOverload = string.Empty;
						bool isNewLogFile = true;
						bool isFirstException = true;

						HtmlNodeCollection exceptionsAppend = new HtmlNodeCollection(HtmlNode.CreateNode(""));
						HtmlNodeCollection tableAppend = new HtmlNodeCollection(HtmlNode.CreateNode(""));
						int exceptionsLogContentLengthByteCount = 0;
						int tableLogContentLengthByteCount = 0;

						foreach (LogArgs item in itemList)
						{
							if (item.Device == LogDevice.File)
							{
								// if the path hasn't been instantiated
								if (isNewLogFile)
								{
									// The file is prepared once per group, on its first item. If
									// preparation fails, the rest of the group is skipped, and the
									// batch content collected so far is still committed after the
									// loop.
									if (!AddBoilerPlateToLogFile(item.Source, false, out logPath, out fileName))
										break;
								}

								// if the log file that is about to be written to exceeds the max allowed length then change to a new file
								if (!string.IsNullOrEmpty(fileName) && fileName.Length + exceptionsLogContentLengthByteCount > MaxFileSizeBytes)
								{
									// Pending entries are flushed into the current file before
									// switching, so they are not lost when the new file is
									// started.
									CommitOutput(ref fileName, logPath, ref exceptionsAppend, ref exceptionsLogContentLengthByteCount);

									if (!AddBoilerPlateToLogFile(item.Source, true, out logPath, out fileName))
										break;
								}

								try
								{
									bool hasExceptions = false;
									HtmlNode entryNode = CreateLogEntryNode(item, logPath, ref hasExceptions);

									// log items with exceptions are also referenced in the exceptions log
									if (hasExceptions)
									{
										// The exceptions file is prepared once per group, when the
										// first entry carrying an exception appears.
										if (isFirstException && !AddBoilerPlateToLogFile(ExceptionsLogName, false, out exceptionsLogPath, out fileNameOverload))
											break;

										tableAppend.Add(entryNode);
										tableLogContentLengthByteCount += entryNode.OuterLength;

										// if the exceptions log exceeds the max allowed length then change to a new file
										if (fileNameOverload.Length + tableLogContentLengthByteCount > MaxFileSizeBytes)
										{
											CommitOutput(ref fileNameOverload, exceptionsLogPath, ref tableAppend, ref tableLogContentLengthByteCount);
											if (!AddBoilerPlateToLogFile(ExceptionsLogName, true, out exceptionsLogPath, out fileNameOverload))
												break;
										}
										isFirstException = false;
									}

									// operation for standard log file append
									exceptionsAppend.Add(entryNode);
									exceptionsLogContentLengthByteCount += entryNode.OuterHtml.Length;
								}
								catch
								{
									// ignored
								}
							}
							else
								ProcessLogEntry(item);

							// Entries are marked as processed even if node creation failed, so the
							// fallback below does not write them a second time.
							processedItems[item] = true;
							isNewLogFile = false;
						}

						if (tableAppend.Count > 0)
						{
							CommitOutput(ref fileNameOverload, exceptionsLogPath, ref tableAppend, ref tableLogContentLengthByteCount);
						}
						if (!string.IsNullOrEmpty(logPath))
							CommitOutput(ref fileName, logPath, ref exceptionsAppend, ref exceptionsLogContentLengthByteCount);
					}
				}
				catch (Exception)
				{
					// If the batch write throws, the entries not yet reached are written one at a
					// time through ProcessLogEntry.
					foreach (var item in currMessages)
					{
						if (!processedItems.ContainsKey(item))
						{
							ProcessLogEntry(item);
						}
					}
				}

			}
			catch (Exception ex)
			{
				// The last-resort sink; the logger never rethrows into the timer or caller thread.
				Utils.WriteSafeLog("Log: exception: " + ex);
			}
		}

		private static void CommitOutput(ref string fileName, string logPath, ref HtmlNodeCollection exceptionsAppend, ref int exceptionsLogContentLengthByteCount)
		{
			lock (padlock)
			{
				HtmlDocument doc = new HtmlDocument();

				// load the current document content
				doc.LoadHtml(fileName);

				doc.DocumentNode.SelectSingleNode(pGenericEntry).AppendChildren(exceptionsAppend);
				// The caller's copy of the content is updated, so later size checks include what
				// was just written.
				fileName = doc.DocumentNode.OuterHtml;
				WriteFileSafe(logPath, doc.DocumentNode.OuterHtml);
				// The collection is reset after writing, so the same nodes are not appended again
				// by the next commit.
				exceptionsAppend = new HtmlNodeCollection(HtmlNode.CreateNode(""));
				exceptionsLogContentLengthByteCount = 0;
			}
		}

		private static Talnelio.Common.Collection.OneToListMap<string, LogArgs> SplitLogMesagesByDeviceAndLogName(List<LogArgs> entryList)
		{
			// organize log file messages into log file specific collections
			Talnelio.Common.Collection.OneToListMap<string, LogArgs> FilteredCategoraizedQueue = new Talnelio.Common.Collection.OneToListMap<string, LogArgs>();
			string key = string.Empty;
			// Locks the list itself, but the list has already been detached from the queue, so no
			// other writer holds it.
			lock (entryList)
			{
				for (int x = 0; x < entryList.Count; x++)
				{
					LogArgs item = entryList[x];
					key = item.Device.ToString() + "_" + item.Source;
					FilteredCategoraizedQueue.Add(key, item);
				}
			}
			return FilteredCategoraizedQueue;
		}


		// General refactored concept that commits log messages to output device
		private static void ProcessLogEntry(object logEntry)
		{
			try
			{
				LogArgs args = logEntry as LogArgs;
				if (args == null)
					return;

				LogArgs argsData = (LogArgs)logEntry;
				string text = argsData.Text;
				try
				{
					// With no args, Text is used unformatted, so braces in it do not throw. If
					// formatting fails, the raw text is kept.
					if ((argsData.Args != null) && (argsData.Args.Length != 0))
					{
						text = String.Format(argsData.Text, argsData.Args);
					}
				}
				catch { }
				// File entries format themselves inside CreateLogEntryNode, so the formatted text
				// computed here is used only by Console and Trace. Debug has no case and is
				// dropped on this path.
				switch (argsData.Device)
				{
					case LogDevice.File:
						WriteToFile(argsData);
						break;
					case LogDevice.Console:
						Console.WriteLine(text);
						break;
					case LogDevice.Trace:
						Trace.WriteLine(text);
						break;
					case LogDevice.Null:
						break;
				}
			}
			catch (Exception)
			{
				// ignored
			}
		}

		private static bool AddBoilerPlateToLogFile(string logName, bool forcePrefixChange, out string logPath, out string fileName)
		{
			// returns true if proceeding with file io operation false if abort
			lock (padlock)
			{
				fileName = string.Empty;

				// create a new doc
				HtmlDocument doc = new HtmlDocument();
				try
				{
					// This counts as one line toward rollover, whether or not an entry is written
					// afterward.
					logPath = CalcLogFileName(logName, forcePrefixChange);

					// if the file exists
					if (File.Exists(logPath))
					{
						// load the current document
						doc.Load(logPath);
					}
					// otherwise
					else
					{
						// this wont be proper xhml - w3 xhtml betta strict doesnt comply in our case since our logger class
						// is compartmentalised and designed for speed 
						StringWriter strWriter = noSaveLogDataHeaderCode();

						// load the strWriter into the doc;
						doc.LoadHtml(strWriter.ToString());

						// The head node is looked up by XPath. If it is missing, the
						// NullReferenceException is swallowed by the catch below and the file is
						// written without the stylesheet link.
						var node = doc.DocumentNode.SelectSingleNode(pHeadEntry);

						// since the stream headers wont be parse well from above - we do it here
						// and we add a css ref since the headers were not loaded from above stream
						try
						{
							node.ChildNodes.Append(HtmlNode.CreateNode(@"
</head>"));
							Assembly assembly = System.Reflection.Assembly.GetEntryAssembly();
							// The stylesheet path contains the entry assembly version, so each
							// version of the tool links to its own stylesheet folder.
							node.ChildNodes.Append(HtmlNode.CreateNode(@"<link rel=""stylesheet"" type=""text/css"" href=""Scripts/beating_logs_" + Utils.GetAssemblyVersion(assembly.GetName(), assembly) + @"/these_ARE_the_logs.css"" />"));
						}
						catch
						{
							// ignored
						}
					}

					fileName = doc.DocumentNode.OuterHtml;

					// if the entries node was not found then reload boilerplate into a new file
					if (doc.DocumentNode.SelectSingleNode(pGenericEntry) == null)
					{
						fileName = string.Empty;
						AddBoilerPlateToLogFile(logName, true, out logPath, out fileName);
					}

					// The file is rewritten even when it already existed, so an empty new log is
					// created on disk right away.
					WriteFileSafe(logPath, fileName);
				}
				catch
				{
					fileName = string.Empty;
					logPath = string.Empty;
					return false;
				}
				return true;
			}
		}

		private static bool IsExceptionsLogFile(string path)
		{
			// Only the part before the first underscore is compared. For example, "Log_3" counts
			// as the exceptions log.
			string name = Path.GetFileNameWithoutExtension(path);
			if (name.Contains("_"))
				name = name.Substring(0, name.IndexOf('_'));
			return name.Equals(ExceptionsLogName, StringComparison.OrdinalIgnoreCase);
		}

		private static void WriteFileSafe(string path, string content)
		{
			// All file writes share padlock, so a file is never written by two threads at once
			// within this process. IO errors are swallowed, so an entry can be lost silently.
			lock (padlock)
			{
				try
				{
					using (StreamWriter writer = new StreamWriter(path, false, Encoding.UTF8))
					{
						writer.Write(content);
					}
				}
				catch
				{
					// ignored
				}
			}
		}

		private static void AppendDataToLogfile(LogArgs argsData, string fileName, ref string logFileContent)
		{
			lock (padlock)
			{
				bool isExceptionsLog = IsExceptionsLogFile(fileName);
				bool hasExceptions = false;
				HtmlNode targetNode = CreateLogEntryNode(argsData, fileName, ref hasExceptions);
				// One exceptions-log entry is written for each Exception argument, so two
				// exceptions in one message give two identical copies.
				int exceptionsCount = argsData.Args == null ? 0 : argsData.Args.OfType<Exception>().Count();

				// append the entry to the current document content
				HtmlDocument doc = new HtmlDocument();
				doc.LoadHtml(logFileContent);
				doc.DocumentNode.SelectSingleNode(pGenericEntry).AppendChild(targetNode);
				logFileContent = doc.DocumentNode.OuterHtml;
				WriteFileSafe(fileName, doc.DocumentNode.OuterHtml);

				// log items with exceptions are also referenced in the exceptions log
				if (isExceptionsLog || exceptionsCount == 0)
					return;

				for (int i = 0; i < exceptionsCount; i++)
				{
					try
					{
						string itemPath = string.Empty;
						string fileNameOverload = string.Empty;
						if (!AddBoilerPlateToLogFile(ExceptionsLogName, false, out itemPath, out fileNameOverload))
							return;
						doc = new HtmlDocument();
						// The exceptions file is read again from disk on each pass, because
						// AddBoilerPlateToLogFile has just rewritten it.
						doc.Load(itemPath);
						doc.DocumentNode.SelectSingleNode(pGenericEntry).AppendChild(targetNode);
						WriteFileSafe(itemPath, doc.DocumentNode.OuterHtml);
					}
					catch (Exception ex)
					{
						Utils.WriteSafeLog("Log: exception: " + ex);
					}
				}
			}
		}

		private static void WriteToFile(LogArgs args)
		{
			// create/locate logfile destination
			string fileName = string.Empty;
			string itemPath = string.Empty;
			// This path prepares and rewrites the file for every single entry. It runs only as the
			// fallback for entries left unwritten after a batch error.
			if (!AddBoilerPlateToLogFile(args.Source, false, out itemPath, out fileName))
				return;

			// add the log entry
			AppendDataToLogfile(args, itemPath, ref fileName);
		}

		/// <summary>
		/// Builds one entry row as nested divs: time, level, source, message, first exception's
		/// error text and stack trace, and thread id. The reference flag is set to true whenever
		/// any argument is an Exception.
		/// </summary>
		private static HtmlNode CreateLogEntryNode(LogArgs argsData, string fileName, ref bool overrideExitLogCheck)
		{
			lock (padlock)
			{
				List<_dataTypeID> exceptions = new List<_dataTypeID>();
				StringWriter objStringWriter = new StringWriter();
				string messageText = string.Empty;

				using (HtmlTextWriter writer = new HtmlTextWriter(objStringWriter))
				{
					writer.RenderBeginTag("div");
					writer.RenderBeginTag("div");
					//---showTimeStamp;
					writer.Write(argsData.TimeStamp.ToString("HH:mm:ss.fff"));
					writer.RenderEndTag();

					writer.RenderBeginTag("div");
					//---showLogLevel
					writer.Write(argsData.Level.ToString());
					writer.RenderEndTag();

					writer.RenderBeginTag("div");
					//---showLogSource
					writer.Write(HttpUtility.HtmlEncode(argsData.Source ?? string.Empty));
					writer.RenderEndTag();

					//---showLogMessage
					try
					{
						ArrayList messageArgs = new ArrayList();
						if (argsData.Args != null)
						{
							for (int i = 0; i < argsData.Args.Length; i++)
							{
								// Exception arguments are taken out of the format arguments, so
								// the next argument moves down into the freed placeholder index.
								if (argsData.Args[i] is Exception)
								{
									overrideExitLogCheck = true;
									Exception objException = argsData.Args[i] as Exception;
									_dataTypeID currException = new _dataTypeID();

									if (argsData.Args[i] is TalnelioException)
									{
										currException.exceptionNo = ((TalnelioException)argsData.Args[i]).ErrorInfo?.ErrorCode.ToString();
										currException.dataMessage = ((TalnelioException)argsData.Args[i]).Message;
										messageText = objException.Message;
										currException.stackTrace = objException.StackTrace;
									}
									else if (argsData.Args[i] is SoapException)
									{
										if (((SoapException)argsData.Args[i]).Detail != null)
										{
											messageText = ((SoapException)argsData.Args[i]).Detail.InnerText;
											currException.dataMessage = messageText;
										}
										// If an earlier exception argument set messageText, this
										// check sees that text instead of this one's.
										if (messageText.Trim().Length == 0)
										{
											currException.dataMessage = objException.Message;
											messageText = objException.Message;
										}
										currException.stackTrace = objException.StackTrace;
									}
									else
									{
										currException.dataMessage = argsData.Args[i].GetType().Name + "::" + objException.Message;
										messageText = objException.Message;
										currException.stackTrace = objException.StackTrace;
									}
									exceptions.Add(currException);
								}
								else if (argsData.Args[i] is null)
								{
									messageArgs.Add("null");
								}
								else
								{
									messageArgs.Add(argsData.Args[i]);
								}
							}
						}

						// This will remove some oddlities in the main loginfo title 
						string modAlteredMessage = Regex.Replace(argsData.Text, @"\t|\n|\r", "");

						try
						{
							if (messageArgs.Count > 0)
							{
								// If the placeholder count does not match the remaining arguments,
								// formatting throws and the stripped raw text is written instead.
								modAlteredMessage = String.Format(argsData.Text, messageArgs.ToArray());
							}
						}
						catch (Exception ex)
						{
							Utils.WriteSafeLog("Log: exception: " + ex);
						}
						writer.RenderBeginTag("div");
						writer.Write(HttpUtility.HtmlEncode(modAlteredMessage.Trim()));
						writer.RenderEndTag();

						writer.RenderBeginTag("div");
						// Only the first exception's message and stack trace appear in the Error
						// column.
						writer.Write(exceptions.Count > 0 ? HttpUtility.HtmlEncode("Error " + exceptions[0].dataMessage + " --> " + exceptions[0].stackTrace) : string.Empty);
						writer.RenderEndTag();

						writer.AddAttribute("class", "thread-id");
						writer.RenderBeginTag("div");
						writer.Write(argsData.ThreadId);
						writer.RenderEndTag();

						writer.RenderEndTag();
					}
					catch (Exception ex)
					{
						Utils.WriteSafeLog("Log: exception: " + ex);
					}
				}

				// If the writer failed partway, the markup may be unbalanced, and HtmlAgilityPack
				// parses it as it stands.
				return HtmlNode.CreateNode(objStringWriter.ToString());
			}
		}

		/// <summary>
		/// Produces the skeleton for a new file: an empty head and a body containing only the
		/// header row, with no closing markup issues for entries appended later.
		/// </summary>
		private static StringWriter noSaveLogDataHeaderCode()
		{
			StringWriter objStringWriter = new StringWriter();
			using (HtmlTextWriter writer = new HtmlTextWriter(objStringWriter))
			{
				writer.RenderBeginTag("html");
				writer.RenderBeginTag("head");
				writer.RenderEndTag();

				writer.RenderBeginTag("body");
				writer.AddAttribute("id", "log-header");
				writer.RenderBeginTag("div");
				writer.RenderBeginTag("div");

				writer.RenderBeginTag("div");
				writer.Write("Time");
				writer.RenderEndTag();

				writer.RenderBeginTag("div");
				writer.Write("Level");
				writer.RenderEndTag();

				writer.RenderBeginTag("div");
				writer.Write("Source");
				writer.RenderEndTag();

				writer.RenderBeginTag("div");
				writer.Write("Message");
				writer.RenderEndTag();

				writer.RenderBeginTag("div");
				writer.Write("Error");
				writer.RenderEndTag();

				writer.AddAttribute("class", "thread-id");
				writer.RenderBeginTag("div");
				writer.Write("Thread");
				writer.RenderEndTag();

				writer.RenderEndTag();
				writer.RenderEndTag();
				writer.RenderEndTag();
				writer.RenderEndTag();
			}
			return objStringWriter;
		}

		public static void DeleteLogsHistory(int daysToKeepLogHistory)
		{
			if (daysToKeepLogHistory <= 0)
				return;
			var d = new DirectoryInfo(currentLogsDir);
			if (!d.Exists)
				return;

			// delete xhtml files older then DaysToKeepLogHistory days
			// Find the appropriate files.

			var files = d.GetFiles("Log*.xhtml");
			// Only names starting with "Log" or "ExceptionsLog" match. File age is taken from
			// the creation time, not from the date in the name.
			for (var i = 0; i < files.Length; i++)
			{
				var fi = files[i];
				try
				{
					var creationDate = fi.CreationTime;
					// Files created exactly daysToKeepLogHistory days before today are kept; only
					// older ones are deleted.
					if (creationDate.AddDays(daysToKeepLogHistory) < DateTime.Today)
						File.Delete(fi.FullName);
				}
				catch
				{
					// ignored
				}
			}
			files = d.GetFiles("ExceptionsLog*.xhtml");
			for (var i = 0; i < files.Length; i++)
			{
				var fi = files[i];
				try
				{
					var creationDate = fi.CreationTime;
					if (creationDate.AddDays(daysToKeepLogHistory) < DateTime.Today)
						File.Delete(fi.FullName);
				}
				catch
				{
					// ignored
				}
			}

		}

		public static void DeleteAllLogs()
		{
			lock (padlock)
			{

				// Throws ArgumentNullException when no directory has been set, and
				// DirectoryNotFoundException from GetFiles when the directory is missing.
				var d = new DirectoryInfo(currentLogsDir);
				// Find the appropriate files.
				var files = d.GetFiles("Log*.xhtml");
				for (var i = 0; i < files.Length; i++)
				{
					var fi = files[i];
					try
					{
						File.Delete(fi.FullName);
					}
					catch
					{
						// ignored
					}
				}
				files = d.GetFiles("ExceptionsLog*.xhtml");
				for (var i = 0; i < files.Length; i++)
				{
					var fi = files[i];
					try
					{
						File.Delete(fi.FullName);
					}
					catch
					{
						// ignored
					}
				}
			}
		}

		/// <summary>
		/// Current default directory for log files output
		/// </summary>
		public static string DefaultDir
		{
			get { return currentLogsDir; }
			// Throws NullReferenceException on null. Otherwise it appends exactly one trailing
			// backslash, the same as InitializeLog does.
			set { currentLogsDir = value.TrimEnd(StringSplits.BackSlash) + @"\"; }
		}

		/// <summary>
		/// Main logging level
		/// </summary>
		public static LogLevel LoggingLevel
		{
			get { return loggingLevel; }
			set { loggingLevel = value; }
		}

		/// <summary>
		/// Check to enable\disable stack tracing in logs 
		/// </summary>
		public static bool LoggingStackTrace
		{
			get { return loggingStackTrace; }
			set { loggingStackTrace = value; }
		}

		// ===========================================================================

		/// <summary>
		/// Logs run-time information indepedantly of loggingLevel settings.
		/// </summary>
		/// <param name="logName">Log name</param>
		/// <param name="text">Message in plain text or with string pattern parameters</param>
		/// <param name="args">Pattern parameters as an array of values</param>
		public static void Diagnostics(string logName, string text, params object[] args)
		{
			// Uses LogLevel.None so the message passes every level threshold except the one that
			// turns logging off.
			WriteLine(LogLevel.None, logName, text, args);
		}

		/// <summary>
		/// Logs run-time information indepedantly of loggingLevel settings.
		/// Uses <see cref="DefaultLogName"/> log name.
		/// </summary>
		/// <param name="text">Message in plain text or with string pattern parameters</param>
		/// <param name="args">Pattern parameters as an array of values</param>
		public static void Diagnostics(string text, params object[] args)
		{
			Diagnostics(DefaultLogName, text, args);
		}

		/// <summary>
		/// Logs debug information, but only when the logging level is set to <see cref="LogLevel.Debug"/>
		/// </summary>
		/// <param name="logName">Log name</param>
		/// <param name="text">Message in plain text or with string pattern parameters</param>
		/// <remarks>Wrapper method for <see cref="WriteLine(LogLevel, string, string, object[])"/></remarks>
		public static void DebugWrite(string logName, string text)
		{
			WriteLine(LogLevel.Debug, logName, text, noArgsToWriteLine);
		}

		/// <summary>
		/// Logs debug information, but only when the logging level is set to <see cref="LogLevel.Debug"/>
		/// </summary>
		/// <param name="propertyValue">The property value that is the expected message string</param>
		/// <param name="logName">Log name</param>
		/// <param name="text">Message in plain text or with string pattern parameters</param>
		/// <remarks>Wrapper method for <see cref="WriteLine(LogLevel, string, string, object[])"/></remarks>
		public static void DebugWrite<T>(string logName, string text, T propertyValue)
		{
			WriteLine(LogLevel.Debug, logName, text, new object[] { propertyValue });
		}

		/// <summary>
		/// Logs debug information, but only when the logging level is set to <see cref="LogLevel.Debug"/>
		/// </summary>
		/// <param name="propertyValue0">The property value that is the expected message string</param>
		/// <param name="propertyValue1">The property value that is the expected message string</param>
		/// <param name="logName">Log name</param>
		/// <param name="text">Message in plain text or with string pattern parameters</param>
		/// <remarks>Wrapper method for <see cref="WriteLine(LogLevel, string, string, object[])"/></remarks>
		public static void DebugWrite<T0, T1>(string logName, string text, T0 propertyValue0, T1 propertyValue1)
		{
			WriteLine(LogLevel.Debug, logName, text, new object[] { propertyValue0, propertyValue1 });
		}

		/// <summary>
		/// Logs debug information, but only when the logging level is set to <see cref="LogLevel.Debug"/>
		/// </summary>
		/// <param name="propertyValue0">The property value that is the expected message string</param>
		/// <param name="propertyValue1">The property value that is the expected message string</param>
		/// <param name="propertyValue2">The property value that is the expected message string</param>
		/// <param name="logName">Log name</param>
		/// <param name="text">Message in plain text or with string pattern parameters</param>
		/// <remarks>Wrapper method for <see cref="WriteLine(LogLevel, string, string, object[])"/></remarks>
		public static void DebugWrite<T0, T1, T2>(string logName, string text, T0 propertyValue0, T1 propertyValue1, T2 propertyValue2)
		{
			WriteLine(LogLevel.Debug, logName, text, new object[] { propertyValue0, propertyValue1, propertyValue2 });
		}

		/// <summary>
		/// Logs debug information, but only when the logging level is set to <see cref="LogLevel.Debug"/>
		/// </summary>
		/// <param name="logNameObj">Log name derived from the type of some object</param>
		/// <param name="text">Message in plain text or with string pattern parameters</param>
		/// <remarks>Wrapper method for <see cref="WriteLine(LogLevel, string, string, object[])"/></remarks>
		public static void DebugWrite(object logNameObj, string text)
		{
			WriteLine(LogLevel.Debug, logNameObj, text, noArgsToWriteLine);
		}

		/// <summary>
		/// Logs debug information, but only when the logging level is set to <see cref="LogLevel.Debug"/>
		/// </summary>
		/// <param name="propertyValue">The property value that is the expected message string</param>
		/// <param name="logNameObj">Log name derived from the type of some object</param>
		/// <param name="text">Message in plain text or with string pattern parameters</param>
		/// <remarks>Wrapper method for <see cref="WriteLine(LogLevel, string, string, object[])"/></remarks>
		public static void DebugWrite<T>(object logNameObj, string text, T propertyValue)
		{
			WriteLine(LogLevel.Debug, logNameObj, text, new object[] { propertyValue });
		}

		/// <summary>
		/// Logs debug information, but only when the logging level is set to <see cref="LogLevel.Debug"/>
		/// </summary>
		/// <param name="propertyValue0">The property value that is the expected message string</param>
		/// <param name="propertyValue1">The property value that is the expected message string</param>
		/// <param name="logNameObj">Log name derived from the type of some object</param>
		/// <param name="text">Message in plain text or with string pattern parameters</param>
		/// <remarks>Wrapper method for <see cref="WriteLine(LogLevel, string, string, object[])"/></remarks>
		public static void DebugWrite<T0, T1>(object logNameObj, string text, T0 propertyValue0, T1 propertyValue1)
		{
			WriteLine(LogLevel.Debug, logNameObj, text, new object[] { propertyValue0, propertyValue1 });
		}

		/// <summary>
		/// Logs debug information, but only when the logging level is set to <see cref="LogLevel.Debug"/>
		/// </summary>
		/// <param name="propertyValue0">The property value that is the expected message string</param>
		/// <param name="propertyValue1">The property value that is the expected message string</param>
		/// <param name="propertyValue2">The property value that is the expected message string</param>
		/// <param name="logNameObj">Log name derived from the type of some object</param>
		/// <param name="text">Message in plain text or with string pattern parameters</param>
		/// <remarks>Wrapper method for <see cref="WriteLine(LogLevel, string, string, object[])"/></remarks>
		public static void DebugWrite<T0, T1, T2>(object logNameObj, string text, T0 propertyValue0, T1 propertyValue1, T2 propertyValue2)
		{
			WriteLine(LogLevel.Debug, logNameObj, text, new object[] { propertyValue0, propertyValue1, propertyValue2 });
		}

		/// <summary>
		/// Logs debug information, but only when the logging level is set to <see cref="LogLevel.Debug"/>
		/// </summary>
		/// <param name="text">Message in plain text or with string pattern parameters</param>
		/// <param name="args">Pattern parameters as an array of values</param>
		/// <remarks>Wrapper method for <see cref="WriteLine(LogLevel, string, string, object[])"/></remarks>
		public static void DebugWrite(string text, params object[] args)
		{
			WriteLine(LogLevel.Debug, DefaultLogName, text, args);
		}

		/// <summary>
		/// Logs debug information about exception
		/// </summary>
		/// <param name="logName">Log name</param>
		/// <param name="ex">Exception object</param>
		/// <param name="text">Message</param>
		public static void DebugWrite(string logName, Exception ex, string text)
		{
			WriteLine(LogLevel.Debug, logName, text, ex);
		}

		/// <summary>
		/// Logs debug information about exception
		/// </summary>
		/// <param name="logNameObj">Log name derived from the type of some object</param>
		/// <param name="ex">Exception object</param>
		/// <param name="text">Message</param>
		public static void DebugWrite(object logNameObj, Exception ex, string text)
		{
			WriteLine(LogLevel.Debug, logNameObj, text, ex);
		}

		/// <summary>
		/// Logs debug information about exception
		/// uses default log name
		/// </summary>
		/// <param name="ex">Exception object</param>
		/// <param name="text">Message</param>
		public static void DebugWrite(Exception ex, string text)
		{
			WriteLine(LogLevel.Debug, DefaultLogName, text, ex);
		}

		/// <summary>
		/// Holds the error code, message and stack trace taken from one exception argument.
		/// exceptionNo is filled only for TalnelioException.
		/// </summary>
		struct _dataTypeID
		{
			public string stackTrace;
			public string dataMessage;
			public string exceptionNo;

		}
	}
}
