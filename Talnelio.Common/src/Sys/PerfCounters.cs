/*
 * Reads Windows performance counters for one process instance and keeps each PerformanceCounter
 * object in a static Hashtable, so later reads of the same counter reuse it. Five readings of
 * memory and handles all go through GetPerfCounterValue. GetMemoryUsage combines them into a
 * MemoryUsage snapshot. LogMemoryUsage writes that snapshot as five log lines, and
 * LogMemoryUsageDiff writes a fresh snapshot minus an earlier one.
 */
using System;
using System.Collections;
using System.Diagnostics;

namespace Talnelio.Common.Sys
{
	public class PerfCounters
	{
		/// <summary>
		/// Cache of counter objects, keyed by "category/counter/instance".
		/// </summary>
		private static readonly Hashtable s_perfCounters = new Hashtable();

		public struct MemoryUsage
		{
			public readonly float PrivateBytes;
			public readonly float WorkingSet;
			public readonly float Handles;
			public readonly float BytesInAllHeaps;
			public readonly float Gen2HeapSize;

			public MemoryUsage(float privateBytes,
				float workingSet, float handles,
				float bytesInAllHeaps, float gen2HeapSize)
			{
				PrivateBytes = privateBytes;
				WorkingSet = workingSet;
				Handles = handles;
				BytesInAllHeaps = bytesInAllHeaps;
				Gen2HeapSize = gen2HeapSize;
			}
		}


		public static float GetPerfCounterValue(string category, string counter, string instance)
		{
			// For example, ("Process", "Working Set", "myapp") gives the key "Process/Working
			// Set/myapp".
			var key = category + @"/" + counter + @"/" + instance;
			var perfCounter = (PerformanceCounter)s_perfCounters[key];
			// The Hashtable indexer returns null for a missing key, so the counter is built only
			// on the first read of that key.
			if (perfCounter == null)
			{
				perfCounter = new PerformanceCounter(category, counter, instance);
				s_perfCounters[key] = perfCounter;
			}

			return perfCounter.NextValue();
		}

		public static float GetMemoryWorkingSet(string instance)
		{
			return GetPerfCounterValue("Process", "Working Set", instance);
		}

		public static float GetMemoryPrivateBytes(string instance)
		{
			return GetPerfCounterValue("Process", "Private Bytes", instance);
		}

		public static float GetHandleCount(string instance)
		{
			return GetPerfCounterValue("Process", "Handle Count", instance);
		}

		public static float GetClrMemory(string instance)
		{
			return GetPerfCounterValue(".NET CLR Memory", "# Bytes in all Heaps", instance);
		}

		public static float GetClrMemoryGen2(string instance)
		{
			return GetPerfCounterValue(".NET CLR Memory", "Gen 2 heap size", instance);
		}

		/// <summary>
		/// The five counters are read one after another, so the values come from slightly different
		/// moments, not from one sample.
		/// </summary>
		public static MemoryUsage GetMemoryUsage(string process)
		{
			var privateBytes = GetMemoryPrivateBytes(process);
			var workingSet = GetMemoryWorkingSet(process);
			var handles = GetHandleCount(process);
			var bytesInAllHeaps = GetClrMemory(process);
			var gen2HeapSize = GetClrMemoryGen2(process);

			return new MemoryUsage(privateBytes, workingSet, handles, bytesInAllHeaps, gen2HeapSize);
		}

		public static void LogMemoryUsage(object logObj, LogLevel logLevel, string process, string prefix)
		{
			var usage = GetMemoryUsage(process);
			// A null prefix becomes an empty string, so each line ends in a blank after the value.
			if (prefix == null) prefix = "";

			Log.WriteLine(logLevel, logObj, "PrivateBytes: {0} {1}", usage.PrivateBytes, prefix);
			Log.WriteLine(logLevel, logObj, "WorkingSet: {0} {1}", usage.WorkingSet, prefix);
			Log.WriteLine(logLevel, logObj, "Handles: {0} {1}", usage.Handles, prefix);
			Log.WriteLine(logLevel, logObj, "BytesInAllHeaps: {0} {1}", usage.BytesInAllHeaps, prefix);
			Log.WriteLine(logLevel, logObj, "Gen2HeapSize: {0} {1}", usage.Gen2HeapSize, prefix);
		}

		/// <summary>
		/// Each logged value is the current reading minus the same field of prevMemUsage, so growth
		/// shows as a positive number. For example, PrivateBytes of 1000 before and 1500 now logs
		/// 500.
		/// </summary>
		public static void LogMemoryUsageDiff(object logObj, LogLevel logLevel, string process,
			string prefix, MemoryUsage prevMemUsage)
		{
			var current = GetMemoryUsage(process);

			Log.WriteLine(logLevel, logObj, "PrivateBytes: {0} {1}", current.PrivateBytes - prevMemUsage.PrivateBytes, prefix);
			Log.WriteLine(logLevel, logObj, "WorkingSet: {0} {1}", current.WorkingSet - prevMemUsage.WorkingSet, prefix);
			Log.WriteLine(logLevel, logObj, "Handles: {0} {1}", current.Handles - prevMemUsage.Handles, prefix);
			Log.WriteLine(logLevel, logObj, "BytesInAllHeaps: {0} {1}", current.BytesInAllHeaps - prevMemUsage.BytesInAllHeaps, prefix);
			Log.WriteLine(logLevel, logObj, "Gen2HeapSize: {0} {1}", current.Gen2HeapSize - prevMemUsage.Gen2HeapSize, prefix);
		}
	}
}
