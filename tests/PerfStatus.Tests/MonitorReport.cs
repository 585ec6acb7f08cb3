using System;
using System.IO;
using System.Reflection;
using Xunit;

// Output and WMI_REPOSITORY are process-wide: the tests run one at a time
[assembly: CollectionBehavior(CollectionBehavior.CollectionPerAssembly)]

namespace PerfStatus.Tests
{
    /// <summary>
    /// Runs one report period of a monitor as its thread does, without the thread,
    /// over a repository file for the WMI stand-in that the test writes
    /// </summary>
    internal static class MonitorReport
    {
        /// <summary>
        /// The path is fixed and shared by every test and by ProgramTests' child process, which
        /// gets it through WMI_REPOSITORY.
        /// </summary>
        internal static readonly string RepositoryFile = Path.Combine(Path.GetTempPath(), "PerfStatus.Tests.repository.txt");

        internal static void UseRepository(string text)
        {
            File.WriteAllText(RepositoryFile, text);
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", RepositoryFile);
        }

        // The monitor is Initialized over the repository in use; InitializeList reads it too,
        // then each sample's text is read by one IntervalStatsList. Returns what PrintStatsList prints.
        internal static string Run(BaseMonitor monitor, uint msecs, params string[] samples)
        {
            Call(monitor, "InitializeList");
            foreach (string sample in samples)
            {
                UseRepository(sample);
                Call(monitor, "IntervalStatsList", msecs);
            }

            // Only PrintStatsList's output is captured, and Console.Out is restored even if it
            // throws, so later tests see the real console.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Output.SetOutputType(OutputType.Console);
                Call(monitor, "PrintStatsList");
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        private static void Call(BaseMonitor monitor, string method, params object[] args)
        {
            // A renamed method makes GetMethod return null and Invoke throw, and an exception
            // inside arrives wrapped in TargetInvocationException.
            typeof(BaseMonitor).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(monitor, args);
        }
    }
}
