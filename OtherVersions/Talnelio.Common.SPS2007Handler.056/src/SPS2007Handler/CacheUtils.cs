using System.Diagnostics;
using System.Threading;
using System.Runtime.ExceptionServices;
using System;
using System.Security.AccessControl;
using System.Security.Principal;


namespace Talnelio.Common.SPS2007Handler
{
    using System;
    using System.Runtime.InteropServices;
    using System.IO;
    using System.Web;
    using Talnelio.Common;
    using Microsoft.SharePoint;

    public static class SyncUtils
    {
        /// <summary>
        /// Get mutex handle and act as creator
        /// </summary>
        /// <param name="domainName"></param>
        /// <returns></returns>
        public static Mutex GetMutexLock(string domainName)
        {
            // Only the domain name is part of the name, so all processes share one mutex per
            // domain name.
            string mutexName = string.Format("Global\\Mutex{0}", domainName);

            // A mutex whose name starts with the Global\ prefix is in the
            // global namespace and can be seen in other terminal server
            // sessions on the server.
            //
            // To make the mutex accessible to all users in all sessions,
            // create a MutexSecurity that grants access to the 
            // Everyone group.

            // Get GetMutexLock handle.
            Mutex m = OpenMutex(mutexName);

            // A mutex found by name is returned as is; access rights are set only on one created
            // here.
            if (m == null)
            {
                // Creating it with false means this thread does not own it yet; callers must wait
                // on it before using the lock.
                m = new Mutex(false, mutexName);

                MutexSecurity securitySettings = new MutexSecurity();

                // Grants Everyone full control, so a process running under other or elevated
                // credentials can still open the same named mutex.
                MutexAccessRule rule = new MutexAccessRule(
                    new SecurityIdentifier(
                    WellKnownSidType.WorldSid, null),
                    MutexRights.FullControl,
                    AccessControlType.Allow);

                securitySettings.AddAccessRule(rule);
                // Need to set access control because application 
                // may be run later under elevated credentials.
                m.SetAccessControl(securitySettings);
            }
            return m;
        }



        /// <summary>
        /// Gets inter-process event handle with access right to all
        /// </summary>
        /// <param name="domainName"></param>
        /// <returns></returns>
        public static EventWaitHandle GetCacheWriteEventHandle(string domainName)
        {
            // Follows the same naming scheme as the mutex, with the domain name only, so the
            // event is shared by all processes per domain.
            string EventwaitHandleName = 
                string.Format("Global\\EventWaitHandle{0}", 
                domainName);

            EventWaitHandle WaitForPackageHandle = OpenEvent(EventwaitHandleName);

            if(WaitForPackageHandle == null)
            {
                // Create an EventWaitHandle that allows synchronize, modify and take ownership to all users (will need it for mutex lock free read/write)
                // (Local\\ are not cross process, Global\\ are, and using global mutex with user rights to all will enable us to lock from any credentials up if UAC on
                EventWaitHandleSecurity ews = new EventWaitHandleSecurity();
                // Unlike the mutex, this grants only Synchronize, Modify and TakeOwnership, and
                // only to the built-in Users group.
                EventWaitHandleAccessRule ewar = new EventWaitHandleAccessRule(
                    new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), 
                    EventWaitHandleRights.Synchronize | EventWaitHandleRights.Modify | EventWaitHandleRights.TakeOwnership, 
                    AccessControlType.Allow);

                ews.AddAccessRule(ewar);
                bool createdNew;
                // Starts signaled and stays signaled until it is reset, so waiters return at once
                // until the first Reset.
                WaitForPackageHandle = new EventWaitHandle(true, EventResetMode.ManualReset, EventwaitHandleName, out createdNew, ews);
                // Another process or thread can create the same name between OpenEvent and this
                // constructor; the existing handle is then reused and the case is only logged.
                if (createdNew is false)
                    Log.WriteLine(LogLevel.Warning, "Cache write event handle exists: {0}", EventwaitHandleName);
            }

            return WaitForPackageHandle;
        }

        /// <summary>
        /// Wrap open existing event handle in a exception free method
        /// </summary>
        /// <param name="EventWaitHandleName"></param>
        /// <returns></returns>
        private static EventWaitHandle OpenEvent(string EventWaitHandleName)
        {
            try
            {
                // Only a missing handle is turned into null; other failures, such as access being
                // denied, are still thrown to the caller.
                return EventWaitHandle.OpenExisting(EventWaitHandleName);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                return null;
            }
        }

        /// <summary>
        /// Wrap open existing mutex in a exception free method
        /// </summary>
        /// <param name="mutexName"></param>
        /// <returns></returns>
        private static Mutex OpenMutex(string mutexName)
        {
            try
            {
                // As with events, only a missing mutex yields null; any other exception is passed
                // through.
                return Mutex.OpenExisting(mutexName);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Shared property bag keys, identifiers, field names and limits used across the SharePoint
    /// handlers.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The property bag key used for talnelio operations
        /// </summary>
        public const string TalnelioPropertyBagPropertyKey = "{DFC8691F-2432-4741-B780-3CAE3235A612}";

        /// <summary>
        /// The property bag key used for talnelio site level data operations\
        /// </summary>
        public const string TalnelioPropertyBagSiteKey = "{E5422543-E047-48AC-A249-ECEFA6562A3F}";

        /// <summary>
        /// The property bag key used for talnelio - store warnings for InfoPath form being retried with sp2003 mode
        /// </summary>
        public const string TalnelioPropertyBagInfoPathFormKey = "{F1F246C8-01AA-4f45-90E6-4376F5166538}";

        /// <summary>
        /// We give this item a guid when something bad happens - Item cant be created - 
        /// bugged out app or nested content types which cause sharepoint to report OK but no item was created (or
        /// created but empty)
        /// </summary>
        public static readonly Guid BadItemId = new Guid("00000000-0000-0000-0000-000011021986");

        /// <summary>
        /// Invslid characters for content type names
        /// </summary>
        public static readonly char[] SPContentTypeInvalidCharacters = new char[] { '\\', '/', ':', '*', '?', '"', '#', '%', '<', '>', '{', '}', '|', '\t', '~', '&' };

        public const string LotusNotesFormTemplateLibraryName = "LotusNotesFormTemplateLibrary";
        public const string LotusNotesFormNamespaceUri = "http://schemas.microsoft.com/sharepoint/v3/contenttype/lotusnotesforms";
   
        /// <summary>
        /// Upper bound on the length of a content type leaf name.
        /// </summary>
        public const int ContentTypeMaxLeafName = 128;

        public const string InfoPathTemplateSchemaConstant = "urn:schemas-microsoft-com:office:infopath:";

        public static readonly Guid PublishingPageLayoutFieldId = new Guid("{F6031C7E-A39E-4a96-9DCC-636F0C3C2034}");
        public const string WikiField = "WikiField";
        public const string CanvasContent = "CanvasContent1"; // A publishing page content field name which containst custom layout data, (formely called wiki)
        public const string PublishingPageContent = "PublishingPageContent"; 
        public const string PublishingPageLayout = "PublishingPageLayout"; // The layout used in publishing content type
        /// <summary>
        /// Both web template names are kept as constants, one for publishing sites with workflow
        /// and one for those without.
        /// </summary>
        public const string PublishingWebTemplate = "CMSPUBLISHING";
        public const string PublishingWebTemplateWithWF = "BLANKINTERNET";
        public static readonly Guid WikiPageHomePageFeatureId = new Guid("00BFEA71-D8FE-4FEC-8DAD-01C19A6E4053");
        public static readonly Guid PublishingFeatureId = new Guid("{94c94ca6-b32f-4da9-a9e3-1f3d343d7ecb}");
        public static readonly Guid PublishingInfraStructureFeatureId = new Guid("{6ECCEA6F-2E19-4FF3-B368-6F1537224E73}");
        public static readonly Guid SitePagesFeatureId = new Guid("{00bfea71-1c5e-4a24-b310-ba51c3eb7a57}");
    }
}
