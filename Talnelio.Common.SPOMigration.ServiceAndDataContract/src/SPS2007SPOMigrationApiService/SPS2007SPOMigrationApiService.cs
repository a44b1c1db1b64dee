/*
 * Defines two data contracts for migration packages: MigrationPackage carries a package's
 * identifiers, status, storage locations and key material, and MigrationSubPackage links a
 * sub-package id to its parent package id. Both use field-backed properties marked DataMember, so
 * every value serializes under its property name with no checks or conversion.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace Talnelio.Common.SPS2007SPOMigrationApiService
{
    /// <summary>
    /// Every member but dateCreated is a string. The SAS URLs, the storage connection string and
    /// the encryption key are serialized as ordinary string members like the rest, and
    /// isSPOProvidedAzure is a string flag this class never parses.
    /// </summary>
    [DataContract]
    public class MigrationPackage
    {
        DateTime dateCreated;
        string deployerId;
        string packageId;
        string jobId;
        string fileContainerSasUrl;
        string packageContainerSasUrl;
        string reportingQueueSasUrl;
        string status;
        string azureStorageConnectionString;
        string projectLocation;
        string isSPOProvidedAzure;
        string encryptionKey;
        [DataMember]
        public DateTime DateCreated
        {
            get { return dateCreated; }
            set { dateCreated = value; }
        }
        [DataMember]
        public string DeployerId
        {
            get { return deployerId; }
            set { deployerId = value; }
        }
        [DataMember]
        public string PackageId
        {
            get { return packageId; }
            set { packageId = value; }
        }

        [DataMember]
        public string JobId
        {
            get { return jobId; }
            set { jobId = value; }
        }

        [DataMember]
        public string FileContainerSasUrl
        {
            get { return fileContainerSasUrl; }
            set { fileContainerSasUrl = value; }
        }

        [DataMember]
        public string PackageContainerSasUrl
        {
            get { return packageContainerSasUrl; }
            set { packageContainerSasUrl = value; }
        }

        [DataMember]
        public string ReportingQueueSasUrl
        {
            get { return reportingQueueSasUrl; }
            set { reportingQueueSasUrl = value; }
        }

        [DataMember]
        public string Status
        {
            get { return status; }
            set { status = value; }
        }

        [DataMember]
        public string AzureStorageConnectionString
        {
            get { return azureStorageConnectionString; }
            set { azureStorageConnectionString = value; }
        }

        [DataMember]
        public string ProjectLocation
        {
            get { return projectLocation; }
            set { projectLocation = value; }
        }

        [DataMember]
        public string IsSPOProvidedAzure
        {
            get { return isSPOProvidedAzure; }
            set { isSPOProvidedAzure = value; }
        }
        [DataMember]
        public string EncryptionKey
        {
            get { return encryptionKey; }
            set { encryptionKey = value; }
        }
    }


    /// <summary>
    /// Links a subPackageId to the packageId of a MigrationPackage. The class holds only the two
    /// strings and does not check that the parent package exists or that the pair is unique.
    /// </summary>
    [DataContract]
    public class MigrationSubPackage
    {
        string packageId;
        string subPackageId;
        [DataMember]
        public string PackageId
        {
            get { return packageId; }
            set { packageId = value; }
        }
        [DataMember]
        public string SubPackageId
        {
            get { return subPackageId; }
            set { subPackageId = value; }
        }
    }
}
