/*
 * Discovers the ports and buffer pools published under root\wmi, wraps each in a GibrPort or
 * GibrBuffer, and drives them through the three BaseMonitor hooks. Initialize must run before
 * DumpStats. It fixes the sample interval and iteration count from the report time and fills both
 * lists, returning false when the timing is unusable or nothing was found. The monitor thread then
 * calls IntervalStatsList once per sample and PrintStatsList once per report, with ports handled
 * before buffers each time.
 */
using System;
using System.Management;
using System.Diagnostics;
using System.Collections.Generic;

namespace PerfStatus
{
    public class GibrMonitor : BaseMonitor
    {
        List<GibrPort> gibrPortsList;
        List<GibrBuffer> gibrBufferList;

        public GibrMonitor(uint reportMsecs)
        {
            reportTimeMsecs = reportMsecs;
            gibrPortsList = new List<GibrPort>();
            gibrBufferList = new List<GibrBuffer>();
        }
       
        public bool Initialize()
        {
            // The sample interval is a tenth of the report time, so a report time under 10 ms
            // yields zero and is refused below.
            intervalWaitMsecs = reportTimeMsecs / 10;
            if (intervalWaitMsecs == 0 || reportTimeMsecs <= intervalWaitMsecs)
            {
                // If you can see this (using DbgView to output) then there is a problem somewhere.
                Trace.WriteLine(System.String.Format("GibrMonitor: report time is shorter than the update time"));
                return false;
            }
            else if ((reportTimeMsecs / intervalWaitMsecs) * intervalWaitMsecs != reportTimeMsecs)
            {
                // the report time is not divisible by the interval time the interval time needs to be a modified
                intervalWaitMsecs = reportTimeMsecs / (reportTimeMsecs / intervalWaitMsecs);
            }
            // Example: a 60000 ms report gives 6000 ms samples and 10 iterations. A 95 ms report
            // gives 9 ms samples and 95 / 9 = 10 iterations, and the thread still spreads its
            // waits over the whole 95 ms.
            iterations = reportTimeMsecs / intervalWaitMsecs;
      
            // This is gibrPortInfo
            try
            {
                ManagementClass  gibrPortMC;
                // Each instance of this class is treated as one port.
                gibrPortMC = new ManagementClass(@"\\.\root\wmi:GV_gibrPortInfo");

                foreach (ManagementObject gibrObj in gibrPortMC.GetInstances())
                {
                    Trace.WriteLine(System.String.Format("++++++++++++ Name {0}", gibrObj["InstanceName"].ToString()));
                    string instance_name = (string)gibrObj["InstanceName"];

                    Trace.WriteLine(System.String.Format("Property usage for PortPerf: {0}", gibrObj["PortPerf"]));
                    // Every property is traced for diagnosis. Only the presence of a property
                    // named PortPerf decides whether the instance becomes a monitored port, which
                    // is keyed by the instance's WMI path.
                    foreach (PropertyData prop in gibrObj.Properties)
                    {
                        Trace.WriteLine(System.String.Format("             Name {0} = {1} / {2}", prop.Name, prop.Value, prop.Type.ToString()));
                        if (prop.Name == "PortPerf")
                        {
                            GibrPort newGibrPort = new GibrPort();
                            newGibrPort.SetName(instance_name);
                            newGibrPort.SetPortPath(gibrObj.Path);
                            gibrPortsList.Add(newGibrPort);
                        }

                        // This branch only writes the nested client array and each client's
                        // ClientPerf values to the trace; nothing from it is monitored.
                        if (prop.Name == "XXXClientInfo")
                        {
                            Trace.WriteLine("CLIENTINFO found");
                            Trace.WriteLine(System.String.Format("prop.Type: {0}", prop.Type));

                            foreach (QualifierData qu in prop.Qualifiers)
                            {
                                Trace.WriteLine("   " + qu.Name);
                            }
                            Trace.WriteLine(System.String.Format("ClientInfo[] prop.Value type is {0}", prop.Value.GetType().ToString()));

                            // The cast expects the property to hold an embedded-object array. Any
                            // other shape throws and ends port discovery through the outer catch.
                            ManagementBaseObject[] clientInfoList = (ManagementBaseObject[])prop.Value;
                            Trace.WriteLine(System.String.Format("ClientInfoList - Size is {0}", clientInfoList.Length));
                            foreach (ManagementBaseObject clientInfo in clientInfoList)
                            {
                                Trace.WriteLine("  Client Properties");
                                Trace.WriteLine(System.String.Format("    ID: {0} - Name {1}", clientInfo["InitiatorId"], clientInfo["ClientName"]));
                                foreach (PropertyData subprop in ((ManagementBaseObject)clientInfo["ClientPerf"]).Properties)
                                {
                                    Trace.WriteLine(System.String.Format("    - ClientPerf: {0} -- {1}", subprop.Name, subprop.Value));
                                }
                            }
                        }
                    }
                }
                Trace.WriteLine("------------------------------------------------------");

            }
            catch (Exception ex)
            {
                // A failure here stops adding further ports but keeps those already added, and
                // buffer discovery below still runs.
                Trace.WriteLine(System.String.Format("Gibr Port exception: {0}", ex.Message));
            }

            // This is gibrBufferInfo
            try
            {
                ManagementClass gibrBufferMC = new ManagementClass(@"\\.\root\wmi:GV_gibrBufferInfo");

                foreach (ManagementObject gibrBufferObj in gibrBufferMC.GetInstances())
                {
                    // BufferSize becomes the pool's label, e.g. a size of 64 names it "Gibr
                    // Buffers: 64KB".
                    uint bufferSize = (uint)gibrBufferObj["BufferSize"];

                    GibrBuffer gibrBuffer = new GibrBuffer("Gibr Buffers: " + bufferSize + "KB");
                    gibrBuffer.SetBufferPath(gibrBufferObj.Path);
                    gibrBufferList.Add(gibrBuffer);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(System.String.Format("Gibr Buffer exception: {0}", ex.Message));
            }

            // Succeeds when at least one port or buffer pool was found.
            return ((gibrPortsList.Count + gibrBufferList.Count) > 0 ? true : false);
        }

        /// <summary>
        /// Runs on the caller's thread from DumpStats before the monitor thread starts.
        /// GibrPort.Initialize catches nothing, so a failing port propagates out of here.
        /// </summary>
        protected override void InitializeList()
        {
            for (int i = 0; i < gibrPortsList.Count; i++)
            {
                gibrPortsList[i].Initialize();
            }

            for (int i = 0; i < gibrBufferList.Count; i++)
            {
                gibrBufferList[i].Initialize();
            }
        }

        /// <summary>
        /// msecs is the report time divided by iterations, e.g. 6000 for a 60000 ms report.
        /// </summary>
        protected override void IntervalStatsList(uint msecs)
        {
            for (int i = 0; i < gibrPortsList.Count; i++)
            {
                gibrPortsList[i].IntervalStats(msecs);
            }

            for (int i = 0; i < gibrBufferList.Count; i++)
            {
                gibrBufferList[i].IntervalStats(msecs);
            }
        }

        /// <summary>
        /// Runs while the monitor thread holds the shared output semaphore, so lines from other
        /// monitors do not interleave with these.
        /// </summary>
        protected override void PrintStatsList()
        {
            for (int i = 0; i < gibrPortsList.Count; i++)
            {
                gibrPortsList[i].PrintStats(iterations, intervalWaitMsecs);
            }

            for (int i = 0; i < gibrBufferList.Count; i++)
            {
                gibrBufferList[i].PrintStats(iterations, intervalWaitMsecs);
            }
        }
    }
}
