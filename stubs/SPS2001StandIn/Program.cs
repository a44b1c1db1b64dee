// Stand-in for a SharePoint Portal Server 2001 server: the program that runs SPS2001Server until Enter is
// pressed (or, with no console input, until it is stopped). Settings in SPS2001StandIn.exe.config:
// SPS2001StandIn.Url and SPS2001.WorkspaceFolder (the folder of workspaces, the same setting PKMCDO's
// stand-in reads); a folder given as the first argument takes the place of the setting.
using System;
using System.Configuration;
using System.IO;
using System.Threading;

namespace SPS2001StandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var url = ConfigurationManager.AppSettings["SPS2001StandIn.Url"] ?? "http://localhost:8791/";
            var folder = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["SPS2001.WorkspaceFolder"] ?? "SPS2001Workspaces";
            if (!Path.IsPathRooted(folder))
            {
                folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder);
            }

            if (!Directory.Exists(folder))
            {
                Console.Error.WriteLine("Workspace folder not found: " + folder);
                return 1;
            }

            using (var server = new SPS2001Server(url, folder))
            {
                server.Start();
                Console.WriteLine("SharePoint Portal Server 2001 stand-in on {0}, workspaces from {1}", url, folder);
                if (Console.In.ReadLine() == null)
                {
                    Thread.Sleep(Timeout.Infinite);
                }
            }

            return 0;
        }
    }
}
