/*
 * Three interchangeable writers matching OutputDelegate: the console with a local timestamp, the
 * trace with a "Log: " prefix, and the performance log.
 */
using System;
using System.Diagnostics;

namespace PerfStatus
{
	public class OutputStyles
	{
		public static void ConsoleWriteLine(string format, params object[] objs)
        {
			// The timestamp is joined to the format string before formatting, so the arguments
			// still fill the original placeholders.
			Console.WriteLine(DateTime.Now.ToString() + ": " + format, objs);
        }

		public static void DebugWriteLine(string format, params object[] objs)
		{
			Trace.WriteLine(string.Format("Log: " + format, objs));
		}

		public static void LogWriteLine(string format, params object[] objs)
		{
			PerfStatus.LogAccess.LogPerf(string.Format(format, objs));
		}
	}
}
