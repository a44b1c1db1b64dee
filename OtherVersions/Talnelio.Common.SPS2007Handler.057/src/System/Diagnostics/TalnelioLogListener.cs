/*
 * Turns trace messages that open or close a remote deployer action into short log lines such as
 * "Invoked Deploy [start]". TraceEventCore acts only when a message begins with two single quotes
 * followed by one of the two activity-boundary record prefixes. It then copies the action name
 * that follows the prefix, up to the closing quote, and passes it to LogHelper.LogInfo. Every
 * other message is ignored.
 */
namespace System.Diagnostics
{
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Text;

    public class TalnelioLogListener : TraceListener2
    {
        /// <summary>
        /// Prefix of a stop-severity boundary record; it is tested before the start prefix, and the
        /// text right after it is the action name.
        /// </summary>
        private const string EndDelimiter = "<TraceRecord xmlns=\"http://schemas.microsoft.com/2004/10/E2ETraceEvent/TraceRecord\" Severity=\"Stop\"><TraceIdentifier>http://msdn.microsoft.com/en-US/library/System.ServiceModel.Diagnostics.ActivityBoundary.aspx</TraceIdentifier><Description>Activity boundary.</Description><AppDomain>RemoteHandlerServiceHost.exe</AppDomain><ExtendedData xmlns=\"http://schemas.microsoft.com/2006/08/ServiceModel/DictionaryTraceRecord\"><ActivityName>Process action 'http://Talnelio.Common.SPS2007Handler/IRemoteDeployer/";
        private const string StartDelimiter = "<TraceRecord xmlns=\"http://schemas.microsoft.com/2004/10/E2ETraceEvent/TraceRecord\" Severity=\"Start\"><TraceIdentifier>http://msdn.microsoft.com/en-US/library/System.ServiceModel.Diagnostics.ActivityBoundary.aspx</TraceIdentifier><Description>Activity boundary.</Description><AppDomain>RemoteHandlerServiceHost.exe</AppDomain><ExtendedData xmlns=\"http://schemas.microsoft.com/2006/08/ServiceModel/DictionaryTraceRecord\"><ActivityName>Process action 'http://Talnelio.Common.SPS2007Handler/IRemoteDeployer/";

        public TalnelioLogListener(): base("All")
        {
        }

        protected override void TraceEventCore(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            string format = "Invoked {0}";
            int index;
            if (message.StartsWith("''" + EndDelimiter))
            {
                index = ("''" + EndDelimiter).Length;
                format += " [stop]";
            }
            else if (message.StartsWith("''" + StartDelimiter))
            {
                index = ("''" + StartDelimiter).Length;
                format += " [start]";
            }
            else
            {
                return;
            }
            if (index == 0)
            {
                return;
            }
            StringBuilder builder = new StringBuilder();
            // Copies characters until the closing quote; the length check after each append caps
            // the name at 31 characters, so a longer name is logged cut short.
            while (message[index] != '\'')
            {
                builder.Append(message[index]);
                index++;
                if (builder.Length > 30)
                {
                    break;
                }
            }
            LogHelper.LogInfo(format, new object[] { builder.ToString() });
        }
    }
}
