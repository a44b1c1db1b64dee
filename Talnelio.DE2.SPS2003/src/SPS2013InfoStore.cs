/*
 * Describes a SharePoint 2013 store by reusing the 2010 store, reader and committer, and changes
 * only the title, the network configuration type and the migration-package checks. A command
 * counts as a migration security command when it carries a non-empty package id. Such a command is
 * committed only once the migration service reports its package status as JobEnd.
 */
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
    public class SPS2013InfoStore : SPS2010InfoStore
    {
        public SPS2013InfoStore()
            : this(InfoStoreType.SPS2013)
        {
        }

        protected SPS2013InfoStore(InfoStoreType type)
            : base(type)
        {
        }

        public override string Title
        {
            // A store with no project yet is titled as a source. Otherwise Location decides, for
            // example a target store gives "Target SharePoint 2013".
            get { return ((_infoProject == null ? InfoStoreLocation.Source : Location) == InfoStoreLocation.Source ? "Source" : "Target") + " SharePoint 2013"; }
        }

        internal override SPS2003NetworkConfigurationWrapper CreateNetworkConfiguration(string serverName, string userName, string password)
        {
            // The wrapper is shared with older versions; only SharePointType marks it as 2013.
            return new SPS2003NetworkConfigurationWrapper(serverName, userName, password) { SharePointType = SharePointType.SP2013 };
        }

        public override InfoStoreVisualManager CreateVisualManager()
        {
            return new SPS2013InfoStoreVisualManager(this);
        }

        public override IReader CreateReader()
        {
            return new SPS2010Reader(this);
        }

        protected override ICommitter CreateCommitter()
        {
            return new SPS2010Committer(this);
        }

        public override bool HasSPOMigrationPackageCommand(IEnumerable<Command> commands)
        {
            // True only if at least one command is both a migration package command and a
            // CommitCommand whose Commit flag is set; an empty sequence gives false.
            return commands.Any(x => (x is ISPOMigrationPackageCommand) && (x is CommitCommand && ((CommitCommand)x).Commit));
        }

        public override bool IsSPOMigrationSecurityCommand(Command command)
        {
            ISPOMigrationPackageSecurityCommand packageSecurityCommand = command as ISPOMigrationPackageSecurityCommand;

            // An empty PackageId means no package is assigned, so such commands are treated as
            // ordinary ones.
            if (packageSecurityCommand != null && packageSecurityCommand.PackageId != System.Guid.Empty)
            {
                return true;
            }

            return false;
        }

        public override bool IsItemCommitted(Command command)
        {
            ISPOMigrationPackageSecurityCommand packageSecurityCommand = command as ISPOMigrationPackageSecurityCommand;

            if (packageSecurityCommand != null && packageSecurityCommand.PackageId != System.Guid.Empty)
            {
                // Makes a service call for each command checked; a missing package or any status
                // other than JobEnd gives false.
                var migrationPackage = Talnelio.Common.SPOMigrationApiServiceClient.GetMigrationPackageByPackageId(packageSecurityCommand.PackageId.ToString(), false);

                if (migrationPackage != null && migrationPackage.Status == "JobEnd")
                {
                    return true;
                }
            }

            return false;
        }

        public override bool SupportsContentTypes
        {
            get { return true; }
        }
    }
}
