using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Xml;
using ConfluenceStandIn;
using Talnelio.Common.EcmConfluenceExporter;
using Talnelio.Common.EcmExporter;
using Xunit;

namespace Deployer.Tests
{
    // 020: the Confluence exporter, run as the export wizard runs it, against the Confluence
    // stand-in serving a space the test writes.
    public class ConfluenceExporterTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "confluence-" + Guid.NewGuid().ToString("N"));
        private readonly ConfluenceServer _server;
        private readonly string _url;

        public ConfluenceExporterTests()
        {
            var space = Path.Combine(_root, "content", "TST");
            Directory.CreateDirectory(Path.Combine(space, "Home.attachments"));
            Directory.CreateDirectory(Path.Combine(space, "Home.comments"));
            File.WriteAllText(Path.Combine(space, "_space.txt"), "Test space");
            File.WriteAllText(Path.Combine(space, "Home.html"), "<p>Start here. See <ac:link><ri:page ri:content-title=\"Plans\" /></ac:link>.</p>");
            File.WriteAllText(Path.Combine(space, "Plans.html"), "<p>The plans.</p>");
            Directory.CreateDirectory(Path.Combine(space, "Plans.versions"));
            File.WriteAllText(Path.Combine(space, "Plans.versions", "1.html"), "<p>First plans.</p>");
            File.WriteAllText(Path.Combine(space, "Plans.versions", "2.html"), "<p>Second plans.</p>");
            File.WriteAllText(Path.Combine(space, "Home.attachments", "report.txt"), "quarterly figures");
            File.WriteAllText(Path.Combine(space, "Home.comments", "1.html"), "<p>Looks good.</p>");

            _url = FreeUrl();
            _server = new ConfluenceServer(_url, Path.Combine(_root, "content"));
            _server.Start();
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_root, true);
        }

        // An address on a port where nothing listens.
        private static string FreeUrl()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = "http://localhost:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            return url;
        }

        private static EcmConfluenceExporter NewExporter(bool versions = false)
        {
            // The options as the wizard's saved export parameters give them.
            var xml = new XmlDocument();
            xml.LoadXml("<CustomOptions><ExportPage>true</ExportPage><ExportAttachments>true</ExportAttachments><ExportComments>true</ExportComments>" +
                        "<ExportBlog>false</ExportBlog><ExportEmails>false</ExportEmails><ExportVersions>" + (versions ? "true" : "false") + "</ExportVersions><ExportSecurity>false</ExportSecurity>" +
                        "<ExportBookMarks>false</ExportBookMarks></CustomOptions>");
            var exporter = new EcmConfluenceExporter { CustomOptions = new CustomOptionsParser().GetCustomOptions(xml.DocumentElement) };
            exporter.Init();
            return exporter;
        }

        private static IEnumerable<Folder> Tree(IEcmXmlStoreExporter exporter, Folder folder)
        {
            yield return folder;
            foreach (var sub in exporter.GetSubFolders(folder).SelectMany(child => Tree(exporter, child)))
            {
                yield return sub;
            }
        }

        [Fact]
        public void ExportsSpaceWithTwoPagesAnAttachmentAndAComment()
        {
            var exporter = NewExporter();
            Assert.True(exporter.Connect(_url, "admin", "secret", false));

            // The wizard walks the folder tree, then asks each folder for its items; reading the
            // pages makes the attachment and comment folders beside them.
            var folders = Tree(exporter, exporter.GetRootFolders()[0]).ToList();
            Assert.Contains(folders, f => f.Name == "Test space(TST)");
            var wikiPages = folders.Single(f => f.Name == "Wiki Pages");
            var items = exporter.GetFolderItems(wikiPages, new PropertyValuePair[0], false, 0).ToList();
            foreach (var folder in wikiPages.Parent.ChildFolders.Where(f => f != wikiPages).SelectMany(f => new[] { f }.Concat(f.ChildFolders)).ToList())
            {
                items.AddRange(exporter.GetFolderItems(folder, new PropertyValuePair[0], false, 0));
            }

            Assert.Equal(new[] { "Home.aspx", "Plans.aspx" }, items.OfType<WikiPage>().Select(i => i.Name).OrderBy(n => n));
            var home = (string)items.Single(i => i.Name == "Home.aspx").GetPropertyValue("wikiField");
            Assert.Contains("Start here.", home);
            Assert.Contains("href=\"" + _url.TrimEnd('/') + "/TST/WikiPage/Plans.aspx\"", home);
            Assert.Contains(items, i => i.Parent.Name == "WikiPageComments" && ((string)i.GetPropertyValue("body")).Contains("Looks good."));

            var attachment = items.OfType<Document>().Single(i => (string)i.GetPropertyValue("fileName") == "report.txt");
            Assert.Equal("Home", attachment.Parent.Name);
            var target = Path.Combine(_root, "out");
            Directory.CreateDirectory(target);
            Assert.True(exporter.DownloadItem(attachment.Parent, attachment, target, "report.txt", out var error), error);
            Assert.Equal("quarterly figures", File.ReadAllText(Path.Combine(target, "report.txt")));

            exporter.Close();
        }

        [Fact]
        public void HeadingNamesInAPagesTextStayAsWritten()
        {
            var body = ExportedBody("Notes", "<h1>Plan</h1><p>Rooms h1 and h2 are booked.</p>");
            Assert.Contains("<h2>Plan</h2>", body);
            Assert.Contains("Rooms h1 and h2 are booked.", body);
        }

        [Fact]
        public void AnAnchorLinkOnItsOwnPageLeadsToTheAnchor()
        {
            var body = ExportedBody("Team Notes", "<p><ac:structured-macro ac:name=\"anchor\"><ac:parameter ac:name=\"\">top</ac:parameter></ac:structured-macro>Agenda</p>" +
                                                  "<p><ac:link ac:anchor=\"top\"><ac:plain-text-link-body><![CDATA[Back to top]]></ac:plain-text-link-body></ac:link></p>");
            var id = Regex.Match(body, "class=\"confluence-anchor-link\" id=\"([^\"]*)\"").Groups[1].Value;
            Assert.Equal("team+notes-top", id);
            Assert.Contains("href=\"#" + id + "\"", body);
        }

        // Exports a space of one page with the given body from a stand-in of its own and returns
        // the page's body as exported.
        private static string ExportedBody(string title, string pageBody)
        {
            var root = Path.Combine(Path.GetTempPath(), "confluence-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "TST"));
            File.WriteAllText(Path.Combine(root, "TST", title + ".html"), pageBody);
            var url = FreeUrl();
            try
            {
                using (var server = new ConfluenceServer(url, root))
                {
                    server.Start();
                    var exporter = NewExporter();
                    Assert.True(exporter.Connect(url, "admin", "secret", false));
                    var wikiPages = Tree(exporter, exporter.GetRootFolders()[0]).Single(f => f.Name == "Wiki Pages");
                    var page = exporter.GetFolderItems(wikiPages, new PropertyValuePair[0], false, 0).Single(i => i.Name == title + ".aspx");
                    exporter.Close();
                    return (string)page.GetPropertyValue("wikiField");
                }
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void TheExporterProgramExportsTheSpaceIntoTheConfluenceStore()
        {
            using (var project = new XmlStoreProject())
            {
                var specification = project.Specification(NewExporter(true).CustomOptions, "Confluence Server/Test space(TST)", _url, "admin", "secret");
                var read = Assert.Single(project.ExportAndLoad<Talnelio.DE2.XmlStore.ConfluenceXmlInfoStore>("Wiki", specification).Roots).AllDescendants.ToList();
                Assert.Equal(new[] { "Home.aspx", "Plans.aspx" }, read.Where(i => i.PropertySet.Name == "WikiPage").Select(i => i.Name).OrderBy(n => n));
                var page = read.Single(i => i.Name == "Home.aspx");
                Assert.Contains("Start here.", page.Properties[page.PropertySet["wikiField"]]?.ToString());
                // Plans with its two earlier versions, each with its own text.
                var plans = read.Single(i => i.Name == "Plans.aspx").Versions.ToList();
                Assert.Equal(new[] { "1", "2", "3" }, plans.Select(v => v.Version));
                Assert.Equal(new[] { "First plans.", "Second plans.", "The plans." }, plans.Select(v => Regex.Match(v.Properties[v.PropertySet["wikiField"]].ToString(), "<p>(.*?)</p>").Groups[1].Value));
                // The folders reading the pages made: the page's attachment and its comment.
                Assert.Contains(read, i => i.Name == "report_txt" && i.PropertySet.Name == "Attachment");
                Assert.Contains(read, i => i.Name == "Re: Home" && i.PropertySet.Name == "Comment");
            }
        }

        [Fact]
        public void TheExporterProgramWithAWrongAddressSaysItCouldNotConnect()
        {
            using (var project = new XmlStoreProject())
            {
                var wrong = FreeUrl();
                var specification = project.Specification(NewExporter().CustomOptions, "Confluence Server/Test space(TST)", wrong, "admin", "secret");
                var tool = Path.Combine(Path.GetDirectoryName(typeof(EcmConfluenceExporter).Assembly.Location), "Exporters", "Confluence", "TalnelioExporter.exe");
                Assert.Equal(1, XmlStoreProject.RunExporter(tool, Path.Combine(project.Dir, "results.xml"), specification, out var errors));
                Assert.Equal("Could not connect to Confluence: Error connecting to Confluence server url '" + wrong + "'.\nPlease check ServerAddress, Username and Password.", errors.Trim());
            }
        }

        [Fact]
        public void EmptyServerUrlGivesTheExportersMessage()
        {
            var exporter = NewExporter();
            Assert.False(exporter.Connect(string.Empty, "admin", "secret", false));
            Assert.False(exporter.TestConnection(out var message));
            Assert.Equal("Connection url must not be empty", message);
            Assert.Empty(_server.Requests);
        }

        // A space of one page with the given body, exported as the wizard reads it: the page's wiki field.
        private string ExportedPage(string body, string url = null)
        {
            var content = Path.Combine(_root, "one");
            Directory.CreateDirectory(Path.Combine(content, "ONE"));
            File.WriteAllText(Path.Combine(content, "ONE", "Page.html"), body);
            url = url ?? FreeUrl();
            using (var server = new ConfluenceServer(url, content))
            {
                server.Start();
                var exporter = NewExporter();
                Assert.True(exporter.Connect(url, "admin", "secret", false));
                var wikiPages = Tree(exporter, exporter.GetRootFolders()[0]).Single(f => f.Name == "Wiki Pages");
                var page = exporter.GetFolderItems(wikiPages, new PropertyValuePair[0], false, 0).OfType<WikiPage>().Single();
                exporter.Close();
                return (string)page.GetPropertyValue("wikiField");
            }
        }

        [Fact]
        public void ABlogPostLinkKeepsItsLinkText()
        {
            var page = ExportedPage("<p>See <ac:link><ri:blog-post ri:content-title=\"News\" ri:posting-day=\"2014/03/07\" /><ac:plain-text-link-body><![CDATA[the latest news]]></ac:plain-text-link-body></ac:link>.</p>");
            Assert.Contains("/display/ONE/2014/03/07/News\">the latest news</a>", page);
        }

        [Fact]
        public void AnImageOfThePagesAttachmentPointsIntoTheWikiPagesAttachmentsFolder()
        {
            var page = ExportedPage("<p><ac:image><ri:attachment ri:filename=\"photo.png\" /></ac:image></p>");
            Assert.Contains("/ONE/Wiki Pages Attachments/Page/photo.png\"", page);
        }

        [Fact]
        public void APagePropertiesReportWithNoPagesYetIsShownAsItsTable()
        {
            // The server's preview of the report: its table, no page listed yet.
            var url = FreeUrl();
            using (var preview = new HttpListener())
            {
                preview.Prefixes.Add(url + "rest/tinymce/");
                preview.Start();
                System.Threading.Tasks.Task.Run(() =>
                {
                    var context = preview.GetContext();
                    var html = System.Text.Encoding.UTF8.GetBytes("<table class=\"aui metadata-summary-macro\"><tr><th>Title</th><th>Owner</th></tr></table>");
                    context.Response.OutputStream.Write(html, 0, html.Length);
                    context.Response.Close();
                });
                var page = ExportedPage("<p><ac:structured-macro ac:name=\"detailssummary\"><ac:parameter ac:name=\"cql\">label = \"status\"</ac:parameter></ac:structured-macro></p>", url);
                Assert.Contains("<th>Owner</th>", page);
            }
        }

        [Fact]
        public void AnItemTypeFilterForBlogPostsKeepsABlogPost()
        {
            var content = Path.Combine(_root, "blog");
            Directory.CreateDirectory(Path.Combine(content, "BLG"));
            File.WriteAllText(Path.Combine(content, "BLG", "News.html"), "<p>Our news.</p>");
            var url = FreeUrl();
            using (var server = new ConfluenceServer(url, content))
            {
                // The stand-in reads pages only: its one page is made a blog post.
                var posts = (System.Collections.IDictionary)typeof(ConfluenceServer).GetField("_content", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(server);
                foreach (var post in posts.Values)
                {
                    post.GetType().GetField("Type").SetValue(post, "blogpost");
                }
                server.Start();
                var xml = new XmlDocument();
                xml.LoadXml("<CustomOptions><ExportPage>true</ExportPage><ExportBlog>true</ExportBlog><ExportVersions>false</ExportVersions><ExportSecurity>false</ExportSecurity></CustomOptions>");
                var exporter = new EcmConfluenceExporter { CustomOptions = new CustomOptionsParser().GetCustomOptions(xml.DocumentElement) };
                exporter.Init();
                Assert.True(exporter.Connect(url, "admin", "secret", false));
                var blogPages = Tree(exporter, exporter.GetRootFolders()[0]).Single(f => f.Name == "Blog Pages");
                var filter = new PropertyValuePair(new Property("itemType", "ItemType", PropertyType.Choice), new FilterValue(ConditionOperator.CSVInclusion, "BlogPage"));
                var items = exporter.GetFolderItems(blogPages, new[] { filter }, false, 0);
                exporter.Close();
                Assert.Equal("News", Assert.Single(items.OfType<BlogPage>()).GetPropertyValue("title"));
            }
        }

        [Fact]
        public void AnItemTypeFilterKeepsTheWikiPagesAndAttachmentsItNames()
        {
            var exporter = NewExporter();
            Assert.True(exporter.Connect(_url, "admin", "secret", false));
            var wikiPages = Tree(exporter, exporter.GetRootFolders()[0]).Single(f => f.Name == "Wiki Pages");
            var filters = new[] { new PropertyValuePair(new Property("itemType", "ItemType", PropertyType.Choice), new FilterValue(ConditionOperator.CSVInclusion, "WikiPage", "Attachment")) };
            var items = exporter.GetFolderItems(wikiPages, filters, false, 0).ToList();
            items.AddRange(exporter.GetFolderItems(wikiPages.Parent.ChildFolders.SelectMany(f => f.ChildFolders).Single(f => f.Name == "Home"), filters, false, 0));
            exporter.Close();
            Assert.Equal(new[] { "Home.aspx", "Plans.aspx" }, items.OfType<WikiPage>().Select(i => i.Name).OrderBy(n => n));
            Assert.Contains(items, i => i is Document && (string)i.GetPropertyValue("fileName") == "report.txt");
        }
    }
}
