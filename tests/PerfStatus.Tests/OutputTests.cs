/*
 * Checks that Output writes a formatted report line to the log file when set to Log, and to the
 * trace listeners when set to Debug.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace PerfStatus.Tests
{
    public class OutputTests
    {
        [Fact]
        public void LogAndDebugWriteTheReportLine()
        {
            string log = Path.Combine(AppContext.BaseDirectory, "PerfStatus.log");
            // The log file is appended to, so deleting it first lets the whole-file match below
            // see only this one line.
            File.Delete(log);
            Assert.True(Output.SetOutputType(OutputType.Log));
            Output.WriteLine("{0,-10}  Avg = {1}", "Cpu", 12);
            Assert.Matches(@"^.+: Cpu         Avg = 12\r?\n$", File.ReadAllText(log));

            StringWriter trace = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(trace);
            Trace.Listeners.Add(listener);
            try
            {
                Assert.True(Output.SetOutputType(OutputType.Debug));
                Output.WriteLine("{0,-10}  Avg = {1}", "Cpu", 12);
            }
            finally
            {
                // Removed in finally so the listener does not stay registered for other tests.
                Trace.Listeners.Remove(listener);
            }
            Assert.Contains("Log: Cpu         Avg = 12", trace.ToString());
        }
    }
}
