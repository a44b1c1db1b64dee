/*
 * Turns trace events into short log lines that mark the start and stop of WCF actions on
 * IRemoteDeployer, and ignores all other events. TraceEventCore checks each message against two
 * fixed activity-boundary record prefixes. It then reads the action name that follows the matched
 * prefix and passes an open or close tag to LogHelper.LogInfo.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Diagnostics;
using System.ServiceModel.Channels;

namespace System.Diagnostics
{
    public class TalnelioLogListener : TraceListener2
    {
        /// <summary>
        /// Both prefixes differ only in the Severity attribute. Matching is by StartsWith, so a
        /// record whose text differs anywhere in the prefix is dropped.
        /// </summary>
        private const string StartActivityPrefix = "<TraceRecord xmlns=\"http://schemas.microsoft.com/2004/10/E2ETraceEvent/TraceRecord\" Severity=\"Start\"><TraceIdentifier>http://msdn.microsoft.com/en-US/library/System.ServiceModel.Diagnostics.ActivityBoundary.aspx</TraceIdentifier><Description>Activity boundary.</Description><AppDomain>RemoteHandlerServiceHost.exe</AppDomain><ExtendedData xmlns=\"http://schemas.microsoft.com/2006/08/ServiceModel/DictionaryTraceRecord\"><ActivityName>Process action 'http://Talnelio.Common.SPS2007Handler/IRemoteDeployer/";
        private const string StopActivityPrefix = "<TraceRecord xmlns=\"http://schemas.microsoft.com/2004/10/E2ETraceEvent/TraceRecord\" Severity=\"Stop\"><TraceIdentifier>http://msdn.microsoft.com/en-US/library/System.ServiceModel.Diagnostics.ActivityBoundary.aspx</TraceIdentifier><Description>Activity boundary.</Description><AppDomain>RemoteHandlerServiceHost.exe</AppDomain><ExtendedData xmlns=\"http://schemas.microsoft.com/2006/08/ServiceModel/DictionaryTraceRecord\"><ActivityName>Process action 'http://Talnelio.Common.SPS2007Handler/IRemoteDeployer/";

        public TalnelioLogListener()
            : base("TalnelioLogListener")
		{
        }

		protected override void TraceEventCore(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            string format = "<";
            int i;
			if (message.StartsWith(StartActivityPrefix))
            {
                i = StartActivityPrefix.Length;
                format += "WCF process: {0}>";
            }
            else if (message.StartsWith(StopActivityPrefix))
            {
                i = StopActivityPrefix.Length;
                // The leading slash makes stop lines read as the closing tag of the matching start
                // line.
                format += "/WCF process: {0}>";
            }
            else
            {
                return;
            }

            var name = new StringBuilder();
            // The name runs up to the closing apostrophe of the action URI. For "Deploy'...", the
            // logged line is "<WCF process: Deploy>". The loop also stops after 31 characters.
            while (message[i] != '\'')
            {
                name.Append(message[i]);
                i++;
                if (name.Length > 30)
                {
                    break;
                }
            }
            LogHelper.LogInfo(format, new object[] { name.ToString() });
        }
    }
}
