/*
 * Runs a SystemMonitor over a 1 s report made of ten 100 ms samples. The formatted values are
 * checked as levels, and the raw context-switch and system-call counters are checked as per-second
 * rates. The process entries include the counts of the FmfChannelHost process, reported under its
 * name without the #1 suffix.
 */
using System;
using System.Linq;
using Xunit;

namespace PerfStatus.Tests
{
    public class SystemMonitorTests
    {
        private static string Repository(ulong cpu, ulong contextSwitches, ulong systemCalls)
        {
            // Paths ending in =@ are single-instance classes. VirtualBytes 209715200 is 200 ×
            // 1048576 and is reported as 200 MB. The Idle process entry carries only VirtualBytes.
            return $@"Win32_PerfFormattedData_PerfOS_Processor.Name=""_Total""
    Name string _Total
    PercentProcessorTime uint64 {cpu}
Win32_PerfFormattedData_PerfOS_Memory=@
    AvailableMBytes uint64 2048
Win32_PerfFormattedData_PerfOS_System=@
    Threads uint32 900
    Processes uint32 80
Win32_PerfRawData_PerfOS_System=@
    ContextSwitchesPersec uint32 {contextSwitches}
    SystemCallsPersec uint32 {systemCalls}
Win32_PerfFormattedData_PerfProc_Process.Name=""Idle""
    Name string Idle
    VirtualBytes uint64 0
Win32_PerfFormattedData_PerfProc_Process.Name=""FmfChannelHost#1""
    Name string FmfChannelHost#1
    HandleCount uint32 300
    ThreadCount uint32 20
    VirtualBytes uint64 209715200
";
        }

        [Fact]
        public void ReportsEachValueOverOnePeriod()
        {
            // 1 s report: 10 samples of 100 ms. Cpu goes 10..100; the context switches wrap past 2^32
            // in the first sample (4294967000 -> 200: 496 switches); 100 system calls a sample.
            MonitorReport.UseRepository(Repository(0, 4294967000, 1000));
            SystemMonitor monitor = new SystemMonitor(1000);
            Assert.True(monitor.Initialize());

            // Cpu goes 10, 20, …, 100, giving Min 10, Max 100, Avg 55. SystemCallsPersec rises 100
            // per 100 ms sample from the 1000 baseline, which is 1000 per second in every sample.
            string report = MonitorReport.Run(monitor, 100,
                Enumerable.Range(1, 10).Select(i => Repository((ulong)(10 * i), 200, (ulong)(1000 + 100 * i))).ToArray());

            Assert.Matches(@"Cpu\s+Min =\s+10 %  Max =\s+100 %  Avg =\s+55 %", report);
            Assert.Matches(@"Memory\s+Min =\s+2048 MB  Max =\s+2048 MB  Avg =\s+2048 MB", report);
            Assert.Matches(@"Total Threads\s+Min =\s+900  Max =\s+900  Avg =\s+900\r?\n", report);
            Assert.Matches(@"Total Processes\s+Min =\s+80  Max =\s+80  Avg =\s+80\r?\n", report);
            // The 496 switches fall within one 100 ms sample, which is 4960 per second. The other
            // nine samples stay at 200 and give 0. Averaged over the ten samples that is 496.
            Assert.Matches(@"Context Switches per Sec\s+Min =\s+0  Max =\s+4960  Avg =\s+496\r?\n", report);
            Assert.Matches(@"System Calls per Sec\s+Min =\s+1000  Max =\s+1000  Avg =\s+1000\r?\n", report);
            Assert.Matches(@"Handles\(FmfChannelHost\)\s+Min =\s+300  Max =\s+300  Avg =\s+300\r?\n", report);
            Assert.Matches(@"Threads\(FmfChannelHost\)\s+Min =\s+20  Max =\s+20  Avg =\s+20\r?\n", report);
            Assert.Matches(@"Virtual Memory\(FmfChannelHost\)\s+Min =\s+200 MB  Max =\s+200 MB  Avg =\s+200 MB", report);
        }
    }
}
