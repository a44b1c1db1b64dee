// Stand-in for Google's sign-in: the program that runs SignInServer until Enter is pressed (or, with no
// console input, until it is stopped). Settings in GoogleStandIn.exe.config: GoogleStandIn.Url, and
// GoogleStandIn.Account (else the environment variable GOOGLE_STANDIN_ACCOUNT), the account that signs in.
using System;
using System.Configuration;
using System.Threading;

namespace GoogleStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string url = ConfigurationManager.AppSettings["GoogleStandIn.Url"] ?? "http://localhost:8793/";
            Func<string> account = () =>
            {
                string name = ConfigurationManager.AppSettings["GoogleStandIn.Account"];
                return string.IsNullOrEmpty(name) ? Environment.GetEnvironmentVariable("GOOGLE_STANDIN_ACCOUNT") : name;
            };
            using (var server = new SignInServer(url, account))
            {
                server.Start();
                Console.WriteLine("Google sign-in stand-in on {0}, signing in {1}", url, account() ?? "no account");
                if (Console.In.ReadLine() == null)
                {
                    Thread.Sleep(Timeout.Infinite);
                }
            }

            return 0;
        }
    }
}
