using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Talnelio.Common.Commands;
using Talnelio.Common.MessageBoxes;
using Talnelio.DE2;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.XmlStore;
using Xunit;

namespace Deployer.Tests
{
    public class XmlStoreTests : IDisposable
    {
        private readonly XmlStoreProject _project = new XmlStoreProject();

        public void Dispose()
        {
            _project.Dispose();
        }

        private const string Export = @"<exportData connection='http://localhost/wiki' fullDownload='false'>
  <ecm type='Confluence'/>
  <properties>
    <property id='title' title='Title' type='ShortText'/>
    <property id='author' title='Author' type='User'/>
    <property id='status' title='Status' type='Choice'><choices><choice>Draft</choice><choice>Final</choice></choices></property>
    <property id='tags' title='Tags' type='MultipleChoice'><choices><choice>red</choice><choice>blue</choice></choices></property>
    <property id='shape' title='Shape' type='Polygon'/>
  </properties>
  <propertySets>
    <propertySet name='Space' forFolder='true'><properties><property id='title' isDisplayName='true'/></properties></propertySet>
    <propertySet name='Page' forFolder='false'><properties><property id='title' isDisplayName='true'/><property id='author'/><property id='status'/><property id='tags'/><property id='shape'/></properties></propertySet>
  </propertySets>
  <folders>
    <folder name='Team' href='http://localhost/wiki/team' propertySet='Space'>
      <propertySets><propertySet ref='Page'/></propertySets>
      <properties><property ref='title'>Team space</property></properties>
    </folder>
  </folders>
  <documents>
    <document name='Home.html' folderRef='http://localhost/wiki/team' href='http://localhost/wiki/team/home' propertySet='Page'>
      <properties><property ref='title'>Home</property><property ref='author'>ann</property><property ref='status'>Final</property>
        <property ref='tags'><val>red</val><val>blue</val></property><property ref='shape'>square</property></properties>
    </document>
    <document name='Readme.txt' href='http://localhost/wiki/readme' propertySet='Page'/>
    <document name='Lost.txt' folderRef='http://localhost/wiki/gone' href='http://localhost/wiki/gone/lost' propertySet='Page'/>
  </documents>
</exportData>";

        [Fact]
        public void AnExportIsReadIntoTheStoreWithItsItemsAndProperties()
        {
            var store = _project.Load<ConfluenceXmlInfoStore>("Wiki", Export);

            var root = Assert.Single(store.Roots);
            Assert.Equal("Wiki", root.Name);
            // A document without a folder is the root's; one whose folder the export lacks is left out.
            Assert.Equal(new[] { "Home.html", "Readme.txt", "Team" }, root.AllDescendants.Select(i => i.Name).OrderBy(n => n).ToArray());
            var page = root.AllDescendants.Single(i => i.Name == "Home.html");
            Assert.Equal("Page", page.PropertySet.Name);
            Assert.Equal("ann", page.Properties[page.PropertySet["author"]]?.ToString());
            Assert.Equal("Final", page.Properties[page.PropertySet["status"]]?.ToString());
            Assert.Equal("http://localhost/wiki/team/home", page.Properties[page.PropertySet["href"]]?.ToString());
            // A multiple choice keeps every value; a type the Deployer does not know is read as short text.
            Assert.Equal(new[] { "red", "blue" }, (string[])page.Properties[page.PropertySet["tags"]]);
            Assert.Equal(PropertyType.ShortText, page.PropertySet["shape"].PropertyType);
            Assert.Equal("square", page.Properties[page.PropertySet["shape"]]?.ToString());
        }

        // The export wizard's command, once the exporter has written its package, asks LoadExportedTDX through 063's
        // suggestion command; answered Yes, the load form opens with the package and its OK loads it. In a domain
        // of its own: the main window keeps its handlers of the commands' static events.
        [Fact]
        public void TheQuestionAfterAnExportAnsweredYesLoadsThePackageIntoItsStore()
        {
            AppDomain domain = AppDomain.CreateDomain("deployer", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(AnswerYesAfterAnExport);
                var result = (string[])domain.GetData("result");
                Assert.Contains("Confluence", result[0]);
                Assert.Equal("Wiki:Home.html,Readme.txt,Team", result[1]);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void AnswerYesAfterAnExport()
        {
            var asked = new List<string>();
            using (var project = new XmlStoreProject())
            using (var form = new MainForm())
            using (var timer = new System.Windows.Forms.Timer { Interval = 300 })
            {
                var store = project.NewStore<ConfluenceXmlInfoStore>();
                // Where the exporter writes its package: <destination>\<exporter>\exportData.tdx.
                string tdx = Path.Combine(project.Dir, "Wiki", "Confluence", "exportData.tdx");
                Directory.CreateDirectory(Path.GetDirectoryName(tdx));
                File.WriteAllText(tdx, Export);
                timer.Tick += (sender, e) =>
                {
                    foreach (Form open in Application.OpenForms.Cast<Form>().ToList())
                        if (open is MessageBoxForm)
                        {
                            asked.Add(open.Controls.OfType<Label>().First().Text);
                            var yes = open.Controls.Cast<Control>().SelectMany(c => c.Controls.OfType<Button>()).FirstOrDefault(b => b.DialogResult == DialogResult.Yes);
                            if (yes != null) yes.PerformClick(); else open.Close();
                        }
                        else if (open is LoadXmlFileForm)
                            ((Button)open.AcceptButton).PerformClick();
                        else if (open != form)
                            open.Close(); // the getting-started wizard the main window opens with
                };
                timer.Start();
                form.Show();
                DEContext.OpenProject(store.InfoProject);
                new StartSuggestLoadExportedDataCommand(form.GetVisualManager(store), null, string.Empty, tdx).Execute();
                // The load and the save after it run on their own threads.
                for (int i = 0; i < 300 && (store.Roots.Count == 0 || CommandManager.RunningCommands.Count > 0); i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(100);
                }
                string roots = string.Join("|", store.Roots.Select(r => r.Name + ":" + string.Join(",", r.AllDescendants.Select(i => i.Name).OrderBy(n => n, StringComparer.Ordinal))));
                AppDomain.CurrentDomain.SetData("result", new[] { string.Join("|", asked), roots });
            }
        }
    }
}
