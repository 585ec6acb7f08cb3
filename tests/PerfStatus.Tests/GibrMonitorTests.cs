/*
 * Drives a GibrMonitor through one report period with MonitorReport. The first repository text,
 * sample 0, is the baseline read by Initialize and InitializeList, and ten more are fed as 100 ms
 * samples. The test then matches the printed per-port rates and buffer-pool figures. A second test
 * checks that Initialize refuses a 5 ms report time.
 */
using System;
using System.Linq;
using Xunit;

namespace PerfStatus.Tests
{
    public class GibrMonitorTests
    {
        /// <summary>
        /// Counters here are cumulative: ReadDataKb 55·n·(n+1) rises by 110·n KB from sample n−1 to
        /// n, which over 100 ms is 1100·n KB/s (1100 at n=1, 11000 at n=10, average 6050), while
        /// WriteDataKb rises 250 KB a sample, 2500 KB/s.
        /// </summary>
        private static string Repository(int sample)
        {
            return $@"GV_gibrPortInfo.InstanceName=""port0""
    InstanceName string port0
    IscsiClients uint32 {sample}
    Description string
    PortPerf.ReadDataKb uint64 {55 * sample * (sample + 1)}
    PortPerf.WriteDataKb uint64 {250 * sample}
GV_gibrBufferInfo.InstanceName=""pool64""
    BufferSize uint32 64
    BufferAlloc uint32 512
    BufferLimit uint32 1024
    BufferInUse uint32 {10 * sample}
    BufferMaxInUse uint32 100
";
        }

        [Fact]
        public void ReportsPortsAndBufferPools()
        {
            // 1 s report: 10 samples of 100 ms; sample i reads i * 110 KB and writes 250 KB;
            // the port's Description is NULL
            MonitorReport.UseRepository(Repository(0));
            GibrMonitor monitor = new GibrMonitor(1000);
            Assert.True(monitor.Initialize());

            string report = MonitorReport.Run(monitor, 100, Enumerable.Range(1, 10).Select(Repository).ToArray());

            // IscsiClients and BufferInUse are levels, not counters: clients 1..10 average 5.5 and
            // are printed as 5, and in-use 10..100 gives Min 10, Max 100, Avg 55.
            Assert.Matches(@"port0\s+Avg: RRate =\s+6050 KB/s  WRate =\s+2500 KB/s  nClients =\s+5", report);
            Assert.Matches(@"port0\s+Min: RRate =\s+1100 KB/s  WRate =\s+2500 KB/s  nClients =\s+1", report);
            Assert.Matches(@"port0\s+Max: RRate =\s+11000 KB/s  WRate =\s+2500 KB/s  nClients =\s+10", report);
            Assert.Matches(@"Gibr Buffers: 64KB\s+Bufs Allocated: Min =\s+10  Max =\s+100  Avg =\s+55", report);
            Assert.Matches(@"Gibr Buffers: 64KB\s+Absolute Max:   Min =\s+100  Max =\s+100", report);
        }

        [Fact]
        public void RefusesAReportTimeTooShortToSample()
        {
            Assert.False(new GibrMonitor(5).Initialize());
        }
    }
}
