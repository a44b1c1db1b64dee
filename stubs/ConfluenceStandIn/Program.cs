// Stand-in for a Confluence server: the program that runs ConfluenceServer until Enter is pressed
// (or, with no console input, until it is stopped). Settings: ConfluenceStandIn.Url and
// ConfluenceStandIn.ContentFolder in ConfluenceStandIn.exe.config; a folder given as the first
// argument takes the place of ConfluenceStandIn.ContentFolder.
using System;
using System.Configuration;
using System.IO;
using System.Threading;

namespace ConfluenceStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var url = ConfigurationManager.AppSettings["ConfluenceStandIn.Url"] ?? "http://localhost:8790/";
            var folder = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["ConfluenceStandIn.ContentFolder"] ?? "ConfluenceContent";
            if (!Path.IsPathRooted(folder))
            {
                folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder);
            }

            if (!Directory.Exists(folder))
            {
                Console.Error.WriteLine("Content folder not found: " + folder);
                return 1;
            }

            using (var server = new ConfluenceServer(url, folder))
            {
                server.Start();
                Console.WriteLine("Confluence stand-in on {0}, content from {1}", url, folder);
                if (Console.In.ReadLine() == null)
                {
                    Thread.Sleep(Timeout.Infinite);
                }
            }

            return 0;
        }
    }
}
