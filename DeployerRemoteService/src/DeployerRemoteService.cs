/*
 * Runs a Windows service that hosts WCF endpoints for the service types listed in a configuration
 * section. When started interactively or off Windows, it runs a hidden tray form instead. Main
 * allows one process per assembly location through a named global mutex before it picks either
 * path. Starting goes from OnStart to StartInternal, which sets up the event log and the file log,
 * configures the IoC container, then opens one ServiceHost per configured type on its own thread.
 * Hosts whose types implement the two interfaces named in resources are kept in the two public
 * fields, so OnStop or a later start can close them.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration;
using System.ServiceProcess;
using System.ServiceModel;
using System.Reflection;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Globalization;
using Talnelio.Common.RemoteServiceHost.Configuration;
namespace Talnelio.Common.SPS2007Handler
{
	public class DeployerRemoteService : ServiceBase
	{
		/// <summary>
		/// Holds the host whose type implements the interface named by ISyncRemoteService; OnStop
		/// closes it and sets it back to null.
		/// </summary>
		public ServiceHost _serviceHost;
		/// <summary>
		/// Holds the host whose type implements the interface named by ISyncRemoteStreamingService,
		/// closed and cleared the same way.
		/// </summary>
		public ServiceHost _serviceHostStreaming;
		private EventLog eventLogService;
		/// <summary>
		/// Created anew on each start and disposed in OnStop, which then sets it to null.
		/// </summary>
		private LogApplicationContext lac;
		private static Mutex s_mutex;
		public static void Main(string[] args)
		{
			bool createdNew = false;
			// The name comes from the assembly's escaped code base, so copies run from different
			// paths get different mutexes, while the Global prefix makes one copy visible across
			// all sessions.
			string mutexName = "Global\\" + Assembly.GetExecutingAssembly().EscapedCodeBase.Replace('/', '_').Replace(':', '_');
			try
			{
				// createdNew is true only if this process created the mutex, meaning no other instance
				// holds it.
				DeployerRemoteService.s_mutex = new Mutex(true, mutexName, out createdNew);
			}
			catch (Exception ex)
			{
				// Application.Exit does not end Main; createdNew is still false here, so the check
				// below returns.
				MessageBox.Show(ex.Message + ResourceManager.WillNowQuit + ex.StackTrace + ResourceManager.QuitTheApplication, ResourceManager.SPCrawlerCom);
				Application.Exit();
			}
			bool isDebug = false;
			if (args.Length >= 1)
			{
				// A first argument equal to the debug switch, ignoring case, only hides the
				// already-running message box.
				isDebug = (string.Compare(args[0], ResourceManager._debug, true) == 0);
			}
			if (!createdNew)
			{
				if (Environment.UserInteractive && !isDebug)
				{
					MessageBox.Show(ResourceManager.ServiceFailedToStart + Talnelio.Common.Branding.Branding.ProductName + ResourceManager.ByMEssage, ResourceManager.AlreadyRunningCaption);
				}
				Application.Exit();
				return;
			}
			GC.KeepAlive(DeployerRemoteService.s_mutex);
			// The mutex is released at once but the handle stays open, so its name keeps existing
			// and later instances still see createdNew as false.
			DeployerRemoteService.s_mutex.ReleaseMutex();
			// Only Windows has a service control manager to start the service; elsewhere the
			// process runs the tray form like an interactive start.
			if (!Environment.UserInteractive && Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				ServiceBase.Run(new DeployerRemoteService());
				return;
			}
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			// An interactive or non-Windows start runs the message loop with the form hidden until
			// the application exits.
			Application.Run(new TrayForm
			{
				Visible = false
			});
		}
		public DeployerRemoteService()
		{
			this.ServiceName = ResourceManager.appDomainname;
			// Sets the invariant culture on the thread that constructs the service, so formatting
			// and parsing on that thread ignore the machine's regional settings.
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		}
		public void StartService()
		{
			// Lets code outside the service control manager run the same start path; args is null,
			// which StartInternal never reads.
			this.OnStart(null);
		}
		public void StopService()
		{
			this.OnStop();
		}
		protected override void OnStart(string[] args)
		{
			try
			{
				this.StartInternal(args);
			}
			catch (Exception ex)
			{
				// The failure is logged in its own try so that a logging error cannot hide the
				// original exception, which is rethrown so the start is reported as failed.
				try
				{
					DeployerRemoteService.LogMessage(ResourceManager.Failed_to_start_, new object[]
					{
						ex
					});
				}
				catch
				{
				}
				throw;
			}
		}
		private void StartInternal(string[] args)
		{
			string logPath = null;
			FileVersionInfo versionInfo = null;
			this.lac = new LogApplicationContext(null);
			this.eventLogService = new EventLog();
			((ISupportInitialize)this.eventLogService).BeginInit();
			this.eventLogService.Log = ResourceManager.AppEventLog;
			this.eventLogService.Source = ResourceManager.EventLogSource;
			((ISupportInitialize)this.eventLogService).EndInit();
			// Log files go into a subfolder next to the service assembly, which is created on the
			// first start if it is missing.
			logPath = new FileInfo(this.GetType().Assembly.Location).DirectoryName;
			logPath = Path.Combine(logPath, ResourceManager.LogFolder);
			try
			{
				if (!Directory.Exists(logPath))
				{
					Directory.CreateDirectory(logPath);
				}
				Log.InitializeLog(logPath);
				// Enum.Parse ignores case but throws when the app setting is missing or names no
				// LogLevel member, and the catch below turns that into an event log warning.
				Log.LoggingLevel = (LogLevel)Enum.Parse(typeof(LogLevel), ConfigurationManager.AppSettings[ResourceManager.LoggingLevelKey], true);
				Log.SetSeparateLogFile(ResourceManager.DeployerRemoteService, ResourceManager.DeployerRemoteService);
				Log.SetSeparateLogFile(ResourceManager.ServiceLogCategory, ResourceManager.ServiceLogCategory);
				Log.WriteLine(ResourceManager.DeployerRemoteService, ResourceManager.ServiceStarting, new object[0]);
			}
			catch (Exception ex)
			{
				this.eventLogService.WriteEntry(string.Format(ResourceManager.FailedToInitializeLog, logPath, ex.Message), EventLogEntryType.Warning);
				// Without a working log no endpoints are hosted, so the start is reported as failed.
				throw;
			}
			try
			{
				DeployerRemoteService.LogMessage(ResourceManager.LogListenerType + typeof(TalnelioLogListener).AssemblyQualifiedName, new object[0]);
				DeployerRemoteService.LogMessage(ResourceManager.RunningAsUser, new object[]
				{
					Environment.UserName
				});
				versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
				DeployerRemoteService.LogMessage(ResourceManager.VersionInfo, new object[]
				{
					versionInfo.ToString(),
					this.V2Date(versionInfo.FileVersion)
				});
				Utils.LogInstalledDotNetFrameworks(ResourceManager.DeployerRemoteService);
				// Closing hosts left from an earlier start lets a second StartService call replace
				// them; a failure here is only logged, and the start goes on.
				if (this._serviceHost != null)
				{
					this._serviceHost.Close();
				}
				if (this._serviceHostStreaming != null)
				{
					this._serviceHostStreaming.Close();
				}
			}
			catch (Exception ex)
			{
				DeployerRemoteService.LogMessage(ResourceManager.ErrorClosingServiceHosts, new object[]
				{
					ex
				});
			}
			ConfigurationSection configurationSection = ConfigurationManager.GetSection(ResourceManager.iocSection) as ConfigurationSection;
			IoC.Container.Current.Configure(configurationSection);
			ServicesConfigurationSection servicesConfigurationSection = ConfigurationManager.GetSection(ResourceManager.ServicesConfigurationSection) as ServicesConfigurationSection;
			// A missing section throws out of StartInternal, so OnStart logs it and the start
			// fails.
			if (servicesConfigurationSection == null)
			{
				throw new ConfigurationErrorsException(ResourceManager.Remote_Services_Configuration_section_is_missing);
			}
			IEnumerator enumerator = servicesConfigurationSection.Services.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					ServiceConfigurationElement serviceConfiguration = (ServiceConfigurationElement)enumerator.Current;
					// Type names are matched ignoring case, and an unknown name throws
					// TypeLoadException from this call, which ends the start.
					Type type = Type.GetType(serviceConfiguration.ServiceType, true, true);
					if (type == null)
					{
						throw new TypeLoadException(ResourceManager.IntlendedObjectIsnt + serviceConfiguration.ServiceType + ResourceManager.ServiceType);
					}
					// No base addresses are passed, so the endpoints and addresses come from the
					// WCF services configuration for this type.
					ServiceHost serviceHost = new ServiceHost(type, new Uri[0]);
					// Opening on its own thread keeps OnStart from blocking; an Open failure on
					// that thread is logged there.
					Thread thread = new Thread(new ThreadStart(delegate
					{
						try
						{
							serviceHost.Open();
						}
						catch (Exception openEx)
						{
							try
							{
								DeployerRemoteService.LogMessage(LogLevel.Error, ResourceManager.Failed_to_start_, new object[]
								{
									openEx
								});
							}
							catch
							{
							}
						}
					}));
					// serviceHost is declared inside the loop, so each thread's delegate opens its
					// own host rather than the last one created.
					thread.Start();
					try
					{
						// The host is stored right after its thread starts, so Open may still be
						// running when the field is set.
						if (type.GetInterface(ResourceManager.ISyncRemoteService) != null)
						{
							this._serviceHost = serviceHost;
						}
						else if (type.GetInterface(ResourceManager.ISyncRemoteStreamingService) != null)
						{
							this._serviceHostStreaming = serviceHost;
						}
					}
					catch (Exception ex)
					{
						string message = string.Format(ResourceManager.FailedToAssignServiceHost, type.ToString());
						Log.WriteLine(LogLevel.Low, ResourceManager.DeployerRemoteService, message, new object[]
						{
							ex
						});
					}
				}
			}
			finally
			{
				// Disposing the enumerator in finally does what foreach would do, also when a type
				// fails to load.
				IDisposable disposable = enumerator as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
		}
		/// <summary>
		/// Turns a file version string into a build date and time. The first of four patterns that
		/// matches gives group 1 as days after 1 January 2000 and, for two of the patterns, group 2
		/// as a count of two-second units. For example, days 100 and a group 2 value of 1800 give
		/// 10 April 2000 for the date and 3600 seconds, 01:00:00, for the time, each in the format
		/// the resources define. If no pattern matches, both counts stay zero, giving 1 January
		/// 2000 and midnight.
		/// </summary>
		public string V2Date(string input)
		{
			int seconds = 0;
			int days = 0;
			Match match = Regex.Match(input, ResourceManager.buildAndRevisionRegex);
			// A zero-length match counts as no match, so the next pattern is tried.
			if (match.Length > 0)
			{
				// int.Parse throws if a group is empty or too large for int, and that exception
				// leaves V2Date.
				days = int.Parse(match.Groups[1].Value);
				seconds = int.Parse(match.Groups[2].Value);
			}
			else
			{
				match = Regex.Match(input, ResourceManager.buildRegex);
				if (match.Length > 0)
				{
					days = int.Parse(match.Groups[1].Value);
				}
				else
				{
					match = Regex.Match(input, ResourceManager.shortBuildAndRevisionRegex);
					if (match.Length > 0)
					{
						days = int.Parse(match.Groups[1].Value);
						seconds = int.Parse(match.Groups[2].Value);
					}
					else
					{
						match = Regex.Match(input, ResourceManager.shortBuildRegex);
						if (match.Length > 0)
						{
							days = int.Parse(match.Groups[1].Value);
						}
					}
				}
			}
			string buildDate = string.Empty;
			// The count is doubled to get seconds, so 1800 becomes 3600.
			seconds *= 2;
			if (days >= 0)
			{
				DateTime epoch = new DateTime(2000, 1, 1);
				buildDate = buildDate + epoch.AddDays((double)days).ToString(ResourceManager.dateFormat) + ResourceManager.dateTimeSeparator;
			}
			if (seconds >= 0)
			{
				DateTime epoch = new DateTime(2000, 1, 1);
				buildDate = buildDate + epoch.AddSeconds((double)seconds).ToString(ResourceManager.timeFormat);
			}
			return buildDate;
		}
		/// <summary>
		/// Both overloads write to the service's own log category; this one takes an explicit
		/// level, and the other uses Log.WriteLine's default level.
		/// </summary>
		internal static void LogMessage(LogLevel level, string message, params object[] args)
		{
			Log.WriteLine(level, ResourceManager.DeployerRemoteService, message, args);
		}
		internal static void LogMessage(string message, params object[] args)
		{
			Log.WriteLine(ResourceManager.DeployerRemoteService, message, args);
		}
		protected override void OnStop()
		{
			try
			{
				// Each field is set to null after closing, so a later start does not close the
				// same host again.
				if (this._serviceHost != null)
				{
					this._serviceHost.Close();
					this._serviceHost = null;
				}
				if (this._serviceHostStreaming != null)
				{
					this._serviceHostStreaming.Close();
					this._serviceHostStreaming = null;
				}
				this.lac.Dispose();
				this.lac = null;
			}
			catch (Exception ex)
			{
				try
				{
					DeployerRemoteService.LogMessage(ResourceManager.ErrorStoppingRemoteService, new object[]
					{
						ex
					});
				}
				catch
				{
				}
				// Rethrowing reports the stop as failed after the error is logged.
				throw;
			}
		}
	}
}
