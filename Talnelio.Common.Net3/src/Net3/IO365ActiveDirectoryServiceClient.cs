/*
 * Disposable client that runs a caller-supplied function against the service and returns its
 * result; retry defaults to true.
 */
using System;
using Talnelio.O365ActiveDirectory.ServiceAndDataContract;

namespace Talnelio.Common.Net3
{
    public interface IO365ActiveDirectoryServiceClient : IDisposable
    {
        T ReadFromService<T>(Func<IO365ActiveDirectoryService, T> Body, bool retry = true);
    }
}
