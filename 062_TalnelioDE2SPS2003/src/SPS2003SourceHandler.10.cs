using System.Collections.Generic;
using System.Threading;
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
