// Stand-in for SharePoint Online's import service: where the client object model's stand-in keeps its
// tenant in a file, CreateMigrationJob starts this program for the job (stubs/Microsoft.SharePoint.Client/
// MigrationApi.cs), so that the job imports its package and reports its end after the program that created
// it has ended, as a job on the server does. Arguments: the site's URL, the web's id, the job's id, the
// data, manifest and queue URIs, and the job's key in base64 ("-" for none); the tenant and the storage
// come from SPO_STANDIN_TENANT and AZURE_STORAGE_ENDPOINTS.
using System;
using Microsoft.SharePoint.Client;

namespace SPOMigrationJobStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            SiteMigrationExtensions.Import(args[0], new Guid(args[1]), new Guid(args[2]), args[3], args[4], args[5], args[6] == "-" ? null : Convert.FromBase64String(args[6]));
        }
    }
}
