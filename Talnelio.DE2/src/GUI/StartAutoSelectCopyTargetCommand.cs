/*
 * Deploys items into the target store automatically. Execution loads RootDeploySourceTargetInfo
 * entries from the SpecificationFiles folder in the project folder into AutoMigration. It then
 * copies the command's items, followed by AutoMigration's queued source items, below the target
 * folder whose Url matches each entry's TargetParentUrl, and finally clears that queue. Errors are
 * logged, and the command still reports true.
 */
namespace Talnelio.DE2.GUI
{
    using System;
    using Talnelio.Common;
    using Talnelio.DE2.BusinessLogic;
    using Talnelio.DE2.BusinessLogic.GUI;
    using System.IO;
    using System.Xml.Serialization;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Linq;

    public class StartAutoSelectCopyTargetCommand : StartSelectCopyTargetCommand
    {
        public StartAutoSelectCopyTargetCommand() : base()
        {
        }
        public StartAutoSelectCopyTargetCommand(InfoStoreVisualManager manager, InfoItemCollection activeItem) : base(manager, activeItem) { }

        public override string Description
        {
            get
            {
                return "Deploy To...";
            }
        }

        protected override bool ConcreteExecute()
        {
            try
            {
                Log.WriteLine(LogLevel.ERROR, "StartAutoSelectCopyTargetCommand", "Deploy started");
                // If the first root is not composite, the cast gives null and this member access
                // throws, which the catch below logs.
                var rootChildren = (_manager.GetTargetInfoStore().FirstRoot as CompositeInfoItem).Children;
                if (rootChildren == null)
                {
                    return false;
                }

                var path = Path.Combine(Path.Combine(this.InfoStore.InfoProject.ProjectFolder, $"SpecificationFiles"), $"RootDeploySourceTargetInfo.xml");
                if (File.Exists(path))
                {
                    var mySerializer = new XmlSerializer(typeof(List<RootDeploySourceTargetInfo>));
                    var myFileStream = new StreamReader(path);
                    AutoMigration.AddRootDeploySourceTargetInfo((List<RootDeploySourceTargetInfo>)mySerializer.Deserialize(myFileStream));
                    myFileStream.Close();
                }
                else
                {
                    // Without the file, copying still runs with whatever entries AutoMigration
                    // returns.
                    Log.WriteLine(LogLevel.ERROR, "StartAutSelectCopyTargetCommand", "RootDeploySourceTargetInfo not found: '{0}'", path);
                }

                this.ConcreteCopyItemsToTarget(InfoItems, rootChildren);
                this.ConcreteCopyItemsToTarget(AutoMigration.GetSourceItemForDeploy(), rootChildren);
                AutoMigration.ClearSourceItemForDeploy();

            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.ERROR, "StartAutSelectCopyTargetCommand", "Fail to deploy", e);

            }

            return true;
        }

        /// <summary>
        /// For each entry, scans the non-broken composite top-level targets in order. It checks the
        /// item itself and then its descendants for a Url equal to TargetParentUrl, and copies the
        /// whole source list into the first match. Example: with entries X then Y, T1 at X at the
        /// top level and Y as a folder inside T2, X copies into T1 and Y into that folder.
        /// </summary>
        private void ConcreteCopyItemsToTarget(InfoItemCollection sourceinfoItems, InfoItemCollection targetinfoItems)
        {
            var deployedTargets = new List<string>();
            foreach (RootDeploySourceTargetInfo rootInfo in AutoMigration.GetRootDeploySourceTargetInfo())
            {
                // Only descendant matches are recorded. A later entry whose url was already used
                // by a descendant match is skipped, while a top-level url can be copied into
                // again.
                if (deployedTargets.Contains(rootInfo.TargetParentUrl))
                    continue;

                List<InfoItem> sourceItems = sourceinfoItems.ToList();
                // ToList never returns null, so only an empty source reaches the log below, once
                // for each entry.
                if (sourceItems != null && sourceItems.Count() > 0)
                {
                    foreach (InfoItem targetItem in targetinfoItems.Where(x => !x.IsBroken))
                    {
                        CompositeInfoItem compositeTarget = targetItem as CompositeInfoItem;
                        if (compositeTarget == null)
                            continue;

                        if (targetItem.Url == rootInfo.TargetParentUrl)
                        {
                            targetItem.InfoStore.ConcreteCopyItemsToTarget(new InfoItemCollection(sourceItems), targetItem);
                            break;
                        }

                        var descendants = compositeTarget.AllCompositeDescendants;
                        if (descendants != null)
                        {
                            CompositeInfoItem descendant = descendants.FirstOrDefault(x => x.Url == rootInfo.TargetParentUrl);
                            if (descendant != null)
                            {
                                targetItem.InfoStore.ConcreteCopyItemsToTarget(new InfoItemCollection(sourceItems), descendant);
                                deployedTargets.Add(rootInfo.TargetParentUrl);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    Log.WriteLine(LogLevel.ERROR, "StartAutSelectCopyTargetCommand", "Source Item not found");
                }
            }
        }
    }
}
