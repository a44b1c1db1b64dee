/*
 * Gives read-only access to three remote service objects: a streaming deployer, a redirector proxy
 * and a remote deployer.
 */
using RestSharp;
using Talnelio.Common.SPS2003Handler.RSWrappers;
using Talnelio.Common.SPS2007Handler;

namespace Talnelio.Common.SPS2003Handler
{
    public interface ISPHandlerRSReferences
    {
        IRemoteDeployerStreaming StreamingService { get; }
        IRedirectorServiceProxy RedirectorService { get;  }
        IRemoteDeployer RemoteService { get;  }
    }
}
