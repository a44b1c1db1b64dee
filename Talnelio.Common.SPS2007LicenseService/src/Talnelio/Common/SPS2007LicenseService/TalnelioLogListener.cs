/*
 * Writes a short log line for trace messages that begin with the command or body prefix and
 * ignores all other messages; the source name is given to the base constructor.
 */
using System;
using System.Text;
using System.Diagnostics;

namespace Talnelio.Common.SPS2007LicenseService
{
    public class TalnelioLogListener : TraceListener2
    {
        public TalnelioLogListener()
            : base("shrep4j.httpserver")
        {
        }
        string COMMAND = "command: ";
        string BODY = "body: ";

        protected override void TraceEventCore(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            int i = 0;
            string commandString = global::StringResources.ca(16235);
            // Messages with neither prefix return without logging; otherwise i is set to the
            // prefix length.
            if (message.StartsWith(COMMAND))
            {
                i = COMMAND.Length;
                commandString += global::StringResources.ca(16238);
            }
            else if (message.StartsWith(BODY))
            {
                i = BODY.Length;
                commandString += global::StringResources.ca(16230);
            }
            else
                return;
            if (i == 0)
                return;
            StringBuilder sb = new StringBuilder();
            // Copies text after the prefix until a single quote or the end of the message, capped
            // at 31 characters; "command: GET 'x'" yields "GET ".
            while (i < message.Length && message[i] != '\'')
            {
                sb.Append(message[i]);
                i++;
                if (sb.Length > 30)
                    break;
            }
            Log.WriteLine("Shrep command '{0}'", commandString, sb.ToString());
        }
    }
}
