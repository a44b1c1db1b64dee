/*
 * Fills an exported item's properties from three LiveLink sources: category attributes,
 * records-management classification, and the object's own system attributes. It also lists child
 * nodes through ListObjects queries and picks which of them count as subfolders. Each part runs
 * only when its _customOptions flag is on. All calls go through the shared _llsessionImpers
 * session. Before most server calls the code checks _psi.PausedSignaled and blocks in WaitOne
 * until the pause ends. The subfolder SubType queries are built once and cached in fields. Partial
 * migrations also read and extend the shared re-export lists under lockCurrentlyReExportingFolder.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data.OleDb;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using com.opentext.api;
using HtmlAgilityPack;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.EcmLiveLinkExporter.Filtering;
using Talnelio.Common.ExecutionReport;
using Process = System.Diagnostics.Process;

namespace Talnelio.Common.EcmLiveLinkExporter
{
    public partial class LiveLinkAPIExporter : PauseAndResume, IEcmXmlStoreExporter, IFolderByIdResolver, ISecurityExporter
    {
        /// <summary>
        /// Fills ecmItem in up to three stages: category attributes, then RM attributes, then
        /// system attributes. Each stage catches its own failures, so a failed stage is logged and
        /// the later stages still run. compoundEmailContainerId defaults to -1, which means the
        /// item is not inside a compound email.
        /// </summary>
        private void SetItemPropertyValues(int objId, int objVolId, int objVersion, Item ecmItem, int compoundEmailContainerId = -1)
        {
            // Category attributes are read only for property sets listed in
            // CustomizedLiveLinkPropertySets; other sets skip this stage entirely.
            if (_customOptions.ExportCategories && LiveLinkPropertySets.CustomizedLiveLinkPropertySets.Contains(ecmItem.PropertySet))
            {
                if (_psi.PausedSignaled) { WaitOne(); }

                // An empty dictionary leaves every category property of the item untouched.
                Dictionary<string, object> attributeValues = ReadItemAttributeValues(objVolId, objId, objVersion, ecmItem.PropertySet.Id);
                if (attributeValues.Count > 0)
                {
                    foreach (Property property in ecmItem.PropertySet.Properties)
                    {
                        if (property is LiveLinkAttribute)
                        {
                            try
                            {
                                LiveLinkAttribute liveLinkAttribute = property as LiveLinkAttribute;

                                // Attributes with no entry or a null value are skipped, so the
                                // item keeps whatever value it already had.
                                if (!attributeValues.ContainsKey(liveLinkAttribute.Id) || attributeValues[liveLinkAttribute.Id] == null)
                                {
                                    continue;
                                }
                                // User-type attributes hold user or group ids. They are converted
                                // here: to an int, a list of labels, or a joined string of entity
                                // names.
                                if (liveLinkAttribute.TypeId == (int)ATTR_TYPES.ATTR_TYPE_USER)
                                {
                                    if (liveLinkAttribute.PropertyType == PropertyType.FloatingPoint)
                                    {
                                        // An int, or a list with exactly one element, is stored as
                                        // an int. A longer list falls through to the list branches
                                        // below. For example, [42] is stored as 42.
                                        if (attributeValues[liveLinkAttribute.Id] is int || ((attributeValues[liveLinkAttribute.Id] as ArrayList != null) && ((attributeValues[liveLinkAttribute.Id] as ArrayList).Count == 1)))
                                        {
                                            if ((attributeValues[liveLinkAttribute.Id] as ArrayList != null) && ((attributeValues[liveLinkAttribute.Id] as ArrayList).Count == 1))
                                            {
                                                SetItemPropertyValue(ecmItem, property, (int)((attributeValues[liveLinkAttribute.Id] as ArrayList)[0]));
                                                continue;
                                            }

                                            SetItemPropertyValue(ecmItem, property, (int)attributeValues[liveLinkAttribute.Id]);
                                            continue;
                                        }
                                    }


                                    // For a multiple-choice property, each list element is stored
                                    // as its ToString text. For example, [3, 7] becomes the labels
                                    // "3" and "7".
                                    if (liveLinkAttribute.PropertyType == PropertyType.MultipleChoice && attributeValues[liveLinkAttribute.Id] is ArrayList)
                                    {
                                        List<string> labels = new List<string>();
                                        foreach (object tag in (attributeValues[liveLinkAttribute.Id] as ArrayList))
                                        {
                                            labels.Add(tag.ToString());
                                        }
                                        SetItemPropertyValue(ecmItem, property, labels);
                                    }
                                    else if (attributeValues[liveLinkAttribute.Id] is ArrayList)
                                    {
                                        StringBuilder sb = new StringBuilder();
                                        // This cast is unboxing, so a list element that is not a
                                        // boxed int throws InvalidCastException. The catch below
                                        // logs it and moves on to the next property.
                                        foreach (int id in (ArrayList)attributeValues[liveLinkAttribute.Id])
                                        {
                                            sb.AppendFormat("{0}; ", GetSecurityEntityName(id));
                                        }
                                        SetItemPropertyValue(ecmItem, property, sb.ToString().TrimEnd(new[] { ';', ' ' }));
                                    }
                                }
                                else if (liveLinkAttribute.TypeId == (int)ATTR_TYPES.ATTR_TYPE_TABLE_KEY_LOOKUP)
                                {
                                    var val = attributeValues[liveLinkAttribute.Id];
                                    if (val != null && !property.Choices.Contains(val))
                                    {
                                        if (liveLinkAttribute.PropertyType == PropertyType.Choice ||
                                            liveLinkAttribute.PropertyType == PropertyType.Choice)
                                        {
                                            if (val is ArrayList){
                                                foreach (object choice in (ArrayList) val)
                                                {
                                                    if (!property.Choices.Contains(choice))
                                                    {
                                                        property.Choices.Add(choice);
                                                    }
                                                }
                                            }
                                            else{
                                                property.Choices.Add(val);
                                            }
                                            
                                        }
                                    }
                                    SetItemPropertyValue(ecmItem, property, val, false);
                                }
                                else
                                {
                                    SetItemPropertyValue(ecmItem, property, attributeValues[liveLinkAttribute.Id], false);
                                }
                            }
                            catch (StopExportException)
                            {
                                if (IsPauseFromError)
                                {
                                    Log.WriteLine(LogLevel.Error, LogName, "Download has failed due to a server issue. It will be retried once the export process is completed.");
                                    PauseWhileError();
                                }
                                else
                                {
                                    throw;
                                }
                            }
                            catch (Exception e)
                            {
                                Log.WriteLine(LogLevel.Error, LogName, "Failed setting item property value; property: {0}, item: {1}, objId: {2}", property.Title, ecmItem.Name, objId, e);
                            }
                        }
                    }
                }
            }
            if (_customOptions.ExportRMAttributes)
            {
                // Items inside a compound email are classified through their container, so the RM
                // lookup uses the container id whenever one was passed.
                int objIdForRM = (compoundEmailContainerId == -1) ? objId : compoundEmailContainerId;
                LLValue rmClassifyInfo = new LLValue();
                try
                {
                    if (_psi.PausedSignaled) { WaitOne(); }
                    var status = _llsessionImpers.GetRMGetClassifyInfo(objIdForRM, rmClassifyInfo);
                    CheckStatusResult(status);
                    if (rmClassifyInfo != null)
                    {
                        // RM properties are filled only when the classification is an association
                        // or record and has at least one value. Otherwise nothing from RM is set.
                        if (rmClassifyInfo.isAssoc() || rmClassifyInfo.isRecord())
                        {
                            if (rmClassifyInfo.enumerateValues().hasMoreElements())
                            {
                                foreach (Property rmProperty in RMAttribute.RMProperties)
                                {
                                    if (_psi.PausedSignaled) { WaitOne(); }

                                    // The expiration date is not read from the classification. It
                                    // comes from the RSI details, which are looked up by the RSI
                                    // name already stored on the item.
                                    if (rmProperty == RMAttribute.RMExpirationDate)
                                    {
                                        // This relies on the RSI property having a value on the
                                        // item at this point. A null value throws here, and the
                                        // outer catch then ends all remaining RM properties for
                                        // this item.
                                        string rsiName = ecmItem.GetPropertyValue(RMAttribute.RSI).ToString();
                                        LLValue retValRSI = new LLValue();
                                        var statusRSI = _llsessionImpers.GetRMGetRSIDetails(objIdForRM, rsiName, retValRSI);
                                        CheckStatusResult(statusRSI);

                                        SetItemPropertyValue(ecmItem, rmProperty, RMAttribute.GetRMPropertyValue(rmProperty, retValRSI));
                                    }
                                    else
                                    {
                                        // Every RM property other than the expiration date has its
                                        // own try, so one bad value only skips that property.
                                        try
                                        {
                                            SetItemPropertyValue(ecmItem, rmProperty, RMAttribute.GetRMPropertyValue(rmProperty, rmClassifyInfo));
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.WriteLine(LogLevel.Warning, LogName, "Failed setting Property '{0}' for item '{1}' with ObjIdForRM '{2}'", rmProperty.Id, objId, objIdForRM, ex);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Warning, LogName, "Failed getting RM Classification item for item '{0}'  with ObjIdForRM '{1}'", objId, objIdForRM, ex);
                    _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed getting RM Classification item for item '{0}'  with ObjIdForRM '{1}'", objId, objIdForRM);
                }
            }
            if (_customOptions.ExportAdditionalNodeAttributes)
            {
                SetItemSystemPropertyValues(objId, objVersion, ecmItem);
            }
        }

        /// <summary>
        /// Lists every attribute of the object and copies each one into the matching
        /// "System:"-prefixed property of the item's property set. The value is converted to a date
        /// or a boolean when the property type calls for it. Problems with one attribute are logged
        /// and skipped, and the loop goes on.
        /// </summary>
        private void SetItemSystemPropertyValues(int objId, int objVersion, Item ecmItem)
        {
            // The flag is checked again here, so the method does nothing if called directly while
            // the option is off.
            if (!_customOptions.ExportAdditionalNodeAttributes)
            {
                return;
            }

            try
            {
                if (_psi.PausedSignaled) { WaitOne(); }
                Log.WriteLine(LogLevel.Warning, LogName, "Retrieving system properties for item '{0}' (Version '{1}')", objId, objVersion);
                LLValue objAttributes = new LLValue();
                // The object is addressed with volume id 0 and objId. objVersion is used only in
                // the log line above.
                var status = _llsessionImpers.GetObjectAttributes(0, objId, objAttributes);
                if (status != (int)LLStatus.Success)
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Failed getting object {0} attributes : {1}", objId, GetErrorMessage(status));
                }
                if (status == (int)LLStatus.Success)
                {
                    // Both counters go up once per attribute, and the summary log line at the end
                    // reports them.
                    int checksum = 0;
                    int skipp = 0;
                    LLValueEnumeration attributesEnumerator = objAttributes.enumerateValues();
                        while (attributesEnumerator.hasMoreElements())
                        {
                            if (_psi.PausedSignaled) { WaitOne(); }
                            checksum++;
                            LLValue attribute = (LLValue)attributesEnumerator.nextElement();
                            // The property id is "System:" followed by the attribute's AttrName.
                            // For example, AttrName "CreateDate" maps to "System:CreateDate". Only
                            // ids already in the item's property set are filled.
                            string systemPropName = "System:" + LLValueUtil.GetValue(attribute, "AttrName");
                            skipp++;
                                // check that this is a property that we support and want to export
                                try
                                {
                                    Property ecmProperty = ecmItem.PropertySet.GetPropertyById(systemPropName);
                                    if (ecmProperty == null)
                                    {
                                        Log.WriteLine(LogLevel.Error, LogName, "Could not find system properties '{0}' for item '{1}'", systemPropName, ecmItem.Name);
                                        continue;
                                    }

                                    object val;
                                    var tmpLlVal = attribute.toValue("Value");
                                    // Undefined values are skipped, so the property keeps its
                                    // current value.
                                    if (!tmpLlVal.isDefined())
                                    {
                                        Log.WriteLine(LogLevel.Error, LogName, "Value for system properties '{0}' for item '{1}' was not defined", systemPropName, ecmItem.Name);
                                        continue;
                                    }

                                    // The value is parsed into a DateTime when the target property
                                    // is date-only or the attribute's DataType is 5. In both cases
                                    // the LLValue itself must be a date.
                                    if (((ecmProperty.PropertyType == PropertyType.DateOnly) || (attribute.toInteger("DataType") == 5)) && tmpLlVal.isDate())
                                    {
                                        val = LLUtils.GetDateTime(tmpLlVal.ToString());
                                    }
                                    else if (ecmProperty.PropertyType == PropertyType.Boolean && (tmpLlVal.isBoolean() || tmpLlVal.isInteger()))
                                    {
                                        if (tmpLlVal.isBoolean())
                                        {
                                            val = attribute.toBoolean("Value");
                                        }
                                        else
                                        {
                                            val = attribute.toInteger("Value") == 1;
                                        }
                                    }
                                    else
                                    {
                                        val = LLValueUtil.GetValue(attribute, "Value");
                                    }
                                    // A null from the generic path means there is no usable value;
                                    // the attribute is logged and skipped.
                                    if (val == null)
                                    {
                                        Log.WriteLine(LogLevel.Error, LogName, "Value for system properties '{0}' for item '{1}' was not found", systemPropName, ecmItem.Name);
                                        continue;
                                    }

                                    // hack to avoid problems with LiveLinkAPI Method not returning "None" as real None value
                                    if (string.Compare(val.ToString(), "<None>") != 0)
                                    {
                                        // The value is set on the item before the choice list is
                                        // updated. The item keeps the typed value, even when the
                                        // choice list gets a converted copy.
                                        SetItemPropertyValue(ecmItem, ecmProperty, val);

                                        // set value and choice lists
                                        if (ecmProperty.PropertyType == PropertyType.Choice || ecmProperty.PropertyType == PropertyType.Choice)
                                        {
                                            // Date choices are stored as short date strings, which
                                            // follow the current culture. The item's property
                                            // value stays a DateTime.
                                            if (val is DateTime)
                                                val = ((DateTime)val).ToShortDateString();
                                            if (!ecmProperty.Choices.Contains(val))
                                            {
                                                ecmProperty.Choices.Add(val);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure on one attribute is reported and logged, and the
                                    // remaining attributes are still processed.
                                    _executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed to retrieve value for property '{0}'. See logs for details.", systemPropName);
                                    Log.WriteLine(LogLevel.Error, LogName, "Failed to retrieve value for property '{0}'", systemPropName, ex);
                                }
                            }
                    // This summary is written at error level whether or not anything failed.
                    Log.WriteLine(LogLevel.Error, LogName, "Item '{0}' had {1} values - {2} values were handled", ecmItem.Name, checksum, skipp);
                }
                else
                {
                    if (_psi.PausedSignaled) { WaitOne(); }
                    // A non-success status, already logged above, is handed to CheckStatusResult.
                    // Any StopExportException it raises is handled by the pause-or-rethrow catch
                    // below.
                    CheckStatusResult(status);
                }
            }
            catch (StopExportException)
            {
                // As in SetItemPropertyValues, an error-driven stop pauses the export. Any other
                // stop is rethrown to the caller.
                if (IsPauseFromError)
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Download has failed due to a server issue. It will be retried once the export process is completed.");
                    PauseWhileError();
                }
                else
                {
                    throw;
                }
            }
            catch (Exception e)
            {
                // Any other failure skips every remaining system attribute of this item. It leaves
                // one report entry and one log entry.
                _executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed to retrieve system attributes values for item '{0}'. See logs for details.", ecmItem.Name);
                Log.WriteLine(LogLevel.Error, LogName, "Failed to retrieve system attributes values for item '{0}'", ecmItem.Name, e);
            }
        }

        /// <summary>
        /// Lists the children of a node whose subtype matches queryStr, then keeps only those that
        /// pass the client-side filters. A liveLinkId filter can also be pushed into the server
        /// query through CreateQueryStructure. With no filters, every listed child is returned.
        /// </summary>
        private IEnumerable<LLValue> GetSubItems(int parentId, int parentVolId, string parentName, string queryStr, IEnumerable<PropertyValuePair> filtersPair = null, bool useORCondition = false)
        {
            FilteringUtilCollection filters = FilteringUtilCollection.Create(filtersPair);
            List<LLValue> subItems = new List<LLValue>();
            LLValue subItemsVal = new LLValue();

            // The query is rewritten only when filter pairs were passed. With a null filtersPair,
            // queryStr goes to the server unchanged.
            queryStr = filtersPair != null ? CreateQueryStructure(queryStr, filtersPair) : queryStr;

            // The result fills subItemsVal, which is enumerated below once the status is checked.
            int status = _llsessionImpers.ListObjects(parentVolId, parentId, null, queryStr, 2, subItemsVal);
            if (status != (int)LLStatus.Success)
            {
                // For parent ids -7 and -18 and for the email volume root, a failed listing is
                // treated as empty. Nothing is reported.
                if (parentId == -7 || parentId == EmailVolumeRootId || parentId == -18)
                {
                    // no items in there. skip it.
                    return subItems;
                }
                if (_psi.PausedSignaled) { WaitOne(); }
                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed reading items of parent (ID: {0}) '{1}'. See logs for details.", parentId, parentName);
                Log.WriteLine(LogLevel.Error, LogName, "Failed getting list of object in parent (ID: {0}) '{1}': {2}", parentId, parentName, GetErrorMessage(status));
                // If ThrowUserFriendlyError returns without throwing, the caller gets an empty
                // list.
                ThrowUserFriendlyError(status);
                return subItems;
            }

            LLValueEnumeration e = subItemsVal.enumerateValues();
            while (e.hasMoreElements())
            {
                LLValue subItem = (LLValue)e.nextElement();

                // useORCondition is passed through to filters.All, which decides each child.
                // Children failing the filters are dropped from the result.
                if (filters == null || filters.All(subItem, useORCondition))
                {
                    subItems.Add(subItem);
                }
            }
            return subItems;
        }

        /// <summary>
        /// Turns a liveLinkId filter into a DataID condition placed before queryStr. Only the first
        /// filter that is a liveLinkId filter with a handled condition shapes the query. Any other
        /// filter met before it returns queryStr unchanged.
        /// </summary>
        private string CreateQueryStructure(string queryStr, IEnumerable<PropertyValuePair> filters)
        {
            string query = string.Empty;

            foreach (var filter in filters)
            {
                // A filter on any other property returns the original query at once, even if a
                // later filter is a liveLinkId filter.
                if (filter.Property.Id != "liveLinkId")
                {
                    return queryStr;
                }

                FilterValue filterValue = (FilterValue)filter.Value;
                List<int> ids = new List<int>();

                // Values that do not parse as integers are dropped without notice, so only numeric
                // ids reach the query.
                foreach (object filterProcess in filterValue.ProcessesValues)
                {
                    int id;
                    if (int.TryParse(filterProcess.ToString(), out id))
                    {
                        ids.Add(id);
                    }
                }

                switch (filterValue.Condition)
                {
                    case ConditionOperator.Is:
                        // Only the first id is used. For example, ids [12] and query "SubType=0"
                        // give "DataID = 12 AND SubType=0 ". With no parsable id, ids[0] throws
                        // ArgumentOutOfRangeException.
                        query += String.Format("DataID = {0} AND {1} ", ids[0], queryStr);
                        break;
                    case ConditionOperator.IsOneOf:
                        // Every id becomes one "DataID = n OR " term.
                        foreach (var id in ids)
                        {
                            query += String.Format("DataID = {0} OR ", id);
                        }
                        if (!String.IsNullOrEmpty(query))
                        {
                            // The Substring drops the trailing "OR ". For example, ids [5, 9] and
                            // query q give "DataID = 5 OR DataID = 9  AND q". With no ids, query
                            // stays empty and an empty string is returned.
                            query = String.Format("{0} AND {1}", query.Substring(0, query.Length - 3), queryStr);
                        }
                        break;
                    case ConditionOperator.Contains:
                    case ConditionOperator.IsLessThan:
                    case ConditionOperator.IsLessThanOrEqualTo:
                    case ConditionOperator.IsGreaterThan:
                    case ConditionOperator.IsGreaterThanOrEqualTo:
                    case ConditionOperator.IsNot:
                    case ConditionOperator.IsNotOneOf:
                    case ConditionOperator.DoesNotContain:
                        // These conditions are not turned into query text. The loop moves to the
                        // next filter, and if no filter is left, queryStr is returned unchanged.
                        continue;
                }
                return query;
            }

            return queryStr;
        }

        /// <summary>
        /// Returns the child folders of parent. It uses special handlers for direct roots, personal
        /// workspaces and the email volume, and a cached SubType query for everything else. In
        /// partial migrations the result is cut down to the folders listed for re-export.
        /// </summary>
        private Folder[] GetSubFolders(Folder parent, bool getLite)
        {

            // The "DirectRoots" pseudo folder has no LiveLink id; its children come from
            // GetRootCabinet.
            if (parent.Href == "DirectRoots")
            {
                return GetRootCabinet(parent);
            }

            // Rendition folders never yield subfolders.
            if (string.Equals((string)parent.GetPropertyValue(LiveLinkProperties.ItemTypeTextProperty), "RenditionFolder"))
            {
                return new Folder[0];
            }

            var parentId = (int)parent.GetPropertyValue(LiveLinkProperties.IdProperty);
            bool hasMyItems;
            // Any entry for this id in _folderHasSubitems, true or false, returns no subfolders;
            // the stored value is not read.
            if (_folderHasSubitems.TryGetValue(parentId, out hasMyItems))
            {
                return new Folder[0];
            }

            Log.WriteLine(LogLevel.Warning, LogName, "Retrieving subfolders of folder '{0}' Id: {1}", parent.Name, parentId);
            List<Folder> subFolders = new List<Folder>();
            int parentVolId = (int)parent.GetPropertyValue(LiveLinkProperties.VolIdProperty);
            LiveLinkType parentType = (LiveLinkType)parent.GetPropertyValue(LiveLinkProperties.ItemTypeProperty);

            // Related business workspaces are never expanded here, whatever the export options
            // say.
            if (parentType == LiveLinkType.RelatedBusinessWorkspace)
            {
                Log.WriteLine(LogLevel.Warning, LogName, "Escaped retrieving of items under related business workspace. '{0}' Id: {1}", parent.Name, parentId);
                return subFolders.ToArray();
            }

            // Id -7 lists personal workspaces through GetPersonalWS instead of a SubType query.
            if (parentId == -7)
            {
                subFolders.AddRange(GetPersonalWS(parent, getLite));
            }
            else if (parentId == EmailVolumeRootId) //try to get the email workspace
            {
                subFolders.AddRange(GetEmailVolume(parent, getLite));
            }
            else
            {
                string queryStr;
                // The three SubType queries are built on first use and kept in fields. Options
                // read while building them keep their effect for later calls. ToString("d") writes
                // each enum's numeric value.
                if (String.IsNullOrEmpty(_subFoldersBinderQuery))
                {
                    var buf = new StringBuilder();
                    buf.AppendFormat("SubType={0}", LiveLinkType.Folder.ToString("d"));
                    buf.AppendFormat(" or SubType={0}", LiveLinkType.ContractFile.ToString("d"));
                    buf.AppendFormat(" or SubType={0}", LiveLinkType.ContractFolder.ToString("d"));
                    _subFoldersBinderQuery = buf.ToString();
                }
                if (String.IsNullOrEmpty(_subFoldersProjetQuery))
                {
                    var buf = new StringBuilder();
                    buf.AppendFormat("SubType={0}", LiveLinkType.Folder.ToString("d"));
                    if (_customOptions.ExportCompoundDocs)
                    {
                        buf.AppendFormat(" or SubType={0}", LiveLinkType.CompoundDocument.ToString("d"));
                    }
                    buf.AppendFormat(" or SubType={0}", LiveLinkType.Project.ToString("d"));
                    buf.AppendFormat(" or SubType={0}", LiveLinkType.Discussion.ToString("d"));
                    buf.AppendFormat(" or SubType={0}", LiveLinkType.TaskGroup.ToString("d"));
                    buf.AppendFormat(" or SubType={0}", LiveLinkType.TaskList.ToString("d"));
                    buf.AppendFormat(" or SubType={0}", LiveLinkType.Channel.ToString("d"));
                    _subFoldersProjetQuery = buf.ToString();
                }
                // The general query always includes folders and the collaboration containers from
                // Community to EmailFolder. The optional kinds are added only when their export
                // option is on.
                if (String.IsNullOrEmpty(_subFoldersQuery))
                {
                    //Filter by subType Folder
                    var buf = new StringBuilder();
                    buf.AppendFormat("SubType={0}", LiveLinkType.Folder.ToString("d"));
                    if (_customOptions.ExportCompoundDocs)
                    {
                        buf.AppendFormat(" or SubType={0}", LiveLinkType.CompoundDocument.ToString("d"));
                    }
                    if (_customOptions.ExportDiscussions)
                    {
                        buf.AppendFormat(" or SubType={0}", LiveLinkType.Discussion.ToString("d"));
                    }
                    if (_customOptions.ExportTasks)
                    {
                        buf.AppendFormat(" or SubType={0}", LiveLinkType.TaskGroup.ToString("d"));
                        buf.AppendFormat(" or SubType={0}", LiveLinkType.TaskList.ToString("d"));
                    }
                    if (_customOptions.ExportChannels)
                    {
                        buf.AppendFormat(" or SubType={0}", LiveLinkType.Channel.ToString("d"));
                    }
                    if (_customOptions.ExportProjects)
                    {
                        buf.AppendFormat(" or SubType={0}", LiveLinkType.Project.ToString("d"));
                    }
                    buf.AppendFormat(" or SubType={0}", LiveLinkType.Community.ToString("d"));
                    buf.AppendFormat(" or SubType={0}", LiveLinkType.CommunityVolume.ToString("d"));
                    buf.AppendFormat(" or SubType={0}", LiveLinkType.Library.ToString("d"));
                    buf.AppendFormat(" or SubType={0}", LiveLinkType.MailArchive.ToString("d"));
                    buf.AppendFormat(" or SubType={0}", LiveLinkType.Blog.ToString("d"));
                    buf.AppendFormat(" or SubType={0}", LiveLinkType.FAQ.ToString("d"));
                    buf.AppendFormat(" or SubType={0}", LiveLinkType.Forum.ToString("d"));
                    buf.AppendFormat(" or SubType={0}", LiveLinkType.EmailFolder.ToString("d"));
                    if (_customOptions.ExportBusinessWorkspaces)
                    {
                        buf.AppendFormat(" or SubType={0}", LiveLinkType.BusinessWorkspace.ToString("d"));
                    }
                    if (_customOptions.ExportRelatedBusinessWorkspaces)
                    {
                        buf.AppendFormat(" or SubType={0}", LiveLinkType.RelatedBusinessWorkspace.ToString("d"));
                    }
                    if (_customOptions.ExportBinders)
                    {
                        buf.AppendFormat(" or SubType={0}", LiveLinkType.Binder.ToString("d"));
                        buf.AppendFormat(" or SubType ={0}", LiveLinkType.ContractFile.ToString("d"));
                        buf.AppendFormat(" or SubType={0}", LiveLinkType.ContractFolder.ToString("d"));
                        buf.AppendFormat(" or SubType={0}", LiveLinkType.ContractManagementRepository.ToString("d"));
                    }
                    // Email containers are queried only when both the compound-email option and
                    // _exportCompoundEmailContainer are set.
                    if (_customOptions.ExportCompoundEmails && _exportCompoundEmailContainer)
                    {
                        buf.AppendFormat(" or SubType={0}", LiveLinkType.EmailContainer.ToString("d"));
                    }
                    _subFoldersQuery = buf.ToString();
                }

                // Projects use the project query, binders use the binder query, and every other
                // type uses the general query.
                if (parentType == LiveLinkType.Project)
                {
                    queryStr = _subFoldersProjetQuery;
                }
                else if (parentType == LiveLinkType.Binder)
                {
                    queryStr = _subFoldersBinderQuery;
                }
                else
                {
                    queryStr = _subFoldersQuery;
                }

                subFolders.AddRange(GetSubFolders(parent, parentId, parentVolId, queryStr, getLite));
                // Some types also have a volume of their own. That volume is listed by passing the
                // negated id as the parent and the original id as the volume id. Its folders are
                // appended after the direct children.
                if (LLUtils.RetrieveVolumeSubFolders(parentType))
                {
                    subFolders.AddRange(GetSubFolders(parent, -parentId, parentId, queryStr, getLite));
                }
            }
            if (IsPartialMigration)
            {
                // The lock serialises access to _itemsToReExport and the shared
                // childFoldersToExport list across concurrent folder walks.
                lock (lockCurrentlyReExportingFolder)
                {
                    // With no failed items left, the folders already collected are discarded and
                    // nothing is returned.
                    if (_itemsToReExport.FailedItemCount <= 0)
                    {
                        Log.WriteLine(LogLevel.Debug, LogName, "No failed folders found to re-export.");
                        return new Folder[0];
                    }

                    // Parents are matched by name and path, as in GetFolderItems.
                    if (!_itemsToReExport.FoldersToRexport.Any(x => IsReExportEntryOfFolder(x, parent)))
                    {
                        // A parent with no re-export entry yields no subfolders.
                        return new Folder[0];
                    }
                    // A whole-folder entry is preferred. Failing that, the first partial entry is
                    // taken, and one of the two exists because of the check above.
                    var currentlyReExportingFolder = _itemsToReExport.FoldersToRexport.Where(x => IsReExportEntryOfFolder(x, parent) && x.ExportWhole).FirstOrDefault();
                    if (currentlyReExportingFolder == null)
                    {
                        currentlyReExportingFolder = _itemsToReExport.FoldersToRexport.Where(x => IsReExportEntryOfFolder(x, parent) && !x.ExportWhole).FirstOrDefault();
                    }
                    // A whole-folder entry keeps every subfolder found. A partial entry keeps only
                    // subfolders whose paths were recorded for re-export.
                    if (!currentlyReExportingFolder.ExportWhole)
                    {
                        // Entries whose path contains the parent's path followed by "/" are
                        // appended to the field childFoldersToExport. The list persists across
                        // calls.
                        childFoldersToExport.AddRange(_itemsToReExport.FoldersToRexport.Where(x => x.Path.Contains(currentlyReExportingFolder.Path + "/")).ToList());
                        if (childFoldersToExport.Count <= 0)
                        {
                            return new Folder[0];
                        }
                        // Paths match exactly or after an "Enterprise/" or "Direct Roots/" prefix.
                        // For example, the entry "Enterprise/A/B" keeps the folder whose Path is
                        // "A/B".
                        subFolders = subFolders.Where(x => childFoldersToExport.Any(y => 
                            y.Path.Equals(x.Path) ||
                            y.Path.Equals("Enterprise/" + x.Path) ||
                            y.Path.Equals("Direct Roots/" + x.Path)))
                            .ToList();
                    }
                }
            }
            // Outside partial migrations, every folder found above is returned.
            return subFolders.ToArray();
        }
    }
}
