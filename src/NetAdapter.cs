/*
 * Measures one network interface from the raw TCP/IP performance counters. Initialize finds the
 * counter instance whose Name equals the interface description as rewritten by SetIfaceName, and
 * keeps it as the first baseline. Each IntervalStats call reads the instance again and turns the
 * change in total, received and sent byte counters into rates. The baseline moves only when every
 * read succeeded. PrintStats reports the average, minimum and maximum and clears the stats.
 */
using System;
using System.Management;
using System.Diagnostics;

namespace PerfStatus
{
	public class NetAdapter : BaseType
	{
		private ManagementPath	adapterPath;
		private ManagementPath	configPath;
		private ManagementPath  perfPath;

		private ManagementObject	lastPerfMgmtObj;

		private PerfStat	tRatePerf;
		private PerfStat	rRatePerf;
		private PerfStat	wRatePerf;

		private string  instanceName = "Unknown";
		private string  ifName = "Unknown";
		private string  ifPerfName = "Unknown";

		public NetAdapter(string name)
		{
			instanceName = name;

			tRatePerf = new PerfStat();
			rRatePerf = new PerfStat();
			wRatePerf = new PerfStat();
		}

		public NetAdapter()
			: this("Unknown")
		{
		}

		/// <summary>
		/// Counter instance names use different characters than the adapter description, e.g.
		/// "Adapter (X) #2" becomes "Adapter [X] _2".
		/// </summary>
		public void SetIfaceName(string name)
		{
			ifName = name;
			ifPerfName = name.Replace("#", "_");
			ifPerfName = ifPerfName.Replace("/", "_");
			ifPerfName = ifPerfName.Replace("(", "[");
			ifPerfName = ifPerfName.Replace(")", "]");
		}

		public void SetAdapterPath(ManagementPath name)
		{
			adapterPath = name;
		}

		public void SetConfigPath(ManagementPath name)
		{
			configPath = name;
		}

		public void SetPerfPath(ManagementPath name)
		{
			perfPath = name;
		}

		private void ResetStats()
		{
			tRatePerf.Reset();
			rRatePerf.Reset();
			wRatePerf.Reset();
		}

		internal void Initialize()
		{
			// Backslashes are doubled before quotes are escaped, so the backslashes added for
			// quotes are not doubled again and the WQL string literal stays intact.
			string query_string = System.String.Format("SELECT * FROM Win32_PerfRawData_Tcpip_NetworkInterface WHERE Name = '{0}'", ifPerfName.Replace("\\", "\\\\").Replace("'", "\\'"));
			Trace.WriteLine(System.String.Format("Initing {0} using {1}", instanceName, query_string));
			try
			{
				ManagementObjectSearcher query = new ManagementObjectSearcher(query_string);
				foreach (ManagementObject perfDataO in query.Get())
				{
					Trace.WriteLine(System.String.Format("{0} --> {1}", instanceName, perfDataO["Name"].ToString()));
					// If several instances match, the last one wins; if none match, no baseline is
					// stored here.
					lastPerfMgmtObj = perfDataO;
					perfPath = perfDataO.Path;
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(System.String.Format("Exception in Initialize: {0}", ex.Message));
			}
		}

		internal void IntervalStats(uint msecs)
		{
			ulong outB;
			ulong lastOutB;
			ManagementObject	perfMgmtObj = new ManagementObject(perfPath);

			try
			{
				perfMgmtObj.Get();

				outB = (UInt64)perfMgmtObj["BytesTotalPersec"];
				lastOutB = (UInt64)lastPerfMgmtObj["BytesTotalPersec"];
				outB = Delta(outB, lastOutB);

				// A byte difference divided by milliseconds gives bytes per ms, which equals
				// thousands of bytes per second, the KB/s that is printed.
				ulong tRate = outB / msecs;
				tRatePerf.Enter(tRate);

				// The received and sent counters are read as UInt32 first and, if WMI returns them
				// wider, as UInt64.
				try
				{
					outB = (UInt32)perfMgmtObj["BytesReceivedPersec"];
					lastOutB = (UInt32)lastPerfMgmtObj["BytesReceivedPersec"];
				}
				catch (InvalidCastException)
				{
					outB = (UInt64)perfMgmtObj["BytesReceivedPersec"];
					lastOutB = (UInt64)lastPerfMgmtObj["BytesReceivedPersec"];
				}
				outB = Delta(outB, lastOutB);

				ulong rRate = outB / msecs;
				rRatePerf.Enter(rRate);

				try
				{
					outB = (UInt32)perfMgmtObj["BytesSentPersec"];
					lastOutB = (UInt32)lastPerfMgmtObj["BytesSentPersec"];
				}
				catch (InvalidCastException)
				{
					outB = (UInt64)perfMgmtObj["BytesSentPersec"];
					lastOutB = (UInt64)lastPerfMgmtObj["BytesSentPersec"];
				}
				outB = Delta(outB, lastOutB);

				ulong wRate = outB / msecs;
				wRatePerf.Enter(wRate);

				// Reached only when all three reads succeed; after a failure the next sample is
				// compared against the older baseline.
				lastPerfMgmtObj = perfMgmtObj;
			}
			catch (Exception ex)
			{
				Trace.WriteLine(System.String.Format("IntervalStats exception on {0} with: {1}", perfPath, ex.Message));
			}
		}

		/// <summary>
		/// Avg divides each rate's Interval by iterations, the number of samples per report.
		/// </summary>
		internal void PrintStats(uint iterations, uint intervalWaitMsecs)
		{
			// output a nicer output for analysis
			OutputLine("{0,-30}  Avg: RRate = {1, 6} KB/s  WRate = {2, 6} KB/s  TRate = {3, 6} KB/s",
				instanceName,
				rRatePerf.Interval / iterations,
                wRatePerf.Interval / iterations,
                tRatePerf.Interval / iterations);
			OutputLine("{0,-30}  Min: RRate = {1, 6} KB/s  WRate = {2, 6} KB/s  TRate = {3, 6} KB/s",
				instanceName,
				rRatePerf.Minimum,
				wRatePerf.Minimum,
				tRatePerf.Minimum);
			OutputLine("{0,-30}  Max: RRate = {1, 6} KB/s  WRate = {2, 6} KB/s  TRate = {3, 6} KB/s",
				instanceName,
				rRatePerf.Maximum,
				wRatePerf.Maximum,
				tRatePerf.Maximum);

			// Reset so that each report covers only the samples taken since the previous print.
			this.ResetStats();
		}
	}
}
