/*
 * Holds the data contracts the migration service exchanges: plan rows, a status/date filter, a
 * status update, a delta plan row and list-item descriptors, plus one plain holder of source and
 * target URLs. Each class keeps private fields behind get/set properties with no logic, so values
 * pass through exactly as set and nothing is validated, parsed or defaulted beyond CLR defaults.
 * Only DataMember properties take part in DataContractSerializer output. Their property names
 * become the wire names, and with no Order given they are written in alphabetical order.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using Talnelio.Common.SPS2007SPOMigrationApiService;



namespace Talnelio.Common.SPOMigration.ServiceAndDataContract
{
    /// <summary>
    /// One row of a migration plan as sent over the wire. No Name or Namespace is set, so the
    /// contract name is the class name and its namespace comes from the CLR namespace, and renaming
    /// or moving the class or any property changes what clients must send.
    /// </summary>
    [DataContract]
    public class MigrationPlanItem
    {
        int id;
        string eCM;
        /// <summary>
        /// Yes/no-style values such as this and usingMigrationAPI are held as strings, so any text
        /// the caller sends is stored unchanged, and this class does not parse or check it.
        /// </summary>
        string isAlreadyExported;
        string usingMigrationAPI;
        string sourcePath;
        string sourceID;
        string specificationTemplate;
        string exportLocation;
        string siteCollectionUrl;
        string targetUrl;
        string verification;
        /// <summary>
        /// The DateTime fields here and the int id are value types, so a contract that omits them
        /// leaves DateTime.MinValue or 0. Those defaults cannot be told apart from an explicit
        /// value.
        /// </summary>
        DateTime schedule;
        string projectPath;
        DateTime createdDate;
        /// <summary>
        /// status and remarks are free text, and the per-stage fields export, reading, deployment
        /// and migration below are strings too; no fixed set of values is enforced.
        /// </summary>
        string status;
        string remarks;
        string export;
        string reading;
        string deployment;
        string migration;
     
        [DataMember]
        public int Id
        {
            get { return id; }
            set { id = value; }
        }
        [DataMember]
        public string ECM
        {
            get { return eCM; }
            set { eCM = value; }
        }
        [DataMember]
        public string IsAlreadyExported
        {
            get { return isAlreadyExported; }
            set { isAlreadyExported = value; }
        }

         [DataMember]
        public string UsingMigrationAPI
        {
            get { return usingMigrationAPI; }
            set { usingMigrationAPI = value; }
        }

         [DataMember]
        public string SourcePath
        {
            get { return sourcePath; }
            set { sourcePath = value; }
        }

         [DataMember]
        public string SourceID
        {
            get { return sourceID; }
            set { sourceID = value; }
        }

        [DataMember]
        public string SpecificationTemplate
        {
            get { return specificationTemplate; }
            set { specificationTemplate = value; }
        }

         [DataMember]
        public string ExportLocation
        {
            get { return exportLocation; }
            set { exportLocation = value; }
        }

         [DataMember]
        public string SiteCollectionUrl
        {
            get { return siteCollectionUrl; }
            set { siteCollectionUrl = value; }
        }

          [DataMember]
        public string TargetUrl
        {
            get { return targetUrl; }
            set { targetUrl = value; }
        }

          [DataMember]
        public string Verification
        {
            get { return verification; }
            set { verification = value; }
        }

          [DataMember]
        public DateTime Schedule
        {
            get { return schedule; }
            set { schedule = value; }
        }

           [DataMember]
        public string ProjectPath
        {
            get { return projectPath; }
            set { projectPath = value; }
        }

           [DataMember]
        public DateTime CreatedDate
        {
            get { return createdDate; }
            set { createdDate = value; }
        }

           [DataMember]
        public string Status
        {
            get { return status; }
            set { status = value; }
        }

           [DataMember]
        public string Remarks
        {
            get { return remarks; }
            set { remarks = value; }
        }

            [DataMember]
        public string Export
        {
            get { return export; }
            set { export = value; }
        }

           [DataMember]
        public string Reading
        {
            get { return reading; }
            set { reading = value; }
        }

           [DataMember]
        public string Deployment
        {
            get { return deployment; }
            set { deployment = value; }
        }

            [DataMember]
        public string Migration
        {
            get { return migration; }
            set { migration = value; }
        }

        
    }
    /// <summary>
    /// Pairs a status string with a date and applies no matching itself; an unset Date serializes
    /// as DateTime.MinValue.
    /// </summary>
    [DataContract]
    public class Filter
    {
        string status;
        DateTime date;

        [DataMember]
        public string Status
        {
            get { return status; }
            set { status = value; }
        }
        [DataMember]
        public DateTime Date
        {
            get { return date; }
            set { date = value; }
        }
    }    

    /// <summary>
    /// Carries what is needed to change one plan row's status: the row's Id, the new Status text
    /// and a Date. An omitted Id arrives as 0.
    /// </summary>
    [DataContract]
    public class MigrationPlanUpdateItem
    {
        int id;
        string status;
        DateTime date;
        [DataMember]
        public int Id
        {
            get { return id; }
            set { id = value; }
        }
        [DataMember]
        public string Status
        {
            get { return status; }
            set { status = value; }
        }
        [DataMember]
        public DateTime Date
        {
            get { return date; }
            set { date = value; }
        }

    }

    /// <summary>
    /// Unlike the other classes here it has no DataContract attribute, so none of its properties
    /// are marked DataMember. It holds a source URL with its target URL and the target's parent URL
    /// as plain strings.
    /// </summary>
    public class RootDeploySourceTargetInfo
    {
        string sourceUrl;
        string targetUrl;
        string targetParentUrl;
          public string SourceUrl
        {
            get { return sourceUrl; }
            set { sourceUrl = value; }
        }
        public string TargetUrl
        {
            get { return targetUrl; }
            set { targetUrl = value; }
        }
        public string TargetParentUrl
        {
            get { return targetParentUrl; }
            set { targetParentUrl = value; }
        }
    }

    /// <summary>
    /// A reduced plan row with only id, project path, schedule, creation date and status, the
    /// subset it shares with MigrationPlanItem, and none of the source, target or stage fields.
    /// </summary>
    [DataContract]
    public class DeltaPlanItem
    {
        int id;
        string projectPath;
        DateTime schedule;
        DateTime createdDate;
        string status;
        [DataMember]
        public int Id
        {
            get { return id; }
            set { id = value; }
        }
        [DataMember]
        public string ProjectPath
        {
            get { return projectPath; }
            set { projectPath = value; }
        }
        [DataMember]
        public DateTime Schedule
        {
            get { return schedule; }
            set { schedule = value; }
        }
        [DataMember]
        public DateTime CreatedDate
        {
            get { return createdDate; }
            set { createdDate = value; }
        }
        [DataMember]
        public string Status
        {
            get { return status; }
            set { status = value; }
        }
    }
    /// <summary>
    /// Describes one item with its source, target and parent URLs. isLeaf is a bool, so an omitted
    /// value reads as false, and itemId and itemGuid are strings with no format check.
    /// </summary>
    [DataContract]
    public class DeploymentListItem
    {
        string listId;
        string sourceUrl;
        string targetUrl;
        string parentUrl;
        bool isLeaf;
        string itemId;
        string itemGuid;
        string itemName;
        string itemValue;
        [DataMember]
        public string ListId
        {
            get { return listId; }
            set { listId = value; }
        }
        [DataMember]
        public string SourceUrl
        {
            get { return sourceUrl; }
            set { sourceUrl = value; }
        }
        [DataMember]
        public string TargetUrl
        {
            get { return targetUrl; }
            set { targetUrl = value; }
        }
        [DataMember]
        public string ParentUrl
        {
            get { return parentUrl; }
            set { parentUrl = value; }
        }
        [DataMember]
        public bool IsLeaf
        {
            get { return isLeaf; }
            set { isLeaf = value; }
        }
        [DataMember]
        public string ItemId
        {
            get { return itemId; }
            set { itemId = value; }
        }
        [DataMember]
        public string ItemGuid
        {
            get { return itemGuid; }
            set { itemGuid = value; }
        }
        [DataMember]
        public string ItemName
        {
            get { return itemName; }
            set { itemName = value; }
        }
        [DataMember]
        public string ItemValue
        {
            get { return itemValue; }
            set { itemValue = value; }
        }
    }
  /// <summary>
  /// Identifies a list item by list id, web and list URLs and a numeric itemId, plus a property
  /// name and its value as strings. itemId is an int here while DeploymentListItem keeps its item
  /// id as a string, so moving values between the two needs a conversion.
  /// </summary>
  [DataContract]
    public class IncrementalListItem
    {
        string listId;
        string webUrl;
        string listUrl;
        int itemId;
        string uniqueProp;
        string uniqueValue;
        [DataMember]
        public string ListId
        {
            get { return listId; }
            set { listId = value; }
        }
         [DataMember]
        public string WebUrl
        {
            get { return webUrl; }
            set { webUrl = value; }
        }
         [DataMember]
        public string ListUrl
        {
            get { return listUrl; }
            set { listUrl = value; }
        }
        [DataMember]
        public int ItemId
        {
            get { return itemId; }
            set { itemId = value; }
        }
        [DataMember]
        public string UniqueProp
        {
            get { return uniqueProp; }
            set { uniqueProp = value; }
        }

        [DataMember]
        public string UniqueValue
        {
            get { return uniqueValue; }
            set { uniqueValue = value; }
        }
    }
    /// <summary>
    /// Holds a list id, its web URL and one property name, matching the list-level fields of
    /// IncrementalListItem without the item-level ones.
    /// </summary>
    [DataContract]
    public class ListInfoItem
    {
        string listId;
        string webUrl;
        string uniqueProp;
        [DataMember]
        public string ListId
        {
            get { return listId; }
            set { listId = value; }
        }
        [DataMember]
        public string WebUrl
        {
            get { return webUrl; }
            set { webUrl = value; }
        }
        [DataMember]
        public string UniqueProp
        {
            get { return uniqueProp; }
            set { uniqueProp = value; }
        }     
    }
   

}
