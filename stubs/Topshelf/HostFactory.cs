// Stand-in for Topshelf (service host library) and Topshelf.Serilog. There is no Windows service
// control manager here, so the host always runs the service in the console: it builds the service,
// starts it, waits for Control+C, then stops it. "install" and "uninstall" run the install hooks
// only and report that no service is registered.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Topshelf
{
    public enum TopshelfExitCode
    {
        Ok = 0,
        AbnormalExit = 1,
        SudoRequired = 2,
        ServiceAlreadyInstalled = 1242,
        ServiceNotInstalled = 1243,
        StartServiceFailed = 1064,
        StopServiceFailed = 1065,
        ServiceAlreadyRunning = 1056,
        ServiceNotRunning = 1062,
        ServiceControlRequestFailed = 1063,
        NotRunningOnWindows = 11
    }

    public class InstallHostSettings
    {
        public string ServiceName { get; internal set; }
        public string DisplayName { get; internal set; }
        public string Description { get; internal set; }
    }

    public class ServiceConfigurator<T> where T : class
    {
        internal Func<string, T> Factory;
        internal Action<T> Start;
        internal Action<T> Stop;

        public void ConstructUsing(Func<string, T> factory) { Factory = factory; }
        public void WhenStarted(Action<T> start) { Start = start; }
        public void WhenStopped(Action<T> stop) { Stop = stop; }
    }

    public class HostConfigurator
    {
        internal bool UseSerilogLog;

        internal void Info(string format, params object[] args)
        {
            Console.WriteLine(format, args);
            if (UseSerilogLog) Serilog.Log.Information(format, args);
        }

        internal readonly InstallHostSettings Settings = new InstallHostSettings();
        internal Func<Action> RunService;
        internal readonly List<Action<InstallHostSettings>> BeforeInstallActions = new List<Action<InstallHostSettings>>();
        internal readonly List<Action> AfterUninstallActions = new List<Action>();
        internal Action<Exception> ExceptionCallback;

        /// <summary>
        /// Keeps the service's life cycle: the returned start action builds and starts it, and the
        /// action it returns stops it.
        /// </summary>
        public void Service<T>(Action<ServiceConfigurator<T>> configure) where T : class
        {
            var service = new ServiceConfigurator<T>();
            configure(service);
            RunService = () =>
            {
                T instance = service.Factory(Settings.ServiceName);
                service.Start?.Invoke(instance);
                return () => service.Stop?.Invoke(instance);
            };
        }

        public void RunAsLocalSystem() { }
        public void StartAutomatically() { }
        public void SetDescription(string description) { Settings.Description = description; }
        public void SetDisplayName(string name) { Settings.DisplayName = name; }
        public void SetServiceName(string name) { Settings.ServiceName = name; }
        public void BeforeInstall(Action<InstallHostSettings> callback) { BeforeInstallActions.Add(callback); }
        public void AfterUninstall(Action callback) { AfterUninstallActions.Add(callback); }
        public void OnException(Action<Exception> callback) { ExceptionCallback = callback; }
    }

    public static class SerilogConfiguratorExtensions
    {
        /// <summary>
        /// Host messages go to Serilog's shared logger.
        /// </summary>
        public static void UseSerilog(this HostConfigurator configurator) { configurator.UseSerilogLog = true; }
    }

    public static class HostFactory
    {
        public static TopshelfExitCode Run(Action<HostConfigurator> configure)
        {
            var host = new HostConfigurator();
            configure(host);
            string command = Environment.GetCommandLineArgs().Skip(1).FirstOrDefault() ?? "";
            try
            {
                switch (command.ToLowerInvariant())
                {
                    case "install":
                        host.BeforeInstallActions.ForEach(a => a(host.Settings));
                        host.Info("No service control manager here: {0} is not registered as a service. Run it without arguments.", host.Settings.ServiceName);
                        return TopshelfExitCode.NotRunningOnWindows;
                    case "uninstall":
                        host.AfterUninstallActions.ForEach(a => a());
                        return TopshelfExitCode.Ok;
                    case "":
                    case "run":
                        return RunInConsole(host);
                    default:
                        host.Info("Unknown command: {0}", command);
                        return TopshelfExitCode.AbnormalExit;
                }
            }
            catch (Exception ex)
            {
                host.ExceptionCallback?.Invoke(ex);
                if (host.UseSerilogLog) Serilog.Log.Error(ex, "The service host stopped with an error");
                return TopshelfExitCode.AbnormalExit;
            }
        }

        static TopshelfExitCode RunInConsole(HostConfigurator host)
        {
            if (host.RunService == null)
                throw new InvalidOperationException("No service was configured.");
            var stopRequested = new ManualResetEvent(false);
            ConsoleCancelEventHandler onCancel = (s, e) => { e.Cancel = true; stopRequested.Set(); };
            Console.CancelKeyPress += onCancel;
            try
            {
                Action stop = host.RunService();
                host.Info("The {0} service is now running, press Control+C to exit.", host.Settings.ServiceName);
                stopRequested.WaitOne();
                host.Info("Stopping the {0} service", host.Settings.ServiceName);
                stop();
                return TopshelfExitCode.Ok;
            }
            finally
            {
                Console.CancelKeyPress -= onCancel;
            }
        }
    }
}
