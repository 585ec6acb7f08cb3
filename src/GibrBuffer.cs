/*
 * Tracks one pool of buffers exposed as a WMI object. Initialize reads the pool's allocation and
 * limit. Each IntervalStats call re-reads the object at the stored path and records BufferInUse
 * and BufferMaxInUse into two PerfStat accumulators. PrintStats writes a two-line summary and
 * clears them for the next report. SetBufferPath has to be called before Initialize or
 * IntervalStats, since both open the object from that path.
 */
using System;
using System.Management;
using System.Diagnostics;

namespace PerfStatus
{
    public class GibrBuffer : BaseType
    {
        private PerfStat buffersInUse;
        private PerfStat buffersMaxInUse;

        private ulong bufferAllocated;
        private ulong bufferLimit;

        private ManagementPath  bufferPath;

        private string instanceName = "Unknown";

        public GibrBuffer(string name)
        {
            instanceName = name;

            buffersInUse = new PerfStat();
            buffersMaxInUse = new PerfStat();

            this.ResetStats();
        }

        public void SetBufferPath(ManagementPath gibrBufferPath)
        {
            bufferPath = gibrBufferPath;
        }

        private void ResetStats()
        {
            buffersInUse.Reset();
            buffersMaxInUse.Reset();
        }

        internal void Initialize()
        {
            ManagementObject  bufferMgmtObj = new ManagementObject(bufferPath);
            try
            {
                bufferMgmtObj.Get();
                // Both values are cast straight to uint, so a missing property or a different
                // numeric type throws. The error is traced below and leaves the fields unchanged.
                bufferAllocated = (uint)bufferMgmtObj["BufferAlloc"];
                bufferLimit = (uint)bufferMgmtObj["BufferLimit"];
            }
            catch (Exception ex)
            {
                Trace.WriteLine(System.String.Format("GibrBuffer Initialize exception on {0} with: {1}", bufferPath.ToString(), ex.Message));
            }
        }

        internal void IntervalStats(uint msecs)
        {
            uint tmpVal;
            ManagementObject  bufferMgmtObj = new ManagementObject(bufferPath);

            try
            {
                // Get refreshes the object, so the values read below are current for this sample.
                bufferMgmtObj.Get();

                tmpVal = (uint)bufferMgmtObj["BufferInUse"];
                buffersInUse.Enter(tmpVal);

                // If the BufferInUse read throws, this line is skipped as well, so both stats miss
                // the same sample.
                tmpVal = (uint)bufferMgmtObj["BufferMaxInUse"];
                buffersMaxInUse.Enter(tmpVal);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(System.String.Format("GibrPort-IntervalStats exception on {0} with: {1}", bufferPath.ToString(), ex.Message));
            }
        }

        /// <summary>
        /// Avg divides the in-use Interval by iterations, the number of samples taken in one
        /// report.
        /// </summary>
        internal void PrintStats(uint iterations, uint intervalWaitMsecs)
        {
            // output a nicer output for analysis
            Output.WriteLine("{0,-30}  Bufs Allocated: Min = {1, 6}  Max = {2, 6}  Avg = {3, 6}",
                instanceName, buffersInUse.Minimum, buffersInUse.Maximum, buffersInUse.Interval / iterations);
            Output.WriteLine("{0,-30}  Absolute Max:   Min = {1, 6}  Max = {2, 6}",
                instanceName, buffersMaxInUse.Minimum, buffersMaxInUse.Maximum);

            // Clearing here makes each printed report cover only the samples taken since the
            // previous one.
            this.ResetStats();
        }
    }
}
