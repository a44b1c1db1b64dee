/*
 * Watches trace messages for either of two known prefixes, copies the text that follows up to the
 * next single quote, and logs it through LogHelper.LogInfo. The log format starts from a shared
 * base string, and each prefix adds its own suffix. Messages that start with neither prefix
 * produce no log entry.
 */
using System.Diagnostics;
using System.Text;

namespace System.Diagnostics
{
    public class TalnelioLogListener : TraceListener2
    {
        private const string ActivityStartRecord = "<TraceRecord xmlns=\"http://schemas.microsoft.com/2004/10/E2ETraceEvent/TraceRecord\" Severity=\"Start\"><TraceIdentifier>http://msdn.microsoft.com/en-US/library/System.ServiceModel.Diagnostics.ActivityBoundary.aspx</TraceIdentifier><Description>Activity boundary.</Description><AppDomain>RemoteHandlerServiceHost.exe</AppDomain><ExtendedData xmlns=\"http://schemas.microsoft.com/2006/08/ServiceModel/DictionaryTraceRecord\"><ActivityName>Process action 'http://Talnelio.Common.SPS2007Handler/IRemoteDeployer/";
        private const string ActivityStopRecord = "<TraceRecord xmlns=\"http://schemas.microsoft.com/2004/10/E2ETraceEvent/TraceRecord\" Severity=\"Stop\"><TraceIdentifier>http://msdn.microsoft.com/en-US/library/System.ServiceModel.Diagnostics.ActivityBoundary.aspx</TraceIdentifier><Description>Activity boundary.</Description><AppDomain>RemoteHandlerServiceHost.exe</AppDomain><ExtendedData xmlns=\"http://schemas.microsoft.com/2006/08/ServiceModel/DictionaryTraceRecord\"><ActivityName>Process action 'http://Talnelio.Common.SPS2007Handler/IRemoteDeployer/";
        public TalnelioLogListener() : base(StringTable.zm(14991)) { }

        protected override void TraceEventCore(System.Diagnostics.TraceEventCache eventCache, string source, System.Diagnostics.TraceEventType eventType, int id, string message)
        {
            string format = StringTable.zm(14994);
            int index;
            // The prefix length becomes the start index for copying, so the copied text begins
            // just after the prefix.
            if (message.StartsWith(StringTable.zm(14999)))
            {
                index = StringTable.zm(14999).Length;
                format += StringTable.zm(14495);
            }
            else if (message.StartsWith(StringTable.zm(14487)))
            {
                index = StringTable.zm(14487).Length;
                format += StringTable.zm(16030);
            }
            else
            {
                return;
            }
            // If the matched prefix is empty, the index stays at zero and nothing is logged.
            if (index == 0)
            {
                return;
            }
            StringBuilder sb = new StringBuilder();
            // Copying stops at the first single quote or once the builder passes 30 characters.
            // For example, a 40-character name with no quote breaks after 31 characters have been
            // appended.
            while (message[index] != '\'')
            {
                sb.Append(message[index]);
                index++;
                if (sb.Length > 30)
                {
                    break;
                }
            }
            LogHelper.LogInfo(format, new object[] { sb.ToString() });
        }
    }
}
