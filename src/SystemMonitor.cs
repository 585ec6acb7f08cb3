/*
 * Samples system-wide and per-process Windows performance counters through WMI so they can be
 * reported on a fixed schedule. Initialize works out the sampling interval and iteration count
 * from the report time. It then queries several WMI performance classes and builds one SystemInfo
 * per watched value, setting its object path, property name, display style, value type and any
 * unit conversion. The three overrides pass each base-class step on to every SystemInfo in list
 * order: setup, per-interval sampling with elapsed milliseconds, and printing with the iteration
 * count and interval.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.ServiceProcess;
using System.Diagnostics;
using System.Threading;

namespace PerfStatus
{
    /// <summary>
    /// SystemMonitor class
    /// Handles the creation of the system level info and print it out
    /// Extends BaseMonitor
    /// </summary>
    public class SystemMonitor : BaseMonitor
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="reportMsecs"></param>
        public SystemMonitor(uint reportMsecs)
        {
            // The list is allocated here rather than in Initialize, so the overrides loop over an
            // empty list instead of a null one if Initialize is never called or finds nothing.
            reportTimeMsecs = reportMsecs;
            systemInfoList = new List<SystemInfo>();
        }

        /// <summary>
        /// Constructor with the default report time
        /// </summary>
        public SystemMonitor() : this(60000u)
        {
        }

        /// <summary>
        /// Sets up the sampling interval and the list of system values to monitor
        /// </summary>
        /// <returns>true if at least one value is monitored</returns>
        public bool Initialize()
        {
            // Sample every one tenth of the report time by default
            intervalWaitMsecs = reportTimeMsecs / 10;
            // Integer division makes the interval 0 for any report time under 10 ms, so monitoring
            // is refused in that case.
            if (intervalWaitMsecs == 0 || reportTimeMsecs <= intervalWaitMsecs)
            {
                Console.WriteLine("SystemMonitor: report time is shorter than the update time");
                return false;
            }
            // If the interval does not divide the report time exactly, it is recomputed from the
            // whole quotient. For example, 65 ms gives 6 ms, 65/6 = 10 and 10*6 = 60 ≠ 65, so the
            // interval becomes 65/10 = 6 and iterations 10. With the default 60000 ms the interval
            // is 6000 ms and iterations is 10.
            if ((reportTimeMsecs / intervalWaitMsecs) * intervalWaitMsecs != reportTimeMsecs)
            {
                intervalWaitMsecs = reportTimeMsecs / (reportTimeMsecs / intervalWaitMsecs);
            }
            iterations = reportTimeMsecs / intervalWaitMsecs;

            // Cpu Monitor
            try
            {
                // Determine average system cpu usage
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                    "SELECT * FROM Win32_PerfFormattedData_PerfOS_Processor");
                // Each WMI query sits in its own try block, so a failing class is only traced and
                // the counters already added are kept.
                foreach (ManagementObject perfDataO in searcher.Get())
                {
                    // Only the aggregate "_Total" instance is kept, so one CPU entry covers all
                    // processors rather than one per core.
                    if ((string)perfDataO["Name"] != "_Total")
                        continue;
                    SystemInfo info = new SystemInfo("Cpu");
                    info.SetSystemPath(perfDataO.Path);
                    info.SetPropertyName("PercentProcessorTime");
                    info.SetStyle(ValueStyle.Percent);
                    info.SetType(ValueType.Absolute);
                    systemInfoList.Add(info);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Processor WMI exception" + e.Message);
            }

            // Available Memory
            try
            {
                // Global
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                    "SELECT * FROM Win32_PerfFormattedData_PerfOS_Memory");
                // One Memory entry is added for each returned instance. AvailableMBytes is already
                // in megabytes, so no conversion is set.
                foreach (ManagementObject perfDataO in searcher.Get())
                {
                    SystemInfo info = new SystemInfo("Memory");
                    info.SetSystemPath(perfDataO.Path);
                    systemInfoList.Add(info);
                    info.SetPropertyName("AvailableMBytes");
                    info.SetStyle(ValueStyle.MB);
                    info.SetType(ValueType.Absolute);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Memory WMI exception" + e.Message);
            }

            // Total Threads
            try
            {
                // Global
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                    "SELECT * FROM Win32_PerfFormattedData_PerfOS_System");
                // Threads and Processes come from the same WMI object, so both entries share its
                // path and differ only in property name.
                foreach (ManagementObject perfDataO in searcher.Get())
                {
                    SystemInfo info = new SystemInfo("Total Threads");
                    info.SetSystemPath(perfDataO.Path);
                    systemInfoList.Add(info);
                    info.SetPropertyName("Threads");
                    info.SetStyle(ValueStyle.Unit);
                    info.SetType(ValueType.Absolute);

                    SystemInfo info2 = new SystemInfo("Total Processes");
                    info2.SetSystemPath(perfDataO.Path);
                    systemInfoList.Add(info2);
                    info2.SetPropertyName("Processes");
                    info2.SetStyle(ValueStyle.Unit);
                    info2.SetType(ValueType.Absolute);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Total Threads WMI exception" + e.Message);
            }

            // System Calls per Second
            try
            {
                // Global
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                    "SELECT * FROM Win32_PerfRawData_PerfOS_System");
                // This query uses the raw data class rather than the formatted one. The two
                // counters are marked PerSec, so SystemInfo is given cumulative counts to turn
                // into rates.
                foreach (ManagementObject perfDataO in searcher.Get())
                {
                    // Context Switches per Sec
                    SystemInfo info = new SystemInfo("Context Switches per Sec");
                    info.SetSystemPath(perfDataO.Path);
                    info.SetPropertyName("ContextSwitchesPersec");
                    info.SetStyle(ValueStyle.Unit);
                    info.SetType(ValueType.PerSec);
                    systemInfoList.Add(info);

                    // System Calls per Sec
                    SystemInfo info2 = new SystemInfo("System Calls per Sec");
                    info2.SetSystemPath(perfDataO.Path);
                    info2.SetPropertyName("SystemCallsPersec");
                    info2.SetStyle(ValueStyle.Unit);
                    info2.SetType(ValueType.PerSec);
                    systemInfoList.Add(info2);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Total Processes WMI exception" + e.Message);
            }

            // Finally additional processes
            string[] processList = {
                "FmfChannelHost",
            };
            // Each name is matched as a case-insensitive prefix of the WMI process instance name.
            // Adding a name to processList adds three more entries for the first matching process.
            foreach (string name in processList)
            {
                try
                {
                    // The process class is queried again for every name in processList. An
                    // exception for one name skips only that name.
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                        "SELECT * FROM Win32_PerfFormattedData_PerfProc_Process");
                    foreach (ManagementObject perfDataO in searcher.Get())
                    {
                        if (!perfDataO["Name"].ToString().StartsWith(name, StringComparison.OrdinalIgnoreCase))
                            continue;

                        // Handle Count
                        SystemInfo info = new SystemInfo($"Handles({name})");
                        info.SetSystemPath(perfDataO.Path);
                        info.SetPropertyName("HandleCount");
                        info.SetStyle(ValueStyle.Unit);
                        info.SetType(ValueType.Absolute);
                        systemInfoList.Add(info);

                        // Threads Count
                        SystemInfo info2 = new SystemInfo($"Threads({name})");
                        info2.SetSystemPath(perfDataO.Path);
                        info2.SetPropertyName("ThreadCount");
                        info2.SetStyle(ValueStyle.Unit);
                        info2.SetType(ValueType.Absolute);
                        systemInfoList.Add(info2);

                        // Virtual Memory  Bytes
                        SystemInfo info3 = new SystemInfo($"Virtual Memory({name})");
                        info3.SetSystemPath(perfDataO.Path);
                        info3.SetPropertyName("VirtualBytes");
                        info3.SetStyle(ValueStyle.MB);
                        // VirtualBytes is reported in bytes. Dividing by 0x100000 (1,048,576)
                        // turns it into megabytes to match the MB style.
                        info3.SetConversion(ValueConversion.Divide, 0x100000);
                        info3.SetType(ValueType.Absolute);
                        systemInfoList.Add(info3);
                        // The break stops at the first matching instance, so several processes
                        // with the same name prefix still produce only one set of three entries.
                        break;
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine($"{name} WMI exception: {e.Message}");
                }
            }
            // The return value reflects only whether any entry was built. A run where every query
            // failed returns false, while partial success returns true.
            return systemInfoList.Count > 0;
        }

        private List<SystemInfo> systemInfoList;

        /// <summary>
        /// Entries are initialized in the order they were added, which is also the order they are
        /// sampled and printed in.
        /// </summary>
        protected override void InitializeList()
        {
            for (int ii = 0; ii < systemInfoList.Count; ii++)
                systemInfoList[ii].Initialize();
        }

        /// <summary>
        /// The elapsed milliseconds are passed unchanged to every entry, so PerSec values can be
        /// turned into rates over the same span.
        /// </summary>
        protected override void IntervalStatsList(uint msecs)
        {
            for (int ii = 0; ii < systemInfoList.Count; ii++)
                systemInfoList[ii].IntervalStats(msecs);
        }

        /// <summary>
        /// The iteration count and interval from Initialize are passed to every entry, so each one
        /// is printed using the same schedule.
        /// </summary>
        protected override void PrintStatsList()
        {
            for (int ii = 0; ii < systemInfoList.Count; ii++)
                systemInfoList[ii].PrintStats(iterations, intervalWaitMsecs);
        }
    }
}
