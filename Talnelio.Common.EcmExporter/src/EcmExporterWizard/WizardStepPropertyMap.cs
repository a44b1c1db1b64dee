/*
 * Lets the user edit property mappings one target list at a time, all on a single wizard page.
 * Loading reduces the wizard's source-to-target mapping to distinct lists, and Back and Next then
 * walk that list through the panel instead of leaving the page. Only stepping past either end
 * leaves the page, and leaving forward stores the panel's property set pairs on the wizard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talnelio.O365ActiveDirectory.ServiceAndDataContract;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Mapping;
using Talnelio.Common.Windows.Wizard;

namespace Talnelio.Common.EcmExporterWizard
{
    public class WizardStepPropertyMap : WizardStep
    {
        private readonly IEcmXmlStoreExporter _exporter;
        private readonly WizardPanelPropertyMap _panelPropertyMap;
        private SpItem _spItemSelected;
        /// <summary>
        /// Targets that Back and Next walk through, in first-seen order, with each folder replaced
        /// by its parent list; rebuilt on every Loading call.
        /// </summary>
        private List<SpItem> rootFolders = new List<SpItem>();
        public WizardStepPropertyMap(WizardManager manager) : base(manager)
        {
            _exporter = ((ExporterWizard)manager).Exporter;
            Title = ExporterResources.WizardStepPropertyMap_Title;
            _panelPropertyMap = new WizardPanelPropertyMap(_exporter, manager);
            // The buttons stay disabled until the panel reports that its properties have loaded.
            _panelPropertyMap.PropertiesLoaded += delegate
            {
                SetButtonValues(true, true, true, false, RaiseButtonEvent.None);
            };
            Panel = _panelPropertyMap;
            Type = PageType.Interior;
            Description = ExporterResources.WizardStepPropertyMap_Description;
            SetButtonValues(false, false, false, false, RaiseButtonEvent.CancelAndBackButtonOnly);
        }

        protected override void Loading()
        {
            // Get SPLists from targetmapping
            rootFolders.Clear();

            // Distinct removes repeated targets, but two folders in the same list are still
            // separate items, so the Contains checks collapse them into one list entry. Example:
            // folders F1 and F2 in list L, plus list M, give [L, M].
            foreach (SpItem item in (from p in ((ExporterWizard)base.Manager).SourceTargetMapping
                                     select p.Target).Distinct().ToList())
            {
                var folder = item as SpFolder;
                if (folder != null)
                {
                    var splist = folder.GetParentList();

                    if (rootFolders.Contains(splist))
                        continue;

                    rootFolders.Add(splist);
                    continue;
                }

                if (rootFolders.Contains(item))
                    continue;
                else
                {
                    rootFolders.Add(item);
                    continue;
                }
            }
            _spItemSelected = rootFolders.FirstOrDefault();

            Description = ExporterResources.WizardStepPropertyMap_DescriptionExtra + _spItemSelected.Name + ExporterResources.MessageDot;
            _panelPropertyMap.UpdatePanels(_spItemSelected);
        }

        public override bool AllowMovingBack()
        {
            // The buttons are disabled before any move, so they stay off until PropertiesLoaded
            // fires for the newly shown list.
            SetButtonValues(false, false, false, false, RaiseButtonEvent.CancelAndBackButtonOnly);

            // Returning false keeps the wizard on this page while it shows the previous list; true
            // is returned only from the first list.
            var previousItem = GetPreviousItem(rootFolders, _spItemSelected);
            if (previousItem == null)
                return true;

            _panelPropertyMap.UpdatePanels(previousItem);
            _spItemSelected = previousItem;
            Description = ExporterResources.WizardStepPropertyMap_DescriptionExtra + _spItemSelected.Name + ExporterResources.MessageDot;
            return false;
        }

        public override bool AllowMovingNext()
        {
            var nextItem = GetNextItem(rootFolders, _spItemSelected);
            // Null means the selected list is the last one, so the pairs collected for every list
            // are handed to the wizard.
            if (nextItem == null)
            {
                ((ExporterWizard)base.Manager).PropertyMapping = _panelPropertyMap.PropetySetPair;
                return true;
            }

            _panelPropertyMap.UpdatePanels(nextItem);
            _spItemSelected = nextItem;
            Description = ExporterResources.WizardStepPropertyMap_DescriptionExtra + _spItemSelected.Name + ExporterResources.MessageDot;
            return false;
        }

        public override bool AllowMovingDone()
        {
            return false;
        }

        /// <summary>
        /// SkipWhile drops items up to current and Skip(1) drops current itself. If nothing
        /// remains, First throws and the catch returns default. Example: [A, B, C] with B gives C,
        /// and with C or an absent item gives default.
        /// </summary>
        private static T GetNextItem<T>(IEnumerable<T> items, T current)
        {
            try
            {
                return items.SkipWhile(x => !x.Equals(current)).Skip(1).First();
            }
            catch
            {
                return default(T);
            }
        }

        /// <summary>
        /// TakeWhile keeps the items ahead of current and Last picks the nearest one. For the first
        /// item the sequence is empty, so Last throws and default is returned; an absent current
        /// yields the last item.
        /// </summary>
        private static T GetPreviousItem<T>(IEnumerable<T> items, T current)
        {
            try
            {
                return items.TakeWhile(x => !x.Equals(current)).Last();
            }
            catch
            {
                return default(T);
            }
        }
    }
}
