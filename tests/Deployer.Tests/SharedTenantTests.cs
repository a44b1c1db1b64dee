using System;
using System.IO;
using Talnelio.Common.Security;
using Talnelio.Common.SP2013OnlineHandler;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler;
using Talnelio.SP2013Online.Utils;
using Xunit;
using File = System.IO.File;
using HandlerListItem = Talnelio.Common.SPS2003Handler.ListItem;
using Property = Talnelio.Common.SPS2003Handler.Property;
using PropertyType = Talnelio.Common.SPS2003Handler.PropertyType;
using Site = Talnelio.Common.SPS2003Handler.Site;

namespace Deployer.Tests
{
    public sealed partial class VerificationRunner
    {
        /// <summary>
        /// A file written into the library "Docs" as the SharePoint Online contents manager (043) writes it
        /// past the licence check of its upload: the file through the client context, then its properties
        /// through the manager, as the committer sets a file's properties.
        /// </summary>
        public void WriteThroughManager(string site, Guid listId, string name, string phase)
        {
            string url = site + "/Docs/" + name, source = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            File.WriteAllText(source, name);
            ClientContextHandler.UploadDocUsingClientContext(source, Admin.GetAuthenticatedClientContext(site), new MSOList { ID = listId, Title = "Docs", ParentSiteUrl = site },
                new UploadDocumentRequest { WebUrl = site, ListId = listId, Metadata = new ItemMetadata() }, "FileSystem", new HandlerListItem(name, url, "1", new PropertyCollection()), out int id, out _, name);
            File.Delete(source);
            var netConfig = new SPS2003NetworkConfiguration();
            netConfig.SetGlobalCredentials("deployer", "secret");
            new SP2013RemoteContentsManager(netConfig, (ADSecurityEntityCollection)new ADSecurityEntityCollectionSync()).SetItemProperty(
                new HandlerListItem(name, url, id.ToString(), new SPList("Docs", site + "/Docs", new Site(Guid.Empty, "Team", site), listId), new PropertyCollection(new[] {
                    new Property("_tzSourceUrl", "_tzSourceUrl", PropertyType.Text, "file://src/" + name), new Property("Phase", "Phase", PropertyType.Text, phase) })));
        }

        /// <summary>The message a file written so under a URL in no site collection fails with.</summary>
        public string WriteFailure(string site)
        {
            try
            {
                WriteThroughManager(site, Guid.NewGuid(), "c.txt", "Open");
                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }

    public sealed class SharedTenantFixture : PostMigrationFixture
    {
        public SharedTenantFixture() : base(true)
        {
        }
    }

    /// <summary>
    /// The SharePoint Online stand-in's tenant kept in one folder (its setting) and shared between
    /// processes: files the Deployer's side writes are verified by the post-migration service (074)
    /// running as its own process.
    /// </summary>
    public class SharedTenantTests : IClassFixture<SharedTenantFixture>
    {
        readonly SharedTenantFixture _fixture;

        public SharedTenantTests(SharedTenantFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void FilesWrittenThroughTheManagerAreVerifiedByTheServiceInAnotherProcess()
        {
            string report = _fixture.Runner.Verify(_fixture.Folder, "http://localhost/sites/accounts", "Done", throughManager: true);

            Assert.Contains("\"Success\"", Array.Find(report.Split('\n'), x => x.StartsWith("\"a.txt\"")));
            string b = Array.Find(report.Split('\n'), x => x.StartsWith("\"b.txt\""));
            Assert.Contains("\"Partially Failed\"", b);
            Assert.Contains("Property : 'Phase' SV : 'Open' TV : 'done'", b);
            Assert.Equal("File Not Found.", _fixture.Runner.WriteFailure("http://localhost/sites/none"));
        }
    }
}
