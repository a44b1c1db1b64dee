using System;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;

namespace MiviNia.Features.Talnelio_Office_365_Sandbox_Feature
{

    [Guid("620e883b-8c92-44fc-ac27-55ad981fec22")]
    public class Talnelio_Office_365_Sandbox_FeatureEventReceiver : SPFeatureReceiver
    {
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            // Delete Talnelio Helper
            SPWeb web = ((SPSite)properties.Feature.Parent).RootWeb;
            if (web != null)
            {
                SPList listHelper = web.Lists.TryGetList("Talnelio DE Helper");
                if (listHelper != null)
                {
                    // Remove Talnelio DE Helper from QuickLaunch and Delete
                    listHelper.OnQuickLaunch = false;
                    listHelper.Delete();
                }
                web.Update();
            }
        }
    }
}
