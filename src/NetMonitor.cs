/*
 * Finds the machine's connected network adapters and its TCP counters through root\cimv2, wraps
 * them as NetAdapter and SystemInfo objects, and drives them through the BaseMonitor hooks.
 * Initialize must run before DumpStats. It fixes the sample interval and iteration count, then
 * matches IP-configured adapter settings to adapters that have a connection name by MAC address.
 * It also adds three TCP connection items for each TCP counter instance. The monitor thread then
 * samples adapters before TCP items on each interval and prints them in the same order once per
 * report.
 */
using System;
using System.Management;
using System.Diagnostics;
using System.Collections.Generic;

namespace PerfStatus
{
    /// <summary>
    /// Extension used to collect adapter configurations without repeats.
    /// </summary>
    internal static class ListExtensions
    {
        /// <summary>
        /// Two entries count as the same adapter when their MacAddress strings match, and the first
        /// one seen is kept. A missing MacAddress throws from ToString, and the caller's catch then
        /// skips that adapter.
        /// </summary>
        public static void AddUnique(this List<ManagementObject> list, ManagementObject mo)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i]["MacAddress"].ToString() == mo["MacAddress"].ToString())
                {
                    return;
                }
            }

            list.Add(mo);
        }
    }

    public class NetMonitor : BaseMonitor
    {
        List<NetAdapter> netAdaptersList;
        List<SystemInfo> tcpInfoList;

        public NetMonitor(uint reportMsecs)
        {
            netAdaptersList = new List<NetAdapter>();
            tcpInfoList = new List<SystemInfo>();
            reportTimeMsecs = reportMsecs;
        }

        /// <summary>
        /// The default report time is 60000 ms; with the default 20000 ms sample interval that
        /// gives 3 samples per report.
        /// </summary>
        public NetMonitor()
            : this(60000)
        {
        }

        public bool Initialize()
        {
            List<ManagementObject> theInterfaces = new List<ManagementObject>();

            // Unlike GibrMonitor, the sample interval keeps its field default of 20000 ms, so any
            // report time up to 20000 ms is refused.
            if (reportTimeMsecs <= intervalWaitMsecs)
            {
                // If you can see this (using DbgView to output) then there is a problem somewhere.
                Trace.WriteLine(System.String.Format("NetMonitor: report time is shorter than the update time"));
                return false;
            }
            else if ((reportTimeMsecs / intervalWaitMsecs) * intervalWaitMsecs != reportTimeMsecs)
            {
                // the report time is not divisible by the interval time the interval time needs to be a modified
                intervalWaitMsecs = reportTimeMsecs / (reportTimeMsecs / intervalWaitMsecs);
            }
            // Example: for a 50000 ms report, 50000 / 20000 = 2 and 2 * 20000 = 40000 differs, so
            // the interval becomes 25000 ms and iterations becomes 2.
            iterations = reportTimeMsecs / intervalWaitMsecs;

            ManagementScope scope = new ManagementScope(@"\\.\root\cimv2");

            // Build the query, Select * from Win32_NetworkAdapterConfiguration 
            ObjectQuery query = new ObjectQuery("SELECT * FROM Win32_NetworkAdapterConfiguration");

            try
            {
                ManagementObjectSearcher theConfigQuery = new ManagementObjectSearcher(scope, query);
                foreach (ManagementObject setting in theConfigQuery.Get()) {
                    try
                    {
                        // Configurations without an IPAddress array throw here on ipaddr[0] and
                        // are skipped by the empty catch, so only adapters with at least one
                        // address reach theInterfaces.
                        string[] ipaddr = (string[])setting["IPAddress"];
                        Trace.WriteLine(System.String.Format("*** Nic Name = {0}", ipaddr[0]));
                        theInterfaces.AddUnique(setting);
                    }
                    catch (Exception)
                    {
                        // there are some adapters that may not have an IP address
                    }
                }

                // Now get the queries for each of the adapters
                ObjectQuery inq = new ObjectQuery(System.String.Format("SELECT * FROM Win32_NetworkAdapter"));
                ManagementObjectSearcher theAdapterInfoQuery = new ManagementObjectSearcher(scope, inq);
                try
                {
                    foreach (ManagementObject downobject in theAdapterInfoQuery.Get())
                    {
                        // Only adapters that have a connection name are compared with the
                        // collected configurations.
                        if (downobject["NetConnectionID"] != null) // This will weed out the ones without a connection, and thus without an ID.Get
                        {
                            foreach (ManagementObject upobject in theInterfaces)
                            {
                                string downAdapterName = downobject["NetConnectionID"].ToString();

                                if (downAdapterName != null && downobject["MacAddress"] != null)
                                {
                                    // A MAC match pairs the adapter with its configuration: the
                                    // connection name names the NetAdapter, and the
                                    // configuration's Description becomes the name looked up in
                                    // the counters. Because theInterfaces holds one entry per MAC,
                                    // each adapter is added at most once.
                                    if (upobject["MacAddress"].ToString() == downobject["MacAddress"].ToString())
                                    {
                                        Trace.WriteLine(System.String.Format("Adapter is '{0}'", downAdapterName));

                                        NetAdapter newAdapter = new NetAdapter(downAdapterName);
                                        netAdaptersList.Add(newAdapter);

                                        newAdapter.SetIfaceName(upobject["Description"].ToString());
                                        newAdapter.SetAdapterPath(downobject.Path);
                                        newAdapter.SetConfigPath(upobject.Path);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure here ends adapter matching but keeps the adapters already added.
                    Trace.WriteLine(System.String.Format("Can't get Adapter info: {0}", ex.Message));
                }

                // Now get the queries for each of the adapters
                query = new ObjectQuery(System.String.Format("SELECT * FROM Win32_PerfFormattedData_Tcpip_NetworkInterface"));
                ManagementObjectSearcher thePerfQuery = new ManagementObjectSearcher(scope, query);
                // This loop only traces the formatted counter instance names and paths for
                // diagnosis; nothing is stored.
                foreach (ManagementObject setting in thePerfQuery.Get())
                {
                    try
                    {
                        Trace.WriteLine(System.String.Format("*** Nic Name = {0}", setting["Name"].ToString()));
                        Trace.WriteLine(System.String.Format("    Path = {0}", setting.Path.ToString()));
                    }
                    catch (Exception)
                    {
                    }
                }

            }
            catch (Exception ex)
            {
                // Catches failures of the configuration and counter queries; the TCP section below
                // still runs.
                Trace.WriteLine(System.String.Format("Exception: {0}", ex.Message));
            }

            // This gets the TCPIP information
            // On Server 2013 it can return either objects now??
            try
            {
                ManagementObjectCollection instances = null;
                ManagementObjectSearcher theTCPQuery = new ManagementObjectSearcher(@"SELECT * FROM Win32_PerfRawData_Tcpip_TCP");
                instances = theTCPQuery.Get();
                try
                {
                    // Reading Count forces the query to run. If this throws ManagementException,
                    // the TCPv4 class is queried instead.
                    int instanceCount = instances.Count;
                }
                catch (ManagementException)
                {
                    // Will fall into here for 2013 Server etc yuk yuk
                    ManagementObjectSearcher theTCPQuery4 = new ManagementObjectSearcher(@"SELECT * FROM Win32_PerfRawData_Tcpip_TCPv4");
                    instances = theTCPQuery4.Get();
                }

                // Each counter instance yields three items: established connections as an absolute
                // value, and passive and active connection counts as deltas in the DeltaCountps
                // style.
                foreach (ManagementObject perfDataO in instances)
                {
                    SystemInfo newTCPObj;
                    newTCPObj = new SystemInfo("TCP Current Connections");
                    newTCPObj.SetSystemPath(perfDataO.Path);
                    tcpInfoList.Add(newTCPObj);
                    newTCPObj.SetPropertyName("ConnectionsEstablished");
                    newTCPObj.SetStyle(ValueStyle.Unit);
                    newTCPObj.SetType(ValueType.Absolute);

                    newTCPObj = new SystemInfo("TCP New In Connections");
                    newTCPObj.SetSystemPath(perfDataO.Path);
                    tcpInfoList.Add(newTCPObj);
                    newTCPObj.SetPropertyName("ConnectionsPassive");
                    newTCPObj.SetStyle(ValueStyle.DeltaCountps);
                    newTCPObj.SetType(ValueType.Delta);

                    newTCPObj = new SystemInfo("TCP New Out Connections");
                    newTCPObj.SetSystemPath(perfDataO.Path);
                    tcpInfoList.Add(newTCPObj);
                    newTCPObj.SetPropertyName("ConnectionsActive");
                    newTCPObj.SetStyle(ValueStyle.DeltaCountps);
                    newTCPObj.SetType(ValueType.Delta);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(System.String.Format("TCP WMI exception: {0}", ex.Message));
            }

            // Succeeds when any adapter or TCP item was found, so TCP counters alone are enough to
            // start monitoring.
            return ((netAdaptersList.Count + tcpInfoList.Count) > 0 ? true : false);
        }

        /// <summary>
        /// Runs from DumpStats on the caller's thread before sampling begins; NetAdapter.Initialize
        /// traces its own errors instead of throwing.
        /// </summary>
        protected override void InitializeList()
        {
            for (int i = 0; i < netAdaptersList.Count; i++)
            {
                netAdaptersList[i].Initialize();
            }

            for (int i = 0; i < tcpInfoList.Count; i++)
            {
                tcpInfoList[i].Initialize();
            }
        }

        /// <summary>
        /// msecs is the report time divided by iterations, which is 20000 with the defaults.
        /// Adapters divide their byte deltas by it.
        /// </summary>
        protected override void IntervalStatsList(uint msecs)
        {
            for (int i = 0; i < netAdaptersList.Count; i++)
            {
                netAdaptersList[i].IntervalStats(msecs);
            }

            for (int i = 0; i < tcpInfoList.Count; i++)
            {
                tcpInfoList[i].IntervalStats(msecs);
            }
        }

        /// <summary>
        /// Called while the monitor thread holds the shared output semaphore.
        /// </summary>
        protected override void PrintStatsList()
        {
            for (int i = 0; i < netAdaptersList.Count; i++)
            {
                netAdaptersList[i].PrintStats(iterations, intervalWaitMsecs);
            }

            for (int i = 0; i < tcpInfoList.Count; i++)
            {
                tcpInfoList[i].PrintStats(iterations, intervalWaitMsecs);
            }
        }
    }
}
