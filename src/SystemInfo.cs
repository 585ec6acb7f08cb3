/*
 * Tracks one numeric WMI property of one instance. Initialize reads a baseline value. Each
 * IntervalStats call reads the property again, turns the reading into a sample and enters it into
 * a PerfStat. PrintStats then reports the minimum, maximum and average of those samples and resets
 * them. The path and property setters must run before Initialize, since every read uses them. Read
 * exceptions are only traced, so that read enters no sample.
 */
using System;
using System.Management;
using System.Diagnostics;

namespace PerfStatus
{
    /// <summary>
    /// One WMI property of one instance
    /// </summary>
    public class SystemInfo : BaseType
    {
        private ManagementPath  systemPath;
        private string          propertyName;

        private ValueStyle      style = ValueStyle.Unknown;
        private ValueType       type = ValueType.Absolute;
        private ValueConversion conversion = ValueConversion.None;
        private uint            conversionFactor = 1;

        /// <summary>
        /// The previous reading, which is the base for Delta and PerSec samples. It is not updated
        /// when a read fails, so the next delta spans the missed period.
        /// </summary>
        private ulong    lastValue;
        private PerfStat valuePerf;

        private string instanceName = "Unknown";

        public SystemInfo(string name)
        {
            instanceName = name;

            valuePerf = new PerfStat();
        }

        public void SetSystemPath(ManagementPath path)
        {
            systemPath = path;
        }

        public void SetPropertyName(string name)
        {
            propertyName = name;
        }

        public void SetStyle(ValueStyle valueStyle)
        {
            style = valueStyle;
        }

        public void SetType(ValueType valueType)
        {
            type = valueType;
        }

        public void SetConversion(ValueConversion valueConversion, uint factor)
        {
            conversion = valueConversion;
            conversionFactor = factor;
        }

        internal void Initialize()
        {
            ManagementObject  systemMgmtObj = new ManagementObject(systemPath);
            try
            {
                systemMgmtObj.Get();
                lastValue = GetUInt64FromObject(systemMgmtObj, propertyName);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(System.String.Format("SystemInfo Initialize exception on {0} with: {1}", systemPath.ToString(), ex.Message));
            }
        }

        internal void IntervalStats(uint msecs)
        {
            ManagementObject  systemMgmtObj = new ManagementObject(systemPath);
            try
            {
                systemMgmtObj.Get();

                ulong value = GetUInt64FromObject(systemMgmtObj, propertyName);
                ulong sample = value;
                // Absolute keeps the reading as it is. For PerSec, multiplying before dividing
                // keeps precision: a Delta of 6000 with msecs 2000 gives 6000*1000/2000 = 3000.
                if (type == ValueType.Delta)
                    sample = Delta(value, lastValue);
                else if (type == ValueType.PerSec)
                    sample = Delta(value, lastValue) * 1000 / msecs;

                // Conversion runs after the rate. Divide truncates, so 3000 with factor 1024 gives
                // 2.
                if (conversion == ValueConversion.Multiply)
                    sample *= conversionFactor;
                else if (conversion == ValueConversion.Divide)
                    sample /= conversionFactor;

                valuePerf.Enter(sample);
                lastValue = value;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(System.String.Format("SystemInfo-IntervalStats exception on {0} with: {1}", systemPath.ToString(), ex.Message));
            }
        }

        internal void PrintStats(uint iterations, uint intervalWaitMsecs)
        {
            ulong minimum = valuePerf.Minimum;
            ulong maximum = valuePerf.Maximum;
            // The average is the summed samples over the caller's iteration count, which must not
            // be zero.
            ulong average = valuePerf.Interval / iterations;
            string unit = "";

            // Most styles only pick a unit suffix. Unknown, or any style not listed here, prints
            // no unit.
            switch (style)
            {
                case ValueStyle.Percent:
                    unit = " %";
                    break;
                case ValueStyle.KB:
                    unit = " KB";
                    break;
                case ValueStyle.MB:
                    unit = " MB";
                    break;
                case ValueStyle.Unitps:
                    unit = " /s";
                    break;
                case ValueStyle.KBps:
                    unit = " KB/s";
                    break;
                case ValueStyle.MBps:
                    unit = " MB/s";
                    break;
                // Only this style rescales the figures. With intervalWaitMsecs 5000, an average of
                // 30 per sample becomes 30*1000/5000 = 6 /s.
                case ValueStyle.DeltaCountps:
                    // counts per sample, turned into per second
                    minimum = minimum * 1000 / intervalWaitMsecs;
                    maximum = maximum * 1000 / intervalWaitMsecs;
                    average = average * 1000 / intervalWaitMsecs;
                    unit = " /s";
                    break;
            }

            // The name is left-aligned in 30 columns and each number is right-aligned in 6, with
            // argument 4 repeating the unit after each number.
            OutputLine("{0,-30}  Min = {1, 6}{4}  Max = {2, 6}{4}  Avg = {3, 6}{4}",
                instanceName, minimum, maximum, average, unit);

            valuePerf.Reset();
        }
    }
}
