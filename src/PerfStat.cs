using System;

namespace PerfStatus
{
    /// <summary>
    /// The statistics of one value over one report period
    /// </summary>
    public class PerfStat
    {
        private ulong interval;
        private ulong minimum;
        private ulong maximum;
        private bool  entered;

        public PerfStat()
        {
        }

        public void Reset()
        {
            interval = 0;
            minimum = 0;
            maximum = 0;
            entered = false;
        }

        public void Enter(ulong value)
        {
            interval += value;
            if (!entered || value < minimum)
                minimum = value;
            if (!entered || value > maximum)
                maximum = value;
            entered = true;
        }

        // The sum of the samples since the last Reset
        public ulong Interval
        {
            get { return interval; }
        }

        public ulong Minimum
        {
            get { return minimum; }
        }

        public ulong Maximum
        {
            get { return maximum; }
        }
    }
}
