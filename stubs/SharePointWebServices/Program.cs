// Stand-in for a SharePoint 2003 server's web services: the program that runs SharePointSoapServer
// until Enter is pressed (or, with no console input, until it is stopped). Settings in
// SharePointWebServices.exe.config: SharePointWebServices.Url and SharePointWebServices.ContentFolder
// (a folder given as the first argument takes its place). A new folder gets a root web "Home" (the home
// area of a portal) with a document library "Shared Documents" that keeps versions.
using System;
using System.Configuration;
using System.IO;
using System.Threading;

namespace SharePointWebServices
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var url = ConfigurationManager.AppSettings["SharePointWebServices.Url"] ?? "http://localhost:8792/";
            var folder = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["SharePointWebServices.ContentFolder"] ?? "SharePoint2003Content";
            if (!Path.IsPathRooted(folder))
            {
                folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder);
            }

            bool isNew = !File.Exists(Path.Combine(folder, "_site.xml"));
            using (var server = new SharePointSoapServer(url, folder))
            {
                if (isNew)
                {
                    server.AddArea(server.Url, "Home", "");
                    server.AddList(server.Url, "Shared Documents", 101, true);
                }
                server.Start();
                Console.WriteLine("SharePoint 2003 web services stand-in on {0}, content in {1}", server.Url, folder);
                if (Console.In.ReadLine() == null)
                {
                    Thread.Sleep(Timeout.Infinite);
                }
            }

            return 0;
        }
    }
}
