using System;
using System.IO;
using System.Reflection;
using Talnelio.Common;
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
        /// past the licence check of its upload (UploadPastTheCheck), with its properties.
        /// </summary>
        public void WriteThroughManager(string site, Guid listId, string name, string phase)
        {
            string url = site + "/Docs/" + name, source = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            File.WriteAllText(source, name);
            var netConfig = new SPS2003NetworkConfiguration();
            netConfig.SetGlobalCredentials("deployer", "secret");
            UploadPastTheCheck(new SP2013RemoteContentsManager(netConfig, (ADSecurityEntityCollection)new ADSecurityEntityCollectionSync()),
                new HandlerListItem(name, url, null, new SPList("Docs", site + "/Docs", new Site(Guid.Empty, "Team", site), listId), new PropertyCollection(new[] {
                    new Property("_tzSourceUrl", "_tzSourceUrl", PropertyType.Text, "file://src/" + name), new Property("Phase", "Phase", PropertyType.Text, phase) })), source);
            File.Delete(source);
        }

        /// <summary>
        /// A version of a document uploaded as the SharePoint Online contents manager uploads it (the request as its
        /// UploadDocument makes it), going on past the licence check of its UploadDocumentVersion as that goes on
        /// (043 SP2013RemoteContentsManager.DocumentVersionUpload.cs): the list as it reads it, with Overwrite the delete of the file at the URL,
        /// the item of the upload's values, the upload through the client context, the values into that same version
        /// (UpdateItemProperties with overwrite), then its system values (UpdateSystemProps). Returns the item's id.
        /// Overwrite is as the committer hands it to PutVersions for the option in force (062 UploadSPS2003FileCommand)
        /// and PutVersions to a document's first version (UploadDocumentVersions).
        /// </summary>
        public static int UploadPastTheCheck(SP2013RemoteContentsManager manager, HandlerListItem destItem, string content, bool firstVersion = true)
        {
            var request = new UploadDocumentRequest { WebUrl = destItem.List.ParentSite.Url, ListId = destItem.List.Guid, Overwrite = firstVersion &&
                Options.OptionHandleExistingItem != HandleExistingItem.Overwrite && Options.OptionHandleExistingItem != HandleExistingItem.IncrementalMigrationAddVersion, Metadata = new ItemMetadata {
                ItemUrl = destItem.Url, ItemId = int.TryParse(destItem.Id, out int itemId) ? itemId : -1, CheckInComment = destItem.VersionComments,
                Properties = SPSUtils.BuildPropertiesDictionary(destItem), VersionNumber = destItem.Version } };
            var list = ((ApiHandlerBase)typeof(SP2013RemoteContentsManager).GetField("SharePointApiHandler", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager))
                .ReadList(request.WebUrl, request.ListId.ToString());
            var context = Admin.GetAuthenticatedClientContext(request.WebUrl);
            if (request.Overwrite)
                try
                {
                    var existing = context.Web.GetFileByServerRelativeUrl(destItem.Url.Split(new[] { "//" + new Uri(destItem.Url).Authority }, StringSplitOptions.None)[1]);
                    context.Load(existing);
                    existing.DeleteObject();
                    context.ExecuteQuery();
                }
                catch (Exception) { } // as there, a file not there yet is only logged
            var listItem = new HandlerListItem(request.Metadata.ItemId.ToString(), destItem.Url, request.Metadata.ItemId.ToString(), list, (PropertyCollection)typeof(SP2013RemoteContentsManager).Assembly
                .GetType("Talnelio.Common.SP2013OnlineHandler.PropertyCollectionFromItemMetaData").GetMethod("CreateFromItemMetaData").Invoke(null, new object[] { request.Metadata, list }));
            var uploaded = ClientContextHandler.UploadDocUsingClientContext(content, context, list, request, string.Empty, listItem, out int id, out _, destItem.Url.Substring(destItem.Url.LastIndexOf('/') + 1));
            manager.UpdateItemProperties(list, uploaded, context, SPSUtils.BuildPropertiesDictionary(listItem), list.ParentSiteUrl, Microsoft.SharePoint.Client.FileSystemObjectType.File, null, true, true, out _);
            MethodInfo Private(string name) => typeof(SP2013RemoteContentsManager).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic);
            Private("UpdateSystemProps").Invoke(manager, new object[] { request.WebUrl, list, id, request.Metadata.ItemUrl, request.Metadata.Properties, false,
                Private("GetModerationStatus").Invoke(manager, new object[] { request.Metadata.Properties }), false, null });
            return id;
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
