using System;
using System.IO;
using System.Linq;
using System.Xml;
using Talnelio.Common.EcmExporter;
using Talnelio.DE2.XmlStore;
using Talnelio.Common.EcmHPEContentExporter;
using Talnelio.Common.EcmGoogleExporter;
using GoogleOptions = Talnelio.Common.EcmGoogleExporter.CustomOptions;
using Xunit;

namespace Deployer.Tests
{
    /// <summary>
    /// 024 / 025 exporters, driven the way the exporter wizard drives them: the options object, Init, Connect,
    /// root and sub folders, folder items, downloads, items written to the export XML. The stand-ins read their
    /// content from a folder the test writes.
    /// </summary>
    public class GoogleHpeExporterTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ecm-" + Guid.NewGuid().ToString("N"));
        private readonly string _dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public GoogleHpeExporterTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
            Environment.SetEnvironmentVariable("GOOGLE_STANDIN_ACCOUNT", null);
            Environment.SetEnvironmentVariable("GOOGLE_SIGNIN_URL", null);
            Environment.SetEnvironmentVariable("BROWSER", null);
            Environment.SetEnvironmentVariable("HPTRIM_DATASETS_FOLDER", null);
            try { Directory.Delete(_dir, true); } catch { }
        }

        private static XmlNode OptionsNode(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        /// <summary>
        /// Runs an HPE job in a domain whose configuration holds the settings the exporter reads from the
        /// program's App.config (retries, the stand-in's datasets folder); the job hands back what it saw.
        /// </summary>
        private string[] RunHpe(string serverName, CrossAppDomainDelegate job)
        {
            string config = Path.Combine(_dir, "hpe.config");
            File.WriteAllText(config, "<configuration><appSettings><add key='RetryCount' value='2'/><add key='RetryInterval' value='1'/>"
                + "<add key='HPTRIM.DatasetsFolder' value='" + Path.Combine(_dir, "datasets") + "'/></appSettings></configuration>");
            AppDomain domain = AppDomain.CreateDomain("hpe", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                domain.SetData("dir", _dir);
                domain.SetData("server", serverName);
                domain.DoCallBack(job);
                return (string[])domain.GetData("result");
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static HPEContentExporter NewHpeExporter()
        {
            var exporter = new HPEContentExporter();
            exporter.CustomOptions = new CustomOptionsParser().GetCustomOptions(OptionsNode(
                "<CustomOptions ServerName='" + AppDomain.CurrentDomain.GetData("server") + "' Port='1137' DatasetID='D1' Username='exporter' TimeZoneInfoId='UTC' ExportSecurity='true' />"));
            exporter.Init();
            return exporter;
        }

        private static void HpeExportJob()
        {
            string dir = (string)AppDomain.CurrentDomain.GetData("dir");
            HPEContentExporter exporter = NewHpeExporter();
            bool connected = exporter.Connect(null, null, null, false);
            Folder server = exporter.GetRootFolders().Single();
            Folder contracts = exporter.GetSubFolders(server).Single();
            Item[] items = exporter.GetFolderItems(contracts, null, false, 0);
            Item lease = items.Single(i => i.Name.StartsWith("Office lease"));
            string error;
            bool downloaded = exporter.DownloadItem(contracts, lease, dir, "1.txt", out error);
            AccessControlEntry entry = exporter.GetItemACL(lease).Entries.Single();
            AppDomain.CurrentDomain.SetData("result", new[]
            {
                connected.ToString(), string.Join("|", items.Select(i => i.Name).OrderBy(n => n)),
                (string)lease.GetPropertyValue("RecordAuthor"), ((DateTime)lease.GetPropertyValue("RecordDateCreated")).ToString("s"),
                downloaded + " " + error, (entry.PermissionMask == exporter.GetRoles().Single(r => r.Id == "updateDocument").Mask).ToString()
            });
        }

        [Fact]
        public void HpeExport_RecordsOfAFolderWithTheirMetadataAndFiles()
        {
            CreateContracts();

            string[] result = RunHpe("hpec.local", HpeExportJob);

            Assert.Equal("True", result[0]);
            Assert.Equal("Office lease_C_1.txt|plan_Contracts_plan.docx", result[1]);
            Assert.Equal("Alice", result[2]);
            Assert.Equal("2020-03-01T10:00:00", result[3]);
            Assert.Equal("True ", result[4]);
            Assert.Equal("lease text", File.ReadAllText(Path.Combine(_dir, "1.txt")));
            // Bob is on two access lists: one entry, with the stronger role.
            Assert.Equal("True", result[5]);
        }

        /// <summary>The dataset D1 with the folder Contracts: a record with its metadata and files, and a plain file.</summary>
        private void CreateContracts()
        {
            string folder = Path.Combine(_dir, "datasets", "D1", "Contracts");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "lease.txt"), "lease text");
            File.WriteAllLines(Path.Combine(folder, "lease.txt.meta"), new[] { "Number=C/1", "RecordTitle=Office lease", "RecordAuthor=Alice", "RecordDateCreated=2020-03-01T10:00:00", "CanView=Bob", "CanModify=Bob" });
            File.WriteAllText(Path.Combine(folder, "plan.docx"), "plan");
        }

        [Fact]
        public void HpeExport_TheExporterProgramExportsTheFolderIntoTheHpeContentStore()
        {
            CreateContracts();
            Environment.SetEnvironmentVariable("HPTRIM_DATASETS_FOLDER", Path.Combine(_dir, "datasets"));
            using (var project = new XmlStoreProject())
            {
                var options = new CustomOptionsParser().GetCustomOptions(OptionsNode("<CustomOptions ServerName='hpec.local' Port='1137' DatasetID='D1' Username='exporter' TimeZoneInfoId='UTC' />"));
                var read = Assert.Single(project.ExportAndLoad<HPEContentXmlInfoStore>("HPE", project.Specification(options, "hpec.local/Contracts_Contracts")).Roots).AllDescendants.ToList();
                Assert.Equal(new[] { "Contracts_Contracts", "Office lease_C_1.txt", "plan_Contracts_plan.docx" }, read.Select(i => i.Name).OrderBy(n => n));
                var record = read.Single(i => i.Name == "Office lease_C_1.txt");
                Assert.Equal("Alice", record.Properties[record.PropertySet["RecordAuthor"]]?.ToString());
            }
        }

        [Fact]
        public void HpeExport_TheExporterProgramKeepsTheTitleAndTheFirstPartAndRelatedRecordFieldsOfARecord()
        {
            CreateContracts();
            Environment.SetEnvironmentVariable("HPTRIM_DATASETS_FOLDER", Path.Combine(_dir, "datasets"));
            using (var project = new XmlStoreProject())
            {
                var options = new CustomOptionsParser().GetCustomOptions(OptionsNode("<CustomOptions ServerName='hpec.local' Port='1137' DatasetID='D1' Username='exporter' TimeZoneInfoId='UTC' />"));
                var read = Assert.Single(project.ExportAndLoad<HPEContentXmlInfoStore>("HPE", project.Specification(options, "hpec.local/Contracts_Contracts")).Roots).AllDescendants;
                var record = read.Single(i => i.Name == "Office lease_C_1.txt");
                Assert.Equal("Office lease", record.Properties[record.PropertySet["RecordTitle"]]?.ToString());
                Assert.All(new[] { "RecordIsRootOfPartSeries", "RecordRelatedRecord" }, id => Assert.NotNull(record.PropertySet[id]));
            }
        }

        [Fact]
        public void HpeExport_TheExporterProgramLoadsAGroupOnARecordsAccessListAsAGroupAndAPersonAsAUser()
        {
            CreateContracts();
            File.WriteAllText(Path.Combine(_dir, "datasets", "D1", "Locations.txt"), "Group;Legal;\nPerson;Bob;bob@example.test\n");
            File.AppendAllText(Path.Combine(_dir, "datasets", "D1", "Contracts", "lease.txt.meta"), "CanSee=Legal\n");
            Environment.SetEnvironmentVariable("HPTRIM_DATASETS_FOLDER", Path.Combine(_dir, "datasets"));
            using (var project = new XmlStoreProject())
            {
                var options = new CustomOptionsParser().GetCustomOptions(OptionsNode("<CustomOptions ServerName='hpec.local' Port='1137' DatasetID='D1' Username='exporter' TimeZoneInfoId='UTC' ExportSecurity='true' />"));
                var store = project.ExportAndLoad<HPEContentXmlInfoStore>("HPE", project.Specification(options, "hpec.local/Contracts_Contracts"));
                var record = Assert.Single(store.Roots).AllDescendants.Single(i => i.Name == "Office lease_C_1.txt");
                Assert.IsType<Talnelio.Common.Security.Group>(store.InfoStoreSecurity[record].Single(e => e.Entity.Name == "Legal").Entity);
                Assert.IsType<Talnelio.Common.Security.User>(store.InfoStoreSecurity[record].Single(e => e.Entity.Name == "Bob").Entity);
            }
        }

        private static void HpeConnectJob()
        {
            HPEContentExporter exporter = NewHpeExporter();
            bool connected = exporter.Connect(null, null, null, false);
            string message;
            bool tested = exporter.TestConnection(out message);
            AppDomain.CurrentDomain.SetData("result", new[] { connected.ToString(), tested.ToString(), message });
        }

        [Fact]
        public void HpeConnect_EmptyServerName_GivesTheExportersMessage()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "datasets", "D1"));

            Assert.Equal(new[] { "False", "False", "Fail to connect the Server" }, RunHpe("", HpeConnectJob));
        }

        private EcmGoogleExporter NewGoogleExporter()
        {
            Environment.SetEnvironmentVariable("GOOGLE_STANDIN_FOLDER", Path.Combine(_dir, "google"));
            var exporter = new EcmGoogleExporter();
            // The options the wizard's Google panel sets.
            exporter.CustomOptions = new GoogleOptions.CustomOptions
            {
                ExportSecurity = true,
                DocumentsFormat = GoogleOptions.DocumentsFormat.DOC,
                SpreadsheetsFormat = GoogleOptions.SpreadsheetsFormat.XLS,
                ContactsEmails = GoogleOptions.EmailAddresses.NoSeparation
            };
            Assert.True(exporter.Init());
            return exporter;
        }

        [Fact]
        public void GoogleExport_DriveFolderWithTwoFiles()
        {
            const string user = GoogleUser;
            CreateDrive();
            EcmGoogleExporter exporter = NewGoogleExporter();

            Assert.True(exporter.Connect(null, user, null));
            Folder server = exporter.GetRootFolders().Single();
            Folder account = exporter.GetSubFolders(server).Single();
            Folder drive = exporter.GetSubFolders(account).Single(f => f.Name == "Google Drive");
            Folder folder = exporter.GetSubFolders(drive).Single();
            Item[] items = exporter.GetFolderItems(folder, null, false, 0);

            Assert.Equal("Reports", folder.Name);
            Assert.Equal(new[] { "q1.txt", "q2.csv" }, items.Select(i => i.Name).OrderBy(n => n));
            string downloads = Path.Combine(_dir, "out");
            Directory.CreateDirectory(downloads);
            string error;
            Assert.True(exporter.DownloadItem(folder, items[0], downloads, "1.bin", out error));
            Assert.Equal(items[0].Name == "q1.txt" ? "first quarter" : "a,b", File.ReadAllText(Path.Combine(downloads, "1.bin")));
        }

        [Fact]
        public void GoogleExport_DomainLevelExportListsEveryUserOfTheDomain()
        {
            CreateDrive();
            // A domain-level export keeps its sign-in in a store of its own.
            string store = new Google.Apis.Util.Store.FileDataStore("Talnelio.Google.Store", false).FolderPath;
            string adminStore = new Google.Apis.Util.Store.FileDataStore("Talnelio.Google.Store.Admin", false).FolderPath;
            Directory.CreateDirectory(adminStore);
            foreach (string token in Directory.GetFiles(store))
                File.Copy(token, Path.Combine(adminStore, Path.GetFileName(token)));
            // 101 users: more than the directory's first page holds.
            for (int i = 0; i < 100; i++)
                Directory.CreateDirectory(Path.Combine(_dir, "google", "user" + i.ToString("000") + "@example.test"));
            EcmGoogleExporter exporter = NewGoogleExporter();
            ((GoogleOptions.CustomOptions)exporter.CustomOptions).DomainLevelExport = true;

            Assert.True(exporter.Connect(null, GoogleUser, null));
            Folder server = exporter.GetRootFolders().Single();

            Assert.Equal(101, exporter.GetSubFolders(server).Length);
        }

        [Fact]
        public void GoogleExport_ACalendarSharedPubliclyGivesItsDefaultRuleAsAGroupEntry()
        {
            CreateDrive();
            string calendars = Path.Combine(_dir, "google", GoogleUser, "Calendars");
            Directory.CreateDirectory(calendars);
            File.WriteAllText(Path.Combine(calendars, "team.json"), "[]");
            // Shared publicly: the rule of the default scope has no scope value.
            File.WriteAllText(Path.Combine(calendars, "team.acl.json"), "[{\"role\":\"reader\",\"scope\":{\"type\":\"default\"}}]");
            EcmGoogleExporter exporter = NewGoogleExporter();

            Assert.True(exporter.Connect(null, GoogleUser, null));
            Folder account = exporter.GetSubFolders(exporter.GetRootFolders().Single()).Single();
            Folder calendar = exporter.GetSubFolders(exporter.GetSubFolders(account).Single(f => f.Name == EcmGoogleExporter.GoogleCalendars)).Single();

            AccessControlList acl = exporter.GetFolderACL(calendar);
            Assert.Equal(2, acl.Entries.Count());
            Assert.Contains(acl.Entries, e => e.IsGroup);
        }

        /// <summary>ann's account folder of the given name (Google Tasks, Google Calendars, Google Contacts).</summary>
        private static Folder AccountFolder(EcmGoogleExporter exporter, string name)
        {
            Folder account = exporter.GetSubFolders(exporter.GetRootFolders().Single()).Single();
            return exporter.GetSubFolders(account).Single(f => f.Name == name);
        }

        [Fact]
        public void GoogleExport_ATaskListLongerThanAPageGivesEveryTaskWithItsStatusAndCompletion()
        {
            CreateDrive();
            string tasks = Path.Combine(_dir, "google", GoogleUser, "Tasks");
            Directory.CreateDirectory(tasks);
            // 21 tasks: one more than the API's first page holds; the first one is done.
            File.WriteAllText(Path.Combine(tasks, "Chores.json"), "[" + string.Join(",", Enumerable.Range(1, 21).Select(i => i == 1
                ? "{\"id\":\"t01\",\"title\":\"Task 01\",\"status\":\"completed\",\"completed\":\"2024-05-02T10:00:00Z\"}"
                : "{\"id\":\"t" + i.ToString("00") + "\",\"title\":\"Task " + i.ToString("00") + "\",\"status\":\"needsAction\"}")) + "]");
            EcmGoogleExporter exporter = NewGoogleExporter();
            ((GoogleOptions.CustomOptions)exporter.CustomOptions).ExportCalendarTask = true;

            Assert.True(exporter.Connect(null, GoogleUser, null));
            Folder chores = exporter.GetSubFolders(AccountFolder(exporter, EcmGoogleExporter.GoogleTasks)).Single();
            Item[] items = exporter.GetFolderItems(chores, null, false, 0);

            Assert.Equal(21, items.Length);
            Item done = items.Single(i => i.Name == "Task 01");
            Assert.Equal("completed", done.GetPropertyValue("taskStatus"));
            Assert.Equal(new DateTime(2024, 5, 2, 10, 0, 0), done.GetPropertyValue("taskCompleted"));
        }

        [Fact]
        public void GoogleExport_ACalendarLongerThanAPageGivesEveryEventAndTheRuleOfItsRecurringEvents()
        {
            CreateDrive();
            string calendars = Path.Combine(_dir, "google", GoogleUser, "Calendars");
            Directory.CreateDirectory(calendars);
            // 251 events: one more than the API's first page holds. The first two repeat weekly with one date
            // left out, the left-out date listed before and after the rule.
            const string rule = "\"RRULE:FREQ=WEEKLY;BYDAY=MO;UNTIL=20240401T100000Z\"", exdate = "\"EXDATE;TZID=UTC:20240108T100000\"";
            File.WriteAllText(Path.Combine(calendars, "team.json"), "[" + string.Join(",", Enumerable.Range(0, 251).Select(i =>
                "{\"id\":\"e" + i.ToString("000") + "\",\"summary\":\"Event " + i.ToString("000") + "\",\"status\":\"confirmed\","
                + "\"created\":\"2024-01-01T09:00:00Z\",\"updated\":\"2024-01-01T09:00:00Z\",\"creator\":{\"email\":\"ann@example.test\"},\"organizer\":{\"email\":\"ann@example.test\"},"
                + "\"start\":{\"dateTime\":\"2024-01-01T10:00:00Z\"},\"end\":{\"dateTime\":\"2024-01-01T11:00:00Z\"}"
                + (i == 0 ? ",\"recurrence\":[" + exdate + "," + rule + "]" : i == 1 ? ",\"recurrence\":[" + rule + "," + exdate + "]" : "") + "}")) + "]");
            EcmGoogleExporter exporter = NewGoogleExporter();

            Assert.True(exporter.Connect(null, GoogleUser, null));
            Folder team = exporter.GetSubFolders(AccountFolder(exporter, EcmGoogleExporter.GoogleCalendars)).Single();
            Item[] items = exporter.GetFolderItems(team, null, false, 0);

            Assert.Equal(251, items.Length);
            foreach (string name in new[] { "Event 000", "Event 001" })
            {
                var pattern = new XmlDocument();
                pattern.LoadXml((string)items.Single(i => i.Name == name).GetPropertyValue("recurrenceData"));
                Assert.Equal("TRUE", pattern.SelectSingleNode("/recurrence/rule/repeat/weekly/@mo")?.Value);
                Assert.Equal("2024-04-01T10:00:00", pattern.SelectSingleNode("/recurrence/rule/windowEnd")?.InnerText);
            }
        }

        [Fact]
        public void GoogleExport_AContactWithoutANameIsExportedWithTheOthers()
        {
            CreateDrive();
            File.WriteAllText(Path.Combine(_dir, "google", GoogleUser, "Contacts.json"),
                "[{\"resourceName\":\"people/c1\",\"names\":[{\"metadata\":{\"source\":{\"id\":\"c1\"}},\"displayName\":\"Bob Stone\",\"givenName\":\"Bob\",\"familyName\":\"Stone\"}]},"
                + "{\"resourceName\":\"people/c2\",\"emailAddresses\":[{\"value\":\"kim@example.test\"}]}]");
            EcmGoogleExporter exporter = NewGoogleExporter();
            ((GoogleOptions.CustomOptions)exporter.CustomOptions).ExportGoogleContacts = true;

            Assert.True(exporter.Connect(null, GoogleUser, null));
            Item[] items = exporter.GetFolderItems(AccountFolder(exporter, EcmGoogleExporter.GoogleContacts), null, false, 0);

            Assert.Equal(2, items.Length);
            Assert.Contains(items, i => i.Name == "Bob Stone");
        }

        private const string GoogleUser = "ann@example.test";

        /// <summary>ann's Drive with the folder Reports holding two files, and (signedIn) the sign-in an earlier run left.</summary>
        private void CreateDrive(bool signedIn = true)
        {
            const string user = GoogleUser;
            string reports = Path.Combine(_dir, "google", user, "Drive", "Reports");
            Directory.CreateDirectory(reports);
            File.WriteAllText(Path.Combine(reports, "q1.txt"), "first quarter");
            File.WriteAllText(Path.Combine(reports, "q2.csv"), "a,b");
            // The sign-in an earlier run left in the exporter's token store; the stand-in serves ann's content.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_dir, "data"));
            Environment.SetEnvironmentVariable("GOOGLE_STANDIN_ACCOUNT", user);
            if (!signedIn)
                return;
            string store = new Google.Apis.Util.Store.FileDataStore("Talnelio.Google.Store", false).FolderPath;
            Directory.CreateDirectory(store);
            File.WriteAllText(Path.Combine(store, "Google.Apis.Auth.OAuth2.Responses.TokenResponse-" + user),
                "{\"access_token\":\"stored\",\"token_type\":\"Bearer\",\"expires_in\":3600,\"Issued\":\"" + DateTime.Now.ToString("o") + "\",\"IssuedUtc\":\"" + DateTime.UtcNow.ToString("o") + "\"}");
        }

        [Fact]
        public void GoogleExport_TheExporterProgramOfANewUserSignsInAndExportsTheFolderIntoTheGoogleStore()
        {
            // A new user: no sign-in stored; the program signs in at the sign-in stand-in, through a browser
            // (xdg-open runs the one BROWSER names) that follows its answer back to the program.
            CreateDrive(false);
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            string signIn = "http://localhost:" + ((System.Net.IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            Environment.SetEnvironmentVariable("GOOGLE_SIGNIN_URL", signIn);
            Environment.SetEnvironmentVariable("BROWSER", "curl -sL -o /dev/null");
            using (var signInServer = new GoogleStandIn.SignInServer(signIn, () => GoogleUser))
            using (var project = new XmlStoreProject())
            {
                signInServer.Start();
                var specification = project.Specification(NewGoogleExporter().CustomOptions, "Google/" + GoogleUser + "/Google Drive/Reports", "", GoogleUser);
                var read = Assert.Single(project.ExportAndLoad<GoogleXmlInfoStore>("Google", specification).Roots).AllDescendants.ToList();
                Assert.Equal(new[] { "Reports", "q1.txt", "q2.csv" }, read.Select(i => i.Name).OrderBy(n => n, StringComparer.Ordinal));
                var file = read.Single(i => i.Name == "q1.txt");
                Assert.Equal(GoogleUser, file.Properties[file.PropertySet["owner"]]?.ToString());
                Assert.True(File.Exists(Path.Combine(new Google.Apis.Util.Store.FileDataStore("Talnelio.Google.Store", false).FolderPath, "Google.Apis.Auth.OAuth2.Responses.TokenResponse-" + GoogleUser)));
            }
        }

        [Fact]
        public void GoogleConnect_NoAccount_GivesTheExportersMessage()
        {
            EcmGoogleExporter exporter = NewGoogleExporter();

            Assert.False(exporter.Connect(null, "", null));
            string message;
            Assert.False(exporter.TestConnection(out message));
            Assert.Equal("Failed connecting to Google", message);
        }

        private static void HpeDirectRootJob()
        {
            var exporter = new HPEContentExporter();
            exporter.CustomOptions = new CustomOptionsParser().GetCustomOptions(OptionsNode(
                "<CustomOptions ServerName='hpec.local' Port='1137' DatasetID='D1' Username='exporter' TimeZoneInfoId='UTC'><AdditionalRootFolders><string>Contracts</string></AdditionalRootFolders></CustomOptions>"));
            exporter.Init();
            exporter.Connect(null, null, null, false);
            Folder[] roots = exporter.GetRootFolders();
            Folder[] direct = exporter.GetSubFolders(roots.Single(f => f.Href == "DirectRoots"));
            Folder[] server = exporter.GetSubFolders(roots[0]);
            AppDomain.CurrentDomain.SetData("result", new[] { string.Join("|", direct.Select(f => f.Id)), string.Join("|", server.Select(f => f.Id)) });
        }

        [Fact]
        public void HpeExport_ARecordListedAsAnAdditionalRootIsLeftOutOfTheServersFolders()
        {
            CreateContracts();
            Directory.CreateDirectory(Path.Combine(_dir, "datasets", "D1", "Archive"));

            Assert.Equal(new[] { "Contracts", "Archive" }, RunHpe("hpec.local", HpeDirectRootJob));
        }
    }
}
