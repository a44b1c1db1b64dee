using System;
using System.Diagnostics;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// Times a block: `using (new StartStopper("name"))` writes the block's start and, when it is
    /// disposed, its duration to the debug log.
    /// </summary>
    internal sealed class StartStopper : IDisposable
    {
        private readonly string _name;
        private readonly Stopwatch _watch = Stopwatch.StartNew();

        public StartStopper(string name)
        {
            _name = name;
            Log.WriteLine(LogLevel.Debug, "SPS2003Handler", "{0} started", name);
        }

        public void Dispose()
        {
            _watch.Stop();
            Log.WriteLine(LogLevel.Debug, "SPS2003Handler", "{0} took {1} ms", _name, _watch.ElapsedMilliseconds);
        }
    }
}
