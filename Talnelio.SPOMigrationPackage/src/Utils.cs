/*
 * Helpers for a migration package: Azure storage checks, queue polling with decryption of
 * health-check messages, log downloads and container cleanup, plus string helpers for URLs,
 * encoded names and MD5 hashes. Messages from GetDeserializedMessages carry the messageId and
 * popReceipt that DeleteMessage later needs. Queue reads use the Azure.Storage.Queues client,
 * while the other Azure calls use the older Microsoft.WindowsAzure.Storage client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text;
using Azure.Storage.Queues.Models;
using Azure.Storage.Queues;
using Talnelio.SPOMigrationPackage.Models;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Newtonsoft.Json;
using System.IO;
using System.Security.Cryptography;
using System.Xml;

namespace Talnelio.SPOMigrationPackage
{
    public static class Utils
    {
        /// <summary>
        /// Matches a percent sign followed by exactly two hex digits, such as "%2F".
        /// </summary>
        private static readonly Regex RegEscape = new Regex("%([A-Fa-f0-9]{2,2})", RegexOptions.Compiled | RegexOptions.Multiline);
        /// <summary>
        /// Matches an attribute such as name='v' or name="v" only when a non-whitespace character
        /// comes right after the closing quote, as in a="1"b or a="1"/&gt;.
        /// </summary>
        private static readonly Regex tagREmptyOrSelfClosed = new Regex(@"(\w+=([']([^'])*[']|[""]([^""])*[""])(?=(\S)))", RegexOptions.Compiled | RegexOptions.Multiline);
        
        #region Azure  Operations
        public static bool TestAzureConnection(string storageConnectionString, out string errorMessage)
        {
            errorMessage = string.Empty;
            try
            {
                var account = CloudStorageAccount.Parse(storageConnectionString);
                CloudBlobClient blobClient = account.CreateCloudBlobClient();
                // GetServiceProperties makes a real request, so this checks the network and the
                // credentials as well as the format of the string. A parse error lands in the same
                // catch.
                blobClient.GetServiceProperties();
            }
            catch (Exception ex)
            {
                errorMessage = "Azure connection error: " + ex.Message;
                return false;
            }

            return true;
        }
        public static string GetConnectionString(string accountName, string accountKey)
        {
            if (string.IsNullOrEmpty(accountName)) throw new ArgumentNullException("accountName");
            if (string.IsNullOrEmpty(accountName)) throw new ArgumentNullException("accountKey");
            // The setting AzureStorage.Endpoints (or AZURE_STORAGE_ENDPOINTS) names the account's
            // blob and queue endpoints elsewhere, {0} standing for the account name, e.g.
            // "BlobEndpoint=http://127.0.0.1:10000/{0};QueueEndpoint=http://127.0.0.1:10001/{0}".
            var endpoints = System.Configuration.ConfigurationManager.AppSettings["AzureStorage.Endpoints"];
            if (string.IsNullOrEmpty(endpoints)) endpoints = Environment.GetEnvironmentVariable("AZURE_STORAGE_ENDPOINTS");
            return string.Format("DefaultEndpointsProtocol=https;AccountName={0};AccountKey={1}", accountName, accountKey)
                + (string.IsNullOrEmpty(endpoints) ? string.Empty : ";" + string.Format(endpoints, accountName));
        }

        /// <summary>
        /// This is a lazy iterator: nothing is received until the caller enumerates it. An empty
        /// queue name makes the connection string act as a full queue URI, such as a SAS URI. The
        /// timeout is in minutes, so the default of 10 hides each received message for ten minutes.
        /// </summary>
        public static IEnumerable<Dictionary<string, string>> GetDeserializedMessages(string connectionString, string azureQueueName = "", string key = "", double messageVisibilityTimeout = 10)
        {
            QueueClient queueClient = string.IsNullOrEmpty(azureQueueName) ?
                    new QueueClient(new Uri(connectionString)) : new QueueClient(connectionString, azureQueueName);

            while (true)
            {
                Azure.Response<QueueMessage[]> retrievedMessage = queueClient.ReceiveMessages(maxMessages: 32,
                    visibilityTimeout: TimeSpan.FromMinutes(messageVisibilityTimeout));
                // Enumeration ends at the first empty batch. Each batch holds at most 32 messages.
                if (retrievedMessage == null || !retrievedMessage.Value.Any()) yield break;

                foreach (QueueMessage queueMessage in retrievedMessage.Value)
                {
                    // The body must be Base64 text that decodes to UTF-8 JSON holding a flat
                    // object of string values.
                    var deserializedMessage =
                        JsonConvert.DeserializeObject<Dictionary<string, string>>(
                            Encoding.UTF8.GetString(Convert.FromBase64String(queueMessage.Body.ToString())));

                    // Dictionary.Add throws if the JSON already has a messageId or popReceipt key.
                    deserializedMessage.Add("messageId", queueMessage.MessageId);
                    deserializedMessage.Add("popReceipt", queueMessage.PopReceipt);

                    if (deserializedMessage.ContainsKey("message") && deserializedMessage["message"] == "healthcheck")
                    {
                        // The caller's key and the per-message "key" field are both Base64.
                        // Together they decrypt "encryptedData" into a second JSON dictionary.
                        var data = Convert.FromBase64String(key);
                        var key2 = Convert.FromBase64String(deserializedMessage["key"]);
                        var newDeserializedMessage =
                           JsonConvert.DeserializeObject<Dictionary<string, string>>(
                               MigrationAPIEncryptionHelper.DecryptString(deserializedMessage["encryptedData"], data, key2));
                        // Decrypted entries are added only where their key is new, so the outer
                        // message's values win on a clash.
                        deserializedMessage = deserializedMessage.Union(newDeserializedMessage.Where(i => !deserializedMessage.ContainsKey(i.Key)))
                                   .ToDictionary(pair => pair.Key, pair => pair.Value);
                    }

                    yield return deserializedMessage;
                }
            }
        }

        public static void DeleteMessage(string connectionString, string queueName, string messageId, string popReceipt)
        {
            // Unlike GetDeserializedMessages, this needs an account connection string, because it
            // is parsed with CloudStorageAccount.Parse.
            var account = CloudStorageAccount.Parse(connectionString);
            var client = account.CreateCloudQueueClient();
            var queue = client.GetQueueReference(queueName);
            queue.DeleteMessage(messageId, popReceipt);
        }

        public static void DeleteMessageQueue(string connectionString, string queueName)
        {
            var account = CloudStorageAccount.Parse(connectionString);
            var client = account.CreateCloudQueueClient();
            var queue = client.GetQueueReference(queueName);
            queue.DeleteIfExists();
        }

        public static void DownloadLog(string packageContainerSasUri,
            string logFile,
            string destinationFolder)
        {
            var sourceContainer = new CloudBlobContainer(new Uri(packageContainerSasUri));
            // An empty or null log name does nothing.
            if (!string.IsNullOrEmpty(logFile))
            {
                CloudBlockBlob blockBlob = sourceContainer.GetBlockBlobReference(logFile);
                // The local file is named after the blob, and File.Create overwrites any existing
                // file of that name.
                using (var fileStream = File.Create(Path.Combine(destinationFolder, blockBlob.Name)))
                {
                    blockBlob.DownloadToStream(fileStream);
                }
            }
        }

        public static void DownloadLogs(string packageContainerSasUri,
            List<string> logFiles,
            string destinationFolder)
        {
            var sourceContainer = new CloudBlobContainer(new Uri(packageContainerSasUri));
            // A null list downloads nothing. Each name is saved under destinationFolder.
            if (logFiles != null)
            {
                foreach (string file in logFiles)
                {
                    CloudBlockBlob blockBlob = sourceContainer.GetBlockBlobReference(file);
                    using (var fileStream = File.Create(Path.Combine(destinationFolder, blockBlob.Name)))
                    {
                        blockBlob.DownloadToStream(fileStream);
                    }
                }
            }
        }

        public static void DeleteAzurePackageContainers(string connectionString, string packageId)
        {
            var storageAccount = CloudStorageAccount.Parse(connectionString);

            CloudBlobClient blobClient = storageAccount.CreateCloudBlobClient();
            // Each package has a companion log container named by appending "logs" to the package
            // id. DeleteIfExists means a container that is already gone raises no error.
            CloudBlobContainer containerLogs = blobClient.GetContainerReference(packageId + "logs");
            CloudBlobContainer containerPack = blobClient.GetContainerReference(packageId);
            containerLogs.DeleteIfExists();
            containerPack.DeleteIfExists();
        }
        #endregion

        #region url&filename manipulation

        public static string GenerateUsersExportValue(ISpoSecurityEntity[] securityEntities, bool isDataItem)
        {
            // Each SpsId is followed by a semicolon, so ids 3 and 7 give "3;7;". A null array
            // gives an empty string.
            string k = string.Empty;
            if (securityEntities != null)
                for (int i = 0; i < securityEntities.Length; i++)
                    k += securityEntities[i].SpsId + ";";
            return k;
        }

        //http://stackoverflow.com/questions/372865/path-combine-for-urls
        public static string CombineUrl(string parentUrl, string name)
        {
            return string.Format("{0}/{1}", parentUrl.TrimEnd('/'), name.TrimStart('/'));
        }

        public static string GetEncodedName(string name)
        {
            Dictionary<string, string> commonBadChars = new Dictionary<string, string> { { "%", "-" }, { "\"", "-" }, { "#", "-" } };
            // EncodeName escapes characters that are not valid in an XML name as _xHHHH_, so a
            // space becomes _x0020_.
            string encoded = XmlConvert.EncodeName(name);
            // Lowercases every word run that begins with A-F, which lowercases hex letters in the
            // escapes but also whole words. For example, "My_x0020_File" becomes "My_x0020_file".
            encoded = System.Text.RegularExpressions.Regex.Replace(encoded, @"[A-F]\w+", m => m.ToString().ToLower());
            foreach (KeyValuePair<string, string> c in commonBadChars)
                encoded = encoded.Replace(c.Key, c.Value);
            return encoded;
        }

        public static string GetEncodedPropertyName(string name)
        {
            // For example, "a%b" becomes "ax0025b".
            return name.Replace("%", "x0025");
        }

        public static string CalculateMD5Hash(string input)
        {
            byte[] hash;
            using (MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                // ASCII encoding turns each non-ASCII character into '?', so strings that differ
                // only in such characters hash alike.
                byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
                hash = md5.ComputeHash(inputBytes);
            }
            var sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // The format "x2" gives two lowercase hex digits per byte, so the result is always
                // 32 characters long.
                sb.Append(hash[i].ToString("x2"));
            }
            return sb.ToString();
        }

        #endregion
    }
}
