using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Talnelio.Common;
using Talnelio.Common.Db.SqlOM;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.RuleEngine;
using Talnelio.Common.RuleEngine.Gui;
using EcmProperty = Talnelio.Common.EcmExporter.Property;
using EcmPropertyType = Talnelio.Common.EcmExporter.PropertyType;
using Xunit;

namespace Deployer.Tests
{
    public class CommonLayerTests
    {
        // 039 RuleEngine: the parts 064's conditions and actions build on.
        [DataContract(Namespace = "DRE")]
        [RuleEditor("Deployer.Tests.CommonLayerTests+TitleEditor, Deployer.Tests", typeof(IRuleEditor))]
        public class TitleContains : RuleCondition
        {
            [DataMember] public string Text;
            public TitleContains(string text) { Text = text; }
            public override bool IsComplete { get { return Text != null; } }
            public override double Priority { get { return 1; } }
            protected override bool ConcreteEvaluate(params object[] args) { return ((string)args[0]).Contains(Text); }
            public override void BeginEdit() { }
            public override void EndEdit() { }
            public override void CancelEdit() { }
        }

        [DataContract(Namespace = "DRE")]
        public class Collect : RuleAction
        {
            [DataMember] public List<Guid> RuleIds = new List<Guid>();
            public List<string> Seen = new List<string>();
            public override bool IsComplete { get { return true; } }
            public override double Priority { get { return 1; } }
            protected override void ConcreteExecute(params object[] args) { (Seen = Seen ?? new List<string>()).Add((string)args[0]); }
            public override void ReplaceProjectIDs(Dictionary<Guid, Guid> map) { RuleIds = RuleIds.Select(id => map[id]).ToList(); }
            public override object Clone() { var c = (Collect)base.Clone(); c.RuleIds = new List<Guid>(RuleIds); return c; }
            public override void BeginEdit() { }
            public override void EndEdit() { }
            public override void CancelEdit() { }
        }

        public class TitleEditor : IRuleEditor
        {
            readonly TitleContains _part;
            public TitleEditor(RulePart part) { _part = (TitleContains)part; }
            public LinkLabel GetEventLabel(bool isFirst) { return new LinkLabel(); }
            public LinkLabel GetLabel(bool isFirst) { return new LinkLabel(); }
            public string GetText(bool isFirst) { return GetGeneralText(); }
            public LinkLabel GetGeneralLabel() { return new LinkLabel(); }
            public string GetGeneralText() { return "title contains " + _part.Text; }
        }

        [DataContract(Name = "TestSet", Namespace = "DRE")]
        public class TestRulesSet : RulesSet
        {
            public TestRulesSet() : base("test") { }
            public override IEnumerable<Type> KnownTypes { get { return new[] { typeof(TitleContains), typeof(Collect) }; } }
        }

        static Rule NewRule(string title, string match, Collect action)
        {
            var rule = new Rule(title);
            if (match != null) rule.Conditions.Add(new TitleContains(match));
            rule.Actions.Add(action);
            return rule;
        }

        [Fact]
        public void RulesSetRunsTheFirstCompleteEnabledRuleWhoseConditionsMatch()
        {
            var set = new TestRulesSet();
            var skipped = new Collect();
            var incomplete = new Rule("incomplete");
            incomplete.Conditions.Add(new TitleContains(null));
            incomplete.Actions.Add(skipped);
            var disabled = NewRule("disabled", "Report", skipped);
            disabled.Enabled = false;
            var other = NewRule("other", "Invoice", skipped);
            var hit = new Collect();
            set.AddRule(incomplete);
            set.AddRule(disabled);
            set.AddRule(other);
            set.AddRule(NewRule("reports", "Report", hit));
            set.AddRule(NewRule("after", null, skipped));

            set.Execute("Q3 Report.docx");

            Assert.Equal(new[] { "Q3 Report.docx" }, hit.Seen);
            Assert.Empty(skipped.Seen);
        }

        [Fact]
        public void RulesSetSavedToFileLoadsBackAndRuns()
        {
            var set = new TestRulesSet();
            set.AddRule(NewRule("reports", "Report", new Collect()));
            var file = Path.GetTempFileName();
            try
            {
                set.SaveToFile(file);
                var loaded = RulesSet.LoadFromFile(file, typeof(TestRulesSet), set.KnownTypes);

                var rule = Assert.Single(loaded.AllRules);
                Assert.Equal("reports", rule.Title);
                Assert.Same(loaded, rule.RulesSet);
                Assert.Equal(set.AllRules[0].Id, rule.Id);
                Assert.True(rule.Execute("Report.doc"));
                Assert.False(rule.Execute("Invoice.doc"));
            }
            finally
            {
                File.Delete(file);
            }
            Assert.Throws<FileNotFoundException>(() => RulesSet.LoadFromFile(file, typeof(TestRulesSet), set.KnownTypes));
        }

        [Fact]
        public void ClonedRulesSetPointsRuleReferencesAtTheCopies()
        {
            var set = new TestRulesSet();
            var target = NewRule("target", "x", new Collect());
            var caller = new Collect();
            caller.RuleIds.Add(target.Id);
            set.AddRule(target);
            set.AddRule(NewRule("caller", "y", caller));

            var copy = (RulesSet)set.Clone();

            var copiedTarget = copy.AllRules[0];
            Assert.NotEqual(target.Id, copiedTarget.Id);
            Assert.Equal(new[] { copiedTarget.Id }, ((Collect)copy.AllRules[1].Actions[0]).RuleIds);
            Assert.Equal(new[] { target.Id }, caller.RuleIds);
        }

        [Fact]
        public void CancelledRuleEditRestoresConditionsAndTitle()
        {
            var rule = NewRule("reports", "Report", new Collect());
            rule.BeginEdit();
            rule.Title = "changed";
            rule.Conditions.RemoveAt(0);
            rule.CancelEdit();

            Assert.Equal("reports", rule.Title);
            Assert.False(rule.Execute("Invoice.doc"));
        }

        [Fact]
        public void CancelledListEditsLeaveTheRestoredPartsOnTheirRule()
        {
            var action = new Collect();
            var rule = NewRule("reports", "Report", action);
            var condition = rule.Conditions[0];
            var added = new TitleContains("Q3");
            rule.Conditions.BeginEdit();
            rule.Actions.BeginEdit();
            rule.Conditions.RemoveAt(0);
            rule.Conditions.Add(added);
            rule.Actions.Remove(action);
            rule.Conditions.CancelEdit();
            rule.Actions.CancelEdit();

            Assert.Same(rule, condition.ParentRule);
            Assert.Same(rule, action.ParentRule);
            Assert.Null(added.ParentRule);
        }

        // 039 HtmlFixer: wiki page content as the Online handlers write it.
        [Fact]
        public void HtmlLinksBecomeWikiLinksAndTheOtherTagsStay()
        {
            Assert.Equal("<p>See &lt;Report|http://intranet/Pages/Report.aspx&gt; now</p>",
                HtmlFixer.ConvertHtmlLinkToWikiLink("<p>See <a href=\"http://intranet/Pages/Report.aspx\">[Report]</a> now</p>"));
        }

        [Fact]
        public void RulePartListItemTakesItsTextFromTheEditorTheAttributeNames()
        {
            var item = new RulePartListViewItem(new TitleContains("Report"));
            Assert.Equal("title contains Report", item.Text);
            Assert.Equal(string.Empty, new RulePartListViewItem(new Collect()).Text);
        }

        static void Entry(ZipArchive zip, string name, string text)
        {
            using (var writer = new StreamWriter(zip.CreateEntry(name).Open())) writer.Write(text);
        }

        [Fact]
        public void RulePanelShowsOneLabelPerEditablePartAndRedrawsWhenTheRuleChanges()
        {
            var rule = NewRule("reports", "Report", new Collect());
            using (var panel = new RulePanel())
            {
                Rule modified = null;
                panel.RuleModified += (sender, e) => modified = (Rule)sender;
                panel.DisplayRule(rule);
                Assert.Equal(1, panel.Controls.Count);

                rule.Conditions.Add(new TitleContains("Q3"));

                Assert.Same(rule, modified);
                Assert.Equal(2, panel.Controls.Count);
                Assert.Equal(20, panel.Controls[1].Top);
            }
        }

        // 039 TzDso2007: the custom properties of an Office 2007 file that the SharePoint handlers update.
        [Fact]
        public void Office2007CustomPropertiesAreUpdatedAndConflictingOnesRemoved()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".docx");
            try
            {
                using (var zip = ZipFile.Open(file, ZipArchiveMode.Create))
                {
                    Entry(zip, "[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/></Types>");
                    Entry(zip, "_rels/.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"R1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"word/document.xml\"/></Relationships>");
                    Entry(zip, "word/document.xml", "<document/>");
                }
                Assert.True(TzDso2007.IsOK(file));

                var doc = new TzDso2007(file);
                doc.UpdateProperties(new[] { new DSO2007FProperty("Owner", TzDso2007.PropertyTypes.String, "Ann"), new DSO2007FProperty("Status", TzDso2007.PropertyTypes.String, "Draft") }, true);
                doc.Save();
                doc.Close();
                doc = new TzDso2007(file);
                doc.UpdateProperties(new[] { new DSO2007FProperty("owner", TzDso2007.PropertyTypes.String, "Bob"), new DSO2007FProperty("Missing", TzDso2007.PropertyTypes.String, "x") }, false);
                doc.Save();
                doc.Close();
                TzDso2007.RemoveOffice2007ConflictingProps(file, new List<string> { "status" });

                string xml;
                using (var zip = ZipFile.OpenRead(file))
                using (var reader = new StreamReader(zip.GetEntry("docProps/custom.xml").Open()))
                    xml = reader.ReadToEnd();
                Assert.Contains(">Bob<", xml);
                Assert.DoesNotContain("Status", xml);
                Assert.DoesNotContain("Missing", xml);
            }
            finally
            {
                File.Delete(file);
            }
            File.WriteAllText(file, "plain text");
            Assert.False(TzDso2007.IsOK(file));
            File.Delete(file);
        }
        // 023 EcmExporter: the item model every document-system source fills and writes out.
        static readonly EcmProperty Title = new EcmProperty("title", "Title", EcmPropertyType.ShortText);
        static readonly EcmProperty Created = new EcmProperty("created", "Created", EcmPropertyType.DateTime);

        static PropertySet Set(string id, bool forFolder, params EcmProperty[] properties)
        {
            var set = new PropertySet(id, id, forFolder);
            set.AddProperties(properties);
            return set;
        }

        [Fact]
        public void ExportWritesTheExportedFolderTreeAndItsDocuments()
        {
            var folders = Set("folders", true, Title);
            var root = new Folder(null, "Root", "/root", folders) { Exported = true };
            var sub = new Folder(root, "Sub", "/root/sub", folders) { Exported = true };
            new Folder(root, "Skipped", "/root/skipped", folders);
            sub.AddPropertyValue(Title, "Sub folder");
            var doc = new Document(sub, "Q3 Report.docx", "/root/sub/q3", Set("docs", false, Title, Created), "files/1.docx", "1.0", "first", false, false);
            doc.AddPropertyValue(Title, "Q3 Report");
            doc.AddPropertyValue(Created, new DateTime(2024, 5, 1, 10, 20, 30));

            var text = new StringWriter();
            using (var writer = new XmlTextWriter(text))
            {
                writer.WriteStartElement("export");
                root.WriteXml(writer, null);
                doc.WriteXml(writer, null);
                writer.WriteEndElement();
            }
            var xml = XDocument.Parse(text.ToString()).Root;

            var dir = xml.Element("folder");
            Assert.Equal("Root", (string)dir.Attribute("name"));
            var child = Assert.Single(dir.Element("folders").Elements("folder"));
            Assert.Equal("Sub", (string)child.Attribute("name"));
            var folderProps = child.Element("properties").Elements("property").ToDictionary(p => (string)p.Attribute("ref"), p => p.Value);
            Assert.Equal("Sub folder", folderProps["title"]);
            Assert.Equal("/Root/Sub", folderProps["href"]);
            Assert.Equal("/Root/Sub", folderProps["folderPath"]);
            var item = xml.Element("document");
            Assert.Equal("Q3+Report.docx", (string)item.Attribute("name"));
            Assert.Equal("1.0", (string)item.Attribute("version"));
            var itemProps = item.Element("properties").Elements("property").ToDictionary(p => (string)p.Attribute("ref"), p => p.Value);
            Assert.Equal("Q3 Report", itemProps["title"]);
            Assert.Equal("2024-05-01T10:20:30", itemProps["created"]);
            Assert.Throws<ArgumentException>(() => doc.AddPropertyValue(new EcmProperty("other", "Other", EcmPropertyType.ShortText), "x"));
        }

        [Fact]
        public void FolderGivesDuplicateNamesACounterAndRejectsASecondSubfolderOfTheSameName()
        {
            var folders = Set("folders", true, Title);
            var docs = Set("docs", false, Title);
            var root = new Folder(null, "Root", "/root", folders);
            new Document(root, "report.pdf", "/r1", docs, "", "1", "", false, false);
            new Document(root, "a{b}.txt", "/r2", docs, "", "1", "", false, false);

            Assert.Equal("new.pdf", root.GetUnusedName("new.pdf", null, false));
            Assert.Equal("REPORT_(1).pdf", root.GetUnusedName("REPORT.pdf", null, false));
            new Document(root, "report_(1).pdf", "/r3", docs, "", "1", "", false, false);
            Assert.Equal("report_(2).pdf", root.GetUnusedName("report.pdf", null, false));
            Assert.Equal("a{b}_(1).txt", root.GetUnusedName("a{b}.txt", null, false));

            new Folder(root, "Sub", "/sub", folders);
            Assert.Throws<ArgumentException>(() => new Folder(root, "sub", "/sub2", folders));
        }

        [Fact]
        public void LikeFilterMatchesWildcardsOnWholeValues()
        {
            var root = new Folder(null, "Root", "/root", Set("folders", true, Title));
            var doc = new Document(root, "a.doc", "/a", Set("docs", false, Title), "", "1", "", false, false);
            doc.AddPropertyValue(Title, "Q3 Report");
            System.Func<ConditionOperator, string, bool> passes = (op, pattern) => FilterHelpers.FilterItem(doc, false,
                new[] { new PropertyValuePair(Title, new FilterValue(op, new object[] { pattern })) }, null);

            Assert.True(passes(ConditionOperator.Like, "Q? Rep*"));
            Assert.False(passes(ConditionOperator.Like, "Q? Rep"));
            Assert.False(passes(ConditionOperator.Like, "Q3.Report"));
            Assert.True(passes(ConditionOperator.UnLike, "Invoice*"));
            Assert.True(passes(ConditionOperator.EQ, "Q3 Report"));
        }

        // 018 UserImpersonation: a login name splits into the domain and the user it names, in
        // either form.
        [Fact]
        public void LoginNameGivesItsDomainAndUserInBothForms()
        {
            var backslash = UserImpersonation.CreateCredential(@"CORP\bob", "pw");
            Assert.Equal("CORP", backslash.Domain);
            Assert.Equal("bob", backslash.UserName);
            var at = UserImpersonation.CreateCredential("bob@corp.example", "pw");
            Assert.Equal("corp.example", at.Domain);
            Assert.Equal("bob", at.UserName);
        }

        // 018 SqlOM: a condition on a null value renders the same text each time and keeps the
        // operator it was given.
        [Fact]
        public void ConditionOnANullValueRendersTheSameTextEachTime()
        {
            var condition = new SqlSimpleCondition(new SqlFunctionExpression("Title"), "<>", null);
            Assert.Equal(condition.ToString(), condition.ToString());
            Assert.Equal("<>", condition.ConditionOperator);
        }

        [Fact]
        public void SecurityEntitiesAreWrittenWithTheirMemberReferences()
        {
            var user = new User("u1", "dom\\ann", "Ann Smith", "ann@example.com");
            var group = new Group("g1", "Editors", "", new[] { user }, new[] { new Group("g2", "Sub", "") });
            var text = new StringWriter();
            using (var writer = new XmlTextWriter(text))
            {
                writer.WriteStartElement("entities");
                user.WriteXml(writer);
                group.WriteXml(writer);
                writer.WriteEndElement();
            }
            var xml = XDocument.Parse(text.ToString()).Root;

            Assert.Equal("Ann Smith", (string)xml.Element("user").Attribute("fullName"));
            var written = xml.Element("group");
            Assert.Equal("Editors", (string)written.Attribute("displayName"));
            Assert.Equal("u1", (string)written.Element("userRef").Attribute("id"));
            Assert.Equal("g2", (string)written.Element("groupRef").Attribute("id"));
            Assert.Throws<ArgumentException>(() => group.AddUser(new User("u1", "x", "x", "")));
        }

        // 018 execution reports (the exporter's and the Deployer's): a cleared report starts over, so
        // the run after a failed one gives its own result.
        [Fact]
        public void ClearedReportGivesTheResultOfTheNextRunOnly()
        {
            foreach (IExecutionReport report in new IExecutionReport[] { new EcmExecutionReport(), new ExecutionReport() })
            {
                report.AddEntry(ExecutionReportEntryType.Fatal, "Export stopped");
                report.ClearReport();
                report.AddEntry(ExecutionReportEntryType.Info, "Exported 3 items");
                Assert.Equal(ExecutionReportResult.Success, report.ExecutionResult);
            }
        }

        // 018 execution reports: an entry given with its exception keeps a text holding braces (a
        // SharePoint list id) as written.
        [Fact]
        public void EntryWithAnExceptionKeepsBracesInItsText()
        {
            const string text = "List {6F9619FF-8B86-D011-B42D-00C04FC964FF} was not read";
            foreach (IExecutionReport report in new IExecutionReport[] { new EcmExecutionReport(), new ExecutionReport() })
            {
                ExecutionReport.AddEntry(report, ExecutionReportEntryType.Error, text, new IOException("timeout"));
                Assert.Equal(text, report.Entries.Single().Description);
            }
        }

        // 018 execution report form: the pause button logs what it does, a Pause entry when it
        // pauses and a Resume entry when it resumes.
        [Fact]
        public void PauseButtonLogsPauseThenResume()
        {
            var report = new ExecutionReport();
            bool paused = ExecutionReportForm.Paused;
            ExecutionReportForm.Paused = false;
            try
            {
                using (var form = new ExecutionReportForm("Report", "", report))
                {
                    form.Show();
                    var button = form.Controls.OfType<Button>().Single(b => b.Name == "_btnPauseResume");
                    button.PerformClick();
                    Assert.True(ExecutionReportForm.Paused);
                    Assert.Equal(ExecutionReportEntryType.Pause, report.Entries.Last().EntryType);
                    button.PerformClick();
                    Assert.False(ExecutionReportForm.Paused);
                    Assert.Equal(ExecutionReportEntryType.Resume, report.Entries.Last().EntryType);
                }
            }
            finally
            {
                ExecutionReportForm.Paused = paused;
            }
        }

        // CSV writer: a row with a missing (null) field writes an empty field instead of throwing.
        [Fact]
        public void CsvRowWithAMissingFieldWritesItEmpty()
        {
            var data = Talnelio.Common.CSV.CsvWriter.AddCsvRow(new System.Text.StringBuilder(), "a", null, 3);
            Assert.Equal("a^^3" + Environment.NewLine, data.ToString());
        }

        // SQL object model: wide-character column types map to the Unicode DbTypes.
        [Fact]
        public void WideCharacterColumnTypesMapToUnicodeDbTypes()
        {
            var toDbType = typeof(DbSchemaColumn).Assembly.GetType("Talnelio.Common.Db.SqlOM.OleDbTypeConv").GetMethod("ToDbType");
            System.Func<System.Data.OleDb.OleDbType, object> map = t => toDbType.Invoke(null, new object[] { t });
            Assert.Equal(System.Data.DbType.String, map(System.Data.OleDb.OleDbType.VarWChar));
            Assert.Equal(System.Data.DbType.String, map(System.Data.OleDb.OleDbType.LongVarWChar));
            Assert.Equal(System.Data.DbType.String, map(System.Data.OleDb.OleDbType.BSTR));
            Assert.Equal(System.Data.DbType.StringFixedLength, map(System.Data.OleDb.OleDbType.WChar));
        }

        class RunnableListViewFilter : Talnelio.Common.Windows.ListViewFilter
        {
            public RunnableListViewFilter(TextBox tb, ListView lv) : base(tb, lv) { }
            public void Run() { RunFilter(null); }
        }

        // Reads its text as .NET Framework's box does only on its own thread (Mono's box does not check).
        class UiThreadTextBox : TextBox
        {
            public bool ReadOffUiThread;
            public override string Text
            {
                get { ReadOffUiThread |= InvokeRequired; return base.Text; }
                set { base.Text = value; }
            }
        }

        // List filter: a filter run on a worker thread reads the filter box on the UI thread.
        [Fact]
        public void ListFilterRunOnAWorkerThreadReadsTheFilterBoxOnTheUiThread()
        {
            using (var form = new Form())
            {
                var tb = new UiThreadTextBox();
                var lv = new ListView();
                form.Controls.Add(tb);
                form.Controls.Add(lv);
                lv.Items.Add("alpha");
                lv.Items.Add("beta");
                form.Show();
                var filter = new RunnableListViewFilter(tb, lv);
                tb.Text = "bet";
                var worker = new System.Threading.Thread(filter.Run);
                worker.Start();
                while (worker.IsAlive)
                    Application.DoEvents();
                Application.DoEvents();
                Assert.False(tb.ReadOffUiThread);
                Assert.Equal(new[] { "beta" }, lv.Items.Cast<ListViewItem>().Select(i => i.Text));
                filter.Dispose();
            }
        }
    }
}
