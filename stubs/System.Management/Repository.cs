// A stand-in for Windows' WMI (System.Management): it serves instances from a repository file (Repository.cs).
using System;
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    internal static class Repository
    {
        // The file in WMI_REPOSITORY, else repository.txt beside the program.
        // It is read anew at every query and Get(), so that an edit shows in the next sample.
        internal static List<ManagementObject> Load()
        {
            string file = Environment.GetEnvironmentVariable("WMI_REPOSITORY");
            if (String.IsNullOrEmpty(file))
                file = Path.Combine(AppContext.BaseDirectory, "repository.txt");

            List<ManagementObject> instances = new List<ManagementObject>();
            foreach (string line in File.ReadAllLines(file))
            {
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
                    continue;

                // A line at the left margin is an instance's path, an indented one a property: name type value
                if (!Char.IsWhiteSpace(line[0]))
                {
                    instances.Add(new ManagementObject(new ManagementPath(line.Trim())));
                    continue;
                }
                string[] parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                instances[instances.Count - 1].SetProperty(parts[0], parts[1], parts.Length > 2 ? parts[2] : null);
            }
            return instances;
        }

        // The instances of a class, or null when the file has none: WMI's invalid class
        internal static List<ManagementObject> Instances(string className)
        {
            List<ManagementObject> found = Load().FindAll(o =>
                String.Equals(o.Path.ToString().Split('.', '=')[0], className, StringComparison.OrdinalIgnoreCase));
            return found.Count > 0 ? found : null;
        }
    }
}
