/*
 * Runs a NetMonitor over a 40 s report made of two 20 s samples. The test checks that only
 * adapters with an IP address are reported, named by their connection ID. It also checks that the
 * raw byte and TCP counters are turned into per-second rates with min, max and average.
 */
using System;
using Xunit;

namespace PerfStatus.Tests
{
    public class NetMonitorTests
    {
        // Two adapters with an IP address (one of them without counters) and one without an address;
        // TCP only as Win32_PerfRawData_Tcpip_TCPv4
        private static string Repository(ulong received, ulong sent, ulong passive)
        {
            // Adapters are matched by MacAddress to their NetConnectionID; the counter instance
            // name is the Description with parentheses as brackets and # as underscore. Index 3
            // (Team) has an address but no counter instance, and Index 2 (WAN) has no address. The
            // doubled braces give the literal text {Backup}.
            return $@"Win32_NetworkAdapterConfiguration.Index=1
    Description string Intel(R) Ethernet #2
    MacAddress string 00:15:5D:00:00:01
    IPAddress string[] 192.0.2.1
Win32_NetworkAdapterConfiguration.Index=2
    Description string WAN Miniport
    MacAddress string 00:15:5D:00:00:02
Win32_NetworkAdapterConfiguration.Index=3
    Description string Team
    MacAddress string 00:15:5D:00:00:03
    IPAddress string[] 192.0.2.3
Win32_NetworkAdapter.DeviceID=""3""
    NetConnectionID string Team {{Backup}}
    MacAddress string 00:15:5D:00:00:03
Win32_NetworkAdapter.DeviceID=""2""
    NetConnectionID string WAN
    MacAddress string 00:15:5D:00:00:02
Win32_NetworkAdapter.DeviceID=""1""
    NetConnectionID string LAN
    MacAddress string 00:15:5D:00:00:01
Win32_PerfRawData_Tcpip_NetworkInterface.Name=""Intel[R] Ethernet _2""
    Name string Intel[R] Ethernet _2
    BytesTotalPersec uint64 {received + sent}
    BytesReceivedPersec uint32 {received}
    BytesSentPersec uint32 {sent}
Win32_PerfRawData_Tcpip_TCPv4=@
    ConnectionsEstablished uint32 12
    ConnectionsPassive uint32 {passive}
    ConnectionsActive uint32 7
";
        }

        [Fact]
        public void ReportsTheAdapterWithAnAddressAndTcp()
        {
            // 40 s report: 2 samples of 20 s
            MonitorReport.UseRepository(Repository(0, 0, 100));
            NetMonitor monitor = new NetMonitor(40000);
            Assert.True(monitor.Initialize());

            string report = MonitorReport.Run(monitor, 20000,
                Repository(20000000, 10000000, 500),
                Repository(60000000, 10000000, 500));

            // From the 0/0 baseline, the first sample adds 20 MB received and 10 MB sent over 20
            // s, giving 1000 and 500 KB/s (here KB is 1000 bytes). The second adds 40 MB received
            // and nothing sent, giving 2000 and 0. The averages are 1500, 250 and a total of 1750.
            Assert.Matches(@"LAN\s+Avg: RRate =\s+1500 KB/s  WRate =\s+250 KB/s  TRate =\s+1750 KB/s", report);
            Assert.Matches(@"LAN\s+Min: RRate =\s+1000 KB/s  WRate =\s+0 KB/s  TRate =\s+1500 KB/s", report);
            Assert.Matches(@"LAN\s+Max: RRate =\s+2000 KB/s  WRate =\s+500 KB/s  TRate =\s+2000 KB/s", report);
            Assert.Matches(@"Team \{Backup}\s+Max: RRate =\s+0 KB/s  WRate =\s+0 KB/s  TRate =\s+0 KB/s", report);
            Assert.DoesNotContain("WAN", report);
            Assert.Matches(@"TCP Current Connections\s+Min =\s+12  Max =\s+12  Avg =\s+12\r?\n", report);
            // 400 new connections in the first 20 s sample, none in the second
            Assert.Matches(@"TCP New In Connections\s+Min =\s+0 /s  Max =\s+20 /s  Avg =\s+10 /s", report);
            // ConnectionsActive stays at 7 in every text, so new outbound connections are 0 per
            // second throughout; ConnectionsPassive going 100 to 500 over 20 s gives the 20 /s
            // maximum above.
            Assert.Matches(@"TCP New Out Connections\s+Min =\s+0 /s  Max =\s+0 /s  Avg =\s+0 /s", report);
        }
    }
}
