/*
 * Command that opens a modal dialog for loading a global ACL mapping, built on the visual manager
 * given to the base class. Whether it is enabled depends on the project's target stores and a
 * deploy option, and running it blocks until the dialog closes.
 */
using System;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.GUI.Commands;
using Talnelio.DE2.GUI;
using Talnelio.DE2.XmlStore.Forms;

namespace Talnelio.DE2.XmlStore.Commands
{
    public class LoadGlobalAclMappingCommand : InfoStoreVisualManagerCommandBase
    {
        public LoadGlobalAclMappingCommand()
            : base()
        {
        }

        /// <summary>
        /// Passes the manager and active item to the base class, which supplies InfoStore and
        /// InfoStoreVisualManager below.
        /// </summary>
        public LoadGlobalAclMappingCommand(InfoStoreVisualManager manager,
                                           InfoItem activeItem)
            : base(manager,activeItem)
        {
        }

        public override string Description
        {
            get
            {
                return "Load Global ACL Mapping";
            }
        }

        /// <summary>
        /// Disabled when any target store is SharePoint Online; otherwise the normal global mapping
        /// deploy option decides.
        /// </summary>
        protected override bool ConcreteEnabled
        {
            get
            {
                // With no info store, the target scan is skipped and only the option decides.
                if (InfoStore != null)
                {
                    // Only stores located as Target are checked; source stores of any type are
                    // ignored.
                    foreach (var infoStore in InfoStore.InfoProject.InfoStores)
                    {
                        if (infoStore.Location == InfoStoreLocation.Target)
                        {
                            if (infoStore.InfoStoreType.Equals(InfoStoreType.SPS2013Online) || infoStore.InfoStoreType.Equals(InfoStoreType.SPS2013Online))
                            {
                                return false;
                            }
                        }
                    }
                }
                // Reached when no target store matched, so a project with only source stores
                // returns the option's value.
                return Options.OptionUseNormalGlobalMappingDeploy;
            }
        }

        /// <summary>
        /// Load errors are only logged and the command still reports success, so callers never see
        /// a failure here.
        /// </summary>
        protected override bool ConcreteExecute()
        {
            try
            {
                var form = new FormLoadGlobalAcl(InfoStoreVisualManager);
                // ShowDialog blocks until the form closes; its dialog result is not used.
                form.ShowDialog();
            }
            catch (Exception exception)
            {
                Log.DebugWrite("LoadGlobalAclMappingCommand", exception, "Failed to load global acl");
            }

            return true;
        }
    }
}
