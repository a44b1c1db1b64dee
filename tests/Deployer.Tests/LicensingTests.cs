using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.License;
using Talnelio.Common.SPS2007LicenseService;
using Xunit;

namespace Deployer.Tests
{
    /// <summary>
    /// Runs bin/LicensingServiceHost.exe as a process (its service on 127.0.0.1:8760 and 8761, from its own
    /// configuration) for the licensing tests, and stops it afterwards.
    /// </summary>
    public class LicensingServiceHostFixture : IDisposable
    {
        public static readonly string Bin = Path.GetDirectoryName(typeof(LicensingServiceHostFixture).Assembly.Location);
        public static readonly string ClientConfig = Path.Combine(Bin, "LicensingService.config");
        public static readonly string HostConfig = Path.Combine(Bin, "LicensingServiceHost.exe.config");
        private Process _host;

        public LicensingServiceHostFixture()
        {
            Start();
        }

        /// <summary>
        /// Stops the host and starts it again: the sessions its clients hold end.
        /// </summary>
        public void Restart()
        {
            Dispose();
            Start();
        }

        private void Start()
        {
            _host = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "LicensingServiceHost.exe") + "\" -Process")
            {
                UseShellExecute = false,
                WorkingDirectory = Bin
            });
            // Ready once both endpoints answer a call.
            var until = DateTime.Now.AddSeconds(60);
            while (DateTime.Now < until && !_host.HasExited)
            {
                try
                {
                    Channel<ILicenseManager>(HostConfig).GetLicense();
                    Channel<ILicensingService>(ClientConfig).GetLicenseDetails(new GetLicenseDetailsRequest());
                    return;
                }
                catch (Exception)
                {
                    Thread.Sleep(500);
                }
            }
            throw new InvalidOperationException("The licensing service host did not answer on 127.0.0.1:8760 and 8761.");
        }

        /// <summary>
        /// A channel to the service, made the way the Deployer's LicenseServiceClient makes it: the
        /// binding and the address of the contract from a configuration file (here the client
        /// configuration the host ships).
        /// </summary>
        public static T Channel<T>(string configFile)
        {
            string contract = typeof(T).FullName;
            var factory = new ChannelFactory<T>(WCFHelper.GetBinding(WCFHelper.licensingTcpBindingName, configFile),
                                                WCFHelper.GetAddressConfiguration(contract, configFile));
            return factory.CreateChannel();
        }

        public void Dispose()
        {
            if (!_host.HasExited)
                _host.Kill();
            _host.WaitForExit(10000);
        }
    }

    public class LicensingTests : IClassFixture<LicensingServiceHostFixture>
    {
        private static readonly string ClientConfig = LicensingServiceHostFixture.ClientConfig;
        private static readonly string HostConfig = LicensingServiceHostFixture.HostConfig;
        private readonly LicensingServiceHostFixture _host;

        public LicensingTests(LicensingServiceHostFixture host)
        {
            _host = host;
        }

        [Fact]
        public void DeployersClientGetsNoLicenceFromTheHost()
        {
            InDeployerClient(probe => Assert.Equal(EErrors.LicenseNotFound.ToString(), probe.LicenceDetailsError()));
        }

        [Fact]
        public void DeployersClientAnswersAfterItsSessionWasDropped()
        {
            InDeployerClient(probe =>
            {
                // Deployment Rules asks for the licence through the client's cached proxy.
                Assert.False(probe.RuleEngineEnabled());
                _host.Restart();
                Assert.False(probe.RuleEngineEnabled());
            });
        }

        /// <summary>
        /// The Deployer's client reads its endpoint from the program's configuration; here the
        /// client configuration the host ships stands for it.
        /// </summary>
        private static void InDeployerClient(Action<LicenceClientProbe> test)
        {
            var domain = AppDomain.CreateDomain("DeployerClient", null, new AppDomainSetup
            {
                ApplicationBase = LicensingServiceHostFixture.Bin,
                ConfigurationFile = ClientConfig
            });
            try
            {
                test((LicenceClientProbe)domain.CreateInstanceAndUnwrap(typeof(LicenceClientProbe).Assembly.FullName, typeof(LicenceClientProbe).FullName));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void NoStoreActionIsAllowedWithoutALicence()
        {
            var service = LicensingServiceHostFixture.Channel<ILicensingService>(ClientConfig);

            var action = new LicenseActionDetails
            {
                action = ELicenseActions.Create,
                actionSize = 1,
                needToCheckLS = true,
                targetStoreDetailsStr = InfoStoreDetails.TargetSharePoint2013.FullName
            };

            Assert.False(service.CanActionBePerformed(action));
        }

        [Fact]
        public void MalformedLicenceKeyIsRefusedWithTheServiceMessage()
        {
            var manager = LicensingServiceHostFixture.Channel<ILicenseManager>(HostConfig);

            SetLSLicenseResponse response = manager.SetLicenseOnPrem(new SetLSLicenseRequest
            {
                lsLicenseXml = "<XmlLicenseFile><LicenseKey>not a licence key</LicenseKey></XmlLicenseFile>",
                machineCode = LicensingServiceLicenseKey.GenerateLocalKey().ToString()
            });

            Assert.Equal("Error - Unable to set the license", response.warningAndErrors.Message);
            Assert.Equal(EErrors.LicenseNotFound, manager.GetLicense().warningsAndErrorsStruct.Error);
        }

        [Fact]
        public void ConsoleFormShowsThatNoLicenceIsInstalled()
        {
            // The form finds the service through its configuration, the host's; so it runs in an
            // application domain that reads that file.
            var domain = AppDomain.CreateDomain("LicenseServiceConsole", null, new AppDomainSetup
            {
                ApplicationBase = LicensingServiceHostFixture.Bin,
                ConfigurationFile = HostConfig
            });
            try
            {
                var probe = (ConsoleFormProbe)domain.CreateInstanceAndUnwrap(typeof(ConsoleFormProbe).Assembly.FullName, typeof(ConsoleFormProbe).FullName);
                Assert.Contains("No License Installed", probe.LabelTexts());
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }

    /// <summary>
    /// Asks for the licence details through the Deployer's own client (042's LicenseServiceClient).
    /// </summary>
    public class LicenceClientProbe : MarshalByRefObject
    {
        public string LicenceDetailsError()
        {
            var response = Talnelio.Common.ServiceClientManager.LicenseServiceClient.GetLicenseDetails(new GetLicenseDetailsRequest { initCache = true }, false);
            return string.IsNullOrEmpty(response.licenseXml) ? response.warningsAndErrorsStruct.Error.ToString() : "licence";
        }

        public bool RuleEngineEnabled()
        {
            return Talnelio.Common.ServiceClientManager.LicenseHelper.IsRuleEngineEnabled;
        }
    }

    /// <summary>
    /// Opens the License Service Console on an STA thread and reads the texts of its labels.
    /// </summary>
    public class ConsoleFormProbe : MarshalByRefObject
    {
        public string[] LabelTexts()
        {
            string[] texts = null;
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    using (var form = new LicenseServiceConsoleForm())
                    {
                        form.Show();
                        Application.DoEvents();
                        texts = Labels(form).Select(l => l.Text).ToArray();
                        form.Close();
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            if (!thread.Join(TimeSpan.FromSeconds(60)))
                throw new TimeoutException("The License Service Console did not open (a message box may be waiting).");
            if (error != null)
                throw new InvalidOperationException(error.ToString());
            return texts;
        }

        private static System.Collections.Generic.IEnumerable<Label> Labels(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                if (child is Label label)
                    yield return label;
                foreach (var inner in Labels(child))
                    yield return inner;
            }
        }
    }
}
