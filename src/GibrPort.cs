/*
 * Samples one port's WMI object and turns its cumulative read and write counters into per-second
 * rates. Initialize takes a baseline snapshot. Each IntervalStats call reads a fresh snapshot,
 * records the client count and the read and write rates since the previous snapshot, then makes
 * the fresh snapshot the new baseline. PrintStats prints the average, minimum and maximum for each
 * report and resets the stats.
 */
using System;
using System.Management;
using System.Diagnostics;

namespace PerfStatus
{
	class GibrPort : BaseType
	{
		private ManagementPath	portPath;
		private ManagementPath	portPerfPath;
		private string instanceName = "Unknown";

		/// <summary>
		/// Snapshot from the previous sample; rates are computed from the difference against it.
		/// </summary>
		private ManagementObject	lastPortMgmtObj;

		private PerfStat	nClientsPerf;
		private PerfStat	rRatePerf;
		private PerfStat	wRatePerf;

		public GibrPort()
		{
			nClientsPerf = new PerfStat();
			rRatePerf = new PerfStat();
			wRatePerf = new PerfStat();

			this.ResetStats();
		}

		internal void SetName(string name)
		{
			instanceName = name;
		}

		internal void SetPortPath(ManagementPath name)
		{
			portPath = name;
		}

		internal void SetPortPerfPath(ManagementPath name)
		{
			portPerfPath = name;
		}

		private void ResetStats()
		{
			nClientsPerf.Reset();
			rRatePerf.Reset();
			wRatePerf.Reset();
		}

		internal void Initialize()
		{
			lastPortMgmtObj = new ManagementObject(portPath);
			// Unlike IntervalStats, this catches no exception, so a bad path or unreachable object
			// fails the caller.
			lastPortMgmtObj.Get();
		}

		internal void IntervalStats(uint msecs)
		{
			ManagementBaseObject lastPPerfMgmtObj;

			ManagementObject	portMgmtObj = new ManagementObject(portPath);
			try {
				portMgmtObj.Get();

				ManagementBaseObject	pPerfMgmtObj;

				uint nClients = (uint)portMgmtObj["IscsiClients"];
				nClientsPerf.Enter(nClients);

				pPerfMgmtObj = (ManagementBaseObject)portMgmtObj["PortPerf"];
				lastPPerfMgmtObj = (ManagementBaseObject)lastPortMgmtObj["PortPerf"];

				ulong read = 0;
				ulong lastRead = 0;
				read = (UInt64)pPerfMgmtObj["ReadDataKb"];
    		    lastRead = (UInt64)lastPPerfMgmtObj["ReadDataKb"];
                // Delta allows one wrap of the counter, e.g. last 4294967290 and now 5 gives
                // 4294967296 - 4294967285 = 11 KB.
                read = Delta(read, lastRead);
				// The counters are in KB, so multiplying by 1000 and dividing by the interval in
				// ms gives KB/s: 5000 KB over 20000 ms is 250.
				UInt64 readRate = (read * 1000) / msecs;

				rRatePerf.Enter(readRate);

				ulong write = 0;
				ulong lastWrite = 0;
				write = (UInt64)pPerfMgmtObj["WriteDataKb"];
    		    lastWrite = (UInt64)lastPPerfMgmtObj["WriteDataKb"];
                write = Delta(write, lastWrite);
				UInt64 writeRate = (write * 1000) / msecs;

				wRatePerf.Enter(writeRate);
			}
			catch (Exception ex)
			{
				Trace.WriteLine(System.String.Format("GibrPort-IntervalStats exception on {0} with: {1}", portPath.ToString(), ex.Message));
			}

			// This is set even after a failed read, so the next interval is measured from this
			// snapshot.
			lastPortMgmtObj = portMgmtObj;
		}

		internal void PrintStats(uint iterations, uint intervalWaitMsecs)
		{
			// output a nicer output for analysis
			OutputLine("{0,-30}  Avg: RRate = {1, 6} KB/s  WRate = {2, 6} KB/s  nClients = {3, 2}",
				instanceName,
				rRatePerf.Interval / iterations,
				wRatePerf.Interval / iterations,
				nClientsPerf.Interval / iterations);
			OutputLine("{0,-30}  Min: RRate = {1, 6} KB/s  WRate = {2, 6} KB/s  nClients = {3, 2}",
				instanceName,
				rRatePerf.Minimum,
				wRatePerf.Minimum,
				nClientsPerf.Minimum);
			OutputLine("{0,-30}  Max: RRate = {1, 6} KB/s  WRate = {2, 6} KB/s  nClients = {3, 2}",
				instanceName,
				rRatePerf.Maximum,
				wRatePerf.Maximum,
				nClientsPerf.Maximum);

			this.ResetStats();
		}
	}
}
