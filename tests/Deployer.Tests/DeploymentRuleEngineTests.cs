using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.FileSystem;
using Talnelio.DE2.OptionPanels;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;
using Talnelio.DeploymentRuleEngine.Actions;
using Talnelio.DeploymentRuleEngine.Conditions;
using Xunit;

namespace Deployer.Tests
{
    public class DeploymentRuleEngineTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "dre-" + Guid.NewGuid().ToString("N"));

        public DeploymentRuleEngineTests()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "Reports"));
            Directory.CreateDirectory(Path.Combine(_dir, "Empty"));
            File.WriteAllText(Path.Combine(_dir, "Reports", "q1.csv"), "a,b");
            File.WriteAllText(Path.Combine(_dir, "Reports", "q2.csv"), "c,d");
        }

        public void Dispose() { Directory.Delete(_dir, true); }

        [Fact]
        public void TheFirstRuleWhoseConditionsHoldSetsTheFolderOptionsAndTheRestAreSkipped()
        {
            var store = new FileSystemInfoStore();
            var command = new AddFileSystemRootCommand(store, "Docs", _dir, false);
            Assert.True(command.Execute(), command.Exception?.ToString());
            var root = store.Roots.Single();
            var reports = (CompositeInfoItem)root.AllDescendants.Single(i => i.Name == "Reports");
            var empty = (CompositeInfoItem)root.AllDescendants.Single(i => i.Name == "Empty");

            // Folders with more than one document go on the top navigation bar; any other folder
            // inherits the navigation.
            var busy = new DeploymentRule("Busy folders");
            busy.Conditions.Add(new CountNumberOfItems(ComparerOperator.GreaterThan, 1, false, false));
            busy.Actions.Add(new SetDeployOption(DeployOptionName.OnTopNavigationBar, "true"));
            var others = new DeploymentRule("Other folders");
            others.Actions.Add(new SetDeployOption(DeployOptionName.InheritNavigation, "true"));
            var ruleSet = new DeploymentRulesSet("Folders") { StoreType = InfoStoreType.FileSystem };
            ruleSet.AddRule(busy);
            ruleSet.AddRule(others);

            var options = new DeployItemsOptions(new InfoItemCollection { root }, root, null);
            ruleSet.Execute(options, reports);
            ruleSet.Execute(options, empty);

            Assert.True(options[reports].OnTopNavigationBar);
            Assert.False(options[reports].InheritNavigation);
            Assert.False(options[empty].OnTopNavigationBar);
            Assert.True(options[empty].InheritNavigation);
        }

        // A typed value that is no yes/no for a yes/no property only fails to match; the next value is still tried.
        [Fact]
        public void AValueOfTheWrongTypeDoesNotMatchAndTheNextValueIsTried()
        {
            var store = new FileSystemInfoStore();
            Assert.True(new AddFileSystemRootCommand(store, "Docs", _dir, false).Execute());
            var root = store.Roots.Single();
            var reports = (CompositeInfoItem)root.AllDescendants.Single(i => i.Name == "Reports");
            var visible = new DeploymentRule("Visible folders");
            visible.Conditions.Add(new IsSourcePropertyValue("IsHidden", "no", "false"));
            visible.Actions.Add(new SetDeployOption(DeployOptionName.OnTopNavigationBar, "true"));
            var ruleSet = new DeploymentRulesSet("Folders") { StoreType = InfoStoreType.FileSystem };
            ruleSet.AddRule(visible);

            var options = new DeployItemsOptions(new InfoItemCollection { root }, root, null);
            ruleSet.Execute(options, reports);

            Assert.True(options[reports].OnTopNavigationBar);
        }

        // "Look recursive" without "Consider folders": the files in a subfolder are what the condition reads.
        [Fact]
        public void AllSubitemsLookIntoSubfoldersWithoutTakingTheFoldersOwnValues()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "Archiv", "2023"));
            File.WriteAllText(Path.Combine(_dir, "Archiv", "2023", "q.csv"), "a,b");
            var store = new FileSystemInfoStore();
            Assert.True(new AddFileSystemRootCommand(store, "Docs", _dir, false).Execute());
            var root = store.Roots.Single();
            var archive = (CompositeInfoItem)root.AllDescendants.Single(i => i.Name == "Archiv");
            var small = new DeploymentRule("Small files only");
            small.Conditions.Add(new AllChildrenPropertyValue("Size", AllChildrenPropertyValueFlags.LookRecursive, "3"));
            small.Actions.Add(new SetDeployOption(DeployOptionName.OnTopNavigationBar, "true"));
            var ruleSet = new DeploymentRulesSet("Folders") { StoreType = InfoStoreType.FileSystem };
            ruleSet.AddRule(small);

            var options = new DeployItemsOptions(new InfoItemCollection { root }, root, null);
            ruleSet.Execute(options, archive);

            Assert.NotNull(options[archive]);
            Assert.True(options[archive].OnTopNavigationBar);
        }

        [Fact]
        public void TheRuleSetChosenInTheRuleEnginePanelIsTheOneADeployPlansBy()
        {
            string tree = Path.Combine(_dir, "Projekte"), rules = Path.Combine(_dir, "Regeln");
            Directory.CreateDirectory(Path.Combine(tree, "Unterlagen Büro"));
            Directory.CreateDirectory(rules);
            // The rule parts a rule set may hold are read from RuleEngine.xml beside the program's exe (here the runner).
            string parts = Path.Combine(Talnelio.Common.Utils.GetExeFilePath(), "RuleEngine.xml");
            string before = File.Exists(parts) ? File.ReadAllText(parts) : null;
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(DeploymentRulesSet).Assembly.Location), "RuleEngine.xml"), parts, true);
            // A rule set of one's own: every folder renamed.
            var archive = new DeploymentRule("Archiv");
            archive.Actions.Add(new SetTitle("{#ITEM:Name} Archiv"));
            var ruleSet = new DeploymentRulesSet("Ordner ins Archiv") { StoreType = InfoStoreType.FileSystem };
            ruleSet.AddRule(archive);
            try
            {
                ruleSet.SaveToFile(Path.Combine(rules, "Archiv." + DeploymentRulesSet.RulesSetFileExtension));

                // Tools > Options, Rule Engine: no rule set chosen yet; the folder added, Update, the rule set ticked.
                Options.OptionSelectedRuleSets = new Dictionary<string, string>();
                var panel = new RuleEnginePanel();
                ((TextBox)panel.Controls.Find("textBoxRulesSetLocations", true).Single()).Lines = new[] { rules };
                ((Button)panel.Controls.Find("btnUpdate", true).Single()).PerformClick();
                ((ListView)panel.Controls.Find("listViewRulesSets", true).Single()).Items.Cast<ListViewItem>().Single().Checked = true;

                var store = new FileSystemInfoStore();
                Assert.True(new AddFileSystemRootCommand(store, "Projekte", tree, false).Execute());
                var root = store.Roots.Single();
                var options = new DeployItemsOptions(new InfoItemCollection { root }, root, null);
                options.CreateOptions(root);
                Assert.Equal("Unterlagen Büro Archiv", options[(CompositeInfoItem)root.AllDescendants.Single(i => i.Name == "Unterlagen Büro")].Title);
            }
            finally
            {
                if (before == null)
                    File.Delete(parts);
                else
                    File.WriteAllText(parts, before);
            }
        }

        // A chosen File System rule set (it also stands for HyperWave) that is no longer in the locations: Update names it once.
        [Fact]
        public void ARemovedRuleSetIsNamedOnceInTheWarning()
        {
            string rules = Path.Combine(_dir, "Regeln"), file = Path.Combine(_dir, "Archiv." + DeploymentRulesSet.RulesSetFileExtension);
            Directory.CreateDirectory(rules);
            File.WriteAllText(file, "");
            Options.OptionSelectedRuleSets = new Dictionary<string, string> { { "FileSystem", file } };
            var panel = new RuleEnginePanel();
            ((TextBox)panel.Controls.Find("textBoxRulesSetLocations", true).Single()).Lines = new[] { rules };
            var shown = new List<string>();
            using (var user = new Timer { Interval = 200 })
            {
                user.Tick += (sender, e) => Application.OpenForms.OfType<Talnelio.Common.MessageBoxes.MessageBoxForm>().ToList().ForEach(f => { shown.AddRange(f.Controls.Find("label", true).Select(l => l.Text)); f.Close(); });
                user.Start();
                ((Button)panel.Controls.Find("btnUpdate", true).Single()).PerformClick();
            }
            Assert.Equal(new[] { "The following (previously selected) rule sets were removed:\n " + file }, shown);
        }
    }
}
