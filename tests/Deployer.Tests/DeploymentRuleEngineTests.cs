using System;
using System.IO;
using System.Linq;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.FileSystem;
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
    }
}
