using System.ServiceModel;
using System.Threading;

namespace Talnelio.PostMigration.ServiceImplementation
{
    /// <summary>
    /// Host of the post-migration verification service: one service instance, which polls its
    /// task database from the start, on the endpoint of this program's configuration (where the
    /// Deployer's "PostMigrationVerificationService" client endpoint points). Runs until stopped.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            var host = new ServiceHost(new PostVerificationService());
            host.Open();
            PostVerificationService.LogWriteLine("Post-migration verification service listening on '{0}'", host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
