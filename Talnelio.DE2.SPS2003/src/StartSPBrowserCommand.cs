/*
 * Launches SPBrowser.exe from the application's folder and passes it the URL of the selected site,
 * or of the site that contains the selected list. The command is enabled only when the executable
 * exists there, the store is ready and the first item is a site or a list.
 */
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;
using Talnelio.Common;
using System.IO;

namespace Talnelio.DE2.SPS2003
{
    public class StartSPBrowserCommand : InfoStoreVisualManagerCommandBase, IShiftPressedCommand
    {
        #region constructors

        public StartSPBrowserCommand(InfoStoreVisualManager manager, InfoItem item)
            : base(manager, item)
        {
        }

        #endregion

        #region public properties

        protected override bool ConcreteEnabled
        {
            get
            {

                if (!base.ConcreteEnabled)
                {
                    return false;
                }

                // The file is checked on every enabled query, so the button follows the presence
                // of SPBrowser.exe at that moment.
                bool isSPBrowserFileExists = false;
                // Check if file exists to enable button
                if (File.Exists(Path.Combine(Utils.GetExeFilePath(), "SPBrowser.exe")))
                {
                    isSPBrowserFileExists = true;
                }

                if (InfoStore.IsReady && (FirstItem as SPS2003Site != null || FirstItem as SPS2003BaseList != null)
                    && isSPBrowserFileExists)
                {
                    return true;
                }

                return false;
            }
        }

        #endregion

        #region public methods

        

        #endregion

        #region protected methods

        protected override bool ConcreteExecute()
        {
            // Start SPBrowser
            try
            {
                // Stays null if the first item is neither a site nor a list. The executable is
                // still started in that case.
                string siteUrl = null;

                // Pass source or destination site to SPBrowser
                if (FirstItem is SPS2003Site)
                {
                    siteUrl = FirstItem.Url;
                }
                else if (FirstItem is SPS2003BaseList)
                {
                    // For a list, the URL of its parent site is passed on, not the list's own URL.
                    siteUrl = ((SPS2003BaseList)FirstItem).GetParentSite().Url;
                }

                // Exceptions from resolving the URL or starting the process are caught below, and
                // the command still returns true.
                Utils.ExecuteFile(Path.Combine(Utils.GetExeFilePath(), "SPBrowser.exe"), siteUrl);
            }
            catch
            {
            }

            return true;
        }

        #endregion

    }
}
