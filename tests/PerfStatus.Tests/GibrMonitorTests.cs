using System;
using System.Linq;
using Xunit;

namespace PerfStatus.Tests
{
    public class GibrMonitorTests
    {
        private static string Repository(int sample)
        {
            return $@"GV_gibrPortInfo.InstanceName=""port0""
    InstanceName string port0
    IscsiClients uint32 {sample}
    PortPerf.ReadDataKb uint64 {50 * sample * (sample + 1)}
    PortPerf.WriteDataKb uint64 {200 * sample}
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
            // 1 s report: 10 samples of 100 ms; sample i reads i * 100 KB and writes 200 KB
            MonitorReport.UseRepository(Repository(0));
            GibrMonitor monitor = new GibrMonitor(1000);
            Assert.True(monitor.Initialize());

            string report = MonitorReport.Run(monitor, 100, Enumerable.Range(1, 10).Select(Repository).ToArray());

            Assert.Matches(@"port0\s+Avg: RRate =\s+5500 KB/s  WRate =\s+2000 KB/s  nClients =\s+5", report);
            Assert.Matches(@"port0\s+Min: RRate =\s+1000 KB/s  WRate =\s+2000 KB/s  nClients =\s+1", report);
            Assert.Matches(@"port0\s+Max: RRate =\s+10000 KB/s  WRate =\s+2000 KB/s  nClients =\s+10", report);
            Assert.Matches(@"Gibr Buffers: 64KB\s+Bufs Allocated: Min =\s+10  Max =\s+100  Avg =\s+55", report);
            Assert.Matches(@"Gibr Buffers: 64KB\s+Absolute Max:   Min =\s+100  Max =\s+100", report);
        }
    }
}
