/*
 * Lets the user build an auto-migration plan in a dialog and registers the chosen plan items with
 * the auto-migration service. The command is always enabled. It does nothing if the dialog is
 * cancelled or no plan items are returned. Registration goes through the service client and is
 * logged under the shared log name. A failure is logged and then rethrown, so the caller sees the
 * original exception.
 */
using Talnelio.DE2.BusinessLogic.GUI;
using System;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;
using Talnelio.Common.SPS2007SPOMigrationApiService;

namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// Migration command for auto migration 
    /// </summary>
    public class StartAutoMigrationCommand : Command
    {
        /// <summary>
        /// Log name used for both the success entry and the failure entry, so the two outcomes end
        /// up in the same log.
        /// </summary>
        private const string LogName = "AutoMigration";

        public StartAutoMigrationCommand()
        {
        }
        protected override bool ConcreteEnabled
        {
            get { return true; }
        }

        public override string Description
        {
            get { return "Auto Migration"; }
        }

        protected override bool ConcreteExecute()
        {
            using (AutoMigrationPlanCommandForm frmAutoMigrationPlan = new AutoMigrationPlanCommandForm())
            {
                frmAutoMigrationPlan.ShowDialog();

                // A cancelled dialog, a null plan list and an empty plan list all end the command
                // with false, before any service call is made.
                if (frmAutoMigrationPlan.DialogResult == System.Windows.Forms.DialogResult.Cancel ||
                    frmAutoMigrationPlan.MigrationPlanItems == null ||
                    frmAutoMigrationPlan.MigrationPlanItems.Count == 0)
                {
                    return false;
                }

                // A registration failure is written to the log and thrown on, so the command fails
                // with it.
                try
                {
                    // The plan items are sent in one call. The count is logged only after that
                    // call returns without throwing.
                    AutoMigrationServiceClient.Fetch(x =>
                        {
                            return x.RegisterMigrationPlan(frmAutoMigrationPlan.MigrationPlanItems);
                        }, true);
                    Log.WriteLineToLogFile(LogName, "Register auto migration items count - '{0}'", frmAutoMigrationPlan.MigrationPlanItems.Count);
                }
                catch (Exception ex)
                {
                    Log.WriteLineToLogFile(LogName, "Failed register auto migration items", ex);
                    throw;
                }
            }
            return true;
        }
    }
}
