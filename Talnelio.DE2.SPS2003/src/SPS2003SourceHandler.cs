/*
 * Deploys source info items into an SPS2003 target store and then applies their security.
 * ConcreteDeploy registers mapped users on the target's enclosing site and counts the items for
 * progress. It hands the non-composite items to one DeployAllNonComposites, deploys the composites
 * one by one through the DeployItem overloads, and then waits for the non-composite work. Along
 * the way, AddTargetSource and AddNewSPS2007ItemsForSecuritySettings fill _targetToSourceItems and
 * _newDeployedItems under locks. ConcreteDeploySecurity reads those two collections after a
 * deploy, so it must run after ConcreteDeploy, which clears both at its start. The static helpers
 * turn source names into names the target accepts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;
using QuikGraph;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.Security;
using Talnelio.Common.ServiceClientManager;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPWebServicesHelper;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Reports;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.Common;
using Talnelio.DE2.SPS2003.Helper_classes;
using Talnelio.DE2.SPS2003.Security;
using PropertyType = Talnelio.DE2.BusinessLogic.PropertyType;


namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// SourceHandler class for InfoStores of type SPS2003
    /// </summary>
    public partial class SPS2003SourceHandler : InfoStoreSourceHandler, IInfoStoreSourceHandlerDownloader
    {
        #region constants
        /// <summary>
        /// Failure reason texts exposed to callers; LogName is the category for this class's own
        /// log lines, while deploy totals go to "TransactionsLog".
        /// </summary>
        public const string DeployFailReasonBlockedType = "Blocked extension";
        public const string DeployFailReasonItemAlreadyDeployed = "Item already deployed";
        public const string DeployFailReasonNonDocumentItem = "Data items cannot be deployed into libraries";
        public const string DeployFailCheckOutItem = "Checkout item can not be deployed";
        public const string DoNotDeployItems = "Do not deploy items";
        private const string LogName = "SPS2003SourceHandler";
        #endregion

        // One per thread: DeployAllNonComposites deploys each folder's items on a thread of its own.
        [ThreadStatic] private static InfoItem tempExistingItem;

        #region ctor

        /// <summary>
        /// Reads the field names used for duplicate checks from Options, using "Name" when an
        /// option is null or empty and trimming it otherwise, so " Title " becomes "Title" but an
        /// option of only spaces becomes "".
        /// </summary>
        public SPS2003SourceHandler(SPS2003InfoStore infoStore)
            : base(infoStore)
        {
            var tmp = Talnelio.Common.Options.OptionSourceFieldToCheckForDuplicates;
            _sourceFieldToCheckForDuplicates = string.IsNullOrEmpty(tmp) ? "Name" : tmp.Trim();
            tmp = Talnelio.Common.Options.OptionTargetFieldToCheckForDuplicates;
            _targetFieldToCheckForDuplicates = string.IsNullOrEmpty(tmp) ? "Name" : tmp.Trim();
        }

        #endregion

        #region .NET events

        /// <summary>
        /// Raised when handler deploy an item.
        /// </summary>
        public event EventHandler<SPS2003ItemDeployedEventArgs> ItemDeployed;

        /// <summary>
        /// Raises <see cref="ItemDeployed"/> event.
        /// </summary>
        /// <param name="item">Item which was deployed.</param>
        /// <param name="totalItems">Percentage of deployed items.</param>
        private void RaiseItemDeployed(InfoItem item, int totalItems)
        {
            // Nothing is raised while no handler is attached.
            if (ItemDeployed != null) ItemDeployed(this, new SPS2003ItemDeployedEventArgs(item, totalItems));
        }

        #endregion

        /// <summary>
        /// Returns a valid name of an item from the source SHP. If the name is a reserve name return a new valid name using OptionReserveNameMapping
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private static string GetValidReserveName(string name, InfoItem item, CompositeInfoItem target)
        {
            var reserveDic = Options.OptionReserveNameMapping;
            var fileName = "";
            // Trims, then collapses every whitespace run to one space, so " a   b.txt " becomes "a
            // b.txt"; a null name throws here.
            name = Regex.Replace(name.Trim(), @"\s+", " ");
            string fineName;
            if (name.Contains("."))
            {
                // Only the part before the first dot is checked against the reserved names;
                // fileIndex keeps its length so the rest, starting at that dot, can be reattached
                // unchanged.
                fileName = name.Split('.')[0];
                fineName = "";
                int fileIndex = fileName.Length;
                // The lookup key is upper-cased; a missing entry leaves fineName null or empty,
                // which below counts as having no replacement.
                reserveDic.TryGetValue(fileName.ToUpper(), out fineName);
                // A reserved prefix with no replacement makes the whole name unusable and yields
                // null; a prefix that is not reserved is kept even if the mapping has an entry for
                // it.
                if (InvalidCharsMap.ReserveName.Contains(fileName.ToUpper()))
                {
                    if (String.IsNullOrEmpty(fineName))
                        return null;
                    fileName = fineName;
                }

                // For example, if "CON" were reserved and mapped to "CON_", then "con.report.txt"
                // gives fileIndex 3 and returns "CON_" + ".report.txt".
                return fileName = fileName + name.Substring(fileIndex);

            }
            fineName = "";
            reserveDic.TryGetValue(name.ToUpper(), out fineName);

            // A name without a dot is checked whole: the replacement if reserved and mapped, null
            // if reserved and unmapped, otherwise the normalized name.
            if (InvalidCharsMap.ReserveName.Contains(name.ToUpper()))
            {
                if (String.IsNullOrEmpty(fineName))
                    return null;
                return fineName;
            }
            return name;
        }

        #region SourceHandler implementation

        protected override void ConcreteDeploy(InfoItemCollection items, CompositeInfoItem target, object deploymentOptions)
        {
            // A new helper dictionary for each deploy call, so lookups from an earlier call are
            // not reused.
            _lrsDataHelperForCompositeAndNonCompositeCollection = new Dictionary<string, MigrationDataHelper>();
            var totalItems = 0;
            var currFilesTillNow = 0;
            // The current thread command is captured here and passed to the non-composite
            // deployer, which runs outside this method.
            var t = CommandManager.ThreadCommand;
            #region deploy security
            try
            {
                //add users from mapping
              

                InfoItem tempItem = target;
                // Climbs to the enclosing site, where mapped users are registered; if no ancestor
                // is a site, the walk reaches null and the exception is caught and logged below,
                // skipping user registration.
                while (!(tempItem is SPS2003Site))
                {
                    tempItem = tempItem.Parent;
                }
                // The target users are fetched once, and each mapped value is matched against them
                // by exact, case-sensitive Name.
                List<SecurityEntity> usersInTargetSite = _infoStore.InfoStoreSecurity.GetAllUserEntities(null).ToList<SecurityEntity>();
                PropertyValueMapping userProperty =_infoStore.GetPropertyValueMapping(PropertyType.User);
                PropertyValueMapping createByProperty = _infoStore.GetPropertyValueMapping("Users and Groups value mapping");
                // Each mapping entry's value is translated to its target value; an empty result is
                // skipped, and a user is created on the site only if one with that name already
                // exists in the target.
                foreach (DictionaryEntry keyValuePair in userProperty)
                {
                    string targetValue = userProperty.GetTargetValueByDisplayName(keyValuePair.Value?.ToString());
                    if (string.IsNullOrEmpty(targetValue))
                        continue;
                    if (usersInTargetSite.Any(x => x.Name == targetValue))
                    {
                        _infoStore.InfoStoreSecurity.CreateItemUser(tempItem, targetValue);
                    }
                }
                // The second mapping is handled the same way, so a target user named in both
                // mappings is passed to CreateItemUser once per mapping.
                foreach (DictionaryEntry keyValuePair in createByProperty)
                {
                    string targetValue = createByProperty.GetTargetValueByDisplayName(keyValuePair.Value?.ToString());
                    if (string.IsNullOrEmpty(targetValue))
                        continue;
                    if (usersInTargetSite.Any(x => x.Name == targetValue))
                    {
                        _infoStore.InfoStoreSecurity.CreateItemUser(tempItem, targetValue);
                    }
                }

            }
            catch (Exception exception)
            {
                // User registration failures only get logged; the deployment itself still goes
                // ahead.
                Log.WriteLine(LogName, "Failed adding user to site", exception);
            }

            #endregion
            #region count items to deploy
            // Flat mode starts at a top-level composite that has options with FlatDeploy set, and
            // CountDeployItems passes it down from there.
            foreach (var item in items)
            {
                bool isInFlat = false;
                if (item is CompositeInfoItem)
                {
                    if (((DeployItemsOptions)deploymentOptions)[(CompositeInfoItem)item] != null)
                        isInFlat = ((DeployItemsOptions)deploymentOptions)[(CompositeInfoItem)item].FlatDeploy;
                }
                CountDeployItems(item, ref totalItems, (DeployItemsOptions)deploymentOptions, isInFlat);
            }
            #endregion

            // Both security collections are emptied before any deploy step runs, because
            // AddTargetSource and the new-file list feed ConcreteDeploySecurity for this deploy
            // only.
            _targetToSourceItems.Clear();
            _newDeployedItems.Clear();
            var cactusFilesTillNow = 0;
            _failedFiles = new List<string>();
            _deployReport = new DeploymentReport(new StatisticsGenerator());
            var compositeInfoItemsToDeploy = new List<InfoItem>();
            var nonCompositeInfoItemsToDeploy = new List<InfoItem>();

            foreach (var item in items)
            {
                // Planned total for the final log line: a folder with 12 descendants plus 3
                // selected files gives 15.
                cactusFilesTillNow += item is CompositeInfoItem ? ((CompositeInfoItem)item).NumDescendants : 1;
                if (!(item is CompositeInfoItem))
                    nonCompositeInfoItemsToDeploy.Add(item);
                else
                    compositeInfoItemsToDeploy.Add(item);
            }
            #region deploy non-composites

            // A deploymentOptions of any other type throws InvalidCastException.
            var deployOptions = (DeployItemsOptions)deploymentOptions;
            if (nonCompositeInfoItemsToDeploy.Count > 0)
            {
                var compositeDeployOptions = deployOptions[target];
                // Content types are added only when the options target is a list;
                // Mappings.ToArray()[0] throws when there are no mappings, which is logged and the
                // deploy continues.
                if (deployOptions.Target is SPS2003BaseList)
                {
                    try
                    {
                        var propertyMapping = deployOptions.Mappings.ToArray()[0];
                        SetAddContentTypesToListCommand(compositeDeployOptions, deployOptions.Target as SPS2003BaseList,
                            (deployOptions.Target as SPS2003BaseList).ContentTypes, propertyMapping.TargetSet, deployOptions.Mappings);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(LogName, "Failed adding contenttype to list '{0}' during folder deployment.",
                            target.Url, ex);
                    }
                }
                // The counters go by ref and the report is shared; because WaitAll is only called
                // after the composite loop, composites are deployed while this work may still be
                // running.
                _deployNonComposites = new DeployAllNonComposites(new InfoItemCollection(nonCompositeInfoItemsToDeploy),
                    target, deployOptions,
                    false, ref currFilesTillNow, ref totalItems, t, this, _deployReport);
            }
            #endregion

            // Composites are deployed one after another on the calling thread with no existing
            // item.
            foreach (var item in compositeInfoItemsToDeploy)
            {
                DeployItem(item, target, deployOptions, ref totalItems, ref currFilesTillNow);
            }

            #region showing messages
           

            // The failure count is logged once before WaitAll and once after it.
            if (FailedFiles.Count > 0)
            {
                Log.WriteLine(LogLevel.Info, "TransactionsLog", "SPS2003\tFailure in deploy into {0}\t\t-{1}", target.Url,
                    FailedFiles.Count);
            }
            #endregion



            if (_deployNonComposites != null)
            {
                _deployNonComposites.WaitAll();
            }
            // The logged number is the planned count from above, not a count of items that
            // succeeded.
            Log.WriteLine(LogLevel.Info, "TransactionsLog", "SPS2003\tDeployed into {0}\t\t{1}", target.Url, cactusFilesTillNow);

            if (FailedFiles.Count > 0)
            {
                Log.WriteLine(LogLevel.Info, "TransactionsLog", "SPS2003\tFailure in deploy into {0}\t\t-{1}", target.Url,
                    FailedFiles.Count);
            }
        }

        /// <summary>
        /// Returns null outside report mode; in report mode the report is closed before it is
        /// returned.
        /// </summary>
        protected override SecurityDeployReport ConcreteDeploySecurity(object deploymentOptions, bool reportMode)
        {
            bool isItemSecurityUnique = false;

            var currentDeployOptions = deploymentOptions as DeployItemsOptions;
            SecurityDeployReport securityDeployReport = null;
            if (reportMode)
                securityDeployReport = new SecurityDeployReport();

            // With no recorded targets, the method returns at once, and the files in
            // _newDeployedItems are not secured either.
            if (_targetToSourceItems.Count == 0)
                return securityDeployReport;

            // Items are secured in the map's key order, reversed for SPS2013Online stores.
            var itemToSecureInOrder = new List<InfoItem>(_targetToSourceItems.Keys);

            if (_infoStore.InfoStoreType == InfoStoreType.SPS2013Online)
                itemToSecureInOrder.Reverse();

            // The source store is taken from the first recorded target's first source; every entry
            // that AddTargetSource makes holds at least one source.
            if (_infoStore.InfoStoreType != InfoStoreType.SPS2013Online)
            {
                var selectedItemsMinimalAncestorSite = currentDeployOptions.Target;

                var foundSecuredItems = new List<SPS2003Site>();
                InfoStore sourceInfoStore = null;
                foreach (var item in itemToSecureInOrder)
                {
                    if (sourceInfoStore == null)
                        sourceInfoStore = _targetToSourceItems[item][0].InfoStore;

                    var ancestor = item;

                    while (ancestor != null && !(ancestor is SPS2003Site))
                        ancestor = ancestor.Parent;

                    var site = ancestor as SPS2003Site;
                    if (!foundSecuredItems.Contains(site))
                    {
                        foundSecuredItems.Add(site);
                    }
                }
                if (foundSecuredItems.Count == 0)
                {
                    if (selectedItemsMinimalAncestorSite != null)
                    {
                        var site = ((SPSInfoStoreSecurity)_infoStore.InfoStoreSecurity).GetNonInheritingAncestorSite(selectedItemsMinimalAncestorSite);
                        foundSecuredItems.Add(site);
                        if (sourceInfoStore == null && _newDeployedItems.Count > 0)
                        {
                            sourceInfoStore = _newDeployedItems[0].DeploySource.InfoStore;
                        }
                    }
                    if (foundSecuredItems.Count == 0 && _newDeployedItems.Count > 0)
                    {
                        var item = _newDeployedItems[0];
                        var site = ((SPSInfoStoreSecurity)_infoStore.InfoStoreSecurity).GetNonInheritingAncestorSite(item);
                        foundSecuredItems.Add(site);
                        if (sourceInfoStore == null)
                        {
                            sourceInfoStore = item.DeploySource.InfoStore;
                        }
                    }
                }


                // The last fallback is the store of the first selected item.
                if (sourceInfoStore == null && currentDeployOptions.Items.Count > 0)
                {
                    sourceInfoStore = currentDeployOptions.Items[0].InfoStore;
                }

                // Groups are created from the group mapping before any item security is set, so
                // the per-item settings below can refer to them.
                CreateItemGroupAccordingToGroupMapping(sourceInfoStore, reportMode, currentDeployOptions);
            }


            // Sites are secured before every other item; a target counts as unique only when its
            // parent is not itself a recorded target. For example, with site S and subsite T both
            // recorded, S is passed true and T false.
            foreach (var infoItem in itemToSecureInOrder)
            {
                if (infoItem is SPS2003Site)
                {
                    if (!itemToSecureInOrder.Contains(infoItem.Parent))
                        isItemSecurityUnique = true;

                    var sourceItems = _targetToSourceItems[infoItem];
                    SetInfoItemSecurity(infoItem, sourceItems, reportMode, securityDeployReport, isItemSecurityUnique);
                    isItemSecurityUnique = false;
                }
            }

            // The same rule holds for the non-site targets; the flag is reset after each call so
            // that it never carries over.
            foreach (var infoItem in itemToSecureInOrder)
            {
                if (!(infoItem is SPS2003Site))
                {
                    if (!itemToSecureInOrder.Contains(infoItem.Parent))
                        isItemSecurityUnique = true;

                    var targetItem = infoItem;
                    var sourceItems = _targetToSourceItems[targetItem];
                    SetInfoItemSecurity(targetItem, sourceItems, reportMode, securityDeployReport, isItemSecurityUnique);
                    isItemSecurityUnique = false;
                }
            }

            // Newly created files are secured against their own deploy source, unless the loop above
            // secured them already (a second pass would break their inheritance again, which fails).
            // The flag is always false at this point.
            foreach (var newInfoItem in _newDeployedItems)
            {
                if (_targetToSourceItems.ContainsKey(newInfoItem))
                    continue;
                // Throws InvalidCastException when a new item's DeploySource is not an
                // InfoItemCollection.
                var deploySource = (InfoItemCollection)newInfoItem.DeploySource;
                SetInfoItemSecurity(newInfoItem, deploySource, reportMode, securityDeployReport, isItemSecurityUnique);
                isItemSecurityUnique = false;
            }

            if (reportMode)
                securityDeployReport.CloseReport();

            // Outside report mode the map is cleared; a report run leaves it in place for a
            // following real run.
            if (!reportMode)
                _targetToSourceItems.Clear();
            return securityDeployReport;
        }


        /// <summary>
        /// Deploy the original Group Id from the other farm if the site ID already exists in the target farm, otherwise we create a new one and create mapping
        /// to the source and target group ids.
        /// </summary>
        /// <param name="sourceStore"></param>
        /// <param name="reportMode"></param>
        /// <param name="deployOptions"></param>
        private void CreateItemGroupAccordingToGroupMapping(InfoStore sourceStore, bool reportMode, DeployItemsOptions deployOptions)
        {
            // Online stores and report runs return silently; only after that does a store that is
            // not deploying throw.
            if (_infoStore.InfoStoreType == InfoStoreType.SPS2013Online)
                return;


            if (reportMode)
                return;

            #region Checks

            if (!_infoStore.IsDeploying)
                throw new InvalidOperationException();

            if (!Options.OptionDeploySecurity)
                return;

            #endregion

            // A security object that is not SPSInfoStoreSecurity gives null here, and the next
            // call then throws.
            var infoStoreSecurity = _infoStore.InfoStoreSecurity as SPSInfoStoreSecurity;
            infoStoreSecurity.CreateGroupsFromGroupMapping(_targetToSourceItems, sourceStore, deployOptions);

        }

        private void AddTargetSource(InfoItem target, InfoItem source)
        {
            // Walks up to the nearest target that has security definitions or deploy options other
            // than None; for stores that are not online, the first miss throws
            // DEUnexpectedException.
            var temp = target;


            while (temp != null && (!target.InfoStore.InfoStoreSecurity.HasSecurityDefinitions(temp) && target.InfoStore.InfoStoreSecurity.GetSecurityDeployOptions(temp) == SecurityDeployOptions.None))
            {
                if (_infoStore.InfoStoreType != InfoStoreType.SPS2013Online)
                {
                    throw new DEUnexpectedException("all SPS2007 items have security definitions");
                }

                temp = temp.Parent;
            }
            // A target with no securable ancestor records nothing.
            if (temp == null)
                return;


            InfoItemCollection sourceItems;
            // The map lock covers only the lookup and creation; each collection then gets its own
            // lock, so non-composite threads can add sources at the same time.
            lock (_targetToSourceItems)
            {
                if (!_targetToSourceItems.TryGetValue(temp, out sourceItems) || sourceItems == null)
                {
                    sourceItems = new InfoItemCollection();
                    _targetToSourceItems[temp] = sourceItems;
                }
            }
            lock (sourceItems)
            {
                // If the source or any of its ancestors is already recorded, it is skipped: with
                // folder F recorded, a later F\x.doc adds nothing.
                if (sourceItems.Count > 0)
                {
                    // in case of deploying higher structures of previously selected items, eliminate deploying sub-hierarchies twice
                    for (var higherSource = source; higherSource != null; higherSource = higherSource.Parent)
                        if (sourceItems.Contains(higherSource))
                            return;
                }

                sourceItems.Add(source);
            }

        }
        private void AddNewSPS2007ItemsForSecuritySettings(SPS2003File item)
        {
            // Locked because files are added from the non-composite deploy threads.
            lock (_newDeployedItems)
            {
                _newDeployedItems.Add(item);
            }
        }

        /// <summary>
        /// Files newly created by this deploy, and a map from each nearest securable target to the
        /// sources deployed under it; both are cleared at the start of every ConcreteDeploy.
        /// </summary>
        private readonly InfoItemCollection _newDeployedItems = new InfoItemCollection();
        private readonly Dictionary<InfoItem, InfoItemCollection> _targetToSourceItems = new Dictionary<InfoItem, InfoItemCollection>();
        private DeployAllNonComposites _deployNonComposites;
        private DeploymentReport _deployReport;
        private List<string> _failedFiles;

        /// <param name="fileName"></param>
        /// <returns> Normalized File Name.</returns>
        private static string NormalizeFileName(string fileName)
        {

            // "Site\Docs\a.txt" becomes "Site_Docs_a.txt", then "Docs_a.txt"; a name without an
            // underscore is returned unchanged, and an underscore inside the site name cuts there,
            // so "My_Site\a.txt" gives "Site_a.txt".
            fileName = fileName.Replace("\\", "_");
            //remove site name from the beginning of the path
            fileName = fileName.Remove(0, fileName.IndexOf('_') + 1);
            return fileName;
        }

        #endregion
        private PropertyMapping _mapper;
        /// <summary>
        /// Set once in the constructor.
        /// </summary>
        private readonly string _sourceFieldToCheckForDuplicates;
        private readonly string _targetFieldToCheckForDuplicates;
        #region private methods

        private static bool IsItemCheckIn(InfoItem item)
        {
            // A non-blank CheckoutUser or a status of exactly "Checkout" counts as checked out;
            // values that are not strings count as missing.
            if (!string.IsNullOrWhiteSpace(item.Properties["CheckoutUser"] as string))
            {
                return false;
            }

            if (item.Properties["status"] as string == "Checkout")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Count the amount of source items to be deployed.
        /// </summary>
        /// <param name="item">Root item to count its descendents.</param>
        /// <param name="totalItems">Total count of items to deploy.</param>
        /// <param name="options">Deployment options.</param>
        /// <param name="inFlat"></param>
        private static void CountDeployItems(InfoItem item, ref int totalItems, DeployItemsOptions options, bool inFlat)
        {
            // Each visited item counts itself; a composite with no options entry adds nothing for
            // its children.
            totalItems++;
            if ((item is CompositeInfoItem) && options[(CompositeInfoItem)item] != null)
            {
                var deployChildren = options[(CompositeInfoItem)item].DeployChildren;
                var deployDocs = options[(CompositeInfoItem)item].DeployDocuments;
                var flat = options[(CompositeInfoItem)item].FlatDeploy;
                // Child composites count when DeployChildren or flat mode holds, child documents
                // when DeployDocuments or flat mode holds. A library with only DeployDocuments set
                // that holds one folder and two documents gives 3.
                if (deployChildren || deployDocs || inFlat)
                {
                    foreach (InfoItem child in (CompositeInfoItem)item)
                    {
                        if (child is CompositeInfoItem && (deployChildren || inFlat))
                            CountDeployItems(child, ref totalItems, options, flat || inFlat);
                        else if (!(child is CompositeInfoItem) && (deployDocs || inFlat))
                            CountDeployItems(child, ref totalItems, options, flat || inFlat);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the valid name.
        /// </summary>
        /// <param name="name">Current Name.</param>
        /// <returns> Valid File Name.</returns>
        public static string GetValidName(string name)
        {
            // Keeps only the last backslash segment, removes each invalid file character and every
            // Unicode "other" category character, then trims trailing StringSplits.Period
            // characters; "Docs\rep<1>.txt." gives "rep1.txt" if '<' and '>' are invalid.
            var temp = name.Substring(name.LastIndexOf('\\') + 1);
            foreach (var item in Validation.InvalidFileChars)
            {
                temp = temp.Replace(item.ToString(), "");
            }
            temp = Regex.Replace(temp, @"\p{C}+", string.Empty);
            return temp.TrimEnd(Talnelio.Common.StringSplits.Period);
        }

        // composite items - non-document libraries, folders
        private void DeployItem(InfoItem item, CompositeInfoItem target, DeployItemsOptions options, ref int totalItems, ref int filesTillNow, InfoItem existingItem = null)
        {
            // Shortcut for a deploy that is not flat.
            DeployItem(item, target, options, false, ref totalItems, ref filesTillNow, existingItem);
        }
        private void DeployItem(InfoItem item, CompositeInfoItem target, DeployItemsOptions options, bool flatItem, ref int totalItems, ref int filesTillNow, InfoItem existingItem = null)
        {
            // The full overload receives an empty string for its extra argument.
            DeployItem(item, target, options, flatItem, ref totalItems, ref filesTillNow, string.Empty, existingItem);
        }
        #endregion
    }
}
