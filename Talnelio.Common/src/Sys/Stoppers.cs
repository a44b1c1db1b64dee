/*
 * Named timers that only record when the logging level is Debug. StartStopper creates a RunID and
 * maps it to the timer name and start time in two dictionaries. StopStopper, which disposing the
 * RunID also calls, computes the elapsed span, adds it to that name's list and removes both
 * mappings. DumpStatisticsToLog totals each name's spans and logs the total, the count and the
 * average. All state is static and shared across threads, with an extra lock on each span list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Talnelio.Common.Collection;

namespace Talnelio.Common.Sys
{
	public class Stoppers
	{
		private const string STOPPER_COLLECTION_NAME = @"Stoppers";

		/// <summary>
		/// Maps each timer name to every duration measured for it.
		/// </summary>
		private static readonly SynchronizedDictionary<string, List<TimeSpan>> m_stoppers =
			new SynchronizedDictionary<string, List<TimeSpan>>();

		/// <summary>
		/// Runs started but not yet stopped: m_tempLinks maps to the name and m_tempLinks2 maps to
		/// the start time.
		/// </summary>
		private static readonly SynchronizedDictionary<RunID, string> m_tempLinks = new SynchronizedDictionary<RunID, string>();
		private static readonly SynchronizedDictionary<RunID, DateTime> m_tempLinks2 = new SynchronizedDictionary<RunID, DateTime>();


		public static RunID StartStopper(
			string stopperId,
			params object[] args)
		{
			// Below Debug this returns null. A using block skips Dispose for a null resource, and
			// StopStopper also returns early on null.
			if (Log.LoggingLevel != LogLevel.Debug)
			{
				return null;
			}

			// With args the id is a format string, so "Query {0}" with 5 records under "Query 5".
			return StartStopper(args == null ? stopperId : string.Format(stopperId, args));
		}


		public static RunID StartStopper(
			string stopperId)
		{
			if (Log.LoggingLevel != LogLevel.Debug)
			{
				return null;
			}

			try
			{
				// Creating the list here makes the name show up in FindStoppers and the dump
				// before any run has stopped.
				if (!m_stoppers.ContainsKey(stopperId))
				{
					m_stoppers[stopperId] = new List<TimeSpan>();
				}

				var runId = RunID.NewRunID();
				m_tempLinks[runId] = stopperId;
				m_tempLinks2[runId] = HighResClock.Now;

				return runId;
			}
			catch (Exception exc)
			{
				Log.WriteLine(LogLevel.Debug, "Stoppers", "StopperId: {0}, Exc: {1}", stopperId, exc);
			}

			return null;
		}


		public static void StopStopper(RunID runId)
		{
			var stopperId = string.Empty;
			try
			{
				if (runId == null)
				{
					return;
				}

				// The time is read first, so the lookups below are not counted in the span.
				var tNow = HighResClock.Now;

				if (!m_tempLinks.TryGetValue(runId, out stopperId))
				{
					return;
				}

				DateTime tStart;
				if (!m_tempLinks2.TryGetValue(runId, out tStart))
				{
					return;
				}

				var tDiff = HighResClock.CalcTimeSpan(tStart, tNow);

				List<TimeSpan> stopperList;
				// The list is created again if ResetAllStoppers cleared the dictionary between
				// start and stop.
				lock (m_stoppers)
				{
					if (!m_stoppers.TryGetValue(stopperId, out stopperList))
					{
						stopperList = new List<TimeSpan>();
						m_stoppers[stopperId] = stopperList;
					}
				}

				// GetStopper takes the same list lock while it sums the spans.
				lock (stopperList)
				{
					stopperList.Add(tDiff);
				}

				m_tempLinks.Remove(runId);
				m_tempLinks2.Remove(runId);
			}
			catch (Exception exc)
			{
				Log.WriteLine(LogLevel.Debug, "Stoppers", "StopperId: {0}, Exc: {1}", stopperId, exc);
			}
		}

		private static IDictionary<string, List<TimeSpan>> Obj
		{
			get
			{
				return m_stoppers.Clone();
			}
		}

		/// <summary>
		/// A null or unknown name gives TimeSpan.MinValue and a count of 0. Otherwise it returns
		/// the sum and count, so spans of 10 ms and 30 ms give 40 ms and 2.
		/// </summary>
		private static void GetStopper(string stopperId, out TimeSpan diffRes, out int count)
		{
			count = 0;
			diffRes = TimeSpan.MinValue;

			if (stopperId == null)
			{
				return;
			}

			List<TimeSpan> stopperList;
			if (!m_stoppers.TryGetValue(stopperId, out stopperList))
			{
				return;
			}

			try
			{
				diffRes = TimeSpan.FromTicks(0);

				lock (stopperList)
				{
					foreach (var timeSpan in stopperList)
					{
						diffRes = diffRes.Add(timeSpan);
						count++;
					}
				}
			}
			catch
			{
			}
		}


		/// <summary> Finds all stoppers that their IDs contain the specified string as substring. </summary>
		/// <returns> All found stoppers. If nothing found, an empty supplied. Never null. </returns>
		public static string[] FindStoppers(string partOfId)
		{
			var res = new List<string>();
			// The keys are copied first, so timers added during the loop don't change the sequence
			// being walked.
			foreach (var key in new List<string>(m_stoppers.Keys))
			{
				if (key == null)
				{
					continue;
				}

				if (key.IndexOf(partOfId) == -1)
				{
					continue;
				}

				res.Add(key);
			}

			return res.ToArray();
		}


		public static void ResetStopper(string stopperId)
		{
			// Runs still in progress when this is called add their spans to the new list, because
			// StopStopper looks the list up again.
			m_stoppers[stopperId] = new List<TimeSpan>();
		}

		public static void ResetAllStoppers()
		{
			m_stoppers.Clear();
		}


		public static void DumpStatisticsToLog()
		{
			try
			{
				var sb = new StringBuilder();
				sb.AppendLine("StopperID\t\tTotal Time [ms]\t\tNum Invocations\t\tAverage Time [ms]");

				foreach (var kv in Obj)
				{
					TimeSpan diffRes;
					int count;
					GetStopper(kv.Key, out diffRes, out count);
					// For example, 40 ms over 2 runs gives 20. A name with an empty list gives
					// 0/0, which is NaN for doubles.
					double avgTimeMs = diffRes.TotalMilliseconds / count;

					sb.AppendFormat("{0}\t\t{1}\t\t{2}\t\t{3}", kv.Key, diffRes, count, avgTimeMs);
				}

				Log.WriteLine("Stoppers", sb.ToString());
			}
			catch (Exception exc)
			{
				Log.WriteLine("Stoppers", "DumpStatisticsToLog - Exc: {0}", exc);
			}
		}
	}


	/// <summary>
	/// Identifies one timed run. Disposing it stops that run, so a using block times its body.
	/// </summary>
	public class RunID : IDisposable
	{
		public static RunID Empty = new RunID { Value = Guid.Empty };

		public Guid Value { get; set; }

		public static RunID NewRunID()
		{
			return new RunID { Value = Guid.NewGuid() };
		}


		public void Dispose()
		{
			Stoppers.StopStopper(this);
			GC.SuppressFinalize(this);
		}
	}
}
