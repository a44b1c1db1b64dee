/*
 * Writes migration packages to local private MSMQ queues, one queue per package id named by
 * Util.GetQueueName, and deletes those queues. Each package is sent with the queue's default XML
 * formatter, which matches what MessageQueueReader configures to read it back.
 */
using System;
using System.Messaging;

namespace Talnelio.Common.SPOMigration.DataStore.Writer
{
    public class MessageQueueWriter : IDataWriter
    {
        /// <summary>
        /// Opens the package's queue if it exists, or creates it; an entry of any other type gets
        /// null. Sending the same package id twice queues a second message behind the first, which
        /// the readers' peeks never reach.
        /// </summary>
        private MessageQueue GetMessageQueueInstance<T>(T entry) where T : class
        {
            MessageQueue q = null;
            if (entry is MigrationPackage)
            {
                string queueName = Util.GetQueueName((entry as MigrationPackage).PackageId, DataType.MigrationPackage);
                if (MessageQueue.Exists(queueName))
                    return new MessageQueue(queueName);
                q = MessageQueue.Create(queueName);
            }

            return q;
        }

        private bool InsertQueue<T>(T entry) where T : class
        {
            // Queue lookup and creation happen outside the try, so their exceptions reach the
            // caller instead of becoming false.
            MessageQueue queue = GetMessageQueueInstance(entry);
            try
            {
                if (queue == null)
                    return false;
                queue.Send(entry);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public bool RegisterMigrationPackage(MigrationPackage package)
        {
            return InsertQueue(package);
        }

        public bool WriteJobDetails(string packageId, string jobId, string fileContainerSasUri, string packageContatinerSasUri, string reportingQueueSasUrl,
                                                               string isSpoprovidedAzure, string encryptionKey, string status)
        {
            throw new NotImplementedException();
        }

        public void DeleteCredential(string deployerId)
        {
            string queueName = Util.GetQueueName(deployerId, DataType.Credential);
            // Removes the whole queue with all its messages; an absent queue is silently ignored.
            if (MessageQueue.Exists(queueName))
                MessageQueue.Delete(queueName);
        }

        public void DeleteMigrationPackage(string packageId)
        {
            string queueName = Util.GetQueueName(packageId, DataType.MigrationPackage);
            if (MessageQueue.Exists(queueName))
                MessageQueue.Delete(queueName);
        }

        public bool UpdateMigrationPackageStatus(string packageId, string status)
        {
            throw new NotImplementedException();
        }

        public bool WriteMigrationSubPackage(MigrationSubPackage subPackage)
        {
            throw new NotImplementedException();
        }
    }
}
