using System;
using System.IO;

namespace PerfStatus
{
    public static class LogAccess
    {
        // The monitors print one at a time under OutputSemaphore
        public static void LogPerf(string line)
        {
            File.AppendAllText(Path.Combine(AppContext.BaseDirectory, "PerfStatus.log"),
                DateTime.Now.ToString() + ": " + line + Environment.NewLine);
        }
    }
}
