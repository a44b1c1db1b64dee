using System;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// The contents manager's connection helper to the SharePoint configuration database. Its query
    /// members were used only by the contents managers whose bodies are in no file; the base class
    /// only disposes it.
    /// </summary>
    internal class SqlDbUtils : IDisposable
    {
        private readonly SPS2003NetworkConfiguration _networkConfig;

        public SqlDbUtils(SPS2003NetworkConfiguration networkConfig)
        {
            _networkConfig = networkConfig;
        }

        public void Dispose()
        {
        }
    }
}
