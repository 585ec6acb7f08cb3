/*
 * Reads an optional report period in seconds and an optional output type from the arguments, then
 * builds the three monitors with that period in milliseconds. It keeps only the monitors whose
 * Initialize returns true and has each dump its stats once. It then asks every kept monitor's
 * WaitForMonitor, sleeping a second between passes. TrueForAll stops at the first false answer, so
 * later monitors are skipped in that pass.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace PerfStatus
{
    class Program
    {
        static int Main(string[] args)
        {
            uint reportSeconds = 60;
            OutputType outputType = OutputType.Console;
            // Usage and exit code 1 come from more than two arguments, a period that is not a
            // uint, an output name that is not an OutputType (matched without case), or
            // SetOutputType returning false, which is called even for the default Console.
            if (args.Length > 2
                || (args.Length > 0 && !UInt32.TryParse(args[0], out reportSeconds))
                || (args.Length > 1 && !Enum.TryParse(args[1], true, out outputType))
                || !Output.SetOutputType(outputType))
            {
                Console.WriteLine("Usage: PerfStatus [reportSeconds] [Console|Debug|Log]");
                return 1;
            }

            // For example, the default of 60 seconds gives 60000, the period every monitor
            // receives.
            uint reportTimeMsecs = reportSeconds * 1000;
            SystemMonitor systemMonitor = new SystemMonitor(reportTimeMsecs);
            NetMonitor netMonitor = new NetMonitor(reportTimeMsecs);
            GibrMonitor gibrMonitor = new GibrMonitor(reportTimeMsecs);

            List<BaseMonitor> monitors = new List<BaseMonitor>();
            if (systemMonitor.Initialize())
                monitors.Add(systemMonitor);
            if (netMonitor.Initialize())
                monitors.Add(netMonitor);
            if (gibrMonitor.Initialize())
                monitors.Add(gibrMonitor);
            if (monitors.Count == 0)
            {
                Console.WriteLine("PerfStatus: nothing to monitor");
                return 1;
            }

            foreach (BaseMonitor monitor in monitors)
                monitor.DumpStats();

            // The monitors run until the program is stopped (Ctrl+C)
            while (!monitors.TrueForAll(monitor => monitor.WaitForMonitor()))
                Thread.Sleep(1000);
            return 0;
        }
    }
}
