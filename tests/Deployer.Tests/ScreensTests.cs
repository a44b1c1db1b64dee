using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Talnelio.Common;
using Talnelio.Common.Db;
using Talnelio.Common.Security;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Windows.Wizard;
using Talnelio.DE2;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.GUI;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.FileSystem;
using Talnelio.DE2.FileSystem.Security;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine.Gui;
using Talnelio.DE2.SPS2003.Wizards;
using Xunit;
using StandInTenant = Microsoft.SharePoint.Client.StandInTenant;

namespace Deployer.Tests
{
    /// <summary>
    /// Screens whose InitializeComponent reads resources under their classes' names (002's option panels, 018, 059,
    /// 062), and Tools > Options (002's ShowOptionsFormCommand) saved with OK and opened again after the Deployer
    /// starts again, its options read back from Mono's user.config.
    /// </summary>
    public class ScreensTests : IDisposable
    {
        private static readonly string Bin = Path.GetDirectoryName(typeof(ShowOptionsFormCommand).Assembly.Location);
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "screens-" + Guid.NewGuid().ToString("N"));
        private readonly string _dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        private readonly string _configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public ScreensTests()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "docs"));
            // The user's settings (user.config) go below this test's folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dir);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _dir);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _configHome);
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        /// <summary>One start of the Deployer: a domain with its config, whose options are read from user.config anew.</summary>
        private static string[] Start(string infoPathLevelToSet)
        {
            AppDomain domain = AppDomain.CreateDomain("deployer", null, new AppDomainSetup { ApplicationBase = Bin, ConfigurationFile = Path.Combine(Bin, "Deployer.exe.config") });
            try
            {
                domain.SetData("set", infoPathLevelToSet);
                domain.DoCallBack(OpenOptionsAndPressOk);
                return (string[])domain.GetData("result");
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void OpenOptionsAndPressOk()
        {
            var set = (string)AppDomain.CurrentDomain.GetData("set");
            if (set != null)
                Options.OptionInfoPathTemplateDeployLevel = (HandleInfoPathTemplates)Enum.Parse(typeof(HandleInfoPathTemplates), set);
            var closed = new List<string>();
            var timer = new Timer { Interval = 500 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form is OptionsAndSettingsForm)
                        ((Button)form.AcceptButton).PerformClick();
                    else
                        form.Close();
                    closed.Add(form.Text + ":" + form.DialogResult);
                }
            };
            timer.Start();
            var command = new ShowOptionsFormCommand();
            bool executed = command.Execute();
            timer.Stop();
            AppDomain.CurrentDomain.SetData("result", new[] { executed + " " + command.Exception, string.Join(" ", closed),
                Options.OptionInfoPathTemplateDeployLevel.ToString(), Options.OptionFileSizeNotificationMode });
        }

        [Fact]
        public void TheOptionsSavedWithOkOpenAgainAfterARestartWithTheSavedAndTheDefaultValues()
        {
            string[] first = Start("SiteCollection");
            Assert.Equal("True ", first[0]);
            Assert.Equal("Options:OK", first[1]);

            string[] second = Start(null);
            Assert.Equal("True ", second[0]);
            Assert.Equal("Options:OK", second[1]);
            // Saved by the general page as it was set; never set, so read as its DefaultSettingValue.
            Assert.Equal("SiteCollection", second[2]);
            Assert.Equal("Silent", second[3]);
        }

        private sealed class Project : InfoProject
        {
            public Project(string file, DbBoundary db) : base(file, db) { }
            public override Guid ProjectId { get { return Guid.Empty; } }
        }

        // Tools > Options, Link Registration, with a stored time-out above the box's 90000 ms: the page opens
        // and shows the largest it takes.
        [Fact]
        public void TheLinkRegistrationPageOpensWithAStoredTimeOutAboveItsRange()
        {
            decimal before = Options.OptionURLRegistrationTimeOut;
            Options.OptionURLRegistrationTimeOut = 120000;
            try
            {
                using (var page = new Talnelio.DE2.OptionPanels.LinkRegistrationPanel())
                    Assert.Equal(90000m, ((NumericUpDown)page.Controls.Find("numericUpDownURLRegistrationTimeOut", true).Single()).Value);
            }
            finally
            {
                Options.OptionURLRegistrationTimeOut = before;
            }
        }

        // Tools > Options, Delta, reopened after "Update security only" with "Overwrite mapped" was saved: the page
        // shows that choice and leaves it stored.
        [Fact]
        public void TheDeltaPageKeepsItsSecurityOnlyOverwriteMappedChoice()
        {
            HandleExistingItem item = Options.OptionHandleExistingItemDelta;
            HandleSecurity security = Options.OptionHandleSecurityDelta;
            Options.OptionHandleExistingItemDelta = HandleExistingItem.IncrementalMigrationSecurityOnly;
            Options.OptionHandleSecurityDelta = HandleSecurity.OverwriteMapped;
            try
            {
                using (var page = new Talnelio.DE2.OptionPanels.DeltaPanel())
                    Assert.True(((RadioButton)page.Controls.Find("radioButtonOverWriteMapped", true).Single()).Checked);
                Assert.Equal(HandleSecurity.OverwriteMapped, Options.OptionHandleSecurityDelta);
            }
            finally
            {
                Options.OptionHandleExistingItemDelta = item;
                Options.OptionHandleSecurityDelta = security;
            }
        }

        // Tools > Options, Migration API, with a private account stored: "Encrypt Migration Package" ticked and
        // saved without testing the unchanged account again is stored.
        [Fact]
        public void TheMigrationApiPageSavesTheEncryptionOfTheStoredPrivateAccount()
        {
            string type = Options.OptionMigrationApi_AzureStorageType, name = Options.OptionMigrationApi_AzureAccountName, key = Options.OptionMigrationApi_AzureAccountKey;
            bool encryption = Options.OptionMigrationApi_PackageEncryption;
            Options.OptionMigrationApi_AzureStorageType = MigrationAPIStorageType.Private.ToString();
            Options.OptionMigrationApi_AzureAccountName = "account";
            Options.OptionMigrationApi_AzureAccountKey = "a2V5";
            Options.OptionMigrationApi_PackageEncryption = false;
            try
            {
                using (var page = new Talnelio.DE2.OptionPanels.MigrationAPIPanel())
                {
                    ((CheckBox)page.Controls.Find("checkBox1", true).Single()).Checked = true;
                    Assert.True(page.SaveSettings());
                }
                Assert.True(Options.OptionMigrationApi_PackageEncryption);
            }
            finally
            {
                Options.OptionMigrationApi_AzureStorageType = type;
                Options.OptionMigrationApi_AzureAccountName = name;
                Options.OptionMigrationApi_AzureAccountKey = key;
                Options.OptionMigrationApi_PackageEncryption = encryption;
            }
        }

        // The Azure Storage Account form (062) opened with an account name and a key remembered from an earlier run:
        // Load sends them itself, the account answers and the form closes.
        [Fact]
        public void TheAzureAccountFormSendsTheRememberedAccountOnLoad()
        {
            string name = Options.OptionMigrationApi_AzureAccountName, key = Options.OptionMigrationApi_AzureAccountKey;
            bool remember = Options.OptionMigrationApi_RememberAzureAccountKey;
            string endpoints = Environment.GetEnvironmentVariable("AZURE_STORAGE_ENDPOINTS");
            var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            int port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // The account's blob service answers every request with its (empty) service properties.
            var storage = new System.Net.HttpListener();
            storage.Prefixes.Add("http://127.0.0.1:" + port + "/");
            storage.Start();
            var asked = new List<string>();
            new System.Threading.Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var context = storage.GetContext();
                        lock (asked) asked.Add(context.Request.RawUrl);
                        byte[] body = System.Text.Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><StorageServiceProperties />");
                        context.Response.ContentType = "application/xml";
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            Environment.SetEnvironmentVariable("AZURE_STORAGE_ENDPOINTS", "BlobEndpoint=http://127.0.0.1:" + port + "/{0}");
            Options.OptionMigrationApi_AzureAccountName = "account";
            Options.OptionMigrationApi_AzureAccountKey = "a2V5";
            Options.OptionMigrationApi_RememberAzureAccountKey = true;
            bool leftOpen = false;
            var user = new Timer { Interval = 10000 };
            user.Tick += (sender, e) =>
            {
                user.Stop();
                leftOpen = true;
                foreach (Form form in Application.OpenForms.Cast<Form>().Reverse().ToList())
                    form.Close();
            };
            try
            {
                user.Start();
                using (var form = new ConnectMigrationAPIForm())
                    form.ShowDialog();
                user.Stop();
                Assert.False(leftOpen);
                lock (asked) Assert.Contains(asked, url => url.StartsWith("/account") && url.Contains("comp=properties"));
            }
            finally
            {
                user.Dispose();
                storage.Close();
                Environment.SetEnvironmentVariable("AZURE_STORAGE_ENDPOINTS", endpoints);
                Options.OptionMigrationApi_AzureAccountName = name;
                Options.OptionMigrationApi_AzureAccountKey = key;
                Options.OptionMigrationApi_RememberAzureAccountKey = remember;
            }
        }

        // Deploy Wizard, items page (062), opened with versions modified between two dates saved from an earlier run:
        // both pickers show their saved dates, and the second stays stored.
        [Fact]
        public void TheDeployItemsPageShowsBothSavedModifiedDates()
        {
            string condition = Options.OptionDeployVersionModifiedCondition, first = Options.OptionDeployVersionModifiedDateTime1, second = Options.OptionDeployVersionModifiedDateTime2;
            var from = new DateTime(2020, 1, 2, 3, 4, 5);
            var to = new DateTime(2021, 6, 7, 8, 9, 10);
            Options.OptionDeployVersionModifiedCondition = DeploymentFilter.DeploymentFilterCondition.BT.ToString();
            Options.OptionDeployVersionModifiedDateTime1 = from.ToString();
            Options.OptionDeployVersionModifiedDateTime2 = to.ToString();
            var store = new FileSystemInfoStore();
            Assert.True(new AddFileSystemRootCommand(store, "Docs", Path.Combine(_dir, "docs"), false).Execute());
            var root = store.Roots.Single();
            try
            {
                using (var page = (Control)Activator.CreateInstance(typeof(SPSReader).Assembly.GetType("Talnelio.DE2.SPS2003.Wizards.DeployWizardPanelItems"), new DeployItemsOptions(new InfoItemCollection { root }, root, null)))
                {
                    Assert.Equal(from, ((DateTimePicker)page.Controls.Find("datetimeIncrementalModifiedDateTime1", true).Single()).Value);
                    Assert.Equal(to, ((DateTimePicker)page.Controls.Find("datetimeIncrementalModifiedDateTime2", true).Single()).Value);
                }
                Assert.Equal(to.ToString(), Options.OptionDeployVersionModifiedDateTime2);
            }
            finally
            {
                Options.OptionDeployVersionModifiedCondition = condition;
                Options.OptionDeployVersionModifiedDateTime1 = first;
                Options.OptionDeployVersionModifiedDateTime2 = second;
            }
        }

        [Fact]
        public void TheScreensThatReadTheirResourcesOpen()
        {
            File.WriteAllText(Path.Combine(_dir, "docs", "plan.txt"), "plan");
            var store = new FileSystemInfoStore();
            Assert.True(new AddFileSystemRootCommand(store, "Docs", Path.Combine(_dir, "docs"), false).Execute());
            var root = store.Roots.Single();
            var security = new FileSystemInfoStoreSecurity(store);
            // The licence gate stands before a project's stores: the project's base holds the SharePoint source.
            string file = Path.Combine(_dir, "project.tde");
            File.Copy(Path.Combine(Bin, "Db", "skeleton_Sqlite.tde"), file);
            var project = new Project(file, DbBoundaryUtils.GetDbBoundary(file, InfoProjectHelper.GetDbPassword(), DbBoundaryUtils.BackEndDbType.SqLite));
            var sps = (SPS2003InfoStore)project.AddStore(typeof(SPS2003InfoStore), InfoStoreLocation.Source);
            var reader = (SPSReader)sps.CreateReader();
            // The advanced settings editor reads its settings beside the program (here the runner).
            string settings = Path.Combine(Utils.GetExeFilePath(), "Service.Configuration.xml");
            bool copied = !File.Exists(settings);
            if (copied)
                File.Copy(Path.Combine(Bin, "Service.Configuration.xml"), settings);
            // The property mapping panel is shown with a project open, whose target store type it reads.
            Options.TargetInfostore = InfoStoreType.SPS2013.ToString();
            var screens = new System.Func<Control>[]
            {
                () => new ExecutionReportPanel(), () => new ExecutionReportViewPanel(), () => new ExecutionReportForm("Report", "", new ExecutionReport()),
                () => new LogForm(_dir), () => new AppConfigEditor(),
                () => new PropertyMappingPanel(), () => new SelectSecurityEntitiesForm(security, root), () => new PropertiesMissingInTargetForm(new InfoItemProperty[0]),
                () => new DomainChooserForm(), () => new UnmappedUserInfo(new SecurityEntityMapping(security, security), "users.xml"), () => new RuleEditor(),
                () => new SelectOwnerForm(security), () => new ConnectionWizardPanelConnectToSPS(reader, new WizardManager()),
                () => (Control)Activator.CreateInstance(typeof(SPSReader).Assembly.GetType("Talnelio.DE2.SPS2003.Wizards.DeployWizardPanelItems"), new DeployItemsOptions(new InfoItemCollection { root }, root, null)),
                () => new OptionsForm(new SPS2003InfoStoreVisualManager(sps)), () => new ConnectionWizardPanelChooseRoots(reader, new SPS2003InfoStoreVisualManager(sps)),
                // The security pages' mapping panels, whose lists are virtual, as the Deploy Wizard's Done disposes them.
                () => new DeployWizardPanelEntitiesMapping(new SecurityEntityMapping(security, security), new SecurityGroupsMapping(security, security), new InfoItemCollection { root }, root, new DeployItemsOptions(new InfoItemCollection { root }, root, null)),
                () => new DeployWizardPanelGroupsMapping(new SecurityGroupsMapping(security, security), new InfoItemCollection { root }, root, new DeployItemsOptions(new InfoItemCollection { root }, root, null)),
            };
            var failed = new List<string>();
            try
            {
                foreach (System.Func<Control> open in screens)
                    try { using (open()) { } }
                    catch (Exception e) { failed.Add(e.GetBaseException().ToString()); }
            }
            finally
            {
                Options.TargetInfostore = null;
                if (copied)
                    File.Delete(settings);
            }
            Assert.True(failed.Count == 0, string.Join("\n\n", failed));
        }

        // Edit Permissions' Add (the visual manager's ShowSelectSecurityEntityDialog): the "Users / Groups" form's virtual list,
        // loaded on its worker, shows the store's entities under Mono, and OK gives the one ticked.
        [Fact]
        public void TheUsersAndGroupsFormListsItsEntitiesAndGivesTheTickedOne()
        {
            var store = new FileSystemInfoStore();
            Assert.True(new AddFileSystemRootCommand(store, "Docs", Path.Combine(_dir, "docs"), false).Execute());
            var security = new FileSystemInfoStoreSecurity(store);
            security.AddEntity(new User("dom\\ann", "Ann Smith", "u1"));
            security.AddEntity(new Group("Editors", "Editors", "", "g1"));
            var rows = new List<string>();
            int dark = 0, ticks = 0;
            var timer = new Timer { Interval = 500 };
            timer.Tick += (sender, e) =>
            {
                var form = Application.OpenForms.OfType<SelectSecurityEntitiesForm>().Single();
                var list = (ListView)form.Controls.Find("listViewAllMembers", true).Single();
                if (list.VirtualListSize < 2 && ++ticks < 60)
                    return;
                timer.Stop();
                form.DialogResult = DialogResult.OK;
                rows.AddRange(Enumerable.Range(0, list.VirtualListSize).Select(i => list.Items[i].Text));
                // The rows are drawn: below the header, the list on the screen holds their text.
                var shot = new System.Drawing.Bitmap(list.Width, list.Height);
                using (var g = System.Drawing.Graphics.FromImage(shot))
                    g.CopyFromScreen(list.PointToScreen(System.Drawing.Point.Empty), System.Drawing.Point.Empty, list.Size);
                dark = Enumerable.Range(0, shot.Width * (shot.Height - 30)).Count(p => shot.GetPixel(p % shot.Width, 25 + p / shot.Width).GetBrightness() < 0.3);
                // As Mono's ListView ticks a row's box on a click.
                list.Items[1].Checked = true;
            };
            timer.Start();
            SecurityEntityCollection picked = security.CreateVisualManager().ShowSelectSecurityEntityDialog(store.Roots.Single());
            Assert.Equal(new[] { "Ann Smith (dom\\ann)", "Editors" }, rows);
            Assert.True(dark > 0);
            Assert.Equal("Editors", picked.Cast<SecurityEntity>().Single().ToString());
        }
    }

    /// <summary>
    /// The SharePoint connection wizard (062) as the main window's "Connect" starts it (StartConnectToSPSWizardCommand),
    /// in a domain where Deployer.exe has started (asked for its usage), with the licensing service running.
    /// </summary>
    public class ConnectionWizardTests : IClassFixture<LicensingServiceHostFixture>
    {
        private static readonly string Bin = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);
        private static readonly Timer User = new Timer { Interval = 500 };
        private static readonly List<string> Pages = new List<string>();

        // The licence gate (DEProject's licensed store types) stands before this point, as in the other store tests.
        private sealed class Project : InfoProject
        {
            public Project(string file, DbBoundary db) : base(file, db) { }
            public override Guid ProjectId { get { return Guid.Empty; } }
        }

        [Fact]
        public void TheWizardOpensForAOneDriveTargetAndConnectsIt()
        {
            const string site = "https://contoso-my.sharepoint.com/personal/alice_contoso_com";
            string dir = Path.Combine(Path.GetTempPath(), "wizard-" + Guid.NewGuid().ToString("N")), sites = Environment.GetEnvironmentVariable(StandInTenant.SitesVariable);
            string configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Directory.CreateDirectory(dir);
            // The program's own config, its stand-in tenant in the test's folder, with the test's assembly bindings.
            XDocument config = XDocument.Load(Path.Combine(Bin, "Deployer.exe.config"));
            config.Root.Element("appSettings").Elements("add").Single(a => (string)a.Attribute("key") == StandInTenant.TenantSetting).SetAttributeValue("value", Path.Combine(dir, "tenant"));
            config.Root.Element("runtime")?.Remove();
            config.Root.Add(XDocument.Load(typeof(ConnectionWizardTests).Assembly.Location + ".config").Root.Element("runtime"));
            config.Save(Path.Combine(dir, "deployer.config"));
            Environment.SetEnvironmentVariable(StandInTenant.SitesVariable, site);
            // The user's settings (user.config) go below the test's folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
            // The connection page saves its settings into the program's config (under Mono, the started exe's): kept as shipped.
            byte[] shipped = File.ReadAllBytes(Path.Combine(Bin, "Deployer.exe.config"));
            AppDomain domain = AppDomain.CreateDomain("deployer", null, new AppDomainSetup { ApplicationBase = Bin, ConfigurationFile = Path.Combine(dir, "deployer.config") });
            try
            {
                domain.SetData("dir", dir);
                domain.SetData("site", site);
                domain.DoCallBack(() => { User.Tick += OnUserTick; User.Start(); });
                // Started as the program starts (its log, its registrations); its usage box is closed as a user closes it.
                domain.ExecuteAssembly(Path.Combine(Bin, "Deployer.exe"), new[] { "/?" });
                domain.DoCallBack(ConnectOneDrive);
                var result = (string[])domain.GetData("result");
                Assert.Equal(new[] { "Introduction", "Access OneDrive" }, result.Take(2));
                Assert.Equal(site, result.Last());
            }
            finally
            {
                AppDomain.Unload(domain);
                File.WriteAllBytes(Path.Combine(Bin, "Deployer.exe.config"), shipped);
                Environment.SetEnvironmentVariable(StandInTenant.SitesVariable, sites);
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
                try { Directory.Delete(dir, true); } catch (IOException) { }
            }
        }

        /// <summary>What a user does: closes other windows, types the site on the connection page and connects, then goes on.</summary>
        private static void OnUserTick(object sender, EventArgs e)
        {
            string site = (string)AppDomain.CurrentDomain.GetData("site");
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                var wizard = form as WizardForm;
                if (form is MainForm || form is ExecutionReportForm)
                    continue;
                if (wizard == null || wizard.Text != "Connection Wizard")
                {
                    form.Close();
                    continue;
                }
                if (!Pages.Contains(wizard.CurrentStep.Title))
                    Pages.Add(wizard.CurrentStep.Title);
                var address = All(form).OfType<TextBox>().FirstOrDefault(t => t.Name == "textBoxServerAddress" && t.Visible);
                var next = All(form).OfType<Button>().FirstOrDefault(b => (b.Name == "nextButton" || b.Name == "doneButton") && b.Visible && b.Enabled);
                if (address != null && (address.Text != site || next == null))
                {
                    address.Text = site;
                    All(form).OfType<Button>().Single(c => c.Name == "btnConnect").PerformClick();
                }
                else if (next != null)
                    next.PerformClick();
            }
        }

        private static void ConnectOneDrive()
        {
            string dir = (string)AppDomain.CurrentDomain.GetData("dir"), file = Path.Combine(dir, "project.tde");
            File.Copy(Path.Combine(Bin, "Db", "skeleton_Sqlite.tde"), file);
            var project = new Project(file, DbBoundaryUtils.GetDbBoundary(file, InfoProjectHelper.GetDbPassword(), DbBoundaryUtils.BackEndDbType.SqLite));
            var store = project.AddStore(typeof(SPSOneDriveInfoStore), InfoStoreLocation.Target);
            // Signed in with the browser's cookies, not through Azure (options a user sets in Tools > Options).
            Options.OptionUseAzureAuthentication = false;
            Options.OptionUseIECookieBasedAuthentication = true;
            using (var main = new MainForm())
            {
                main.Show();
                DEContext.OpenProject(project);
                new StartConnectToSPSWizardCommand(main.GetVisualManager(store), null).Execute();
                for (var until = DateTime.Now.AddSeconds(60); store.Roots.Count == 0 && DateTime.Now < until; System.Threading.Thread.Sleep(50))
                    Application.DoEvents();
                User.Stop();
            }
            AppDomain.CurrentDomain.SetData("result", Pages.Concat(store.Roots.Select(r => r.Url)).ToArray());
        }

        internal static IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in All(child))
                    yield return grandChild;
            }
        }
    }

    /// <summary>
    /// "Stop reading" (062's StopConnectToSPS2003Command, as the store's toolbar runs it) answered Yes during a OneDrive read in
    /// the main window, with the focus in the store's tree. In a process of its own, as DeployerProjectReopenTests: it makes a Unity container.
    /// </summary>
    public class StopReadingTests : IDisposable
    {
        private readonly DeployerProjectTests _project = new DeployerProjectTests();
        public void Dispose() { _project.Dispose(); }

        [Fact]
        public void StopReadingAnsweredYesLeavesTheDeployersStoreTabInPlace()
        {
            string[] result = _project.Run(StopReadingJob, programConfig: true);

            Assert.Equal(new[] { "True", "OneDrive", "True", "" }, result);
        }

        private static void StopReadingJob()
        {
            string dir = (string)AppDomain.CurrentDomain.GetData("dir");
            var create = new Talnelio.DE2.Main.CreateNewProjectCommand(Path.Combine(dir, "project.tde"), dir, new[] { typeof(FileSystemInfoStore) }, new[] { typeof(SPSOneDriveInfoStore) }, false);
            create.Execute();
            var store = (SPSOneDriveInfoStore)create.CurrentProject.AddStore(typeof(SPSOneDriveInfoStore), InfoStoreLocation.Target);
            typeof(TzDE2App).GetMethod("RegisterTypes", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, null);
            const string site = "https://contoso-my.sharepoint.com/personal/alice_contoso_com";
            StandInTenant.CreateSiteCollection(site, "Alice");
            Options.OptionUseAzureAuthentication = false;
            Options.OptionUseIECookieBasedAuthentication = true;
            var escaped = new List<string>();
            Application.ThreadException += (sender, e) => escaped.Add(e.Exception.ToString());
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => escaped.Add(e.ExceptionObject.ToString());
            using (var main = new MainForm())
            using (var user = new Timer { Interval = 300 })
            {
                // The user answers the question Yes and closes the other windows (the getting-started wizard).
                user.Tick += (sender, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f != main).ToList())
                        if (form is Talnelio.Common.MessageBoxes.MessageBoxForm)
                            ConnectionWizardTests.All(form).OfType<Button>().First(b => b.DialogResult == DialogResult.Yes).PerformClick();
                        else
                            form.Close();
                };
                user.Start();
                main.Show();
                DEContext.OpenProject(create.CurrentProject);
                var reader = (SPSReader)store.CreateReader();
                reader.ServerName = site;
                reader.CheckPermissions(site, "", "", null, null, null);
                reader.VirtualServers = new Talnelio.Common.SPS2003Handler.VirtualServerCollection { store.NetworkConfiguration.VirtualServers.First() };
                reader.RootSites = reader.GetRootSitesOfVirtualServer(reader.VirtualServers[0]);
                var stop = new StopConnectToSPS2003Command(main.GetVisualManager(store), null);
                new ConnectToSPSCommand(reader).ExecuteAsync();
                for (var until = DateTime.Now.AddSeconds(30); !stop.Enabled && DateTime.Now < until; )
                    Application.DoEvents();
                // The focus in the store's tree, as after a user's click in it.
                ConnectionWizardTests.All(main.GetPanelOfStore(store)).OfType<TreeView>().First().Focus();
                bool stopped = stop.Execute();
                for (var until = DateTime.Now.AddSeconds(60); (main.CurrentTargetStore == store || Talnelio.Common.Commands.CommandManager.RunningCommands.Count > 0) && DateTime.Now < until; System.Threading.Thread.Sleep(50))
                    Application.DoEvents();
                var tabs = ConnectionWizardTests.All(main).OfType<TabControl>().Single(t => t.Name == "tabControlTargets");
                AppDomain.CurrentDomain.SetData("result", new[] { stopped.ToString(), string.Join(",", tabs.TabPages.Cast<TabPage>().Select(p => p.Text)),
                    (main.CurrentTargetStore != store && main.GetPanelOfStore(main.CurrentTargetStore)?.Parent == tabs.SelectedTab).ToString(), string.Join("\n", escaped) });
            }
        }
    }

    /// <summary>
    /// A project with a File System source and an Online target, opened in the main window by 061's OpenProjectCommand
    /// (in a domain where Deployer.exe has started, for the command's log of the exe's assemblies).
    /// </summary>
    public class OpenedProjectTests : IDisposable
    {
        private readonly DeployerProjectTests _project = new DeployerProjectTests();
        public void Dispose() { _project.Dispose(); }

        [Fact]
        public void AnOpenedProjectShowsItsSourceAndTargetStores()
        {
            string[] result = _project.Run(OpenJob, programConfig: true);

            Assert.Equal(new[] { "True", "File System", "Target SharePoint Online", "True True", "Docs", "True" }, result);
        }

        // The saved project (its source's root Docs); its stores are added behind the licence check when it is opened.
        internal static string SavedProject()
        {
            string dir = (string)AppDomain.CurrentDomain.GetData("dir"), file = Path.Combine(dir, "project.tde");
            var create = new Talnelio.DE2.Main.CreateNewProjectCommand(file, dir, new[] { typeof(FileSystemInfoStore) }, new[] { typeof(SPS2013OnlineInfoStore) }, false);
            create.Execute();
            var source = (FileSystemInfoStore)create.CurrentProject.AddStore(typeof(FileSystemInfoStore), InfoStoreLocation.Source);
            new AddFileSystemRootCommand(source, "Docs", Path.Combine(dir, "docs"), false).Execute();
            create.CurrentProject.AddStore(typeof(SPS2013OnlineInfoStore), InfoStoreLocation.Target);
            new SaveProjectCommand(create.CurrentProject).Execute();
            new Talnelio.DE2.Main.CloseProjectCommand(create.CurrentProject).Execute();
            return file;
        }

        internal static string Tabs(MainForm main, string name) => string.Join(",", ConnectionWizardTests.All(main).OfType<TabControl>().Single(t => t.Name == name).TabPages.Cast<TabPage>().Select(p => p.Text));

        private static void OpenJob()
        {
            // Opened as the open-project command opens and then loads it.
            string file = SavedProject();
            InfoProject project = DEProject.CreateProject(file);
            var source = (FileSystemInfoStore)project.AddStore(typeof(FileSystemInfoStore), InfoStoreLocation.Source);
            var target = project.AddStore(typeof(SPS2013OnlineInfoStore), InfoStoreLocation.Target);
            using (var user = new Timer { Interval = 300 })
            {
                // The user closes the other windows (the usage box, the getting-started wizard).
                user.Tick += (sender, e) => Application.OpenForms.Cast<Form>().Where(f => !(f is MainForm)).ToList().ForEach(f => f.Close());
                user.Start();
                AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Deployer.exe"), new[] { "/?" });
                using (var main = new MainForm())
                {
                    main.Show();
                    var load = new LoadProjectCommand(project);
                    load.Executed += StartOpenProjectCommand.LoadProjectCmdExecuted;
                    bool opened = new Talnelio.DE2.Main.OpenProjectCommand(project).Execute() && load.Execute();
                    // The tree is filled on its panel's timer: the user waits for it, a few seconds at most.
                    TreeView tree = ConnectionWizardTests.All(main.GetPanelOfStore(source)).OfType<TreeView>().First();
                    for (var until = DateTime.Now.AddSeconds(5); tree.Nodes.Count == 0 && DateTime.Now < until; System.Threading.Thread.Sleep(50))
                        Application.DoEvents();
                    AppDomain.CurrentDomain.SetData("result", new[] { opened.ToString(), Tabs(main, "tabControlSources"), Tabs(main, "tabControlTargets"),
                        (main.CurrentSourceStore == source) + " " + (main.CurrentTargetStore == target),
                        string.Join(",", tree.Nodes.Cast<TreeNode>().Select(n => n.Text.Split(' ')[0])) });
                    new Talnelio.DE2.Main.CloseProjectCommand(project).Execute();
                    // File > Open of the same file after File > Close.
                    var again = new Talnelio.DE2.Main.OpenProjectCommand(file);
                    AppDomain.CurrentDomain.SetData("result", ((string[])AppDomain.CurrentDomain.GetData("result")).Concat(new[] { again.Execute().ToString() }).ToArray());
                    new Talnelio.DE2.Main.CloseProjectCommand(again.CurrentProject).Execute();
                }
            }
        }
    }

    /// <summary>
    /// Deployer.exe /openproject (the program's start for a project, and the second process that File > Open starts):
    /// MainForm_Load opens the project before the window is shown, here with the Getting Started wizard up (an option).
    /// In a process of its own, as DeployerProjectReopenTests: the program's start makes a Unity container.
    /// </summary>
    public class StartupOpenTests : IDisposable
    {
        private readonly DeployerProjectTests _project = new DeployerProjectTests();
        public void Dispose() { _project.Dispose(); }

        [Fact]
        public void TheStartupOpenOfAProjectShowsItsStores()
        {
            string[] result = _project.Run(StartupOpenJob, programConfig: true);

            Assert.Equal(new[] { "File System", "Target SharePoint Online", "Docs" }, result);
        }

        private static void StartupOpenJob()
        {
            string file = OpenedProjectTests.SavedProject();
            Options.ShowGettingStartedWizard = true;
            // The stores are added behind the licence check, on the open command's thread. A window answering there that
            // it needs no Invoke would add their tabs on that thread, and its command check would then call itself until
            // the process aborts: the stores are left out then, so that the test fails.
            DEContext.ProjectOpened += (sender, e) =>
            {
                if (!MainForm.Instance.InvokeRequired)
                    return;
                e.Project.AddStore(typeof(FileSystemInfoStore), InfoStoreLocation.Source);
                e.Project.AddStore(typeof(SPS2013OnlineInfoStore), InfoStoreLocation.Target);
            };
            var until = DateTime.Now.AddSeconds(30);
            using (var user = new Timer { Interval = 300 })
            {
                // The user closes the wizard once the source's tree shows its root (or after a while), then the window.
                user.Tick += (sender, e) =>
                {
                    MainForm main = MainForm.Instance;
                    TreeView tree = main?.CurrentSourceStore == null ? null : ConnectionWizardTests.All(main.GetPanelOfStore(main.CurrentSourceStore)).OfType<TreeView>().First();
                    if ((tree == null || tree.Nodes.Count == 0) && DateTime.Now < until)
                        return;
                    List<Form> others = Application.OpenForms.Cast<Form>().Where(f => f != main).ToList();
                    others.ForEach(f => f.Close());
                    if (others.Count > 0 || main == null)
                        return;
                    AppDomain.CurrentDomain.SetData("result", new[] { OpenedProjectTests.Tabs(main, "tabControlSources"), OpenedProjectTests.Tabs(main, "tabControlTargets"),
                        string.Join(",", tree?.Nodes.Cast<TreeNode>().Select(n => n.Text.Split(' ')[0]) ?? new string[0]) });
                    main.Close();
                };
                user.Start();
                AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Deployer.exe"), new[] { "/openproject", file });
            }
        }
    }
}
