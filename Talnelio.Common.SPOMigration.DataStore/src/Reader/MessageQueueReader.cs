/*
 * Reads migration package records out of local private MSMQ queues, where each package is kept as
 * a message in its own queue. Lookups enumerate every private queue on this machine, set an XML
 * formatter bound to MigrationPackage, and peek at the front message without removing it. As a
 * result only the first message of each queue is seen, and reading leaves the queues intact. A
 * failure on a single queue is swallowed and the scan moves on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Messaging;

namespace Talnelio.Common.SPOMigration.DataStore.Reader
{
    public class MessageQueueReader : IDataReader
    {
        /// <summary>
        /// Checks only that the queue derived from the id exists, not that it holds a message; any
        /// MSMQ error while checking counts as not found.
        /// </summary>
        public bool IsExist(string id, DataType dataType)
        {
            string queueName = Util.GetQueueName(id, dataType);
            try
            {
                return MessageQueue.Exists(queueName);
            }
            catch (Exception)
            {
            }

            return false;
        }

        public IEnumerable<MigrationPackage> GetMigrationPackages(string status)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns each package whose front message carries exactly this deployer id, compared
        /// case-sensitively with ==. An error outside the per-queue loop, such as failing to list
        /// the queues, discards any matches found so far and returns an empty sequence.
        /// </summary>
        public IEnumerable<MigrationPackage> GetMigrationPackagesByDeployerId(string deployerId)
        {
            try
            {
                var pkgs = new List<MigrationPackage>();
                foreach (MessageQueue queue in MessageQueue.GetPrivateQueuesByMachine(Environment.MachineName).ToList())
                {
                    try
                    {
                        queue.Formatter = new XmlMessageFormatter(new[] { typeof(MigrationPackage) });
                        // Grants the current user full control on the migration package queues
                        // scanned, not only on the ones that match; other queues keep their rights.
                        if (queue.Path.IndexOf(@"\private$\MigrationPackageQueue-", StringComparison.OrdinalIgnoreCase) >= 0)
                            queue.SetPermissions(Environment.UserName, MessageQueueAccessRights.FullControl, AccessControlEntryType.Set);
                        // Peek returns at once, so an empty queue throws and is skipped.
                        Message message = queue.Peek(TimeSpan.Zero);
                        if (message != null)
                        {
                            // A front message of another type is skipped, either through a null
                            // cast here or through an exception caught below.
                            MigrationPackage package = message.Body as MigrationPackage;
                            if (package != null && package.DeployerId == deployerId)
                                pkgs.Add(package);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                return pkgs;
            }
            catch (Exception)
            {
                return Enumerable.Empty<MigrationPackage>();
            }
        }

        /// <summary>
        /// Stops at the first queue whose front message has this package id, and returns null when
        /// no queue matches or listing the queues fails.
        /// </summary>
        public MigrationPackage GetMigrationPackageByPackageId(string packageId)
        {
            MigrationPackage package = null;
            try
            {
                // As in the deployer scan, a queue that cannot be read is skipped and the scan
                // goes on to later queues.
                foreach (MessageQueue prq in MessageQueue.GetPrivateQueuesByMachine(Environment.MachineName).ToList())
                {
                    try
                    {
                    prq.Formatter = new XmlMessageFormatter(new[] {typeof (MigrationPackage)});
                    Message message = prq.Peek(TimeSpan.Zero);
                    if (message != null)
                    {
                        MigrationPackage pkg = message.Body as MigrationPackage;
                        if (pkg != null && pkg.PackageId == packageId)
                        {
                            package = pkg;
                            break;
                        }
                    }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
            return package;
        }

        public MigrationPackage GetMigrationPackageByJobId(string jobId)
        {
            throw new NotImplementedException();
        }

        public bool IsMigrationJobEndedByProject(string project)
        {
            throw new NotImplementedException();
        }
    }
}
