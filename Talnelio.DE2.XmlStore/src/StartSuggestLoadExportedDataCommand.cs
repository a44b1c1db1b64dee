/*
 * Asks whether to load an exported data file, but only if that file exists and the store has no
 * roots yet. A Yes runs StartLoadXmlFileCommand synchronously with this command's root name and
 * export path, which prefill the load form. A missing file or a No ends the command quietly with
 * success.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Talnelio.DE2.GUI;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common.Commands;
using Talnelio.DE2.XmlStore.MessageBoxes;
using System.Collections;
using System.IO;

namespace Talnelio.DE2.XmlStore
{
    public class StartSuggestLoadExportedDataCommand : InfoStoreVisualManagerCommandBase
    {
        private readonly string _exportPath;
        private readonly string _rootName;
        
        public StartSuggestLoadExportedDataCommand()
        {
        }

        public StartSuggestLoadExportedDataCommand(InfoStoreVisualManager manager, InfoItem infoItem)
            : base(manager, infoItem)
        {                     
        }

        public StartSuggestLoadExportedDataCommand(InfoStoreVisualManager manager, InfoItem infoItem, string rootName, string exportPath)
            : base(manager, infoItem)
        {
            _rootName = rootName;
            _exportPath = exportPath;
        }
  
        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value></value>
        public override string Description
        {
            get
            {
                return "Load " + InfoStore.Title + " exported data?";
            }
        }

        public override bool CanExecuteAsync
        {
            get
            {
                return true;
            }
        }

        protected override bool ConcreteEnabled
        {
            get
            {
                // No null checks are made here, unlike the load command, so InfoStore must already
                // be set.
                return InfoStore.IsReady && InfoStore.Roots.Count == 0;
            }
        }

        protected override bool ConcreteExecute()
        {
            // A null or missing path skips the prompt without any message.
            if (File.Exists(_exportPath))
            {
                DialogResult result;
                result = MessageBoxManager.Instance.Show(InfoStore.InfoProject.VisualContainer.CurrentForm, "LoadExportedTDX", InfoStore.Title);
                if (result == DialogResult.Yes)
                {
                    // Execute is called rather than ExecuteAsync, so the load form is shown before
                    // this method returns.
                    new StartLoadXmlFileCommand(_manager, Item, _rootName, _exportPath).Execute();
                }
            }

            return true;
        }

        /// <summary>
        /// Getters the parameters.
        /// </summary>
        /// <returns></returns>
        public override ArrayList GetParameters()
        {
            ArrayList parameters = new ArrayList();
            parameters.AddRange(base.GetParameters());
            // Adds the same two extra values, in the same order, as StartLoadXmlFileCommand.
            parameters.Add(_exportPath);
            parameters.Add(_rootName);
            return parameters;
        }

    }
}
