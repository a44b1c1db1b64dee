/*
 * Turns trace events into Talnelio log entries, keeping only the start and stop activity-boundary
 * records of a remote deployer action. TraceEventCore matches the message against the two fixed
 * prefixes and picks a "received" or "finished" format. It then reads the action name that follows
 * the prefix and writes it with Log.WriteLine at normal level under RemoteDeployerService.
 */
using System.Text;

namespace System.Diagnostics
{
    public class TalnelioLogListener : TraceListener2
    {
        /// <summary>
        /// The two prefixes differ only in their Severity attribute, and each ends where the action
        /// name begins, so its length is that name's starting index.
        /// </summary>
        private const string StartActivityPrefix = "<TraceRecord xmlns=\"http://schemas.microsoft.com/2004/10/E2ETraceEvent/TraceRecord\" Severity=\"Start\"><TraceIdentifier>http://msdn.microsoft.com/en-US/library/System.ServiceModel.Diagnostics.ActivityBoundary.aspx</TraceIdentifier><Description>Activity boundary.</Description><AppDomain>RemoteHandlerServiceHost.exe</AppDomain><ExtendedData xmlns=\"http://schemas.microsoft.com/2006/08/ServiceModel/DictionaryTraceRecord\"><ActivityName>Process action 'http://Talnelio.Common.SPS2007Handler/IRemoteDeployer/";
        private const string StopActivityPrefix = "<TraceRecord xmlns=\"http://schemas.microsoft.com/2004/10/E2ETraceEvent/TraceRecord\" Severity=\"Stop\"><TraceIdentifier>http://msdn.microsoft.com/en-US/library/System.ServiceModel.Diagnostics.ActivityBoundary.aspx</TraceIdentifier><Description>Activity boundary.</Description><AppDomain>RemoteHandlerServiceHost.exe</AppDomain><ExtendedData xmlns=\"http://schemas.microsoft.com/2006/08/ServiceModel/DictionaryTraceRecord\"><ActivityName>Process action 'http://Talnelio.Common.SPS2007Handler/IRemoteDeployer/";

        /// <summary>
        /// Constructs the instance of the trace listener
        /// </summary>
        public TalnelioLogListener() : base("Talnelio.Common.SPS2007RH.SDC")
        {

        }

        protected override void TraceEventCore(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            string format;
            int position;
            // The start prefix is tried first, and a message matching neither prefix is dropped
            // unlogged.
            if (message.StartsWith(StartActivityPrefix))
            {
                position = StartActivityPrefix.Length;
                format = "Remote deployer recieved request: '{0}'";
            }
            else if (message.StartsWith(StopActivityPrefix))
            {
                position = StopActivityPrefix.Length;
                format = "Remote deployer finished request: '{0}'";
            }
            else
            {
                return;
            }

            StringBuilder stringBuilder = new StringBuilder();
            // Copies characters up to the closing apostrophe, so the prefix followed by
            // "Deploy'..." yields "Deploy".
            while (message[position] != '\'')
            {
                stringBuilder.Append(message[position]);
                position++;
                // The length check runs after each append, so the name is cut at 31 characters.
                if (stringBuilder.Length > 30)
                {
                    break;
                }
            }
            Talnelio.Common.Log.WriteLine(Talnelio.Common.LogLevel.Normal, "RemoteDeployerService", format, stringBuilder.ToString());
        }
    }
}
