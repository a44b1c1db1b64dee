/*
 * Lets the user edit the connection string, credentials and custom options of a root folder that
 * was not fully downloaded, in LiveLinkXmlInfoStore or DocuShareXmlInfoStore stores. The store's
 * exporter decides whether there is anything to edit. Confirmed values from ConnectionSettingsForm
 * are written back to the root folder.
 */
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.EcmExporter;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;

namespace Talnelio.DE2.XmlStore
{
    public class StartSetConnectionOptions : InfoStoreVisualManagerCommandBase
    {
        public StartSetConnectionOptions()
        { }

        public StartSetConnectionOptions(InfoStoreVisualManager manager, InfoItem activeItem) : base (manager, activeItem)
        {  }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value></value>
        public override string Description
        {
            get
            {
                return "Set connection and custom options for source store";
            }
        }

        protected override bool ConcreteEnabled
        {
            get
            {
                if (!base.ConcreteEnabled)
                {
                    return false;
                }

                // All conditions must hold: the store is ready, the first item is an XmlRootFolder
                // whose FullDownload is false, and the store is one of the two supported types.
                return InfoStore.IsReady
                    && (FirstItem != null) && (FirstItem is XmlRootFolder) && (!((XmlRootFolder)FirstItem).FullDownload)
                    && (InfoStore is LiveLinkXmlInfoStore || InfoStore is DocuShareXmlInfoStore);
            }
        }

        protected override bool ConcreteExecute()
        {
            XmlRootFolder firstRootItem = FirstItem as XmlRootFolder;

            IEcmXmlStoreExporter exporter;
            
            try
            {
                // A failure to create the exporter is logged and turns into a false result, with
                // nothing shown to the user.
                exporter = firstRootItem.InfoStore.GetExporter();
            }
            catch
            {
                Log.WriteLine(this, "Failed creating exporter");
                return false;
            }

            // Because && binds tighter than ||, the message is shown when there is no exporter, or
            // when the exporter supports none of remote access, authentication and custom options.
            if (exporter == null || !exporter.SupportsRemoteAccess && !exporter.RequiresAuthentication && !exporter.SupportsCustomOptions)
            {
                //Instead of show full message box, high level message box - static class
                Talnelio.DE2.XmlStore.MessageBoxes.MessageBoxManager.Instance.Show(this._manager.VisualContainer.CurrentForm, "NoConnectionOptions");
                return true;
            }

            // The form starts with the root's current values, so confirming without edits writes
            // them back unchanged.
            using (ConnectionSettingsForm form = new ConnectionSettingsForm(exporter, firstRootItem.CustomOptionsData, firstRootItem.ConnectionString, firstRootItem.Username, firstRootItem.Password))
            {
                if (form.ShowDialog() == DialogResult.Cancel)
                {
                    // Cancel leaves the root untouched and still counts as success.
                    return true;
                }

                firstRootItem.Username = form.Username;
                firstRootItem.Password = form.Password;
                firstRootItem.ConnectionString = form.Connection;
                firstRootItem.CustomOptionsData = form.CustomOptionsData;
            }

            return true;
        }
    }
}
