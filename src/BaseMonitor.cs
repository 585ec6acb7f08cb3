using System;
using System.Management;
using System.Threading;

namespace PerfStatus
{
    /// <summary>
    /// Runs a background thread that calls IntervalStatsList iterations times per report period and
    /// then prints with PrintStatsList under the shared output semaphore. A derived class must set
    /// iterations to a nonzero value before DumpStats is called.
    /// </summary>
    public class BaseMonitor
    {
        protected uint      reportTimeMsecs = 60000;
        protected uint      intervalWaitMsecs = 20000;
        protected uint      iterations;
        protected Semaphore outputSemaphore;
        private Thread      statusThread;

        public BaseMonitor()
        {
        }

        public void DumpStats()
        {
            // All monitors share one semaphore, so reports from different monitors do not
            // interleave.
            outputSemaphore = OutputSemaphore.Initialize();

            // This runs on the caller's thread before the monitor thread exists. An exception here
            // reaches the caller, and the thread is never started.
            InitializeList();

            statusThread = new Thread(new ThreadStart(MonitorThread));
            statusThread.Start();
        }

        private void MonitorThread()
        {
            DateTime laststart, istart;
            TimeSpan elapsed = TimeSpan.Zero;
            double remaining = 0;
            // This is the nominal sample span passed to every IntervalStatsList call, e.g. 60000 /
            // 3 = 20000 ms. The actual sleeps are adjusted separately below.
            uint resolution = reportTimeMsecs / iterations;

            // Any exception ends the thread silently. WaitForMonitor then reports it as finished.
            try
            {
                while (true)
                {
                    // setup the stopping point
                    remaining += reportTimeMsecs;
                    // This carries the previous period's leftover or overshoot into this one,
                    // capped to [0, reportTimeMsecs]. E.g. a leftover of -50, minus 300 ms of
                    // printing, gives -350; adding 60000 gives 59650.
                    if (remaining < 0 || remaining > reportTimeMsecs)
                        remaining = reportTimeMsecs;

                    for (uint ix = iterations; ix > 0; ix--)
                    {
                        istart = DateTime.UtcNow;
                        // What is left is spread evenly over the remaining samples. 60000 over 3
                        // gives 20000; if that pass took 20500, then 39500 over 2 gives 19750.
                        int waitTime = (int)(remaining / ix);
                        if (waitTime < 0)
                            waitTime = 0;
                        Thread.Sleep(waitTime);
                        IntervalStatsList(resolution);
                        elapsed = DateTime.UtcNow - istart;
                        // A reading outside (0, 2 * reportTimeMsecs) is treated as a clock jump,
                        // and only the planned wait is charged.
                        if (elapsed.TotalMilliseconds > 0 && elapsed.TotalMilliseconds < 2 * reportTimeMsecs)
                        {
                            remaining -= elapsed.TotalMilliseconds;
                        }
                        else
                        {
                            remaining -= waitTime;
                        }
                    }

                    // Printing time is charged to the next period, which shortens its waits.
                    laststart = DateTime.UtcNow;
                    outputSemaphore.WaitOne();
                    PrintStatsList();
                    outputSemaphore.Release();
                    elapsed = DateTime.UtcNow - laststart;
                    if (elapsed.TotalMilliseconds > 0)
                    {
                        if (elapsed.TotalMilliseconds < 2 * reportTimeMsecs)
                        {
                            // Don't know why, but in some cases when we restart the thread; a huge amount
                            // of time has pass.  Anyway it could be safe to count on that this time is not valid

                            remaining -= elapsed.TotalMilliseconds;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public bool WaitForMonitor()
        {
            // Join(0) does not block. It returns true only once the thread has ended, and the loop
            // ends only through an exception. DumpStats must have been called first.
            return statusThread.Join(0);
        }

        // Virtual functions for derived class to override
        // adding new instances is tied to the monitor thread life
        // for Mutex purposes - when the thread stops so do all instances
        // Overriding InitializeList should start by calling the base class
        // to guarantee being added
        protected virtual void InitializeList()
        {
            System.Console.WriteLine("Override me");
        }

        protected virtual void IntervalStatsList(uint msecs)
        {
            System.Console.WriteLine("Override me");
        }

        protected virtual void PrintStatsList()
        {
            System.Console.WriteLine("Override me");
        }
    }

    /// <summary>
    /// Holds one process-wide semaphore with a count of one. Every call returns the same instance.
    /// </summary>
    public class OutputSemaphore
    {
        protected OutputSemaphore()
        {
        }

        public static Semaphore Initialize()
        {
            if (_instance != null)
                return _instance;

            _instance = new Semaphore(1, 1);

            if (_instance == null)
            {
                throw new Exception("Can't create a Semaphore in OutputSemaphore");
            }

            return _instance;
        }

        private static Semaphore _instance = null;
    }
}
