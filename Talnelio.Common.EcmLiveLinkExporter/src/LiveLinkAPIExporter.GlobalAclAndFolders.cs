/*
 * Part of the LiveLink exporter. It writes the global security export (roles, users and groups) to
 * XML, builds Folder objects from LiveLink records, totals folder sizes through database calls and
 * forwards pause and resume signals. CreateFolder calls WaitOne when the _psi pause flag, set by
 * Pause(), is raised. An application setting, read on each call, decides whether users and groups
 * come from the LiveLink session or from the database. RMAttribute defines the records-management
 * properties and reads their values out of an LLValue, falling back to a MultipleClass list.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;
using com.opentext.api;
using HtmlAgilityPack;
using Pri.LongPath;
using Property = Talnelio.Common.EcmExporter.Property;
using PropertyType = Talnelio.Common.EcmExporter.PropertyType;
using System.Linq;
using System.Data.SqlClient;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmLiveLinkExporter.Filtering;
using Constants = Talnelio.Common.EcmLiveLinkExporter.Constants;
using Talnelio.Common.EcmExporter.Interfaces;

namespace Talnelio.Common.EcmLiveLinkExporter
{
    public partial class LiveLinkAPIExporter : PauseAndResume, IEcmXmlStoreExporter, IFolderByIdResolver, ISecurityExporter
    {
        /// <summary>
        /// Writes an exportData root that holds an ecm element, every role, and then every user and
        /// group as security entities.
        /// </summary>
        public void ExportGlobalAcl(string filename)
        {
            // FileMode.Create replaces any existing file of the same name; Pri.LongPath allows
            // paths beyond the classic Windows length limit.
            using (FileStream fs = Pri.LongPath.File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
            {
                // Encoding.Unicode makes the file UTF-16, and WriteStartDocument states that
                // encoding in the XML declaration.
                XmlTextWriter writer = new XmlTextWriter(fs, Encoding.Unicode);
                writer.Formatting = Formatting.Indented;
                writer.WriteStartDocument();
                writer.WriteStartElement("exportData");
                writer.WriteAttributeString("exportSpec", ExportSpecData); 
                writer.WriteStartElement("ecm");
                writer.WriteAttributeString("type", Name);
                // The version written is the running application's product version, not one read
                // from the LiveLink server.
                writer.WriteAttributeString("version", System.Windows.Forms.Application.ProductVersion);
                writer.WriteEndElement();
                writer.WriteStartElement("roles");
                foreach (Role item in GetAllRoles())
                {
                    item.WriteXml(writer);
                }
                writer.WriteEndElement();
                writer.WriteStartElement("entities");
                foreach (var item in GetAllSecurityEntities())
                {
                    item.WriteXml(writer);
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
                // Close flushes the writer's buffered output before the using block disposes the
                // stream.
                writer.Close();
            }
        }

        /// <summary>
        /// Returns users first, then groups, in one list, fetched again from the chosen source on
        /// every call.
        /// </summary>
        public IEnumerable<SecurityEntity> GetAllSecurityEntities()
        {
            List<SecurityEntity> allSecurityEntities = new List<SecurityEntity>();
            List<SecurityEntity> users = new List<SecurityEntity>();
            List<SecurityEntity> groups = new List<SecurityEntity>();

            // The LiveLinkGlobalACLUseDatabase setting must exist. A value of "false"
            // (case-insensitive) reads through _llsessionImpers, and any other value reads through
            // _dBDownloader. If the key is missing, ToLower throws NullReferenceException.
            if (ConfigurationManager.AppSettings["LiveLinkGlobalACLUseDatabase"].ToLower() == "false")
            {
                users = _llsessionImpers.getAllUsers();
                groups = _llsessionImpers.getAllGroups();
            }
            else
            {
                users = _dBDownloader.GetAllUsers();
                groups = _dBDownloader.GetAllGroups();
            }

            allSecurityEntities.AddRange(users);
            allSecurityEntities.AddRange(groups);

            return allSecurityEntities;
        }

        public IEnumerable<Role> GetAllRoles()
        {
            return LiveLinkRoles.AllRoles;
        }

        public void Pause()
        {
            // The signal is set under a lock on _psi, whose PausedSignaled flag CreateFolder
            // reads, before PauseAll passes the pause on.
            lock (_psi) _psi.SignalPause();
            PauseAll();
        }

        public void Resume()
        {
            // Mirrors Pause: SignalResume runs under the same lock, then ResumeAll is called.
            lock (_psi) _psi.SignalResume();
            ResumeAll();
        }

        public event PauseAndResumeDelegate pauseAndResumeEvent;
        /// <summary>
        /// Raises pauseAndResumeEvent; when there are no subscribers, the null-conditional call
        /// does nothing.
        /// </summary>
        public void PauseAndResumeDelegate()
        {
            pauseAndResumeEvent?.Invoke();
        }

        void IEcmXmlStoreExporter.SetMRE(ManualResetEvent mre)
        {
            base.SetMRE(mre);
        }

        /// <summary>
        /// Builds a Folder for one LiveLink item and fills its properties. With getLite it uses the
        /// customized folder property set as is, skips SetItemPropertyValues and marks the folder
        /// IsLite. Otherwise the set comes from GetItemPropertySet and the values are filled for
        /// version 0.
        /// </summary>
        private Folder CreateFolder(int volId, int id, Folder parent, string folderName, string folderHref, int llSubType, LLValue element, bool getLite)
        {
            // This is checked before any server call, so a pending pause takes effect before this
            // folder's lookups start.
            if (_psi.PausedSignaled)
                WaitOne();
            // Создаем свойства создаваемого объекта
            PropertySet properties = getLite ? LiveLinkPropertySets.CustomizedFolderPropertySet : GetItemPropertySet(volId, id, 0, LiveLinkPropertySets.CustomizedFolderPropertySet);
            Folder itemToReturn = new Folder(parent, folderName, folderHref, properties);

            itemToReturn.Id = id.ToString();

            // Выполняем стандартные действия для LL. Тут обязательно должны быть присвоены оба свойства - 'id' и 'volId'
            SetItemPropertyValue(itemToReturn, LiveLinkProperties.TitleProperty, folderName);
            SetItemPropertyValue(itemToReturn, LiveLinkProperties.IdProperty, id);
            SetItemPropertyValue(itemToReturn, LiveLinkProperties.VolIdProperty, volId);
            SetItemPropertyValue(itemToReturn, LiveLinkProperties.ItemTypeProperty, llSubType);
            SetItemPropertyValue(itemToReturn, LiveLinkProperties.ItemTypeTextProperty, LLUtils.GetSubtypeText(llSubType));
            // These category lookups run in lite mode too; getLite changes only the property set
            // and the final value fill.
            SetItemPropertyValue(itemToReturn, LiveLinkProperties.CategoryProperty, GetCategoriesName(volId, id, folderName));
            SetItemPropertyValue(itemToReturn, LiveLinkProperties.CategoriesProperty, GetObjectCategories(volId, id));
            // The audit trail is fetched only when ExportAuditTrail is on; otherwise the property
            // is set to null.
            SetItemPropertyValue(itemToReturn, LiveLinkProperties.AuditTrailProperty, _customOptions.ExportAuditTrail ? _llsessionImpers.GetObjectAuditTrail(volId, id) : null);

            #region Assign item properties
            // Assign item properties            
            AssignItemPropertyValue(itemToReturn, LiveLinkProperties.ModifiedProperty, element, "ModifyDate");
            AssignItemPropertyValue(itemToReturn, LiveLinkProperties.CreatedProperty, element, "CreateDate");            
            // CreatedBy and OwnedBy both come from the record's UserId field.
            AssignItemPropertyValue(itemToReturn, LiveLinkProperties.CreatedByProperty, element, "UserId");
            AssignItemPropertyValue(itemToReturn, LiveLinkProperties.OwnedByProperty, element, "UserId");
            // A failure while reading Comment is logged and reported as a warning. The folder is
            // still returned with its other properties set.
            try
            {
                AssignItemPropertyValue(itemToReturn, LiveLinkProperties.DescriptionProperty, element, "Comment");
                AssignItemPropertyValue(itemToReturn, LiveLinkProperties.DescriptionHTMLProperty, element, "Comment");
            }
            catch (Exception ex)
            {
                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed to retrieve Description and Owner for folder '{0}'. Error: '{1}'", folderName, ex.Message);
                Log.WriteLine(LogName, "Failed to retrieve Description and Owner for folder '{0}'", folderName, ex);
            }
            #endregion

            // Проставляем значения свойствам
            if (!getLite)
            {
                // Version 0 is passed here, matching the 0 used for the property set above.
                SetItemPropertyValues(id, volId, 0, itemToReturn);
            }
            else
            {
                itemToReturn.IsLite = true;
            }
            return itemToReturn;
        }

        /// <summary>
        /// Maps a MIME type to file extensions. The table in _mimeTypeToExtension is loaded on
        /// first use and kept. When the table has no entry, or an empty one, MIMEHelper supplies a
        /// single extension. An unknown type yields an empty list, never null.
        /// </summary>
        private List<string> GetFileExtensions(string mainMimeType)
        {
            List<string> extensions = null;
            if (_mimeTypeToExtension == null)
            {
                _mimeTypeToExtension = GetMimeTypeAndApplicationName();
            }
            _mimeTypeToExtension.TryGetValue(mainMimeType, out extensions);

            if (extensions == null || extensions.Count == 0)
            {
                string ext = MIMEHelper.GetFileExtFromMimeType(mainMimeType);
                if (!String.IsNullOrEmpty(ext))
                {
                    return new List<string> { ext };
                }
                return new List<string>();
            }
            return extensions;
        }

        /// <summary>
        /// Adds this folder's sizes to analysisReport through four _dBDownloader calls in a fixed
        /// order. An exception from any call skips the remaining calls and is only logged as a
        /// warning, so the report may hold partial totals.
        /// </summary>
        public void GetFoldersize(Folder folder, AnalysisReport analysisReport)
        {
            
            try
            {
                _dBDownloader.GetDocumentSizeWithoutVersion(folder.Id, analysisReport);
                // The last argument is true when the folder has no child folders.
                _dBDownloader.GetSubFolderSize(folder.Id, analysisReport, !folder.HasChildFolders);
                _dBDownloader.GetDocumentSizeWithVersion(folder.Id, analysisReport);
                _dBDownloader.GetDataItemSize(folder.Id, analysisReport);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, this, "Warning: Error while analyzing this folder ", ex);
            }
        }

        /// <summary>
        /// Sets _analyzerShowStatus to true when any given folder's itemType is one of the listed
        /// codes, and to false otherwise. An empty array gives false.
        /// </summary>
        void IEcmXmlStoreExporter.IsAnalyzableFolder(Folder[] folder) 
        {
            try
            {

                List<string> itemTypes = new List<string>();
                foreach (Folder singleFolder in folder)
                {
                    // Any exception in this loop, such as a null itemType value, is only logged,
                    // so _analyzerShowStatus keeps its previous value.
                    string itemType = singleFolder.GetPropertyValue("itemType").ToString();
                    itemTypes.Add(itemType);
                }
                // By the LiveLinkType values, these codes are Folder, CompoundDocument, Channel,
                // Discussion, Project and TaskList. They are compared as literal strings, so edits
                // to that enum do not affect this check.
                if (itemTypes.Contains("0")  || itemTypes.Contains("136") || itemTypes.Contains("207") || itemTypes.Contains("215") || itemTypes.Contains("202") || itemTypes.Contains("204"))
                    _analyzerShowStatus = true;
                else
                    _analyzerShowStatus = false;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, this, "Warning: Error while choosing folder Show/Hide Analyzer Button", ex);
            }
        }
    }

    public class SubFolder
    {
        public string Name { get; set; }

        public List<string> subFolders { get; set; }
    }

    /// <summary>
    /// Records-management properties. Each Id is the field key that GetRMPropertyValue reads from
    /// an LLValue, and PropertyType chooses between date parsing and plain text.
    /// </summary>
    class RMAttribute
    {
        /// <summary>
        /// Sized for exactly the 18 properties below; adding one means growing this array and
        /// assigning the new property in the static constructor.
        /// </summary>
        internal static Property[] RMProperties = new Property[18];
        internal static Property RecordDate = new Property("rimsDocDate", "RM Field Record Date", PropertyType.DateOnly);
        internal static Property Status = new Property("rimsStatus", "RM Field Status", PropertyType.ShortText);
        internal static Property StatusDate = new Property("rimsStatusDate", "RM Field Status Date", PropertyType.DateOnly);
        internal static Property ReceivedDate = new Property("rimsReceivedDate", "RM Field Received Date", PropertyType.DateOnly);
        internal static Property Essential = new Property("rimsEssential", "RM Field Essential", PropertyType.FloatingPoint);
        internal static Property Official = new Property("rimsOfficial", "RM Field Official", PropertyType.Boolean);
        internal static Property StorageMedium = new Property("rimsStorage", "RM Field Storage Medium", PropertyType.ShortText);
        internal static Property Accession = new Property("rimsAccession", "RM Field Accession", PropertyType.ShortText);
        internal static Property Subject = new Property("rimsSubject", "RM Field Subject", PropertyType.LongText);
        /// <summary>
        /// Its Id is "Name", so this property reads the record's Name field.
        /// </summary>
        internal static Property RMClassification = new Property("Name", "RM Field RM Classification", PropertyType.FloatingPoint);
        internal static Property FileNumber = new Property("fileNumber", "RM Field File Number", PropertyType.FloatingPoint);
        internal static Property RSI = new Property("rimsRSI", "RM Field RSI", PropertyType.ShortText);
        internal static Property AuthorOrOriginator = new Property("rimsOriginator", "RM Field Author/Originator", PropertyType.FloatingPoint);
        internal static Property Addressee = new Property("rimsAddressee", "RM Field Addressee", PropertyType.FloatingPoint);
        internal static Property UpdateCyclePeriod = new Property("rimsCyclePeriod", "RM Field UpdateCyclePeriod", PropertyType.FloatingPoint);
        internal static Property NextReviewDate = new Property("rimsNextReviewDate", "RM Field Next Review Date", PropertyType.DateOnly);
        internal static Property LastReviewDate = new Property("rimsLastReviewDate", "RM Field Last Review Date", PropertyType.DateOnly);
        internal static Property RMExpirationDate = new Property("CalculatedDate", "RM Expiration Date", PropertyType.DateOnly);

        /// <summary>
        /// Field initializers run before this constructor, so every property exists when it is
        /// copied in. The array order differs from the declaration order: UpdateCyclePeriod is at
        /// 13 and Addressee at 16.
        /// </summary>
        static RMAttribute()
        {
            RMProperties[0] = RecordDate;
            RMProperties[1] = Status;
            RMProperties[2] = StatusDate;
            RMProperties[3] = ReceivedDate;
            RMProperties[4] = Essential;
            RMProperties[5] = Official;
            RMProperties[6] = StorageMedium;
            RMProperties[7] = Accession;
            RMProperties[8] = Subject;
            RMProperties[9] = RMClassification;
            RMProperties[10] = FileNumber;
            RMProperties[11] = RSI;
            RMProperties[12] = AuthorOrOriginator;
            RMProperties[13] = UpdateCyclePeriod;
            RMProperties[14] = NextReviewDate;
            RMProperties[15] = LastReviewDate;
            RMProperties[16] = Addressee;
            RMProperties[17] = RMExpirationDate;
        }

        /// <summary>
        /// Returns a date for date-typed properties, a string for the others, or null when the
        /// field is not defined. RMExpirationDate is handled separately: it scans llRMInfo as a
        /// list and returns the CalculatedDate of the first entry whose AutomaticProcess is Destroy
        /// and whose date is defined.
        /// </summary>
        public static object GetRMPropertyValue(Property rmProperty, LLValue llRMInfo)
        {
            if (rmProperty == RMExpirationDate)
            {
                try
                {
                    // A null or undefined llRMInfo gives null instead of an exception.
                    if (llRMInfo != null && llRMInfo.isDefined())
                    {
                        for (int i = 0; i < llRMInfo.size(); i++)
                        {
                            if (llRMInfo.toValue(i).toString("AutomaticProcess") == "Destroy")
                            {
                                LLValue value = llRMInfo.toValue(i, rmProperty.Id);
                                if (value != null && value.isDefined() && value.isDate())
                                    return LLUtils.GetDateTime(llRMInfo.toString(i, rmProperty.Id));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                return null;
            }

            // A direct read of the Id that throws, for instance because llRMInfo is null, falls to
            // the catch. The catch retries on the first entry of the MultipleClass list.
            try
            {
                if (rmProperty.PropertyType == PropertyType.DateTime || rmProperty.PropertyType == PropertyType.DateOnly)
                {
                    if (llRMInfo.toValue(rmProperty.Id) != null && llRMInfo.toValue(rmProperty.Id).isDefined())
                    {
                        return LLUtils.GetRMDate(llRMInfo.toString(rmProperty.Id));
                    }
                }
                else
                {
                    if (llRMInfo.toValue(rmProperty.Id) != null && llRMInfo.toValue(rmProperty.Id).isDefined())
                    {
                        return llRMInfo.toString(rmProperty.Id);
                    }

                }
            }
            catch
            {
                try
                {
                    // If this fallback also fails, the exception propagates to the caller; a null
                    // llRMInfo ends up here too.
                    LLValue llv = llRMInfo.toValue("MultipleClass");
                    LLValue currentValue = llv.toValue(0, rmProperty.Id);
                    if (rmProperty.PropertyType == PropertyType.DateTime || rmProperty.PropertyType == PropertyType.DateOnly)
                    {
                        if (currentValue != null && currentValue.isDefined())
                        {
                            return LLUtils.GetRMDate(llv.toString(0, rmProperty.Id));
                        }
                    }
                    else
                    {
                        if (currentValue != null && currentValue.isDefined())
                        {
                            return llv.toString(0, rmProperty.Id);
                        }

                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }

            }
            // Reached when the field is undefined in whichever place was read.
            return null;
        }
    }

}
