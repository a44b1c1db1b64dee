/*
 * Caches deployment records fetched from the delta service and answers lookups against that cache.
 * A fetch runs either by list id and parent URL or by source URL, and it replaces the array only
 * when the call succeeds; on failure the error is logged and the previous contents stay. Until a
 * fetch succeeds the array is empty, so every check returns false, every single-item getter
 * returns null and every list is empty. Lookups compare strings ignoring case and return the first
 * match in cache order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;
using Talnelio.Common.SPS2007SPOMigrationApiService;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.DE2.SPS2003.Helper_classes
{
    public class MigrationDataHelper
    {
        /// <summary>
        /// Starts with an empty array, not null, so lookups work before any fetch. No URLs or list
        /// id are set, so FetchBySourceTargetURLs does nothing and FetchTargetURLs sends a null
        /// list id and parent URL.
        /// </summary>
        public MigrationDataHelper()
        {
            this._availableTargetItems = new DeploymentListItem[0];
        }

        /// <summary>
        /// Chains through the five-argument constructor to the six-argument one, leaving the source
        /// URL and network configuration null and the online flag false.
        /// </summary>
        public MigrationDataHelper(string ecmType, string parentURL, string listID) : this(ecmType, parentURL, listID, false)
        {
        }

        public MigrationDataHelper(string ecmType, string parentURL, string listID, bool isOnline) : this(ecmType, parentURL, listID, isOnline, null)
        {
        }

        /// <summary>
        /// Parent URL and list id stay null here, which suits FetchBySourceTargetURLs; that method
        /// then passes a null parent URL to the service.
        /// </summary>
        public MigrationDataHelper(string ecmType, string sourceUrl, bool isOnline, SPS2003NetworkConfiguration netConfig) : this(ecmType, sourceUrl, null, null, isOnline, netConfig)
        {
        }

        public MigrationDataHelper(string ecmType, string parentURL, string listID, bool isOnline, SPS2003NetworkConfiguration netConfig) : this(ecmType, null, parentURL, listID, isOnline, netConfig)
        {
        }

        public MigrationDataHelper(string ecmType, string sourceUrl, string parentURL, string listID, bool isOnline, SPS2003NetworkConfiguration netConfig)
        {
            this._sourceUrl = sourceUrl;
            this._parentURL = parentURL;
            this._ecmType = ecmType;
            this._listID = listID;
            this._online = isOnline;
            this._netconfig = netConfig;
            this._availableTargetItems = new DeploymentListItem[0];
        }

        /// <summary>
        /// Returns a new list on each call, in cache order, with duplicates kept. GetNames, by
        /// contrast, removes repeated ItemName values using the default case-sensitive comparison.
        /// </summary>
        public List<string> GetAllTargetUrls()
        {
            return (from x in this._availableTargetItems
                    select x.TargetUrl).ToList<string>();
        }

        public IEnumerable<string> GetNames()
        {
            return (from x in this._availableTargetItems
                    select x.ItemName).Distinct<string>();
        }

        public List<string> GetValuePair()
        {
            return (from x in this._availableTargetItems
                    select x.ItemValue).ToList<string>();
        }

        /// <summary>
        /// Queries by list id and parent URL. Fetch's result is materialised with ToArray inside
        /// the try, so service errors are caught here and leave the existing cache untouched.
        /// </summary>
        public void FetchTargetURLs()
        {
            DeploymentListItem[] items = null;
            try
            {
                items = DeltaServiceClient.Fetch<IEnumerable<DeploymentListItem>>(
                    x => x.GetDeploymentItemsByListIdAndParentUrl(this._listID, this._parentURL), true)
                    .ToArray();

                if (items != null)
                {
                    this._availableTargetItems = items;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, this, "Error fetching target items URLs.", ex);
            }
        }

        /// <summary>
        /// Does nothing when no source URL was given. A failure is logged, and when an inner
        /// exception exists its full text is logged as a second entry.
        /// </summary>
        public void FetchBySourceTargetURLs()
        {
            DeploymentListItem[] items = null;
            if (_sourceUrl != null)
            {
                try
                {
                    items = DeltaServiceClient.Fetch<IEnumerable<DeploymentListItem>>(
                        x => x.GetDeploymentListItemsBySourceUrl(this._sourceUrl, this._parentURL), true)
	                    .ToArray();
                    if (items != null)
                    {
                        this._availableTargetItems = items;
                    }
	            }
	            catch (Exception ex)
	            {
                    Log.WriteLine(LogLevel.Error, this, "Error fetching target items URLs.", ex);
                    if (ex.InnerException != null)
                    {
                        Log.WriteLine(LogLevel.Error, this, "Detail Error fetching target items URLs.", ex.InnerException.ToString());
                    }
	            }
            }
        }

        public bool CheckForURLMatch(string searchString)
        {
            return (from x in this._availableTargetItems where string.Compare(x.TargetUrl, searchString, true) == 0 select x).Any<DeploymentListItem>();
        }

        public bool CheckForNameMatch(string name)
        {
            return (from x in this._availableTargetItems
                    where string.Compare(x.TargetUrl.Substring(x.TargetUrl.LastIndexOf('/')).Trim(new char[] { '/' }), name, true) == 0
                    select x).Any<DeploymentListItem>();
        }

        public bool CheckForSourceUrlMatch(string sourceUrl)
        {
            return (from x in this._availableTargetItems
                    where string.Compare(x.SourceUrl, sourceUrl, true) == 0
                    select x).Any<DeploymentListItem>();
        }

        public bool CheckForIdMatch(string id)
        {
            return (from x in this._availableTargetItems
                    where string.Compare(x.ItemId, id, true) == 0
                    select x).Any<DeploymentListItem>();
        }

        public bool CheckForValueMatch(string value)
        {
            return (from x in this._availableTargetItems
                    where string.Compare(x.ItemValue, value, true) == 0
                    select x).Any<DeploymentListItem>();
        }

        /// <summary>
        /// Uses the same last-segment rule as CheckForNameMatch, producing one entry per cached
        /// item.
        /// </summary>
        public List<string> GetItemNames()
        {
            return (from x in this._availableTargetItems
                    select x.TargetUrl.Substring(x.TargetUrl.LastIndexOf('/')).Trim(new char[] { '/' }))
                        .ToList<string>();
        }

        /// <summary>
        /// Checks for a match first and then searches again for the first one, so a miss returns
        /// null rather than throwing from First. GetItemBySourceUrl, GetItemByValue and GetItemByID
        /// follow the same pattern.
        /// </summary>
        public DeploymentListItem GetItemByName(string name)
        {
            if (this.CheckForNameMatch(name))
            {
                return
                    (from x in this._availableTargetItems
                     where
                         string.Compare(x.TargetUrl.Substring(x.TargetUrl.LastIndexOf('/')).Trim(new char[] { '/' }),
                             name, true) == 0
                     select x).First<DeploymentListItem>();
            }
            return null;
        }

        public DeploymentListItem GetItemBySourceUrl(string sourceUrl)
        {
            if (this.CheckForSourceUrlMatch(sourceUrl))
            {
                return
                    (from x in this._availableTargetItems where string.Compare(x.SourceUrl, sourceUrl, true) == 0 select x).First<DeploymentListItem>();
            }
            return null;
        }

        public DeploymentListItem GetItemByValue(string value)
        {
            if ((from x in this._availableTargetItems where string.Compare(x.ItemValue, value, true) == 0 select x).Any<DeploymentListItem>())
            {
                return
                    (from x in this._availableTargetItems where string.Compare(x.ItemValue, value, true) == 0 select x).First<DeploymentListItem>();
            }
            return null;
        }

        public DeploymentListItem GetItemByID(string id)
        {
            if (this.CheckForIdMatch(id))
            {
                return
                    (from x in this._availableTargetItems where string.Compare(x.ItemId, id, true) == 0 select x).First<DeploymentListItem>();
            }
            return null;
        }

        /// <summary>
        /// Copies the array into a new list, so adding or removing entries in the result does not
        /// change the cache.
        /// </summary>
        public List<DeploymentListItem> GelAllAvailableItems()
        {
            return this._availableTargetItems.ToList<DeploymentListItem>();
        }

        private DeploymentListItem[] _availableTargetItems;
        private string _ecmType;
        private string _sourceUrl;
        private string _parentURL;
        private string _listID;
        private bool _online;
        private SPS2003NetworkConfiguration _netconfig;
    }
}
