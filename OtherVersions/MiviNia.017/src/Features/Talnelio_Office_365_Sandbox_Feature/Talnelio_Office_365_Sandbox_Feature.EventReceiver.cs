using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Remoting.Contexts;
using System.Security;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.SessionState;
using System.Xml.XPath;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using System.Runtime.InteropServices;
using MiviNia;
using Talnelio.O365.SandboxedContracts;

namespace MiviNia.Features.Talnelio_Office_365_Sandbox_Feature
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("86c55e40-6389-4f38-a381-24b066a839c3")]
    public class Talnelio_Office_365_Sandbox_FeatureEventReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Installing the feature runs no custom code. Only installation is overridden, so
        /// activation, deactivation, uninstallation and upgrade keep the base SPFeatureReceiver
        /// behaviour.
        /// </summary>
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
            
        }
        
    }
}
