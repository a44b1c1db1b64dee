using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Talnelio.DE2.SPS2003.Helper_classes;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
    public partial class SPS2003SourceHandler
    {
        public partial class DeployAllNonComposites
        {
            /// <summary>
            /// Blocks until every queued group has been deployed.
            /// </summary>
            public void WaitAll()
            {
                foreach (EventWaitHandle handle in _deployments.ToArray())
                    handle.WaitOne();
                _deployments.Clear();
            }

            /// <summary>
            /// The name an item gets in the target: its source display name under SharePoint's
            /// file-name rules (as DeployItem names it). An item without a display name (a list
            /// row) is numbered with the running counter of its group.
            /// </summary>
            private static string GetItemName(CompositeInfoItem target, InfoItem item, ref int i)
            {
                string name = item.SourceItem.DisplayName;
                if (string.IsNullOrEmpty(name))
                    name = (++i).ToString();
                return ((SPS2003InfoStore)target.InfoStore).GetValidSPSFileName(name, SPSUtils.IsSitePage(target, typeof(SPS2003DocumentLibrary)));
            }

            /// <summary>
            /// Finds the target item a non-composite item would meet: by name among the target's
            /// children cached by UpdateDictionaries, or by the duplicate-check fields, and among
            /// the names the migration database holds for the target. Returns false when the item
            /// is to be skipped. AddExtensionToNew gives the item a free numbered name; Overwrite
            /// and the incremental modes hand the existing item back in foundItem (null when only
            /// the migration database knows the name).
            /// </summary>
            private bool HandleExistingItem(SPS2003SourceHandler handler, CompositeInfoItem target, DeployItemsOptions options, ref string name, InfoItem item, ref InfoItem foundItem)
            {
                string cacheKey = target.Url.ToLower();
                InfoItem existing = null;
                lock (lockVariable)
                {
                    Dictionary<string, InfoItem> itemsInTarget;
                    if (_compositeTargetToDictionaryOfItems.TryGetValue(cacheKey, out itemsInTarget))
                    {
                        if (handler._sourceFieldToCheckForDuplicates == "Name" && handler._targetFieldToCheckForDuplicates == "Name")
                        {
                            itemsInTarget.TryGetValue(name, out existing);
                        }
                        else
                        {
                            object sourceValue = DuplicateCheckValue(item, handler._sourceFieldToCheckForDuplicates);
                            existing = itemsInTarget.Values.FirstOrDefault(i => !i.IsDeleted &&
                                Equals(sourceValue, DuplicateCheckValue(i, handler._targetFieldToCheckForDuplicates)));
                            if (existing == null)
                                itemsInTarget.TryGetValue(name, out existing);
                        }
                    }
                }
                if (existing != null && existing.IsDeleted)
                    existing = null;

                bool nameInLookupTable = false;
                MigrationDataHelper migrationData;
                if (existing == null && _lrsDataHelperForCompositeAndNonCompositeCollection.TryGetValue(cacheKey, out migrationData) && migrationData != null)
                    nameInLookupTable = migrationData.CheckForNameMatch(name);

                if (existing == null && !nameInLookupTable)
                    return true;

                switch (options.HandleExisting)
                {
                    case DeployItemsOptions.ExistingItemsHandling.Skip:
                        return false;
                    case DeployItemsOptions.ExistingItemsHandling.AddExtensionToNew:
                        // The names already taken in the target (its children and the migration
                        // database's names) count as siblings, and the new name is taken at once.
                        lock (_compositeTargetToListOfItemNamesUsed)
                        {
                            name = target.InfoStore.GetLegalNameForItem(typeof(SPS2003File), target, name, true,
                                new List<string>(_compositeTargetToListOfItemNamesUsed.GetValuesCollection(cacheKey)));
                            _compositeTargetToListOfItemNamesUsed.AddValue(cacheKey, name.ToLower());
                        }
                        return true;
                    default:
                        foundItem = existing;
                        return true;
                }
            }

            /// <summary>
            /// The value an item is matched on: the named property, or its name when the field is
            /// Name or the property is empty.
            /// </summary>
            private static object DuplicateCheckValue(InfoItem item, string field)
            {
                if (field == "Name")
                    return item.Name;
                object value = item.Properties[field];
                if (value == null || (value is string && string.IsNullOrEmpty((string)value)))
                    return item.Name;
                return value;
            }

            /// <summary>
            /// Incremental deployment of an item that already exists in the target: the mapped
            /// target property takes the source value only where the value differs, so unchanged
            /// properties raise no modification.
            /// </summary>
            private static void SetPropertyValueIncremental(InfoItemProperty sourceProperty, object sourceValue, InfoItemProperty targetProperty, InfoItem targetItem)
            {
                if (sourceProperty == null || targetProperty == null)
                    return;

                object currentValue;
                targetItem.Properties.TryGetValue(targetProperty, out currentValue);
                if (Equals(currentValue, sourceValue))
                    return;

                targetItem.SetPropertyValue(targetProperty, sourceValue);
            }
        }
    }
}
