using System;
using System.Diagnostics;

namespace Talnelio.Common
{
    /// <summary>
    /// A clock finer than DateTime.Now: the time the process first asked, plus a stopwatch since
    /// then.
    /// </summary>
    public static class HighResClock
    {
        private static readonly DateTime startTime = DateTime.Now;
        private static readonly Stopwatch stopwatch = Stopwatch.StartNew();

        public static DateTime Now
        {
            get { return startTime.AddTicks(stopwatch.Elapsed.Ticks); }
        }

        public static long NowTicks
        {
            get { return Now.Ticks; }
        }

        public static TimeSpan CalcTimeSpan(DateTime start, DateTime end)
        {
            return end - start;
        }
    }
}
