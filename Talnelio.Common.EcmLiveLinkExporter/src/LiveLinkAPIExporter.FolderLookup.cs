/*
 * Resolves the folders an export starts from and prepares the system attributes they carry.
 * AddAdditionalNodeAttributes loads the server's "<System>" attribute definitions into
 * LiveLinkProperties.SystemProperties and the customized property sets. GetFolderById calls it,
 * then reads a node's object info (enterprise volume first, volume 0 as fallback) and builds a
 * Folder. GetDirectRoots parses the configured and additional root entries into a list of node
 * IDs, fills dictDirectRoots with each ID's sub-folder spec, and reports syntax errors through
 * _isDirectRootValid and directRootErrorMessage. GetRootCabinet turns those IDs into container
 * folders under a given parent, and GetFolder completes a lite folder's properties on demand. Root
 * folders are cached by object URL in _rootFolders, which both lookup paths share, and
 * server-error stops pause the export through PauseWhileError.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Data;
using System.Reflection;
using com.opentext.api;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.ExecutionReport;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Pri.LongPath;
using HtmlAgilityPack;

namespace Talnelio.Common.EcmLiveLinkExporter
{
	public partial class LiveLinkAPIExporter : EcmExporter.PauseAndResume, IEcmXmlStoreExporter, IFolderByIdResolver, EcmExporter.Interfaces.ISecurityExporter
	{
        // Add additional system node attributes
		private void AddAdditionalNodeAttributes()
		{
            // Does nothing unless the ExportAdditionalNodeAttributes option is set. Otherwise it
            // rebuilds LiveLinkProperties.SystemProperties from the server's "<System>" attribute
            // list and adds each property it can create to all six customized property sets.
            // GetFolderById runs it right after InitializeCustomPropertySets on every call.
            if (!_customOptions.ExportAdditionalNodeAttributes)
                return;

            // Blocks here while the export is paused, before any server call is made.
            if (_psi.PausedSignaled)
	            WaitOne();
			try
			{
                // Cleared first so that repeated calls do not pile up duplicate entries in
                // SystemProperties itself.
                LiveLinkProperties.SystemProperties.Clear();

                LLValue listAttrVals = new LLValue();
                // Lists the attribute definitions through the impersonated session. A zero result
                // means success; any other code goes to CheckStatusResult instead of the loop.
                int ires = _llsessionImpers.ListAttributes("<System>", listAttrVals);
                if (ires == 0)
                {
                    LLValueEnumeration enVals = listAttrVals.enumerateValues();
                    while (enVals.hasMoreElements())
                    {
                        LLValue attrVal = (LLValue)enVals.nextElement();
                        string attributeName = LLValueUtil.GetValue(attrVal, "AttrName");
                        try
                        {
                            // A null result and a thrown exception are handled the same way: a
                            // warning in the execution report, an error log line, and the loop
                            // moves on, so one bad attribute does not stop the others.
                            EcmExporter.Property prop = LiveLinkAttribute.CreateLiveLinkAttribute(attrVal, "System", true, _customOptions.ExportMultiValueAsText, null);
                            if (prop == null)
                            {
                                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed creating system property '{0}'. See logs for details.", attributeName);
                                Log.WriteLine(LogLevel.Error, LogName, "Failed creating system property '{0}'.", attributeName);
                                continue;
                            }
                            else
                            {
                                // Registered both in SystemProperties and in every item-type set,
                                // so documents, folders, links, aliases, news and generations all
                                // carry the system attribute.
                                LiveLinkProperties.SystemProperties.Add(prop);
                                Log.WriteLine(LogLevel.Verbose, LogName, "Creating new system property '{0}'", prop.Title);
                                LiveLinkPropertySets.CustomizedDocumentPropertySet.AddProperty(prop);
                                LiveLinkPropertySets.CustomizedFolderPropertySet.AddProperty(prop);
                                LiveLinkPropertySets.CustomizedLinkPropertySet.AddProperty(prop);
                                LiveLinkPropertySets.CustomizedAliasPropertySet.AddProperty(prop);
                                LiveLinkPropertySets.CustomizedNewsPropertySet.AddProperty(prop);
                                LiveLinkPropertySets.CustomizedGenerationPropertySet.AddProperty(prop);
                            }
                        }
                        catch (Exception ex)
                        {
                            _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed creating system property '{0}'. See logs for details.", attributeName);
                            Log.WriteLine(LogLevel.Error, LogName, "Failed creating system property '{0}'.", attributeName, ex);
                        }
                    }
                }
                else
                    CheckStatusResult(ires);

			}
            catch (StopExportException)
            {
                // A stop raised for a server error pauses the export and then lets the method end
                // normally, keeping whatever attributes were added before the failure. Any other
                // stop request propagates.
                if (IsPauseFromError)
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Download has failed due to a server issue. It will be retried once the export process is completed.");
                    PauseWhileError();
                }
                else
                    throw;
            }
			catch (Exception ex)
			{
				// Other failures are passed to LogERError and not rethrown, so callers go on with
				// the attributes gathered so far.
				LogERError("Failed to get system node attributes", new object[] { ex });
			}
		}

        /// <summary>
        /// Builds the list of root node IDs from the configured direct roots plus
        /// AdditionalRootFolders. It resets and fills dictDirectRoots and the validity flag as side
        /// effects. Accepted entry forms: a bare ID; "[id1,id2]/{name}";
        /// "[id1,id2]/[{name}/[{sub}],...]". On the first syntax error it sets
        /// directRootErrorMessage, clears the valid flag and returns an empty list, so the caller
        /// must check _isDirectRootValid rather than treat an empty result as "no roots".
        /// </summary>
        public List<string> GetDirectRoots()
        {
            // Resetting these on every call means the flag, the message and the sub-folder map
            // always describe the most recent parse.
            _isDirectRootValid = true;
            directRootErrorMessage = "";
            dictDirectRoots = new Dictionary<string, List<SubFolder>>();

            // Configured roots go in first, so they lead the result, and the final loop skips any
            // additional ID whose text is already among them.
            var directRootsModel = new List<string>();
            if (_directRoots != null && _directRoots.Count > 0)
                directRootsModel.AddRange(_directRoots);

            if (_customOptions.AdditionalRootFolders != null)
            {
                // customOptioncheck holds every trimmed, lower-cased ID seen across all entries
                // and drives both duplicate skipping and the final list. customOption holds only
                // this entry's IDs, and directRootSubFolders holds the sub-folder spec those IDs
                // share.
                var customOptioncheck = new List<string>();
                foreach(var folderValue in _customOptions.AdditionalRootFolders)
                {
                    var customOption = new List<string>();
                    var directRootSubFolders = new List<SubFolder>();

                    try
                    {
                        // Only a "/" after the first character selects the root-plus-sub-folders
                        // syntax. With no "/", the whole entry is treated as a bare ID; a leading
                        // "/" also lands there and fails the numeric check.
                        var firstValueRootindex = getIndexOf(folderValue,"/");

                        if (firstValueRootindex > 0)
                        {
                            var OriginalFolder = getSubStringValue(folderValue,0, firstValueRootindex);

                            var startsWithBracket = getStartWith(OriginalFolder, "[");
                            var endsWithBracket = getEndWith(OriginalFolder, "]");
                            if (startsWithBracket && endsWithBracket)
                            {
                                // Example: "[12, 34]/{Docs}" gives the prefix "[12, 34]", the
                                // inner text "12, 34" and the items "12" and " 34", both kept
                                // after trimming. IDs already seen are skipped silently and empty
                                // items such as the one in "[12,,34]" are ignored. The first
                                // non-numeric item, a blank " " included since it is only trimmed
                                // for the parse, aborts the whole parse.
                                var folderIds = getSubStringValue(OriginalFolder, 1, OriginalFolder.Length - 2).Split(',');
                                for (int i = 0; i < folderIds.Length; i++)
                                {
                                    if (!customOptioncheck.Contains(folderIds[i].ToLower().Trim()))
                                        if (!string.IsNullOrEmpty(folderIds[i].ToLower()))
                                        {
                                            if (int.TryParse(folderIds[i].ToLower().Trim(), out _))
                                            {
                                                customOptioncheck.Add(folderIds[i].ToLower().Trim());
                                                customOption.Add(folderIds[i].ToLower().Trim());
                                            }
                                            else
                                            {
                                                directRootErrorMessage = folderIds[i] + "  is not a valid format. Please enter each id in new line.";
                                                _isDirectRootValid = false;
                                                return new List<string>();
                                            }
                                        }
                                }
                            }
                            else
                            {
                                if (!customOptioncheck.Contains(OriginalFolder.ToLower().Trim()))
                                {
                                    // When the prefix is not an ID seen before and is not wrapped
                                    // in both brackets, it is reported here with the missing
                                    // bracket shown on its side.
                                    if (OriginalFolder.Split(',').Length != 0)
                                    {
                                        string missingOpen = "";
                                        string missingClose = "";
                                        if (!startsWithBracket)
                                            missingOpen = "[";
                                        if (!endsWithBracket)
                                            missingClose = "]";
                                        directRootErrorMessage = "Input value must be " + missingOpen + " " + OriginalFolder + " " + missingClose + ", Please verify";
                                        _isDirectRootValid = false;
                                        return new List<string>();
                                    }
                                    if (!string.IsNullOrEmpty(OriginalFolder))
                                    {
                                        if (int.TryParse(OriginalFolder.ToLower().Trim(), out _))
                                        {
                                            customOptioncheck.Add(OriginalFolder.ToLower().Trim());
                                            customOption.Add(OriginalFolder);
                                        }
                                        else
                                        {
                                            directRootErrorMessage = OriginalFolder + " is not a valid format, Please enter each id in new line.";
                                            _isDirectRootValid = false;
                                            return new List<string>();
                                        }
                                    }
                                }
                            }


                            // Everything after the first "/" is the sub-folder part; for example,
                            // "[12]/{Docs}" leaves "{Docs}". That part must be either a bracketed
                            // list or a single braced name.
                            var nextValue = removeFromValue(folderValue, firstValueRootindex+1).Trim();
                            var CheckthestartRootValue = getStartWith(nextValue, "[");
                            var CheckendValueWithRootValue = getEndWith(nextValue, "]");

                            // These check the part after the "/". The single "{name}" form is
                            // accepted when that part is wrapped in braces.
                            var nextStartsWithBrace = getStartWith(nextValue, "{");
                            var nextEndsWithBrace = getEndWith(nextValue, "}");

                            if (CheckendValueWithRootValue && CheckthestartRootValue)
                            {
                                // Worked example: for "[{A}/[{x},{y}],{B}/[{z}]]" the inner text
                                // is "{A}/[{x},{y}],{B}/[{z}]". Each pass takes the text before
                                // the next "/" as a braced name, then the text up to the next "]"
                                // as its child list, then drops what it consumed. Pass one yields
                                // A with x and y and leaves ",{B}/[{z}]". Pass two strips the
                                // leading comma and yields B with z, and info ends up empty.
                                var info = getSubStringValue(nextValue, 1, nextValue.Length - 2);
                                var secondRootValueindex = getIndexOf(info, "/");

                                while (secondRootValueindex > 0)
                                {
                                    var subFolderModel = new SubFolder();
                                    var originalValue = getSubStringValue(info, 0, secondRootValueindex);

                                    // From the second pass on, the name still carries the comma
                                    // that followed the previous "]", so it is stripped here.
                                    if (getStartWith(originalValue, ","))
                                        originalValue = removeFromValue(originalValue, 1).Trim();

                                    var startsWithBrace = getStartWith(originalValue, "{");
                                    var endsWithBrace = getEndWith(originalValue, "}");

                                    if (startsWithBrace && endsWithBrace)
                                    {
                                        // The sub-folder name keeps its case here, while child
                                        // names coming from getListAfterSplit are lower-cased.
                                        var foldermodel = getSubStringValue(originalValue.Trim(), 1, originalValue.Length - 2);
                                        subFolderModel.Name = foldermodel;
                                    }
                                    else
                                    {
                                        string start = "";
                                        string end = "";
                                        if (!startsWithBrace)
                                            start = "{";
                                        if (!endsWithBrace)
                                            end = "}";
                                        directRootErrorMessage = "Input value must be " + start + " " + originalValue + " " + end + " , Please verify";
                                        _isDirectRootValid = false;
                                        return new List<string>();
                                    }


                                    var secondValue = removeFromValue(info, secondRootValueindex+1).Trim();
                                    // The child list is taken to end at the first "]" after the
                                    // name. With no "]" left, the parse fails.
                                    var thirdValueRootindex = getIndexOf(secondValue, "]");
                                    if (thirdValueRootindex < 0)
                                    {
                                        directRootErrorMessage = "Input value must be : " + secondValue + " ] , Please verify";
                                        _isDirectRootValid = false;
                                        return new List<string>();
                                    }
                                    var secondValueData = getSubStringValue(secondValue, 0, thirdValueRootindex + 1);
                                    var SecondCheckthestartRootValue = getStartWith(secondValueData, "[");
                                    var SecondCheckendValueWithRootValue = getEndWith(secondValueData, "]");

                                    if (SecondCheckthestartRootValue && SecondCheckendValueWithRootValue)
                                    {
                                        var secondValueFolders = getSubStringValue(secondValueData.Trim(), 1, secondValueData.Length - 2);
                                        // If getListAfterSplit rejects an item, it clears
                                        // _isDirectRootValid and sets the message but returns an
                                        // empty list, and this loop keeps going. The failure still
                                        // shows in the flag.
                                        var list = getListAfterSplit(secondValueFolders);
                                        subFolderModel.subFolders = list;
                                        directRootSubFolders.Add(subFolderModel);
                                    }
                                    else
                                    {
                                        string start = "";
                                        string end = "";
                                        if (!SecondCheckthestartRootValue)
                                            start = "[";
                                        if (!SecondCheckendValueWithRootValue)
                                            end = "]";

                                        directRootErrorMessage = "Input value must be : " + start + " " + secondValueData + " " + end + ", Please verify";
                                        _isDirectRootValid = false;
                                        return new List<string>();
                                    }
                                    secondValue = removeFromValue(secondValue, thirdValueRootindex+1).Trim();
                                    secondRootValueindex = getIndexOf(secondValue, "/");
                                    info = secondValue;
                                }

                                // Text left without a further "/" is a list of plain braced names.
                                // Each becomes a SubFolder with no children and a lower-cased
                                // name. For "[{A},{B}]" the loop above never runs, and this yields
                                // a and b.
                                if (!string.IsNullOrEmpty(info))
                                {
                                    var subFolderValues = getListAfterSplit(info);
                                    foreach (var value in subFolderValues)
                                    {
                                        var plainSubFolder = new SubFolder();
                                        plainSubFolder.Name = value;
                                        directRootSubFolders.Add(plainSubFolder);

                                    }
                                }
                            }
                            else if (nextStartsWithBrace && nextEndsWithBrace)
                            {
                                // For "[12]/{Docs}" this adds one SubFolder named "Docs", with its
                                // case kept.
                                var subFolder = new SubFolder();
                                var startsFolder = getStartWith(nextValue, "{");
                                var endsFolder = getEndWith(nextValue, "}");
                                if (endsFolder && startsFolder)
                                {
                                    var fold = getSubStringValue(nextValue.Trim(),1, nextValue.Length - 2);
                                    subFolder.Name = fold;
                                }
                                else
                                {
                                    string start = "";
                                    string end = "";
                                    if (!nextStartsWithBrace)
                                        start = "{";
                                    if (!nextEndsWithBrace)
                                        end = "}";
                                    directRootErrorMessage = "Input value must be " + start + " " + nextValue + " " + end + " , Please verify";
                                    _isDirectRootValid = false;
                                    return new List<string>();
                                }
                                directRootSubFolders.Add(subFolder);
                            }
                            else
                            {
                                // Any other sub-folder part, such as a bare name without brackets
                                // or braces, is rejected with the missing brackets shown around
                                // it.
                                string start = "";
                                string end = "";
                                if (!CheckthestartRootValue)
                                    start = "[";
                                if (!CheckendValueWithRootValue)
                                    end = "]";

                                directRootErrorMessage = "Input value must be " + start + " " + nextValue + " " + end + " , Please verify";
                                _isDirectRootValid = false;
                                return new List<string>();
                            }
                        }
                        else
                        {
                            // Bare-ID entries: blank lines are ignored, a repeated ID is dropped
                            // without error, and anything non-numeric fails the parse. Such
                            // entries get no sub-folders, so their dictDirectRoots value is an
                            // empty list.
                            if (!string.IsNullOrEmpty(folderValue.ToLower().Trim()))
                            {
                                if (int.TryParse(folderValue.ToLower().Trim(), out _))
                                {
                                    if (!customOptioncheck.Contains(folderValue.ToLower().Trim()))
                                    {
                                        customOptioncheck.Add(folderValue.ToLower().Trim());
                                        customOption.Add(folderValue);
                                    }
                                }
                                else
                                {
                                    directRootErrorMessage = folderValue + "  is not a valid format , Please enter each id in new line.";
                                    _isDirectRootValid = false;
                                    return new List<string>();
                                }
                            }
                        }

                        continue;
                    }
                    catch (Exception)
                    {
                        // An unexpected exception, for example a Substring range error on
                        // malformed text, skips just this entry without setting an error message.
                        // The finally block still registers any IDs the entry had collected.
                        continue;
                    }
                    finally
                    {
                        // This runs on every exit from the try, including the early error returns,
                        // so IDs gathered before a syntax error are still mapped. All IDs of one
                        // entry share the same SubFolder list, and the keys are trimmed text. A
                        // key cannot repeat within one call, because an ID only enters
                        // customOption when customOptioncheck did not yet hold it.
                        foreach(var value in customOption)
                        {
                            dictDirectRoots.Add(value.Trim(), directRootSubFolders);
                        }
                    }
                }

                // Turns each collected ID into an integer. Text that parses as an absolute URI is
                // searched for a nodeId query value, then an objId one; anything else is parsed
                // directly. Zero, unparseable and already listed IDs are dropped, so configured
                // ["5"] plus additional "5" and "7" gives ["5", "7"].
                foreach (var config in customOptioncheck)
                {
                    int customOptionId = 0;
                    Uri result;
                    bool isValidId = false;
                    if (Uri.TryCreate(config, UriKind.Absolute, out result))
                    {
                        var queryStrings = System.Web.HttpUtility.ParseQueryString(result.ToString());
                        if (queryStrings["nodeId"] != null)
                            isValidId = int.TryParse(queryStrings["nodeId"], out customOptionId);
                        else if (queryStrings["objId"] != null)
                            isValidId = int.TryParse(queryStrings["objId"], out customOptionId);
                    }
                    else
                        isValidId = int.TryParse(config, out customOptionId);

                    if (isValidId)
                        if (customOptionId != 0 && !directRootsModel.Contains(customOptionId.ToString()))
                            directRootsModel.Add(customOptionId.ToString());
                }
            }
            // When AdditionalRootFolders is null, the result is just a copy of the configured
            // roots.
            return directRootsModel;
        }

        private string getSubStringValue(string value, int startIndex, int length)
        {
            // Trims the extracted text, so callers get bracket contents without surrounding
            // spaces. An out-of-range start or length throws, which GetDirectRoots catches per
            // entry.
            return value.Substring(startIndex, length).Trim();
        }

        private bool getStartWith(string value, string character)
        {
            // Uses the culture-sensitive string overload of StartsWith; getEndWith and getIndexOf
            // below do the same with EndsWith and IndexOf.
            return value.StartsWith(character);
        }

        private bool getEndWith(string value, string character)
        {
            return value.EndsWith(character);
        }

        private int getIndexOf(string value, string character)
        {
            return value.IndexOf(character);
        }
        private List<string> getListAfterSplit(string value)
        {
            // Splits a comma list of braced names and returns them trimmed and lower-cased, so
            // "{X}, {y}" gives x and y. Empty items are skipped. The first item not wrapped in
            // braces sets the error message, clears _isDirectRootValid and makes the whole result
            // empty.
            string[] items = value.Split(',');
            List<string> customOption = new List<string>();
            for (int i = 0; i < items.Length; i++)
            {
                if (!string.IsNullOrEmpty(items[i]))
                {
                    var startsWithBrace = getStartWith(items[i].Trim(), "{");
                    var endsWithBrace = getEndWith(items[i].Trim(), "}");

                    if (startsWithBrace && endsWithBrace)
                    {
                        var foldermodel = getSubStringValue(items[i].Trim(), 1, items[i].Trim().Length - 2);
                        customOption.Add(foldermodel.ToLower().Trim());
                    }
                    else
                    {
                        string start = "";
                        string end = "";
                        if (!startsWithBrace)
                            start = "{";
                        if (!endsWithBrace)
                            end = "}";
                        directRootErrorMessage = "Input value must be " + start + " " + items[i] + " " + end + " , Please verify";
                        _isDirectRootValid = false;
                        return new List<string>();
                    }
                }
            }
            return customOption;
        }

        private string removeFromValue(string value, int index)
        {
            // Drops the first index characters, so removeFromValue("[12]/{A}", 5) returns "{A}".
            // Callers pass one past a found separator so that the separator goes too.
            return value.Remove(0, index);
        }

        public void GetFolder(Folder folder)
        {
            // Only lite folders are filled in. Once done, IsLite is cleared, so a repeat call
            // returns at once.
            if (!folder.IsLite)
                return;

            // The Id and VolId properties must already hold int values, or these casts throw.
            var folderId = (int)folder.GetPropertyValue(LiveLinkProperties.IdProperty);
            var folderVolId = (int)folder.GetPropertyValue(LiveLinkProperties.VolIdProperty);
            // The full customized folder set is attached first, and SetItemPropertyValues fills
            // the values afterwards.
            folder.SetPropertySet(
                GetItemPropertySet(
                    folderVolId,
                    folderId,
                    0,
                    LiveLinkPropertySets.CustomizedFolderPropertySet,
                    -1));
            SetItemPropertyValues(folderId, folderVolId, 0, folder, -1);
            folder.IsLite = false;
        }
#pragma warning disable S2583
        public Folder GetFolderById(string folderId, string folderPath, List<EcmExporter.Folder> possibleParentFolders)
        {
            // Property sets and system attributes are prepared on every call, including the
            // recursive retries below, before any folder is built.
            LiveLinkPropertySets.InitializeCustomPropertySets();
            AddAdditionalNodeAttributes();


            // A non-numeric ID yields null without contacting the server.
            if (!int.TryParse(folderId, out int id))
                return null;

            if (_psi.PausedSignaled)
                WaitOne();

            int enterpriseVolumeId;
            try
            {
                // The enterprise volume ID is read first because the node is looked up on that
                // volume before falling back to volume 0.
                enterpriseVolumeId = GetEnterpriseWS().toInteger("VolumeID");
            }
            catch (StopExportException)
            {
                // After a server error the export pauses, and then the whole lookup is retried by
                // calling this method again. Other stop requests propagate. Each retry re-runs the
                // initialization above.
                if (IsPauseFromError)
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Download has failed due to a server issue. It will be retried once the export process is completed.");
                    PauseWhileError();
                }
                else
                    throw;
                return GetFolderById(folderId, folderPath, possibleParentFolders);
            }
            catch (Exception ex)
            {
                // Any other failure while reading the enterprise workspace ends the lookup with
                // null.
                LogERError("Failed to get workspaces folders", new object[] { ex });
                return null;
            }

            try
            {
                LLValue folderInfo = new LLValue();
                int enumres = _llsessionImpers.GetObjectInfo(enterpriseVolumeId, id, folderInfo);

                // if direct root is not on the enterprise volume, try to load it
                if (enumres != 0)
                {
                    // Volume 0 is tried as a fallback. If that also fails, the error is logged and
                    // null is returned.
                    enumres = _llsessionImpers.GetObjectInfo(0, id, folderInfo);

                    if (enumres != 0)
                    {
                        Log.WriteLine(LogName, "Failed to load direct root folder '{0}': {1}", id,
                            GetErrorMessage(enumres));
                        return null;
                    }
                }

                var folderSubtype = (LiveLinkType)folderInfo.toInteger("SubType");

                // The name is made valid as a file-system name before it serves as both the folder
                // title and the Title property.
                var folderTitle = FileUtil.GetValidFileSystemName(LLValueUtil.GetValue(folderInfo, "Name"));
                var folderUrl = GetObjectUrl(folderInfo);
                var folderVolId = folderInfo.toInteger("VolumeId");
                var parentId = folderInfo.toString("ParentId");


                // The parent is matched by ParentId among the candidates. Failing that, it is
                // matched by the node's volume ID among candidates whose item type passes
                // LLUtils.RetrieveVolumeSubFolders. If neither matches, the folder gets a null
                // parent.
                var parentFolder = possibleParentFolders.Find(folder => folder.Id == parentId);
                if (parentFolder == null)
                {
                    parentFolder = possibleParentFolders
                        .FindAll(folder =>
                            LLUtils.RetrieveVolumeSubFolders(
                                (LiveLinkType)folder.GetPropertyValue(LiveLinkProperties.ItemTypeProperty)))
                        .Find(folder => folder.Id == folderVolId.ToString());
                }

                // _rootFolders is keyed by object URL and shared with GetRootCabinet, so a node
                // already resolved by either path is returned from the cache with its original
                // parent and properties.
                if (!_rootFolders.TryGetValue(folderUrl, out Folder folder))
                {
                    var propSet = GetItemPropertySet(
                        folderVolId,
                        id,
                        0,
                        LiveLinkPropertySets.CustomizedFolderPropertySet,
                        -1);

                    folder = new Folder(parentFolder, folderTitle, folderUrl, propSet);
                    // Cached right after construction, before its property values are set.
                    _rootFolders[folderUrl] = folder;

                    folder.UtcOffset = _serverUtcOffset;

                    folder.Id = id.ToString();
                    SetItemPropertyValue(folder, LiveLinkProperties.TitleProperty, folderTitle);
                    SetItemPropertyValue(folder, LiveLinkProperties.IdProperty, id);
                    SetItemPropertyValue(folder, LiveLinkProperties.VolIdProperty, folderVolId);
                    SetItemPropertyValue(folder, LiveLinkProperties.ItemTypeProperty, (int)folderSubtype);
                    SetItemPropertyValue(folder, LiveLinkProperties.ItemTypeTextProperty,
                        LLUtils.GetSubtypeText((int)folderSubtype));
                    AssignItemPropertyValue(folder, LiveLinkProperties.ModifiedProperty, folderInfo, "ModifyDate");
                    AssignItemPropertyValue(folder, LiveLinkProperties.CreatedProperty, folderInfo, "CreateDate");
                    AssignItemPropertyValue(folder, LiveLinkProperties.CreatedByProperty, folderInfo, "UserId");
                    AssignItemPropertyValue(folder, LiveLinkProperties.OwnedByProperty, folderInfo, "UserId");

                    // A description failure only adds a warning, so the folder is still returned
                    // without it.
                    try
                    {
                        AssignItemPropertyValue(folder, LiveLinkProperties.DescriptionProperty,
                            folderInfo, "Comment");
                        AssignItemPropertyValue(folder, LiveLinkProperties.DescriptionHTMLProperty,
                            folderInfo, "Comment");
                    }
                    catch (Exception ex)
                    {
                        ExecutionReport.AddEntry(ExecutionReportEntryType.Warning,
                            "Failed to retrieve Description and Owner for folder '{0}'. Error: '{1}'", folderTitle,
                            ex.Message);
                        Log.WriteLine(LogName,
                            "Failed to retrieve Description and Owner for folder '{0}'", folderTitle, ex);
                    }

                    SetItemPropertyValues(id, folderVolId, 0, folder, -1);

                    try
                    {
                        // A plain folder reporting ChildCount 0 is recorded in _folderHasSubitems
                        // as having no sub-items. Other subtypes get no entry, and errors reading
                        // the count are ignored.
                        if (folderSubtype == LiveLinkType.Folder)
                        {
                            var childCount = folderInfo.toInteger("ChildCount");
                            if (childCount == 0)
                                _folderHasSubitems[id] = false;
                        }
                    }
                    catch
                    { }

                }
                return folder;
            }
            catch (StopExportException)
            {
                // Same pause-and-retry rule as for the volume lookup. Any other exception is
                // logged, and the method falls through to return null.
                if (IsPauseFromError)
                {
                    Log.WriteLine(LogLevel.Error, LogName,
                        "Download has failed due to a server issue. It will be retried once the export process is completed.");
                    PauseWhileError();
                }
                else
                    throw;
                return GetFolderById(folderId, folderPath, possibleParentFolders);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed creating custom direct root folder {0}", id, ex);
            }
            return null;
        }
#pragma warning restore S2583

        public Folder[] GetSubFoldersLite(Folder parent)
        {
            // Passes true to the two-argument GetSubFolders overload; GetSubFolders(Folder) below
            // passes false.
            return GetSubFolders(parent, true);
        }

        private Folder[] GetRootCabinet(Folder parent)
        {
            List<Folder> folders = new List<Folder>();
            // Roots are re-parsed on each call. After a syntax error GetDirectRoots returns an
            // empty list, so no roots at all are returned, not even the configured ones.
            var directRoots = GetDirectRoots();
            foreach (var directRoot in directRoots)
            {

                try
                {
                    LLValue folderInfo = new LLValue();
                    // Unlike GetFolderById, only volume 0 is queried. A failed call is repeated
                    // once with the same arguments before the root is reported in a message box
                    // and skipped.
                    int enumres = _llsessionImpers.GetObjectInfo(0, Convert.ToInt32(directRoot), folderInfo);

                    if (enumres != 0)
                    {
                        enumres = _llsessionImpers.GetObjectInfo(0, Convert.ToInt32(directRoot), folderInfo);

                        if (enumres != 0)
                        {
                            MessageBox.Show("Failed to load " + directRoot + ", please verify and retry");
                            Log.WriteLine(LogName, "Failed to load direct root folder '{0}': {1}", directRoot,
                                GetErrorMessage(enumres));
                            continue;
                        }
                    }

                    var folderSubtype = (LiveLinkType)folderInfo.toInteger("SubType");

                    var folderTitle = FileUtil.GetValidFileSystemName(LLValueUtil.GetValue(folderInfo, "Name"));
                    var folderUrl = GetObjectUrl(folderInfo);
                    var folderVolId = folderInfo.toInteger("VolumeId");
                    // Non-containers are skipped first. The switch then lets through only the
                    // listed container subtypes, and the continue in its default branch moves on
                    // to the next root.
                    if (!IsContainer(Convert.ToInt32(directRoot), -1, folderVolId, folderSubtype))
                    {
                        Log.WriteLine(LogName, "Direct root folder '{0}' is not a container (subtype: {1})", directRoot,
                            folderSubtype);
                        continue;
                    }

                    // check if the Subtype isn't supported
                    switch (folderSubtype)
                    {
                        case LiveLinkType.Folder:
                        case LiveLinkType.CompoundDocument:
                        case LiveLinkType.Discussion:
                        case LiveLinkType.TaskGroup:
                        case LiveLinkType.TaskList:
                        case LiveLinkType.Channel:
                        case LiveLinkType.Project:
                        case LiveLinkType.PersonalWorkspace:
                        case LiveLinkType.Binder:
                        case LiveLinkType.ContractFile:
                        case LiveLinkType.ContractFolder:
                        case LiveLinkType.ContractManagementRepository:
                            break;
                        default:
                            Log.WriteLine(LogName, "Direct root folder '{0}' is not a supported container (subtype: {1})", directRoot, folderSubtype);
                            continue;
                    }



                    // New roots are created without a parent, then attached to the given parent
                    // and added to its ChildFolders. A root already cached, possibly by
                    // GetFolderById, is returned but is not re-added or reparented.
                    if (!_rootFolders.TryGetValue(folderUrl, out var folder))
                    {
                        folder = CreateFolder(folderVolId,
                            Convert.ToInt32(directRoot),
                            null,
                            folderTitle,
                            folderUrl,
                            (int)folderSubtype,
                            folderInfo,
                            false);

                        folder.UtcOffset = _serverUtcOffset;
                        _rootFolders[folderUrl] = folder;
                        folder.Parent = parent;
                        try
                        {
                            // Same rule as in GetFolderById: a plain folder with ChildCount 0 is
                            // marked as having no sub-items, and read errors are ignored.
                            if (folderSubtype == LiveLinkType.Folder)
                            {
                                var childCount = folderInfo.toInteger("ChildCount");
                                if (childCount == 0)
                                    _folderHasSubitems[Convert.ToInt32(directRoot)] = false;
                            }
                        }
                        catch
                        { }
                        parent.ChildFolders.Add(folder);
                    }

                    folders.Add(folder);
                }
                catch (StopExportException)
                {
                    // After a server-error pause this root is skipped rather than retried, and the
                    // loop goes on with the next one.
                    if (IsPauseFromError)
                    {
                        Log.WriteLine(LogLevel.Error, LogName,
                            "Download has failed due to a server issue. It will be retried once the export process is completed.");
                        PauseWhileError();
                    }
                    else
                        throw;
                }

                catch (Exception ex)
                {
                    // Other errors, including a root ID that Convert.ToInt32 cannot read, are
                    // logged and only skip that root.
                    Log.WriteLine(LogLevel.Error, LogName, "Failed creating custom direct root folder {0}",
                        directRoot, ex);
                }
            }
            return folders.ToArray();
        }

        public Folder[] GetSubFolders(Folder parent)
        {
            return GetSubFolders(parent, false);
        }
    }
}
