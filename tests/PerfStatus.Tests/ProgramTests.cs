/*
 * Launches the built program with dotnet as a child process whose WMI_REPOSITORY names the test's
 * repository file. It reads the child's standard output until the wanted report lines appear, then
 * kills it. A second test checks that a bad output type prints usage text and exits with code 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace PerfStatus.Tests
{
    /// <summary>
    /// Runs the built program as a child process: its monitor threads never end
    /// </summary>
    public class ProgramTests
    {
        private static Process Start(params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "PerfStatus.dll"));
            foreach (string arg in args)
                start.ArgumentList.Add(arg);
            // Points the child at the same file that UseRepository writes.
            start.Environment["WMI_REPOSITORY"] = MonitorReport.RepositoryFile;
            return Process.Start(start);
        }

        [Fact]
        public void PrintsTheMonitorsReportsUntilStopped()
        {
            MonitorReport.UseRepository(@"Win32_PerfFormattedData_PerfOS_Processor.Name=""_Total""
    Name string _Total
    PercentProcessorTime uint32 42
GV_gibrBufferInfo.InstanceName=""pool8""
    BufferSize uint32 8
    BufferAlloc uint32 16
    BufferLimit uint32 32
    BufferInUse uint32 5
    BufferMaxInUse uint32 9
");
            string cpu = null, buffers = null;
            using (Process program = Start("1", "console"))
            {
                try
                {
                    string line;
                    // The loop ends once both lines are captured or the output closes; the program
                    // does not exit on its own.
                    while ((cpu == null || buffers == null) && (line = program.StandardOutput.ReadLine()) != null)
                    {
                        if (line.Contains("Cpu"))
                            cpu = line;
                        if (line.Contains("Bufs Allocated"))
                            buffers = line;
                    }
                }
                finally
                {
                    // Kill(true) ends the whole process tree and sits in finally, since the
                    // monitor threads would otherwise keep the child running after a failure.
                    program.Kill(true);
                }
            }
            // Every sample reads the same file, so Cpu 42 and BufferInUse 5 make Min, Max and Avg
            // equal.
            Assert.Matches(@"^.+: Cpu\s+Min =\s+42 %  Max =\s+42 %  Avg =\s+42 %$", cpu);
            Assert.Matches(@"Gibr Buffers: 8KB\s+Bufs Allocated: Min =\s+5  Max =\s+5  Avg =\s+5$", buffers);
        }

        [Fact]
        public void RefusesABadArgument()
        {
            using (Process program = Start("5", "Bogus"))
            {
                string output = program.StandardOutput.ReadToEnd();
                // Output is read to its end before waiting, so a full redirected pipe cannot block
                // the child's exit.
                program.WaitForExit();
                Assert.StartsWith("Usage: PerfStatus [reportSeconds] [Console|Debug|Log]", output);
                Assert.Equal(1, program.ExitCode);
            }
        }
    }
}
